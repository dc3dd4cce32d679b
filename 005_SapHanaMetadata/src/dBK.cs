namespace SapHana.Metadata
{
	/// <summary>The error that marks a dropped connection, which lets a cluster connection fail over; the source names the component.</summary>
	internal class dBK : EvaluationException
	{
		public dBK(string source, string message) : base(source, message)
		{
		}
	}
}
