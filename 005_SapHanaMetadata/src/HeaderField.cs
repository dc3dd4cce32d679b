using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// A header name and value: G the name, s the value, H replaces the value, m appends a folded
	/// continuation line, v compares the name without case.
	/// </summary>
	internal sealed class HeaderField
	{
		private readonly string name;
		private string value;

		public HeaderField(string name, string value)
		{
			this.name = name ?? "";
			this.value = value ?? "";
		}

		public string G()
		{
			return name;
		}

		public string s()
		{
			return value;
		}

		public void H(string text)
		{
			value = text ?? "";
		}

		public void m(string continuation)
		{
			value = value.Length == 0 ? (continuation ?? "").Trim() : value + " " + (continuation ?? "").Trim();
		}

		public bool v(string otherName)
		{
			return string.Equals(name, (otherName ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
		}
	}
}
