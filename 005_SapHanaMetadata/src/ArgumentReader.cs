using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// One configuration request of a component: "Name" asks for a value, "Name=Value" sets one. A
	/// bracketed part ("Files[2].Salt", "XChildName[0]", "GetFieldValue[path]") is taken out of the
	/// name and kept as the argument (L()/GetIndex read it as a number, -1 when absent). The name
	/// tests (L(name), Is, IsName, Matches) ignore case; J/IsGet/IsGetter/IsQuery tell a get from a
	/// set; the value is read as text (G, q, GetString, ...), bool (A, GetBool, ...), int (H, GetInt,
	/// ...) or long (B, GetLong).
	/// </summary>
	internal class ArgumentReader
	{
		private readonly string name;
		private readonly string argument;
		private readonly string value;

		public ArgumentReader(string request)
		{
			request = request ?? "";
			int equals = request.IndexOf('=');
			string head = equals < 0 ? request : request.Substring(0, equals);
			this.value = equals < 0 ? null : request.Substring(equals + 1);
			int open = head.IndexOfAny(new[] { '[', '(' });
			int close = open < 0 ? -1 : head.IndexOf(head[open] == '[' ? ']' : ')', open + 1);
			if (open >= 0 && close > open)
			{
				this.argument = head.Substring(open + 1, close - open - 1);
				head = head.Substring(0, open) + head.Substring(close + 1);
			}
			this.name = head.Trim();
		}

		public string GetName() { return this.name; }
		public bool L(string candidate) { return string.Equals(this.name, candidate, StringComparison.OrdinalIgnoreCase); }
		public bool Is(string candidate) { return this.L(candidate); }
		public bool IsName(string candidate) { return this.L(candidate); }
		public bool Matches(string candidate) { return this.L(candidate); }

		public bool J() { return this.value == null; }
		public bool IsGet() { return this.value == null; }
		public bool IsGetter() { return this.value == null; }
		public bool IsQuery() { return this.value == null; }

		public int L()
		{
			int index;
			return int.TryParse(this.argument, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) ? index : -1;
		}

		public int GetIndex() { return this.L(); }
		public string v() { return this.argument ?? ""; }

		public string G() { return this.value ?? ""; }
		public string q() { return this.value ?? ""; }
		public string GetString() { return this.value ?? ""; }
		public string GetStringValue() { return this.value ?? ""; }
		public string GetText() { return this.value ?? ""; }
		public string GetRawString() { return this.value ?? ""; }

		public bool A() { return StringUtil.ParseBool(this.value, false); }
		public bool GetBool() { return this.A(); }
		public bool GetBoolValue() { return this.A(); }

		public int H() { return int.Parse(this.G().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture); }
		public int GetInt() { return this.H(); }
		public int GetIntValue() { return this.H(); }
		public long B() { return long.Parse(this.G().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture); }
		public long GetLong() { return this.B(); }
	}
}
