using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// What an operation runs with: its inputs (Zj reads one, null when not given), the objects it
	/// may use by name (ZT and Zl: the connection, the file service), and its outputs (Ij sets a
	/// value of the current output item, IM ends the item with a message). IS runs an operation
	/// with parameters; ZS turns a path into a full one.
	/// </summary>
	internal sealed class RequestContext
	{
		private readonly ConnectionInfo input = new ConnectionInfo();
		private readonly AttributeTable objects = new AttributeTable();
		private readonly ItemList3<ConnectionInfo> outputs = new ItemList3<ConnectionInfo>();
		private ConnectionInfo current;

		internal void SetInput(string name, string value)
		{
			input.Ik(name, value);
		}

		internal void SetObject(string name, object value)
		{
			objects.F(name, value);
		}

		internal ItemList3<ConnectionInfo> Outputs
		{
			get { return outputs; }
		}

		public string Zj(string name)
		{
			return input.Zo(name);
		}

		public object ZT(string name)
		{
			return objects.A(name);
		}

		public object Zl(string name)
		{
			return objects.A(name);
		}

		public string ZS(string path)
		{
			return string.IsNullOrEmpty(path) ? path : Path.GetFullPath(path);
		}

		public void IS(ServiceOperation operation, OperationParams parameters)
		{
			operation.Run(this, parameters);
		}

		public void Ij(string name, string value)
		{
			if (current == null)
			{
				current = new ConnectionInfo();
			}
			current.Ik(name, value);
		}

		public void IM(string title, string message)
		{
			Ij("message", message);
			outputs.Add(current);
			current = null;
		}
	}
}
