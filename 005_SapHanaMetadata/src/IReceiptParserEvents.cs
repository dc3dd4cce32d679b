/*
 * Declares the events of the ReceiptParser component that its owner implements.
 */
namespace SapHana.Metadata
{
	/// <summary>Events of the ReceiptParser component, in the order of its On methods.</summary>
	internal interface IReceiptParserEvents
	{
		void M(string name, int index, string value);

		void J(string name, string value, bool flag, long size, string detail);

		void g(int code);

		void e(int index, string text);

		void I(string name, byte[] data);

		void G(int index, string text);

		void r(string first, string second, string third, byte[] data);

		void h(byte[] data, string subject, string issuer, string status, bool[] accept);

		void I(string text);

		void Q(int count);

		void E(int direction, long position, int length, byte[] data);
	}
}
