namespace SapHana.Metadata
{
	/// <summary>The events of the blob storage client, received by an owner that implements them.</summary>
	internal interface IBlobEventSink
	{
		void OnBlobProperties(string name, string container, int blobType, string snapshot, long contentLength, string contentType, string created, string lastModified, string etag, bool deleted, bool leased, int leaseState);

		void OnBlockInfo(string id, int blockListType, int size);

		void OnContainerProperties(string name, string etag, string lastModified, bool leased, int publicAccess);

		void NotifyStatus(int fragment, int fragmentCount, bool[] cancel);

		void OnMetadata(string container, string blob, string snapshot, string name, string value);

		void OnBlobPrefix(string prefix);
	}
}
