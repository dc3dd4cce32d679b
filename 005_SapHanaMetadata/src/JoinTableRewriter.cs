/*
 * Fills in missing catalog and schema names on table references from the metadata's defaults. For
 * queries it recurses through unions and runs a TableReferenceVisitor. It then qualifies the FROM
 * table and each joined table, splicing in a new join only when QualifyTable returned a different
 * object. For SqlXsertStatement, update and delete statements it qualifies the target table, then
 * gives the statement's embedded select, if any, the same query handling.
 */
using System.Collections.Generic;

namespace SapHana.Metadata
{
	internal sealed class JoinTableRewriter : NormalizerChainLink
	{
		public JoinTableRewriter(NormalizerChainLink successor, IList<System.Exception> errors)
			: base(successor, errors)
		{
		}

		public override void Apply(EvdeFen.Sql.SqlStatement sqlstatement, EvdeFen.Sql.IDataMetadata idatametadata)
		{
			if (sqlstatement is EvdeFen.Sql.SqlQueryStatement)
			{
				if (sqlstatement is EvdeFen.Sql.SqlSelectUnionStatement)
				{
					Apply(((EvdeFen.Sql.SqlSelectUnionStatement)(object)sqlstatement).GetLeft(), idatametadata);
					Apply(((EvdeFen.Sql.SqlSelectUnionStatement)(object)sqlstatement).GetRight(), idatametadata);
					return;
				}
				EvdeFen.Sql.SqlSelectStatement sqlSelectStatement = (EvdeFen.Sql.SqlSelectStatement)(object)sqlstatement;
				sqlstatement.Accept(new TableReferenceVisitor(this, Errors, idatametadata));
				// Without metadata there are no defaults to apply, and function-value tables are
				// left as they are; the visitor above has already run in both cases.
				if (idatametadata == null || sqlSelectStatement.GetTable() == null || sqlSelectStatement.GetTable().IsFunctionValueTable())
				{
					return;
				}
				EvdeFen.Sql.SqlTable sqlTable = QualifyTable(sqlSelectStatement.GetTable(), idatametadata);
				EvdeFen.Sql.SqlJoin join = sqlTable.GetJoin();
				while (join != null)
				{
					EvdeFen.Sql.SqlTable table = join.GetTable();
					EvdeFen.Sql.SqlTable sqlTable3 = QualifyTable(table, idatametadata);
					if (!object.ReferenceEquals(table, sqlTable3))
					{
						EvdeFen.Sql.SqlJoin next = new EvdeFen.Sql.SqlJoin(join.GetJoinType(), sqlTable3, join.GetCondition(), join.IsEach(), join.HasOuter());
						sqlTable = ConditionRewriter.J(sqlTable, join, next);
					}
					join = sqlTable3.GetJoin();
				}
				sqlSelectStatement.SetTable(sqlTable);
			}
			else
			{
				if (!(sqlstatement is EvdeFen.Sql.SqlXsertStatement) && !(sqlstatement is EvdeFen.Sql.SqlUpdateStatement) && !(sqlstatement is EvdeFen.Sql.SqlDeleteStatement))
				{
					return;
				}
				if (idatametadata != null)
				{
					// The target table is qualified only when metadata is present, but the
					// embedded select is still visited either way.
					sqlstatement.SetTable(QualifyTable(sqlstatement.GetTable(), idatametadata));
				}
				EvdeFen.Sql.SqlQueryStatement sqlQueryStatement = ((!(sqlstatement is EvdeFen.Sql.SqlXsertStatement)) ? ((!(sqlstatement is EvdeFen.Sql.SqlUpdateStatement)) ? ((EvdeFen.Sql.SqlDeleteStatement)sqlstatement).GetSelect() : ((EvdeFen.Sql.SqlUpdateStatement)sqlstatement).GetSelect()) : ((EvdeFen.Sql.SqlXsertStatement)sqlstatement).GetSelect());
				if (sqlQueryStatement != null)
				{
					Apply(sqlQueryStatement, idatametadata);
				}
			}
		}

		/// <summary>
		/// Returns the same object when nothing changes, which the callers' reference checks rely
		/// on.
		/// </summary>
		private EvdeFen.Sql.SqlTable QualifyTable(EvdeFen.Sql.SqlTable table, EvdeFen.Sql.IDataMetadata metadata)
		{
			if (table.IsNestedJoinTable())
			{
				// A nested join is qualified by making it the table of a throwaway select with no
				// columns and running Apply on that select. A new wrapper table is built only if
				// this changed the chain.
				EvdeFen.Sql.SqlSelectStatement sqlSelectStatement = new EvdeFen.Sql.SqlSelectStatement(null);
				sqlSelectStatement.SetTable(table.GetNestedJoin());
				sqlSelectStatement.SetColumns(new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>());
				Apply(sqlSelectStatement, metadata);
				if (!object.ReferenceEquals(table.GetNestedJoin(), sqlSelectStatement.GetTable()))
				{
					table = EvdeFen.Sql.SqlTable.CreateBuilder(null, null, null).SetAlias(table.GetAlias()).SetJoin(table.GetJoin())
						.SetNestedJoin(sqlSelectStatement.GetTable())
						.SetQuery(null)
						.SetTableValueFunction(null)
						.Build();
				}
				return table;
			}
			if (table.IsNestedQueryTable())
			{
				return table;
			}
			if (table.GetCatalog() != null && table.GetSchema() != null)
			{
				return table;
			}
			// Only the missing part is defaulted, so a table with schema s and no catalog gets the
			// default catalog and keeps s. The rebuilt table carries over name, alias and join.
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
			return EvdeFen.Sql.SqlTable.CreateBuilder(text, text2, table.GetName())
				.SetAlias(table.GetAlias())
				.SetJoin(table.GetJoin())
				.Build();
		}
	}
}
