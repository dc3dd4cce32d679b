// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it. Kinds of column (formula, operation, wildcard, ...) override the getters.
namespace EvdeFen.Sql
{
	/// <summary>A column reference in a select list or a SET clause: [table.]name [AS alias] [= value].</summary>
	internal class SqlColumn : SqlExpression
	{
		private readonly SqlTable table;
		private readonly string columnName;
		private readonly string alias;
		private readonly bool hasAlias;
		private readonly SqlExpression valueExpr;

		public SqlColumn()
		{
		}

		public SqlColumn(SqlTable table, string columnName, string alias, SqlExpression valueExpr)
		{
			this.table = table;
			this.columnName = columnName;
			this.alias = alias ?? columnName;
			this.hasAlias = alias != null;
			this.valueExpr = valueExpr;
		}

		public virtual SqlTable GetTable()
		{
			return this.table;
		}

		public virtual string GetColumnName()
		{
			return this.columnName;
		}

		public virtual string GetAlias()
		{
			return this.alias ?? GetColumnName();
		}

		public virtual bool HasAlias()
		{
			return this.hasAlias;
		}

		/// <summary>The value assigned to the column in a SET clause or an INSERT; null in a select list.</summary>
		public virtual SqlExpression GetValueExpr()
		{
			return this.valueExpr;
		}

		/// <summary>The expression the column stands for; a plain column stands for itself.</summary>
		public virtual SqlExpression GetExpr()
		{
			return this;
		}
	}
}
