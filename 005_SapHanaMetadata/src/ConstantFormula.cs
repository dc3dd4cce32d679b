/*
 * Evaluates a literal SQL value. The result type comes from the value itself when it carries one,
 * else from its data type code. For code 7 the precision and scale are measured from the decimal's
 * digits. Evaluate converts the original value to that type, using its own number converter for
 * numeric literals and the context's converter otherwise.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	using System;
	using EvdeFen.Sql;

	internal sealed class ConstantFormula : FormulaBase
	{
		private readonly SqlValue value;
		private ResultDataType resultType;
		private IValueConverter numberConverter;
		/// <summary>
		/// Shared literal that FormulaBuilder uses as the condition of a CASE ELSE branch.
		/// </summary>
		public static ConstantFormula TrueFormula = new ConstantFormula(SqlValue.GetTrueValueInstance());
		
		public ConstantFormula(SqlValue value)
		{
			this.value = value;
		}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			// A missing value or an SQL NULL literal evaluates to null before any type is worked
			// out.
			if (this.value == null)
			{
				return null;
			}

			SqlValueType type = this.value.GetValueType();
			if (SqlValueType.NULL == type)
			{
				return null;
			}

			ResultDataType rtype = GetResultDataType(context);
			IValueConverter formulaConverter;
			if (type == SqlValueType.NUMBER)
			{
				if (numberConverter == null)
				{
					numberConverter = new DefaultNumberConverter();
				}
				formulaConverter = numberConverter;
			} else
			{
				formulaConverter = context.GetConverter();
			}

			return formulaConverter.GetValueAsObject(this.value.GetOriginalValue(), rtype.DataType, -1, null);
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (this.resultType == null)
			{
				if (this.value.GetResultDataType() != null)
				{
					this.resultType = this.value.GetResultDataType();
				}
				else
				{
					int dataType = this.value.GetDataType();
					String precision = null;
					String scale = null;
					// A string decimal is parsed with the client converter and gets explicit
					// dimensions only above 15 digits. For example, '12.34' has 4 digits and keeps
					// the defaults. A decimal object always gets explicit dimensions.
					if (dataType == 7)
					{
						if (this.value.GetOriginalValue() is String)
						{
							String value = (String)this.value.GetOriginalValue();
							if (!StringUtil.IsNullOrEmpty(value))
							{
								decimal d = context.GetClientConverter().GetValueAsDecimal(value, 0);
								int p = GetPrecision(d);
								if (p > 15)
								{
									int s = GetScale(d);
									// Precision is raised to at least the scale. For 0.005 the
									// mantissa 5 has one digit but the scale is 3, so the
									// precision becomes 3.
									if (p < s)
									{
										p = s;
									}
									precision = Convert.ToString(p);
									scale = Convert.ToString(s);
								}
							}
						}
						else if (this.value.GetOriginalValue() is decimal)
						{
							decimal d = (decimal)this.value.GetOriginalValue();
							int p = GetPrecision(d);
							int s = GetScale(d);
							if (p < s)
							{
								p = s;
							}
							precision = Convert.ToString(p);
							scale = Convert.ToString(s);
						}
					}

					int[] r = ClrTypeNames.GetPropertyDimensions(context.GetConnection(), dataType, null, precision, scale, false);
					this.resultType = new ResultDataType(dataType, r[0], r[1], r[2]);
				}
			}
			return this.resultType;
		}

		/// <summary>
		/// Bits 16 to 23 of the fourth GetBits word hold the power-of-ten scale, so 1.50m gives 2.
		/// </summary>
		private static int GetScale(decimal x)
		{
			//get scale
			return (decimal.GetBits(x)[3] >> 16) & 0x000000FF;
		}

		/// <summary>
		/// Rebuilds the 96-bit unsigned mantissa from the three low words and counts its digits by
		/// dividing by 10 until it drops below 1. The sign is ignored and zero counts as one digit.
		/// For example, 123.45m has mantissa 12345, which gives 5.
		/// </summary>
		private static int GetPrecision(decimal x)
		{
			//get precision
			uint[] binArray = new uint[] { (uint)decimal.GetBits(x)[0], (uint)decimal.GetBits(x)[1], (uint)decimal.GetBits(x)[2] };
			decimal candidate = 0;
			for (int index = 2; index >= 0; index--)
			{
				candidate += binArray[index];
				if (index > 0)
				{
					candidate *= 0x100000000;
				}
			}
			int p = 0;
			if (x != 0)
			{
				for (decimal n = candidate; n >= 1; n /= 10)
				{
					p++;
				}
			}
			else
			{
				p = 1;
			}
			return p;
		}

		/// <summary>
		/// Always true, so FunctionFormula.ResultIsConstant counts literal operands as constant.
		/// </summary>
		public override bool ResultIsConstant()
		{
			return true;
		}
	}

}
