namespace SapHana.Metadata
{
	/// <summary>
	/// Binding of a criterion: what its compared operand is bound to. A filter for a binding keeps
	/// the criteria whose binding is at least that one; Literal (1) is a comparison with a value.
	/// </summary>
	internal enum CriterionBinding
	{
		Literal = 1
	}
}
