/*
 * Read-only error record exposing a detail and a reference string, each initialised empty.
 */
namespace SapHana.Metadata
{
	internal sealed class ErrorDetails : BaseErrorInfo
	{
		public ErrorDetails()
		{
		}
		public string GetDetail()
		{
			return this.detail;
		}
		public string GetReference()
		{
			return this.reference;
		}
		private string detail = "";
		private string reference = "";
	}
}
