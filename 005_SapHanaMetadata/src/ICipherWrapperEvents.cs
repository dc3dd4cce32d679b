namespace SapHana.Metadata
{
	/// <summary>Events of the symmetric cipher component: H an error, r the progress (bytes, percent).</summary>
	internal interface ICipherWrapperEvents
	{
		void H(int code, string description);

		void r(long bytesProcessed, int percent);
	}
}
