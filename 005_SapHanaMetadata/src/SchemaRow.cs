using System;
using System.Data;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// A cursor over the rows of a metadata table (a provider's schema collection or a query
	/// result). Columns are found by name ignoring case; a missing column or a null value reads as
	/// the default. v/Get read text, H/Get(name, default) text with a default, X/GetInt whole
	/// numbers, A a short, GetBool a flag.
	/// </summary>
	internal class SchemaRow
	{
		private readonly DataTable table;
		private int row = -1;

		public SchemaRow(DataTable table)
		{
			this.table = table;
		}

		public bool MoveNext()
		{
			if (table == null || row + 1 >= table.Rows.Count)
			{
				return false;
			}
			row++;
			return true;
		}

		private object Value(string name)
		{
			if (table == null || row < 0 || row >= table.Rows.Count)
			{
				return null;
			}
			int index = table.Columns.IndexOf(name);
			object value = index < 0 ? null : table.Rows[row][index];
			return value == DBNull.Value ? null : value;
		}

		public string Get(string name)
		{
			return Get(name, null);
		}

		public string Get(string name, string value)
		{
			object v = Value(name);
			return v == null ? value : Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		public string v(string name)
		{
			return Get(name, null);
		}

		public string H(string name, string value)
		{
			return Get(name, value);
		}

		public int GetInt(string name)
		{
			return GetInt(name, 0);
		}

		public int GetInt(string name, int value)
		{
			object v = Value(name);
			if (v == null)
			{
				return value;
			}
			if (v is bool)
			{
				return (bool)v ? 1 : 0;
			}
			int parsed;
			return v is IConvertible && !(v is string) ? Convert.ToInt32(v, CultureInfo.InvariantCulture)
				: int.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : value;
		}

		public int X(string name)
		{
			return GetInt(name, 0);
		}

		public int X(string name, int value)
		{
			return GetInt(name, value);
		}

		public short A(string name)
		{
			return (short)GetInt(name, 0);
		}

		/// <summary>A bool value, a non-zero number, or a true word such as "true" or "yes".</summary>
		public bool GetBool(string name)
		{
			object v = Value(name);
			if (v is bool)
			{
				return (bool)v;
			}
			if (v is string)
			{
				return StringUtil.St((string)v, false);
			}
			return v != null && Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
		}
	}
}
