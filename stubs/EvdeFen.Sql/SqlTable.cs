// Stand-in for outside engine code (EvdeFen.Sql): a table reference of a FROM clause, built once
// through its Builder and not changed after. It is a named table, a subquery (GetQuery), a
// parenthesised join (GetNestedJoin) or a table-valued function (GetTableValueFunction), and may
// carry the join to the next table.
using System;

namespace EvdeFen.Sql
{
	internal class SqlTable : ICloneable
	{
		private string catalog;
		private string schema;
		private string name;
		private string alias;
		private SqlJoin join;
		private SqlTable nestedJoin;
		private SqlQueryStatement query;
		private SqlFormulaColumn tableValueFunction;
		private object crossApply;
		private object pivot;

		private SqlTable()
		{
		}

		public static Builder CreateBuilder(string catalog, string schema, string name)
		{
			return new Builder(catalog, schema, name);
		}

		public string GetCatalog() { return this.catalog; }
		public string GetSchema() { return this.schema; }
		public string GetName() { return this.name; }

		/// <summary>The alias, or the table name when no alias was given.</summary>
		public string GetAlias() { return this.alias ?? this.name; }
		public bool HasAlias() { return this.alias != null; }
		public SqlJoin GetJoin() { return this.join; }
		public bool HasJoin() { return this.join != null; }
		public SqlTable GetNestedJoin() { return this.nestedJoin; }
		public SqlQueryStatement GetQuery() { return this.query; }
		public SqlFormulaColumn GetTableValueFunction() { return this.tableValueFunction; }
		public object GetCrossApply() { return this.crossApply; }
		public bool IsNestedJoinTable() { return this.nestedJoin != null; }
		public bool IsNestedQueryTable() { return this.query != null; }
		public bool IsFunctionValueTable() { return this.tableValueFunction != null; }

		/// <summary>A plain named table: no subquery, nested join or function.</summary>
		public bool IsSourceTable()
		{
			return !this.IsNestedJoinTable() && !this.IsNestedQueryTable() && !this.IsFunctionValueTable();
		}

		/// <summary>catalog.schema.name with the missing parts left out.</summary>
		public string GetFullName()
		{
			string full = this.name;
			if (this.schema != null)
				full = this.schema + "." + full;
			if (this.catalog != null)
				full = this.catalog + "." + full;
			return full;
		}

		/// <summary>The table the reference reads: the inner table of a parenthesised join that
		/// holds one table, else this table.</summary>
		public SqlTable Resolve()
		{
			SqlTable t = this;
			while (t.nestedJoin != null && !t.nestedJoin.HasJoin())
				t = t.nestedJoin;
			return t;
		}

		public object Clone()
		{
			return new Builder(this).Build();
		}

		internal class Builder
		{
			private readonly SqlTable t = new SqlTable();

			public Builder(string catalog, string schema, string name)
			{
				this.t.catalog = catalog;
				this.t.schema = schema;
				this.t.name = name;
			}

			public Builder(SqlTable from)
			{
				this.t = (SqlTable)from.MemberwiseClone();
			}

			public Builder SetCatalog(string catalog) { this.t.catalog = catalog; return this; }
			public Builder SetSchema(string schema) { this.t.schema = schema; return this; }
			public Builder SetAlias(string alias) { this.t.alias = alias; return this; }
			public Builder SetJoin(SqlJoin join) { this.t.join = join; return this; }
			public Builder SetNestedJoin(SqlTable nestedJoin) { this.t.nestedJoin = nestedJoin; return this; }
			public Builder SetQuery(SqlQueryStatement query) { this.t.query = query; return this; }
			public Builder SetTableValueFunction(SqlFormulaColumn function) { this.t.tableValueFunction = function; return this; }
			public Builder SetCrossApply(object crossApply) { this.t.crossApply = crossApply; return this; }
			public Builder SetPivot(object pivot) { this.t.pivot = pivot; return this; }

			public SqlTable Build()
			{
				return (SqlTable)this.t.MemberwiseClone();
			}
		}
	}
}
