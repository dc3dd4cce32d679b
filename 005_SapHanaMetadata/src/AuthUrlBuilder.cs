namespace SapHana.Metadata
{
	/// <summary>
	/// The Azure AD endpoints of a cloud environment (GLOBAL, CHINA, USGOVT, USGOVTDOD, GERMANY)
	/// for version 1 or 2 of the endpoints; tenant goes where the URL names the tenant.
	/// </summary>
	internal static class AuthUrlBuilder
	{
		private static string Host(string environment)
		{
			switch ((environment ?? "").ToUpperInvariant())
			{
				case "CHINA": return "https://login.chinacloudapi.cn";
				case "USGOVT":
				case "USGOVTDOD": return "https://login.microsoftonline.us";
				case "GERMANY": return "https://login.microsoftonline.de";
				default: return "https://login.microsoftonline.com";
			}
		}

		public static string GetAuthorizeUrl(string environment, string tenant, int version)
		{
			return Host(environment) + "/" + tenant + (version == 2 ? "/oauth2/v2.0/authorize" : "/oauth2/authorize");
		}

		public static string GetTokenUrl(string environment, string tenant, int version)
		{
			return Host(environment) + "/" + tenant + (version == 2 ? "/oauth2/v2.0/token" : "/oauth2/token");
		}

		public static string GetAdminConsentUrl(string environment, string tenant, int version)
		{
			return Host(environment) + "/" + tenant + (version == 2 ? "/v2.0/adminconsent" : "/adminconsent");
		}
	}
}
