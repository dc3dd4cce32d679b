/*
 * Holds the OAuth settings and per-request state for an owning HTTP client. Authorize copies
 * request details from errorInfo into the inherited OAuth client, retrieves a token, and stores it
 * with a "Bearer " prefix. It then copies the message, exception and operation back into
 * errorInfo. ConfigureRequest starts a fresh configuration by resetting everything before loading
 * body, note and location into errorInfo. IsOAuthProperty and GetOAuthProperty expose the settings
 * as named string properties. The notify and transfer-error overrides relay events to the owner
 * with an "[OAuth] " prefix.
 */
using System;

namespace SapHana.Metadata
{
  sealed class OAuthSettings : OAuthClientBase
  {
    public OAuthSettings(object parent, object context, object owner)
      : base(parent, context)
    {
      // If the owner is not an HttpRequestClient, httpClient stays null, and log, error and status
      // events are then dropped.
      if (owner is HttpRequestClient)
        httpClient = ((HttpRequestClient) owner);

      accessToken = "";

      errorInfo = new RemoteErrorInfo(this);

      automaticRefresh = true;
    }

    public void ConfigureRequest(string body, string note, string location)
    {
      // Reset clears errorInfo, so it has to run before the three setters or their values would be
      // wiped.
      Reset();

      errorInfo.SetBody(body);
      errorInfo.SetNote(note);
      errorInfo.SetLocation(location);
    }

    public bool HasAccessToken()
    {
      // This checks only errorInfo's destination: it returns true when the destination is neither
      // null nor empty, whatever accessToken currently holds.
      return StringUtil2.IsNullOrEmpty(errorInfo.GetDestination()) != true;
    }

    public bool IsAutomaticRefresh()
    {
      return automaticRefresh;
    }

    public string GetAccessToken()
    {
      return accessToken;
    }

    public override void Reset()
    {
      errorInfo.Clear();

      automaticRefresh = true;
      refreshRequired = false;
      accessToken = "";

      base.Reset();

      // These run after base.Reset so that PKCE on and challenge encoding 2 are what remains after
      // every Reset, whatever the base class restores.
      SetUsePkce(true);
      SetPkceChallengeEncoding(2);
    }

    public void Authorize(bool interactive)
    {
      PrepareAuthorization(interactive);

      // Each request detail held in errorInfo is pushed into the inherited settings before
      // RetrieveAccessToken is called.
      SetException(errorInfo.GetException());
      SetLocation(errorInfo.GetLocation());
      SetDestination(errorInfo.GetDestination());
      SetPath(errorInfo.GetPath());
      SetStatusCode(errorInfo.GetStatusCode());
      SetRetryCount(errorInfo.GetRetryCount());
      SetOperation(errorInfo.GetOperation());
      SetTarget(errorInfo.GetTarget());
      SetBody(errorInfo.GetBody());

      SetNote(errorInfo.GetNote());

      // The message is copied only when GetGrantType returns 1. For other grant types the
      // inherited message stays as it was.
      if (GetGrantType() == 1)
        SetMessage(errorInfo.GetMessage());

      try
      {
        accessToken = RetrieveAccessToken(refreshRequired);
      }
      catch (ArchiveException e)
      {
        // Code 816 is replaced by a new ArchiveException with code 701 and a fixed message only in
        // non-interactive mode. Every other failure, and 816 in interactive mode, is rethrown, and
        // accessToken keeps its previous value.
        if (interactive == false)
          if (e.GetCode() == 816)
            throw new ArchiveException(701, "Access token is not set or expired.");

        throw e;
      }

      // The prefix test is ordinal and case-sensitive. "abc" becomes "Bearer abc", "Bearer abc" is
      // kept, and "bearer abc" becomes "Bearer bearer abc".
      if (accessToken.StartsWith("Bearer ", StringComparison.Ordinal))
        ; // Token already has a prefix, use as-is...
      else
        accessToken = "Bearer " + accessToken;

      // The results of the exchange flow back into errorInfo, so its message, exception and
      // operation reflect this authorization.
      errorInfo.SetMessage(GetMessage());
      errorInfo.SetException(GetException());
      errorInfo.SetOperation(GetOperation());
    }

    public bool IsOAuthProperty(ArgumentReader request)
    {
      // Each of these 32 names is tested in GetOAuthProperty, so this list and those branches need
      // to stay in step when a property is added or removed.
      if (request.IsName("OAuthAccessTokenExpiration") ||
          request.IsName("OAuthAuthorizationTokenType") ||
          request.IsName("OAuthAutomaticRefresh") ||
          request.IsName("OAuthBrowserResponseTimeout") ||
          request.IsName("OAuthIncludeEmptyRedirectURI") ||
          request.IsName("OAuthJWTPayload") ||
          request.IsName("OAuthJWTXPath") ||
          request.IsName("OAuthJWTXText") ||
          request.IsName("OAuthJWTXChildCount") ||
          request.IsName("OAuthJWTXChildName") ||
          request.IsName("OAuthJWTXChildXText") ||
          request.IsName("OAuthJWTXElement") ||
          request.IsName("OAuthJWTXParent") ||
          request.IsName("OAuthJWTXSubTree") ||
          request.IsName("OAuthParamCount") ||
          request.IsName("OAuthParamName") ||
          request.IsName("OAuthParamValue") ||
          request.IsName("OAuthPasswordGrantUsername") ||
          request.IsName("OAuthPKCEChallengeEncoding") ||
          request.IsName("OAuthReUseWebServer") ||
          request.IsName("OAuthUsePKCE") ||
          request.IsName("OAuthWebServerFailedResponse") ||
          request.IsName("OAuthWebServerHost") ||
          request.IsName("OAuthWebServerPort") ||
          request.IsName("OAuthWebServerResponse") ||
          request.IsName("OAuthWebServerCertStore") ||
          request.IsName("OAuthWebServerCertStorePassword") ||
          request.IsName("OAuthWebServerCertStoreType") ||
          request.IsName("OAuthWebServerCertSubject") ||
          request.IsName("OAuthWebServerSSLEnabled") ||
          request.IsName("OAuthWebServerActive") ||
          request.IsName("OAuthSSLProvider"))
        return true;

      return false;
    }

    public string GetOAuthProperty(ArgumentReader request)
    {
      // A setter for OAuthAccessTokenExpiration matches none of the branches below and so reaches
      // base.HandleProperty.
      if (request.IsName("OAuthAccessTokenExpiration") && request.IsGetter())
        return GetAccessTokenExpiration().ToString();

      if (request.IsName("OAuthAuthorizationTokenType"))
      {
        if (request.IsGetter())
          return GetAuthorizationTokenType();

        SetAuthorizationTokenType(request.GetStringValue());
      }
      else if (request.IsName("OAuthAutomaticRefresh"))
      {
        if (request.IsGetter())
        {
          // The boolean properties in this method read back as "True" or "False" with a capital
          // letter.
          if (automaticRefresh == false)
            return "False";

          return "True";
        }

        automaticRefresh = request.GetBoolValue();
      }
      else if (request.IsName("OAuthBrowserResponseTimeout"))
      {
        if (request.IsGetter())
          return GetBrowserResponseTimeout().ToString();

        SetBrowserResponseTimeout(request.GetIntValue());
      }
      else if (request.IsName("OAuthIncludeEmptyRedirectURI"))
      {
        if (request.IsGetter())
        {
          if (GetIncludeEmptyRedirectUri() == false)
            return "False";

          return "True";
        }

        SetIncludeEmptyRedirectUri(request.GetBoolValue());
      }
      else if (request.IsName("OAuthJWTPayload"))
      {
        if (request.IsGetter())
          return GetJwtPayload();
      }
      else if (request.IsName("OAuthJWTXPath"))
      {
        if (request.IsGetter())
          return GetJwtXPath();

        SetJwtXPath(request.GetStringValue());
      }
      else if (request.IsName("OAuthJWTXText"))
      {
        if (request.IsGetter())
          return GetJwtXText();
      }
      else if (request.IsName("OAuthJWTXChildCount"))
      {
        if (request.IsGetter())
          return GetJwtChildCount().ToString();
      }
      else if (request.IsName("OAuthJWTXChildName"))
      {
        if (request.IsGetter())
        {
          int idx = request.GetIndex();

          if ((idx >= 0) &&
              (idx < GetJwtChildCount()))
            return GetJwtChildName(idx);
        }
      }
      else if (request.IsName("OAuthJWTXChildXText"))
      {
        if (request.IsGetter())
        {
          int idx = request.GetIndex();

          if ((idx >= 0) &&
              (idx < GetJwtChildCount()))
            return GetJwtChildXText(idx);
        }
      }
      else if (request.IsName("OAuthJWTXElement"))
      {
        if (request.IsGetter())
          return GetJwtElement();
      }
      else if (request.IsName("OAuthJWTXParent"))
      {
        if (request.IsGetter())
          return GetJwtParent();
      }
      else if (request.IsName("OAuthJWTXSubTree"))
      {
        if (request.IsGetter())
          return GetJwtSubTree();
      }
      else if (request.IsName("OAuthParamCount")) 
      {
        if (request.IsGetter())
          return GetParameters().Count.ToString();

        int va = request.GetIntValue();
        // The parameter list only grows. With 3 entries, setting 5 appends two new OAuthParameter
        // objects, while setting 1, 0 or a negative number changes nothing.
        while (va > 0 && GetParameters().Count < va)
          GetParameters().Add(new OAuthParameter());
      }
      else if (request.IsName("OAuthParamName")) 
      {
        int idx = request.GetIndex();

        // An index past the end returns the empty string for both get and set, so a set there is
        // ignored. Raise OAuthParamCount first to make room.
        if (idx >= GetParameters().Count)
          return "";

        if (request.IsGetter())
          return ((OAuthParameter)GetParameters()[idx]).GetName();

        ((OAuthParameter)GetParameters()[idx]).SetName(request.GetStringValue());
      }
      else if (request.IsName("OAuthParamValue")) 
      {
        int idx = request.GetIndex();

        if (idx >= GetParameters().Count)
          return "";

        if (request.IsGetter())
          return ((OAuthParameter)GetParameters()[idx]).GetValue();

        ((OAuthParameter)GetParameters()[idx]).SetValue(request.GetStringValue());
      }
      else if (request.IsName("OAuthPasswordGrantUsername"))
      {
        if (request.IsGetter())
          return GetPasswordGrantUsername();

        SetPasswordGrantUsername(request.GetStringValue());
      }
      else if (request.IsName("OAuthPKCEChallengeEncoding"))
      {
        if (request.IsGetter())
          return GetPkceChallengeEncoding().ToString();

        SetPkceChallengeEncoding(request.GetIntValue());
      }
      else if (request.IsName("OAuthReUseWebServer"))
      {
        if (request.IsGetter())
        {
          if (GetReuseWebServer() == false)
            return "False";

          return "True";
        }

        SetReuseWebServer(request.GetBoolValue());
      }
      else if (request.IsName("OAuthUsePKCE"))
      {
        if (request.IsGetter())
        {
          if (GetUsePkce() == false)
            return "False";

          return "True";
        }

        SetUsePkce(request.GetBoolValue());
      }
      else if (request.IsName("OAuthWebServerFailedResponse"))
      {
        if (request.IsGetter())
          return GetWebServerFailedResponse();

        SetWebServerFailedResponse(request.GetStringValue());
      }
      else if (request.IsName("OAuthWebServerHost"))
      {
        if (request.IsGetter())
          return GetWebServerHost();

        SetWebServerHost(request.GetStringValue());
      }
      else if (request.IsName("OAuthWebServerPort"))
      {
        if (request.IsGetter())
          return GetWebServerPort().ToString();

        SetWebServerPort(request.GetIntValue());
      }
      else if (request.IsName("OAuthWebServerResponse"))
      {
        if (request.IsGetter())
          return GetWebServerResponse();

        SetWebServerResponse(request.GetStringValue());
      }
      else if (request.IsName("OAuthWebServerCertStore"))
      {
        // The store bytes travel as text, through StringUtil2.EncodeBytes on read and DecodeBytes
        // on write.
        if (request.IsGetter())
          return StringUtil2.EncodeBytes(certStore);

        certStore = StringUtil2.DecodeBytes(request.GetStringValue());
      }
      else if (request.IsName("OAuthWebServerCertStorePassword"))
      {
        if (request.IsGetter())
          return certStorePassword;

        certStorePassword = request.GetStringValue();
      }
      else if (request.IsName("OAuthWebServerCertStoreType"))
      {
        if (request.IsGetter())
          return certStoreType.ToString();

        certStoreType = request.GetIntValue();
      }
      else if (request.IsName("OAuthWebServerCertSubject"))
      {
        if (request.IsGetter())
          return certSubject;

        // Only setting the subject builds the web server certificate, from the store, password and
        // type held at that moment. Set those three first, because changing them later does not
        // rebuild it.
        certSubject = request.GetStringValue();
        SetWebServerCertificate(new Certificate(certStoreType, certStore, certStorePassword, certSubject));
      }
      else if (request.IsName("OAuthWebServerSSLEnabled"))
      {
        if (request.IsGetter())
        {
          if (GetWebServerSslEnabled() == false)
            return "False";

          return "True";
        }

        SetWebServerSslEnabled(request.GetBoolValue());
      }
      else if (request.IsName("OAuthWebServerActive"))
      {
        if (request.IsGetter())
        {
          if (IsWebServerActive() == false)
            return "False";

          return "True";
        }

        // Writing true starts the web server and writing false stops it. The getter asks
        // IsWebServerActive rather than reading a stored flag.
        if (request.GetBoolValue() == true)
          StartWebServer();
        else
          StopWebServer();
      }
      else if (request.IsName("OAuthSSLProvider"))
      {
        if (request.IsGetter())
          return GetSslProvider().ToString();

        SetSslProvider(request.GetIntValue());
      }
      else
        return base.HandleProperty(request);

      // Setters that matched a branch above fall through to this empty string.
      return "";
    }

    public override void NotifyLog(
      int level,
      string message,
      string data)
    {
      // Each relay adds "[OAuth] " to the message and does nothing when no HttpRequestClient owner
      // was given.
      if (httpClient != null)
        httpClient.NotifyLog(
          level, 
          "[OAuth] " + message, 
          data);
    }

    public override void OnTransferError(
      int code,
      string message)
    {
      if (httpClient != null)
        httpClient.OnTransferError(
          code, 
          "[OAuth] " + message);
    }

    public override void NotifyStatus(string message)
    {
      // Status text goes to the owner's NotifyRequestText, not to a method of the same name.
      if (httpClient != null)
        httpClient.NotifyRequestText("[OAuth] " + message);
    }

    private HttpRequestClient httpClient = null;
    private RemoteErrorInfo errorInfo;
    private string accessToken;
    private bool refreshRequired;
    private bool automaticRefresh = true;
    /// <summary>
    /// The initial store bytes come from ConnectionContext.h. Reset in this class does not touch
    /// the four certificate fields, so they survive it.
    /// </summary>
    private byte[] certStore = ConnectionContext.h;
    private string certStorePassword = "";
    private int certStoreType = 0;
    private string certSubject = "";
  }
}
