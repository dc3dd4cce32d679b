namespace SapHana.Metadata
{
	/// <summary>The common type of two branches: the wider of the two codes.</summary>
	internal static class TypeUnifier
	{
		public static int Unify(int left, int right)
		{
			return TypeCompatibility.ShouldPromote(left, right) ? right : left;
		}
	}
}
