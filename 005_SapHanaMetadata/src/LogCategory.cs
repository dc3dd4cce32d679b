namespace SapHana.Metadata
{
	/// <summary>
	/// A log module: a fixed category, narrowed by L to one connection or module id and by J to a
	/// label. Each narrowing returns a new instance; the shared categories never change.
	/// </summary>
	internal sealed class LogCategory : ILogModule
	{
		public static readonly LogCategory K = new LogCategory("General");
		public static readonly LogCategory D = new LogCategory("Query");
		public static readonly LogCategory i = new LogCategory("Connection");
		public static readonly LogCategory j = new LogCategory("SSL");
		public static readonly LogCategory N = new LogCategory("OAuth");
		public static readonly LogCategory PB = new LogCategory("Cache");
		public static readonly LogCategory PC = new LogCategory("Receive");
		public static readonly LogCategory Pa = new LogCategory("Send");
		public static readonly LogCategory PV = new LogCategory("Transport");

		private readonly string name;
		private readonly string module;
		private readonly string label;

		private LogCategory(string name) : this(name, null, null)
		{
		}

		private LogCategory(string name, string module, string label)
		{
			this.name = name;
			this.module = module;
			this.label = label;
		}

		public LogCategory L(string module)
		{
			return new LogCategory(name, module, label);
		}

		public LogCategory J(string label)
		{
			return new LogCategory(name, module, label);
		}

		/// <summary>
		/// For example "Transport [conn1] SSLServerCert File".
		/// </summary>
		public override string ToString()
		{
			string text = name;
			if (!string.IsNullOrEmpty(module))
			{
				text += " [" + module + "]";
			}
			if (!string.IsNullOrEmpty(label))
			{
				text += " " + label;
			}
			return text;
		}
	}
}
