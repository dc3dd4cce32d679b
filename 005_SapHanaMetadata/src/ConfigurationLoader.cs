/*
 * Manages one client connection for an owner, which receives every event. The connection goes
 * straight to the remote host or first through an HTTP CONNECT, SOCKS4 or SOCKS5 firewall, and may
 * then switch to TLS. After connecting, a background thread reads the stream and hands the owner
 * pieces of at most maxLineLength bytes. Failures pass through Fail, which records the code and
 * text that K() and J() return, and O() closes the connection once, however many threads call it.
 * Defaults sets the starting state, and u() restores it after closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace SapHana.Metadata {
  /// <summary>
  /// The TCP client under SecureTcpClient, read off its calls: B reads ("Name") or sets
  /// ("Name=Value") a setting; e/y the remote host, u(int) the port, R the timeout in seconds,
  /// C the SSL start mode ("NONE" or "AUTOMATIC"; O(bool) switches between them), P a firewall
  /// (type 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5, as the FirewallType setting lists them), t(file)
  /// and K trust a server certificate, J/D the local address and port, W keep-alive, m the largest
  /// piece handed to DispatchData, q the read buffer size. t() connects, G sends, O() disconnects,
  /// u() disconnects and restores the defaults; K() and J() give the last error code and text, L()
  /// the length of the last piece received. Events go to the owner.
  /// </summary>
  internal sealed class ConfigurationLoader : IDisposable {
    /// <summary>
    /// Static, so every instance shares it, and Defaults never resets it.
    /// </summary>
    private static bool useFipsCompliantApi;
    private readonly SecureTcpClient owner;
    /// <summary>
    /// Each "Name=Value" given to B is kept here under its trimmed name, matched without regard to
    /// case; v() also stores SSLKey here.
    /// </summary>
    private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The only roots IsTrusted accepts; Trust and t(file) add to them, and Defaults empties them.
    /// </summary>
    private readonly X509Certificate2Collection trusted = new X509Certificate2Collection();
    private string remoteHost, localHost, sslStartMode, firewallServer, firewallUser, firewallPassword;
    /// <summary>
    /// lastLength is written by the reader thread for each piece it hands on and read back through
    /// L().
    /// </summary>
    private int remotePort, localPort, timeout, maxLineLength, bufferSize, firewallType, errorCode, lastLength;
    private bool keepAlive;
    private TcpClient client;
    private Stream stream;
    private string error = "";

    public ConfigurationLoader() : this(null) {
    }

    public ConfigurationLoader(SecureTcpClient owner) {
      this.owner = owner;
      this.Defaults();
    }

    private void Defaults() {
      this.settings.Clear();
      this.trusted.Clear();
      this.remoteHost = this.localHost = this.firewallServer = this.firewallUser = this.firewallPassword = null;
      this.sslStartMode = "NONE";
      this.remotePort = this.localPort = this.firewallType = this.errorCode = this.lastLength = 0;
      this.timeout = 60;
      this.maxLineLength = 2048;
      this.bufferSize = 65536;
      this.keepAlive = false;
      this.error = "";
    }

    /// <summary>
    /// The name is the text before the first '=', trimmed. Without '=' the setting is read: three
    /// names come from fields, and any other name comes from the stored text or is "". For example,
    /// "MaxLineLength = 0x400" sets maxLineLength to 1024 and stores "0x400". If the number cannot
    /// be parsed, the exception comes before anything is stored.
    /// </summary>
    public string B(string setting) {
      int eq = setting.IndexOf('=');
      string name = (eq < 0 ? setting : setting.Substring(0, eq)).Trim();
      if (eq < 0) {
        switch (name.ToLowerInvariant()) {
          case "usefipscompliantapi": return useFipsCompliantApi ? "true" : "false";
          case "maxlinelength": return this.maxLineLength.ToString();
          case "inbuffersize": return this.bufferSize.ToString();
          default: return this.settings.TryGetValue(name, out string known) ? known : "";
        }
      }
      string value = setting.Substring(eq + 1).Trim();
      switch (name.ToLowerInvariant()) {
        case "usefipscompliantapi": useFipsCompliantApi = ToBool(value); break;
        case "maxlinelength": this.maxLineLength = ToInt(value); break;
        case "inbuffersize": this.bufferSize = ToInt(value); break;
        // The value is trusted as a certificate, in PEM or base64 form.
        case "sslservercacerts": this.Trust(value); break;
      }
      this.settings[name] = value;
      return "";
    }

    public void W(bool keepAlive) { this.keepAlive = keepAlive; }
    public void e(string host) { this.remoteHost = host; }
    public void y(string host) { this.remoteHost = host; }
    public void u(int port) { this.remotePort = port; }
    public void R(int seconds) { this.timeout = seconds; }
    public void C(string mode) { this.sslStartMode = mode ?? "NONE"; }
    public void O(bool enabled) { this.sslStartMode = enabled ? "AUTOMATIC" : "NONE"; }
    public void m(int length) { this.maxLineLength = length; }
    public int m() { return this.maxLineLength; }
    public void q(int size) { this.bufferSize = size; }
    public void J(string address) { this.localHost = address; }
    public void D(int port) { this.localPort = port; }
    public void v(string key) { this.settings["SSLKey"] = key; }
    public bool F() { return this.client != null && this.client.Connected; }
    public int K() { return this.errorCode; }
    public string J() { return this.error; }
    public int L() { return this.lastLength; }

    public void P(int type, string server, string user, string password) {
      this.firewallType = type;
      this.firewallServer = server;
      this.firewallUser = user;
      this.firewallPassword = password;
    }

    /// <summary>Trusts the server certificate held in a file (DER or PEM).</summary>
    public void t(string file) {
      this.trusted.Add(X509CertificateLoader.LoadCertificateFromFile(file));
    }

    /// <summary>Trusts a server certificate given as PEM or base64 text.</summary>
    public void K(int certType, string encoded, string password, string subject) {
      this.Trust(encoded);
    }

    private void Trust(string encoded) {
      // The PEM marker selects ImportFromPem, which can add several certificates; any other text
      // is decoded from base64 as one DER certificate.
      if (encoded.Contains("-----BEGIN")) {
        this.trusted.ImportFromPem(encoded);
      } else {
        this.trusted.Add(X509CertificateLoader.LoadCertificate(Convert.FromBase64String(encoded)));
      }
    }

    /// <summary>
    /// Steps run in order: create the socket, bind, set keep-alive and the send timeout, connect
    /// (to the firewall when one is set), do the firewall handshake, start TLS, report, then start
    /// the reader. Any failure is recorded, closes the connection and is rethrown.
    /// </summary>
    public void t() {
      try {
        // UseIPv6 comes from the stored settings and fixes the address family of the whole socket.
        bool ipv6 = ToBool(this.B("UseIPv6"));
        this.client = new TcpClient(ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);
        if (!string.IsNullOrEmpty(this.localHost) || this.localPort > 0) {
          // When only a local port is set, the socket binds to the any-address of its family.
          IPAddress local = string.IsNullOrEmpty(this.localHost) ? (ipv6 ? IPAddress.IPv6Any : IPAddress.Any) : IPAddress.Parse(this.localHost);
          this.client.Client.Bind(new IPEndPoint(local, this.localPort));
        }
        this.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, this.keepAlive);
        this.client.SendTimeout = this.timeout * 1000;
        string host = this.remoteHost;
        int port = this.remotePort;
        if (this.firewallType != 0) {
          string[] parts = this.firewallServer.Split(':');
          host = parts[0];
          // "host:3128" connects to port 3128. With no port given, type 1 uses 80 and both SOCKS
          // types use 1080.
          port = parts.Length > 1 ? int.Parse(parts[1]) : (this.firewallType == 1 ? 80 : 1080);
        }
        // A timeout of 0 waits without limit; when the wait runs out, the TimeoutException is
        // recorded with code -1.
        this.client.ConnectAsync(host, port).WaitAsync(this.timeout > 0 ? TimeSpan.FromSeconds(this.timeout) : Timeout.InfiniteTimeSpan).GetAwaiter().GetResult();
        this.stream = this.client.GetStream();
        this.OpenFirewall();
        // Any mode except NONE, in any case, starts TLS right after connect and the firewall
        // handshake, under the name remoteHost.
        if (!"NONE".Equals(this.sslStartMode, StringComparison.OrdinalIgnoreCase)) {
          SslStream ssl = new SslStream(this.stream, false, this.ValidateServer);
          ssl.AuthenticateAsClient(this.remoteHost);
          this.stream = ssl;
          this.owner?.OnSslStatus("SSL negotiated: " + ssl.SslProtocol);
        }
        this.owner?.OnConnected(0, "OK");
        // The stream is handed to the thread as its identity; ReadLoop compares it with
        // this.stream to know whether its connection is still the current one.
        new Thread(this.ReadLoop) { IsBackground = true }.Start(this.stream);
      } catch (Exception ex) {
        this.Fail(ex);
        this.O();
        throw;
      }
    }

    private void OpenFirewall() {
      string target = this.remoteHost + ":" + this.remotePort;
      if (this.firewallType == 1) {
        string request = "CONNECT " + target + " HTTP/1.1\r\nHost: " + target + "\r\n";
        if (!string.IsNullOrEmpty(this.firewallUser)) {
          request += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(this.firewallUser + ":" + this.firewallPassword)) + "\r\n";
        }
        this.Write(Encoding.ASCII.GetBytes(request + "\r\n"));
        StringBuilder reply = new StringBuilder();
        // The reply is read one byte at a time up to the blank line, so that no tunnelled byte is
        // taken past the header.
        while (!reply.ToString().EndsWith("\r\n\r\n")) {
          reply.Append((char)this.ReadByte());
        }
        string status = reply.ToString().Split('\n')[0];
        // In "HTTP/1.1 200 Connection established" the second token is "200"; any other token,
        // another 2xx code included, fails.
        if (status.Split(' ').Length < 2 || status.Split(' ')[1] != "200") {
          throw new IOException("Firewall refused the tunnel: " + status.Trim());
        }
      } else if (this.firewallType == 2) {
        byte[] address = null;
        // SOCKS4 carries only an IPv4 address, so the name is resolved here and its first IPv4
        // address is used.
        foreach (IPAddress candidate in Dns.GetHostAddresses(this.remoteHost)) {
          if (candidate.AddressFamily == AddressFamily.InterNetwork) {
            address = candidate.GetAddressBytes();
            break;
          }
        }
        if (address == null) {
          throw new IOException("SOCKS4 needs an IPv4 address for " + this.remoteHost + ".");
        }
        // Version 4 and command 1 (connect), then the port in big-endian order: port 30015 becomes
        // 0x75, 0x3F. The address, user id and a NUL follow.
        List<byte> request = new List<byte> { 4, 1, (byte)(this.remotePort >> 8), (byte)this.remotePort };
        request.AddRange(address);
        request.AddRange(Encoding.ASCII.GetBytes(this.firewallUser ?? ""));
        request.Add(0);
        this.Write(request.ToArray());
        byte[] reply = this.ReadBytes(8);
        // The second byte of the 8-byte reply is 0x5A when the request is granted.
        if (reply[1] != 0x5A) {
          throw new IOException("SOCKS4 firewall refused the connection (code " + reply[1] + ").");
        }
      } else if (this.firewallType == 3) {
        bool login = !string.IsNullOrEmpty(this.firewallUser);
        // The request offers method 0 (no login), plus method 2 (user and password) when a user is
        // set.
        this.Write(login ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
        byte[] method = this.ReadBytes(2);
        // When the firewall picks method 2, the login uses sub-negotiation version 1 with
        // length-prefixed user and password, and a status byte of 0 means accepted.
        if (method[1] == 2) {
          byte[] user = Encoding.UTF8.GetBytes(this.firewallUser ?? "");
          byte[] password = Encoding.UTF8.GetBytes(this.firewallPassword ?? "");
          List<byte> auth = new List<byte> { 1, (byte)user.Length };
          auth.AddRange(user);
          auth.Add((byte)password.Length);
          auth.AddRange(password);
          this.Write(auth.ToArray());
          if (this.ReadBytes(2)[1] != 0) {
            throw new IOException("SOCKS5 firewall refused the login.");
          }
        } else if (method[1] != 0) {
          throw new IOException("SOCKS5 firewall accepts none of the offered login methods.");
        }
        byte[] host = Encoding.ASCII.GetBytes(this.remoteHost);
        // Address type 3 sends the host name, so the firewall resolves it.
        List<byte> request = new List<byte> { 5, 1, 0, 3, (byte)host.Length };
        request.AddRange(host);
        request.Add((byte)(this.remotePort >> 8));
        request.Add((byte)this.remotePort);
        this.Write(request.ToArray());
        byte[] reply = this.ReadBytes(4);
        if (reply[1] != 0) {
          throw new IOException("SOCKS5 firewall refused the connection (code " + reply[1] + ").");
        }
        // This skips the bound address and port: type 1 is 4+2 bytes, type 4 is 16+2, and any
        // other type gives a length byte followed by that many bytes plus 2.
        this.ReadBytes(reply[3] == 1 ? 6 : reply[3] == 4 ? 18 : this.ReadByte() + 2);
      }
    }

    private bool ValidateServer(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) {
      X509Certificate2 cert = new X509Certificate2(certificate);
      // The platform's verdict is accepted when it reports no errors; otherwise a chain to a
      // trusted root is needed. The owner gets the array and may overwrite accept[0] before it is
      // returned.
      bool[] accept = { errors == SslPolicyErrors.None || this.IsTrusted(cert) };
      this.owner?.OnServerAuthentication(cert.RawData, cert.Subject, cert.Issuer, errors.ToString(), accept);
      return accept[0];
    }

    private bool IsTrusted(X509Certificate2 cert) {
      if (this.trusted.Count == 0) {
        return false;
      }
      using (X509Chain custom = new X509Chain()) {
        // Only the trusted collection serves as roots, and revocation is not checked.
        custom.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        custom.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        custom.ChainPolicy.CustomTrustStore.AddRange(this.trusted);
        return custom.Build(cert);
      }
    }

    private void ReadLoop(object state) {
      Stream source = (Stream)state;
      byte[] buffer = new byte[this.bufferSize > 0 ? this.bufferSize : 65536];
      try {
        int read;
        while ((read = source.Read(buffer, 0, buffer.Length)) > 0) {
          // lastLength is the step: a 5000-byte read with maxLineLength 2048 gives pieces of 2048,
          // 2048 and 904. A limit of 0 or less hands on the whole read.
          for (int offset = 0; offset < read; offset += this.lastLength) {
            this.lastLength = this.maxLineLength > 0 ? Math.Min(this.maxLineLength, read - offset) : read - offset;
            byte[] piece = new byte[this.lastLength];
            Buffer.BlockCopy(buffer, offset, piece, 0, this.lastLength);
            this.owner?.DispatchData(piece, false);
          }
        }
      } catch (Exception ex) when (this.stream == source) {
        this.Fail(ex);
      } catch (Exception) {
      }
      // A clean end of stream (Read gives 0) on the current connection also closes it and raises
      // OnDisconnected.
      if (this.stream == source) {
        this.O();
      }
    }

    public void G(byte[] data, int offset, int count) {
      if (!this.F()) {
        throw new IOException("Not connected.");
      }
      try {
        // Each write is flushed. On failure the error is recorded and rethrown, but the connection
        // is left open.
        this.stream.Write(data, offset, count);
        this.stream.Flush();
      } catch (Exception ex) {
        this.Fail(ex);
        throw;
      }
    }

    public void O() {
      // The exchange makes only the first caller, whether the user's thread or the reader thread,
      // dispose and report.
      TcpClient open = Interlocked.Exchange(ref this.client, null);
      if (open == null) {
        return;
      }
      // Disposing the stream ends the blocked Read in ReadLoop, whose exception the filter then
      // drops.
      this.stream?.Dispose();
      this.stream = null;
      open.Dispose();
      this.owner?.OnDisconnected(this.errorCode, this.errorCode == 0 ? "Disconnected." : this.error);
    }

    public void u() {
      this.O();
      this.Defaults();
    }

    public void Dispose() {
      this.O();
    }

    private void Fail(Exception ex) {
      // A SocketException keeps its own code; any other exception is recorded as -1.
      this.errorCode = ex is SocketException socket ? socket.ErrorCode : -1;
      this.error = ex.Message;
      this.owner?.OnError(this.errorCode, this.error);
    }

    private void Write(byte[] data) {
      this.stream.Write(data, 0, data.Length);
    }

    private int ReadByte() {
      int b = this.stream.ReadByte();
      if (b < 0) {
        // An end of stream during a firewall handshake becomes an IOException, which t() catches.
        throw new IOException("Firewall closed the connection.");
      }
      return b;
    }

    private byte[] ReadBytes(int count) {
      byte[] data = new byte[count];
      for (int i = 0; i < count; i++) {
        data[i] = (byte)this.ReadByte();
      }
      return data;
    }

    private static bool ToBool(string value) {
      // Only "true" in any case or "1" is true; "yes" is false.
      return "true".Equals(value, StringComparison.OrdinalIgnoreCase) || value == "1";
    }

    private static int ToInt(string value) {
      // "0x1F" is read as hex, giving 31; any other text goes to int.Parse, which throws on bad
      // input.
      return value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
        ? Convert.ToInt32(value.Substring(2), 16)
        : int.Parse(value);
    }
  }
}
