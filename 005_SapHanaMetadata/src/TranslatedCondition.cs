namespace SapHana.Metadata
{
	/// <summary>
	/// One condition as translated for the source: whether the source handles it, its SQL text,
	/// its result when already known (null when not), whether it is a row-value IN list, and the
	/// column criteria it gives for joins, if any.
	/// </summary>
	internal class TranslatedCondition
	{
		private readonly bool handled;
		private readonly string sql;
		private readonly bool? knownResult;
		private readonly bool inList;
		private readonly CriteriaDisjunction disjunction;

		public TranslatedCondition(bool handled, string sql, bool? knownResult, bool inList, CriteriaDisjunction disjunction)
		{
			this.handled = handled;
			this.sql = sql;
			this.knownResult = knownResult;
			this.inList = inList;
			this.disjunction = disjunction;
		}
	}
}
