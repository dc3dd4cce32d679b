namespace SapHana.Metadata
{
	/// <summary>A table of name and value pairs (QueryParameter2 items); G empties it.</summary>
	internal sealed class ParameterTable : ObjectList
	{
		public void G()
		{
			Clear();
		}
	}
}
