/*
 * Converts the tag-13 body to and from the user ID string in UTF-8: ReadBody gathers the rest of
 * the body into a buffer and decodes it, and WriteBody encodes the string into the output.
 */
using System.Text;

namespace SapHana.Metadata {
	/// <summary>OpenPGP user ID packet (tag 13): H is the user ID text.</summary>
	internal sealed class UserIdPacket : PgpObjectBase {
		private string userId = "";

		public UserIdPacket() {
			setPacketTag(13);
		}

		public string H() {
			checkData();
			return userId;
		}

		protected internal override void ReadBody() {
			TextBuffer body = new TextBuffer();
			readRemaining(body, -1);
			userId = Encoding.UTF8.GetString(body.q());
		}

		protected internal override void WriteBody(TextBuffer output) {
			byte[] data = Encoding.UTF8.GetBytes(userId);
			output.L(data, data.Length);
		}
	}
}
