/*
 * Implements the client side of an SSH-2 connection that tunnels TCP through direct-tcpip
 * channels. H() runs the handshake on the caller's thread in a fixed order (version lines, key
 * exchange, authentication), then starts a background reader that dispatches every later packet.
 * B, i and Sq run on caller threads and meet the reader through stateLock: they Monitor.Wait until
 * Dispatch records a confirmation, window credit or close and pulses. Every outgoing packet, from
 * either thread, goes through SendPacket under sendLock, so sequence numbers and the send counter
 * stay in step. Close resets status and wakes all waiters, and the sink hears OnDisconnected once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SapHana.Metadata
{
	/// <summary>
	/// An SSH-2 client (RFC 4253/4252/4254) used for tunnels. H() connects, exchanges keys
	/// (ecdh-sha2-nistp256 or diffie-hellman-group14-sha256; host keys rsa-sha2-256/512, ssh-rsa,
	/// ecdsa-sha2-nistp256; aes128/256-ctr with hmac-sha2-256), lets the event sink accept the host
	/// key fingerprint (MD5, colon-separated hex) and logs on with the password (password or
	/// keyboard-interactive) or an RSA private key in PEM form (u). B(host, port, ...) opens a
	/// direct-tcpip channel and answers its id; i sends channel data, Sq closes a channel, v
	/// disconnects. Received channel data, EOF and close are reported to the sink from a reader
	/// thread. Settings: e host, A port, X user, W timeout in seconds, SB "Name=Value" settings.
	/// </summary>
	internal sealed class xCj : ComponentConfig, IDisposable
	{
		/// <summary>
		/// Sent as the identification line and also hashed verbatim, without CR LF, into the
		/// exchange hash, so both uses must stay the same string.
		/// </summary>
		private const string ClientVersion = "SSH-2.0-SapHanaMetadata_1.0";
		/// <summary>
		/// Modulus of the diffie-hellman-group14-sha256 exchange; KeyExchange uses it with
		/// generator 2 for e = 2^x mod p and for the shared secret f^x mod p.
		/// </summary>
		private static readonly BigInteger Group14Prime = BigInteger.Parse("0FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", System.Globalization.NumberStyles.HexNumber);

		private readonly ISshClientEvents events;
		/// <summary>
		/// Serializes SendPacket, which both caller threads and the reader thread use, so packets,
		/// sequence numbers and the send counter never interleave.
		/// </summary>
		private readonly object sendLock = new object();
		/// <summary>
		/// Guards channels, nextChannel and the Channel fields, and is the monitor that B and i
		/// wait on and that Dispatch and Close pulse after changing a channel.
		/// </summary>
		private readonly object stateLock = new object();
		private readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
		private string host = "";
		private int port = 22;
		private string user = "";
		private string password = "";
		private string privateKey = "";
		private string keyPath = "";
		private string command = "";
		private string subsystem = "";
		private int timeoutSeconds = 60;
		private int sessionTimeout;
		private int tunnelPort;
		private bool compression;
		private int firewallPort;
		private string firewallHost = "";
		private string firewallUser = "";
		private string firewallPassword = "";
		private TcpClient socket;
		private Stream stream;
		private int status;
		private int nextChannel;
		private byte[] sessionId;
		/// <summary>
		/// MAC sequence numbers; they count every packet from the first one, plain handshake
		/// packets included, and wrap at 2^32 like the protocol's uint32.
		/// </summary>
		private uint sendSequence;
		private uint receiveSequence;
		private ICryptoTransform sendCipher;
		private ICryptoTransform receiveCipher;
		/// <summary>
		/// CTR counter blocks, set from the derived IVs and incremented in place by Ctr, so they
		/// carry state from one packet to the next.
		/// </summary>
		private byte[] sendCounter;
		private byte[] receiveCounter;
		private HMACSHA256 sendMac;
		private HMACSHA256 receiveMac;

		/// <summary>
		/// Per-channel state shared by caller threads and the reader: Remote stays -1 until the
		/// server confirms, Window is the bytes the server still lets us send, MaxPacket the
		/// largest data chunk, capped at 32768.
		/// </summary>
		private sealed class Channel
		{
			public int Local;
			public int Remote = -1;
			public long Window;
			public int MaxPacket = 32768;
			public bool Failed;
			public string Error = "";
			public bool Closed;
		}

		public xCj(ISshClientEvents events)
		{
			this.events = events;
		}

		public void e(string value) { host = value ?? ""; }
		public void A(int value) { port = value; }
		public void X(string value) { user = value ?? ""; }
		public void H(string value) { password = value ?? ""; }
		public void u(string value) { privateKey = value ?? ""; }
		public void m(string value) { keyPath = value ?? ""; }
		public void B(string value) { command = value ?? ""; }
		public void J(string value) { subsystem = value ?? ""; }
		public void W(int seconds) { timeoutSeconds = seconds; }
		public void Si(int seconds) { sessionTimeout = seconds; }
		public void q(int value) { tunnelPort = value; }
		public void i(bool value) { compression = value; }
		public string SB(string setting) { return Config(setting); }

		/// <summary>The firewall to connect through (kept with the settings).</summary>
		public void q(int firewallPort, string firewallHost, string firewallUser, string firewallPassword)
		{
			this.firewallPort = firewallPort;
			this.firewallHost = firewallHost ?? "";
			this.firewallUser = firewallUser ?? "";
			this.firewallPassword = firewallPassword ?? "";
		}

		public bool O() { return status == 2; }

		/// <summary>0 not connected, 1 transport up, 2 logged on.</summary>
		public int u() { return status; }

		/// <summary>
		/// Zero or negative seconds mean no limit; 60 gives 60000 ms.
		/// </summary>
		private int TimeoutMs { get { return timeoutSeconds > 0 ? timeoutSeconds * 1000 : Timeout.Infinite; } }

		/// <summary>Connects, exchanges keys and logs on.</summary>
		public void H()
		{
			// A second call while connecting or connected does nothing.
			if (status != 0) return;
			try
			{
				socket = new TcpClient();
				// The connect is bounded by TimeoutMs; the handshake reads below are bounded by
				// the same value through ReceiveTimeout, where 0 means wait forever.
				if (!socket.ConnectAsync(host, port).Wait(TimeoutMs)) throw new ArchiveException(301, "Timeout connecting to " + host + ":" + port + ".");
				socket.ReceiveTimeout = TimeoutMs == Timeout.Infinite ? 0 : TimeoutMs;
				stream = socket.GetStream();
				events.OnConnected(0, "OK");
				status = 1;
				string serverVersion = ExchangeVersions();
				events.OnSslStatus("Server version: " + serverVersion);
				KeyExchange(serverVersion);
				Authenticate();
				status = 2;
				// After logon the reader blocks on reads, so the session timeout replaces the
				// handshake timeout; 0 lets an idle session wait indefinitely.
				socket.ReceiveTimeout = sessionTimeout > 0 ? sessionTimeout * 1000 : 0;
				Thread reader = new Thread(ReadLoop);
				// Background, so an open session does not keep the process alive; from here on the
				// reader is the only consumer of incoming packets.
				reader.IsBackground = true;
				reader.Start();
			}
			catch (Exception ex)
			{
				// Close reports OnDisconnected only if status already reached 1, so a failed TCP
				// connect raises no event; errors that are not ArchiveException get code 300.
				Close(ex is ArchiveException ? ((ArchiveException)ex).GetCode() : 300, ex.Message);
				throw ex is ArchiveException ? ex : new ArchiveException(ex, 300, "SSH connection failed: " + ex.Message);
			}
		}

		private string ExchangeVersions()
		{
			// Lines before the server's SSH- line are skipped and CR is dropped, so the returned
			// version has no line ending, as the exchange hash needs.
			byte[] hello = Encoding.ASCII.GetBytes(ClientVersion + "\r\n");
			stream.Write(hello, 0, hello.Length);
			while (true)
			{
				StringBuilder line = new StringBuilder();
				int b;
				while ((b = stream.ReadByte()) >= 0 && b != '\n') if (b != '\r') line.Append((char)b);
				if (b < 0) throw new ArchiveException(300, "The server closed the connection before identifying itself.");
				if (line.ToString().StartsWith("SSH-", StringComparison.Ordinal)) return line.ToString();
			}
		}

		private void KeyExchange(string serverVersion)
		{
			// KEXINIT: 16 random cookie bytes, then the ten name-lists in protocol order (kex,
			// host key, ciphers and MACs per direction, compression per direction, languages), the
			// first-kex-follows flag and a reserved uint; the exact bytes are kept because the
			// exchange hash covers them.
			SshWriter init = new SshWriter(20);
			init.Bytes(RandomNumberGenerator.GetBytes(16));
			init.String("ecdh-sha2-nistp256,diffie-hellman-group14-sha256");
			init.String("rsa-sha2-256,rsa-sha2-512,ecdsa-sha2-nistp256,ssh-rsa");
			init.String("aes128-ctr,aes256-ctr");
			init.String("aes128-ctr,aes256-ctr");
			init.String("hmac-sha2-256");
			init.String("hmac-sha2-256");
			init.String("none");
			init.String("none");
			init.String("");
			init.String("");
			init.Byte(0);
			init.UInt(0);
			byte[] clientInit = init.ToArray();
			SendPacket(clientInit);
			byte[] serverInit = ReadPacketSkipping();
			if (serverInit[0] != 20) throw new ArchiveException(300, "Expected the server's key exchange init.");
			// Offset 17 skips the message byte and the server's 16-byte cookie; each Choose takes
			// the first client name the server also lists.
			SshReader server = new SshReader(serverInit, 17);
			string kex = Choose("ecdh-sha2-nistp256,diffie-hellman-group14-sha256", server.String());
			string hostKeyAlg = Choose("rsa-sha2-256,rsa-sha2-512,ecdsa-sha2-nistp256,ssh-rsa", server.String());
			string cipher = Choose("aes128-ctr,aes256-ctr", server.String());
			// These lists are read to keep the reader in step and to fail when nothing is common;
			// the results are not kept, and the client-to-server cipher alone sets the key length
			// for both directions.
			Choose("aes128-ctr,aes256-ctr", server.String());
			Choose("hmac-sha2-256", server.String());
			Choose("hmac-sha2-256", server.String());
			Choose("none", server.String());
			Choose("none", server.String());

			SshWriter exchange = new SshWriter(30);
			byte[] clientPublic;
			ECDiffieHellman ecdh = null;
			BigInteger x = BigInteger.Zero;
			if (kex == "ecdh-sha2-nistp256")
			{
				ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
				ECParameters p = ecdh.ExportParameters(false);
				clientPublic = Point(p.Q);
				exchange.StringBytes(clientPublic);
			}
			else
			{
				// 64 random bytes read as an unsigned big-endian exponent x; clientPublic is e =
				// 2^x mod p in big-endian form.
				x = new BigInteger(RandomNumberGenerator.GetBytes(64), true, true);
				BigInteger ePublic = BigInteger.ModPow(2, x, Group14Prime);
				clientPublic = ePublic.ToByteArray(false, true);
				exchange.MPInt(clientPublic);
			}
			SendPacket(exchange.ToArray());
			// Message 31 answers both methods: host key blob, server public value, then the
			// signature over the exchange hash.
			byte[] reply = ReadPacketSkipping();
			if (reply[0] != 31) throw new ArchiveException(300, "Expected the server's key exchange reply.");
			SshReader r = new SshReader(reply, 1);
			byte[] hostKey = r.StringBytes();
			byte[] serverPublic = r.StringBytes();
			byte[] signature = r.StringBytes();
			byte[] secret;
			if (ecdh != null)
			{
				// The server point is imported as a peer key; its raw secret agreement with our
				// key is the shared secret K.
				using (ECDiffieHellman peer = ECDiffieHellman.Create(new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = FromPoint(serverPublic) }))
					secret = ecdh.DeriveRawSecretAgreement(peer.PublicKey);
				ecdh.Dispose();
			}
			else
			{
				BigInteger f = new BigInteger(serverPublic, false, true);
				secret = BigInteger.ModPow(f, x, Group14Prime).ToByteArray(true, true);
			}
			// Exchange hash over V_C, V_S, I_C, I_S, K_S, the two public values (strings for ECDH,
			// mpints for DH) and K as an mpint.
			SshWriter h = new SshWriter();
			h.String(ClientVersion);
			h.String(serverVersion);
			h.StringBytes(clientInit);
			h.StringBytes(serverInit);
			h.StringBytes(hostKey);
			if (ecdh != null) { h.StringBytes(clientPublic); h.StringBytes(serverPublic); }
			else { h.MPInt(clientPublic); h.MPInt(serverPublic); }
			h.MPInt(secret);
			byte[] exchangeHash = SHA256.HashData(h.ToArray());
			// The first exchange hash becomes the session id for good; key derivation and
			// public-key signing both use it.
			if (sessionId == null) sessionId = exchangeHash;
			// The host key is checked before NEWKEYS, so a bad signature or a rejected fingerprint
			// stops the connection before any key is used.
			VerifyHostKey(hostKey, signature, exchangeHash);

			// NEWKEYS goes out and comes in while both ciphers are still null, so both travel in
			// clear; the keys below take effect from the next packet in each direction.
			SendPacket(new byte[] { 21 });
			byte[] newKeys = ReadPacketSkipping();
			if (newKeys[0] != 21) throw new ArchiveException(300, "Expected the server's new keys message.");
			int keyLength = cipher == "aes256-ctr" ? 32 : 16;
			SshWriter k = new SshWriter();
			k.MPInt(secret);
			byte[] kBytes = k.ToArray();
			// Letters A to F give client IV, server IV, client and server cipher keys, client and
			// server MAC keys; aes256-ctr needs 32 key bytes, exactly one SHA-256 output.
			sendCounter = DeriveKey(kBytes, exchangeHash, 'A', 16);
			receiveCounter = DeriveKey(kBytes, exchangeHash, 'B', 16);
			sendCipher = Ecb(DeriveKey(kBytes, exchangeHash, 'C', keyLength));
			receiveCipher = Ecb(DeriveKey(kBytes, exchangeHash, 'D', keyLength));
			sendMac = new HMACSHA256(DeriveKey(kBytes, exchangeHash, 'E', 32));
			receiveMac = new HMACSHA256(DeriveKey(kBytes, exchangeHash, 'F', 32));
			events.OnSslStatus("Key exchange " + kex + ", host key " + hostKeyAlg + ", cipher " + cipher + ".");
		}

		/// <summary>
		/// Client order wins: for a server list "aes256-ctr,aes128-ctr" the result is aes128-ctr,
		/// the client's first choice.
		/// </summary>
		private static string Choose(string client, string server)
		{
			List<string> offered = new List<string>(server.Split(','));
			foreach (string name in client.Split(',')) if (offered.Contains(name)) return name;
			throw new ArchiveException(300, "No common SSH algorithm among: " + server);
		}

		/// <summary>
		/// Uncompressed point 0x04, X, Y: 65 bytes for P-256.
		/// </summary>
		private static byte[] Point(ECPoint q)
		{
			byte[] point = new byte[1 + q.X.Length + q.Y.Length];
			point[0] = 4;
			Buffer.BlockCopy(q.X, 0, point, 1, q.X.Length);
			Buffer.BlockCopy(q.Y, 0, point, 1 + q.X.Length, q.Y.Length);
			return point;
		}

		private static ECPoint FromPoint(byte[] point)
		{
			// Expects the 0x04 prefix and equal halves: 65 bytes give a 32-byte X and Y.
			int size = (point.Length - 1) / 2;
			ECPoint q = new ECPoint { X = new byte[size], Y = new byte[size] };
			Buffer.BlockCopy(point, 1, q.X, 0, size);
			Buffer.BlockCopy(point, 1 + size, q.Y, 0, size);
			return q;
		}

		/// <summary>
		/// First block is SHA256(K, H, letter, session id); each extension hashes K, H and all key
		/// bytes so far, so the loop runs only for lengths above 32 and a 16-byte IV is the first
		/// 16 bytes of one hash.
		/// </summary>
		private byte[] DeriveKey(byte[] k, byte[] hash, char letter, int length)
		{
			SshWriter first = new SshWriter();
			first.Bytes(k);
			first.Bytes(hash);
			first.Byte(letter);
			first.Bytes(sessionId);
			byte[] key = SHA256.HashData(first.ToArray());
			while (key.Length < length)
			{
				SshWriter more = new SshWriter();
				more.Bytes(k);
				more.Bytes(hash);
				more.Bytes(key);
				byte[] extra = SHA256.HashData(more.ToArray());
				byte[] joined = new byte[key.Length + extra.Length];
				Buffer.BlockCopy(key, 0, joined, 0, key.Length);
				Buffer.BlockCopy(extra, 0, joined, key.Length, extra.Length);
				key = joined;
			}
			byte[] result = new byte[length];
			Buffer.BlockCopy(key, 0, result, 0, length);
			return result;
		}

		/// <summary>
		/// CTR is built by hand in Ctr; AES-ECB without padding only ever encrypts counter blocks,
		/// so an encryptor serves for both sending and receiving.
		/// </summary>
		private static ICryptoTransform Ecb(byte[] key)
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.ECB;
			aes.Padding = PaddingMode.None;
			aes.Key = key;
			return aes.CreateEncryptor();
		}

		private void VerifyHostKey(byte[] hostKey, byte[] signature, byte[] exchangeHash)
		{
			SshReader key = new SshReader(hostKey, 0);
			string keyType = key.String();
			SshReader sig = new SshReader(signature, 0);
			string sigType = sig.String();
			byte[] sigBlob = sig.StringBytes();
			bool valid;
			if (keyType == "ssh-rsa")
			{
				// The ssh-rsa blob holds exponent then modulus as mpints; Trim drops the sign byte
				// RSAParameters does not want. The signature name, not the negotiated host key
				// name, picks the hash, with plain ssh-rsa meaning SHA-1.
				byte[] exponent = key.StringBytes();
				byte[] modulus = key.StringBytes();
				using (RSA rsa = RSA.Create())
				{
					rsa.ImportParameters(new RSAParameters { Exponent = Trim(exponent), Modulus = Trim(modulus) });
					HashAlgorithmName alg = sigType == "rsa-sha2-512" ? HashAlgorithmName.SHA512 : sigType == "rsa-sha2-256" ? HashAlgorithmName.SHA256 : HashAlgorithmName.SHA1;
					valid = rsa.VerifyData(exchangeHash, sigBlob, alg, RSASignaturePadding.Pkcs1);
				}
			}
			else if (keyType == "ecdsa-sha2-nistp256")
			{
				// Skips the curve identifier string, then reads the public point.
				key.String();
				ECPoint q = FromPoint(key.StringBytes());
				SshReader rs = new SshReader(sigBlob, 0);
				// SSH sends r and s as mpints, .NET wants IEEE P1363 with 32 bytes each,
				// right-aligned: a 33-byte r with a sign byte trims to 32 and fills offset 0, a
				// 31-byte r starts at offset 1.
				byte[] p1363 = new byte[64];
				byte[] rPart = Trim(rs.StringBytes());
				byte[] sPart = Trim(rs.StringBytes());
				Buffer.BlockCopy(rPart, 0, p1363, 32 - rPart.Length, rPart.Length);
				Buffer.BlockCopy(sPart, 0, p1363, 64 - sPart.Length, sPart.Length);
				using (ECDsa ecdsa = ECDsa.Create(new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = q }))
					valid = ecdsa.VerifyData(exchangeHash, p1363, HashAlgorithmName.SHA256);
			}
			else
			{
				throw new ArchiveException(300, "Unsupported SSH host key type " + keyType + ".");
			}
			if (!valid) throw new ArchiveException(300, "The server's host key signature is not valid.");
			// MD5 over the whole host key blob, written as lowercase hex pairs joined by colons.
			string fingerprint = BitConverter.ToString(MD5.HashData(hostKey)).Replace('-', ':').ToLowerInvariant();
			// The sink accepts by setting accept[0]; leaving it false rejects the key.
			bool[] accept = new bool[] { false };
			events.OnFingerprintCheck(hostKey, fingerprint, keyType, "", "", "", accept);
			if (!accept[0]) throw new ArchiveException(300, "The server's host key was not accepted (fingerprint " + fingerprint + ").");
		}

		/// <summary>
		/// Drops leading zero bytes but keeps at least one, so an all-zero value becomes a single 0
		/// byte.
		/// </summary>
		private static byte[] Trim(byte[] value)
		{
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0) start++;
			byte[] result = new byte[value.Length - start];
			Buffer.BlockCopy(value, start, result, 0, result.Length);
			return result;
		}

		private void Authenticate()
		{
			// A service request for ssh-userauth must be answered by SERVICE_ACCEPT (6) before any
			// userauth request.
			SshWriter service = new SshWriter(5);
			service.String("ssh-userauth");
			SendPacket(service.ToArray());
			if (ReadPacketSkipping()[0] != 6) throw new ArchiveException(300, "The server refused the authentication service.");
			// PEM text in privateKey takes precedence over the file at keyPath; a failed public
			// key attempt falls through to password, then to keyboard-interactive.
			string key = privateKey.Length > 0 ? privateKey : keyPath.Length > 0 ? File.ReadAllText(keyPath) : "";
			if (key.Length > 0 && TryPublicKey(key)) return;
			SshWriter request = UserAuth("password");
			request.Byte(0);
			request.String(password);
			SendPacket(request.ToArray());
			if (AuthResult()) return;
			SshWriter interactive = UserAuth("keyboard-interactive");
			// Empty language and submethods fields; the server then sends INFO_REQUEST (60) rounds
			// until success (52) or failure.
			interactive.String("");
			interactive.String("");
			SendPacket(interactive.ToArray());
			while (true)
			{
				byte[] packet = ReadAuthPacket();
				if (packet[0] == 52) return;
				if (packet[0] != 60) throw new ArchiveException(300, "SSH authentication failed for user '" + user + "'.");
				// Skips name, instruction and language tag; every prompt is answered with the
				// password, whatever it asks.
				SshReader info = new SshReader(packet, 1);
				info.String();
				info.String();
				info.String();
				int prompts = (int)info.UInt();
				SshWriter answer = new SshWriter(61);
				answer.UInt((uint)prompts);
				for (int p = 0; p < prompts; p++) answer.String(password);
				SendPacket(answer.ToArray());
			}
		}

		/// <summary>
		/// Signs in the first request (flag 1) without a query. The signed data is the session id
		/// as a string followed by the request built so far, and the rsa-sha2-256 signature is then
		/// appended to that same request; the key blob stays typed ssh-rsa.
		/// </summary>
		private bool TryPublicKey(string pem)
		{
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportFromPem(pem);
				RSAParameters p = rsa.ExportParameters(false);
				SshWriter blob = new SshWriter();
				blob.String("ssh-rsa");
				blob.MPInt(p.Exponent);
				blob.MPInt(p.Modulus);
				SshWriter request = UserAuth("publickey");
				request.Byte(1);
				request.String("rsa-sha2-256");
				request.StringBytes(blob.ToArray());
				SshWriter signed = new SshWriter();
				signed.StringBytes(sessionId);
				signed.Bytes(request.ToArray());
				SshWriter signature = new SshWriter();
				signature.String("rsa-sha2-256");
				signature.StringBytes(rsa.SignData(signed.ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
				request.StringBytes(signature.ToArray());
				SendPacket(request.ToArray());
			}
			return AuthResult();
		}

		/// <summary>
		/// Header of every method: user name, the ssh-connection service, then the method name.
		/// </summary>
		private SshWriter UserAuth(string method)
		{
			SshWriter request = new SshWriter(50);
			request.String(user);
			request.String("ssh-connection");
			request.String(method);
			return request;
		}

		/// <summary>
		/// Any answer other than success (52), failure or 60 alike, counts as a failed attempt.
		/// </summary>
		private bool AuthResult()
		{
			return ReadAuthPacket()[0] == 52;
		}

		private byte[] ReadAuthPacket()
		{
			while (true)
			{
				byte[] packet = ReadPacketSkipping();
				// Banners can come at any point during authentication; they go to the sink and are
				// skipped.
				if (packet[0] == 53)
				{
					events.OnBanner(new SshReader(packet, 1).String());
					continue;
				}
				if (packet[0] == 51 || packet[0] == 52 || packet[0] == 60) return packet;
				throw new ArchiveException(300, "Unexpected SSH message " + packet[0] + " during authentication.");
			}
		}

		/// <summary>Opens a direct-tcpip channel to host:port and answers its id.</summary>
		public string B(string remoteHost, int remotePort, string originHost, int originPort)
		{
			if (status != 2) throw new ArchiveException(300, "Not connected to the SSH server.");
			Channel channel = new Channel();
			lock (stateLock)
			{
				// Local ids come from a counter and are not reused within a session.
				channel.Local = nextChannel++;
				channels[channel.Local] = channel;
			}
			SshWriter open = new SshWriter(90);
			open.String("direct-tcpip");
			open.UInt((uint)channel.Local);
			// Advertised receive window 2097152 and max packet 32768; Dispatch returns credit for
			// each data packet, so the window stays at this size.
			open.UInt(2097152);
			open.UInt(32768);
			open.String(remoteHost);
			open.UInt((uint)remotePort);
			open.String(originHost);
			open.UInt((uint)originPort);
			SendPacket(open.ToArray());
			lock (stateLock)
			{
				// Monitor.Wait releases the lock so the reader can record confirmation (91) or
				// failure (92); the 100 ms wakeups check the deadline, and an infinite timeout
				// becomes int.MaxValue ms.
				DateTime limit = DateTime.UtcNow.AddMilliseconds(TimeoutMs == Timeout.Infinite ? int.MaxValue : TimeoutMs);
				while (channel.Remote < 0 && !channel.Failed && status == 2)
				{
					if (!Monitor.Wait(stateLock, 100) && DateTime.UtcNow > limit) break;
				}
				// A timeout, refusal or dropped session all leave Remote at -1; the channel is
				// forgotten and the server's reason, if any, is appended.
				if (channel.Remote < 0)
				{
					channels.Remove(channel.Local);
					throw new ArchiveException(300, "Could not open the SSH channel to " + remoteHost + ":" + remotePort + ". " + channel.Error);
				}
			}
			string id = channel.Local.ToString();
			events.OnChannelOpened(id);
			return id;
		}

		public void i(string channelId, byte[] payload)
		{
			i(channelId, payload, 0, payload.Length);
		}

		/// <summary>Sends data on a channel, waiting for window space as needed.</summary>
		public void i(object channelId, byte[] data, int offset, int count)
		{
			Channel channel = Find(channelId);
			// For 50000 bytes with MaxPacket 32768 and Window 40000 the chunks are 32768, then
			// 7232, then a wait for WINDOW_ADJUST before the last 10000. The window is reserved
			// under the lock before sending, so concurrent senders share it.
			while (count > 0)
			{
				int chunk;
				lock (stateLock)
				{
					while (channel.Window <= 0 && !channel.Closed && status == 2) Monitor.Wait(stateLock, 100);
					// Closing the channel or the session wakes the wait and ends the send with an
					// error, even after some chunks went out.
					if (channel.Closed || status != 2) throw new ArchiveException(300, "The SSH channel is closed.");
					chunk = (int)Math.Min(Math.Min(count, channel.MaxPacket), channel.Window);
					channel.Window -= chunk;
				}
				SshWriter packet = new SshWriter(94);
				packet.UInt((uint)channel.Remote);
				byte[] part = new byte[chunk];
				Buffer.BlockCopy(data, offset, part, 0, chunk);
				packet.StringBytes(part);
				SendPacket(packet.ToArray());
				offset += chunk;
				count -= chunk;
			}
		}

		/// <summary>Closes a channel.</summary>
		public void Sq(string channelId)
		{
			Channel channel;
			lock (stateLock)
			{
				int local;
				// Unknown or already closed ids are ignored, so a second close does nothing.
				if (!int.TryParse(channelId, out local) || !channels.TryGetValue(local, out channel)) return;
				channels.Remove(local);
				channel.Closed = true;
				Monitor.PulseAll(stateLock);
			}
			// CHANNEL_CLOSE goes out only for a confirmed channel; marking Closed first has
			// already woken any sender waiting for window space.
			if (status == 2 && channel.Remote >= 0)
			{
				SshWriter close = new SshWriter(97);
				close.UInt((uint)channel.Remote);
				SendPacket(close.ToArray());
			}
		}

		private Channel Find(object channelId)
		{
			int local;
			Channel channel;
			lock (stateLock)
			{
				// Null, non-numeric and unknown ids all throw.
				if (channelId == null || !int.TryParse(channelId.ToString(), out local) || !channels.TryGetValue(local, out channel))
					throw new ArchiveException(300, "Unknown SSH channel '" + channelId + "'.");
			}
			return channel;
		}

		/// <summary>Disconnects.</summary>
		public void v()
		{
			// DISCONNECT with reason 11 (by application) is best effort; a send failure is ignored
			// because the socket is closed next anyway.
			if (status == 2)
			{
				try
				{
					SshWriter bye = new SshWriter(1);
					bye.UInt(11);
					bye.String("Closed by client.");
					bye.String("");
					SendPacket(bye.ToArray());
				}
				catch (Exception)
				{
				}
			}
			Close(0, "Disconnected.");
		}

		public void Dispose()
		{
			v();
		}

		/// <summary>
		/// Shared by v, connect failure, the reader and a server DISCONNECT. Setting status to 0
		/// and pulsing makes B and i give up with errors; OnDisconnected fires only for the call
		/// that found a connection, so a later Close stays silent.
		/// </summary>
		private void Close(int code, string description)
		{
			bool wasConnected;
			lock (stateLock)
			{
				wasConnected = status != 0;
				status = 0;
				foreach (Channel channel in channels.Values) channel.Closed = true;
				channels.Clear();
				Monitor.PulseAll(stateLock);
			}
			// Closing the socket also makes a reader blocked in Read fail and leave its loop.
			if (socket != null) socket.Close();
			socket = null;
			if (wasConnected) events.OnDisconnected(code, description);
		}

		private void ReadLoop()
		{
			try
			{
				while (status == 2)
				{
					byte[] packet = ReadPacket();
					Dispatch(packet);
				}
			}
			catch (Exception ex)
			{
				// Errors after v or Close set status to 0 come from the closed socket and are not
				// reported.
				if (status == 2)
				{
					events.OnSocketError(300, ex.Message);
					Close(300, ex.Message);
				}
			}
		}

		/// <summary>
		/// Runs on the reader thread; message types not handled here, extended data among them, are
		/// dropped.
		/// </summary>
		private void Dispatch(byte[] packet)
		{
			SshReader r = new SshReader(packet, 1);
			switch (packet[0])
			{
				case 1:
					r.UInt();
					Close(0, "Disconnected by server: " + r.String());
					return;
				case 80:
					r.String();
					// Every global request is refused when a reply is wanted; the want-reply byte
					// follows the request name.
					if (r.Byte() != 0) SendPacket(new byte[] { 82 });
					return;
				case 91:
				{
					Channel channel = Local(r.UInt());
					lock (stateLock)
					{
						// The recipient field is our local id; the server's own id, its initial
						// window and max packet follow, max packet capped at 32768.
						channel.Remote = (int)r.UInt();
						channel.Window = r.UInt();
						channel.MaxPacket = (int)Math.Min(r.UInt(), 32768u);
						Monitor.PulseAll(stateLock);
					}
					return;
				}
				case 92:
				{
					Channel channel = Local(r.UInt());
					lock (stateLock)
					{
						// Skips the reason code; the description becomes the error text B reports.
						r.UInt();
						channel.Error = r.String();
						channel.Failed = true;
						Monitor.PulseAll(stateLock);
					}
					return;
				}
				case 93:
				{
					Channel channel = Local(r.UInt());
					lock (stateLock)
					{
						channel.Window += r.UInt();
						Monitor.PulseAll(stateLock);
					}
					return;
				}
				case 94:
				{
					Channel channel = Local(r.UInt());
					byte[] data = r.StringBytes();
					// Data for a closed or unknown channel is dropped without returning window
					// credit.
					if (channel.Closed) return;
					events.OnChannelData(channel.Local.ToString(), data);
					// Credit for exactly the bytes delivered goes back at once, restoring the
					// server's view of our window to 2097152.
					SshWriter adjust = new SshWriter(93);
					adjust.UInt((uint)channel.Remote);
					adjust.UInt((uint)data.Length);
					SendPacket(adjust.ToArray());
					return;
				}
				case 96:
					// EOF is reported even for an unknown id, through the closed Channel that
					// Local creates.
					events.OnChannelEof(Local(r.UInt()).Local.ToString());
					return;
				case 97:
				{
					Channel channel = Local(r.UInt());
					string id = channel.Local.ToString();
					bool known;
					// If Sq already removed the channel, our CLOSE went out and this is the
					// server's answer, so nothing more is sent; otherwise the server closed first
					// and is answered.
					lock (stateLock) known = channels.Remove(channel.Local);
					if (known && channel.Remote >= 0)
					{
						SshWriter close = new SshWriter(97);
						close.UInt((uint)channel.Remote);
						SendPacket(close.ToArray());
					}
					lock (stateLock)
					{
						channel.Closed = true;
						Monitor.PulseAll(stateLock);
					}
					events.OnChannelClosed(id);
					return;
				}
				case 98:
				{
					Channel channel = Local(r.UInt());
					r.String();
					// Channel requests that want a reply get CHANNEL_FAILURE (100).
					if (r.Byte() != 0)
					{
						SshWriter failure = new SshWriter(100);
						failure.UInt((uint)channel.Remote);
						SendPacket(failure.ToArray());
					}
					return;
				}
			}
		}

		/// <summary>
		/// Unknown numbers get a new, already closed Channel that is not stored, so Dispatch needs
		/// no null checks and data for it is dropped.
		/// </summary>
		private Channel Local(uint number)
		{
			lock (stateLock)
			{
				Channel channel;
				if (channels.TryGetValue((int)number, out channel)) return channel;
			}
			return new Channel { Local = (int)number, Closed = true };
		}

		/// <summary>
		/// Used only during the handshake: IGNORE (2) and DEBUG (4) are skipped and DISCONNECT
		/// becomes an error carrying the server's description.
		/// </summary>
		private byte[] ReadPacketSkipping()
		{
			while (true)
			{
				byte[] packet = ReadPacket();
				if (packet[0] == 2 || packet[0] == 4) continue;
				if (packet[0] == 1)
				{
					SshReader r = new SshReader(packet, 1);
					r.UInt();
					throw new ArchiveException(300, "Disconnected by server: " + r.String());
				}
				return packet;
			}
		}

		/// <summary>
		/// Block size is 8 before keys, 16 with AES; padding makes 5 + payload + padding a multiple
		/// of it, at least 4 bytes: a 1-byte payload at block 8 gets 8 - 6 = 2, raised to 10,
		/// giving a 16-byte packet with length field 12.
		/// </summary>
		private void SendPacket(byte[] payload)
		{
			lock (sendLock)
			{
				int block = sendCipher != null ? 16 : 8;
				int padding = block - ((payload.Length + 5) % block);
				if (padding < 4) padding += block;
				byte[] packet = new byte[5 + payload.Length + padding];
				int length = packet.Length - 4;
				packet[0] = (byte)(length >> 24);
				packet[1] = (byte)(length >> 16);
				packet[2] = (byte)(length >> 8);
				packet[3] = (byte)length;
				packet[4] = (byte)padding;
				Buffer.BlockCopy(payload, 0, packet, 5, payload.Length);
				RandomNumberGenerator.Fill(new Span<byte>(packet, 5 + payload.Length, padding));
				byte[] mac = null;
				if (sendMac != null)
				{
					// MAC over sequence number and plaintext packet, then the packet is encrypted
					// in place; the MAC follows it unencrypted.
					mac = sendMac.ComputeHash(Join(SequenceBytes(sendSequence), packet));
					Ctr(sendCipher, sendCounter, packet, 0, packet.Length);
				}
				// Every packet advances the sequence number, those sent in clear too.
				sendSequence++;
				stream.Write(packet, 0, packet.Length);
				if (mac != null) stream.Write(mac, 0, mac.Length);
				stream.Flush();
			}
		}

		/// <summary>
		/// The first block is decrypted alone to learn the length, then the rest with the counter
		/// continuing; lengths outside 5 to 262144 are refused before allocating.
		/// </summary>
		private byte[] ReadPacket()
		{
			int block = receiveCipher != null ? 16 : 8;
			byte[] first = ReadExactly(block);
			if (receiveCipher != null) Ctr(receiveCipher, receiveCounter, first, 0, first.Length);
			int length = (first[0] << 24) | (first[1] << 16) | (first[2] << 8) | first[3];
			if (length < 5 || length > 262144) throw new ArchiveException(300, "Invalid SSH packet length " + length + ".");
			byte[] packet = new byte[length + 4];
			Buffer.BlockCopy(first, 0, packet, 0, block);
			byte[] rest = ReadExactly(packet.Length - block);
			if (receiveCipher != null) Ctr(receiveCipher, receiveCounter, rest, 0, rest.Length);
			Buffer.BlockCopy(rest, 0, packet, block, rest.Length);
			if (receiveMac != null)
			{
				byte[] mac = ReadExactly(32);
				// Compared in fixed time against the HMAC over sequence number and decrypted
				// packet.
				byte[] expected = receiveMac.ComputeHash(Join(SequenceBytes(receiveSequence), packet));
				if (!CryptographicOperations.FixedTimeEquals(mac, expected)) throw new ArchiveException(300, "SSH packet integrity check failed.");
			}
			receiveSequence++;
			int padding = packet[4];
			// Payload is the length minus the padding-length byte and the padding; an empty
			// payload has no message type and is rejected.
			byte[] payload = new byte[length - padding - 1];
			Buffer.BlockCopy(packet, 5, payload, 0, payload.Length);
			if (payload.Length == 0) throw new ArchiveException(300, "Empty SSH packet.");
			return payload;
		}

		/// <summary>
		/// Loops over partial reads; end of stream throws, and a ReceiveTimeout surfaces as an
		/// IOException from Read.
		/// </summary>
		private byte[] ReadExactly(int count)
		{
			byte[] buffer = new byte[count];
			int done = 0;
			while (done < count)
			{
				int read = stream.Read(buffer, done, count - done);
				if (read <= 0) throw new ArchiveException(300, "The SSH server closed the connection.");
				done += read;
			}
			return buffer;
		}

		/// <summary>
		/// Each 16 bytes are XORed with AES(counter), then the counter rises as a 128-bit
		/// big-endian number with carry: 00 FF at the end becomes 01 00. A trailing partial block
		/// still uses a full counter step.
		/// </summary>
		private static void Ctr(ICryptoTransform cipher, byte[] counter, byte[] data, int offset, int count)
		{
			byte[] keyStream = new byte[16];
			for (int i = 0; i < count; i += 16)
			{
				cipher.TransformBlock(counter, 0, 16, keyStream, 0);
				for (int j = 0; j < 16 && i + j < count; j++) data[offset + i + j] ^= keyStream[j];
				for (int c = 15; c >= 0 && ++counter[c] == 0; c--) { }
			}
		}

		/// <summary>
		/// Big-endian uint32; SshWriter.UInt writes through it too.
		/// </summary>
		private static byte[] SequenceBytes(uint sequence)
		{
			return new byte[] { (byte)(sequence >> 24), (byte)(sequence >> 16), (byte)(sequence >> 8), (byte)sequence };
		}

		private static byte[] Join(byte[] a, byte[] b)
		{
			byte[] joined = new byte[a.Length + b.Length];
			Buffer.BlockCopy(a, 0, joined, 0, a.Length);
			Buffer.BlockCopy(b, 0, joined, a.Length, b.Length);
			return joined;
		}

		/// <summary>Builds an SSH message: bytes, uint32, strings and mpints.</summary>
		private sealed class SshWriter
		{
			private readonly MemoryStream data = new MemoryStream();

			public SshWriter() { }
			public SshWriter(int messageType) { Byte(messageType); }
			public void Byte(int value) { data.WriteByte((byte)value); }
			public void Bytes(byte[] value) { data.Write(value, 0, value.Length); }
			public void UInt(uint value) { Bytes(SequenceBytes(value)); }
			public void StringBytes(byte[] value) { UInt((uint)value.Length); Bytes(value); }
			public void String(string value) { StringBytes(Encoding.UTF8.GetBytes(value ?? "")); }

			/// <summary>An unsigned big-endian integer as an mpint (a leading zero when the top bit is set).</summary>
			public void MPInt(byte[] value)
			{
				byte[] trimmed = Trim(value);
				// Zero is an empty mpint with length 0; a set top bit gets a leading 0 so the
				// value stays positive, e.g. 0x80 is written as 00 00 00 02 00 80.
				if (trimmed.Length == 1 && trimmed[0] == 0) { UInt(0); return; }
				if ((trimmed[0] & 0x80) != 0) trimmed = Join(new byte[] { 0 }, trimmed);
				StringBytes(trimmed);
			}

			public byte[] ToArray() { return data.ToArray(); }
		}

		/// <summary>Reads an SSH message from a position.</summary>
		private sealed class SshReader
		{
			private readonly byte[] data;
			private int position;

			public SshReader(byte[] data, int position)
			{
				this.data = data;
				this.position = position;
			}

			public int Byte() { return data[position++]; }

			public uint UInt()
			{
				uint value = (uint)((data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3]);
				position += 4;
				return value;
			}

			public byte[] StringBytes()
			{
				// A length of 2^31 or more turns negative in the cast and is rejected, like an
				// overrun, as a malformed message.
				int length = (int)UInt();
				if (length < 0 || position + length > data.Length) throw new ArchiveException(300, "Malformed SSH message.");
				byte[] value = new byte[length];
				Buffer.BlockCopy(data, position, value, 0, length);
				position += length;
				return value;
			}

			public string String() { return Encoding.UTF8.GetString(StringBytes()); }
		}
	}
}
