namespace SapHana.Metadata
{
	/// <summary>
	/// Sends a sign-on request of a session and gives back the body of the answer; the cookies the
	/// answer sets are kept in the request settings, so the next request of the session sends them.
	/// </summary>
	internal sealed class SessionSignOnHttpClient : HttpClientBase
	{
		protected internal override void ConfigureRequest(HttpRequest request)
		{
			request.SetListener(this);
		}

		protected internal override void FinalizeRequest(HttpRequest request)
		{
			request.SetListener(null);
			AttributeTable cookies = request.GetCookies();
			if (cookies != null)
			{
				foreach (System.Collections.DictionaryEntry cookie in cookies)
				{
					request.Settings.K((string)cookie.Key, (string)cookie.Value);
				}
			}
		}
	}
}
