/*
 * Widens SUM results. Code 2 becomes 11, codes 10 and 11 become 12, and the new code gets default
 * dimensions. Other types are kept as the base logic reports them, so summing a code 10 column
 * yields code 12.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	using EvdeFen.Sql;
    using SapHana.Metadata;

    internal sealed class SumFormula : FunctionFormula
	{
		private ResultDataType resultType;

		public SumFormula(SqlFormulaColumn column, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, "SUM", formulas) {}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (this.resultType == null)
			{
				ResultDataType type = base.GetResultDataType(context);
				int ndt = -1;
				switch (type.DataType)
				{
					case 2: ndt = 11; break;
					case 10:
					case 11: ndt = 12; break;
				}

				if (ndt == -1)
				{
					this.resultType = type;
				} else
				{
					int[] d = ClrTypeNames.GetPropertyDimensions(context.GetConnection(), ndt, null, null, null, false);
					this.resultType = new ResultDataType(ndt, d[0], d[1], d[2]);
				}
			}
			return this.resultType;
		}
	}
}
