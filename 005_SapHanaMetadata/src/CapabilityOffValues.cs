namespace SapHana.Metadata
{
	/// <summary>Option values that switch a driver capability off.</summary>
	internal static class CapabilityOffValues
	{
		public const string M = "OFF";
	}
}
