namespace SapHana.Metadata {
	/// <summary>Progress callbacks of PgpProcessor used by the armor reader and the progress streams.</summary>
	internal interface IPgpHandler {
		void OnBytesProcessed(long bytes);

		void OnReadProgress(TextBuffer data);

		void OnWriteProgress(TextBuffer data);
	}
}
