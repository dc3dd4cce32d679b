namespace SapHana.Metadata
{
	/// <summary>
	/// Marks a literal operand whose value is only known when the statement runs (a parameter), so
	/// conditions on it are not settled while the SQL is translated.
	/// </summary>
	internal interface IParameterOperand : ISqlNode
	{
	}
}
