/*
 * Implements an XMPP client over a base connection class: it logs in, keeps a roster and presence,
 * passes messages and IQ requests to an event sink, runs in-band file transfers, and turns HTML
 * message bodies into plain and HTML text. Incoming bytes enter ProcessResponseData, are
 * decompressed if needed and fed to inputParser, which calls back OnStreamHeader and OnXmlElement.
 * OnXmlElement loads each stanza into stanzaParser and dispatches it to the presence, message and
 * IQ handlers. Synchronous steps use SendAndWait, which records the reply it expects and pumps
 * events until OnXmlElement clears awaitingResponse. ResetState must run before every new stream
 * header, because ids, features and auth lists belong to one stream.
 */
#pragma warning disable 1591
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace SapHana.Metadata {

/// <summary>
/// Registered as the handler of inputParser and htmlParser, so stream events arrive in
/// OnStreamHeader, OnXmlElement and OnStreamClosed, and HTML parse events arrive in WriteText,
/// WriteStartElement and the other Write methods near the end of the class.
/// </summary>
internal sealed class XmppAgent : AgentBase, IParseHandler {
  /// <summary>
  /// Every outgoing fragment passes through this parser in Send before it is transmitted. It has no
  /// handler. CloseXmlStreams turns its balance tracking off just before the lone closing stream
  /// tag is written.
  /// </summary>
  private XmlStreamParser outputParser;
  /// <summary>
  /// Gets the decoded incoming text in ProcessResponseData and raises the stream callbacks on this
  /// object. DOM building is off here; each stanza is copied into stanzaParser instead.
  /// </summary>
  private XmlStreamParser inputParser;
  /// <summary>
  /// Holds the current stanza as a DOM. Handlers move its cursor with ValidateXPath, usually
  /// stepping into child [i] and back with "..", so each handler must leave the cursor where its
  /// caller expects it.
  /// </summary>
  private XmlTextParser stanzaParser;
  /// <summary>
  /// HTML parser whose callbacks fill plainText and htmlText; the placeholder characters from
  /// ResolveEntity let those callbacks tell escaped characters from literal ones.
  /// </summary>
  private XmlTextParser htmlParser;
  private bool streamOpen;
  private bool streamHeaderReceived;
  /// <summary>
  /// Set to 1 only when the stream header declares version 1.0. ParseStreamFeatures reads features
  /// only when it is at least 1.
  /// </summary>
  private int streamVersion;
  private bool bindSupported;
  private bool sessionSupported;
  /// <summary>
  /// Cleared in ResetState. While true, the loop in ParseStreamFeatures collects no SASL
  /// mechanisms.
  /// </summary>
  private bool skipMechanisms;
  private bool ignorePresence;
  private bool useCompression;
  private bool tlsAvailable;
  /// <summary>
  /// True only while serverHost was filled in by SetHostName rather than by the caller. It lets a
  /// later SetHostName clear that derived value without touching a value the caller set.
  /// </summary>
  private bool domainFromHost;
  private bool available;
  /// <summary>
  /// Output builders for the HTML callbacks. AppendText and AppendChar skip a null builder, so
  /// either output can be left null and nothing is written to it.
  /// </summary>
  private CharBuilder plainText;
  private CharBuilder htmlText;
  private bool parseHtml;
  /// <summary>
  /// True between a PRE start tag and its end tag. While it is true, WriteText copies whitespace
  /// into plainText unchanged instead of collapsing it.
  /// </summary>
  private bool inPreformatted;
  /// <summary>
  /// Source for NextId. ResetState sets it back to 0, so ids start again after every stream restart
  /// (TLS, SASL, compression).
  /// </summary>
  private int iqCounter;
  private int messageCounter;
  private bool featuresReceived;
  /// <summary>
  /// Set by ExpectResponse and cleared in OnXmlElement once the awaited stanza arrives. SendAndWait
  /// pumps events while it is true; expectedElements and expectedNamespaces are parallel arrays
  /// that describe the awaited stanza.
  /// </summary>
  private bool awaitingResponse;
  private string[] expectedElements;
  private string[] expectedNamespaces;
  /// <summary>
  /// Non-null only after zlib has been negotiated. Send compresses every outgoing byte array with
  /// it and ProcessResponseData decompresses incoming data. CloseXmlStreams and OnConnectionLost
  /// drop it.
  /// </summary>
  private ZlibCompressor compressor;
  private IXmppEventSink events;
  private ContentStream sendStream;
  private ContentStream receiveStream;
  private bool overwrite;
  private bool deliveryReceipts;
  /// <summary>
  /// Set in RunLoginSequence to 1 when an implicit SSL handshake follows the connect, and to 0
  /// otherwise. OnConnectResult moves it forward so that a successful connect is reported to the
  /// sink only once per login.
  /// </summary>
  private int connectState;

  /// <summary>
  /// Maps a comma-separated list onto the canonical names in AllAuthMethods, matching
  /// case-insensitively and keeping the caller's order. Unknown names are dropped and repeated
  /// names are kept. Example: "sasl/plain,Foo,AuthIQ/Digest" gives {"SASL/PLAIN","AuthIQ/Digest"}.
  /// "*" returns the shared static array itself, not a copy.
  /// </summary>
  public static string[] ParseAuthMethods(string methods) {
    if (methods.Equals("*")) {
      return AllAuthMethods;
    }
    string[] names = StringUtil2.Split(methods, ",", true);
    ObjectList found = new ObjectList();
    for (int i = 0; i < names.Length; i++) {
      string name = names[i];
      for (int j = 0; j < AllAuthMethods.Length; j++) {
        if (StringUtil2.EqualsIgnoreCase(name, AllAuthMethods[j])) {
          found.Add(AllAuthMethods[j]);
        }
      }
    }
    // Can be empty. SetAuthMethods rejects an empty result, but SetDefaultAuthMethods stores it as
    // it is.
    return (string[])found.ToArray(typeof(string));
  }

  /// <summary>
  /// When true, RunLoginSequence asks for the roster after binding and session setup.
  /// </summary>
  private bool retrieveRoster = true;
  /// <summary>
  /// Local JID. SetCredentials clears and refills all three parts, and a bind result in HandleIq
  /// replaces it.
  /// </summary>
  private Jid jid = new Jid("", "", "");
  private string authorizationIdentity = "";
  private string domain = "";
  private string serverHost = "";
  private string server = "";
  private string password = "";
  private string rspAuth = "";
  private string streamId = "";
  /// <summary>
  /// Index into PresenceShow and PresenceText. The default of 1 means show "chat" with the text
  /// "Available for Chat.".
  /// </summary>
  private int presenceStatus = 1;
  private string statusMessage = PresenceText[1];
  /// <summary>
  /// Client preference order used by Authenticate. The first entry the server also advertises is
  /// used, so the order of this array decides the mechanism.
  /// </summary>
  private string[] authMethods = AllAuthMethods;
  /// <summary>
  /// Exposed through the DefaultAuthMethods option as a comma-joined string.
  /// </summary>
  private string[] defaultAuthMethods = new string[] { "AuthIQ/Digest", "AuthIQ/Plaintext" };
  /// <summary>
  /// Filled from the stream features, or with both IQ methods for pre-1.0 streams. ResetState
  /// empties it before each stream.
  /// </summary>
  private ObjectList serverAuthMethods = new ObjectList();
  private ObjectList compressionMethods = new ObjectList();
  private Hashtable registrationFields = new Hashtable();
  private ObjectList roster = new ObjectList();
  /// <summary>
  /// Replaced as a whole under SyncRoot by SetPendingStatus.
  /// </summary>
  private CharBuilder pendingStatus = new CharBuilder();
  private string lastText = "";
  private string stanzaXml = "";
  private string delayStamp = "";
  /// <summary>
  /// Stored wrapped in commas, so HandleMessage can search for ",code," without matching part of a
  /// longer number. Example: "404,503" is stored as ",404,503,", and error code 40 searches for
  /// ",40,", which is not found.
  /// </summary>
  private string fireAsMessage = "";
  /// <summary>
  /// The id most recently produced by NextId. When no reply element is named, OnXmlElement accepts
  /// only an iq result carrying this id.
  /// </summary>
  private string lastIqId = "";
  private bool sendSubscriptionResponse = true;
  private string accessToken = "";
  private string clientId = "";
  private bool escapeNameAndGroup = true;
  private string localFile = "";
  private string saveDirectory = "";
  private string sendName = "";
  private ObjectList transfers = new ObjectList();
  /// <summary>
  /// Number of bytes read for each in-band data chunk; the same value is sent as block-size in the
  /// open request.
  /// </summary>
  private int blockSize = 4096;
  private string receiptId = "";

  /// <summary>
  /// The owner becomes the event sink only when it implements IXmppEventSink; otherwise events
  /// stays null and every Notify and Fire call does nothing. Only inputParser and htmlParser get
  /// this object as their handler. UTF-8 is set before Initialize runs.
  /// </summary>
  public XmppAgent(object owner, object settings) : base(owner, settings) {
    if (owner is IXmppEventSink) {
      events = (IXmppEventSink)owner;
    }
    TextEncoding.SetDefaultEncoding("utf-8");
    TextEncoding.SetFallbackEncoding("utf-8");
    outputParser = new XmlStreamParser(null, settings);
    outputParser.SetNamespaceRecording(false);
    inputParser = new XmlStreamParser(this, settings);
    inputParser.SetNamespaceRecording(false);
    stanzaParser = new XmlTextParser(null, settings);
    stanzaParser.SetNamespaceRecording(false);
    htmlParser = new XmlTextParser(this, settings);
    htmlParser.SetNamespaceRecording(false);
    // An ArchiveException from Initialize is dropped, so construction still completes with the
    // defaults applied up to the failing step.
    try {
      Initialize();
    }
    catch (ArchiveException) {
    }
  }

  /// <summary>
  /// Resets only the per-stream state. Credentials, host settings and options stay as they are.
  /// </summary>
  public override void ResetToDefaults() {
    ResetState();
  }

  /// <summary>
  /// A new handler replaces the event sink only when it implements IXmppEventSink; the base class
  /// receives it in every case.
  /// </summary>
  public override void installDispService(object handler) {
    if (handler is IXmppEventSink) {
      events = (IXmppEventSink)handler;
    }
    base.installDispService(handler);
  }

  /// <summary>
  /// Disposes each parser that exists before the base class releases its own resources.
  /// </summary>
  public override void Release(bool disposing) {
    if (outputParser != null) {
      outputParser.Dispose();
    }
    if (inputParser != null) {
      inputParser.Dispose();
    }
    if (stanzaParser != null) {
      stanzaParser.Dispose();
    }
    if (htmlParser != null) {
      htmlParser.Dispose();
    }
    base.Release(disposing);
  }

  public string GetAuthorizationIdentity() {
    return authorizationIdentity;
  }

  public void SetAuthorizationIdentity(string value) {
    authorizationIdentity = value;
  }

  public string GetFullUserName() {
    string name = jid.User;
    string host = "";
    if (server.Length > 0) {
      host = server;
    }
    else if (!StringUtil2.EqualsIgnoreCase(domain, GetServerHost())) {
      host = domain;
    }
    else if (!StringUtil2.EqualsIgnoreCase(serverHost, GetDefaultServer())) {
      host = serverHost;
    }
    if (host.Length > 0) {
      name = name + "@" + host;
    }
    return name;
  }

  public string GetUserName() {
    return jid.User;
  }

  /// <summary>
  /// Refuses with code 602 while connected. The JID is rebuilt with the current server value as its
  /// domain part and the current resource kept.
  /// </summary>
  public void SetUserName(string value) {
    if (IsConnected()) {
      throw new ArchiveException(602, "Cannot change User while connected.");
    }
    SetCredentials(value, GetServer(), GetResource());
  }

  /// <summary>
  /// An explicitly set domain wins; otherwise the JID's domain part is used, which a bind result or
  /// SetUserName may have filled in.
  /// </summary>
  public string GetDomain() {
    if (domain.Length > 0) {
      return domain;
    }
    return jid.Domain;
  }

  public void SetDomain(string value) {
    domain = value != null ? value : "";
  }

  /// <summary>
  /// Used as the 'to' of the stream header, in the DIGEST-MD5 digest URI, for NTLM, and as the
  /// default target of replies. When it is empty, the remote host is used.
  /// </summary>
  public string GetServerHost() {
    if (serverHost.Length > 0) {
      return serverHost;
    }
    return GetDefaultServer();
  }

  /// <summary>
  /// Setting it by hand clears domainFromHost, so a later SetHostName will not clear this value.
  /// </summary>
  public void SetServerHost(string value) {
    serverHost = value != null ? value : "";
    domainFromHost = false;
  }

  public string GetServer() {
    return server;
  }

  public void SetServer(string value) {
    server = value != null ? value : "";
  }

  public string GetPassword() {
    return password;
  }

  public void SetPassword(string value) {
    password = value;
  }

  public string GetResource() {
    return jid.Resource;
  }

  /// <summary>
  /// Also refused with 602 while connected. The JID is rebuilt from the current user name and
  /// GetDomain().
  /// </summary>
  public void SetResource(string value) {
    if (IsConnected()) {
      throw new ArchiveException(602, "Cannot change Resource while connected.");
    }
    SetCredentials(GetUserName(), GetDomain(), value);
  }

  /// <summary>
  /// Builds a Jid from the given text and the current effective domain; callers take its Bare or
  /// Full form.
  /// </summary>
  public Jid ParseJid(string value) {
    return new Jid(value, GetDomain());
  }

  public string GetLocalJid() {
    return jid.Full;
  }

  /// <summary>
  /// Clearing first means no part of the previous JID survives a call with empty parts.
  /// </summary>
  public void SetCredentials(string user, string userDomain, string resource) {
    jid.Clear();
    jid.Set(user, userDomain, resource);
  }

  /// <summary>
  /// Sends nothing unless connected and IgnorePresence is off. Going available sends a bare
  /// presence and then the stored show and status; going unavailable sends only when the agent was
  /// available. The flag is stored in every case, so it also holds while offline.
  /// </summary>
  public void SetAvailable(bool value) {
    if (IsConnected() && !ignorePresence) {
      if (value) {
        Send("<presence/>");
        SetPresence(presenceStatus, statusMessage);
      }
      else if (available) {
        Send("<presence type='unavailable'/>");
      }
    }
    available = value;
  }

  /// <summary>
  /// Throws 202 when none of the names is recognised.
  /// </summary>
  public void SetAuthMethods(string value) {
    authMethods = ParseAuthMethods(value);
    if (authMethods.Length == 0) {
      string message = "Invalid argument: authentication method list contained no recognizable methods.";
      throw new ArchiveException(202, message);
    }
  }

  public string GetDefaultAuthMethods() {
    return StringUtil2.Join(defaultAuthMethods, ",");
  }

  public void SetDefaultAuthMethods(string value) {
    defaultAuthMethods = ParseAuthMethods(value);
  }

  /// <summary>
  /// The default server is the remote host of the connection.
  /// </summary>
  public string GetDefaultServer() {
    return GetRemoteHost();
  }

  /// <summary>
  /// For either of the two listed host names, serverHost is forced to a fixed domain and marked as
  /// derived. SetServerHost clears the flag, so it has to be set again after that call. For any
  /// other host, only a derived serverHost is cleared.
  /// </summary>
  public void SetHostName(string value) {
    SetRemoteHost(value);
    if (StringUtil2.EqualsIgnoreCase(value, "talk.google.com") || StringUtil2.EqualsIgnoreCase(value, "talkx.l.google.com")) {
      SetServerHost("gmail.com");
      domainFromHost = true;
      return;
    }
    if (domainFromHost) {
      SetServerHost("");
      domainFromHost = false;
    }
  }

  /// <summary>
  /// Delegates to the base class.
  /// </summary>
  public void SetPortNumber(int value) {
    qc(value);
  }

  /// <summary>
  /// Swapped under SyncRoot; null is stored as an empty string.
  /// </summary>
  public void SetPendingStatus(string value) {
    lock (SyncRoot) {
      pendingStatus.SetLength(0);
      pendingStatus.Append(value == null ? "" : value);
    }
  }

  /// <summary>
  /// Non-empty only while NotifyMessageReceived is running; HandleMessage clears it right after.
  /// </summary>
  public string GetStanzaXml() {
    return stanzaXml;
  }

  /// <summary>
  /// Like stanzaXml, valid only during the message callback and cleared afterwards.
  /// </summary>
  public string GetMessageDelayStamp() {
    return delayStamp;
  }

  public override string GetLocalFile() {
    return localFile;
  }

  public override void ResetLocalFile(string value) {
    localFile = value;
  }

  public void SetSaveDirectory(string value) {
    saveDirectory = value;
  }

  /// <summary>
  /// Throws 202 for an index outside the roster and fills an empty slot with a new RosterItem
  /// before returning it.
  /// </summary>
  public RosterItem GetRosterItem(int index) {
    EnsureRosterItem(index);
    return (RosterItem)roster[index];
  }

  private void SetRosterItem(int index, RosterItem item) {
    EnsureRosterItem(index);
    roster.SetAt(item, index);
  }

  private void EnsureRosterItem(int index) {
    if (index < 0 || index >= roster.Count) {
      throw new ArchiveException(202, "Invalid XMPPBuddyIndex.");
    }
    if (roster[index] == null) {
      roster.SetAt(new RosterItem(this), index);
    }
  }

  public int GetRosterCount() {
    return roster.Count;
  }

  /// <summary>
  /// Known option names are either read, returning their text form (bools as "True"/"False"), or
  /// written, after which the method returns an empty string. MessageXML, MessageDeliveryReceiptId
  /// and MessageDelayTimestamp are read-only, so a write to them is ignored. Any other name goes to
  /// the base class.
  /// </summary>
  protected internal override string GetOrSetOption(ArgumentReader setting) {
    if (setting.Is("MessageXML")) {
      if (setting.IsGet()) {
        return GetStanzaXml();
      }
    }
    else if (setting.Is("ParseHTML")) {
      if (setting.IsGet()) {
        return parseHtml.ToString();
      }
      parseHtml = setting.GetBool();
    }
    else if (setting.Is("AuthorizationIdentity")) {
      if (setting.IsGet()) {
        return GetAuthorizationIdentity();
      }
      SetAuthorizationIdentity(setting.GetString());
    }
    else if (setting.Is("DefaultAuthMethods")) {
      if (setting.IsGet()) {
        return GetDefaultAuthMethods();
      }
      SetDefaultAuthMethods(setting.GetString());
    }
    else if (setting.Is("IgnorePresence")) {
      if (setting.IsGet()) {
        return ignorePresence.ToString();
      }
      ignorePresence = setting.GetBool();
    }
    else if (setting.Is("RetrieveRoster")) {
      if (setting.IsGet()) {
        return retrieveRoster.ToString();
      }
      retrieveRoster = setting.GetBool();
    }
    else if (setting.Is("UseCompression")) {
      if (setting.IsGet()) {
        return useCompression.ToString();
      }
      useCompression = setting.GetBool();
    }
    else if (setting.Is("SendSubscriptionResponse")) {
      if (setting.IsGet()) {
        return sendSubscriptionResponse.ToString();
      }
      sendSubscriptionResponse = setting.GetBool();
    }
    else if (setting.Is("FireAsMessage")) {
      if (setting.IsGet()) {
        // An empty stored value is returned as it is; otherwise the returned text starts after the
        // leading comma the setter adds.
        if (fireAsMessage.Length <= 0) {
          return fireAsMessage;
        }
        return StringUtil2.Substring(fireAsMessage, 1, fireAsMessage.Length - 1);
      }
      // Always wraps the value, so setting an empty string stores ",,".
      fireAsMessage = "," + setting.GetString() + ",";
    }
    else if (setting.Is("FacebookAccessToken") || setting.Is("AccessToken")) {
      if (setting.IsGet()) {
        return accessToken;
      }
      accessToken = setting.GetString();
    }
    else if (setting.Is("FacebookAppId") || setting.Is("ClientId")) {
      if (setting.IsGet()) {
        return clientId;
      }
      clientId = setting.GetString();
    }
    else if (setting.Is("EscapeNameAndGroup")) {
      if (setting.IsGet()) {
        return escapeNameAndGroup.ToString();
      }
      escapeNameAndGroup = setting.GetBool();
    }
    else if (setting.Is("Overwrite")) {
      if (setting.IsGet()) {
        return overwrite.ToString();
      }
      overwrite = setting.GetBool();
    }
    else if (setting.Is("BlockSize")) {
      if (setting.IsGet()) {
        return blockSize.ToString();
      }
      blockSize = setting.GetInt();
    }
    else if (setting.Is("EnableMessageDeliveryReceipts")) {
      if (setting.IsGet()) {
        return deliveryReceipts.ToString();
      }
      deliveryReceipts = setting.GetBool();
    }
    else if (setting.Is("MessageDeliveryReceiptId")) {
      if (setting.IsGet()) {
        return receiptId;
      }
    }
    else if (setting.Is("MessageId")) {
      // NextMessageId increments this before use, so after setting 10 the next receipt id is built
      // from 11.
      if (setting.IsGet()) {
        return messageCounter.ToString();
      }
      messageCounter = setting.GetInt();
    }
    else if (setting.Is("MessageDelayTimestamp")) {
      if (setting.IsGet()) {
        return GetMessageDelayStamp();
      }
    }
    else {
      return base.GetOrSetOption(setting);
    }
    return "";
  }

  /// <summary>
  /// Logs in with the stored user name and password.
  /// </summary>
  public override void Connect() {
    LoginWithCredentials(GetUserName(), GetPassword());
  }

  /// <summary>
  /// Clears the JID domain, then SetUserName rebuilds the JID with the server value as its domain.
  /// SetUserName throws 602 if a session is already connected. On any ArchiveException during
  /// login, Logout runs before the exception is rethrown; Logout only acts when a stream is open
  /// and the connection is up.
  /// </summary>
  public void LoginWithCredentials(string user, string pass) {
    jid.Domain = "";
    SetUserName(user);
    SetPassword(pass);
    ResetInput();
    try {
      RunLoginSequence();
    }
    catch (ArchiveException) {
      Logout();
      throw;
    }
  }

  /// <summary>
  /// Applies the defaults: a fixed resource name, keep-alive, port 5222, and a cleared derived
  /// server host. SetResource cannot throw here because nothing is connected yet.
  /// </summary>
  private void Initialize() {
    SetResource("IPWorks XMPP Agent");
    SetKeepAlive(true);
    po(20);
    ConnectMode = 2;
    SetHostName("");
    pW(3);
    SetPortNumber(5222);
    ResetState();
  }

  /// <summary>
  /// Runs at construction, at the start of each login, and after each successful STARTTLS, SASL or
  /// compression step, when a new stream header is sent. The input and output parsers track balance
  /// without a DOM, while stanzaParser caches content and builds a DOM so handlers can query it.
  /// </summary>
  private void ResetState() {
    inputParser.ClosePendingNode();
    inputParser.SetBuildDom(false);
    inputParser.SetBalanceTracking(true);
    outputParser.ClosePendingNode();
    outputParser.SetBuildDom(false);
    outputParser.SetBalanceTracking(true);
    stanzaParser.ClosePendingNode();
    stanzaParser.SetCacheContent(true);
    stanzaParser.SetBuildDom(true);
    streamId = "";
    streamVersion = 0;
    bindSupported = false;
    sessionSupported = false;
    tlsAvailable = false;
    skipMechanisms = false;
    featuresReceived = false;
    iqCounter = 0;
    lastIqId = "";
    LastStanza = "";
    awaitingResponse = false;
    streamOpen = false;
    streamHeaderReceived = false;
    serverAuthMethods.Truncate(0);
    compressionMethods.Truncate(0);
  }

  public override void ConnectIfNeeded(bool connect) {
    if (connect) {
      RunLoginSequence();
      return;
    }
    if (IsConnected()) {
      base.ConnectIfNeeded(false);
    }
  }

  /// <summary>
  /// Runs the whole login under SyncRoot, and EndAction runs even when a step throws. Order:
  /// connect; implicit SSL; open the stream and wait for its features; STARTTLS; authenticate;
  /// compression; bind; session; roster; presence. With mode 0, implicit SSL runs when Jp() is not
  /// 5222, and STARTTLS is required when it is; mode 3 does neither.
  /// </summary>
  public void RunLoginSequence() {
    lock (SyncRoot) {
      try {
        ResetState();
        ConnectAttempts = 0;
        // Computed before connecting so that connectState knows whether a second, SSL-level
        // connect result will follow.
        bool implicitSsl = GetSslStartMode() == 1 || GetSslStartMode() == 0 && Jp() != 5222;
        ReportProgress(2, "Connecting to server.");
        connectState = implicitSsl ? 1 : 0;
        s(true, true);
        int sslMode = GetSslStartMode();
        // The mode is read again here, but the condition is the same one used for implicitSsl.
        if (sslMode == 1 || sslMode == 0 && Jp() != 5222) {
          NegotiateSsl();
        }
        ReportProgress(2, "Opening XML streams.");
        OpenXmlStreams();
        sslMode = GetSslStartMode();
        if (sslMode == 2 || sslMode == 0 && Jp() == 5222) {
          // tlsAvailable is true only if the latest features offered starttls and SSL is
          // supported; otherwise a required STARTTLS fails with 606.
          if (tlsAvailable) {
            NegotiateStartTls();
          }
          else {
            throw new ArchiveException(606, "User requires SSL, but the server does not support it.");
          }
        }
        Authenticate();
        // Runs only when UseCompression is on and the server listed at least one method.
        if (useCompression && compressionMethods.Count > 0) {
          NegotiateCompression();
        }
        // bindSupported and sessionSupported come from the features of the newest stream, which is
        // the one opened after SASL or compression.
        if (bindSupported) {
          ReportProgress(2, "Binding resource.");
          BindResource();
        }
        if (sessionSupported) {
          ReportProgress(2, "Initiating IM session.");
          StartSession();
        }
        if (retrieveRoster) {
          RequestRoster();
        }
        ReportProgress(2, "Setting status to 'available'.");
        SetAvailable(true);
        ReportProgress(2, "Login complete.");
      }
      finally {
        EndAction();
      }
    }
  }

  /// <summary>
  /// Acts only when a stream is open and the connection is up. Transfers are cancelled and
  /// unavailable presence is sent before the closing stream tag. The base logout then runs even if
  /// those sends fail, and events are pumped until the connection is down.
  /// </summary>
  public override void Logout() {
    lock (SyncRoot) {
      if (streamOpen && IsConnected()) {
        try {
          ResetInput();
          CancelTransfers();
          SetAvailable(false);
          CloseXmlStreams();
        }
        finally {
          base.Logout();
          while (IsConnected()) {
            DoEvents();
          }
          IdleTime = 0L;
        }
      }
    }
  }

  /// <summary>
  /// Sends a new stream header addressed to GetServerHost, then pumps events under SyncRoot until
  /// both the header and the features are seen. For pre-1.0 servers, OnStreamHeader sets
  /// featuresReceived itself, because no features element arrives.
  /// </summary>
  public void OpenXmlStreams() {
    string header = "<?xml version='1.0'?><stream:stream to='" + GetServerHost() + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>";
    Send(header);
    streamOpen = true;
    lock (SyncRoot) {
      while (!streamHeaderReceived || !featuresReceived) {
        DoEvents();
      }
    }
  }

  /// <summary>
  /// Does nothing once the stream is closed. Balance tracking is turned off before the lone end tag
  /// goes through outputParser in Send. The compressor is closed only after that tag, so the tag
  /// itself is still compressed.
  /// </summary>
  public void CloseXmlStreams() {
    if (streamOpen) {
      outputParser.SetBalanceTracking(false);
      inputParser.SetBalanceTracking(false);
      Send(StreamEnd);
      streamOpen = false;
      if (compressor != null) {
        compressor.Close();
        compressor = null;
      }
    }
  }

  /// <summary>
  /// Reads the children of /iq/query, 1-based, into registrationFields as FormField objects,
  /// skipping "instructions" and data-form elements. Any parser error is rethrown as 603 with the
  /// original message.
  /// </summary>
  private void ParseRegistrationFields() {
    try {
      registrationFields.Clear();
      stanzaParser.ValidateXPath("/iq/query");
      int count = stanzaParser.GetChildNodes().Count;
      for (int i = 1; i <= count; i++) {
        stanzaParser.ValidateXPath("/iq/query/[" + i + "]");
        string name = stanzaParser.GetNodeValue();
        if (!StringUtil2.EqualsIgnoreCase(name, "instructions") && !IsElement("x", "jabber:x:data")) {
          ReaderFactory.Put(registrationFields, name, new FormField(name, stanzaParser.GetNodeText()));
        }
      }
    }
    catch (ArchiveException e) {
      string message = "XML data is invalid: " + ArchiveException.GetMessage(e);
      throw new ArchiveException(603, message);
    }
  }

  /// <summary>
  /// Uses two round trips. A get query asks which fields the server wants, and a set query returns
  /// them filled in. Both flags false means no method is usable. Example: digest only (true,false)
  /// against a server offering only password fails at the second check with 607; plaintext only
  /// (false,true) against a server offering only digest fails at the third.
  /// </summary>
  public void SendIqAuthentication(bool useDigest, bool usePlaintext) {
    string query = "<iq type='get' id='" + NextId() + "'><query xmlns='jabber:iq:auth'><username>" + GetUserName() + "</username></query></iq>";
    SendAndWaitForResult(query);
    stanzaParser.ValidateXPath("/iq/query/");
    bool hasDigest = stanzaParser.HasPath("digest");
    bool hasPassword = stanzaParser.HasPath("password");
    int count;
    CharBuilder request;
    if (!hasDigest && !hasPassword) {
      string message = "Cannot authenticate using known IQ authentication methods.";
      throw new ArchiveException(607, message);
    }
    if (!usePlaintext && !hasDigest) {
      string message = "Cannot authenticate using digest IQ authentication.";
      throw new ArchiveException(607, message);
    }
    if (!useDigest && !hasPassword) {
      string message = "Cannot authenticate using plaintext IQ authentication.";
      throw new ArchiveException(607, message);
    }
    count = stanzaParser.GetChildNodes().Count;
    request = new CharBuilder();
    request.Append("<iq type='set' id='" + NextId() + "'>");
    request.Append("<query xmlns='jabber:iq:auth'>");
    // Answers each field in the order the server listed it. Resource and username are filled from
    // this client; the digest is sent when useDigest is set, and the escaped password when it is
    // not; any other field that has text is echoed back as it came.
    for (int i = 1; i <= count; i++) {
      stanzaParser.ValidateXPath("[" + i + "]");
      if (IsElement("resource")) {
        if (GetResource().Length > 0) {
          request.Append("<resource>" + GetResource() + "</resource>");
        }
        else {
          request.Append("<resource/>");
        }
      }
      else if (IsElement("username")) {
        request.Append("<username>" + GetUserName() + "</username>");
      }
      else if (IsElement("digest") & useDigest) {
        request.Append("<digest>" + ComputeDigest() + "</digest>");
      }
      else if (IsElement("password") && !useDigest) {
        request.Append("<password>" + EscapeXml(GetPassword()) + "</password>");
      }
      else if (stanzaParser.GetNodeText().Length > 0) {
        string name = stanzaParser.GetNodeValue();
        request.Append("<" + name + ">" + stanzaParser.GetNodeText() + "</" + name + ">");
      }
      // Returns the cursor to the query element, because the next index is relative to it.
      stanzaParser.ValidateXPath("..");
    }
    request.Append("</query>");
    request.Append("</iq>");
    // NextId at the start of this request updated lastIqId, so SendAndWaitForResult waits for the
    // iq result with that id.
    SendAndWaitForResult(request.ToText());
  }

  /// <summary>
  /// Each branch runs its mechanism's exchange through SendAndWait, which leaves the server's last
  /// reply in stanzaParser. After the branch: a failure element throws 607; a success element
  /// resets state and opens a new stream, because the server restarts the stream after SASL;
  /// anything else throws 604. An unknown method name skips every branch and is judged on whatever
  /// stanza is current.
  /// </summary>
  private void AuthenticateSasl(string method) {
    ReportProgress(2, "Authenticating using " + method + ".");
    if (StringUtil2.EqualsIgnoreCase(method, "SASL/PLAIN")) {
      SaslPlain plain = new SaslPlain();
      plain.SetMode(1);
      string token = plain.CreateResponse(GetFullUserName(), GetPassword(), authorizationIdentity);
      // The initial response is built from the full user name, the password and the authorization
      // identity, and sent inline with the auth element.
      SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + token + "</auth>", SaslResults, SaslResultNamespaces, false);
    }
    else if (StringUtil2.EqualsIgnoreCase(method, "SASL/DIGEST-MD5")) {
      // Waits for the first challenge, feeds its text to SaslDigestMd5 with the digest URI "xmpp/"
      // plus the server host, and strips CRLF pairs from the response before embedding it. A
      // second challenge is fed back and answered with an empty response; its value is kept in
      // rspAuth.
      SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='DIGEST-MD5'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
      SaslDigestMd5 digest = new SaslDigestMd5();
      digest.SetMode(1);
      digest.SetDigestUri("xmpp/" + GetServerHost());
      digest.SetChallenge(stanzaParser.GetNodeText());
      string response = digest.CreateResponse(GetUserName(), GetPassword(), authorizationIdentity);
      string start = "<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>";
      string body = response.Replace("\r\n", "");
      string end = "</response>";
      SendAndWait(start + body + end, SaslDigestReplies, SaslDigestReplyNamespaces, false);
      if (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
        digest.SetChallenge(stanzaParser.GetNodeText());
        rspAuth = digest.GetRspAuth();
        SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'/>", SaslResults, SaslResultNamespaces, false);
      }
    }
    else if (StringUtil2.EqualsIgnoreCase(method, "SASL/NTLM")) {
      // Repeats while the server keeps sending challenges; a challenge of "=" is passed on as an
      // empty string. The loop ends on success, on failure, or when the connection drops.
      SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='NTLM'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
      while (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
        string challenge = stanzaParser.GetNodeText();
        if (challenge.Equals("=")) {
          challenge = "";
        }
        string token = u("NTLM", GetUserName(), GetPassword(), GetServerHost(), challenge);
        SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + token + "</response>", NtlmReplies, NtlmReplyNamespaces, false);
      }
    }
    else if (StringUtil2.EqualsIgnoreCase(method, "SASL/GSSAPI")) {
      // When kQ() gives nothing, the service name defaults to "XMPP/" plus the remote host. The
      // exchange sends a token, answers the first challenge with "=", and then answers a second
      // challenge with the result of CompleteKerberosAuth.
      string spn = kQ();
      if (spn == null || spn.Length == 0) {
        spn = "XMPP/" + GetRemoteHost();
      }
      string token = u("Kerberos", GetUserName(), GetPassword(), spn, "");
      SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='GSSAPI'>" + token + "</auth>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
      if (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
        SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>=</response>", GssapiReplies, GssapiReplyNamespaces, false);
        if (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
          token = CompleteKerberosAuth(stanzaParser.GetNodeText(), GetUserName());
          SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + token + "</response>", GssapiReplies, GssapiReplyNamespaces, false);
        }
      }
    }
    else if (StringUtil2.EqualsIgnoreCase(method, "SASL/X-FACEBOOK-PLATFORM")) {
      // The challenge text is decoded, its trailing '&' characters are trimmed, and access_token
      // and api_key parameters are appended before the whole string is encoded again. Example: a
      // challenge decoding to "a=1&b=2&" becomes "a=1&b=2&access_token=…&api_key=…".
      SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='X-FACEBOOK-PLATFORM'/>", "challenge", "urn:ietf:params:xml:ns:xmpp-sasl", false);
      TextBuffer query = new TextBuffer();
      query.SetText(StringUtil2.DecodeText(1, stanzaParser.GetNodeText()));
      query.TrimEnd('&');
      query.AppendChar('&');
      query.Append("access_token=");
      query.Append(StringUtil2.EncodeText(3, accessToken));
      query.AppendChar('&');
      query.Append("api_key=");
      query.Append(StringUtil2.EncodeText(3, clientId));
      SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + StringUtil2.EncodeText(1, query.GetText()) + "</response>", SaslResults, SaslResultNamespaces, false);
    }
    else if (StringUtil2.EqualsIgnoreCase(method, "SASL/X-MESSENGER-OAUTH2")) {
      // Sends the access token inline as the initial response; no challenge step is expected.
      SendAndWait("<auth xmlns=\"urn:ietf:params:xml:ns:xmpp-sasl\" mechanism=\"X-MESSENGER-OAUTH2\">" + accessToken + "</auth>", SaslResults, SaslResultNamespaces, false);
    }
    else if (StringUtil2.EqualsIgnoreCase(method, "SASL/EXTERNAL")) {
      // Sends the encoded full user name as the identity to authorize.
      SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='EXTERNAL'>" + StringUtil2.EncodeUtf8(1, GetFullUserName()) + "</auth>", SaslResults, SaslResultNamespaces, false);
    }
    else if (StringUtil2.EqualsIgnoreCase(method, "SASL/CRAM-MD5")) {
      // For each challenge: computes an HMAC-MD5 of the decoded challenge keyed with the password,
      // then sends "user hexdigest" encoded as the response. Any crypto exception is wrapped in
      // ArchiveException.
      SendAndWait("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='CRAM-MD5'></auth>", CramReplies, CramReplyNamespaces, false);
      while (IsElement("challenge", "urn:ietf:params:xml:ns:xmpp-sasl")) {
        string challenge = stanzaParser.GetNodeText();
        byte[] hash = ConnectionContext.h;
        try {
          KeyedHashAlgorithm hmac = CryptoHelper2.CreateKeyedHash("hmacmd5");
          CryptoHelper2.SetKey(hmac, StringUtil2.ToBytes(GetPassword()));
          hash = hmac.ComputeHash(StringUtil2.Base64Decode(challenge));
        }
        catch (Exception e) {
          throw new ArchiveException(e);
        }
        string reply = GetUserName() + " " + StringUtil2.ToHex(hash);
        SendAndWait("<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + StringUtil2.Base64Encode(StringUtil2.ToBytes(reply)) + "</response>", CramReplies, CramReplyNamespaces, false);
      }
    }
    if (IsElement("failure", "urn:ietf:params:xml:ns:xmpp-sasl")) {
      throw new ArchiveException(607, "SASL authentication failed.");
    }
    if (IsElement("success", "urn:ietf:params:xml:ns:xmpp-sasl")) {
      ReportProgress(2, "SASL authentication succeeded. Reopening XML streams.");
      ResetState();
      OpenXmlStreams();
      return;
    }
    throw new ArchiveException(604, "Invalid server response during SASL authentication.");
  }

  /// <summary>
  /// First pass: walks the client's preference list and uses the first entry the server also
  /// advertised. SASL names go to AuthenticateSasl; an IQ name calls SendIqAuthentication with
  /// exactly one flag set. Example: authMethods {"SASL/PLAIN","AuthIQ/Digest"} against a server
  /// offering SASL/DIGEST-MD5 and SASL/PLAIN selects PLAIN.
  /// </summary>
  private void Authenticate() {
    bool useDigest, usePlaintext;
    for (int i = 0; i < authMethods.Length; i++) {
      for (int j = 0; j < serverAuthMethods.Count; j++) {
        if (StringUtil2.EqualsIgnoreCase(authMethods[i], (string)serverAuthMethods[j])) {
          if (StringUtil2.EqualsIgnoreCase(authMethods[i], "SASL/DIGEST-MD5") || StringUtil2.EqualsIgnoreCase(authMethods[i], "SASL/PLAIN") || StringUtil2.EqualsIgnoreCase(authMethods[i], "SASL/NTLM") || StringUtil2.EqualsIgnoreCase(authMethods[i], "SASL/GSSAPI") || StringUtil2.EqualsIgnoreCase(authMethods[i], "SASL/X-FACEBOOK-PLATFORM") || StringUtil2.EqualsIgnoreCase(authMethods[i], "SASL/X-MESSENGER-OAUTH2") || StringUtil2.EqualsIgnoreCase(authMethods[i], "SASL/EXTERNAL") || StringUtil2.EqualsIgnoreCase(authMethods[i], "SASL/CRAM-MD5")) {
            AuthenticateSasl(authMethods[i]);
            return;
          }
          if (StringUtil2.EqualsIgnoreCase(authMethods[i], "AuthIQ/Digest") || StringUtil2.EqualsIgnoreCase(authMethods[i], "AuthIQ/Plaintext")) {
            SendIqAuthentication(StringUtil2.EqualsIgnoreCase(authMethods[i], "AuthIQ/Digest"), StringUtil2.EqualsIgnoreCase(authMethods[i], "AuthIQ/Plaintext"));
          }
          return;
        }
      }
    }
    // Reached only when nothing matched. IQ authentication is then tried with every IQ method the
    // client allows, even though the server did not advertise it. Example: a server offering only
    // SCRAM leads to IQ digest when AuthIQ/Digest is allowed.
    useDigest = false;
    usePlaintext = false;
    for (int i = 0; i < authMethods.Length; i++) {
      if (StringUtil2.EqualsIgnoreCase(authMethods[i], "AuthIQ/Digest")) {
        useDigest = true;
      }
      else if (StringUtil2.EqualsIgnoreCase(authMethods[i], "AuthIQ/Plaintext")) {
        usePlaintext = true;
      }
    }
    if (!useDigest && !usePlaintext) {
      string message = "Cannot authenticate using current AuthMethods.";
      throw new ArchiveException(607, message);
    }
    SendIqAuthentication(useDigest, usePlaintext);
  }

  /// <summary>
  /// Only zlib is handled. The acceptance element is not an iq, and OnXmlElement treats any non-iq
  /// stanza as the reply when no element is named. After it arrives, the compressor is installed
  /// and the stream is opened again through it.
  /// </summary>
  private void NegotiateCompression() {
    for (int i = 0; i < compressionMethods.Count; i++) {
      if (StringUtil2.EqualsIgnoreCase("zlib", (string)compressionMethods[i])) {
        SendAndWaitForResult("<compress xmlns='http://jabber.org/protocol/compress'><method>zlib</method></compress>");
        compressor = new ZlibCompressor();
        ResetState();
        OpenXmlStreams();
      }
    }
  }

  /// <summary>
  /// An empty resource asks the server to pick one. The bound JID in the result is handled by
  /// HandleIq before SendAndWait returns, and it replaces the local JID.
  /// </summary>
  public void BindResource() {
    string start = "<iq type='set' id='" + NextId() + "'>";
    string body = "";
    string resource = GetResource();
    if (resource.Length > 0) {
      body = "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>" + resource + "</resource></bind>";
    }
    else {
      body = "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/>";
    }
    string end = "</iq>";
    SendAndWaitForResult(start + body + end);
  }

  public void StartSession() {
    string request = "<iq type='set' id ='" + NextId() + "'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>";
    SendAndWaitForResult(request);
  }

  /// <summary>
  /// The result comes back through HandleIq to HandleRoster with type "result", which replaces the
  /// whole roster and then raises the sync event.
  /// </summary>
  public void RequestRoster() {
    ReportProgress(2, "Retrieving roster (buddy list).");
    string request = "<iq id='" + NextId() + "' type='get'><query xmlns='jabber:iq:roster'/></iq>";
    SendAndWaitForResult(request);
  }

  /// <summary>
  /// Both presences go to the bare JID: first the approval, then this client's own presence.
  /// </summary>
  public void AcceptSubscription(string user) {
    user = ParseJid(user).Bare;
    Send("<presence to='" + user + "' type='subscribed'/>");
    Send("<presence to='" + user + "'/>");
  }

  public void RejectSubscription(string user) {
    Send("<presence to='" + ParseJid(user).Bare + "' type='unsubscribed'/>");
  }

  /// <summary>
  /// An empty message is replaced by the default text for the status. status must be 0 to 4, or the
  /// PresenceText and PresenceShow lookups throw. The values are stored even while offline, and
  /// SetAvailable(true) sends them later.
  /// </summary>
  public void SetPresence(int status, string message) {
    presenceStatus = status;
    if (StringUtil2.IsEmpty(message)) {
      message = PresenceText[status];
    }
    statusMessage = message;
    if (IsConnected()) {
      SendPresence();
    }
  }

  /// <summary>
  /// Needs LocalFile or a SendStream. The transfer gets two ids: IqId for the offer iq and
  /// SessionId for the si element. The offer event may veto or rename the file; a veto only closes
  /// the transfer, while an empty name closes it and throws 611. The rest of the exchange runs from
  /// incoming stanzas: the peer's result reaches HandleStreamInitiation, which sends the ibb open,
  /// and each later result calls SendNextChunk.
  /// </summary>
  public override void SendFile(string to) {
    if (localFile == null || localFile.Length <= 0) {
      if (sendStream == null) {
        throw new ArchiveException(610, "LocalFile and SendStream cannot both empty.");
      }
    }
    string toAttribute = " to='" + ParseJid(to).Full + "'";
    string fromAttribute = " from='" + GetLocalJid() + "'";
    FileTransfer transfer = new FileTransfer(0);
    transfer.IqId = NextId();
    transfer.SessionId = NextId();
    bool[] accept;
    string[] fileName;
    string fileXml, request;
    try {
      // An IOException while opening the source cancels the transfer and is reported as 611 with
      // the I/O message.
      transfer.OpenForRead(localFile, sendStream, sendName);
    }
    catch (IOException e) {
      transfer.Cancel(SyncRoot);
      throw new ArchiveException(611, "Cannot send file: " + e.Message);
    }
    // One-element arrays act as in/out parameters for the event: the handler may clear accept or
    // change the file name.
    accept = new bool[] { true };
    fileName = new string[] { transfer.FileName };
    NotifyTransferOffer(transfer.Direction, transfer.SessionId, to, fileName, transfer.Date, transfer.Size, accept);
    transfer.FileName = fileName[0];
    if (!accept[0] || transfer.FileName == null || transfer.FileName.Length <= 0) {
      CloseTransfer(transfer, null, false, false);
      if (transfer.FileName == null || transfer.FileName.Length <= 0) {
        throw new ArchiveException(611, "Cannot send file: filename cannot be empty.");
      }
      return;
    }
    fileXml = "<file xmlns='http://jabber.org/protocol/si/profile/file-transfer'";
    fileXml = fileXml + " name='" + EscapeXml(transfer.FileName) + "'";
    if (transfer.Date != null && transfer.Date.Length > 0) {
      fileXml = fileXml + " date='" + transfer.Date + "'";
    }
    fileXml = fileXml + " size='" + transfer.Size + "'/>";
    // The offer lists in-band byte streams as the only stream method, so the peer can only choose
    // that one.
    request = "<iq type='set' id='" + transfer.IqId + "'" + toAttribute + fromAttribute + "><si xmlns='http://jabber.org/protocol/si' id='" + transfer.SessionId + "' profile='http://jabber.org/protocol/si/profile/file-transfer'>" + fileXml + "<feature xmlns='http://jabber.org/protocol/feature-neg'><x xmlns='jabber:x:data' type='form'><field var='stream-method' type='list-single'><option><value>http://jabber.org/protocol/ibb</value></option></field></x></feature></si></iq>";
    try {
      Send(request);
      lock (SyncRoot) {
        // The transfer is listed only after the offer is sent; if Send throws, it is closed
        // instead and never listed.
        transfers.Add(transfer);
      }
    }
    catch (ArchiveException) {
      CloseTransfer(transfer, null, false, false);
      throw;
    }
  }

  public override void SetReceiveStream(ContentStream stream) {
    receiveStream = stream;
  }

  public override void StopSession() {
    CancelTransfers();
    base.StopSession();
  }

  /// <summary>
  /// Cancels every transfer, then empties the list. Unlike CloseTransfer, it sends no close stanza
  /// and raises no end event.
  /// </summary>
  private void CancelTransfers() {
    for (int i = 0; i < transfers.Count; i++) {
      ((FileTransfer)transfers[i]).Cancel(SyncRoot);
    }
    transfers.Clear();
  }

  /// <summary>
  /// Runs before the request is sent, so a fast reply cannot arrive before the expectation is
  /// recorded.
  /// </summary>
  private void ExpectResponse(string[] elements, string[] namespaces) {
    expectedElements = elements;
    expectedNamespaces = namespaces;
    awaitingResponse = true;
    ResetInput();
  }

  /// <summary>
  /// Moves the cursor to the root. An iq with type error throws through ThrowStanzaError; results
  /// and non-iq stanzas pass without effect.
  /// </summary>
  private void CheckIqError() {
    stanzaParser.ValidateXPath("/");
    if (IsElement("iq")) {
      string type = stanzaParser.GetAttribute("type");
      if (StringUtil2.EqualsIgnoreCase(type, "result")) {
        return;
      }
      if (StringUtil2.EqualsIgnoreCase(type, "error")) {
        ThrowStanzaError();
      }
    }
  }

  /// <summary>
  /// Increments the counter and derives the id text from the counter's bytes through
  /// StringUtil2.Transform, storing it in lastIqId. Because ResetState sets the counter back to 0,
  /// each new stream produces the same id sequence again.
  /// </summary>
  private string NextId() {
    int id = iqCounter + 1;
    iqCounter = id;
    byte[] bytes = StringUtil2.IntToBytes(id);
    return lastIqId = StringUtil2.BytesToText(StringUtil2.Transform(8, bytes));
  }

  private string NextMessageId() {
    int id = messageCounter + 1;
    messageCounter = id;
    byte[] bytes = StringUtil2.IntToBytes(id);
    return lastIqId = StringUtil2.BytesToText(StringUtil2.Transform(8, bytes));
  }

  private void SendAndWait(string xml, string element, string ns, bool resetOnDisconnect) {
    SendAndWait(xml, new string[] { element }, new string[] { ns }, resetOnDisconnect);
  }

  /// <summary>
  /// Waits under SyncRoot until OnXmlElement sees the expected stanza or the connection drops.
  /// After a drop, the last stanza is checked: a stream error throws through HandleStreamError and
  /// an iq error throws through CheckIqError. After that, resetOnDisconnect either resets state or
  /// throws 601. Every call in this class passes false.
  /// </summary>
  private void SendAndWait(string xml, string[] elements, string[] namespaces, bool resetOnDisconnect) {
    lock (SyncRoot) {
      ExpectResponse(elements, namespaces);
      Send(xml);
      while (awaitingResponse && IsConnected()) {
        DoEvents();
      }
    }
    // This is a reference comparison with the static arrays, so it holds only for the exact
    // StreamErrorElements and StreamNamespaces objects.
    if (!IsConnected() && elements != StreamErrorElements && namespaces != StreamNamespaces) {
      stanzaParser.ValidateXPath("/");
      if (IsElement("stream:error")) {
        HandleStreamError(true);
      }
      else {
        CheckIqError();
      }
      if (resetOnDisconnect) {
        ResetState();
      }
      else {
        throw new ArchiveException(601, "Server disconnected.");
      }
    }
    IdleTime = 0L;
  }

  /// <summary>
  /// With empty expectation lists, OnXmlElement accepts an iq result whose id equals lastIqId, or
  /// any stanza that is not an iq.
  /// </summary>
  private void SendAndWaitForResult(string xml) {
    SendAndWait(xml, NoElements, NoElements, false);
  }

  private void Send(string xml) {
    CheckPendingError();
    lock (SyncRoot) {
      try {
        // The fragment goes into outputParser whether or not the connection is up;
        // ClosePendingNode runs even if WriteText throws.
        outputParser.WriteText(xml);
      }
      finally {
        outputParser.ClosePendingNode();
      }
      // The fragment is logged and transmitted only while connected. It is UTF-8 encoded first and
      // then compressed when a compressor is active.
      if (IsConnected()) {
        ReportProgress(0, xml);
        LastStanza = "";
        if (compressor != null) {
          SendRaw(compressor.Process(TextEncoding.Encode(xml)));
          return;
        }
        SendRaw(TextEncoding.Encode(xml));
      }
    }
  }

  /// <summary>
  /// Uses the show keyword for the stored status, so status 0 sends "offline".
  /// </summary>
  private void SendPresence() {
    Send("<presence><show>" + PresenceShow[presenceStatus] + "</show><status>" + statusMessage + "</status></presence>");
  }

  /// <summary>
  /// Always uses code 600. The first child's name becomes the message, and the text of str:text is
  /// appended. Example: a stream error holding conflict and the text "Replaced" gives "conflict:
  /// Replaced". The error is recorded through wT, and with throwNow it is raised at once through
  /// CheckPendingError.
  /// </summary>
  private void HandleStreamError(bool throwNow) {
    int code = 600;
    string message = "XMPP protocol error.";
    stanzaParser.ValidateXPath("/");
    if (stanzaParser.GetChildNodes().Count > 0) {
      stanzaParser.ValidateXPath("[1]");
      message = stanzaParser.GetNodeValue();
      stanzaParser.ValidateXPath("..");
    }
    if (stanzaParser.HasPath("str:text")) {
      stanzaParser.ValidateXPath("str:text");
      message = (message.Length > 0 ? message + ": " : "") + stanzaParser.GetNodeText();
      stanzaParser.ValidateXPath("..");
    }
    wT(new ArchiveException(code, message));
    gV(hpk);
    if (throwNow) {
      CheckPendingError();
    }
  }

  private void ThrowStanzaError() {
    HandleStanzaError(true);
  }

  /// <summary>
  /// Builds "XMPP protocol error", adding the code attribute in brackets or, for a cancel error
  /// without a code whose GetNodeDepth() is 1, the first child's name. Example: a cancel error with
  /// item-not-found gives "XMPP protocol error (item-not-found).". Parser failures become 603 with
  /// the cause attached. With throwNow the error is thrown; otherwise it goes to gV.
  /// </summary>
  private void HandleStanzaError(bool throwNow) {
    string message = "XMPP protocol error";
    ArchiveException error = null;
    try {
      stanzaParser.ValidateXPath("error");
      string code = stanzaParser.GetAttribute("code");
      string type = stanzaParser.GetAttribute("type");
      string text;
      if (code.Length > 0) {
        message = message + " (" + code + ")";
      }
      else if (type.Equals("cancel") && stanzaParser.GetNodeDepth() == 1) {
        DomNode2 condition = (DomNode2)stanzaParser.GetChildNodes()[0];
        message = message + " (" + condition.GetName() + ")";
      }
      if (stanzaParser.HasPath("text")) {
        stanzaParser.ValidateXPath("text");
      }
      // When there is no text child, this reads the text of the error element itself.
      text = stanzaParser.GetNodeText();
      if (text.Length > 0) {
        message = message + ": " + text;
      }
      else {
        message += ".";
      }
      error = new ArchiveException(600, message);
    }
    catch (ArchiveException e) {
      message = "XML data is invalid: " + ArchiveException.GetMessage(e);
      error = new ArchiveException(e, 603, message);
    }
    if (throwNow) {
      throw error;
    }
    gV(error);
  }

  /// <summary>
  /// Reads features only for 1.0 streams. Mechanism names get the prefix "SASL/", so "PLAIN"
  /// becomes "SASL/PLAIN" and matches AllAuthMethods. An auth feature adds both IQ methods.
  /// featuresReceived is set in every case, so OpenXmlStreams stops waiting.
  /// </summary>
  private void ParseStreamFeatures() {
    if (streamVersion >= 1) {
      for (int i = 1; i <= stanzaParser.GetChildNodes().Count; i++) {
        stanzaParser.ValidateXPath("[" + i + "]");
        if (IsElement("mechanisms", "urn:ietf:params:xml:ns:xmpp-sasl")) {
          for (int j = 1; j <= stanzaParser.GetChildNodes().Count && !skipMechanisms; j++) {
            stanzaParser.ValidateXPath("mechanism[" + j + "]");
            serverAuthMethods.Add("SASL/" + stanzaParser.GetNodeText());
            stanzaParser.ValidateXPath("..");
          }
        }
        else if (IsElement("auth", "jabber:iq:auth")) {
          serverAuthMethods.Add("AuthIQ/Plaintext");
          serverAuthMethods.Add("AuthIQ/Digest");
        }
        else if (IsElement("bind", "urn:ietf:params:xml:ns:xmpp-bind")) {
          bindSupported = true;
        }
        else if (IsElement("session", "urn:ietf:params:xml:ns:xmpp-session")) {
          sessionSupported = true;
        }
        else if (IsElement("starttls", "urn:ietf:params:xml:ns:xmpp-tls")) {
          // A required STARTTLS fails with 605 when SSL is not supported or SSL start mode is 3.
          // When it is optional, it is only recorded as available.
          if (stanzaParser.HasPath("required")) {
            if (!IsSslSupported()) {
              throw new ArchiveException(605, "TLS required but component is operating in plaintext mode.");
            }
            if (GetSslStartMode() == 3) {
              throw new ArchiveException(605, "TLS required but SSL has been disabled.");
            }
          }
          if (IsSslSupported()) {
            tlsAvailable = true;
          }
        }
        else if (IsElement("compression", "http://jabber.org/features/compress")) {
          for (int j = 1; j <= stanzaParser.GetChildNodes().Count; j++) {
            stanzaParser.ValidateXPath("method[" + j + "]");
            compressionMethods.Add(stanzaParser.GetNodeText());
            stanzaParser.ValidateXPath("..");
          }
        }
        // Returns to the features element, because the next [i] is relative to it.
        stanzaParser.ValidateXPath("..");
      }
    }
    featuresReceived = true;
  }

  private bool IsElement(string name) {
    return IsElement(name, "");
  }

  /// <summary>
  /// Compares the value of GetNodeLocalName() with the namespace, skipping that check when ns is
  /// empty. The element name must match exactly, including case.
  /// </summary>
  private bool IsElement(string name, string ns) {
    if (ns.Length > 0 && !stanzaParser.GetNodeLocalName().Equals(ns)) {
      return false;
    }
    return stanzaParser.GetNodeValue().Equals(name);
  }

  private bool IsNamespace(string ns) {
    return stanzaParser.GetNodeLocalName().Equals(ns);
  }

  /// <summary>
  /// SendAndWait returns only on proceed or a disconnect. The SSL handshake then runs, and a new
  /// stream is opened with fresh state, because the features have to be read again.
  /// </summary>
  private void NegotiateStartTls() {
    SendAndWait("<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>", "proceed", "urn:ietf:params:xml:ns:xmpp-tls", false);
    ReportProgress(2, "Starting TLS negotiation.");
    NegotiateSsl();
    ReportProgress(2, "TLS negotiation succeeded. Reopening XML streams.");
    ResetState();
    OpenXmlStreams();
  }

  /// <summary>
  /// Mode 3 makes ParseStreamFeatures reject a server that requires TLS.
  /// </summary>
  internal override void OnSslDisabled() {
    SslMode = 3;
  }

  /// <summary>
  /// A presence error is recorded without throwing. A subscribe request with
  /// SendSubscriptionResponse on asks the sink; accept starts false, so the request is rejected
  /// when no sink is installed or the sink leaves it unset.
  /// </summary>
  private void HandlePresence() {
    string from = stanzaParser.GetAttribute("from");
    stanzaParser.GetAttribute("to");
    string type = stanzaParser.GetAttribute("type");
    if (StringUtil2.EqualsIgnoreCase(type, "error")) {
      HandleStanzaError(false);
      return;
    }
    bool[] accept;
    if (StringUtil2.EqualsIgnoreCase(type, "subscribe") && sendSubscriptionResponse) {
      accept = new bool[1];
      NotifySubscriptionRequest(from, accept);
      if (accept[0]) {
        AcceptSubscription(from);
        return;
      }
      RejectSubscription(from);
      return;
    }
    // Any type attribute (for example unavailable) starts at status 0, and no type starts at 1. A
    // show child then sets the status. The status element's text wins whichever order the two
    // appear in, because show fills the text only while it is empty. Example: show "away" alone
    // gives status 2 with the text "Away.".
    int status = type.Length > 0 ? 0 : 1;
    string text = "";
    int count = stanzaParser.GetChildNodes().Count;
    for (int i = 1; i <= count; i++) {
      stanzaParser.ValidateXPath("[" + i + "]");
      string name = stanzaParser.GetNodeValue();
      if (StringUtil2.EqualsIgnoreCase(name, "show")) {
        string show = stanzaParser.GetNodeText();
        for (int j = 0; j < PresenceShow.Length; j++) {
          if (StringUtil2.EqualsIgnoreCase(show, PresenceShow[j])) {
            status = j;
            if (text.Length == 0) {
              text = PresenceText[j];
            }
          }
        }
      }
      else if (StringUtil2.EqualsIgnoreCase(name, "status")) {
        text = stanzaParser.GetNodeText();
      }
      stanzaParser.ValidateXPath("..");
    }
    if (text.Length == 0) {
      text = PresenceText[status];
    }
    NotifyPresenceChanged(from, status, text);
  }

  /// <summary>
  /// The type is looked up in MessageTypes; a missing or unknown type counts as 0, normal. Error
  /// messages are reported first, with code 700 when the code attribute is not a number. They are
  /// delivered as a message too only if ",code," appears in fireAsMessage. Example: with ",503,"
  /// stored, an error with code 503 raises both the error event and the message event.
  /// </summary>
  private void HandleMessage() {
    string from = stanzaParser.GetAttribute("from");
    string to = stanzaParser.GetAttribute("to");
    string id = stanzaParser.GetAttribute("id");
    string type = stanzaParser.GetAttribute("type");
    int messageType = 0;
    string errorKey;
    for (int i = 0; i < MessageTypes.Length; i++) {
      if (StringUtil2.EqualsIgnoreCase(type, MessageTypes[i])) {
        messageType = i;
        break;
      }
    }
    errorKey = "";
    if (messageType == 4) {
      stanzaParser.ValidateXPath("error");
      int code = 700;
      try {
        code = int.Parse(stanzaParser.GetAttribute("code"));
      }
      catch (FormatException) {
      }
      string description = stanzaParser.GetXContents();
      ReportError(code, description);
      errorKey = "," + code + ",";
    }
    // errorKey is always set for type 4, so error messages are delivered only when their code is
    // listed.
    if (messageType != 4 || errorKey.Length > 0 && fireAsMessage.IndexOf(errorKey, StringComparison.Ordinal) >= 0) {
      string subject = "";
      string thread = "";
      string body = "";
      string html = "";
      CharBuilder other = new CharBuilder();
      int count = stanzaParser.GetChildNodes().Count;
      for (int i = 1; i <= count; i++) {
        // Uses an absolute path on each pass, because the error branch above may have moved the
        // cursor into the error element.
        stanzaParser.ValidateXPath("/message/[" + i + "]");
        string name = stanzaParser.GetNodeValue();
        if (StringUtil2.EqualsIgnoreCase(name, "body")) {
          body = stanzaParser.GetNodeText();
        }
        else if (StringUtil2.EqualsIgnoreCase(name, "thread")) {
          thread = stanzaParser.GetNodeText();
        }
        else if (StringUtil2.EqualsIgnoreCase(name, "html")) {
          // html and unknown children are taken with GetPrefixText, not as plain node text.
          html = stanzaParser.GetPrefixText();
        }
        else if (StringUtil2.EqualsIgnoreCase(name, "subject")) {
          subject = stanzaParser.GetNodeText();
        }
        else if (deliveryReceipts && IsElement("received", "urn:xmpp:receipts")) {
          receiptId = stanzaParser.GetAttribute("id");
        }
        else if (deliveryReceipts && IsElement("request", "urn:xmpp:receipts")) {
          // Acknowledges a receipt request by echoing the message id, with from and to swapped.
          Send("<message from='" + to + "' to='" + from + "' id='XMPPMessage" + NextMessageId() + "'><received xmlns='urn:xmpp:receipts' id='" + id + "'/></message>");
        }
        else if (IsElement("delay", "urn:xmpp:delay")) {
          delayStamp = stanzaParser.GetAttribute("stamp");
        }
        else {
          other.Append(stanzaParser.GetPrefixText());
        }
      }
      // stanzaXml, receiptId and delayStamp are valid only during the callback and are cleared as
      // soon as it returns.
      lock (SyncRoot) {
        stanzaXml = LastStanza;
        NotifyMessageReceived(id, from, messageType, subject, thread, body, html, other.ToText());
        stanzaXml = "";
        receiptId = "";
        delayStamp = "";
      }
    }
  }

  /// <summary>
  /// The sink sees every iq first; if it sets handled, all built-in processing is skipped.
  /// Otherwise the first child picks a handler. A result that nothing answered and that matches an
  /// outgoing transfer's IqId sends the next file chunk, which is how each acknowledgement drives
  /// an upload. An unanswered set with an id gets an empty result, and an unknown get gets no
  /// reply.
  /// </summary>
  private void HandleIq() {
    string id = "";
    string type = "";
    string from = "";
    id = stanzaParser.GetAttribute("id");
    type = stanzaParser.GetAttribute("type");
    from = stanzaParser.GetAttribute("from");
    bool[] handled = new bool[1];
    NotifyRequestReceived(LastStanza, id, from, type, handled);
    if (!handled[0]) {
      if (StringUtil2.EqualsIgnoreCase(type, "error")) {
        // An error iq closes the matching transfer in either direction without sending an ibb
        // close, then throws; OnXmlElement catches that.
        CloseTransfer(FindTransfer(id, false, -1), from, false, false, false);
        ThrowStanzaError();
      }
      bool answered = false;
      try {
        if (stanzaParser.GetChildNodes().Count > 0) {
          stanzaParser.ValidateXPath("[1]");
          if (IsElement("query", "jabber:iq:roster")) {
            HandleRoster(type);
          }
          else if (IsElement("query", "jabber:iq:register")) {
            ParseRegistrationFields();
          }
          else if (IsElement("bind", "urn:ietf:params:xml:ns:xmpp-bind")) {
            stanzaParser.ValidateXPath("jid");
            // The whole text of the bound JID is passed in as the user part, with empty domain and
            // resource.
            SetCredentials(stanzaParser.GetNodeText(), "", "");
          }
          else if (IsElement("query", "http://jabber.org/protocol/disco#info")) {
            HandleDiscoInfo(id, type, from);
          }
          else if (IsElement("ping", "urn:xmpp:ping")) {
            answered = true;
            Send("<iq from='" + GetLocalJid() + "' to='" + (from.Length > 0 ? from : GetServerHost()) + "' id='" + id + "' type='result'/>");
          }
          else if (IsElement("si", "http://jabber.org/protocol/si")) {
            answered = true;
            HandleStreamInitiation(id, type, from);
          }
          else if (IsNamespace("http://jabber.org/protocol/ibb")) {
            answered = true;
            HandleIbb(id, from);
          }
        }
      }
      catch (Exception) {
        // Any failure while handling a set request is answered with a bare error iq carrying the
        // same id; the exception itself goes no further.
        if (StringUtil2.EqualsIgnoreCase(type, "set") && id.Length > 0) {
          Send("<iq from='" + GetLocalJid() + "' to='" + GetServerHost() + "' id='" + id + "' type='error'/>");
        }
        return;
      }
      if (StringUtil2.EqualsIgnoreCase(type, "result")) {
        if (!answered) {
          FileTransfer transfer = FindTransfer(id, false, 0);
          if (transfer != null) {
            SendNextChunk(transfer, from);
          }
        }
        return;
      }
      if (!answered && StringUtil2.EqualsIgnoreCase(type, "set") && id.Length > 0) {
        Send("<iq from='" + GetLocalJid() + "' to='" + GetServerHost() + "' id='" + id + "' type='result'/>");
      }
    }
  }

  /// <summary>
  /// Reads up to blockSize bytes. Example: with 4096 and a 10000-byte file, the chunks are 4096,
  /// 4096 and 1808 bytes, and the next read of 0 closes the transfer as successful. Each chunk gets
  /// a new IqId, so its result leads back here; seq increases by one per chunk. Cancelling in the
  /// progress event closes the transfer as failed.
  /// </summary>
  private void SendNextChunk(FileTransfer transfer, string to) {
    byte[] buffer = new byte[blockSize];
    try {
      int read = transfer.Read(buffer);
      if (read > 0) {
        bool[] cancel = new bool[1];
        NotifyTransferChunk(transfer.Direction, transfer.SessionId, transfer.FileName, transfer.Transferred, transfer.GetPercentDone(), ConnectionContext.h, cancel);
        if (cancel[0]) {
          CloseTransfer(transfer, to, false, true);
          return;
        }
        transfer.IqId = NextId();
        string request = "<iq from='" + GetLocalJid() + "' to='" + (to.Length > 0 ? to : GetServerHost()) + "' id='" + transfer.IqId + "' type='set'><data xmlns='http://jabber.org/protocol/ibb' sid='" + transfer.SessionId + "' seq='" + transfer.Sequence + "'>" + StringUtil2.BytesToText(StringUtil2.Base64EncodeBytes(buffer, 0, read, false)) + "</data></iq>";
        transfer.Sequence++;
        Send(request);
      }
      else {
        CloseTransfer(transfer, to, true, true);
      }
    }
    catch (IOException e) {
      // A read error closes the transfer as failed and is reported as 611 instead of being thrown.
      CloseTransfer(transfer, to, false, true);
      ReportError(611, "Read file error: " + ArchiveException.GetMessage(e));
    }
  }

  /// <summary>
  /// Finds an incoming transfer by its sid. An unknown sid gets 612 and item-not-found. Open
  /// prepares the destination; data is decoded and written; close finishes the transfer as
  /// successful. Every path that does not return early ends by acknowledging the iq with a result.
  /// </summary>
  private void HandleIbb(string id, string from) {
    if (from == null || from.Length <= 0) {
      from = GetServerHost();
    }
    FileTransfer transfer = FindTransfer(stanzaParser.GetAttribute("sid"), true, 1);
    if (transfer == null) {
      ReportError(612, "XMPP file transfer protocol error: Unknown file transfer session.");
      SendIqError(id, from, "item-not-found");
      return;
    }
    if (IsElement("open")) {
      try {
        // Writes into saveDirectory or into receiveStream; the overwrite option controls existing
        // files. A failure is answered with not-acceptable and closes the transfer.
        transfer.OpenForWrite(saveDirectory, receiveStream, overwrite);
      }
      catch (ArchiveException e) {
        SendIqError(id, from, "not-acceptable");
        CloseTransfer(transfer, from, false, false);
        ReportError(e.GetCode(), e.GetDescription());
        return;
      }
    }
    else if (IsElement("data")) {
      byte[] data = StringUtil2.Base64Decode(stanzaParser.GetNodeText());
      bool[] cancel = new bool[1];
      // The progress event receives the received bytes only when the transfer has no Stream; it
      // may cancel, which rejects the chunk with not-acceptable.
      NotifyTransferChunk(transfer.Direction, transfer.SessionId, transfer.FileName, transfer.Transferred + data.Length, transfer.GetPercentDone(transfer.Transferred + data.Length), transfer.Stream == null ? data : ConnectionContext.h, cancel);
      if (cancel[0]) {
        SendIqError(id, from, "not-acceptable");
        CloseTransfer(transfer, from, false, false);
        return;
      }
      try {
        transfer.Write(data);
      }
      catch (IOException e) {
        SendIqError(id, from, "not-acceptable");
        CloseTransfer(transfer, from, false, false);
        ReportError(611, "Write file error: " + ArchiveException.GetMessage(e));
        return;
      }
    }
    else if (IsElement("close")) {
      CloseTransfer(transfer, from, true, true);
    }
    Send("<iq from='" + GetLocalJid() + "' to='" + from + "' id='" + id + "' type='result'/>");
  }

  private void CloseTransfer(FileTransfer transfer, string to, bool success, bool rethrow) {
    CloseTransfer(transfer, to, success, rethrow, true);
  }

  /// <summary>
  /// Does nothing for a null transfer. An open transfer is marked closed and, if sendClose is set,
  /// sends an ibb close with a new IqId; send failures are ignored. The end event always fires and
  /// the transfer leaves the list. It reports success only if success was requested and Transferred
  /// is at least Size: success true with 900 of 1000 bytes reports false.
  /// </summary>
  private void CloseTransfer(FileTransfer transfer, string to, bool success, bool rethrow, bool sendClose) {
    if (transfer != null) {
      try {
        if (transfer.IsOpen) {
          transfer.IsOpen = false;
          transfer.IqId = NextId();
          if (sendClose) {
            string request = "<iq from='" + GetLocalJid() + "' to='" + (to.Length > 0 ? to : GetServerHost()) + "' id='" + transfer.IqId + "' type='set'><close xmlns='http://jabber.org/protocol/ibb' sid='" + transfer.SessionId + "'/></iq>";
            Send(request);
          }
        }
      }
      catch (ArchiveException) {
      }
      try {
        transfer.Close(SyncRoot);
      }
      catch (IOException e) {
        success = false;
        // A failure to close the file or stream makes the outcome false and is rethrown only when
        // rethrow is set.
        if (rethrow) {
          throw new ArchiveException(e);
        }
      }
      finally {
        NotifyTransferClosed(transfer.Direction, transfer.SessionId, transfer.FileName, success && !(transfer.Transferred < transfer.Size));
        lock (SyncRoot) {
          if (transfers.Contains(transfer)) {
            transfers.RemoveItem(transfer);
          }
        }
      }
    }
  }

  /// <summary>
  /// Matches by IqId or, when bySession is set, by SessionId. Direction -1 accepts either
  /// direction. The first match in list order is returned, or null.
  /// </summary>
  private FileTransfer FindTransfer(string id, bool bySession, int direction) {
    for (int i = 0; i < transfers.Count; i++) {
      FileTransfer transfer = (FileTransfer)transfers[i];
      if (!bySession && transfer.IqId.Equals(id)) {
        if (direction == -1 || transfer.Direction == direction) {
          return transfer;
        }
      }
      if (bySession && transfer.SessionId.Equals(id)) {
        if (direction == -1 || transfer.Direction == direction) {
          return transfer;
        }
      }
    }
    return null;
  }

  /// <summary>
  /// A set is an incoming offer: the file's name, date and size are read, and in-band streams must
  /// appear in the method field. After the sink accepts, a reply choosing that method is sent and
  /// the transfer is listed as incoming. A result means the peer accepted an outgoing offer, so an
  /// ibb open is sent and the transfer is marked open.
  /// </summary>
  private void HandleStreamInitiation(string id, string type, string from) {
    if (from == null || from.Length <= 0) {
      from = GetServerHost();
    }
    FileTransfer transfer = null;
    string reply = "";
    if (StringUtil2.EqualsIgnoreCase(type, "set")) {
      transfer = new FileTransfer(1);
      transfer.SessionId = stanzaParser.GetAttribute("id");
      if (!stanzaParser.SelectXPath("/iq/si/file")) {
        SendIqError(id, from, "");
        return;
      }
      stanzaParser.HasPath("/iq/si/file/range");
      // Path.GetFileName keeps only the last path segment, so "../x/a.txt" becomes "a.txt".
      transfer.FileName = Path.GetFileName(stanzaParser.GetAttribute("name"));
      transfer.Date = stanzaParser.GetAttribute("date");
      transfer.IqId = id;
      transfer.Size = StringUtil2.ParseLong(stanzaParser.GetAttribute("size"));
      if (!stanzaParser.SelectXPath("/iq/si/feature/x/field")) {
        ReportError(611, "XMPP file transfer protocol error: Miss field element.");
        SendIqError(id, from, "");
        return;
      }
      // A plain substring test on the field's raw text; any mention of the in-band namespace
      // passes.
      if (stanzaParser.GetPrefixText().IndexOf("http://jabber.org/protocol/ibb", StringComparison.Ordinal) < 0) {
        ReportError(611, "XMPP file transfer protocol error: Cannot found IBB protocol.");
        SendIqError(id, from, "service-unavailable");
        return;
      }
      string[] fileName = new string[] { transfer.FileName };
      bool[] accept = new bool[] { true };
      NotifyTransferOffer(transfer.Direction, transfer.SessionId, from, fileName, transfer.Date, transfer.Size, accept);
      transfer.FileName = fileName[0];
      // A veto is answered with not-acceptable. An empty name also throws 611 after the transfer
      // is closed.
      if (!accept[0] || transfer.FileName == null || transfer.FileName.Length <= 0) {
        SendIqError(id, from, "not-acceptable");
        CloseTransfer(transfer, from, false, false);
        if (transfer.FileName == null || transfer.FileName.Length <= 0) {
          throw new ArchiveException(611, "Cannot send file: filename cannot be empty.");
        }
        return;
      }
      reply = "<iq type='result' id='" + id + "' to='" + from + "' from='" + GetLocalJid() + "'><si xmlns='http://jabber.org/protocol/si'><feature xmlns='http://jabber.org/protocol/feature-neg'><x xmlns='jabber:x:data' type='submit'><field var='stream-method'><value>http://jabber.org/protocol/ibb</value></field></x></feature></si></iq>";
      Send(reply);
      lock (SyncRoot) {
        transfers.Add(transfer);
      }
    }
    else if (StringUtil2.EqualsIgnoreCase(type, "result")) {
      transfer = FindTransfer(id, false, 0);
      if (transfer == null) {
        ReportError(612, "XMPP file transfer protocol error: Unknown file transfer session.");
        SendIqError(id, from, "item-not-found");
        return;
      }
      if (!stanzaParser.SelectXPath("/iq/si/feature/x/field") || stanzaParser.GetPrefixText().IndexOf("http://jabber.org/protocol/ibb", StringComparison.Ordinal) < 0) {
        SendIqError(id, from, "service-unavailable");
        ReportError(611, "Unsupported file transfer protocol.");
        CloseTransfer(transfer, from, false, true);
        return;
      }
      // The new IqId is the one whose result HandleIq uses to send the first data chunk.
      transfer.IqId = NextId();
      reply = "<iq type='set' id='" + transfer.IqId + "' to='" + from + "' from='" + GetLocalJid() + "'><open xmlns='http://jabber.org/protocol/ibb' sid='" + transfer.SessionId + "' block-size='" + blockSize + "'/></iq>";
      Send(reply);
      transfer.IsOpen = true;
    }
  }

  /// <summary>
  /// An empty condition sends a bare error iq. Otherwise a cancel error is sent, holding the
  /// condition element in the stanzas namespace, for example item-not-found.
  /// </summary>
  private void SendIqError(string id, string to, string condition) {
    string reply = "<iq from='" + GetLocalJid() + "' to='" + to + "' id='" + id + "' type='error'>";
    if (condition != null && condition.Length > 0) {
      reply += "<error type='cancel'><";
      reply += condition;
      reply += " xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error>";
    }
    reply += "</iq>";
    Send(reply);
  }

  /// <summary>
  /// Only get requests are answered. The feature list is fixed, apart from receipts, which is added
  /// only when delivery receipts are enabled.
  /// </summary>
  private void HandleDiscoInfo(string id, string type, string from) {
    if (StringUtil2.EqualsIgnoreCase(type, "get")) {
      string reply = "<iq type='result' id='" + id + "' to='" + (from.Length > 0 ? from : GetServerHost()) + "' from='" + GetLocalJid() + "'><query xmlns='http://jabber.org/protocol/disco#info'><feature var='http://jabber.org/protocol/disco#info'/><feature var='http://jabber.org/protocol/si/profile/file-transfer'/><feature var='http://jabber.org/protocol/ibb'/><feature var='urn:xmpp:jingle:1'/>";
      if (deliveryReceipts) {
        reply += "<feature var='urn:xmpp:receipts'/>";
      }
      reply += "</query></iq>";
      Send(reply);
    }
  }

  /// <summary>
  /// A result replaces the whole roster; a set (a roster push) updates one item at a time. The sync
  /// event fires in both cases. The cursor must be on the query element, because ParseRosterItem
  /// steps to [i+1] and back.
  /// </summary>
  private void HandleRoster(string type) {
    int count = stanzaParser.GetChildNodes().Count;
    if (StringUtil2.EqualsIgnoreCase(type, "result")) {
      roster.Clear();
    }
    for (int i = 0; i < count; i++) {
      RosterItem item = ParseRosterItem(i);
      if (StringUtil2.EqualsIgnoreCase(type, "result")) {
        roster.Add(item);
      }
      else if (StringUtil2.EqualsIgnoreCase(type, "set")) {
        UpdateRosterItem(item);
      }
    }
    NotifyRosterUpdated();
  }

  /// <summary>
  /// Any child other than item throws 603. The subscription becomes its index in
  /// rosterSubscriptionTypes; an unknown value leaves the RosterItem default. Group texts are
  /// joined with commas, so "Friends" and "Work" give "Friends,Work".
  /// </summary>
  private RosterItem ParseRosterItem(int index) {
    RosterItem item = new RosterItem(this);
    stanzaParser.ValidateXPath("[" + (index + 1) + "]");
    string subscription;
    int count;
    if (!IsElement("item")) {
      string message = "XML data is invalid: expected \"item\" tag but found \"" + stanzaParser.GetNodeValue() + "\".";
      throw new ArchiveException(603, message);
    }
    item.Jid = ParseJid(stanzaParser.GetAttribute("jid"));
    item.Name = stanzaParser.GetAttribute("name");
    item.Ask = stanzaParser.GetAttribute("ask");
    item.Nickname = stanzaParser.GetAttribute("nickname");
    subscription = stanzaParser.GetAttribute("subscription");
    for (int i = 0; i < rosterSubscriptionTypes.Length; i++) {
      if (StringUtil2.EqualsIgnoreCase(subscription, rosterSubscriptionTypes[i])) {
        item.Subscription = i;
      }
    }
    count = stanzaParser.GetChildNodes().Count;
    for (int i = 1; i <= count; i++) {
      stanzaParser.ValidateXPath("[" + i + "]");
      if (!IsElement("group")) {
        string message = "XML data is invalid: expected \"group\" tag but found \"" + stanzaParser.GetNodeValue() + "\".";
        throw new ArchiveException(603, message);
      }
      item.Groups = item.Groups + (i > 1 ? "," : "") + stanzaParser.GetNodeText();
      stanzaParser.ValidateXPath("..");
    }
    stanzaParser.ValidateXPath("..");
    return item;
  }

  /// <summary>
  /// Looks up the item with RosterItem.Equals. A non-removal item is appended when it is new, then
  /// stored and announced. A removal (index 4, "remove") of an unknown item is ignored. For a known
  /// item, the change event fires before the entry is removed, so the sink can still read it at
  /// that index.
  /// </summary>
  private void UpdateRosterItem(RosterItem item) {
    int index = 0;
    for (; index < GetRosterCount(); index++) {
      if (GetRosterItem(index).Equals(item)) {
        break;
      }
    }
    if (item.Subscription != 4) {
      if (index == GetRosterCount()) {
        roster.Add(new RosterItem(this));
      }
      SetRosterItem(index, item);
      NotifyRosterChanged(index);
      return;
    }
    if (index == roster.Count) {
      return;
    }
    SetRosterItem(index, item);
    NotifyRosterChanged(index);
    roster.RemoveAt(index);
  }

  /// <summary>
  /// Hashes the stream id joined with the password through two Transform steps. streamId comes from
  /// the current stream header, so this must run after OpenXmlStreams has returned.
  /// </summary>
  private string ComputeDigest() {
    byte[] bytes = StringUtil2.ToBytes(streamId + password);
    bytes = StringUtil2.Transform(7, bytes);
    bytes = StringUtil2.Transform(8, bytes);
    return StringUtil2.BytesToText(bytes);
  }

  /// <summary>
  /// Decompresses when zlib is active, decodes the bytes and feeds the text to inputParser, which
  /// raises the stream callbacks. An ArchiveException is passed to wT instead of being thrown out
  /// of the receive path.
  /// </summary>
  public override void ProcessResponseData(byte[] data, bool last) {
    try {
      if (compressor != null) {
        data = compressor.Process(data, 0, data.Length);
      }
      inputParser.WriteText(TextEncoding.Decode(data));
    }
    catch (ArchiveException e) {
      wT(e);
    }
  }

  /// <summary>
  /// Keeps the stream id for the IQ digest. A header without version 1.0 will send no features
  /// element, so both IQ methods are assumed and featuresReceived is set here.
  /// </summary>
  public void OnStreamHeader(string text) {
    ReportProgress(1, text);
    streamId = inputParser.GetAttribute("id");
    if (inputParser.GetAttribute("version").Equals("1.0")) {
      streamVersion = 1;
    }
    else {
      serverAuthMethods.Add("AuthIQ/Plaintext");
      serverAuthMethods.Add("AuthIQ/Digest");
      featuresReceived = true;
    }
    streamHeaderReceived = true;
  }

  /// <summary>
  /// Answers the server's closing tag with this client's own; CloseXmlStreams does nothing if the
  /// stream is already closed.
  /// </summary>
  public void OnStreamClosed(string text) {
    ReportProgress(1, text);
    CloseXmlStreams();
  }

  /// <summary>
  /// Central dispatcher for every top-level stanza. The stanza is first decided to be the awaited
  /// reply or not, then passed to its handler. A handler's ArchiveException goes to wT if the
  /// stanza was awaited and to gV if it was not. Finally the wait is cleared, and waiters on
  /// SyncRoot are notified.
  /// </summary>
  public void OnXmlElement(string xml) {
    LastStanza = xml;
    ReportProgress(1, xml);
    stanzaParser.WriteString(xml, true);
    string name = stanzaParser.GetNodeValue();
    string uri = stanzaParser.GetNodeUri();
    string ns = stanzaParser.GetNodeLocalName();
    bool expected = false;
    if (awaitingResponse) {
      // Named replies need both arrays to be non-null and parallel. Pair i matches when the
      // namespace and the name at index i both match, ignoring case. Example: SaslResults accepts
      // success or failure in the SASL namespace.
      if (expectedElements != null && expectedElements.Length != 0 || expectedNamespaces != null && expectedNamespaces.Length != 0) {
        for (int i = 0; i < expectedNamespaces.Length && !expected; i++) {
          if (StringUtil2.EqualsIgnoreCase(ns, expectedNamespaces[i])) {
            expected = StringUtil2.EqualsIgnoreCase(name, expectedElements[i]);
          }
        }
      }
      else {
        // With no names, an iq must be a result carrying lastIqId to count; any stanza that is not
        // an iq counts at once.
        stanzaParser.ValidateXPath("/");
        if (IsElement("iq")) {
          string id = stanzaParser.GetAttribute("id");
          string type = stanzaParser.GetAttribute("type");
          expected = StringUtil2.EqualsIgnoreCase(id, lastIqId) && StringUtil2.EqualsIgnoreCase(type, "result");
        }
        else {
          expected = true;
        }
      }
    }
    try {
      if (StringUtil2.EqualsIgnoreCase(name, "stream:features")) {
        ParseStreamFeatures();
      }
      else if (StringUtil2.EqualsIgnoreCase(name, "presence")) {
        HandlePresence();
      }
      else if (StringUtil2.EqualsIgnoreCase(name, "message")) {
        HandleMessage();
      }
      else if (StringUtil2.EqualsIgnoreCase(name, "iq")) {
        HandleIq();
      }
      else if (StringUtil2.EqualsIgnoreCase(name, "stream:error") && !expected) {
        HandleStreamError(false);
      }
      else if (StringUtil2.EqualsIgnoreCase(uri, "stream:stream")) {
        string message = "XML data is invalid: encountered unknown root element tag \"" + stanzaParser.GetNodeValue() + "\".";
        wT(new ArchiveException(603, message));
      }
    }
    catch (ArchiveException e) {
      if (expected) {
        wT(e);
      }
      else {
        gV(e);
      }
    }
    // Only the awaited stanza ends the wait, so unrelated stanzas (for example presence) that
    // arrive meanwhile are processed without releasing SendAndWait.
    if (awaitingResponse & expected) {
      expectedElements = expectedNamespaces = null;
      awaitingResponse = false;
    }
    ReaderFactory.Notify(SyncRoot);
  }

  /// <summary>
  /// This and the following Notify and On methods forward to the sink only when one is installed.
  /// Without a sink, their array parameters keep whatever values the caller passed in.
  /// </summary>
  public void NotifyRosterChanged(int index) {
    if (events != null) {
      events.FireBuddyUpdate(index);
    }
  }

  public override void OnConnectionLog(string message, int code, string description, string detail) {
    if (events != null) {
      events.FireStatus(message, code, description);
    }
  }

  /// <summary>
  /// Failures are always reported. Success in state 1 moves to 2 without reporting, and a success
  /// in state 2 moves to 3 and reports. State 0 goes straight to 3 and reports, and state 3 stays
  /// silent. The sink therefore hears one successful connect per login.
  /// </summary>
  public override void OnConnectResult(int code, string description) {
    if (code == 0) {
      switch (connectState) {
      case 0:
        connectState = 3;
        break;
      case 2:
        connectState = 3;
        break;
      case 1:
        connectState = 2;
        return;
      case 3:
        return;
      }
    }
    if (events != null) {
      events.FireConnected(code, description);
    }
  }

  /// <summary>
  /// Drops the compressor, so the next connection starts uncompressed.
  /// </summary>
  public override void OnConnectionLost(int code, string description) {
    if (compressor != null) {
      compressor.Close();
      compressor = null;
    }
    if (events != null) {
      events.FireDisconnected(code, description);
    }
  }

  public override void OnDrained() {
    if (events != null) {
      events.FireEnd();
    }
  }

  public override void ReportError(int code, string description) {
    if (events != null) {
      events.FireError(code, description);
    }
  }

  /// <summary>
  /// The sender text is split into user, domain and resource with Jid before it reaches the sink.
  /// </summary>
  public void NotifyMessageReceived(string id, string from, int messageType, string subject, string thread, string body, string html, string other) {
    if (events != null) {
      Jid sender = new Jid(from);
      events.FireMessageIn(id, sender.User, sender.Domain, sender.Resource, messageType, subject, thread, body, html, other);
    }
  }

  public override void ReportProgress(int direction, string text) {
    if (events != null) {
      events.FireLog(direction, text);
    }
  }

  public void NotifyRequestReceived(string xml, string id, string from, string type, bool[] handled) {
    if (events != null) {
      events.FireIq(xml, id, from, type, handled);
    }
  }

  public void NotifyRosterUpdated() {
    if (events != null) {
      events.FireSync();
    }
  }

  public void NotifyPresenceChanged(string from, int status, string text) {
    if (events != null) {
      Jid sender = new Jid(from);
      events.FirePresence(sender.User, sender.Domain, sender.Resource, status, text);
    }
  }

  public void NotifySubscriptionRequest(string from, bool[] accept) {
    if (events != null) {
      Jid sender = new Jid(from);
      events.FireSubscriptionRequest(sender.User, sender.Domain, accept);
    }
  }

  public void NotifyTransferOffer(int direction, string sessionId, string user, string[] fileName, string date, long size, bool[] accept) {
    if (events != null) {
      Jid peer = new Jid(user);
      events.FireStartTransfer(direction, sessionId, peer.User, peer.Domain, peer.Resource, fileName, date, size, accept);
    }
  }

  public void NotifyTransferChunk(int direction, string sessionId, string fileName, long transferred, int percentDone, byte[] text, bool[] cancel) {
    if (events != null) {
      events.FireTransfer(direction, sessionId, fileName, transferred, percentDone, text, cancel);
    }
  }

  public void NotifyTransferClosed(int direction, string sessionId, string fileName, bool success) {
    if (events != null) {
      events.FireEndTransfer(direction, sessionId, fileName, success);
    }
  }

  /// <summary>
  /// Escapes the five XML special characters and keeps all others. Example: "a&lt;b&amp;'c" becomes
  /// "a&amp;lt;b&amp;amp;&amp;apos;c".
  /// </summary>
  private string EscapeXml(string text) {
    CharBuilder result = new CharBuilder();
    for (int i = 0; i < text.Length; i++) {
      char c = text[i];
      switch (c) {
      case '<':
        result.Append("&lt;");
        continue;
      case '>':
        result.Append("&gt;");
        continue;
      case '\'':
        result.Append("&apos;");
        continue;
      case '"':
        result.Append("&quot;");
        continue;
      case '&':
        result.Append("&amp;");
        continue;
      }
      result.Append(c);
    }
    return result.ToText();
  }

  private static void AppendText(CharBuilder builder, string text) {
    if (builder != null) {
      builder.Append(text);
    }
  }

  private static void AppendChar(CharBuilder builder, char c) {
    if (builder != null) {
      builder.Append(c);
    }
  }

  /// <summary>
  /// htmlParser callback for text. Placeholders from ResolveEntity give the literal character in
  /// plainText and the entity back in htmlText. Outside PRE, each run of whitespace becomes one
  /// space in plainText while htmlText keeps it all. Example: "a \n b" gives plain "a b". A
  /// non-breaking space counts as a space, so a space that follows it is dropped.
  /// </summary>
  public void WriteText(string text) {
    bool lastWasSpace = false;
    if (lastText.Length > 0) {
      char last = lastText[lastText.Length - 1];
      if (last == ' ' || last == '\n') {
        lastWasSpace = true;
      }
    }
    for (int i = 0; i < text.Length; i++) {
      char c = text[i];
      switch (c) {
      case '\u0001':
        AppendChar(plainText, '<');
        lastWasSpace = false;
        AppendText(htmlText, "&lt;");
        break;
      case '\u0002':
        AppendChar(plainText, '>');
        lastWasSpace = false;
        AppendText(htmlText, "&gt;");
        break;
      case '\u0003':
        AppendChar(plainText, '&');
        lastWasSpace = false;
        AppendText(htmlText, "&amp;");
        break;
      case '\u0004':
        AppendChar(plainText, ' ');
        lastWasSpace = true;
        AppendText(htmlText, "&nbsp;");
        break;
      case '\u0005':
        AppendChar(plainText, '"');
        lastWasSpace = false;
        AppendText(htmlText, "&quot;");
        break;
      case '\t':
      case '\n':
      case '\r':
      case ' ':
        AppendChar(htmlText, c);
        if (inPreformatted) {
          AppendChar(plainText, c);
        }
        else {
          if (lastWasSpace) {
            // This break leaves only the switch, so a repeated whitespace character adds nothing
            // to plainText.
            break;
          }
          AppendChar(plainText, ' ');
        }
        lastWasSpace = true;
        break;
      default:
        AppendChar(plainText, c);
        lastWasSpace = false;
        AppendChar(htmlText, c);
        break;
      }
    }
  }

  public void OnXmlDeclaration(string name, string value) {
  }

  public void OnDocumentEnd(string text) {
  }

  /// <summary>
  /// Raw markup goes only into htmlText. plainText gets a separating space when lastText ends in a
  /// character other than a space or a newline.
  /// </summary>
  public void WriteRaw(string text) {
    if (lastText.Length > 0) {
      char last = lastText[lastText.Length - 1];
      if (last != ' ' && last != '\n') {
        AppendChar(plainText, ' ');
      }
    }
    AppendText(htmlText, text);
  }

  /// <summary>
  /// Maps five entities to control-character placeholders, so WriteText and WriteStartElement can
  /// tell escaped characters from literal ones. Any other entity leaves value unchanged.
  /// </summary>
  public void ResolveEntity(string entity, string[] value) {
    if (StringUtil2.EqualsIgnoreCase(entity, "lt")) {
      value[0] = "\u0001";
      return;
    }
    if (StringUtil2.EqualsIgnoreCase(entity, "gt")) {
      value[0] = "\u0002";
      return;
    }
    if (StringUtil2.EqualsIgnoreCase(entity, "amp")) {
      value[0] = "\u0003";
      return;
    }
    if (StringUtil2.EqualsIgnoreCase(entity, "nbsp")) {
      value[0] = "\u0004";
      return;
    }
    if (StringUtil2.EqualsIgnoreCase(entity, "quot")) {
      value[0] = "\u0005";
      return;
    }
  }

  /// <summary>
  /// Rebuilds the start tag in htmlText, turning placeholders back into entities and writing an
  /// attribute without a value as a bare name. A value is wrapped in single quotes when IndexOf
  /// finds '"' after its first character. In plainText, P adds a blank line, block and list tags
  /// add a line break, and cells and list items add a two-space indent; LI, DT and DD get both.
  /// </summary>
  public void WriteStartElement(string ns, string localName, string qualifiedName, bool isEmpty) {
    AppendText(htmlText, "<" + qualifiedName);
    if (StringUtil2.EqualsIgnoreCase(qualifiedName, "PRE")) {
      inPreformatted = true;
    }
    for (int i = 0; i < htmlParser.attributes.Count; i++) {
      AttributeEntry2 attribute = (AttributeEntry2)htmlParser.attributes[i];
      string name = attribute.GetName();
      string value = attribute.GetValue();
      AppendText(htmlText, " " + name);
      if (value.Length > 0) {
        char quote = value.IndexOf("\"", StringComparison.Ordinal) > 0 ? '\'' : '"';
        AppendText(htmlText, "=" + quote);
        char[] chars = value.ToCharArray();
        for (int j = 0; j < chars.Length; j++) {
          switch (chars[j]) {
          case '\u0001':
            AppendText(htmlText, "&lt;");
            break;
          case '\u0002':
            AppendText(htmlText, "&gt;");
            break;
          case '\u0003':
            AppendText(htmlText, "&amp;");
            break;
          case '\u0004':
            AppendText(htmlText, "&nbsp;");
            break;
          case '\u0005':
            AppendText(htmlText, "&quot;");
            break;
          default:
            AppendChar(htmlText, chars[j]);
            break;
          }
        }
        AppendChar(htmlText, quote);
      }
    }
    AppendText(htmlText, ">");
    if (StringUtil2.EqualsIgnoreCase(qualifiedName, "P")) {
      AppendText(plainText, "\r\n\r\n");
    }
    else if (StringUtil2.EqualsIgnoreCase(qualifiedName, "BR") || StringUtil2.EqualsIgnoreCase(qualifiedName, "LI") || StringUtil2.EqualsIgnoreCase(qualifiedName, "DT") || StringUtil2.EqualsIgnoreCase(qualifiedName, "DD") || StringUtil2.EqualsIgnoreCase(qualifiedName, "UL") || StringUtil2.EqualsIgnoreCase(qualifiedName, "H1") || StringUtil2.EqualsIgnoreCase(qualifiedName, "H2") || StringUtil2.EqualsIgnoreCase(qualifiedName, "H3") || StringUtil2.EqualsIgnoreCase(qualifiedName, "H4") || StringUtil2.EqualsIgnoreCase(qualifiedName, "H5") || StringUtil2.EqualsIgnoreCase(qualifiedName, "H6") || StringUtil2.EqualsIgnoreCase(qualifiedName, "H7") || StringUtil2.EqualsIgnoreCase(qualifiedName, "H8") || StringUtil2.EqualsIgnoreCase(qualifiedName, "H9") || StringUtil2.EqualsIgnoreCase(qualifiedName, "DIV") || StringUtil2.EqualsIgnoreCase(qualifiedName, "OL") || StringUtil2.EqualsIgnoreCase(qualifiedName, "TR")) {
      AppendText(plainText, "\r\n");
    }
    if (StringUtil2.EqualsIgnoreCase(qualifiedName, "TD") || StringUtil2.EqualsIgnoreCase(qualifiedName, "TH") || StringUtil2.EqualsIgnoreCase(qualifiedName, "LI") || StringUtil2.EqualsIgnoreCase(qualifiedName, "DT") || StringUtil2.EqualsIgnoreCase(qualifiedName, "DD")) {
      AppendText(plainText, "  ");
    }
  }

  /// <summary>
  /// Closing PRE turns whitespace collapsing back on. The end tag goes only into htmlText.
  /// </summary>
  public void WriteEndElement(string ns, string localName, string qualifiedName, bool isEmpty) {
    if (StringUtil2.EqualsIgnoreCase(qualifiedName, "PRE")) {
      inPreformatted = false;
    }
    AppendText(htmlText, "</" + qualifiedName + ">");
  }

  /// <summary>
  /// This and the next three callbacks copy processing instructions, comments, marked sections and
  /// declarations into htmlText only; plainText gets nothing from them.
  /// </summary>
  public void WriteProcessingInstruction(string text) {
    AppendText(htmlText, "<?" + text + ">");
  }

  public void WriteComment(string text) {
    AppendText(htmlText, "<!--" + text + "-->");
  }

  public void WriteEvdeFen(string name, string text) {
    AppendText(htmlText, "<![ " + name + " [" + text + "]]>");
  }

  public void WriteDeclaration(string text) {
    AppendText(htmlText, "<!" + text + ">");
  }

  private static string StreamEnd = "</stream:stream>";
  /// <summary>
  /// Shared empty lists that make SendAndWait wait for an iq result matching lastIqId.
  /// </summary>
  private static string[] NoElements = new string[0];
  /// <summary>
  /// Each reply list here is parallel to its namespace list: the element at index i must arrive in
  /// the namespace at index i.
  /// </summary>
  private static string[] SaslDigestReplies = new string[] { "success", "challenge", "failure" };
  private static string[] SaslDigestReplyNamespaces = new string[] { "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl" };
  private static string[] SaslResults = new string[] { "success", "failure" };
  private static string[] SaslResultNamespaces = new string[] { "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl" };
  private static string[] NtlmReplies = new string[] { "success", "challenge", "failure" };
  private static string[] NtlmReplyNamespaces = new string[] { "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl" };
  private static string[] GssapiReplies = new string[] { "success", "challenge", "failure" };
  private static string[] GssapiReplyNamespaces = new string[] { "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl" };
  /// <summary>
  /// SendAndWait compares these two arrays by reference, not by content.
  /// </summary>
  private static string[] StreamErrorElements = new string[] { "stream:error" };
  private static string[] StreamNamespaces = new string[] { "http://etherx.jabber.org/streams" };
  private static string[] CramReplies = new string[] { "success", "challenge", "failure" };
  private static string[] CramReplyNamespaces = new string[] { "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl", "urn:ietf:params:xml:ns:xmpp-sasl" };
  /// <summary>
  /// Indexed by presence status: 0 offline, 1 chat, 2 away, 3 xa, 4 dnd. PresenceText on the next
  /// line gives the default text for the same index.
  /// </summary>
  private static string[] PresenceShow = new string[] { "offline", "chat", "away", "xa", "dnd" };
  private static string[] PresenceText = new string[] { "Offline.", "Available for Chat.", "Away.", "Extended Away.", "Do Not Disturb." };
  /// <summary>
  /// Canonical method names. Their order is the default preference that Authenticate follows.
  /// </summary>
  private static string[] AllAuthMethods = new string[] { "SASL/DIGEST-MD5", "AuthIQ/Digest", "SASL/PLAIN", "AuthIQ/Plaintext", "SASL/NTLM", "SASL/GSSAPI", "SASL/X-FACEBOOK-PLATFORM", "SASL/X-MESSENGER-OAUTH2", "SASL/EXTERNAL", "SASL/CRAM-MD5" };
  /// <summary>
  /// RosterItem.Subscription holds an index into this list; UpdateRosterItem treats 4, "remove", as
  /// a deletion.
  /// </summary>
  internal static string[] rosterSubscriptionTypes = new string[] { "none", "to", "from", "both", "remove" };
  /// <summary>
  /// Index 4, "error", is the value HandleMessage uses to report errors and filter them with
  /// FireAsMessage.
  /// </summary>
  private static string[] MessageTypes = new string[] { "normal", "chat", "groupchat", "headline", "error" };
}
}
