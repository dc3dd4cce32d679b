/*
 * Builds OAuth request parameters for Azure AD, ADFS and generic OAuth connections, and runs file
 * copy, create and delete operations. AddTokenParams or AddWebAuthParams on an OAuthBase instance
 * drive the OAuth side in a fixed order: ReadConnectionSettings, then SetRequestParameters (which
 * goes through OAuthParameters.AddTokenParameters, AddClientParameters and AddJwtParameters), then
 * URL checks, ValidateCredentials and finally context.IS with the given operation. AzureOAuth
 * overrides the three virtual steps and keeps its endpoint templates in static arrays, which every
 * constructor call rebuilds for all instances. Each file command reads its inputs from the
 * RequestContext, resolves the "file.service" object from it, and writes outputs and log entries
 * back to the context.
 */
using System;
using System.Data;
using EvdeFen.Sql;

namespace SapHana.Metadata {
	/// <summary>
	/// Azure-specific OAuth settings. An endpoint version of "2.0" selects the v2 URL slot and
	/// sends a scope instead of a resource. A configured ADFS server switches every URL to the ADFS
	/// templates.
	/// </summary>
	internal class AzureOAuth : OAuthBase {
		public string AdfsServer;
		/// <summary>
		/// Sent as the resource parameter. When both are set, it wins over Scope in
		/// SetRequestParameters, and ReadConnectionSettings can set it from AzureADResource even
		/// when the v2 endpoint is used.
		/// </summary>
		public string Resource;
		/// <summary>
		/// Filled from the "scope" parameter only by the constructor, and only when the endpoint
		/// version is "2.0".
		/// </summary>
		public string Scope;
		/// <summary>
		/// When true, UpdateEndpointUrls uses the admin-consent template for the authorization URL,
		/// and SetRequestParameters falls back to the CODE grant.
		/// </summary>
		private bool useAdminConsent;
		private string endpointVersion;
		/// <summary>
		/// Read from the connection's authscheme property in ReadConnectionSettings. It later
		/// selects the grant type, the PKCE credential rule and the JWT handling.
		/// </summary>
		private string authScheme;
		/// <summary>
		/// Substituted into the non-ADFS templates. It stays "common" unless ReadConnectionSettings
		/// finds a tenant, and a client-credential grant refuses "common".
		/// </summary>
		public string Tenant = "common";
		/// <summary>
		/// The order matters here. The static templates are rebuilt first, then UpdateEndpointUrls
		/// runs with Tenant still "common" and no ADFS server. For example, endpoint version "2.0"
		/// gives index 1, so the v2 authorize and token templates are used with "common".
		/// ReadConnectionSettings later recomputes the URLs once the tenant and ADFS server are
		/// known.
		/// </summary>
		public AzureOAuth(string resource, OperationParams parameters) {
			this.endpointVersion = parameters.Zo("oauthendpointversion");
			this.OAuthVersion = "2.0";
			string environment = StringUtil.Sy(parameters.Zo("AzureEnvironment"), "GLOBAL");
			// Each array keeps the slot order of the static initializers below: v1 path, v2 path,
			// then the ADFS path. "{0}" is left in place so UpdateEndpointUrls can fill it per
			// tenant or server.
			AzureOAuth.AuthorizeUrls = new string[] {AuthUrlBuilder.GetAuthorizeUrl(environment, "{0}", 1), AuthUrlBuilder.GetAuthorizeUrl(environment, "{0}", 2), "{0}/adfs/oauth2/authorize"};
			AzureOAuth.TokenUrls = new string[] {AuthUrlBuilder.GetTokenUrl(environment, "{0}", 1), AuthUrlBuilder.GetTokenUrl(environment, "{0}", 2), "{0}/adfs/oauth2/token"};
			AzureOAuth.RefreshUrls = new string[] {AuthUrlBuilder.GetTokenUrl(environment, "{0}", 1), AuthUrlBuilder.GetTokenUrl(environment, "{0}", 2), "{0}/adfs/oauth2/token"};
			// Has only the two non-ADFS slots, which is enough because UpdateEndpointUrls reads it
			// only in the branch where the index is 0 or 1.
			AzureOAuth.AdminConsentUrls = new string[] {AuthUrlBuilder.GetAdminConsentUrl(environment, "{0}", 1), AuthUrlBuilder.GetAdminConsentUrl(environment, "{0}", 2)};
			// Runs before ReadConnectionSettings so the URL fields are populated even if no tenant
			// or ADFS server is configured later.
			this.UpdateEndpointUrls();
			AzureOAuth.SetErrorPaths(parameters);
			// With "2.0" the constructor stops after reading the scope, so Resource is left unset
			// and the resource argument is ignored.
			if (StringUtil.SD(this.endpointVersion, "2.0")) {
				this.Scope = parameters.Zo("scope");
				return;
			}
			this.Resource = resource;
		}
		/// <summary>
		/// Registers where the error description and error codes sit in the JSON error response.
		/// Both the constructor and outside callers use it.
		/// </summary>
		public static void SetErrorPaths(OperationParams parameters) {
			parameters.Io("errormessagepath", "/json/error_description");
			parameters.Io("errorcodepath", "/json/error_codes");
		}
		/// <summary>
		/// Templates in force before any AzureOAuth is constructed. "{0}" takes the tenant, or the
		/// ADFS server for the third entry.
		/// </summary>
		public static string[] AuthorizeUrls = new string[] {"https://login.microsoftonline.com/{0}/oauth2/authorize", "https://login.microsoftonline.com/{0}/oauth2/v2.0/authorize", "{0}/adfs/oauth2/authorize"};
		public static string[] TokenUrls = new string[] {"https://login.microsoftonline.com/{0}/oauth2/token", "https://login.microsoftonline.com/{0}/oauth2/v2.0/token", "{0}/adfs/oauth2/token"};
		public static string[] RefreshUrls = new string[] {"https://login.microsoftonline.com/{0}/oauth2/token", "https://login.microsoftonline.com/{0}/oauth2/v2.0/token", "{0}/adfs/oauth2/token"};
		public static string[] AdminConsentUrls = new string[] {"https://login.microsoftonline.com/{0}/adminconsent", "https://login.microsoftonline.com/{0}/v2.0/adminconsent"};
		public static string AdfsServerPropertyName = "ADFSServer";
		public static string ApiVersionPropertyName = "ApiVersion";
		public static string IncludeNavigationPropertiesName = "IncludeNavigationProperties";
		public static string AzureTenantPropertyName = "AzureTenant";
		public static string TenantPropertyName = "Tenant";
		public static string UseDeprecatedTenantPropertyName = "UseDeprecatedTenant";
		/// <summary>
		/// Holds the same value as OAuthParameters.DefaultCallbackUrl.
		/// </summary>
		public static string DefaultRedirectUrl = "http://localhost:33333";
		/// <summary>
		/// Runs before SetRequestParameters. base.ReadConnectionSettings is called last, so
		/// explicit OAuthAuthorizationUrl, OAuthAccessTokenUrl and OAuthRefreshTokenURL connection
		/// properties override the URLs computed by UpdateEndpointUrls.
		/// </summary>
		protected internal override void ReadConnectionSettings(RequestContext context, OperationParams parameters) {
			IDataConnection connection = (IDataConnection)context.ZT("connection");
			this.authScheme = connection.GetConnectionProperty("authscheme");
			if (!StringUtil.aYV(connection.GetConnectionProperty("AzureADResource"))) {
				this.Resource = connection.GetConnectionProperty("AzureADResource");
			}
			// The UseDeprecatedTenant parameter gates only the first two tenant sources below.
			bool useDeprecatedTenant = StringUtil.St(parameters.Zo(AzureOAuth.UseDeprecatedTenantPropertyName), true);
			// Tenant is taken from the first source that passes the aYV check, in this order: the
			// connection's Tenant property, the Tenant parameter (both only when
			// useDeprecatedTenant holds), the connection's AzureTenant property, then the
			// AzureTenant parameter. For example, with only AzureTenant="t1" on the connection,
			// Tenant becomes "t1". If none passes, Tenant keeps its current value.
			if (!StringUtil.aYV(connection.GetConnectionProperty(AzureOAuth.TenantPropertyName)) & useDeprecatedTenant) {
				this.Tenant = connection.GetConnectionProperty(AzureOAuth.TenantPropertyName);
			} else if (!StringUtil.aYV(parameters.Zo(AzureOAuth.TenantPropertyName)) & useDeprecatedTenant) {
				this.Tenant = parameters.Zo(AzureOAuth.TenantPropertyName);
			} else if (!StringUtil.aYV(connection.GetConnectionProperty(AzureOAuth.AzureTenantPropertyName))) {
				this.Tenant = connection.GetConnectionProperty(AzureOAuth.AzureTenantPropertyName);
			} else if (!StringUtil.aYV(parameters.Zo(AzureOAuth.AzureTenantPropertyName))) {
				this.Tenant = parameters.Zo(AzureOAuth.AzureTenantPropertyName);
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty(AzureOAuth.AdfsServerPropertyName))) {
				this.AdfsServer = StringUtil.fA(connection.GetConnectionProperty(AzureOAuth.AdfsServerPropertyName), true);
			}
			// Recomputes the URLs so the tenant and ADFS server found above replace the "common"
			// URLs set by the constructor.
			if (!StringUtil.aYV(this.Tenant)) {
				this.UpdateEndpointUrls();
			}
			base.ReadConnectionSettings(context, parameters);
		}
		/// <summary>
		/// Called after ReadConnectionSettings. The base call in the middle overwrites ClientId,
		/// ClientSecret and CallbackUrl, and may replace GrantType, so the grant-type decisions
		/// after it see the final value. The GrantType set here is what AddTokenParams and
		/// AddWebAuthParams then write as "granttype".
		/// </summary>
		protected internal override void SetRequestParameters(RequestContext context, OperationParams parameters) {
			if (this.GrantType == null && !StringUtil.aYV(parameters.Zo("granttype"))) {
				this.GrantType = parameters.Zo("granttype");
			}
			// Resource takes precedence. Scope is sent only when there is no Resource and the
			// grant is not PASSWORD.
			if (!StringUtil.aYV(this.Resource)) {
				parameters.Ik("oauthparam:resource", this.Resource);
				parameters.Ik("param:resource", this.Resource);
			} else if (!StringUtil.aYV(this.Scope) && !StringUtil.SD(this.GrantType, "PASSWORD")) {
				parameters.Ik("oauthparam:scope", this.Scope);
				parameters.Ik("param:scope", this.Scope);
			}
			// Captured before the base call. An AzureADOpenID scheme then sets oauth_use_jwt to
			// "false" after the base call, replacing any value that AddJwtParameters wrote.
			string requestedScheme = StringUtil.Sy(parameters.Zo(""), this.authScheme);
			base.SetRequestParameters(context, parameters);
			if (StringUtil.SD(requestedScheme, "AzureADOpenID")) {
				parameters.Ik("oauth_use_jwt", "false");
			}
			// Placed after the base call because AddClientParameters copies the connection's
			// authscheme into "authscheme". This overwrites that copy with "NONE".
			parameters.Ik("authscheme", "NONE");
			if (this.GrantType != null && StringUtil.SD(this.GrantType, "CLIENT")) {
				if (StringUtil.SD(this.endpointVersion, "2.0")) {
					if (!StringUtil.aYV(this.Scope) && !this.Scope.Contains("/.default") && this.Scope.IndexOf("https://") > -1) {
						string[] scopes = StringUtil.Pg(this.Scope, true, ' ');
						for (int i = 0; i < scopes.Length; i++) {
							if (scopes[i].IndexOf("https://") == 0) {
								string defaultScope = "https://" + StringUtil.aaZ(scopes[i]) + "/.default";
								parameters.Ik("oauthparam:scope", defaultScope);
								parameters.Ik("param:scope", defaultScope);
								break;
							}
						}
					}
					// Set for the v2 client-credential case, as the service-principal branch below
					// also does.
					parameters.Ik("other_options", " ");
				}
				// The client-credential grant needs a concrete tenant, because the "common" URLs
				// set by the constructor are not accepted here.
				if (this.Tenant.Equals("common")) {
					throw new EvaluationException("500", "When the client credential grant type, the Tenant must be specified!");
				}
			}
			// Service-principal schemes always end with the CLIENT grant and return early, so they
			// never reach the CODE fallback below.
			if (StringUtil.SD(this.authScheme, "AzureServicePrincipal") || StringUtil.SD(this.authScheme, "AzureServicePrincipalCert")) {
				this.GrantType = "CLIENT";
				parameters.Ik("other_options", " ");
				parameters.Ik("grant_type", "client");
				return;
			} else if (StringUtil.SD(this.authScheme, "AzurePassword")) {
				string grantType = "PASSWORD";
				string requestedGrantType = parameters.Zo("GrantType");
				if (StringUtil.SD(requestedGrantType, "SAML_1")) {
					grantType = requestedGrantType;
				}
				this.GrantType = grantType;
				return;
			} else if (this.GrantType == null || this.useAdminConsent) {
				this.GrantType = "CODE";
			}
		}
		/// <summary>
		/// Picks the template slot: index 1 for endpoint version "2.0", otherwise 0, and index 2
		/// whenever an ADFS server is set. The ADFS branch ignores both the endpoint version and
		/// admin consent.
		/// </summary>
		private void UpdateEndpointUrls() {
			int urlIndex = StringUtil.SD(this.endpointVersion, "2.0") ? 1 : 0;
			if (!StringUtil.aYV(this.AdfsServer)) {
				urlIndex = 2;
				if (!this.AdfsServer.ToLower().StartsWith("http:") && !this.AdfsServer.ToLower().StartsWith("https:")) {
					this.AdfsServer = "https://" + this.AdfsServer;
				}
				this.AuthorizationUrl = StringUtil.Hx(AzureOAuth.AuthorizeUrls[urlIndex], new string[] { this.AdfsServer });
				this.AccessTokenUrl = StringUtil.Hx(AzureOAuth.TokenUrls[urlIndex], new string[] { this.AdfsServer });
				this.RefreshTokenUrl = StringUtil.Hx(AzureOAuth.RefreshUrls[urlIndex], new string[] { this.AdfsServer });
				return;
			} else {
				// Only the authorization URL switches to the admin-consent template. The token and
				// refresh URLs always use the tenant token templates.
				this.AuthorizationUrl = this.useAdminConsent ? StringUtil.Hx(AzureOAuth.AdminConsentUrls[urlIndex], new string[] { this.Tenant }) : StringUtil.Hx(AzureOAuth.AuthorizeUrls[urlIndex], new string[] { this.Tenant });
				this.AccessTokenUrl = StringUtil.Hx(AzureOAuth.TokenUrls[urlIndex], new string[] { this.Tenant });
				this.RefreshTokenUrl = StringUtil.Hx(AzureOAuth.RefreshUrls[urlIndex], new string[] { this.Tenant });
				return;
			}
		}
		/// <summary>
		/// Checked just before the operation runs, after SetRequestParameters has filled ClientId
		/// and ClientSecret. Nothing is required when a JWT certificate is set or the grant is
		/// PASSWORD or SAML_1. The AzureADPKCE scheme needs only a client id, and every other case
		/// needs both the client id and the secret.
		/// </summary>
		protected internal override void ValidateCredentials() {
			if (StringUtil.aYV(this.JwtCertificate) && !StringUtil.SD(this.GrantType, "PASSWORD") && !StringUtil.SD(this.GrantType, "SAML_1")) {
				bool usePkce = StringUtil.SD("AzureADPKCE", this.authScheme);
				if (usePkce && StringUtil.aYV(base.ClientId)) {
					throw ErrorFactory.G("GetOAuthAccessToken", "The OAuthClientId value must be specified.", new object[] {});
				}
				if (!usePkce) {
					if (StringUtil.aYV(base.ClientId) || StringUtil.aYV(this.ClientSecret)) {
						throw ErrorFactory.G("GetOAuthAccessToken", "The OAuthClientId and OAuthClientSecret values must be specified.", new object[] {});
					}
				}
			}
		}
	} // AzureOAuth
} // SapHana.Metadata

namespace SapHana.Metadata {
	/// <summary>
	/// Generic OAuth settings. ReadConnectionSettings fills them from connection properties,
	/// SetRequestParameters copies them into the request, and AddTokenParams or AddWebAuthParams
	/// run the sequence and start the operation.
	/// </summary>
	internal class OAuthBase {
		public OAuthBase() {
		}

		/// <summary>
		/// Copied from the static OAuthParameters value when the instance is created. It is the
		/// last fallback for callback_url in AddClientParameters.
		/// </summary>
		public string DefaultCallbackUrl = OAuthParameters.DefaultCallbackUrl;
		public string CallbackUrl;
		public string ClientId;
		public string ClientSecret;
		public string GrantType;
		public string OAuthVersion;
		public string AuthorizationUrl;
		public string AccessTokenUrl;
		public string RequestTokenUrl;
		public string RefreshTokenUrl;
		public string EmbeddedClientSecret;
		public string EmbeddedClientId;
		public string JwtCertificate;
		public bool UseCDataCallback;
		/// <summary>
		/// Runs the web-authorization sequence with a new OAuth1Operation.
		/// </summary>
		public void ProcessWebRequest(RequestContext context, OperationParams parameters) {
			this.AddWebAuthParams(context, parameters, new OAuth1Operation());
		}
		/// <summary>
		/// Runs the token sequence with a new OAuth2Operation.
		/// </summary>
		public void ProcessTokenRequest(RequestContext context, OperationParams parameters) {
			this.AddTokenParams(context, parameters, new OAuth2Operation());
		}
		/// <summary>
		/// Refreshes an access token with the refresh token given ("oauthrefreshtoken") at the
		/// refresh token URL (or the access token URL) of these settings.
		/// </summary>
		public virtual OAuthManager.ITokenSource ExchangeRefreshToken(System.Collections.IDictionary parameters) {
			// RefreshTokenUrl is preferred and AccessTokenUrl is the fallback. If neither passes
			// the aYV check, an EvaluationException is thrown before any request is built.
			string url = StringUtil.Sy(this.RefreshTokenUrl, this.AccessTokenUrl);
			if (StringUtil.aYV(url)) {
				throw new EvaluationException("RefreshOAuthAccessToken", "No token URL is set to refresh the access token with.");
			}
			// A fresh parameter set is built, so no connection settings are applied here.
			// client_id and client_secret come from the fields, which are only filled by an
			// earlier SetRequestParameters call.
			OperationParams request = new OperationParams();
			request.Ik("granttype", "REFRESH");
			request.Ik("OAuthAccessTokenUrl", url);
			request.Ik("refresh_token", (string)parameters["oauthrefreshtoken"]);
			request.Ik("client_id", this.ClientId);
			request.Ik("client_secret", this.ClientSecret);
			RequestContext context = new RequestContext();
			context.IS(new OAuth2Operation(), request);
			return new OAuthManager.ResponseTokenSource(context.Outputs.Mr(0));
		}
		/// <summary>
		/// Each connection property replaces the current field only when it passes the aYV check,
		/// so values set earlier, such as the URLs an AzureOAuth computes, survive when the
		/// property is missing.
		/// </summary>
		protected internal virtual void ReadConnectionSettings(RequestContext context, OperationParams parameters) {
			IDataConnection connection = (IDataConnection)context.ZT("connection");
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthVersion"))) {
				this.OAuthVersion = connection.GetConnectionProperty("OAuthVersion");
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthAuthorizationUrl"))) {
				this.AuthorizationUrl = connection.GetConnectionProperty("OAuthAuthorizationUrl");
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthAccessTokenUrl"))) {
				this.AccessTokenUrl = connection.GetConnectionProperty("OAuthAccessTokenUrl");
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthRequestTokenUrl"))) {
				this.RequestTokenUrl = connection.GetConnectionProperty("OAuthRequestTokenUrl");
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthRefreshTokenURL"))) {
				this.RefreshTokenUrl = connection.GetConnectionProperty("OAuthRefreshTokenURL");
			}
			// A recognised authscheme decides the grant type before OAuthGrantType is consulted.
			// For example, authscheme OAuthClient gives "Client" even when OAuthGrantType is also
			// set.
			if (!StringUtil.aYV(connection.GetConnectionProperty("authscheme")) && (StringUtil.SD("AzurePassword", connection.GetConnectionProperty("authscheme")) || StringUtil.SD("OAuthPassword", connection.GetConnectionProperty("authscheme")))) {
				this.GrantType = "Password";
			} else if (!StringUtil.aYV(connection.GetConnectionProperty("authscheme")) && StringUtil.SD("OAuthClient", connection.GetConnectionProperty("authscheme"))) {
				this.GrantType = "Client";
			} else if (!StringUtil.aYV(connection.GetConnectionProperty("authscheme")) && StringUtil.SD("OAuthImplicit", connection.GetConnectionProperty("authscheme"))) {
				this.GrantType = "Implicit";
			} else if (!StringUtil.aYV(connection.GetConnectionProperty("authscheme")) && StringUtil.SD("OAuthSAML1", connection.GetConnectionProperty("authscheme"))) {
				this.GrantType = "SAML_1";
			} else if (!StringUtil.aYV(connection.GetConnectionProperty("authscheme")) && StringUtil.SD("OAuthSAML2", connection.GetConnectionProperty("authscheme"))) {
				this.GrantType = "SAML_2";
			} else if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthGrantType"))) {
				this.GrantType = connection.GetConnectionProperty("OAuthGrantType");
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("oauthjwtcert"))) {
				this.JwtCertificate = connection.GetConnectionProperty("oauthjwtcert");
			}
		}
		/// <summary>
		/// Both "version" and "oauthversion" get OAuthVersion here, but AddTokenParameters then
		/// sets "version" to "2.0". Only "oauthversion" keeps the configured value.
		/// </summary>
		protected internal virtual void SetRequestParameters(RequestContext context, OperationParams parameters) {
			parameters.Ik("version", this.OAuthVersion);
			parameters.Ik("OAuthAuthorizationUrl", this.AuthorizationUrl);
			parameters.Ik("OAuthAccessTokenUrl", this.AccessTokenUrl);
			parameters.Ik("oauthversion", this.OAuthVersion);
			parameters.Ik("useCDataCallback", this.UseCDataCallback.ToString() ?? "");
			OAuthParameters.AddTokenParameters((IDataConnection)context.ZT("connection"), parameters, this.EmbeddedClientId, this.EmbeddedClientSecret, this.DefaultCallbackUrl);
			// Reads back what AddClientParameters resolved, so the fields hold the chosen
			// credentials (including embedded ones) and the final callback URL. That URL is the
			// fixed redirect when the original was moved to "state".
			this.ClientId = parameters.Zo("client_id");
			this.ClientSecret = parameters.Zo("client_secret");
			this.CallbackUrl = parameters.Zo("callback_url");
			parameters.Ik("callbackurl", this.CallbackUrl);
			// A granttype value on the context wins over one in the parameters. If neither passes
			// the check, GrantType is left unchanged.
			if (!StringUtil.aYV(context.Zj("granttype"))) {
				this.GrantType = context.Zj("granttype");
				return;
			} else if (!StringUtil.aYV(parameters.Zo("granttype"))) {
				this.GrantType = parameters.Zo("granttype");
			}
		}
		/// <summary>
		/// granttype is written only after SetRequestParameters, so overrides such as AzureOAuth's
		/// final grant choice are what get sent. Credentials are validated last, just before
		/// context.IS, because they are known only after SetRequestParameters.
		/// </summary>
		protected internal void AddTokenParams(RequestContext context, OperationParams parameters, ServiceOperation operation) {
			this.ReadConnectionSettings(context, parameters);
			this.SetRequestParameters(context, parameters);
			parameters.Ik("granttype", this.GrantType);
			// OAuth 1.0 also needs a request-token URL. The check uses the OAuthVersion field, not
			// the OAuthVersion context value copied into the parameters further down.
			if (!StringUtil.aYV(this.OAuthVersion) && this.OAuthVersion.Equals("1.0") && StringUtil.aYV(this.RequestTokenUrl)) {
				throw ErrorFactory.G("GetOAuthAccessToken", "The OAuthRequestTokenURL must be specified when using OAuth version 1.0.", new object[] {});
			}
			if (StringUtil.aYV(this.AccessTokenUrl)) {
				throw ErrorFactory.G("GetOAuthAccessToken", "The OAuthAccessTokenURL must be specified.", new object[] {});
			}
			// For a refresh, the token endpoint sent is replaced by the refresh URL when one is
			// set. For example, with GrantType "REFRESH" and RefreshTokenUrl "r",
			// OAuthAccessTokenUrl becomes "r".
			if (StringUtil.SD("REFRESH", this.GrantType) && !StringUtil.aYV(this.RefreshTokenUrl)) {
				parameters.Ik("OAuthAccessTokenUrl", this.RefreshTokenUrl);
			}
			if (!StringUtil.aYV(context.Zj("AuthToken"))) {
				parameters.Ik("AuthToken", context.Zj("AuthToken"));
			}
			if (!StringUtil.aYV(context.Zj("AuthSecret"))) {
				parameters.Ik("AuthSecret", context.Zj("AuthSecret"));
			}
			if (!StringUtil.aYV(context.Zj("OAuthVersion"))) {
				parameters.Ik("OAuthVersion", context.Zj("OAuthVersion"));
			}
			this.ValidateCredentials();
			context.IS(operation, parameters);
		}
		/// <summary>
		/// Same sequence as AddTokenParams, and it also forwards the authmode, Verifier and State
		/// values from the context.
		/// </summary>
		protected internal void AddWebAuthParams(RequestContext context, OperationParams parameters, ServiceOperation operation) {
			this.ReadConnectionSettings(context, parameters);
			this.SetRequestParameters(context, parameters);
			parameters.Ik("granttype", this.GrantType);
			if (!StringUtil.aYV(this.OAuthVersion) && this.OAuthVersion.Equals("1.0") && StringUtil.aYV(this.RequestTokenUrl)) {
				throw ErrorFactory.G("GetOAuthAccessToken", "The OAuthRequestTokenURL must be specified when using OAuth version 1.0.", new object[] {});
			}
			if (StringUtil.aYV(this.AccessTokenUrl)) {
				throw ErrorFactory.G("GetOAuthAccessToken", "The OAuthAccessTokenURL must be specified.", new object[] {});
			}
			// Unlike AddTokenParams, this uses an exact, case-sensitive match on "REFRESH".
			if ("REFRESH".Equals(this.GrantType) && !StringUtil.aYV(this.RefreshTokenUrl)) {
				parameters.Ik("OAuthAccessTokenUrl", this.RefreshTokenUrl);
			}
			// authmode is normalised: "web" in any casing becomes "Web", and any other value that
			// passes the check becomes "App".
			if (!StringUtil.aYV(context.Zj("authmode"))) {
				if (context.Zj("authmode").ToLower().Equals("web")) {
					parameters.Ik("authmode", "Web");
				} else {
					parameters.Ik("authmode", "App");
				}
			}
			if (!StringUtil.aYV(context.Zj("Verifier"))) {
				parameters.Ik("verifier", context.Zj("Verifier"));
			}
			if (!StringUtil.aYV(context.Zj("AuthToken"))) {
				parameters.Ik("AuthToken", context.Zj("AuthToken"));
			}
			if (!StringUtil.aYV(context.Zj("AuthSecret"))) {
				parameters.Ik("AuthSecret", context.Zj("AuthSecret"));
			}
			if (!StringUtil.aYV(context.Zj("State"))) {
				parameters.Ik("State", context.Zj("State"));
			}
			if (!StringUtil.aYV(context.Zj("OAuthVersion"))) {
				parameters.Ik("OAuthVersion", context.Zj("OAuthVersion"));
			}
			this.ValidateCredentials();
			context.IS(operation, parameters);
		}
		/// <summary>
		/// Base rule: unless a JWT certificate is set or the grant is PASSWORD or SAML_1, both the
		/// client id and the secret are required.
		/// </summary>
		protected internal virtual void ValidateCredentials() {
			if (StringUtil.aYV(this.JwtCertificate) && !StringUtil.SD(this.GrantType, "PASSWORD") && !StringUtil.SD(this.GrantType, "SAML_1")) {
				if (StringUtil.aYV(this.ClientId) || StringUtil.aYV(this.ClientSecret)) {
					throw ErrorFactory.G("GetOAuthAccessToken", "The OAuthClientId and OAuthClientSecret values must be specified.", new object[] {});
				}
			}
		}
	} // OAuthBase
} // SapHana.Metadata

namespace SapHana.Metadata {
	/// <summary>
	/// Static helpers that fill a parameter set from connection properties. AddTokenParameters
	/// calls AddClientParameters, which calls AddJwtParameters, so one call applies all three
	/// groups.
	/// </summary>
	internal class OAuthParameters {
		public OAuthParameters() {
		}
		public static string DefaultCallbackUrl = "http://localhost:33333";
		/// <summary>
		/// For both the access token and the refresh token, a value already in the parameters wins
		/// over the connection property.
		/// </summary>
		public static void AddTokenParameters(IDataConnection connection, OperationParams parameters, string embeddedClientId, string embeddedClientSecret, string defaultCallbackUrl) {
			if (!StringUtil.aYV(parameters.Zo("OAuthAccessToken"))) {
				parameters.Ik("token", parameters.Zo("OAuthAccessToken"));
			} else if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthAccessToken"))) {
				parameters.Ik("token", connection.GetConnectionProperty("OAuthAccessToken"));
			}
			if (!StringUtil.aYV(parameters.Zo("OAuthRefreshToken"))) {
				parameters.Ik("refresh_token", parameters.Zo("OAuthRefreshToken"));
			} else if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthRefreshToken"))) {
				parameters.Ik("refresh_token", connection.GetConnectionProperty("OAuthRefreshToken"));
			}
			// Always written, replacing the "version" that OAuthBase.SetRequestParameters set just
			// before.
			parameters.Ik("version", "2.0");
			OAuthParameters.AddClientParameters(connection, parameters, embeddedClientId, embeddedClientSecret, defaultCallbackUrl);
		}
		public static void AddClientParameters(IDataConnection connection, OperationParams parameters, string embeddedClientId, string embeddedClientSecret, string defaultCallbackUrl) {
			// The connection's scope is used only when the parameters do not already carry one.
			if (StringUtil.aYV(parameters.Zo("scope")) && !StringUtil.aYV(connection.GetConnectionProperty("scope"))) {
				parameters.Ik("scope", connection.GetConnectionProperty("scope"));
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthLaunchBrowserCmd"))) {
				parameters.Ik("launch_browser_cmd", connection.GetConnectionProperty("OAuthLaunchBrowserCmd"));
			}
			// callback_url resolves in this order: the CallbackUrl parameter, the CallbackUrl
			// connection property, then the defaultCallbackUrl argument. The redirect swaps below
			// read this value, so they must come after it.
			if (!StringUtil.aYV(parameters.Zo("CallbackUrl"))) {
				parameters.Ik("callback_url", parameters.Zo("CallbackUrl"));
			} else if (!StringUtil.aYV(connection.GetConnectionProperty("CallbackUrl"))) {
				parameters.Ik("callback_url", connection.GetConnectionProperty("CallbackUrl"));
			} else {
				parameters.Ik("callback_url", defaultCallbackUrl);
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("oauthclientid"))) {
				parameters.Ik("client_id", connection.GetConnectionProperty("oauthclientid"));
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("oauthclientsecret"))) {
				parameters.Ik("client_secret", connection.GetConnectionProperty("oauthclientsecret"));
			}
			// The embedded-credential path runs only when both the client id and the secret are
			// missing from the connection. If just one of them is set, this branch is skipped.
			if (StringUtil.aYV(connection.GetConnectionProperty("oauthclientid")) && StringUtil.aYV(connection.GetConnectionProperty("oauthclientsecret"))) {
				// When the connection's app property matches the checked value and the callback
				// flag is off, the caller must supply its own credentials.
				if (StringUtil.SD(connection.GetConnectionProperty("CDataApp"), "CloudHub") && !StringUtil.St(parameters.Zo("UseCDataCallback"), false)) {
					throw new EvaluationException("OAuthException", "Custom OAuth credentials must be specified.");
				}
				// Decrypted embedded credentials are cached on the connection under these keys, so
				// decryption happens only on the first call for that connection. Later calls reuse
				// the cached values.
				string storedClientId = connection.GetConnectionProperty("_embedded_clientid");
				string storedClientSecret = connection.GetConnectionProperty("_embedded_clientsecret");
				byte[] key = System.Text.Encoding.UTF8.GetBytes("KEY_PLACEHOLDER");
				string clientId = "";
				string clientSecret = "";
				if (!StringUtil.aYV(embeddedClientId)) {
					if (StringUtil.aYV(storedClientId)) {
						// Any failure while decrypting is rethrown as an EvaluationException
						// carrying aMI of the exception.
						try {
							clientId = StringUtil.aMx(CryptoHelper.Decrypt(StringUtil.aMx(key), embeddedClientId));
							if (!StringUtil.aYV(embeddedClientSecret)) {
								clientSecret = StringUtil.aMx(CryptoHelper.Decrypt(StringUtil.aMx(key), embeddedClientSecret));
							}
							connection.SetConnectionProperty("_embedded_clientid", clientId);
							connection.SetConnectionProperty("_embedded_clientsecret", clientSecret);
						} catch (System.Exception ex) {
							throw new EvaluationException("", StringUtil.aMI(ex));
						}
					} else {
						clientId = storedClientId;
						clientSecret = storedClientSecret;
					}
				}
				// Written even when embeddedClientId fails the check, in which case both values
				// are empty strings.
				parameters.Ik("client_id", clientId);
				parameters.Ik("client_secret", clientSecret);
				parameters.Ik("IsCDataOAuth", "true");
				// With the callback flag on, the resolved callback URL is kept in "state" and
				// callback_url is replaced with the fixed redirect.
				if (StringUtil.St(parameters.Zo("UseCDataCallback"), false)) {
					parameters.Ik("state", parameters.Zo("callback_url"));
					parameters.Ik("callback_url", "https://oauth.callback.example/oauth/");
				}
			} else if (StringUtil.SD(connection.GetConnectionProperty("CDataApp"), "CloudHub")) {
				parameters.Ik("IsCDataOAuth", "true");
				parameters.Ik("state", parameters.Zo("callback_url"));
				parameters.Ik("callback_url", "https://oauth.callback.example/oauth/");
			}
			// Copied into the parameters here. AzureOAuth.SetRequestParameters overwrites it with
			// "NONE" afterwards.
			if (!StringUtil.aYV(connection.GetConnectionProperty("authscheme"))) {
				parameters.Ik("authscheme", connection.GetConnectionProperty("authscheme"));
			}
			OAuthParameters.AddJwtParameters(connection, parameters);
		}
		/// <summary>
		/// Each JWT connection property is copied to its request key only when it passes the aYV
		/// check. The authscheme then decides the cert-store flags.
		/// </summary>
		public static void AddJwtParameters(IDataConnection connection, OperationParams parameters) {
			if (!StringUtil.aYV(connection.GetConnectionProperty("oauthusejwt"))) {
				parameters.Ik("oauth_use_jwt", connection.GetConnectionProperty("oauthusejwt"));
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthJWTIssuer"))) {
				parameters.Ik("jwt_issuer", connection.GetConnectionProperty("OAuthJWTIssuer"));
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthJWTSubject"))) {
				parameters.Ik("jwt_subject", connection.GetConnectionProperty("OAuthJWTSubject"));
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthJWTValidityTime"))) {
				parameters.Ik("jwt_validity_time", connection.GetConnectionProperty("OAuthJWTValidityTime"));
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthJWTCertType"))) {
				parameters.Ik("jwt_cert_store_type", connection.GetConnectionProperty("OAuthJWTCertType"));
			}
			string certStore = connection.GetConnectionProperty("OAuthJWTCert");
			if (!StringUtil.aYV(certStore)) {
				parameters.Ik("jwt_cert_store", certStore);
			}
			string scheme = connection.GetConnectionProperty("authscheme");
			// Because && binds tighter than ||, "OAuthJWT" sets both flags whatever the
			// certificate is, while "auto" needs a certificate store. For example, scheme "auto"
			// with an empty OAuthJWTCert sets neither flag.
			if (StringUtil.SD(scheme, "OAuthJWT") || StringUtil.SD(scheme, "auto") && !StringUtil.aYV(certStore)) {
				parameters.Ik("oauth_use_jwt", "true");
				parameters.Ik("oauth_use_jwt_cert_store", "true");
			} else if (StringUtil.SD(scheme, "AzureServicePrincipalCert") || StringUtil.SD(scheme, "AzureServicePrincipal") && !StringUtil.aYV(certStore)) {
				parameters.Ik("oauth_use_jwt_cert_store", "true");
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthJWTCertPassword"))) {
				parameters.Ik("jwt_cert_store_password", connection.GetConnectionProperty("OAuthJWTCertPassword"));
			}
			if (!StringUtil.aYV(connection.GetConnectionProperty("OAuthJWTCertSubject"))) {
				parameters.Ik("jwt_cert_subject", connection.GetConnectionProperty("OAuthJWTCertSubject"));
			}
		}
	} // OAuthParameters
} // SapHana.Metadata

namespace SapHana.Metadata {
	/// <summary>
	/// Copies a file, or the contents of a directory, to a destination. ExecuteCopy fills the
	/// fields and CopyFile and CopyDirectory read them, so they hold per-call state.
	/// </summary>
	internal class FileCopyCommand : ServiceOperation {
		public FileCopyCommand() {
		}
		internal string SourcePath;
		internal string Mask;
		internal bool SourceIsFile;
		internal bool Force;
		internal bool Recurse;
		internal RequestContext Context;
		internal DirectoryFileService FileService;
		/// <summary>
		/// Describes the operation's inputs and outputs: force, source, destination, mask and
		/// recurse in, and the full source and destination paths out.
		/// </summary>
		public string GetMetadataXml() {
			return "<rsb:info desc='Copies a file or directory to the path specified.'><ns prefix='file' name='http://www.fileops.example/ns?FileOps/2.0'/><input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/><input name=source desc='The name of the file to be copied.' required=true/><input name=destination desc='The name of the file after copying.' required=true/><input name=mask desc='The pattern that will be used to select the entries to be copied.' default='*'/><input name=recurse desc='Recursively copy files and directories. In this case the destination is assumed to be a directory.' values='false,true' defaul='false'/><output name=source desc='The full path of the source file.'/><output name=destination desc='The full path of the destination file.'/></rsb:info>";
		}
		/// <summary>
		/// Validates the source and destination, works out the source directory and mask, decides
		/// between file and directory mode, and prepares the destination before copying. Force both
		/// creates missing directories and allows overwriting in CopyFile.
		/// </summary>
		public void ExecuteCopy(RequestContext context) {
			this.Context = context;
			this.SourceIsFile = false;
			this.Force = AuthModeChecker.G(context.Zj("force"));
			this.Recurse = AuthModeChecker.G(context.Zj("recurse"));
			string source, destination;
			DirectoryFileService fileService;
			try {
				// Both paths go through a UTF-8 round trip after context.ZS, and any failure there
				// becomes a "file:copy" error.
				source = FileCommandHelper.ReEncode(context.ZS(context.Zj("source")), "utf-8");
				destination = FileCommandHelper.ReEncode(context.ZS(context.Zj("destination")), "utf-8");
			} catch (System.Exception ex) {
				throw new EvaluationException("file:copy", FileCommandHelper.GetExceptionMessage(ex));
			}
			this.Mask = context.Zj("mask");
			fileService = (FileSystemService)context.Zl("file.service");
			this.FileService = fileService;
			// The comparison is an exact, case-sensitive string match.
			if (source.Equals(destination)) {
				FileCommandHelper.ThrowError("The source path must be different from the destination.");
			}
			// A '*' or '?' in the source means the source carries its own mask. SourcePath keeps
			// only the text before the last FileInfoReader.B(), and the mask comes from
			// fileService.Zx of the full source. A mask input other than "*" is rejected in this
			// case.
			if (source.IndexOf('*') != -1 || source.IndexOf('?') != -1) {
				if (this.Mask == null || this.Mask.Equals("*")) {
					this.SourcePath = source;
					string path = this.SourcePath;
					int separatorIndex = path.LastIndexOf(FileInfoReader.B());
					if (separatorIndex != -1) {
						this.SourcePath = StringHelper2.L(path, 0, separatorIndex);
					}
					try {
						this.Mask = fileService.Zx(source);
					} catch (System.IO.IOException) {
						throw new EvaluationException("file:copy", "Could not get source mask");
					}
				} else {
					FileCommandHelper.ThrowError("Mask cannot be repeated both as part of the source path and as an input attribute.");
				}
			} else {
				this.SourcePath = source;
				// The IOException thrown when gj is false lands in the same catch as real I/O
				// failures, so both give the "does not exist" message. Only a "file" type sets
				// SourceIsFile; wildcard sources always take the directory path.
				try {
					if (fileService.gj(this.SourcePath, "")) {
						if (fileService.gM(this.SourcePath, "").Equals("file")) {
							this.SourceIsFile = true;
						}
					} else {
						throw new System.IO.IOException();
					}
				} catch (System.IO.IOException) {
					FileCommandHelper.ThrowError("The source \"" + this.SourcePath + "\" specified in file copy does not exist.");
				}
			}
			if (this.SourceIsFile) {
				// The parent of the destination is the text before its last FileInfoReader.B().
				// Without that separator the whole destination is checked as the directory.
				string destinationDir = destination;
				int separatorIndex = destinationDir.LastIndexOf(FileInfoReader.B());
				if (separatorIndex != -1) {
					destinationDir = StringHelper2.L(destinationDir, 0, separatorIndex);
				}
				try {
					if (!fileService.gj(destinationDir, "")) {
						if (this.Force) {
							fileService.gY(destinationDir, "f");
						} else {
							FileCommandHelper.ThrowError("The destination directory \"" + destinationDir + "\" does not exist.");
						}
					}
					this.CopyFile(this.SourcePath, destination);
				} catch (System.IO.IOException ex) {
					FileCommandHelper.ThrowWrappedError(ex, "Unable to copy file \"" + this.SourcePath + "\" to \"" + destination + "\". Error: " + FileCommandHelper.GetExceptionMessage(ex) + ".");
				}
			} else {
				try {
					// Several source entries cannot go into an existing file, so a destination
					// that is a file is rejected. A missing destination directory is created only
					// with Force.
					if (fileService.gM(destination, "").Equals("file") && fileService.gj(destination, "")) {
						FileCommandHelper.ThrowError("The source specfied can be one or more files which cannot be copied to a single file.");
					}
					if (!fileService.gj(destination, "")) {
						if (this.Force) {
							fileService.gY(destination, "f");
						} else {
							FileCommandHelper.ThrowError("The destination directory \"" + destination + "\" does not exist.");
						}
					}
					this.CopyDirectory(this.SourcePath, destination);
				} catch (System.IO.IOException ex) {
					FileCommandHelper.ThrowWrappedError(ex, "Unable to copy directory \"" + this.SourcePath + "\" to \"" + destination + "\". Error: " + FileCommandHelper.GetExceptionMessage(ex) + ".");
				}
			}
		}
		/// <summary>
		/// An existing destination file is overwritten only when Force is set; otherwise an
		/// IOException is thrown and ExecuteCopy wraps it. Each copied file sets the source and
		/// destination outputs, so the last file copied wins.
		/// </summary>
		private void CopyFile(string source, string destination) {
			if (this.FileService.gj(destination, "") && this.FileService.gM(destination, "").Equals("file") && !this.Force) {
				throw new System.IO.IOException("Cannot overwrite existing file " + destination);
			}
			this.FileService.pS(source, destination, "f");
			this.Context.Ij("source", source);
			this.Context.Ij("destination", destination);
			this.Context.IM(source, "File \"" + source + "\" was copied to \"" + destination + "\" on " + FileCommandHelper.GetTimestamp() + ".");
		}
		/// <summary>
		/// Lists every entry of the source. A missing subdirectory is created and logged even
		/// without Recurse, so without it subdirectories are created empty one level down. Files
		/// are copied only when Mask is null or uN accepts the entry name.
		/// </summary>
		private void CopyDirectory(string source, string destination) {
			FileEntry[] entries = this.FileService.pc(source, "*", "all");
			for (int i = 0; i < entries.Length; i++) {
				FileEntry entry = entries[i];
				string target = AttributeNames.uH(destination, entry.h);
				if (entry.X.Equals("dir")) {
					if (!this.FileService.gj(target, "")) {
						this.FileService.gY(target, "f");
						this.Context.Ij("source", entry.W);
						this.Context.Ij("destination", target);
						this.Context.IM(entry.W, "Directory \"" + entry.W + "\" was copied to \"" + target + "\" on " + FileCommandHelper.GetTimestamp() + ".");
					}
					if (this.Recurse) {
						this.CopyDirectory(entry.W, target);
					}
				} else if (entry.X.Equals("file")) {
					if (this.Mask == null || AttributeNames.uN(entry.h, this.Mask)) {
						this.CopyFile(entry.W, target);
					}
				}
			}
		}
	} // FileCopyCommand

	/// <summary>
	/// Shared helpers for the file commands: error raising, timestamps and text re-encoding.
	/// </summary>
	internal sealed class FileCommandHelper {
		public FileCommandHelper() {
		}

		public static string GetExceptionMessage(System.Exception ex) {
			return ex.Message;
		}
		public static string GetTimestamp() {
			return DateTimeValue.v().aaS("s");
		}
		public static void ThrowError(string message) {
			// Raises an EvaluationException with a null code and the given message.
			throw new EvaluationException(null, message);
		}
		/// <summary>
		/// An EvaluationException passes through unchanged. Any other exception is replaced by a
		/// new one carrying only the given message.
		/// </summary>
		public static void ThrowWrappedError(System.Exception ex, string message) {
			if (ex is EvaluationException) {
				throw (EvaluationException)ex;
			}
			throw new EvaluationException(null, message);
		}
		/// <summary>
		/// Encodes the value and decodes it again with the same encoding. Well-formed text comes
		/// back unchanged, but characters the encoding cannot represent, such as lone surrogates in
		/// UTF-8, are replaced by the encoder's fallback character.
		/// </summary>
		public static string ReEncode(string value, string encoding) {
			return FileCommandHelper.DecodeBytes(System.Text.Encoding.GetEncoding(encoding).GetBytes(value), encoding);
		}
		public static string DecodeBytes(byte[] bytes, string encoding) {
			return System.Text.Encoding.GetEncoding(encoding).GetString(bytes);
		}
	} // FileCommandHelper

	/// <summary>
	/// Writes text data to a file. The open mode is built from the mode and force inputs, and the
	/// created path and timestamp are reported.
	/// </summary>
	internal class FileCreateCommand : ServiceOperation {
		private bool force;
		public string GetMetadataXml() {
			return "<rsb:info desc='Creates a text file, and optionally writes to it.'><ns prefix='file' name='http://www.fileops.example/ns?FileOps/2.0'/><input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/><input name=file desc='The name of the file to be created.' required=true/><input name=data desc='The data to be written in the file.' default=''/><input name=mode desc='The mode of writing.' values='truncate,append' default='truncate'/><input name=encoding desc='The encoding of the file.' default='UTF-8' /><output name=file desc='The full path of the file created.'/><output name=cdate desc='The creation date of the file.'/></rsb:info>";
		}
		/// <summary>
		/// A missing mode means neither truncate nor append, so the open mode is plain "w" with
		/// truncate set to false.
		/// </summary>
		public void ExecuteCreate(RequestContext context) {
			string path;
			try {
				path = FileCommandHelper.ReEncode(context.ZS(context.Zj("file")), "utf-8");
			} catch (System.Exception ex) {
				throw new EvaluationException("file:create", FileCommandHelper.GetExceptionMessage(ex));
			}
			FileService fileService = (FileSystemService)context.Zl("file.service");
			string fileName;
			try {
				fileName = fileService.Zx(path);
			} catch (System.IO.IOException ex) {
				throw new EvaluationException("file:create", FileCommandHelper.GetExceptionMessage(ex));
			}
			this.force = AuthModeChecker.G(context.Zj("force"));
			// Rejects a name from Zx that is null, empty or ".".
			if (fileName == null || fileName.Equals("") || fileName.Equals(".")) {
				FileCommandHelper.ThrowError("The file name specified \"" + fileName + "\" is not a valid file name.");
			}
			string data = context.Zj("data");
			string mode = context.Zj("mode");
			string encoding = context.Zj("encoding").ToUpper();
			if (mode == null) {
				mode = "";
			}
			bool truncate = false;
			if (mode.Equals("truncate")) {
				truncate = true;
			}
			bool append = mode.Equals("append");
			// The mode string is built up step by step. For example, mode "append" with force
			// gives "w+f" with truncate false, and mode "truncate" without force gives "w" with
			// truncate true.
			string openMode = "w";
			if (append) {
				openMode += "+";
			}
			if (this.force) {
				openMode += "f";
			}
			try {
				// The data is converted with the requested encoding before the file is opened.
				// Only IOExceptions from converting, opening or writing become the "Unable to
				// write data" error.
				byte[] bytes = System.Text.Encoding.GetEncoding(encoding).GetBytes(data);
				ReadableStream stream = (ReadableStream)fileService.Ta(path, openMode, truncate);
				stream.aST(bytes);
				stream.aMw();
			} catch (System.IO.IOException ex) {
				string message = FileCommandHelper.GetExceptionMessage(ex);
				FileCommandHelper.ThrowError("Unable to write data to \"" + path + "\". Error: " + message + ".");
			}
			// cdate and the log message each call GetTimestamp separately.
			context.Ij("file", path);
			context.Ij("cdate", FileCommandHelper.GetTimestamp());
			context.IM("File creation.", "File \"" + path + "\" was created on " + FileCommandHelper.GetTimestamp() + ".");
		}
	} // FileCreateCommand

	/// <summary>
	/// Deletes a file, or a directory together with everything inside it. Context is stored so the
	/// recursive helpers can resolve the file service and write outputs.
	/// </summary>
	internal class FileDeleteCommand : ServiceOperation {
		internal RequestContext Context;
		public string GetMetadataXml() {
			return "<rsb:info desc='Deletes a file or directory.'><ns prefix='file' name='http://www.fileops.example/ns?FileOps/2.0'/><input name=file desc='The name of the file or directory to be deleted.' required=true/><output name=file desc='The name of the file or directory that got deleted.'/></rsb:info>";
		}
		/// <summary>
		/// The path must exist. A "file" is deleted directly, while a "dir" is emptied by
		/// DeleteDirectoryContents first; any other entry type gets no action and no output.
		/// </summary>
		public void ExecuteDelete(RequestContext context) {
			this.Context = context;
			DirectoryFileService fileService = (FileSystemService)context.Zl("file.service");
			string path;
			try {
				path = FileCommandHelper.ReEncode(context.ZS(context.Zj("file")), "utf-8");
			} catch (System.Exception ex) {
				throw new EvaluationException("file:delete", FileCommandHelper.GetExceptionMessage(ex));
			}
			string entryType = "";
			try {
				if (!fileService.gj(path, "")) {
					FileCommandHelper.ThrowError("The specified file or directory \"" + path + "\" could not be found.");
				}
				entryType = fileService.gM(path, "");
			} catch (System.IO.IOException ex) {
				throw new EvaluationException("file:delte", FileCommandHelper.GetExceptionMessage(ex));
			}
			if (entryType.Equals("file")) {
				try {
					fileService.ga(path, "");
					context.Ij("file", path);
					context.IM("File delete.", "Deleted file \"" + path + "\".");
				} catch (System.IO.IOException) {
					FileCommandHelper.ThrowError("The specified file \"" + path + "\" could not be deleted.");
				}
			} else if (entryType.Equals("dir")) {
				this.DeleteDirectoryContents(path);
				try {
					fileService.ga(path, "");
					context.Ij("file", path);
					context.IM("Directory delete", "Deleted directory \"" + path + "\".");
				} catch (System.IO.IOException) {
					FileCommandHelper.ThrowError("The specified directory \"" + path + "\" could not be deleted.");
				}
			}
		}
		/// <summary>
		/// Works depth-first: files at this level are deleted, then each subdirectory is emptied
		/// recursively, then the now-empty subdirectories are listed again and deleted. The path
		/// itself is left for the caller to remove.
		/// </summary>
		private void DeleteDirectoryContents(string path) {
			DirectoryFileService fileService = (FileSystemService)this.Context.Zl("file.service");
			try {
				this.DeleteEntries(fileService.pc(path, "*", "file"));
				FileEntry[] directories = fileService.pc(path, "*", "dir");
				for (int i = 0; i < directories.Length; i++) {
					this.DeleteDirectoryContents(directories[i].W);
				}
				this.DeleteEntries(fileService.pc(path, "*", "dir"));
			} catch (System.IO.IOException ex) {
				throw new EvaluationException("file:delete", FileCommandHelper.GetExceptionMessage(ex));
			}
		}
		/// <summary>
		/// Deletes each entry in order and stops at the first one that fails. The "file" output is
		/// overwritten per entry, so the last deleted path wins, and every deletion is logged.
		/// </summary>
		private void DeleteEntries(FileEntry[] entries) {
			DirectoryFileService fileService = (FileSystemService)this.Context.Zl("file.service");
			for (int i = 0; i < entries.Length; i++) {
				FileEntry entry = entries[i];
				bool isDirectory = entry.X.Equals("dir");
				try {
					fileService.ga(entry.W, "");
					this.Context.Ij("file", entry.W);
					this.Context.IM(entry.W, "Deleted " + (isDirectory ? "directory " : "file \"") + entry.W + "\".");
				} catch (System.IO.IOException) {
					FileCommandHelper.ThrowError("The specified directory \"" + entry.W + "\" could not be deleted.");
				}
			}
		}
	} // FileDeleteCommand
} // SapHana.Metadata
