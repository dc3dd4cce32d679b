namespace SapHana.Metadata
{
	/// <summary>Checks that a directive's node sits inside another node of the script.</summary>
	internal static class ParentValidator
	{
		public static void L(DomNode parent)
		{
			if (parent == null)
			{
				throw new EvaluationException("script", "The directive must be placed inside a script element.");
			}
		}
	}
}
