/*
 * Plugs into ConditionRewriter with this class as the rewriter: MatchesSourceTable selects
 * operation nodes and RemapColumn rebuilds them. Operands are rewritten before their parent, so a
 * partly foldable tree such as x + (1 + 2) becomes x + 3 in a new node.
 */
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Folds operations on two literals into one literal: 1 + 2 becomes 3 (+, - and * on numbers)
	/// and 'a' || 'b' becomes 'ab'; nested operations fold from the inside out.
	/// </summary>
	internal sealed class OperationExpressionVisitor : SqlModifier, ExpressionRewriter
	{
		protected override bool Modify(SqlStatement statement)
		{
			// The rewrite result is put second in the condition, so base.Modify still runs after a
			// change; true if either step changed anything.
			bool changed = ConditionRewriter.RewriteStatement(statement, this);
			return base.Modify(statement) || changed;
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			// An exact type test, so subclasses of SqlOperationExpression are not folded.
			return expression != null && expression.GetType() == typeof(SqlOperationExpression);
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			SqlOperationExpression o = (SqlOperationExpression)expression;
			SqlExpression left = ConditionRewriter.K(o.GetLeft(), expression, this);
			SqlExpression right = ConditionRewriter.K(o.GetRight(), expression, this);
			// Only literal operands are evaluated; any other operand leaves l or r null and skips
			// folding.
			SqlValue l = left is SqlValueExpression ? left.Evaluate() : null;
			SqlValue r = right is SqlValueExpression ? right.Evaluate() : null;
			if (l != null && r != null)
			{
				// Concatenation folds only two strings; a string joined to a number stays as it
				// is.
				if (o.GetOperator() == SqlOperationType.CONCAT && l.GetValueType() == SqlValueType.STRING && r.GetValueType() == SqlValueType.STRING)
				{
					return new SqlValueExpression(SqlValueType.STRING, l.GetValueAsString() + r.GetValueAsString());
				}
				decimal a, b;
				// Operands that fail to parse, and operators other than the three below, such as 1
				// / 2, are left unfolded.
				if (l.GetValueType() == SqlValueType.NUMBER && r.GetValueType() == SqlValueType.NUMBER
					&& decimal.TryParse(l.GetValueAsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out a)
					&& decimal.TryParse(r.GetValueAsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out b))
				{
					switch (o.GetOperator())
					{
						case SqlOperationType.PLUS: return Number(a + b);
						case SqlOperationType.MINUS: return Number(a - b);
						case SqlOperationType.MULTIPLY: return Number(a * b);
					}
				}
			}
			// With both operands unchanged, the same node is returned; otherwise a new node
			// carries the rewritten operands.
			return ReferenceEquals(left, o.GetLeft()) && ReferenceEquals(right, o.GetRight()) ? expression
				: new SqlOperationExpression(o.GetOperator(), left, right);
		}

		private static SqlValueExpression Number(decimal value)
		{
			// Invariant culture keeps '.' as the separator, the same way the operands were parsed.
			return new SqlValueExpression(SqlValueType.NUMBER, value.ToString(CultureInfo.InvariantCulture));
		}
	}
}
