using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A literal operand made from a SQL value expression, such as the constant 1 that stands for
	/// '*' in an aggregate. Its value is read from the expression once; the alias, when given,
	/// names it.
	/// </summary>
	internal class LiteralOperand : ValueFunction, ISqlNode
	{
		private readonly SqlExpression expression;
		private readonly string alias;
		private IValue value;

		public LiteralOperand(SqlExpression expression, IExpression parent, string alias) : base(expression.Evaluate().GetValueAsString(), parent)
		{
			this.expression = expression;
			this.alias = alias;
		}

		private IValue Value()
		{
			if (this.value == null)
			{
				SqlValue literal = this.expression.Evaluate();
				object raw = new DefaultNumberConverter().GetValueAsObject(literal.GetOriginalValue(), literal.GetDataType(), -1, null);
				this.value = new ScalarValue(raw, literal.GetDataType(), false);
			}
			return this.value;
		}

		protected override IValue ComputeFromArgs(IArgumentList tuple)
		{
			return this.Value();
		}

		public override IValue EvaluateWithArgs(IArgumentList tuple)
		{
			return this.Value();
		}

		public override void Attach(IExecutionContext context)
		{
			this.SetCachedValue(this.Value());
		}

		public override string GetAlias()
		{
			return string.IsNullOrEmpty(this.alias) ? base.GetAlias() : this.alias;
		}

		public bool IsLiteral()
		{
			return true;
		}

		public override bool IsConstant()
		{
			return true;
		}

		public override ItemList3<ISqlNode> GetChildren()
		{
			return null;
		}

		/// <summary>A literal has no operands to replace.</summary>
		public override void UnifyWith(ISqlNode oldNode, ISqlNode newNode)
		{
		}

		protected override ColumnInfo CreateColumnInfo(int ordinal, int jdbcType)
		{
			return this.CreateMetaInfo(ordinal);
		}
	}
}
