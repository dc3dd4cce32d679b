namespace SapHana.Metadata
{
	/// <summary>
	/// A function that names the data type it expects at each argument position, so a string
	/// column can be read as a datetime first.
	/// </summary>
	internal abstract class ArgumentTypeProvider
	{
		public abstract int[] GetExpectedOutputColumnTypes();
	}
}
