using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Base of the rewriters that replace one function call (FunctionName) by another expression.</summary>
	internal abstract class TimestampRewriter : IRewriter
	{
		protected string FunctionName;

		public string GetFunctionName() { return this.FunctionName; }

		public abstract SqlExpression Rewrite(SqlColumn column);
	}
}
