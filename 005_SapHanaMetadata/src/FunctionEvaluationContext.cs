namespace SapHana.Metadata
{
	/// <summary>What a function sees while it runs: the result type of the calling formula.</summary>
	internal class FunctionEvaluationContext
	{
		private ResultDataType resultDataType;

		public void SetFunctionResultDataType(ResultDataType type)
		{
			this.resultDataType = type;
		}

		public ResultDataType GetFunctionResultDataType()
		{
			return this.resultDataType;
		}
	}
}
