namespace SapHana.Metadata
{
	/// <summary>What the syntax rules of a segment definition need from a read segment.</summary>
	internal abstract class SegmentBase
	{
		public abstract bool IsElementPresent(string name);
	}
}
