using System;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The first step of a web sign-in: gives (output "url") the authorization URL the user opens
	/// to sign in and get the code that the token request then takes as its verifier.
	/// </summary>
	internal sealed class OAuth1Operation : ServiceOperation
	{
		protected internal override void Run(RequestContext context, OperationParams parameters)
		{
			context.Ij("url", AuthorizationUrl(parameters));
			context.IM("GetOAuthAuthorizationURL", "Open the URL to sign in.");
		}

		/// <summary>The authorization URL with the client id, the callback, the scope and the state of the parameters.</summary>
		internal static string AuthorizationUrl(OperationParams parameters)
		{
			string url = parameters.Zo("OAuthAuthorizationUrl") ?? "";
			StringBuilder query = new StringBuilder(url.IndexOf('?') < 0 ? "?" : "&");
			query.Append("response_type=code&client_id=").Append(Uri.EscapeDataString(parameters.Zo("client_id") ?? ""));
			query.Append("&redirect_uri=").Append(Uri.EscapeDataString(parameters.Zo("callback_url") ?? ""));
			string scope = StringUtil.Sy(parameters.Zo("oauthparam:scope"), parameters.Zo("scope"));
			if (!string.IsNullOrEmpty(scope))
			{
				query.Append("&scope=").Append(Uri.EscapeDataString(scope));
			}
			string state = parameters.Zo("state");
			if (!string.IsNullOrEmpty(state))
			{
				query.Append("&state=").Append(Uri.EscapeDataString(state));
			}
			return url + query;
		}
	}
}
