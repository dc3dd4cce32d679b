/*
 * Builds a form-encoded OAuth 2.0 token request from the operation parameters, posts it
 * synchronously and copies three fields of the JSON answer into the output. The grant type decides
 * which fields start the form; client_id always follows, then client_secret, scope and resource
 * when they have values. A missing verifier, an unknown grant, a missing URL or a failed status
 * raises EvaluationException before any output is set.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;

namespace SapHana.Metadata
{
	/// <summary>
	/// Requests an OAuth 2.0 access token from OAuthAccessTokenUrl with the grant of the
	/// parameters: an authorization code (given as the verifier), client credentials, the user's
	/// password or a refresh token. The token, the refresh token and the lifetime become the
	/// output oauthaccesstoken, oauthrefreshtoken and expiresin. A code grant without a verifier
	/// cannot go on: the error gives the URL where the user gets one. JWT and SAML grants are not
	/// supported.
	/// </summary>
	internal sealed class OAuth2Operation : ServiceOperation
	{
		protected internal override void Run(RequestContext context, OperationParams parameters)
		{
			// An absent granttype means CODE, and upper-casing lets values such as "client" or
			// "Refresh" match the cases below.
			string grantType = (parameters.Zo("granttype") ?? "CODE").ToUpperInvariant();
			List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
			// Only the PASSWORD grant uses the connection; when none is found, an empty user name
			// and password are sent.
			EvdeFen.Sql.IDataConnection connection = context.ZT("connection") as EvdeFen.Sql.IDataConnection;
			switch (grantType)
			{
				case "CLIENT":
					form.Add(Pair("grant_type", "client_credentials"));
					break;
				case "PASSWORD":
					form.Add(Pair("grant_type", "password"));
					form.Add(Pair("username", connection == null ? "" : connection.GetConnectionProperty("user")));
					form.Add(Pair("password", connection == null ? "" : connection.GetConnectionProperty("password")));
					break;
				case "REFRESH":
					form.Add(Pair("grant_type", "refresh_token"));
					form.Add(Pair("refresh_token", parameters.Zo("refresh_token")));
					break;
				case "CODE":
					string verifier = parameters.Zo("verifier");
					if (string.IsNullOrEmpty(verifier))
					{
						// The message embeds the authorization URL built from the same parameters,
						// so the user can fetch a code, set it and try again.
						throw new EvaluationException("GetOAuthAccessToken", "An authorization code is needed: open " + OAuth1Operation.AuthorizationUrl(parameters) + " in a browser, sign in and set OAuthVerifier to the code returned.");
					}
					form.Add(Pair("grant_type", "authorization_code"));
					form.Add(Pair("code", verifier));
					form.Add(Pair("redirect_uri", parameters.Zo("callback_url")));
					break;
				default:
					throw new EvaluationException("GetOAuthAccessToken", "The OAuth grant type " + grantType + " is not supported.");
			}
			// Pair turns a missing value into "", so client_id is always sent, even when it is
			// empty.
			form.Add(Pair("client_id", parameters.Zo("client_id")));
			if (!string.IsNullOrEmpty(parameters.Zo("client_secret")))
			{
				form.Add(Pair("client_secret", parameters.Zo("client_secret")));
			}
			foreach (string name in new[] { "scope", "resource" })
			{
				// The value derived from the oauthparam: and param: forms of each name is added
				// only when it is non-empty.
				string value = StringUtil.Sy(parameters.Zo("oauthparam:" + name), parameters.Zo("param:" + name));
				if (!string.IsNullOrEmpty(value))
				{
					form.Add(Pair(name, value));
				}
			}
			string answer = Post(parameters.Zo("OAuthAccessTokenUrl"), form);
			// A success body that is not JSON makes JsonDocument.Parse throw, and no output is
			// set.
			using (JsonDocument document = JsonDocument.Parse(answer))
			{
				JsonElement root = document.RootElement;
				context.Ij("oauthaccesstoken", Read(root, "access_token"));
				context.Ij("oauthrefreshtoken", Read(root, "refresh_token"));
				context.Ij("expiresin", Read(root, "expires_in"));
				context.IM("GetOAuthAccessToken", "The access token was received.");
			}
		}

		private static KeyValuePair<string, string> Pair(string name, string value)
		{
			return new KeyValuePair<string, string>(name, value ?? "");
		}

		private static string Read(JsonElement root, string name)
		{
			JsonElement value;
			if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty(name, out value))
			{
				return "";
			}
			// Strings come back without quotes and other values as raw JSON text, so an expires_in
			// of 3600 becomes "3600". A field missing from the answer, or an answer that is not an
			// object, gives "".
			return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
		}

		private static string Post(string url, List<KeyValuePair<string, string>> form)
		{
			if (string.IsNullOrEmpty(url))
			{
				throw new EvaluationException("GetOAuthAccessToken", "The OAuthAccessTokenURL must be specified.");
			}
			using (HttpClient client = new HttpClient())
			using (FormUrlEncodedContent content = new FormUrlEncodedContent(form))
			using (HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = content }))
			{
				// The body is read before the status check so that a failed request's error
				// message can quote the server's answer.
				string answer = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
				{
					throw new EvaluationException("GetOAuthAccessToken", "The token request failed: HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase + ": " + answer);
				}
				return answer;
			}
		}
	}
}
