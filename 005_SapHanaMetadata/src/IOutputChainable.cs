namespace SapHana.Metadata
{
	/// <summary>
	/// An encoder whose coded bytes go on to another sink, set by SetChainedSink.
	/// </summary>
	internal interface IOutputChainable
	{
		void SetChainedSink(IByteSink sink);
	}
}
