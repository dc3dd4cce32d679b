using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Header line helpers of the HTTP client: A and X split a "Name: value" line, J reads a block
	/// of header lines into HeaderField items (folded lines continue the header above), O finds
	/// a header by name.
	/// </summary>
	internal static class HeaderLineUtil
	{
		public static string A(string line)
		{
			if (string.IsNullOrEmpty(line) || line[0] == ' ' || line[0] == '\t')
			{
				return "";
			}
			int colon = line.IndexOf(':');
			return colon < 0 ? line.Trim() : line.Substring(0, colon).Trim();
		}

		public static string X(string line)
		{
			if (string.IsNullOrEmpty(line))
			{
				return "";
			}
			if (line[0] == ' ' || line[0] == '\t')
			{
				return line.Trim();
			}
			int colon = line.IndexOf(':');
			return colon < 0 ? "" : line.Substring(colon + 1).Trim();
		}

		public static void J(ObjectList headers, string text)
		{
			foreach (string line in (text ?? "").Replace("\r\n", "\n").Split('\n'))
			{
				if (line.Length == 0)
				{
					continue;
				}
				string name = A(line);
				if (name.Length == 0 && headers.Count > 0)
				{
					((HeaderField)headers[headers.Count - 1]).m(X(line));
				}
				else if (line.IndexOf(':') > 0)
				{
					headers.Add(new HeaderField(name, X(line)));
				}
			}
		}

		public static HeaderField O(ObjectList headers, string name)
		{
			for (int index = 0; index < headers.Count; index++)
			{
				HeaderField header = (HeaderField)headers[index];
				if (header.v(name))
				{
					return header;
				}
			}
			return null;
		}
	}
}
