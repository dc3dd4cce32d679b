/*
 * Turns streamed JSON text into flat path/value items, driven by callbacks from JsonParser.
 * JsonStream and JsonStreamFlatten both act as the parser's event handler. ParseChars feeds
 * characters to the parser, which calls OnStartElement, OnValue and OnEndElement; these keep a
 * path stack, fill builders, and hand finished items to the ConnectionHandle3 context or a sink.
 * Errors raised inside callbacks are stored in Failure and thrown by ThrowIfFailed on the next
 * write or at Finish. JsonStreamBase holds the shared failure handling, array-level tests and the
 * conversion of user paths into normalized /json/... form; JsonStream needs InitializePaths before
 * any write, since that creates its parser.
 */
using System;
using System.Data.Common;
using System.Data.SqlTypes;
using SapHana.Metadata;
namespace SapHana.Metadata
{
	/// <summary>
	/// Emits an item for objects found at configured root paths or repeat patterns, with their
	/// values collected by path; name maps and element names rename values or add entries, and an
	/// optional page value is passed to a page provider.
	/// </summary>
	internal class JsonStream : JsonStreamBase, IJsonStreamConfig, IJsonEventHandler
	{
		protected internal AttributeTable NameMap;
		protected internal AttributeTable ElementNames;
		/// <summary>
		/// When set, TryOpenRow also adds _repeatpath and _wildcardrepeatpath entries to each
		/// opened row.
		/// </summary>
		private bool IncludeRepeatPath;
		protected internal int InputFormat;
		protected internal bool KeepRawValues;
		private CaptureBase ValueCapture;
		protected internal bool IgnoreCase;
		protected internal bool EmitOuterValue;
		protected internal string CurrentValue;
		protected internal PathTracker Path;
		protected internal TextBuilder CurrentPath;
		protected internal bool HasNameMap;
		protected internal bool HasRepeatPaths;
		protected internal bool UseWildcard;
		private bool HasElementNames;
		/// <summary>
		/// Set when '[' opens and cleared by any value or start element, so at the matching close
		/// it is still true only for an array with no content; OnEndElement then emits an empty
		/// value for it.
		/// </summary>
		protected internal bool PendingArray;
		/// <summary>
		/// Latest value seen at a PagePaths path before the page was emitted; EmitPage passes it to
		/// the page provider.
		/// </summary>
		protected internal string PendingValue;
		/// <summary>
		/// Once true, EmitPage does nothing and StoreValue stops capturing PendingValue.
		/// </summary>
		protected internal bool PageEmitted;
		protected internal bool IsEndOfStream;
		protected internal ConnectionHandle3 Context;
		protected internal JsonParser Parser;
		protected internal OutputSink2 Output;
		protected internal bool ObjectOpened;
		protected internal bool ArrayOpened;
		/// <summary>
		/// When false, StoreValue skips the general value collection, leaving only name-map and
		/// element-name entries.
		/// </summary>
		protected internal bool CollectValues = true;
		protected internal ItemList2 RootPaths = new ItemList2();
		protected internal ItemList2 RepeatPaths = new ItemList2();
		protected internal ItemList2 ExtraPaths = new ItemList2();
		protected internal ItemList2 PagePaths = new ItemList2();
		/// <summary>
		/// Passed with PendingValue to StringUtil.HV in EmitPage.
		/// </summary>
		protected internal string PageUrlFormat = "{0}";
		protected internal bool UsePageProvider = true;
		protected internal bool FireStackUpdate = true;
		protected internal JsonObjectBuilder Builder = new JsonObjectBuilder();
		protected internal CapacityPolicy StackConfig = new CapacityPolicy(2, 1);
		/// <summary>
		/// Maps a concrete path to the repeat pattern FindRepeatPath matched for it; misses are not
		/// cached.
		/// </summary>
		protected internal AttributeTable RepeatPathCache = new AttributeTable();
		protected internal string WildcardPath = "";
		/// <summary>
		/// A null context is rejected at once, because every flushed item goes through it. Path is
		/// built with StackConfig, and CurrentPath is taken from it here and later given to
		/// ValueCapture.
		/// </summary>
		public JsonStream(ConnectionHandle3 c)
		{
			if (c == null)
			{
				throw new EvaluationException("JsonStream", "The context must be specified for JsonStream to create items.");
			}
			Context = c;
			Path = new PathTracker(StackConfig);
			CurrentPath = Path.i();
		}

		/// <summary>
		/// Must run before ParseChars: it creates the parser and applies ConfigureParser, so
		/// Charset and InputFormat are read now. Each path is normalized; one whose '%' appears
		/// after index 0 becomes a repeat pattern, any other an exact root path. With no paths,
		/// /json is the only root. Example: "items.*.name" normalizes to /json/items/%/name and
		/// goes to RepeatPaths.
		/// </summary>
		public virtual void InitializePaths(ItemList3<string> c)
		{
			Parser = new JsonParser(this);
			ConfigureParser();
			if (c.Sl() == 0)
			{
				RootPaths.Add("/json");
			}
			else
			{
				using (CollectionEnumerator<string> m = c.i())
				{
					while (m.MoveNext())
					{
						string n = NormalizePath(m.Current, IgnoreCase);
						if (n.IndexOf(JsonStreamBase.WildcardToken) > 0)
						{
							RepeatPaths.Add(n);
						}
						else
						{
							RootPaths.Add(n);
						}
					}
				}
			}
			Builder.D();
			// These flags are read on every event, so they are refreshed once the path lists and
			// maps are in place.
			HasNameMap = NameMap != null && NameMap.O() > 0;
			HasRepeatPaths = RepeatPaths != null && RepeatPaths.A() > 0;
		}

		/// <summary>
		/// Options are passed as text; Charset and InputFormat are read from fields at call time,
		/// so a later change takes effect only at the next InitializePaths or Restart.
		/// </summary>
		private void ConfigureParser()
		{
			Parser.F(false);
			Parser.u("CacheContent=False");
			Parser.u("TrackNameStackIndexes=True");
			Parser.u("FireEndElementBeforeStackUpdate=True");
			Parser.u("Charset=" + base.Charset);
			Parser.u("InputFormat=" + InputFormat);
			Parser.u("FireEventsOnBrackets=True");
		}

		/// <summary>
		/// Re-applies ConfigureParser after Parser.C() so the next input is parsed with the same
		/// options.
		/// </summary>
		public void Restart()
		{
			Parser.C();
			ConfigureParser();
		}

		/// <summary>
		/// Throws any failure stored by an earlier callback before parsing more, then runs the
		/// one-time root-markup check. Parser errors whose message contains "Invalid JSON" go
		/// through JsonErrorFactory with a hint; all others become an EvaluationException with code
		/// "500".
		/// </summary>
		public void ParseChars(char[] c, int m, int n)
		{
			ThrowIfFailed();
			ValidateMarkup();
			try
			{
				Parser.lr(c, m, n);
			}
			catch (System.Exception s)
			{
				if (StringUtil.aMI(s).Contains("Invalid JSON"))
				{
					throw JsonErrorFactory.H("500", "{0} Expected json, but could not parse the response.", StringUtil.aMI(s));
				}
				throw new EvaluationException("500", StringUtil.aMI(s));
			}
		}

		public virtual void Reset()
		{
			// Builder.D() runs before the failure check, so it happens even when a stored failure
			// is then thrown.
			Builder.D();
			ThrowIfFailed();
		}

		public virtual IndexMap<string, string> GetFlattened()
		{
			throw new EvaluationException("JsonStream", "Use JsonStreamFlatten for flattening functionality.");
		}

		public virtual void SetNameMap(AttributeTable c)
		{
			// Keys go through NormalizePath and values are lowercased when LowercaseNames is set,
			// so StoreValue can look them up by Path.ToString().
			NameMap = CopyNameMap(c, base.LowercaseNames, IgnoreCase);
			HasNameMap = c != null && c.O() > 0;
		}

		public virtual void AddPath(string c)
		{
			Builder.i(c);
		}

		public virtual void SetElementNames(AttributeTable c)
		{
			ElementNames = CopyNameMap(c, base.LowercaseNames, IgnoreCase);
			HasElementNames = c != null && c.O() > 0;
		}

		public virtual void SetIgnoreCase(bool c)
		{
			IgnoreCase = c;
			// The flag is stored for FindRepeatPath and CopyNameMap and also passed to Path.F.
			Path.F(c);
		}

		public virtual void SetUsePageProvider(bool c)
		{
			UsePageProvider = c;
		}

		/// <summary>
		/// Like every event handler here, it does nothing once Failure is set and stores any
		/// exception in Failure instead of throwing into the parser. The kept value depends on
		/// Parser.B(): 5 gives null, 2 gives StringUtil.pe(c, true) unless KeepRawValues, and
		/// anything else keeps the text as given. A value means the enclosing array is not empty,
		/// so PendingArray is cleared.
		/// </summary>
		public virtual void OnValue(string c)
		{
			if (base.Failure != null)
			{
				return;
			}
			try
			{
				if (Parser.B() == 5)
				{
					CurrentValue = null;
				}
				else if (Parser.B() == 2)
				{
					if (KeepRawValues)
					{
						CurrentValue = c;
					}
					else
					{
						CurrentValue = StringUtil.pe(c, true);
					}
				}
				else
				{
					CurrentValue = c;
				}
				PendingArray = false;
			}
			catch (System.Exception m)
			{
				base.Failure = m;
			}
		}

		/// <summary>
		/// Bracket events leave the path stack alone and try to open a row at the current path; a
		/// named element is pushed onto Path instead. CurrentValue is cleared so OnEndElement can
		/// tell when an element got no scalar value.
		/// </summary>
		public virtual void OnStartElement(string c)
		{
			if (base.Failure != null)
			{
				return;
			}
			PendingArray = false;
			c = this.ResolveCurrentPath(c);
			try
			{
				if (UseWildcard)
				{
					WildcardPath = Path.ToString() + "/*";
				}
				ObjectOpened = false;
				ArrayOpened = false;
				if (c.Equals("{"))
				{
					ObjectOpened = true;
				}
				else if (c.Equals("["))
				{
					ArrayOpened = true;
					PendingArray = true;
				}
				else
				{
					Path.H(c);
				}
				if (ObjectOpened || ArrayOpened)
				{
					TryOpenRow(c);
				}
				if (ValueCapture != null)
				{
					ValueCapture.BeginCapture(CurrentPath);
				}
				CurrentValue = null;
			}
			catch (System.Exception m)
			{
				base.Failure = m;
			}
		}

		/// <summary>
		/// n is the index of the innermost parser level, so n == 0 means the outermost element is
		/// closing. Bracket and root closes finish rows and return; other closes emit the element's
		/// value and pop the path.
		/// </summary>
		public virtual void OnEndElement(string c)
		{
			if (base.Failure != null)
			{
				return;
			}
			if (ValueCapture != null)
			{
				ValueCapture.EndCapture(CurrentPath, CurrentValue);
			}
			c = this.ResolveCurrentPath(c);
			bool m = false;
			int n = Parser.H() - 1;
			if (c.Equals("}") || c.Equals("]") || n == 0)
			{
				// An array with no content yields EmitValue(""), unless Path.C(Builder.A()) holds
				// and the level below is not '['.
				if (PendingArray)
				{
					if (!Path.C(Builder.A()) || JsonStreamBase.IsInsideArray(Parser, n))
					{
						try
						{
							EmitValue("");
						}
						catch (System.Exception s)
						{
							base.Failure = s;
						}
					}
				}
				// Builder.J() runs for an object close, or for an array close whose level two
				// below is not '['; an empty array outside an array then also calls Builder.y().
				if (Builder.q() && Path.C(Builder.A()))
				{
					if (c.Equals("}") || !JsonStreamBase.IsNestedInArray(Parser, n))
					{
						try
						{
							Builder.J();
							if (PendingArray && !Builder.q() && Builder.i() && !JsonStreamBase.IsInsideArray(Parser, n))
							{
								Builder.y();
							}
						}
						catch (System.Exception z)
						{
							base.Failure = z;
						}
					}
				}
				PendingArray = false;
				// The stream is marked finished before FlushPending, so FlushPending can emit the
				// outer-value item when nothing else is pending.
				if (n == 0)
				{
					try
					{
						IsEndOfStream = true;
						if (Builder.q())
						{
							Builder.J();
						}
						FlushPending();
						Path.B();
					}
					catch (System.Exception aa)
					{
						base.Failure = aa;
					}
				}
				return;
			}
			// m marks an element whose name passes StringUtil.aYV.
			if (StringUtil.aYV(c))
			{
				m = true;
			}
			try
			{
				if (!m)
				{
					// For named elements, Parser.B() of 1 or 0 pops the path without storing
					// anything.
					if (Parser.B() == 1 || Parser.B() == 0)
					{
						Path.B();
						return;
					}
				}
				// A valueless element that matches a row path, resolved from the level below the
				// top, is treated as a row of its own: opened, passed to Builder.J(), and its path
				// popped.
				if (CurrentValue == null && !m && TryOpenRow(this.ResolvePathAt(Parser.H() - 1, null)))
				{
					if (FireStackUpdate)
					{
						OnStackChanged();
					}
					Builder.J();
					if (!FireStackUpdate && !Builder.q())
					{
						Builder.y();
					}
					Path.B();
					return;
				}
				if (m)
				{
					// An unnamed entry opens a row when it is not directly inside an array or
					// Parser.A(n) is 0.
					if (!JsonStreamBase.IsInsideArray(Parser, n) || Parser.A(n) == 0)
					{
						if (TryOpenRow(c))
						{
							OnStackChanged();
						}
					}
				}
				EmitValue(c);
			}
			catch (System.Exception ab)
			{
				base.Failure = ab;
			}
			// An unnamed entry outside an array whose Path.W() equals the length of Builder.A()
			// has Builder.J() called after its value.
			if (m && Path.W() == Builder.A().Length && !JsonStreamBase.IsInsideArray(Parser, n))
			{
				try
				{
					Builder.J();
				}
				catch (System.Exception ac)
				{
					base.Failure = ac;
				}
			}
			CurrentValue = null;
			// The path is kept for an unnamed entry whose level n is '['; every other close pops
			// one level.
			if (!m || !Parser.i(n).Equals("["))
			{
				Path.B();
			}
		}

		/// <summary>
		/// Parser callbacks with no work for this class.
		/// </summary>
		public virtual void OnStartDocument()
		{
		}

		public void OnWarning(int c, string m)
		{
		}

		public void OnComment(string c)
		{
		}

		public void OnProcessingInstruction(string c)
		{
		}

		public void OnEndOfInput()
		{
		}

		/// <summary>
		/// Returns true when the current path starts a row. Repeat patterns are checked before
		/// exact root paths. A repeat row opens only when PathTracker.P(Builder.A(), n) does not
		/// hold, and pending items are flushed first when Builder.q() is false. A matched repeat
		/// pattern that fails that check returns false without trying root paths.
		/// </summary>
		private bool TryOpenRow(string c)
		{
			string m = Path.ToString();
			string n = HasRepeatPaths ? FindRepeatPath(m) : null;
			if (HasRepeatPaths && !StringUtil.aYV(n))
			{
				if (!PathTracker.P(Builder.A(), n))
				{
					if (!Builder.q())
					{
						FlushPending();
					}
					if (IncludeRepeatPath && !PathTracker.P(Builder.A(), n))
					{
						Builder.X(n);
						TextBuilder s = new TextBuilder();
						// Builds the concrete path from ResolvePathAt at each level, skipping
						// bracket levels; if the levels resolve to json, {, items, [ and {, the
						// result is /json/items.
						for (int z = 0; z < Parser.H(); z++)
						{
							string aa = this.ResolvePathAt(z, Parser.i(z));
							if (!aa.Equals("[") && !aa.Equals("{"))
							{
								s.acM("/").acM(aa);
							}
						}
						Builder.i(n + "[_repeatpath]", "_repeatpath", s.ToString());
						Builder.i(n + "[_wildcardrepeatpath]", "_wildcardrepeatpath", n);
					}
					else
					{
						Builder.X(n);
					}
					Path.K(n);
					if (HasElementNames && ElementNames.ContainsKey(n))
					{
						// Steps down from the level under the top, skipping bracket levels, to
						// find the nearest named ancestor and records it under the mapped element
						// name.
						int ab = Parser.H() - 2;
						string ac = Parser.i(ab);
						while (ac.Equals("[") || ac.Equals("{"))
						{
							ab--;
							ac = this.ResolvePathAt(ab, null);
						}
						Builder.i(n + "[nameElement]", (string)ElementNames.A(n), ac);
					}
					return true;
				}
			}
			else if (RootPaths.Contains(m))
			{
				if (!Builder.q())
				{
					FlushPending();
				}
				if (IncludeRepeatPath && !PathTracker.P(Builder.A(), m))
				{
					Builder.X(m);
					Builder.i(m + "[_repeatpath]", "_repeatpath", m);
				}
				else
				{
					Builder.X(m);
				}
				if (HasElementNames && ElementNames.ContainsKey(m))
				{
					Builder.i(m, (string)ElementNames.A(m), c);
				}
				return true;
			}
			return false;
		}

		protected internal virtual void EmitValue(string c)
		{
			StoreValue(c, false);
		}

		/// <summary>
		/// With m true, the final general collection step is skipped; EmitValue always passes
		/// false.
		/// </summary>
		protected internal virtual void StoreValue(string c, bool m)
		{
			string n = Path.ToString();
			// Until the page is emitted, each value at a page path overwrites PendingValue.
			if (!PageEmitted && PagePaths.A() > 0 && PathTracker.K(PagePaths, n))
			{
				PendingValue = CurrentValue;
			}
			// A name-map hit stores the value under its mapped name and skips every later step.
			if (HasNameMap && NameMap.ContainsKey(n))
			{
				Builder.i(n, (string)NameMap.A(n), CurrentValue);
				return;
			}
			// When ElementNames has an entry for the row path plus "/%", the child is recorded
			// under that pattern with its name as the value; if the pattern is also a repeat path,
			// it is opened as a row here and passed to Builder.J().
			if (HasElementNames && PathTracker.X(Builder.A(), IgnoreCase) && ElementNames.ContainsKey(Builder.A() + "/" + JsonStreamBase.WildcardToken))
			{
				n = Builder.A() + "/" + JsonStreamBase.WildcardToken;
				bool s = false;
				if (HasRepeatPaths && RepeatPaths.Contains(n))
				{
					Builder.X(n);
					s = true;
				}
				Builder.i(n + "[nameElement]", (string)ElementNames.A(n), c);
				if (HasNameMap && NameMap.ContainsKey(n))
				{
					Builder.i(n, (string)NameMap.A(n), CurrentValue);
				}
				if (s)
				{
					Builder.J();
					return;
				}
			}
			else if (CollectValues && !m && Builder.q())
			{
				Builder.e(n, CurrentValue);
			}
		}

		/// <summary>
		/// Drains the builder while Builder.i() holds: for each item Context.VZ() receives
		/// Builder.y() and Builder.e(), then Output.O(Context) is called, or Context.hY() when
		/// there is no Output. EmitPage runs before each item, so the page value goes out ahead of
		/// the first.
		/// </summary>
		protected internal virtual void FlushPending()
		{
			bool c = false;
			while (Builder.i())
			{
				EmitPage();
				ConnectionInfo m = Context.VZ();
				m.Zd(true);
				m.ZV(Builder.y());
				m.ZE(Builder.e());
				c = true;
				if (Output == null)
				{
					Context.hY();
				}
				else
				{
					Output.O(Context);
				}
			}
			// Only when this call drained nothing, the stream has ended and EmitOuterValue is set,
			// an item carrying @isoutervalue=true is built after Builder.G() and handed on the
			// same way.
			if (!c && IsEndOfStream && EmitOuterValue)
			{
				ConnectionInfo n = Context.VZ();
				Builder.i("/json/@isoutervalue", "@isoutervalue", "true");
				Builder.G();
				n.Zd(true);
				n.ZE(Builder.e());
				n.ZV(Builder.y());
				if (Output == null)
				{
					Context.hY();
					return;
				}
				Output.O(Context);
			}
		}

		protected internal string ResolveCurrentPath(string c)
		{
			// Names that fail StringUtil.aYV are returned as given; others are resolved against
			// the top parser level.
			if (!StringUtil.aYV(c))
			{
				return c;
			}
			return JsonStreamBase.ResolveElementName(Parser, Parser.H() - 1, c);
		}

		protected internal string ResolvePathAt(int c, string m)
		{
			return JsonStreamBase.ResolveElementName(Parser, c, m);
		}

		/// <summary>
		/// Once PageEmitted is set, later calls do nothing; with UsePageProvider off, the first
		/// call only sets the flag.
		/// </summary>
		protected internal virtual void EmitPage()
		{
			if (!PageEmitted && !StringUtil.aYV(PendingValue))
			{
				PageEmitted = true;
				if (UsePageProvider)
				{
					((PageProvider)Context.ZT("PAGEPROVIDER")).aaQ(StringUtil.HV(PageUrlFormat, PendingValue));
				}
			}
		}

		/// <summary>
		/// Scans RepeatPaths in order and returns the first pattern that StringUtil.My accepts for
		/// c; a pattern ending in '%' must also pass PathTracker.e. Hits are cached; a miss returns
		/// null and is scanned again next time.
		/// </summary>
		private string FindRepeatPath(string c)
		{
			if (RepeatPathCache.ContainsKey(c))
			{
				return (string)RepeatPathCache.A(c);
			}
			for (int m = 0; m < RepeatPaths.A(); m++)
			{
				if (StringUtil.My((string)RepeatPaths.y(m), c, true))
				{
					if (!((string)RepeatPaths.y(m)).EndsWith(JsonStreamBase.WildcardToken) || PathTracker.e(c, (string)RepeatPaths.y(m), IgnoreCase))
					{
						RepeatPathCache.F(c, RepeatPaths.y(m));
						return (string)RepeatPaths.y(m);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Hook called when a row opens during an end event; empty here.
		/// </summary>
		protected internal virtual void OnStackChanged()
		{
		}

		/// <summary>
		/// WriteCharBuffer, WriteChunk, RestartStream and Finish only forward; Finish runs Reset,
		/// so a stored failure is thrown at the end.
		/// </summary>
		public void WriteCharBuffer(char[] c)
		{
			ParseChars(c, 0, c.Length);
		}

		public void WriteChunk(char[] c, int m, int n)
		{
			ParseChars(c, m, n);
		}

		public void RestartStream()
		{
			Restart();
		}

		public void Finish()
		{
			Reset();
		}

		/// <summary>
		/// Public copies of JsonObjectBuilder state constants.
		/// </summary>
		public static int StartState = JsonObjectBuilder.S;
		public static int ItemState = JsonObjectBuilder.I;
		public static int ElementState = JsonObjectBuilder.ijg;
		public static int ValueState = JsonObjectBuilder.ijh;
		public static int TerminalState = JsonObjectBuilder.T;
	}
	/// <summary>
	/// Shared base holding the stored callback failure, the root-markup check, array-level tests
	/// and path normalization.
	/// </summary>
	internal class JsonStreamBase
	{
		protected internal string RootMarkup;
		/// <summary>
		/// Set by event handlers instead of throwing; ThrowIfFailed reports it.
		/// </summary>
		public System.Exception Failure;
		public void ThrowIfFailed()
		{
			// An EvaluationException is rethrown as is; any other failure is wrapped with its
			// message.
			if (Failure != null)
			{
				if (Failure is EvaluationException)
				{
					throw (EvaluationException)Failure;
				}
				throw new EvaluationException("JSON parsing error.", StringUtil.aMI(Failure));
			}
		}

		/// <summary>
		/// True when parser level c-1 is '['; for c below 1 there is no such level.
		/// </summary>
		public static bool IsInsideArray(JsonParser a, int c)
		{
			if (c < 1)
			{
				return false;
			}
			if (a.i(c - 1).Equals("["))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The same test two levels down, at c-2; false for c below 2.
		/// </summary>
		public static bool IsNestedInArray(JsonParser a, int c)
		{
			if (c < 2)
			{
				return false;
			}
			if (a.i(c - 2).Equals("["))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Turns a user path into the stack form used for lookups. Input starting with '$' is
		/// converted first; '.' and '/' become separators; bracketed names lose their brackets, and
		/// quoted ones may hold dots; a bracket group after a name is kept; "/json" is prefixed
		/// when missing and '*' becomes '%'. Null gives an empty string. Example: "a.b[0]" builds
		/// "/a/b[0]", then "/json/a/b[0]".
		/// </summary>
		public static string NormalizePath(string a, bool c)
		{
			if (a == null)
			{
				return "";
			}
			try
			{
				// A conversion error is ignored and the raw text is normalized instead.
				a = ConvertJsonPath(a, true);
			}
			catch (System.Exception)
			{
			}
			TextBuilder e = new TextBuilder("/");
			// g is the scanner state: 1 expects a name, 2 is inside a name, 4 and 5 inside [..] or
			// ['..'], 6 after a closing bracket, 3 inside a bracket group kept in the output; k
			// holds e.R() from when that group opened.
			int g = 1;
			int k = -1;
			for (int l = 0; l < a.Length; l++)
			{
				bool m = l + 1 < a.Length;
				char n = a[l];
				char o = m ? a[l + 1] : '?';
				switch (g)
				{
				case 1:
					// For ['name'] the bracket and quote are skipped and the text copied, with \,
					// / and [ escaped when c is true; "['a.b']" yields "/a.b".
					if (m && n == '[' && o == '\'')
					{
						g = 5;
						l++;
						continue;
					}
					if (n == '[')
					{
						g = 4;
						continue;
					}
					if (n == '/' || n == '.')
					{
						continue;
					}
					g = 2;
					e.acM(n);
					continue;
				case 2:
					if (n == '[')
					{
						// A bracket right after a name is read again in state 6 by stepping l
						// back.
						g = 6;
						l--;
						continue;
					}
					if (n == '/' || n == '.')
					{
						g = 1;
						e.acM('/');
						continue;
					}
					e.acM(n);
					continue;
				case 4:
					if (n == ']')
					{
						g = 6;
						continue;
					}
					if (c)
					{
						if (n == '\\' || n == '/' || n == '[')
						{
							e.acM("\\").acM(n);
							continue;
						}
					}
					e.acM(n);
					continue;
				case 5:
					if (m && n == '\'' && o == ']')
					{
						g = 6;
						l++;
						continue;
					}
					if (c)
					{
						if (n == '\\' || n == '/' || n == '[')
						{
							e.acM("\\").acM(n);
							continue;
						}
					}
					e.acM(n);
					continue;
				case 6:
					if (n == '[')
					{
						g = 3;
						k = e.R();
						e.acM('[');
						continue;
					}
					if (n == '/' || n == '.' || n == '\\')
					{
						g = 1;
						e.acM("/");
						continue;
					}
					// With c set, a plain character following a kept bracket group calls e.Ub(k,
					// "\\") before the name continues.
					if (c && k != -1)
					{
						e.Ub(k, "\\");
						k = -1;
						g = 2;
						e.acM(n);
						continue;
					}
					g = 2;
					e.acM(n);
					continue;
				case 3:
					break;
				default:
					continue;
				}
				// State 3 copies characters until ']' closes the kept group.
				if (n == ']')
				{
					g = 6;
					e.acM(']');
				}
				else
				{
					e.acM(n);
				}
			}
			// A kept bracket group left open at the end is closed.
			if (g == 3)
			{
				e.acM("]");
			}
			a = e.ToString();
			// The check ignores case, so "/JSON/x" is not prefixed again.
			if (!a.ToLower().StartsWith("/json"))
			{
				a = "/json" + a;
			}
			// A path ending in '/' goes through StringHelper2.L with its length less one.
			if (a.EndsWith("/"))
			{
				a = StringHelper2.L(a, 0, a.Length - 1);
			}
			// Wildcards become '%', the token InitializePaths and FindRepeatPath test for.
			return a.Replace("*", "%");
		}

		/// <summary>
		/// Copies a name table with normalized keys (e is the case flag for NormalizePath) and,
		/// when c is set, lowercased values. Null gives an empty table of capacity 1. Capacity is
		/// the first HashSizes entry above twice the entry count: 10 entries give 20, so 23; past
		/// 200 entries the doubled count itself is used.
		/// </summary>
		public AttributeTable CopyNameMap(AttributeTable a, bool c, bool e)
		{
			if (a == null)
			{
				return new AttributeTable(1);
			}
			int g = a.O() * 2;
			AttributeTable k;
			AttributeEnumerator l;
			for (int m = 0; m < HashSizes.Length; m++)
			{
				if (HashSizes[m] > g)
				{
					g = HashSizes[m];
					break;
				}
			}
			k = new AttributeTable(g);
			l = a.e();
			while (l.aSY())
			{
				string n = (string)l.aSa();
				string o = (string)a.A(n);
				string p = NormalizePath(n, e);
				k.F(p, c ? o.ToLower() : o);
			}
			return k;
		}

		/// <summary>
		/// Acts only when the path begins with '$': the rest is scanned so '.' separators become
		/// '/', bracket groups are kept with their text, and a group left open at the end is closed
		/// with ']' or "']". With c false, a '[' in name position is copied as an ordinary
		/// character. Other input is returned unchanged.
		/// </summary>
		public static string ConvertJsonPath(string a, bool c)
		{
			if (a.IndexOf('$') == 0)
			{
				a = StringHelper2.F(a, 1);
				TextBuilder e = new TextBuilder("/");
				int g = 1;
				for (int k = 0; k < a.Length; k++)
				{
					bool l = k + 1 < a.Length;
					char m = a[k];
					char n = l ? a[k + 1] : '?';
					switch (g)
					{
					case 1:
						if (c & l && m == '[' && n == '\'')
						{
							g = 5;
							e.acM("['");
							k++;
							continue;
						}
						if (c && m == '[')
						{
							g = 4;
							e.acM("[");
							continue;
						}
						if (m == '.')
						{
							continue;
						}
						g = 2;
						e.acM(m);
						continue;
					case 2:
						if (m == '[')
						{
							g = 6;
							k--;
							continue;
						}
						if (m == '.')
						{
							g = 1;
							e.acM('/');
							continue;
						}
						e.acM(m);
						continue;
					case 3:
					case 4:
						if (m == ']')
						{
							g = 6;
							e.acM(']');
							continue;
						}
						e.acM(m);
						continue;
					case 5:
						if (l && m == '\'' && n == ']')
						{
							g = 6;
							k++;
							e.acM("']");
							continue;
						}
						e.acM(m);
						continue;
					case 6:
						break;
					default:
						continue;
					}
					if (m == '[')
					{
						g = 3;
						e.acM('[');
					}
					else if (m == '.')
					{
						g = 1;
						e.acM("/");
					}
					else
					{
						g = 2;
						e.acM(m);
					}
				}
				if (g == 3 || g == 4)
				{
					e.acM("]");
				}
				else if (g == 5)
				{
					e.acM("']");
				}
				return e.ToString();
			}
			return a;
		}

		/// <summary>
		/// Level 0 keeps the given name. A null name is read via a.i(c); a name passing
		/// StringUtil.aYV directly under an object level becomes ScopeNode.EmptyName.
		/// </summary>
		public static string ResolveElementName(JsonParser a, int c, string e)
		{
			if (c == 0)
			{
				return e;
			}
			if (e == null)
			{
				e = a.i(c);
			}
			if ("{".Equals(a.i(c - 1)) && StringUtil.aYV(e))
			{
				return ScopeNode.EmptyName;
			}
			return e;
		}

		/// <summary>
		/// If RootMarkup is set it must contain StringUtil.Sy(RootPath, "json") or an error is
		/// thrown; after a pass it is cleared, so later writes skip the check.
		/// </summary>
		protected internal void ValidateMarkup()
		{
			if (RootMarkup != null && !RootMarkup.Contains(StringUtil.Sy(RootPath, "json")))
			{
				throw JsonErrorFactory.H("500", "Invalid JSON markup. Expected json, but instead found [{0}].", RootMarkup);
			}
			if (RootMarkup != null)
			{
				RootMarkup = null;
			}
		}
		protected internal string Charset = "utf-8";

		protected internal bool LowercaseNames = true;

		protected internal string RootPath = "";
		public JsonStreamBase()
		{
		}

		public static string WildcardToken = "%";
		public static int ModeNone = 0;
		public static int ModeDefault = 1;
		/// <summary>
		/// Capacity steps chosen from by CopyNameMap.
		/// </summary>
		internal static int[] HashSizes = new int[]
		{
			11,
			23,
			31,
			43,
			61,
			83,
			101,
			127,
			149,
			163,
			181,
			211,
			233,
			251,
			271,
			293,
			313,
			347,
			373,
			401
		};
	}
	/// <summary>
	/// Turns JSON into rows. While not in column mode, an object at RowPath is collected by
	/// ObjectBuilder, and its values under ColumnRoot become column names. Once column mode is set,
	/// values at ColumnFilter paths go to RowBuilder keyed by path and ColumnIndex, and FlushRows
	/// publishes them.
	/// </summary>
	internal class JsonStreamFlatten : JsonStreamBase, IJsonStreamConfig, IJsonEventHandler
	{
		protected internal ItemList<string> ColumnNames;

		protected internal string RowPath;

		protected internal string ColumnRoot;

		protected internal string ColumnFilter;

		protected internal string RowNamePrefix;

		protected internal AttributeTable ColumnNameMap;

		protected internal AttributeTable ColumnAliases;

		private string ColumnNameElement;

		private string ColumnPrefix;

		protected internal bool IgnoreCase;

		protected internal JsonObjectBuilder ObjectBuilder;

		protected internal JsonObjectBuilder RowBuilder;

		protected internal string CurrentValue;

		private NestingTracker Nesting;

		private string PendingRawValue;

		protected internal PathTracker PathTracker;

		protected internal bool HasColumnMap;

		protected internal bool UseAliases;

		private bool RestartColumns;

		private int RowMode;

		internal bool IsColumnMode;

		internal int ColumnIndex;

		internal int RowDepth;

		internal bool UseWildcardColumns;

		protected internal AttributeTable ColumnNameCache;

		protected internal bool IsArrayPending;

		protected internal ConnectionHandle3 Context;

		protected internal JsonParser Parser;

		protected internal IJsonRowSink Handler;

		protected internal bool ObjectOpened;

		protected internal bool ArrayOpened;

		/// <summary>
		/// base.ValidateMarkup is named explicitly because this class's own ValidateMarkup is the
		/// bool method that stores a column value.
		/// </summary>
		public void ParseChars(char[] a, int c, int l)
		{
			base.ThrowIfFailed();
			base.ValidateMarkup();
			try
			{
				Parser.lr(a, c, l);
			}
			catch (System.Exception m)
			{
				if (StringUtil.aMI(m).Contains("Invalid JSON"))
				{
					throw JsonErrorFactory.H("500", "{0} Expected json, but could not parse the response.", StringUtil.aMI(m));
				}
				throw new EvaluationException("500", StringUtil.aMI(m));
			}
		}

		/// <summary>
		/// Hides the base method so RowBuilder.D() runs before any stored failure is thrown; Finish
		/// calls this version.
		/// </summary>
		public new void ThrowIfFailed()
		{
			RowBuilder.D();
			base.ThrowIfFailed();
		}

		public virtual void SetColumnNames(AttributeTable a)
		{
			ColumnNameMap = CopyNameMap(a, LowercaseNames, IgnoreCase);
			HasColumnMap = a != null && a.O() > 0;
		}

		/// <summary>
		/// Values are converted as in JsonStream, without a raw option. PendingRawValue keeps the
		/// unconverted text while Nesting.L() is false; OnEndElement passes it to Nesting and
		/// always clears it.
		/// </summary>
		public virtual void OnValue(string a)
		{
			if (base.Failure != null)
			{
				return;
			}
			try
			{
				if (Parser.B() == 5)
				{
					CurrentValue = null;
				}
				else if (Parser.B() == 2)
				{
					CurrentValue = StringUtil.pe(a, true);
				}
				else
				{
					CurrentValue = a;
				}
				if (!Nesting.L())
				{
					PendingRawValue = a;
				}
				IsArrayPending = false;
			}
			catch (System.Exception c)
			{
				base.Failure = c;
			}
		}

		/// <summary>
		/// On a bracket, pending objects or rows are flushed first; then the path decides what
		/// opens: the RowPath object while not in column mode, otherwise a row when the path, or
		/// its wildcard pattern, matches ColumnFilter.
		/// </summary>
		public virtual void OnStartElement(string a)
		{
			if (base.Failure != null)
			{
				return;
			}
			IsArrayPending = false;
			try
			{
				ObjectOpened = false;
				ArrayOpened = false;
				if (a.Equals("{"))
				{
					ObjectOpened = true;
				}
				else if (a.Equals("["))
				{
					ArrayOpened = true;
				}
				else
				{
					PathTracker.H(a);
				}
				if (ObjectOpened || ArrayOpened)
				{
					if (!ObjectBuilder.q() && !IsColumnMode)
					{
						FlushObjects();
					}
					else if (!RowBuilder.q())
					{
						FlushRows();
					}
					string c = PathTracker.ToString();
					if (!IsColumnMode && PathTracker.P(RowPath, c))
					{
						ObjectBuilder.X(c);
					}
					else
					{
						if (UseWildcardColumns)
						{
							c = FindColumnFilter(c);
						}
						if (PathTracker.P(ColumnFilter, c))
						{
							RowBuilder.X(c);
							// RowDepth is the top parser level for '[' and the one below it for
							// '{'; OnEndElement compares ColumnIndex against Parser.A(RowDepth).
							RowDepth = Parser.H() - 1;
							if (ObjectOpened)
							{
								RowDepth--;
							}
							if (Nesting.L() && JsonStreamBase.IsNestedInArray(Parser, Parser.H() - 1))
							{
								Nesting.L(c);
								ColumnIndex++;
							}
							if (!IsColumnMode)
							{
								// ModeRow makes FlushRows attach a column-position table to each
								// row.
								RowMode = ModeRow;
							}
						}
					}
					if (ArrayOpened)
					{
						IsArrayPending = true;
					}
					if (!Nesting.L())
					{
						if (ArrayOpened)
						{
							Nesting.v(JsonStreamBase.ResolveElementName(Parser, Parser.H() - 2, null));
						}
						else if (ObjectOpened)
						{
							Nesting.J(JsonStreamBase.ResolveElementName(Parser, Parser.H() - 2, null));
						}
					}
				}
				CurrentValue = null;
			}
			catch (System.Exception l)
			{
				base.Failure = l;
			}
		}

		/// <summary>
		/// Nesting is updated first: a closing bracket after which Nesting.t() holds sends
		/// Nesting.q() and Nesting.G() to TryEmitColumn and returns early. Then bracket and root
		/// closes finish the object or row builders, and other closes store values and pop the
		/// path.
		/// </summary>
		public virtual void OnEndElement(string a)
		{
			if (base.Failure != null)
			{
				return;
			}
			bool c = false;
			int l = Parser.H() - 1;
			string m;
			try
			{
				if (!Nesting.L())
				{
					if (a.Equals("]"))
					{
						Nesting.A();
						if (Nesting.t())
						{
							TryEmitColumn(Nesting.q(), Nesting.G());
							Nesting.J();
							return;
						}
					}
					else if (a.Equals("}"))
					{
						Nesting.H();
						if (Nesting.t())
						{
							TryEmitColumn(Nesting.q(), Nesting.G());
							Nesting.J();
							return;
						}
					}
					else if (StringUtil.aYV(a) || (Parser.B() != 0 && Parser.B() != 1))
					{
						if (!Nesting.t())
						{
							Nesting.L(a, PendingRawValue);
						}
					}
				}
			}
			catch (System.Exception o)
			{
				base.Failure = o;
			}
			finally
			{
				// PendingRawValue belongs only to the current value.
				PendingRawValue = null;
			}
			m = PathTracker.ToString();
			if (a.Equals("}") || a.Equals("]") || l == 0)
			{
				try
				{
					// Closing the open RowPath object calls ObjectBuilder.J() and flushes; with
					// RestartColumns, a new object opens at the same path when nested two levels
					// in an array, otherwise column mode starts.
					if (ObjectBuilder.q() && PathTracker.P(m, ObjectBuilder.A()))
					{
						ObjectBuilder.J();
						if (IsArrayPending && !ObjectBuilder.q() && ObjectBuilder.i() && !JsonStreamBase.IsInsideArray(Parser, l))
						{
							IsColumnMode = true;
							ObjectBuilder.y();
						}
						FlushObjects();
						if (RestartColumns)
						{
							if (JsonStreamBase.IsNestedInArray(Parser, l))
							{
								ObjectBuilder.X(m);
							}
							else
							{
								IsColumnMode = true;
							}
						}
					}
					else if (RowBuilder.q() && (UseWildcardColumns && StringUtil.My(RowBuilder.A(), m + "/" + JsonStreamBase.WildcardToken, true) || PathTracker.P(RowBuilder.A(), m)))
					{
						// Without RowNamePrefix, or on an array close, the row is finished and
						// ColumnIndex returns to -1 so the next value gets index 0; with a prefix
						// and an object close, the close counts as one more column while
						// ColumnIndex is below Parser.A(RowDepth).
						if (StringUtil.aYV(RowNamePrefix) || !a.Equals("}"))
						{
							RowBuilder.J();
							ColumnIndex = -1;
							if (IsArrayPending && !RowBuilder.q() && RowBuilder.i() && !JsonStreamBase.IsInsideArray(Parser, l))
							{
								RowBuilder.y();
							}
						}
						else if (ColumnIndex < Parser.A(RowDepth))
						{
							ColumnIndex++;
							TryEmitColumn(RowNamePrefix, null);
						}
					}
					else if (ObjectBuilder.i())
					{
						FlushObjects();
					}
					IsArrayPending = false;
					// Root close: rows still pending are flushed and the path popped.
					if (l == 0)
					{
						FlushRows();
						PathTracker.B();
					}
				}
				catch (System.Exception s)
				{
					base.Failure = s;
				}
				return;
			}
			// An entry whose name passes StringUtil.aYV closes and reopens the RowPath object when
			// it is open; in a row under Nesting it advances ColumnIndex.
			if (StringUtil.aYV(a))
			{
				c = true;
				if (ObjectBuilder.q() && PathTracker.P(m, ObjectBuilder.A()))
				{
					try
					{
						ObjectBuilder.J();
						FlushObjects();
						ObjectBuilder.X(m);
					}
					catch (System.Exception t)
					{
						base.Failure = t;
					}
				}
				else if (RowBuilder.q() && (Nesting.L() || Nesting.t()))
				{
					ColumnIndex++;
				}
			}
			else if (RowBuilder.q() && !StringUtil.aYV(RowNamePrefix))
			{
				if (UseWildcardColumns && StringUtil.My(RowNamePrefix, m, true))
				{
					ColumnIndex++;
				}
				else
				{
					if (!PathTracker.P(RowNamePrefix, m))
					{
						PathTracker.B();
						return;
					}
					ColumnIndex++;
				}
			}
			// A named value directly at RowPath decides the layout: with no object open and no
			// column names yet, RowPath goes through StringHelper2.L up to its last '/' and is
			// opened as the object; otherwise column mode starts.
			if (!IsColumnMode && !c && PathTracker.P(m, RowPath))
			{
				if (!ObjectBuilder.q() && ColumnNames.i() == 0)
				{
					RowPath = StringHelper2.L(RowPath, 0, RowPath.LastIndexOf('/'));
					ObjectBuilder.X(RowPath);
				}
				else
				{
					IsColumnMode = true;
				}
			}
			if (!c && (Parser.B() == 1 || Parser.B() == 0))
			{
				PathTracker.B();
				return;
			}
			try
			{
				// ValidateMarkup here is this class's own method; when it returns true and
				// Nesting.L() is false, Nesting.J() runs.
				if (ValidateMarkup() && !Nesting.L())
				{
					Nesting.J();
				}
			}
			catch (System.Exception z)
			{
				base.Failure = z;
			}
			CurrentValue = null;
			// As in JsonStream, the path is kept for an unnamed entry whose level is '['.
			if (!c || !Parser.i(l).Equals("["))
			{
				PathTracker.B();
			}
		}

		public void OnWarning(int a, string c)
		{
		}

		public void OnComment(string a)
		{
		}

		public void OnProcessingInstruction(string a)
		{
		}

		public void OnStartDocument()
		{
		}

		public void OnEndOfInput()
		{
		}

		/// <summary>
		/// Stores CurrentValue for the current path through TryEmitColumn and returns whether it
		/// was kept.
		/// </summary>
		protected internal virtual bool ValidateMarkup()
		{
			return TryEmitColumn(PathTracker.ToString(), CurrentValue);
		}

		/// <summary>
		/// While ObjectBuilder.q() holds, values under ColumnRoot become column names taken from
		/// CurrentValue, replaced by an alias or prefixed (prefix "ns" and "id" give "ns:id"), and
		/// other values are stored on the object. Otherwise a ColumnNameMap hit renames the value,
		/// or in a row it is keyed by path plus [ColumnIndex]; /json/data at index 2 gives
		/// "/json/data[2]".
		/// </summary>
		protected internal virtual bool TryEmitColumn(string a, string c)
		{
			if (ObjectBuilder.q())
			{
				if (PathTracker.P(ColumnRoot, a))
				{
					string l = CurrentValue;
					if (UseAliases && ColumnAliases.ContainsKey(l))
					{
						l = (string)ColumnAliases.A(l);
					}
					else if (!StringUtil.aYV(ColumnPrefix))
					{
						l = ColumnPrefix + ":" + l;
					}
					ColumnNames.Add(l);
					ObjectBuilder.i(a, ColumnNameElement, l);
				}
				else
				{
					ObjectBuilder.e(a, c);
				}
				return true;
			}
			if (HasColumnMap && ColumnNameMap.ContainsKey(a))
			{
				RowBuilder.i(a, (string)ColumnNameMap.A(a), c);
				return true;
			}
			if (RowBuilder.q() && (Nesting.L() || Nesting.t()))
			{
				if (!IsColumnMode)
				{
					RowBuilder.e(string.Concat(new object[]
					{
						a,
						"[",
						ColumnIndex,
						"]"
					}), c);
				}
				else
				{
					// In column mode an index outside ColumnNames throws, reporting the index and
					// the column count.
					if (ColumnIndex < 0 || ColumnIndex >= ColumnNames.i())
					{
						throw new EvaluationException("JsonStreamRow", string.Concat(new object[]
						{
							"Invalid column index (",
							ColumnIndex,
							") for the identified columns (size = ",
							ColumnNames.i(),
							")."
						}));
					}
					// With wildcard columns and a row prefix, the key uses RowNamePrefix, so rows
					// matched through different concrete paths share keys.
					if (UseWildcardColumns && !StringUtil.aYV(RowNamePrefix))
					{
						RowBuilder.i(string.Concat(new object[]
						{
							RowNamePrefix,
							"[",
							ColumnIndex,
							"]"
						}), ColumnNames.W(ColumnIndex), c);
					}
					else
					{
						RowBuilder.i(string.Concat(new object[]
						{
							a,
							"[",
							ColumnIndex,
							"]"
						}), ColumnNames.W(ColumnIndex), c);
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each pending object goes into Context.VZ(), then Handler.O(Context) is called, or
		/// Context.hY() when no Handler is set.
		/// </summary>
		private void FlushObjects()
		{
			while (ObjectBuilder.i())
			{
				ConnectionInfo a = Context.VZ();
				a.Zd(true);
				a.ZV(ObjectBuilder.y());
				a.ZE(ObjectBuilder.e());
				if (Handler == null)
				{
					Context.hY();
				}
				else
				{
					Handler.O(Context);
				}
			}
		}

		/// <summary>
		/// Rows go out only in column mode, through Handler.u. In ModeRow each row carries a table
		/// from column name to position, e.g. id and name give id→0, name→1; when the row holds
		/// more entries than columns, mapped names from ColumnNameMap found in the row are added
		/// with the row's own values.
		/// </summary>
		private void FlushRows()
		{
			if (!IsColumnMode)
			{
				return;
			}
			while (RowBuilder.i())
			{
				ConnectionInfo a = Context.VZ();
				a.Zd(true);
				a.ZV(RowBuilder.y());
				if (RowMode == ModeRow)
				{
					AttributeTable c = new AttributeTable();
					for (int l = 0; l < ColumnNames.i(); l++)
					{
						c.F(ColumnNames.W(l), l);
					}
					if (HasColumnMap && RowBuilder.e().O() > ColumnNames.i())
					{
						AttributeEnumerator m = ColumnNameMap.e();
						while (m.aSY())
						{
							string o = (string)m.aSa();
							string s = LowercaseNames ? ((string)ColumnNameMap.A(o)).ToLower() : (string)ColumnNameMap.A(o);
							if (RowBuilder.e().ContainsKey(s))
							{
								c.F(s, (int)RowBuilder.e().A(s));
							}
						}
					}
					a.ZE(c);
					RowBuilder.m(c);
				}
				a.ZE(RowBuilder.e());
				if (Handler == null)
				{
					Context.hY();
				}
				else
				{
					Handler.u(Context);
				}
			}
		}

		/// <summary>
		/// Returns ColumnFilter when it matches a, with a trailing '%' also needing PathTracker.e,
		/// else an empty string; only matches are cached.
		/// </summary>
		private string FindColumnFilter(string a)
		{
			if (ColumnNameCache.ContainsKey(a))
			{
				return (string)ColumnNameCache.A(a);
			}
			if (StringUtil.My(ColumnFilter, a, true))
			{
				if (!ColumnFilter.EndsWith(JsonStreamBase.WildcardToken) || PathTracker.e(a, ColumnFilter, IgnoreCase))
				{
					ColumnNameCache.F(a, ColumnFilter);
					return ColumnFilter;
				}
			}
			return "";
		}

		public void WriteCharBuffer(char[] a)
		{
			ParseChars(a, 0, a.Length);
		}

		public void WriteChunk(char[] a, int c, int l)
		{
			ParseChars(a, c, l);
		}

		/// <summary>
		/// Begin has nothing to set up; Finish surfaces any stored failure.
		/// </summary>
		public void Begin()
		{
		}

		public void Finish()
		{
			ThrowIfFailed();
		}

		public static string ColumnNameKey = "columnname";
		public static int ModeIgnore = 0;
		public static int ModeRow = 1;
	}
	/// <summary>
	/// Holds writable JSON items and joins their text when ToString is called.
	/// </summary>
	internal class JsonStreamBuffer
	{
		private ValueList Items;

		protected internal bool Compact = true;
		public JsonStreamBuffer()
		{
			Items = new ValueList();
		}

		/// <summary>
		/// Each item writes itself into one builder using Compact; a result of exactly "[]" or "{}"
		/// becomes an empty string.
		/// </summary>
		public override string ToString()
		{
			TextBuilder a = new TextBuilder();
			for (int b = 0; b < Items.H(); b++)
			{
				((IJsonWritable)Items.i(b)).H("", a, Compact);
			}
			if (a.ToString().Equals("[]") || a.ToString().Equals("{}"))
			{
				return "";
			}
			return a.ToString();
		}
	}
}
