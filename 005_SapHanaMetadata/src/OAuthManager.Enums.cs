namespace SapHana.Metadata
{
	internal partial class OAuthManager
	{
		/// <summary>
		/// What the stored access token needs: nothing (Valid), a new one (Missing), one that is
		/// past (Expired) or near (ExpiringSoon) its lifetime, or a check because its age cannot be
		/// told (Unknown).
		/// </summary>
		internal enum TokenAction
		{
			Valid,
			Missing,
			Expired,
			ExpiringSoon,
			Unknown
		}

		/// <summary>
		/// Which way CopyTokens copies: persisted values into the settings (Load), settings into the
		/// persisted values (Save), or a token response into both (Response).
		/// </summary>
		internal enum TokenDirection
		{
			Load,
			Save,
			Response
		}
	}
}
