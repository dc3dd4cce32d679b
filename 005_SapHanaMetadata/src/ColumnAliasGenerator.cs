using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Names the cache gives the columns of its tables.</summary>
	internal static class ColumnAliasGenerator
	{
		/// <summary>
		/// table_column (or the column alone without withTable), lower-cased unless preserveCase,
		/// with characters other than letters, digits and '_' replaced by '_', and a number added
		/// when the name is already one of the map's values.
		/// </summary>
		public static string L(IndexMap<string, string> aliasMap, SqlTable table, string column, bool preserveCase, bool withTable)
		{
			string name = withTable && table != null ? table.GetName() + "_" + column : column;
			char[] chars = name.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (!char.IsLetterOrDigit(chars[i]) && chars[i] != '_')
				{
					chars[i] = '_';
				}
			}
			string alias = new string(chars);
			if (!preserveCase)
			{
				alias = alias.ToLowerInvariant();
			}
			string unique = alias;
			for (int n = 2; aliasMap.ContainsValue(unique); n++)
			{
				unique = alias + n;
			}
			return unique;
		}
	}
}
