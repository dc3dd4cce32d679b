using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A node with one operand (i) that turns the operand's value into its own, like NOT or a
	/// DISTINCT filter: jh transforms a row's value, jZ the operand's value when it is known
	/// without a row (set by YS, usually in ah). Like ExpressionBase, the node is also a value and
	/// knows the node it belongs to (Yl).
	/// </summary>
	internal abstract class UnaryExpressionBase : ScalarValue, ISqlNode
	{
		private readonly string name;
		private readonly IExpression inner;
		private readonly ItemList3<object> owners = new ItemList3<object>();
		private ISqlNode operand;
		private IValue cachedOperand;

		protected UnaryExpressionBase(string name, IExpression inner) : base(null)
		{
			this.name = name;
			this.inner = inner;
		}

		protected abstract IValue jh(IValue value);

		protected abstract IValue jZ(IValue value);

		/// <summary>Records the SQL node the expression was built from.</summary>
		public void Yc(object owner) { this.owners.Add(owner); }

		/// <summary>The operand.</summary>
		public IExpression i() { return this.operand; }

		/// <summary>The node this one belongs to.</summary>
		public IExpression Yl() { return this.inner; }

		public string YQ() { return this.name; }

		/// <summary>Sets the operand's value known without a row.</summary>
		public void YS(IValue value) { this.cachedOperand = value; }

		/// <summary>Replaces the operand oldChild by newChild; a null oldChild sets the operand.</summary>
		public virtual void x(ISqlNode oldChild, ISqlNode newChild)
		{
			if (oldChild == null || ReferenceEquals(oldChild, this.operand))
			{
				this.operand = newChild;
			}
		}

		/// <summary>Starts an evaluation: forgets the known operand value and attaches the operand.</summary>
		public virtual void ah(IExecutionContext context)
		{
			this.cachedOperand = null;
			if (this.operand != null)
			{
				this.operand.Attach(context);
			}
		}

		/// <summary>Sets the end of the window frame the node reads; a unary node passes it to its operand.</summary>
		public virtual void YY(int depth)
		{
			if (this.operand != null)
			{
				this.operand.SetFrameEnd(depth);
			}
		}

		public void SetFrameEnd(int end) { this.YY(end); }

		/// <summary>True for a node whose value is a condition; false here.</summary>
		public virtual bool aU() { return false; }

		/// <summary>True when the operand must be evaluated here (forced).</summary>
		public virtual bool YT() { UnaryExpressionBase next = this.operand as UnaryExpressionBase; return next != null && next.YT(); }

		/// <summary>True when the operand belongs to a join.</summary>
		public virtual bool Yp() { UnaryExpressionBase next = this.operand as UnaryExpressionBase; return next != null && next.Yp(); }

		/// <summary>The display name; none here.</summary>
		public virtual string aN() { return null; }

		public ItemList3<ISqlNode> GetChildren()
		{
			return this.operand == null ? null : new ItemList3<ISqlNode> { this.operand };
		}

		public IExpression GetInner() { return this.inner; }
		public string GetName() { return this.name; }
		public string GetAlias() { return this.name; }
		public void Attach(IExecutionContext context) { this.ah(context); }

		public IValue EvaluateOrCached(IArgumentList tuple)
		{
			return this.GetCachedValue() ?? this.EvaluateWithArgs(tuple);
		}

		public IValue EvaluateWithArgs(IArgumentList tuple)
		{
			return this.jh(this.operand == null ? ConstantValue.Null : this.operand.EvaluateOrCached(tuple));
		}

		public IValue GetCachedValue()
		{
			return this.cachedOperand == null ? null : this.jZ(this.cachedOperand);
		}

		public bool IsEquivalentTo(IExpression other, IExecutionContext context)
		{
			return StringUtil.SD(this.name, other.GetName()) && ExpressionBase.AreEquivalent(this, other, context);
		}

		public void UnifyWith(ISqlNode oldChild, ISqlNode newChild) { this.x(oldChild, newChild); }

		public bool InnerIsNullable() { return this.inner != null && this.inner.InnerIsNullable(); }
		public bool InnerIsDeterministic() { return this.inner != null && this.inner.InnerIsDeterministic(); }
		public bool InnerIsAggregate() { return this.inner != null && this.inner.InnerIsAggregate(); }
		public bool InnerIsWindowed() { return this.inner != null && this.inner.InnerIsWindowed(); }
		public bool InnerIsOrdered() { return this.inner != null && this.inner.InnerIsOrdered(); }
		public bool InnerIsDistinct() { return this.inner != null && this.inner.InnerIsDistinct(); }
		public bool InnerIsConstant() { return this.inner != null && this.inner.InnerIsConstant(); }
		public bool InnerIsStar() { return this.inner != null && this.inner.InnerIsStar(); }
		public bool IsConstant() { return this.operand != null && this.operand.IsConstant(); }
		public string GetDisplayName() { return this.aN(); }

		public ColumnInfo GetColumnInfo(int ordinal, int jdbcType)
		{
			string label = this.aN() ?? "";
			return new MetaInfo(ordinal, "", "", label, label, this.name, this.GetAlias(), jdbcType, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null);
		}
	}
}
