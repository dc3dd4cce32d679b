/*
 * Sends HTTP requests and reads their responses over HTTP/1.0–1.1 sockets, HTTP/2 or HTTP/3
 * sessions, or System.Net.Http.HttpClient when UsePlatformHTTPClient is set. ExecuteMethod drives
 * a loop: it resets per-attempt state, computes server and proxy authorization, sends through
 * SendRequest, and repeats while a redirect or an authentication challenge calls for another
 * attempt. Responses on the socket path are parsed by ProcessResponseData, a state machine keyed
 * on ResponseState and bodyMode; ProcessEvent receives the same results for HTTP/2 and HTTP/3 as
 * numbered commands. HandleHeader turns headers into shared state such as redirectLocation,
 * challenges, framing and cookies, and CheckStatus turns the status line into exceptions. A URL
 * must be set (SetUrl or the verb wrappers) before Execute, and GetOrSetOption exposes most
 * settings by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;


namespace SapHana.Metadata
{
  internal class HttpRequestClient : AgentBase
  {
    /// <summary>
    /// Holds the request code ExecuteMethod is running: 1 GET, 2 POST, 3 HEAD, 4 reset, 5 PUT, 6
    /// DELETE, as its dispatch switch maps them. 0 means idle, and ExecuteMethod throws "Busy"
    /// while it is non-zero. CheckStatus may switch it to 1 mid-loop when a 303, or a 302 with
    /// GetOn302Redirect, must be followed with GET.
    /// </summary>
    private int currentMethod = 0;
    /// <summary>
    /// Response parser phase: 0 waits for a status line, 1 reads header lines, 2 reads the body,
    /// and 3 marks an HTTP/1 response complete. 4 is set only by ProcessEvent when a session
    /// signals the end. ReadResponse, SendHttp2 and SendHttp3 call ProcessPending in a loop until
    /// it reaches the value they wait for.
    /// </summary>
    protected internal int ResponseState = 0;
    /// <summary>
    /// Body framing: 0 no framing known yet, 1 Content-Length, 2 expecting a chunk-size line, 3
    /// inside chunk data, 4 reading trailer lines after the zero-size chunk, 5 reading the two
    /// bytes that follow each chunk. HandleHeader sets 1 or 2; ProcessResponseData and
    /// AdvanceChunkState move through the rest.
    /// </summary>
    private int bodyMode = 0;
    /// <summary>
    /// Where body bytes go: 1 appends them to responseBody, and 2 hands them to C instead (chosen
    /// when base.kj() is true and the status allows it). 0, set after such a write throws, drops
    /// them.
    /// </summary>
    protected internal int ReceiveMode = 0;
    /// <summary>
    /// Bytes still expected for the Content-Length body or the current chunk. In bodyMode 5 it
    /// counts down the two bytes that follow a chunk.
    /// </summary>
    private long remainingLength = 0;
    /// <summary>
    /// Counts body bytes as received on the wire, before decompression. It feeds progress events
    /// and the final "Bytes Transferred" log line.
    /// </summary>
    private long bytesReceived = 0;
    /// <summary>
    /// A broader tally than bytesReceived: it also adds header bytes through OnHeaderBytes and,
    /// when compressor.X() is non-null, decompressed sizes.
    /// </summary>
    private long transferredCount = 0;
    /// <summary>
    /// Decides the Connection header and whether ExecuteMethod drops the connection after each
    /// attempt. SetKeepAlive refuses changes while connected.
    /// </summary>
    private bool keepAlive = false;
    /// <summary>
    /// Once set, BuildRequestHeaders stops adding "Connection: close", so the rest of a challenge
    /// handshake can use the same socket. ResetRequestState and SetAuthMode preset it to true for
    /// auth modes 4 and 5.
    /// </summary>
    private bool authHeaderSeen = false;
    private bool allowCompression = true;
    private bool useChunked = false;
    private bool useIdns = false;
    private bool preserveConnection = false;
    private bool alwaysFireStartTransfer = false;
    private bool fireTransferForProxyAuthErrors = false;
    private bool calculateAuthorization = true;
    private string url = "";
    private string scheme = "";
    private string host = "";
    private string requestTarget = "";
    /// <summary>
    /// Passed to StringUtil2.I by ParseUrl on every URL parse. ResetState recreates it and
    /// configures it through its R and G calls.
    /// </summary>
    private DigestCalculator urlCodec = null;
    private bool encodeUrl = false;
    private bool encodeQueryString = true;
    private bool encodeRedirectLocation = false;
    private bool getOn302Redirect = false;
    /// <summary>
    /// 0 never follows, 1 follows any Location, and 2 follows only when the target keeps the
    /// current scheme (see HandleRedirect). ApplyUrl also uses it to decide whether credentials are
    /// replaced on a redirect.
    /// </summary>
    private int followRedirects = 0;
    /// <summary>
    /// Set by HandleHeader only for a 3xx status while following is enabled. While it is non-empty,
    /// body bytes are drained without being stored and the start/end transfer events are skipped.
    /// </summary>
    private string redirectLocation = "";
    private string user = "";
    private string password = "";
    private string authorization = "";
    private string acceptTypes = "";
    private string acceptEncoding = "gzip, deflate";
    private string fromAddress = "";
    private string ifModifiedSince = "";
    private string referer = "";
    private string pragma = "";
    private string otherHeaders = "";
    protected internal string statusLine = "";
    private string httpVersion = "1.1";
    private string userAgent = "IPWorks HTTP Component - www.nsoftware.com";
    private bool usePlatformClient = false;
    private bool disconnectRequested = false;
    private bool suppressDataEvents = false;
    private bool append = false;
    /// <summary>
    /// Number of authentication retries made so far in this Execute call. Digest retries only while
    /// it is 0, and Execute resets it in a finally block.
    /// </summary>
    private int authAttempts = 0;
    /// <summary>
    /// The version actually used on the wire. SendRequest seeds it from httpVersion, and SendHttp2
    /// drops it to "1.1" when ALPN does not agree on h2; BuildRequestHeaders and
    /// ProcessResponseData both consult it.
    /// </summary>
    private string negotiatedVersion = "";
    private string wwwAuthenticate = "";
    private string proxyAuthenticate = "";
    /// <summary>
    /// Scheme word taken from the first token of an NTLM or Negotiate challenge.
    /// ComputeAuthorization and ComputeProxyAuthorization prefix the mode-4 authorization value
    /// with it.
    /// </summary>
    private string authPackage = "NTLM";
    /// <summary>
    /// Token that followed the scheme word in the last NTLM or Negotiate challenge. It is empty
    /// before the first challenge, and ComputeAuthorization clears it whenever the client is not
    /// connected.
    /// </summary>
    private string challengeToken = "";
    private bool preAuthenticate = false;
    private bool postDataAfterNegotiate = true;
    private bool dontClearCookies = false;
    private bool proxyPreAuthenticate = false;
    private bool reuseDigest = false;
    private DigestAuth serverDigest = new DigestAuth();
    private DigestAuth proxyDigest = new DigestAuth();
    private Http2Session http2 = null;
    private Http3Session http3 = null;
    private int port = 80;
    private int defaultPort = 80;
    protected internal string defaultScheme = "http";
    /// <summary>
    /// Request body bytes sent ahead of any upload stream or attached file. Its length is part of
    /// every computed Content-Length and upload size.
    /// </summary>
    private byte[] postData = ConnectionContext.h;
    /// <summary>
    /// When non-empty, the request carries "Range: bytes=" plus this text on HTTP/1.1 and 2.0, and
    /// CheckStatus then accepts only a 206 reply.
    /// </summary>
    private string byteRange = "";
    /// <summary>
    /// 0 means no cap. A positive value limits how many body bytes are kept in responseBody, while
    /// reading and counting continue.
    /// </summary>
    private long transferLimit = 0;
    private string contentType = "";
    private string returnedContentType = "";
    protected internal byte[] sentHeaderBytes = null;
    private string lastProxyScheme = "";
    /// <summary>
    /// When non-empty, this replaces the verb sent by SendHttp1, SendHttp2 and SendHttp3, after
    /// connection setup has already logged the standard verb.
    /// </summary>
    private string customMethod = "";
    protected internal ByteBuffer requestLog = null;
    private string lastMethod = "";
    private ObjectList cookies = new ObjectList();
    /// <summary>
    /// Raw Cookie header text from the HttpCookies option. BuildRequestHeaders uses it in place of
    /// the stored cookies and empties it, so it applies to one request only.
    /// </summary>
    private string cookieHeader = "";
    private ByteBuffer responseHeaderBuffer = new ByteBuffer();
    private ByteBuffer responseBody = new ByteBuffer();
    /// <summary>
    /// Collects the two bytes that follow a chunk's data, which may arrive in separate reads, for
    /// AdvanceChunkState to compare against ConnectionContext.x.
    /// </summary>
    private byte[] chunkTerminator = new byte[2];
    protected internal ProxySettings proxy = new ProxySettings();
    /// <summary>
    /// -1 means no limit. Otherwise StoreCookie stops adding new cookies at this count, though it
    /// still replaces matching ones.
    /// </summary>
    private int maxCookies = -1;
    /// <summary>
    /// -1 means no limit. Otherwise AddResponseHeader stops storing new header names once
    /// requestHeaders holds this many.
    /// </summary>
    private int maxHeaders = -1;
    /// <summary>
    /// Filled by AddResponseHeader with the received response headers as HeaderField entries.
    /// ExecuteMethod and HandleAuthRetry look up Connection and Proxy-Connection here.
    /// </summary>
    protected internal ObjectList requestHeaders = new ObjectList();
    private RequestCompressor compressor = new RequestCompressor();
    private bool absoluteUri = false;
    /// <summary>
    /// Redirect budget, copied into ExecuteMethod's countdown at the start of each call.
    /// </summary>
    private int maxRedirects = 20;
    /// <summary>
    /// Bytes per chunk for chunked uploads in SendBody. The ChunkSize option also passes the value
    /// to the HTTP/2 session.
    /// </summary>
    private int chunkSize = 16384;
    protected internal string HttpScheme = "HTTP";
    protected internal string HttpsScheme = "HTTPS";
    /// <summary>
    /// Comma-separated header names whose values MaskSecureHeaders hides when SentHeaders is read.
    /// </summary>
    private string secureHeaderFields = "";
    private bool allowIdenticalRedirectUrl = false;
    private bool negotiateUsesNtlm = false;
    private bool allowNtlmFallback = false;
    private bool allowHttpFallback = true;
    private bool useInternalKerberos = false;
    private KerberosAuth kerberos = null;
    /// <summary>
    /// Status codes that, under Negotiate with HTTP fallback allowed, make ExecuteMethod drop the
    /// Negotiate header and set the challenge to NTLM. The match uses string.Contains on this text.
    /// </summary>
    private string retryErrorCodes = "";
    /// <summary>
    /// Threshold for LogAt: LogMessage uses level 1, LogTrace 2 and LogDebug 3. Level 3 therefore
    /// also enables the header and body dumps.
    /// </summary>
    private int logLevel = 1;
    private int lastDataSize = 0;
    /// <summary>
    /// When true, ConfigureProxy repeats an https lookup as http if StringUtil2.fL holds for the
    /// https host.
    /// </summary>
    private bool fallBackToHttpProxy = false;

    /// <summary>
    /// Set only when the owner is a ClientEventSink. Every Notify and On method checks it for null,
    /// so without a sink events are dropped.
    /// </summary>
    private ClientEventSink eventSink;
    /// <summary>
    /// When true, PrepareConnection asks ProxySettings.i for a per-URL proxy before it considers
    /// the explicit proxy settings.
    /// </summary>
    private bool useProxyAutoConfig = true;

    /// <summary>
    /// The owner also serves as the event receiver when it implements ClientEventSink. ResetState
    /// then brings every field to its default.
    /// </summary>
    public HttpRequestClient(object owner, object context) : base(owner, context)
    {
      if (owner is ClientEventSink) eventSink = (ClientEventSink)owner;
      ResetState();
    }

    /// <summary>
    /// Restores defaults for all settings, not only per-request state, so options set through
    /// GetOrSetOption are lost too. ResetToDefaults takes this same path.
    /// </summary>
    public void ResetState()
    {
      currentMethod = 0;
      ResponseState = 0;
      bodyMode = 0;
      ReceiveMode = 0;

      remainingLength = 0;
      bytesReceived = 0;
      transferredCount = 0;

      keepAlive = false;
      authHeaderSeen = false;
      allowCompression = true;
      useChunked = false;
      useIdns = false;
      preserveConnection = false;
      fireTransferForProxyAuthErrors = false;

      url = "";
      scheme = "";
      host = "";
      requestTarget = "";
      urlCodec = null;
      encodeUrl = false;
      encodeQueryString = true;
      encodeRedirectLocation = false;
      getOn302Redirect = false;
      followRedirects = 0;
      redirectLocation = "";
      user = "";
      password = "";

      authorization = "";
      acceptTypes = "";
      acceptEncoding = "gzip, deflate";
      fromAddress = "";
      ifModifiedSince = "";
      referer = "";
      pragma = "";
      otherHeaders = "";
      statusLine = "";
      httpVersion = "1.1";
      userAgent = "IPWorks HTTP Component - www.nsoftware.com";
      usePlatformClient = false;
      disconnectRequested = false;
      suppressDataEvents = false;
      append = false;
      authAttempts = 0;
      wwwAuthenticate = "";
      proxyAuthenticate = "";
      authPackage = "NTLM";
      challengeToken = "";
      preAuthenticate = false;
      postDataAfterNegotiate = true;

      dontClearCookies = false;
      proxyPreAuthenticate = false;
      reuseDigest = false;
      serverDigest = new DigestAuth();
      proxyDigest = new DigestAuth();
      port = 80;
      defaultPort = 80;
      defaultScheme = "http";
      postData = ConnectionContext.h;
      byteRange = "";
      contentType = "";
      returnedContentType = "";
      lastProxyScheme = "";
      customMethod = "";
      lastMethod = "";
      transferLimit = 0;
      sentHeaderBytes = null;
      requestLog = null;
      cookies = new ObjectList();
      cookieHeader = "";

      responseHeaderBuffer = new ByteBuffer();
      responseBody = new ByteBuffer();
      proxy = new ProxySettings();
      maxCookies = -1;
      maxHeaders = -1;
      requestHeaders = new ObjectList();
      compressor.W();
      absoluteUri = false;
      maxRedirects = 20;
      chunkSize = 16384;
      qA(chunkSize);
      HttpScheme = "HTTP";
      HttpsScheme = "HTTPS";
      allowIdenticalRedirectUrl = false;
      negotiateUsesNtlm = false;

      secureHeaderFields = "";

      urlCodec = new DigestCalculator(null, this.SyncRoot);
      urlCodec.R(3);
      urlCodec.G('&', true);

      // The HTTP/2 session is kept across resets. It must exist before ResetRequestState runs,
      // because that method calls http2.H() when the connection is not preserved.
      if (http2 == null) http2 = new Http2Session(this);
      fV(false);
      base.p = 80;

      // On first construction kerberos is still null here, so ResetRequestState clears user and
      // password unconditionally; the Kerberos helper is created afterwards.
      ResetRequestState();

      kerberos = new KerberosAuth(eventSink, this.SyncRoot, this);
      logLevel = 1;
      lastDataSize = 0;
    }

    public override void ResetToDefaults()
    {
      ResetState();
    }

    /// <summary>
    /// With http2.n() true, the session's z() runs first. In HTTP/3 mode http3.G() replaces the
    /// base pumping, so base processing is skipped.
    /// </summary>
    public override void ProcessPending()
    {
      if (http2.n())
        http2.z();
      if (httpVersion.Equals("3.0"))
      {
        http3.G();
        return;
      }

      base.ProcessPending();
    }

    /// <summary>
    /// Releases helpers before the base release. http3 exists only after SetHttpVersion("3.0"),
    /// hence its null check.
    /// </summary>
    public override void Release(bool disposing)
    {
      if (urlCodec != null)
        urlCodec.Dispose();

      if (kerberos != null)
      {
        kerberos.R();
        kerberos.Dispose();
      }

      if (http2 != null)
        http2.K();

      if (http3 != null)
        http3.uf();

      base.Release(disposing);
    }

    /// <summary>
    /// Throws code 143 while connected; a new value applies only to requests made on a later
    /// connection.
    /// </summary>
    public override void SetKeepAlive(bool value)
    {
      if (IsConnected())
        throw new ArchiveException(143, "KeepAlive cannot be set while connected.");
      keepAlive = value;
    }

    public override bool GetKeepAlive()
    {
      return keepAlive;
    }

    public virtual void SetOtherUrl(string value)
    {
      byteRange = value != null ? value : "";
    }

    public virtual string GetOtherUrl()
    {
      return byteRange;
    }

    public string GetAuthorizationString()
    {
      return authorization;
    }

    public void SetAuthorizationString(string value)
    {
      authorization = value;
    }

    public void SetPreAuthenticate(bool value)
    {
      preAuthenticate = value;
    }

    public void SetAppend(bool value)
    {
      append = value;
    }

    public long GetTransferredCount()
    {
      return transferredCount;
    }

    /// <summary>
    /// Each verb wrapper sets the URL first, because Execute reads host, port and target from the
    /// parsed URL. The number passed is the currentMethod code.
    /// </summary>
    public virtual void Delete(string target)
    {
      SetUrl(target);
      Execute(6);
    }

    public virtual void Get(string target)
    {
      SetUrl(target);
      Execute(1);
    }

    public virtual void Head(string target)
    {
      SetUrl(target);
      Execute(3);
    }

    public override void MarkDisconnect()
    {
      disconnectRequested = true;
      base.MarkDisconnect();
    }

    public virtual void Post(string target)
    {
      SetUrl(target);
      Execute(2);
    }

    public virtual void Put(string target)
    {
      SetUrl(target);
      Execute(5);
    }

    /// <summary>
    /// Code 4 makes ExecuteMethod call ResetConnection and return without sending. It still throws
    /// "Busy" if another method is running.
    /// </summary>
    public virtual void Abort()
    {
      Execute(4);
    }

    /// <summary>
    /// Linear search using Cookie.Equals. StoreCookie uses the index to overwrite a matching cookie
    /// in place.
    /// </summary>
    public int IndexOfCookie(Cookie cookie)
    {
      for (int i = 0; i < cookies.Count; i++)
      {
        if (cookie.Equals(cookies[i]))
          return i;
      }

      return -1;
    }

    /// <summary>
    /// Builds a new list holding only the cookies whose H() returns true. It does nothing when
    /// DontClearCookiesOnUrlChange is on or the list is empty. ApplyUrl, SetHost and SetPort call
    /// it when the target host or port changes.
    /// </summary>
    public void RemoveExpiredCookies()
    {
      if (dontClearCookies || cookies.Count == 0) return;

      ObjectList kept = new ObjectList();
      for (int i = 0; i < cookies.Count; i++)
      {
        Cookie ck = (Cookie)cookies[i];
        if (ck.H()) kept.Add(ck);
      }
      cookies = kept;
    }

    /// <summary>
    /// A non-null stream clears cfi, the path the send paths open as "AttachedFile" when cfh is
    /// null.
    /// </summary>
    public virtual void SetRequestBody(ContentStream stream)
    {
      v(stream);
      if (stream != null) cfi = "";
    }

    /// <summary>
    /// A non-null stream clears base.M, the path GetAppendOffset opens for append offsets.
    /// </summary>
    public virtual void SetRequestStream(ContentStream stream)
    {
      SetReceiveStream(stream);
      if (stream != null) base.M = "";
    }

    /// <summary>
    /// Configures cgd from the proxy list for one type: "http", "https" or "socks". Moving from a
    /// proxied type to "" calls ResetConnection first. A missing host or a zero port gives
    /// cgd.W(0); each known type maps to its own cgd.W code, and unknown types also get 0.
    /// </summary>
    private void ConfigureProxy(string type)
    {
      if (lastProxyScheme.Length != 0 && type.Length == 0)
        ResetConnection();
      lastProxyScheme = type;
      if (cgd == null)
        cgd = new TcpConnection();

      string proxyHost = GetProxyHost(type);
      // This lets a single "http=" entry serve HTTPS targets when FallBackToHttpProxy is on.
      if (fallBackToHttpProxy && StringUtil2.fL(proxyHost) && type.Equals("https"))
      {
        type = "http";
        proxyHost = GetProxyHost(type);
      }
      cgd.y(proxyHost);
      cgd.O(GetProxyPort(type));
      string foundHost = cgd.L();
      int foundPort = cgd.e();
      if (foundHost.Length == 0 || foundPort == 0)
        cgd.W(0);
      else if (type.Equals("http"))
        cgd.W(7);
      else if (type.Equals("https"))
        cgd.W(1);
      else if (type.Equals("socks"))
        cgd.W(3);
      else
        cgd.W(0);
    }

    private string GetProxyHost(string type)
    {
      if (!ProxySettings.Si(Rf)) return "";

      // Proxy values should be separated by semi colons
      PathSplitter2 entries = new PathSplitter2(ProxySettings.Sq(Rf), ";");
      while (entries.u())
      {
        string token = entries.v();
        int equal = token.IndexOf("=", StringComparison.Ordinal);
        if (equal < 0)
        {
          // No type declared
          equal = token.IndexOf("://", StringComparison.Ordinal);
          if (equal >= 0) equal += 2;
        }
        // The port separator is the last colon, so any earlier colons stay inside the host text.
        int colon = token.LastIndexOf(":", StringComparison.Ordinal);

        // Single proxy type
        if (equal < 0 && colon > -1 && !type.Equals("socks")) return StringUtil2.pj(token, 0, colon);

        // Matching type
        if (colon > -1 && token.StartsWith(type + "=", StringComparison.Ordinal)) return StringUtil2.pj(token, equal + 1, colon);
        if (colon > 0 && token.StartsWith(type + "://", StringComparison.Ordinal)) return StringUtil2.pj(token, equal + 1, colon);
      }
      return "";
    }

    /// <summary>
    /// Uses the same list but recognises only untyped entries (for non-socks types) and "type="
    /// entries. The text after the last colon is trimmed and parsed with int.Parse, which throws on
    /// a non-numeric port. It returns 0 when nothing matches.
    /// </summary>
    private int GetProxyPort(string type)
    {
      if (!ProxySettings.Si(Rf)) return 0;

      // Proxy values should be separated by semi colons
      PathSplitter2 entries = new PathSplitter2(ProxySettings.Sq(Rf), ";");
      while (entries.u())
      {
        string token = entries.v();
        int equal = token.IndexOf("=", StringComparison.Ordinal);
        int colon = token.LastIndexOf(":", StringComparison.Ordinal);
        if (colon > -1)
        {
          // No protocol specified
          if ((equal < 0 && !type.Equals("socks")) || token.StartsWith(type + "=", StringComparison.Ordinal))
            return int.Parse(StringUtil2.KQ(token, colon + 1).Trim());
        }
      }

      return 0;
    }

    /// <summary>
    /// A zero cgd.K() after configuring means there is no usable entry for this type, so the socks
    /// entry is applied instead. For http and https, the host and port found move into proxy, and
    /// cgd.W(0) leaves the request to go through the proxy fields rather than cgd.
    /// </summary>
    public void ConnectProxy(string type)
    {
      ConfigureProxy(type);
      if (cgd.K() == 0)
      {
        ConfigureProxy("socks");
        return;
      }

      if (type.Equals("http") || type.Equals("https"))
      {
        proxy.J(cgd.L());
        proxy.W(cgd.e());
        cgd.W(0);
      }
    }

    public int GetRedirectCount()
    {
      return lastDataSize;
    }

    /// <summary>
    /// Validates the target, then resolves which proxy applies: auto-config, explicit, or none for
    /// hosts that ProxySettings.i exempts. It points the remote host and port at the proxy or the
    /// server, selects pW by scheme and logs the outcome. The three senders call it only while
    /// disconnected.
    /// </summary>
    private void PrepareConnection(string method)
    {
      if (host.Length == 0)
        throw new ArchiveException(152, "No server specified in URL.");
      // When this.t() equals the literal tested here, only HTTPS passes. Otherwise HTTP and HTTPS
      // both pass, and any other scheme throws 153.
      if (StringUtil2.Kh(this.t(), "IPWorksSSL") || !StringUtil2.Kh(scheme, HttpScheme))
      {
        if (!StringUtil2.Kh(scheme, HttpsScheme))
          throw new ArchiveException(153, "Specified URLScheme (" + scheme + ") is invalid.");
      }

      string logMsg = "Sending Request: " + method + " (HTTP " + httpVersion + ") to " + GetUrl();
      string viaProxySuffix = "";
      string actualProxy = "";
      // Use the actual proxy. This could come from the component directly or from the environment
      if (proxy.uu() || cgd.B())
      {
        // Each line ProxySettings.i writes into proxyLog is relayed through LogTrace before its
        // result is used.
        if (useProxyAutoConfig)
        {
          TextBuffer proxyLog = new TextBuffer();
          actualProxy = ProxySettings.i(url, proxyLog);
          string[] proxyDebug = StringUtil2.KE(proxyLog.i(), "\r\n");
          for (int i = 0; i < proxyDebug.Length; i++)
          {
            LogTrace(proxyDebug[i], "Info");
          }

          if (actualProxy.Length > 0)
          {
            // Only the first ';' entry is used. For "PROXY px:8080;DIRECT" the entry is "PROXY
            // px:8080", the last colon is at 8, the port is 8080, and the host is Substring(6, 2),
            // "px".
            string[] split = StringUtil2.KE(actualProxy, ";");
            int colon = split[0].LastIndexOf(":", StringComparison.Ordinal);
            // int.Parse on the text after the last colon throws when the entry carries no numeric
            // port.
            cgd.O(int.Parse(split[0].Substring(colon + 1)));
            if (split[0].StartsWith("https://", StringComparison.Ordinal))
            {
              int prefixLen = "https://".Length;
              cgd.y(split[0].Substring(prefixLen, colon - prefixLen));
              cgd.W(1);
            }
            else if (split[0].StartsWith("PROXY ", StringComparison.Ordinal))
            {
              int prefixLen = "PROXY ".Length;
              cgd.y(split[0].Substring(prefixLen, colon - prefixLen));
              cgd.W(1);
            }
            else if (split[0].StartsWith("SOCKS ", StringComparison.Ordinal))
            {
              int prefixLen = "SOCKS ".Length;
              cgd.y(split[0].Substring(prefixLen, colon - prefixLen));
              cgd.W(3);
            }
            else
            {
              // An entry with no recognised prefix is read as host:port and given the same cgd.W
              // code as the SOCKS prefix.
              cgd.y(split[0].Substring(0, colon));
              cgd.W(3);
            }

            cgd.i(true);
          }
        }
      }

      // Explicit proxy is set and actual proxy has not been found
      if (actualProxy.Length == 0 && proxy.uu())
      {
        // When ProxySettings.i reports true for this host, port and scheme, cgd.W(0) runs and
        // proxy.J is emptied. Otherwise ConnectProxy applies the list entry for the scheme.
        if (!ProxySettings.i(host, port, scheme))
          ConnectProxy(scheme);
        else
        {
          if (cgd != null)
            cgd.W(0);
          if (proxy.J().Length > 0)
            proxy.J("");
        }
      }

      // hostIsLocal is fed, negated, to cgd.J and proxy.e, and when true the proxy branches below
      // are skipped. BuildRequestHeaders repeats the same check to pick the request-line form.
      bool hostIsLocal = ProxySettings.i(yo(), host, port, scheme);
      if (cgd != null)
        cgd.J(!hostIsLocal);
      if (proxy != null)
        proxy.e(!hostIsLocal);

      if (proxy.J().Length > 0 && proxy.i(StringUtil2.Kh(scheme, HttpsScheme)) != 3 && !hostIsLocal)
      {
        cgd.W(0);
        SetRemoteHost(proxy.J());
        qc(proxy.i());
        viaProxySuffix = " via proxy server '" +
                         proxy.J() + ":" + proxy.i() + "' with credentials '" + proxy.uO() + "\\" + MaskPassword(proxy.H()) + "' (" + proxy.O() + ")";
      }
      else
      {
        SetRemoteHost(host);
        qc(port);
      }

      if (!StringUtil2.fL(userAgent))
        cgd.t(userAgent);

      // pW gets 3 for HTTP and 1 for HTTPS; the proxy switch below may change it.
      if (StringUtil2.Kh(scheme, HttpScheme))
        pW(3);
      else if (StringUtil2.Kh(scheme, HttpsScheme))
        pW(1);
      else throw new ArchiveException(153, "Specified URLScheme is invalid.");

      if (proxy.J().Length > 0 && !hostIsLocal)
      {
        // Case 3 routes through cgd, which receives the proxy server, port, user and password,
        // with proxy.u() (the ProxyAuthScheme value) choosing the cgd.W code. Value 1 also hands
        // the request target to cgd.X. Cases 1 and 2 only adjust pW.
        switch (proxy.i(StringUtil2.Kh(scheme, HttpsScheme)))
        {
          case 1:
            pW(1);
            break;
          case 2:
            pW(3);
            break;
          case 3:
            switch (proxy.u())
            {
              case 0:
              case 3:
                cgd.W(1);
                break;
              case 1:
                cgd.W(8);
                cgd.X(GetRequestTarget());
                break;
              case 4:
                cgd.W(4);
                break;
              case 5:
                cgd.W(5);
                break;
            }
            cgd.y(proxy.J());
            cgd.O(proxy.i());
            cgd.P(proxy.uO());
            cgd.q(proxy.H());
            break;
        }
      }

      // Whatever cgd ended up with, whether from the list, auto-config or case 3, replaces the
      // proxy description in the log line.
      if (cgd.K() != 0 && !hostIsLocal)
        viaProxySuffix = " via proxy server '" + cgd.L() + ":" + cgd.e() +
                         "' with credentials '" + cgd.O() + "\\" + MaskPassword(cgd.C()) + "' (" + proxy.O() + ")";

      LogInfo(logMsg + viaProxySuffix);
    }

    /// <summary>
    /// The full HTTP/1 head: the request line plus the headers, ending with the blank line.
    /// </summary>
    public virtual string BuildRequestHead(string method)
    {
      return BuildRequestHeaders(method, true);
    }

    /// <summary>
    /// Assembles headers in a fixed order: request line, Host, authorization, content negotiation,
    /// connection control, cookies, subclass extras, body framing, then OtherHeaders verbatim. It
    /// records the method in lastMethod, which the Digest computations use.
    /// </summary>
    public virtual string BuildRequestHeaders(string method, bool withRequestLine)
    {
      lastMethod = method;
      // defaultPortUsed decides whether ":port" is appended. It starts as port == 80 and becomes
      // port == 443 unless GetSslStartMode() returns 3. For an HTTPS URL on 443 that yields "Host:
      // h", while 8443 yields "Host: h:8443".
      bool defaultPortUsed = (port == 80);
      if (GetSslStartMode() != 3) defaultPortUsed = (port == 443);

      CharBuilder dr = new CharBuilder();
      if (withRequestLine)
      {
        dr.hS(method + " ");
        bool hostIsLocal = ProxySettings.i(yo(), host, port, scheme);
        if (proxy.J().Length > 0 && proxy.i(StringUtil2.Kh(scheme, HttpsScheme)) != 3 && !hostIsLocal)
        {
          dr.hS(scheme + "://" + host);
          if (!defaultPortUsed) dr.hS(":" + port);
        }
        if (absoluteUri) dr.hS(url);
        else dr.hS(requestTarget);
        // negotiatedVersion wins when set, so after an HTTP/2 fallback the line reads HTTP/1.1
        // even though httpVersion is 2.0.
        dr.hS(" HTTP/" + (StringUtil2.fL(negotiatedVersion) ? httpVersion : negotiatedVersion) + "\r\n");
      }

      // Host is skipped when the first five characters of OtherHeaders match "host:" under
      // StringUtil2.Kh, or when AbsoluteURI is on.
      if (!StringUtil2.Kh(otherHeaders.Length > 4 ? StringUtil2.pj(otherHeaders, 0, 5) : "", "host:") && !absoluteUri)
      {
        dr.hS("Host: " + host);
        if (!defaultPortUsed) dr.hS(":" + port);
        dr.hS("\r\n");
      }

      if (authorization.Length > 0) dr.hS("Authorization: " + authorization + "\r\n");

      if (proxy.v().Length > 0) dr.hS("Proxy-Authorization: " + proxy.v() + "\r\n");

      if (acceptTypes.Length > 0) dr.hS("Accept: " + acceptTypes + "\r\n");
      if (allowCompression && acceptEncoding.Length > 0) dr.hS("Accept-Encoding: " + acceptEncoding + "\r\n");
      if (fromAddress.Length > 0) dr.hS("From: " + fromAddress + "\r\n");
      if (userAgent.Length > 0) dr.hS("User-Agent: " + userAgent + "\r\n");
      if (ifModifiedSince.Length > 0) dr.hS("If-Modified-Since: " + ifModifiedSince + "\r\n");
      if (referer.Length > 0) dr.hS("Referer: " + referer + "\r\n");
      if (pragma.Length > 0) dr.hS("Pragma: " + pragma + "\r\n");

      // Range and "Connection: close" are emitted only for 1.1 and 2.0. The close is left out when
      // keep-alive is on, a challenge handshake has started, or any proxy server is set. HTTP 1.0
      // instead needs an explicit Keep-Alive to reuse the connection.
      if (httpVersion.Equals("1.1") || httpVersion.Equals("2.0"))
      {
        if (byteRange.Length > 0) dr.hS("Range: bytes=" + byteRange + "\r\n");
        if (!keepAlive && !authHeaderSeen && proxy.J().Length == 0) dr.hS("Connection: close\r\n");
      }
      else if (httpVersion.Equals("1.0") && keepAlive) dr.hS("Connection: Keep-Alive\r\n");

      // A one-shot HttpCookies value takes precedence over stored cookies. Stored cookies are
      // joined with "; " in list order.
      if (cookieHeader.Length > 0)
      {
        dr.hS("Cookie: ").hS(cookieHeader).hS("\r\n");
        cookieHeader = "";
      }
      else if (cookies.Count > 0)
      {
        dr.hS("Cookie: ").hS(GetCookie(0).ToString());
        for (int count = cookies.Count, i = 1; i < count; i++)
          dr.hS("; ").hS(GetCookie(i).ToString());
        dr.hS("\r\n");
      }

      // Subclass hook; extras land after the cookies and before the body headers.
      AddExtraHeaders(dr);

      // Body headers are written only when there is body data or a body-carrying method, and never
      // for GET, HEAD or DELETE. While ShouldSendBody is false the request advertises
      // "Content-Length: 0", holding the body back until authentication has progressed.
      if (postData != null && postData.Length != 0 || cfh != null || (cfi != null && cfi.Length > 0) || currentMethod == 2 || currentMethod == 5)
      {
        if (currentMethod != 1 && currentMethod != 3 && currentMethod != 6)
        {
          if (!ShouldSendBody())
            dr.hS("Content-Length: 0\r\n");
          else
          {
            if (contentType.Length > 0)
              dr.hS("Content-Type: " + contentType + "\r\n");
            // Chunked uploads announce no length. Compressed ones build the compressed stream now
            // to measure it. Otherwise Content-Length is postData plus kM(), so 10 bytes of post
            // data and a kM() of 90 give "Content-Length: 100".
            if (useChunked)
            {
              if (compressor.q())
                dr.hS("Content-encoding: gzip\r\n");
              dr.hS("Transfer-Encoding: chunked\r\n");
            }
            else if (compressor.q())
            {
              dr.hS("Content-encoding: gzip\r\n");
              dr.hS("Content-Length: " + GetCompressedLength() + "\r\n");
            }
            else
              dr.hS("Content-Length: " + (postData.Length + kM()) + "\r\n");
          }
        }
      }

      // OtherHeaders is appended last, as-is, so it must carry its own line endings;
      // SetOtherHeaders passes it through AgentBase.G first.
      if (otherHeaders.Length > 0) dr.hS(otherHeaders);

      dr.hS("\r\n");
      return dr.C();
    }

    /// <summary>
    /// Decides whether body bytes go out on this attempt. With PostDataAfterNegotiate off, or with
    /// the platform client, the body always goes. Digest (mode 1) waits for the first retry unless
    /// ReuseDigest already has a header. NTLM and Negotiate (modes 4, 5) wait for a challenge
    /// token, except Negotiate flagged by negotiateUsesNtlm. For example, a first NTLM POST sends
    /// Content-Length: 0, receives a 401 with a token, and the retry carries the body.
    /// </summary>
    private bool ShouldSendBody()
    {
      if (!postDataAfterNegotiate) return true;

      if (usePlatformClient) return true;

      switch (authMode)
      {
        case 1:
          return authAttempts > 0 || (reuseDigest && authorization.Length > 0);
        case 4:
        case 5:
          if (authMode == 5 && negotiateUsesNtlm) return true;
          return challengeToken != null && challengeToken.Length > 0;
      }

      return true;
    }

    /// <summary>
    /// Rebuilds header text with the listed fields' values hidden. A first line that ends before
    /// the first colon is taken as the request or status line and kept verbatim. If no field
    /// matches, or anything throws, the original text comes back unchanged. With fields
    /// "Authorization", that header's entry receives "******" before the rebuild.
    /// </summary>
    private string MaskSecureHeaders(string headerText, string fields)
    {
      if (StringUtil2.fL(fields)) return headerText;

      try
      {
        string[] headers = StringUtil2.A(fields, ",", true);
        if (headers.Length == 0) return headerText;

        int nostatus = headerText.IndexOf("\r\n", StringComparison.Ordinal);
        int firstheader = headerText.IndexOf(":", StringComparison.Ordinal);
        string status = "";
        string bodyheaders = headerText;
        if (nostatus < firstheader)
        {
          status = StringUtil2.pj(headerText, 0, nostatus + "\r\n".Length);
          bodyheaders = StringUtil2.KQ(headerText, nostatus + "\r\n".Length);
        }

        ObjectList tokheaders = new ObjectList();
        HeaderLineUtil.J(tokheaders, bodyheaders);
        bool secure = false;
        for (int i = 0; i < tokheaders.Count; i++)
        {
          HeaderField it = (HeaderField)tokheaders[i];
          for (int j = 0; j < headers.Length; j++)
          {
            if (it.v(headers[j]))
            {
              it.H("******");
              secure = true;
              break;
            }
          }
        }

        // The rebuild is skipped when nothing matched, so the original spacing survives.
        if (!secure) return headerText;

        CharBuilder lr = new CharBuilder();
        lr.hS(status);
        for (int i = 0; i < tokheaders.Count; i++)
        {
          HeaderField it = (HeaderField)tokheaders[i];
          lr.hS(it.G()).hS(": ").hS(it.s()).hS("\r\n");
        }
        lr.hS("\r\n");
        return lr.C();
      }
      catch (Exception) { return headerText; }
    }

    /// <summary>
    /// Produces a flat list alternating names and values: the four pseudo-headers first, then every
    /// header of the HTTP/1 head except Host, whose role :authority takes. :authority omits the
    /// port only when it is 80.
    /// </summary>
    private ObjectList BuildHttp2Headers(string method)
    {
      ObjectList headers = new ObjectList();
      headers.Add(":method");
      headers.Add(method.ToUpper(CultureInfo.InvariantCulture));
      headers.Add(":scheme");
      headers.Add(scheme);
      headers.Add(":path");
      if (absoluteUri) headers.Add(url);
      else headers.Add(requestTarget);
      headers.Add(":authority");
      if (port == 80)
        headers.Add(host);
      else
        headers.Add(host + ":" + port);

      // sentHeaderBytes briefly holds the HTTP/1 head and is then replaced by the rendered
      // name/value list, which is what SentHeaders reports for HTTP/2.
      sentHeaderBytes = EncodeRequestHead(method);
      string gf = "";
      string[] kf = StringUtil2.KE(BuildRequestHeaders(method, false), "\r\n");
      for (int i = 0; i < kf.Length; i++)
      {
        int colon = kf[i].IndexOf(":", StringComparison.Ordinal);
        if (colon >= 0)
        {
          string an = StringUtil2.pj(kf[i], 0, colon).Trim();
          string nj = StringUtil2.KQ(kf[i], colon + 1).Trim();
          if (!StringUtil2.Kh(an, "Host"))
          {
            headers.Add(an);
            headers.Add(nj);
          }
        }
      }

      // Entries come in pairs, so i steps by two; every Add above is paired, which keeps the count
      // even.
      for (int i = 0; i < headers.Count; i += 2)
        gf = gf + (string)headers[i] + ": " + (string)headers[i + 1] + "\r\n";

      sentHeaderBytes = TextEncoding.L(gf);

      return headers;
    }

    protected internal byte[] EncodeRequestHead(string method)
    {
      return TextEncoding.L(BuildRequestHead(method));
    }

    /// <summary>
    /// Empty hook for subclasses to append headers. Each line written must end with "\r\n".
    /// </summary>
    protected internal virtual void AddExtraHeaders(CharBuilder out_)
    {
    }

    /// <summary>
    /// Sends the request through System.Net.Http.HttpClient instead of the socket machinery. It
    /// translates this class's headers, credentials and body into an HttpRequestMessage, then feeds
    /// the status, headers and body through the same handlers and events the socket path uses. A
    /// new client, handler and request are made for each call and disposed in the outer finally
    /// block.
    /// </summary>
    private void SendPlatformRequest(string method, bool hasBody)
    {
      // Total time including redirect attempts
      int totalTimeout = xl() * this.S;

      string requestUrl = scheme + "://" + host + ":" + port + requestTarget;

      System.Net.Http.HttpClientHandler handler = new System.Net.Http.HttpClientHandler();
      System.Net.Http.HttpClient client = new System.Net.Http.HttpClient(handler);
      System.Net.Http.HttpRequestMessage req = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method), requestUrl);

      try
      {
        // Mode 2 sends the stored authorization value as the header when it parses. Otherwise a
        // user name yields a NetworkCredential with domain cfz, and modes 4 and 5 without a user
        // fall back to the process's default credentials.
        if (authMode == 2)
        {
          System.Net.Http.Headers.AuthenticationHeaderValue authHeader = null;
          bool parsed = System.Net.Http.Headers.AuthenticationHeaderValue.TryParse(authorization, out authHeader);
          if (parsed) req.Headers.Authorization = authHeader;
        }
        else if (!StringUtil2.fL(GetUserName()))
        {
          System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(GetUserName(), GetPassword(), cfz);
          handler.Credentials = credentials;
        }
        else if (authMode == 4 || authMode == 5)
        {
          handler.UseDefaultCredentials = true;
        }

        // HttpClient follows redirects by itself whenever following is on, so the same-scheme rule
        // of mode 2 and the redirect event are not applied on this path.
        handler.AllowAutoRedirect = followRedirects != 0;
        req.Headers.TransferEncodingChunked = useChunked;
        req.Headers.ConnectionClose = !keepAlive;
        handler.PreAuthenticate = preAuthenticate;

        // With compression allowed HttpClient decompresses the data itself, so this path never
        // hands bytes to the compressor.
        if (allowCompression)
          handler.AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip;

        client.Timeout = TimeSpan.FromMilliseconds(totalTimeout);

        long contentLength = 0;

        sentHeaderBytes = EncodeRequestHead(method);

        ObjectList headerList = new ObjectList();
        // The headers are rebuilt from BuildRequestHeaders without the request line and mapped one
        // by one, because HttpClient keeps typed request headers and content headers apart.
        HeaderLineUtil.J(headerList, BuildRequestHeaders(method, false));

        foreach (HeaderField item in headerList)
        {
          string key = item.G();
          switch (key)
          {
            case "Authorization":
              continue;
            case "Accept":
              // Accept is split on commas and each part parsed as a media type.
              // MediaTypeWithQualityHeaderValue.Parse throws on a malformed entry, which aborts
              // the request.
              string acceptValues = item.s().Trim();
              if (acceptValues != null && acceptValues != "")
              {
                string[] acceptValuesArr = acceptValues.Split(',');
                for (int i = 0; i < acceptValuesArr.Length; i++)
                {
                  req.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse(acceptValuesArr[i].Trim()));
                }
              }
              continue;
            // In HttpClient, Content-Type and Content-Length belong on the content object, so they
            // are captured here and applied when the body is built.
            case "Content-Type":
              contentType = item.s();
              continue;
            case "Content-Length":
              contentLength = long.Parse(item.s());
              continue;
            case "If-Modified-Since":
              req.Headers.IfModifiedSince = new DateTimeOffset(DateTime.Parse(item.s()));
              continue;
            case "Referer":
              req.Headers.Referrer = new Uri(item.s());
              continue;
            case "User-Agent":
              req.Headers.Add(item.G(), "IPWorks HTTP Component - www.nsoftware.com");
              continue;
            // These are owned by the handler or by the flags set above, and would clash if added
            // again.
            case "Connection": continue;
            case "Host": continue;
            case "Proxy-Authorization": continue;
            case "Transfer-Encoding": continue;
          }

          req.Headers.Add(item.G(), item.s());
        }

        bool closeStream = base.h;

        Stream part = null;
        string partName = "";

        ConcatenatedReadStream body = new ConcatenatedReadStream();
        System.Net.Http.StreamContent post = null;

        // The body is postData followed by cfh or, when there is no stream, the file cfi. cfn[0].i
        // gets the total used for progress percentages, and cfm restarts at 0 before counting the
        // bytes queued.
        if (hasBody) // This is a post or put
        {
          part = cfh; partName = "UploadStream";
          if (part == null && cfi != null && cfi.Length > 0)
          {
            try { part = FileHandle.J(cfi, FileMode.Open, FileAccess.Read, FileShare.Read); partName = "AttachedFile"; closeStream = true; }
            catch (IOException e) { throw new ArchiveException(e, 151, "Cannot open AttachedFile: " + ArchiveException.H(e)); }
          }

          cfm = 0;
          cfn[0].i = 0;

          if (postData != null)
            cfn[0].i += postData.Length;
          if (part != null)
            cfn[0].i += part.Length;
          if (postData != null)
          {
            body.J(new MemoryStream(postData));
            cfm += postData.Length;
            if (requestLog != null)
              requestLog.v(postData, 0, postData.Length);
          }
          if (part != null)
          {
            // With request logging on, the stream is copied into memory in 4096-byte pieces so its
            // bytes can be logged and still be sent. The original is disposed if it was to be
            // closed, and the copy takes its place.
            if (requestLog != null)
            {
              MemoryStream copy = new MemoryStream();
              byte[] gm = new byte[4096];
              int i = 0;
              while ((i = part.Read(gm, 0, gm.Length)) > 0)
              {
                requestLog.v(gm, 0, i);
                copy.Write(gm, 0, i);
              }
              if (closeStream)
                part.Dispose();
              part = copy;
              closeStream = false;
            }

            body.J(part);

            cfm += part.Length;
          }

          post = new System.Net.Http.StreamContent(body);

          if (contentType != null && contentType != "")
            post.Headers.Add("Content-Type", contentType);
          // Content-Length comes from the header built earlier, so it is postData plus kM() rather
          // than the measured stream length.
          post.Headers.Add("Content-Length", contentLength.ToString());
          req.Content = post;
        }

        try
        {
          // Task.Wait wraps failures in an AggregateException, so its inner exception is rethrown
          // to surface the actual error.
          Task<System.Net.Http.HttpResponseMessage> sending = client.SendAsync(req);
          try
          {
            sending.Wait(totalTimeout);
          }
          catch (Exception ie)
          {
            throw ie.InnerException;
          }

          System.Net.Http.HttpResponseMessage result = sending.Result;
          int code = 0;
          string status = "";

          using (result)
          {
            code = (int)result.StatusCode;
            status = result.ReasonPhrase;

            // The status line is rebuilt with the version from GetHttpVersion and the reason
            // phrase HttpClient reports.
            NotifyStatusLine(GetHttpVersion(), code, status);
            statusLine = "HTTP/" + GetHttpVersion() + " " + code + " " + status;

            headerList.Clear();
            responseHeaderBuffer.q();

            // Every header value is appended to the raw header buffer and run through
            // HandleHeader, so cookies, challenges and content type are processed just as on the
            // socket path.
            foreach (KeyValuePair<string, IEnumerable<string>> item in result.Headers)
            {
              string key = item.Key;
              foreach (string val in item.Value)
              {
                responseHeaderBuffer.J(StringUtil2.KN(key + ": " + val + "\r\n", TextEncoding.i()));
                HandleHeader(key, val);
              }
            }

            try
            {
              try
              {
                Task<Stream> reading = result.Content.ReadAsStreamAsync();
                reading.Wait(totalTimeout);
                using (Stream responseStream = reading.Result)
                {
                  kS();
                  responseBody.i();

                  // If we're saving straight to file, create it now.
                  if (base.kj())
                  {
                    // Here the destination depends only on base.kj(), not on the status code. When
                    // base.M is set, uO receives the append offset.
                    ReceiveMode = 2;
                    if (base.M != null && base.M.Length > 0) uO(GetAppendOffset());
                  }
                  else { ReceiveMode = 1; }

                  int read = 0;
                  byte[] respbuf = new byte[4096];
                  while ((read = responseStream.Read(respbuf, 0, respbuf.Length)) > 0)
                  {
                    bytesReceived += read;
                    transferredCount += read;

                    if (ReceiveMode == 1)
                    {
                      // count is capped at transferLimit minus responseBody.u(). With a limit of
                      // 5000 and u() at 4096, a 4096-byte read stores 904 bytes, and later reads
                      // store nothing. The data event still fires for every read.
                      if (transferLimit > 0)
                        read = Math.Min(read, (int)(transferLimit - responseBody.u()));
                      if (read > 0)
                        responseBody.v(respbuf, 0, read);
                      OnTransferData(1, bytesReceived, StringUtil2.q(respbuf, 0, read));
                    }
                    else if (ReceiveMode == 2)
                    {
                      try
                      {
                        C(respbuf, 0, read, ConnectionContext.h);
                        OnTransferData(1, bytesReceived, ConnectionContext.h);
                      }
                      catch (ArchiveException e) { ReceiveMode = 0; wT(e); gV(e); }
                    }
                  }
                }
              }
              catch (Exception e)
              {
                // Any read failure becomes protocol error 151, with the original kept as the inner
                // exception.
                throw new ArchiveException(e, 151, "HTTP protocol error. Cannot read reply: " + ArchiveException.H(e));
              }
            }
            finally
            {
              // CheckStatus runs even after a read failure, so an error status thrown here
              // replaces the read error.
              CheckStatus();
            }
          }
        }
        catch (IOException e)
        {
          // IOExceptions from an upload source surface as 151, naming the part that failed.
          throw new ArchiveException(e, 151, "Cannot upload " + partName + ": " + ArchiveException.H(e));
        }
        finally
        {
          if (closeStream && part != null)
            part.Dispose();
          if (post != null)
            post.Dispose();
        }
      }
      finally
      {
        client.Dispose();
        handler.Dispose();
        req.Dispose();
      }
    }

    /// <summary>
    /// Entry for one send. It validates the version string, seeds negotiatedVersion from it, calls
    /// base.SetLocalHost("") when disconnected, and routes to the HTTP/1, HTTP/2 or HTTP/3 sender.
    /// </summary>
    protected internal void SendRequest(string method, bool hasBody)
    {
      ValidateHttpVersion(httpVersion);

      LogTrace("HTTP Method: " + method, "Info");
      LogTrace("HTTP Version: " + httpVersion, "Info");

      negotiatedVersion = httpVersion;

      if (!IsConnected()) base.SetLocalHost("");

      LogDebug("UsePlatformHTTPClient: " + usePlatformClient.ToString(), "Info");
      LogDebug("UseInternalSecurityAPI: " + (httpVersion.Equals("3.0") || base.u()).ToString(), "Info");

      if (httpVersion.Equals("2.0"))
        SendHttp2(method, hasBody);
      else if (httpVersion.Equals("3.0"))
        SendHttp3(method, hasBody);
      else SendHttp1(method, hasBody);
    }

    /// <summary>
    /// Sends one HTTP/1.x request and reads its response. It connects when needed, writes the head,
    /// streams the body (plain, chunked or compressed), and always calls ReadResponse, even when
    /// sending failed part-way.
    /// </summary>
    protected internal void SendHttp1(string method, bool hasBody)
    {
      // cfn[1].i, the expected download size behind the progress percentages, is reset before
      // HandleHeader can set it from Content-Length.
      cfn[1].i = 0;
      statusLine = "";
      wwwAuthenticate = "";
      proxyAuthenticate = "";
      requestHeaders.Clear();
      responseHeaderBuffer.q();

      if (!IsConnected())
        PrepareConnection(method);
      else LogInfo("Already Connected. Sending Request: " + method + " (HTTP " + httpVersion + ") to " + GetUrl());

      // The custom verb is applied after PrepareConnection, so that method's log line names the
      // standard verb.
      if (customMethod.Length > 0)
        method = customMethod;

      if (usePlatformClient)
      {
        disconnectRequested = false;
        SendPlatformRequest(method, hasBody);
        return;
      }

      // While Js() is true, ProcessPending is pumped (logged as waiting for a disconnect to
      // complete) before ka() and the remote-address log.
      if (!IsConnected())
      {
        while (Js())
        {
          LogDebug("Waiting for disconnect operation to complete", "Info");
          ProcessPending();
        }
        ka();
        LogDebug("Remote Host IP: " + Jo(), "Info");
      }

      string headers = BuildRequestHead(method);

      // sentHeaderBytes keeps the untransformed head; TransformHeaders only shapes the copy
      // written to the debug log.
      sentHeaderBytes = TextEncoding.L(headers);

      LogDebug("Sending Headers", "Info");
      if (logLevel >= 3)
      {
        headers = TransformHeaders(headers);
        LogDebug(headers, "RequestHeaders");
      }

      // Send errors are held rather than thrown so that ReadResponse still reads the reply. If
      // ReadResponse does not throw first, the held error is rethrown after the finally block.
      Exception sendError = null;
      try
      {
        Mh(sentHeaderBytes, 1);
        if (useChunked) qe(true);

        long uploadSize = 0; // the size of the data to be sent, if any
        // uploadSize stays 0 for a chunked compressed body, whose length is unknown; the
        // Transfer-Encoding test below still lets it be sent.
        if (hasBody && ShouldSendBody())
        {
          if (compressor.q())
          {
            if (!useChunked)
              uploadSize = GetCompressedLength();
          }
          else
            uploadSize = kM() + postData.Length;
        }

        if ((uploadSize > 0) || (useChunked && headers.Contains("Transfer-Encoding: chunked")))
        {
          LogTrace("Upload Size: " + uploadSize, "Info");
          cfn[0].i = uploadSize;
          cfm = 0;

          // During a redirect follow-up the upload transfer events are skipped unless
          // AlwaysFireStartTransfer is set.
          if (redirectLocation.Length == 0 || alwaysFireStartTransfer) OnStartTransfer(0);

          // Compressed data is prepared in memory first and then uploaded as normal
          if (compressor.q())
          {
            ContentStream compressed = GetCompressedStream();
            // closeAfter is true when cfh is null (data from postData or a file) or when base.h is
            // set. In that case cfh is dropped after the send.
            bool closeAfter = cfh == null || base.h;
            SendBody(compressed, "DeflateStream", closeAfter);
            if (closeAfter) cfh = null;
          }
          else
          {
            // postData always goes first, then the upload stream, or the attached file when there
            // is no stream.
            if (postData.Length != 0)
            {
              LogTrace("Preparing PostData", "Info");
              SendBody(new ByteArrayInputStream(postData), "PostData", true);
            }
            if (cfh != null)
            {
              SendBody(cfh, "UploadStream", base.h);
              if (base.h)
                cfh = null;
            }
            else if (cfi != null && cfi.Length > 0)
            {
              try { SendBody((ContentStream)(Stream)new StreamWrapper(new FileContentStream(cfi)), "AttachedFile", true); }
              catch (IOException e) { throw new ArchiveException(e, 151, "Cannot open AttachedFile: " + ArchiveException.H(e)); }
            }
          }
          // The zero-size chunk ends a chunked body.
          if (useChunked)
          {
            y("0\r\n\r\n", 1);
            LogTrace("Sending Chunk: 0\r\n\r\n", "Info");
          }

          if (redirectLocation.Length == 0 || alwaysFireStartTransfer) OnEndTransfer(0);
        }
        else
        {
          // If AlwaysFireStartTransfer is on, fire the transfer events now
          if (alwaysFireStartTransfer)
          {
            OnStartTransfer(0);
            OnEndTransfer(0);
          }
        }

        LogTrace("Request Sent", "Info");
      }
      catch (Exception e)
      {
        sendError = e;
      }
      finally
      {
        // ReadResponse always runs so the reply on this connection is consumed, and qe(false)
        // pairs with the qe(true) above.
        ReadResponse(sendError);
        qe(false);
      }
      if (sendError != null) throw new ArchiveException(sendError);
    }

    /// <summary>
    /// Sends one request over HTTP/2. It connects, checks the ALPN result, sends header and body
    /// frames through http2, and then pumps until ProcessEvent marks the stream finished. Without
    /// an h2 agreement it either throws or reissues the request through SendHttp1.
    /// </summary>
    protected internal void SendHttp2(string method, bool hasBody)
    {
      requestHeaders.Clear();
      responseHeaderBuffer.q();

      if (!IsConnected())
        PrepareConnection(method);
      else LogInfo("Already Connected. Sending Request: " + method + " (HTTP " + httpVersion + ") to " + GetUrl());

      if (customMethod.Length > 0)
        method = customMethod;

      if (!IsConnected())
      {
        // hpm bit 4 is set only for the duration of ka(), and only when JJ() is not 1; the finally
        // block clears it.
        if (JJ() != 1) { hpm |= 4; }
        try
        {
          ka();

          LogDebug("Remote Host IP: " + Jo(), "Info");

          if (keepAlive) http2.AA();
        }
        finally
        {
          hpm &= ~4;
        }
      }

      // The remote host might not support HTTP/2. Now that the connection handshake is complete
      // we can see which protocol the server has agreed to use.
      bool http2Support = false;
      // The value J() returns is logged as the received ALPN and split on commas; only an exact
      // "h2" entry counts.
      if (J().Length > 0)
      {
        LogTrace("Received ALPN: " + J(), "Info");
        string[] protocols = StringUtil2.KE(J(), ",");
        for (int i = 0; i < protocols.Length; i++)
        {
          if (protocols[i].Equals("h2"))
          {
            http2Support = true;
            break;
          }
        }
      }
      // Fallback needs AllowHTTPFallback and ye() true; when ye() is false the error reports
      // plaintext URLs as unsupported. Setting negotiatedVersion to "1.1" makes
      // ProcessResponseData use the HTTP/1 parser on this connection.
      if (!http2Support)
      {
        if (!allowHttpFallback)
          throw new ArchiveException(161, "Server does not support HTTP/2 and AllowHTTPFallback is False.");
        else if (ye())
          Tb("Server does not support ALPN protocol h2. Falling back to HTTP/1.1");
        else
          throw new ArchiveException(161, "Plaintext URLs are not supported over HTTP/2.");

        negotiatedVersion = "1.1";
        SendHttp1(method, hasBody);
        return;
      }

      SA(false);
      qY(ConnectionContext.h);

      bool postDataSent = false;

      try
      {
        // http2.C() runs only while http2.n() is false.
        if (!http2.n())
          http2.C();

        if (useChunked) qe(true);

        long uploadSize = 0; // the size of the data to be sent, if any
        if (hasBody && ShouldSendBody())
          uploadSize = kM() + postData.Length;

        ObjectList headerList = BuildHttp2Headers(method);
        // A body counts as sent when it has a size, or when a chunked upload stream exists. The
        // flag passed to http2.O is true exactly when no body frames follow.
        postDataSent = (uploadSize > 0) || (useChunked && cfh != null);
        http2.O(headerList, !postDataSent);

        if (postDataSent) // This is a post or put
        {
          LogTrace("Upload Size: " + uploadSize, "Info");
          cfn[0].i = uploadSize;
          cfm = 0;
          if (redirectLocation.Length == 0 || alwaysFireStartTransfer) OnStartTransfer(0);
          if (postData.Length != 0)
          {
            LogTrace("Preparing PostData", "Info");
            SendHttp2Body(new ByteArrayInputStream(postData), "PostData", true);
          }
          if (cfh != null)
          {
            SendHttp2Body(cfh, "UploadStream", base.h);
            if (base.h)
              cfh = null;
          }
          else if (cfi != null && cfi.Length > 0)
          {
            try { SendHttp2Body((ContentStream)(Stream)new StreamWrapper(new FileContentStream(cfi)), "AttachedFile", true); }
            catch (IOException e) { throw new ArchiveException(e, 151, "Cannot open AttachedFile: " + ArchiveException.H(e)); }
          }
          // The final call carries no data and a true flag, after all parts have been written.
          http2.O(null, 0, 0, true);
        }
        else if (alwaysFireStartTransfer)
        {
          OnStartTransfer(0);
        }

        LogTrace("Request Sent", "Info");

        // Waits for ProcessEvent's command 3, which sets ResponseState to 4, or for a disconnect.
        fV(true);
        // Wait until this HTTP request is completed to return
        while (IsConnected() && ResponseState != 4) ProcessPending();
      }
      catch (Exception e)
      {
        // On failure http2.H() runs before the rethrow, and the cleanup below is skipped.
        http2.H();
        throw new ArchiveException(e);
      }

      try
      {
        // After the response http2.Ar() runs, plus http2.AA() when keep-alive is off. CheckStatus
        // then throws for error statuses.
        http2.Ar();
        if (!keepAlive)
          http2.AA();
        CheckStatus();
      }
      finally
      {
        // The upload end event fires in the finally block, even when CheckStatus threw.
        if ((postDataSent && redirectLocation.Length == 0) || alwaysFireStartTransfer) OnEndTransfer(0);
      }
    }

    /// <summary>
    /// In HTTP/3 mode the answer comes from http3.H() instead of the base socket state.
    /// </summary>
    public override bool IsConnected()
    {
      if (httpVersion.Equals("3.0"))
        return http3.H();
      return base.IsConnected();
    }

    public override void ConnectIfNeeded(bool aa)
    {
      if (httpVersion.Equals("3.0"))
        http3.u(aa);
      else
        base.ConnectIfNeeded(aa);
    }

    /// <summary>
    /// Forwarded only when a sink exists; otherwise ignored.
    /// </summary>
    public void NotifyRequestText(string text)
    {
      if (eventSink != null)
      {
        eventSink.Tb(text);
      }
    }

    public void NotifyBytes(byte[] data, string first, string second, string third, bool[] accept)
    {
      if (eventSink != null)
      {
        eventSink.x(data, first, second, third, accept);
      }
    }

    /// <summary>
    /// Sends one request over HTTP/3, which requires ye() to be true. The header list comes from
    /// http3.O and the stream id from http3.uO(); body parts go to that stream before the method
    /// waits for ResponseState 4.
    /// </summary>
    protected internal void SendHttp3(string method, bool hasBody)
    {
      requestHeaders.Clear();
      responseHeaderBuffer.q();

      if (!IsConnected())
        PrepareConnection(method);
      else LogInfo("Already Connected. Sending Request: " + method + " (HTTP " + httpVersion + ") to " + GetUrl());

      if (customMethod.Length > 0)
        method = customMethod;

      if (!ye())
        throw new ArchiveException(166, "Plaintext URLs are not supported over HTTP/3.");

      if (!IsConnected())
      {
        http3.i();
        LogDebug("Remote Host IP: " + http3.v(), "Info");
      }

      bool postDataSent = false;
      long sid = -1;
      try
      {
        long uploadSize = 0; // the size of the data to be sent, if any
        if (hasBody && ShouldSendBody())
          uploadSize = kM() + postData.Length;

        // AbsoluteURI sends the full URL as the path, as the HTTP/1 and HTTP/2 senders do.
        ObjectList headerList = http3.O(scheme, method, (absoluteUri ? url : requestTarget));
        sid = http3.uO();
        sentHeaderBytes = EncodeRequestHead(method);
        string gf = "";
        for (int i = 0; i < headerList.Count; i += 2)
          gf = gf + (string)headerList[i] + ": " + (string)headerList[i + 1] + "\r\n";

        sentHeaderBytes = TextEncoding.L(gf);
        LogDebug("Sending Headers", "Info");
        if (logLevel >= 3)
        {
          gf = TransformHeaders(gf);
          LogDebug(gf, "RequestHeaders");
        }

        // Same body rule as HTTP/2: the flag passed to http3.u is true exactly when nothing more
        // is written to the stream.
        postDataSent = (uploadSize > 0) || (useChunked && cfh != null);
        http3.u(sid, headerList, !postDataSent);

        if (postDataSent)
        {
          LogTrace("Upload Size: " + uploadSize, "Info");
          cfn[0].i = uploadSize;
          cfm = 0;
          if (redirectLocation.Length == 0 || alwaysFireStartTransfer) OnStartTransfer(0);

          if (postData.Length != 0)
          {
            LogTrace("Preparing PostData", "Info");
            http3.v(sid, new ByteArrayInputStream(postData), true);
          }
          if (cfh != null)
          {
            http3.v(sid, cfh, base.h);
            if (base.h)
              cfh = null;
          }
          else if (cfi != null && cfi.Length > 0)
          {
            try { http3.v(sid, (ContentStream)(Stream)new StreamWrapper(new FileContentStream(cfi)), true); }
            catch (IOException e) { throw new ArchiveException(e, 151, "Cannot open AttachedFile: " + ArchiveException.H(e)); }
          }
        }
        else if (alwaysFireStartTransfer) OnStartTransfer(0);

        LogTrace("Request Sent", "Info");
        fV(true);
        // Wait until this HTTP request is completed to return
        while (IsConnected() && ResponseState != 4) ProcessPending();
      }
      catch (Exception ex)
      {
        // On failure http3.uu() runs and the cleanup below is skipped.
        http3.uu();
        throw new ArchiveException(ex);
      }

      try
      {
        // sid stays -1 when http3.O threw, so http3.s is then skipped.
        if (sid >= 0)
          http3.s(sid);
        if (!keepAlive)
          http3.J();
        CheckStatus();
      }
      finally
      {
        if ((postDataSent && redirectLocation.Length == 0) || alwaysFireStartTransfer) OnEndTransfer(0);
      }
    }

    /// <summary>
    /// Streams one body part to the socket. Reads use chunkSize bytes when chunked, else 8192, so
    /// each chunk carries at most chunkSize bytes, preceded by a length line from StringUtil2.fR
    /// and followed by ConnectionContext.x. Failures become error 151 naming the part, and
    /// closeAfter closes the part even after a failure, ignoring IOException.
    /// </summary>
    private void SendBody(ContentStream part, string partName, bool closeAfter)
    {
      try
      {
        int i = 0;
        byte[] buffer = null;
        if (useChunked && chunkSize > 0)
        {
          buffer = new byte[chunkSize];
        }
        else
        {
          buffer = new byte[8192];
        }
        LogTrace("Sending Body", "Info");
        while ((i = part.Yr(buffer, 0, buffer.Length)) > 0)
        {
          if (useChunked)
          {
            if (logLevel >= 3) LogDebug(StringUtil2.fR(i) + "\r\n", "RequestBody");
            y(StringUtil2.fR(i) + "\r\n", 1);
          }

          if (logLevel >= 3) LogDebug(StringUtil2.pu(buffer, 0, i), "RequestBody");
          K(buffer, 0, i, 2);
          if (useChunked)
          {
            if (logLevel >= 3) LogDebug("\r\n", "RequestBody");
            Mh(ConnectionContext.x, 1);
          }
        }
      }
      catch (Exception e)
      {
        string msg = "Cannot upload " + partName + ": " + ArchiveException.H(e);
        throw new ArchiveException(e, 151, msg);
      }
      finally
      {
        if (closeAfter)
          try { part.xo(); }
          catch (IOException) { }
      }
    }

    /// <summary>
    /// The same loop for HTTP/2, with reads sized by http2.G() and each piece passed to http2.O
    /// with a false flag; the caller sends the closing call.
    /// </summary>
    private void SendHttp2Body(ContentStream part, string partName, bool closeAfter)
    {
      try
      {
        LogTrace("Sending Body", "Info");
        int i = 0;
        byte[] buffer = null;

        buffer = new byte[http2.G()];
        while ((i = part.Yr(buffer, 0, buffer.Length)) > 0)
        {
          if (logLevel >= 3) LogDebug(StringUtil2.RY(StringUtil2.n(8, buffer, 0, i, true)), "RequestBody");
          http2.O(buffer, 0, i, false);
        }
      }
      catch (Exception e)
      {
        string msg = "Cannot upload " + partName + ": " + ArchiveException.H(e);
        throw new ArchiveException(e, 151, msg);
      }
      finally
      {
        if (closeAfter)
          try { part.xo(); }
          catch (IOException) { }
      }
    }

    /// <summary>
    /// Returns the second token PathSplitter2 yields, e.g. "404" from "HTTP/1.1 404 Not Found". Any
    /// failure becomes error 163 quoting the line.
    /// </summary>
    protected internal string ParseStatusCode(string line)
    {
      try
      {
        PathSplitter2 pe = new PathSplitter2(line);
        pe.v();
        return pe.v();
      }
      catch (Exception)
      {
        string msg = "Http protocol error. Cannot parse status line";
        if (line != null)
          msg += " \"" + line + "\"";
        msg += ".";
        throw new ArchiveException(163, msg);
      }
    }

    /// <summary>
    /// Returns the text after the code. In "HTTP/1.1 404 Not Found" the code starts at 9, so the
    /// reason starts at 9 + 3 + 1 = 13. Any failure yields "".
    /// </summary>
    protected internal string ParseStatusText(string line)
    {
      try
      {
        PathSplitter2 pe = new PathSplitter2(line);
        pe.v();
        string code = pe.v();
        return StringUtil2.KQ(line, line.IndexOf(code, StringComparison.Ordinal) + code.Length + 1);
      }
      catch (Exception) { return ""; }
    }

    protected internal int GetResponseState()
    {
      return ResponseState;
    }

    protected internal int GetBodyMode()
    {
      return bodyMode;
    }

    /// <summary>
    /// Hook applied before headers and authorization values are logged; the base version returns
    /// them unchanged.
    /// </summary>
    protected internal virtual string TransformHeaders(string headers)
    {
      return headers;
    }

    /// <summary>
    /// Reads one HTTP/1 response. It loops over status lines, skipping interim 1xx replies, and
    /// lets ProcessResponseData consume the headers and body. It then checks for truncated bodies
    /// and the status. The finally block restores the receive settings and fires the receive end
    /// event for 401 and 407.
    /// </summary>
    private void ReadResponse(Exception sendError)
    {
      try
      {
        cfy.gf(true);
        ResponseState = 0;
        StartReceive(true, 0);
        // Each pass reads a status line and pumps the headers. ProcessResponseData sets
        // ResponseState back to 0 after a 1xx other than 101, so "100 Continue" is followed by
        // another pass for the final status.
        while (IsConnected() && ResponseState == 0)
        {
          LogTrace("Response Received", "Info");
          statusLine = G(0, yf());
          try
          {
            string code = ParseStatusCode(statusLine);
            string message = ParseStatusText(statusLine);
            NotifyStatusLine(GetHttpVersion(), int.Parse(code.Trim()), message);
            LogTrace("Status Line: " + statusLine, "Info");
          }
          catch (Exception)
          {
            // An unparsable status line is handled as the start of a body: the line is fed to
            // ProcessResponseData as data, reading continues while state 2 lasts, and then error
            // 163 is thrown.
            ResponseState = 2;
            ReceiveMode = 1;
            SA(false);
            ProcessResponseData(StringUtil2.KN(statusLine + "\r\n", yf()), false);
            qY(ConnectionContext.h);
            fV(true);
            // Wait until this HTTP request is completed to return
            while (IsConnected() && ResponseState == 2) ProcessPending();
            throw new ArchiveException(163, "Http protocol error. Cannot parse response code in \"" + ReplyLine + "\".");
          }
          statusLine = ReplyLine;
          responseHeaderBuffer.q();
          requestHeaders.Clear();
          ResponseState = 1;
          fV(true);
          // Wait until the headers are read
          while (IsConnected() && ResponseState == 1) ProcessPending();
        }

        // The stored error hpk is thrown only when sending succeeded; a send error is dealt with
        // further down.
        if (sendError == null && hpk != null) throw hpk;

        // Wait until this HTTP request is completed to return
        while (IsConnected())
        {
          // HEAD responses end at state 2, because their headers can announce a body that never
          // arrives.
          if (ResponseState == 3 || (currentMethod == 3 && ResponseState == 2))
            break;
          ProcessPending();
        }

        // Leaving the wait before completion means the connection ended. Chunked bodies (modes 2,
        // 3) always fail with 164; Content-Length bodies fail with 165 only if bytes are still
        // owed.
        if ((ResponseState != 3) && !((currentMethod == 3) && (ResponseState == 2)))
        {
          if (bodyMode == 3 || bodyMode == 2)
            throw new ArchiveException(164, "Connection was closed before all chunked data was received. Chunked data is incomplete.");
          else if (bodyMode == 1 && remainingLength > 0)
            throw new ArchiveException(165, "Connection was closed before all data was received. Http response data is incomplete.");
        }
        LogTrace("Transfer Complete", "Info");

        LogInfo("Response: " + statusLine + ", " + bytesReceived + " Bytes Transferred");

        if (sendError != null && StringUtil2.fL(statusLine)) throw new ArchiveException(sendError);

        CheckStatus();
      }
      finally
      {
        // reset reading state variables
        fV(false);
        cfy.gf(false);

        int status = -1;

        try
        {
          status = int.Parse(ParseStatusCode(statusLine).Trim());
        }
        catch (Exception)
        {
        }

        // CheckStatus throws on 401 and 407, which skips the end event after the try block, so
        // their receive end event fires here instead.
        if (status == 401 || status == 407)
        {
          if (redirectLocation.Length == 0)
            OnEndTransfer(1);
        }
      }

      if (redirectLocation.Length == 0) OnEndTransfer(1);
    }

    /// <summary>
    /// Turns the status line into exceptions. It checks, in order: a challenge under AuthScheme
    /// none (mode 3), a Range request not answered with 206, and any status other than 2xx or 101.
    /// The codes it uses, 157 for 407 and 151 otherwise, are what ExecuteMethod inspects when
    /// deciding on redirects and authentication retries.
    /// </summary>
    private void CheckStatus()
    {
      // Look at the status line to determine if this is an error page
      string statusCode = ParseStatusCode(statusLine);

      if (wwwAuthenticate.Length > 0 && authMode == 3)
        throw new ArchiveException(160, "Server requires authentication and AuthScheme was set to authNone.");
      if (proxyAuthenticate.Length > 0 && proxy.u() == 3)
        throw new ArchiveException(160, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");

      if (byteRange.Length > 0 && !statusCode.Equals("206"))
      {
        string message = "HTTP protocol error. " + statusCode + " " + ParseStatusText(statusLine);
        throw new ArchiveException(151, message);
      }
      if (!statusCode.StartsWith("2", StringComparison.Ordinal) && !statusCode.Equals("101"))
      {
        // 304 and 305 on GET or HEAD are not followed, so any Location is dropped.
        if (currentMethod == 1 || currentMethod == 3)
          if (statusCode.Equals("304") || statusCode.Equals("305")) redirectLocation = "";

        // A 303, or a 302 with GetOn302Redirect, turns the next attempt into a GET. Post data and
        // the upload stream are dropped, the stream is closed when base.h is set, and a non-GET
        // custom verb is cleared through SetRedirectUrl("").
        if (statusCode.Equals("303") || (statusCode.Equals("302") && getOn302Redirect))
        {
          currentMethod = 1;      // the redirect is followed with GET
          postData = ConnectionContext.h;
          if (customMethod.Length > 0 && !StringUtil2.Kh(customMethod, "GET"))
            SetRedirectUrl("");
          if (base.h && cfh != null)
            try { cfh.xo(); } catch (IOException) { }
          cfh = null;
        }

        // The message is the status line after its first space, e.g. "HTTP protocol error. 404 Not
        // Found."
        string message = "HTTP protocol error. " + StringUtil2.KQ(statusLine, statusLine.IndexOf(' ') + 1) + ".";
        if (statusCode.Equals("407"))
          throw new ArchiveException(157, "Proxy error: " + message);
        throw new ArchiveException(151, message);
      }
    }

    /// <summary>
    /// Parses a non-negative length in base 10 or 16. Chunk size "1a" gives 26, while
    /// "ffffffffffffffff" parses to -1 through Convert.ToInt64 and is rejected. Any non-numeric or
    /// negative value ends in error 151.
    /// </summary>
    private long ParseLength(string value, int radix)
    {
      try
      {
        long v;
        if (radix == 10)
          v = long.Parse(value);
        else
          v = Convert.ToInt64(value, radix);
        if (v >= 0)
          return v;
      }
      catch (Exception) { }
      string message = "HTTP protocol error. Value " + value + " not valid.";
      throw new ArchiveException(151, message);
    }

    /// <summary>
    /// Records that a challenge handshake has started and, for NTLM or Negotiate, stores the first
    /// token as authPackage and the next as challengeToken. "NTLM abc" gives "NTLM" and "abc"; a
    /// bare "Negotiate" leaves the token empty.
    /// </summary>
    private void ParseAuthChallenge(string header)
    {
      if (header.Length == 0)
        return;
      // Once we see an authorization header, the connection is kept for the handshake
      authHeaderSeen = true;

      string lowered = header.ToLower(CultureInfo.InvariantCulture);
      if (lowered.StartsWith("ntlm", StringComparison.Ordinal) || lowered.StartsWith("negotiate", StringComparison.Ordinal))
      {
        PathSplitter2 st = new PathSplitter2(header);
        authPackage = st.v();
        if (st.u())
          challengeToken = st.v();
        else challengeToken = "";
      }
    }

    /// <summary>
    /// Applies one response header to client state after recording it: the ":status" pseudo-header,
    /// redirects, server and proxy challenges, content encoding, body framing, content type and
    /// cookies. Names are lower-cased and matched with StartsWith.
    /// </summary>
    private void HandleHeader(string name, string value)
    {
      AddResponseHeader(name, value);
      name = name.ToLower(CultureInfo.InvariantCulture);
      if (name.Equals(":status"))
      {
        // Builds an HTTP/1-style status line from the pseudo-header, using the reason text
        // StatusCodeText.u gives for the code.
        int code = int.Parse(value.Trim());
        string message = StatusCodeText.u(code);
        statusLine = "HTTP/" + GetHttpVersion() + " " + value + " " + message;
        NotifyStatusLine(GetHttpVersion(), code, message);
        return;
      }

      // Location is kept only when following is enabled and the status is 3xx; a status line that
      // cannot be parsed leaves no redirect.
      if (name.StartsWith("location", StringComparison.Ordinal) && followRedirects != 0)
      {
        // Only handle 3xx responses
        try
        {
          if (ParseStatusCode(statusLine).StartsWith("3", StringComparison.Ordinal))
            redirectLocation = value;
        }
        catch (ArchiveException)
        {
        }
      }
      else if (name.StartsWith("www-authenticate", StringComparison.Ordinal))
      {
        string lowered = value.ToLower(CultureInfo.InvariantCulture);
        // Mode 7 accepts any scheme, other modes only their own. Each matching header overwrites
        // wwwAuthenticate, so with mode 7 and headers "Negotiate" then "NTLM", the NTLM one
        // remains. Digest challenges go to serverDigest rather than ParseAuthChallenge.
        if (authMode == 7 || authMode == 0)
        {
          if (lowered.IndexOf("basic", StringComparison.Ordinal) > -1)
          {
            wwwAuthenticate = value;
            ParseAuthChallenge(wwwAuthenticate);
            return;
          }
        }
        if (authMode == 7 || authMode == 1)
        {
          if (lowered.IndexOf("digest", StringComparison.Ordinal) > -1)
          {
            wwwAuthenticate = value;
            serverDigest.i(wwwAuthenticate);
            return;
          }
        }
        if (authMode == 7 || authMode == 4)
        {
          if (lowered.IndexOf("ntlm", StringComparison.Ordinal) > -1)
          {
            wwwAuthenticate = value;
            ParseAuthChallenge(wwwAuthenticate);
            return;
          }
        }
        if (authMode == 7 || authMode == 5)
        {
          if (lowered.IndexOf("negotiate", StringComparison.Ordinal) > -1)
          {
            wwwAuthenticate = value;
            ParseAuthChallenge(wwwAuthenticate);
            return;
          }
        }

        // The NTLM fallback applies only when no challenge has yet been stored in wwwAuthenticate.
        // A Negotiate Authorization value still in place is cleared, so that ComputeAuthorization
        // builds an NTLM one.
        if (allowNtlmFallback && authMode == 5 && StringUtil2.fL(wwwAuthenticate) && lowered.IndexOf("ntlm", StringComparison.Ordinal) > -1)
        {
          // The server rejected the Negotiate token; the client sends an NTLM token instead.
          wwwAuthenticate = value;

          if (authorization.ToLower(CultureInfo.InvariantCulture).StartsWith("negotiate", StringComparison.Ordinal))
            authorization = "";

          ParseAuthChallenge(wwwAuthenticate);
          return;
        }
      }
      else if (name.StartsWith("proxy-authenticate", StringComparison.Ordinal))
      {
        // Proxy mode 6 accepts any scheme, and mode 4 accepts both NTLM and Negotiate challenges.
        int proxyMode = proxy.u();
        string lowered = value.ToLower(CultureInfo.InvariantCulture);
        if (proxyMode == 6 || proxyMode == 0)
        {
          if (lowered.IndexOf("basic", StringComparison.Ordinal) > -1)
          {
            proxyAuthenticate = value;
            ParseAuthChallenge(proxyAuthenticate);
            return;
          }
        }
        if (proxyMode == 6 || proxyMode == 1)
        {
          if (lowered.IndexOf("digest", StringComparison.Ordinal) > -1)
          {
            proxyAuthenticate = value;
            proxyDigest.i(proxyAuthenticate);
            return;
          }
        }
        if (proxyMode == 6 || proxyMode == 4)
        {
          if (lowered.IndexOf("ntlm", StringComparison.Ordinal) > -1 || lowered.IndexOf("negotiate", StringComparison.Ordinal) > -1)
          {
            proxyAuthenticate = value;
            ParseAuthChallenge(proxyAuthenticate);
            return;
          }
        }
      }
      else if (allowCompression && name.StartsWith("content-encoding", StringComparison.Ordinal))
      {
        // The algorithm name goes to compressor.P only when compression was offered; gzip is
        // checked before deflate.
        string lowered = value.ToLower(CultureInfo.InvariantCulture);
        if (lowered.IndexOf("gzip", StringComparison.Ordinal) > -1)
        {
          compressor.P("gzip");
          return;
        }
        if (lowered.IndexOf("deflate", StringComparison.Ordinal) > -1)
        {
          compressor.P("deflate");
          return;
        }
      }
      else if (name.StartsWith("content-length", StringComparison.Ordinal) && bodyMode == 0)
      {
        // Only the first Content-Length counts, and only while no framing is known. A bad value
        // goes to gV and wT, with ConnectIfNeeded(false) attempted in between.
        try
        {
          remainingLength = ParseLength(value.Trim(), 10);
          // cfn[1].i becomes the expected total for download percentages.
          cfn[1].i = remainingLength;
          bodyMode = 1;
        }
        catch (ArchiveException e)
        {
          gV(e);
          try { ConnectIfNeeded(false); }
          catch (ArchiveException) { }
          wT(e);
        }
      }
      else if (name.StartsWith("transfer-encoding", StringComparison.Ordinal))
      {
        // Only the exact value "chunked" switches to chunked mode, and it overrides an earlier
        // Content-Length; a list such as "gzip, chunked" does not match.
        if (StringUtil2.Kh(value.Trim(), "chunked"))
        {
          bodyMode = 2;
          return;
        }
      }
      else if (name.StartsWith("content-type", StringComparison.Ordinal))
      {
        // Parameters are dropped, so "text/html; charset=utf-8" leaves "text/html".
        int j = value.IndexOf(";", StringComparison.Ordinal);
        if (j == -1) j = value.Length;
        returnedContentType = StringUtil2.pj(value, 0, j);
        return;
      }
      else if (name.StartsWith("set-cookie", StringComparison.Ordinal))
      {
        // A null result from Cookie.O is ignored.
        Cookie cookie = Cookie.O(value);
        if (cookie != null) StoreCookie(cookie);
        return;
      }
    }

    /// <summary>
    /// Response byte handler for the socket path, driven by ResponseState: header lines in state 1,
    /// and body, chunk framing and trailers in state 2. HTTP/2 data goes to the session only when
    /// both the setting and the negotiated version are 2.0. The size processed is base.N when Rv is
    /// set, and the buffer length otherwise.
    /// </summary>
    public override void ProcessResponseData(byte[] buffer, bool lineMode)
    {
      int size = (Rv ? base.N : buffer.Length);

      if (httpVersion.Equals("2.0") && negotiatedVersion.Equals("2.0"))
      {
        http2.i(buffer, size, lineMode);
        return;
      }

      switch (ResponseState)
      {
        case 1:
          // In state 1 a non-empty line is one header; its raw bytes plus ConnectionContext.x go
          // to the header buffer before parsing.
          if (size > 0)
          {
            responseHeaderBuffer.v(buffer, 0, size).m(ConnectionContext.x);
            string headerLine = StringUtil2.pV(buffer, 0, size);
            string headerName = HeaderLineUtil.A(headerLine);
            string headerValue = HeaderLineUtil.X(headerLine);
            LogDebug(headerLine, "ResponseHeaders");
            HandleHeader(headerName, headerValue);
            break;
          }

          try
          {
            // The empty line ending an interim 1xx reply (not 101) sends the parser back to state
            // 0 for the next status line.
            if (statusLine.Length == 0 || (ParseStatusCode(statusLine).StartsWith("1", StringComparison.Ordinal) && !ParseStatusCode(statusLine).StartsWith("101", StringComparison.Ordinal)))
            {
              bodyMode = 0;
              ResponseState = 0;
              fV(false);
              return;
            }
          }
          catch (ArchiveException e)
          {
            gV(e);
          }

          int code = int.Parse(ParseStatusCode(statusLine).Trim());

          // Bodies of 401 and 407 replies raise no data events unless
          // FireTransferForProxyAuthErrors is on.
          suppressDataEvents = (code == 401 || code == 407) && !fireTransferForProxyAuthErrors;

          // No body follows a zero Content-Length, 204, 304 or 101, so the response completes
          // right after its headers.
          if ((bodyMode == 1 && remainingLength == 0) || code == 204 || code == 304 || code == 101)
          {
            if (bodyMode == 1 && remainingLength == 0 && alwaysFireStartTransfer) OnStartTransfer(1);
            ResponseState = 3;
            StartReceive(true, 0);
            break;
          }

          ResponseState = 2;

          if (redirectLocation.Length == 0)
          {
            bool toFile = base.kj();
            // A local file is used only for 200, 201 or 206, or when a Range was requested; other
            // bodies go to memory.
            if (code != 200 && code != 201 && code != 206 && byteRange.Length == 0)
            {
              toFile = false;
            }
            if (toFile)
            {
              ReceiveMode = 2;
              if (base.M.Length != 0)
              {
                try
                {
                  uO(GetAppendOffset());
                }
                catch (ArchiveException e)
                {
                  wT(e);
                  gV(e);
                }
              }
            }
            else
            {
              ReceiveMode = 1;
            }
            OnStartTransfer(1);
          }

          // Chunked bodies stay in line mode for the first size line. For Content-Length the read
          // is capped at what is owed: with 100 bytes left and a Jz() of 4096, exactly 100 are
          // requested.
          if (bodyMode == 2)
            break;
          if (bodyMode == 1 && remainingLength < Jz())
            StartReceive(false, remainingLength);
          else
            StartReceive(false, Jz());
          break;

        case 2:
          // A chunk-size line: extensions after ';' are dropped, so "1A;x=y" gives 26 bytes and
          // bodyMode 3, while "0" starts the trailers with bodyMode 4.
          if (bodyMode == 2 && lineMode)
          {
            if (size > 0) // Got chunk size
            {
              try
              {
                string numberToParse = StringUtil2.pV(buffer, 0, size).Trim();
                if (logLevel >= 3) LogDebug(numberToParse, "ResponseBody");
                int loc = numberToParse.IndexOf(";", StringComparison.Ordinal);
                if (loc > 0) numberToParse = StringUtil2.pj(numberToParse, 0, loc);
                remainingLength = ParseLength(numberToParse, 16);
                if (remainingLength == 0)
                {
                  bodyMode = 4;
                }
                else
                {
                  bodyMode = 3;
                  StartReceive(false, remainingLength);
                }
              }
              catch (ArchiveException e)
              {
                try { s(false, false); }
                catch (ArchiveException) { }
                wT(e);
              }
            }
            else // Did not get chunk size
            {
              // An empty line where a size was expected is error 164; it is raised as a transfer
              // error and passed to wT.
              ArchiveException err = new ArchiveException(164, "Illegal or missing hexadecimal sequence in chunked-encoding.");
              OnTransferError(err.H(), err.L());
              wT(err);
            }
          }
          else if (bodyMode == 4)
          {
            // Trailer lines are stored like headers (unless a redirect is pending) until the empty
            // line completes the response.
            if (size > 0)
            {
              responseHeaderBuffer.v(buffer, 0, size).m(ConnectionContext.x);
              string trailer = StringUtil2.pV(buffer, 0, size);
              string headerName = HeaderLineUtil.A(trailer);
              string headerValue = HeaderLineUtil.X(trailer);
              LogDebug("Header: " + trailer, "ResponseHeaders");
              if (redirectLocation.Length == 0)
                AddResponseHeader(headerName, headerValue);
            }
            else
            {
              ResponseState = 3;
            }
          }
          else
          {
            // Read from socket until we have the correct amount of data
            if (bodyMode == 5)
            {
              // The two bytes after a chunk may come one at a time. The first single byte drops
              // remainingLength from 2 to 1 and lands at index 0; the next lands at index 1.
              remainingLength -= (int)Math.Min(size, remainingLength);

              if (size == 1)
                chunkTerminator[1 - (int)remainingLength] = buffer[0];

              if (size > 1)
              {
                chunkTerminator[0] = buffer[0];
                chunkTerminator[1] = buffer[1];
              }
              AdvanceChunkState();
              break;
            }

            if (redirectLocation.Length == 0)
            {
              int count = size;
              // Only the bytes owed to the current chunk or body are counted: reading 30 bytes
              // while 10 are owed counts 10.
              if (bodyMode == 3 || bodyMode == 1)
              {
                count = (int)Math.Min(count, remainingLength);
                remainingLength -= count;
              }

              int received = count;

              // if decompression fails, an error is fired instead of passing on corrupted data
              if (compressor.X() != null)
              {
                // If compressor.H returns false, the data is dropped rather than passed on, but
                // the framing still advances. Otherwise the compressor's output replaces buffer
                // and size.
                if (!compressor.H(buffer, 0, size)) { AdvanceChunkState(); break; }
                buffer = compressor.i();
                size = compressor.y();

                if (!Rv && buffer.Length != size)
                  buffer = compressor.B();
              }
              // bytesReceived adds the wire count, while transferredCount adds the length of the
              // buffer after decoding.
              bytesReceived += received;
              transferredCount += buffer.Length;
              if (logLevel >= 3) LogDebug(StringUtil2.KB(buffer, size), "ResponseBody");
              if (ReceiveMode == 1)
              {
                count = size;
                if (transferLimit > 0)
                  count = Math.Min(count, (int)(transferLimit - responseBody.u()));
                if (count > 0)
                  responseBody.v(buffer, 0, count);
                // With Rv set, lastDataSize keeps the size of the last piece stored.
                if (Rv) lastDataSize = size;
                if (!suppressDataEvents && size > 0)
                  OnTransferData(1, bytesReceived, buffer);
              }
              else if (ReceiveMode == 2)
              {
                try
                {
                  C(buffer, 0, size, ConnectionContext.h);
                  if (!suppressDataEvents && size > 0)
                    OnTransferData(1, bytesReceived, ConnectionContext.h);
                }
                catch (ArchiveException e) { ReceiveMode = 0; wT(e); gV(e); }
              }
            }
            else
            {
              // During a redirect the body is only counted and drained, so the reply is fully
              // consumed before the next attempt.
              if (bodyMode == 3 || bodyMode == 1) remainingLength -= (int)Math.Min(size, remainingLength);
              bytesReceived += size;
              transferredCount += size;

              if (logLevel >= 3) LogDebug(StringUtil2.KB(buffer, size), "ResponseBody");
            }
            AdvanceChunkState();
          }
          break;
      }
    }

    /// <summary>
    /// Receives decoded results as numbered commands: 0 a header name/value pair, 1 the end of the
    /// headers, 2 a body piece, and 3 the end of the response. It mirrors the decisions
    /// ProcessResponseData makes for HTTP/1 and sets ResponseState 4 on command 3, which the HTTP/2
    /// and HTTP/3 senders wait for.
    /// </summary>
    public void ProcessEvent(int cmd, object arg)
    {
      if (cmd == 0)
      {
        string headerName = (string)((ObjectList)arg)[0];
        string headerValue = (string)((ObjectList)arg)[1];
        byte[] tmp = StringUtil2.RZ(headerName + ":" + headerValue);
        responseHeaderBuffer.J(tmp).m(ConnectionContext.x);
        if (logLevel >= 3) LogDebug(StringUtil2.RY(tmp), "ResponseHeaders");
        HandleHeader(headerName, headerValue);
      }
      else if (cmd == 1)
      {
        LogTrace("Response: " + statusLine, "Info");

        int code = int.Parse(ParseStatusCode(statusLine).Trim());

        suppressDataEvents = (code == 401 || code == 407) && !fireTransferForProxyAuthErrors;

        // The same no-body rule as the HTTP/1 parser: zero Content-Length, 204, 304 or 101
        // complete the response at once.
        if ((bodyMode == 1 && remainingLength == 0) || (code == 204) || (code == 304) || (code == 101))
        {
          if (bodyMode == 1 && remainingLength == 0 && alwaysFireStartTransfer) OnStartTransfer(1);
          ResponseState = 3;
        }

        if (redirectLocation.Length == 0)
        {
          bool toFile = base.kj();
          // File output here requires 200 or 206, or a Range request.
          if (code != 200 && code != 206 && byteRange.Length == 0)
          {
            toFile = false;
          }
          if (toFile)
          {
            ReceiveMode = 2;
            if (base.M.Length != 0)
            {
              try
              {
                uO(GetAppendOffset());
              }
              catch (ArchiveException e)
              {
                wT(e);
                gV(e);
              }
            }
          }
          else
          {
            ReceiveMode = 1;
          }

          OnStartTransfer(1);
        }
        return;
      }
      else if (cmd == 2)
      {
        byte[] buffer = (byte[])arg;
        if (redirectLocation.Length == 0)
        {
          int size = buffer.Length;
          int rawSize = buffer.Length;

          if (compressor.X() != null)
          {
            compressor.H(buffer, 0, buffer.Length);
            buffer = compressor.i();
            rawSize = compressor.y();
            if (!Rv && buffer.Length != rawSize)
              buffer = compressor.B();
          }

          if (logLevel >= 3) LogDebug(StringUtil2.KB(buffer, rawSize), "ResponseBody");

          bytesReceived += size;
          // When compressor.X() is non-null and output exists, transferredCount adds the decoded
          // size, while bytesReceived always adds the length of the piece as received.
          if (compressor.X() != null && rawSize > 0)
            transferredCount += rawSize;
          else
            transferredCount += size;

          if (ReceiveMode == 1)
          {
            int count = rawSize;
            if (transferLimit > 0)
              count = Math.Min(count, (int)(transferLimit - responseBody.u()));
            if (count > 0)
              responseBody.v(buffer, 0, count);

            if (Rv) lastDataSize = rawSize;

            if (!suppressDataEvents && rawSize > 0)
              OnTransferData(1, bytesReceived, buffer);
          }
          else if (ReceiveMode == 2)
          {
            try
            {
              C(buffer, 0, rawSize, ConnectionContext.h);
              if (!suppressDataEvents && rawSize > 0)
                OnTransferData(1, bytesReceived, ConnectionContext.h);
            }
            catch (ArchiveException e) { ReceiveMode = 0; wT(e); gV(e); }
          }
        }
        else
        {
          bytesReceived += buffer.Length;
          transferredCount += buffer.Length;
        }
        return;
      }
      else if (cmd == 3)
      {
        // State 4 releases the wait loops in SendHttp2 and SendHttp3.
        ResponseState = 4;
        LogTrace("Response Received", "Info");
        LogInfo("Response:" + statusLine + ", " + GetResponseBody().Length + " Bytes Transferred");
        OnEndTransfer(1);
      }
    }

    /// <summary>
    /// Moves the framing state after body bytes are consumed. A finished chunk (mode 3) expects two
    /// terminator bytes (mode 5). A finished Content-Length body (mode 1) completes the response
    /// and returns to line mode. Mode 5 checks the terminator and goes back to reading a size line.
    /// When fewer bytes remain than Jz(), only those are requested.
    /// </summary>
    private void AdvanceChunkState()
    {
      switch (bodyMode)
      {
        case 3:
          if (remainingLength == 0)
          {
            bodyMode = 5;
            remainingLength = 2;
            chunkTerminator = new byte[2];
            StartReceive(false, 2);
          }
          else if (remainingLength < Jz())
          {
            StartReceive(false, remainingLength);
          }
          break;
        case 1:
          if (remainingLength == 0)
          {
            ResponseState = 3;
            StartReceive(true, 0);
          }
          else if (remainingLength < Jz())
          {
            StartReceive(false, remainingLength);
          }
          break;
        case 5:
          if (remainingLength == 0)
          {
            // The pair must equal ConnectionContext.x. Anything else is error 164, but parsing
            // still moves on to the next size line.
            if (!ByteBuffer.A(chunkTerminator, ConnectionContext.x)) // if it is not an empty line after the chunk
            {
              ArchiveException e = new ArchiveException(164, "Malformed encoding found in chunked-encoding.");
              OnTransferError(e.H(), e.L());
              wT(e);
            }

            bodyMode = 2;
            StartReceive(true, 0);
          }
          else
          {
            if (remainingLength < Jz()) StartReceive(false, remainingLength);
          }
          break;
      }
    }

    /// <summary>
    /// Switches the receive framing to line mode (count 0) or to a byte count. The changes are made
    /// between fV(false) and fV(wasReading), so the state Jw() reported before the call is
    /// reapplied afterwards.
    /// </summary>
    protected internal void StartReceive(bool lineMode, long count)
    {
      bool wasReading = Jw();

      fV(false);
      SA(lineMode);
      qY(lineMode ? ConnectionContext.x : ConnectionContext.h);
      cfy.gw((int)count);
      fV(wasReading);
    }

    /// <summary>
    /// Virtual so subclasses can extend the reset; Abort and ConfigureProxy reach it.
    /// </summary>
    protected internal virtual void ResetConnection()
    {
      ResetRequestState();
    }

    /// <summary>
    /// In append mode the offset is file.y() for the FileHandle on base.M when file.C() is true,
    /// and 0 otherwise. Any exception also gives 0, as does append mode being off.
    /// </summary>
    private long GetAppendOffset()
    {
      if (append) // append to local file
      {
        try
        {
          FileHandle file = new FileHandle(base.M);
          return (file.C()) ? file.y() : 0;
        }
        catch (Exception) { return 0; }
      }
      else return 0;
    }

    /// <summary>
    /// Clears per-request settings. Unless PreserveConnection is set, the target reverts to the
    /// default scheme and port, and http2.H() and http3.uu() run. User and password survive only
    /// when kerberos.z() (the KerberosAutoRefreshToken value) and pre-authentication are both on.
    /// authHeaderSeen starts true for NTLM and Negotiate.
    /// </summary>
    private void ResetRequestState()
    {
      if (!preserveConnection)
      {
        port = defaultPort;
        scheme = defaultScheme;
        host = "";
      }

      postData = ConnectionContext.h;
      // A single chained assignment empties every request string, including cfi and base.M, so an
      // upload file and a local output file must be set again for each request.
      url = requestTarget = contentType = returnedContentType = acceptTypes = fromAddress = ifModifiedSince = referer = pragma = otherHeaders = statusLine = cfi = base.M = customMethod = redirectLocation = byteRange = lastMethod = "";
      serverDigest.q();
      proxyDigest.q();
      authHeaderSeen = (authMode == 4 || authMode == 5);
      challengeToken = wwwAuthenticate = proxyAuthenticate = "";
      authAttempts = 0;
      proxy.m("");
      proxy.u("");
      proxy.cup = "";

      if (kerberos == null || !kerberos.z() || !preAuthenticate)
      {
        user = password = "";
      }

      authorization = "";
      cookies.Clear();
      requestHeaders.Clear();

      if (!preserveConnection)
      {
        http2.H();
        if (http3 != null)
          http3.uu();
      }

      compressor.W();
    }

    /// <summary>
    /// Builds the compressed request body only while compressor.G() is null, passing postData and
    /// the source to compressor.s. The source is cfh or, failing that, the file cfi. A source that
    /// is to be closed is closed afterwards unless the upload is chunked. On failure error 305 is
    /// raised as a transfer error and null is returned.
    /// </summary>
    private ContentStream GetCompressedStream()
    {
      if (compressor.G() == null)
      {
        try
        {
          ContentStream source = cfh;
          bool closeSource = base.h;
          if (source == null && !StringUtil2.fL(cfi))
          {
            source = (ContentStream)(Stream)new StreamWrapper(new FileContentStream(cfi));
            closeSource = true;
          }

          try
          {
            compressor.s(postData, source, useChunked);
          }
          finally
          {
            if (closeSource && !useChunked)
            {
              try
              {
                source.xo();
              }
              catch (Exception)
              {
              }
            }
          }
        }
        catch (Exception e)
        {
          OnTransferError(305, "Faield to compress the post data: " + ArchiveException.H(e));
          return null;
        }
      }

      return compressor.G();
    }

    /// <summary>
    /// Length of the compressed body, or 0 when compression failed or anything threw.
    /// </summary>
    private int GetCompressedLength()
    {
      try
      {
        ContentStream compressed = GetCompressedStream();
        return compressed == null ? 0 : compressed.xI();
      }
      catch (Exception)
      {
        return 0;
      }
    }

    public virtual int GetRequestMethod()
    {
      return currentMethod;
    }

    /// <summary>
    /// Resets counters and framing at the start of every attempt, including redirect and auth
    /// retries, and empties the request log.
    /// </summary>
    internal override void ResetTransfer()
    {
      base.ResetTransfer();
      remainingLength = 0;
      bytesReceived = 0;
      transferredCount = 0;
      bodyMode = 0;
      ReceiveMode = 0;
      if (requestLog != null) requestLog.i();
    }

    public bool IsIdle()
    {
      return currentMethod == 0;
    }

    /// <summary>
    /// Decides whether to reissue the request for a stored Location. Mode 1 always follows. Mode 2
    /// parses the location and follows only when the scheme stays the same, so http to https is
    /// refused. The redirect event can veto, and an exhausted budget yields error 310. A 3xx other
    /// than 304 or 305 without a Location yields error 151 for GET, HEAD and POST when following is
    /// on.
    /// </summary>
    private bool HandleRedirect(int attemptsLeft)
    {
      if (redirectLocation.Length != 0)
      {
        bool redirect = false;
        switch (followRedirects)
        {
          case 1: redirect = true; break;

          case 2:
            // Copies of the current fields seed ParseUrl, so relative locations resolve against
            // the current target while the real fields stay untouched.
            string[] proto = new string[1] { scheme };
            string[] hostName = new string[1] { host };
            int[] ports = new int[1] { port };
            string[] target = new string[1] { requestTarget };
            string[] userName = new string[1] { user };
            string[] pass = new string[1] { password };

            ParseUrl(redirectLocation, proto, hostName, target, userName, pass, ports, true);
            redirect = StringUtil2.Kh(scheme, proto[0]);
            break;

          default:
            redirect = false;
            break;
        }

        if (redirect)
        {
          if (attemptsLeft > 0)
          {
            bool[] accept = new bool[1] { true };
            NotifyRedirect(redirectLocation, accept);
            if (accept[0])
            {
              // On acceptance wT(null) runs first, then ApplyUrl re-targets the client and
              // ProcessPending runs before the loop resends.
              wT(null);
              ApplyUrl(redirectLocation, true);
              ProcessPending();
            }

            return accept[0];
          }
          else
          {
            wT(null);
            wT(new ArchiveException(310, "There were too many redirects."));
            return false;
          }
        }
      }
      else
      {
        string code = "";
        try
        {
          code = ParseStatusCode(statusLine);
        }
        catch (Exception) { }

        if (followRedirects != 0 && (currentMethod == 1 || currentMethod == 3 || currentMethod == 2))
          if (code.StartsWith("3", StringComparison.Ordinal) &&
              !code.Equals("304") && !code.Equals("305"))
          {
            wT(null);
            wT(new ArchiveException(151, "HTTP protocol error. Expected header 'redirectlocation' was not found."));
          }
      }
      return false;
    }

    /// <summary>
    /// Decides whether a 401 or 407 challenge warrants another attempt. A server challenge takes
    /// precedence over a proxy one. Digest retries once (while authAttempts is 0); NTLM and
    /// Negotiate retry while no authorization was sent yet or a token is present. Basic challenges
    /// never lead to a retry. closeConnection is an output parameter.
    /// </summary>
    private bool HandleAuthRetry(bool[] closeConnection)
    {
      bool retry = false;
      if (wwwAuthenticate.Length != 0 || proxyAuthenticate.Length != 0)
      {
        bool forProxy = wwwAuthenticate.Length == 0;
        string lowered =
          (forProxy) ? proxyAuthenticate.ToLower(CultureInfo.InvariantCulture) : wwwAuthenticate.ToLower(CultureInfo.InvariantCulture);
        switch (forProxy ? proxy.u() : authMode)
        {
          case 1:
            if (lowered.StartsWith("digest", StringComparison.Ordinal))
            {
              if (authAttempts == 0)
              {
                wT(null);
                retry = true;
              }
            }
            break;

          case 4:
          case 5:
            if (lowered.StartsWith("ntlm", StringComparison.Ordinal) || lowered.StartsWith("negotiate", StringComparison.Ordinal))
            {
              if (forProxy)
              {
                // Proxies that answer with "Proxy-Connection: close" make the caller drop the
                // connection between handshake steps.
                if (proxy.cup.Length == 0 || challengeToken.Length != 0)
                {
                  wT(null);
                  retry = true;
                }
                // Some proxies close the connection during the handshake
                HeaderField output = HeaderLineUtil.O(requestHeaders, "Proxy-Connection");
                closeConnection[0] = output != null && StringUtil2.Kh(output.s(), "close");
              }
              else
              {
                if (authorization.Length == 0 || challengeToken.Length != 0)
                {
                  // Unless NtlmAuth.J reports true for the current value, the retry keeps the
                  // connection, since an NTLM handshake authenticates a connection rather than a
                  // single request.
                  if (!NtlmAuth.J(authorization))
                  {
                    wT(null);
                    retry = true;
                    closeConnection[0] = false;
                  }
                }
              }
            }
            break;
        }
      }
      return retry;
    }

    /// <summary>
    /// authAttempts is cleared in the finally block, so a failed call does not carry its retries
    /// into the next one.
    /// </summary>
    public virtual void Execute(int cmd)
    {
      try { ExecuteMethod(cmd); }
      finally { authAttempts = 0; }
    }

    /// <summary>
    /// Runs one method from start to finish. Each loop pass resets per-attempt state, computes
    /// server and proxy authorization, and sends; the stored error is then examined, with redirects
    /// and challenges setting resend and anything else ending the loop. The finally block returns
    /// the client to idle, and CheckPendingError then surfaces any error.
    /// </summary>
    public void ExecuteMethod(int cmd)
    {
      if (cmd == 0)
      {
        // Command 0 only calls xp(), bypassing the busy check.
        xp();
        return;
      }

      if (currentMethod != 0) throw new ArchiveException(143, "Busy performing other action.");

      LogTrace("URL: " + GetUrl(), "Info");
      LogDebug("UseFIPSCompliantAPI: " + ConnectionContext.hph.ToString(), "Info");

      currentMethod = cmd;

      int redirectsLeft = maxRedirects;

      bool disconnect = false;
      try
      {
        bool resend;
        do
        {
          ResetTransfer();
          requestHeaders.Clear();
          compressor.W();
          statusLine = "";
          redirectLocation = "";
          returnedContentType = "";
          ResponseState = 0;

          responseHeaderBuffer.q();

          ClearResponseBuffer();

          try
          {
            // Abort skips authorization because it sends nothing.
            if (currentMethod != 4)
            {
              ComputeAuthorization(true);
              ComputeProxyAuthorization();
            }

            // A challenge with no usable credentials is recorded as error 160 instead of sending
            // again, which ends the loop.
            if (currentMethod != 4 && wwwAuthenticate.Length > 0 && authorization.Length == 0)
            {
              // No usable credentials for the server's challenge, so the request is cancelled
              const string message0 =
                  "Server requires authentication" +
                  " but valid authorization credentials" +
                  " could not be found.";
              wT(new ArchiveException(160, message0));
            }
            else if (currentMethod != 4 && proxyAuthenticate.Length > 0 && proxy.cup.Length == 0)
            {
              // No usable credentials for the proxy's challenge, so the request is cancelled
              const string message1 =
                  "Server requires proxy authentication" +
                  " but valid proxy authorization credentials" +
                  " could not be found.";
              wT(new ArchiveException(160, message1));
            }
            else
            {
              switch (currentMethod)
              {
                case 1: SendRequest("GET", false); break;
                case 2: SendRequest("POST", true); break;
                case 5: SendRequest("PUT", true); break;
                case 3: SendRequest("HEAD", false); break;
                case 6: SendRequest("DELETE", false); break;
                // Abort resets and returns; the finally block still runs.
                case 4: ResetConnection(); return;
              }
            }
          }
          catch (ArchiveException e)
          {
            // Errors are passed to wT; the checks below then switch on hpk.H().
            wT(new ArchiveException(e));
          }

          // With Negotiate, HTTP fallback allowed and a status listed in RetryErrorCodes, the
          // Negotiate header is dropped and the challenge set to "NTLM". ComputeAuthorization
          // turns that into an NTLM attempt when AllowNTLMFallback is also on.
          if (retryErrorCodes.Length > 0 && retryErrorCodes.Contains(ParseStatusCode(statusLine)) && allowHttpFallback && GetAuthMode() == 5)
          {
            if (authorization.ToLower(CultureInfo.InvariantCulture).StartsWith("negotiate", StringComparison.Ordinal))
              authorization = "";
            // switch to the next supported auth scheme
            wwwAuthenticate = "NTLM";
          }

          bool keepConnection = keepAlive;

          // Keep-alive is cancelled for this attempt when the response carried "Connection:
          // close".
          if (keepConnection)
          {
            HeaderField output = HeaderLineUtil.O(requestHeaders, "Connection");
            keepConnection = output == null || !StringUtil2.Kh(output.s(), "close");
          }

          bool[] closeConnection = new bool[1] { !keepConnection };
          bool authRetry = false;
          resend = false;

          if (hpk != null)
          {
            // Codes 151, 157 and 32000 may be a redirect, which is tried first, or a challenge.
            // Code 201 forces the connection closed.
            switch (hpk.H())
            {
              case 151:
              case 157:
              case 32000:
                if (HandleRedirect(redirectsLeft))
                {
                  redirectsLeft--;
                  authAttempts = 0;
                  resend = true;
                  break;
                }
                if (HandleAuthRetry(closeConnection))
                {
                  authAttempts++;
                  resend = true;
                  authRetry = true;
                }
                break;

              case 201:
                closeConnection[0] = true;
                break;
            }
          }

          // The connection survives when keep-alive holds or an auth retry is coming. With
          // keep-alive off and an NTLM 401, closeConnection starts true, HandleAuthRetry clears
          // it, and the socket stays for the handshake. A forced close always disconnects.
          disconnect = !((keepConnection || closeConnection[0]) | authRetry);
          if (closeConnection[0]) { s(false, false); disconnect = true; }

          // Ensure that no operation is outstanding
          if (disconnect)
          {
            // Pumps while IsConnected() or cgd.t() is true, so the next attempt does not overlap
            // the old connection.
            while (IsConnected() || (cgd != null && cgd.t()))
            {
              ProcessPending();
            }
          }
        } while (resend);
      }
      finally
      {
        // Runs even on exceptions: yd() when disconnecting, a return to idle, and redirect,
        // challenge and compression state cleared so the next call starts fresh.
        if (disconnect)
          yd();

        currentMethod = 0;
        xQ();
        redirectLocation = "";
        wwwAuthenticate = "";
        proxyAuthenticate = "";
        compressor.W();
        kS();
      }
      base.CheckPendingError();
    }

    public virtual string GetUrl()
    {
      return url;
    }

    public virtual void SetUrl(string value)
    {
      ApplyUrl(value, false);
    }

    /// <summary>
    /// Parses a URL into scheme, host, port, target and credentials, and an empty URL resets the
    /// target to defaults. On a redirect, relative locations resolve against the current target,
    /// and an identical URL aborts with 151 unless allowed. A change of scheme, host or port calls
    /// s(false, false). serverDigest.q() runs then or whenever ReuseDigest is off, and
    /// ComputeAuthorization runs for the new target.
    /// </summary>
    private void ApplyUrl(string newUrl, bool isRedirect)
    {
      int[] ports = new int[1];
      string[] proto = new string[1] { "" };
      string[] hostName = new string[1] { "" };
      string[] target = new string[1] { "" };
      string[] userName = new string[1] { "" };
      string[] pass = new string[1] { "" };
      string lastHost = host;
      int lastPort = port;

      if (newUrl.Length == 0)
      {
        url = "";
        scheme = defaultScheme;
        host = "";
        port = defaultPort;
        requestTarget = "";
        user = "";
        password = "";
        return;
      }

      if (isRedirect)
      {
        if (!allowIdenticalRedirectUrl && newUrl.Equals(url))
        {
          s(false, false);
          const string message = "Attempting to redirect to identical URL.  Aborting connection.";
          throw new ArchiveException(151, message);
        }
        proto[0] = scheme;
        hostName[0] = host;
        ports[0] = port;
        target[0] = requestTarget;
      }
      else
      {
        string upper = newUrl.ToUpper(CultureInfo.InvariantCulture);
        if (upper.StartsWith(HttpScheme + ":", StringComparison.Ordinal))
        {
          defaultPort = 80;
        }
        else if (upper.StartsWith(HttpsScheme + ":", StringComparison.Ordinal))
        {
          defaultPort = 443;
        }
        ports[0] = defaultPort;
        proto[0] = defaultScheme;
      }

      url = newUrl;
      ParseUrl(newUrl, proto, hostName, target, userName, pass, ports, isRedirect);
      requestTarget = target[0];

      bool rebind = false;
      if (!(StringUtil2.Kh(scheme, proto[0]) &&
            StringUtil2.Kh(host, hostName[0]) &&
            port == ports[0]))
      {
        s(false, false);
        rebind = true;
      }

      if (proto[0].Length > 0)
        scheme = proto[0];

      if (hostName[0].Length > 0)
        ApplyHostName(hostName[0]);

      if (ports[0] != 0)
        port = ports[0];

      if (rebind || !reuseDigest)
      {
        serverDigest.q();
      }
      proxyDigest.q();

      scheme = proto[0];
      ApplyHostName(hostName[0]);
      port = ports[0];

      // Credentials in the URL always replace the stored ones. On a redirect with FollowRedirects
      // other than 1 they are replaced even when empty, so they are not carried to the new target.
      if ((isRedirect && followRedirects != 1) || (userName[0].Length > 0 || pass[0].Length > 0))
      {
        user = userName[0];
        password = pass[0];
      }

      // Cookies are cleared only on direct URL changes to another host or port, not on redirects.
      if (!isRedirect && (port != lastPort || !StringUtil2.Kh(host, lastHost)))
        RemoveExpiredCookies();

      // Challenge state belongs to the previous server and is dropped whenever host or port
      // changes.
      if (port != lastPort || !StringUtil2.Kh(host, lastHost)) { challengeToken = wwwAuthenticate = proxyAuthenticate = ""; }

      ComputeAuthorization(false);
      authAttempts = 0;
    }

    /// <summary>
    /// Wraps StringUtil2.I, which fills the single-element arrays. The query string is appended to
    /// the target after '?', so "/a" with "b=1" becomes "/a?b=1". A malformed port triggers
    /// SW(true).
    /// </summary>
    private void ParseUrl(string source, string[] proto, string[] hostName, string[] target,
                          string[] userName, string[] pass, int[] ports, bool isRedirect)
    {
      bool[] malformedPort = new bool[1];
      string[] queryString = new string[1] { "" };
      StringUtil2.I(source, proto, hostName, target, queryString, userName, pass, ports, malformedPort,
          isRedirect, encodeQueryString, encodeRedirectLocation, encodeUrl, HttpScheme, 80, HttpsScheme, 443, kU(), urlCodec);

      if (malformedPort[0]) SW(true);

      if (queryString[0].Length > 0) target[0] += "?" + queryString[0];
    }

    public void SetScheme(string value)
    {
      scheme = StringUtil2.n(value);
    }

    public string GetHost()
    {
      return host;
    }

    public void SetHost(string value)
    {
      string lastHost = host;
      ApplyHostName(value != null ? value : "");
      if (!StringUtil2.Kh(lastHost, host))
        RemoveExpiredCookies();
    }

    /// <summary>
    /// With UseIDNs on, names for which StringUtil2.UR is false pass through StringUtil2.Rn; all
    /// others are stored as given.
    /// </summary>
    private void ApplyHostName(string name)
    {
      if (useIdns && !StringUtil2.UR(name))
        host = StringUtil2.Rn(name);
      else host = name;
    }

    public int GetPort()
    {
      return port;
    }

    /// <summary>
    /// Changing the port clears stored cookies, as a host change does.
    /// </summary>
    public void SetPort(int value)
    {
      if (port != value)
      {
        port = value;
        RemoveExpiredCookies();
      }
    }

    public string GetRequestTarget()
    {
      return requestTarget;
    }

    /// <summary>
    /// <para> This contains all of the proxy information. </para>
    /// </summary>
    public ProxySettings GetProxy()
    {
      return proxy;
    }

    /// <summary>
    /// <para> This contains all of the proxy information. </para>
    /// </summary>
    /// <param name="value"> A <see cref="ProxySettings">ProxySettings</see> value</param>
    public void SetProxy(ProxySettings value)
    {
      proxy = value;
    }

    public byte[] GetPostData()
    {
      return postData;
    }

    public void SetPostData(byte[] value)
    {
      postData = StringUtil2.W(value);
    }

    public void SetPostDataRange(byte[] data, int offset, int length)
    {
      postData = StringUtil2.q(data, offset, length);
    }

    public virtual string GetContentType()
    {
      return contentType;
    }

    public virtual void SetContentType(string value)
    {
      contentType = value != null ? value : "";
    }

    public string GetReturnedContentType()
    {
      return returnedContentType;
    }

    public bool HasRequestLog()
    {
      return requestLog != null;
    }

    /// <summary>
    /// Turning the log on always starts an empty buffer, and turning it off discards the buffer.
    /// </summary>
    public void SetRequestLog(bool value)
    {
      if (value) requestLog = new ByteBuffer();
      else requestLog = null;
    }

    public string GetRequestLog()
    {
      if (requestLog == null)
        return "";
      return StringUtil2.RM(requestLog.B());
    }

    public bool GetAcceptEncoding()
    {
      return allowCompression;
    }

    public void SetAcceptEncoding(bool value)
    {
      allowCompression = value;
    }

    public bool GetUseChunked()
    {
      return useChunked;
    }

    public void SetUseChunked(bool value)
    {
      useChunked = value;
    }

    /// <summary>
    /// Recomputes before returning, so the value reflects the current mode and credentials.
    /// </summary>
    public virtual string GetAuthorization()
    {
      ComputeAuthorization(false);
      return authorization;
    }

    /// <summary>
    /// The result is built with TextBuffer.D(value.Length, 'x'), so only the input's length shapes
    /// the logged text.
    /// </summary>
    private string MaskPassword(string value)
    {
      TextBuffer masked = new TextBuffer();
      masked.D(value.Length, 'x');
      return masked.i();
    }

    /// <summary>
    /// Builds proxy.cup for the proxy scheme proxy.u() selects, and does nothing when
    /// CalculateAuthorization is off. Basic needs a user or password, and Digest additionally needs
    /// a proxy challenge. NTLM needs a challenge, or pre-authentication before any token. Negotiate
    /// uses ProxyKerberosSPN, or "HTTP/" plus the target host, such as "HTTP/srv".
    /// </summary>
    private void ComputeProxyAuthorization()
    {
      if (!calculateAuthorization) return;

      string schemeName = "";
      switch (proxy.u())
      {
        case 0:
          proxy.cup = "";

          if (proxy.uO().Length != 0 || proxy.H().Length != 0)
          {
            schemeName = proxy.O();
            LogTrace("Proxy AuthScheme: " + schemeName, "Info");
            proxy.cup = "Basic " + StringUtil2.J(1, proxy.uO() + ":" + proxy.H());
          }
          break;
        case 1:
          proxy.cup = "";

          if (proxy.uO().Length != 0 || proxy.H().Length != 0)
          {
            if (proxyAuthenticate.Length > 0)
            {
              schemeName = proxy.O();
              LogTrace("Proxy AuthScheme: " + schemeName, "Info");
              proxyDigest.i(proxy.uO(), proxy.H());
              proxyDigest.i(lastMethod, GetRequestTarget(), GetPostData());
              proxy.cup = proxyDigest.u();
            }
          }
          break;

        case 4:
          proxy.cup = "";

          if ((proxyPreAuthenticate && challengeToken.Length == 0) ||
              proxyAuthenticate.Length != 0)
          {
            schemeName = proxy.O();
            LogTrace("Proxy AuthScheme: " + schemeName, "Info");
            proxy.cup = authPackage + " " + u(authPackage, proxy.uO(),
              proxy.H(), host, challengeToken);
            LogTrace(base.R(), "ProxyRequest");
          }
          break;
        case 5:
          proxy.cup = "";

          if (proxyPreAuthenticate || proxyAuthenticate.Length != 0)
          {
            schemeName = proxy.O();
            LogTrace("Proxy AuthScheme: " + schemeName, "Info");
            string spn = proxy.uf();
            if (StringUtil2.fL(spn))
              spn = "HTTP/" + host;
            proxy.cup = "Negotiate " + u("Negotiate", proxy.uO(),
              proxy.H(), spn, challengeToken);
            LogTrace(base.R(), "ProxyRequest");
          }
          break;
      }
      // Only a scheme that produced a value is logged, with passwords masked.
      if (!StringUtil2.fL(schemeName)) // we have a proxy auth scheme
      {
        LogTrace("Proxy Authorization: " + MaskPassword(proxy.cup), "Info");
        string details = "Authenticating to Proxy: " +
          "Server '" + proxy.J() +
          "' on port " + proxy.i() +
          " with AuthScheme " + schemeName +
          ". User:'" + proxy.uO() + "', Password:'" + MaskPassword(proxy.H()) + "'";
        LogTrace(details, "Info");
      }
    }

    /// <summary>
    /// Builds the Authorization value for the current mode; Negotiate gives way to NTLM when a
    /// server offered NTLM and AllowNTLMFallback is on. Basic needs a user or password, and Digest
    /// additionally needs a challenge or ReuseDigest. NTLM needs a challenge, or pre-authentication
    /// before the first token. Negotiate needs a challenge or pre-authentication and uses Kerberos
    /// when configured. ExecuteMethod calls this with logging before every attempt.
    /// </summary>
    private void ComputeAuthorization(bool log)
    {
      if (!calculateAuthorization) return;
      negotiateUsesNtlm = false;

      // NTLM may only apply to the server, the proxy may use Basic or Negotiate
      int effectiveMode = authMode;
      if (allowNtlmFallback && effectiveMode == 5 && wwwAuthenticate.ToLower(CultureInfo.InvariantCulture).IndexOf("ntlm", StringComparison.Ordinal) > -1)
      {
        effectiveMode = 4;
      }

      // challengeToken belongs to the current connection's handshake, so it is discarded while
      // disconnected and the next token starts a new handshake.
      if (!IsConnected())
        challengeToken = "";

      switch (effectiveMode)
      {
        case 0:
          authorization = "";
          if (user.Length != 0 || password.Length != 0)
          {
            if (log) LogTrace("AuthScheme: Basic", "Info");
            authorization = "Basic " + StringUtil2.J(1, user + ":" + password);
          }
          break;
        case 1:
          authorization = "";
          if (user.Length != 0 || password.Length != 0)
          {
            if (wwwAuthenticate.Length > 0 || reuseDigest)
            {
              if (log) LogTrace("AuthScheme: Digest", "Info");
              serverDigest.i(user, password);
              serverDigest.i(lastMethod, GetRequestTarget(), GetPostData());
              authorization = serverDigest.u();
            }
          }
          break;
        case 4:
          authorization = "";
          if ((preAuthenticate && challengeToken.Length == 0) || wwwAuthenticate.Length > 0)
          {
            if (log) LogTrace("AuthScheme: NTLM", "Info");

            authorization = authPackage + " " + u(authPackage, user, password, host, challengeToken);

            if (log) LogTrace(base.R(), "Info");
          }
          break;
        case 5:
          authorization = "";
          if (preAuthenticate || wwwAuthenticate.Length > 0)
          {
            if (log) LogTrace("AuthScheme: Negotiate", "Info");
            // The SPN comes from kQ(), or else "HTTP/" plus the host, e.g. "HTTP/srv".
            string spn = this.kQ();
            if (spn == null || spn.Length == 0)
            {
              spn = "HTTP/" + host;
            }

            // Kerberos is used when the internal implementation is on or kerberos.J() is set. The
            // password is handed over only when both kerberos.J() and kerberos.D() are empty, and
            // cij, when set, replaces the host given to the helper.
            if (useInternalKerberos || !StringUtil2.fL(kerberos.J())) // internal or external kerberos
            {
              if (StringUtil2.fL(kerberos.J()) && StringUtil2.fL(kerberos.D()))
              {
                kerberos.P(password);
              }
              kerberos.t(spn);
              kerberos.G(user);
              if (!StringUtil2.fL(cij))
                kerberos.v(cij);
              else
                kerberos.v(host);
              kerberos.R(true);
              kerberos.rr();
              authorization = StringUtil2.RQ(kerberos.K());
            }
            else
            {
              authorization = u("Negotiate", user, password, spn, challengeToken);
              if (log) LogTrace(base.R(), "Info");
            }

            // negotiateUsesNtlm is taken from the raw token before the "Negotiate " prefix is
            // added, and it lets ShouldSendBody send the body without waiting.
            negotiateUsesNtlm = NtlmAuth.W(authorization);
            authorization = "Negotiate " + authorization;
          }
          break;
      }
      if (log) LogTrace("Authorization: " + MaskPassword(TransformHeaders(authorization)), "Info");
    }

    public bool GetEncodeUrl()
    {
      return encodeUrl;
    }

    public void SetEncodeUrl(bool value)
    {
      encodeUrl = value;
    }

    public virtual string GetUserName()
    {
      return user;
    }

    public virtual void SetUserName(string value)
    {
      user = StringUtil2.n(value);
    }

    public virtual string GetPassword()
    {
      return password;
    }

    public virtual void SetPassword(string value)
    {
      password = StringUtil2.n(value);
    }

    /// <summary>
    /// Setting a value switches to mode 2 unless the mode is already 2 or 6; ComputeAuthorization
    /// has no case for mode 2, so the value stays as given.
    /// </summary>
    public virtual void SetAuthorization(string value)
    {
      authorization = StringUtil2.n(value);
      if (authMode != 2 && authMode != 6) authMode = 2;
    }

    public int GetAuthMode()
    {
      return authMode;
    }

    /// <summary>
    /// A different mode clears user, password and authorization; authHeaderSeen is recomputed
    /// either way.
    /// </summary>
    public void SetAuthMode(int value)
    {
      if (authMode != value)
      {
        authMode = value;
        user = password = authorization = "";
      }
      authHeaderSeen = (authMode == 4 || authMode == 5);
    }

    public void SetAcceptTypes(string value)
    {
      acceptTypes = value != null ? value : "";
    }

    public virtual string GetFromAddress()
    {
      return fromAddress;
    }

    public virtual void SetFromAddress(string value)
    {
      fromAddress = value != null ? value : "";
    }

    public string GetUserAgent()
    {
      return userAgent;
    }

    public void SetUserAgent(string value)
    {
      userAgent = value != null ? value : "";
    }

    public string GetIfModifiedSince()
    {
      return ifModifiedSince;
    }

    public void SetIfModifiedSince(string value)
    {
      ifModifiedSince = value != null ? value : "";
    }

    public void SetReferer(string value)
    {
      referer = value != null ? value : "";
    }

    public void SetPragma(string value)
    {
      pragma = value != null ? value : "";
    }

    public virtual string GetOtherHeaders()
    {
      return otherHeaders;
    }

    public virtual void SetOtherHeaders(string value)
    {
      otherHeaders = AgentBase.G(value);
    }

    public string GetStatusLine() { return statusLine; }

    public bool GetUsePlatformClient()
    {
      return usePlatformClient;
    }

    public void SetUsePlatformClient(bool value)
    {
      usePlatformClient = value;
    }

    public string GetHttpVersion()
    {
      return httpVersion;
    }

    /// <summary>
    /// Only exactly "1.0", "1.1", "2.0" or "3.0" pass, so "2" or an empty value throws 202.
    /// </summary>
    public void ValidateHttpVersion(string value)
    {
      if (StringUtil2.fL(value) || (!"1.0".Equals(value) && !"1.1".Equals(value) && !"2.0".Equals(value) && !"3.0".Equals(value)))
        throw new ArchiveException(202, "Invalid HTTP version. Please use a supported HTTP version (1.0, 1.1, 2.0, 3.0).");
    }

    /// <summary>
    /// Version 2.0 also applies ALPNExtension=h2 on the base, and 3.0 creates the HTTP/3 session
    /// the first time.
    /// </summary>
    public void SetHttpVersion(string value)
    {
      httpVersion = value != null ? value : "";
      ValidateHttpVersion(value);
      if (httpVersion.Equals("2.0"))
        base.ApplySetting("ALPNExtension=h2");
      if (httpVersion.Equals("3.0") && http3 == null)
        http3 = new Http3Session(this);
    }

    public int GetFollowRedirects()
    {
      return followRedirects;
    }

    public void SetFollowRedirects(int value)
    {
      followRedirects = value;
    }

    /// <summary>
    /// Negative limits become 0, which means no limit.
    /// </summary>
    public void SetTransferLimit(long value)
    {
      transferLimit = value >= 0 ? value : 0;
    }

    public ObjectList GetCookies()
    {
      return cookies;
    }

    public int GetCookieCount() { return cookies.Count; }

    public Cookie GetCookie(int index)
    {
      EnsureCookie(index);
      return (Cookie)cookies[index];
    }

    /// <summary>
    /// Out-of-range indexes throw 156. An empty slot is filled with a new Cookie, so callers always
    /// get an object.
    /// </summary>
    internal void EnsureCookie(int index)
    {
      if (index < 0 || index >= cookies.Count)
        throw new ArchiveException(156, "Invalid cookie index.");

      if (cookies[index] == null)
        cookies.v(new Cookie(), index);
    }

    public ObjectList GetRequestHeaders()
    {
      return requestHeaders;
    }

    public string GetRedirectUrl()
    {
      return customMethod;
    }

    public void SetRedirectUrl(string value)
    {
      customMethod = StringUtil2.n(value);
    }

    public byte[] GetResponseBody()
    {
      return responseBody.B();
    }

    public string GetResponseHeaders()
    {
      return responseHeaderBuffer.J();
    }

    public long GetBytesReceived()
    {
      return bytesReceived;
    }

    public override int GetLogLevel()
    {
      return logLevel;
    }

    public override void SetLogLevel(int level)
    {
      logLevel = level;

      if (logLevel >= 2)
        kerberos.lr("LogKerberosPackets=true");
      else
        kerberos.lr("LogKerberosPackets=false");
    }

    /// <summary>
    /// With Rv set the buffer is cleared through q(), otherwise through i().
    /// </summary>
    protected internal void ClearResponseBuffer()
    {
      if (Rv) responseBody.q(); else responseBody.i();
    }

    /// <summary>
    /// Reads a SPNEGO reply: any nonzero negResult throws 202. Otherwise the inner response token
    /// is parsed, and the bytes of its third child are returned.
    /// </summary>
    private byte[] ParseSpnegoResponse(byte[] response)
    {
      Asn1Node spnegoresponse = new Asn1Node(response);
      spnegoresponse.PU();
      if (spnegoresponse.PT(0).PT(0).PT(0).Pi() != 0) // negResult
        throw new ArchiveException(202, "The target dosen't accept the preferred security mechanism.");

      Asn1Node resptoken = spnegoresponse.PT(0).PT(2).PT(0).PM();
      resptoken.PU();
      return resptoken.PT(2).D();
    }

    /// <summary>
    /// Builds a SPNEGO initial token around the Kerberos token: an application tag 0x60 with the
    /// SPNEGO OID, context tag 160 ([0]) around the mechanism list holding the Kerberos OID, and
    /// context tag 162 ([2]) around the token itself.
    /// </summary>
    private byte[] BuildSpnegoRequest(byte[] token)
    {
      Asn1Node reqtoken = new Asn1Node();
      reqtoken.PQ(0x60);
      reqtoken.PD("1.3.6.1.5.5.2"); // OID SPNEGO
      reqtoken.PQ(160);
      reqtoken.PS(); //sequence
      reqtoken.PQ(160);
      reqtoken.PS(); //supportedmech - sequence
      reqtoken.PD("1.2.840.113554.1.2.2"); // KRB5 Mechanism
      reqtoken.PZ(); //supportedmech
      reqtoken.Po(); //negTypes
      reqtoken.PQ(162);
      reqtoken.Pi(token);
      reqtoken.Po();
      reqtoken.PZ(); //negTypes
      reqtoken.Po();
      reqtoken.Po();

      return reqtoken.Pj();
    }

    /// <summary>
    /// Obtains security data through a SOAP trust exchange using Kerberos. It builds a Kerberos
    /// token from the helper's settings and a GSS checksum, wraps it in SPNEGO, and POSTs it to the
    /// current URL with Execute(2). After checking the server's SPNEGO reply, it returns five
    /// ';'-joined values: the DecryptIssuedKey output, the token's first attribute, its Identifier,
    /// the Expires time and the response's first attribute. As a side effect, the content type and
    /// post data are overwritten.
    /// </summary>
    private string GetKerberosSecurityData()
    {
      XmlTextParser parser = new XmlTextParser(null, this.SyncRoot);
      parser.SetBuildDom(true);

      contentType = " application/soap+xml; charset=utf-8";

      SoapTokenBuilder spnTok = new SoapTokenBuilder(null, new object());
      string spn = this.kQ();

      if (StringUtil2.fL(spn))
        spn = "HTTP/" + host;
      spnTok.t(spn);

      if (!StringUtil2.fL(cij))
        spnTok.v(cij); // Target host
      else
        spnTok.v(host);

      spnTok.G(user);
      spnTok.P(password);
      if (!StringUtil2.fL(kerberos.J()))
        spnTok.u(kerberos.J());
      if (!StringUtil2.fL(kerberos.D()))
        spnTok.A(kerberos.D());
      if (!StringUtil2.fL(kerberos.O()))
        spnTok.s(kerberos.O());
      if (kerberos.A() != 0)
        spnTok.q(kerberos.A());
      if (!StringUtil2.fL(kerberos.t()))
        spnTok.F(kerberos.t());
      if (!StringUtil2.fL(kerberos.lr("GSSChecksum")))
        spnTok.lr("GSSChecksum=" + kerberos.lr("GSSChecksum"));

      spnTok.lr("KerberosEncryptionTypes=" + kerberos.lr("KerberosEncryptionTypes"));
      spnTok.J(kerberos.G());
      spnTok.y(kerberos.s());

      // The 24-byte checksum gets 16 written into its first four bytes, and the flags 2|4|8|16|32
      // = 62 into bytes 20 to 23.
      byte[] delegation = new byte[24];
      StringUtil2.O(16, delegation, 0, 4);

      int GSS_C_INTEG_FLAG = 2;      // integrity flag
      int GSS_C_MUTUAL_FLAG = 4;     // mutual auth
      int GSS_C_REPLAY_FLAG = 8;     // replay protection flag
      int GSS_C_SEQUENCE_FLAG = 16;  // sequence checking flag
      int GSS_C_CONF_FLAG = 32;      // confidentiality flag

      StringUtil2.O(GSS_C_INTEG_FLAG | GSS_C_MUTUAL_FLAG
                    | GSS_C_REPLAY_FLAG | GSS_C_SEQUENCE_FLAG
                    | GSS_C_CONF_FLAG,
                    delegation, 20, 4); //gss_flags
      spnTok.lr("GSSChecksum=" + StringUtil2.RL(delegation));

      spnTok.rr();
      string reqSpnegoToken = StringUtil2.RM(StringUtil2.P(BuildSpnegoRequest(spnTok.K()), false));
      string reqSessionUUID = StringUtil2.W();
      string reqUUID = StringUtil2.W();

      string reqMsg = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
        "  <s:Header>" +
        "    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>" +
        "    <a:MessageID>urn:uuid:" + reqSessionUUID + "</a:MessageID>" +
        "    <a:ReplyTo>" +
        "      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>" +
        "    </a:ReplyTo>" +
        "    <a:To s:mustUnderstand=\"1\">" + GetUrl() + "</a:To>" +
        "  </s:Header>" +
        "  <s:Body>" +
        "    <t:RequestSecurityToken Context=\"uuid-" + reqUUID + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">" +
        "      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>" +
        "      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>" +
        "      <t:KeySize>256</t:KeySize>" +
        "      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + reqSpnegoToken + "</t:BinaryExchange>" +
        "    </t:RequestSecurityToken>" +
        "  </s:Body>" +
        "</s:Envelope>";
      SetPostData(TextEncoding.L(reqMsg));
      Execute(2);

      string respMsg = TextEncoding.H(GetResponseBody());
      parser.WriteText(respMsg);

      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/BinaryExchange");
      byte[] serverAPRepb64 = StringUtil2.J(parser.GetNodeText());
      byte[] serverAPRep = ParseSpnegoResponse(serverAPRepb64);

      spnTok.lr("ParseAPRep=" + StringUtil2.RM(StringUtil2.P(serverAPRep, false)));

      // Parse the STS key
      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
      string output = spnTok.lr("DecryptIssuedKey=" + parser.GetNodeText());

      // Parse the security context token
      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
      string resp = output + ";" + ((AttributeEntry2)parser.GetAttributes()[0]).H();

      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
      resp = resp + ";" + parser.GetNodeText();

      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
      resp = resp + ";" + parser.GetNodeText();

      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
      resp = resp + ";" + ((AttributeEntry2)parser.GetAttributes()[0]).H();
      return resp;
    }

    /// <summary>
    /// The same exchange with NTLM, over two POSTs. The first carries the initial NTLM message, and
    /// the reply's BinaryExchange supplies the server data for the third message. The second reply
    /// provides the encrypted key, passed to ssp.q with a flag that is true for HTTPS, plus the
    /// same four values joined with ';'.
    /// </summary>
    private string GetNtlmSecurityData()
    {
      NtlmAuth ssp = new NtlmAuth(false, false, false);
      ssp.v(yT());
      ssp.m(true);

      XmlTextParser parser = new XmlTextParser(null, this.SyncRoot);
      parser.SetBuildDom(true);

      string reqSpnegoToken = StringUtil2.Rb(ssp.i("NTLM", user, "", password, "", ConnectionContext.h, null));
      string reqSessionUUID = StringUtil2.W();
      string reqUUID = StringUtil2.W();

      string reqMsg = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
        "  <s:Header>" +
        "    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>" +
        "    <a:MessageID>urn:uuid:" + reqSessionUUID + "</a:MessageID>" +
        "    <a:ReplyTo>" +
        "      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>" +
        "    </a:ReplyTo>" +
        "    <a:To s:mustUnderstand=\"1\">" + GetUrl() + "</a:To>" +
        "  </s:Header>" +
        "  <s:Body>" +
        "    <t:RequestSecurityToken Context=\"uuid-" + reqUUID + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">" +
        "      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>" +
        "      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>" +
        "      <t:KeySize>256</t:KeySize>" +
        "      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + reqSpnegoToken + "</t:BinaryExchange>" +
        "    </t:RequestSecurityToken>" +
        "  </s:Body>" +
        "</s:Envelope>";
      SetPostData(TextEncoding.L(reqMsg));
      Execute(2);

      string respMsg = TextEncoding.H(GetResponseBody());
      parser.WriteText(respMsg);

      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponse/BinaryExchange");
      byte[] serverT2b64 = StringUtil2.J(parser.GetNodeText());

      string t3 = StringUtil2.Rb(ssp.i("NTLM", user, "", password, "", serverT2b64, null));

      reqSessionUUID = StringUtil2.W();
      string reqMsg2 = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
        "  <s:Header>" +
        "    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue</a:Action>" +
        "    <a:MessageID>urn:uuid:" + reqSessionUUID + "</a:MessageID>" +
        "    <a:ReplyTo>" +
        "      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>" +
        "    </a:ReplyTo>" +
        "    <a:To s:mustUnderstand=\"1\">" + GetUrl() + "</a:To>" +
        "  </s:Header>" +
        "  <s:Body>" +
        "    <t:RequestSecurityTokenResponse Context=\"uuid-" + reqUUID + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"  xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">" +
        "      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + t3 + "</t:BinaryExchange>" +
        "    </t:RequestSecurityTokenResponse>" +
        "  </s:Body>" +
        "</s:Envelope>";
      SetPostData(TextEncoding.L(reqMsg2));
      Execute(2);

      respMsg = TextEncoding.H(GetResponseBody());
      // ClosePendingNode runs before the second response is written into the reused parser.
      parser.ClosePendingNode();
      parser.WriteText(respMsg);

      bool[] secure = new bool[1] { StringUtil2.Kh(scheme, HttpsScheme) };

      // Parse the STS session key
      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
      byte[] output2b64 = StringUtil2.J(parser.GetNodeText());
      string output2 = StringUtil2.Rb(ssp.q(output2b64, 0, secure));

      // Parse the security context token
      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
      string resp = output2 + ";" + ((AttributeEntry2)parser.GetAttributes()[0]).H();

      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
      resp = resp + ";" + parser.GetNodeText();

      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
      resp = resp + ";" + parser.GetNodeText();

      parser.ValidateXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
      resp = resp + ";" + ((AttributeEntry2)parser.GetAttributes()[0]).H();

      return resp;
    }

    public void LogInfo(string message)
    {
      LogMessage(message, "Info");
    }

    public virtual void LogMessage(string message, string category)
    {
      LogAt(1, message, category);
    }

    public virtual void LogDebug(string message, string category)
    {
      LogAt(3, message, category);
    }

    public virtual void LogTrace(string message, string category)
    {
      LogAt(2, message, category);
    }

    /// <summary>
    /// Messages above logLevel are dropped before they reach the sink: level 1 info, 2 trace, 3
    /// debug.
    /// </summary>
    public virtual void LogAt(int level, string message, string category)
    {
      if (level > logLevel)
        return;
      NotifyLog(level, message, category);
    }

    /// <summary>
    /// Logging failures are swallowed so they cannot disturb the firewall exchange.
    /// </summary>
    protected internal override void OnFirewallResponse(byte[] data)
    {
      base.OnFirewallResponse(data);
      try
      {
        if (logLevel >= 1) LogMessage(FormatFirewallData(data), "FirewallResponse");
      }
      catch (Exception) { }
    }

    protected internal override void OnFirewallRequest(byte[] data)
    {
      base.OnFirewallRequest(data);
      try
      {
        if (logLevel >= 1) LogMessage(FormatFirewallData(data), "FirewallRequest");
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Control bytes other than CR and LF are written as "0x" plus StringUtil2.KO(ch, 1); every
    /// other byte becomes a character directly.
    /// </summary>
    private string FormatFirewallData(byte[] buf)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < buf.Length; i++)
      {
        byte ch = buf[i];
        if (ch < 32 && ch != 13 && ch != 10) sb.Append("0x" + StringUtil2.KO(ch, 1));
        else sb.Append((char)ch);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Option dispatcher: cfg1.L matches a name, and when cfg1.J() is true the current value is
    /// returned. Otherwise the new value is read with the accessor fitting the setter (A for
    /// booleans, G or q for strings, H for integers) and "" is returned. Unknown names go to the
    /// base, except the negotiated TLS details under HTTP/3, which http3.O answers.
    /// </summary>
    protected internal override string GetOrSetOption(ArgumentReader cfg1)
    {
      if (cfg1.L("UsePlatformHTTPClient"))
      {
        if (cfg1.J()) return GetUsePlatformClient().ToString() ?? "";
        SetUsePlatformClient(cfg1.A());
      }
      else if (cfg1.L("HttpVersion"))
      {
        if (cfg1.J()) return GetHttpVersion();
        SetHttpVersion(cfg1.G());
      }
      else if (cfg1.L("UseChunkedEncoding"))
      {
        if (cfg1.J()) return GetUseChunked().ToString() ?? "";
        SetUseChunked(cfg1.A());
      }
      else if (cfg1.L("IgnoreInvalidChunkHeaders"))
      {
        // Accepted, but has no effect.
      }
      else if (cfg1.L("AllowHTTPCompression"))
      {
        if (cfg1.J()) return GetAcceptEncoding().ToString() ?? "";
        SetAcceptEncoding(cfg1.A());
      }
      else if (cfg1.L("UserAgent"))
      {
        if (cfg1.J()) return GetUserAgent();
        SetUserAgent(cfg1.G());
      }
      else if (cfg1.L("Authorization"))
      {
        if (cfg1.J()) return GetAuthorization();
        SetAuthorization(cfg1.G());
      }
      else if (cfg1.L("AuthorizationString"))
      {
        if (cfg1.J()) return GetAuthorizationString();
        SetAuthorizationString(cfg1.G());
      }
      else if (cfg1.L("TransferredDataLimit") || cfg1.L("MaxTransferredData"))
      {
        if (cfg1.J()) return string.Concat(transferLimit);
        transferLimit = cfg1.B();
      }
      else if (cfg1.L("TransferredData") && cfg1.J())
      {
        // Read-only entries act only when cfg1.J() is true; a set attempt falls through the chain
        // to the base as an unknown name.
        return StringUtil2.RM(GetResponseBody());
      }
      else if (cfg1.L("ResetTransferredData") && cfg1.J())
      {
        // Reading ResetTransferredData clears the response buffer and returns "".
        ClearResponseBuffer();
      }
      else if (cfg1.L("TransferredHeaders") && cfg1.J())
      {
        return GetResponseHeaders();
      }
      else if (cfg1.L("StatusLine") && cfg1.J())
      {
        return GetStatusLine();
      }
      else if (cfg1.L("StatusCode") && cfg1.J())
      {
        string currentStatus = GetStatusLine();
        if (!StringUtil2.fL(currentStatus))
          return ParseStatusCode(currentStatus);
      }
      else if (cfg1.L("TransferredRequest"))
      {
        if (cfg1.J()) return GetRequestLog() ?? "";
        SetRequestLog(StringUtil2.Kh(cfg1.q(), "On"));
      }
      else if (cfg1.L("SentHeaders") && cfg1.J())
      {
        // SentHeaders passes through MaskSecureHeaders with SecureHeaderFields before it is
        // returned.
        if (sentHeaderBytes != null)
          return MaskSecureHeaders(StringUtil2.RM(sentHeaderBytes), secureHeaderFields);
        return "";
      }
      else if (cfg1.L("SecureHeaderFields"))
      {
        if (cfg1.J()) return secureHeaderFields;
        secureHeaderFields = cfg1.q();
      }
      else if (cfg1.L("ReturnedContentType") && cfg1.J())
      {
        return GetReturnedContentType();
      }
      else if (cfg1.L("KeepAlive"))
      {
        if (cfg1.J()) return GetKeepAlive().ToString() ?? "";
        SetKeepAlive(cfg1.A());
      }
      else if (cfg1.L("ProxyAuthScheme"))
      {
        if (cfg1.J()) return string.Concat(proxy.u());
        proxy.q(cfg1.H());
      }
      else if (cfg1.L("ProxyAuthorization"))
      {
        if (cfg1.J()) return proxy.v();
        proxy.B(cfg1.G());
      }
      else if (cfg1.L("ProxyPassword"))
      {
        if (cfg1.J()) return proxy.H();
        proxy.u(cfg1.G());
      }
      else if (cfg1.L("ProxyUser"))
      {
        if (cfg1.J()) return proxy.uO();
        proxy.m(cfg1.G());
      }
      else if (cfg1.L("ProxyServer"))
      {
        if (cfg1.J()) return proxy.J();
        proxy.J(cfg1.G());
      }
      else if (cfg1.L("ProxyPort"))
      {
        if (cfg1.J()) return string.Concat(proxy.i());
        proxy.W(cfg1.H());
      }
      else if (cfg1.L("ProxySSL"))
      {
        if (cfg1.J()) return string.Concat(proxy.G());
        proxy.v(cfg1.H());
      }
      else if (cfg1.L("ProxyKerberosSPN"))
      {
        if (cfg1.J()) return proxy.uf();
        proxy.H(cfg1.G());
      }
      else if (cfg1.L("IfModifiedSince"))
      {
        if (cfg1.J()) return GetIfModifiedSince();
        SetIfModifiedSince(cfg1.q());
      }
      else if (cfg1.L("LocalFile"))
      {
        if (cfg1.J()) return GetLocalFile();
        ResetLocalFile(cfg1.q());
      }
      else if (cfg1.L("MaxHTTPCookies"))
      {
        if (cfg1.J()) return string.Concat(maxCookies);
        maxCookies = cfg1.H();
      }
      else if (cfg1.L("MaxHeaders"))
      {
        if (cfg1.J()) return string.Concat(maxHeaders);
        maxHeaders = cfg1.H();
      }
      else if (cfg1.L("AcceptEncoding"))
      {
        if (cfg1.J()) return acceptEncoding ?? "";
        acceptEncoding = cfg1.G();
      }
      else if (cfg1.L("EncodeURL"))
      {
        if (cfg1.J()) return GetEncodeUrl().ToString() ?? "";
        SetEncodeUrl(cfg1.A());
      }
      else if (cfg1.L("EncodeQueryString"))
      {
        if (cfg1.J()) return encodeQueryString.ToString() ?? "";
        encodeQueryString = cfg1.A();
      }
      else if (cfg1.L("EncodeRedirectLocation"))
      {
        if (cfg1.J()) return encodeRedirectLocation.ToString() ?? "";
        encodeRedirectLocation = cfg1.A();
      }
      else if (cfg1.L("GetOn302Redirect"))
      {
        if (cfg1.J()) return getOn302Redirect.ToString() ?? "";
        getOn302Redirect = cfg1.A();
      }
      else if (cfg1.L("AbsoluteURI"))
      {
        if (cfg1.J()) return absoluteUri.ToString() ?? "";
        absoluteUri = cfg1.A();
      }
      else if (cfg1.L("AuthenticateAfterHeader"))
      {
        // AuthenticateAfterHeader is the inverse view of PreAuthenticate.
        if (cfg1.J()) return (!preAuthenticate).ToString() ?? "";
        preAuthenticate = !cfg1.A();
      }
      else if (cfg1.L("PreAuthenticate"))
      {
        if (cfg1.J()) return preAuthenticate.ToString() ?? "";
        preAuthenticate = cfg1.A();
      }
      else if (cfg1.L("Append"))
      {
        if (cfg1.J()) return append.ToString() ?? "";
        append = cfg1.A();
      }
      else if (cfg1.L("PostDataAfterNegotiate"))
      {
        if (cfg1.J()) return postDataAfterNegotiate.ToString() ?? "";
        postDataAfterNegotiate = cfg1.A();
      }
      else if (cfg1.L("DontClearCookiesOnUrlChange"))
      {
        if (cfg1.J()) return dontClearCookies.ToString() ?? "";
        dontClearCookies = cfg1.A();
      }
      else if (cfg1.L("FollowRedirects"))
      {
        if (cfg1.J()) return string.Concat(GetFollowRedirects());
        SetFollowRedirects(cfg1.H());
      }
      else if (cfg1.L("MaxRedirectAttempts"))
      {
        if (cfg1.J()) return string.Concat(maxRedirects);
        maxRedirects = cfg1.H();
      }
      else if (cfg1.L("HttpCookies"))
      {
        if (cfg1.J()) return cookieHeader ?? "";
        cookieHeader = cfg1.G();
      }
      else if (cfg1.L("BytesTransferred") && cfg1.J())
      {
        return string.Concat(bytesReceived);
      }
      else if (cfg1.L("ChunkSize"))
      {
        if (cfg1.J()) return string.Concat(chunkSize);
        chunkSize = cfg1.H();
        // The chunk size is also applied to the HTTP/2 session.
        http2.D(chunkSize);
      }
      else if (cfg1.L("AllowIdenticalRedirectURL"))
      {
        if (cfg1.J()) return allowIdenticalRedirectUrl.ToString() ?? "";
        allowIdenticalRedirectUrl = cfg1.A();
      }
      else if (cfg1.L("ProxyAuthenticateAfterHeader"))
      {
        if (cfg1.J()) return (!proxyPreAuthenticate).ToString() ?? "";
        proxyPreAuthenticate = !cfg1.A();
      }
      else if (cfg1.L("SpnegoSecurityData"))
      {
        // Runs real requests against the current URL: the Kerberos exchange when the set value is
        // "kerberos", and the NTLM exchange for any other value or for a read.
        if (!cfg1.J() && StringUtil2.Kh(cfg1.G(), "kerberos"))
          return GetKerberosSecurityData();
        else
          return GetNtlmSecurityData();
      }
      else if (cfg1.L("OtherHeaders"))
      {
        if (cfg1.J()) return GetOtherHeaders() ?? "";
        SetOtherHeaders(cfg1.G());
      }
      else if (cfg1.L("KerberosToken") && !cfg1.J())
      {
        // A supplied token switches to mode 2 and is sent verbatim after "Negotiate ".
        SetAuthMode(2);
        SetAuthorization("Negotiate " + cfg1.q());
      }
      else if (cfg1.L("NegotiatedHTTPVersion") && cfg1.J())
      {
        return negotiatedVersion;
      }
      else if (cfg1.L("LogLevel"))
      {
        if (cfg1.J())
          return string.Concat(GetLogLevel());
        SetLogLevel(cfg1.H());
      }
      else if (cfg1.L("AllowNTLMFallback"))
      {
        if (cfg1.J()) return allowNtlmFallback.ToString() ?? "";
        allowNtlmFallback = cfg1.A();
      }
      else if (cfg1.L("AllowHTTPFallback"))
      {
        if (cfg1.J()) return allowHttpFallback.ToString() ?? "";
        allowHttpFallback = cfg1.A();
      }
      else if (cfg1.L("HTTP2HeadersWithoutIndexing"))
      {
        if (cfg1.J())
          return http2.D();
        else
          http2.q(cfg1.G());
      }
      else if (cfg1.L("UseInternalKerberos"))
      {
        if (cfg1.J()) return useInternalKerberos.ToString() ?? "";
        useInternalKerberos = cfg1.A();
      }
      else if (cfg1.L("KerberosKeytabFile"))
      {
        return kerberos.lr(cfg1);
      }
      else if (cfg1.L("KerberosEncryptionTypes"))
      {
        return kerberos.lr(cfg1);
      }
      else if (cfg1.L("KerberosUseTCP"))
      {
        if (cfg1.J()) return kerberos.G().ToString() ?? "";
        kerberos.J(cfg1.A());
      }
      else if (cfg1.L("KerberosCredentialsCacheFile"))
      {
        if (cfg1.J()) return kerberos.D();
        kerberos.A(cfg1.G());
      }
      else if (cfg1.L(""))
      {
        if (cfg1.J()) return kerberos.O();
        kerberos.s(cfg1.G());
      }
      else if (cfg1.L(""))
      {
        if (cfg1.J()) return string.Concat(kerberos.A());
        kerberos.q(cfg1.H());
      }
      else if (cfg1.L("KerberosTGSRealm") || cfg1.L("KerberosServiceRealm"))
      {
        if (cfg1.J()) return kerberos.t();
        kerberos.F(cfg1.G());
      }
      else if (cfg1.L("KerberosKDCPort"))
      {
        if (cfg1.J()) return string.Concat(kerberos.s());
        kerberos.y(cfg1.H());
      }
      else if (cfg1.L("KerberosAutoRefreshToken"))
      {
        if (cfg1.J()) return kerberos.z().ToString() ?? "";
        kerberos.C(cfg1.A());
      }
      else if (cfg1.L("KerberosMaxAuthRetryCount"))
      {
        if (cfg1.J()) return string.Concat(kerberos.rH());
        kerberos.z(cfg1.H());
      }
      else if (cfg1.L("KerberosGSSChecksum"))
      {
        if (cfg1.J()) return kerberos.lr("GSSChecksum");
        kerberos.lr("GSSChecksum=" + cfg1.G());
      }
      else if (cfg1.L("KerberosIncludePAC"))
      {
        if (cfg1.J()) return kerberos.lr("IncludePAC");
        // PAC support requires the internal Kerberos implementation over TCP
        useInternalKerberos = true;
        kerberos.J(true);
        kerberos.lr("IncludePAC=" + cfg1.A().ToString());
      }
      else if (cfg1.L("KerberosIntermediateTGSCount"))
      {
        if (cfg1.J()) return kerberos.lr("IntermediateTGSCount");
        kerberos.lr("IntermediateTGSCount=" + cfg1.H());
      }
      else if (cfg1.L("KerberosIntermediateTGSKDCHosts"))
      {
        if (cfg1.J()) return kerberos.lr("IntermediateTGSKDCHosts");
        kerberos.lr("IntermediateTGSKDCHosts=" + cfg1.G());
      }
      else if (cfg1.L("KerberosIntermediateTGSKDCPorts"))
      {
        if (cfg1.J()) return kerberos.lr("IntermediateTGSKDCPorts");
        kerberos.lr("IntermediateTGSKDCPorts=" + cfg1.H());
      }
      else if (cfg1.L("KerberosIntermediateTGSRealms"))
      {
        if (cfg1.J()) return kerberos.lr("IntermediateTGSRealms");
        kerberos.lr("IntermediateTGSRealms=" + cfg1.G());
      }
      else if (cfg1.L("RetryErrorCodes"))
      {
        if (cfg1.J()) return retryErrorCodes;
        retryErrorCodes = cfg1.q();
      }
      else if (cfg1.L("UseIDNs"))
      {
        if (cfg1.J()) return useIdns.ToString() ?? "";
        useIdns = cfg1.A();
      }
      else if (cfg1.L("PreserveConnection"))
      {
        if (cfg1.J()) return preserveConnection.ToString() ?? "";
        preserveConnection = cfg1.A();
      }
      else if (cfg1.L("FireTransferForProxyAuthErrors"))
      {
        if (cfg1.J()) return fireTransferForProxyAuthErrors.ToString() ?? "";
        fireTransferForProxyAuthErrors = cfg1.A();
      }
      else if (cfg1.L("AlwaysFireStartTransfer"))
      {
        if (cfg1.J()) return alwaysFireStartTransfer.ToString() ?? "";
        alwaysFireStartTransfer = cfg1.A();
      }
      else if (cfg1.L("UsePlatformDeflate"))
      {
        if (cfg1.J()) return compressor.O().ToString() ?? "";
        compressor.K(cfg1.A());
      }
      else if (cfg1.L("CompressHTTPRequest"))
      {
        if (cfg1.J()) return compressor.q().ToString() ?? "";
        compressor.i(cfg1.A());
      }
      else if (cfg1.L("CalculateAuthorization"))
      {
        if (cfg1.J()) return calculateAuthorization.ToString() ?? "";
        calculateAuthorization = cfg1.A();
      }
      else if (cfg1.L("InBufferSize"))
      {
        // InBufferSize resizes the response buffer and is also passed on to the base.
        if (!cfg1.J())
          responseBody.B(cfg1.H());
        return base.GetOrSetOption(cfg1);
      }
      else if (cfg1.L("HTTP2LocalWindowSize"))
      {
        if (cfg1.J())
          return http2.q() + "";
        http2.K(cfg1.H());
      }
      else if (cfg1.L("ReuseDigest"))
      {
        if (cfg1.J())
          return reuseDigest.ToString() ?? "";
        reuseDigest = cfg1.A();
      }
      else if (cfg1.L("HTTP2KeepaliveInterval"))
      {
        if (cfg1.J())
          return http2.O() + "";
        http2.e(cfg1.H());
      }
      else if (cfg1.L("FallBackToHttpProxy"))
      {
        if (cfg1.J())
          return fallBackToHttpProxy.ToString() ?? "";
        fallBackToHttpProxy = cfg1.A();
      }
      else if (cfg1.L("Http3EnableQUICLogs"))
      {
        // Requires SetHttpVersion("3.0") first, because only that creates http3.
        if (http3 == null)
          throw new ArchiveException(702, "Please set HTTPVersion to 3 before using the feature.");
        if (cfg1.J())
          return http3.u().ToString() ?? "";
        http3.n(cfg1.A());
      }
      else if (cfg1.L("UseProxyAutoConfigURL"))
      {
        if (cfg1.J())
          return useProxyAutoConfig.ToString() ?? "";
        useProxyAutoConfig = cfg1.A();
      }
      else
      {
        if (httpVersion.Equals("3.0"))
        {
          if (cfg1.L("SSLNegotiatedVersion") || cfg1.L("SSLNegotiatedCipher") || cfg1.L("SSLNegotiatedCipherEncAlg") ||
              cfg1.L("SSLNegotiatedCipherSuite") || cfg1.L("SSLNegotiatedKeySize") || cfg1.L("SSLNegotiatedKeyExchange") ||
              cfg1.L("SSLNegotiatedKeyExchangeSize"))
            return http3.O(cfg1);
        }
        return base.GetOrSetOption(cfg1);
      }

      return "";
    }

    public override void OnError(int code, string description)
    {
      if (eventSink != null)
      {
        eventSink.SE(code, description);
      }
    }

    public override void OnConnectionLog(string remoteHost, int remotePort, string description, string detail)
    {
      if (eventSink != null)
      {
        eventSink.jE(remoteHost, remotePort, description);
      }
    }

    public override void OnConnectResult(int code, string description)
    {
      if (eventSink != null)
      {
        eventSink.SV(code, description);
      }
    }

    public override void OnStartTransfer(int direction)
    {
      if (eventSink != null)
      {
        eventSink.Ta(direction);
      }
    }

    /// <summary>
    /// The percentage comes from cfn[direction].m(count), using the totals set from Content-Length
    /// or the upload size.
    /// </summary>
    public override void OnTransferData(int direction, long count, byte[] data)
    {
      OnProgress(direction, count, cfn[direction].m(count), data);
    }

    public virtual void OnProgress(int direction, long count, int percent, byte[] data)
    {
      if (eventSink != null)
      {
        eventSink.aQ(direction, count, percent, data);
      }
    }

    /// <summary>
    /// Header bytes reported here are copied into the request log when it is on, and counted in
    /// transferredCount.
    /// </summary>
    public override void OnHeaderBytes(int count, byte[] data)
    {
      if (requestLog != null)
      {
        requestLog.v(data, 0, data.Length);
      }
      transferredCount += count;
      base.OnHeaderBytes(count, data);
    }

    public override void OnEndTransfer(int direction)
    {
      if (eventSink != null)
      {
        eventSink.lZ(direction);
      }
    }

    public override void OnTransferError(int code, string description)
    {
      if (eventSink != null)
      {
        eventSink.jd(code, description);
      }
    }

    /// <summary>
    /// Stores a response header and raises the header event. With maxHeaders 2 and two headers
    /// stored, a continuation line is still appended but a new header is dropped; the event fires
    /// for both.
    /// </summary>
    public void AddResponseHeader(string name, string value)
    {
      // A header line without a name continues the previous header
      if (name.Length == 0 && (maxHeaders == -1 || requestHeaders.Count <= maxHeaders))
      {
        ((HeaderField)StackUtil.i(requestHeaders)).m(value);
      }
      else if (maxHeaders == -1 || requestHeaders.Count < maxHeaders)
      {
        requestHeaders.Add(new HeaderField(name, value));
      }

      NotifyHeader(name, value);
    }

    /// <summary>
    /// Header events are suppressed once an error is stored in hpk.
    /// </summary>
    public virtual void NotifyHeader(string name, string value)
    {
      if (eventSink != null && hpk == null)
      {
        eventSink.Sh(name, value);
      }
    }

    public virtual void NotifyStatusLine(string version, int code, string description)
    {
      if (eventSink != null)
      {
        eventSink.Mj(version, code, description);
      }
    }

    public override void NotifyLog(int level, string message, string category)
    {
      if (eventSink != null)
      {
        eventSink.MY(level, message, category);
      }
    }

    /// <summary>
    /// A cookie equal to a stored one replaces it in place, and a new one is added only within
    /// maxCookies. The cookie event fires in every case, even when the new cookie was not kept.
    /// </summary>
    public void StoreCookie(Cookie cookie)
    {
      int index = IndexOfCookie(cookie);
      if (index != -1)
        cookies.v(cookie, index);
      else
      {
        if (maxCookies == -1 || cookies.Count < maxCookies)
          cookies.Add(cookie);
      }

      NotifyCookie(cookie.e(), cookie.G(), cookie.s(), cookie.W(), cookie.D(), cookie.K());
    }

    public virtual void NotifyCookie(string name, string value, string expires, string domain, string path, bool secure)
    {
      if (eventSink != null && hpk == null)
      {
        eventSink.N(name, value, expires, domain, path, secure);
      }
    }

    /// <summary>
    /// The handler can set accept[0] to false to stop the redirect; with no sink the redirect
    /// proceeds.
    /// </summary>
    public virtual void NotifyRedirect(string location, bool[] accept)
    {
      if (eventSink != null)
      {
        eventSink.SZ(location, accept);
      }
    }
  }
}
