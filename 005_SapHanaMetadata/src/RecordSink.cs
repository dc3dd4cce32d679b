namespace SapHana.Metadata
{
	/// <summary>Takes the fields of delimited or fixed-width text (AddValue) and the end of each record (CommitRecord).</summary>
	internal interface RecordSink
	{
		void AddValue(string value);
		void CommitRecord();
	}
}
