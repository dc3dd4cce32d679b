namespace SapHana.Metadata
{
	/// <summary>One WHEN [NOT] MATCHED THEN ... clause of a MERGE statement.</summary>
	internal abstract class SqlMergeOpSpec
	{
		public abstract SqlMergeOpType GetMergeOpType();

		/// <summary>A copy whose column list can be edited without touching this clause.</summary>
		public abstract SqlMergeOpSpec Copy();
	}
}
