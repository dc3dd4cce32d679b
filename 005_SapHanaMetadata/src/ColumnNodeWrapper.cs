/*
 * Wraps a ConditionOperand so a node tree can hold the wrapper in the column's place. It forwards
 * literal checks and context attachment to the wrapped column, and evaluates against arguments
 * stored by SetContext.
 */
namespace SapHana.Metadata
{
	internal class ColumnNodeWrapper : ColumnProxyNode
	{
		private ConditionOperand column;
		private IArgumentList arguments;
		/// <summary>
		/// The column's GetInner parent is read before Sa(this) is called; when there is a parent,
		/// it swaps the column for this wrapper through UnifyWith.
		/// </summary>
		public ColumnNodeWrapper(ConditionOperand column) : base(column)
		{
			IExpression parent = ((IExpression)column).GetInner();
			column.Sa(this);
			if (parent != null)
			{
				parent.UnifyWith(column, this);
			}
			this.column = column;
		}
		public override void Resolve(IExecutionContext context)
		{
			((IExpression)this.column).Attach(context);
		}
		/// <summary>
		/// Ignores its parameter and evaluates with the arguments last given to SetContext; it
		/// yields ConstantValue.Null until then.
		/// </summary>
		public override IValue EvaluateOrCached(IArgumentList arguments)
		{
			if (this.arguments != null)
			{
				return base.EvaluateOrCached(this.arguments);
			}
			IValue result = ConstantValue.Null;
			return result;
		}
		public override bool IsLiteral()
		{
			return ((IExpression)this.column).IsLiteral();
		}
		protected override ICloneableNode CloneNode()
		{
			return new ColumnNodeWrapper(this.column);
		}
		public override ItemList3<ISqlNode> GetChildren()
		{
			return 
			new ItemList3<ISqlNode>{this.column};
		}
		public override void UnifyWith(ISqlNode oldChild, ISqlNode newChild)
		{
			if (oldChild == column && (newChild as ConditionOperand) != null)
			{
				this.column = (ConditionOperand)newChild;
			}
		}
		public override IExpression GetInner()
		{
			return base.GetInner();
		}
		public void SetContext(IArgumentList arguments)
		{
			this.arguments = arguments;
		}
		public ConditionOperand GetColumn()
		{
			return this.column;
		}
	}
}
