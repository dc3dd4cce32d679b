/*
 * Incremental XML text parser: strings, char arrays, files and streams are appended to one
 * StringBuilder, and Scan walks it through a numbered state machine whose index fields mark raw
 * markup, pending text, the current name or value and the current entity. Each construct found is
 * reported through an On... method that forwards to the IParseHandler given to the constructor, if
 * any. Balance tracking checks element nesting and namespace scopes; DOM building adds DomNode2
 * nodes that path strings can select as the current node. All scan state lives in fields, so input
 * may arrive in any chunks, with FinishParse after the last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SapHana.Metadata
{
	internal class XmlTextParser : XmlReaderBase
	{
		/// <summary>
		/// Splits the attribute text of an XML declaration: group 1 is the name, group 2 an
		/// optional opening quote, group 3 the value (up to the same quote when quoted, otherwise
		/// word characters), and \2? takes the closing quote. For encoding="UTF-8", group 1 is
		/// encoding and group 3 is UTF-8.
		/// </summary>
		private static RegexWrapper attributeRegex = new RegexWrapper("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
		/// <summary>
		/// Shared class bits indexed by char value, so every UTF-16 code unit has an entry: bit 1
		/// is whitespace, bit 2 may start a name, bit 4 may appear inside a name. Instances read it
		/// through charClasses and copy it before changing any bit.
		/// </summary>
		public static byte[] CharClassTable = new byte[0x10000];
		/// <summary>
		/// Current scan state: 0 is character data, 8 is whitespace after markup, and the other
		/// numbers are places inside markup handled by Scan. FinishParse accepts only 0 and 8 as
		/// end states.
		/// </summary>
		private int state = 0;
		/// <summary>
		/// Atomizes element and attribute names sliced from buffer; ResetState replaces it with a
		/// new table.
		/// </summary>
		private NameTable nameTable = null;
		private string elementName = null;
		private string attributeName = null;
		/// <summary>
		/// All input not yet discarded; every index field below is an offset into it. When
		/// cacheContent is false, CompactBuffer drops the consumed front before each append and
		/// adds the removed count to bufferOffset.
		/// </summary>
		protected internal StringBuilder buffer = null;
		/// <summary>
		/// When set, start tags push onto openElements and open a namespace scope, end tags must
		/// match, and IsLenient is false unless allowReservedCharacters is set.
		/// </summary>
		private bool balanceTracking = false;
		private bool buildDom = false;
		private bool allowReservedCharacters = false;
		/// <summary>
		/// Set by the first '&lt;' seen in character data; FinishParse with balance tracking throws
		/// while it is still false.
		/// </summary>
		private bool markupFound = false;
		/// <summary>
		/// Lets state 31 accept further dashes or whitespace after "--" inside a comment instead of
		/// requiring '&gt;'.
		/// </summary>
		private bool htmlComments = false;
		/// <summary>
		/// Names of open start tags in order; EndElement compares the last one with each end tag
		/// under balance tracking.
		/// </summary>
		protected internal ObjectList openElements = null;
		private NamespaceManager namespaceManager = null;
		protected internal ObjectList namespaceList = null;
		/// <summary>
		/// Attributes of the tag being read. State 0 starts a fresh list at each '&lt;' unless
		/// forwarding, and SelectXPath swaps in the list held by the selected node.
		/// </summary>
		protected internal ObjectList attributes = null;
		protected internal DomNode2 rootNode = null;
		protected internal DomNode2 currentNode = null;
		private string nameStartChars = null;
		private string nameChars = null;
		/// <summary>
		/// Cache for ResolveXPath, with lastXPath: the last path and the node it gave. Writes,
		/// NavigateDom and a new element after a miss clear lastXPath so a stale answer is not
		/// returned.
		/// </summary>
		private DomNode2 lastXPathNode = null;
		private string lastXPath = null;
		/// <summary>
		/// True after a start tag whose six-character name Kh matches with SCRIPT, until its end
		/// tag; while set, state 1 turns '&lt;' followed by a name back into text.
		/// </summary>
		private bool inScript = false;
		private bool preserveWhitespace = false;
		private bool errorOnEmptyAttr = false;
		/// <summary>
		/// Index in buffer of the next character Scan reads; Scan runs until it equals the end
		/// index passed to Feed.
		/// </summary>
		private int position = 0;
		/// <summary>
		/// With rawEnd, the span of the construct just read; events move rawStart up to rawEnd, and
		/// CompactBuffer discards what lies before rawStart.
		/// </summary>
		private int rawStart = 0;
		private int rawEnd = 0;
		/// <summary>
		/// Count of characters CompactBuffer has removed from the front of buffer; adding it to a
		/// buffer index gives the offset in the whole input.
		/// </summary>
		private int bufferOffset = 0;
		/// <summary>
		/// With textEnd, the character data not yet reported by FlushText or EmitText.
		/// </summary>
		private int textStart = 0;
		private int textEnd = 0;
		/// <summary>
		/// With markEnd, the span of the current name, attribute value, comment, declaration or
		/// instruction body.
		/// </summary>
		private int markStart = 0;
		private int markEnd = 0;
		/// <summary>
		/// With entityEnd, the entity name after '&amp;', up to but not including its terminator.
		/// </summary>
		private int entityStart = 0;
		private int entityEnd = 0;
		/// <summary>
		/// Set once an attribute value contains an entity; valueBuilder then holds the decoded part
		/// and GetTextContent appends the remaining raw slice.
		/// </summary>
		private bool valueHasEntities = false;
		/// <summary>
		/// Index of the '&lt;' that opened the current tag, set in state 2.
		/// </summary>
		private int elementOffset = 0;
		private IParseHandler handler = null;
		private bool allowLeadingDigit = false;
		private bool treatEntityAsText = false;
		private bool entityEventDisabled = false;
		private bool forwarding = false;
		/// <summary>
		/// When it equals 1, ReadEntity decodes entities even without DOM building.
		/// </summary>
		private int stringProcessing = 0;
		/// <summary>
		/// Table used by this instance; it stays the shared CharClassTable until
		/// EnsureOwnCharClasses makes a private copy, which every setter that changes bits calls
		/// first.
		/// </summary>
		private byte[] charClasses = CharClassTable;
		private bool cacheContent = true;
		private bool validateLessThanSign = true;
		private bool recordNamespaces = true;
		private string currentXPath = "";
		private bool resolveXPathOnSet = true;
		/// <summary>
		/// Bit 1 tolerates unknown attribute prefixes and bit 2 unknown element prefixes; the
		/// default 3 sets both, so unknown prefixes go to OnError instead of throwing.
		/// </summary>
		private int prefixOptions = 3;
		private bool normalizeLineEnds = true;
		/// <summary>
		/// Collects decoded pieces of an attribute value that contains entities; valueBuilder.i(0)
		/// is called when the first entity of a value appears.
		/// </summary>
		private CharBuilder valueBuilder = new CharBuilder();
		/// <summary>
		/// When true, km is called after each chunk is scanned.
		/// </summary>
		private bool checkPendingException = true;
		protected internal bool useRawNames = true;
		/// <summary>
		/// Name found by DetectEncoding; HandleXmlDecl replaces it with the value of an encoding
		/// attribute.
		/// </summary>
		private string detectedEncoding = "";
		/// <summary>
		/// Parsed ElementName of each open start tag under balance tracking; AddNamespace fills in
		/// empty URIs of entries whose prefix matches.
		/// </summary>
		private Stack<ElementName> elementNameStack = new Stack<ElementName>();

		/// <summary>
		/// Whitespace bit for space, tab, line feed, carriage return and form feed; name bits
		/// follow the XML 1.0 NameStartChar and NameChar ranges inside the 16-bit range. Every
		/// name-start character also gets bit 4, so name-part tests accept it, while digits, '-',
		/// '.', U+00B7 and the combining ranges get bit 4 only. Surrogate code units fall in no
		/// range, so characters beyond U+FFFF never count as name characters here.
		/// </summary>
		static XmlTextParser()
		{
			CharClassTable[' '] |= 1;
			CharClassTable['\t'] |= 1;
			CharClassTable['\n'] |= 1;
			CharClassTable['\r'] |= 1;
			CharClassTable['\u000c'] |= 1;
			CharClassTable[':'] |= (2|4);
			CharClassTable['_'] |= (2|4);
			for (int i = 'A'; i <= 'Z'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = 'a'; i <= 'z'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\u00C0'; i <= '\u00D6'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\u00D8'; i <= '\u00F6'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\u00F8'; i <= '\u02FF'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\u0370'; i <= '\u037D'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\u037F'; i <= '\u1FFF'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\u200C'; i <= '\u200D'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\u2070'; i <= '\u218F'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\u2C00'; i <= '\u2FEF'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\u3001'; i <= '\uD7FF'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\uF900'; i <= '\uFDCF'; i++)
				CharClassTable[i] |= (2|4);
			for (int i = '\uFDF0'; i <= '\uFFFD'; i++)
				CharClassTable[i] |= (2|4);
			CharClassTable['-'] |= 4;
			CharClassTable['.'] |= 4;
			CharClassTable['\u00B7'] |= 4;
			for (int i = '0'; i <= '9'; i++)
				CharClassTable[i] |= 4;
			for (int i = '\u0300'; i <= '\u036F'; i++)
				CharClassTable[i] |= 4;
			for (int i = '\u203F'; i <= '\u2040'; i++)
				CharClassTable[i] |= 4;
		}

		/// <summary>
		/// Reads the shared table, so characters an instance added through SetNameStartChars or
		/// SetAllowLeadingDigit are not seen here.
		/// </summary>
		internal static bool IsNameStart(char ch)
		{
			return (CharClassTable[ch] & 2) != 0;
		}

		/// <summary>
		/// Also reads only the shared table, testing the name-part bit.
		/// </summary>
		internal static bool IsNamePart(char ch)
		{
			return (CharClassTable[ch] & 4) != 0;
		}

		/// <summary>
		/// info becomes the event target only when it implements IParseHandler; otherwise the On...
		/// methods do nothing unless overridden. Initialize must run before any input, since Scan
		/// and the namespace code use the lists it creates.
		/// </summary>
		public XmlTextParser(object info, object p)
			:
			base(p)
		{
			if (info is IParseHandler)
			{
				this.handler = (IParseHandler)info;
			}
			this.Initialize();
		}

		/// <summary>
		/// Drops the lists, name table, tree and buffer before the base reset; only Initialize
		/// creates the lists again.
		/// </summary>
		public override void Reset(bool release)
		{
			this.openElements = null;
			this.namespaceManager = null;
			this.attributes = null;
			this.namespaceList = null;
			this.nameTable = null;
			this.rootNode = null;
			this.currentNode = null;
			this.buffer = null;
			base.Reset(release);
		}

		public void SetRoot(DomNode2 node)
		{
			this.rootNode = node;
		}

		/// <summary>
		/// Reads or sets one named option. For each recognised name, request.J() picks between
		/// returning the current value as a string and assigning from request.A(), request.q() or
		/// request.H(); an assignment returns an empty string. HasXPath answers only when J() is
		/// false, and XContents, RawText and CurrentElementOffset only when it is true; any other
		/// case falls through to the base class.
		/// </summary>
		protected internal override string GetProperty(ArgumentReader request)
		{
			if (request.L("IgnoreBadAttributePrefixes"))
			{
				if (request.J())
				{
					return Convert.ToString(this.IsIgnoringBadAttributePrefixes());
				}
				else
				{
					this.SetIgnoreBadAttributePrefixes(request.A());
				}
			}
			else if (request.L("IgnoreBadElementPrefixes"))
			{
				if (request.J())
				{
					return Convert.ToString(this.IsIgnoringBadElementPrefixes());
				}
				else
				{
					this.SetIgnoreBadElementPrefixes(request.A());
				}
			}
			else if (request.L("CacheContent"))
			{
				if (request.J())
				{
					return Convert.ToString(this.IsCacheContent());
				}
				else
				{
					this.SetCacheContent(request.A());
				}
			}
			else if (request.L("DisableEvalEntityEvent"))
			{
				if (request.J())
				{
					return Convert.ToString(this.IsEntityEventDisabled());
				}
				else
				{
					this.SetEntityEventDisabled(request.A());
				}
			}
			else if (request.L("HTMLComments"))
			{
				if (request.J())
				{
					return Convert.ToString(this.htmlComments);
				}
				else
				{
					this.htmlComments = request.A();
				}
			}
			else if (request.L("ResolveXPathOnSet"))
			{
				if (request.J())
				{
					return Convert.ToString(this.resolveXPathOnSet);
				}
				else
				{
					this.resolveXPathOnSet = request.A();
				}
			}
			else if (request.L("CustomNamespace"))
			{
				if (request.J())
				{
					// CustomNamespace has no stored value to read back.
					return "";
				}
				else
				{
					this.AddNamespace(request.q());
				}
			}
			else if (request.L("PreserveWhitespace"))
			{
				if (request.J())
				{
					return Convert.ToString(this.preserveWhitespace);
				}
				else
				{
					this.preserveWhitespace = request.A();
				}
			}
			else if (request.L("ErrorOnEmptyAttr"))
			{
				if (request.J())
				{
					return Convert.ToString(this.errorOnEmptyAttr);
				}
				else
				{
					this.errorOnEmptyAttr = request.A();
				}
			}
			else if (request.L("HasXPath") && !request.J())
			{
				// HasPath resolves the path without moving the current node.
				return Convert.ToString(this.HasPath(request.q()));
			}
			else if (request.L("CheckPendingException"))
			{
				if (request.J())
				{
					return Convert.ToString(this.checkPendingException);
				}
				else
				{
					this.checkPendingException = request.A();
				}
			}
			else if (request.L("AllowLeadingDigit"))
			{
				if (request.J())
				{
					return Convert.ToString(this.IsAllowingLeadingDigit());
				}
				else
				{
					this.SetAllowLeadingDigit(request.A());
				}
			}
			else if (request.L("XContents") && request.J())
			{
				return this.GetXContents();
			}
			else if (request.L("RawText") && request.J())
			{
				return this.GetRawText();
			}
			else if (request.L("StringProcessingOptions"))
			{
				if (request.J())
				{
					return string.Concat(this.GetStringProcessing());
				}
				else
				{
					this.SetStringProcessing(request.H());
				}
			}
			else if (request.L("CurrentElementOffset") && request.J())
			{
				// Without caching the buffer has been compacted, so the removed length is added
				// back: 500 characters removed and elementOffset 20 give 520.
				if (!this.cacheContent)
				{
					return string.Concat(this.bufferOffset + this.elementOffset);
				}
				return string.Concat(this.elementOffset);
			}
			else if (request.L("ValidateLessThanSign"))
			{
				if (request.J())
				{
					return Convert.ToString(this.validateLessThanSign);
				}
				else
				{
					this.validateLessThanSign = request.A();
				}
			}
			else if (request.L("AllowReservedCharacters"))
			{
				if (request.J())
				{
					// Returns the literal strings False and True.
					if (!this.allowReservedCharacters)
					{
						return "False";
					}
					return "True";
				}
				else
				{
					this.allowReservedCharacters = request.A();
				}
			}
			else if (request.L("TreatEntityAsText"))
			{
				if (request.J())
				{
					return Convert.ToString(this.IsTreatEntityAsText());
				}
				else
				{
					this.SetTreatEntityAsText(request.A());
				}
			}
			else
			{
				return base.GetProperty(request);
			}
			return "";
		}

		protected internal bool IsPreserveWhitespace()
		{
			return this.preserveWhitespace;
		}

		protected internal void SetPreserveWhitespace(bool value)
		{
			this.preserveWhitespace = value;
		}

		protected internal bool IsTreatEntityAsText()
		{
			return this.treatEntityAsText;
		}

		protected internal void SetTreatEntityAsText(bool value)
		{
			this.treatEntityAsText = value;
		}

		protected internal bool IsUsingRawNames()
		{
			return this.useRawNames;
		}

		protected internal void SetUsingRawNames(bool value)
		{
			this.useRawNames = value;
		}

		protected internal bool IsEntityEventDisabled()
		{
			return this.entityEventDisabled;
		}

		protected internal void SetEntityEventDisabled(bool value)
		{
			this.entityEventDisabled = value;
		}

		protected internal bool IsForwarding()
		{
			return this.forwarding;
		}

		protected internal void SetForwarding(bool value)
		{
			this.forwarding = value;
		}

		protected internal int GetStringProcessing()
		{
			return this.stringProcessing;
		}

		protected internal void SetStringProcessing(int value)
		{
			this.stringProcessing = value;
		}

		/// <summary>
		/// Takes "prefix:uri" split at the first colon; "p:urn:x" gives prefix p and URI urn:x, and
		/// a string without a colon is ignored. While start tags are open, the URI is only written
		/// into stacked ElementName entries with the same prefix and an empty URI; with none open
		/// it goes to namespaceManager for later tags.
		/// </summary>
		public void AddNamespace(string s)
		{
			int index = s.IndexOf(":", StringComparison.Ordinal);
			if (index > -1)
			{
				string prefix = StringUtil2.pj(s, 0, index);
				string ns = StringUtil2.KQ(s, index + 1);
				NamespaceBinding namespaceAttribute = new NamespaceBinding(ns, prefix);
				if (this.recordNamespaces)
				{
					this.namespaceList.Add(namespaceAttribute);
				}
				if (this.elementNameStack.Count > 0)
				{
					System.Collections.IEnumerator enumerator = this.elementNameStack.GetEnumerator();
					while (enumerator.MoveNext())
					{
						ElementName comp = (ElementName)enumerator.Current;
						if (comp.Prefix.Equals(prefix) && comp.NamespaceUri.Equals(""))
						{
							comp.NamespaceUri = ns;
						}
					}
				}
				else
				{
					this.namespaceManager.Add(namespaceAttribute);
				}
			}
		}

		public bool IsResolveXPathOnSet()
		{
			return this.resolveXPathOnSet;
		}

		public void SetResolveXPathOnSet(bool value)
		{
			this.resolveXPathOnSet = value;
		}

		public void OnNamespaceChanged(string s)
		{
		}

		/// <summary>
		/// Sets or clears bit 1 of prefixOptions; when set, LookupAttributeNamespace reports 203
		/// through OnError and returns an empty URI rather than throwing.
		/// </summary>
		public void SetIgnoreBadAttributePrefixes(bool value)
		{
			if (value)
			{
				this.prefixOptions |= 1;
			}
			else
			{
				this.prefixOptions &= ~1;
			}
		}

		public bool IsIgnoringBadAttributePrefixes()
		{
			return (this.prefixOptions & 1) != 0;
		}

		/// <summary>
		/// Bit 2 of prefixOptions does the same for element prefixes with code 202.
		/// </summary>
		public void SetIgnoreBadElementPrefixes(bool value)
		{
			if (value)
			{
				this.prefixOptions |= 2;
			}
			else
			{
				this.prefixOptions &= ~2;
			}
		}

		public bool IsIgnoringBadElementPrefixes()
		{
			return (this.prefixOptions & 2) != 0;
		}

		public void SetNamespaceRecording(bool value)
		{
			this.recordNamespaces = value;
		}

		/// <summary>
		/// Raw text of the last construct; events move rawStart to rawEnd, so after an event the
		/// slice is usually empty.
		/// </summary>
		public string GetRawText()
		{
			return this.buffer.ToString(this.rawStart, this.rawEnd - this.rawStart);
		}// GetRawText

		public string GetValueText()
		{
			return this.buffer.ToString(this.textStart, this.textEnd - this.textStart);
		}// GetValueText

		public string GetNameText()
		{
			return this.buffer.ToString(this.markStart, this.markEnd - this.markStart);
		}// GetNameText

		/// <summary>
		/// Gives an attribute value. For a"&amp;amp;b" with decoding on, the '&amp;' left "a" in
		/// the mark, state 17 appended "a" and "&amp;" to valueBuilder and moved markStart to 'b',
		/// and the closing quote left "b" in the mark, which is appended here to return a&amp;b.
		/// </summary>
		public string GetTextContent()
		{
			if (this.valueHasEntities)
			{
				if (this.markStart < this.markEnd)
				{
					this.valueBuilder.hS(this.buffer.ToString(this.markStart, this.markEnd - this.markStart));
				}
				return this.valueBuilder.C();
			}
			else if (this.markEnd > this.markStart)
			{
				return this.buffer.ToString(this.markStart, this.markEnd - this.markStart);
			}
			return "";
		}// GetTextContent

		public string GetBufferSlice(int start, int end)
		{
			return this.buffer.ToString(start, end - start);
		}// GetBufferSlice

		private void Initialize()
		{
			// These lists must exist before ResetState, which clears them.
			this.openElements = new ObjectList();
			this.namespaceManager = new NamespaceManager();
			this.attributes = new ObjectList();
			this.namespaceList = new ObjectList();
			this.ResetState();
		}// Initialize

		/// <summary>
		/// Returns every index to 0, clears the lists and namespace manager, forgets the tree, and
		/// starts a new name table and an empty buffer, so parsing can begin again from scratch.
		/// </summary>
		private void ResetState()
		{
			this.state = 0;
			this.inScript = false;
			this.elementName = "";
			this.attributeName = "";
			this.position = 0;
			this.elementOffset = 0;
			this.rawStart = 0;
			this.rawEnd = 0;
			this.bufferOffset = 0;
			this.textStart = 0;
			this.textEnd = 0;
			this.markStart = 0;
			this.markEnd = 0;
			this.entityStart = 0;
			this.entityEnd = 0;
			this.openElements.Clear();
			this.namespaceManager.Reset();
			this.rootNode = null;
			this.currentNode = null;
			this.attributes.Clear();
			this.namespaceList.Clear();
			this.nameTable = new NameTable();
			this.buffer = new StringBuilder();
			this.W("utf-8");
		}

		/// <summary>
		/// Linear search returning the value of the first entry whose O() equals name. A missing
		/// name gives an empty string, or error 107 when errorOnEmptyAttr is set.
		/// </summary>
		internal string GetAttributeValue(string name)
		{
			for (int i = 0; i < this.attributes.Count; i++)
			{
				AttributeEntry2 attr = (AttributeEntry2)this.attributes[i];
				if (attr.O().Equals(name))
				{
					return attr.H();
				}
			}
			if (this.errorOnEmptyAttr)
			{
				throw new ArchiveException(107, "Attribute does not exist.");
			}
			return "";
		}// GetAttributeValue

		/// <summary>
		/// Needs a built tree and a current node, else error 210. With b true the current node
		/// moves to Ro(), after old.vL is called with the node being left, or becomes null at the
		/// top; with b false currentNode.RV() is called. The path cache is cleared because relative
		/// paths now start elsewhere.
		/// </summary>
		public void NavigateDom(bool b)
		{
			if (!this.buildDom || this.currentNode == null)
			{
				throw new ArchiveException(210, "BuildDOM must have been enabled when parsing the file");
			}

			if (b)
			{
				if (this.currentNode.Ro() == null)
				{
					this.currentNode = null;
				}
				else
				{
					DomNode2 old = this.currentNode.Ro();
					old.vL(this.currentNode);
					this.currentNode = old;
				}
			}
			else
			{
				this.currentNode.RV();
			}
			this.lastXPathNode = null;
			this.lastXPath = "";
		}// NavigateDom

		public string GetAttribute(string name)
		{
			return this.GetAttributeValue(name);
		}// GetAttribute

		/// <summary>
		/// Passes true so that, with DOM building on, an input that produced no node raises 210.
		/// </summary>
		public virtual void Finish()
		{
			this.FinishParse(true);
		}// Finish

		public virtual void WriteRaw(string text)
		{
			this.WriteText(text);
		}// WriteRaw

		public void Write(char[] ch, int offset, int count)
		{
			this.WriteChars(ch, offset, count);
		}// Write

		/// <summary>
		/// Sniffs the encoding from the first bytes of the stream and feeds the text up to the
		/// first '&gt;' to the parser. Each value taken through xk is masked to 0..255.
		/// </summary>
		private void DetectEncoding(ContentStream schema)
		{
			this.detectedEncoding = "";
			bool utf16 = false;
			ByteBuffer outSB = new ByteBuffer();
			int byte1 = schema.xk() & 0xFF;
			int byte2 = schema.xk() & 0xFF;
			int byte3 = schema.xk() & 0xFF;
			// A UTF-8 byte-order mark is consumed and nothing is fed here; the caller's reader
			// reads on from the fourth byte.
			if (byte1 == 0xEF && byte2 == 0xBB && byte3 == 0xBF)
			{
				this.detectedEncoding = "UTF-8";
				return;
			}
			// The UTF-32LE mark is tested before UTF-16LE because both begin with FF FE.
			int byte4 = schema.xk() & 0xFF;
			if (byte1 == 0x00 && byte2 == 0x00 && byte3 == 0xFE && byte4 == 0xFF)
			{
				this.detectedEncoding = "UTF-32BE";
			}
			else if (byte1 == 0xFF && byte2 == 0xFE && byte3 == 0x00 && byte4 == 0x00)
			{
				this.detectedEncoding = "UTF-32LE";
			}
			else if (byte1 == 0xFE && byte2 == 0xFF)
			{
				this.detectedEncoding = "UTF-16BE";
				utf16 = true;
			}
			else if (byte1 == 0xFF && byte2 == 0xFE)
			{
				this.detectedEncoding = "UTF-16LE";
				utf16 = true;
			}
			// In the branch for a recognised mark, UTF-32 returns at once with the mark consumed,
			// while UTF-16 keeps the two bytes after the mark as the start of the text.
			if (!StringUtil2.fL(this.detectedEncoding))
			{
				if (!utf16)
				{
					return;
				}
				outSB.m(new byte[2]{(byte)byte3, (byte)byte4});
			}
			else
			{
				// Without a mark, "<?" in UTF-16 byte order picks that order; anything else is
				// taken as UTF-8, and all four bytes are kept.
				if (byte1 == 0x00 && byte2 == 0x3C && byte3 == 0x00 && byte4 == 0x3F)
				{
					this.detectedEncoding = "UTF-16BE";
				}
				else if (byte1 == 0x3C && byte2 == 0x00 && byte3 == 0x3F && byte4 == 0x00)
				{
					this.detectedEncoding = "UTF-16LE";
				}
				else
				{
					this.detectedEncoding = "UTF-8";
				}
				outSB.m(new byte[4]{(byte)byte1, (byte)byte2, (byte)byte3, (byte)byte4});
			}
			byte nextByte = 0;
			// Copies bytes through the first 0x3E, or until xI() is no longer positive, so the fed
			// prefix usually ends with the "?>" of an XML declaration.
			do
			{
				nextByte = (byte)(schema.xk() & 0xFF);
				outSB.A(nextByte);
			} while (nextByte != 0x3E && schema.xI() > 0);
			string val = StringUtil2.KJ(outSB.B(), this.detectedEncoding);
			// In UTF-16 the byte 0x3E is only half a character, so bytes are added one at a time
			// until the decoded text ends with '>'; UTF-16LE needs exactly one more.
			while (!val.EndsWith(">", StringComparison.Ordinal) && schema.xI() > 0)
			{
				outSB.A((byte)(schema.xk() & 0xFF));
				val = StringUtil2.KJ(outSB.B(), this.detectedEncoding);
			}// while
			// Because this parses the prefix now, an encoding attribute in the XML declaration has
			// already replaced detectedEncoding when the caller passes it to W.
			this.WriteText(val);
		}// DetectEncoding

		/// <summary>
		/// Chunks of up to 4096 characters go through WriteChars after the sniffed prefix;
		/// IOException becomes error 305.
		/// </summary>
		public void ParseStream(ContentStream xmlInputStream)
		{
			try
			{
				this.DetectEncoding(xmlInputStream);
				this.W(this.detectedEncoding);
				StreamReader isr = ArrayUtil.xT(xmlInputStream, this.kU());
				char[] ch = new char[4096];
				int charRead = 0;
				while ((charRead = isr.Read(ch, 0, ch.Length)) > 0)
					this.WriteChars(ch, 0, charRead);
			}
			catch (IOException io)
			{
				throw new ArchiveException(io, 305, ArchiveException.H(io));
			}
		}// ParseStream

		/// <summary>
		/// Reads the file in chunks of up to 10000 characters after the sniffed prefix and scans
		/// each as it arrives; IOException becomes error 303. It does not call FinishParse, so
		/// trailing text and end checks wait for Finish.
		/// </summary>
		public virtual void ParseFile(string xmlFileName)
		{
			ContentStream xmlInputStream = null;
			TextReader isr = null;
			this.lastXPath = "";
			try
			{
				xmlInputStream = new FileContentStream(xmlFileName);
				this.DetectEncoding(xmlInputStream);
				this.W(this.detectedEncoding);
				isr = ReaderFactory.L(new StreamWrapper(xmlInputStream), this.kU());
				char[] ch = new char[10000];
				int charRead = 0;
				while ((charRead = isr.Read(ch, 0, ch.Length)) > 0)
				{
					// Without caching, the consumed front is dropped before appending, so buffer
					// indices stay relative to the compacted buffer.
					if (this.cacheContent)
						this.buffer.Append(ch, 0, charRead);
					else
					{
						this.CompactBuffer();
						this.buffer.Append(ch, 0, charRead);
					}
					// Scan runs from position to the new end of buffer.
					this.Feed(this.position + charRead);
					if (this.checkPendingException)
						this.km();
				}// while
				// With a tree built, the root becomes the current node, which also loads its
				// attributes and namespaces.
				if (this.rootNode != null)
					this.ValidateXPath("/");
			}
			catch (IOException io)
			{
				throw new ArchiveException(io, 303, "Could not parse XML file: " + ArchiveException.H(io));
			}
			finally
			{
				// If no reader was created, xo is called on the stream instead; failures while
				// closing are ignored.
				if (isr != null)
				{
					try
					{
						isr.Close();
					}
					catch (IOException)
					{
					}
				}
				if (isr == null && xmlInputStream != null)
				{
					try
					{
						xmlInputStream.xo();
					}
					catch (Exception)
					{
					}
				}
			}// finally
		}// ParseFile

		public virtual void FlushPending()
		{
			this.ClosePendingNode();
		}// FlushPending

		/// <summary>
		/// The work is handed to a new FragmentParser with this parser as target.
		/// </summary>
		public void ParseFragmentString(string xmlString)
		{
			FragmentParser parser = new FragmentParser();
			parser.O(this, xmlString);
		}// ParseFragmentString

		public void ParseFragmentStream(ContentStream st)
		{
			FragmentParser parser = new FragmentParser();
			parser.i(this, st, false);
		}// ParseFragmentStream

		public virtual bool HasXPath(string xpath)
		{
			return this.HasPath(xpath);
		}// HasXPath

		/// <summary>
		/// Unlike HasPath, a match moves the current node through SelectXPath; null, "", "." and a
		/// missing tree give false.
		/// </summary>
		public bool IsXPathMatch(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
			{
				return false;
			}
			if (this.rootNode == null)
			{
				return false;
			}
			return this.SelectXPath(xpath);
		}// IsXPathMatch

		public void SetCacheContent(bool b)
		{
			this.cacheContent = b;
		}// SetCacheContent

		public bool IsCacheContent()
		{
			return this.cacheContent;
		}// IsCacheContent

		public ObjectList GetAttributes()
		{
			return this.attributes;
		}// GetAttributes

		internal void AddAttribute(string name, string prefix, string nsURI, string attrValue)
		{
			this.attributes.Add(new AttributeEntry2(name, prefix, nsURI, attrValue));
		}// AddAttribute

		/// <summary>
		/// A new empty list is returned when no node is current.
		/// </summary>
		public ObjectList GetChildNodes()
		{
			if (this.currentNode == null)
			{
				return new ObjectList();
			}
			return this.currentNode.Rk();
		}// GetChildNodes

		public NamespaceBinding GetNamespace(int nsIndex)
		{
			// Out-of-range indices raise 202 before the list is indexed.
			this.ValidateNamespaceIndex(nsIndex);
			return (NamespaceBinding)this.namespaceList[nsIndex];
		}// GetNamespace

		internal void ValidateNamespaceIndex(int nsIndex)
		{
			if (nsIndex < 0 || nsIndex >= this.namespaceList.Count)
			{
				throw new ArchiveException(202, "Invalid NamespaceIndex.");
			}
		}// ValidateNamespaceIndex

		public ObjectList GetNamespaces()
		{
			return this.namespaceList;
		}// GetNamespaces

		public int GetNamespaceCount()
		{
			return this.namespaceList.Count;
		}// GetNamespaceCount

		/// <summary>
		/// Returns the string last passed to SetNameStartChars, or an empty string.
		/// </summary>
		public string GetNamespaceUri()
		{
			if (this.nameStartChars != null)
			{
				return this.nameStartChars;
			}
			return "";
		}// GetNamespaceUri

		/// <summary>
		/// Gives every character of s both name bits in this instance's private copy of the table;
		/// null or empty input changes nothing.
		/// </summary>
		public void SetNameStartChars(string s)
		{
			if (s == null || s.Length == 0)
			{
				return;
			}
			this.EnsureOwnCharClasses();
			for (int i = 0; i < s.Length; i++)
				this.charClasses[s[i]] |= (2|4);
			this.nameStartChars = s;
		}// SetNameStartChars

		public string GetNameChars()
		{
			if (this.nameChars != null)
			{
				return this.nameChars;
			}
			return "";
		}// GetNameChars

		/// <summary>
		/// Gives each character of s the name-part bit only, so it may follow but not start a name.
		/// </summary>
		public void SetNameChars(string s)
		{
			if (s == null || s.Length == 0)
			{
				return;
			}
			this.EnsureOwnCharClasses();
			for (int i = 0; i < s.Length; i++)
				this.charClasses[s[i]] |= (4);
			this.nameChars = s;
		}// SetNameChars

		public bool IsAllowingLeadingDigit()
		{
			return this.allowLeadingDigit;
		}// IsAllowingLeadingDigit

		/// <summary>
		/// Passing true adds the name-start bit to '0' through '9' (48..57). Passing false only
		/// records the flag; bits set earlier stay in the table.
		/// </summary>
		public void SetAllowLeadingDigit(bool b)
		{
			if (b)
			{
				this.EnsureOwnCharClasses();
				for (int i = 48; i < 58; i++)
				{
					this.charClasses[i] |= (2);
				}
			}
			this.allowLeadingDigit = b;
		}// SetAllowLeadingDigit

		public bool IsLineEndNormalized()
		{
			return this.normalizeLineEnds;
		}// IsLineEndNormalized

		public void SetLineEndNormalized(bool b)
		{
			this.normalizeLineEnds = b;
		}// SetLineEndNormalized

		/// <summary>
		/// Turning DOM building on forces balance tracking and caching, since node offsets index
		/// the whole buffer; turning it off also turns caching off, so buffer is compacted from
		/// then on.
		/// </summary>
		public void SetBuildDom(bool b)
		{
			this.buildDom = b;
			if (b)
			{
				this.balanceTracking = true;
				this.cacheContent = true;
			}
			else
			{
				this.cacheContent = false;
			}
		}// SetBuildDom

		public void SetBalanceTracking(bool b)
		{
			this.balanceTracking = b;
		}// SetBalanceTracking

		public int GetPosition()
		{
			return this.position;
		}// GetPosition

		public void WriteString(string xmlString, bool isWellFormed)
		{
			this.WriteElement(xmlString, isWellFormed, true);
		}

		/// <summary>
		/// Optionally discards all earlier state, then builds a tree from xmlString, checks the end
		/// state and selects the root; a string without markup therefore ends in error 210.
		/// </summary>
		public void WriteElement(string xmlString, bool isWellFormed, bool resetParser)
		{
			if (resetParser)
			{
				this.ClosePendingNode();
			}
			this.SetBuildDom(true);
			this.WriteText(xmlString);
			this.FinishParse(isWellFormed);
			this.ValidateXPath("/");
		}

		/// <summary>
		/// Appends the text and scans it at once; clearing lastXPath first keeps ResolveXPath from
		/// answering from a tree that is still growing.
		/// </summary>
		public virtual void WriteText(string xmlString)
		{
			this.lastXPath = "";
			if (this.cacheContent)
				this.buffer.Append(xmlString);
			else{
				this.CompactBuffer();
				this.buffer.Append(xmlString);
			}
			int inputLen = xmlString.Length;
			this.Feed(this.position + inputLen);
		}

		/// <summary>
		/// A null array or negative offset is ignored, and a count running past the array end is
		/// cut to what remains: offset 8, count 10 on a 12-element array appends 4 characters.
		/// </summary>
		public virtual void WriteChars(char[] ch, int offset, int count)
		{
			if (ch == null || offset < 0)
			{
				return;
			}
			this.lastXPath = "";
			if ((offset + count) > ch.Length)
			{
				count = ch.Length - offset;
			}
			if (this.cacheContent)
			{
				this.buffer.Append(ch, offset, count);
			}
			else
			{
				this.CompactBuffer();
				this.buffer.Append(ch, offset, count);
			}
			this.lastXPath = "";
			this.Feed(this.position + count);
		}// WriteChars

		/// <summary>
		/// Reports any pending text, then wipes all parser state and the buffer; in states 0, 8 and
		/// 14 text with no end yet is taken to reach position.
		/// </summary>
		public virtual void ClosePendingNode()
		{
			if (this.textStart >= this.textEnd)
			{
				if (this.state == 8 || this.state == 0 || this.state == 14)
				{
					this.textEnd = this.position;
				}
			}
			this.FlushText(0);
			this.ResetState();
			this.currentXPath = "";
			this.lastXPath = "";
			this.lastXPathNode = null;
			this.wT(null);
			this.markupFound = false;
		}// ClosePendingNode

		/// <summary>
		/// Call after the last input. Pending text is reported with its trailing whitespace split
		/// off. Unclosed elements under balance tracking raise 206, no tree at the end raises 210,
		/// an end inside markup or an entity raises 205, and balance tracking with no '&lt;' at all
		/// raises 205.
		/// </summary>
		internal void FinishParse(bool encounteredEndOfXML)
		{
			this.rawEnd = this.position;
			if (this.textStart >= this.textEnd)
			{
				if (this.state == 8 || this.state == 0 || this.state == 14)
				{
					this.textEnd = this.position;
				}
			}
			this.FlushText(2);
			if (this.balanceTracking && this.openElements.Count > 0)
			{
				throw new ArchiveException(206, "Document contains unbalanced elements.");
			}
			if (this.buildDom)
			{
				if (encounteredEndOfXML && this.currentNode == null)
				{
					throw new ArchiveException(210, "DOM tree unavailable: no XML markup was found in input text.");
				}
			}
			if (this.state != 0 && this.state != 8)
			{
				throw new ArchiveException(205, "Invalid end state for parser.");
			}
			if (this.balanceTracking && !this.markupFound)
			{
				throw new ArchiveException(205, "no XML markup was found in input text.");
			}
			this.markupFound = false;
		}// FinishParse

		/// <summary>
		/// Returns buffer from the node's dro to u, which EndElement sets just past the closing
		/// '&gt;'. Without caching the buffer may have been compacted, so an empty string is
		/// returned.
		/// </summary>
		public string GetPrefixText()
		{
			if (this.currentNode == null || !this.cacheContent)
			{
				return "";
			}
			return this.GetSubstring(this.currentNode.dro, this.currentNode.u);
		}// GetPrefixText

		/// <summary>
		/// Returns buffer from f to T; EndElement sets T to the '&lt;' of the end tag, or to f for
		/// an empty element.
		/// </summary>
		public string GetXContents()
		{
			if (this.currentNode == null || !this.cacheContent)
			{
				return "";
			}
			return this.GetSubstring(this.currentNode.f, this.currentNode.T);
		}// GetXContents

		public string GetSubstring(int start, int end)
		{
			return this.buffer.ToString(start, end - start);
		}// GetSubstring

		public string GetNodeValue()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.P();
		}// GetNodeValue

		public string GetNodeLocalName()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.i();
		}// GetNodeLocalName

		public string GetParentNodeValue()
		{
			if (this.currentNode == null || this.currentNode.Ro() == null)
			{
				return "";
			}
			return this.currentNode.Ro().P();
		}// GetParentNodeValue

		public int GetNodeDepth()
		{
			if (this.currentNode == null)
			{
				return 0;
			}
			return this.currentNode.RR();
		}// GetNodeDepth

		public string GetNodeUri()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.z();
		}// GetNodeUri

		public string GetNodeText()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.Rx();
		}// GetNodeText

		public string GetCurrentXPath()
		{
			return this.currentXPath;
		}// GetCurrentXPath

		/// <summary>
		/// Resolves without changing the current node; null, "", "." and a missing tree give false.
		/// </summary>
		public bool HasPath(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
			{
				return false;
			}
			if (this.rootNode == null)
			{
				return false;
			}
			return this.ResolveXPath(xpath) != null;
		}// HasPath

		public DomNode2 GetCurrentNode()
		{
			return this.currentNode;
		}// GetCurrentNode

		/// <summary>
		/// An absolute path equal to the last one returns the cached node, even a cached null;
		/// relative paths are always resolved again because they depend on the current node. A
		/// leading '/' starts from the root, and so does any path when no node is current. For
		/// "/a/b", "a/b" is split on '/' and passed with fromTheRoot true to the root's L.
		/// </summary>
		public DomNode2 ResolveXPath(string xpath)
		{
			if (xpath.Equals(this.lastXPath) && this.lastXPath.StartsWith("/", StringComparison.Ordinal))
			{
				return this.lastXPathNode;
			}
			this.lastXPath = xpath;
			bool fromTheRoot = false;
			if (xpath.StartsWith("/", StringComparison.Ordinal))
			{
				fromTheRoot = true;
				xpath = StringUtil2.KQ(xpath, 1);
			}
			DomNode2 node = null;
			if (fromTheRoot || this.currentNode == null)
			{
				node = this.rootNode;
			}
			else
			{
				node = this.currentNode;
			}
			PathSplitter2 tokens = new PathSplitter2(xpath, "/");
			if (tokens.u() && node != null)
			{
				node = node.L(tokens, fromTheRoot);
			}
			this.lastXPathNode = node;
			return node;
		}// ResolveXPath

		/// <summary>
		/// Null, "" and "." are accepted silently; otherwise the path must select a node, else
		/// error 207, and a missing tree raises 210 from SelectXPath.
		/// </summary>
		public virtual void ValidateXPath(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
				return;
			if (!this.SelectXPath(xpath))
			{
				throw new ArchiveException(207, "Invalid XPath.");
			}
		}// ValidateXPath

		/// <summary>
		/// On success the node becomes current and its drm and drl lists back GetAttribute and the
		/// namespace getters. With resolveXPathOnSet, currentXPath takes node.QW() instead of the
		/// string given. On failure nothing changes and false is returned.
		/// </summary>
		public bool SelectXPath(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
			{
				return false;
			}
			if (this.rootNode == null)
			{
				throw new ArchiveException(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			DomNode2 node = this.ResolveXPath(xpath);
			if (node != null)
			{
				this.currentNode = node;
				this.attributes = this.currentNode.drm;
				this.namespaceList = this.currentNode.drl;
				if (this.resolveXPathOnSet)
				{
					xpath = node.QW();
				}
				this.currentXPath = xpath;
			}
			return node != null;
		}// SelectXPath

		/// <summary>
		/// tr.B() is always called first; the value is given to tr.u only when the path exists. Any
		/// exception is swallowed, and on success the selected node stays current.
		/// </summary>
		public void TryReadAttribute(string _xpath, string name, TextBuffer tr)
		{
			try
			{
				tr.B();
				if (this.HasPath(_xpath))
				{
					this.ValidateXPath(_xpath);
					tr.u(this.GetAttributeValue(name));
				}
			}
			catch (Exception)
			{
			}
		}// TryReadAttribute

		/// <summary>
		/// Same pattern as TryReadAttribute, passing the node's text.
		/// </summary>
		public void TryReadElementText(string _xpath, TextBuffer tr)
		{
			try
			{
				tr.B();
				if (this.HasPath(_xpath))
				{
					this.ValidateXPath(_xpath);
					tr.u(this.GetNodeText());
				}
			}
			catch (Exception)
			{
			}
		}// TryReadElementText

		/// <summary>
		/// Tests bit 1, the whitespace bit, of this instance's table.
		/// </summary>
		protected internal bool IsNameChar(char c)
		{
			return (this.charClasses[c] & 1) != 0;
		}

		/// <summary>
		/// Errors for reserved or invalid characters are raised only when this is false, that is
		/// with balance tracking on and allowReservedCharacters off.
		/// </summary>
		private bool IsLenient()
		{
			return !this.balanceTracking || this.allowReservedCharacters;
		}

		/// <summary>
		/// Reports already decoded text such as an entity replacement and marks both raw and text
		/// spans as consumed; an empty string changes nothing.
		/// </summary>
		private void EmitText(string text)
		{
			if (text.Length <= 0)
			{
				return;
			}
			this.OnText(text);
			if (this.buildDom && this.currentNode != null)
			{
				this.currentNode.vE(text);
			}
			this.rawStart = this.rawEnd;
			this.textStart = this.textEnd;
		}

		/// <summary>
		/// Reports the pending span textStart..textEnd. An empty span only moves textStart to
		/// position, except in state 8 without preserveWhitespace, where whitespace keeps
		/// collecting. Type 0 reports it as text, type 1 as whitespace, type 2 splits off trailing
		/// whitespace unless preserveWhitespace, and type 3 reports the part before trailing
		/// whitespace and leaves that whitespace pending.
		/// </summary>
		private void FlushText(int type)
		{
			if (this.textStart >= this.textEnd)
			{
				if (this.preserveWhitespace || this.state != 8)
				{
					this.textStart = this.position;
				}
				return;
			}
			string data;
			int st;
			switch (type)
			{
				case 0:
					data = this.GetValueText();
					this.OnText(data);
					if (this.buildDom && this.currentNode != null)
					{
						this.currentNode.vE(data);
					}
					break;
				case 1:
					this.OnWhitespace(this.GetValueText());
					break;
				case 2:
					// For "abc  \n" st stops after 'c', so "abc" goes to OnText and the three
					// whitespace characters to OnWhitespace.
					st = this.textEnd;
					if (!this.preserveWhitespace)
					{
						for (; st > this.textStart; st--)
						{
							if ((this.charClasses[this.buffer[st - 1]] & 1) == 0)
								break;
						}
					}
					if (st > this.textStart)
					{
						data = this.buffer.ToString(this.textStart, st - this.textStart);
						this.OnText(data);
						if (this.buildDom && this.currentNode != null)
						{
							this.currentNode.vE(data);
						}
					}
					if (st < this.textEnd)
						this.OnWhitespace(this.buffer.ToString(st, this.textEnd - st));
					break;
				case 3:
					// Used at each line feed: for "ab\ncd<" the line feed reports "ab" and keeps
					// "\n" pending, and the '<' later reports "\ncd".
					st = this.textEnd;
					for (; st > this.textStart; st--)
					{
						if ((this.charClasses[this.buffer[st - 1]] & 1) == 0)
							break;
					}
					if (st > this.textStart)
					{
						data = this.buffer.ToString(this.textStart, st - this.textStart);
						this.OnText(data);
						this.rawStart = this.rawEnd;
						if (this.buildDom && this.currentNode != null)
						{
							this.currentNode.vE(data);
						}
					}
					// Returning here keeps rawStart and the pending whitespace for the next flush.
					this.textStart = st;
					return;
			}
			this.rawStart = this.rawEnd;
			this.textStart = this.textEnd;
		}

		/// <summary>
		/// Decodes the five predefined XML entities and numeric references: "#x" takes the rest
		/// through fn, "#" alone parses decimal digits, and the result is cast to char. Unknown
		/// names and numbers that fail to parse leave result unchanged.
		/// </summary>
		private void DecodeEntity(StringBuilder entityText, int start, int end, CharBuilder result)
		{
			int length = end - start;
			if (length == 2 && entityText[start] == 'l' && entityText[start + 1] == 't')
			{
				result.hS('<');
				return;
			}
			if (length == 2 && entityText[start] == 'g' && entityText[start + 1] == 't')
			{
				result.hS('>');
				return;
			}
			if (length == 3 && entityText[start] == 'a' && entityText[start + 1] == 'm' && entityText[start + 2] == 'p')
			{
				result.hS('&');
				return;
			}
			if (length == 4 && entityText[start] == 'a' && entityText[start + 1] == 'p' && entityText[start + 2] == 'o' && entityText[start + 3] == 's')
			{
				result.hS('\'');
				return;
			}
			if (length == 4 && entityText[start] == 'q' && entityText[start + 1] == 'u' && entityText[start + 2] == 'o' && entityText[start + 3] == 't')
			{
				result.hS('\"');
				return;
			}
			if (length > 0 && entityText[start] == '#')
			{
				try
				{
					if (entityText[start + 1] == 'x')
					{
						result.hS((char)(StringUtil2.fn(entityText.ToString(start + 2, end - (start + 2)))));
					}
					else
					{
						result.hS((char)(int.Parse(entityText.ToString(start + 1, end - (start + 1)))));
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Decoding runs only when building a tree or when stringProcessing is 1. When result.H()
		/// is zero the entity is written back as '&amp;', its name and ';' if that ended it; in
		/// strict mode fL on the name decides whether error 204 is raised first. Unless entity
		/// events are disabled, OnEntity may then replace the text.
		/// </summary>
		private string ReadEntity(char cc)
		{
			CharBuilder result = new CharBuilder(16);
			if (this.buildDom || this.stringProcessing == 1)
			{
				this.DecodeEntity(this.buffer, this.entityStart, this.entityEnd, result);
			}
			if (result.H() == 0)
			{
				string entityName = this.GetBufferSlice(this.entityStart, this.entityEnd);
				if (!this.IsLenient() && StringUtil2.fL(entityName))
				{
					throw new ArchiveException(204, "Unescaped character " + this.buffer[this.entityStart - 1].ToString() + " in the XML");
				}
				result.hS('&');
				result.hS(entityName);
				if (cc == ';')
				{
					result.hS(cc);
				}
			}
			if (!this.entityEventDisabled)
			{
				string entity = this.GetBufferSlice(this.entityStart, this.entityEnd);
				this.OnEntity(entity, result);
			}
			return result.C();
		}// ReadEntity

		/// <summary>
		/// Takes the name from the mark set by state 1 and, under balance tracking, opens a
		/// namespace scope so xmlns attributes in this tag bind only inside it.
		/// </summary>
		private void BeginElementName()
		{
			this.elementName = this.nameTable.Atomize(this.buffer, this.markStart, this.markEnd);
			this.markStart = this.position;
			this.attributeName = "";
			if (this.balanceTracking)
			{
				this.namespaceManager.BeginScope();
				this.openElements.Add(this.elementName);
			}
		}// BeginElementName

		/// <summary>
		/// The value begins after the name, so markStart moves to position.
		/// </summary>
		private void EndAttributeName()
		{
			this.attributeName = this.nameTable.Atomize(this.buffer, this.markStart, this.markEnd);
			this.markStart = this.position;
		}// EndAttributeName

		/// <summary>
		/// Under balance tracking an xmlns or xmlns:p attribute becomes a binding with prefix "" or
		/// p and the raw value as URI, goes into namespaceManager, and is passed through K to
		/// attributes collected earlier in the same tag whose v() equals the prefix. Forwarded
		/// attributes go to OnXmlDeclAttribute; others are stored, keeping only the raw name when
		/// prefix lookup throws.
		/// </summary>
		private void EndAttribute()
		{
			if (this.balanceTracking && this.attributeName.StartsWith("xmlns", StringComparison.Ordinal))
			{
				string prefix = "";
				int index = this.attributeName.IndexOf(":", StringComparison.Ordinal);
				if (index > 0)
				{
					prefix = StringUtil2.KQ(this.attributeName, index + 1);
				}
				string nsURI = this.GetNameText();
				NamespaceBinding namespaceAttribute = new NamespaceBinding(nsURI, prefix);
				if (this.recordNamespaces)
				{
					this.namespaceList.Add(namespaceAttribute);
				}
				this.namespaceManager.Add(namespaceAttribute);
				for (int i = 0; i < this.attributes.Count; i++)
				{
					AttributeEntry2 attribute = (AttributeEntry2)this.attributes[i];
					if (attribute != null && prefix.Equals(attribute.v()))
					{
						attribute.K(nsURI);
					}
				}
				this.OnNamespaceDecl(prefix, nsURI);
			}
			else if (this.forwarding)
			{
				this.OnXmlDeclAttribute(this.attributeName, this.GetTextContent());
			}
			else
			{
				ElementName comp;
				try
				{
					comp = this.ParseAttributeName(this.attributeName);
				}
				catch (ArchiveException)
				{
					comp = new ElementName(this.attributeName);
				}
				this.AddAttribute(comp.LocalName, comp.NamespaceUri, comp.Prefix, this.GetTextContent());
			}
			this.attributeName = "";
			this.markStart = this.position;
			this.valueHasEntities = false;
		}// EndAttribute

		/// <summary>
		/// "&lt;a/&gt;" yields a start and end pair with initial true, so EndElement reuses
		/// elementName and gives the node no content span.
		/// </summary>
		private void HandleEmptyElement()
		{
			this.StartElement(true);
			this.EndElement(true);
		}// HandleEmptyElement

		/// <summary>
		/// Without balance tracking or a tree only the name is reported, stripped of its prefix
		/// unless useRawNames. With a tree, a new DomNode2 gets the current node, name, attribute
		/// and namespace lists, the '&lt;' offset and the position after '&gt;'; a node whose Ro()
		/// is null becomes rootNode, otherwise it is passed to Ro().B.
		/// </summary>
		private void StartElement(bool initial)
		{
			if (this.elementName.Length == 6 && StringUtil2.Kh("SCRIPT", this.elementName))
			{
				this.inScript = true;
			}
			if (this.buildDom || this.balanceTracking)
			{
				ElementName comp;
				if (this.balanceTracking)
				{
					comp = this.GetElementName(this.elementName, true);
				}
				else
				{
					comp = new ElementName(this.useRawNames ? this.elementName : this.StripPrefix(this.elementName));
				}
				this.OnStartElementBegin(comp.NamespaceUri, comp.LocalName, this.elementName, initial);
				if (this.buildDom)
				{
					this.currentNode = new DomNode2(this.currentNode, comp, this.attributes, this.namespaceList, this.elementOffset, this.position);
					if (this.currentNode.Ro() == null)
					{
						this.rootNode = this.currentNode;
					}
					else
					{
						this.currentNode.Ro().B(this.currentNode);
					}

					// A cached path that matched nothing might match once this element exists, so
					// the cache is cleared.
					if (this.lastXPathNode == null && this.lastXPath != null && this.lastXPath.Length > 0)
					{
						this.lastXPath = "";
					}
				}
			}
			else
			{
				this.OnStartElementBegin("", this.useRawNames ? this.elementName : this.StripPrefix(this.elementName), this.elementName, initial);
			}
			this.rawStart = this.rawEnd;
		}// StartElement

		/// <summary>
		/// Pending text is reported first so it reaches the node being closed. The name comes from
		/// elementName for empty tags and from the mark for end tags. The current node moves to
		/// Ro() only when that is not null, so after the root closes the root stays current. Under
		/// balance tracking a name that does not match openElements raises 201, and bindings of the
		/// closing scope are reported through OnNamespaceEnd.
		/// </summary>
		private void EndElement(bool initial)
		{
			this.FlushText(0);
			string schema = initial ? this.elementName : this.nameTable.Atomize(this.buffer, this.markStart, this.markEnd);
			if (this.inScript && StringUtil2.Kh(schema, "SCRIPT"))
			{
				this.inScript = false;
			}
			if (this.buildDom || this.balanceTracking)
			{
				ElementName comp;
				if (this.balanceTracking)
				{
					comp = this.GetElementName(schema, false);
				}
				else
				{
					comp = new ElementName(this.useRawNames ? schema : this.StripPrefix(schema));
				}
				DomNode2 node = null;
				if (this.buildDom && this.currentNode != null)
				{
					this.currentNode.u = this.position;
					if (initial)
					{
						this.currentNode.T = this.currentNode.f;
					}
					else
					{
						this.currentNode.T = this.elementOffset;
					}
					// With preserveWhitespace, a node without text whose content is only
					// whitespace has that whitespace passed to vp, so it is not lost.
					if (this.preserveWhitespace && this.currentNode.Rx().Length == 0 && this.currentNode.T > this.currentNode.f)
					{
						bool whitespaceOnly = true;
						for (int i = this.currentNode.f; whitespaceOnly && i < this.currentNode.T; i++)
							if ((this.charClasses[this.buffer[i]] & 1) == 0)
								whitespaceOnly = false;
						string whitespaces = this.GetSubstring(this.currentNode.f, this.currentNode.T);
						if (whitespaceOnly)
							this.currentNode.vp(whitespaces);
					}
				}
				node = this.currentNode == null ? null : this.currentNode.Ro();
				this.OnStartElementEnd(comp.NamespaceUri, comp.LocalName, schema, initial);
				if (this.buildDom && node != null)
				{
					this.currentNode = node;
				}
				if (this.balanceTracking)
				{
					if (this.openElements.D() || !schema.Equals(StackUtil.i(this.openElements)))
					{
						throw new ArchiveException(201, "Unbalanced element tag: " + schema);
					}
					this.openElements.RemoveAt(this.openElements.Count - 1);
					IList<NamespaceBinding> dif = this.namespaceManager.Current();
					if (dif != null)
					{
						NamespaceBinding n = null;
						for (int i = 0; i < dif.Count; i++)
						{
							n = dif[i];
							this.OnNamespaceEnd(n.W());
						}
					}
					this.namespaceManager.EndScope();
				}
			}
			else
			{
				this.OnStartElementEnd("", this.useRawNames ? schema : this.StripPrefix(schema), schema, initial);
			}
			this.markStart = this.position;
			this.rawStart = this.rawEnd;
		}// EndElement

		/// <summary>
		/// The mark spans the text between "&lt;!--" and "--&gt;".
		/// </summary>
		private void HandleComment()
		{
			this.FlushText(0);
			this.OnComment(this.GetNameText());
			this.rawStart = this.rawEnd;
		}// HandleComment

		/// <summary>
		/// Handles "&lt;?...?&gt;": the text up to the first space is the target and the rest is
		/// parsed with attributeRegex, an encoding attribute replacing detectedEncoding. Without
		/// forwarding the attributes sit in attributes only while OnXmlDecl runs, so an override
		/// can read them through GetAttribute; they are cleared afterwards.
		/// </summary>
		private void HandleXmlDecl()
		{
			this.FlushText(0);
			string name;
			if (this.markStart < this.markEnd)
			{
				name = this.GetBufferSlice(this.markStart, this.markEnd);
			}
			else
			{
				name = "";
			}
			int i = name.IndexOf(" ", StringComparison.Ordinal);
			if (i > -1)
			{
				string atts = StringUtil2.KQ(name, i + 1);
				AttributeScanner sp = attributeRegex.C(atts);
				if (sp.L())
				{
					// The loop runs while sp.v() is true after sp.L() succeeded.
					do 	{
						string attribName = sp.u(1);
						string attribValue = sp.u(3);
						if (StringUtil2.Kh(attribName, "encoding"))
						{
							this.detectedEncoding = attribValue;
						}
						if (this.forwarding)
						{
							this.OnXmlDeclAttribute(attribName, attribValue);
						}
						else
						{
							this.attributes.Add(new AttributeEntry2(attribName, "", "", attribValue));
						}
					}while (sp.v());
				}
			}
			this.OnXmlDecl(name);
			if (!this.forwarding)
			{
				this.attributes.Clear();
			}
			this.rawStart = this.rawEnd;
			this.markStart = this.position;
		}// HandleXmlDecl

		/// <summary>
		/// The mark starts right after "&lt;!", so "&lt;!DOCTYPE html&gt;" reports "DOCTYPE html".
		/// </summary>
		private void HandleDoctype()
		{
			this.FlushText(0);
			this.OnDoctype(this.GetNameText());
			this.rawStart = this.rawEnd;
		}// HandleDoctype

		/// <summary>
		/// For "&lt;![CDATA[x]]&gt;" name is "CDATA" and data is "x". The tree gets the data only
		/// when the untrimmed name is exactly CDATA. Scan returns to state 0, not 8, so following
		/// whitespace counts as text.
		/// </summary>
		private void HandleCData()
		{
			string name = this.GetNameText();
			string data = "";
			if (this.textEnd > this.textStart)
			{
				data = this.GetValueText();
			}
			this.OnCData(name.Trim(), data);
			if (this.buildDom && name.Equals("CDATA") && this.currentNode != null)
			{
				this.currentNode.vE(data);
			}
			this.rawStart = this.rawEnd;
			this.textStart = this.position;
			this.markStart = this.position;
		}// HandleCData

		/// <summary>
		/// A start tag parses and pushes its name. An end tag pops the top entry only when its full
		/// name matches; otherwise the name is parsed again and the stack is left unchanged, and an
		/// empty stack raises 201.
		/// </summary>
		private ElementName GetElementName(string schema, bool initial)
		{
			ElementName comp = null;
			if (initial)
			{
				comp = this.ParseElementName(schema);
				this.elementNameStack.Push(comp);
			}
			else
			{
				try
				{
					comp = this.elementNameStack.Peek();
				}
				catch (Exception)
				{
					throw new ArchiveException(201, "Unbalanced element tag: " + schema);
				}
				if (comp.FullName.Equals(schema))
				{
					this.elementNameStack.Pop();
				}
				else
				{
					comp = this.ParseElementName(schema);
				}
			}
			return comp;
		}// GetElementName

		/// <summary>
		/// Splits at the first colon only when it is not the first character, so ":a" keeps an
		/// empty prefix. The prefix, even an empty one, is looked up in namespaceManager.
		/// </summary>
		private ElementName ParseElementName(string schema)
		{
			string theName = schema;
			int i = theName.IndexOf(':');
			string local, prefix;
			if (i > 0)
			{
				local = StringUtil2.KQ(theName, i + 1);
				prefix = StringUtil2.pj(theName, 0, i);
			}
			else
			{
				local = theName;
				prefix = "";
			}
			string nsURI = this.LookupElementNamespace(prefix);
			return new ElementName(prefix, local, nsURI, schema);
		}// ParseElementName

		/// <summary>
		/// An unknown prefix raises 202, or with bit 2 of prefixOptions reports 202 through OnError
		/// and gives an empty URI.
		/// </summary>
		private string LookupElementNamespace(string prefix)
		{
			NamespaceBinding n = this.namespaceManager.FindByName(prefix);
			if (n == null)
			{
				string errMsg = "Unknown element prefix (can't find namespace).";
				if (!this.IsIgnoringBadElementPrefixes())
				{
					throw new ArchiveException(202, errMsg);
				}
				this.OnError(202, errMsg);
				return "";
			}
			return n.W();
		}

		/// <summary>
		/// An unprefixed attribute has no namespace, so no lookup is made; an unknown prefix raises
		/// 203 unless bit 1 of prefixOptions is set.
		/// </summary>
		private string LookupAttributeNamespace(string prefix)
		{
			if (prefix == null || prefix.Length == 0)
			{
				return "";
			}
			NamespaceBinding nsA = this.namespaceManager.FindByName(prefix);
			if (nsA == null)
			{
				string errMsg = "Unknown attribute prefix (can't find namespace).";
				if (!this.IsIgnoringBadAttributePrefixes())
				{
					throw new ArchiveException(203, errMsg);
				}
				this.OnError(203, errMsg);
				return "";
			}
			return nsA.W();
		}

		/// <summary>
		/// A colon at index 0 is kept, matching ParseElementName.
		/// </summary>
		private string StripPrefix(string elemName)
		{
			int i = elemName.IndexOf(':');
			if (i > 0)
			{
				return StringUtil2.KQ(elemName, i + 1);
			}
			return elemName;
		}

		/// <summary>
		/// Drops consumed characters from the front of buffer and shifts every index by the same
		/// amount, clamping those that fall before it to 0. In state 0 with pending text starting
		/// before rawStart, only the part before textStart is dropped so the text survives.
		/// Example: rawStart 120, buffer length 130, state 8: 120 characters are removed,
		/// bufferOffset grows by 120 and position goes from 130 to 10.
		/// </summary>
		private void CompactBuffer()
		{
			if (this.state == 0 && this.textStart < this.rawStart)
			{
				this.buffer.Remove(0, this.textStart);
				this.rawStart = this.textStart;
				this.bufferOffset += this.textStart;
			}
			else if (this.rawStart > 0)
			{
				int pos = (this.rawStart < this.buffer.Length) ?
					this.rawStart : this.buffer.Length;
				this.buffer.Remove(0, pos);
				this.bufferOffset += pos;
			}
			if (this.rawStart > 0)
			{
				this.markStart = (this.markStart < this.rawStart) ? 0 :
					(this.markStart - this.rawStart);
				this.markEnd = (this.markEnd < this.rawStart) ? 0 :
					(this.markEnd - this.rawStart);
				this.textStart = (this.textStart < this.rawStart) ? 0 :
					(this.textStart - this.rawStart);
				this.textEnd = (this.textEnd < this.rawStart) ? 0 :
					(this.textEnd - this.rawStart);
				this.rawEnd = (this.rawEnd < this.rawStart) ? 0 :
					(this.rawEnd - this.rawStart);
				this.position = (this.position < this.rawStart) ? 0 :
					(this.position - this.rawStart);
				this.elementOffset = (this.elementOffset < this.rawStart) ? 0 :
					(this.elementOffset - this.rawStart);
				this.entityStart = (this.entityStart < this.rawStart) ? 0 :
					(this.entityStart - this.rawStart);
				this.entityEnd = (this.entityEnd < this.rawStart) ? 0 :
					(this.entityEnd - this.rawStart);
				// The content start of an unclosed current node is shifted too, so the whitespace
				// check in EndElement still reads the right span.
				if (this.preserveWhitespace && this.buildDom && this.currentNode != null
					&& this.currentNode.T == 0 && this.currentNode.f >= this.rawStart)
				{
					this.currentNode.f -= this.rawStart;
				}
				this.rawStart = 0;
			}
		}// CompactBuffer

		/// <summary>
		/// Returns prefix, local name, URI and full name; "a:b" gives prefix a and local b.
		/// </summary>
		private ElementName ParseAttributeName(string xpath)
		{
			string local = xpath;
			string thename = "";
			string prefix = "";
			int index = xpath.IndexOf(':');
			if (index > 0)
			{
				prefix = StringUtil2.pj(xpath, 0, index);
				if (prefix.Equals("xml"))
				{
					thename = "http://www.w3.org/XML/1998/namespace";
				}
				local = StringUtil2.KQ(xpath, index + 1);
			}
			// The "xml" prefix keeps its fixed namespace; any other prefix is looked up.
			if (thename.Length == 0)
			{
				thename = this.LookupAttributeNamespace(prefix);
			}
			return new ElementName(prefix, local, thename, xpath);
		}// ParseAttributeName

		/// <summary>
		/// Scans the newly appended characters, then calls km when checkPendingException is set.
		/// </summary>
		private void Feed(int upTo)
		{
			this.Scan(upTo);
			if (this.checkPendingException)
			{
				this.km();
			}
		}

		/// <summary>
		/// Every branch reads only fields and the buffer, so a chunk may end anywhere and the next
		/// call resumes in the same state.
		/// </summary>
		private void Scan(int upTo)
		{
			while (this.position != upTo)
			{
				char ch = this.buffer[this.position++];
				bool reprocess = true;
				// reprocess hands the same character to the next state without advancing position,
				// as in 8 to 0 and 2 to 1.
				while (reprocess)
				{
					reprocess = false;
					switch (this.state)
					{
						// Skipping whitespace after markup. Before '<', or any time whitespace is
						// not preserved, the run is reported as whitespace; otherwise it stays
						// pending and becomes part of the following text.
						case 8:
							if ((this.charClasses[ch] & 1) != 0)
							{
								break;
							}
							if (ch == '<' || !this.preserveWhitespace)
							{
								this.rawEnd = this.position - 1;
								this.textEnd = this.position - 1;
								this.markStart = this.position - 1;
								this.FlushText(1);
							}
							this.state = 0;
							reprocess = true;
							break;
						// Character data: '&' starts an entity unless entities are text, and '<'
						// ends the text and starts markup.
						case 0:
							if (ch == '&' && !this.treatEntityAsText)
							{
								this.textEnd = this.position - 1;
								this.entityStart = this.position;
								this.state = 14;
							}
							else if (ch == '<')
							{
								// Pending text is reported with trailing whitespace split off, and
								// each tag starts a fresh attribute list.
								this.rawEnd = this.position - 1;
								this.textEnd = this.position - 1;
								this.markStart = this.position;
								this.FlushText(2);
								this.state = 2;
								this.markupFound = true;
								if (!this.forwarding)
								{
									this.attributes = new ObjectList();
								}
							}
							else if (ch == '\n' && this.normalizeLineEnds)
							{
								// At each line feed the text so far is reported without its
								// trailing whitespace, which stays pending.
								this.rawEnd = this.position;
								this.textEnd = this.position;
								this.FlushText(3);
							}
							break;
						// Entity in character data, ended by the first character that is neither a
						// name part nor '#'. The text before '&' is reported first and then the
						// replacement. When the terminator is not ';', position and textStart step
						// back so it is scanned again as text: in "&amp x" the space is kept.
						case 14:
							if ((this.charClasses[ch] & 4) == 0 && ch != '#')
							{
								this.rawEnd = this.position;
								this.entityEnd = this.position - 1;
								this.FlushText(0);
								string entity = this.ReadEntity(ch);
								this.textEnd = this.position;
								this.EmitText(entity);
								this.state = 0;
								if (ch != ';')
								{
									this.textStart--;
									this.position--;
								}
							}
							break;
						// Entity in an unquoted value: the raw value before '&' and the
						// replacement go to valueBuilder, and scanning returns to state 7.
						case 15:
							if ((this.charClasses[ch] & 4) == 0 && ch != '#')
							{
								this.rawEnd = this.position;
								this.entityEnd = this.position - 1;
								string entity = this.ReadEntity(ch);
								if (this.markEnd > this.markStart)
								{
									this.valueBuilder.hS(this.GetBufferSlice(this.markStart, this.markEnd));
								}
								this.valueBuilder.hS(entity);
								this.state = 7;
								if (ch != ';')
								{
									this.position--;
								}
								else
								{
									this.markStart = this.position;
								}
							}
							break;
						// Entity in a single- (16) or double-quoted (17) value, returning to 11 or
						// 12; after ';' the mark restarts behind it.
						case 16:
						case 17:
							if ((this.charClasses[ch] & 4) == 0 && ch != '#')
							{
								this.rawEnd = this.position;
								this.entityEnd = this.position - 1;
								string entity = this.ReadEntity(ch);
								this.valueBuilder.hS(this.GetBufferSlice(this.markStart, this.markEnd));
								this.valueBuilder.hS(entity);
								this.markEnd = this.entityEnd;
								this.markStart = this.entityEnd;
								this.state = this.state == 16 ? 11 : 12;
								if (ch != ';')
								{
									this.position--;
								}
								else
								{
									this.markStart = this.position;
								}
							}
							break;
						// Processing instruction or XML declaration, ended by '>' right after '?'.
						case 21:
							if (ch == '>' && this.buffer[this.position - 2] == '?')
							{
								this.rawEnd = this.position;
								this.markEnd = this.position - 2;
								this.HandleXmlDecl();
								this.state = 8;
							}
							break;
						// After "<!-": a second '-' starts the comment body, anything else is read
						// as a declaration.
						case 19:
							if (ch == '-')
							{
								this.markStart = this.position;
								this.state = 20;
							}
							else
							{
								this.state = 23;
							}
							break;
						// States 20, 30 and 31 track zero, one and two dashes in a comment body.
						case 20:
							if (ch == '-')
							{
								this.state = 30;
							}
							break;
						case 30:
							if (ch == '-')
							{
								this.state = 31;
							}
							else
							{
								this.state = 20;
							}
							break;
						// In strict comments, "--" must be followed by '>'; with HTML comments,
						// whitespace after "--" reports the comment so far and another '-' goes to
						// state 19.
						case 31:
							if (this.htmlComments)
							{
								if (ch == '-')
								{
									this.state = 19;
									break;
								}
								if (char.IsWhiteSpace(ch))
								{
									if (this.buffer[this.position - 3] == '-' && this.buffer[this.position - 2] == '-')
									{
										this.rawEnd = this.position;
										this.markEnd = this.position - 3;
										this.HandleComment();
									}
									break;
								}
							}
							if (ch != '>')
							{
								throw new ArchiveException(204, "Invalid XML: extra characters in comment declaration.");
							}
							this.rawEnd = this.position;
							this.markEnd = this.position - 3;
							this.HandleComment();
							this.textStart = this.position;
							this.state = 8;
							break;
						// After "<![": the text up to '[' is the section name, and "]>" closes a
						// section with no data.
						case 25:
							if (ch == '[')
							{
								this.state = 24;
								this.textStart = this.position;
								this.markEnd = this.position - 1;
							}
							else if (ch == '>' && this.buffer[this.position - 2] == ']')
							{
								this.rawEnd = this.position;
								this.markEnd = this.position - 2;
								this.HandleCData();
								this.state = 0;
							}
							break;
						// Section body, ended by "]]>"; textEnd stops before the brackets.
						case 24:
							if (ch == '>' && this.buffer[this.position - 2] == ']' && this.buffer[this.position - 3] == ']')
							{
								this.rawEnd = this.position;
								this.textEnd = this.position - 3;
								this.HandleCData();
								this.state = 0;
							}
							break;
						// After "<!": "-" may begin a comment, "<!>" is skipped, '[' begins a
						// section and anything else is a declaration.
						case 22:
							if (ch == '-')
							{
								this.state = 19;
							}
							else if (ch == '>')
							{
								this.textStart = this.position;
								this.state = 8;
							}
							else if (ch == '[')
							{
								this.markStart = this.position;
								this.state = 25;
							}
							else
							{
								this.state = 23;
							}
							break;
						// Declaration body, ended by '>' outside brackets (28) and quotes (26,
						// 27).
						case 23:
							if (ch == '>')
							{
								this.rawEnd = this.position;
								this.markEnd = this.position - 1;
								this.HandleDoctype();
								this.state = 8;
							}
							else if (ch == '[')
							{
								this.state = 28;
							}
							else if (ch == '"')
							{
								this.state = 27;
							}
							else if (ch == '\'')
							{
								this.state = 26;
							}
							break;
						case 28:
							if (ch == ']')
							{
								this.state = 23;
							}
							break;
						case 26:
							if (ch == '\'')
							{
								this.state = 23;
							}
							break;
						case 27:
							if (ch == '"')
							{
								this.state = 23;
							}
							break;
						// Just after '<'. A character that cannot start a name and is not '/', '?'
						// or '!' makes the '<' text: textStart points at it and the character is
						// scanned again in state 0. In strict mode with validateLessThanSign this
						// raises 204 instead.
						case 2:
							this.elementOffset = this.position - 2;
							if ((this.charClasses[ch] & 2) == 0 && ch != '/' && ch != '?' && ch != '!')
							{
								this.textStart = this.position - 2;
								this.state = 0;
								this.position--;
								if (!this.IsLenient() && this.validateLessThanSign && this.buffer[this.position - 1] == '<')
								{
									throw new ArchiveException(204, "Unescaped character < in the XML");
								}
								break;
							}
							this.state = 1;
							reprocess = true;
							break;
						// Reading a tag name; the first other character decides whether this is a
						// declaration, instruction, end tag, script text or start tag.
						case 1:
							if ((this.charClasses[ch] & 4) != 0)
							{
								break;
							}
							this.rawEnd = this.position;
							if (ch == '!')
							{
								this.markStart = this.position;
								this.FlushText(0);
								this.state = 22;
								break;
							}
							if (ch == '?')
							{
								this.markStart = this.position;
								this.FlushText(0);
								this.state = 21;
								break;
							}
							// '/' directly after '<' starts an end tag whose name begins after it.
							if (ch == '/' && this.buffer[this.position - 2] == '<')
							{
								this.state = 13;
								this.markStart = this.position;
								break;
							}
							// Inside script, the '<' and name are given back as text.
							if (this.inScript)
							{
								this.textStart--;
								this.state = 0;
								this.position--;
								break;
							}
							this.markEnd = this.position - 1;
							this.BeginElementName();
							// "<a>" starts an element at once; for "<a/>" the '/' goes to state 3
							// first.
							if (ch == '>')
							{
								this.textStart = this.position;
								if (this.buffer[this.position - 2] == '/')
								{
									this.HandleEmptyElement();
								}
								else
								{
									this.StartElement(false);
								}
								this.state = 8;
								break;
							}
							this.state = 3;
							break;
						// Between attributes, where '/' counts as a separator. For "<a/>" the '/'
						// is skipped and '>' with '/' before it gives an empty element. In strict
						// mode an attribute name must start with a name-start character.
						case 3:
							if ((this.charClasses[ch] & 1) != 0 || ch == '/')
							{
								this.textStart = this.position;
								break;
							}
							if (ch == '>')
							{
								this.rawEnd = this.position;
								this.textStart = this.position;
								if (this.buffer[this.position - 2] == '/')
								{
									this.HandleEmptyElement();
								}
								else
								{
									this.StartElement(false);
								}
								this.state = 8;
								break;
							}
							if (!this.IsLenient() && (this.charClasses[ch] & 2) == 0)
							{
								throw new ArchiveException(204, "Invalid character " + ch.ToString() + " used as the Attribute Name");
							}
							this.markStart = this.position - 1;
							this.state = 4;
							break;
						// Attribute name, ended by whitespace, '=', '/' or '>'. The last two store
						// the attribute with an empty value.
						case 4:
							{
								bool whitespace = (this.charClasses[ch] & 1) != 0;
								bool closing = ch == '>';
								bool equals = ch == '=';
								bool slash = ch == '/';
								if (whitespace || closing || equals || slash)
								{
									this.markEnd = this.position - 1;
									this.EndAttributeName();
									if (whitespace)
									{
										this.state = 5;
										this.markStart = this.position;
										break;
									}
									if (equals)
									{
										this.state = 6;
										break;
									}
									this.markEnd = this.position - 1;
									this.EndAttribute();
									if (closing)
									{
										this.textStart = this.position;
										if (this.buffer[this.position - 2] == '/')
										{
											this.HandleEmptyElement();
										}
										else
										{
											this.StartElement(false);
										}
										this.state = 8;
										break;
									}
									this.state = 3;
									break;
								}
								if (!this.IsLenient() && (this.charClasses[ch] & 4) == 0)
								{
									throw new ArchiveException(204, "Invalid character " + ch.ToString() + " used as the Attribute Name");
								}
								break;
							}
						// After a name and whitespace. '=' moves to the value; any other character
						// stores the previous attribute with an empty value, and a character that
						// is neither '>' nor '/' starts the next name.
						case 5:
							if ((this.charClasses[ch] & 1) != 0)
							{
								break;
							}
							this.markStart = this.position - 1;
							if (ch == '=')
							{
								this.state = 6;
								break;
							}
							if (ch == '>')
							{
								this.rawEnd = this.position;
								this.markEnd = this.position - 1;
								this.EndAttribute();
								if (this.buffer[this.position - 2] == '/')
								{
									this.HandleEmptyElement();
								}
								else
								{
									this.StartElement(false);
								}
								this.state = 8;
								break;
							}
							if (ch == '/')
							{
								this.markEnd = this.position - 1;
								this.EndAttribute();
								this.state = 3;
								break;
							}
							this.markEnd = this.position - 1;
							this.EndAttribute();
							this.markStart = this.position - 1;
							this.state = 4;
							break;
						// After '=': a quote starts a quoted value, '&' an entity and any other
						// character an unquoted value. '>' here raises 204 under balance tracking.
						case 6:
							if ((this.charClasses[ch] & 1) != 0)
							{
								break;
							}
							switch (ch)
							{
								case '>':
									if (this.balanceTracking)
									{
										throw new ArchiveException(204, "Invalid XML markup.");
									}
									this.rawEnd = this.position;
									this.markEnd = this.position - 1;
									this.EndAttribute();
									if (this.buffer[this.position - 2] == '/')
									{
										this.HandleEmptyElement();
									}
									else
									{
										this.StartElement(false);
									}
									this.state = 8;
									break;
								case '\'':
									this.state = 11;
									this.markStart = this.position;
									break;
								case '"':
									this.state = 12;
									this.markStart = this.position;
									break;
								case '&':
									this.state = 15;
									this.entityStart = this.position;
									this.valueHasEntities = true;
									this.valueBuilder.i(0);
									break;
								default:
									this.markStart = this.position - 1;
									this.state = 7;
									break;
							}
							break;
						// Unquoted value, ended by whitespace or '>'. For a=1/> the slash is cut
						// off, the value is "1" and the element is empty.
						case 7:
							{
								bool closing = ch == '>';
								if (ch == '&')
								{
									if (!this.valueHasEntities)
									{
										this.valueHasEntities = true;
										this.valueBuilder.i(0);
									}
									this.markEnd = this.position - 1;
									this.state = 15;
									this.entityStart = this.position;
									break;
								}
								if ((this.charClasses[ch] & 1) != 0 || closing)
								{
									this.markEnd = this.position - 1;
									bool selfClosing = this.buffer[this.position - 2] == '/';
									if (closing && selfClosing)
									{
										this.markEnd = this.position - 2;
									}
									this.rawEnd = this.position;
									this.EndAttribute();
									if (closing)
									{
										this.textStart = this.position;
										if (selfClosing)
										{
											this.HandleEmptyElement();
										}
										else
										{
											this.StartElement(false);
										}
										this.state = 8;
										break;
									}
									this.state = 3;
								}
								break;
							}
						// Quoted value, ended only by the same quote, so whitespace and '>' inside
						// are kept; '&' starts an entity unless entities are text.
						case 11:
						case 12:
							{
								char quote = this.state == 11 ? '\'' : '"';
								if (ch == '&' && !this.treatEntityAsText)
								{
									if (!this.valueHasEntities)
									{
										this.valueHasEntities = true;
										this.valueBuilder.i(0);
									}
									this.markEnd = this.position - 1;
									this.entityStart = this.position;
									this.state = this.state == 11 ? 16 : 17;
								}
								else if (ch == quote)
								{
									this.markEnd = this.position - 1;
									this.EndAttribute();
									this.state = 3;
								}
								break;
							}
						// End tag name. "</" followed by a character that cannot start a name is
						// given back as text. The inner loop may exit when input runs out; the
						// next call resumes here with the previous character being a name part, so
						// the first test does not fire again.
						case 13:
							if (this.buffer[this.position - 2] == '/' && (this.charClasses[ch] & 2) == 0)
							{
								this.textStart--;
								this.state = 0;
								this.position--;
								break;
							}
							while ((this.charClasses[ch] & 4) != 0)
							{
								if (this.position == upTo)
								{
									return;
								}
								ch = this.buffer[this.position++];
							}
							this.state = 29;
							this.markEnd = this.position - 1;
							reprocess = true;
							break;
						// After an end tag name, whitespace is skipped and the next character
						// closes the element; anything but '>' moves to state 18.
						case 29:
							if ((this.charClasses[ch] & 1) == 0)
							{
								this.rawEnd = this.position;
								this.EndElement(false);
								this.state = ch != '>' ? 18 : 8;
							}
							break;
						// Trailing characters in an end tag: an error under balance tracking,
						// otherwise skipped up to '>', after which scanning resumes in state 0.
						case 18:
							if (this.balanceTracking)
							{
								throw new ArchiveException(204, "Invalid XML markup.");
							}
							if (ch == '>')
							{
								this.state = 0;
							}
							break;
						default:
							break;
					}
				}
			}// while
		}// Scan

		/// <summary>
		/// Copy-on-write: the first change gives this instance its own table, so the shared one and
		/// other instances are unaffected.
		/// </summary>
		private void EnsureOwnCharClasses()
		{
			if (this.charClasses == CharClassTable)
			{
				this.charClasses = new byte[CharClassTable.Length];
				ArrayUtil.F(CharClassTable, 0, this.charClasses, 0, CharClassTable.Length);
			}
		}

		public virtual void OnText(string data)
		{
			if (this.handler != null)
			{
				this.handler.WriteText(data);
			}
		}// OnText

		public virtual void OnNamespaceDecl(string prefix, string uri)
		{
			if (this.handler != null)
			{
				this.handler.OnXmlDeclaration(prefix, uri);
			}
		}// OnNamespaceDecl

		public virtual void OnNamespaceEnd(string prefix)
		{
			if (this.handler != null)
			{
				this.handler.OnDocumentEnd(prefix);
			}
		}// OnNamespaceEnd

		public virtual void OnWhitespace(string data)
		{
			if (this.handler != null)
			{
				this.handler.WriteRaw(data);
			}
		}// OnWhitespace

		/// <summary>
		/// The handler receives the current replacement in a one-element array and may overwrite
		/// element 0, which then replaces the builder's contents.
		/// </summary>
		public virtual void OnEntity(string entity, CharBuilder sb)
		{
			if (this.handler != null)
			{
				string[] replacementText = new string[1]{sb.C()};
				this.handler.ResolveEntity(entity, replacementText);
				sb.i(0);
				sb.hS(replacementText[0]);
			}
		}// OnEntity

		public virtual void OnStartElementBegin(string tagName, string fullName, string xpathName, bool emptyElemTag)
		{
			if (this.handler != null)
			{
				this.handler.WriteStartElement(tagName, fullName, xpathName, emptyElemTag);
			}
		}// OnStartElementBegin

		public virtual void OnStartElementEnd(string tagName, string fullName, string xpathName, bool emptyElemTag)
		{
			if (this.handler != null)
			{
				this.handler.WriteEndElement(tagName, fullName, xpathName, emptyElemTag);
			}
		}// OnStartElementEnd

		public virtual void OnXmlDeclAttribute(string name, string value)
		{
		}// OnXmlDeclAttribute

		public virtual void OnXmlDecl(string name)
		{
			if (this.handler != null)
			{
				this.handler.WriteProcessingInstruction(name);
			}
		}// OnXmlDecl

		public virtual void OnComment(string name)
		{
			if (this.handler != null)
			{
				this.handler.WriteComment(name);
			}
		}// OnComment

		public virtual void OnCData(string targetData, string data)
		{
			if (this.handler != null)
			{
				this.handler.WriteEvdeFen(targetData, data);
			}
		}// OnCData

		public virtual void OnDoctype(string data)
		{
			if (this.handler != null)
			{
				this.handler.WriteDeclaration(data);
			}
		}// OnDoctype

		public override void OnError(int code, string desc)
		{
			if (this.handler != null)
			{
				this.handler.ReportError(code, desc);
			}
		}// OnError
	}// XmlTextParser
}
