namespace SapHana.Metadata
{
	/// <summary>
	/// One name and value of the file or bucket info of the cloud storage client: L and v set
	/// them, i and q read them.
	/// </summary>
	internal sealed class FileInfoEntry
	{
		private string name = "";
		private string value = "";

		public void L(string text)
		{
			name = text ?? "";
		}

		public void v(string text)
		{
			value = text ?? "";
		}

		public string i()
		{
			return name;
		}

		public string q()
		{
			return value;
		}
	}
}
