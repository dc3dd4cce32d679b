using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// Fills in missing catalog and schema on the tables of a statement, including joined and
	/// nested-join tables, from the metadata defaults.
	/// </summary>
	internal sealed class JoinTableRewriter : NormalizerChainLink
	{
		public JoinTableRewriter(NormalizerChainLink successor, IList<System.Exception> errors)
			: base(successor, errors)
		{
		}

		public override void Apply(CData.Sql.SqlStatement sqlstatement, CData.Sql.IDataMetadata idatametadata)
		{
			if (sqlstatement is CData.Sql.SqlQueryStatement)
			{
				if (sqlstatement is CData.Sql.SqlSelectUnionStatement)
				{
					// A union is processed by rewriting each side independently.
					Apply(((CData.Sql.SqlSelectUnionStatement)(object)sqlstatement).GetLeft(), idatametadata);
					Apply(((CData.Sql.SqlSelectUnionStatement)(object)sqlstatement).GetRight(), idatametadata);
					return;
				}
				CData.Sql.SqlSelectStatement sqlSelectStatement = (CData.Sql.SqlSelectStatement)(object)sqlstatement;
				sqlstatement.Accept(new TableReferenceVisitor(this, Errors, idatametadata));
				// Without metadata, with no FROM table, or with a table-valued function, there is
				// nothing to qualify.
				if (idatametadata == null || sqlSelectStatement.GetTable() == null || sqlSelectStatement.GetTable().IsFunctionValueTable())
				{
					return;
				}
				CData.Sql.SqlTable sqlTable = QualifyTable(sqlSelectStatement.GetTable(), idatametadata);
				CData.Sql.SqlJoin join = sqlTable.GetJoin();
				while (join != null)
				{
					CData.Sql.SqlTable table = join.GetTable();
					CData.Sql.SqlTable sqlTable3 = QualifyTable(table, idatametadata);
					// Rebuilds the join only when qualification produced a new table; unchanged
					// tables keep the original join chain.
					if (!object.ReferenceEquals(table, sqlTable3))
					{
						CData.Sql.SqlJoin next = new CData.Sql.SqlJoin(join.GetJoinType(), sqlTable3, join.GetCondition(), join.IsEach(), join.HasOuter());
						sqlTable = ConditionRewriter.J(sqlTable, join, next);
					}
					// Continues from the new table's join, since the rewritten chain hangs off it.
					join = sqlTable3.GetJoin();
				}
				sqlSelectStatement.SetTable(sqlTable);
			}
			else
			{
				if (!(sqlstatement is CData.Sql.SqlXsertStatement) && !(sqlstatement is CData.Sql.SqlUpdateStatement) && !(sqlstatement is CData.Sql.SqlDeleteStatement))
				{
					return;
				}
				sqlstatement.SetTable(QualifyTable(sqlstatement.GetTable(), idatametadata));
				// Insert, update and delete may carry a SELECT, which is qualified recursively.
				CData.Sql.SqlQueryStatement sqlQueryStatement = ((!(sqlstatement is CData.Sql.SqlXsertStatement)) ? ((!(sqlstatement is CData.Sql.SqlUpdateStatement)) ? ((CData.Sql.SqlQueryStatement)((CData.Sql.SqlDeleteStatement)sqlstatement).GetSelect()) : ((CData.Sql.SqlQueryStatement)((CData.Sql.SqlUpdateStatement)sqlstatement).GetSelect())) : ((CData.Sql.SqlQueryStatement)((CData.Sql.SqlXsertStatement)sqlstatement).GetSelect()));
				if (sqlQueryStatement != null)
				{
					Apply(sqlQueryStatement, idatametadata);
				}
			}
		}

		private CData.Sql.SqlTable QualifyTable(CData.Sql.SqlTable table, CData.Sql.IDataMetadata metadata)
		{
			if (table.IsNestedJoinTable())
			{
				// A nested join is wrapped in a temporary SELECT so Apply can qualify its tables,
				// then unwrapped.
				CData.Sql.SqlSelectStatement sqlSelectStatement = new CData.Sql.SqlSelectStatement(null);
				sqlSelectStatement.SetTable(table.GetNestedJoin());
				sqlSelectStatement.SetColumns(new CData.Sql.SqlCollection<CData.Sql.SqlColumn>());
				Apply(sqlSelectStatement, metadata);
				if (!object.ReferenceEquals(table.GetNestedJoin(), sqlSelectStatement.GetTable()))
				{
					table = CData.Sql.SqlTable.CreateBuilder(null, null, null).SetAlias(table.GetAlias()).SetJoin(table.GetJoin())
						.SetNestedJoin(sqlSelectStatement.GetTable())
						.SetQuery(null)
						.SetTableValueFunction(null)
						.Build();
				}
				return table;
			}
			// Subquery tables are left as they are; their inner statements are reached by the
			// visitor.
			if (table.IsNestedQueryTable())
			{
				return table;
			}
			// Fully qualified tables are returned unchanged, keeping the reference identity that
			// callers compare.
			if (table.GetCatalog() != null && table.GetSchema() != null)
			{
				return table;
			}
			string text = table.GetCatalog();
			string text2 = table.GetSchema();
			if (text == null)
			{
				text = metadata.GetDefaultCatalog();
			}
			if (text2 == null)
			{
				text2 = metadata.GetDefaultSchema();
			}
			return CData.Sql.SqlTable.CreateBuilder(text, text2, table.GetName())
				.SetAlias(table.GetAlias())
				.SetJoin(table.GetJoin())
				.Build();
		}
	}
}
