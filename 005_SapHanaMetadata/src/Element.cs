/*
 * Provides XML name, namespace-scope and string-interning helpers, plus a streaming XML writer.
 * ElementName holds one name in prefixed, local and namespace-path forms. NamespaceManager keeps a
 * stack of binding scopes that gets a list only once a scope actually receives a binding.
 * NameTable interns character ranges so that equal names share one string. XmlStreamWriter runs
 * each start, end, text, raw and declaration write through ChangeState, which checks the
 * transition, closes any pending start tag and indents, then sends encoded bytes to a file, a
 * caller stream or an in-memory buffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// An element of an XML document.
	/// </summary>
	internal sealed class ElementName
	{
		public string LocalName;	// local name
		public string Prefix;	// prefix
		public string NamespaceUri;	// namespace
		public string FullName;	// name (prefix:local)
		
		public ElementName()
		{
			LocalName = "";
			Prefix = "";
			NamespaceUri = "";
			this.FullName = "";
		}
	
		public ElementName(string local)
		{
			LocalName = local;
			Prefix = "";
			NamespaceUri = "";
			this.FullName = local;
		}
	
		/// <summary>
		/// FullName is derived through SetPrefix, so it is "prefix:local" for a non-empty prefix
		/// and just the local name otherwise.
		/// </summary>
		public ElementName(string prefix, string local, string ns)
		{
			LocalName = local;
			NamespaceUri = ns;
			SetPrefix(prefix);
		}
	
		/// <summary>
		/// FullName is taken as given and is not checked against prefix and local, unlike the
		/// three-argument form.
		/// </summary>
		public ElementName(string prefix, string local, string ns, string name)
		{
			LocalName = local;
			Prefix = prefix;
			NamespaceUri = ns;
			this.FullName = name;
		}
	
		public ElementName(ElementName e)
		{
			LocalName = e.LocalName;
			Prefix = e.Prefix;
			NamespaceUri = e.NamespaceUri;
			this.FullName = e.FullName;
		}
	
		// Get XML path for this element:
	
		public string ToPath()
		{
			// A slash is inserted only when the namespace is non-empty and has no trailing slash:
			// "urn:x" and "a" give "urn:x/a", "ns/" and "a" give "ns/a", and an empty namespace
			// gives "a".
			string ns = LocalName;
			
			if (NamespaceUri.Length > 0 && !NamespaceUri.EndsWith("/", StringComparison.Ordinal))
			{
				ns = "/" + ns;
			}
			ns = NamespaceUri + ns;
			return ns;
		}
	
		// Set prefix:
	
		public void SetPrefix(string prefix)
		{
			Prefix = prefix;
			if (Prefix.Length > 0)
			{
				this.FullName = Prefix + ":" + LocalName;
			}
			else
			{
				this.FullName = LocalName;
			}
		}

		// Set local name:
	
		public void SetLocalName(string local)
		{
			LocalName = local;
			// Re-applies the current prefix so FullName follows the new local name.
			SetPrefix(Prefix);
		}
		
		// Check varying forms of element:
	
		public bool Matches(string s)
		{
			// s is the second argument to Kh when checked against FullName and LocalName, but the
			// first argument when checked against ToPath(); any true call is a match.
			return StringUtil2.Kh(this.FullName, s) || StringUtil2.Kh(LocalName, s) || StringUtil2.Kh(s, ToPath());
		}
	}


	/// <summary>
	/// The namespace bindings in scope for nested elements.
	/// </summary>
	internal sealed class NamespaceManager
	{
		/// <summary>
		/// current is the innermost scope's list, or null while that scope has none; pendingScopes
		/// counts scopes begun since the last one that got a list; scopes holds one entry per
		/// materialized level.
		/// </summary>
		private IList<NamespaceBinding> current;
		private int pendingScopes;
		private IList<IList<NamespaceBinding>> scopes = new List<IList<NamespaceBinding>>();

		public IList<NamespaceBinding> Current()
		{
			return current;
		}

		public void Reset()
		{
			scopes.Clear();
			current = null;
			pendingScopes = 0;
		}

		public void Add(NamespaceBinding elem)
		{
			if (current == null)
			{
				// Scopes begun without bindings get null placeholders so that scopes stays aligned
				// with nesting. For example, two BeginScope calls followed by Add append null and
				// then a new list.
				if (pendingScopes > 0)
				{
					for (int i=0; i<pendingScopes-1; i++)
					{
						scopes.Add(null);
					}
					pendingScopes = 0;
				}
				current = new List<NamespaceBinding>();
				scopes.Add(current);
			}
			current.Add(elem);
		}
	
		public void BeginScope()
		{
			// Called just after a new stack entry has been created:
		
			current = null;
			pendingScopes++;
		}

		public void EndScope()
		{
			// Called just before a stack entry is removed:

			bool bNewLevel = false;

			// A pending scope never got an entry, so ending it removes nothing. For example, after
			// BeginScope, Add, BeginScope, EndScope, scopes still holds one list and current
			// points to it again.
			if (pendingScopes > 0)
			{
				pendingScopes--;
				if (pendingScopes != 0)
				{
					return;
				}
				bNewLevel = true;
			}

			int nLevel = scopes.Count;
		
			// Otherwise the innermost level has an entry (a list or a null placeholder), and it is
			// popped.
			if (!bNewLevel && nLevel > 0)
			{
				nLevel--;
				scopes.RemoveAt(nLevel);
			}

			// current becomes null when the exposed level is a placeholder or when no level
			// remains.
			current = (nLevel > 0) ? scopes[nLevel-1] : null;
		}

		public NamespaceBinding FindByName(string name)
		{
			if (name == null)
			{
				name = "";
			}
			// The innermost scope is searched first, so an inner binding hides an outer one with
			// an equal X(). Placeholders are skipped, and a null name is searched as empty.
			for (int i=scopes.Count-1; i>=0; i--)
			{
				IList<NamespaceBinding> el = scopes[i];
				if (el != null)
				{
					for (int j=0; j<el.Count; j++)
					{
						NamespaceBinding elem = el[j];
						if (name.Equals(elem.X()))
						{
							return elem;
						}
					}
				}
			}
			return null;
		}
	}


	/// <summary>
	/// A symbol table for an XML.
	/// </summary>
	internal sealed class NameTable
	{
		internal sealed class Entry
		{
			public string value;
			public int hash;
			public Entry next;

			public Entry(string strNew, int nHash, Entry entryNext)
			{
				value = strNew;
				hash = nHash;
				next = entryNext;
			}
		}

		/// <summary>
		/// buckets always has mask+1 slots, a power of two, so hash &amp; mask selects a slot. seed
		/// comes from Environment.TickCount, so hash values differ between runs.
		/// </summary>
		private Entry[] buckets;
		private int count;
		private int mask;
		private int seed;
	
		public NameTable()
		{
			mask = 0x1F;
			buckets = new Entry[mask+1];
			seed = System.Environment.TickCount;
		}

		public string Atomize(StringBuilder s, int c1, int c2)
		{
			// Returns the one stored string for the range [c1, c2) of s, creating it the first
			// time; an empty or reversed range returns "" without touching the table.
			int nLength = c2 - c1;
			if (nLength <= 0)
			{
				return "";
			}

			// The hash mixes the seed, the length and every character, wrapping on overflow in the
			// default unchecked context. Masking a negative hash still gives a valid index.
			int n = seed + nLength;
			n += s[c1] ^ (n << 7);
			for (int i=c1+1; i<c2; i++)
			{
				n += s[i] ^ (n << 7);
			}

			n -= (n >> 17);
			n -= (n >> 11);
			n -= (n >> 5);

			for (Entry e=buckets[n&mask]; e!=null; e=e.next)
			{
				// Comparing the stored hash first skips the character check for entries whose hash
				// differs.
				if (e.hash == n && SegmentEquals(e.value, s, c1, c2))
				{
					return e.value;
				}
			}

			// Only a miss allocates a new string.
			return Insert(s.ToString(c1, nLength), n);
		}

		private string Insert(string strNew, int nHash)
		{
			int n = nHash & mask;
			Entry entryNew = new Entry(strNew, nHash, buckets[n]);
			buckets[n] = entryNew;
			// The table grows when count reaches the mask: with the initial mask 31, the 32nd
			// insert doubles it to 64 buckets (mask 63).
			if (count++ == mask)
			{
				Grow();
			}
			return strNew;
		}

		private void Grow()
		{
			// Entries are relinked by their stored hash into twice as many buckets, so no string
			// is rehashed; the order within each chain is reversed.
			int a = (mask << 1) + 1;
			Entry[] entriesNew = new Entry[a + 1];
			foreach (Entry entryFirst in buckets)
			{
				for (Entry e=entryFirst; e!=null; )
				{
					int n = e.hash & a;
					Entry entryNext = e.next;
					e.next = entriesNew[n];
					entriesNew[n] = e;
					e = entryNext;
				}
			}
			buckets = entriesNew;
			mask = a;
		}

		public static bool SegmentEquals(string s, StringBuilder ch, int c1, int c2)
		{
			int n = c2 - c1;
			if (n != s.Length)
			{
				return false;
			}
			for (int i=0; i<n; i++)
			{
				if (s[i] != ch[c1+i])
				{
					return false;
				}
			}
			return true;
		}
	}


	/// <summary>
	/// A writer for XML documents.
	/// </summary>
	internal sealed class XmlStreamWriter : MimeBase
	{
		/// <summary>
		/// outputFile wins over outputStream, and with neither set, bytes go to buffer; stream is
		/// the target ChangeState actually opened. state is the last ChangeState code, and
		/// hasWritten suppresses indentation before the first output.
		/// </summary>
		private string outputFile = "";
		private ErrorHandler2 errorHandler;
		private ContentStream outputStream;
		private ContentStream stream;
		private string indentChars = "\t";
		private string newLineChars = "\r\n";
		private int state;
		private int depth;
		private bool hasWritten;
		/// <summary>
		/// closeStream applies to caller streams; closeCurrentStream applies to the open target and
		/// is always true for files.
		/// </summary>
		private bool closeStream = true;
		private bool closeCurrentStream = true;
		private ByteBuffer buffer = new ByteBuffer();
		private ElementStack elements = new ElementStack();
		private char quoteChar = '"';
	
		public XmlStreamWriter(object persistData, object iniData) : base(iniData)
		{
			// Only an ErrorHandler2 is kept; any other persistData leaves OnError silent.
			if (persistData is ErrorHandler2)
			{
				errorHandler = (ErrorHandler2)persistData;
			}
			W("utf-8");
		}

		public void SetOutputFile(string value)
		{
			outputFile = (value != null) ? value : "";
			// A non-empty file name discards an earlier stream, and SetOutputStream does the
			// reverse, so only one target is set at a time.
			if (outputFile.Length > 0)
			{
				outputStream = null;
			}
		}

		public string GetIndentChars()
		{
			return indentChars;
		}
		
		public void SetIndentChars(string value)
		{
			indentChars = (value != null) ? value : "";
		}

		public string GetNewLineChars()
		{
			return newLineChars;
		}

		public void SetNewLineChars(string value)
		{
			newLineChars = (value != null) ? value : "";
		}

		public bool GetCloseStream()
		{
			return closeStream;
		}

		public void SetCloseStream(bool value)
		{
			closeStream = value;
		}
		
		public char GetQuoteChar()
		{
			return quoteChar;
		}
		
		public void SetQuoteChar(char value)
		{
			quoteChar = value;
		}

		public byte[] GetOutputBytes()
		{
			return buffer.B();
		}

		protected internal override string GetProperty(ArgumentReader c)
		{
			if (c.L("CloseStream"))
			{
				// When c.J() is true the current value is returned as text; otherwise the value is
				// assigned and "" is returned.
				if (c.J())
				{
					return GetCloseStream().ToString();
				}
				SetCloseStream(c.A());
			}
			else if (c.L("QuoteChar"))
			{
				if (c.J())
				{
					return GetQuoteChar().ToString();
				}
				// Only the first character of the supplied text is used.
				SetQuoteChar((c.q())[0]);
			}
			else
			{
				return base.GetProperty(c);
			}

			return "";
		}

		/// <summary>
		/// Unlike Flush, this writes no end tags for open elements; it closes output ignoring
		/// ArchiveException, calls buffer.i() and elements.i(), and zeroes state, depth and
		/// hasWritten.
		/// </summary>
		public void Close()
		{
			try
			{
				CloseOutput();
			}
			catch (ArchiveException)
			{
			}
		
			buffer.i();
			elements.i();
			state = 0;
			depth = 0;
			hasWritten = false;
		}

		public void Flush()
		{
			ArchiveException exception = null;

			try
			{
				// WriteEndElement runs while elements.v() is above zero; a failure is held so that
				// output is still closed and state reset before it is rethrown.
				while (elements.v() > 0)
				{
					WriteEndElement();
				}
			}
			catch (ArchiveException c)
			{
				exception = c;
			}
		
			// buffer is not touched here, so bytes written without a stream stay available to
			// GetOutputBytes.
			CloseOutput();
			elements.i();
			state = 0;
			depth = 0;

			if (exception != null)
			{
				throw exception;
			}
		}

		public void SetOutputStream(ContentStream value)
		{
			outputStream = value;
			if (outputStream != null)
			{
				outputFile = "";
			}
		}

		public void WriteStartElement(string strLocalName, string namespaceUri)
		{
			string[] astrPrefix = new string[1];
			string[] astrLocalName = new string[1];
			SplitName(strLocalName, astrPrefix, astrLocalName);

			// Check that validity of document
			ChangeState(1);

			// The element is pushed only after ChangeState(1), because ChangeState closes the
			// current top element's start tag and indents at the old depth.
			OpenElement element = new OpenElement(astrPrefix[0], astrLocalName[0], namespaceUri);
			if (elements.H())
			{
				// This is the root element - it must have the XML default namespace
				element.O("", "").H(true);
			}
			elements.O(element);

			// Add namespace attribute if element is not already in scope
			if (FindNamespace(astrPrefix[0], namespaceUri, true) == null)
			{
				// A binding is added only when FindNamespace finds no matching one; CloseStartTag
				// later writes the element's bindings as xmlns attributes.
				element.O(astrPrefix[0], namespaceUri);
			}
			// The name is written with its prefix, and the start tag stays open until the next
			// state change.
			Write("<" + strLocalName);
		}

		public void WriteEndElement()
		{
			// Check that validity of document
			ChangeState(2);

			// ChangeState reads the top element for its end-tag name, so the pop must come after
			// it.
			elements.O();
		}

		public void WriteElementString(string name, string namespaceUri, string text)
		{
			// Null or empty text makes no state change, so the element is closed as an empty " />"
			// tag.
			WriteStartElement(name, namespaceUri);
			WriteString(text);
			WriteEndElement();
		}

		public void WriteString(string text)
		{
			if (text != null && text.Length > 0)
			{
				ChangeState(4);
				Write(text, true);
			}
		}

		public void WriteRaw(string data)
		{
			if (data != null && data.Length > 0)
			{
				// Raw data is not escaped, but it marks the enclosing element, if any, as text
				// does.
				ChangeState(8);
				Write(data, false);
			}
		}

		public void WriteXmlDeclaration(string version, bool withEncoding, bool standalone)
		{
			// Check validity of document
			ChangeState(7);

			// Write declaration
			Write("<?xml version=");
			// A declaration is accepted only in state 0 or 2; "1.0" with standalone gives <?xml
			// version="1.0" standalone="yes"?> with the default quote.
			WriteQuoted(version);
		
			if (withEncoding)
			{
				Write(" encoding=");
				WriteQuoted(TextEncoding.y());
			}

			if (standalone)
			{
				Write(" standalone=");
				WriteQuoted("yes");
			}
		
			Write("?>");
		}

		private void SplitName(string name, string[] astrPrefix, string[] astrLocalName)
		{
			astrPrefix[0] = "";
			astrLocalName[0] = name;

			bool valid = false;
			int colon = name.IndexOf(':');
			// colon > 0 splits the name and validates both parts; a leading colon leaves valid
			// false, and an empty name fails IsValidName, so both throw 402.
			if (colon > 0)
			{
				astrPrefix[0] = StringUtil2.pj(name, 0, colon);
				astrLocalName[0] = StringUtil2.KQ(name, colon+1);
				valid = IsValidName(astrPrefix[0]);
				valid = valid && IsValidName(astrLocalName[0]);
			}
			else if (colon < 0)
			{
				valid = IsValidName(astrLocalName[0]);
			}

			if (!valid)
			{
				throw new ArchiveException(402, "Invalid XML name: \"" + name + "\".");
			}
		}

		private bool IsValidName(string s)
		{
			if (s.Length == 0)
			{
				return false;
			}
			if (!XmlTextParser.IsNameStart(s[0]))
			{
				return false;
			}
			for (int i=1; i<s.Length; i++)
			{
				if (!XmlTextParser.IsNamePart(s[i]))
				{
					return false;
				}
			}
			return true;
		}

		private void ChangeState(int newState)
		{
			// Open data stream if required:
			if (stream == null)
			{
				// The target opens lazily on the first state change after construction or
				// CloseOutput; a file that cannot be opened raises 306.
				if (outputFile.Length > 0)
				{
					try
					{
						stream = new OutputStreamWrapper(new PathContentStream(outputFile));
						closeCurrentStream = true;
						hasWritten = false;
					}
					catch (IOException)
					{
						string message = "Cannot open file \"" + outputFile + "\".";
						throw new ArchiveException(306, message);
					}
				}
				else if (outputStream != null)
				{
					stream = outputStream;
					closeCurrentStream = closeStream;
					hasWritten = false;
				}
			}

			// element is the top open element before this change, or null at document level.
			OpenElement element = elements.H() ? null : (OpenElement)elements.u();

			switch (newState)
			{
			case 1:		// write open start tag
				// States 1 and 3 mean the start tag has no closing '>' yet.
				if (state == 1 || state == 3)
				{
					// the open start tag must be closed:
					CloseStartTag(false);
				}
				// Indentation uses the parent's depth before the increment, so the root sits at
				// depth 0 and its children at depth 1.
				WriteIndent();
				depth++;
				break;

			case 2:		// write close end tag
				if (elements.H())
				{
					throw new ArchiveException(401, "No elements are currently open.");
				}
				// Nothing was written since the start tag, so the element closes as " />" with no
				// indentation.
				if (state == 1 || state == 3)
				{
					// empty element:
					CloseStartTag(true);
					depth--;
				}
				else
				{
					// depth is decremented first so that the end tag lines up with its start tag.
					depth--;
					WriteIndent();
					Write("</" + element.O() + ">");
				}
				break;

			case 4:		// write element content text
				if (elements.H())
				{
					throw new ArchiveException(401, "Can't write content text here.");
				}
				if (state == 1 || state == 3)
				{
					CloseStartTag(false);
				}
				// Setting d makes WriteIndent add no newline or indentation inside this element,
				// so later tags there add no whitespace to its content.
				element.d = true;
				break;

			case 3:		// write attribute
				if (state != 1 && state != 3)
				{
					throw new ArchiveException(401, "Attributes cannot be written at this time.");
				}
				break;

			case 5:		// write comment
				if (state == 1 || state == 3)
				{
					CloseStartTag(false);
				}
				WriteIndent();
				break;

			case 6:		// write EVDEFEN
				if (state == 1 || state == 3)
				{
					CloseStartTag(false);
				}
				element.d = true;
				break;

			case 7:		// write declaration
				if (state != 0 && state != 2)
				{
					throw new ArchiveException(401, "Cannot write an XML declaration at this time.");
				}
				break;

			case 8:		// write raw data
				if (state == 1 || state == 3)
				{
					CloseStartTag(false);
				}
				if (element != null)
				{
					element.d = true;
				}
				break;
			}

			state = newState;
		}

		private void CloseStartTag(bool emptyElement)
		{
			// With the default quote, a binding whose X() is "a" and W() is "urn:x" writes
			// xmlns:a="urn:x"; H(true) is called on each binding written.
			OpenElement element = (OpenElement)elements.u();
			for (int i=0; i<element.M.Count; i++)
			{
				NamespaceBinding attr = (NamespaceBinding)element.M[i];
				if (!attr.n())
				{
					attr.H(true);
					Write(" xmlns");
					if (attr.X().Length > 0)
					{
						Write(":" + attr.X());
					}
					Write("=");
					WriteQuoted(attr.W());
				}
			}
			Write(emptyElement ? " />" : ">");
		}

		private NamespaceBinding FindNamespace(string strPrefix, string namespaceUri, bool allowRebind)
		{
			// The first level whose element has a binding for the prefix decides: the binding is
			// returned if B(namespaceUri) holds; a mismatch at level 0 throws 401 when rebinding
			// is not allowed; any other mismatch returns null so the caller adds a binding.
			for (int level=0; level<elements.v(); level++)
			{
				OpenElement element = (OpenElement)elements.u(level);
				NamespaceBinding attr = element.O(strPrefix);
				if (attr != null)
				{
					if (attr.B(namespaceUri))
					{
						return attr;
					}
					if (level==0 && !allowRebind)
					{
						string message = "The prefix \"" + strPrefix + "\" cannot be mapped to " +
							"namespace \"" + namespaceUri + "\" because it has already been " +
							"mapped to \"" + attr.W() + "\".";
						throw new ArchiveException(401, message);
					}
					return null;
				}
			}
		
			return null;
		}

		private void WriteIndent()
		{
			// Nothing is emitted before the first output, so the document does not open with a
			// newline; with the defaults, depth 2 gives "\r\n\t\t".
			if (hasWritten)
			{
				if (elements.H() || !((OpenElement)elements.u()).d)
				{
					if (newLineChars.Length > 0)
					{
						Write(newLineChars);
					}
					if (indentChars.Length > 0)
					{
						for (int i=0; i<depth; i++)
						{
							Write(indentChars);
						}
					}
				}
			}
		}

		private void WriteQuoted(string st)
		{
			// Both quote kinds are escaped, so the value stays valid with either a single or a
			// double quoteChar.
			Write(quoteChar.ToString() + Escape(st) + quoteChar.ToString());
		}

		private void Write(string s)
		{
			Write(s, false);
		}

		private void Write(string s, bool checkChars)
		{
			if (s != null && s.Length > 0)
			{
				// Only text content is escaped; markup passes through unchanged.
				string t = checkChars ? Escape(s) : s;
				byte[] bytes = TextEncoding.L(t);
				WriteBytes(bytes);
			}
		}

		private void WriteBytes(byte[] bytes)
		{
			// hasWritten is set even for buffer output, so indentation starts after the first
			// write in either case.
			hasWritten = true;
		
			if (stream != null)
			{
				try
				{
					stream.Yh(bytes, 0, bytes.Length);
				}
				catch (IOException ex)
				{
					throw new ArchiveException(ex);
				}
			}
			else
			{
				buffer.m(bytes);
			}
		}

		private void CloseOutput()
		{
			// A caller stream is closed only if CloseStream was true when it was opened, and close
			// errors are ignored. outputFile is kept, so the next write reopens it, but
			// outputStream must be set again or output falls back to buffer.
			if (closeCurrentStream && stream != null)
			{
				try
				{
					stream.xo();
				}
				catch (IOException)
				{
				}
			}
			stream = null;
			outputStream = null;
			hasWritten = false;
		}

		private string Escape(string s)
		{
			// & is replaced first so that the entities added next are not escaped again: "a<b&c"
			// becomes "a&lt;b&amp;c".
			s = s.Replace("&", "&amp;");
			s = s.Replace("<", "&lt;");
			s = s.Replace(">", "&gt;");
			s = s.Replace("\"", "&quot;");
			s = s.Replace("'", "&apos;");
			return s;
		}

		public override void OnError(int a, string s)
		{
			// Without an ErrorHandler2 from the constructor, errors are dropped.
			if (errorHandler != null)
			{
				errorHandler.jd(a, s);
			}
		}
	}
}
