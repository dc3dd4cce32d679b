/*
 * Acts both as the statement modifier and as the rewriter that ConditionRewriter calls back:
 * RewriteStatement picks the nodes MatchesSourceTable accepts and puts in their place what
 * RemapColumn returns.
 */
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Removes repeated operands of AND and OR chains: "a = 1 AND b = 2 AND a = 1" becomes
	/// "a = 1 AND b = 2".
	/// </summary>
	internal sealed class MinimizeCriteriaVisitor : SqlModifier, ExpressionRewriter
	{
		protected override bool Modify(SqlStatement statement)
		{
			bool changed = ConditionRewriter.RewriteStatement(statement, this);
			// The base modification still runs after a rewrite; either change makes the result
			// true.
			return base.Modify(statement) || changed;
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			// The exact type check leaves subclasses of SqlCondition alone.
			return expression != null && expression.GetType() == typeof(SqlCondition);
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			SqlLogicalOperator op = ((SqlCondition)expression).GetLogicOp();
			List<SqlExpression> parts = ConditionRewriter.Split(expression, op);
			List<SqlExpression> kept = new List<SqlExpression>();
			bool changed = false;
			foreach (SqlExpression part in parts)
			{
				// Operands are rewritten first, so nested chains shrink before duplicates are
				// compared: a = 1, b = 2, a = 1 keeps two.
				SqlExpression p = ConditionRewriter.K(part, expression, this);
				changed |= !ReferenceEquals(p, part);
				if (kept.Exists(k => ConditionRewriter.Same(k, p)))
				{
					changed = true;
					continue;
				}
				kept.Add(p);
			}
			// Unchanged chains return the original node.
			return changed ? ConditionRewriter.Combine(kept, op) : expression;
		}
	}
}
