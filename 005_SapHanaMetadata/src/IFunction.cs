namespace SapHana.Metadata
{
	/// <summary>A scalar or aggregate SQL function that FunctionFormula calls on evaluated arguments.</summary>
	internal interface IFunction
	{
		object Evaluate(FunctionEvaluationContext context, object[] arguments);
		bool IsServerSideFunction();
		bool IsAggregateFunction();
		bool IsPreEvaluatable();
		int GetReturnDataType();
	}
}
