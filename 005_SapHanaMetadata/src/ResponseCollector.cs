namespace SapHana.Metadata
{
	/// <summary>Runs a script through the protocol handler on a handle and gives back the items it pushed.</summary>
	internal sealed class ResponseCollector : ResponseSink
	{
		private readonly ProtocolHandler handler;
		private readonly ConnectionHandle3 handle;
		private readonly object script;
		private readonly HeaderDictionary parameters;

		public ResponseCollector(ProtocolHandler handler, ConnectionHandle3 handle, object script, HeaderDictionary parameters)
		{
			this.handler = handler;
			this.handle = handle;
			this.script = script;
			this.parameters = parameters ?? new HeaderDictionary();
		}

		internal override void Run()
		{
			handler.Run(handle, script, parameters);
		}

		public override ObjectList2<ConnectionInfo> aaU()
		{
			ObjectList2<ConnectionInfo> items = new ObjectList2<ConnectionInfo>();
			items.AddRange(handle.GetItems());
			return items;
		}
	}
}
