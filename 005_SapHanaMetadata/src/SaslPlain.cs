using System;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The SASL PLAIN mechanism (RFC 4616): authzid NUL user NUL password, UTF-8. Mode 1 gives the
	/// response base64 encoded, mode 0 as plain text.
	/// </summary>
	internal sealed class SaslPlain
	{
		private int mode;

		public void SetMode(int value)
		{
			mode = value;
		}

		public string CreateResponse(string user, string password, string authorizationId)
		{
			byte[] message = Encoding.UTF8.GetBytes((authorizationId ?? "") + "\0" + (user ?? "") + "\0" + (password ?? ""));
			return mode == 1 ? Convert.ToBase64String(message) : Encoding.UTF8.GetString(message);
		}
	}
}
