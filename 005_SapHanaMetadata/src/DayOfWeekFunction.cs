using EvdeFen.Sql;
namespace SapHana.Metadata {
    /// <summary>
    /// Rewrites DAYOFWEEK as MOD(WEEKDAY(x) + 2, 7), so that WEEKDAY's Monday-first count becomes a
    /// Sunday-first count.
    /// </summary>
    internal sealed class DayOfWeekFunction : TimestampRewriter {
        public DayOfWeekFunction() {
            this.FunctionName = "DAYOFWEEK";
        }

        private static readonly string WeekdayFunction = "WEEKDAY";

        /// <summary>
        /// Worked example: a Monday has WEEKDAY 0, giving (0 + 2) mod 7 = 2, and a Sunday has
        /// WEEKDAY 6, giving (6 + 2) mod 7 = 1.
        /// </summary>
        public override SqlExpression Rewrite(SqlColumn column) {
            SqlFormulaColumn sqlFormulaColumn = (SqlFormulaColumn)column;
            // The inner WEEKDAY call takes the original arguments unchanged and gets no alias; the
            // alias goes on the outer MOD column.
            SqlFormulaColumn sqlFormulaColumn2 = FormulaRewriteBase.CreateFormulaColumnCore(WeekdayFunction, null, sqlFormulaColumn.GetParameters());
            SqlCollection<SqlExpression> sqlCollection = new SqlCollection<SqlExpression>();
            sqlCollection.Add(new SqlOperationExpression(SqlOperationType.PLUS, sqlFormulaColumn2, FormulaRewriteBase.Two));
            sqlCollection.Add(FormulaRewriteBase.Seven);
            return FormulaRewriteBase.CreateFormulaColumn("MOD", sqlCollection, sqlFormulaColumn);
        }
    }
}
