/*
 * Evaluates one SQL comparison between two operand nodes and translates it into SQL text for one
 * table. The constructor picks a private ComparisonOperation subclass from the operator, or
 * InSelectOperation for a SqlConditionInSelect. Attach initializes that operation with the context
 * and both operand nodes, and Combine then hands each pair of operand values to it, which yields
 * TruthValue.O, u or f. TranslateCondition expands IN lists and subquery results into IN or
 * equality criteria through BuildCriteriaList. Otherwise it inlines constant operands and remaps
 * columns before building the criteria text, and reports whether the outcome is already known.
 */
using System;
using System.Text.RegularExpressions;
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	internal class ComparisonCondition : ConditionalJoinBase, IExpression, IColumnSource
	{
		/// <summary>
		/// Evaluates one operator on two values; the constructor creates a fresh instance per
		/// condition, so the flags below belong to that condition alone.
		/// </summary>
		private abstract class ComparisonOperation
		{
			private IExecutionContext context;
			/// <summary>
			/// Index 0 holds left.IsLiteral() and index 1 holds right.IsLiteral(), both captured in
			/// Initialize.
			/// </summary>
			private bool[] literalOperands = new bool[2];
			private bool adjustContext;
			private bool firstEvaluation = true;
			protected abstract TruthValue Compare(IValue left, IValue right, IExecutionContext context);
			protected IExecutionContext GetContext()
			{
				return this.context;
			}
			protected virtual bool IsNullOperand(IValue left, IValue right)
			{
				return left.IsNull() || right.IsNull();
			}
			/// <summary>
			/// Returns TruthValue.f without calling Compare when IsNullOperand reports a null;
			/// otherwise Compare decides, under the adjusted context if adjustContext is set.
			/// </summary>
			public ConstantValue Evaluate(IValue left, IValue right)
			{
				if (this.IsNullOperand(left, right))
				{
					return TruthValue.f;
				}
				if (this.firstEvaluation)
				{
					// Decided once, on the first call that passes the null check: true when one
					// value's type code is 5 and the opposite operand node is literal, for example
					// a left value of code 5 against a literal right node.
					this.adjustContext = (left.GetTypeCode() == 5 && this.literalOperands[1]) || (right.GetTypeCode() == 5 && this.literalOperands[0]);
					this.firstEvaluation = false;
				}
				if (this.adjustContext)
				{
					// Sk(true) applies only for this comparison; Sk(previous), taken from cI(), is
					// restored in finally even if Compare throws.
					bool previous = this.context.cI();
					this.context.Sk(this.adjustContext);
					ConstantValue result;
					try
					{
						result = this.Compare(left, right, this.context);
					}
					finally
					{
						this.context.Sk(previous);
					}
					return result;
				}
				return this.Compare(left, right, this.context);
			}
			/// <summary>
			/// The context is stored before OnInitialize because LikeOperation may compile its
			/// pattern there and reads GetContext(); the literal flags are captured afterwards.
			/// </summary>
			public void Initialize(IExecutionContext context, ISqlNode left, ISqlNode right)
			{
				this.context = context;
				this.OnInitialize(left, right);
				this.literalOperands[0] = left.IsLiteral();
				this.literalOperands[1] = right.IsLiteral();
			}
			public virtual void OnInitialize(ISqlNode left, ISqlNode right)
			{
			}
		}
		/// <summary>
		/// A CompareValue result of 0 gives TruthValue.O and any other result gives u; the ordering
		/// operations below test the sign instead, so GreaterThan gives O only for a positive
		/// result.
		/// </summary>
		private class EqualOperation : ComparisonCondition.ComparisonOperation
		{
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				if (left.CompareValue(right, context) != 0)
				{
					return TruthValue.u;
				}
				return TruthValue.O;
			}
		}
		private class NotEqualOperation : ComparisonCondition.ComparisonOperation
		{
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				if (left.CompareValue(right, context) != 0)
				{
					return TruthValue.O;
				}
				return TruthValue.u;
			}
		}
		private class GreaterThanOperation : ComparisonCondition.ComparisonOperation
		{
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				if (left.CompareValue(right, context) <= 0)
				{
					return TruthValue.u;
				}
				return TruthValue.O;
			}
		}
		private class GreaterOrEqualOperation : ComparisonCondition.ComparisonOperation
		{
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				if (left.CompareValue(right, context) < 0)
				{
					return TruthValue.u;
				}
				return TruthValue.O;
			}
		}
		private class LessThanOperation : ComparisonCondition.ComparisonOperation
		{
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				if (left.CompareValue(right, context) >= 0)
				{
					return TruthValue.u;
				}
				return TruthValue.O;
			}
		}
		private class LessOrEqualOperation : ComparisonCondition.ComparisonOperation
		{
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				if (left.CompareValue(right, context) > 0)
				{
					return TruthValue.u;
				}
				return TruthValue.O;
			}
		}
		/// <summary>
		/// Returning false lets null values reach Compare, so IS and IS NOT are settled by
		/// CompareValue instead of by the early TruthValue.f.
		/// </summary>
		private class IsNullOperation : ComparisonCondition.EqualOperation
		{
			protected override bool IsNullOperand(IValue left, IValue right)
			{
				return false;
			}
		}
		private class IsNotNullOperation : ComparisonCondition.NotEqualOperation
		{
			protected override bool IsNullOperand(IValue left, IValue right)
			{
				return false;
			}
		}
		/// <summary>
		/// Matches the left value's text against a LIKE pattern compiled to an anchored Regex; a
		/// literal pattern is compiled once in OnInitialize, and any other pattern is recompiled on
		/// every Compare.
		/// </summary>
		private class LikeOperation : ComparisonCondition.ComparisonOperation
		{
			private Regex pattern;
			private string escape;
			private bool patternFixed;
			public LikeOperation(string escape)
			{
				this.escape = escape;
			}
			/// <summary>
			/// Puts a backslash before each character in RegexSpecialChars; backslash is not in
			/// that set, so the LIKE escape character survives for ReplaceWildcard.
			/// </summary>
			private string EscapeRegex(string text)
			{
				return ComparisonCondition.RegexSpecialChars.Replace(text, "\\$0");
			}
			/// <summary>
			/// Walks back from the first escape+wildcard pair, counting positions that match the
			/// escape. An odd count keeps that wildcard literal, rebuilding the text from the part
			/// before it plus a recursive call on the rest after the pair. An even count, or no
			/// pair at all, replaces every wildcard.
			/// </summary>
			private string ReplaceWildcard(string text, string wildcard, string replacement)
			{
				int count = 0;
				int index = text.IndexOf(this.escape + wildcard);
				for (int position = index; position >= 0; position--)
				{
					if (!StringHelper2.L(text, position, position + 1).Equals(this.escape))
					{
						break;
					}
					count++;
				}
				if (count % 2 > 0)
				{
					string head = StringHelper2.L(text, 0, index);
					string tail = this.ReplaceWildcard(StringHelper2.F(text, index + 2), wildcard, replacement);
					return head.Replace(wildcard, replacement) + wildcard + tail;
				}
				return text.Replace(wildcard, replacement);
			}
			/// <summary>
			/// For example the pattern [ab]% is escaped to \[ab\]%, the % becomes .*, the escaped
			/// brackets are restored, and the result is ^[ab].*$.
			/// </summary>
			private string ToRegexPattern(string text)
			{
				text = this.EscapeRegex(text);
				text = this.ReplaceWildcard(text, "%", ".*");
				text = this.ReplaceWildcard(text, "_", ".");
				// Restoring [, ] and ^ after escaping lets bracket expressions in the pattern act
				// as regex character classes.
				text = text.Replace(this.escape + "[", "[");
				text = text.Replace(this.escape + "]", "]");
				text = text.Replace(this.escape + "^", "^");
				// The anchors force the whole value to match rather than a substring.
				return "^" + text + "$";
			}
			public override void OnInitialize(ISqlNode left, ISqlNode right)
			{
				if (right.IsLiteral())
				{
					IValue value = right.EvaluateOrCached(null);
					this.CompilePattern(value);
					this.patternFixed = true;
				}
			}
			private void CompilePattern(IValue value)
			{
				if (value == null || value.IsNull())
				{
					this.pattern = null;
					return;
				}
				string text = value.GetValue().ToString();
				string expression = this.ToRegexPattern(text);
				// Singleline lets . match newlines, so % and _ also span line breaks; a true cx()
				// from the context adds IgnoreCase.
				RegexOptions regexOptions = RegexOptions.Singleline;
				if (this.GetContext().cx())
				{
					regexOptions |= RegexOptions.IgnoreCase;
				}
				this.pattern = new Regex(expression, regexOptions);
			}
			/// <summary>
			/// Only a null left value is unknown. A null pattern gives TruthValue.f later in Compare.
			/// </summary>
			protected override bool IsNullOperand(IValue left, IValue right)
			{
				return left.IsNull();
			}
			/// <summary>
			/// Without a fixed pattern, each call compiles the current right value anew.
			/// </summary>
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				if (!this.patternFixed)
				{
					this.CompilePattern(right);
				}
				if (this.pattern == null)
				{
					return TruthValue.f;
				}
				if (!this.pattern.IsMatch(left.GetValue().ToString()))
				{
					return TruthValue.u;
				}
				return TruthValue.O;
			}
		}
		/// <summary>
		/// Always gives TruthValue.u, nulls included, because IsNullOperand never reports one.
		/// </summary>
		private class FalseOperation : ComparisonCondition.ComparisonOperation
		{
			protected override bool IsNullOperand(IValue left, IValue right)
			{
				return false;
			}
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				return TruthValue.u;
			}
		}
		private class InOperation : ComparisonCondition.ComparisonOperation
		{
			/// <summary>
			/// A null left side gives TruthValue.u rather than unknown. A right side that is not an InListValue list
			/// never matches.
			/// </summary>
			protected override bool IsNullOperand(IValue left, IValue right)
			{
				return false;
			}
			/// <summary>
			/// Scans the InListValue items in order with CompareValue; the first item that compares
			/// as 0 ends the search.
			/// </summary>
			protected virtual bool ContainsValue(IValue value, IValue list, IExecutionContext context)
			{
				if (!(list is InListValue))
				{
					return false;
				}
				using (CollectionEnumerator<IValue> enumerator = ((InListValue)list).i())
				{
					while (enumerator.MoveNext())
					{
						if (enumerator.Current.CompareValue(value, context) == 0)
						{
							return true;
						}
					}
				}
				return false;
			}
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				if (!left.IsNull() && this.ContainsValue(left, right, context))
				{
					return TruthValue.O;
				}
				return TruthValue.u;
			}
		}
		/// <summary>
		/// Only a null right value gives the early TruthValue.f; ContainsValue casts the right
		/// value to SubqueryListValue, so a right value of any other type throws
		/// InvalidCastException.
		/// </summary>
		private class InSelectOperation : ComparisonCondition.InOperation
		{
			protected override bool IsNullOperand(IValue left, IValue right)
			{
				return right.IsNull();
			}
			protected override bool ContainsValue(IValue value, IValue list, IExecutionContext context)
			{
				return ((SubqueryListValue)list).cw(value);
			}
		}
		/// <summary>
		/// A non-null left value absent from the list gives O, so a right value that is not an
		/// InListValue matches every non-null left value; a null left value still gives u.
		/// </summary>
		private class NotInOperation : ComparisonCondition.InOperation
		{
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				if (!left.IsNull() && !this.ContainsValue(left, right, context))
				{
					return TruthValue.O;
				}
				return TruthValue.u;
			}
		}
		/// <summary>
		/// Used for operator types the constructor does not map; every pair gives TruthValue.f.
		/// </summary>
		private class UnknownOperation : ComparisonCondition.ComparisonOperation
		{
			protected override TruthValue Compare(IValue left, IValue right, IExecutionContext context)
			{
				return TruthValue.f;
			}
		}
		private static Regex RegexSpecialChars = new Regex("[\\{\\}\\(\\)\\[\\]\\.\\+\\*\\?\\^\\$\\|]");
		private EvdeFen.Sql.ComparisonType comparisonType;
		private ComparisonCondition.ComparisonOperation operation;
		private SqlJoin join;
		private bool allowsNull;
		/// <summary>
		/// True for operators whose criteria TranslateCondition may rewrite with ReplaceConstants
		/// and MapColumns; IS, IS NOT, subquery and unmapped operators leave it false.
		/// </summary>
		private bool comparing;
		public ComparisonCondition(SqlCriteria criteria, IExpression parent, SqlJoin join, bool allowsNull) : base(criteria.GetOperatorAsString(), parent, criteria)
		{
			this.comparisonType = criteria.GetOperator();
			this.join = join;
			this.allowsNull = allowsNull;
			// A SqlConditionInSelect condition always uses InSelectOperation, whatever its
			// operator.
			if (this.IsSubqueryCondition())
			{
				this.operation = new ComparisonCondition.InSelectOperation();
				return;
			}
			switch (this.comparisonType)
			{
			case EvdeFen.Sql.ComparisonType.EQUAL:
			// CONTAINS is evaluated exactly like EQUAL.
			case EvdeFen.Sql.ComparisonType.CONTAINS:
				this.operation = new ComparisonCondition.EqualOperation();
				this.comparing = true;
				return;
			case EvdeFen.Sql.ComparisonType.BIGGER:
				this.operation = new ComparisonCondition.GreaterThanOperation();
				this.comparing = true;
				return;
			case EvdeFen.Sql.ComparisonType.BIGGER_EQUAL:
				this.operation = new ComparisonCondition.GreaterOrEqualOperation();
				this.comparing = true;
				return;
			case EvdeFen.Sql.ComparisonType.SMALLER:
				this.operation = new ComparisonCondition.LessThanOperation();
				this.comparing = true;
				return;
			case EvdeFen.Sql.ComparisonType.SMALLER_EQUAL:
				this.operation = new ComparisonCondition.LessOrEqualOperation();
				this.comparing = true;
				return;
			case EvdeFen.Sql.ComparisonType.NOT_EQUAL:
				this.operation = new ComparisonCondition.NotEqualOperation();
				this.comparing = true;
				return;
			case EvdeFen.Sql.ComparisonType.IS:
				this.operation = new ComparisonCondition.IsNullOperation();
				return;
			case EvdeFen.Sql.ComparisonType.IS_NOT:
				this.operation = new ComparisonCondition.IsNotNullOperation();
				return;
			case EvdeFen.Sql.ComparisonType.LIKE:
				this.operation = new ComparisonCondition.LikeOperation("\\");
				this.comparing = true;
				return;
			case EvdeFen.Sql.ComparisonType.IN:
				this.operation = new ComparisonCondition.InOperation();
				this.comparing = true;
				return;
			case EvdeFen.Sql.ComparisonType.NOT_IN:
				this.operation = new ComparisonCondition.NotInOperation();
				this.comparing = true;
				return;
			case EvdeFen.Sql.ComparisonType.FALSE:
				this.operation = new ComparisonCondition.FalseOperation();
				this.comparing = true;
				return;
			}
			this.operation = new ComparisonCondition.UnknownOperation();
		}
		public bool IsComparing()
		{
			return this.comparing;
		}
		public override SqlJoin CreateJoin()
		{
			return this.join;
		}
		public EvdeFen.Sql.ComparisonType GetComparisonType()
		{
			return this.comparisonType;
		}
		public bool IsSubqueryCondition()
		{
			return this.GetCondition() as SqlConditionInSelect != null;
		}
		public bool IsInComparison()
		{
			return this.comparisonType == EvdeFen.Sql.ComparisonType.IN;
		}
		public bool IsNullComparison()
		{
			return this.comparisonType == EvdeFen.Sql.ComparisonType.IS;
		}
		public override void Attach(IExecutionContext context)
		{
			base.Attach(context);
			// The operation receives the context and the operand nodes i() and q() as its left and
			// right.
			this.operation.Initialize(context, this.i(), this.q());
			// Without a join or null allowance, an operand flagged by YM settles the condition to
			// TruthValue.O straight away.
			if ((this.i().YM() || this.q().YM()) && ((!this.HasJoin()) && (!this.AllowsNull())))
			{
				this.SetCachedValue(TruthValue.O);
			}
		}
		public override bool IsComposite()
		{
			return true;
		}
		public override void Invalidate()
		{
			using (CollectionEnumerator<ISqlNode> enumerator = this.GetChildren().i())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Invalidate();
				}
			}
			base.Invalidate();
		}
		public override bool AllowsNull()
		{
			return base.AllowsNull() || this.allowsNull;
		}
		public override bool HasJoin()
		{
			return this.join != null || base.HasJoin();
		}
		public override string GetTableAlias()
		{
			if (this.join != null)
			{
				return (this.join.GetTable() != null) ? this.join.GetTable().GetAlias() : null;
			}
			return null;
		}
		/// <summary>
		/// Returns the condition's SQL text for one table together with a handled flag and a
		/// knownResult; knownResult stays null unless a branch below or ResolveKnownResult settles
		/// it.
		/// </summary>
		internal ComparisonTranslation TranslateCondition(QueryDecomposer decomposer, bool handled, SqlTable table, SortedColumnSet columnMap, ConditionNodeSet constantNodes, IExecutionContext context, bool restricted, System.Collections.Generic.HashSet<SqlTable> nullableTables)
		{
			// An IS comparison counts as handled only when its table is in nullableTables; a null
			// set leaves handled as passed.
			if (handled && this.IsNullComparison() && nullableTables != null && (!nullableTables.Contains(table)))
			{
				handled = false;
			}
			// Unhandled conditions start with knownResult true, and handled ones start
			// undetermined.
			bool? knownResult = (handled ? null : new bool?(true));
			if (this.IsSubqueryCondition())
			{
				ISqlNode left = this.i();
				ISqlNode right = this.q();
				// Applies to an IN-subquery with a plain column on the left whose alias
				// StringHelper.J pairs with this table's alias.
				if (right as SubqueryOperand != null && left as ConditionOperand != null)
				{
					if (StringHelper.J((left as ConditionOperand).Sp().GetAlias(), table.GetAlias()))
					{
						// When the condition is already handled and decomposer.m() holds, it is
						// cached as TruthValue.O and translation falls through to the generic path
						// below.
						if (handled && decomposer.m())
						{
							this.SetCachedValue(TruthValue.O);
						}
						else
						{
							// Expands only when no subscriber is registered at the Where rank;
							// otherwise the condition falls through unchanged.
							if (!this.HasAnySubscriber(decomposer.G(OperationRank.Where)))
							{
								handled = true;
								knownResult = null;
								SqlExpression leftExpr = ((SqlCriteria)this.GetCondition()).GetLeft();
								SqlExpression[] leftExprs = new SqlExpression[]
								{
									leftExpr
								};
								string text = null;
								object scope = decomposer.i((ISqlCloneable)this.GetCondition());
								// With an InListSendPolicy whose L() holds, the subquery rows
								// become explicit criteria; otherwise i(restricted) supplies the
								// right-hand SQL text.
								if (scope as InListSendPolicy != null && ((InListSendPolicy)scope).L())
								{
									((SubqueryOperand)right).u();
									// O() in finally pairs with the u() call above, and runs
									// whether BuildCriteriaList returns a result, returns null or
									// throws.
									try
									{
										ItemList3<ItemList3<SqlExpression>> rows = ((SubqueryOperand)right).J(restricted);
										ComparisonTranslation translated = this.BuildCriteriaList((InListSendPolicy)scope, leftExprs, rows, handled, knownResult);
										// A null result means there were no rows, so text stays
										// null and the IN (NULL) form below is used.
										if (translated != null)
										{
											return translated;
										}
									}
									finally
									{
										((SubqueryOperand)right).O();
									}
								}
								else
								{
									text = ((SubqueryOperand)right).i(restricted);
								}
								// A subquery without text becomes, for a left column A, A followed
								// by IN (NULL), with knownResult false.
								if (text == null)
								{
									knownResult = new bool?(false);
									text = "IN (NULL)";
								}
								TextBuilder builder = new TextBuilder();
								SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
								builder.acM(sqlBuilder.BuildExpr(leftExpr));
								builder.acM(" ").acM(text);
								return new ComparisonTranslation(handled, builder.ToString(), knownResult, null);
							}
						}
					}
				}
				else
				{
					// Handles a row-valued IN-subquery, a RowValueOperand against a
					// RowSubqueryOperand; it is expanded the same way but without the alias check.
					if (right as RowSubqueryOperand != null && left as RowValueOperand != null)
					{
						if (handled && decomposer.m())
						{
							this.SetCachedValue(TruthValue.O);
						}
						else
						{
							if (!this.HasAnySubscriber(decomposer.G(OperationRank.Where)))
							{
								handled = true;
								knownResult = null;
								SqlExpression[] leftExprs = ((RowValueOperand)left).R();
								if (leftExprs != null)
								{
									((SubqueryOperand)right).u();
									try
									{
										ItemList3<ItemList3<SqlExpression>> rows = ((SubqueryOperand)right).J(restricted);
										ComparisonTranslation translated = this.BuildCriteriaList(new InListSendPolicy(InListSendPolicy.RowContextKind.MULTIPLE_ROWS_CONTEXT, -1), leftExprs, rows, handled, knownResult);
										if (translated != null)
										{
											return translated;
										}
									}
									finally
									{
										((SubqueryOperand)right).O();
									}
								}
								// Reached when R() gives no expressions or the subquery yields no
								// rows: the result is known false, and translation continues with
								// handled true.
								knownResult = new bool?(false);
							}
						}
					}
				}
			}
			else
			{
				// A literal IN list on this table's column is expanded only under an
				// InListSendPolicy whose L() holds.
				if (this.IsInComparison())
				{
					ISqlNode column = this.i();
					if (column as ConditionOperand != null && StringHelper.J((column as ConditionOperand).Sp().GetAlias(), table.GetAlias()))
					{
						object scope = decomposer.i((ISqlCloneable)this.GetCondition());
						if (scope as InListSendPolicy != null && ((InListSendPolicy)scope).L())
						{
							// In restricted mode the list is not expanded and knownResult becomes
							// false.
							if (restricted)
							{
								knownResult = new bool?(false);
							}
							else
							{
								SqlExpression values = ((SqlCriteria)this.GetCondition()).GetRight();
								if (values as SqlExpressionList != null)
								{
									SqlExpression left = ((SqlCriteria)this.GetCondition()).GetLeft();
									SqlExpression[] leftExprs = new SqlExpression[]
									{
										left
									};
									// Each value becomes a one-element row, so A IN (1, 2, 3)
									// gives the rows [1], [2] and [3] for BuildCriteriaList.
									SqlExpression[] exprList = ((SqlExpressionList)values).GetExprList();
									ItemList3<ItemList3<SqlExpression>> rows = new ItemList3<ItemList3<SqlExpression>>();
									for (int i = 0; i < exprList.Length; i++)
									{
										SqlExpression expr = exprList[i];
										ItemList3<SqlExpression> row = new ItemList3<SqlExpression>();
										row.Add(expr);
										rows.Add(row);
									}
									ComparisonTranslation translated = this.BuildCriteriaList((InListSendPolicy)scope, leftExprs, rows, handled, knownResult);
									if (translated != null)
									{
										return translated;
									}
								}
							}
						}
					}
				}
			}
			// Generic path, reached by every case that did not return above.
			SqlCriteria sqlCriteria = (SqlCriteria)this.GetCondition();
			bool isInList = false;
			if ((!handled) && this.IsComparing())
			{
				sqlCriteria = this.ReplaceConstants(sqlCriteria, constantNodes);
				sqlCriteria = this.MapColumns(sqlCriteria, columnMap);
				// ReplaceConstants and MapColumns return the same reference when nothing changed,
				// so a different object means the criteria was rewritten and now counts as
				// handled.
				if (sqlCriteria != this.GetCondition())
				{
					handled = true;
					ComparisonType operatorType;
					// A null criteria comes from a null constant operand; the comparison is then
					// known false and treated as EQUAL, which leaves isInList false.
					if (sqlCriteria != null)
					{
						sqlCriteria.GetOperator();
						operatorType = sqlCriteria.GetOperator();
					}
					else
					{
						operatorType = ComparisonType.EQUAL;
					}
					isInList = (operatorType == ComparisonType.IN);
					bool? known;
					if (sqlCriteria != null)
					{
						known = null;
					}
					else
					{
						known = new bool?(false);
					}
					knownResult = known;
				}
			}
			knownResult = this.ResolveKnownResult(knownResult);
			return new ComparisonTranslation(handled, SqlBuilder.CreateBuilder().BuildCriteria(sqlCriteria), knownResult, this.BuildDisjunction(columnMap, context), isInList);
		}
		/// <summary>
		/// If both operands are plain literals (not IParameterOperand), the condition is evaluated locally. Any
		/// evaluation error leaves the result undetermined.
		/// </summary>
		private bool? ResolveKnownResult(bool? result)
		{
			if (result.HasValue)
			{
				return result;
			}
			ISqlNode left = this.i();
			ISqlNode right = this.q();
			if (right.IsLiteral() && left.IsLiteral() && ((right as IParameterOperand) == null) && ((left as IParameterOperand) == null))
			{
				try
				{
					IValue value = this.EvaluateOrCached(null);
					// Only TruthValue.O counts as true; any other result, such as u or f, gives
					// false.
					result = new bool?(value == TruthValue.O);
				}
				catch (Exception)
				{
				}
			}
			return result;
		}
		/// <summary>
		/// Inlines the value of each operand that is in constantNodes and implements
		/// IInlinableOperand. A null value on either side returns null, and the criteria is rebuilt
		/// only when a side was replaced.
		/// </summary>
		private SqlCriteria ReplaceConstants(SqlCriteria criteria, ConditionNodeSet constantNodes)
		{
			SqlExpression left = criteria.GetLeft();
			SqlExpression right = criteria.GetRight();
			EvdeFen.Sql.ComparisonType @operator = criteria.GetOperator();
			ISqlNode leftNode = this.i();
			if (constantNodes.Contains(leftNode) && leftNode as IInlinableOperand != null)
			{
				IValue leftValue = leftNode.EvaluateOrCached(null);
				if (leftValue.IsNull())
				{
					return null;
				}
				left = new SqlValueExpression(new SqlValue(leftValue.GetTypeCode(), leftValue.GetValue(), null));
				// Clearing criteria marks that a new SqlCriteria must be built from the updated
				// sides.
				criteria = null;
			}
			ISqlNode rightNode = this.q();
			if (constantNodes.Contains(rightNode) && rightNode as IInlinableOperand != null)
			{
				IValue rightValue = rightNode.EvaluateOrCached(null);
				if (rightValue.IsNull())
				{
					return null;
				}
				right = new SqlValueExpression(new SqlValue(rightValue.GetTypeCode(), rightValue.GetValue(), null));
				criteria = null;
			}
			if (criteria == null)
			{
				return new SqlCriteria(left, @operator, right);
			}
			return criteria;
		}
		/// <summary>
		/// Rewrites both sides onto the mapped columns. A null criteria passes through; a map whose
		/// O() is 0, or a side that cannot be mapped, returns the criteria unchanged, so it stays
		/// unhandled upstream.
		/// </summary>
		private SqlCriteria MapColumns(SqlCriteria criteria, SortedColumnSet columnMap)
		{
			if (criteria == null)
			{
				return null;
			}
			if (columnMap == null || columnMap.O() == 0)
			{
				return criteria;
			}
			SqlExpression leftExpression = this.MapExpression(this.i(), criteria.GetLeft(), columnMap);
			if (leftExpression == null)
			{
				return criteria;
			}
			SqlExpression rightExpression = this.MapExpression(this.q(), criteria.GetRight(), columnMap);
			if (rightExpression == null)
			{
				return criteria;
			}
			return new SqlCriteria(leftExpression, criteria.GetOperator(), rightExpression);
		}
		/// <summary>
		/// Literal column or row operands keep their expression, and a non-literal column maps to a
		/// SqlGeneralColumn built from its counterpart's Sp() and Sw(). Anything else, or a column
		/// absent from the map, yields null.
		/// </summary>
		private SqlExpression MapExpression(ISqlNode node, SqlExpression expression, SortedColumnSet columnMap)
		{
			if (node as ConditionOperand != null)
			{
				// The literal check comes before ContainsKey, whose comparer returns -1 for any
				// literal.
				if (node.IsLiteral())
				{
					return expression;
				}
				ConditionOperand column = (ConditionOperand)node;
				if (!columnMap.ContainsKey(column))
				{
					return null;
				}
				ConditionOperand mapped = columnMap.MU(column);
				return new SqlGeneralColumn(mapped.Sp(), mapped.Sw());
			}
			else
			{
				if (node as RowValueOperand != null && node.IsLiteral())
				{
					return expression;
				}
			}
			return null;
		}
		/// <summary>
		/// Adds one criterion of the form (left expressions) IN ((row 1), (row 2), ...) that covers
		/// every row of the batch.
		/// </summary>
		private void AddInCriteria(ItemList3<TranslatedCondition> criteria, ItemList3<ItemList3<SqlExpression>> rows, SqlExpression[] leftExprs, bool handled, bool? knownResult)
		{
			SqlExpressionList[] array = new SqlExpressionList[rows.Sl()];
			for (int i = 0; i < rows.Sl(); i++)
			{
				SqlExpression[] exprs = rows.Mr(i).q(typeof(SqlExpression));
				array[i] = new SqlExpressionList(exprs);
			}
			SqlExpressionList right = new SqlExpressionList(array);
			SqlCriteria expression = new SqlCriteria(new SqlExpressionList(leftExprs), ComparisonType.IN, right);
			criteria.Add(new TranslatedCondition(handled, SqlBuilder.CreateBuilder().BuildCriteria(expression), knownResult, true, null));
		}
		/// <summary>
		/// Expands rows into TranslatedCondition criteria for the left expressions; null or empty
		/// rows return null, so callers fall back to their other translation.
		/// </summary>
		private ComparisonTranslation BuildCriteriaList(InListSendPolicy scope, SqlExpression[] leftExprs, ItemList3<ItemList3<SqlExpression>> rows, bool handled, bool? knownResult)
		{
			if (rows == null || rows.Sl() == 0)
			{
				return null;
			}
			ItemList3<TranslatedCondition> criteria = new ItemList3<TranslatedCondition>();
			bool multipleRows = scope.J();
			// When v() holds, rows are grouped in batches of q() rows, so five rows with a q() of
			// 2 give IN criteria of 2, 2 and 1 rows. A q() of -1 never equals a batch size, so
			// every row lands in the single trailing criterion.
			if (scope.v())
			{
				ItemList3<ItemList3<SqlExpression>> batch = new ItemList3<ItemList3<SqlExpression>>();
				using (CollectionEnumerator<ItemList3<SqlExpression>> enumerator = rows.i())
				{
					while (enumerator.MoveNext())
					{
						ItemList3<SqlExpression> row = enumerator.Current;
						batch.Add(row);
						if (batch.Sl() == scope.q())
						{
							this.AddInCriteria(criteria, batch, leftExprs, handled, knownResult);
							// Clear empties only the batch list; AddInCriteria has already built
							// its criterion from the batch.
							batch.Clear();
						}
					}
				}
				if (batch.Sl() > 0)
				{
					this.AddInCriteria(criteria, batch, leftExprs, handled, knownResult);
				}
			}
			else
			{
				// Without batching, each row becomes an AND of equalities matched by position, so
				// left (A, B) and row (1, 2) give A = 1 AND B = 2. leftExprs needs at least as
				// many entries as each row.
				using (CollectionEnumerator<ItemList3<SqlExpression>> enumerator = rows.i())
				{
					while (enumerator.MoveNext())
					{
						ItemList3<SqlExpression> row = enumerator.Current;
						SqlExpression sqlExpression = row.Mr(0);
						SqlConditionNode left = new SqlCriteria(leftExprs[0], ComparisonType.EQUAL, sqlExpression);
						for (int i = 1; i < row.Sl(); i++)
						{
							sqlExpression = row.Mr(i);
							SqlCriteria right = new SqlCriteria(leftExprs[i], ComparisonType.EQUAL, sqlExpression);
							left = new SqlCondition(left, SqlLogicalOperator.And, right);
						}
						criteria.Add(new TranslatedCondition(handled, SqlBuilder.CreateBuilder().BuildCriteria(left), knownResult, true, null));
					}
				}
			}
			bool batched = multipleRows && (scope.q() == -1 || scope.q() > 1);
			return new ComparisonTranslation(criteria, batched);
		}
		/// <summary>
		/// Needs a true cT().i() from the context and two ConditionOperand operands, one of them a
		/// literal that is not an IParameterOperand; otherwise it returns null.
		/// </summary>
		private CriteriaDisjunction BuildDisjunction(SortedColumnSet columnMap, IExecutionContext context)
		{
			if (!context.cT().i())
			{
				return null;
			}
			ConditionOperand literal = null;
			ConditionOperand column = null;
			if (this.i() as ConditionOperand != null && this.q() as ConditionOperand != null)
			{
				ConditionOperand left = (ConditionOperand)this.i();
				ConditionOperand right = (ConditionOperand)this.q();
				// The right side is tried first, so when both operands are such literals the left
				// one is treated as the column.
				if (((IExpression)right).IsLiteral() && (right as IParameterOperand) == null)
				{
					column = left;
					literal = right;
				}
				else
				{
					if (((IExpression)left).IsLiteral() && (left as IParameterOperand) == null)
					{
						column = right;
						literal = left;
					}
				}
			}
			if (literal != null)
			{
				return ComparisonCondition.BuildJoinCriteria(column, literal, columnMap, context, this.comparisonType);
			}
			return null;
		}
		/// <summary>
		/// Pairs a literal criterion on the literal operand with the column, which is swapped for
		/// its mapped counterpart when columnMap contains it.
		/// </summary>
		public static CriteriaDisjunction BuildJoinCriteria(ConditionOperand column, ConditionOperand literal, SortedColumnSet columnMap, IExecutionContext context, EvdeFen.Sql.ComparisonType comparisonType)
		{
			Criterion criterion = new Criterion(new ColumnNode(literal, context.cw()), comparisonType, CriterionBinding.Literal);
			CriteriaGroup group = new CriteriaGroup();
			group.Add(criterion);
			if (columnMap != null && columnMap.ContainsKey(column))
			{
				column = columnMap.MU(column);
			}
			return new CriteriaDisjunction(new ColumnNode(column, context.cw()), group);
		}
		/// <summary>
		/// Each value pair goes through the operation chosen in the constructor, and CombineLazy
		/// does the same.
		/// </summary>
		protected override IValue Combine(IValue left, IValue right)
		{
			return this.operation.Evaluate(left, right);
		}
		protected override IValue CombineLazy(IValue left, IValue right)
		{
			return this.Combine(left, right);
		}
	}
}
