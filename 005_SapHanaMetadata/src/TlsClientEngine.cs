using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace SapHana.Metadata
{
	/// <summary>
	/// A TLS client that is not tied to a socket: the encrypted bytes it produces go to the event
	/// sink (OnSshPayload) and the encrypted bytes received are fed in with G; decrypted data comes
	/// back through OnDataReceived. K runs the handshake (it blocks until done, so the bytes must
	/// arrive on another thread), P sends application data. Settings: m the enabled protocols
	/// (0xC0 TLS 1.0, 0x300 1.1, 0xC00 1.2, 0x3000 1.3), e the accepted server certificate ("*"
	/// any), J "Name=Value" settings (HostName names the server), K the proxy.
	/// </summary>
	internal sealed class TlsClientEngine : ComponentConfig
	{
		private readonly ITlsClientEvents events;
		private readonly object owner;
		private readonly Pipe pipe;
		private SslStream ssl;
		private bool enabled;
		private int protocols = 0xFC0;
		private string acceptedCert = "";
		private int proxyType;
		private string proxyServer = "";
		private string proxyUser = "";
		private string proxyPassword = "";

		public TlsClientEngine(ITlsClientEvents events, object owner)
		{
			this.events = events;
			this.owner = owner;
			pipe = new Pipe(this);
		}

		public void C(bool value) { enabled = value; }
		public void m(int value) { protocols = value; }
		public void e(string value) { acceptedCert = value ?? ""; }
		public string J(string setting) { return Config(setting); }

		public void K(int type, string server, string user, string password)
		{
			proxyType = type;
			proxyServer = server ?? "";
			proxyUser = user ?? "";
			proxyPassword = password ?? "";
		}

		/// <summary>Runs the TLS handshake, then starts delivering decrypted data.</summary>
		public void K()
		{
			if (!enabled) throw new ArchiveException(270, "TLS is not enabled.");
			ssl = new SslStream(pipe, false, Validate);
			string host = Config("HostName");
			events.OnSslStatusChanged("Starting TLS handshake with " + host + ".");
			try
			{
				ssl.AuthenticateAsClient(new SslClientAuthenticationOptions
				{
					TargetHost = host,
					EnabledSslProtocols = Protocols(protocols),
					CertificateRevocationCheckMode = X509RevocationMode.NoCheck
				});
			}
			catch (Exception ex)
			{
				events.OnSslError(270, ex.Message);
				throw new ArchiveException(270, "TLS handshake failed: " + ex.Message);
			}
			events.OnSslStatusChanged("TLS established: " + ssl.SslProtocol + ", " + ssl.NegotiatedCipherSuite + ".");
			events.OnEstablished();
			Thread reader = new Thread(ReadLoop);
			reader.IsBackground = true;
			reader.Start();
		}

		private void ReadLoop()
		{
			byte[] buffer = new byte[16384];
			try
			{
				int read;
				while ((read = ssl.Read(buffer, 0, buffer.Length)) > 0) events.OnDataReceived(buffer, 0, read);
			}
			catch (Exception ex)
			{
				if (!pipe.Closed) events.OnSslError(271, ex.Message);
			}
			events.OnClosed();
		}

		/// <summary>Encrypts and sends application data (the last argument is the record kind, 1 for data).</summary>
		public void P(byte[] data, int offset, int count, int kind)
		{
			if (ssl == null || !ssl.IsAuthenticated) throw new ArchiveException(270, "TLS is not established.");
			ssl.Write(data, offset, count);
			ssl.Flush();
		}

		/// <summary>Takes encrypted bytes received from the server.</summary>
		public void G(byte[] data, int offset, int count)
		{
			pipe.Feed(data, offset, count);
		}

		private bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (certificate == null) return false;
			byte[] encoded = certificate.GetRawCertData();
			bool[] accept = new bool[] { errors == SslPolicyErrors.None || acceptedCert == "*" };
			events.OnServerAuthentication(encoded, certificate.Subject, certificate.Issuer, errors.ToString(), accept);
			return accept[0];
		}

#pragma warning disable SYSLIB0039
		private static SslProtocols Protocols(int mask)
		{
			SslProtocols result = SslProtocols.None;
			if ((mask & 0xC0) != 0) result |= SslProtocols.Tls;
			if ((mask & 0x300) != 0) result |= SslProtocols.Tls11;
			if ((mask & 0xC00) != 0) result |= SslProtocols.Tls12;
			if ((mask & 0x3000) != 0) result |= SslProtocols.Tls13;
			return result;
		}
#pragma warning restore SYSLIB0039

		/// <summary>The byte stream under the TLS layer: reads wait for fed bytes, writes go to the sink.</summary>
		private sealed class Pipe : Stream
		{
			private readonly TlsClientEngine owner;
			private readonly Queue<byte[]> incoming = new Queue<byte[]>();
			private byte[] current;
			private int position;
			public bool Closed;

			public Pipe(TlsClientEngine owner)
			{
				this.owner = owner;
			}

			public void Feed(byte[] data, int offset, int count)
			{
				byte[] copy = new byte[count];
				Buffer.BlockCopy(data, offset, copy, 0, count);
				lock (incoming)
				{
					incoming.Enqueue(copy);
					Monitor.PulseAll(incoming);
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				lock (incoming)
				{
					while ((current == null || position >= current.Length) && !Closed)
					{
						if (incoming.Count > 0)
						{
							current = incoming.Dequeue();
							position = 0;
						}
						else Monitor.Wait(incoming);
					}
					if (current == null || position >= current.Length) return 0;
					int n = Math.Min(count, current.Length - position);
					Buffer.BlockCopy(current, position, buffer, offset, n);
					position += n;
					return n;
				}
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				owner.events.OnSshPayload(buffer, offset, count);
			}

			protected override void Dispose(bool disposing)
			{
				lock (incoming)
				{
					Closed = true;
					Monitor.PulseAll(incoming);
				}
				base.Dispose(disposing);
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
		}
	}
}
