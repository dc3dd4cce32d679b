using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The delimiters of an EDI interchange (a zero character means "none"). W/D and
	/// GetElement/SetElement are the element separator, J/F and GetSegment/SetSegment the segment
	/// terminator, B/i(c) and GetComponent/SetComponent the component separator, q/P and
	/// GetRepetition/SetRepetition the repetition separator, i()/K and GetRelease/SetRelease the
	/// release (escape) character, v the separator written before the first element. PP tells
	/// whether a character ends a segment, PM whether it is the release character, i(text, output)
	/// writes text with every delimiter escaped, UM copies another set.
	/// </summary>
	internal class DelimiterSet
	{
		private char element;
		private char segment;
		private char component;
		private char repetition;
		private char release;
		private char first;

		public char W() { return this.element; }
		public void D(char value) { this.element = value; }
		public char GetElement() { return this.element; }
		public void SetElement(char value) { this.element = value; }

		public char J() { return this.segment; }
		public void F(char value) { this.segment = value; }
		public char GetSegment() { return this.segment; }
		public void SetSegment(char value) { this.segment = value; }

		public char B() { return this.component; }
		public void i(char value) { this.component = value; }
		public char GetComponent() { return this.component; }
		public void SetComponent(char value) { this.component = value; }

		public char q() { return this.repetition; }
		public void P(char value) { this.repetition = value; }
		public char GetRepetition() { return this.repetition; }
		public void SetRepetition(char value) { this.repetition = value; }

		public char i() { return this.release; }
		public void K(char value) { this.release = value; }
		public char GetRelease() { return this.release; }
		public void SetRelease(char value) { this.release = value; }

		public char v() { return this.first; }
		public void v(char value) { this.first = value; }

		public bool PP(char c) { return c != 0 && c == this.segment; }
		public bool PM(char c) { return c != 0 && c == this.release; }

		public void UM(DelimiterSet other)
		{
			if (other == null) return;
			this.element = other.element;
			this.segment = other.segment;
			this.component = other.component;
			this.repetition = other.repetition;
			this.release = other.release;
			this.first = other.first;
		}

		public void i(string value, StringBuilder output)
		{
			if (value == null) return;
			foreach (char c in value)
			{
				if (this.release != 0 && c != 0 && (c == this.element || c == this.segment || c == this.component || c == this.repetition || c == this.release))
					output.Append(this.release);
				output.Append(c);
			}
		}
	}
}
