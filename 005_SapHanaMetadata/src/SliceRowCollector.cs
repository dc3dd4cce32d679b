using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Copies the rows of slice results: u(result) copies the current row; u(result, keyFlags)
	/// copies it unless a row with the same values in the key columns (flag 1) was copied before,
	/// in which case the new row's values fill that row's empty (null) columns and null is
	/// returned. Clear forgets the rows seen.
	/// </summary>
	internal class SliceRowCollector
	{
		private readonly QuerySlicer.State state;
		private readonly Dictionary<string, IArgumentList> byKey = new Dictionary<string, IArgumentList>();
		private int rowIndex;

		public SliceRowCollector(QuerySlicer.State state)
		{
			this.state = state;
		}

		public IArgumentList u(IResultSet result)
		{
			ArgumentList row = new ArgumentList(rowIndex++);
			int count = result.GetColumnCount();
			for (int i = 0; i < count; i++)
			{
				row.Add(new ScalarValue(result.GetValue(i)));
			}
			return row;
		}

		public IArgumentList u(IResultSet result, int[] keyFlags)
		{
			IArgumentList row = u(result);
			System.Text.StringBuilder key = new System.Text.StringBuilder();
			for (int i = 0; i < keyFlags.Length && i < row.Count; i++)
			{
				if (keyFlags[i] == 1)
				{
					key.Append(System.Convert.ToString(row.Mr(i).GetValue(), System.Globalization.CultureInfo.InvariantCulture)).Append('\u0001');
				}
			}
			IArgumentList earlier;
			if (!byKey.TryGetValue(key.ToString(), out earlier))
			{
				byKey[key.ToString()] = row;
				return row;
			}
			for (int i = 0; i < row.Count && i < earlier.Count; i++)
			{
				if (earlier.Mr(i).IsNull() && !row.Mr(i).IsNull())
				{
					earlier.RemoveAt(i);
					earlier.Insert(i, row.Mr(i));
				}
			}
			return null;
		}

		public void Clear()
		{
			byKey.Clear();
			rowIndex = 0;
		}
	}
}
