namespace SapHana.Metadata
{
	/// <summary>Extra parameters kept for the requests of a client (QueryParameter2 items); J empties it.</summary>
	internal sealed class RequestParameters : ObjectList
	{
		public void J()
		{
			Clear();
		}
	}
}
