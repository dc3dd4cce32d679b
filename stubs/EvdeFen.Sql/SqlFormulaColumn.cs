// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	/// <summary>A function call in a select list or expression: name(parameters) [OVER ...] [AS alias].</summary>
	internal class SqlFormulaColumn : SqlColumn
	{
		private readonly string name;
		private readonly string alias;
		private readonly SqlCollection<SqlExpression> parameters;
		private readonly bool hasAlias;
		private readonly object overClause;

		public SqlFormulaColumn(string name, SqlCollection<SqlExpression> parameters) : this(name, null, parameters)
		{
		}

		public SqlFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters) : this(name, alias, parameters, null)
		{
		}

		public SqlFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters, object overClause)
			: this(name, alias, parameters, !string.IsNullOrEmpty(alias), overClause)
		{
		}

		public SqlFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters, bool hasAlias, object overClause)
		{
			this.name = name;
			this.alias = alias ?? name;
			this.parameters = parameters;
			this.hasAlias = hasAlias;
			this.overClause = overClause;
		}

		public override string GetColumnName() { return this.name; }
		public override string GetAlias() { return this.alias; }
		public override bool HasAlias() { return this.hasAlias; }
		public SqlCollection<SqlExpression> GetParameters() { return this.parameters; }

		/// <summary>The arguments of a table-valued function call, as ExecSp('...').</summary>
		public SqlCollection<SqlExpression> GetValues() { return this.parameters; }

		/// <summary>An ODBC scalar-function escape, {fn NAME(...)}, is named "fn NAME".</summary>
		public bool IsScalarFunction()
		{
			return this.name != null && this.name.Length > 2 && this.name.StartsWith("fn", System.StringComparison.OrdinalIgnoreCase) && char.IsWhiteSpace(this.name[2]);
		}
		public object GetOverClause() { return this.overClause; }
	}
}
