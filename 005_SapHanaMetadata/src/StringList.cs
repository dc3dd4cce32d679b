using System.Collections.Generic;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// A list of strings, each with an integer tag (0 unless added with xl). X/Add append, O appends a
	/// number, W/Get read, xT overwrites, G removes, q finds, K/GetCount count, P/Clear empty, i resizes
	/// (new slots empty), y reads a slot as a number (-1 when it is not one), B reads the tag.
	/// </summary>
	internal class StringList
	{
		private readonly List<string> items = new List<string>();
		private readonly List<int> tags = new List<int>();

		public void X(string value) { this.xl(value, 0); }
		public void Add(string value) { this.xl(value, 0); }
		public void O(long value) { this.xl(value.ToString(CultureInfo.InvariantCulture), 0); }

		public void xl(string value, int tag)
		{
			this.items.Add(value);
			this.tags.Add(tag);
		}

		public string W(int index) { return this.items[index]; }
		public string Get(int index) { return this.items[index]; }
		public int B(int index) { return this.tags[index]; }
		public void xT(int index, string value) { this.items[index] = value; }
		public int K() { return this.items.Count; }
		public int GetCount() { return this.items.Count; }
		public int q(string value) { return this.items.IndexOf(value); }

		public void G(int index)
		{
			this.items.RemoveAt(index);
			this.tags.RemoveAt(index);
		}

		public void P() { this.Clear(); }

		public void Clear()
		{
			this.items.Clear();
			this.tags.Clear();
		}

		public void i(int count)
		{
			if (count < 0) count = 0;
			while (this.items.Count > count) this.G(this.items.Count - 1);
			while (this.items.Count < count) this.xl("", 0);
		}

		public int y(int index)
		{
			int value;
			return int.TryParse(this.items[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : -1;
		}
	}
}
