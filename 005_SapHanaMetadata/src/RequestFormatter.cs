namespace SapHana.Metadata
{
	/// <summary>The log text of a request part: its kind and the attempt it is on.</summary>
	internal sealed class RequestFormatter
	{
		private readonly RequestPart part;
		private readonly int attempt;

		public RequestFormatter(RequestPart part, int attempt)
		{
			this.part = part;
			this.attempt = attempt;
		}

		public override string ToString()
		{
			return part.GetType().Name + " (attempt " + attempt + ")";
		}
	}
}
