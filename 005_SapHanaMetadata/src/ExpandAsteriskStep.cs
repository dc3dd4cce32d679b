using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Expands * and t.* over subquery tables into the subquery's output columns (t.c1, t.c2,
	/// ...), in every query. Only subqueries tell their columns without a metadata lookup, so a *
	/// that also covers a named table, or a subquery that itself selects *, stays as written.
	/// </summary>
	sealed class ExpandAsteriskStep : NormalizationStepBase
	{
		public ExpandAsteriskStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.ExpandAsterisk, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					SqlSelectStatement select = s as SqlSelectStatement;
					if (select == null || select.GetColumns() == null || select.GetTables() == null)
					{
						return;
					}
					List<SqlTable> tables = new List<SqlTable>();
					foreach (SqlTable head in select.GetTables())
					{
						tables.AddRange(ConditionRewriter.ChainTables(head));
					}
					SqlCollection<SqlColumn> expanded = new SqlCollection<SqlColumn>();
					bool changed = false;
					foreach (SqlColumn column in select.GetColumns())
					{
						List<SqlTable> covered = Covered(column, tables);
						List<SqlColumn> columns = covered == null ? null : Expand(covered);
						if (columns == null)
						{
							expanded.Add(column);
							continue;
						}
						expanded.AddRange(columns);
						changed = true;
					}
					if (changed)
					{
						select.SetColumns(expanded);
					}
				});
			}
			catch (Exception e)
			{
				this.K.Add(e);
			}
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return NormalizationStepBase.u(statement);
		}

		/// <summary>The tables a star column stands for; null when the column is not a star.</summary>
		private static List<SqlTable> Covered(SqlColumn column, List<SqlTable> tables)
		{
			SqlTable table = column is SqlWildcardColumn ? ((SqlWildcardColumn)column).GetTable() : column.GetTable();
			if (!(column is SqlWildcardColumn) && column.GetColumnName() != "*")
			{
				return null;
			}
			if (table == null)
			{
				return tables.FindAll(t => !t.IsNestedJoinTable());
			}
			return tables.FindAll(t => StringUtil.SD(t.GetAlias(), table.GetAlias()) || StringUtil.SD(t.GetAlias(), table.GetName()));
		}

		/// <summary>The output columns of the tables, when all are subqueries naming each column.</summary>
		private static List<SqlColumn> Expand(List<SqlTable> tables)
		{
			List<SqlColumn> columns = new List<SqlColumn>();
			foreach (SqlTable table in tables)
			{
				SqlQueryStatement query = table.GetQuery();
				if (query == null || query.GetColumns() == null || query.IsAsteriskQuery())
				{
					return null;
				}
				foreach (SqlColumn inner in query.GetColumns())
				{
					columns.Add(new SqlGeneralColumn(table, inner.GetAlias()));
				}
			}
			return columns.Count == 0 ? null : columns;
		}
	}
}
