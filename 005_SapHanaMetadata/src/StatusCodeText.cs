using System.Net;
using System.Net.Http;

namespace SapHana.Metadata
{
	/// <summary>The reason phrase of an HTTP status code, used when a response carries none (HTTP/2 and later).</summary>
	internal static class StatusCodeText
	{
		public static string u(int code)
		{
			using (HttpResponseMessage message = new HttpResponseMessage((HttpStatusCode)code))
			{
				return message.ReasonPhrase ?? "";
			}
		}
	}
}
