/*
 * Types and evaluates an EXPR call. The type comes from the result set's column metadata when
 * present. Otherwise the three-operand form picks code 16 when BooleanParser yields 0 for operand
 * 0, or else unifies the types of operands 1 and 2. The one-operand form copies its operand's
 * type. Evaluate lets the base function compute the value and converts it to this type.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	using System;

	using EvdeFen.Sql;

	internal sealed class ExpressionFormula : FunctionFormula
	{
		private ResultDataType resultType;

		public ExpressionFormula(SqlFormulaColumn column, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, "EXPR", formulas) {}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (this.resultType == null)
			{
				IDataConnection c = context.GetConnection();

				// -99 marks an undetermined type, the same marker FunctionFormula tests. It stays
				// in place when no branch sets a type, for example with two operands.
				int datatype = -99;
				int? clen = null;
				int? prec = null;
				int? scale = null;

				ColumnInfo col = context.GetMetadata(formulaColumn);
				if (col != null)
				{
					datatype = col.GetDataType();
					clen = col.GetColumnSize();
					prec = col.GetPrecision();
					scale = col.GetScale();
				} else
				{
					int argslen = this.OperandCount();
					if (argslen == 3)
					{
						if (BooleanParser.Parse((String)GetOperand(0).Evaluate(context, null)) == 0)
						{
							datatype = 16;
						} else
						{
							ResultDataType res1 = GetOperand(1).GetResultDataType(context);
							ResultDataType res2 = GetOperand(2).GetResultDataType(context);
							datatype = TypeUnifier.Unify(res1.DataType, res2.DataType);
							// For a decimal or floating result, precision and scale come from
							// whichever operands are themselves decimal or floating, taking the
							// larger of each when both are.
							if (ClrTypeNames.IsDecimal(datatype) || ClrTypeNames.IsFloating(datatype))
							{
								bool useLeft = ClrTypeNames.IsDecimal(res1.DataType) || ClrTypeNames.IsFloating(res1.DataType);
								bool useRight = ClrTypeNames.IsDecimal(res2.DataType) || ClrTypeNames.IsFloating(res2.DataType);

								if (useLeft && useRight)
								{
									prec = res1.Precision > res2.Precision ? res1.Precision : res2.Precision;
									scale = res1.Scale > res2.Scale ? res1.Scale : res2.Scale;
								} else if (useLeft)
								{
									prec = res1.Precision;
									scale = res1.Scale;
								} else
								{
									prec = res2.Precision;
									scale = res2.Scale;
								}

								// With a DataConnection, precision and scale are then raised to at
								// least the mapper's maxima for the type.
								if (c is DataConnection)
								{
									DataTypeMapper dcat = ((DataConnection)c).GetTypeMapper();
									int xprec = dcat.GetMaxPrecision(datatype);
									int xscale = dcat.GetMaxScale(datatype);

									prec = prec > xprec ? prec : xprec;
									scale = scale > xscale ? scale : xscale;
								}
							}
						}
					} else if (argslen == 1)
					{
						datatype = GetOperand(0).GetResultDataType(context).DataType;
					}
				}

				if (c is DataConnection)
				{
					this.resultType = ((DataConnection)c).GetTypeMapper().CreateResultDataType(datatype, clen, prec, scale);
				} else
				{
					// Other connections ignore the gathered sizes and take default dimensions for
					// the type.
					int[] d = ClrTypeNames.GetPropertyDimensions(context.GetConnection(), datatype, null, null, null, false);
					this.resultType = new ResultDataType(datatype, d[0], d[1], d[2]);
				}
			}
			return this.resultType;
		}

		public override Object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			Object value = base.Evaluate(context, rset);

			ResultDataType rtype = GetResultDataType(context);
			return context.GetConverter().GetValueAsObject(value, rtype.DataType, rtype.Scale, null);
		}
	}
}
