namespace SapHana.Metadata
{
	/// <summary>
	/// The handle a script command runs against: Vh is the input item, Zj reads one of its
	/// attributes (an EvaluationException when it is missing), ZT reads a context object, VZ gives
	/// the output item being built and hY pushes it to the results (GetItems), lV runs a command on
	/// another input item and keeps the items it pushes.
	/// </summary>
	internal class ConnectionHandle3
	{
		private readonly ConnectionInfo input;
		private readonly AttributeTable objects;
		private readonly ItemList3<ConnectionInfo> items = new ItemList3<ConnectionInfo>();
		private ConnectionInfo current;

		public ConnectionHandle3(ConnectionInfo input, AttributeTable objects)
		{
			this.input = input ?? new ConnectionInfo();
			this.objects = objects ?? new AttributeTable();
		}

		public ConnectionInfo Vh() { return this.input; }

		public string Zj(string name)
		{
			string value = this.input.Zo(name);
			if (value == null) throw new EvaluationException(name, "The attribute '" + name + "' is not set.");
			return value;
		}

		public object ZT(string name) { return this.objects[name]; }

		public ConnectionInfo VZ()
		{
			if (this.current == null) this.current = new ConnectionInfo();
			return this.current;
		}

		public void hY()
		{
			if (this.current != null) this.items.Add(this.current);
			this.current = null;
		}

		public ItemList3<ConnectionInfo> GetItems() { return this.items; }

		public void lV(CommandBase command, ConnectionInfo item, object owner)
		{
			ConnectionHandle3 child = new ConnectionHandle3(item, this.objects);
			command.Execute(child);
			this.items.AddRange(child.items);
		}
	}
}
