using System;
using System.IO;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// OpenPGP literal data packet (tag 11): the message itself with its format ('b' binary, 't'
	/// text; v sets it), file name (C sets, q gets) and date. O sets and u/W give the data held in
	/// memory; streamed, it is written with wI/Nd and read with wx, and F rewinds what was read so
	/// far (for a failed attempt to decode the data as a nested message).
	/// </summary>
	internal sealed class PgpLiteralDataPacket : BufferedPacketBase {
		private const int HistoryLimit = 64 * 1024 * 1024;
		private int format = 'b';
		private string fileName = "";
		private long date = PgpUtilities.Rf() / 1000L;
		private TextBuffer data = new TextBuffer();
		private MemoryStream history = new MemoryStream();
		private MemoryStream replay;

		public PgpLiteralDataPacket() {
			setPacketTag(11);
		}

		public void C(string name) {
			checkData();
			fileName = name ?? "";
			setDirty();
		}

		public string q() {
			checkData();
			return fileName;
		}

		public void v(int value) {
			checkData();
			format = value;
			setDirty();
		}

		public void O(byte[] value, int length) {
			checkData();
			data.K(value, length);
			setDirty();
		}

		public byte[] u() {
			checkData();
			return data.q();
		}

		public new int W() {
			checkData();
			return data.u();
		}

		public void F() {
			if (history == null) {
				return;
			}
			replay = new MemoryStream(history.ToArray());
			history = null;
			Rewound();
		}

		protected internal override void ProcessInput() {
			if (replay != null && replay.Position < replay.Length) {
				outputPos = 0;
				outputLen = replay.Read(outputBuffer, 0, outputBuffer.Length);
				return;
			}
			base.ProcessInput();
			if (history != null) {
				history.Write(outputBuffer, 0, outputLen);
				if (history.Length > HistoryLimit) {
					history = null;
				}
			}
		}

		protected internal override void ReadBody() {
			format = readInt(1);
			TextBuffer name = new TextBuffer();
			readRemaining(name, readInt(1));
			fileName = Encoding.UTF8.GetString(name.q());
			date = readInt(4) & 0xFFFFFFFFL;
			data.B();
			readRemaining(data, -1);
		}

		protected internal override void WriteBody(TextBuffer output) {
			byte[] name = Encoding.UTF8.GetBytes(fileName);
			int length = Math.Min(name.Length, 255);
			output.F(format);
			output.F(length);
			output.L(name, length);
			L(output, (int)date, 4);
			output.L(data.q(), data.u());
		}

		public override string ToString() {
			base.ToString();
			sb.H("\r\n\tFormat: ");
			sb.H(((char)format).ToString());
			sb.H("\r\n\tFile Name: ");
			sb.H(q());
			if (!isDynamic()) {
				sb.H("\r\n\tLength: ");
				sb.v(W());
			}
			return sb.i();
		}
	}
}
