using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Rewrites STDDEV_SAMP(x) as the server's STDDEV(x), which is the sample deviation.</summary>
	internal sealed class StdDevSampRewriter : TimestampRewriter
	{
		public StdDevSampRewriter()
		{
			this.FunctionName = "STDDEV_SAMP";
		}

		public override SqlExpression Rewrite(SqlColumn column)
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)column;
			return FormulaRewriteBase.CreateFormulaColumn("STDDEV", formula.GetParameters(), formula);
		}
	}
}
