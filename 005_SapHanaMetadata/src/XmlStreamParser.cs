using System;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads an XML stream such as an XMPP session: an XmlTextParser that, in place of single markup
	/// events, hands its owner the parts of the stream: the root's start tag (OnStreamHeader, while
	/// its attributes can still be read with GetAttribute), each complete child element of the root
	/// as XML text (OnXmlElement) and the root's end tag (OnStreamClosed). Errors go to the owner.
	/// The input since the last part handed on is kept here, because the parser may drop text it has
	/// read when it does not cache content.
	/// </summary>
	internal sealed class XmlStreamParser : XmlTextParser
	{
		private readonly IParseHandler owner;
		private readonly StringBuilder input = new StringBuilder();
		private long inputStart;
		private long fed;
		private int depth;
		private long elementStart = -1;

		public XmlStreamParser(object owner, object settings) : base(null, settings)
		{
			this.owner = owner as IParseHandler;
		}

		public override void WriteText(string xmlString)
		{
			this.input.Append(xmlString);
			this.fed += xmlString.Length;
			base.WriteText(xmlString);
		}

		public override void WriteChars(char[] ch, int offset, int count)
		{
			if (ch != null && offset >= 0)
			{
				count = Math.Min(count, ch.Length - offset);
				this.input.Append(ch, offset, count);
				this.fed += count;
			}
			base.WriteChars(ch, offset, count);
		}

		public override void ClosePendingNode()
		{
			base.ClosePendingNode();
			this.input.Length = 0;
			this.inputStart = 0;
			this.fed = 0;
			this.depth = 0;
			this.elementStart = -1;
		}

		public override void OnStartElementBegin(string tagName, string fullName, string xpathName, bool emptyElemTag)
		{
			this.depth++;
			if (this.depth == 1)
			{
				string header = this.GetSubstring(this.TagStart(), this.GetPosition());
				this.Drop(this.Offset(this.GetPosition()));
				if (this.owner != null)
				{
					this.owner.OnStreamHeader(header);
				}
			}
			else if (this.depth == 2)
			{
				this.elementStart = this.Offset(this.TagStart());
			}
		}

		public override void OnStartElementEnd(string tagName, string fullName, string xpathName, bool emptyElemTag)
		{
			long end = this.Offset(this.GetPosition());
			if (this.depth == 2 && this.elementStart >= this.inputStart)
			{
				string xml = this.input.ToString((int)(this.elementStart - this.inputStart), (int)(end - this.elementStart));
				this.elementStart = -1;
				this.Drop(end);
				if (this.owner != null)
				{
					this.owner.OnXmlElement(xml);
				}
			}
			else if (this.depth == 1)
			{
				string close = emptyElemTag ? "" : this.GetSubstring(this.TagStart(), this.GetPosition());
				this.Drop(end);
				if (this.owner != null)
				{
					this.owner.OnStreamClosed(close);
				}
			}
			this.depth--;
		}

		public override void OnError(int code, string desc)
		{
			if (this.owner != null)
			{
				this.owner.ReportError(code, desc);
			}
		}

		/// <summary>The stream offset of a buffer position: the buffer ends where the input fed so far ends.</summary>
		private long Offset(int position)
		{
			return this.fed - this.buffer.Length + position;
		}

		/// <summary>Forgets the input before the stream offset.</summary>
		private void Drop(long offset)
		{
			int count = (int)Math.Min(Math.Max(offset - this.inputStart, 0), this.input.Length);
			this.input.Remove(0, count);
			this.inputStart += count;
		}

		/// <summary>Buffer position of the '&lt;' of the tag just read (markup values hold no raw '&lt;').</summary>
		private int TagStart()
		{
			int start = this.GetPosition() - 1;
			while (start > 0 && this.buffer[start] != '<')
			{
				start--;
			}
			return start;
		}
	}
}
