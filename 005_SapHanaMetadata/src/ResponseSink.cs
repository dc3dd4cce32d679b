namespace SapHana.Metadata
{
	/// <summary>Runs a script request (Run) and keeps what it gives back (aaU).</summary>
	internal abstract class ResponseSink
	{
		internal abstract void Run();

		public abstract ObjectList2<ConnectionInfo> aaU();
	}
}
