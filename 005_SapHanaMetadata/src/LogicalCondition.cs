using System;
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	internal class LogicalCondition : ConditionalJoinBase, IExpression, IColumnSource
	{
		private SqlLogicalOperator logicOperator;
		private bool allowsNull;
		private SqlJoin join;
		public LogicalCondition(SqlCondition condition, IExpression parent, SqlJoin join, bool allowsNull) : base("LOGICAL", parent, condition)
		{
			this.logicOperator = condition.GetLogicOp();
			this.join = join;
			this.allowsNull = allowsNull;
		}
		public override SqlJoin CreateJoin()
		{
			return join;
		}
		public SqlLogicalOperator GetLogicOperator()
		{
			return this.logicOperator;
		}
		public override void Attach(IExecutionContext context)
		{
			base.Attach(context);
			IValue left = this.i().GetCachedValue();
			IValue right = this.q().GetCachedValue();
			if (left == null && right == null)
			{
				return;
			}
			if (left != null && right != null)
			{
				// Both sides are known, so the result is folded now by Combine.
				this.SetCachedValue(this.Combine(left, right));
				return;
			}
			IValue known = (left != null) ? left : right;
			// With one operand unknown, only a short-circuit value settles the result: a known
			// TruthValue.u under AND, or a known TruthValue.O under OR. Any other known value leaves the condition
			// unresolved.
			if ((!((this.GetLogicOperator() == SqlLogicalOperator.And) && known.Equals(TruthValue.u))) && (!((this.GetLogicOperator() == SqlLogicalOperator.Or) && known.Equals(TruthValue.O))))
			{
				return;
			}
			this.SetCachedValue(known);
		}
		/// <summary>
		/// AND and OR map to TruthValue.P and TruthValue.K. Any other operator trips the contract and yields TruthValue.f.
		/// </summary>
		protected override IValue Combine(IValue left, IValue right)
		{
			if (this.GetLogicOperator() == SqlLogicalOperator.And)
			{
				return TruthValue.P(left, right);
			}
			if (this.GetLogicOperator() != SqlLogicalOperator.Or)
			{
				Contract.A(false, "Not expected logical operator " + this.logicOperator);
				return TruthValue.f;
			}
			return TruthValue.K(left, right);
		}
		protected override IValue CombineLazy(IValue left, IValue right)
		{
			return this.Combine(left, right);
		}
		public override bool AllowsNull()
		{
			// Nullable if either the base node or the join context passed at construction allows
			// nulls.
			return base.AllowsNull() || this.allowsNull;
		}
		public override bool IsComposite()
		{
			return true;
		}
		public override bool HasJoin()
		{
			return this.join != null || base.HasJoin();
		}
		public override string GetTableAlias()
		{
			if (this.join != null)
			{
				return (this.join.GetTable()!=null)?this.join.GetTable().GetAlias():null;
			}
			return null;
		}
	}
}
