using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The caller that splits a query on one table into slices (for sources that read a limited
	/// number of ids per request): jb gives the slicing state, r the next slices of the table
	/// (pending ones when asked).
	/// </summary>
	internal abstract class QuerySlicer
	{
		public abstract State jb();

		public abstract Slices r(bool pending, bool all, SqlTable table);

		/// <summary>ca is the caller's statement, cc the condition visitor that traces it, ck whether slices are still pending.</summary>
		internal abstract class State
		{
			public abstract IDataStatement ca();
			public abstract ConditionVisitor cc();
			public abstract bool ck();
		}

		/// <summary>A batch of slices, one parser each.</summary>
		internal sealed class Slices
		{
			private readonly SqlParser[] parsers;

			public Slices(SqlParser[] parsers)
			{
				this.parsers = parsers;
			}

			public SqlParser[] jT()
			{
				return parsers;
			}
		}
	}
}
