// Stand-in for outside engine code (EvdeFen.Sql): writes a statement, a table or an expression as
// SQL text through a Dialect and its RebuildOptions. What the Dialect stand-in cannot write throws
// NotSupportedException (see Dialect).
namespace EvdeFen.Sql
{
	internal class SqlBuilder
	{
		private readonly Dialect dialect;
		private RebuildOptions options;
		private SqlStatement statement;
		private SqlExpression limit;
		private SqlExpression offset;

		private SqlBuilder(Dialect dialect)
		{
			this.dialect = dialect ?? new Dialect();
			this.options = this.dialect.GetRebuildOptions();
		}

		public static SqlBuilder CreateBuilder()
		{
			return new SqlBuilder(null);
		}

		public static SqlBuilder CreateBuilder(Dialect dialect)
		{
			return new SqlBuilder(dialect);
		}

		public void SetBuildOptions(RebuildOptions options)
		{
			this.options = options ?? this.dialect.GetRebuildOptions();
		}

		public void SetStatement(SqlStatement statement)
		{
			this.statement = statement;
		}

		/// <summary>A LIMIT (and OFFSET) written after the statement set with SetStatement, where the options use them.</summary>
		public void SetLimitOrTop(SqlExpression limit, SqlExpression offset)
		{
			this.limit = limit;
			this.offset = offset;
		}

		public string Build()
		{
			string sql = Build(this.statement);
			if (this.limit != null && this.options.UsesLimit())
			{
				sql += " LIMIT " + Dialect.BuildExpr(this.limit, this.options);
			}
			if (this.offset != null && this.options.UsesOffset())
			{
				sql += " OFFSET " + Dialect.BuildExpr(this.offset, this.options);
			}
			return sql;
		}

		public string Build(SqlStatement statement)
		{
			return this.dialect.GetType() == typeof(Dialect) ? this.dialect.Build(statement, this.options) : this.dialect.Build(statement);
		}

		public string BuildTable(SqlTable table)
		{
			return Dialect.BuildTable(table, this.options);
		}

		public string BuildExpr(SqlExpression expr)
		{
			return Dialect.BuildExpr(expr, this.options);
		}

		/// <summary>A WHERE condition as SQL text; null for no condition.</summary>
		public string BuildCriteria(SqlExpression criteria)
		{
			return criteria == null ? null : BuildExpr(criteria);
		}

		public string BuildExpr(SqlStatement statement)
		{
			return Build(statement);
		}
	}
}
