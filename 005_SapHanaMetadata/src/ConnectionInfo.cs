using System.Collections;

namespace SapHana.Metadata
{
	/// <summary>
	/// One item of a script context: named attributes (Ik sets, Zo reads) and, once Zd(true) is set,
	/// a positional row (ZV the values, ZE the name-to-position map) that Zo also reads by name or
	/// position; hT gives the row values.
	/// </summary>
	internal class ConnectionInfo
	{
		private readonly AttributeTable attributes = new AttributeTable();
		private IList values;
		private AttributeTable positions;
		private bool positional;

		public void Ik(string name, string value) { this.attributes[name] = value; }
		public void Zd(bool value) { this.positional = value; }
		public void ZV(IList row) { this.values = row; }
		public void ZE(AttributeTable names) { this.positions = names; }
		public object hT() { return this.values; }

		public string Zo(string name)
		{
			if (name == null) return null;
			if (this.attributes.Contains(name)) return (string)this.attributes[name];
			if (this.positional && this.positions != null && this.positions[name] is int position) return this.Zo(position);
			return null;
		}

		public string Zo(int position)
		{
			if (!this.positional || this.values == null || position < 0 || position >= this.values.Count) return null;
			object value = this.values[position];
			return value == null ? null : value.ToString();
		}
	}
}
