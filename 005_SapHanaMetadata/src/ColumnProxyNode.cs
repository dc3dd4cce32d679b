namespace SapHana.Metadata
{
	/// <summary>
	/// A node that stands in for a column operand in the tree: it answers to the column's name,
	/// alias and table alias, evaluates to the column's value, and belongs to the node the column
	/// belonged to when it was made.
	/// </summary>
	internal abstract class ColumnProxyNode : ISqlNode, ICloneableNode
	{
		private readonly IExpression inner;
		private ISqlNode source;

		protected ColumnProxyNode(ConditionOperand column)
		{
			this.source = column;
			this.inner = ((IExpression)column).GetInner();
		}

		/// <summary>A copy of the node for another tree.</summary>
		protected abstract ICloneableNode CloneNode();

		/// <summary>Prepares the node for an evaluation in the context.</summary>
		public virtual void Resolve(IExecutionContext context) { this.source.Attach(context); }

		public virtual IValue EvaluateOrCached(IArgumentList arguments) { return this.source.EvaluateOrCached(arguments); }
		public virtual bool IsLiteral() { return this.source.IsLiteral(); }
		public virtual ItemList3<ISqlNode> GetChildren() { return new ItemList3<ISqlNode> { this.source }; }

		public virtual void UnifyWith(ISqlNode oldChild, ISqlNode newChild)
		{
			if (oldChild == null || ReferenceEquals(oldChild, this.source))
			{
				this.source = newChild;
			}
		}

		public virtual IExpression GetInner() { return this.inner; }
		public string GetName() { return this.source.GetName(); }
		public string GetAlias() { return this.source.GetAlias(); }
		public string GetTableAlias() { return this.source.GetTableAlias(); }
		public void Attach(IExecutionContext context) { this.Resolve(context); }
		public IValue EvaluateWithArgs(IArgumentList tuple) { return this.source.EvaluateWithArgs(tuple); }
		public IValue GetCachedValue() { return this.source.GetCachedValue(); }
		public bool IsEquivalentTo(IExpression other, IExecutionContext context) { return this.source.IsEquivalentTo(other, context); }
		public bool InnerIsNullable() { return this.source.InnerIsNullable(); }
		public bool InnerIsDeterministic() { return this.source.InnerIsDeterministic(); }
		public bool InnerIsAggregate() { return this.source.InnerIsAggregate(); }
		public bool InnerIsWindowed() { return this.source.InnerIsWindowed(); }
		public bool InnerIsOrdered() { return this.source.InnerIsOrdered(); }
		public bool InnerIsDistinct() { return this.source.InnerIsDistinct(); }
		public bool InnerIsConstant() { return this.source.InnerIsConstant(); }
		public bool InnerIsStar() { return this.source.InnerIsStar(); }
		public bool IsConstant() { return this.source.IsConstant(); }
		public string GetDisplayName() { return this.source.GetDisplayName(); }
		public EvdeFen.Sql.ColumnInfo GetColumnInfo(int ordinal, int jdbcType) { return this.source.GetColumnInfo(ordinal, jdbcType); }
	}
}
