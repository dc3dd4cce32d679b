namespace SapHana.Metadata
{
	/// <summary>An SSH error: the failed step (e.g. the host key fingerprint check) and its message.</summary>
	internal class EK : EvaluationException
	{
		public EK(string source, string message) : base(source, message)
		{
		}
	}
}
