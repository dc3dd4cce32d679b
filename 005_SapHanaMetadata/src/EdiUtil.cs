using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Small helpers of the EDI classes: text tests (i = empty or equal tag, B = equal name ignoring
	/// case or a lenient number, m = all digits or a valid date), element names (W), XML-safe names
	/// (H), and the ArchiveException kinds the segment and writer code throw.
	/// </summary>
	internal static class EdiUtil
	{
		/// <summary>Separator of sub-components inside a component (the delimiter set has none).</summary>
		public const char SubComponentSeparator = '&';

		public static bool i(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static bool IsEmpty(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static bool i(string a, string b)
		{
			return string.Equals(a, b, StringComparison.Ordinal);
		}

		public static bool B(string a, string b)
		{
			return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static bool SameText(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The leading whole number of the text ("12", " 7 ", "-3"); 0 when there is none.</summary>
		public static int B(string value)
		{
			if (value == null)
			{
				return 0;
			}
			value = value.Trim().Replace("\"", "");
			int end = 0;
			if (end < value.Length && (value[end] == '-' || value[end] == '+'))
			{
				end++;
			}
			while (end < value.Length && char.IsDigit(value[end]))
			{
				end++;
			}
			int result;
			return int.TryParse(value.Substring(0, end), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
		}

		public static string q(string value)
		{
			return value == null ? "" : value.ToLowerInvariant();
		}

		/// <summary>True when the text is not empty and holds only the digits 0 to 9.</summary>
		public static bool m(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			foreach (char c in value)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}
			return true;
		}

		public static bool m(string value, string format)
		{
			DateTime date;
			return m(value) && DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
		}

		/// <summary>The positional name of an element: "N1" and 2 give "N102".</summary>
		public static string W(string prefix, int position)
		{
			return (prefix ?? "") + position.ToString("00", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A name usable as an XML element name: characters that are not letters, digits, '_', '-'
		/// or '.' become '_', and a name starting with a digit, '-' or '.' gets a leading '_'.
		/// </summary>
		public static string H(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return "";
			}
			StringBuilder text = new StringBuilder(name.Length + 1);
			foreach (char c in name)
			{
				text.Append(char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.' ? c : '_');
			}
			if (char.IsDigit(text[0]) || text[0] == '-' || text[0] == '.')
			{
				text.Insert(0, '_');
			}
			return text.ToString();
		}

		public static bool Sq(string path)
		{
			return !string.IsNullOrEmpty(path) && File.Exists(path);
		}

		public static bool FileExists(string path)
		{
			return Sq(path);
		}

		public static void Sq(StringBuilder text, int length)
		{
			text.Length = length;
		}

		public static ArchiveException e(string segment, int index)
		{
			return new ArchiveException(1010, "Data element index " + index + " is out of range for segment " + segment + ".");
		}

		public static ArchiveException H(string segment, int index)
		{
			return new ArchiveException(1010, "Data element " + index + " of segment " + segment + " is a composite; a value can only be set on its components.");
		}

		public static ArchiveException A(string segment, int index)
		{
			return new ArchiveException(1010, "Data element " + index + " of segment " + segment + " is not a composite; it has no components.");
		}

		public static ArchiveException CreateException(string message)
		{
			return new ArchiveException(1010, message);
		}

		public static ArchiveException UnknownNameError(string name)
		{
			return new ArchiveException(1010, "Unknown name \"" + name + "\": it is not defined in the schema.");
		}

		public static ArchiveException WrapIOException(IOException error)
		{
			return new ArchiveException(error, 306, "Error writing data: " + ArchiveException.H(error));
		}
	}
}
