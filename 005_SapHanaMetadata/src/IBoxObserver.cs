namespace SapHana.Metadata
{
	/// <summary>The events of the Box client, received by an owner that implements them.</summary>
	internal interface IBoxObserver
	{
		void NotifyStatus(int fragment, int fragmentCount, bool[] cancel);

		void NotifyRequest(string method, string url, int status, string headers, string request, string response);

		void NotifyItemParsed(string id, string name, string description, int type, string createdTime, string modifiedTime, long size, string owner, string etag, string hash, bool trashed, string versionId);
	}
}
