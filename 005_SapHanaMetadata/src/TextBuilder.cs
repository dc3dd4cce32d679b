using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A string builder: acM and Append append and return the builder (for chaining),
	/// R and Length give the length, J sets it, v reads a character, Ub inserts text at a position.
	/// </summary>
	internal class TextBuilder
	{
		private readonly StringBuilder text;

		public TextBuilder() { this.text = new StringBuilder(); }
		public TextBuilder(int capacity) { this.text = new StringBuilder(capacity); }
		public TextBuilder(string value) { this.text = new StringBuilder(value ?? ""); }

		public TextBuilder acM(string value) { this.text.Append(value); return this; }
		public TextBuilder acM(char value) { this.text.Append(value); return this; }
		public TextBuilder acM(object value) { this.text.Append(value); return this; }
		public TextBuilder Append(string value) { this.text.Append(value); return this; }
		public TextBuilder Append(char value) { this.text.Append(value); return this; }
		public char v(int index) { return this.text[index]; }
		public int R() { return this.text.Length; }
		public int Length() { return this.text.Length; }
		public void J(int length) { this.text.Length = length; }
		public void Ub(int index, string value) { this.text.Insert(index, value); }
		public override string ToString() { return this.text.ToString(); }
	}
}
