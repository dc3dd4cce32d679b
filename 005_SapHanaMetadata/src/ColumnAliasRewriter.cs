/*
 * Gives every unaliased formula column in each select of a query a generated alias, c1, c2 and so
 * on. It recurses through both sides of a union and runs a TableReferenceVisitor over the
 * statement before renaming.
 */
using System.Collections.Generic;

namespace SapHana.Metadata
{
	internal sealed class ColumnAliasRewriter : NormalizerChainLink
	{
		public ColumnAliasRewriter(NormalizerChainLink successor, IList<System.Exception> errors)
			: base(successor, errors)
		{
		}

		public override void Apply(EvdeFen.Sql.SqlStatement sqlstatement, EvdeFen.Sql.IDataMetadata idatametadata)
		{
			if (!(sqlstatement is EvdeFen.Sql.SqlQueryStatement))
			{
				return;
			}
			if (sqlstatement is EvdeFen.Sql.SqlSelectUnionStatement)
			{
				Apply(((EvdeFen.Sql.SqlSelectUnionStatement)(object)sqlstatement).GetLeft(), idatametadata);
				Apply(((EvdeFen.Sql.SqlSelectUnionStatement)(object)sqlstatement).GetRight(), idatametadata);
				return;
			}
			sqlstatement.Accept(new TableReferenceVisitor(this, Errors, idatametadata));
			EvdeFen.Sql.SqlSelectStatement sqlSelectStatement = (EvdeFen.Sql.SqlSelectStatement)(object)sqlstatement;
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> sqlCollection = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
			// Only formula columns that lacked an alias are counted, so for SELECT a, f(x), g(y)
			// AS z, h(w) the aliases are c1 for f(x) and c2 for h(w). The numbering starts again
			// for each select.
			int num = 0;
			foreach (EvdeFen.Sql.SqlColumn column in sqlSelectStatement.GetColumns())
			{
				if (column.HasAlias())
				{
					sqlCollection.Add(column);
				}
				else if (column is EvdeFen.Sql.SqlFormulaColumn)
				{
					num++;
					sqlCollection.Add(new EvdeFen.Sql.SqlFormulaColumn(column.GetColumnName(), "c" + num, ((EvdeFen.Sql.SqlFormulaColumn)(object)column).GetParameters(), ((EvdeFen.Sql.SqlFormulaColumn)(object)column).GetOverClause()));
				}
				else
				{
					sqlCollection.Add(column);
				}
			}
			// The column list is replaced only when at least one alias was added.
			if (num > 0)
			{
				sqlSelectStatement.SetColumns(sqlCollection);
			}
		}
	}
}
