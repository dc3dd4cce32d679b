namespace SapHana.Metadata
{
	/// <summary>The events of the OneDrive client, received by an owner that implements them.</summary>
	internal interface IResponseSink
	{
		void ForwardNotification(string name, string id, string path, int code, string message, string details);

		void NotifyStatus(int fragment, int fragmentCount, bool[] cancel);

		void OnItemChanged(string itemId, string itemName, string itemPath, string description, int itemType, string hash, string hashType, long size, string eTag, bool deleted);
	}
}
