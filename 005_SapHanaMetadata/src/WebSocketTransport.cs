/*
 * Carries MQTT packets over a WebSocket. wQ(true) opens TCP, adds TLS for wss and performs the
 * HTTP upgrade handshake; ql then writes each packet as one masked binary frame, and pr reads
 * frames, joining fragments before passing each message to the owner. The socket, stream and
 * connected flag are shared state, and Release clears all three on every failure or close. An
 * error stored by wT waits until the next pr or xT throws it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The WebSocket transport (RFC 6455) of an MQTT client whose server URL is ws:// or wss://.
	/// vA/vH set the URL and port, po the timeout in seconds, fd the client name (sent as the
	/// User-Agent); wQ(true) connects and upgrades with the "mqtt" subprotocol, e and wQ(false)
	/// close. ql sends one binary message (kf tells how many bytes went out), pr waits up to the
	/// given milliseconds for messages and hands each payload to the client (ProcessResponseData),
	/// answering pings; a close from the server reports the connection lost. Errors given to wT
	/// are reported to the client and thrown by the next xT or pr. fE, qv, fU, qi and qq keep the
	/// client's other connection settings; lr reads and writes "Name=Value" settings.
	/// </summary>
	internal sealed class WebSocketTransport
	{
		/// <summary>
		/// Receives each complete message, connection-lost reports and error reports.
		/// </summary>
		private readonly MqttClient owner;
		/// <summary>
		/// Keys ignore case, so "Name" and "name" are the same setting.
		/// </summary>
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Slots 0 to 4 hold the values given to fE, qv, fU, qi and qq in that order.
		/// </summary>
		private readonly object[] options = new object[5];
		private string clientName = "";
		private string url = "";
		private int port;
		private int timeoutSeconds;
		private TcpClient socket;
		private Stream stream;
		private bool connected;
		private int bytesSent;
		private Exception pendingError;
		/// <summary>
		/// Collects the payloads of a fragmented message until its final frame arrives.
		/// </summary>
		private readonly MemoryStream message = new MemoryStream();

		public WebSocketTransport(MqttClient owner)
		{
			this.owner = owner;
		}

		public void fd(string value) { clientName = value ?? ""; }
		public void vA(string value) { url = value ?? ""; }
		public void vH(int value) { port = value; }
		public void po(int seconds) { timeoutSeconds = seconds; }
		public void fE(object value) { options[0] = value; }
		public void qv(object value) { options[1] = value; }
		public void fU(object value) { options[2] = value; }
		public void qi(object value) { options[3] = value; }
		public void qq(object value) { options[4] = value; }

		public bool Ik() { return connected; }
		/// <summary>
		/// True only while connected with no stored error still waiting to be thrown.
		/// </summary>
		public bool kx() { return connected && pendingError == null; }
		public int kf() { return bytesSent; }

		public string lr(ArgumentReader setting)
		{
			string value;
			// J() selects a read, and an unknown name reads as an empty string; otherwise G() is
			// stored under the name.
			if (setting.J()) return settings.TryGetValue(setting.GetName(), out value) ? value : "";
			settings[setting.GetName()] = setting.G();
			return "";
		}

		public void wQ(bool connect)
		{
			if (!connect)
			{
				e();
				return;
			}
			Uri uri = new Uri(url);
			bool secure = uri.Scheme.Equals("wss", StringComparison.OrdinalIgnoreCase);
			int target = port > 0 ? port : uri.IsDefaultPort ? (secure ? 443 : 80) : uri.Port;
			// Zero or negative seconds fall back to 60000 ms, which bounds both the connect wait
			// and each later read.
			int timeoutMs = timeoutSeconds > 0 ? timeoutSeconds * 1000 : 60000;
			try
			{
				socket = new TcpClient();
				if (!socket.ConnectAsync(uri.Host, target).Wait(timeoutMs)) throw new ArchiveException(301, "Timeout connecting to " + uri.Host + ":" + target + ".");
				stream = socket.GetStream();
				if (secure)
				{
					SslStream ssl = new SslStream(stream, false);
					// TLS is authenticated against the URL's host before any HTTP bytes are sent.
					ssl.AuthenticateAsClient(uri.Host);
					stream = ssl;
				}
				socket.ReceiveTimeout = timeoutMs;
				string key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
				string request = "GET " + uri.PathAndQuery + " HTTP/1.1\r\nHost: " + uri.Host + ":" + target + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
					+ "Sec-WebSocket-Key: " + key + "\r\nSec-WebSocket-Version: 13\r\nSec-WebSocket-Protocol: mqtt\r\n"
					+ (clientName.Length > 0 ? "User-Agent: " + clientName + "\r\n" : "") + "\r\n";
				byte[] bytes = Encoding.ASCII.GetBytes(request);
				stream.Write(bytes, 0, bytes.Length);
				string response = ReadHeaders();
				// The accept value is the key joined with a fixed GUID, SHA-1 hashed and Base64
				// encoded; the upgrade succeeds only on status 101 with this value among the
				// headers.
				string expected = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
				if (!response.StartsWith("HTTP/1.1 101", StringComparison.Ordinal) || response.IndexOf(expected, StringComparison.Ordinal) < 0)
					throw new ArchiveException(500, "The WebSocket upgrade was refused: " + response.Split('\r')[0]);
				connected = true;
			}
			catch (Exception ex)
			{
				// A half-open socket or TLS stream is released before rethrowing; ArchiveException
				// passes through unchanged, and other errors are wrapped with code 500.
				Release();
				throw ex is ArchiveException ? ex : new ArchiveException(ex, 500, "WebSocket connection failed: " + ex.Message);
			}
		}

		private string ReadHeaders()
		{
			StringBuilder headers = new StringBuilder();
			// Reads one byte at a time, so no byte of the first frame after the blank line is
			// consumed here.
			while (!headers.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
			{
				int b = stream.ReadByte();
				if (b < 0) throw new ArchiveException(500, "The server closed the connection during the WebSocket upgrade.");
				headers.Append((char)b);
			}
			return headers.ToString();
		}

		/// <summary>Sends a close frame and releases the connection.</summary>
		public void e()
		{
			// A close frame is sent only when connected, and its write errors are ignored because
			// the connection is released anyway.
			if (connected)
			{
				try
				{
					WriteFrame(0x8, new byte[] { 0x03, 0xE8 });
				}
				catch (Exception)
				{
				}
			}
			Release();
		}

		/// <summary>
		/// Both flags are ignored; the connection is always released.
		/// </summary>
		public void s(bool releaseSocket, bool isDisconnecting)
		{
			Release();
		}

		private void Release()
		{
			connected = false;
			if (stream != null) stream.Dispose();
			if (socket != null) socket.Close();
			stream = null;
			socket = null;
		}

		public void ql(byte[] data)
		{
			if (!connected) throw new ArchiveException(1120, "Not connected.");
			// Reset first, so kf reports 0 after a failed send.
			bytesSent = 0;
			try
			{
				WriteFrame(0x2, data);
			}
			catch (IOException ex)
			{
				Lost(ex.Message);
				throw new ArchiveException(ex, 1120, "Send failed: " + ex.Message);
			}
			bytesSent = data.Length;
		}

		private void WriteFrame(int opcode, byte[] payload)
		{
			MemoryStream frame = new MemoryStream();
			frame.WriteByte((byte)(0x80 | opcode));
			// Under 126 bytes the length fits the 7-bit field; up to 65535 it is 126 plus two
			// big-endian bytes; above that it is 127 plus eight. For example, 300 bytes gives
			// 0xFE, 0x01, 0x2C, where 0x80 marks the frame as masked.
			if (payload.Length < 126) frame.WriteByte((byte)(0x80 | payload.Length));
			else if (payload.Length <= 0xFFFF)
			{
				frame.WriteByte(0x80 | 126);
				frame.WriteByte((byte)(payload.Length >> 8));
				frame.WriteByte((byte)payload.Length);
			}
			else
			{
				frame.WriteByte(0x80 | 127);
				for (int shift = 56; shift >= 0; shift -= 8) frame.WriteByte((byte)((long)payload.Length >> shift));
			}
			byte[] mask = RandomNumberGenerator.GetBytes(4);
			frame.Write(mask, 0, 4);
			// Each payload byte is XORed with mask byte i mod 4.
			for (int i = 0; i < payload.Length; i++) frame.WriteByte((byte)(payload[i] ^ mask[i % 4]));
			byte[] bytes = frame.ToArray();
			// The whole frame is built first and written under a lock, so a pong from pr and a
			// send from ql do not mix their bytes.
			lock (this) stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>Reads the messages that arrive within the time given and hands them to the client.</summary>
		public void pr(int timeoutMs)
		{
			ThrowPending();
			if (!connected) return;
			// A negative timeout counts as 0.
			DateTime limit = DateTime.UtcNow.AddMilliseconds(Math.Max(timeoutMs, 0));
			do
			{
				// socket.Available counts only raw socket bytes, so TLS skips the poll and reads
				// directly, blocking up to ReceiveTimeout.
				if (socket.Available == 0 && !(stream is SslStream))
				{
					// Poll takes microseconds: the remaining milliseconds, at least 1, times 1000;
					// if no data arrives in time, the loop ends.
					if (!socket.Client.Poll(Math.Max(1, (int)(limit - DateTime.UtcNow).TotalMilliseconds) * 1000, SelectMode.SelectRead)) break;
				}
				if (!ReadFrame()) break;
			} while (connected && DateTime.UtcNow < limit && socket.Available > 0);
			// Throws any error reported through wT while this call was handing messages to the
			// owner.
			ThrowPending();
		}

		private bool ReadFrame()
		{
			try
			{
				byte[] head = ReadExactly(2);
				int opcode = head[0] & 0x0F;
				bool final = (head[0] & 0x80) != 0;
				long length = head[1] & 0x7F;
				// Code 126 means a 16-bit big-endian length follows; code 127 means a 64-bit
				// length.
				if (length == 126) { byte[] l = ReadExactly(2); length = (l[0] << 8) | l[1]; }
				else if (length == 127) { byte[] l = ReadExactly(8); length = 0; foreach (byte b in l) length = (length << 8) | b; }
				byte[] mask = (head[1] & 0x80) != 0 ? ReadExactly(4) : null;
				byte[] payload = ReadExactly((int)length);
				// The mask is removed only when the frame's mask bit is set.
				if (mask != null) for (int i = 0; i < payload.Length; i++) payload[i] ^= mask[i % 4];
				switch (opcode)
				{
					// Text, binary and continuation payloads all go into the same buffer; the
					// first frame's opcode is not kept.
					case 0x0: case 0x1: case 0x2:
						message.Write(payload, 0, payload.Length);
						if (final)
						{
							byte[] data = message.ToArray();
							// The buffer is emptied before the handoff, so the next message starts
							// clean.
							message.SetLength(0);
							owner.ProcessResponseData(data, false);
						}
						break;
					case 0x8:
						Release();
						owner.OnConnectionLost(0, "The server closed the WebSocket connection.");
						// Returning false stops pr's read loop.
						return false;
					case 0x9:
						// A ping is answered with a pong that carries the same payload; any other
						// opcode is ignored.
						WriteFrame(0xA, payload);
						break;
				}
				return true;
			}
			catch (IOException ex)
			{
				// A closed stream or read timeout is reported as a lost connection with code 1120.
				Lost(ex.Message);
				return false;
			}
		}

		private byte[] ReadExactly(int count)
		{
			byte[] buffer = new byte[count];
			int done = 0;
			while (done < count)
			{
				int read = stream.Read(buffer, done, count - done);
				// A read of 0 bytes means the server closed the stream; raising IOException makes
				// ReadFrame treat it as a lost connection.
				if (read <= 0) throw new IOException("The server closed the connection.");
				done += read;
			}
			return buffer;
		}

		private void Lost(string reason)
		{
			Release();
			owner.OnConnectionLost(1120, reason);
		}

		/// <summary>Reports an error raised while handling received data; the next xT or pr throws it.</summary>
		public void wT(Exception error)
		{
			pendingError = error;
			ArchiveException archive = error as ArchiveException;
			// The code comes from an ArchiveException, or is 0 for any other error.
			owner.OnError(archive != null ? archive.GetCode() : 0, error.Message);
		}

		public void xT()
		{
			ThrowPending();
		}

		private void ThrowPending()
		{
			Exception error = pendingError;
			// Cleared before throwing, so each stored error is thrown only once.
			pendingError = null;
			if (error == null) return;
			throw error is ArchiveException ? (ArchiveException)error : new ArchiveException(error);
		}
	}
}
