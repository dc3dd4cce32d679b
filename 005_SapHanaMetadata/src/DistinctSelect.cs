using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A SELECT DISTINCT built around an inner query that was already evaluated; v tells whether it
	/// must be evaluated against the next data-access layer again.
	/// </summary>
	internal class DistinctSelect : SqlSelectStatement
	{
		private readonly bool reevaluate;

		public DistinctSelect(object dialectProcessor, bool reevaluate) : base(dialectProcessor)
		{
			this.reevaluate = reevaluate;
			SetDistinct(true);
		}

		public bool v()
		{
			return this.reevaluate;
		}
	}
}
