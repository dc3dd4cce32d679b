using System;
using System.Collections;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Path steps shared by the DOM nodes of the three XML parsers. A step is "." (the node), ".."
	/// (its parent), "name" (the first child with that name), "name[n]" (the n-th, from 1) or "[n]"
	/// (the n-th child whatever its name). PathOf writes a node's absolute path in the same steps.
	/// </summary>
	internal static class DomPath
	{
		public static T Step<T>(T node, string step, Func<T, T> parent, Func<T, IList> children, Func<T, string, bool> matches) where T : class
		{
			if (step == ".")
			{
				return node;
			}
			if (step == "..")
			{
				return parent(node);
			}
			int index;
			string name = Split(step, out index);
			int seen = 0;
			foreach (T child in children(node))
			{
				if ((name.Length == 0 || matches(child, name)) && ++seen == Math.Max(index, 1))
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>The name of a step and its index (0 when it has none).</summary>
		public static string Split(string step, out int index)
		{
			index = 0;
			int open = step.LastIndexOf('[');
			if (open >= 0 && step.EndsWith("]", StringComparison.Ordinal) && int.TryParse(step.Substring(open + 1, step.Length - open - 2), out index))
			{
				return step.Substring(0, open);
			}
			index = 0;
			return step;
		}

		public static string PathOf<T>(T node, Func<T, T> parent, Func<T, IList> children, Func<T, string> name) where T : class
		{
			StringBuilder path = new StringBuilder();
			for (T current = node; current != null; current = parent(current))
			{
				string step = name(current);
				T up = parent(current);
				if (up != null)
				{
					int position = 0;
					foreach (T sibling in children(up))
					{
						if (name(sibling) == step)
						{
							position++;
						}
						if (sibling == current)
						{
							break;
						}
					}
					step += "[" + position + "]";
				}
				path.Insert(0, "/" + step);
			}
			return path.ToString();
		}
	}
}
