/*
 * Declares the events that a SenderSession owner implements.
 */
namespace SapHana.Metadata
{
	/// <summary>Events of the SenderSession component, in the order of its On methods.</summary>
	internal interface ISenderSessionEvents
	{
		void m(int index, string text);

		void A(int index, string text);

		/// <summary>
		/// Overloads m above. This one takes one count; the other takes an index and text.
		/// </summary>
		void m(int count);

		void W(int index, string value);

		void q(string name, string value);

		void g(string name, byte[] data);

		void v(string first, string second, string third, string fourth, string fifth, bool flag);

		/// <summary>
		/// Overloads v above. This one ends with a byte array instead of two strings and a flag.
		/// </summary>
		void v(string first, string second, string third, byte[] data);

		void d(byte[] data, string subject, string issuer, string status, bool[] accept);

		void p(string text);

		void y(int status);

		/// <summary>
		/// Overloads W above, with direction, position, length and data instead of index and value.
		/// </summary>
		void W(int direction, long position, int length, byte[] data);
	}
}
