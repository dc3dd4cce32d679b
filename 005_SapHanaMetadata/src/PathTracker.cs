using System;
using System.Collections.Generic;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The path of the element a JSON stream is reading, as text ("/json/data/items") kept in a
	/// stack of parts: H pushes a member name, n an array index ("[2]", joined to the part before
	/// it), q a part that adds nothing, B pops the last part and u empties it. t appends a whole
	/// path, K puts another path of the same depth in its place (a repeat pattern the row matched).
	/// i is the live text, W its length, C compares it (ignoring case after F(true)) and v tells
	/// whether it holds an index. The static members work on path texts: P compares two paths, K
	/// looks one up in a list of paths and patterns, e matches a pattern part by part, s drops the
	/// indexes, H writes a name as a path part, X tells whether a path is set.
	/// </summary>
	internal sealed class PathTracker
	{
		private readonly CapacityPolicy policy;
		private readonly TextBuilder text = new TextBuilder();
		private int[] starts = new int[0];
		private bool[] indexes = new bool[0];
		private int count;
		private bool ignoreCase;

		public PathTracker(CapacityPolicy policy)
		{
			this.policy = policy;
		}

		public TextBuilder i() { return this.text; }
		public void F(bool value) { this.ignoreCase = value; }
		public int W() { return this.text.R(); }
		public override string ToString() { return this.text.ToString(); }

		public bool C(string path)
		{
			return string.Equals(this.text.ToString(), path, this.ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public bool v()
		{
			for (int k = 0; k < this.count; k++)
			{
				if (this.indexes[k])
				{
					return true;
				}
			}
			return false;
		}

		public void H(string name) { this.Push("/" + H(name, this.ignoreCase), false); }
		public void n(int index) { this.Push("[" + index + "]", true); }
		public void q() { this.Push("", false); }

		public void B()
		{
			if (this.count > 0)
			{
				this.count--;
				this.text.J(this.starts[this.count]);
			}
		}

		public void u()
		{
			this.count = 0;
			this.text.J(0);
		}

		public void t(string path)
		{
			foreach (string part in Parts(path))
			{
				this.Push(part, false);
			}
		}

		public void K(string path)
		{
			int depth = this.count;
			List<string> parts = Parts(path);
			while (parts.Count > depth && parts.Count > 1)
			{
				parts[0] += parts[1];
				parts.RemoveAt(1);
			}
			while (parts.Count < depth)
			{
				parts.Insert(0, "");
			}
			this.u();
			foreach (string part in parts)
			{
				this.Push(part, false);
			}
		}

		private void Push(string part, bool index)
		{
			if (this.count == this.starts.Length)
			{
				int capacity = this.policy == null ? this.count * 2 + 1 : this.policy.Grow(this.count);
				Array.Resize(ref this.starts, capacity);
				Array.Resize(ref this.indexes, capacity);
			}
			this.starts[this.count] = this.text.R();
			this.indexes[this.count] = index;
			this.count++;
			this.text.acM(part);
		}

		/// <summary>The parts of a path text, each with its leading '/'; a '/' escaped with '\' stays in its part.</summary>
		internal static List<string> Parts(string path)
		{
			List<string> parts = new List<string>();
			int start = 0;
			for (int k = 0; k < path.Length; k++)
			{
				if (path[k] == '\\')
				{
					k++;
				}
				else if (path[k] == '/' && k > start)
				{
					parts.Add(path.Substring(start, k - start));
					start = k;
				}
			}
			if (start < path.Length)
			{
				parts.Add(path.Substring(start));
			}
			return parts;
		}

		public static bool P(string a, string b)
		{
			return string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
		}

		public static bool K(ItemList2 paths, string path)
		{
			foreach (string entry in paths)
			{
				if (P(entry, path) || (entry.IndexOf(JsonStreamBase.WildcardToken, StringComparison.Ordinal) >= 0 && e(path, entry, true)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>True when the path has as many parts as the pattern and each part matches its pattern part.</summary>
		public static bool e(string path, string pattern, bool ignoreCase)
		{
			List<string> parts = Parts(path ?? "");
			List<string> patternParts = Parts(pattern ?? "");
			if (parts.Count != patternParts.Count)
			{
				return false;
			}
			for (int k = 0; k < parts.Count; k++)
			{
				if (!StringUtil.My(patternParts[k], parts[k], ignoreCase))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>The path without its array indexes, so "/json/items[3]" gives "/json/items".</summary>
		public static string s(string path, bool ignoreCase)
		{
			StringBuilder result = new StringBuilder();
			for (int k = 0; k < path.Length; k++)
			{
				char c = path[k];
				if (c == '\\' && k + 1 < path.Length)
				{
					result.Append(c).Append(path[++k]);
				}
				else if (c == '[')
				{
					int close = path.IndexOf(']', k);
					k = close < 0 ? path.Length : close;
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}

		/// <summary>A member name as a path part: '\', '/' and '[' are escaped with '\'.</summary>
		public static string H(string name, bool ignoreCase)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in name ?? "")
			{
				if (c == '\\' || c == '/' || c == '[')
				{
					result.Append('\\');
				}
				result.Append(c);
			}
			return result.ToString();
		}

		public static bool X(string path, bool ignoreCase)
		{
			return !string.IsNullOrEmpty(path);
		}
	}
}
