namespace SapHana.Metadata
{
	/// <summary>
	/// Settings and services of the query being evaluated, as the value and condition code reads
	/// them: cI/Sk the date-only comparison flag, cx case-insensitive text, cp whether type code 2
	/// is a time, Sx the literal converter, cT the criteria options, cw and cf the column and
	/// criteria comparers.
	/// </summary>
	internal interface IExecutionContext
	{
		bool cI();
		void Sk(bool dateOnly);
		bool cx();
		bool cp();
		LiteralConverter Sx(bool create);
		ICriteriaOptions cT();
		IColumnNodeComparer cw();
		ICriterionComparer cf();
	}
}
