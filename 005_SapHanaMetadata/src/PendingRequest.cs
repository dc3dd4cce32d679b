namespace SapHana.Metadata
{
	/// <summary>A request kept to be sent with the next batch: method, URL and body.</summary>
	internal sealed class PendingRequest
	{
		public readonly string Method;
		public readonly string Url;
		public readonly string Body;

		public PendingRequest(string method, string url, string body)
		{
			Method = method ?? "GET";
			Url = url ?? "";
			Body = body ?? "";
		}
	}
}
