namespace SapHana.Metadata
{
	/// <summary>Sends a sign-on request and gives back the body of the answer.</summary>
	internal sealed class SignOnHttpClient : HttpClientBase
	{
		protected internal override void ConfigureRequest(HttpRequest request)
		{
			request.SetListener(this);
		}

		protected internal override void FinalizeRequest(HttpRequest request)
		{
			request.SetListener(null);
		}
	}
}
