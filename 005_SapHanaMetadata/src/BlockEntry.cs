using System;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A block of a block list: its id (u sets it, P reads it, G writes its Base64 form) and the
	/// list it belongs to (v/W: 0 committed, 1 uncommitted, 2 latest).
	/// </summary>
	internal sealed class BlockEntry
	{
		private string id = "";
		private int listType;

		public void u(string value)
		{
			id = value ?? "";
		}

		public string P()
		{
			return id;
		}

		public void G(TextBuffer encoded)
		{
			encoded.u(Convert.ToBase64String(Encoding.UTF8.GetBytes(id)));
		}

		public void v(int value)
		{
			listType = value;
		}

		public int W()
		{
			return listType;
		}
	}
}
