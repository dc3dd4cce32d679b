using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>A column whose value is a constant, e.g. a subquery result folded to one value.</summary>
	internal class SqlConstantColumn : SqlColumn
	{
		private readonly SqlValueExpression value;

		public SqlConstantColumn(SqlValueExpression value)
		{
			this.value = value;
		}

		public SqlValue Evaluate()
		{
			return this.value.Evaluate();
		}
	}
}
