namespace SapHana.Metadata
{
	/// <summary>Events of the MessageReceiver component, in the order of its On methods.</summary>
	internal interface IMessageReceiverEvents
	{
		void e(string direction, string message);

		void Y(string type, string message);

		void P(string name, string value, bool[] flags);

		void F(int code, string description);

		void m(string name, byte[] data);

		void G(string first, string second, string third, string fourth);

		void D(string first, string second, string third, byte[] data);

		void o(byte[] data, string subject, string issuer, string status, bool[] accept);

		void n(string text);
	}
}
