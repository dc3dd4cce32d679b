namespace SapHana.Metadata
{
	/// <summary>
	/// A node with two operands, i() on the left and q() on the right, as conditions have. The row
	/// pass combines the operands' values with CombineLazy, the grouped pass with Combine; a value
	/// settled by Attach (SetCachedValue) wins over both until Invalidate clears it.
	/// </summary>
	internal abstract class BinaryExpressionBase : ExpressionBase, ISqlNode
	{
		private ISqlNode left;
		private ISqlNode right;

		protected BinaryExpressionBase(string name, IExpression inner) : base(name, inner)
		{
		}

		protected abstract IValue Combine(IValue left, IValue right);
		protected abstract IValue CombineLazy(IValue left, IValue right);

		public ISqlNode i()
		{
			return this.left;
		}

		public ISqlNode q()
		{
			return this.right;
		}

		/// <summary>A null oldNode adds newNode: the first fills the left operand, the next the right.</summary>
		public override void UnifyWith(ISqlNode oldNode, ISqlNode newNode)
		{
			if (oldNode == null ? this.left == null : oldNode == this.left)
			{
				this.left = newNode;
			}
			else if (oldNode == null || oldNode == this.right)
			{
				this.right = newNode;
			}
		}

		public override ItemList3<ISqlNode> GetChildren()
		{
			if (this.left == null)
			{
				return null;
			}
			ItemList3<ISqlNode> children = new ItemList3<ISqlNode>();
			children.Add(this.left);
			if (this.right != null)
			{
				children.Add(this.right);
			}
			return children;
		}

		public override void Attach(IExecutionContext context)
		{
			this.left.Attach(context);
			this.right.Attach(context);
		}

		protected override IValue Evaluate(IArgumentList tuple)
		{
			return this.CombineLazy(this.left.EvaluateOrCached(tuple), this.right.EvaluateOrCached(tuple));
		}

		public override IValue EvaluateWithArgs(IArgumentList tuple)
		{
			IValue cached = this.GetCachedValue();
			if (cached != null)
			{
				return cached;
			}
			return this.Combine(this.left.EvaluateWithArgs(tuple), this.right.EvaluateWithArgs(tuple));
		}

		public override bool IsConstant()
		{
			return this.left != null && this.right != null && this.left.IsConstant() && this.right.IsConstant();
		}

		/// <summary>The display name of a binary node is the alias of the table it joins, if any.</summary>
		public override string GetDisplayName()
		{
			return this.GetTableAlias();
		}

		public virtual string GetTableAlias()
		{
			return null;
		}

		public virtual bool HasJoin()
		{
			return false;
		}

		public virtual bool AllowsNull()
		{
			return false;
		}

		public virtual bool IsComposite()
		{
			return false;
		}

		public virtual void Invalidate()
		{
			this.SetCachedValue(null);
		}

		public override IExpression[] GetSelfAsArray()
		{
			return new IExpression[] { this };
		}

		public override int GetMaxLength()
		{
			return int.MaxValue;
		}

		public override int GetMaxOccurrences()
		{
			return int.MaxValue;
		}
	}
}
