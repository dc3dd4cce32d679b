/*
 * Remaps column references from one set of tables to another by position: a column whose table
 * matches the alias of sourceTables[i] is rebuilt to point at targetTables[i].
 * MergeStatementCloner hands instances to ConditionRewriter.K, and MatchesSourceTable and
 * RemapColumn are the two public entry points.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata {
    internal sealed class AliasTableResolver : ExpressionRewriter {
        internal AliasTableResolver(SqlTable[] sourceTables, SqlTable[] targetTables) {
            this.sourceTables = sourceTables;
            this.targetTables = targetTables;
        }

        /// <summary>
        /// True when the column's table name equals the alias of any source table under
        /// StringUtil.SD, or when the column wraps another general column as its value expression.
        /// Anything that is not a general column gives false.
        /// </summary>
        public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent) {
            if (expression is SqlGeneralColumn) {
                SqlGeneralColumn sqlGeneralColumn = (SqlGeneralColumn)expression;
                if (sqlGeneralColumn.GetTable() != null) {
                    SqlTable[] array = this.sourceTables;
                    for (int i = 0; i < array.Length; i++) {
                        SqlTable sqlTable = array[i];
                        if (StringUtil.SD(sqlTable.GetAlias(), sqlGeneralColumn.GetTable().GetName())) {
                            return true;
                        }
                    }
                }
                if (sqlGeneralColumn.GetValueExpr() is SqlGeneralColumn) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds every general column, remapping a nested value column first so chains are
        /// rewritten from the inside. The table is swapped only when IndexOfTable finds a match;
        /// otherwise the new column keeps the original table. Non-column expressions come back
        /// unchanged.
        /// </summary>
        public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent) {
            if (expression is SqlGeneralColumn) {
                SqlGeneralColumn sqlGeneralColumn = (SqlGeneralColumn)expression;
                SqlExpression sqlExpression = sqlGeneralColumn.GetValueExpr();
                if (sqlExpression is SqlGeneralColumn) {
                    sqlExpression = this.RemapColumn(sqlGeneralColumn.GetValueExpr(), null);
                }
                SqlTable table = sqlGeneralColumn.GetTable();
                int num;
                if ((num = this.IndexOfTable(sqlGeneralColumn.GetTable())) >= 0) {
                    table = this.targetTables[num];
                }
                return new SqlGeneralColumn(table, sqlGeneralColumn.GetColumnName(), sqlExpression);
            }
            return expression;
        }

        /// <summary>
        /// Parallel arrays: a match at index i reads targetTables[i], so targetTables must hold at
        /// least as many entries as sourceTables.
        /// </summary>
        private readonly SqlTable[] sourceTables;
        private readonly SqlTable[] targetTables;
        /// <summary>
        /// Compares each source alias with the table's alias, or with its name when it has none.
        /// The first match wins, and a null table gives -1. Example: with sources [ORDERS o, STAGE
        /// s], a column on s returns 1.
        /// </summary>
        private int IndexOfTable(SqlTable table) {
            if (table != null) {
                for (int i = 0; i < this.sourceTables.Length; i++) {
                    if (StringUtil.SD(this.sourceTables[i].GetAlias(), table.HasAlias() ? table.GetAlias() : table.GetName())) {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
