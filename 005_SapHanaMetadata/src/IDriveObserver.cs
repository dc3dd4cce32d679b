namespace SapHana.Metadata
{
	/// <summary>The events of the Google Drive client, received by an owner that implements them.</summary>
	internal interface IDriveObserver
	{
		void NotifyTransfer(string resourceId, string name, bool flag, string detail, int code);

		void NotifyStatus(int fragment, int fragmentCount, bool[] cancel);

		void NotifyRequest(string url, int method, int code, string headers, string body, bool flag);

		void NotifyFileMetadata(string resourceId, string name, string value1, string value2, int kind, string value3, string value4, string value5, long size, bool flag);

		void NotifyResult(string resourceId, string name, string detail, bool flag, int code, int value);
	}
}
