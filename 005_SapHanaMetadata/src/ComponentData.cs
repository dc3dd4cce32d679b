using System.Collections.Generic;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// One component of a data element: its value (B, set with i) and, for a component that is
	/// itself composite, its sub-components (J counts them, y reads one, G adds one). e tells whether
	/// it holds no data; i(delimiters, ...) writes it in EDI form.
	/// </summary>
	internal class ComponentData
	{
		private string value = "";
		private bool composite;
		internal readonly List<ComponentData> Items = new List<ComponentData>();

		public string B()
		{
			return value;
		}

		public string GetValue()
		{
			return value;
		}

		public void i(string text)
		{
			value = text ?? "";
		}

		public bool e()
		{
			if (value.Length > 0)
			{
				return false;
			}
			foreach (ComponentData item in Items)
			{
				if (!item.e())
				{
					return false;
				}
			}
			return true;
		}

		public int J()
		{
			return Items.Count;
		}

		public int GetSubComponentCount()
		{
			return Items.Count;
		}

		public int GetCount()
		{
			return Items.Count;
		}

		public ComponentData GetItem(int index)
		{
			return Items[index];
		}

		public string y(int index)
		{
			return Items[index].B();
		}

		public void G(ComponentData item)
		{
			composite = true;
			Items.Add(item);
		}

		/// <summary>Set for a component read or written as a composite, even before it has items.</summary>
		public bool HasSubComponents()
		{
			return composite || Items.Count > 0;
		}

		internal void SetComposite(bool value)
		{
			composite = value;
		}

		/// <summary>The item at index, adding empty items up to it when the list is shorter.</summary>
		internal ComponentData At(int index)
		{
			composite = true;
			while (Items.Count <= index)
			{
				Items.Add(new ElementCollection());
			}
			return Items[index];
		}

		/// <summary>
		/// Writes the value with the delimiters escaped, or the sub-components joined with '&amp;';
		/// trailing empty sub-components are left out unless includeEmpty is set.
		/// </summary>
		public void i(DelimiterSet delimiters, bool includeEmpty, StringBuilder output)
		{
			if (Items.Count == 0)
			{
				delimiters.i(value, output);
				return;
			}
			int count = Items.Count;
			if (!includeEmpty)
			{
				while (count > 0 && Items[count - 1].e())
				{
					count--;
				}
			}
			for (int index = 0; index < count; index++)
			{
				if (index > 0)
				{
					output.Append(EdiUtil.SubComponentSeparator);
				}
				delimiters.i(Items[index].B(), output);
			}
		}
	}
}
