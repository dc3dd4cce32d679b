namespace SapHana.Metadata
{
	/// <summary>A sign-on that failed because the credentials were refused; source names the provider.</summary>
	internal sealed class OyB : EvaluationException
	{
		public OyB(string source, string message) : base(source, message)
		{
		}
	}
}
