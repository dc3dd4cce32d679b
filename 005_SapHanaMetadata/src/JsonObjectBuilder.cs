using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// Builds the rows of a JSON stream. X opens an item (a row) at a path, J completes it; an item
	/// opened inside another starts with the outer one's values and hands back to it when complete,
	/// and opening one at the path of the open item keeps that item. Values go into the open item,
	/// or, when none is open, into the outer values every later item starts with: i(path, name,
	/// value) under a given column name, e(path, value) under the path relative to the item, joined
	/// with '.'. Columns get positions in the order they first appear (e gives the name-to-position
	/// table, m replaces it, i(path) adds a column in advance). Completed items wait in order: i()
	/// tells whether one is waiting, y takes its values, G completes the outer values as an item.
	/// q tells whether an item is open and A gives its path ("" when none), W every path read with
	/// its value, and D empties the builder.
	/// </summary>
	internal sealed class JsonObjectBuilder
	{
		public static int S = 0;
		public static int I = 1;
		public static int ijg = 2;
		public static int ijh = 3;
		public static int T = 4;

		private sealed class Item
		{
			public string Path;
			public ValueList Values;
		}

		private readonly List<string> declaredPaths = new List<string>();
		private readonly Stack<Item> open = new Stack<Item>();
		private readonly Queue<ValueList> completed = new Queue<ValueList>();
		private readonly IndexMap<string, string> flattened = new IndexMap<string, string>();
		private AttributeTable columns = new AttributeTable();
		private ValueList outer = new ValueList();

		public void D()
		{
			this.open.Clear();
			this.completed.Clear();
			this.flattened.Clear();
			this.outer = new ValueList();
			this.columns = new AttributeTable();
			foreach (string path in this.declaredPaths)
			{
				this.Column(this.NameOf(path));
			}
		}

		public void i(string path)
		{
			this.declaredPaths.Add(path);
			this.Column(this.NameOf(path));
		}

		public void i(string path, string name, string value)
		{
			this.Set(this.Column(name ?? this.NameOf(path)), value);
			this.flattened[path] = value;
		}

		public void e(string path, string value)
		{
			this.Set(this.Column(this.NameOf(path)), value);
			this.flattened[path] = value;
		}

		public AttributeTable e() { return this.columns; }
		public void m(AttributeTable table) { this.columns = table ?? new AttributeTable(); }
		public IndexMap<string, string> W() { return this.flattened; }

		public bool q() { return this.open.Count > 0; }
		public string A() { return this.open.Count > 0 ? this.open.Peek().Path : ""; }
		public bool i() { return this.completed.Count > 0; }
		public ValueList y() { return this.completed.Count > 0 ? this.completed.Dequeue() : null; }

		public void X(string path)
		{
			if (this.open.Count > 0 && PathTracker.P(this.open.Peek().Path, path))
			{
				return;
			}
			ValueList start = this.open.Count > 0 ? this.open.Peek().Values : this.outer;
			Item item = new Item();
			item.Path = path;
			item.Values = new ValueList(start);
			this.open.Push(item);
		}

		public void J()
		{
			if (this.open.Count > 0)
			{
				this.completed.Enqueue(this.open.Pop().Values);
			}
		}

		public void G()
		{
			this.completed.Enqueue(this.outer);
			this.outer = new ValueList();
		}

		private int Column(string name)
		{
			object position = this.columns.A(name);
			if (position is int)
			{
				return (int)position;
			}
			int next = this.columns.O();
			this.columns.F(name, next);
			return next;
		}

		private void Set(int position, string value)
		{
			ValueList values = this.open.Count > 0 ? this.open.Peek().Values : this.outer;
			while (values.Count <= position)
			{
				values.Add(null);
			}
			values[position] = value;
		}

		/// <summary>The path relative to the open item (or to "/json"), its parts joined with '.'.</summary>
		private string NameOf(string path)
		{
			string item = this.A();
			string relative = path ?? "";
			if (item.Length > 0 && relative.StartsWith(item + "/", StringComparison.OrdinalIgnoreCase))
			{
				relative = relative.Substring(item.Length);
			}
			else if (item.Length > 0 && PathTracker.P(relative, item))
			{
				List<string> own = PathTracker.Parts(relative);
				relative = own.Count > 0 ? own[own.Count - 1] : relative;
			}
			else if (relative.StartsWith("/json/", StringComparison.OrdinalIgnoreCase))
			{
				relative = relative.Substring(5);
			}
			List<string> parts = PathTracker.Parts(relative);
			for (int k = 0; k < parts.Count; k++)
			{
				parts[k] = parts[k].TrimStart('/');
			}
			return string.Join(".", parts);
		}
	}
}
