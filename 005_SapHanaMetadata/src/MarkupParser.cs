/*
 * Parses markup fed in as text, one character at a time, through a state machine, and reports
 * text, whitespace runs, entities, start and end tags with attributes, comments, declarations and
 * EVDEFEN sections to an optional MarkupEventSink. WriteChars passes each character to
 * ProcessChar, which updates the capture buffers and counters, and then to HandleChar.
 * HandleChar's _state and the shared buffers (_text, _token, _entityName) carry the parse across
 * calls. Under _strictXml, names are resolved through a stack of namespace scopes and a name
 * cache, and end tags must balance. Under _buildTree an ElementContext tree is built for
 * FindElement. Close flushes remaining text and resets everything.
 */
using System;

namespace SapHana.Metadata
{
    /// <summary>
    /// 
    /// This class implements the parsing engine. It knows the 
    /// format for markup, and it understands how to parse XML.
    /// 
    /// The grammar for the simple version of XML that this parser understands
    /// is this:
    /// 
    /// document = prolog element *
    /// 
    /// prolog = *markupdecl
    /// 
    /// markupdecl = doctypedecl | elementdecl | attlistdecl | comment | pi
    /// 
    /// doctypedecl = '&lt;!DOCTYPE' s name( s externalid)? s? ('[' intsubset ']' s?)? '>'
    /// 
    /// intsubset = *(markupdecl | pereference | s)
    /// 
    /// elementdecl = '&lt;!ELEMENT' emptyelem ;
    /// 
    /// emptyelem = '&lt;' name (S attribute)* ( S )? '/&gt;' ;
    /// 
    /// attlistdecl = '&lt;!ATTLIST' S Name S StringType DefaultDecl;
    /// 
    /// comment = '&lt; !-- (CommentContent) *  --&gt;' ;
    /// 
    /// pi = '&lt;?' Name (CommentContent)? '?&gt;' ;
    /// 
    /// externalid = ('SYSTEM' s systemliteral) | ('PUBLIC' s pubidliteral s systemliteral)
    ///
    /// pereference = '%' name ';'
    /// 
    /// element = ( '&lt;' name (s attribute)* s? '>' (content)* '&lt;/' name s? '>') | emptyelem
    /// 
    /// content = ( element | entityref | chardataref | chardata | 
    ///                   cdatasect | comment | pi)
    /// cdatasect = & lt;
    /// [EVDEFEN& #91;
    /// (Char* - (Char * '&#93;&#93;&gt;' Char*))
    /// & #93;& #93; &gt;]
    /// 
    /// cdstart = '&lt;![EVDEFEN['
    /// 
    /// cdend = ']]&gt;'
    /// 
    /// entityref = '&amp;' name ';'
    /// 
    /// chardataref = '&amp;' '#' + ([0-9]) ';' | '&amp;#x'+ ([0-0a-fA-F])  ';' 
    /// 
    /// attribute = name ('=' '&quot;' value '&quot;' | '\'' value '\'')
    /// 
    /// chardata = * - ( * '&lt' *)
    /// 
    /// name = (alpha | '_') (alphanum)*
    /// 
    /// alphanum = (alpha | digit | '.' | '-' | '_' | ':')
    /// 
    /// alpha = unicode letter
    /// 
    /// digit = unicode digit
    ///	
    /// value = (*_'&quot;') 
    /// 
    /// systemliteral = * - * '"' * | * - * ''' *
    /// 
    /// pubidliteral = S * - ( * '"' * ) | S * - ( * ''' * )
    /// 
    /// </summary>		
    internal sealed class MarkupParser : BaseParser
    {
        /// <summary>
        /// The first argument is kept as the event sink only when it is a MarkupEventSink. Anything
        /// else, including null, leaves _sink null, and every Raise method then does nothing.
        /// Initialize runs after the field initializers, so the buffers and lists it creates
        /// replace the ones made at declaration.
        /// </summary>
        public MarkupParser(object num, object str) : base(str)
        {
            if (num is MarkupEventSink)
            {
                this._sink = (MarkupEventSink)num;
            }
            this.Initialize();
        }

        /// <summary>
        /// Current state of the character machine in HandleChar; 0 is plain content, and Reset
        /// returns to it.
        /// </summary>
        private int _state = 0;
        /// <summary>
        /// The last two characters handled, used to recognise endings such as "/&gt;", "?&gt;",
        /// "]&gt;" and "]]&gt;". Both start as a space so that no ending can match on the first
        /// character.
        /// </summary>
        private char _previousChar = ' ';
        private char _beforePreviousChar = ' ';
        /// <summary>
        /// Set when a start tag named SCRIPT (as compared by StringHelper2.q) opens. While it is
        /// set, HandleTagNameChar turns further start tags into text, until the matching end tag
        /// clears it.
        /// </summary>
        private bool _inScript = false;

        /// <summary>
        /// Pending character data waiting to be reported, and also the body of an EVDEFEN section
        /// while one is read.
        /// </summary>
        private TextBuilder _text = new TextBuilder();
        private TextBuilder _entityName = new TextBuilder(16);
        /// <summary>
        /// Working buffer shared by the markup states. It holds the tag name, then each attribute
        /// name and value in turn, and also the text of comments, declarations and EVDEFEN names.
        /// </summary>
        private TextBuilder _token = new TextBuilder(16);
        private TextBuilder _entityValue = new TextBuilder(16);
        /// <summary>
        /// When non-null, ProcessChar appends every incoming character here before parsing it;
        /// SetCaptureEnabled creates or drops it.
        /// </summary>
        protected internal TextBuilder CaptureBuffer = null; // file content store
        /// <summary>
        /// Its presence alone decides IsCapturing, which makes comments and entity references keep
        /// their raw form instead of being resolved at once.
        /// </summary>
        private TextBuilder _schemaBuffer = null;

        private string _tagName = "";
        private string _attributeName = "";

        /// <summary>
        /// Reset points _defaultNamespace at this shared empty declaration, and EndElement replaces
        /// it with the innermost declaration for prefix "".
        /// </summary>
        private NamespaceDeclaration _emptyNamespace = new NamespaceDeclaration("", "");
        private NamespaceDeclaration _defaultNamespace;

        /// <summary>
        /// Cache of QualifiedName objects keyed by raw name and, for names with a namespace URI,
        /// also by raw name plus ':' plus URI (see GetOrCreateName).
        /// </summary>
        protected internal AttributeTable NameCache = new AttributeTable();
        private bool _collectNamespaces = true;
        private string _pendingData = "";

        private bool _resolveXPathOnSet = true;

        private string _extraNameChars = "";
        private string _extraSpaceChars = "";

        /// <summary>
        /// Open tag names, kept only under _strictXml, so that EndElement can require each end tag
        /// to match the most recent start tag.
        /// </summary>
        protected internal ValueList _elementStack;
        /// <summary>
        /// Holds one entry per open element, pushed by BeginElement and popped by EndElement. An
        /// entry stays null until that element declares a namespace. FindNamespace searches the
        /// entries innermost first.
        /// </summary>
        protected internal ValueList _namespaceStack;
        private bool _strictXml;
        /// <summary>
        /// Every namespace declaration seen while _collectNamespaces is set, in order.
        /// GetNamespaceCount reports its size, and StartElement hands it to each new
        /// ElementContext.
        /// </summary>
        protected internal ValueList _namespaceList;
        private bool _errorOnEmptyAttr;

        /// <summary>
        /// Bit flags: 1 ignores unknown attribute prefixes and 2 ignores unknown element prefixes.
        /// The value 3 sets both, so by default an unknown prefix is passed to A and resolves to an
        /// empty URI instead of throwing.
        /// </summary>
        private int _prefixFlags = 3;
        /// <summary>
        /// Prefix filters for tag names; while the list is empty every tag passes MatchesTagFilter.
        /// </summary>
        private ItemList<string> _tagFilters = new ItemList<string>();

        /// <summary>
        /// When set, each newline in content triggers FlushText(3), so text is reported line by
        /// line.
        /// </summary>
        private bool _flushOnNewline = true;

        /// <summary>
        /// Attributes of the start tag being read. StartElement hands this list on and starts a new
        /// one for the next tag.
        /// </summary>
        protected internal ValueList _attributes;
        /// <summary>
        /// Counts every character since the last Reset, newlines included, so it is an offset into
        /// the input rather than a column.
        /// </summary>
        internal int LinePosition;

        /// <summary>
        /// Innermost open element of the built tree when _buildTree is set; EndElement moves it
        /// back to the parent.
        /// </summary>
        protected internal ElementContext _currentElement;

        protected internal ElementContext _rootElement;

        /// <summary>
        /// When set, HandleChar calls base.t() after each character.
        /// </summary>
        private bool _checkPendingException = true;

        private MarkupEventSink _sink;
        /* need to keep track of line numbers with white spaces */
        internal int LineNumber = 1;

        private bool _preserveWhitespace;
        /// <summary>
        /// Zero-based offset of the '&lt;' that began the current piece of markup, taken from
        /// LinePosition.
        /// </summary>
        private int _markupStart = 0;

        /* parse status control */
        private bool _buildTree;

        // Are we in HTML comment mode?
        private bool _htmlComments;

        internal string StringDataLabel = "string-data";	// default: infoset value is string
        internal string _emptyString = "";

        /// <summary>
        /// Serves the CustomNamespace setting. The declaration is split at its first ':' into
        /// prefix and URI, so "ns:urn:a:b" gives prefix "ns" and URI "urn:a:b". A string without
        /// ':' is ignored.
        /// </summary>
        public void DeclareNamespace(string declaration)
        { // for handling "xmlns" attributes
            int separator = declaration.IndexOf(":");
            if (separator > -1)
            {
                string prefix = StringHelper2.L(declaration, 0, separator);
                string uri = StringHelper2.F(declaration, separator + 1); // namespace
                // set up the corresponding namespaceinfo
                NamespaceDeclaration ns = new NamespaceDeclaration(uri, prefix);
                if (_collectNamespaces)
                {
                    _namespaceList.Add(ns); // for element namespace search
                }
                // for attribute namespace search
                if (HashtableHelper2.H(this.NameCache) > 0)
                {
                    // Names that were already cached with this prefix but an empty URI were
                    // resolved before the prefix was bound. They are given the new URI in place,
                    // so later lookups of the same raw name see it.
                    System.Collections.IEnumerator keys = HashtableHelper2.L(this.NameCache);
                    while (keys.MoveNext())
                    {
                        string key = (string)keys.Current;
                        QualifiedName name = (QualifiedName)HashtableHelper2.m(this.NameCache, key);
                        if (name.Prefix.Equals(prefix) && name.NamespaceUri.Equals(""))
                        {
                            name.NamespaceUri = uri;
                        }
                    }
                }
                // With no open element the stack is empty, so a bottom scope is created to hold
                // the declaration. It sits below every element's scope, so FindNamespace reaches
                // it last.
                if (this._namespaceStack.H() == 0)
                {
                    this._namespaceStack.Add(null);
                }
                int last = this._namespaceStack.H() - 1;
                ValueList scope = (ValueList)this._namespaceStack.i(last);
                if (scope == null)
                {
                    scope = new ValueList();
                    this._namespaceStack.H(scope, last);
                }
                scope.Add(ns);
            }
        }

        /// <summary>
        /// Sets or clears bit 1 of _prefixFlags without touching bit 2.
        /// </summary>
        public void SetIgnoreBadAttributePrefixes(bool value)
        {
            if (value)
            {
                this._prefixFlags = this._prefixFlags | 1;
            }
            else
            {
                this._prefixFlags = this._prefixFlags & ~1;
            }
        }

        /// <summary>
        /// Handles the parser's named settings. For each one, when setting.K() holds, the current
        /// value is returned as text. Otherwise the value from setting.C() (or the string from
        /// setting.W()) is applied and "" is returned. Names not listed here go to the base class.
        /// </summary>
        protected internal override string ResolveProperty(AttributeSettings setting)
        {
            if (setting.H("IgnoreBadAttributePrefixes"))
            {
                if (setting.K())
                {
                    return IgnoresBadAttributePrefixes().ToString();
                }
                SetIgnoreBadAttributePrefixes(setting.C());
            }
            else if (setting.H("IgnoreBadElementPrefixes"))
            {
                if (setting.K())
                {
                    return IgnoresBadElementPrefixes().ToString();
                }
                SetIgnoreBadElementPrefixes(setting.C());
            }
            else if (setting.H("CacheContent"))
            {
                if (setting.K())
                {
                    return HasCaptureBuffer().ToString();
                }
                SetCaptureEnabled(setting.C());
            }
            else if (setting.H("HTMLComments"))
            {
                if (setting.K())
                {
                    return this._htmlComments.ToString();
                }
                this._htmlComments = setting.C();
            }
            else if (setting.H("ResolveXPathOnSet"))
            {
                if (setting.K())
                {
                    return _resolveXPathOnSet.ToString();
                }
                _resolveXPathOnSet = setting.C();
            }
            else if (setting.H("CustomNamespace"))
            {
                // Reading this setting yields no value; writing it passes the string to
                // DeclareNamespace, which adds to the namespace scopes.
                if (setting.K())
                {
                    return "";
                }
                DeclareNamespace(setting.W());
            }
            else if (setting.H("PreserveWhitespace"))
            {
                if (setting.K())
                {
                    return _preserveWhitespace.ToString();
                }
                _preserveWhitespace = setting.C();
            }
            else if (setting.H("ErrorOnEmptyAttr"))
            {
                if (setting.K())
                {
                    return this._errorOnEmptyAttr.ToString();
                }
                this._errorOnEmptyAttr = setting.C();
            }
            else if (setting.H("HasXPath") && !setting.K())
            {
                return ElementExists(setting.W()).ToString();
            }
            else if (setting.H("CheckPendingException"))
            {
                if (setting.K())
                {
                    return _checkPendingException.ToString();
                }
                _checkPendingException = setting.C();
            }
            else
            {
                return base.ResolveProperty(setting);
            }
            return "";
        }

        public bool IgnoresBadAttributePrefixes()
        {
            return (this._prefixFlags & 1) != 0;
        }

        public void SetIgnoreBadElementPrefixes(bool value)
        {
            if (value)
            {
                this._prefixFlags = this._prefixFlags | 2;
            }
            else
            {
                this._prefixFlags = this._prefixFlags & ~2;
            }
        }

        public bool IgnoresBadElementPrefixes()
        {
            return (this._prefixFlags & 2) != 0;
        }

        public bool IsCapturing()
        {
            return this._schemaBuffer != null;
        }

        /// <summary>
        /// Reset calls methods on these lists, so they are created first.
        /// </summary>
        private void Initialize()
        {
            this._text = new TextBuilder();
            this._entityName = new TextBuilder(16);
            this._token = new TextBuilder(16);
            this._entityValue = new TextBuilder(16);
            _elementStack = new ValueList();
            this._namespaceStack = new ValueList();
            this._attributes = new ValueList();
            this._namespaceList = new ValueList();
            this.Reset();
        }

        /// <summary>
        /// Returns the machine to state 0, clears the stacks, attribute list and collected
        /// namespaces, and points the default namespace at the empty declaration. CaptureBuffer and
        /// _schemaBuffer stay present or absent as before. LineNumber, NameCache and _tagFilters
        /// are not touched. The last call, t("utf-8"), matches the call FlushXmlDeclaration makes
        /// with a declared encoding.
        /// </summary>
        private void Reset()
        {
            this._state = 0;
            this._previousChar = ' ';
            _beforePreviousChar = ' ';
            this._inScript = false;
            this._text.J(0);
            this._entityName.J(0);
            this._token.J(0);
            this._entityValue.J(0);
            this._tagName = "";
            this._attributeName = "";

            this.LinePosition = 0;
            this._markupStart = 0;

            this._elementStack.Clear();
            this._namespaceStack.Clear();
            this._currentElement = null;
            _rootElement = null;
            this._attributes.Clear();
            this._namespaceList.Clear();
            this._defaultNamespace = this._emptyNamespace;
            if (this.CaptureBuffer != null)
            {
                this.CaptureBuffer.J(0);
            }
            if (this._schemaBuffer != null)
            {
                this._schemaBuffer.J(0);
            }
            t("utf-8");
        }

        internal int GetAttributeCount()
        {
            return this._attributes.H();
        }

        internal string GetAttributeNameAt(int index)
        {
            return ((AttributeEntry3)this._attributes.H(index)).C();
        }

        internal string GetAttributeValueAt(int index)
        {
            return ((AttributeEntry3)this._attributes.H(index)).F();
        }

        /// <summary>
        /// Returns the first attribute whose name equals name exactly. A missing attribute gives
        /// "", or error 107 when ErrorOnEmptyAttr is set.
        /// </summary>
        internal string GetAttribute(string name)
        {
            for (int index = 0; index < this._attributes.H(); index++)
            {
                AttributeEntry3 entry = (AttributeEntry3)this._attributes.H(index);
                if (entry.C().Equals(name))
                {
                    return entry.F();
                }
            }
            if (this._errorOnEmptyAttr)
            {
                throw new XmlParseException(107, "Attribute does not exist.");
            }
            return "";
        }

        public void WriteText(string text)
        {
            WriteChars(text);
        }

        public void Finish()
        {
            Close();
        }

        /// <summary>
        /// Enabling always allocates a new 65536-capacity buffer, so content captured before is
        /// dropped even if capture was already on.
        /// </summary>
        public void SetCaptureEnabled(bool enabled)
        {
            if (enabled)
            {
                this.CaptureBuffer = new TextBuilder(65536);
            }
            else
            {
                this.CaptureBuffer = null;
            }
        }

        public bool HasCaptureBuffer()
        {
            return this.CaptureBuffer != null;
        }

        internal void AddAttribute(string namespacePrefix, string tagName, string prefix, string value)
        {
            /* Attribute */
            this._attributes.Add(new AttributeEntry3(namespacePrefix, tagName, prefix, value));
        }

        public int GetNamespaceCount()
        {
            return this._namespaceList.H();
        }

        public int GetPosition()
        {
            return LinePosition;
        }

        /// <summary>
        /// Characters are handed to ProcessChar one by one, and all parse state lives in fields. A
        /// document may therefore arrive in any split: "&lt;a" then "b&gt;" acts like "&lt;ab&gt;".
        /// </summary>
        public void WriteChars(string text)
        { /* sends chunk of XML for processing */
            int length = text.Length;
            for (int index = 0; index < length; index++)
            {
                this.ProcessChar(text[index]);
            }

        }

        /// <summary>
        /// Remaining text is reported as plain text with FlushText(0), even if it is only
        /// whitespace. Reset then clears state, and q(null) runs last.
        /// </summary>
        public void Close()
        {
            this.FlushText(0);
            this.Reset();
            this._pendingData = "";
            this.q(null);
        }

        /// <summary>
        /// Null, "" and "." answer false at once, as does the absence of a current element, which
        /// only exists when the tree is built.
        /// </summary>
        public bool ElementExists(string path)
        {
            if (path == null || path.Equals("") || path.Equals("."))
            {
                return false; // fastpath
            }
            if (this._currentElement == null)
            {
                return false;
            }
            return FindElement(path) != null;
        }

        /// <summary>
        /// A leading '/' marks the path absolute and is removed. An absolute path, or any path
        /// while no root element is set, starts at _currentElement; a relative path starts at
        /// _rootElement. The rest is split on '/' and resolved by element.u. When parts.P() is
        /// false or there is no start element, the start element itself is returned, possibly null.
        /// </summary>
        public ElementContext FindElement(string path)
        {
            bool absolute = false;
            if (path.StartsWith("/"))
            {
                absolute = true;
                path = StringHelper2.F(path, 1);
            }
            ElementContext element = null;
            if (absolute || this._rootElement == null)
            {
                element = this._currentElement;
            }
            else
            {
                element = this._rootElement;
            }
            PathSplitter parts = new PathSplitter(path, "/");
            if (parts.P() && element != null)
            {
                element = element.u(parts, absolute);
            }
            return element;
        }

        /// <summary>
        /// Besides the five ASCII whitespace characters (space, tab, LF, CR, form feed), any
        /// character listed in _extraSpaceChars counts.
        /// </summary>
        protected internal bool IsSpaceChar(char c)
        {
            // white space
            return (c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\u000C') ||
            // those are ignorable whitespace (can be defined dynamically)
            (this._extraSpaceChars.IndexOf(c) != -1);
        }

        /// <summary>
        /// Adds the XML 1.0 NameChar extras, written in decimal, to the start characters: '-', '.',
        /// ASCII digits, 183 (U+00B7), 768 to 879 (U+0300 to U+036F) and 8255 to 8256 (U+203F to
        /// U+2040). Anything in _extraNameChars is also accepted.
        /// </summary>
        protected internal bool IsNameChar(char c)
        {
            return (IsNameStartChar(c) || c == '-' || c == '.' || (c >= '0' && c <= '9') ||
            c == 183 || // middle dot
            (c >= 768 && c <= 879) ||
            (c >= 8255 && c <= 8256) ||
            (this._extraNameChars.IndexOf(c) != -1));
        }

        /// <summary>
        /// The ranges are the XML 1.0 NameStartChar ranges in decimal; for example, 192 to 214 is
        /// U+00C0 to U+00D6. Only characters that fit in one UTF-16 unit are tested.
        /// </summary>
        protected internal bool IsNameStartChar(char c)
        {
            // XML name start characters
            return (c == ':' || (c >= 'A' && c <= 'Z') || c == '_' || (c >= 'a' && c <= 'z') ||
            (c >= 192 && c <= 214) || (c >= 216 && c <= 246) || (c >= 248 && c <= 767) ||
            (c >= 880 && c <= 893) || (c >= 895 && c <= 8191) || (c >= 8204 && c <= 8205) ||
            (c >= 8304 && c <= 8591) || (c >= 11264 && c <= 12271) || (c >= 12289 && c <= 55295) ||
            (c >= 63744 && c <= 64975) || (c >= 65008 && c <= 65533));
        }

        /// <summary>
        /// A tag passes when its name starts with any filter; a null or empty filter list passes
        /// every tag. With the filter "h", "html" passes and "body" does not.
        /// </summary>
        private bool MatchesTagFilter(TextBuilder tag)
        {
            if ((this._tagFilters != null) && (this._tagFilters.i() > 0))
            {
                string text = tag.ToString();
                foreach (string filter in this._tagFilters)
                {
                    if (text.StartsWith(filter))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        private void AppendText(char c)
        {
            this._text.acM(c);
        }

        private void AppendText(string s)
        {
            this._text.acM(s);
        }

        /// <summary>
        /// Reports pending text. Mode 0 reports all of it as text, and mode 1 reports all of it
        /// through RaiseProcessingInstruction, the whitespace path. Mode 2 splits trailing
        /// whitespace off the text, and mode 3 does the same split but keeps that whitespace
        /// pending. When the tree is built, text also goes to the current element's kkh.
        /// </summary>
        private void FlushText(int mode)
        {
            if (this._text.R() == 0)
            {
                return;		// slight speed improvement
            }

            string text;
            int end;

            switch (mode)
            {
                case 0: // text
                    text = _text.ToString();
                    this.RaiseText(text);
                    if (this._buildTree && _currentElement != null)
                    { // for xsl building
                        _currentElement.kkh.acM(text);
                    }
                    break;
                case 1: // whitespace
                    RaiseProcessingInstruction(_text.ToString());
                    break;
                // Used when '<' arrives. The scan leaves end just after the last non-space
                // character: for "ab  " it passes both spaces, stops at 'b' and gives end 2, so
                // "ab" is reported as text and the two spaces as whitespace. All-whitespace input
                // gives end 0 and only the whitespace event. _preserveWhitespace makes everything
                // text.
                case 2: // check if participate in big whitespace blocks
                    end = _text.R();

                    while (end > 0)
                    {
                        if (!(IsSpaceChar(BufferHelper.i(_text, --end))))
                        {
                            ++end;
                            break;
                        }
                    }
                    if (this._preserveWhitespace)
                    {
                        end = _text.R(); // reset
                    }
                    if (end > 0)
                    {
                        text = BufferHelper.u(_text, 0, end);
                        this.RaiseText(text);
                        if (this._buildTree && _currentElement != null)
                        { // for xsl
                            _currentElement.kkh.acM(text);
                        }
                    }
                    if (end < _text.R())
                    {
                        RaiseProcessingInstruction(BufferHelper.y(_text, end));
                    }
                    break;
                // Used after each newline. It splits like mode 2 but ignores _preserveWhitespace.
                // Instead of reporting the trailing whitespace, it rebuilds _text from the tail
                // BufferHelper.y gives at end, the same tail mode 2 reports, and returns early.
                // For "ab\n" it reports "ab" and leaves "\n" pending for the next '<' or line.
                case 3: // check if end with big whitespace blocks
                    end = _text.R();

                    while (end > 0)
                    {
                        if (!(IsSpaceChar(BufferHelper.i(_text, --end))))
                        {
                            ++end;
                            break;
                        }
                    }
                    if (end > 0)
                    {
                        text = BufferHelper.u(_text, 0, end);
                        this.RaiseText(text);
                        if (this._buildTree && _currentElement != null)
                        { // for xsl
                            _currentElement.kkh.acM(text);
                        }
                    }
                    _text = new TextBuilder(BufferHelper.y(_text, end));
                    return;
            }
            _text.J(0);

        }

        /// <summary>
        /// Pending text is reported first, so the entity event falls between the text before and
        /// after it. Only when the tree is built are the five predefined names and numeric
        /// references turned into a character. Otherwise, and for unknown or malformed names, the
        /// value is the reference written back as '&amp;' plus the name, with ';' only if that was
        /// the terminator. The sink may then replace the value.
        /// </summary>
        private void ResolveEntity(char terminator)
        {
            this.FlushText(0);
            _entityValue.J(0);
            string name = this._entityName.ToString();
            if (this._buildTree)
            {
                if (name.Equals("lt"))
                {
                    _entityValue.acM('<');
                }
                else if (name.Equals("gt"))
                {
                    _entityValue.acM('>');
                }
                else if (name.Equals("amp"))
                {
                    _entityValue.acM('&');
                }
                else if (name.Equals("apos"))
                {
                    _entityValue.acM('\'');
                }
                else if (name.Equals("quot"))
                {
                    _entityValue.acM('\"');
                }
                else if (name.StartsWith("#"))
                {
                    try
                    {
                        char ch;
                        if (name.StartsWith("#x"))
                        {
                            ch = (char)BufferHelper.K(BufferHelper.m(name, 2));
                        }
                        else
                        {
                            ch = (char)(int.Parse(BufferHelper.m(name, 1)));
                        }
                        _entityValue.acM(ch);
                    }
                    catch (System.Exception) { } //Do nothing with number format error - this is a pass-thru of whatever we get
                }
            }
            if (_entityValue.R() == 0)
            {
                _entityValue.acM('&');
                _entityValue.acM(name);
                if (terminator == ';')
                {
                    _entityValue.acM(terminator);
                }
            }
            this.RaiseEntity(name, _entityValue);
            this._entityName.J(0);
        }

        /// <summary>
        /// Reports text that came before the tag, moves the collected name from _token to _tagName,
        /// and opens a namespace scope for the element. The scope is pushed even outside strict
        /// mode, and EndElement pops it. Under _strictXml the name is also pushed for the balance
        /// check.
        /// </summary>
        private void BeginElement()
        {
            FlushText(0);
            this._tagName = this._token.ToString();
            this._token.J(0);
            this._attributeName = "";
            PushNamespaceScope();
            if (this._strictXml)
            {
                this._elementStack.u(_tagName);
            }
        }

        private void EndAttributeName()
        {
            this._attributeName = this._token.ToString();
            this._token.J(0);
        }

        /// <summary>
        /// Closes the attribute whose name is in _attributeName and whose value is in _token. Under
        /// _strictXml an attribute named xmlns or xmlns:p is treated as a namespace declaration
        /// instead: "xmlns:a" gives prefix "a", and bare "xmlns" gives "". The declaration goes
        /// into the current element's scope and is reported to the sink.
        /// </summary>
        private void EndAttribute()
        {
            if (_strictXml && _attributeName.StartsWith("xmlns"))
            {
                string prefix = "";
                int colon = this._attributeName.IndexOf(':');
                if (colon > 0)
                {
                    prefix = StringHelper2.F(this._attributeName, colon + 1);
                }
                string uri = this._token.ToString();
                NamespaceDeclaration ns = new NamespaceDeclaration(uri, prefix);
                if (prefix.Equals("xmlns"))
                {
                    this._defaultNamespace = ns;
                }
                if (this._collectNamespaces)
                {
                    this._namespaceList.Add(ns); // for element namespace search
                }
                AddNamespaceToScope(ns); // for attribute namespace search
                RaiseNamespaceDeclaration(prefix, uri);
            }
            else
            {
                // An XmlParseException from name resolution, such as error 203 for an unknown
                // prefix, is caught here. The attribute is then kept under its raw name with an
                // empty prefix and URI.
                QualifiedName name = null;
                try
                {
                    name = ResolveAttributeName(this._attributeName);
                }
                catch (XmlParseException)
                {
                    name = new QualifiedName(this._attributeName);
                }
                this.AddAttribute(name.LocalName, name.NamespaceUri, name.Prefix, this._token.ToString());
            }

            this._attributeName = "";
            this._token.J(0);
        }

        /// <summary>
        /// StartElement clears _tagName, so the name is placed in _token first, where EndElement
        /// reads it; both events get EmptyTag.
        /// </summary>
        private void CompleteEmptyElement()
        {
            this._token.J(0);  // no need to append tag name this time.
            this._token.acM(this._tagName);
            StartElement(EmptyTag);
            EndElement(EmptyTag);
        }

        /// <summary>
        /// Reports the start tag with the attributes gathered since BeginElement and, when the tree
        /// is built, makes a child ElementContext of the current one. _attributes is then replaced
        /// rather than cleared, because the old list now belongs to that element.
        /// </summary>
        private void StartElement(bool flag)
        {
            QualifiedName name = null;
            if (_strictXml)
            {
                name = this.ResolveElementName(_tagName);
            }
            else
            {
                name = new QualifiedName(this._tagName);
            }
            // The length test is a quick first check before StringHelper2.q compares the name with
            // SCRIPT.
            if (_tagName.Length == 6 && StringHelper2.q(_tagName, "SCRIPT"))
            {
                _inScript = true;
            }
            RaiseStartElement(name.NamespaceUri, name.LocalName, _tagName, flag);
            if (_buildTree)
            {
                _currentElement = new ElementContext(this._currentElement, name, _attributes, _namespaceList, _markupStart, LinePosition, this, LineNumber);
            }
            _attributes = new ValueList();
            this._tagName = "";
        }

        /// <summary>
        /// The end tag name is read from _token. The end event and tree update come first, and only
        /// then does strict mode check the name against the open-tag stack. A mismatch is therefore
        /// reported to the sink before error 201 is thrown.
        /// </summary>
        private void EndElement(bool flag)
        {
            this.FlushText(0);
            string tagName = _token.ToString();

            QualifiedName name = null;
            if (_strictXml)
            {
                name = this.ResolveElementName(tagName);
            }
            else
            {
                name = new QualifiedName(tagName);
            }
            if (_inScript && StringHelper2.q(tagName, "SCRIPT"))
            {
                _inScript = false; // end of script tagged section
            }
            this.RaiseEndElement(name.NamespaceUri, name.LocalName, tagName, flag);
            if (_buildTree && _currentElement != null)
            {
                // The end offsets are stored here: an empty element uses its own J, any other
                // element uses _markupStart, the '<' of the end tag. The finished element is added
                // to its parent, which becomes current. The root stays current when it closes.
                _currentElement.v = this.LinePosition;
                if (flag)
                {
                    this._currentElement.t = this._currentElement.J;
                }
                else
                {
                    this._currentElement.t = this._markupStart;
                }
                if (this._currentElement.G() != null)
                { // attach completed element to parent's child list
                    this._currentElement.G().D(this._currentElement);
                    this._currentElement = this._currentElement.G();
                }
            }

            if (_strictXml)
            {
                if (this._elementStack.X() || !tagName.Equals(this._elementStack.s()))
                {
                    throw new XmlParseException(201, "Unbalanced element tag: " + tagName);
                }
                this._elementStack.O(this._elementStack.H() - 1);
                this.GetNamespaceCount();
                // Each namespace declared on the closing element, found in the innermost scope, is
                // reported as ended before that scope is popped.
                ValueList scope = (ValueList)this._namespaceStack.i(this._namespaceStack.H() - 1);
                if (scope != null)
                {
                    for (int index = 0; index < scope.H(); index++)
                    {
                        NamespaceDeclaration ns = (NamespaceDeclaration)scope.i(index);
                        RaiseNamespaceEnd(ns.R());
                    }
                }
            }
            PopNamespaceScope();
            // FindNamespace("") returns null when no open scope declares a default namespace.
            this._defaultNamespace = this.FindNamespace("");
            this._token.J(0);
        }

        private void FlushComment()
        {
            FlushText(0);
            this.RaiseComment(_token.ToString());
            this._token.J(0);
        }

        /// <summary>
        /// The token holds everything between "&lt;?" and "?&gt;", such as xml version="1.0"
        /// encoding="utf-8". Everything after the first space is scanned with AttributePattern.
        /// Each name/value pair sits in _attributes only while RaiseXmlDeclaration runs, and an
        /// encoding value is passed to t.
        /// </summary>
        private void FlushXmlDeclaration()
        {
            FlushText(0);
            string declaration = _token.ToString();
            int space = declaration.IndexOf(' ');
            if (space > -1)
            { /* ?xml note */
                string attributes = StringHelper2.F(declaration, space + 1);
                PatternMatch match = AttributePattern.O(attributes);
                if (match.i())
                {
                    do
                    {
                        string name = match.i(1);
                        string value = match.i(3);
                        if (StringHelper2.q(name, "encoding"))
                        {
                            t(value);
                        }
                        this._attributes.Add(new AttributeEntry3(name, "", "", value));
                    } while (match.q());
                }
            }
            this.RaiseXmlDeclaration(declaration);
            this._attributes.Clear();
            this._token.J(0);
        }

        private void FlushDocType()
        {
            FlushText(0);
            this.RaiseDocType(_token.ToString());
            _token.J(0);
        }

        /// <summary>
        /// Reports the section name and body. The body is added to the current element's text only
        /// when the name is exactly EVDEFEN.
        /// </summary>
        private void FlushEvdeFen()
        {
            // The name is trimmed for the event but compared untrimmed when deciding whether the
            // body joins the tree.
            this.RaiseAttribute(this._token.ToString().Trim(), this._text.ToString());
            if (this._buildTree && _token.ToString().Equals("EVDEFEN") && this._currentElement != null)
            {
                this._currentElement.kkh.acM(this._text);
            }
            this._token.J(0);
            this._text.J(0);
        }

        /* finds existing node info for the tag, or create new one */
        private QualifiedName ResolveElementName(string rawName)
        {
            // A cached name is reused only if its prefix still resolves to the same URI in the
            // current scopes; otherwise a name for the new URI is fetched or created. For example,
            // a cached "a:x" with URI "urn:1", seen again where a is bound to "urn:2", is looked
            // up under "a:x:urn:2".
            QualifiedName name = this.LookupName(rawName);
            if (name != null)
            {
                string uri = ResolveElementPrefix(name.Prefix);
                if (uri == null || !uri.Equals(name.NamespaceUri))
                {
                    name = GetOrCreateName(rawName, name.Prefix, name.LocalName, uri);
                }
            }
            else
            {
                // An unprefixed name looks up prefix "", so under strict parsing it needs a
                // default namespace unless bit 2 of _prefixFlags is set.
                string text = rawName;
                int colon = text.IndexOf(':');
                string localName = StringHelper2.F(text, colon + 1);
                string prefix = "";
                if (colon > 0)
                {
                    prefix = StringHelper2.L(text, 0, colon);
                }
                string namespaceUri = this.ResolveElementPrefix(prefix);
                name = GetOrCreateName(rawName, prefix, localName, namespaceUri);
            }
            return name;
        }

        /// <summary>
        /// An unknown prefix raises error 202. When bad element prefixes are ignored, the error is
        /// passed to A instead and the prefix resolves to "".
        /// </summary>
        private string ResolveElementPrefix(string prefix)
        {
            NamespaceDeclaration ns = this.FindNamespace(prefix);
            if (ns == null)
            {
                // handle IgnoreBadElementPrefixes
                XmlParseException error = new XmlParseException(202, "Unknown element prefix (can't find namespace).");
                if (!IgnoresBadElementPrefixes())
                {
                    throw error;
                }
                this.A(error);
                return "";
            }
            return ns.R();
        }

        private string ResolveAttributePrefix(string prefix)
        {
            /*
             * XML Spec: Default namespaces do not apply directly to attributes.
             */

            if (prefix == null || prefix.Length == 0)
            {
                return "";
            }
            NamespaceDeclaration ns = this.FindNamespace(prefix);
            if (ns == null)
            {
                // handle IgnoreBadAttributePrefixes
                XmlParseException error = new XmlParseException(203, "Unknown attribute prefix (can't find namespace).");
                if (!IgnoresBadAttributePrefixes())
                {
                    throw error;
                }
                A(error);
                return "";
            }
            return ns.R();
        }

        private QualifiedName LookupName(string rawName)
        {
            return (QualifiedName)HashtableHelper2.m(this.NameCache, rawName);
        }

        /// <summary>
        /// Names with a URI are stored under raw name plus ':' plus URI and, on creation, also
        /// under the raw name alone, so LookupName later finds the last one created. For "p:x" in
        /// "urn:a" the keys are "p:x:urn:a" and "p:x"; a name without a URI uses only "p:x".
        /// </summary>
        internal QualifiedName GetOrCreateName(string rawName, string prefix, string localName, string namespaceUri)
        {
            string key = rawName;
            if (namespaceUri != null && namespaceUri.Length > 0)
            {
                key = key + ":" + namespaceUri;
            }
            QualifiedName name = (QualifiedName)HashtableHelper2.m(this.NameCache, key);
            if (name == null)
            {
                name = new QualifiedName(prefix, localName, namespaceUri, rawName);
                HashtableHelper2.L(this.NameCache, key, name);
                if (namespaceUri != null && namespaceUri.Length > 0)
                {
                    HashtableHelper2.L(this.NameCache, rawName, name);
                }
            }
            return name;
        }

        /// <summary>
        /// An empty stack is left alone, so an extra pop does nothing.
        /// </summary>
        private void PopNamespaceScope()
        {
            if (this._namespaceStack.H() > 0)
            {
                this._namespaceStack.O(this._namespaceStack.H() - 1);
            }
        }

        private void PushNamespaceScope()
        {
            this._namespaceStack.Add(null);
        }

        /// <summary>
        /// Adds the declaration to the innermost scope, creating that scope's list on first use.
        /// The stack must already hold an entry, which BeginElement pushes.
        /// </summary>
        private void AddNamespaceToScope(NamespaceDeclaration ns)
        {
            int last = this._namespaceStack.H() - 1;
            ValueList scope = (ValueList)this._namespaceStack.i(last);
            if (scope == null)
            {
                scope = new ValueList();
                this._namespaceStack.H(scope, last);
            }
            scope.Add(ns);
        }

        /// <summary>
        /// Searches scopes from innermost outward and, within a scope, in declaration order. An
        /// inner element's declaration therefore hides an outer one with the same prefix. A null
        /// prefix is treated as "".
        /// </summary>
        private NamespaceDeclaration FindNamespace(string prefix)
        {
            prefix = prefix == null ? "" : prefix;

            for (int level = this._namespaceStack.H() - 1; level >= 0; level--)
            {
                ValueList scope = (ValueList)this._namespaceStack.i(level);
                if (scope != null)
                {
                    for (int index = 0; index < scope.H(); index++)
                    {
                        NamespaceDeclaration ns = (NamespaceDeclaration)scope.i(index);
                        if (prefix.Equals(ns.n()))
                        {
                            return ns;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Works like ResolveElementName, with two differences: a cached name with prefix "xml"
        /// keeps its URI without any scope lookup, and unprefixed attributes get no namespace.
        /// </summary>
        private QualifiedName ResolveAttributeName(string rawName)
        {
            QualifiedName name = LookupName(rawName);
            if (name != null)
            {
                string uri = "xml".Equals(name.Prefix) ? name.NamespaceUri : ResolveAttributePrefix(name.Prefix);
                if (uri == null || !uri.Equals(name.NamespaceUri))
                {
                    name = GetOrCreateName(rawName, name.Prefix, name.LocalName, uri);
                }
            }
            else
            {

                string localName = rawName;
                string namespaceUri = "";
                string prefix = "";

                int colon = rawName.IndexOf(':');
                if (colon > 0)
                {
                    prefix = StringHelper2.L(rawName, 0, colon);
                    // The "xml" prefix is bound to its namespace without a declaration.
                    if (prefix.Equals("xml"))
                    {
                        namespaceUri = "http://www.w3.org/XML/1998/namespace";
                    }
                    localName = StringHelper2.F(rawName, colon + 1);
                }
                if (namespaceUri.Length == 0)
                {
                    namespaceUri = ResolveAttributePrefix(prefix);
                }
                name = GetOrCreateName(rawName, prefix, localName, namespaceUri);
            }
            return name;
        }

        //start finite state machine
        protected internal void ProcessChar(char total)
        {

            /* This method churns away with the incoming data. */

            if (this.CaptureBuffer != null)
            {
                // cache file content as it arrives for later processing
                this.CaptureBuffer.acM(total); // for caching
            }
            // Both capture buffers see the character before it is parsed, so they hold the raw
            // input, including references that are resolved later.
            if (this._schemaBuffer != null)
            {
                this._schemaBuffer.acM(total);
            }
            if (total == '\n')
            {
                this.LineNumber++;
            }
            this.LinePosition++;

            HandleChar(total);
        }

        /// <summary>
        /// Character state machine. States 0 and 8 are content and after-markup whitespace, 1 to 7
        /// and 11 to 12 read a start tag and its attributes, 13, 29 and 18 read an end tag, 14 to
        /// 17 read entities, 19 to 31 read declarations, comments and EVDEFEN sections. Several
        /// cases hand the same character on to a new state by calling themselves, then return early
        /// so the previous-character history is updated only once, by the outer call.
        /// </summary>
        private void HandleChar(char total)
        {
            switch (_state)
            {
                // After markup, whitespace is held in _text. At the first other character, the run
                // is reported as whitespace if that character is '<' or whitespace is not
                // preserved; otherwise it stays and begins the next text. The character itself is
                // then handled as content.
                case 8:
                    /* after markup */
                    if (IsSpaceChar(total))
                    {
                        this.AppendText(total);
                        break;
                    }
                    if (total == '<' || !this._preserveWhitespace)
                    {
                        this.FlushText(1);
                    }
                    this._state = 0;
                    this.HandleContentChar(total);
                    break;

                case 0:
                    this.HandleContentChar(total);
                    break;

                // Entity reference in character data. Any character that cannot be part of a name
                // ends the reference. A ';' is consumed, while any other character is run again as
                // ordinary content, so "&amp x" keeps the space.
                case 14: //in entity
                    if (this.IsNameChar(total) || total == '#')
                    {
                        this._entityName.acM(total);
                        break;
                    }
                    // While capturing, the name and terminator go into the text unresolved. The
                    // '&' itself was never added to the text here, so the captured text reads
                    // "amp;" rather than "&amp;".
                    if (!this.IsCapturing())
                    {
                        this.ResolveEntity(total);
                        this.AppendText(this._entityValue.ToString());
                    }
                    else
                    {
                        this.AppendText(this._entityName.ToString());
                        this.AppendText(total);
                        this._entityName.J(0);
                    }
                    this._state = 0;
                    if (total == ';')
                    {
                        break;
                    }
                    this.HandleChar(total);
                    return;

                // Entity in an unquoted attribute value. It works like state 14, but the result is
                // added to _token and reading goes back to state 7.
                case 15:
                    if (this.IsNameChar(total) || total == '#')
                    {
                        this._entityName.acM(total);
                        break;
                    }
                    this.ResolveEntity(total);
                    this._token.acM(this._entityValue.ToString());
                    this._state = 7;
                    if (total == ';')
                    {
                        break;
                    }
                    this.HandleChar(total);
                    return;

                // Entity in a single-quoted value, returning to state 11. Unlike state 14,
                // capturing keeps the whole reference, '&' included, in the value.
                case 16:
                    if (this.IsNameChar(total) || total == '#')
                    {
                        this._entityName.acM(total);
                        break;
                    }
                    if (!this.IsCapturing())
                    {
                        this.ResolveEntity(total);
                        this._token.acM(this._entityValue.ToString());
                    }
                    else
                    {
                        this._token.acM("&");
                        this._token.acM(this._entityName.ToString());
                        this._token.acM(total);
                        this._entityName.J(0);
                    }
                    this._state = 11;
                    if (total == ';')
                    {
                        break;
                    }
                    this.HandleChar(total);
                    return;

                // Entity in a double-quoted value, returning to state 12; it is always resolved,
                // even while capturing.
                case 17:
                    if (this.IsNameChar(total) || total == '#')
                    {
                        this._entityName.acM(total);
                        break;
                    }
                    this.ResolveEntity(total);
                    this._token.acM(this._entityValue.ToString());
                    this._state = 12;
                    if (total == ';')
                    {
                        break;
                    }
                    this.HandleChar(total);
                    return;

                // Processing instruction or XML declaration after "<?". The '?' before '>' has
                // already gone into _token and is taken off before FlushXmlDeclaration. For "<?>"
                // the opening '?' counts as the previous character, so the instruction ends at
                // once with an empty token, which the length check covers.
                case 21: //look for end of definition
                    if (total == '>' && _previousChar == '?')
                    {
                        if (this._token.R() > 0)
                        {
                            this._token.J(this._token.R() - 1);
                        }
                        this.FlushXmlDeclaration();
                        this._state = 8;
                        break;
                    }
                    this._token.acM(total);
                    break;

                // After "<!-", a second '-' starts the comment body with an empty token. Anything
                // else makes it a declaration, whose token starts with the '-' added earlier.
                case 19:
                    if (total == '-')
                    {
                        this._token.J(0);
                        this._state = 20;
                        break;
                    }
                    this._state = 23;
                    this._token.acM(total);
                    break;

                case 20:
                    if (total == '-')
                    {
                        this._state = 30;
                        break;
                    }
                    this._token.acM(total);
                    break;

                // After one '-' inside a body, a second '-' ends the body, which is reported now
                // unless capturing. Otherwise the held '-' (the previous character) and this one
                // go back into the body, so "a-b" is kept whole.
                case 30:
                    if (total == '-')
                    {
                        if (!IsCapturing())
                        {
                            this.FlushComment();
                        }
                        this._state = 31;
                    }
                    else
                    {
                        this._token.acM(_previousChar);
                        this._token.acM(total);
                        this._state = 20;
                    }
                    break;

                // After "--" only '>' is allowed. With HTMLComments, whitespace is skipped and a
                // '-' goes to state 19, so "<!-- a -- -- b -->" is read as two comments, " a " and
                // " b ". While capturing, the comment is reported only here.
                case 31:
                    if (this._htmlComments)
                    {
                        if (total == '-')
                        {
                            this._state = 19;
                            break;
                        }
                        if (Char.IsWhiteSpace(total))
                        {
                            break; /* Skip through white space */
                        }
                    }
                    if (total != '>')
                    {
                        throw new XmlParseException(204, "Invalid XML: extra characters in comment declaration.");
                    }
                    if (IsCapturing())
                    {
                        this.FlushComment();
                    }
                    this._state = 8;
                    break;

                // Reads the section name after "<![", and '[' opens the body in state 24. A "]>"
                // before any '[' ends the section with an empty body once the ']' is removed from
                // the name.
                case 25: //EVDEFEN section detected
                    if (total == '[')
                    {
                        this._state = 24;
                        break;
                    }
                    if (total == '>' && this._previousChar == ']')
                    {
                        this._token.J(this._token.R() - 1);
                        this.FlushEvdeFen();
                        this._state = 0;
                        break;
                    }
                    this._token.acM(total);
                    break;

                // Section body, kept in _text until "]]>". The two ']' were already added and are
                // removed first. Both section endings go to state 0 rather than 8, so whitespace
                // that follows is treated as text.
                case 24:
                    if (total == '>' && this._previousChar == ']' && this._beforePreviousChar == ']')
                    {
                        this._text.J(this._text.R() - 2);
                        this.FlushEvdeFen(); /* ]]> goes at the end */
                        this._state = 0;
                        break;
                    }
                    this._text.acM(total);
                    break;

                // After "<!", '[' starts a EVDEFEN section, '-' a possible comment, and '>' ends
                // an empty declaration, which is dropped without being reported.
                case 22:
                    if (total == '[')
                    {
                        this._state = 25;
                        break;
                    }
                    if (total == '-')
                    {
                        this._token.acM(total);
                        this._state = 19;
                        break;
                    }
                    if (total == '>')
                    { /* Not a comment or EVDEFEN -- some other declaration */
                        this._state = 8;
                        break;
                    }
                    this._state = 23;
                    this._token.acM(total);
                    break;

                // Declaration such as DOCTYPE. A '>' inside brackets or quotes does not end it:
                // '[' switches to state 28 until the next ']', and quotes switch to 26 or 27 until
                // the matching quote. Every character, delimiters included, stays in the token.
                // Brackets are not counted, so the first ']' always returns here.
                case 23:
                    if (total == '>')
                    {
                        this._state = 8;
                        this.FlushDocType();
                        break;
                    }
                    if (total == '[')
                    {
                        this._state = 28;
                    }
                    else if (total == '\"')
                    {
                        this._state = 27;
                    }
                    else if (total == '\'')
                    {
                        this._state = 26;
                    }
                    this._token.acM(total);
                    break;

                case 28:
                    if (total == ']')
                    {
                        this._state = 23;
                    }
                    this._token.acM(total);
                    break;

                case 26:
                    if (total == '\'')
                    {
                        this._state = 23;
                    }
                    this._token.acM(total);
                    break;

                case 27:
                    if (total == '\"')
                    {
                        this._state = 23;
                    }
                    this._token.acM(total);
                    break;

                // LinePosition now counts this character too, so subtracting 2 gives the same '<'
                // offset HandleContentChar stored. A character that cannot begin a name and is not
                // '/', '?' or '!' makes the '<' ordinary text, so "a < b" keeps "< b" as text.
                case 2: //storemode 1
                    this._markupStart = (this.LinePosition - 2);
                    if (!this.IsNameStartChar(total) && total != '/' && total != '?' && total != '!')
                    {
                        this.AppendText('<');
                        this._state = 0;
                        HandleChar(total);
                        return;
                    }
                    this._state = 1;
                    // A false result means the character was already handed back to HandleChar,
                    // which updated the character history, so this call returns without doing it
                    // again.
                    if (!this.HandleTagNameChar(total))
                    {
                        return;
                    }
                    break;

                case 1: //look for attribute name
                    if (!this.HandleTagNameChar(total))
                    {
                        return;
                    }
                    break;

                // Between attributes. A '/' is passed over here and recognised through
                // _previousChar when '>' arrives.
                case 3: /* store mode 2 - look for attribute, or for space (embedded attribute */
                    if (this.IsSpaceChar(total) || total == '/')
                    {
                        /* XML wants handling space between the tag name and the first attribute */
                        break;
                    }
                    if (total == '>')
                    {
                        if (this._previousChar == '/')
                        {
                            this.CompleteEmptyElement();
                        }
                        else
                        {
                            this.StartElement(ContentTag);
                        }
                        this._state = 8;
                        break;
                    }
                    this._token.acM(total);
                    this._state = 4;
                    break;

                // Attribute name. Whitespace may still be followed by '=', so it goes to state 5,
                // and '=' goes to the value in state 6. A '>' or '/' closes a value-less attribute
                // at once, as in <input disabled> or <a b/>.
                case 4: /* found tag_name - find attributes */
                    if (this.IsSpaceChar(total) || total == '>' || total == '=' || total == '/')
                    {
                        this.EndAttributeName();
                        if (IsSpaceChar(total))
                        {
                            this._state = 5;
                            break;
                        }
                        if (total != '=')
                        {
                            this.EndAttribute();
                        }
                        if (total == '>')
                        {
                            if (_previousChar == '/')
                            {
                                CompleteEmptyElement();
                            }
                            else
                            {
                                StartElement(ContentTag);
                            }
                            this._state = 8;
                            break;
                        }
                        // After '/', state 3 waits for the '>' that completes an empty element.
                        this._state = (total == '=') ? 6 : 3;
                        break;
                    }
                    this._token.acM(total);
                    break;

                // After an attribute name followed by whitespace. Any character other than '=' or
                // '>' means the previous attribute had no value, so it is closed; any but '/' then
                // begins a new name.
                case 5:
                    if (this.IsSpaceChar(total))
                    {
                        break;
                    }
                    if (total == '=')
                    {
                        this._state = 6;
                        break;
                    }
                    if (total == '>')
                    {
                        this.EndAttribute();
                        if (_previousChar == '/')
                        {
                            this.CompleteEmptyElement();
                        }
                        else
                        {
                            this.StartElement(ContentTag);
                        }
                        this._state = 8;
                        break;
                    }
                    if (total == '/')
                    {
                        this.EndAttribute();
                        this._state = 3;
                        break;
                    }
                    this.EndAttribute(); // no more attribute
                    this._token.acM(total);
                    this._state = 4; // look for more attributes
                    break;

                // Before the value. A '>' here, as in "<a b=>", closes the attribute with an empty
                // value except in strict mode. Quotes select states 11 and 12, '&' starts an
                // entity, and any other character begins an unquoted value.
                case 6:
                    if (this.IsSpaceChar(total))
                    {
                        /* ignore whitespace before the value */
                        break;
                    }
                    switch (total)
                    {
                        case '>':
                            if (this._strictXml)
                            {
                                throw new XmlParseException(204, "Invalid XML markup.");
                            }
                            this.EndAttribute();
                            if (this._previousChar == '/')
                            {
                                this.CompleteEmptyElement();
                            }
                            else
                            {
                                this.StartElement(ContentTag);
                            }
                            this._state = 8;
                            break;
                        case '\'':
                            this._state = 11;
                            break;
                        case '\"':
                            this._state = 12;
                            break;
                        case '&':
                            this._entityName.J(0);
                            this._state = 15;
                            break;
                        default:
                            this._token.acM(total);
                            this._state = 7;
                            break;
                    }
                    break;

                // Unquoted value, ended by whitespace or '>'. In <a href=x/> the '/' has already
                // joined the value, so it is removed before the attribute closes and the element
                // is completed as empty.
                case 7:
                    if (total == '&')
                    {
                        this._entityName.J(0);
                        this._state = 15;
                        break;
                    }
                    if (this.IsSpaceChar(total) || total == '>')
                    {
                        if (total == '>' && this._previousChar == '/')
                        {
                            this._token.J(this._token.R() - 1);
                        }
                        this.EndAttribute();
                        if (total == '>')
                        {
                            if (this._previousChar == '/')
                            {
                                this.CompleteEmptyElement();
                            }
                            else
                            {
                                this.StartElement(ContentTag);
                            }
                            this._state = 8;
                            break;
                        }
                        this._state = 3; /* let's see if there's anymore attributes */
                        break;
                    }
                    this._token.acM(total);
                    break;

                // Single-quoted value. A double quote is ordinary here, and the closing quote
                // leads back to state 3.
                case 11:
                    switch (total)
                    {
                        case '\'':
                            this.EndAttribute();
                            this._state = 3;
                            break;
                        case '&':
                            this._entityName.J(0);
                            this._state = 16;
                            break;
                        default:
                            this._token.acM(total);
                            break;
                    }
                    break;

                case 12:
                    switch (total)
                    {
                        case '\"':
                            this.EndAttribute();
                            this._state = 3;
                            break;
                        case '&':
                            this._entityName.J(0);
                            this._state = 17;
                            break;
                        default:
                            this._token.acM(total);
                            break;
                    }
                    break;

                // End tag name after "</". If the first character cannot start a name, as in "</
                // a>", the "</" becomes text and the character is handled again as content.
                case 13:
                    // end tag
                    if (this._previousChar == '/' && !this.IsNameStartChar(total))
                    {
                        /* invalid syntax, so write out end tag */
                        this.AppendText("</");
                        this._state = 0;
                        HandleChar(total);
                        break;
                    }
                    if (this.IsNameChar(total))
                    {
                        this._token.acM(total);
                        break;
                    }
                    // The first character that is not part of the name is handled again in state
                    // 29.
                    this._state = 29;
                    HandleChar(total);
                    break;

                // A tag name that fails the filters is put back as text, "</" plus the name, and
                // the current character is handled as content. Otherwise the element ends here,
                // and a character other than '>' leads to state 18, which skips to the next '>'.
                case 29:
                    if (IsSpaceChar(total))
                    {
                        /* ignore whitespace between tag name and > */
                        break;
                    }
                    if (!this.MatchesTagFilter(_token))
                    {
                        this.AppendText("</");
                        this.AppendText(this._token.ToString());
                        this._state = 0;
                        this.HandleChar(total);
                        return;
                    }
                    EndElement(ContentTag);
                    this._state = (total != '>') ? 18 : 8;
                    break;

                case 18:
                    /* unusual syntax encountered (may have whitespace between tag name 
                     * and >, but tag end can't have attributes, else these will be skipped
                     */
                    if (this._strictXml)
                    {
                        throw new XmlParseException(204, "Invalid XML markup.");
                    }
                    // Outside strict mode, characters up to '>' are dropped, and reading resumes
                    // in state 0.
                    if (total == '>')
                    {
                        this._state = 0;
                    }
                    break;

                default:
                    break;
            }

            this._beforePreviousChar = this._previousChar;
            this._previousChar = total;

            // Runs after each character while CheckPendingException is on, which is the default.
            if (this._checkPendingException)
            {
                base.t();
            }
        }

        /// <summary>
        /// In content, '&amp;' starts an entity name in state 14, and '&lt;' starts markup in state
        /// 2 after FlushText(2) reports the text before it. A newline is kept in the text and, with
        /// _flushOnNewline, the line's text is reported through FlushText(3).
        /// </summary>
        private void HandleContentChar(char total)
        {
            switch (total)
            {
                case '&':
                    this._entityName.J(0);
                    this._state = 14;
                    break;
                case '<':
                    this._markupStart = this.LinePosition - 1;
                    this.FlushText(2);
                    this._token.J(0);
                    this._state = 2;
                    break;
                case '\n':
                    this.AppendText(total);
                    if (this._flushOnNewline)
                    {
                        this.FlushText(3);
                    }
                    break;
                default:
                    this.AppendText(total);
                    break;
            }
        }

        /// <summary>
        /// Reads a tag name and, at the first character outside the name, decides the kind of
        /// markup: '!' leads to declarations, comments and sections, '?' to processing
        /// instructions, and '/' right after '&lt;' to an end tag. Inside a SCRIPT element, or when
        /// the name fails the tag filters, "&lt;" and the name go back into the text and the
        /// character is reprocessed as content. In that case false is returned so the caller skips
        /// the history update.
        /// </summary>
        private bool HandleTagNameChar(char total)
        {
            if (this.IsNameChar(total))
            {
                /* process attribute name */
                this._token.acM(total);
                return true;
            }
            if (total == '!')
            {
                /* entity definition */
                this._token.J(0);
                this.FlushText(0);
                this._state = 22;
                return true;
            }
            if (total == '?')
            {
                /* XML processing instruction */
                this._token.J(0);
                this.FlushText(0);
                this._state = 21;
                return true;
            }
            if (total == '/' && this._previousChar == '<')
            {
                // end tag
                this._state = 13;
                return true;
            }
            if (this._inScript)
            {
                this.AppendText('<');
                this.AppendText(this._token.ToString());
                this._state = 0;
                HandleChar(total);
                return false;
            }
            if (!this.MatchesTagFilter(_token))
            {
                this.AppendText('<');
                this.AppendText(this._token.ToString());
                this._state = 0;
                HandleChar(total);
                return false;
            }
            // BeginElement reports any pending text before the start-tag events.
            this.BeginElement();
            if (total == '>')
            {
                if (this._previousChar == '/')
                {
                    this.CompleteEmptyElement();
                }
                else
                {
                    this.StartElement(ContentTag);
                }
                this._state = 8;
                return true;
            }
            this._state = 3;
            return true;
        }

        /// <summary>
        /// Each Raise method passes its arguments to the sink and does nothing when no sink was
        /// given.
        /// </summary>
        public void RaiseNamespaceDeclaration(string namespacePrefix, string namespaceURI)
        {
            if (this._sink != null)
            {
                this._sink.ox(namespacePrefix, namespaceURI);
            }
        }

        public void RaiseEndElement(string qName, string adjustedTagName, String tagName, bool addattribute)
        {
            if (this._sink != null)
            {
                this._sink.cU(qName, adjustedTagName, tagName, addattribute);
            }
        }

        public void RaiseStartElement(string tag_name, string adjustedTagName, string tagName, bool addattribute)
        {
            if (this._sink != null)
            {
                this._sink.cr(tag_name, adjustedTagName, tagName, addattribute);
            }
        }

        public void RaiseNamespaceEnd(string namespace_uri_string)
        {
            if (this._sink != null)
            {
                this._sink.aMc(namespace_uri_string);
            }
        }

        /// <summary>
        /// The value is passed in a one-element array so the sink can replace it. Whatever the
        /// array then holds is written back into entity_chars, and HandleChar uses that as the text
        /// or attribute value.
        /// </summary>
        public void RaiseEntity(string entity_name, TextBuilder entity_chars)
        {
            if (this._sink != null)
            {
                string[] value = new string[1];
                value[0] = entity_chars.ToString();
                this._sink.ow(entity_name, value);
                entity_chars.J(0);
                entity_chars.acM(value[0]);
            }
        }

        public void RaiseText(string char_chunk)
        {
            if (this._sink != null)
            {
                this._sink.aMM(char_chunk);
            }
        }

        public void RaiseProcessingInstruction(string white_chunk)
        {
            if (this._sink != null)
            {
                this._sink.aMQ(white_chunk);
            }
        }

        public void RaiseComment(string comment)
        {
            if (this._sink != null)
            {
                this._sink.aMS(comment);
            }
        }

        public void RaiseDocType(string declaration)
        {
            if (this._sink != null)
            {
                this._sink.aMl(declaration);
            }
        }

        public void RaiseXmlDeclaration(string definition)
        {
            if (this._sink != null)
            {
                this._sink.aMT(definition);
            }
        }

        public void RaiseAttribute(string msg, string MessageType)
        {
            if (this._sink != null)
            {
                this._sink.of(msg, MessageType);
            }
        }

        public override void RaiseError(int number, string str)
        {
            if (this._sink != null)
            {
                this._sink.op(number, str);
            }
        }

        /// <summary>
        /// Passed as the last argument of start and end events: EmptyTag for a self-closing tag,
        /// ContentTag for an ordinary one.
        /// </summary>
        private static bool EmptyTag = true;
        private static bool ContentTag = false;

        /// <summary>
        /// Group 1 is the name, group 2 the optional quote and group 3 the value. For
        /// encoding='utf-8' the lookbehind alternative for ' gives utf-8, while an unquoted
        /// standalone=yes matches [\w]* and gives yes.
        /// </summary>
        private static PatternRegex AttributePattern = new PatternRegex("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
    }
}
