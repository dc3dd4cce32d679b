namespace SapHana.Metadata
{
	/// <summary>
	/// The translation of a comparison for the source: either one condition (see TranslatedCondition), or the list
	/// of conditions an IN list or subquery was split into, with whether they went out in batches.
	/// </summary>
	internal class ComparisonTranslation : TranslatedCondition
	{
		private readonly ItemList3<TranslatedCondition> parts;
		private readonly bool batched;

		public ComparisonTranslation(bool handled, string sql, bool? knownResult, CriteriaDisjunction disjunction) : this(handled, sql, knownResult, disjunction, false)
		{
		}

		public ComparisonTranslation(bool handled, string sql, bool? knownResult, CriteriaDisjunction disjunction, bool inList) : base(handled, sql, knownResult, inList, disjunction)
		{
		}

		public ComparisonTranslation(ItemList3<TranslatedCondition> parts, bool batched) : base(true, null, null, false, null)
		{
			this.parts = parts;
			this.batched = batched;
		}
	}
}
