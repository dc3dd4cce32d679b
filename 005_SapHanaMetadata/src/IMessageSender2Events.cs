/*
 * Declares the events that a MessageSender2 owner must implement. Several names are reused with
 * different parameter lists, so the implementer defines each overload separately.
 */
namespace SapHana.Metadata
{
	/// <summary>Events of the MessageSender2 component, in the order of its On methods.</summary>
	internal interface IMessageSender2Events
	{
		void F(int code, string text);

		void v(string name, int index, string value);

		void H(int index, string line);

		void p(int state, string description);

		void Y(string name, int index);

		void f(int index, string name, string value);

		void C(string name, int index, string algorithm, int status, string detail, int[] codes);

		/// <summary>
		/// Overloads p above. The C# compiler picks this one or the (int, string) one by the
		/// arguments given.
		/// </summary>
		void p(string name, int index, string algorithm, int status, string detail);

		void E(string name, int index, string type, int status, string detail, int first, int second);

		/// <summary>
		/// Overloads H above. This one takes bytes, subject, issuer, status and an accept flag
		/// array.
		/// </summary>
		void H(byte[] data, string subject, string issuer, string status, bool[] accept);

		void j(string text);
	}
}
