/*
 * Keeps the settings of an OAuth client in fields and in a case-insensitive property map, returns
 * an access token only when one was set through SetDestination, and reads the claims of that token
 * when it is a JWT. Each JWT getter decodes the held token again through GetJwtPayload and Find
 * and follows the path in jwtXPath, so the token and the path can change between calls. Defaults
 * restores the initial values and is run both by the constructor and by Reset. No method here
 * contacts a server, opens a browser or starts a listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace SapHana.Metadata {
  /// <summary>
  /// Stand-in for the OAuth sign-in flow under OAuthSettings (a sign-in service is not rebuilt).
  /// It holds every setting it is given, reads the claims of a JWT access token, and hands back
  /// an access token only when one was given (SetDestination). It signs in to no server and runs
  /// no browser or local web server: without a token, RetrieveAccessToken throws code 816, and
  /// StartWebServer throws NotSupportedException.
  /// </summary>
  internal abstract class OAuthClientBase {
    /// <summary>
    /// Keys ignore case, so "oauthgranttype" and "OAuthGrantType" name the same entry, which
    /// GetGrantType reads.
    /// </summary>
    private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// GetParameters hands out this same list, so callers change it in place; Reset empties it.
    /// </summary>
    private readonly ArrayList parameters = new ArrayList();
    private string exception, location, destination, path, operation, target, body, note, message;
    private string authorizationTokenType, jwtXPath, passwordGrantUsername;
    private string webServerHost, webServerResponse, webServerFailedResponse;
    private int statusCode, retryCount, browserResponseTimeout, pkceChallengeEncoding, webServerPort, sslProvider;
    private bool includeEmptyRedirectUri, usePkce, reuseWebServer, webServerSslEnabled, interactive;
    private object webServerCertificate;

    protected OAuthClientBase(object parent, object context) {
      this.Defaults();
    }

    public virtual void Reset() {
      this.Defaults();
    }

    /// <summary>
    /// Reset also clears the token in destination, so RetrieveAccessToken throws until a new token
    /// is set. The interactive flag set by PrepareAuthorization is not touched here.
    /// </summary>
    private void Defaults() {
      this.properties.Clear();
      this.parameters.Clear();
      this.exception = this.location = this.destination = this.path = this.operation = "";
      this.target = this.body = this.note = this.message = this.passwordGrantUsername = "";
      this.authorizationTokenType = "Bearer";
      this.jwtXPath = "/json";
      this.webServerHost = "localhost";
      this.webServerResponse = this.webServerFailedResponse = "";
      this.statusCode = this.retryCount = this.pkceChallengeEncoding = this.webServerPort = this.sslProvider = 0;
      this.browserResponseTimeout = 0;
      this.includeEmptyRedirectUri = this.usePkce = this.reuseWebServer = this.webServerSslEnabled = false;
      this.webServerCertificate = null;
    }

    public virtual void NotifyLog(int level, string message, string data) {
    }

    public virtual void OnTransferError(int code, string message) {
    }

    public virtual void NotifyStatus(string message) {
    }

    /// <summary>Any other setting: "Name" reads what "Name=Value" stored ("" when unset).</summary>
    protected internal virtual string HandleProperty(ArgumentReader request) {
      // The key is the setting name, with request.v() appended in brackets when that is non-empty:
      // name A with v() "2" gives "A[2]".
      string name = request.GetName() + (request.v().Length > 0 ? "[" + request.v() + "]" : "");
      if (request.IsGetter()) {
        return this.properties.TryGetValue(name, out string value) ? value : "";
      }
      // Setting a value overwrites any earlier value under the same key and returns "".
      this.properties[name] = request.GetStringValue();
      return "";
    }

    public void PrepareAuthorization(bool interactive) {
      this.interactive = interactive;
    }

    /// <summary>
    /// Returns the access token held, unless a refresh is asked for. This stand-in cannot get a
    /// new token: it throws code 816 (not set or expired), or NotSupportedException when an
    /// interactive sign-in would be needed.
    /// </summary>
    public string RetrieveAccessToken(bool refresh) {
      // A held token is returned only when no refresh is asked for; with refresh set to true the
      // call always ends in one of the two exceptions below.
      if (!refresh && !string.IsNullOrEmpty(this.destination)) {
        return this.destination;
      }
      // The interactive flag decides only which exception is thrown.
      if (this.interactive) {
        throw new NotSupportedException("OAuthClientBase stand-in: interactive OAuth sign-in is not available.");
      }
      throw new ArchiveException(816, "Access token is not set or expired.");
    }

    public int GetGrantType() {
      // A missing or non-numeric OAuthGrantType gives 0; "2" gives 2.
      return this.properties.TryGetValue("OAuthGrantType", out string value) && int.TryParse(value, out int type) ? type : 0;
    }

    public string GetException() { return this.exception; }
    public void SetException(string value) { this.exception = value; }
    public void SetLocation(string value) { this.location = value; }
    public void SetDestination(string value) { this.destination = value; }
    public void SetPath(string value) { this.path = value; }
    public void SetStatusCode(int value) { this.statusCode = value; }
    public void SetRetryCount(int value) { this.retryCount = value; }
    public string GetOperation() { return this.operation; }
    public void SetOperation(string value) { this.operation = value; }
    public void SetTarget(string value) { this.target = value; }
    public void SetBody(string value) { this.body = value; }
    public void SetNote(string value) { this.note = value; }
    public string GetMessage() { return this.message; }
    public void SetMessage(string value) { this.message = value; }
    public string GetAuthorizationTokenType() { return this.authorizationTokenType; }
    public void SetAuthorizationTokenType(string value) { this.authorizationTokenType = value; }
    public int GetBrowserResponseTimeout() { return this.browserResponseTimeout; }
    public void SetBrowserResponseTimeout(int value) { this.browserResponseTimeout = value; }
    public bool GetIncludeEmptyRedirectUri() { return this.includeEmptyRedirectUri; }
    public void SetIncludeEmptyRedirectUri(bool value) { this.includeEmptyRedirectUri = value; }
    public bool GetUsePkce() { return this.usePkce; }
    public void SetUsePkce(bool value) { this.usePkce = value; }
    public int GetPkceChallengeEncoding() { return this.pkceChallengeEncoding; }
    public void SetPkceChallengeEncoding(int value) { this.pkceChallengeEncoding = value; }
    public string GetPasswordGrantUsername() { return this.passwordGrantUsername; }
    public void SetPasswordGrantUsername(string value) { this.passwordGrantUsername = value; }
    public bool GetReuseWebServer() { return this.reuseWebServer; }
    public void SetReuseWebServer(bool value) { this.reuseWebServer = value; }
    public string GetWebServerFailedResponse() { return this.webServerFailedResponse; }
    public void SetWebServerFailedResponse(string value) { this.webServerFailedResponse = value; }
    public string GetWebServerHost() { return this.webServerHost; }
    public void SetWebServerHost(string value) { this.webServerHost = value; }
    public int GetWebServerPort() { return this.webServerPort; }
    public void SetWebServerPort(int value) { this.webServerPort = value; }
    public string GetWebServerResponse() { return this.webServerResponse; }
    public void SetWebServerResponse(string value) { this.webServerResponse = value; }
    public bool GetWebServerSslEnabled() { return this.webServerSslEnabled; }
    public void SetWebServerSslEnabled(bool value) { this.webServerSslEnabled = value; }
    public void SetWebServerCertificate(object certificate) { this.webServerCertificate = certificate; }
    public int GetSslProvider() { return this.sslProvider; }
    public void SetSslProvider(int value) { this.sslProvider = value; }
    public ArrayList GetParameters() { return this.parameters; }

    public bool IsWebServerActive() {
      return false;
    }

    public void StartWebServer() {
      throw new NotSupportedException("OAuthClientBase stand-in: no local OAuth web server.");
    }

    public void StopWebServer() {
    }

    /// <summary>The claims of the access token when it is a JWT, as JSON text; "" otherwise.</summary>
    public string GetJwtPayload() {
      // A JWT has three dot-separated parts, and only the middle one, the claims, is decoded. Any
      // other shape, including an empty token, gives "".
      string[] parts = (this.destination ?? "").Split('.');
      if (parts.Length != 3) {
        return "";
      }
      try {
        // Base64url uses - and _ where standard Base64 uses + and /, and it drops padding, so both
        // are restored: a 10-character part gets (4 - 10 % 4) % 4 = 2 '=' signs, and a
        // 12-character part gets none.
        string text = parts[1].Replace('-', '+').Replace('_', '/');
        return Encoding.UTF8.GetString(Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=')));
      } catch (FormatException) {
        return "";
      }
    }

    /// <summary>Seconds until the token's "exp" claim, 0 when the token has none.</summary>
    public long GetAccessTokenExpiration() {
      JsonElement? claims = this.Find("/json");
      // The root claims object is used whatever jwtXPath holds. An exp already in the past gives 0
      // through Math.Max, as does an exp that is missing or not an integer.
      if (claims?.ValueKind == JsonValueKind.Object && claims.Value.TryGetProperty("exp", out JsonElement exp) && exp.TryGetInt64(out long seconds)) {
        return Math.Max(0, seconds - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
      }
      return 0;
    }

    public string GetJwtXPath() { return this.jwtXPath; }
    public void SetJwtXPath(string value) { this.jwtXPath = value; }

    public string GetJwtXText() {
      return Text(this.Find(this.jwtXPath));
    }

    public string GetJwtElement() {
      string[] steps = Steps(this.jwtXPath);
      // The last step of the path: "/json/address/city" gives "city", and "/json" or an empty path
      // gives "json".
      return steps.Length == 0 ? "json" : steps[steps.Length - 1];
    }

    public string GetJwtParent() {
      string[] steps = Steps(this.jwtXPath);
      // Drops the last step: "/json/address/city" gives "/json/address", and a one-step path such
      // as "/json/sub" gives "/json".
      return "/json" + (steps.Length < 2 ? "" : "/" + string.Join("/", steps, 0, steps.Length - 1));
    }

    public string GetJwtSubTree() {
      JsonElement? element = this.Find(this.jwtXPath);
      return element == null ? "" : element.Value.GetRawText();
    }

    public int GetJwtChildCount() {
      JsonElement? element = this.Find(this.jwtXPath);
      if (element?.ValueKind == JsonValueKind.Object) {
        int count = 0;
        // An object's child count comes from enumerating its properties and an array's from its
        // length; any other value, or a path that leads nowhere, has 0 children.
        foreach (JsonProperty unused in element.Value.EnumerateObject()) {
          count++;
        }
        return count;
      }
      return element?.ValueKind == JsonValueKind.Array ? element.Value.GetArrayLength() : 0;
    }

    public string GetJwtChildName(int index) {
      JsonElement? element = this.Find(this.jwtXPath);
      if (element?.ValueKind == JsonValueKind.Object) {
        int i = 0;
        foreach (JsonProperty property in element.Value.EnumerateObject()) {
          if (i++ == index) {
            return property.Name;
          }
        }
      }
      // Array items, and indexes past an object's last property, are named "[index]", the same
      // form Find accepts as a path step.
      return "[" + index + "]";
    }

    public string GetJwtChildXText(int index) {
      JsonElement? element = this.Find(this.jwtXPath);
      if (element?.ValueKind == JsonValueKind.Object) {
        int i = 0;
        foreach (JsonProperty property in element.Value.EnumerateObject()) {
          if (i++ == index) {
            return Text(property.Value);
          }
        }
      }
      // For an array the index is not checked here, so it must lie between 0 and
      // GetJwtChildCount() - 1.
      return element?.ValueKind == JsonValueKind.Array ? Text(element.Value[index]) : "";
    }

    /// <summary>
    /// Follows a path such as "/json/address/city" or "/json/roles/[0]" through the token's claims.
    /// </summary>
    private JsonElement? Find(string xpath) {
      // The payload is decoded and parsed again on every call; nothing is cached.
      string payload = this.GetJwtPayload();
      if (payload.Length == 0) {
        return null;
      }
      JsonElement element;
      try {
        element = JsonDocument.Parse(payload).RootElement;
      } catch (JsonException) {
        return null;
      }
      foreach (string step in Steps(xpath)) {
        // A step "[n]" indexes an array only when n is in range, and an out-of-range index gives
        // null. On an object the step is looked up as a property name, so "[0]" finds a property
        // literally named "[0]". Any step that cannot be followed makes the whole result null.
        if (step.StartsWith("[") && step.EndsWith("]") && element.ValueKind == JsonValueKind.Array
            && int.TryParse(step.Substring(1, step.Length - 2), out int index) && index >= 0 && index < element.GetArrayLength()) {
          element = element[index];
        } else if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(step, out element)) {
          return null;
        }
      }
      return element;
    }

    private static string[] Steps(string xpath) {
      List<string> steps = new List<string>((xpath ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
      // Empty segments are dropped, so "//a" and "/a" are the same path. A leading "json" is
      // removed because it names the root itself, while "json" later in the path is an ordinary
      // property name.
      if (steps.Count > 0 && steps[0] == "json") {
        steps.RemoveAt(0);
      }
      return steps.ToArray();
    }

    private static string Text(JsonElement? element) {
      if (element == null) {
        return "";
      }
      // Strings are returned without quotes and other values as raw JSON: a number 5 gives "5",
      // and an object gives its JSON text.
      return element.Value.ValueKind == JsonValueKind.String ? element.Value.GetString() : element.Value.GetRawText();
    }
  }
}
