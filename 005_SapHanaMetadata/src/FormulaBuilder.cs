/*
 * Turns a parsed SQL expression tree into a tree of formula objects by recursive descent. Each
 * expression kind is tested in turn and mapped to its formula class, with operands built first.
 * Function columns are dispatched by name to dedicated subclasses. CASE gets its own
 * WHEN/THEN/ELSE assembly, and unknown names fall back to a generic FunctionFormula. A null
 * expression yields null, and unmatched kinds throw.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	using EvdeFen.Sql;

	/// <summary>
	/// Converts an SqlExpression object into an <seealso cref="EvdeFen.Sql.IFormula"/>
	/// object.
	/// </summary>
	internal class FormulaBuilder : IFormulaBuilder
	{
		/// <summary>
		/// Default instance of this class. </summary>
		public static FormulaBuilder Instance = new FormulaBuilder();

		/// <summary>
		/// The kind tests run in a fixed order and the first that matches wins, so an expression
		/// matching several tests is handled by the earliest one.
		/// </summary>
		public EvdeFen.Sql.IFormula Build(SqlExpression expr)
		{
			if (expr is SqlValueExpression)
			{
				return new ConstantFormula(expr.Evaluate());
			}

			if (expr is SqlOperationExpression)
			{
				SqlOperationExpression exp = (SqlOperationExpression)expr;

				IFormula left = Build(exp.GetLeft());
				SqlOperationType op = exp.GetOperator();
				IFormula right = Build(exp.GetRight());
				return new OperationFormula(left, op, right);
			}

			if (expr is SqlCriteria)
			{
				SqlCriteria cond = (SqlCriteria)expr;
				// A FALSE comparison needs no operands and becomes a constant boolean.
				if (cond.GetOperator() == ComparisonType.FALSE)
				{
					return new ConstantFormula(new SqlValue(SqlValueType.BOOLEAN, "FALSE"));
				} else
				{
					IFormula left = Build(cond.GetLeft());
					ComparisonType op = cond.GetOperator();
					// A right-hand expression list is built element by element into a formula list
					// for the comparison.
					if (cond.GetRight() is SqlExpressionList)
					{
						SqlExpression[] exprs = ((SqlExpressionList)cond.GetRight()).GetExprList();
						ItemList3<EvdeFen.Sql.IFormula> right = new ItemList3<EvdeFen.Sql.IFormula>(exprs.Length);
						for (int i = 0; i < exprs.Length; i++)
						{
							right.Add(Build(exprs[i]));
						}
						return new ComparisonFormula(left, op, right);
					}
					else
					{
						IFormula right = Build(cond.GetRight());
						return new ComparisonFormula(left, op, right);
					}
				}
			}

			if (expr is SqlFormulaColumn)
			{
				return BuildFormulaColumn((SqlFormulaColumn)expr);
			}

			if (expr is SqlGeneralColumn)
			{
				return new ColumnFormula((EvdeFen.Sql.SqlGeneralColumn)expr);
			}

			if (expr is SqlConstantColumn)
			{
				return BuildConstantColumn((SqlConstantColumn)expr);
			}

			// Operation columns are unwrapped and produce the same formula as their inner
			// expression.
			if (expr is SqlOperationColumn)
			{
				return Build(((EvdeFen.Sql.SqlOperationColumn)expr).GetExpr());
			}

			if (expr is SqlConditionNot)
			{
				return new NotFormula(Build(((SqlConditionNot)expr).GetCondition()));
			}

			if (expr is SqlCondition)
			{
				SqlCondition op = (EvdeFen.Sql.SqlCondition)expr;
				IFormula left = Build(op.GetLeft());
				SqlLogicalOperator opr = op.GetLogicOp();
				IFormula right = Build(op.GetRight());
				return new ConditionFormula(left, opr, right);
			}

			if (expr is SqlSubQueryColumn)
			{
				return new SubQueryColumnFormula((SqlSubQueryColumn)expr);
			}

			if (expr is SqlSubQueryExpression)
			{
				// A bare subquery expression is wrapped in a subquery column so that
				// SubQueryColumnFormula handles its typing.
				return new SubQueryColumnFormula(new SqlSubQueryColumn((SqlSubQueryExpression)expr));
			}

			// Interval expressions are built only when the SupportIntervalExpressions option is
			// on. Otherwise they fall through to the remaining tests.
			if (expr is SqlIntervalExpression && HanaDriverConfig.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportIntervalExpressions, false))
			{
				return new IntervalFormula((EvdeFen.Sql.SqlIntervalExpression)expr);
			}

			if (expr is SqlLiteralExpression)
			{
				return new LiteralFormula(((SqlLiteralExpression)expr).GetLiteralValue());
			}

			if (expr is SqlConditionExists)
			{
				// EXISTS becomes a plain ColumnFormula over a subquery column, so its value is
				// read from the result set by alias.
				return new ColumnFormula(new EvdeFen.Sql.SqlSubQueryColumn(new EvdeFen.Sql.SqlSubQueryExpression(((SqlConditionExists)expr).GetSubQuery())));
			}
			else
			{
				// A null expression reaches here because every type test is false for null.
				if (expr == null)
				{
					return null;
				}
				throw MessageFormatter.CreateException("Formula", "Unsupported expression.", new object[0]);
			}
		}

		/// <summary>
		/// Converts the given CASE <seealso cref="SqlFormulaColumn"/> into a
		/// CaseFormula IFormula object.
		/// </summary>
		/// <param name="column"> the case column </param>
		/// <returns> the IFormula </returns>
		/// <exception cref="SQLException"> </exception>
		protected internal IFormula BuildCase(SqlFormulaColumn column)
		{
			// Parameters are laid out as operand, then WHEN/THEN pairs, then an optional ELSE.
			// Slot 0 may be null, which leaves optValue null.
			SqlCollection<SqlExpression> exprs = column.GetParameters();
			IFormula optValue = null;

			if (exprs.Size() == 0)
			{
				throw MessageFormatter.CreateException("Formula", "Invalid CASE clause.", new object[0]);
			}

			// Capacity estimate of (size-1)/2 pairs; 6 parameters gives 2.
			ItemList3<WhenFormula> whenClauses = new ItemList3<WhenFormula>((exprs.Size() - 1) / 2);

			SqlExpression expr = exprs.Get(0);
			if (expr != null)
			{
				optValue = Build(expr);
			}
			IFormula elseValue = null;
			int i = 1;
			// Pairs are taken while at least two slots remain, and a trailing single slot is the
			// ELSE. With 6 parameters, slots 1-2 and 3-4 form pairs and slot 5 becomes the ELSE.
			// With 5 parameters there is no ELSE.
			while (i + 1 < exprs.Size())
			{
				expr = exprs.Get(i++);
				IFormula when = Build(expr);
				if (i < exprs.Size())
				{
					IFormula then = Build(exprs.Get(i++));
					whenClauses.Add(new WhenFormula(when, then));
				}
				else
				{
					throw MessageFormatter.CreateException("Formula", "It expects the THEN clause.", new object[0]);
				}
			}

			if (i < exprs.Size())
			{
				IFormula then = Build(exprs.Get(i));
				// ELSE is stored as a WHEN whose condition is the shared true constant.
				elseValue = new WhenFormula(ConstantFormula.TrueFormula, then);
			}
			return new CaseFormula(column, optValue, whenClauses, elseValue);
		}

		/// <summary>
		/// Returns an IFormula for a SqlConstantColumn.
		/// </summary>
		protected internal virtual IFormula BuildConstantColumn(SqlConstantColumn scolumn)
		{
			return new ConstantFormula(scolumn.Evaluate());
		}

		protected internal virtual IFormula BuildFormulaColumn(SqlFormulaColumn column)
		{
			// CASE returns before the generic argument list is built, since BuildCase reads the
			// parameters itself.
			string funcName = column.GetColumnName();
			if (StringUtil.EqualsIgnoreCase("CASE", funcName))
			{
				return BuildCase(column);
			}
			SqlCollection<SqlExpression> exprs = column.GetParameters();
			ItemList3<EvdeFen.Sql.IFormula> args = new ItemList3<EvdeFen.Sql.IFormula>(exprs.Size());
			// Every parameter is built in order; null parameters become null entries because Build
			// returns null for them.
			for (int i = 0; i < exprs.Size(); i++)
			{
				args.Add(Build(exprs.Get(i)));
			}

			if (StringUtil.EqualsIgnoreCase("CAST", funcName))
			{
				return new CastFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("GREATEST", funcName))
			{
				return new GreatestFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("LEAST", funcName))
			{
				return new LeastFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("ABS", funcName))
			{
				return new AbsFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("POWER", funcName))
			{
				return new PowerFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("EXPR", funcName))
			{
				return new ExpressionFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("ISNULL", funcName))
			{
				return new IsNullFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("SUM", funcName))
			{
				return new SumFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("AVG", funcName))
			{
				return new AvgFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("NEGATE", funcName))
			{
				return new NegateFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("_ROW_NUMBER_", funcName))
			{
				return new RowNumberFormula(column, args);
			}

			if (StringUtil.EqualsIgnoreCase("MOD", funcName))
			{
				return new ModFormula(column, args);
			}

			// All five JSON_ names share one class, which keeps the actual name for function
			// lookup.
			if (StringUtil.EqualsIgnoreCase("JSON_EXTRACT", funcName) || StringUtil.EqualsIgnoreCase("JSON_COUNT", funcName) || StringUtil.EqualsIgnoreCase("JSON_SUM", funcName) || StringUtil.EqualsIgnoreCase("JSON_MIN", funcName) || StringUtil.EqualsIgnoreCase("JSON_MAX", funcName))
			{
				return new JsonFunctionFormula(column, funcName, args);
			}

			// Any other name becomes a generic function, resolved later through the evaluation
			// context.
			FunctionFormula f = new FunctionFormula(column, column.GetColumnName(), args);
			return f;
		}
	}

}
