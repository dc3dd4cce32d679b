// Stand-in for outside engine code (EvdeFen.Sql): a query (SELECT or a set operation) that holds
// what the parser or the project code gives it.
namespace EvdeFen.Sql
{
	internal abstract class SqlQueryStatement : SqlStatement
	{
		private bool distinct;
		private SqlCollection<SqlExpression> groupBy;
		private SqlCollection<SqlExpression> orderBy;
		private SqlExpression limitExpr;
		private SqlExpression offsetExpr;

		protected SqlQueryStatement(object dialectProcessor) : base(dialectProcessor)
		{
		}

		public bool IsDistinct() { return this.distinct; }
		public void SetDistinct(bool distinct) { this.distinct = distinct; }
		public SqlCollection<SqlExpression> GetGroupBy() { return this.groupBy; }
		public void SetGroupBy(SqlCollection<SqlExpression> groupBy) { this.groupBy = groupBy; }
		public SqlCollection<SqlExpression> GetOrderBy() { return this.orderBy; }
		public void SetOrderBy(SqlCollection<SqlExpression> orderBy) { this.orderBy = orderBy; }
		public SqlExpression GetLimitExpr() { return this.limitExpr; }
		public void SetLimitExpr(SqlExpression limitExpr) { this.limitExpr = limitExpr; }
		public SqlExpression GetOffsetExpr() { return this.offsetExpr; }
		public void SetOffsetExpr(SqlExpression offsetExpr) { this.offsetExpr = offsetExpr; }

		/// <summary>The LIMIT as a number, or -1 when there is none or it is not a literal.</summary>
		public int GetLimit() { return NumberOf(this.limitExpr); }

		/// <summary>The OFFSET as a number, or -1 when there is none or it is not a literal.</summary>
		public int GetOffset() { return NumberOf(this.offsetExpr); }

		private static int NumberOf(SqlExpression expr)
		{
			int n;
			if (expr is SqlValueExpression && int.TryParse(expr.Evaluate().GetValueAsString(), out n))
				return n;
			return -1;
		}

		/// <summary>The main table's name, or "" when the query has no table.</summary>
		public string GetTableName()
		{
			SqlTable table = this.GetTable();
			return table == null || table.GetName() == null ? "" : table.GetName();
		}

		/// <summary>The joins hanging off the main table, in order.</summary>
		public SqlCollection<SqlJoin> GetJoins()
		{
			SqlCollection<SqlJoin> joins = new SqlCollection<SqlJoin>();
			for (SqlTable t = this.GetTable(); t != null && t.GetJoin() != null; t = t.GetJoin().GetTable())
				joins.Add(t.GetJoin());
			return joins;
		}

		/// <summary>True when the select list holds a * or table.* column.</summary>
		public bool IsAsteriskQuery()
		{
			SqlCollection<SqlColumn> columns = this.GetColumns();
			if (columns == null)
				return false;
			for (int i = 0; i < columns.Size(); i++)
			{
				SqlColumn c = columns.Get(i);
				if (c is SqlWildcardColumn || (c != null && c.GetColumnName() == "*"))
					return true;
			}
			return false;
		}

		public override object Clone()
		{
			SqlQueryStatement copy = (SqlQueryStatement)base.Clone();
			copy.groupBy = CopyOf(this.groupBy);
			copy.orderBy = CopyOf(this.orderBy);
			return copy;
		}
	}
}
