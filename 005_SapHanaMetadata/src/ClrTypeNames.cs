/*
 * Maps the driver's numeric data type codes to CLR type names, groups the decimal and floating
 * codes, and works out a column's size, precision and scale. The dimension method reads each value
 * from its text and falls back to DefaultSizes, passing the computed size on to the precision
 * default.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>CLR type names and default dimensions of the driver's data type codes.</summary>
	internal static class ClrTypeNames
	{
		/// <summary>
		/// Any code not listed here, including unknown or negative ones, gives System.Object.
		/// </summary>
		public static string B(int dataType)
		{
			switch (dataType)
			{
				case 16: return "System.String";
				case 3: return "System.Boolean";
				case 2: return "System.Byte";
				case 10: return "System.Int16";
				case 11: return "System.Int32";
				case 12: return "System.Int64";
				case 15: return "System.Single";
				case 8: return "System.Double";
				case 7: case 21: return "System.Decimal";
				case 5: case 6: return "System.DateTime";
				case 17: return "System.TimeSpan";
				case 9: return "System.Guid";
				case 1: return "System.Byte[]";
				default: return "System.Object";
			}
		}

		public static bool IsDecimal(int dataType)
		{
			return dataType == 7 || dataType == 21;
		}

		public static bool IsFloating(int dataType)
		{
			return dataType == 8 || dataType == 15;
		}

		/// <summary>
		/// Column size, precision and scale: the given texts when present, otherwise the defaults
		/// of the type from DefaultSizes.
		/// </summary>
		public static int[] GetPropertyDimensions(IDataConnection connection, int dataType, string length, string precision, string scale, bool useDefaults)
		{
			// With useDefaults set, the given texts are ignored even when present; otherwise a
			// non-numeric text makes int.Parse throw a FormatException.
			int size = length != null && !useDefaults ? int.Parse(length, System.Globalization.CultureInfo.InvariantCulture) : DefaultSizes.P(dataType);
			// The default precision receives the size computed above, so length "20" with no
			// precision text gives DefaultSizes.D(dataType, 20).
			int prec = precision != null && !useDefaults ? int.Parse(precision, System.Globalization.CultureInfo.InvariantCulture) : DefaultSizes.D(dataType, size);
			int sc = scale != null && !useDefaults ? int.Parse(scale, System.Globalization.CultureInfo.InvariantCulture) : DefaultSizes.W(dataType);
			return new int[] { size, prec, sc };
		}
	}
}
