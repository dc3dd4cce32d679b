namespace SapHana.Metadata
{
	/// <summary>A configuration error of a cluster connection; the source names the component.</summary>
	internal class EM : EvaluationException
	{
		public EM(string source, string message) : base(source, message)
		{
		}
	}
}
