/*
 * Emits a TRUNC formula over the incoming column's own parameter collection, passing the original
 * column to FormulaRewriteBase.CreateFormulaColumn. HanaDriverConfig registers it in
 * FunctionRegistry.U.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata {
    internal sealed class TruncFunction : TruncateRewriter {
        public override SqlExpression RewriteTruncate(SqlColumn column) {
            SqlFormulaColumn sqlFormulaColumn = (SqlFormulaColumn)column;
            SqlCollection<SqlExpression> parameters = sqlFormulaColumn.GetParameters();
            return FormulaRewriteBase.CreateFormulaColumn("TRUNC", parameters, sqlFormulaColumn);
        }
    }
}
