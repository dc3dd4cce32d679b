namespace SapHana.Metadata
{
	/// <summary>Takes decoded characters, a block at a time.</summary>
	internal interface ITextSink
	{
		void WriteBlock(char[] chars, int offset, int count);
	}
}
