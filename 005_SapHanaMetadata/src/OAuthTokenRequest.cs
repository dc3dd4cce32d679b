namespace SapHana.Metadata
{
	/// <summary>
	/// The parameters of an OAuth token request, taken from the input item of the handle: the
	/// token URL, the client id and secret, the grant type (client credentials when none is given)
	/// and every "param:" attribute; GetResource names the resource asked for (none here).
	/// </summary>
	internal class OAuthTokenRequest
	{
		public virtual ConnectionInfo BuildTokenRequest(ConnectionHandle3 handle)
		{
			ConnectionInfo input = handle.Vh();
			ConnectionInfo request = new ConnectionInfo();
			request.Ik("url", input.Zo("oauthaccesstokenurl"));
			request.Ik("param:grant_type", StringUtil.Sy(input.Zo("oauthgranttype"), "client_credentials"));
			request.Ik("param:client_id", input.Zo("oauthclientid"));
			request.Ik("param:client_secret", input.Zo("oauthclientsecret"));
			string refreshToken = input.Zo("oauthrefreshtoken");
			if (!string.IsNullOrEmpty(refreshToken) && input.Zo("oauthgranttype") == "refresh_token")
			{
				request.Ik("param:refresh_token", refreshToken);
			}
			string resource = GetResource();
			if (!string.IsNullOrEmpty(resource))
			{
				request.Ik("param:resource", resource);
			}
			return request;
		}

		public virtual string GetResource()
		{
			return null;
		}

		/// <summary>
		/// Posts the token request and puts the token, the refresh token and its lifetime into an
		/// output item of the handle (oauthaccesstoken, oauthrefreshtoken, expiresin).
		/// </summary>
		internal void Exchange(ConnectionHandle3 handle)
		{
			ConnectionInfo request = BuildTokenRequest(handle);
			string url = request.Zo("url");
			if (string.IsNullOrEmpty(url))
			{
				throw new EvaluationException("OAuth", "The token URL (OAuthAccessTokenURL) is not set.");
			}
			DataConnection connection = handle.ZT("connection") as DataConnection;
			RequestSettings settings = AuthModeChecker.KE(connection);
			settings.sV(url);
			settings.ci("application/x-www-form-urlencoded");
			settings.B("application/json");
			settings.Cm().Add("client_secret");
			settings.CU().Add("access_token");
			settings.CU().Add("refresh_token");
			HttpRequest message = new HttpRequest(settings, true);
			foreach (string name in new[] { "grant_type", "client_id", "client_secret", "refresh_token", "resource", "scope", "code", "redirect_uri", "requested_token_type", "subject_token", "subject_token_type", "assertion" })
			{
				string value = request.Zo("param:" + name);
				if (!string.IsNullOrEmpty(value))
				{
					message.AddFormPart(name, value);
				}
			}
			string answer;
			try
			{
				answer = new SignOnHttpClient().Post(message);
			}
			finally
			{
				message.Reset();
			}
			JsonParser parser = new JsonParser();
			try
			{
				parser.F(true);
				parser.L(answer);
				parser.t();
				ConnectionInfo output = handle.VZ();
				output.Ik("oauthaccesstoken", Read(parser, "/json/access_token"));
				output.Ik("oauthrefreshtoken", Read(parser, "/json/refresh_token"));
				output.Ik("expiresin", Read(parser, "/json/expires_in"));
				handle.hY();
			}
			finally
			{
				parser.Dispose();
			}
		}

		private static string Read(JsonParser parser, string path)
		{
			return parser.C(path) ? StringUtil.pe(parser.y(), true) : "";
		}
	}
}
