/*
 * Produces a MERGE statement whose target and source tables carry no alias while every column
 * reference stays consistent. It clones the statement and rebuilds both tables without an alias.
 * It then runs AliasTableResolver through ConditionRewriter.K over the insert and update column
 * lists and the search condition, so references to the original tables point at the rebuilt ones.
 * The tables are read from the input statement, and all changes are written into the clone.
 */
using System;
using EvdeFen.Sql;
namespace SapHana.Metadata {
    internal class MergeStatementCloner {
        public static SqlMergeStatement CloneWithResolvedTables(SqlMergeStatement statement) {
            SqlMergeStatement sqlMergeStatement = (SqlMergeStatement)((ICloneable)statement).Clone();
            SqlTable sqlTable = statement.GetTable();
            // Copies catalog, schema and name and drops the alias. Join, nested join and query are
            // cloned when present, while the same table-valued function and cross apply objects
            // are reused.
            SqlTable sqlTable2 = SqlTable.CreateBuilder(sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName()).SetAlias(null).SetJoin((sqlTable.GetJoin() != null) ? ((SqlJoin)((ICloneable)sqlTable.GetJoin()).Clone()) : null).SetNestedJoin((sqlTable.GetNestedJoin() != null) ? ((SqlTable)((ICloneable)sqlTable.GetNestedJoin()).Clone()) : null).SetQuery((sqlTable.GetQuery() != null) ? ((SqlQueryStatement)((ICloneable)sqlTable.GetQuery()).Clone()) : null).SetTableValueFunction(sqlTable.GetTableValueFunction()).SetCrossApply(sqlTable.GetCrossApply()).Build();
            sqlMergeStatement.SetTable(sqlTable2);
            SqlTable sqlSourceTable = statement.GetSourceTable();
            // Applies the same rebuild to the source table.
            SqlTable sqlTable3 = SqlTable.CreateBuilder(sqlSourceTable.GetCatalog(), sqlSourceTable.GetSchema(), sqlSourceTable.GetName()).SetAlias(null).SetJoin((sqlSourceTable.GetJoin() != null) ? ((SqlJoin)((ICloneable)sqlSourceTable.GetJoin()).Clone()) : null).SetNestedJoin((sqlSourceTable.GetNestedJoin() != null) ? ((SqlTable)((ICloneable)sqlSourceTable.GetNestedJoin()).Clone()) : null).SetQuery((sqlSourceTable.GetQuery() != null) ? ((SqlQueryStatement)((ICloneable)sqlSourceTable.GetQuery()).Clone()) : null).SetTableValueFunction(sqlSourceTable.GetTableValueFunction()).SetCrossApply(sqlSourceTable.GetCrossApply()).Build();
            sqlMergeStatement.SetSourceTable(sqlTable3);
            // Parallel to temp_tables: index 0 is the target table and index 1 the source.
            // AliasTableResolver pairs the two arrays by index, so both must keep this order. The
            // originals still carry their aliases, so a column qualified by o in MERGE INTO ORDERS
            // o maps to the rebuilt ORDERS table.
            SqlTable[] tables = new SqlTable[]
            {
            sqlTable,
            sqlSourceTable
            };
            SqlTable[] temp_tables = new SqlTable[]
            {
            sqlTable2,
            sqlTable3
            };
            SqlCollection<SqlMergeOpSpec> mergeOpSpec = sqlMergeStatement.GetMergeOpSpec();
            // A null or empty spec list skips straight to the search condition.
            if (mergeOpSpec != null && mergeOpSpec.Size() > 0) {
                using (SqlCollection<SqlMergeOpSpec>.Enumerator enumerator = mergeOpSpec.GetEnumerator()) {
                    while (enumerator.MoveNext()) {
                        SqlMergeOpSpec sqlMergeOpSpec;
                        sqlMergeOpSpec = enumerator.Current;
                        SqlCollection<SqlColumn> sqlCollection = null;
                        // Only update and insert specs supply column lists here; any other kind
                        // leaves sqlCollection null and is skipped.
                        if (sqlMergeOpSpec.GetMergeOpType() == SqlMergeOpType.MERGE_UPDATE) {
                            sqlCollection = ((SqlMergeUpdateSpec)sqlMergeOpSpec).GetUpdateColumns();
                        } else {
                            if (sqlMergeOpSpec.GetMergeOpType() == SqlMergeOpType.MERGE_INSERT) {
                                sqlCollection = ((SqlMergeInsertSpec)sqlMergeOpSpec).GetInsertColumns();
                            }
                        }
                        if (sqlCollection != null) {
                            for (int index = 0; index < sqlCollection.Size(); index++) {
                                SqlExpression newValue;
                                // Each column is replaced in place in the clone's collection; the
                                // cast expects the rewrite to return a column.
                                newValue = ConditionRewriter.K(sqlCollection.Get(index), null, new AliasTableResolver(tables, temp_tables));
                                sqlCollection.Set(index, (SqlColumn)newValue);
                            }
                        }
                    }
                }
            }
            SqlExpression sqlExpression;
            // The search condition goes through the same resolver and is stored back with
            // SetConditionNode, so the ON clause names the alias-free tables too.
            sqlExpression = ConditionRewriter.K(sqlMergeStatement.GetSearchCondition(), null, new AliasTableResolver(tables, temp_tables));
            sqlMergeStatement.SetConditionNode((SqlConditionNode)sqlExpression);
            return sqlMergeStatement;
        }
    }
}
