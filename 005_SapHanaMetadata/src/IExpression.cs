using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A node of the evaluated expression tree (ExpressionBase holds the common part). GetInner is
	/// the node this one belongs to; GetCachedValue is the value once it is known without a row.
	/// </summary>
	internal interface IExpression
	{
		ItemList3<ISqlNode> GetChildren();
		IExpression GetInner();
		string GetName();
		string GetAlias();
		void Attach(IExecutionContext context);
		IValue EvaluateOrCached(IArgumentList tuple);
		IValue EvaluateWithArgs(IArgumentList tuple);
		IValue GetCachedValue();
		bool IsEquivalentTo(IExpression other, IExecutionContext context);

		/// <summary>Replaces oldChild by newChild; a null oldChild adds newChild.</summary>
		void UnifyWith(ISqlNode oldChild, ISqlNode newChild);
		bool InnerIsNullable();
		bool InnerIsDeterministic();
		bool InnerIsAggregate();
		bool InnerIsWindowed();
		bool InnerIsOrdered();
		bool InnerIsDistinct();
		bool InnerIsConstant();
		bool InnerIsStar();

		/// <summary>Nodes that keep no frame end ignore it (as ExpressionBase does).</summary>
		void SetFrameEnd(int end)
		{
		}

		/// <summary>The position of the node's value in a row (set by SetFrameStart); -1 for none.</summary>
		int GetMaxLength()
		{
			return -1;
		}

		/// <summary>Only literal nodes are literals.</summary>
		bool IsLiteral()
		{
			return false;
		}

		/// <summary>Nodes that read no table have no table alias.</summary>
		string GetTableAlias()
		{
			return null;
		}
	}
}
