/*
 * Walks a parsed SQL statement through the SqlModifier visits, flagging cache or temp tables and
 * known aggregation formula columns; IsCacheable, read after the walk, is true only if neither
 * flag was set.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata {
    internal sealed class CacheableQueryChecker : SqlModifier {
        private bool hasCacheTable;
        private bool hasAggregation;

        public bool IsCacheable() {
            return !hasCacheTable && !hasAggregation;
        }

        protected override SqlTable Visit(SqlTable table) {
            if (table != null && !table.IsNestedQueryTable() && !table.IsNestedJoinTable()) {
                string tableName = table.GetName();
                // A match returns early, so base never visits this node's children.
                if (SqlUtilities.IsCacheTable(tableName) || SqlUtilities.IsTempTable(tableName)) {
                    hasCacheTable = true;
                    return table;
                }
            }
            return base.Visit(table);
        }

        protected override SqlColumn Visit(SqlColumn column) {
            if (column is SqlFormulaColumn && SqlUtilities.IsKnownAggragation(((SqlFormulaColumn) column).GetColumnName())) {
                hasAggregation = true;
                return column;
            }
            return base.Visit(column);
        }
    }
}
