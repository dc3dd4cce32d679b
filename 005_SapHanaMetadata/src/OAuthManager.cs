/*
 * Manages OAuth access tokens for a data connection. It decides whether OAuth applies, reads
 * persisted tokens from a store, chooses whether to reuse, refresh or request a token, and writes
 * the result back, optionally encrypted. Authenticate is the central path: it reads the store,
 * derives a TokenAction from the token's expiry and timestamp, and, under the store lock, calls
 * ObtainToken, which reaches the server through SendOAuthRequest. Values move between plain
 * connection settings and their "_persist_" counterparts through CopyTokens, driven by the
 * PersistedSettings map. A static TokenLock serialises token work across instances, and the
 * Refreshing flag makes nested IsOAuthEnabled calls return false.
 */
namespace SapHana.Metadata {
  using System;
  using System.Collections;
  using EvdeFen.Sql;

  /// OAuth implementation for ADO.NET API.
  ///
  /// The 'OAuth' class provides methods for connecting to an OAuth service (that
  /// supports the OAuth 2.0 auth specification.
  ///
  /// To obtain access tokens you must provide values for the
  /// OAuthClientId and OAuthClientSecret connection properties that you obtain
  /// from registering your application with the OAuth authentication server.
  ///
  /// Common properties include:
  /// * InitiateOAuth
  /// * OAuthSettingsLocation
  /// * OAuthAccessToken
  /// * OAuthRefreshToken
  /// * OAuthExpiresIn
  /// * OAuthTokenTimestamp
  /// * OAuthVerifier
  /// * OAuthClientID
  /// * OAuthClientSecret
  internal partial class OAuthManager : OAuthBase {
    /// <summary>
    /// Resolved in the constructor from either a DataConnection or a ConnectionWrapper; settings,
    /// the token store and logging are all reached through it.
    /// </summary>
    protected internal DataConnection Connection;
    /// <summary>
    /// Created on first use by GetProtocolHandler and reused afterwards.
    /// </summary>
    private ProtocolHandler protocolHandler;
    /// <summary>
    /// Extra scheme names read from the connection options; IsOAuthScheme checks them after the
    /// built-in list, and null means there are none.
    /// </summary>
    private string[] customSchemes;
    /// <summary>
    /// True only while IsOAuthEnabled is running; a nested call during that time returns false.
    /// </summary>
    protected internal bool Refreshing;
    /// <summary>
    /// Set by RequestRefresh. While it is set, GetTokenAction reports Missing, so the next
    /// Authenticate fetches a token even if the current one is still valid.
    /// </summary>
    protected internal bool RefreshRequested;
    /// <summary>
    /// Starts at 1. In Authenticate, the values 2, 3 and 4 drop the client secret requirement, and
    /// 2 also removes the auto-scheme JWT certificate case from hasJWTGrant.
    /// </summary>
    private int authFlow;
    /// <summary>
    /// Maps each "_persist_" key to its plain setting name, and so defines which settings are
    /// saved, cleared, loaded and copied from responses.
    /// </summary>
    protected internal KeyValueMap<string, string> PersistedSettings;

    #region constructor

    /// Constructs a OAuthConnection object using the specified owner.
    public OAuthManager(EvdeFen.Sql.IDataConnection connection) {
      if(connection is DataConnection) {
        Connection = (DataConnection)connection;
      }
      else if(connection is ConnectionWrapper) {
        Connection = ((ConnectionWrapper)connection).To();
      }
      this.authFlow = 1;
      PersistedSettings = new KeyValueMap<string, string>();
      // Must run before any token work, because CopyTokens, BuildSettingsText and WriteTokenLocked
      // all iterate this map.
      InitPersistedSettings(PersistedSettings);
      // When true, WriteToken encrypts even without an OAuthEncryptKey, and NeedsReencryption
      // expects the stored file to use the PASSWORD algorithm.
      this.EncryptSettings = Connection.jT("EncryptOAuthSettings", true);
      this.throwsTokenStoreException = Connection.jT("ThrowsTokenStoreException", Connection.Dq(DbOptions.ThrowsTokenStoreException));
      this.customSchemes = Connection.jf(DbOptions.CustomizedOAuthSchemes, null);
    }

    /// <summary>
    /// The expires-in and timestamp pairs are always registered. Further "_persist_" entries come
    /// from rows of the "ado" connector whose field 13 passes the "true" test.
    /// </summary>
    private static void InitPersistedSettings(KeyValueMap<string, string> settings) {
      settings.v("_persist_oauthexpiresin", "oauthexpiresin");
      settings.v("_persist_oauthtokentimestamp", "oauthtokentimestamp");
      Connector connector = ProviderSettings.GetConnector("ado");
      while (connector.C()) {
        string name = StringUtil.aYg(connector.H(0));
        if (StringUtil.SD(connector.H(13), "true")) {
          settings.v("_persist_" + name, name);
        }
      }
    }

    /// <summary>
    /// ReadToken and WriteToken rethrow a store failure as a CredentialsException only when this
    /// and throwsTokenStoreException are both true; otherwise they only log a warning.
    /// </summary>
    private bool throwOnStoreError = true;
    private bool throwsTokenStoreException = true;
    protected internal bool EncryptSettings = true;

    #endregion
    #region interface methods

    /// <summary>
    /// Does nothing unless OAuth is enabled. RefreshAccessToken then goes through Authenticate,
    /// which checks IsOAuthEnabled again.
    /// </summary>
    public void Refresh() {
      if(IsOAuthEnabled()) {
        RefreshAccessToken();
      }
    }

    /// <summary>
    /// Blanks every persisted setting and then forces a write, so the store keeps no usable token.
    /// Locks are taken in the same order as in Authenticate: first TokenLock, then the store's
    /// "oauth" lock.
    /// </summary>
    public void WriteTokenLocked() {
      // need to lock to prevent multiple delete operations against the token
      lock(TokenLock) {
        OAuthStore store = Connection.y();
        if(store == null || !store.aYd("oauth")) {
          return;
        }
        // The connection's timeout value is multiplied by 1000 before it is passed to the store
        // lock; for example, 30 becomes 30000.
        int timeout = Connection.im() * 1000;
        try {
          long start = Clock.aSa();
          store.kr("oauth", timeout);
          long end = Clock.aSa();
          Connection.aY(4, LogCategory.N, "acquireLock operation took {0} ms", new object[]{end - start});
          //clear tokens
          KeyEnumerator em = PersistedSettings.K();
          while(em.aSY()) {
            string name = (string)em.aSa();
            Connection.A(name, "");
          }
          //force tokens to be deleted
          WriteToken(store, true);
        }
        finally {
          // Runs in finally, so the store lock is released even when clearing or writing throws.
          long releaseStart = Clock.aSa();
          store.aYV("oauth");
          long releaseEnd = Clock.aSa();
          Connection.aY(4, LogCategory.N, "releaseLock operation took {0} ms", new object[]{releaseEnd - releaseStart});
        }
      }
    }

    /// <summary>
    /// Returns true only when UseOAuth is "*" or "Always" and the InitiateOAuth mode is not 0. For
    /// "*", the protocol handler must also find GetOAuthAccessToken.rsb; for example, "*" with
    /// GETANDREFRESH but no such script gives false.
    /// </summary>
    protected internal bool IsOAuthEnabled() {
      if(Refreshing) {
        return false;
      }
      try {
        Refreshing = true;
        String useOAuth = Connection.Dy(DbOptions.UseOAuth);
        if (!"*".Equals(useOAuth) && !"Always".Equals(useOAuth)) {
          return false;
        }
        int initiateMode = GetInitiateMode();
        bool throwEx = false;
        if (initiateMode == 0) {
          throwEx = false;
        }
        else {
          throwEx = true;
        }
        if (throwEx && !"Always".Equals(useOAuth)) {
          if (GetProtocolHandler().aYa("GetOAuthAccessToken.rsb") == null) {
            throwEx = false;
          }
        }
        return throwEx;
      }
      finally {
        // Reset in finally, so an exception cannot leave every later call returning false.
        Refreshing = false;
      }
    }

    /// <summary>
    /// Returns null when there is no store, no "oauth" entry, or no text. Otherwise it parses the
    /// text, copies every pair into the connection settings as a side effect, and leaves the
    /// detected algorithm in source[0].
    /// </summary>
    private KeyValueMap<string, string> ReadToken(string[] source, OAuthStore store) {
      // if no filestore, just return
      if(store == null || !store.aYd("oauth")) {
        return null;
      }

      string text = null;
      try {
        long start = Clock.aSa();
        text = store.aYE("oauth");
        long end = Clock.aSa();
        Connection.aY(4, LogCategory.N, "readToken operation took {0} ms", new object[]{end - start});
      }
      catch(Exception ex) {
        Connection.aY(2, LogCategory.N, "Warning: An error was encountered when reading the OAuthSettings: [{0}]. Please try running the application as Administrator or setting 'OAuthSettingsLocation' to an accessible location on disk.", new object[]{StringUtil.aMI(ex)});
        if (throwOnStoreError && throwsTokenStoreException) {
          throw ErrorFactory.G("CredentialsException", "An error was encountered when reading the OAuthSettings: [{0}]. Please try running the application as Administrator or setting 'OAuthSettingsLocation' to an accessible location on disk.", ex, new object[]{StringUtil.aMI(ex)});
        }
      }

      // check for encrypted form
      if (!StringUtil.aYV(text)) {
        // The decrypted pairs overwrite connection settings directly, including the "_persist_"
        // names that the token getters prefer.
        string encryptKey = this.GetSetting("OAuthEncryptKey");
        KeyValueMap<string, string> ret = OAuthManager.ParseSettings(text, encryptKey, source);
        KeyEnumerator em = ret.K();
        while (em.aSY()) {
          string query = (string)em.aSa();
          Connection.A(query, ret.i(query));
        }
        return ret;
      }
      return null;
    }

    private void WriteToken(OAuthStore store, bool bForceWrite) {
      if(store == null) {
        return;
      }
      // With encryption on but no key, CreateEncryptor ignores the requested algorithm and returns
      // a PASSWORD encryptor.
      string encryptKey = this.GetSetting("OAuthEncryptKey");
      Encryptor ovhAlgorithm = null;
      // create the file in an encrypted format
      if (EncryptSettings || !StringUtil.aYV(encryptKey)) {
        ovhAlgorithm = OAuthManager.CreateEncryptor("AES256PKNEW", encryptKey);
      }

      string settingsText = this.BuildSettingsText();
      if(ovhAlgorithm != null) {
        try {
          // Written as "encrypted:", the encryptor's aYh() value, a colon, and the ciphertext,
          // which is the shape ParseSettings matches against EncryptionPrefixes.
          settingsText = "encrypted:" + ovhAlgorithm.aYh() + ":" + ovhAlgorithm.ajg(settingsText);
        }
        finally {
          // Called in finally, so it runs even when encryption throws.
          ovhAlgorithm.aYZ();
        }
      }

      try {
        // Write out the oauthsettings file if we explicitly do so, or if the text above isn't zero length.
        if(settingsText.Length > 0 || bForceWrite) {
          long start = Clock.aSa();
          store.kU("oauth", settingsText);
          long end = Clock.aSa();
          Connection.aY(4, LogCategory.N, "writeToken operation took {0} ms", new object[]{end - start});
        }
      }
      catch(Exception ex) {
        Connection.aY(2, LogCategory.N, "Warning: An error was encountered when writing the OAuthSettings to disk: [{0}]. Please try running the application as Administrator or setting 'OAuthSettingsLocation' to an accessible location on disk.", new object[]{StringUtil.aMI(ex)});
        if (throwOnStoreError && throwsTokenStoreException) {
          throw ErrorFactory.G("CredentialsException", "An error was encountered when writing the OAuthSettings to disk: [{0}]. Please try running the application as Administrator or setting 'OAuthSettingsLocation' to an accessible location on disk.", ex, new object[]{StringUtil.aMI(ex)});
        }
      }
    }

    /// <summary>
    /// a is the stored text, b the user key, and c a one-slot array that receives the algorithm
    /// name of the matched prefix. After any decryption, the text is split into key=value lines.
    /// </summary>
    public static KeyValueMap<string, string> ParseSettings(String a, String b, string[] c) {
      Encryptor ovhAlgorithm = null;
      // see if it's encrypted
      for (int i = 0; i < OAuthManager.EncryptionPrefixes.Length; i += 2) {
        if (a.StartsWith(OAuthManager.EncryptionPrefixes[i])) {
          c[0] = OAuthManager.EncryptionPrefixes[i + 1];
          // Files marked PASSWORD are always decrypted without the user key.
          if (c[0].Equals("PASSWORD")) {
            ovhAlgorithm = OAuthManager.CreateEncryptor(OAuthManager.EncryptionPrefixes[i + 1], null);
          }
          else {
            ovhAlgorithm = OAuthManager.CreateEncryptor(OAuthManager.EncryptionPrefixes[i + 1], b);
          }
          break;
        }
      }
      if(ovhAlgorithm != null) {
        //Check that the given algorithm matches as well as the encryption key
        if (!c[0].Equals("PASSWORD") && ovhAlgorithm.aYh().Equals("PASSWORD")) {
          throw ErrorFactory.i("CredentialsException", "Can\'t decrypt the OAuthSettings file correctly, please specify the valid encryption key.", new object[0]);
        }

        try {
          // check format
          String cipher = a.Substring("encrypted:".Length);
          // "encrypted:AES256PKNEW:XYZ" first becomes "AES256PKNEW:XYZ"; if the part before the
          // colon matches the encryptor, only "XYZ" is decrypted.
          int num = cipher.IndexOf(":");
          if (num > -1 && StringUtil2.q(cipher.Substring(0, num), ovhAlgorithm.aYh())) { // We have the algorithm in the settings file.
            cipher = cipher.Substring(num + 1);
          }
          a = ovhAlgorithm.ajU(cipher);

          // verify decrypt
          if (!IsValidSettingsText(a)) {
            // A wrong key can produce garbage without failing, so the plaintext is also checked by
            // IsValidSettingsText.
            throw ErrorFactory.i("CredentialsException", "Can\'t decrypt the OAuthSettings file correctly, please specify the valid encryption key.", new object[0]);
          }
        }
        finally {
          ovhAlgorithm.aYZ();
        }
      }
      else if (StringUtil.PB(a, "encrypted:", true)) {
        // The text is marked encrypted but matches no known prefix, so it cannot be read.
        throw ErrorFactory.i("CredentialsException", "Can\'t decrypt the OAuthSettings file correctly, please specify the valid encryption key.", new object[0]);
      }

      // We've now decrypted the backup file, so split the file out.
      KeyValueMap<string, string> settings = new KeyValueMap<string, string>();
      int lineStart = 0;
      int lineEnd = 0;
      // Lines end at whichever of CR or LF comes first. For "a=1\r\nb=2" the loop reads "a=1",
      // then an empty line between CR and LF that has no "=" and is skipped, then "b=2", and stops
      // once lineStart reaches the length.
      while (true) {
        // search for either, as file may have been modified by user
        int crIndex = a.IndexOf('\r', lineStart);
        int lfIndex = a.IndexOf('\n', lineStart);
        if (crIndex == -1) {
          lineEnd = lfIndex;
        }
        else if (lfIndex == -1) {
          lineEnd = crIndex;
        }
        else {
          lineEnd = Math.Min(crIndex, lfIndex);
        }

        if (lineEnd == -1) {
          if (lineStart >= a.Length) {
            break;
          }
          lineEnd = a.Length;
        }

        String text = a.Substring(lineStart, lineEnd - lineStart).Trim();
        // The split happens at the first "=", so a value may itself contain "=".
        int equalsIndex = text.IndexOf("=");

        if (equalsIndex != -1) {
          String key = text.Substring(0, equalsIndex);
          String value = text.Substring(equalsIndex + 1);
          settings.v(key, value);
        }
        // Capped at the text length, so IndexOf never gets a start past the end and the loop exits
        // through the lineEnd == -1 check.
        lineStart = Math.Min(lineEnd + 1, a.Length);
      }

      return settings;

    }

    /// <summary>
    /// Checks whether decrypted settings text is usable: text that holds
    /// non-ASCII characters must contain persisted setting names.
    /// </summary>
    public static bool IsValidSettingsText(string src) {
      // Empty text passes.
      if (StringUtil.aYV(src)) {
        return true;
      }

      bool hasMulti = false;
      for (int i = 0; i < src.Length; i++) {
        // Text with any character at 128 or above counts as valid only if it contains "_persist_".
        // ASCII-only text always passes.
        if (src[i] >= 128) {
          hasMulti = true;
          break;
        }
      }

      if (hasMulti) {
        if (src.IndexOf("_persist_") > -1) {
          return true;
        }
        return false;
      }
      else {
        return true;
      }
    }

    /// <summary>
    /// Writes one "name=value" line per persisted key whose value is not empty, ending each line
    /// with Environment.NewLine; ParseSettings accepts either CR or LF endings.
    /// </summary>
    private String BuildSettingsText() {
      TextBuilder stringBuilder = new TextBuilder();
      String newLine = Environment.NewLine;

      KeyEnumerator en = PersistedSettings.K();
      while (en.aSY()) {
        string name = (string)en.aSa();
        if (!StringUtil.aYV(this.GetSetting(name))) {
          stringBuilder.acM(name).acM("=").acM(this.GetSetting(name)).acM(newLine);
        }
      }

      return stringBuilder.ToString();
    }

    public void RefreshAccessToken() {
      Authenticate(RequestKind.PrecheckAuth);
    }

    /// <summary>
    /// TriggerAuth requests and connections without OAuth return at once. After the scheme checks,
    /// everything runs under TokenLock: read the store, check client credentials, derive the token
    /// action, then, if needed, re-check and obtain under the store lock, and finally load the
    /// persisted values into settings.
    /// </summary>
    public void Authenticate(RequestKind kind) {
      if (kind == RequestKind.TriggerAuth) {
        return;
      }

      // see if we'll do oauth at all
      if(!IsOAuthEnabled()) {
        return;
      }

      String scheme = this.Connection.GetConnectionProperty("authscheme");
      // An empty authscheme is treated as "auto".
      if (StringUtil.aYV(scheme)) {
        scheme = "auto";
      }

      if (!IsOAuthScheme(scheme)) {
        // A non-OAuth scheme continues only when it is "auto". There, XAuth values end the method
        // unless EnforceOAuth is set, and EnforceOAuth blanks user and password.
        if (StringUtil.SD(scheme, "auto")) {
          bool enforceOAuth = StringUtil.St(this.GetSetting("EnforceOAuth"), false);
          if (!enforceOAuth && this.HasXAuthValues()) {
            return;
          }
          if (enforceOAuth) {
            this.Connection.SetConnectionProperty("user", "");
            this.Connection.SetConnectionProperty("password", "");
          }
        }
        else {
          return;
        }
      }

      lock(OAuthManager.TokenLock) {
        OAuthStore store = this.Connection.y();

        // read the saved tokens
        string[] algorithm = new string[1];
        // algorithm[0] receives the stored file's algorithm for the later NeedsReencryption
        // checks.
        KeyValueMap<string, string> tokens = this.ReadToken(algorithm, store);

        int initiateMode = this.GetInitiateMode();
        // Mode 0 stops here, after ReadToken has already copied the stored pairs into settings.
        if(initiateMode == 0) {
          return;
        }

        string clientId = this.GetSetting("oauthclientid");
        string clientSecret = this.GetSetting("oauthclientsecret");
        // && binds tighter than ||, so the cert and authFlow conditions only qualify the
        // auto-scheme term. A password or client grant type, or a server-side OAuth connection, is
        // enough on its own.
        bool hasJWTGrant = StringUtil.Sm(OAuthManager.PasswordGrantTypes, this.GetSetting("oauthgranttype")) || StringUtil.Sm(OAuthManager.PasswordGrantTypes, (string)this.Connection.GetDbOption(DbOptions.OAuthGrantType)) || OAuthManager.IsOAuthConnection(this.Connection) || StringUtil.SD("auto", this.GetSetting("authscheme")) && !StringUtil.aYV(this.GetSetting("oauthjwtcert")) && this.authFlow != 2;

        bool hasEmbeddedOAuthToken = this.Connection.Dq(DbOptions.HasEmbeddedOAuthToken);
        bool preferAuthCode = StringUtil.St(this.GetSetting("PreferPersistedTokens"), false);

        OAuthManager.SettingsTokenSource settingsSource = new OAuthManager.SettingsTokenSource(this);
        // In REFRESH mode, with the store empty or absent, tokens supplied as plain settings are
        // first copied to their "_persist_" names and so become the starting tokens.
        bool copySettings = (tokens == null || tokens.G() == 0) && initiateMode == 2;
        // Flows 2 to 4 need only a client id, while other flows need both id and secret. An
        // embedded token or a JWT grant exempts either case, and XAuth properties with the auto
        // scheme return quietly instead of throwing.
        if (this.authFlow == 2 || this.authFlow == 3 || this.authFlow == 4) {
          if (clientId.Length <= 0 && !hasEmbeddedOAuthToken && !hasJWTGrant) {
            if (this.HasXAuthProperties() && StringUtil.SD(scheme, "auto"))
              return;
            throw ErrorFactory.i("CredentialsException", "\'OAuthClientId\' and \'OAuthClientSecret\' are needed to initiate OAuth.", new object[0]);
          }
        }
        else if (clientId.Length <= 0 || clientSecret.Length <= 0) {
          if (!hasEmbeddedOAuthToken && !hasJWTGrant) {
            if (this.HasXAuthProperties() && StringUtil.SD(scheme, "auto"))
              return;

            throw ErrorFactory.i("CredentialsException", "\'OAuthClientId\' and \'OAuthClientSecret\' are needed to initiate OAuth.", new object[0]);
          }
        }
        if(copySettings) {
          this.CopyTokens(settingsSource, OAuthManager.TokenDirection.Save);
        }
        OAuthManager.TokenAction action = this.GetTokenAction();
        // Proceeds when the token is not valid, when settings are being seeded, or when the stored
        // encryption differs from what the current settings ask for.
        if (action != OAuthManager.TokenAction.Valid || copySettings || this.NeedsReencryption(algorithm)) {
          // Without an "oauth" entry there is nothing to lock, so the token is obtained directly.
          if(store == null || !store.aYd("oauth")) {
            if (preferAuthCode) {
              this.CopyTokens(settingsSource, OAuthManager.TokenDirection.Load);
            }
            this.ObtainToken(action, hasJWTGrant, false, store);
            RefreshRequested = false;
            // Load copies the "_persist_" values back into the plain settings the connection uses.
            this.CopyTokens(settingsSource, OAuthManager.TokenDirection.Load);
            return;
          }
          else {
            // lock it, so we don't get stale token
            int iTimeout = this.Connection.im() * 1000;
            long start = Clock.aSa();
            store.kr("oauth", iTimeout);
            long end = Clock.aSa();
            this.Connection.aY(4, LogCategory.N, "acquireLock operation took {0} ms", new object[]{end - start});

            try {
              // Reading again once the lock is held picks up tokens written by another lock holder
              // during the wait, and the GetTokenAction call below judges those.
              tokens = this.ReadToken(algorithm, store);

              copySettings = (tokens == null || tokens.G() == 0) && initiateMode == 2;
              if(copySettings) {
                this.CopyTokens(settingsSource, OAuthManager.TokenDirection.Save);
              }
              // A valid token with the wrong encryption is just rewritten under the current
              // settings, with no server call.
              if(action == OAuthManager.TokenAction.Valid && this.NeedsReencryption(algorithm)) {
                copySettings = false;
                this.WriteToken(store, false);
              }
              else {
                action = this.GetTokenAction();
                if(action != OAuthManager.TokenAction.Valid) {
                  if(preferAuthCode) {
                    this.CopyTokens(settingsSource, OAuthManager.TokenDirection.Load);
                  }
                  copySettings = false;
                  this.ObtainToken(action, hasJWTGrant, true, store);
                }
              }
              // With a valid action, ObtainToken makes no request and only writes the seeded
              // tokens to the store.
              if(copySettings) {
                this.ObtainToken(action, hasJWTGrant, false, store);
              }
            }
            finally {
              long releaseStart = Clock.aSa();
              store.aYV("oauth");
              long releaseEnd = Clock.aSa();
              this.Connection.aY(4, LogCategory.N, "releaseLock operation took {0} ms", new object[]{releaseEnd - releaseStart});
            }
          }
        }

        if (RefreshRequested) {
          RefreshRequested = false;
        }
        // Reached on every path that did not return earlier, so the plain settings end up matching
        // the persisted values.
        this.CopyTokens(settingsSource, OAuthManager.TokenDirection.Load);
      }

    }

    /// <summary>
    /// Loops on StringUtil.K with LeaseWaitLock and 50 until OAuthTokenLeaseTime has passed, in the
    /// same clock units the log messages report as milliseconds. The default is 2000; a value of 0
    /// or less skips the wait.
    /// </summary>
    private void WaitForLease() {
      int leaseTime = StringUtil.Se(this.GetSetting("OAuthTokenLeaseTime"), 2000);
      if(leaseTime <= 0) {
        return;
      }

      long start = Clock.aSa();
      while (Clock.aSa() - start < leaseTime) {
        StringUtil.K(LeaseWaitLock, 50, true);
      }
    }

    /// <summary>
    /// Missing or Unknown tokens with a refresh token are refreshed. A Missing token without one
    /// gets a new token if login is allowed. Expired or ExpiringSoon tokens get a JWT request, a
    /// refresh or, in mode 1, a new token. Unknown without a refresh token returns without writing,
    /// and every other case, Valid included, ends in WriteToken.
    /// </summary>
    private void ObtainToken(OAuthManager.TokenAction action, bool jwtGrant, bool locked, OAuthStore store) {
      int initiateMode = this.GetInitiateMode();
      string refreshToken = this.GetRefreshToken();
      // Mode 1 may always log in; REFRESH mode may only when an OAuthVerifier is set.
      bool canLogin = initiateMode == 1 || (initiateMode == 2 && !StringUtil.aYV(this.GetSetting("OAuthVerifier")));
      if ((action == OAuthManager.TokenAction.Missing || action == OAuthManager.TokenAction.Unknown) && refreshToken.Length > 0) {
        if (locked && action == OAuthManager.TokenAction.Unknown) {
          this.WaitForLease();
        }
        this.TryRefresh(initiateMode);
      }
      else if (action == OAuthManager.TokenAction.Missing && canLogin) {
        this.RequestNewToken(jwtGrant);
      }
      else if (action == OAuthManager.TokenAction.Expired || action == OAuthManager.TokenAction.ExpiringSoon) {
        // Only ExpiringSoon under the store lock waits for the lease; expired tokens are replaced
        // at once.
        bool wait = locked && action == OAuthManager.TokenAction.ExpiringSoon;
        if(jwtGrant) {
          if (wait) {
            this.WaitForLease();
          }
          this.RequestNewToken(true);
        }
        else if (refreshToken.Length > 0) {
          if (wait) {
            this.WaitForLease();
          }
          this.TryRefresh(initiateMode);
        }
        else if (initiateMode == 1) {
          if (wait) {
            this.WaitForLease();
          }
          this.RequestNewToken(false);
        }
      }
      else if (action == OAuthManager.TokenAction.Unknown) {
        return;
      }
      this.WriteToken(store, false);
    }

    /// <summary>
    /// In mode 1 a failed refresh is reported through Connection.jo, logged, and followed by a
    /// request for a new token; in other modes the exception is rethrown.
    /// </summary>
    private void TryRefresh(int initiateMode) {
      try {
        this.RefreshStoredToken();
      }
      catch(Exception ex) {
        if(initiateMode == 1) {
          this.Connection.jo(ex, 1);
          this.Connection.aY(1, LogCategory.N, "Failed refreshing access token, attempting to get a new token.", new object[0]);
          this.RequestNewToken(false);
        }
        else {
          throw;
        }
      }
    }

    /// <summary>
    /// The persisted value wins, and the plain setting is used only when it is empty. GetSetting
    /// never returns null, so Length is always safe here.
    /// </summary>
    private string GetPersistedOrSetting(string name1, string name2) {
      string text = this.GetSetting(name1);
      if (text.Length <= 0) {
        text = this.GetSetting(name2);
      }
      return text;
    }

    private string GetAccessToken() {
      return this.GetPersistedOrSetting("_persist_oauthaccesstoken", "oauthaccesstoken");
    }

    private string GetExpiresIn() {
      return this.GetPersistedOrSetting("_persist_oauthexpiresin", "oauthexpiresin");
    }

    private string GetTokenTimestamp() {
      return this.GetPersistedOrSetting("_persist_oauthtokentimestamp", "oauthtokentimestamp");
    }

    private string GetRefreshToken() {
      return this.GetPersistedOrSetting("_persist_oauthrefreshtoken", "oauthrefreshtoken");
    }

    private string GetRefreshContext() {
      return this.GetPersistedOrSetting("_persist_oauthrefreshcontext", "oauthrefreshcontext");
    }

    /// <summary>
    /// Server-side OAuth connections always give 1, whatever the setting. Otherwise empty or OFF
    /// gives 0, GETANDREFRESH gives 1, REFRESH gives 2, any other text gives 1 when
    /// AuthModeChecker.G accepts it, and 0 otherwise.
    /// </summary>
    protected internal int GetInitiateMode() {
      string text = this.GetSetting("initiateoauth");
      if (OAuthManager.IsOAuthConnection(this.Connection)) {
        return 1;
      }
      if (StringUtil.aYV(text) || StringUtil2.q(text, "OFF")) {
        return 0;
      }
      if (StringUtil2.q(text, "GETANDREFRESH")) {
        return 1;
      }
      if(StringUtil2.q(text, "REFRESH")) {
        return 2;
      }
      if (AuthModeChecker.G(text)) {
        return 1;
      }
      return 0;
    }

    private string GetVerifier() {
      return this.GetSetting("oauthverifier");
    }

    /// <summary>
    /// Maps a missing property to "" so callers can test Length directly.
    /// </summary>
    protected internal string GetSetting(string name) {
      String text = this.Connection.GetConnectionProperty(name);
      if (text != null) {
        return text;
      }
      return "";
    }

    private bool HasXAuthProperties() {
      if (!StringUtil.aYV(this.Connection.Dy(DbOptions.XAuthProperties))) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Splits the XAuthProperties option on commas and returns true when any named setting is
    /// non-blank after trimming, unlike HasXAuthProperties, which only checks that the option
    /// itself is set.
    /// </summary>
    private bool HasXAuthValues() {
      string text = this.Connection.Dy(DbOptions.XAuthProperties);
      if(!StringUtil.aYV(text)) {
        string[] array = StringUtil.Pg(text, true, ',');
        for (int i = 0; i < array.Length; i++) {
          string key = array[i];
          if(this.GetSetting(key).Trim().Length > 0) {
            return true;
          }
        }
      }
      return false;
    }

    private void RequestNewToken(bool noPromptAllowed) {
      bool checkPrompt = this.Connection.jT("CheckPromptMode", true);
      String text = StringUtil.Sy(this.Connection.GetConnectionProperty("PromptMode"), "prompt");
      // A "noprompt" PromptMode blocks interactive requests unless the caller allows them, as the
      // JWT path does, or CheckPromptMode is turned off.
      if (checkPrompt && StringUtil2.q(text, "noprompt") && !noPromptAllowed) {
        throw ErrorFactory.i("ConnectionException", "The driver requires a user prompt for OAuth authentication which is not allowed by this application. Please use the DSN manager to authenticate before using the driver in this application.", new object[0]);
      }

      this.RequestToken(1);
    }

    private void RefreshStoredToken() {
      this.RequestToken(0);
    }

    private void RequestToken(int mode) {
      // Stamped before the request is sent, so ComputeTokenState measures elapsed time from the
      // request. The clock value is stored as text and parsed back there.
      this.Connection.SetConnectionProperty("_persist_oauthtokentimestamp", Clock.aSa() + "");
      if(mode != 0) {
        if(mode == 1) {
          HeaderDictionary parameters = new HeaderDictionary();
          // A verifier selects the WEB auth mode; without one the APP mode is used.
          if(!StringUtil.aYV(this.GetVerifier())) {
            parameters.F("authmode", "WEB");
            parameters.F("Verifier", this.GetVerifier());
          }
          else {
            parameters.F("authmode", "APP");
          }
          if (!StringUtil.aYV(this.GetSetting("authtoken"))) {
            parameters.F("AuthToken", this.GetSetting("authtoken"));
          }
          if (!StringUtil.aYV(this.GetSetting("authkey"))) {
            parameters.F("AuthKey", this.GetSetting("authkey"));
          }
          ObjectList2<ConnectionInfo> vector = this.SendOAuthRequest(0, "GetOAuthAccessToken.rsb", parameters, 0, RequestKind.PrecheckAuth);
          // Tokens are copied only when the server returned at least one row.
          if(vector.Sl() > 0) {
            this.CopyTokens(new OAuthManager.ResponseTokenSource(vector.Mr(0)), OAuthManager.TokenDirection.Response);
            return;
          }
        }
      }
      else {
        // The refresh is handed to the OAuthBase from Connection.H(), or to this instance when
        // that is null.
        OAuthBase connection = Connection.H();
        if (connection == null) {
          connection = this;
        }
        HeaderDictionary parameters2 = new HeaderDictionary();
        parameters2.F("oauthrefreshtoken", GetRefreshToken());
        parameters2.F("oauthrefreshcontext", GetRefreshContext());
        OAuthManager.ITokenSource queryData = connection.ExchangeRefreshToken(parameters2);
        this.CopyTokens(queryData, OAuthManager.TokenDirection.Response);
      }
    }

    /// <summary>
    /// Removes the refresh context before sending, so only the refresh token goes to
    /// RefreshOAuthAccessToken.rsb. Returns null when no row comes back. eq must be a
    /// HeaderDictionary because of the cast.
    /// </summary>
    public override OAuthManager.ITokenSource ExchangeRefreshToken(IDictionary eq) {
      HeaderDictionary parameters = (HeaderDictionary)eq;
      eq.Remove("oauthrefreshcontext");
      ObjectList2<ConnectionInfo> vector = this.SendOAuthRequest(0, "RefreshOAuthAccessToken.rsb", parameters, 0, RequestKind.PrecheckAuth);
      if(vector.Sl() == 0) {
        return null;
      }
      return new OAuthManager.ResponseTokenSource(vector.Mr(0));
    }

    /// <summary>
    /// Load copies each _persist_X to X, Save copies each X to _persist_X, and Response writes each
    /// value to both names. Empty values never overwrite anything.
    /// </summary>
    private void CopyTokens(OAuthManager.ITokenSource source, OAuthManager.TokenDirection direction) {
      KeyEnumerator en = this.PersistedSettings.K();
      while(en.aSY()) {
        string persistName = (string)en.aSa();
        string settingName = this.PersistedSettings.i(persistName);
        string sourceName;
        string targetName;
        if(direction == OAuthManager.TokenDirection.Load) {
          sourceName = persistName;
          targetName = settingName;
        }
        else {
          if(direction == OAuthManager.TokenDirection.Response && StringUtil2.q(settingName, "oauthexpiresin")) {
            // Responses name the expiry field "expiresin" rather than "oauthexpiresin".
            sourceName = "expiresin";
          }
          else {
            sourceName = settingName;
          }
          targetName = persistName;
        }
        String value = source.GetValue(sourceName);
        if(!StringUtil.aYV(value)) {
          this.Connection.A(targetName, value);
          if(direction == OAuthManager.TokenDirection.Response) {
            this.Connection.A(settingName, value);
          }
        }
      }
    }

    /// <summary>
    /// Reports Missing when there is no access token or a refresh was requested; otherwise the
    /// state comes from the persisted expiry and timestamp.
    /// </summary>
    private OAuthManager.TokenAction GetTokenAction() {
      if (GetAccessToken().Length <= 0) {
        return OAuthManager.TokenAction.Missing;
      }
      if (RefreshRequested) {
        return OAuthManager.TokenAction.Missing;
      }
      string expiresIn = this.GetExpiresIn();
      string timestamp = this.GetTokenTimestamp();
      return ComputeTokenState(expiresIn, timestamp);
    }

    /**
     * Determine the state of the access token
     *
     * @param a Seconds to which the token expires stored as a string
     * @param b Time at which token was created stored as a string
     */
    public static OAuthManager.TokenAction ComputeTokenState(String a, String b) {
      if (a.Length <= 0 || b.Length <= 0) {
        return OAuthManager.TokenAction.Unknown;
      }
      // long.Parse throws on non-numeric text, so a corrupted stored value surfaces as an
      // exception here.
      long AccessTokenExpiration = long.Parse(a);
      if (AccessTokenExpiration == -1L) {
        return OAuthManager.TokenAction.Valid;
      }
      long AccessTokenTimestamp = long.Parse(b);

      long elapsed = Clock.aSa() - AccessTokenTimestamp;
      long lifetime = AccessTokenExpiration * 1000L;
      double valueToCheckFrom = 0.90;
      String refreshPercent = HanaDriverConfig.OptionBuilder.GetConfigAsString(DbOptions.OAuthRefreshPercent);
      if(!StringUtil.aYV(refreshPercent)) {
        try {
          // A bad configured value is ignored and the default is kept.
          valueToCheckFrom = StringUtil.D(refreshPercent, valueToCheckFrom);
        }
        catch(Exception) {
        }
      }

      int minForRefresh = 10000;
      String minExpiresIn = HanaDriverConfig.OptionBuilder.GetConfigAsString(DbOptions.OAuthRefreshMinExpiresIn);
      if(!StringUtil.aYV(minExpiresIn)) {
        try {
          minForRefresh = StringUtil.Se(minExpiresIn, minForRefresh);
        }
        catch(Exception) {
        }
      }

      if(elapsed > lifetime * valueToCheckFrom || lifetime - elapsed < minForRefresh) {
        // A 2000 grace period past the lifetime still counts as ExpiringSoon rather than Expired.
        if(elapsed < lifetime + 2000L) {
          return OAuthManager.TokenAction.ExpiringSoon;
        }
        return OAuthManager.TokenAction.Expired;
      }
      return OAuthManager.TokenAction.Valid;
    }

    /// <summary>
    /// Builds a script request, runs it through a RequestExecutor, and throws the first collected
    /// ResponseException. Otherwise it returns the rows gathered by the ResponseCollector.
    /// </summary>
    protected internal ObjectList2<ConnectionInfo> SendOAuthRequest(int queryType, object script, HeaderDictionary parameters, int flags, RequestKind kind) {
      RequestContext netCallback = new RequestContext();
      ScriptRequest query = new ScriptRequest(null, null, null, queryType, script, flags, kind, parameters);
      ProtocolHandler executor = this.GetProtocolHandler();
      ConnectionHandle3 handle = executor.H(query, netCallback);
      ResponseSink set = new ResponseCollector(executor, handle, script, parameters);
      RequestExecutor requestExecutor = new RequestExecutor(this.Connection, set);
      requestExecutor.aag();
      ObjectList2<ResponseException> rs = requestExecutor.q();
      if (rs.Sl() > 0)
        throw rs.Mr(0);
      return set.aaU();
    }

    protected internal void RequestRefresh() {
      RefreshRequested = true;
    }

    private ProtocolHandler GetProtocolHandler() {
      if(protocolHandler == null) {
        IDataAccess dataAccess = null;
        // This instance is passed as IDataAccess only when a subclass implements that interface.
        if (this is IDataAccess) {
          dataAccess = (IDataAccess)this;
        }
        protocolHandler = new ProtocolHandler(this.Connection, dataAccess);
      }
      return protocolHandler;
    }

    /// <summary>
    /// True for server-side schemes or password and client grant types. A DataConnection may also
    /// list extra server schemes under CustomizedServerOAuth.
    /// </summary>
    public static bool IsOAuthConnection(IDataConnection dataConnection) {
      String scheme = dataConnection.GetConnectionProperty("authscheme");
      String grantType = (String)dataConnection.GetDbOption(DbOptions.OAuthGrantType);
      if (StringUtil.Sm(OAuthManager.ServerOAuthSchemes, scheme) || StringUtil.Sm(OAuthManager.PasswordGrantTypes, grantType)) {
        return true;
      }
      string[] customSchemes = null;
      if(dataConnection is DataConnection) {
        customSchemes = ((DataConnection)dataConnection).jf(DbOptions.CustomizedServerOAuth, null);
      }
      if(customSchemes == null) {
        return false;
      }
      return StringUtil.Sm(customSchemes, scheme);
    }

    /// <summary>
    /// With a key, the requested algorithm is used. Without one, a PASSWORD encryptor is always
    /// returned, so CreateEncryptor("AES256PKNEW", "") yields PASSWORD.
    /// </summary>
    public static Encryptor CreateEncryptor(String a, String b) {
      if(!StringUtil.aYV(b)) {
        return Encryptor.H(a, b);
      }
      return Encryptor.H("PASSWORD", StringUtil.aMx(Encryptor.jld));
    }

    /// <summary>
    /// With a key set, the stored algorithm must be AES256PKNEW or AES256PK. Without a key it must
    /// be PASSWORD when EncryptSettings is on, or null for plain text. Any other value means the
    /// file has to be rewritten.
    /// </summary>
    private bool NeedsReencryption(string[] source) {
      if(!StringUtil.aYV(this.GetSetting("OAuthEncryptKey"))) {
        return !StringUtil.SD(source[0], "AES256PKNEW") && !StringUtil.SD(source[0], "AES256PK");
      }

      string sValue;
      if (EncryptSettings) {
        sValue = "PASSWORD";
      }
      else {
        sValue = null;
      }
      return !StringUtil.SD(sValue, source[0]);
    }

    private bool IsOAuthScheme(String a) {
      if (StringUtil.Sm(OAuthManager.OAuthSchemes, a)) {
        return true;
      }
      if (customSchemes == null) {
        return false;
      }
      return StringUtil.Sm(customSchemes, a);
    }

    #endregion
    #region sub classes

    /// <summary>
    /// Reads connection settings through GetSetting, so a missing name yields "".
    /// </summary>
    public sealed class SettingsTokenSource : OAuthManager.ITokenSource {
      public SettingsTokenSource(OAuthManager owner) {
        this.owner = owner;
      }

      public string GetValue(string text) {
        return this.owner.GetSetting(text);
      }

      private OAuthManager owner;
    }

    /// <summary>
    /// Reads fields from one response row returned by the OAuth scripts.
    /// </summary>
    public sealed class ResponseTokenSource : OAuthManager.ITokenSource {
      public ResponseTokenSource(ConnectionInfo response) {
        this.response = response;
      }

      public string GetValue(string text) {
        return this.response.Zo(text);
      }

      private ConnectionInfo response;
    }

    /// <summary>
    /// Casts each dictionary value to string.
    /// </summary>
    public sealed class DictionaryTokenSource : OAuthManager.ITokenSource {
      public DictionaryTokenSource(IDictionary values) {
        this.values = values;
      }

      public string GetValue(string text) {
        return (string)this.values[text];
      }

      private IDictionary values;
    }

    /// <summary>
    /// CopyTokens treats a null or empty result as absent.
    /// </summary>
    public interface ITokenSource {
      string GetValue(string text);
    }

    #endregion

    /// <summary>
    /// Passed to StringUtil.K while WaitForLease runs.
    /// </summary>
    private static object LeaseWaitLock = new object();
    /// <summary>
    /// Flat prefix and name pairs; ParseSettings steps through them by 2.
    /// </summary>
    public static string[] EncryptionPrefixes = new string[] {
      "encrypted:AES256:",
      "AES256",
      "encrypted:AES256PK:",
      "AES256PK",
      "encrypted:AES256PKNEW:",
      "AES256PKNEW",
      "encrypted:PASSWORD:",
      "PASSWORD"
    };
    /// <summary>
    /// Static, so token reads and writes are serialised across all OAuthManager instances in the
    /// process.
    /// </summary>
    private static object TokenLock = new object();
    /// <summary>
    /// Checked by IsOAuthScheme; schemes listed here let Authenticate go on without the "auto"
    /// checks.
    /// </summary>
    private static readonly string[] OAuthSchemes = new string[] {
      "azuread",
      "azureadpkce",
      "awsazuread",
      "azuremsi",
      "azurepassword",
      "oauth",
      "oauth2",
      "oauthclient",
      "oauthimplicit",
      "oauthjwt",
      "oauthpassword",
      "oauthpkce",
      "oauthsaml1",
      "oauthsaml2",
      "pkce",
      "gcpinstanceaccount",
      "azureserviceprincipal",
      "azureserviceprincipalcert",
      "AzureADOpenID",
      "sharepointoauth",
      "genericoauth",
      "genericoauthclient",
      "gcpserviceaccount",
      "companylevelauth"
    };

    /// <summary>
    /// Used by IsOAuthConnection; these schemes force InitiateOAuth mode 1 and count as a JWT grant
    /// in Authenticate.
    /// </summary>
    private static readonly string[] ServerOAuthSchemes = new string[] {
      "azuremsi",
      "azurepassword",
      "azureserviceprincipal",
      "azureserviceprincipalcert",
      "gcpinstanceaccount",
      "oauthclient",
      "oauthjwt",
      "oauthpassword",
      "oauthsaml1",
      "oauthsaml2",
      "gcpserviceaccount"
    };

    // values of OAuthGrantType that use the username and password for oauth
    private static readonly string[] PasswordGrantTypes = new string[] {
      "password",
      "client"
    };
  }
}
