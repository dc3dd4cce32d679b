/*
 * Links output stream SourceIndex of coder SourceCoder to input stream TargetIndex of coder
 * TargetCoder; all four values are indexes into FolderDecoder's coder list and per-coder stream
 * lists.
 */
namespace SapHana.Metadata
{
	internal sealed class CoderBinding
	{
		public int SourceCoder;
		public int SourceIndex;
		public int TargetCoder;
		public int TargetIndex;
		public CoderBinding(int sourceCoder, int sourceIndex, int targetCoder, int targetIndex)
		{
			this.SourceCoder = sourceCoder;
			this.SourceIndex = sourceIndex;
			this.TargetCoder = targetCoder;
			this.TargetIndex = targetIndex;
		}
	}
}
