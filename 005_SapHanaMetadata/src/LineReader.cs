using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// Splits a text at a separator and hands the pieces out one by one: O sets text and
	/// separator, H tells whether a piece is left, u gives the next one. L leaves out empty pieces;
	/// q does that too and trims each piece.
	/// </summary>
	internal sealed class LineReader
	{
		private string text = "";
		private string separator = "";
		private bool skipEmpty;
		private bool trim;
		private List<string> pieces;
		private int position;

		public LineReader()
		{
		}

		public LineReader(string text, string separator)
		{
			O(text, separator);
		}

		public void O(string value, string delimiter)
		{
			text = value ?? "";
			separator = delimiter ?? "";
			pieces = null;
		}

		public void L(bool value)
		{
			skipEmpty = value;
			pieces = null;
		}

		public void q(bool value)
		{
			skipEmpty = value;
			trim = value;
			pieces = null;
		}

		public bool H()
		{
			Split();
			return position < pieces.Count;
		}

		public string u()
		{
			Split();
			return position < pieces.Count ? pieces[position++] : "";
		}

		private void Split()
		{
			if (pieces != null)
			{
				return;
			}
			pieces = new List<string>();
			position = 0;
			if (text.Length == 0)
			{
				return;
			}
			string[] parts = separator.Length == 0 ? new[] { text } : text.Split(separator, StringSplitOptions.None);
			foreach (string part in parts)
			{
				string piece = trim ? part.Trim() : part;
				if (!skipEmpty || piece.Length > 0)
				{
					pieces.Add(piece);
				}
			}
		}
	}
}
