namespace SapHana.Metadata
{
	/// <summary>
	/// The process-wide function substitution tables the normalizer applies: U holds the driver's
	/// rewriters (filled by the driver configuration), K the core rewriters applied for every
	/// driver.
	/// </summary>
	internal static class FunctionRegistry
	{
		public static readonly ItemList3<IRewriter> U = new ItemList3<IRewriter>();
		public static readonly ItemList3<IRewriter> K = new ItemList3<IRewriter>();
	}
}
