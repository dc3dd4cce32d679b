/*
 * Rewrites a locate call into LOCATE with its first two arguments swapped, keeping the column's
 * alias when it has one. For example, locate(a, b) becomes LOCATE(b, a), and locate(a, b, c)
 * becomes LOCATE(b, a, c).
 */
using System;
using EvdeFen.Sql;
namespace SapHana.Metadata {
    internal sealed class LocateFunction : TimestampRewriter {
        public LocateFunction() {
            this.FunctionName = "locate";
        }

        public override SqlExpression Rewrite(SqlColumn column) {
            SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)column).GetParameters();
            SqlCollection<SqlExpression> sqlCollection = new SqlCollection<SqlExpression>();
            try {
                sqlCollection.Add(parameters.Get(1));
                sqlCollection.Add(parameters.Get(0));
                if (parameters.Size() == 3) {
                    sqlCollection.Add(parameters.Get(2));
                }
            } catch (Exception) {
                sqlCollection = parameters;
            }
            if (column.HasAlias()) {
                return new SqlFormulaColumn("LOCATE", column.GetAlias(), sqlCollection);
            }
            return new SqlFormulaColumn("LOCATE", sqlCollection);
        }
    }
}
