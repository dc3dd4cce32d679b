// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	/// <summary>A literal value, or a named parameter such as @p1.</summary>
	internal class SqlValueExpression : SqlExpression
	{
		private readonly SqlValue value;

		public SqlValueExpression(SqlValue value)
		{
			this.value = value;
		}

		public SqlValueExpression(SqlValueType type, string text) : this(new SqlValue(type, text))
		{
		}

		public SqlValueExpression(string parameterName) : this(new SqlValue(SqlValueType.PARAMETER, parameterName))
		{
		}

		public static SqlValueExpression GetTrueValueInstance()
		{
			return new SqlValueExpression(SqlValue.GetTrueValueInstance());
		}

		public override SqlValue Evaluate()
		{
			return this.value;
		}
	}
}
