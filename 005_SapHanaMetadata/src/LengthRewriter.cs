using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Rewrites LENGTH(s) as LENGTH(RTRIM(s)): the ODBC LENGTH leaves out trailing blanks, the
	/// server's counts them.
	/// </summary>
	internal sealed class LengthRewriter : TimestampRewriter
	{
		public LengthRewriter()
		{
			this.FunctionName = "LENGTH";
		}

		public override SqlExpression Rewrite(SqlColumn column)
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)column;
			SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
			arguments.Add(new SqlFormulaColumn("RTRIM", formula.GetParameters()));
			return FormulaRewriteBase.CreateFormulaColumn("LENGTH", arguments, formula);
		}
	}
}
