namespace SapHana.Metadata {
	/// <summary>Content that is streamed in later: an open, constructed OCTET STRING whose segments go at the mark.</summary>
	internal sealed class NullDataSource : ContentInfoBuilder.Part {
		internal override void Encode(ContentInfoBuilder.Writer writer, bool streamed) {
			writer.Open(0x24);
			writer.Mark();
			writer.Close();
		}
	}
}
