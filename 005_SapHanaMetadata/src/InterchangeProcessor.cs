/*
 * Receives envelope, loop and segment callbacks from the EdiParser it owns. It mirrors their
 * nesting in an optional EdiNode tree and forwards each event to an IEdiListener2 when one was
 * supplied. Bits of envelopeState track what is open: bit 1 is set by OnInterchangeHeader, bit 2
 * by OnControlSegment and bit 4 by OnGroupHeader, and the matching trailer handlers clear them.
 * cursorNode descends on each header and climbs back on each trailer, so the callbacks must arrive
 * in properly nested pairs. Named settings go through ApplyConfigurationSetting. The tree is built
 * unless the control level is 3, and XPath selection and RenderDom depend on it.
 */
using System;
using System.Text;

namespace SapHana.Metadata
{
	internal class InterchangeProcessor : EdiHandlerBase2, EdiHandlerBase
	{
		private string encoding;

		/// <summary>
		/// Kept between 0 and 3 by SetControlLevel. Level 3 turns off the tree, while levels 1 and
		/// 2 change how envelope nodes are attached.
		/// </summary>
		private int controlLevel;

		private long offset;

		/// <summary>
		/// Bit flags: 1 means an interchange is open (checked by the delimiter setters), 2 is set
		/// by OnControlSegment, and 4 is set by OnGroupHeader.
		/// </summary>
		private int envelopeState;

		/// <summary>
		/// When true, a successful selection stores the node's own v() path in currentPath instead
		/// of the path the caller gave.
		/// </summary>
		private bool resolveXPath;

		private bool completed;

		private string rootPath;

		private string lastPath;

		private string currentPath;

		private EdiParser parser;

		private EdiSegment currentSegment;

		/// <summary>
		/// Created on the first interchange header while the tree is being built; every interchange
		/// node is attached under it.
		/// </summary>
		private EdiNode domRoot;

		/// <summary>
		/// The starting point for relative paths in FindNode; it moves only when SelectXPath
		/// succeeds.
		/// </summary>
		private EdiNode contextNode;

		/// <summary>
		/// The node that new children are added to; it descends on headers and loops and climbs on
		/// trailers.
		/// </summary>
		private EdiNode cursorNode;

		private bool useSchemaId;

		private bool preserveWhitespace;

		/// <summary>
		/// Kept here as well as in the parser, so that ResetState can apply it again after
		/// parser.ResetParser.
		/// </summary>
		private bool allowShortIsa;

		private string isaDelimiter;

		/// <summary>
		/// Defaults to true; while set, changing a delimiter throws until an interchange header has
		/// set bit 1.
		/// </summary>
		private bool changeDelimiterCheck;

		private ContentStream contentStream;

		private NodeFactory nodeFactory = new NodeFactory();

		/// <summary>
		/// Stays null when the source is not an IEdiListener2, which turns every Notify and Report
		/// method into a no-op.
		/// </summary>
		private IEdiListener2 listener;

		/// <summary>
		/// The parser must exist before Reset runs, because ResetState calls into it; US(0) then
		/// hands the grammar to the parser.
		/// </summary>
		public InterchangeProcessor(object listenerSource, object owner) : base(owner)
		{
			if (listenerSource != null && listenerSource is IEdiListener2)
			{
				listener = (IEdiListener2)listenerSource;
			}

			parser = new EdiParser(this);
			parser.SetErrorSink(this);

			Reset();
			US(0);
		}

		/// <summary>
		/// request.L picks the setting by name. When request.J() is true, the current value is
		/// returned as a string, with booleans spelled "True" or "False"; otherwise the value is
		/// applied and "" is returned. A HasXPath read or a PrintXElements/PrintXML write matches
		/// nothing in the second chain and ends in the base class call, as do unknown names.
		/// </summary>
		protected internal override string ApplyConfigurationSetting(ArgumentReader request)
		{
			if (request.L("Encoding"))
			{
				if (!request.J())
				{
					this.SetEncoding(request.q());
				}
				else
				{
					return this.GetEncoding();
				}
			}
			else if (request.L("CrossFieldValidationEnabled"))
			{
				if (!request.J())
				{
					this.SetCrossFieldValidation(request.A());
				}
				else
				{
					return GetCrossFieldValidation() + "";
				}
			}
			else if (request.L("FieldDatatypeValidationEnabled"))
			{
				if (!request.J())
				{
					this.SetDatatypeValidation(request.A());
				}
				else
				{
					return GetDatatypeValidation() + "";
				}
			}
			else if (request.L("ResolveXPathOnSet"))
			{
				if (!request.J())
				{
					this.SetResolveXPath(request.A());
				}
				else
				{
					return GetResolveXPath() + "";
				}
			}
			else if (request.L("ElementDelimiter"))
			{
				if (!request.J())
				{
					this.SetElementDelimiter(this.vv(request));
				}
				else
				{
					return GetElementDelimiter() + "";
				}
			}
			else if (request.L("SegmentDelimiter"))
			{
				if (!request.J())
				{
					this.SetSegmentDelimiter(this.vv(request));
				}
				else
				{
					return GetSegmentDelimiter() + "";
				}
			}
			else if (request.L("ComponentDelimiter"))
			{
				if (!request.J())
				{
					this.SetComponentDelimiter(this.vv(request));
				}
				else
				{
					return GetComponentDelimiter() + "";
				}
			}
			else if (request.L("ChangeDelimiterCheck"))
			{
				if (!request.J())
				{
					changeDelimiterCheck = request.A();
				}
				else
				{
					return changeDelimiterCheck + "";
				}
			}
			else if (request.L("ReleaseChar"))
			{
				if (!request.J())
				{
					this.SetReleaseChar(this.vv(request));
				}
				else
				{
					return GetReleaseChar() + "";
				}
			}
			else if (request.L("ConvertToXML"))
			{
				// A conversion runs only on the write path; the read path returns "".
				if (!request.J())
				{
					return this.ConvertToXml(request.G());
				}
				return "";
			}
			else
			{
				if (request.L("HasXPath"))
				{
					if (!request.J())
					{
						return this.HasXPath(request.q()) + "";
					}
				}
				else if (request.L("PrintXElements") || request.L("PrintXML"))
				{
					if (request.J())
					{
						return RenderDom();
					}
				}
				if (request.L("AllowShortISA"))
				{
					if (!request.J())
					{
						this.SetAllowShortIsa(request.A());
					}
					else
					{
						return GetAllowShortIsa() + "";
					}
				}
				else if (request.L("ISADelimiter"))
				{
					if (!request.J())
					{
						this.SetIsaDelimiter(request.q());
					}
					else
					{
						return GetIsaDelimiter() + "";
					}
				}
				else if (request.L("AllowTrailingSeparator"))
				{
					if (!request.J())
					{
						this.SetTrailingSeparator(request.A());
					}
					else
					{
						return GetTrailingSeparator() + "";
					}
				}
				else if (request.L("UseSchemaId"))
				{
					if (!request.J())
					{
						useSchemaId = request.A();
					}
					else
					{
						return useSchemaId + "";
					}
				}
				else if (request.L("PreserveWhitespace"))
				{
					if (!request.J())
					{
						preserveWhitespace = request.A();
					}
					else
					{
						return preserveWhitespace + "";
					}
				}
				else
				{
					if (request.L("ExtraData"))
					{
						if (request.J())
						{
							return this.GetExtraData();
						}
					}
					return base.ApplyConfigurationSetting(request);
				}
			}
			return "";
		}

		private char GetComponentDelimiter()
		{
			return RU().B();
		}

		/// <summary>
		/// Blocked with error 1100 while changeDelimiterCheck is on and bit 1 of envelopeState is
		/// clear; reading a delimiter is never blocked. The other three delimiter setters use the
		/// same guard.
		/// </summary>
		private void SetComponentDelimiter(char delimiter)
		{
			if (changeDelimiterCheck && (envelopeState & 1) == 0)
			{
				throw new ArchiveException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			RU().i(delimiter);
		}

		private char GetElementDelimiter()
		{
			return RU().W();
		}

		private void SetElementDelimiter(char delimiter)
		{
			if (changeDelimiterCheck && (envelopeState & 1) == 0)
			{
				throw new ArchiveException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			RU().D(delimiter);
		}

		private char GetSegmentDelimiter()
		{
			return RU().J();
		}

		private void SetSegmentDelimiter(char delimiter)
		{
			if (changeDelimiterCheck && (envelopeState & 1) == 0)
			{
				throw new ArchiveException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			RU().F(delimiter);
		}

		private char GetReleaseChar()
		{
			return RU().i();
		}

		private void SetReleaseChar(char releaseChar)
		{
			if (changeDelimiterCheck && (envelopeState & 1) == 0)
			{
				throw new ArchiveException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			RU().K(releaseChar);
		}

		/// <summary>
		/// Restores the configuration defaults (for example "ASCII" encoding and the delimiter
		/// check turned on), then clears the per-run state.
		/// </summary>
		private void Reset()
		{
			controlLevel = 0;
			useSchemaId = false;
			preserveWhitespace = false;
			allowShortIsa = false;
			isaDelimiter = "";
			contentStream = null;
			rootPath = "";
			lastPath = "";
			encoding = "ASCII";
			changeDelimiterCheck = true;

			ResetState();
		}

		/// <summary>
		/// Clears the tree, the cursor, the envelope bits and the path. It then pushes
		/// allowShortIsa and isaDelimiter into the parser again after its reset, so those settings
		/// survive between runs.
		/// </summary>
		private void ResetState()
		{
			offset = 0L;
			completed = false;
			envelopeState = 0;
			currentSegment = null;
			contextNode = null;
			domRoot = null;
			cursorNode = null;
			parser.ResetParser();
			currentPath = "";
			parser.SetEarlyTerminatorAllowed(allowShortIsa);
			parser.SetTerminatorOverride(isaDelimiter);
		}

		public string GetEncoding()
		{
			return encoding;
		}

		public void SetEncoding(string value)
		{
			encoding = value;
		}

		public int GetControlLevel()
		{
			return controlLevel;
		}

		/// <summary>
		/// Any value outside 0 to 3 becomes 3. For example, -1 and 5 both turn off the tree.
		/// </summary>
		public void SetControlLevel(int level)
		{
			controlLevel = level;
			if (controlLevel < 0 || controlLevel > 3)
			{
				controlLevel = 3;
			}
		}

		public void SetRootPath(string path)
		{
			rootPath = path;
		}

		private bool GetResolveXPath()
		{
			return resolveXPath;
		}

		public void SetResolveXPath(bool value)
		{
			resolveXPath = value;
		}

		/// <summary>
		/// These settings map onto parser flags with other names: cross-field validation uses
		/// IsVerboseReporting, datatype validation uses IsSuppressingEmpty, and the trailing
		/// separator uses IsValidating.
		/// </summary>
		public bool GetCrossFieldValidation()
		{
			return parser.IsVerboseReporting();
		}

		public void SetCrossFieldValidation(bool value)
		{
			parser.SetVerboseReporting(value);
		}

		private bool GetDatatypeValidation()
		{
			return parser.IsSuppressingEmpty();
		}

		protected internal void SetDatatypeValidation(bool value)
		{
			parser.SetSuppressingEmpty(value);
		}

		private bool GetTrailingSeparator()
		{
			return parser.IsValidating();
		}

		protected internal void SetTrailingSeparator(bool value)
		{
			parser.SetValidating(value);
		}

		private bool GetAllowShortIsa()
		{
			return parser.IsEarlyTerminatorAllowed();
		}

		protected internal void SetAllowShortIsa(bool value)
		{
			allowShortIsa = value;
			parser.SetEarlyTerminatorAllowed(value);
		}

		private string GetIsaDelimiter()
		{
			return parser.GetTerminatorOverride();
		}

		private void SetIsaDelimiter(string value)
		{
			isaDelimiter = value;
			parser.SetTerminatorOverride(value);
		}

		/// <summary>
		/// preserveWhitespace is applied to the grammar only here, and only when Rn().GetLength()
		/// is 2. Changing that setting later has no effect until US runs again.
		/// </summary>
		public override void US(int level)
		{
			base.US(level);
			FieldWriterBase grammar = Rn();
			if (grammar.GetLength() == 2)
			{
				((LoopSpec)grammar).J(preserveWhitespace);
			}
			parser.SetGrammar(Rn());
		}

		public string GetExtraData()
		{
			return parser.GetRawText();
		}

		/// <summary>
		/// A null, empty or "." path is accepted without moving the context; any other path that
		/// selects nothing throws error 1012.
		/// </summary>
		public void ValidateXPath(string path)
		{
			if (path == null || path.Length == 0 || path.Equals("."))
			{
				return;
			}
			if (!SelectXPath(path))
			{
				throw new ArchiveException(1012, "Invalid XPath.");
			}
		}

		/// <summary>
		/// Throws 1013 when no tree exists. On success it moves contextNode, resets the element
		/// flags of the node's segment and updates currentPath; on failure the context stays as it
		/// was.
		/// </summary>
		private bool SelectXPath(string path)
		{
			if (path == null || path.Length == 0 || path.Equals("."))
			{
				return false;
			}
			if (domRoot == null)
			{
				throw new ArchiveException(1013, "DOM tree unavailable (set BuildDOM and reparse).");
			}
			EdiNode node = FindNode(path);
			if (node != null)
			{
				contextNode = node;
				EdiSegment segment = contextNode.rU();
				if (segment != null)
				{
					segment.ResetElementFlags();
				}
				currentPath = path;
				if (resolveXPath)
				{
					currentPath = node.v();
				}
			}
			return node != null;
		}

		/// <summary>
		/// Runs the same lookup as SelectXPath but leaves contextNode and currentPath unchanged.
		/// </summary>
		private bool HasXPath(string path)
		{
			if (path == null || path.Length == 0 || path.Equals("."))
			{
				return false;
			}
			if (domRoot == null)
			{
				throw new ArchiveException(1013, "DOM tree unavailable (set BuildDOM and reparse).");
			}
			EdiNode node = FindNode(path);

			return node != null;
		}

		/// <summary>
		/// Renders each child of the root in turn; the root node itself never appears in the
		/// output.
		/// </summary>
		public string RenderDom()
		{
			string text = "";
			if (domRoot != null)
			{
				for (EdiNode node = domRoot.rx(); node != null; node = node.u())
				{
					text += RenderNode(node, 0);
				}
			}
			return text;
		}

		/// <summary>
		/// Returns 1 only at control level 2; this mode is passed to lp when attaching group and
		/// transaction nodes.
		/// </summary>
		private int GetGroupAttachMode()
		{
			int level = GetControlLevel();
			if (level == 2)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Returns 1 at control levels 1 and 2; this mode is passed to lp when attaching
		/// interchange nodes.
		/// </summary>
		private int GetInterchangeAttachMode()
		{
			int level = GetControlLevel();
			if (level == 1 || level == 2)
			{
				return 1;
			}
			return 0;
		}

		private bool IsBuildingDom()
		{
			return GetControlLevel() != 3;
		}

		/// <summary>
		/// Climbs through G() until it reaches a node whose rg() is 3, or runs out of nodes. The
		/// helpers below stop at 5 and at 4 instead.
		/// </summary>
		private void MoveToInterchangeNode()
		{
			while (cursorNode != null && cursorNode.rg() != 3)
			{
				cursorNode = cursorNode.G();
			}
		}

		private void MoveToTransactionNode()
		{
			while (cursorNode != null && cursorNode.rg() != 5)
			{
				cursorNode = cursorNode.G();
			}
		}

		private void MoveToGroupNode()
		{
			while (cursorNode != null && cursorNode.rg() != 4)
			{
				cursorNode = cursorNode.G();
			}
		}

		/// <summary>
		/// Reads the first element through EdiUtil.B, or returns 0 when the segment has no
		/// elements. The result is passed as the count in group and transaction end notifications.
		/// </summary>
		private int GetCount(EdiSegment segment)
		{
			if (segment.GetElementCount() <= 0)
			{
				return 0;
			}
			return EdiUtil.B(segment.GetElement(0).G());
		}

		/// <summary>
		/// Setting bit 1 here is what permits delimiter changes. Any exception from RenderValue is
		/// caught and reported as code 10 at the element one past the last. The begin notification
		/// still fires, carrying "" as the control number.
		/// </summary>
		public void OnInterchangeHeader(EdiSegment segment)
		{
			currentSegment = segment;
			envelopeState |= 1;
			if (IsBuildingDom())
			{
				cursorNode = nodeFactory.P(3, segment);
				if (domRoot == null)
				{
					domRoot = nodeFactory.H(6);
				}
				domRoot.lp(cursorNode, GetInterchangeAttachMode());
			}
			string text = "";
			FieldWriterBase grammar = Rn();
			try
			{
				text = grammar.RenderValue(segment);
			}
			catch (Exception)
			{
				l(10, "IX Control Number is missing.", segment.GetPosition(), segment.GetSegmentId(), "000", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
			}
			NotifyInterchangeBegin(segment.GetSegmentId(), text, parser.GetRawText());
		}

		/// <summary>
		/// A path starting with "/" gets "root" prepended and starts from domRoot; "/ISA/GS"
		/// becomes "root/ISA/GS". A relative path starts from contextNode when one is set. When
		/// tokenizer.H() is false, the start node itself is returned.
		/// </summary>
		private EdiNode FindNode(string path)
		{
			bool absolute = false;
			if (path.StartsWith("/", System.StringComparison.Ordinal))
			{
				absolute = true;
				path = "root" + path;
			}
			EdiNode node = null;
			node = ((!absolute && contextNode != null) ? contextNode : domRoot);
			LineReader tokenizer = new LineReader(path, "/");
			tokenizer.q(true);
			if (tokenizer.H() && node != null)
			{
				node = node.i(tokenizer, absolute);
			}
			return node;
		}

		/// <summary>
		/// n() picks the component type (0→1, 1→0, 3→2, 4→3, 5→4). Any other value, such as 2,
		/// leaves the translator's defaults unchanged.
		/// </summary>
		private string ConvertToXml(string inputPath)
		{
			EdiTranslator translator = new EdiTranslator(null, new object());
			translator.Uc(Rf());
			translator.SetInputPath(inputPath);
			switch (n())
			{
				case 0:
					translator.SetComponentType(1);
					translator.SetFormatMode(0);
					break;
				case 1:
					translator.SetComponentType(0);
					translator.SetFormatMode(0);
					break;
				case 3:
					translator.SetComponentType(2);
					translator.SetFormatMode(0);
					break;
				case 4:
					translator.SetComponentType(3);
					translator.SetFormatMode(0);
					break;
				case 5:
					translator.SetComponentType(4);
					translator.SetFormatMode(0);
					break;
			}
			translator.Translate();
			return translator.GetOutput();
		}

		/// <summary>
		/// ANDing with -2 clears bit 1. The cursor climbs to the interchange node and then one
		/// level above it. Only ArchiveException is caught.
		/// </summary>
		public void OnInterchangeTrailer(EdiSegment segment)
		{
			currentSegment = segment;
			envelopeState &= -2;
			if (IsBuildingDom())
			{
				MoveToInterchangeNode();
				cursorNode = cursorNode.G();
			}
			string text = "";
			FieldWriterBase grammar = Rn();
			try
			{
				text = grammar.RenderHeader(segment);
			}
			catch (ArchiveException)
			{
				l(10, "IX End Control Number is missing.", segment.GetPosition(), segment.GetSegmentId(), "000", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
			}
			NotifyInterchangeEnd(segment.GetSegmentId(), text, parser.GetRawText());
		}

		/// <summary>
		/// Only an ArchiveException with code 1011 is turned into a report, using "024" in the loop
		/// id field; every other exception is rethrown.
		/// </summary>
		public void OnControlSegment(EdiSegment segment)
		{
			currentSegment = segment;
			envelopeState |= 2;
			if (IsBuildingDom())
			{
				EdiNode node = nodeFactory.P(4, segment);
				cursorNode.lp(node, GetGroupAttachMode());
				cursorNode = node;
			}
			string text = "";
			FieldWriterBase grammar = Rn();
			try
			{
				text = grammar.RenderName(segment);
			}
			catch (ArchiveException ex)
			{
				if (ex.H() == 1011)
				{
					l(10, ArchiveException.H(ex), segment.GetPosition(), segment.GetSegmentId(), "024", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
				}
				else
				{
					throw;
				}
			}
			NotifyGroupBegin(segment.GetSegmentId(), text, parser.GetRawText());
		}

		/// <summary>
		/// ANDing with -3 clears bit 2, and the cursor climbs to the type-4 node and then one level
		/// above it.
		/// </summary>
		public void OnDataSegment(EdiSegment segment)
		{
			currentSegment = segment;
			envelopeState &= -3;
			if (IsBuildingDom())
			{
				MoveToGroupNode();
				cursorNode = cursorNode.G();
			}
			string text = "";
			FieldWriterBase grammar = Rn();
			try
			{
				text = grammar.RenderHeader(segment);
			}
			catch (ArchiveException)
			{
				l(10, "GS End Control Number is missing.", segment.GetPosition(), segment.GetSegmentId(), "000", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
			}
			NotifyGroupEnd(segment.GetSegmentId(), text, GetCount(segment), parser.GetRawText());
		}

		/// <summary>
		/// Nothing here is guarded, so exceptions from RenderBody or RenderOpen reach the parser.
		/// </summary>
		public void OnGroupHeader(EdiSegment segment)
		{
			currentSegment = segment;
			envelopeState |= 4;
			if (IsBuildingDom())
			{
				EdiNode node = nodeFactory.P(5, segment);
				cursorNode.lp(node, GetGroupAttachMode());
				cursorNode = node;
			}
			FieldWriterBase grammar = Rn();
			string text = grammar.RenderBody(segment);
			string text2 = grammar.RenderOpen(segment);
			NotifyTransactionBegin(segment.GetSegmentId(), text, text2, parser.GetRawText());
		}

		/// <summary>
		/// ANDing with -5 clears bit 4, and the cursor climbs to the type-5 node and then one level
		/// above it.
		/// </summary>
		public void OnGroupTrailer(EdiSegment segment)
		{
			currentSegment = segment;
			envelopeState &= -5;
			if (IsBuildingDom())
			{
				MoveToTransactionNode();
				cursorNode = cursorNode.G();
			}
			string text = "";
			FieldWriterBase grammar = Rn();
			try
			{
				text = grammar.RenderHeader(segment);
			}
			catch (ArchiveException)
			{
				l(10, "TX End Control Number is missing.", segment.GetPosition(), segment.GetSegmentId(), "000", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
			}
			NotifyTransactionEnd(segment.GetSegmentId(), text, GetCount(segment), parser.GetRawText());
		}

		/// <summary>
		/// The loop node becomes the cursor, so every call must be matched by one OnLoopExit, which
		/// climbs exactly one level.
		/// </summary>
		public void OnPendingTag(string name)
		{
			if (IsBuildingDom())
			{
				EdiNode node = nodeFactory.K(2, name);
				cursorNode.Up(node);
				cursorNode = node;
			}
			NotifyLoopBegin(name);
		}

		public void OnLoopExit()
		{
			if (IsBuildingDom())
			{
				cursorNode = cursorNode.G();
			}
			NotifyLoopEnd();
		}

		/// <summary>
		/// Adds a type-1 leaf under the cursor without moving the cursor.
		/// </summary>
		public void AcceptSegment(EdiSegment segment)
		{
			currentSegment = segment;
			if (IsBuildingDom())
			{
				EdiNode node = nodeFactory.P(1, segment);
				cursorNode.Up(node);
			}
			NotifySegment(segment.GetSegmentId(), segment.GetDisplayName(), segment.GetRawValue(), parser.GetRawText());
		}

		public void OnSkippedText(string text)
		{
		}

		public void OnSkippedSegment(EdiSegment segment)
		{
		}

		/// <summary>
		/// When no schema is found, the listener is notified with R() and the lookup is tried once
		/// more. If it still fails, error 1005 is reported, and null is passed to parser.SetSchema.
		/// </summary>
		public void StartSchemaMatch(FieldWriterBase grammar, string transactionType)
		{
			ElementNode schema = vL(transactionType);
			if (schema == null)
			{
				NotifySchemaEvent(transactionType, R());
				schema = vL(transactionType);
			}
			if (schema == null)
			{
				string message = "Could not find schema for transaction set " + transactionType;
				ReportError(1005, message);
			}
			parser.SetSchema(schema);
		}

		public override void ReportError(int code, string message)
		{
			if (listener != null)
			{
				listener.Tx(code, message);
			}
		}

		public virtual void NotifySchemaEvent(string transactionType, string location)
		{
			if (listener != null)
			{
				listener.TI(transactionType, location);
			}
		}

		/// <summary>
		/// The two offsets are not passed on to the listener.
		/// </summary>
		public override void ForwardEvent(int code, string message, int position, string segmentId, string loopId, string errorType, string errorCode, int elementIndex, int startOffset, int endOffset)
		{
			if (listener != null)
			{
				listener.Y(code, message, position, segmentId, loopId, errorType, errorCode, elementIndex);
			}
		}

		public virtual void NotifyInterchangeBegin(string tag, string controlNumber, string rawText)
		{
			if (listener != null)
			{
				listener.SZ(tag, controlNumber, rawText);
			}
		}

		public virtual void NotifyGroupBegin(string tag, string controlNumber, string rawText)
		{
			if (listener != null)
			{
				listener.cb(tag, controlNumber, rawText);
			}
		}

		public virtual void NotifyTransactionBegin(string tag, string controlNumber, string code, string rawText)
		{
			if (listener != null)
			{
				listener.jV(tag, controlNumber, code, rawText);
			}
		}

		public virtual void NotifyLoopBegin(string name)
		{
			if (listener != null)
			{
				listener.rZ(name);
			}
		}

		public virtual void NotifyLoopEnd()
		{
			if (listener != null)
			{
				listener.Nf();
			}
		}

		public virtual void NotifyTransactionEnd(string tag, string controlNumber, int count, string rawText)
		{
			if (listener != null)
			{
				listener.jh(tag, controlNumber, count, rawText);
			}
		}

		public virtual void NotifyGroupEnd(string tag, string controlNumber, int count, string rawText)
		{
			if (listener != null)
			{
				listener.jZ(tag, controlNumber, count, rawText);
			}
		}

		public virtual void NotifyInterchangeEnd(string tag, string controlNumber, string rawText)
		{
			if (listener != null)
			{
				listener.ca(tag, controlNumber, rawText);
			}
		}

		public virtual void NotifySegment(string tag, string name, string value, string rawText)
		{
			if (listener != null)
			{
				listener.Mb(tag, name, value, rawText);
			}
		}

		/// <summary>
		/// Indents two spaces per depth level; for example, depth 2 gives four spaces. The tag name
		/// comes from rk(), a tag attribute is added when ro() is non-empty, and each element
		/// becomes an attribute named by W() with its value written through LoopSpec.X. A node
		/// without children is self-closing, and every line ends in CRLF.
		/// </summary>
		private string RenderNode(EdiNode node, int depth)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string indent = "";
			for (int i = 0; i < depth; i++)
			{
				indent += "  ";
			}
			stringBuilder.Append(indent);
			stringBuilder.Append("<");
			stringBuilder.Append(node.rk());
			if (!EdiUtil.i(node.ro()))
			{
				stringBuilder.Append(" tag=\"");
				stringBuilder.Append(node.ro());
				stringBuilder.Append("\"");
			}
			EdiSegment segment = node.rU();
			if (segment != null)
			{
				for (int j = 0; j < segment.GetElementCount(); j++)
				{
					DataElement element = segment.GetElement(j);
					stringBuilder.Append(" ");
					stringBuilder.Append(element.W());
					stringBuilder.Append("=\"");
					LoopSpec.X(element.y(), stringBuilder);
					stringBuilder.Append("\"");
				}
			}
			EdiNode child = node.rx();
			if (child == null)
			{
				stringBuilder.Append("/>\r\n");
			}
			else
			{
				stringBuilder.Append(">\r\n");
				while (child != null)
				{
					stringBuilder.Append(RenderNode(child, depth + 1));
					child = child.u();
				}
				stringBuilder.Append(indent);
				stringBuilder.Append("</");
				stringBuilder.Append(node.rk());
				stringBuilder.Append(">\r\n");
			}
			return stringBuilder.ToString();
		}

		private static ObjectList sharedList = new ObjectList();
	}
}
