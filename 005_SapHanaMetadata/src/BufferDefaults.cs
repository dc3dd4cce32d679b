namespace SapHana.Metadata {
	/// <summary>Shared default for byte-array fields: K is the empty array.</summary>
	internal static class BufferDefaults {
		public static readonly byte[] K = new byte[0];
	}
}
