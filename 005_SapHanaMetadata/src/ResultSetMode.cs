namespace SapHana.Metadata
{
	/// <summary>
	/// How a command reads the text of its results: Default leaves the choice to the session, UTF8
	/// is the charset a data access uses when its connection names none.
	/// </summary>
	internal sealed class ResultSetMode
	{
		public static readonly ResultSetMode Default = new ResultSetMode("Default");
		public static readonly ResultSetMode UTF8 = new ResultSetMode("UTF-8");

		private readonly string name;

		private ResultSetMode(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return this.name;
		}
	}
}
