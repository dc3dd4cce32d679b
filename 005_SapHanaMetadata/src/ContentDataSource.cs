namespace SapHana.Metadata {
	/// <summary>Content held in memory: one OCTET STRING (inside an open constructed one when streamed).</summary>
	internal sealed class ContentDataSource : ContentInfoBuilder.Part {
		private readonly byte[] content;

		public ContentDataSource(byte[] content) {
			this.content = content ?? new byte[0];
		}

		internal override void Encode(ContentInfoBuilder.Writer writer, bool streamed) {
			if (streamed) {
				writer.Open(0x24);
				writer.Raw(ContentInfoBuilder.Der(0x04, content));
				writer.Mark();
				writer.Close();
			} else {
				writer.Raw(ContentInfoBuilder.Der(0x04, content));
				writer.Mark();
			}
		}
	}
}
