namespace SapHana.Metadata
{
	/// <summary>Option values that switch a driver capability off.</summary>
	internal static class OFF
	{
		public const string M = "OFF";
	}
}
