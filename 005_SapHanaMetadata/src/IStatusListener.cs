namespace SapHana.Metadata
{
	/// <summary>The file status event of the WebHDFS client, received by an owner that implements it.</summary>
	internal interface IStatusListener
	{
		void NotifyFileStatus(string name, string path, int entryType, long modificationTime, long accessTime, long length, string permission, string owner, string group, int replication);
	}
}
