/*
 * Parses XML and HTML-like markup one character at a time and reports text, entities, tags,
 * comments, declarations and marked sections to an optional handler. AppendText passes each
 * character to ProcessChar, which updates capture buffers and counters and then runs ProcessState,
 * a switch on the numbered state. Names and values gather in token, text in content and entity
 * names in entityBuffer. A stack of per-element namespace scopes is pushed when a tag name ends
 * and popped when the element closes, and resolved names are cached in prefixCache. With BuildDOM
 * on, a DomNode tree is built as well and can be queried by paths.
 */
using System;
using System.Collections;

namespace SapHana.Metadata {
	internal sealed class XmlParser : ParserBase {
		/// <summary>
		/// These are passed to StartElement and EndElement so that callbacks and DOM offsets can
		/// tell "&lt;a/&gt;" from a regular tag.
		/// </summary>
		private const bool SelfClosing = true;
		private const bool NotSelfClosing = false;

		/// <summary>
		/// Splits the pseudo-attributes of a declaration. Group 1 is the name, group 2 the optional
		/// opening quote and group 3 the value without quotes, and the backreference \2 consumes
		/// the matching closing quote. An unquoted value stops at the first non-word character.
		/// </summary>
		private static RegexPattern attributePattern = new RegexPattern("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

		/// <summary>
		/// Current state number of the character machine, which ProcessState switches on; the
		/// entity states 14 to 17 always hand control back to a fixed text or attribute-value
		/// state.
		/// </summary>
		private int state;
		/// <summary>
		/// lastChar and previousChar hold the two characters before the current one, which is how
		/// endings such as "/&gt;", "?&gt;", "--" and "]]&gt;" are recognised without lookahead.
		/// </summary>
		private char lastChar;
		private char previousChar;
		/// <summary>
		/// content gathers character data between tags and the body of marked sections; token
		/// gathers tag names, attribute names and values, and comment and declaration text.
		/// </summary>
		private TextBuilder content;
		private TextBuilder entityBuffer;
		private TextBuilder token;
		private TextBuilder entityValue;
		private TextBuilder secondaryCapture;
		/// <summary>
		/// When set, every raw input character is copied here before parsing, so GetCapturedText
		/// can return slices by character position.
		/// </summary>
		protected internal TextBuilder captureBuffer;
		private string elementName;
		private string attributeName;
		private bool processNamespaces;
		private bool buildDom;
		private bool htmlComments;
		protected internal ValueList openElements;
		protected internal ValueList namespaceScopes;
		protected internal ValueList namespaceDecls;
		protected internal ValueList attributes;
		protected internal DomNode currentDom;
		protected internal DomNode selectedNode;
		private NamespaceEntry defaultNamespace;
		private bool inScript;
		private bool preserveWhitespace;
		private bool errorOnEmptyAttr;
		/// <summary>
		/// Counts characters seen since the last reset; once ProcessChar has incremented it,
		/// charPosition - 1 is the zero-based index of the current character.
		/// </summary>
		internal int charPosition;
		/// <summary>
		/// Zero-based index of the '&lt;' that began the current tag, recorded as an offset on DOM
		/// nodes.
		/// </summary>
		private int tagStart;
		private ParseHandler handler;
		internal int markerPosition;
		internal int depthLevel;
		private NamespaceEntry emptyNamespace = new NamespaceEntry("", "");
		/// <summary>
		/// Maps raw qualified names, and "qname:uri" keys for names with a URI, to
		/// QualifiedNameInfo entries; ResetState does not touch it, so entries persist across
		/// parses.
		/// </summary>
		protected internal AttributeTable prefixCache = new AttributeTable();
		private bool recordNamespaces = true;
		private string currentXPath = "";
		private bool resolveXPathOnSet = true;
		private string extraNameChars = "";
		private string extraWhitespaceChars = "";
		/// <summary>
		/// Bit 1 lets unknown attribute prefixes pass and bit 2 unknown element prefixes; the
		/// default 3 sets both, so unresolved prefixes are handed to O instead of being thrown.
		/// </summary>
		private int prefixFlags = 3;
		/// <summary>
		/// When true, every newline in text triggers FlushContent(3), so text is reported line by
		/// line instead of waiting for the next tag.
		/// </summary>
		private bool flushOnNewline = true;
		private bool checkPendingException = true;
		internal int lineNumber = 1;
		internal string defaultValue = "string-data";
		internal string emptyValue = "";
		/// <summary>
		/// Once any prefixes are added, only start and end tags whose name starts with one of them
		/// are parsed as elements, and all other tags are kept as text.
		/// </summary>
		private ItemList<string> skipPrefixes = new ItemList<string>();

		/// <summary>
		/// The first argument becomes the event handler only if it implements ParseHandler;
		/// otherwise parsing still runs, but every On* callback does nothing.
		/// </summary>
		public XmlParser(object des, object qs) : base(qs) {
			if (des is ParseHandler) {
				handler = ((ParseHandler)   des);
			}
			Initialize();
		}

		/// <summary>
		/// Each recognised option name either returns its current value as a string or sets it from
		/// args, depending on args.R(). A set returns "", and unmatched names, including HasXPath
		/// when args.R() is true, fall through to the base class.
		/// </summary>
		protected internal override string ProcessOption(OptionReader args) {
			if (args.q("IgnoreBadAttributePrefixes")) {
				if(   args.R()) {
					return GetIgnoreBadAttributePrefixes().ToString() ?? "";
				} else {
					this.SetIgnoreBadAttributePrefixes(args.W());
				}
			} else if (args.q("IgnoreBadElementPrefixes")) {
				if(   args.R()) {
					return this.GetIgnoreBadElementPrefixes().ToString() ?? "";
				}  else {
					SetIgnoreBadElementPrefixes(args.W());
				}
			} else if (args.q("CacheContent")) {
				if (args.R()) {
					return IsCacheContent().ToString() ?? "";
				} else {
					SetCacheContent(args.W());
				}
			} else if (args.q("HTMLComments")) {
				if (args.R()) {
					return htmlComments.ToString() ?? "";
				} else {
					htmlComments = args.W();
				}
			} else if (args.q("ResolveXPathOnSet")) {
				if (args.R()) {
					return resolveXPathOnSet.ToString() ?? "";
				} else {
					resolveXPathOnSet = args.W();
				}
			} else if (args.q("CustomNamespace")) {
				if (args.R()) {
					return "";
				} else {
					// The value is expected as "prefix:uri" and registers a namespace ahead of
					// parsing through AddNamespaceDecl.
					AddNamespaceDecl(args.v());
				}
			} else if (args.q("PreserveWhitespace")) {
				if (args.R()) {
					return preserveWhitespace.ToString() ?? "";
				} else {
					preserveWhitespace = args.W();
				}
			} else if (args.q("ErrorOnEmptyAttr")) {
				if (args.R()) {
					return errorOnEmptyAttr.ToString() ?? "";
				} else {
					errorOnEmptyAttr = args.W();
				}
			} else if (args.q("HasXPath") && !args.R()) {
				// Answers whether the path given in args selects a node, without changing the
				// current selection.
				return HasNode(args.v()).ToString() ?? "";
			} else if (args.q("CheckPendingException")) {
				if (args.R()) {
					return checkPendingException.ToString() ?? "";
				} else {
					checkPendingException = args.W();
				}
			} else {
				return base.ProcessOption(args);
			}
			return "";
		}

		/// <summary>
		/// Unlike SetCacheContent, enabling keeps an existing buffer and its contents; disabling
		/// drops the buffer.
		/// </summary>
		public void SetCaptureEnabled(bool a) {
			if (a && captureBuffer == null) {
				captureBuffer = new TextBuilder();
			} else if (!a) {
				captureBuffer = null;
			}
		}

		/// <summary>
		/// Splits at the first colon, so "ns:urn:a:b" declares prefix "ns" for URI "urn:a:b" and
		/// ":urn:x" declares prefix ""; a value with no colon is ignored.
		/// </summary>
		public void AddNamespaceDecl(string attr) {
			int ind = attr.IndexOf(":");
			if (ind > -1) {
				string prefix = StringHelper2.L(attr, 0, ind);
				string cname = StringHelper2.F(attr, ind + 1);
				NamespaceEntry obj = new NamespaceEntry(cname, prefix);
				if (recordNamespaces) {
					namespaceDecls.Add(obj);
				}
				// Once names have been cached, cached names with that prefix and still no URI are
				// patched too; the prefix is then added to the scope like any other declaration.
				if (HashtableHelper.P(prefixCache) > 0) {
					AttributeEnumerator iterator = StringUtil.aMh(prefixCache);
					while (iterator.aSY()) {
						string key = (string) iterator.aSa();
						QualifiedNameInfo node = (QualifiedNameInfo) HashtableHelper.L(prefixCache, key);
						if (node.Prefix.Equals(prefix) && node.NamespaceUri.Equals("")) {
							node.NamespaceUri = cname;
						}
					}
				}
				// With no element open there is no scope yet, so one is created to hold early
				// declarations. ResetState clears both namespaceScopes and namespaceDecls, so
				// declarations made before a reset do not survive it.
				if (namespaceScopes.H() == 0) {
					namespaceScopes.Add(null);
				}
				int ind2 = namespaceScopes.H() - 1;
				ValueList namespaces = (ValueList) namespaceScopes.i(ind2);
				if (namespaces == null) {
					namespaces = new ValueList();
					namespaceScopes.H(namespaces, ind2);
				}
				namespaces.Add(obj);
			}
		}

		public void SetIgnoreBadAttributePrefixes(bool b) {
			// With the default 3, SetIgnoreBadAttributePrefixes(false) gives 3 & ~1 = 2, which
			// leaves only element prefixes ignored.
			prefixFlags = b ? prefixFlags | 1 : prefixFlags & ~1;
		}

		public bool GetIgnoreBadAttributePrefixes() {
			return (prefixFlags & 1) != 0;
		}

		public void SetIgnoreBadElementPrefixes(bool b) {
			prefixFlags = b ? prefixFlags | 2 : prefixFlags & ~2;
		}

		public bool GetIgnoreBadElementPrefixes() {
			return (prefixFlags & 2) != 0;
		}

		public bool HasSecondaryCapture() {
			return secondaryCapture != null;
		}

		private void Initialize() {
			content = new TextBuilder();
			entityBuffer = new TextBuilder(16);
			token = new TextBuilder(16);
			entityValue = new TextBuilder(16);
			openElements = new ValueList();
			namespaceScopes = new ValueList();
			attributes = new ValueList();
			namespaceDecls = new ValueList();
			ResetState();
		}

		/// <summary>
		/// Returns the machine to text state 0 with no open elements, no scopes and no DOM.
		/// prefixCache, skipPrefixes, lineNumber and the option flags are left as they are.
		/// </summary>
		private void ResetState() {
			state = 0;
			lastChar = ' ';
			previousChar = ' ';
			inScript = false;
			content.J(0);
			entityBuffer.J(0);
			token.J(0);
			entityValue.J(0);
			elementName = "";
			attributeName = "";
			charPosition = 0;
			tagStart = 0;
			openElements.Clear();
			namespaceScopes.Clear();
			currentDom = null;
			selectedNode = null;
			attributes.Clear();
			namespaceDecls.Clear();
			defaultNamespace = emptyNamespace;
			if (captureBuffer != null) {
				captureBuffer.J(0);
			}
			if (secondaryCapture != null) {
				secondaryCapture.J(0);
			}
		}

		public void Reset() {
			ResetParser();
		}

		public void SetCacheContent(bool b) {
			// Replaces any existing capture buffer, so enabling the cache again discards what was
			// already captured.
			captureBuffer = b ? new TextBuilder(65536) : null;
		}

		public bool IsCacheContent() {
			return captureBuffer != null;
		}

		internal void AddAttribute(string aname, string uri, string localname, string qname) {
			attributes.Add(new AttributeInfo(aname, uri, localname, qname));
		}

		public int GetNamespaceCount() {
			return namespaceDecls.H();
		}

		/// <summary>
		/// Turning the DOM on also turns namespace processing on, and turning it off leaves
		/// namespace processing as it was. This matters because namespace mode makes unbalanced end
		/// tags and some malformed markup throw.
		/// </summary>
		public void SetBuildDom(bool b) {
			buildDom = b;
			if (b) {
				processNamespaces = true;
			}
		}

		/// <summary>
		/// Input can arrive in any number of pieces; all state lives in fields, so a tag or entity
		/// split across two calls is completed by the second call.
		/// </summary>
		public void AppendText(string s) {
			for (int i = s.Length, j = 0; j < i; j++) {
				ProcessChar(s[j]);
			}
		}

		/// <summary>
		/// Pending text is reported before the state is cleared, so nothing buffered is lost; the
		/// current path is forgotten as well.
		/// </summary>
		public void ResetParser() {
			FlushContent(0);
			ResetState();
			currentXPath = "";
			u(null);
		}

		public string GetCapturedText(int i, int j) {
			return BufferUtil.B(captureBuffer, i, j);
		}

		public string GetSelectedInner() {
			if (selectedNode == null) {
				return "";
			}
			return selectedNode.i();
		}

		public string GetSelectedText() {
			if (selectedNode == null) {
				return "";
			}
			return selectedNode.T.ToString();
		}

		/// <summary>
		/// Returns false instead of throwing when there is no DOM, and a null, "" or "." path
		/// counts as not found.
		/// </summary>
		public bool HasNode(string xpath) {
			if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
				return false;
			}
			if (currentDom == null) {
				return false;
			}
			return SelectNode(xpath) != null;
		}

		/// <summary>
		/// A leading '/' makes the path start at currentDom; otherwise it starts at the selected
		/// node, or at currentDom when nothing is selected. The start node, possibly null, is
		/// returned unchanged when paths.P() is false.
		/// </summary>
		public DomNode SelectNode(string xpath) {
			bool isabsolute = false;
			if (xpath.StartsWith("/")) {
				isabsolute = true;
				xpath = StringHelper2.F(xpath, 1);
			}
			DomNode node = null;
			if (isabsolute || selectedNode == null) {
				node = currentDom;
			} else {
				node = selectedNode;
			}
			PathSplitter paths = new PathSplitter(xpath, "/");
			if (paths.P() && node != null) {
				node = node.L(paths, isabsolute);
			}
			return node;
		}

		/// <summary>
		/// Null, "" and "." paths are accepted silently. Any other path must select a node, or
		/// error 207 is thrown; SelectXPath may throw 210 first when no DOM exists.
		/// </summary>
		public void ValidateXPath(string xpath) {
			if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
				return;
			}
			if (!SelectXPath(xpath)) {
				throw new ErrorFormatter(207, "Invalid XPath.");
			}
		}

		/// <summary>
		/// On success, the selected node's own attribute and namespace lists replace the parser's
		/// current ones, so later attribute queries describe that node. On failure nothing changes
		/// and false is returned.
		/// </summary>
		public bool SelectXPath(string xpath) {
			if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
				return false;
			}
			if (currentDom == null) {
				throw new ErrorFormatter(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			DomNode node = SelectNode(xpath);
			if (node != null) {
				selectedNode  = node;
				attributes = selectedNode.Y;
				namespaceDecls = selectedNode.kbp;
				// With ResolveXPathOnSet, the stored path is the one node.s() gives rather than
				// the caller's text.
				if (resolveXPathOnSet) {
					xpath = node.s();
				}
				currentXPath = xpath;
			}
			return node != null;
		}

		public void AddSkipPrefix(string cname) {
			skipPrefixes.Add(cname);
		}

		/// <summary>
		/// Besides the usual blank characters, this also counts form feed and any character in
		/// extraWhitespaceChars.
		/// </summary>
		protected internal bool IsWhitespace(char c) {
			return c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\f' || extraWhitespaceChars.IndexOf(c) != -1;
		}

		/// <summary>
		/// A name character is any start character, plus '-', '.', digits, U+00B7, U+0300 to
		/// U+036F, U+203F to U+2040, or any character listed in extraNameChars.
		/// </summary>
		protected internal bool IsNameChar(char c) {
			if (!this.IsNameStartChar(c) && c != '-' && c != '.') {
				if (c < '0' || c > '9') {
					if (c != 0xb7) {
						if (c < 0x300 || c > 0x36f) {
							if (c < 0x203f || c > 0x2040) {
								return extraNameChars.IndexOf(c) != -1;
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Accepts ':', ASCII letters, '_' and the listed Unicode ranges; every range is inclusive,
		/// and the gaps leave out U+00D7 and U+00F7.
		/// </summary>
		protected internal bool IsNameStartChar(char c) {
			return !(c != ':' && (c  < 'A' || c > 'Z') && c != '_' && (c  < 'a' || c > 'z') 
					&& (c < 0xc0 || c > 0xd6) && (c < 0xd8 || c > 0xf6) 
					&& (c < 0xf8 || c > 0x2ff) && (c < 0x370 || c > 0x37d) 
					&& (c < 0x37f || c > 0x1fff) && (c < 0x200c || c > 0x200d) 
					&& (c < 0x2070 || c > 0x218f) && (c < 0x2c00 || c > 0x2fef) 
					&& (c < 0x3001 || c > 0xd7ff) && (c < 0xf900 || c > 0xfdcf) 
					&& (c < 0xfdf0 || c > 0xfffd)); 
		}
		
		/// <summary>
		/// With no skip prefixes every name matches. Otherwise the name must start with one of
		/// them: the prefixes {"h:"} accept "h:div" and reject "p".
		/// </summary>
		private bool MatchesSkipPrefix(TextBuilder builder) {
			if (skipPrefixes != null && skipPrefixes.i() > 0) {
				string str = builder.ToString();
				foreach (string v in skipPrefixes) {
					if (str.StartsWith(v)) {
						return true;
					}
				}
				return false;
			}
			return true;
		}

		// Saves a character in the node buffer.
		private void AppendContent(char b) {
			content.acM(b);
		}
		
		// Saves the specified sequence of characters into the node buffer.
		private void AppendContent(string seq) {
			content.acM(seq);
		}

		// Flushes the node buffer and sends the saved string to the callback class.
		private void FlushContent(int a) {
			if (content.R() == 0) {
				return;
			}
			string s;
			
			// Mode 0 reports the whole buffer as text and adds it to the current DOM node. Mode 1
			// reports it as characters without touching the DOM. Modes 2 and 3 split off the
			// trailing whitespace.
			switch (a) {
				case 0:
					s = content.ToString();
					OnText(s);
					if (buildDom && currentDom != null) {
						currentDom.T.acM(s);
					}
					break;
				case 1:
					OnCharacters(content.ToString());
					break;
				case 2:
					// Walks back from the end while characters are whitespace, leaving i just
					// after the last non-whitespace one. For "abc  ", i is 3, so "abc" goes out as
					// text and "  " as characters; an all-blank buffer ends with i at 0 and goes
					// entirely to characters.
					int i = content.R();
					while (i > 0) {
						if (!IsWhitespace(BufferUtil.y(content, i = i-1))) {
							i++;
							break;
						}
					}
					// PreserveWhitespace sends the whole buffer as text, trailing blanks included.
					if (preserveWhitespace) {
						i = content.R();
					}
					if (i > 0) {
						s = BufferUtil.B(content, 0, i);
						OnText(s);
						if (buildDom && currentDom != null) {
							currentDom.T.acM(s);
						}
					}
					if (i < content.R()) {
						OnCharacters(BufferUtil.J(content, i));
					}
					break;
				// Used at each newline: the text before the trailing whitespace is reported now,
				// and the whitespace stays buffered so it joins any indentation that follows.
				case 3:
					i = content.R();
					while (i > 0) {
						if (!IsWhitespace(BufferUtil.y(content, i = i-1))) {
							i++;
							break;
						}
					}
					if (i > 0) {
						s = BufferUtil.B(content, 0, i);
						OnText(s);
						if (buildDom && currentDom != null) {
							currentDom.T.acM(s);
						}
					}
					// Keep the trailing whitespace in the buffer.
					content = new TextBuilder(BufferUtil.J(content, i));
					return;
			}
			content.J(0);
		}

		// Reads the existing entity and appends the equivalent character. Clears the original buffer
		private void ResolveEntity(char b) {
			// Text gathered before the '&' is reported first, so the entity callback arrives in
			// document order.
			FlushContent(0);
			entityValue.J(0);
			
			string entityName = entityBuffer.ToString();
			// Named and numeric references are decoded only when the DOM is built. "#65" gives
			// 'A', and a number that fails to parse is swallowed, which leaves the reference
			// undecoded.
			if(buildDom) {
				if(entityName.Equals("lt")) {
					entityValue.acM("<");
				} else if(entityName.Equals("gt")) {
					entityValue.acM(">");
				} else if(entityName.Equals("amp")) {
					entityValue.acM("&");
				} else if(entityName.Equals("apos")) {
					entityValue.acM("\'");
				} else if(entityName.Equals("quot")) {
					entityValue.acM("\"");
				} else if(entityName.StartsWith("#")) {
					try {
						char c;
						if(entityName.StartsWith("#x")) {
							c = (char) BufferUtil.y(BufferUtil.G(entityName, 2));
						} else {
							c = (char) int.Parse(BufferUtil.G(entityName, 1));
						}
						
						entityValue.acM(c);
					} catch(System.Exception) {
					}
				}
			} 
			
			// An unknown or undecoded reference is rebuilt as written: "&foo;" stays "&foo;",
			// while "&foo " becomes "&foo", because the space is not the terminator and is
			// processed afterwards.
			if(entityValue.R() == 0) {
				entityValue.acM('&');
				entityValue.acM(entityName);
				if(b == ';') {
					entityValue.acM(b);
				}
			}
			// When a handler is present it may replace entityValue, and callers then insert
			// whatever the buffer holds.
			OnEntity(entityName, entityValue);
			entityBuffer.J(0);
		}
		
		// Reads the name of an opening element tag and starts a new namespace scope.
		private void StartElementName() {
			FlushContent(0);
			elementName = token.ToString();
			token.J(0);
			attributeName = "";
			// The scope is pushed before any attributes are read, so the tag's xmlns attributes
			// are declared inside the element's own scope.
			PushNamespaceScope();
			if (processNamespaces) {
				openElements.u(elementName);
			}
		}
		
		// Reads the existing element tag attribute.
		private void EndAttributeName() {
			attributeName = token.ToString();
			token.J(0);
		}
		
		// Reads the name and value of the attribute and sends it to the callback class.
		private void CompleteAttribute() {
			// Only in namespace mode are xmlns attributes turned into declarations: "xmlns" alone
			// declares prefix "" and "xmlns:p" declares "p". These attributes are not added to the
			// attribute list.
			if (processNamespaces && attributeName.StartsWith("xmlns")) {
				string prefix = "";
				int index = attributeName.IndexOf(':');
				if (index > 0) {
					prefix = StringHelper2.F(attributeName, index + 1);
				}
				
				string value = this.token.ToString();
				NamespaceEntry obj = new NamespaceEntry(value, prefix);
				if (prefix.Equals("xmlns")) {
					defaultNamespace = obj;
				}
				if (recordNamespaces) {
					namespaceDecls.Add(obj);
				}
				AddToCurrentScope(obj);
				OnNamespaceDecl(prefix, value);
			} else {
				QualifiedNameInfo seg = null;
				// An attribute whose prefix cannot be resolved is kept under its raw name with no
				// URI, rather than failing the whole tag.
				try {
					seg = ResolveAttributeName(attributeName);
				} catch (ErrorFormatter) {
					seg = new QualifiedNameInfo(attributeName);
				}
				// The record receives the local name, URI, prefix and value, in that order.
				AddAttribute(seg.LocalName, seg.NamespaceUri, seg.Prefix, token.ToString());
			}
			attributeName = "";
			token.J(0);
		}
		
		// Opens and closes a self closing tag.
		private void HandleSelfClosing() {
			// EndElement reads the closing name from token, so the element name is put there
			// before the open and close are reported together.
			token.J(0);
			token.acM(elementName);
			StartElement(SelfClosing);
			EndElement(SelfClosing);
		}
		
		// Reads the name of an arbitrary element node and sends it to the callback class.
		private void StartElement(bool selfClosing) {
			QualifiedNameInfo seg = null;
			if (processNamespaces) {
				seg = ResolveElementName(elementName);
			} else {
				seg = new QualifiedNameInfo(elementName);
			}
			// Only a six-character name that StringHelper2.q matches against "SCRIPT" turns on
			// script mode. In that mode nested "<name" sequences are kept as text until an end tag
			// arrives.
			if (elementName.Length == 6 && StringHelper2.q(elementName, "SCRIPT")) {
				inScript = true;
			}
			OnStartElement(seg.NamespaceUri, seg.LocalName, elementName, selfClosing);
			if (buildDom) {
				// The new node takes currentDom as its first argument and becomes the current
				// node. It keeps the attribute list gathered for this tag, which is why a fresh
				// list is created below.
				currentDom = new DomNode(currentDom, seg, attributes, namespaceDecls, tagStart, charPosition, this, lineNumber);
			}

			// Reset the attributes.
			attributes = new ValueList();
			elementName = "";
		}
		
		// Reads the name of an element node when its closed and sends it to the callback class.
		private void EndElement(bool selfClosing) {
			// Pending text belongs to the element being closed, so it is reported before the
			// end-element callback.
			FlushContent(0);
			string nm = token.ToString();
			QualifiedNameInfo seg = null;
			if (processNamespaces) {
				seg = ResolveElementName(nm);
			} else {
				seg = new QualifiedNameInfo(nm);
			}
			if (inScript && StringHelper2.q(nm, "SCRIPT")) {
				inScript = false;
			}
			OnEndElement(seg.NamespaceUri, seg.LocalName, nm, selfClosing);
			// Records offsets on the node being closed: kbr gets charPosition, and kbt gets
			// tagStart, or kbs for a self-closing tag that has no separate end tag.
			if (buildDom && currentDom != null) {
				currentDom.kbr = charPosition;
				if (selfClosing) {
					currentDom.kbt = currentDom.kbs;
				} else {
					currentDom.kbt = tagStart;
				}
				// Moves up to currentDom.D() unless that is null. After the outermost element
				// closes, currentDom therefore still refers to it, and SelectNode uses it as the
				// absolute starting point.
				if (currentDom.D() != null) {
					currentDom.D().G(currentDom);
					currentDom = currentDom.D();
				}
			}
			if (processNamespaces) { 
				// Close the node in the namespace tracker.
				if (openElements.X() || !nm.Equals(openElements.s())) {
					// In namespace mode the closing name must equal the latest name in
					// openElements, so "<a></b>" throws error 201.
					throw new ErrorFormatter(201, "Unbalanced element tag: " + nm);
				}
				openElements.O(openElements.H() - 1);
				GetNamespaceCount();
				// Report all of the namespaces that were introduced in that node.
				ValueList namespaces = (ValueList) namespaceScopes.i(namespaceScopes.H() - 1);
				if (namespaces != null) {
					for (int i = 0; i < namespaces.H(); i++) {
						NamespaceEntry obj = (NamespaceEntry) namespaces.i(i);
						OnAttributeNamespace(obj.L());
					}
				}
			}

			// The closing element's scope is dropped and the default namespace is recomputed from
			// the scopes still open; it is null when none of them declares prefix "".
			PopNamespaceScope();
			defaultNamespace = FindNamespace("");
			token.J(0);
		}

		// Reads the text of a comment and sends it to the callback class.
		private void EmitComment() {
			FlushContent(0);
			OnComment(token.ToString());
			token.J(0);
		}
		
		// Reads an xml declaration or processing instruction. Ex. <?xml version="1.0"?>
		private void EmitXmlDeclaration() {
			FlushContent(0);
			string str = this.token.ToString();
			
			// Collect the pseudo attributes.
			int index = str.IndexOf(' ');
			// For "xml version="1.0" encoding='UTF-8'" this yields version=1.0 and encoding=UTF-8.
			// These entries stay in attributes only while OnXmlDeclaration runs.
			if (index > -1) {
				string sub = StringHelper2.F(str, index + 1);
				RegexMatcher rx = attributePattern.q(sub);
				if (rx.i()) {
					do {
						string name = rx.O(1);
						string value = rx.O(3);
						attributes.Add(new AttributeInfo(name, "", "", value));
					} while (rx.m());
				}
			}
			OnXmlDeclaration(str);
			attributes.Clear();
			token.J(0);
		}
		
		// Reads a document type declaration and sends it to the callback class.
		private void EmitDoctype() {
			FlushContent(0);
			OnDoctype(token.ToString());
			token.J(0);
		}
		
		// Reads a marked section such as EVDEFEN and calls the callback method.
		private void EmitMarkedSection() {
			// For "<![CDATA[x]]>" this reports the name "CDATA" and the content "x". content can
			// hold the section body because it was flushed when "<!" was read.
			OnProcessingInstruction( token.ToString().Trim(),  content.ToString());
			// Only a section named exactly "EVDEFEN" adds its content to the current node's text.
			if (buildDom && token.ToString().Equals("EVDEFEN") && currentDom != null) {
				currentDom.T.acM(content);
			}
			token.J(0);
			content.J(0);
		}
		
		// Resolves the name and namespace of an element.
		private QualifiedNameInfo ResolveElementName(string value) {
			// A cached entry is reused only while its prefix still maps to the same URI in the
			// current scopes; otherwise an entry for the new URI is fetched or created.
			QualifiedNameInfo seg = FindCachedName(value);
			if (seg != null) {
				string uri = LookupElementNamespace(seg.Prefix);
				if (uri != seg.NamespaceUri) {
					seg = CreateName(value, seg.Prefix, seg.LocalName, uri);
				}
			} else {
				string seq = value;
				int ind = seq.IndexOf(':');
				// With no colon, ind + 1 is 0 and the whole value becomes the local name; a
				// leading colon gives prefix "", because ind must be above 0.
				string name = StringHelper2.F(seq, ind + 1);
				string prefix = "";
				if (ind > 0) {
					prefix = StringHelper2.L(seq, 0, ind);
				}
				string uri = LookupElementNamespace(prefix);
				seg = CreateName(value, prefix, name, uri);
			}
			return seg;
		}

		// Searches namespaces for the given prefix. Reports an error if the URI is not found.
		private string LookupElementNamespace(string prefix) {
			NamespaceEntry obj = FindNamespace(prefix);
			
			// Unprefixed elements look up prefix "" too, so without a default namespace
			// declaration they land here. With the default prefixFlags the error goes to O and the
			// URI is "".
			if (obj == null) {
				ErrorFormatter e = new ErrorFormatter(202, "Unknown element prefix (can't find namespace).");
				if (!this.GetIgnoreBadElementPrefixes()) {
					throw e;
				} else {
					O(e);
					return "";
				}
			}
			return obj.L();
		}

		// Searches namespaces for the given prefix. Reports an error if the URI is not found.
		private string LookupAttributeNamespace(string prefix) {
			// Unprefixed attributes never take a default namespace and always get an empty URI.
			if (prefix == null || prefix.Length == 0) {
				return "";
			}
			NamespaceEntry obj = FindNamespace(prefix);
			
			if (obj == null) {
				ErrorFormatter e = new ErrorFormatter(203, "Unknown attribute prefix (can't find namespace).");
				if (!GetIgnoreBadAttributePrefixes()) {
					throw e;
				} else {
					O(e);
					return "";
				}
			}
			return obj.L();
		}

		// Gets the cached segments of the given xml tag.
		private QualifiedNameInfo FindCachedName(string value) {
			return (QualifiedNameInfo) HashtableHelper.L(prefixCache, value);
		}
		
		// Adds or retrieves a node name segment to the buffer.
		internal QualifiedNameInfo CreateName(string s, string pre, string lname, string uri) {
			// Names with a URI are keyed as "qname:uri", so "p:a" in "urn:x" becomes "p:a:urn:x",
			// and are also stored under the bare qname for FindCachedName. Names without a URI use
			// only the bare qname.
			string node = s;
			if (uri != null && uri.Length > 0) {
				node = node + ":" + uri;
			}
			QualifiedNameInfo seg = (QualifiedNameInfo) HashtableHelper.L(prefixCache, node);
			if (seg == null) {
				seg = new QualifiedNameInfo(pre, lname, uri, s);
				HashtableHelper.H(prefixCache, node, seg);
				if (uri != null && uri.Length > 0) {
					HashtableHelper.H(prefixCache, s, seg);
				}
			}
			return seg;
		}

		// Pops the current namespaces when an element node is closed.
		private void PopNamespaceScope() {
			if (namespaceScopes.H() > 0) {
				namespaceScopes.O(namespaceScopes.H() - 1);
			}
		}

		// Pushes the namespace context when an element is opened.
		private void PushNamespaceScope() {
			namespaceScopes.Add(null);
		}

		// Adds the value to the current namespace context.
		private void AddToCurrentScope(NamespaceEntry obj) {
			int n = namespaceScopes.H() - 1;
			ValueList list = (ValueList) namespaceScopes.i(n);
			if (list == null) {
				list = new ValueList();
				namespaceScopes.H(list, n);
			}
			list.Add(obj);

		}

		// Get the current namespace with the specific prefix.
		private NamespaceEntry FindNamespace(string prefix) {
			prefix = prefix == null ? "" : prefix;
			// Searches from the innermost scope outward and, within a scope, takes the first entry
			// whose v() equals the prefix, so an inner declaration hides an outer one.
			for (int i = namespaceScopes.H() - 1; i >= 0; i--) {
				ValueList list = (ValueList) namespaceScopes.i(i);
				if (list != null) {
					for (int j = 0; j < list.H(); j++) {
						NamespaceEntry obj =  (NamespaceEntry) list.i(j);
						if (prefix.Equals(obj.v())) {
							return obj;
						}
					}
				}
			}
			return null;
		}
		
		// Resolves the name and namespace of an attribute.
		private QualifiedNameInfo ResolveAttributeName(string value) {
			QualifiedNameInfo seg = FindCachedName(value);
			if (seg != null) {
				// The "xml" prefix keeps its fixed URI and is never looked up in the scopes.
				string uri = "xml".Equals(seg.Prefix) ? seg.NamespaceUri : LookupAttributeNamespace(seg.Prefix);
				if (uri != seg.NamespaceUri) {
					seg = CreateName(value, seg.Prefix, seg.LocalName, uri);
				}
			} else {
				string name = value;
				string uri = "";
				string prefix = "";
				// Check for the prefix.
				int ind = value.IndexOf(':');
				if (ind > 0) {
					prefix = StringHelper2.L(value, 0, ind);
					if (prefix.Equals("xml")) {
						uri = "http://www.w3.org/XML/1998/namespace";
					}
					name = StringHelper2.F(value, ind + 1);
				}
				if (uri.Length == 0) {
					uri = LookupAttributeNamespace(prefix);
				}
				seg = CreateName(value, prefix, name, uri);
			}
			return seg;
		}
	
		// Processes character data.
		protected internal void ProcessChar(char ch) {
			// Both capture buffers receive every character before parsing, including characters
			// that are later treated as markup.
			if (captureBuffer != null) {
				captureBuffer.acM(ch);
			}
			if (secondaryCapture != null) {
				secondaryCapture.acM(ch);
			}

			// lineNumber counts newlines and is passed to each DomNode; it starts at 1 and
			// ResetState does not clear it.
			if (ch == '\n') {
				lineNumber++;
			}
			charPosition++;
			ProcessState(ch);
		}

		// Handles a character of character content.
		private void ProcessContentChar(char b) {
			// An entity inside text switches to state 14; its value is appended to content once
			// the name ends.
			if(b == '&') {
				entityBuffer.J(0);
				state = 14;
			} else if(b == '<') {
				// charPosition already counts the '<', so charPosition - 1 is its zero-based
				// index; for "ab<" that is 2. Pending text is split so that trailing whitespace
				// before the tag goes out as characters.
				tagStart = charPosition-1;
				// Save what we have first.
				FlushContent(2);
				token.J(0);
				state = 2;
			} else if(b == '\n') {
				AppendContent(b);
				if (flushOnNewline) {
					FlushContent(3);
				}
			} else {
				// In the general case, save the character in the character buffer.
				AppendContent(b);
			}
		}

		// Handles a character after "<"; returns false when the character was handed back to the content state.
		private bool ProcessTagName(char b) {
			// Name characters keep extending the tag name held in token.
			if (IsNameChar(b)) {
				token.acM(b);
			} else if (b == '!') {
				token.J(0);
				FlushContent(0);
				state = 22;
			} else if (b == '?') {
				token.J(0);
				FlushContent(0);
				state = 21;
			} else if (b  == '/' && lastChar == '<') {
				// A '/' starts an end tag only directly after "<"; a '/' after a name falls
				// through to the element branch, and the tag is then finished in state 3.
				state = 13;
			} else if (inScript) {
				// Script elements are a special case because they don't always use text as their content.
				// Therefore we have to save the < and the name into the document characters here.
				AppendContent('<');
				AppendContent(token.ToString());
				state = 0;
				ProcessState(b);
				return false;
			} else if (!this.MatchesSkipPrefix(token)) {
				// The '<' and the name are put back into the text, and the current character is
				// reprocessed in state 0. Returning false makes ProcessState return at once,
				// because the nested call has already recorded the character.
				this.AppendContent('<');
				this.AppendContent(token.ToString());
				state = 0;
				ProcessState(b);
				return false;
			} else {
				// Start an element opening node when open angle bracket, "<", plus name is
				// encountered.
				StartElementName();
				// "<a>" opens the element at once and moves to state 8; any other terminator moves
				// to state 3 to read attributes.
				if (b == '>') {
					if (lastChar == '/') {
						HandleSelfClosing();
					} else {
						StartElement(NotSelfClosing);
					}
					state = 8;
				} else {
					// blank or /
					state = 3;
				}
			}
			return true;
		}
		
		// Processes the next character in a parse operation.
		private void ProcessState(char b) {
			switch (state) {
				// State 8 follows a tag and buffers whitespace. At the next other character, the
				// whitespace is reported as characters if that character is '<' or whitespace is
				// not preserved; with PreserveWhitespace it stays as the start of the following
				// text.
				case 8:
					if (IsWhitespace(b)) {
						AppendContent(b);
						break;
					}
					if (b == '<' || !preserveWhitespace) {
						FlushContent(1);
					}
					state = 0;
					ProcessContentChar(b);
					break;
				case 0:
					ProcessContentChar(b);
					break;
				case 14:
					// Reads an entity name inside text. A non-name character ends it, and if that
					// character is not ';' it is reprocessed as ordinary text; the return then
					// skips the push-back below, which the nested call already did.
					if (IsNameChar(b) || b == '#') {
						entityBuffer.acM(b);
					} else {
						// With a secondary capture, the reference is copied without decoding or a
						// callback.
						if (!HasSecondaryCapture()) {
							ResolveEntity(b);
							AppendContent(entityValue.ToString());
						} else {
							AppendContent(entityBuffer.ToString());
							AppendContent(b);
							entityBuffer.J(0);
						}
						state = 0;
						if (b == ';') {
							break;
						} else {
							// Since the entity state is an intermediate state, perform
							// the current state again.
							ProcessState(b);
							return;
						}
					}
					break;
				// States 15, 16 and 17 read entity names inside unquoted, single-quoted and
				// double-quoted attribute values, put the value into token and return to states 7,
				// 11 and 12.
				case 15: // Just with quotes
					if (IsNameChar(b) || b == '#') {
						entityBuffer.acM(b);
					} else {
						ResolveEntity(b);
						token.acM(entityValue.ToString());
						state = 7;
						if (b == ';') {
							break;
						} else {
							ProcessState(b);
							return;
						}
					}
					break;

				case 16:
					if (IsNameChar(b) || b == '#') {
						entityBuffer.acM(b);
					} else {
						if (!HasSecondaryCapture()) {
							ResolveEntity(b);
							token.acM(entityValue.ToString());
						} else {
							token.acM("&");
							token.acM(entityBuffer.ToString());
							token.acM(b);
							entityBuffer.J(0);
						}
						state = 11;
						if (b == ';') {
							break;
						} else {
							ProcessState(b);
							return;
						}
					}
					break;

				case 17:
					if (IsNameChar(b) || b == '#') {
						entityBuffer.acM(b);
					} else {
						ResolveEntity(b);
						token.acM(entityValue.ToString());
						state = 12;
						if (b == ';') {
							break;
						} else {
							ProcessState(b);
							return;
						}
					}
					break;
				// State 21 collects a declaration or processing instruction after "<?" until "?>";
				// the '?' already added to token is removed before it is emitted.
				case 21:
					if (b == '>' && lastChar == '?') {
						if (token.R() > 0) {
							token.J(token.R()-1);
						}
						EmitXmlDeclaration();
						state = 8;
					} else {
						token.acM(b);
					}
					break;
				// After "<!-", a second '-' opens a comment body; anything else turns the text
				// into a declaration handled by state 23.
				case 19:
					if (b == '-') {
						token.J(0);
						state = 20;
					} else {
						state = 23;
						token.acM(b);
					}
					break;
				
				case 20:
					if (b == '-') {
						state = 30;
					} else {
						token.acM(b);
					}
					break;
				// One '-' has been seen inside a comment. A second one ends the body; otherwise
				// the held '-' and this character are added back, so "a-b" survives.
				case 30:
					if (b == '-') {
						if (!HasSecondaryCapture()) {
							EmitComment();
						}
						state = 31;
					} else {
						token.acM(lastChar);
						token.acM(b);
						state = 20;
					}
					break;
				
				// After "--" only '>' may follow. With HTMLComments, whitespace is skipped and
				// another '-' goes back to state 19; anything else throws error 204.
				case 31:
					if (htmlComments) {
						if (b == '-') {
							state = 19;
							break;
						}
						if (Char.IsWhiteSpace(b)) {
							break;
						}
					}
					if (b != '>') {
						throw new ErrorFormatter(204, "Invalid XML: extra characters in comment declaration.");
					}
					if (HasSecondaryCapture()) {
						EmitComment();
					}
					// End of comment declaration.
					state = 8;
					break;
				// State 25 reads a marked-section keyword after "<![" until '['; "<![X]>" ends
				// with keyword "X" and no body.
				case 25:
					if (b == '[') {
						state = 24;
					} else if (b == '>' && lastChar == ']') {
						// End of condition section declaration.
						token.J(token.R()-1);
						EmitMarkedSection();
						state = 0;
					} else {
						token.acM(b);
					}
					break;
				case 24:
					// The two ']' characters were already appended to content, so two characters
					// are removed before emitting.
					if (b == '>' && lastChar == ']' && previousChar == ']') {
						// End of condition section: ]]>
						content.J(content.R()-2);
						EmitMarkedSection();
						state = 0;
					} else {
						content.acM(b);
					}
					break;
				// State 22 follows "<!": '[' starts a marked section, '-' a possible comment, '>'
				// ends an empty "<!>", and anything else starts a declaration.
				case 22:
					if(b == '[') {
						state = 25;
					} else if (b == '-') {
						token.acM(b);
						state = 19;
					} else if(b == '>') {
						state = 8;
					} else {
						state = 23;
						token.acM(b);
					}
					break;
				
				// State 23 collects a declaration such as DOCTYPE. '[', '"' and '\'' move to
				// states 28, 27 and 26, so a '>' inside an internal subset or inside quotes does
				// not end it.
				case 23:
					if(b == '>') {
						state = 8;
						EmitDoctype();
						break;
					} else if(b == '[') {
						state = 28;
					} else if(b == '\"') {
						state = 27;
					} else if(b == '\'') {
						state = 26;
					}
					token.acM(b);
					break;
					
				case 28:
					if (b == ']') {
						state = 23;
					}
					token.acM(b);
					break;
				
				case 26:
					if (b == '\'') {
						state = 23;
					}
					token.acM(b);
					break;
				
				case 27:
					if (b == '\"') {
						state = 23;
					}
					token.acM(b);
					break;
				
				// Reached with the first character after '<'; charPosition now includes that
				// character, so charPosition - 2 is again the '<'. A character that cannot start a
				// name makes the '<' in "a < b" plain text.
				case 2:
					tagStart = charPosition-2;
					if (!this.IsNameStartChar(b) && b != '/' && b != '?' && b != '!') {
						// Previous < was not an element tag! It must be character content as it does not match xml naming convention.
						// Add the previous < first.
						AppendContent('<');
						state = 0;
						ProcessState(b);
						return;
					}
					state = 1;
					if (!ProcessTagName(b)) {
						return;
					}
					break;
				case 1:
					if (!ProcessTagName(b)) {
						return;
					}
					break;
				// State 3 waits inside a start tag for the next attribute or the end. A '/' is
				// ignored here and is only checked through lastChar when '>' arrives.
				case 3:
					if (IsWhitespace(b) || b == '/') {
						// Waiting for attribute or end of tag.
						break;
					} else if (b == '>') {
						// End element tag.
						if (lastChar == '/') {
							HandleSelfClosing();
						} else {
							StartElement(NotSelfClosing);
						}
						state = 8;
					} else {
						// Ready to gather the attribute name. Add the character and change state.
						token.acM(b);
						state = 4;
					}
					break;
				// State 4 reads an attribute name. A blank may still be followed by '=', while '>'
				// or '/' end a valueless attribute such as "<input disabled>".
				case 4:
					if (IsWhitespace(b) || b == '>' || b == '=' || b == '/') {
						// End of name so flush the string
						EndAttributeName();
						if (IsWhitespace(b)) {
							// Whitespace indicates we are awaiting a value assignment "="
							state = 5;
							break;
						}
						if (b != '=') {
							CompleteAttribute();
						}
						switch (b) {
							case '>':
								// End tag that has an attribute (no value) as its last tag.
								if (lastChar == '/') {
									HandleSelfClosing();
								} else {
									StartElement(NotSelfClosing);
								}
								state = 8;
								break;
							case '=':
								state = 6;
								break;
							default:
								state = 3;
								break;
						}
					} else {
						// Continue gathering the name.
						token.acM(b);
					}
					break;
				// State 5 follows a name and blanks. '=' brings the value; anything else completes
				// the previous attribute as valueless, and a name character starts the next
				// attribute.
				case 5:
					if (IsWhitespace(b)) {
						// Waiting for next character.
						break;
					} else if (b == '=') {
						// Attribute has a value.
						state = 6;
					} else {
						// Attribute has no value.
						switch (b) {
							case '>':
								// End element tag.
								CompleteAttribute();
								if (lastChar == '/') {
									HandleSelfClosing();
								} else {
									StartElement(NotSelfClosing);
								}
								state = 8;
								break;
							case '/':
								CompleteAttribute();
								state = 3;
								break;
							default:
								CompleteAttribute();
								token.acM(b);
								state = 4;
								break;
						}
					}
					break;
				// State 6 follows '='. "<a b=>" throws error 204 in namespace mode and otherwise
				// keeps b with an empty value.
				case 6:
					if (IsWhitespace(b)) {
						// Waiting for next character.
						break;
					}
					switch(b) {
						case '>':
							if (processNamespaces) {
								throw new ErrorFormatter(204, "Invalid XML markup.");
							}
							CompleteAttribute();
							if (lastChar == '/') {
								HandleSelfClosing();
							} else {
								StartElement(NotSelfClosing);
							}
							state = 8;
							break;
						case '\'':
							state = 11;
							break;
						case '"':
							state = 12;
							break;
						case '&':
							entityBuffer.J(0);
							state = 15;
							break;
						default:
							// Value without quotes
							token.acM(b);
							state = 7;
							break;
					}
					break;
				
				case 7: // Value without quotes
					if (b == '&') {
						entityBuffer.J(0);
						state = 15;
						break;
					}
					if (!(this.IsWhitespace(b) || b == '>')) {
						token.acM(b);
						break;
					}
					// For "<a b=c/>", token holds "c/"; the '/' is removed and the tag is closed
					// as self-closing.
					if (b == '>' && lastChar == '/') {
						// Remove "/" from attribute value.
						token.J(token.R()-1);
					}
					CompleteAttribute();
					if (b == '>') {
						if (lastChar == '/') {
							HandleSelfClosing();
						} else {
							StartElement(NotSelfClosing);
						}
						state = 8;
					} else {
						// Space indicates we are waiting for other attributes.
						state = 3;
					}
					break;
				
				// Quoted values end only at the same quote, so the other quote and '>' count as
				// ordinary value characters.
				case 11:
					switch(b) {
						case '&':
							entityBuffer.J(0);
							state = 16;
							break;
						case '\'':
							CompleteAttribute();
							state = 3;
							break;
						default:
							token.acM(b);
							break;
					}
					break;
				
				case 12:
					if (b == '"') {
						CompleteAttribute();
						state = 3;
					} else if (b == '&') {
						entityBuffer.J(0);
						state = 17;
					} else {
						token.acM(b);
					}
					break;
				
				// State 13 reads an end-tag name after "</". If the first character cannot start a
				// name, as in "a </ b", the "</" becomes plain text.
				case 13:
					if (lastChar == '/' && !this.IsNameStartChar(b)) {
						AppendContent("</");
						state = 0;
						ProcessState(b);
						break;
					} else if (IsNameChar(b)) {
						// Add to the end tag name buffer.
						token.acM(b);
						break;
					} else {
						// End of name. Move past any spaces before the closing >.
						state = 29; 
						ProcessState(b);
					}
					break;
				// State 29 skips blanks after the end-tag name and then closes the element; any
				// character other than '>' leads to state 18.
				case 29:
					if (IsWhitespace(b)) {
						// Just ignore any before closer.
					} else if (!this.MatchesSkipPrefix(token)) {
						AppendContent("</");
						AppendContent(token.ToString());
						state = 0;
						ProcessState(b);
						return;
					} else {
						EndElement(NotSelfClosing);
						if (b != '>') {
							state = 18;
						} else {
							state = 8;
						}
					}
					break;
				// In namespace mode any character here throws error 204; otherwise characters are
				// dropped until '>', which goes to state 0 rather than 8.
				case 18:
					// Should not find anything else except ">"
					if (processNamespaces) {
						throw new ErrorFormatter(204, "Invalid XML markup.");
					}
					if (b == '>') {
						// Ready to process new tags.
						state = 0;
					}
					break;
			}
			// Push backs
			previousChar = lastChar;
			lastChar = b;

			// When CheckPendingException is on, i() runs after each processed character, including
			// characters reached through the nested calls above.
			if (checkPendingException) {
				i();
			}
		}
		
		/// <summary>
		/// Each On* method forwards one event to the handler and does nothing when there is no
		/// handler.
		/// </summary>
		public void OnText(string s) {
			if (handler != null) {
				handler.aMh(s);
			}
		}
		
		public void OnNamespaceDecl(string a, string b) {
			if (handler != null) {
				handler.oZ(a, b);
			}
		}
		
		public void OnAttributeNamespace(string s) {
			if (handler != null) {
				handler.aSb(s);
			}
		}

		public void OnCharacters(string s) {
			if (handler != null) {
				handler.aSa(s);
			}
		}
		
		/// <summary>
		/// The handler receives the value in a one-element array so it can replace it, and the
		/// array's content is then written back into the buffer. With no handler the value is left
		/// as it is.
		/// </summary>
		public void OnEntity(string type, TextBuilder value) {
			if (handler != null) {
				String[] val =  new String[1] { value.ToString() };
				handler.oV(type, val);
				value.J(0);
				value.acM(val[0]);
			}
		}

		public void OnStartElement(string a, string b, string c, bool d) {
			if (handler != null) {
				handler.ch(a, b, c, d);
			}
		}
		
		public void OnEndElement(string a, string b, string c, bool d) {
			if (handler != null) {
				handler.cV(a, b, c, d);
			}
		}

		public void OnXmlDeclaration(string s) {
			if (handler != null) {
				handler.aSj(s);
			}
		}

		public void OnComment(string s) {
			if (handler != null) {
				handler.aMZ(s);
			}
		}

		public void OnProcessingInstruction(string a, string b) {
			if (handler != null) {
				handler.oh(a, b);
			}
		}
		
		public void OnDoctype(string s) {
			if (handler != null) {
				handler.aSY(s);
			}
		}

		public override void OnError(int a, string s) {
			if (handler != null) {
				handler.oE(a, s);
			}
		}


	}
}
