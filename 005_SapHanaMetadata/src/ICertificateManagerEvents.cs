namespace SapHana.Metadata
{
	/// <summary>Events of the CertificateManager component, in the order of its On methods.</summary>
	internal interface ICertificateManagerEvents
	{
		void m(string name, int index, string value);

		void C(string name, string value, bool flag, long size, string detail);

		void T(int count);

		void v(int index, string text);

		void u(string name, byte[] data);

		void l(int index, string text);

		void v(byte[] data, string subject, string issuer, string status, bool[] accept);

		void I(string text);

		void U(int status);

		void r(int direction, long position, int length, byte[] data);
	}
}
