/*
 * Holds shared helpers for rewriting formula columns: NUMBER literal constants, a test for whether
 * a column is a scalar-function formula with a given name, and builders that wrap new parameters
 * or an operation in a column that keeps the original column's alias or name. TruncateRewriter
 * uses these to turn a TRUNCATE call with one or two arguments into TRUNC with the same
 * parameters. Callers should check IsTruncateColumn before calling RewriteTruncate, because
 * RewriteTruncate casts its argument to SqlFormulaColumn without checking.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata {
  // Common superclass.
  internal abstract class FormulaRewriteBase {
    public static readonly SqlValueExpression Thousand = new SqlValueExpression(SqlValueType.NUMBER, "1000");

    public static readonly SqlValueExpression Million = new SqlValueExpression(SqlValueType.NUMBER, "1000000");

    public static readonly SqlValueExpression Sixty = new SqlValueExpression(SqlValueType.NUMBER, "60");

    public static readonly SqlValueExpression SecondsPerHour = new SqlValueExpression(SqlValueType.NUMBER, "3600");

    public static readonly SqlValueExpression Seven = new SqlValueExpression(SqlValueType.NUMBER, "7");

    public static readonly SqlValueExpression Four = new SqlValueExpression(SqlValueType.NUMBER, "4");

    public static readonly SqlValueExpression Ten = new SqlValueExpression(SqlValueType.NUMBER, "10");

    public static readonly SqlValueExpression Two = new SqlValueExpression(SqlValueType.NUMBER, "2");

    public static readonly SqlValueExpression Three = new SqlValueExpression(SqlValueType.NUMBER, "3");

    protected internal static bool IsScalarFunctionColumn(string functionName, SqlColumn c) {
      if (!(c is SqlFormulaColumn)) {
        return false;
      }
      // The first two characters of the column name are dropped and the rest trimmed before the
      // StringUtil.SD comparison with functionName; a name shorter than two characters makes
      // Substring throw.
      if (((SqlFormulaColumn)c).IsScalarFunction() && StringUtil.SD(c.GetColumnName().Substring(2).Trim(), functionName)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// The alias of the source column carries over, so the rewritten column keeps the same output
    /// name in the result set.
    /// </summary>
    protected internal static SqlFormulaColumn CreateFormulaColumn(string n, SqlCollection<SqlExpression> parameters, SqlFormulaColumn column) {
      if (column.HasAlias()) {
        return CreateFormulaColumnCore(n, column.GetAlias(), parameters);
      }
      return CreateFormulaColumnCore(n, null, parameters);
    }

    protected internal static SqlFormulaColumn CreateFormulaColumnCore(string n, string alias, SqlCollection<SqlExpression> parameters) {
      if (alias != null) {
        return new SqlFormulaColumn(n, alias, parameters);
      }
      return new SqlFormulaColumn(n, parameters);
    }

    protected internal static SqlColumn CreateOperationColumn(SqlOperationType op, SqlExpression left, SqlExpression right, SqlFormulaColumn orig) {
      SqlOperationExpression expr = new SqlOperationExpression(op, left, right);
      if (orig.HasAlias()) {
        return new SqlOperationColumn(orig.GetAlias(), expr);
      }
      // Without an alias, the original column name becomes the new column's name, so the output
      // name still matches what the caller selected.
      return new SqlOperationColumn(orig.GetColumnName(), expr, false);
    }
  }

  // Translates truncate function to trunc.
  internal class TruncateRewriter : FormulaRewriteBase, IRewriter {
    /// <summary>
    /// Throws InvalidCastException if ctx is not a SqlFormulaColumn. With any argument count other
    /// than 1 or 2, ctx is returned unchanged. For example, TRUNCATE(x, 2) becomes TRUNC(x, 2).
    /// </summary>
    public virtual SqlExpression RewriteTruncate(SqlColumn ctx) {
      var parameters = ((SqlFormulaColumn)ctx).GetParameters();
      if (parameters.Size() == 1 || parameters.Size() == 2) {
        return CreateFormulaColumn("TRUNC", parameters, (SqlFormulaColumn)ctx);
      }
      return ctx;
    }

    public bool IsTruncateColumn(SqlColumn c) {
      return IsScalarFunctionColumn(FunctionName, c);
    }

    private static readonly String FunctionName = "TRUNCATE";
  }
}
