using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A string builder of the protocol code: hS appends and returns the builder, Append appends,
	/// H gives the length, i and SetLength set it, C and ToText give the text.
	/// </summary>
	internal class CharBuilder
	{
		private readonly StringBuilder text;

		public CharBuilder() { this.text = new StringBuilder(); }
		public CharBuilder(int capacity) { this.text = new StringBuilder(capacity); }

		public CharBuilder hS(string value) { this.text.Append(value); return this; }
		public CharBuilder hS(char value) { this.text.Append(value); return this; }
		public void Append(string value) { this.text.Append(value); }
		public void Append(char value) { this.text.Append(value); }
		public int H() { return this.text.Length; }
		public void i(int length) { this.text.Length = length; }
		public void SetLength(int length) { this.text.Length = length; }
		public string C() { return this.text.ToString(); }
		public string ToText() { return this.text.ToString(); }
		public override string ToString() { return this.text.ToString(); }
	}
}
