namespace SapHana.Metadata
{
	/// <summary>An error in a script directive, raised for the directive's node.</summary>
	internal sealed class IncludeException : EvaluationException
	{
		private readonly DomNode node;

		public IncludeException(string keyword, string message, DomNode node) : base(keyword, message)
		{
			this.node = node;
		}
	}
}
