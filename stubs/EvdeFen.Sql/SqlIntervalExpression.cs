// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	/// <summary>INTERVAL value unit, e.g. INTERVAL 3 DAY.</summary>
	internal class SqlIntervalExpression : SqlExpression
	{
		private readonly SqlExpression value;
		private readonly string unit;

		public SqlIntervalExpression(SqlExpression value, string unit)
		{
			this.value = value;
			this.unit = unit;
		}

		public SqlExpression GetValue() { return this.value; }
		public string GetUnit() { return this.unit; }
	}
}
