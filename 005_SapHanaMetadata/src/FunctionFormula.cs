/*
 * Base for function calls in a formula tree. The function object is looked up once through the
 * evaluation context and cached, as are the result type and the per-formula function context.
 * Evaluate either reads a server-computed value from the result set, or evaluates every operand
 * into a reused argument array and calls the function. The result type is set on the function
 * context only for the length of that call. Subclasses refine typing and evaluation through
 * OperandCount, GetOperand and CreateFunctionContext.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	using System;


	using EvdeFen;
	using EvdeFen.Sql;

	/// <summary>
	/// A function formula.
	/// </summary>
	internal class FunctionFormula : FormulaBase
	{
		/// <summary>
		/// Argument buffer sized once to the operand count. Each Evaluate overwrites its slots, so
		/// it holds only the latest call's values.
		/// </summary>
		protected internal readonly Object[] arguments;
		protected internal readonly SqlFormulaColumn formulaColumn;

		private readonly String functionName;
		private readonly ItemList3<EvdeFen.Sql.IFormula> operands;

		private IFunction function;
		private ResultDataType resultType;
		private FunctionEvaluationContext functionContext;

		public FunctionFormula(SqlFormulaColumn column, String functionName, ItemList3<EvdeFen.Sql.IFormula> formulas)
		{
			this.formulaColumn = column;
			this.functionName = functionName;
			this.operands = formulas;
			this.function = null;
			this.arguments = new Object[this.operands == null ? 0 : this.operands.Size()];
			this.functionContext = null;
		}

		public override Object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			IFunction function = GetFunction(context);

			//for server side grouped/aggregate function case
			//return the already evaluted result in the result set.
			if (function.IsServerSideFunction())
			{
				// Server-side functions are not recomputed; the value is read from the matching
				// result set column by ordinal.
				ColumnInfo cinfo = context.GetMetadata(this.formulaColumn);
				if (cinfo == null)
				{
					throw MessageFormatter.CreateException("Formula", "Unable to find the '{0}' column in the ResultSet.", new Object[] { this.formulaColumn.GetAlias() });
				}

				return rset.GetValue(cinfo.GetOrdinal());
			} else
			{
				int[] bets = null;

				if (function is ArgumentTypeProvider)
				{
					bets = ((ArgumentTypeProvider)function).GetExpectedOutputColumnTypes();
				}

				for (int i = 0; i < this.arguments.Length; i++)
				{
					EvdeFen.Sql.IFormula frmla = this.operands.Get(i);
					Object obj = frmla == null ? null : frmla.Evaluate(context, rset);

					// If the context accepts source date-time strings and the function declares
					// expected types, a string is first converted to a date-time value. This
					// applies when it comes from a column of code 16 and is expected as code 6.
					if (bets != null && i < bets.Length && context.GetAcceptSourceDateTimeString())
					{
						if (frmla is ColumnFormula && frmla.GetResultDataType(context).DataType == 16 && bets[i] == 6 && obj is String)
						{
							obj = context.GetConverter().GetValueAsRSBDateTime(obj, null);
						}
					}

					this.arguments[i] = obj; //Evaluated already.
				}

				FunctionEvaluationContext evalcontext = CreateFunctionContext(context);
				// The result type is set on the shared function context for this call only and
				// cleared in finally, even if the function throws.
				evalcontext.SetFunctionResultDataType(GetResultDataType(context));
				try
				{
					return function.Evaluate(evalcontext, this.arguments);
				} finally
				{
					evalcontext.SetFunctionResultDataType(null);
				}
			}
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (resultType == null)
			{
				IDataConnection c = context.GetConnection();
				IFunction function = GetFunction(context);

				//First use the Function's descritive return data type.
				int dataType = function.GetReturnDataType();

				//If not determined
				if (-99 == dataType)
				{
					// is server side function, first use the information of ResultSet Column.
					if (function.IsServerSideFunction())
					{
						// Reached only when the function reports -99, meaning no fixed return
						// type. A server-side function first takes its result set column's type.
						ColumnInfo cinfo = context.GetMetadata(this.formulaColumn);
						if (cinfo != null)
						{
							resultType = new ResultDataType(cinfo.GetDataType(), cinfo.GetColumnSize(), cinfo.GetPrecision(), cinfo.GetScale());
						}
					}

					if (resultType == null)
					{
						// if is aggregate function, use the data type of the first parameter.
						if (function.IsAggregateFunction() && this.operands != null)
						{
							// Failing that, an aggregate takes the type of its first operand whose
							// type is not -99. Operands typed -99 and 11 give 11.
							for (int i = 0; i < this.operands.Size(); i++)
							{
								ResultDataType t = this.operands.Get(i).GetResultDataType(context);
								if (-99 != t.DataType)
								{
									resultType = t;
									break;
								}
							}
						}
					}
				}

				// Otherwise the declared code, which may still be -99, gets default dimensions.
				if (resultType == null)
				{
					int[] d = ClrTypeNames.GetPropertyDimensions(c, dataType, null, null, null, false);
					resultType = new ResultDataType(dataType, d[0], d[1], d[2]);
				}
			}

			return resultType;
		}

		public override IFunction GetFunction(FormulaEvaluationContext context)
		{
			if (function == null)
			{
				try
				{
					function = context.GetFunction(formulaColumn);
				} catch (Exception)
				{
					throw;
				}

				// A context that knows no such function produces an error naming the function.
				if (function == null)
				{
					throw MessageFormatter.CreateException("Formula", "The function '{0}' is not supported.", new Object[] { functionName });
				}
			}

			return function;
		}

		public override bool ResultIsConstant()
		{
			// Only an already resolved, non-pre-evaluatable function forces false. An unresolved
			// one is judged by its operands alone: any null or non-constant operand gives false,
			// and no operands gives true.
			if (function != null && !function.IsPreEvaluatable())
			{
				return false;
			}

			bool b = true;
			if (this.operands == null)
			{
				return b;
			}
			using (CollectionEnumerator<EvdeFen.Sql.IFormula> e = this.operands.Iterator())
			{
				while (e.MoveNext())
				{
					EvdeFen.Sql.IFormula f = e.Current;

					if (f == null || !f.ResultIsConstant())
					{
						b = false;
						break;
					}
				}
			}
			return b;
		}

		protected internal int OperandCount()
		{
			return operands == null ? 0 : operands.Size();
		}

		protected internal EvdeFen.Sql.IFormula GetOperand(int i)
		{
			return operands.Get(i);
		}

		protected internal FunctionEvaluationContext CreateFunctionContext(FormulaEvaluationContext context)
		{
			// Built from the first context's connection, which must cast to ConnectionWrapper, and
			// reused for all later calls.
			if (functionContext == null)
			{
				functionContext = new FunctionContext((ConnectionWrapper)context.GetConnection(), this.operands);
			}
			return functionContext;
		}
	}
}
