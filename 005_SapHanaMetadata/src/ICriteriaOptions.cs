namespace SapHana.Metadata
{
	/// <summary>Options of the criteria pushdown; i tells whether disjunction criteria are built.</summary>
	internal interface ICriteriaOptions
	{
		bool i();
	}
}
