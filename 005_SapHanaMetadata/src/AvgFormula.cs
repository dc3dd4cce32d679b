/*
 * Types an AVG call by taking the type the base function logic reports. It keeps that type only
 * for codes 5, 6, 7 and 17, the codes CastFormula gives to date, datetime, decimal and time names.
 * Any other code becomes 8, and the result is cached.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	using EvdeFen.Sql;

	internal sealed class AvgFormula : FunctionFormula
	{
		private ResultDataType resultType;

		public AvgFormula(SqlFormulaColumn column, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, "AVG", formulas) {}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (this.resultType == null)
			{
				ResultDataType type = base.GetResultDataType(context);
				int ndt = -1;
				switch (type.DataType)
				{
					case 5:
					case 6:
					case 7:
					case 17: break;
					default: ndt = 8; break;
				}

				if (ndt == -1)
				{
					this.resultType = type;
				} else
				{
					// The new code gets the connection's default size, precision and scale, since
					// no hints are passed.
					int[] d = ClrTypeNames.GetPropertyDimensions(context.GetConnection(), ndt, null, null, null, false);
					this.resultType = new ResultDataType(ndt, d[0], d[1], d[2]);
				}
			}

			return this.resultType;
		}
	}
}
