namespace SapHana.Metadata
{
	/// <summary>
	/// A name and value pair: a query-string parameter or a request header of the cloud clients.
	/// H is the name, L the value, u sets the value.
	/// </summary>
	internal class QueryParameter2
	{
		protected internal string name = "";
		protected internal string value = "";

		public QueryParameter2()
		{
		}

		public QueryParameter2(string name, string value)
		{
			this.name = name ?? "";
			this.value = value ?? "";
		}

		public string H()
		{
			return name;
		}

		public string L()
		{
			return value;
		}

		public void u(string text)
		{
			value = text ?? "";
		}
	}
}
