namespace SapHana.Metadata
{
	/// <summary>The events of the Dropbox client, received by an owner that implements them.</summary>
	internal interface IEventSink
	{
		void NotifyStatus(int fragment, int fragmentCount, bool[] cancel);

		void ForwardEntryEvent(string id, string name, string path, int entryType, string modifiedTime, long size, int permission, string revision, string contentHash, bool isDeleted);

		void ForwardFolderEvent(string id, string name, string path, string parentId, int accessType, int memberCount, string url);
	}
}
