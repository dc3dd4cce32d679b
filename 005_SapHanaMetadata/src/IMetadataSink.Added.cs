/// <summary>
/// The events of the cloud storage client, received by an owner that implements them: uploaded
/// files, buckets, listed files, fragments of a large upload, file info entries and parts.
/// </summary>
internal interface IMetadataSink
{
	void NotifyFileUploaded(string fileId, string fileName, string bucketId, string contentType, string sha1, long length);

	void NotifyBucket(string bucketName, string bucketId, string bucketType, long revision);

	void NotifyFile(string fileId, string fileName, string bucketId, long length, string contentType, long uploaded, long modified, string sha1, string action);

	void NotifyStatus(int fragment, int fragmentCount, bool[] cancel);

	void NotifyFileInfoEntry(string ownerName, string ownerId, string name, string value);

	void NotifyPart(int partNumber, string md5, long length, long uploaded, string sha1);
}
