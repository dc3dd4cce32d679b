using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Makes the output names of a select list unique: a column whose alias (ignoring case) was
	/// already used by an earlier column gets the first free name alias_1, alias_2, ...; in every
	/// query of the statement.
	/// </summary>
	internal sealed class UniqueAliasRewriter : NormalizerChainLink
	{
		public UniqueAliasRewriter(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
		{
		}

		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			if (statement is SqlSelectUnionStatement)
			{
				this.Apply(((SqlSelectUnionStatement)statement).GetLeft(), metadata);
				this.Apply(((SqlSelectUnionStatement)statement).GetRight(), metadata);
				return;
			}
			SqlCollection<SqlColumn> columns = statement.GetColumns();
			if (!(statement is SqlSelectStatement) || columns == null)
			{
				return;
			}
			statement.Accept(new TableReferenceVisitor(this, this.Errors, metadata));
			HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < columns.Size(); i++)
			{
				SqlColumn column = columns.Get(i);
				string alias = column.GetAlias();
				if (alias == null || column is SqlWildcardColumn || alias == "*")
				{
					continue;
				}
				if (used.Add(alias))
				{
					continue;
				}
				string unique = alias;
				for (int n = 1; !used.Add(unique); n++)
				{
					unique = alias + "_" + n;
				}
				SqlColumn renamed = Renamed(column, unique);
				if (renamed != null)
				{
					columns.Set(i, renamed);
				}
			}
		}

		/// <summary>The column under the new alias; null for a kind of column that takes no alias.</summary>
		internal static SqlColumn Renamed(SqlColumn column, string alias)
		{
			if (column is SqlGeneralColumn)
			{
				return new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), alias, column.GetValueExpr());
			}
			if (column is SqlFormulaColumn)
			{
				SqlFormulaColumn f = (SqlFormulaColumn)column;
				return new SqlFormulaColumn(f.GetColumnName(), alias, f.GetParameters(), true, f.GetOverClause());
			}
			if (column is SqlOperationColumn)
			{
				return new SqlOperationColumn(alias, ((SqlOperationColumn)column).GetExpr(), true);
			}
			return null;
		}
	}
}
