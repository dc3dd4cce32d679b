using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// Names unaliased formula columns c1, c2, … in select-list order.
	/// </summary>
	internal sealed class ColumnAliasRewriter : NormalizerChainLink
	{
		public ColumnAliasRewriter(NormalizerChainLink successor, IList<System.Exception> errors)
			: base(successor, errors)
		{
		}

		public override void Apply(CData.Sql.SqlStatement sqlstatement, CData.Sql.IDataMetadata idatametadata)
		{
			if (!(sqlstatement is CData.Sql.SqlQueryStatement))
			{
				return;
			}
			if (sqlstatement is CData.Sql.SqlSelectUnionStatement)
			{
				Apply(((CData.Sql.SqlSelectUnionStatement)(object)sqlstatement).GetLeft(), idatametadata);
				Apply(((CData.Sql.SqlSelectUnionStatement)(object)sqlstatement).GetRight(), idatametadata);
				return;
			}
			sqlstatement.Accept(new TableReferenceVisitor(this, Errors, idatametadata));
			CData.Sql.SqlSelectStatement sqlSelectStatement = (CData.Sql.SqlSelectStatement)(object)sqlstatement;
			CData.Sql.SqlCollection<CData.Sql.SqlColumn> sqlCollection = new CData.Sql.SqlCollection<CData.Sql.SqlColumn>();
			int num = 0;
			foreach (CData.Sql.SqlColumn column in sqlSelectStatement.GetColumns())
			{
				if (column.HasAlias())
				{
					sqlCollection.Add(column);
				}
				else if (column is CData.Sql.SqlFormulaColumn)
				{
					// Numbering counts only formula columns, so the third column may be c1 if it
					// is the first formula.
					num++;
					sqlCollection.Add(new CData.Sql.SqlFormulaColumn(column.GetColumnName(), "c" + num, ((CData.Sql.SqlFormulaColumn)(object)column).GetParameters(), ((CData.Sql.SqlFormulaColumn)(object)column).GetOverClause()));
				}
				else
				{
					sqlCollection.Add(column);
				}
			}
			// The select list is replaced only when at least one alias was added.
			if (num > 0)
			{
				sqlSelectStatement.SetColumns(sqlCollection);
			}
		}
	}
}
