/*
 * Gives nested-query and nested-join tables in a select's FROM chain a new alias whenever
 * AliasChecker.G rejects their current one; the new alias is ANONYMOUSALIAS__ followed by the old
 * alias. Apply recurses into both sides of a union and runs a TableReferenceVisitor over the
 * statement. It then rewrites the first table and each joined table, and stores the resulting
 * chain back with SetTable.
 */
using System.Collections.Generic;

namespace SapHana.Metadata
{
	internal sealed class AnonymousAliasRewriter : NormalizerChainLink
	{
		private static readonly string AnonymousAliasPrefix = "ANONYMOUSALIAS__";

		public AnonymousAliasRewriter(NormalizerChainLink successor, IList<System.Exception> errors)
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
			if (sqlSelectStatement.GetTable() != null)
			{
				EvdeFen.Sql.SqlTable table = AddAnonymousAlias(sqlSelectStatement.GetTable());
				EvdeFen.Sql.SqlJoin join = table.GetJoin();
				while (join != null)
				{
					EvdeFen.Sql.SqlTable table2 = join.GetTable();
					EvdeFen.Sql.SqlTable sqlTable = AddAnonymousAlias(table2);
					// A joined table that came back as the same object keeps its join. A rebuilt
					// one gets a new SqlJoin with the same type, condition and flags, which is put
					// into the chain through ConditionRewriter.J.
					if (!object.ReferenceEquals(table2, sqlTable))
					{
						EvdeFen.Sql.SqlJoin joinNew = new EvdeFen.Sql.SqlJoin(join.GetJoinType(), sqlTable, join.GetCondition(), join.IsEach(), join.HasOuter());
						table = ConditionRewriter.J(table, join, joinNew);
					}
					join = sqlTable.GetJoin();
				}
				sqlSelectStatement.SetTable(table);
			}
		}

		private EvdeFen.Sql.SqlTable AddAnonymousAlias(EvdeFen.Sql.SqlTable table)
		{
			if (table.IsNestedQueryTable() && !AliasChecker.G(table.GetAlias()))
			{
				// Builds a new table instead of editing the old one, so alias t becomes
				// ANONYMOUSALIAS__t. The join and query are kept and the other nested parts are
				// cleared; the nested-join case below keeps the nested join and clears the query
				// instead.
				table = EvdeFen.Sql.SqlTable.CreateBuilder(null, null, table.GetName()).SetAlias(AnonymousAliasPrefix + table.GetAlias()).SetJoin(table.GetJoin())
					.SetNestedJoin(null)
					.SetQuery(table.GetQuery())
					.SetTableValueFunction(null)
					.SetCrossApply(null)
					.SetPivot(null)
					.Build();
			}
			if (table.IsNestedJoinTable() && !AliasChecker.G(table.GetAlias()))
			{
				table = EvdeFen.Sql.SqlTable.CreateBuilder(null, null, table.GetName()).SetAlias(AnonymousAliasPrefix + table.GetAlias()).SetJoin(table.GetJoin())
					.SetNestedJoin(table.GetNestedJoin())
					.SetQuery(null)
					.SetTableValueFunction(null)
					.SetCrossApply(null)
					.SetPivot(null)
					.Build();
			}
			return table;
		}
	}
}
