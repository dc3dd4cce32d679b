/*
 * Reads delimited business-document text one character at a time, cuts it into segments, and sends
 * each segment by tag to callbacks for interchange, control, group, transaction and data levels.
 * Along the way it keeps counters and control numbers so trailer totals can be checked. EdiParser
 * holds all of the parse state. ProcessCharacter feeds HandleSegmentChar while state is 0 and the
 * ediState object while state is 1. Both paths end in ProcessSegment, which adds missing headers
 * and trailers and moves a SchemaCursor through a loaded schema to bind segment definitions.
 * SchemaLoader builds that schema from a JSON schema file plus a JSON dictionary of segments and
 * qualifiers, which can be cached in a static table.
 */
using System;
using System.Text;
namespace SapHana.Metadata {
    /// <summary>
    /// EdiParser is itself an EdiHandlerBase, so it can sit in a handler chain. Its On* methods
    /// pass events to the wrapped handler, and AcceptSegment feeds segments back into
    /// ProcessSegment.
    /// </summary>
    sealed class EdiParser : EdiHandlerBase {
        /// <summary>
        /// Holds the characters of the segment being cut while state is 0. It is cleared after
        /// every completed segment and when an FHS, BHS or MSH tag restarts the cut.
        /// </summary>
        StringBuilder segmentBuffer = new StringBuilder();
        /// <summary>
        /// 0 means segments are cut by HandleSegmentChar; 1 means characters go to ediState. It
        /// goes back to 0 when a sixth-name tag is processed and when ProcessSegmentTag restarts on
        /// FHS, BHS or MSH.
        /// </summary>
        private int state;
        /// <summary>
        /// Running 1-based position given to each processed segment, including headers and trailers
        /// the parser adds itself.
        /// </summary>
        private int segmentCount;
        /// <summary>
        /// Every character received since the last processed segment. It is cleared at the end of
        /// ProcessSegment and copied into element 0 of a group header the parser adds.
        /// </summary>
        StringBuilder rawText = new StringBuilder();
        /// <summary>
        /// Index 0 counts segments inside the current group (header to trailer), index 1 counts
        /// group headers, and index 2 counts control segments. Each count is checked by CheckCount
        /// against the matching trailer.
        /// </summary>
        int[] counters = new int[3];
        private bool hasServiceString;
        /// <summary>
        /// True between a first-name segment and a sixth-name segment. It decides whether a trailer
        /// must be added when input ends or a new interchange starts.
        /// </summary>
        private bool inInterchange;
        /// <summary>
        /// True between a third-name and a fourth-name segment. While it is set and the grammar
        /// lacks SupportsBody, a transaction trailer is added before the next structural segment.
        /// </summary>
        private bool inTransaction;
        /// <summary>
        /// Filled by RenderValue from the first-name segment and compared with the control number
        /// in the sixth-name segment.
        /// </summary>
        private string transactionType;
        /// <summary>
        /// Filled by RenderName from the second-name segment and compared in the fifth-name
        /// segment. It stays empty if rendering fails with code 1011.
        /// </summary>
        private string groupControl;
        /// <summary>
        /// Filled by RenderBody from the third-name segment and compared in the fourth-name
        /// segment.
        /// </summary>
        private string groupCode;
        /// <summary>
        /// Only its first character is used, as an extra segment end in length mode 0 when early
        /// terminators are allowed. An empty string disables it.
        /// </summary>
        private string terminatorOverride;
        private bool verboseReporting;
        private bool suppressingEmpty;
        private bool earlyTerminatorAllowed;
        private bool validating;
        /// <summary>
        /// Almost every path dereferences this without a null check. SetGrammar must therefore run
        /// before StartInterchangeIfNeeded, FlushPending or ProcessCharacter.
        /// </summary>
        FieldWriterBase grammar;
        /// <summary>
        /// Cleared by BeginTransaction and after a TXE group trailer. A SchemaCursor is built only
        /// while it is non-null.
        /// </summary>
        ElementNode schema;
        BasicEdiState ediState = new BasicEdiState();
        /// <summary>
        /// Current position in the schema for the open transaction. Null turns off schema matching,
        /// loop callbacks and cursor reports.
        /// </summary>
        SchemaCursor cursor;
        ErrorReporter errorSink;
        private EdiHandlerBase handler;
        private int validationLevel;
        /// <summary>
        /// Offset counts line feeds and Length counts characters on the current line, not counting
        /// carriage returns. Headers and trailers the parser adds take this position.
        /// </summary>
        FieldSpan position;
        /// <summary>
        /// Reused scratch segment, used to match a tag by itself against the schema before the real
        /// segment exists.
        /// </summary>
        EdiSegment probeSegment = new EdiSegment();
        /// <summary>
        /// validationLevel keeps its default of 0 here, so count, control-number and schema checks
        /// stay off until SetValidationLevel or ResetParser sets it. validating starts as true.
        /// </summary>
        public EdiParser(EdiHandlerBase handler) {
            this.handler = handler;
            // The first state object is bound to this parser. SetGrammar replaces it and binds the
            // new one.
            ediState.i(this);
            this.grammar = null;
            errorSink = null;
            schema = null;
            state = 0;
            segmentCount = 0;
            position = new FieldSpan();
            hasServiceString = false;
            inInterchange = false;
            inTransaction = false;
            verboseReporting = false;
            suppressingEmpty = false;
            earlyTerminatorAllowed = false;
            terminatorOverride = "";
            validating = true;
            cursor = null;
            ResetCounter(0);
            ResetCounter(1);
            ResetCounter(2);
        }
        public string GetTransactionType() {
            return transactionType;
        }
        public string GetGroupCode() {
            return groupCode;
        }
        public bool HasServiceString() {
            return hasServiceString;
        }
        public void SetServiceString(bool hasServiceString) {
            this.hasServiceString = hasServiceString;
        }
        /// <summary>
        /// The state class depends on UsesGrammar, so the grammar's default width must already be
        /// set when this runs. Any earlier ediState progress is dropped.
        /// </summary>
        public void SetGrammar(FieldWriterBase grammar) {
            this.grammar = grammar;
            if (UsesGrammar()) {
                ediState = new GrammarEdiState(this.grammar);
            } else {
                ediState = new BasicEdiState();
            }
            ediState.i(this);
        }
        public void SetSchema(ElementNode schema) {
            this.schema = schema;
        }
        public void SetErrorSink(ErrorReporter errorSink) {
            this.errorSink = errorSink;
        }
        public bool IsVerboseReporting() {
            return verboseReporting;
        }
        public void SetVerboseReporting(bool verboseReporting) {
            this.verboseReporting = verboseReporting;
        }
        public bool IsSuppressingEmpty() {
            return suppressingEmpty;
        }
        public void SetSuppressingEmpty(bool suppressingEmpty) {
            this.suppressingEmpty = suppressingEmpty;
        }
        public bool IsEarlyTerminatorAllowed() {
            return earlyTerminatorAllowed;
        }
        public void SetEarlyTerminatorAllowed(bool earlyTerminatorAllowed) {
            this.earlyTerminatorAllowed = earlyTerminatorAllowed;
        }
        public string GetTerminatorOverride() {
            return terminatorOverride;
        }
        public void SetTerminatorOverride(string terminatorOverride) {
            this.terminatorOverride = terminatorOverride;
        }
        public bool IsValidating() {
            return validating;
        }
        public void SetValidating(bool validating) {
            this.validating = validating;
        }
        /// <summary>
        /// Returns the characters received since the last processed segment. This is empty right
        /// after ProcessSegment.
        /// </summary>
        public string GetRawText() {
            if (rawText.Length > 0) {
                return rawText.ToString();
            }
            return "";
        }
        public int GetValidationLevel() {
            return validationLevel;
        }
        public void SetValidationLevel(int validationLevel) {
            this.validationLevel = validationLevel;
        }
        /// <summary>
        /// Clears per-document state but keeps the grammar, handler, errorSink, verboseReporting
        /// and validating. Because the schema is cleared, SetSchema must be called again for schema
        /// matching. validationLevel becomes 1, which turns checks on.
        /// </summary>
        public void ResetParser() {
            schema = null;
            state = 0;
            segmentCount = 0;
            position = new FieldSpan();
            hasServiceString = false;
            inInterchange = false;
            inTransaction = false;
            suppressingEmpty = false;
            earlyTerminatorAllowed = false;
            terminatorOverride = "";
            cursor = null;
            validationLevel = 1;
            // Lets the state object drop its own partial progress so it matches the cleared
            // buffers.
            ediState.J();
            EdiUtil.Sq(segmentBuffer, 0);
            EdiUtil.Sq(rawText, 0);
            ResetCounter(0);
            ResetCounter(1);
            ResetCounter(2);
            transactionType = "";
            groupControl = "";
            groupCode = "";
        }
        /// <summary>
        /// Used for grammars without SupportsClose, whose input has no explicit interchange header.
        /// It adds one and moves straight to state 1, so HandleSegmentChar is skipped for the first
        /// segment.
        /// </summary>
        public void StartInterchangeIfNeeded() {
            if (state == 0 && grammar.SupportsClose() == false) {
                InsertHeader();
                state = 1;
            }
        }
        /// <summary>
        /// Call at end of input. It adds at most one closing segment: an open interchange without
        /// SupportsValue gets an interchange trailer and the method returns, even if a transaction
        /// is also open. Otherwise an open transaction without SupportsBody gets its trailer.
        /// </summary>
        public void FlushPending() {
            // Gives the state object the chance to emit whatever it still buffers before the
            // closing segments are added.
            ediState.Nw();
            if (inInterchange && !grammar.SupportsValue()) {
                InsertTrailer();
                return;
            }
            if (inTransaction && !grammar.SupportsBody()) {
                InsertTransactionTrailer();
            }
        }
        /// <summary>
        /// Line tracking: for input "AB\r\nC", Length reaches 2, the \r is skipped, \n sets Offset
        /// 1 and Length 0, and C makes Length 1. Every character, including line ends, is kept in
        /// rawText.
        /// </summary>
        public void ProcessCharacter(char c) {
            if (c == '\n') {
                position.Offset++;
                position.Length = 0;
            } else {
                if (c != '\r') {
                    position.Length++;
                }
            }
            rawText.Append(c);
            switch (state) {
            case 0:
                // Only the opening segment is cut here. Once HandleSegmentChar reports a completed
                // segment, state becomes 1 and later characters go to ediState until a sixth-name
                // tag or ProcessSegmentTag resets it.
                if (HandleSegmentChar(position, c) == false) {
                    break;
                }
                state = 1;
                break;
            case 1:
                // Length codes 2 and 6 pass the grammar cast to LoopSpec and ControlSpec. The cast
                // fails at runtime if the grammar object is not of that type.
                if (grammar.GetLength() == 2) {
                    ediState.R(position, c, (LoopSpec)this.grammar);
                }
                else if (grammar.GetLength() == 6) {
                    ediState.n(position, c, (ControlSpec)this.grammar);
                    break;
                }
                else {
                    ediState.v(position, c);
                    break;
                }
                break;
            }
        }
        /// <summary>
        /// Returns true only when a segment was completed, and in most branches processed.
        /// ProcessCharacter then leaves state 0. Each branch picks its end-of-segment rule by the
        /// grammar's length code.
        /// </summary>
        public bool HandleSegmentChar(FieldSpan span, char c) {
            if (segmentBuffer.Length == 0) {
                // Whitespace and character 65279 (U+FEFF) are dropped only before the first
                // character of a segment. Inside a segment they are kept.
                if (Char.IsWhiteSpace(c) || c == 65279) {
                    return false;
                }
            }
            segmentBuffer.Append(c);
            if (grammar.GetLength() == 0) {
                // Length mode 0 cuts unconditionally at 106 characters. For example, the 106th
                // character emits the segment even with no terminator.
                if (segmentBuffer.Length >= 106) {
                    EmitSegment(span);
                    EdiUtil.Sq(segmentBuffer, 0);
                    return true;
                }
                // With early terminators allowed, a CR, an LF or the first override character also
                // ends the segment.
                if (IsEarlyTerminatorAllowed() && (c == '\r' || c == '\n' || (terminatorOverride.Length > 0 && c == terminatorOverride[0]))) {
                    if (grammar.GetLength() == 0) {
                        ((SegmentSpec) grammar).J(true);
                    }
                    // A CR or LF is cut off (length minus 1), but a matching override character
                    // stays (minus 0). For example, "ABC\n" becomes "ABC" and "ABC~" stays whole
                    // when "~" is the override. The override test comes first, so an override of
                    // "\r" is kept too.
                    EdiUtil.Sq(segmentBuffer, segmentBuffer.Length - ((terminatorOverride.Length > 0 && c == terminatorOverride[0]) ? 0 : 1));
                    EmitSegment(span);
                    EdiUtil.Sq(segmentBuffer, 0);
                    return true;
                }
            } else if (grammar.GetLength() == 7) {
                // Ends at the delimiter returned by the buffer's J(), or at CR or LF. The ending
                // character stays in the text given to CreateWriter.
                if (c == grammar.GetBuffer().J() || c == '\r' || c == '\n') {
                    EmitSegment(span);
                    EdiUtil.Sq(segmentBuffer, 0);
                    return true;
                }
            } else if (grammar.GetLength() == 1) {
                // Before a service string is known, nothing is emitted and false is returned, so
                // state stays 0. After it is known, any character accepted by PP ends the segment.
                if (hasServiceString) {
                    if (grammar.GetBuffer().PP(c)) {
                        EdiSegment segment = grammar.CreateWriter(span, segmentBuffer.ToString());
                        ProcessSegment(segment);
                        ediState.q(grammar.GetBuffer());
                        EdiUtil.Sq(segmentBuffer, 0);
                        return true;
                    }
                } else {
                    // At exactly 9 buffered characters the decision is made once. A buffer
                    // starting with "UNA" goes to CreateWriter and is cleared, without calling
                    // ProcessSegment. Any other 9 characters stay in the buffer as the start of
                    // the first segment. In both cases hasServiceString becomes true.
                    if (segmentBuffer.Length == 9) {
                        if (segmentBuffer.ToString().IndexOf("UNA", StringComparison.Ordinal) == 0) {
                            grammar.CreateWriter(span, segmentBuffer.ToString());
                            EdiUtil.Sq(segmentBuffer, 0);
                        }
                        hasServiceString = true;
                    }
                    return false;
                }
            } else if (grammar.GetLength() == 3) {
                // The character before the current one, or '\0' when the buffer holds fewer than
                // two characters. This means a segment of one character never ends here.
                char previous = segmentBuffer.Length < 2 ? '\0' : segmentBuffer[segmentBuffer.Length - 2];
                DelimiterSet delimiters = grammar.GetBuffer();
                // A terminator accepted by PP ends the segment only if the previous character is
                // not matched by PM. A terminator right after such a character stays part of the
                // text.
                if (delimiters.PP(c) && previous != 0 && !delimiters.PM(previous)) {
                    EdiSegment segment = grammar.CreateWriter(span, segmentBuffer.ToString());
                    ProcessSegment(segment);
                    ediState.q(grammar.GetBuffer());
                    EdiUtil.Sq(segmentBuffer, 0);
                    return true;
                }
                return false;
            }
            else if (grammar.GetLength() == 5) {
                // Carriage return ends the segment. If no interchange is open and the segment is
                // not a first-name segment, an interchange header is added first so the segment
                // lands inside one.
                if (c =='\r') {
                    EdiSegment segment = grammar.CreateWriter(span, segmentBuffer.ToString());
                    if (!inInterchange && !grammar.MatchesFirstName(segment.GetSegmentId())) {
                        InsertHeader();
                    }
                    ProcessSegment(segment);
                    ediState.q(grammar.GetBuffer());
                    ediState.v();
                    EdiUtil.Sq(segmentBuffer, 0);
                    return true;
                }
            } else if (grammar.GetLength() == 2) {
                if (c == '>') {
                    EdiSegment segment = grammar.CreateWriter(span, segmentBuffer.ToString());
                    // The buffer is cleared before the null check. A null from CreateWriter
                    // therefore throws the text away, and execution falls through to return false.
                    EdiUtil.Sq(segmentBuffer, 0);
                    if (segment != null) {
                        LoopSpec loop = (LoopSpec) grammar;
                        // Before the segment is processed, the service-string flag is taken from
                        // the loop grammar. The same happens with ControlSpec.H() in mode 6.
                        SetServiceString(loop.i());
                        ProcessSegment(segment);
                        return true;
                    }
                }
            }
            else if (grammar.GetLength() == 6) {
                if (c == '}') {
                    EdiSegment segment = grammar.CreateWriter(span, segmentBuffer.ToString());
                    EdiUtil.Sq(segmentBuffer, 0);
                    if (segment != null)
                    {
                        ControlSpec control = (ControlSpec)grammar;
                        SetServiceString(control.H());
                        ProcessSegment(segment);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Shared completion step for length modes 0 and 7. The caller clears segmentBuffer
        /// afterwards.
        /// </summary>
        private void EmitSegment(FieldSpan span) {
            EdiSegment segment = grammar.CreateWriter(span, segmentBuffer.ToString());
            ProcessSegment(segment);
            ediState.q(grammar.GetBuffer());
        }
        /// <summary>
        /// The schema is cleared before StartSchemaMatch. A cursor is built only if the schema is
        /// non-null again once the handler's StartSchemaMatch returns; otherwise matching is off
        /// for this transaction.
        /// </summary>
        private void BeginTransaction(EdiSegment segment) {
            schema = null;
            string name = grammar.RenderOpen(segment);
            StartSchemaMatch(grammar, name);
        }
        /// <summary>
        /// Moves the shared cursor until it accepts the segment, binds the definition found there,
        /// and fires the OnLoopExit and OnPendingTag callbacks for loops left and entered. Without
        /// a cursor it does nothing.
        /// </summary>
        private void MatchSchema(EdiSegment segment) {
            if (cursor == null) {
                return;
            }
            SchemaCursor alternative = null;
            while (cursor.q(segment) == false) {
                // When H() holds and Si() is below W() (or W() is not positive), a branch cursor
                // from Sq() is advanced with Su() until it accepts the segment. If it runs out,
                // the branch is dropped and the main cursor keeps searching.
                if (cursor.H() && (cursor.W() <= 0 || cursor.Si() < cursor.W())) {
                    alternative = cursor.Sq();
                    while (alternative.q(segment) == false) {
                        if (alternative.Su() == false) {
                            alternative = null;
                            break;
                        }
                    }
                    if (alternative != null) {
                        break;
                    }
                }
                // While validation is on, a position the cursor leaves without B() holding is
                // reported to errorSink before moving on.
                if (cursor.B() == false && GetValidationLevel() != 0) {
                    cursor.i(errorSink, segmentCount + 1, segment);
                }
                // When the cursor cannot advance at its level, it climbs to its parent via SB(),
                // calling OnLoopExit if the level had q() or B(). Climbing past the root reports
                // an unknown segment and leaves the definition unbound.
                if (cursor.Su() == false) {
                    if (cursor.q() || cursor.B()) {
                        OnLoopExit();
                    }
                    cursor = cursor.SB();
                    if (cursor == null) {
                        ReportUnknownSegment(segment);
                        return;
                    }
                }
            }
            // After a match, each level entered is announced with OnPendingTag and the cursor goes
            // one level down. It takes the branch found above the first time and Sq() after that,
            // so handlers see nested loop starts from outer to inner.
            while (cursor.e() || cursor.H()) {
                OnPendingTag(cursor.e() ? cursor.v() : cursor.m());
                cursor.X();
                if (GetValidationLevel() != 0) {
                    cursor.i(errorSink, segmentCount + 1, cursor.u(), segment.GetStartOffset(0), segment.GetEndOffset(0));
                }
                if (alternative == null) {
                    cursor = cursor.Sq();
                } else {
                    cursor = alternative;
                    alternative = null;
                }
            }
            SegmentDefinition definition = cursor.A();
            // The segment briefly takes segmentCount + 1 as its position so messages raised while
            // binding use it. The saved position is then restored.
            int savedPosition = segment.GetPosition();
            segment.SetPosition(segmentCount + 1);
            // Definition validation happens here only without a grammar default width. With one,
            // ProcessSegment validates the bound definition itself.
            if (UsesGrammar() == false && GetValidationLevel() != 0) {
                segment.ValidateAgainstDefinition(definition, errorSink);
            }
            segment.BindDefinition(definition);
            segment.SetPosition(savedPosition);
            cursor.X();
        }
        /// <summary>
        /// Central dispatcher. It numbers the segment, binds its dictionary definition, handles it
        /// by tag, updates counters, runs the count and control-number checks, and finally clears
        /// rawText. Null segments, such as a null CreateWriter result, are ignored without using a
        /// position.
        /// </summary>
        private void ProcessSegment(EdiSegment segment) {
            if (segment == null) {
                return;
            }
            // The position is taken before anything else, so headers and trailers the parser adds
            // also use up positions.
            segment.SetPosition(++segmentCount);
            try {
                if (segment.GetDefinition() == null) {
                    segment.BindDefinition(grammar.LookupField(segment.GetSegmentId()));
                }
                grammar.ResetWriter(segment);
            }
            catch (ArchiveException ex) {
                // Codes 1101, 1103 and 1104 are reported at the element after the last one, and
                // processing continues. Without an errorSink none of these branches match, and the
                // exception reaches the final rethrow.
                if (ex.H() == 1101 && errorSink != null) {
                    errorSink.l(10, ArchiveException.H(ex), segment.GetPosition(), segment.GetSegmentId(), "024", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
                }
                else if (ex.H() == 1103 && errorSink != null) {
                    errorSink.l(12, ArchiveException.H(ex), segment.GetPosition(), segment.GetSegmentId(), "014", "8", "8", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
                }
                else if (ex.H() == 1104 && errorSink != null) {
                    errorSink.l(12, ArchiveException.H(ex), segment.GetPosition(), segment.GetSegmentId(), "015", "8", "9", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
                }
                else {
                    // Code 1102 is reported and the interchange header callback still runs, with
                    // any error it raises ignored, before the exception is rethrown.
                    if (ex.H() == 1102) {
                        try {
                            if (errorSink != null) {
                                errorSink.l(10, ArchiveException.H(ex), segment.GetPosition(), segment.GetSegmentId(), "022", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
                            }
                            OnInterchangeHeader(segment);
                        }
                        catch (Exception) {
                        }
                    }
                    throw ex;
                }
            }
            // Tags are tested in a fixed order: first, sixth, second, fifth, third, fourth, then
            // data. A tag matching several names is handled only by the first test that matches.
            string tag = segment.GetSegmentId();
            if (grammar.MatchesFirstName(tag)) {
                // A new first-name segment closes the previous interchange when the grammar has no
                // SupportsValue, then resets the group and control counters for the new
                // interchange.
                if (inInterchange && !grammar.SupportsValue()) {
                    InsertTrailer();
                }
                inInterchange = true;
                OnInterchangeHeader(segment);
                ResetCounter(2);
                ResetCounter(1);
                transactionType = grammar.RenderValue(segment);
            } else if (grammar.MatchesSixthName(tag)) {
                // The interchange trailer first closes any open transaction. It then checks its
                // count against counter 2 (or 1), compares its control number with
                // transactionType, clears the three control values, and returns state to 0 for the
                // next interchange's opening segment.
                if (inTransaction && !grammar.SupportsBody()) {
                    InsertTransactionTrailer();
                }
                inInterchange = false;
                OnInterchangeTrailer(segment);
                if (GetValidationLevel() != 0) {
                    CheckCount(3, segment, 2);
                    CheckControlNumber(4, segment, transactionType);
                }
                transactionType = "";
                groupControl = "";
                groupCode = "";
                state = 0;
            }
            else if (grammar.MatchesSecondName(tag)) {
                OnControlSegment(segment);
                ResetCounter(1);
                IncrementCounter(2);
                groupControl = "";
                try {
                    groupControl = grammar.RenderName(segment);
                }
                catch (ArchiveException ex) {
                    if (ex.H() == 1011 && errorSink != null) {
                        errorSink.l(10, ArchiveException.H(ex), segment.GetPosition(), segment.GetSegmentId(), "024", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
                    }
                    else {
                        throw ex;
                    }
                }
            }
            else if (grammar.MatchesFifthName(tag)) {
                // The group-level trailer closes any open transaction, then checks its count
                // against counter 1 and its control number against groupControl.
                if (inTransaction && !grammar.SupportsBody()) {
                    InsertTransactionTrailer();
                }
                OnDataSegment(segment);
                if (GetValidationLevel() != 0) {
                    CheckCount(2, segment, 1);
                    CheckControlNumber(5, segment, groupControl);
                }
            }
            else if (grammar.MatchesThirdName(tag)) {
                if (inTransaction && !grammar.SupportsBody()) {
                    InsertTransactionTrailer();
                }
                inTransaction = true;
                // A TXS header keeps an already-loaded schema instead of rebuilding the cursor.
                // Any other header, or TXS without a schema, starts a new schema match.
                if (!tag.Equals("TXS") || schema == null) {
                    BeginTransaction(segment);
                }
                if (cursor != null && segment.GetDefinition() == null) {
                    segment.BindDefinition(cursor.A());
                    cursor.i();
                }
                OnGroupHeader(segment);
                // The segment counter restarts at 0. The header counts as one segment only when
                // the child grammar, or the grammar itself, has SupportsName.
                ResetCounter(0);
                IncrementCounter(1);
                if ((grammar.GetChild() != null ? grammar.GetChild() : grammar).SupportsName()) {
                    IncrementCounter(0);
                }
                groupCode = grammar.RenderBody(segment);
            }
            else if (grammar.MatchesFourthName(tag)) {
                // The transaction trailer unwinds every cursor level for which q() or B() holds,
                // calling OnLoopExit for each, before the transaction is marked closed.
                while (cursor != null && (cursor.q() || cursor.B())) {
                    OnLoopExit();
                    cursor = cursor.SB();
                }
                inTransaction = false;
                if (tag.Equals("TXE")) {
                    schema = null;
                }
                OnGroupTrailer(segment);
                // The trailer counts itself when the grammar has SupportsBody. It is then checked
                // against counter 0 and its control number against groupCode.
                if (grammar.SupportsBody()) {
                    IncrementCounter(0);
                }
                if (GetValidationLevel() != 0) {
                    CheckCount(1, segment, 0);
                    CheckControlNumber(6, segment, groupCode);
                }
            }
            else {
                // A data segment outside a transaction, with a grammar lacking SupportsName, gets
                // a group header built from rawText. The recursive call opens the transaction, may
                // build a cursor and clears rawText, before the data segment is matched and its
                // writer reset.
                if (!inTransaction && !grammar.SupportsName()) {
                    EdiSegment header = new EdiSegment(position.Offset, position.Length);
                    header.SetElementValue(0, rawText.ToString());
                    grammar.WriteFields(null, segment.GetSegmentId(), header);
                    header.SetSegmentId(grammar.ThirdName());
                    ProcessSegment(header);
                    if (cursor != null && segment.GetDefinition() == null) {
                        MatchSchema(segment);
                        grammar.ResetWriter(segment);
                    }
                }
                // Every data segment adds one to counter 0 and is then forwarded to the handler.
                IncrementCounter(0);
                ForwardSegment(segment);
                if (cursor != null && GetValidationLevel() != 0) {
                    // With a grammar default width the bound definition is validated here, since
                    // MatchSchema skips that step in grammar mode.
                    if (UsesGrammar() && segment.GetDefinition() != null) {
                        segment.ValidateAgainstDefinition(segment.GetDefinition(), errorSink);
                    }
                    cursor.i(errorSink, segment.GetPosition(), segment.GetSegmentId(), segment.GetStartOffset(0), segment.GetEndOffset(0));
                }
                // Inside a transaction without SupportsBody, and with a schema of more than two
                // nodes, a transaction trailer is added right after this segment when the last
                // node has J() of 1, A() not positive and rd() matching this tag.
                if (inTransaction && !grammar.SupportsBody() && schema != null && schema.A() > 2) {
                    NodeDefinition last = schema.W(schema.A() - 1);
                    if (last.J() == 1 && last.A() <= 0 && EdiUtil.i(last.rd(), tag)) {
                        InsertTransactionTrailer();
                    }
                }
            }
            if (GetValidationLevel() != 0) {
                // Segment validation is skipped only for a TXE segment with no elements.
                // suppressingEmpty is passed as the processed flag, and verboseReporting adds the
                // structure check.
                if (!segment.GetSegmentId().Equals("TXE") || segment.GetElementCount() != 0) {
                    segment.SetProcessed(suppressingEmpty);
                    segment.ValidateSegment(errorSink, validating);
                    if (verboseReporting) {
                        segment.ValidateSegmentStructure(errorSink);
                    }
                }
            }
            // Clearing here makes rawText start fresh for the next segment, including after the
            // recursive calls for headers and trailers the parser adds.
            EdiUtil.Sq(rawText, 0);
        }
        private void IncrementCounter(int index) {
            counters[index] = counters[index] + 1;
        }
        private void ResetCounter(int index) {
            counters[index] = 0;
        }
        private int GetCounter(int index) {
            return counters[index];
        }
        /// <summary>
        /// Compares the number in element 0 with the counter and skips segments without elements.
        /// Counter 2 falls back to counter 1 when it is zero. For example, an interchange with no
        /// control segments and 3 group headers is checked against 3.
        /// </summary>
        private void CheckCount(int code, EdiSegment segment, int counter) {
            if (segment.GetElementCount() <= 0) {
                return;
            }
            DataElement element = segment.GetElement(0);
            int declared = element.q();
            int counted = GetCounter(counter);
            if (counter == 2 && GetCounter(2) == 0) {
                counted = GetCounter(1);
            }
            if (declared != counted) {
                string message = element.W() + " has an invalid total count number. Actual count was " + GetCounter(counter);
                ReportError(code, segment, message, "000", "8", "7");
            }
        }
        /// <summary>
        /// Runs only when the child grammar, or the grammar itself, has WritesLength. If
        /// RenderHeader or GetElement throws, actual stays empty and a mismatch is reported unless
        /// expected is also empty. Code 4 uses rule "001"; the others use "000".
        /// </summary>
        private void CheckControlNumber(int code, EdiSegment segment, string expected) {
            if (!(grammar.GetChild() != null ? grammar.GetChild() : grammar).WritesLength()) {
                return;
            }
            string actual = "";
            DataElement element = null;
            try {
                actual = grammar.RenderHeader(segment);
                element = segment.GetElement(1);
            }
            catch (Exception) {
            }
            if (!expected.Equals(actual)) {
                string message = (element == null ? segment.GetDisplayName() : element.W()) + " has an invalid control number. Expected value was: " + expected;
                ReportError(code, segment, message, code == 4 ? "001" : "000", "8", "7");
            }
        }
        /// <summary>
        /// Reports against element index 0 and its offsets. Nothing happens without an errorSink.
        /// </summary>
        private void ReportError(int code, EdiSegment segment, string message, string ruleCode, string category, string detail) {
            if (errorSink != null) {
                errorSink.l(code, message, segment.GetPosition(), segment.GetSegmentId(), ruleCode, category, detail, 0, segment.GetStartOffset(0), segment.GetEndOffset(0));
            }
        }
        /// <summary>
        /// True only with a grammar whose default width is positive. It picks GrammarEdiState in
        /// SetGrammar and decides where definition validation runs.
        /// </summary>
        private bool UsesGrammar() {
            return grammar != null && grammar.GetDefaultWidth() > 0;
        }
        /// <summary>
        /// Builds the trailer at the current position with counter 0 as its count, then processes
        /// it like read input. It goes through the normal dispatch, checks and callbacks.
        /// </summary>
        private void InsertTransactionTrailer() {
            EdiSegment trailer = new EdiSegment(position.Offset, position.Length);
            grammar.WriteRecordField(null, trailer, trailer, GetCounter(0));
            trailer.SetSegmentId(grammar.FourthName());
            ProcessSegment(trailer);
        }
        private void InsertHeader() {
            EdiSegment header = new EdiSegment(position.Offset, position.Length);
            grammar.BeginWrite(header);
            header.SetSegmentId(grammar.FirstName());
            ProcessSegment(header);
        }
        private void InsertTrailer() {
            EdiSegment trailer = new EdiSegment(position.Offset, position.Length);
            // Uses the same counter-2-or-1 fallback as CheckCount, so the added trailer carries
            // the count its own check expects.
            grammar.WriteValueField(trailer, trailer, GetCounter(2) == 0 ? GetCounter(1) : GetCounter(2));
            trailer.SetSegmentId(grammar.SixthName());
            ProcessSegment(trailer);
        }
        /// <summary>
        /// Attaches error 1004 to the segment instead of throwing, so processing continues. The
        /// message uses segmentCount + 1 with a "th" suffix whatever the number is.
        /// </summary>
        private void ReportUnknownSegment(EdiSegment segment) {
            string message = "The " + (segmentCount + 1) + "th segment with tag " + segment.GetSegmentId();
            if (schema != null) {
                bool found = false;
                // A fresh probe walks the whole schema from the root: it goes down through Sq()
                // where e() or H() holds, moves on with Su(), and climbs with SB() when a level is
                // used up. A match anywhere means the tag exists but is out of place.
                SchemaCursor probe = new SchemaCursor(null, schema, 0);
                while (probe != null && !(found = probe.q(segment))) {
                    if (probe.e() || probe.H()) {
                        probe = probe.Sq();
                        continue;
                    }
                    while (probe != null && !probe.Su()) {
                        probe = probe.SB();
                    }
                }
                if (found) {
                    message = message + " is not in a valid position in the specified schema (" + schema.i() + " " + schema.O() + "). This may indicate that the input file contains segments that are out of order.";
                } else {
                    message = message + " is not defined in the specified schema (" + schema.i() + " " + schema.O() + ").";
                }
            } else {
                message += " is not defined in the specified schema.";
            }
            segment.SetError(new ArchiveException(1004, message));
        }
        /// <summary>
        /// Each On* callback is dropped when no handler was given. Parsing, counting and validation
        /// still run.
        /// </summary>
        public void OnInterchangeHeader(EdiSegment segment) {
            if (handler != null) {
                handler.OnInterchangeHeader(segment);
            }
        }
        public void OnInterchangeTrailer(EdiSegment segment) {
            if (handler != null) {
                handler.OnInterchangeTrailer(segment);
            }
        }
        public void OnControlSegment(EdiSegment segment) {
            if (handler != null) {
                handler.OnControlSegment(segment);
            }
        }
        public void OnDataSegment(EdiSegment segment) {
            if (handler != null) {
                handler.OnDataSegment(segment);
            }
        }
        public void OnGroupHeader(EdiSegment segment) {
            if (handler != null) {
                handler.OnGroupHeader(segment);
            }
        }
        public void OnGroupTrailer(EdiSegment segment) {
            if (handler != null) {
                handler.OnGroupTrailer(segment);
            }
        }
        public void OnPendingTag(string tag) {
            if (handler != null) {
                handler.OnPendingTag(tag);
            }
        }
        public void OnLoopExit() {
            if (handler != null) {
                handler.OnLoopExit();
            }
        }
        public void ForwardSegment(EdiSegment segment) {
            if (handler != null) {
                handler.AcceptSegment(segment);
            }
        }
        /// <summary>
        /// Lets another component push already-built segments into the same dispatch, numbering and
        /// checks as segments cut from characters.
        /// </summary>
        public void AcceptSegment(EdiSegment segment) {
            ProcessSegment(segment);
        }
        /// <summary>
        /// The handler is told first; then the cursor is rebuilt at the schema root. Outside a
        /// transaction, and with a grammar lacking SupportsName, the transaction name is matched as
        /// a probe so ediState gets the definition before any element arrives.
        /// </summary>
        public void StartSchemaMatch(FieldWriterBase writer, string name) {
            if (handler != null) {
                handler.StartSchemaMatch(writer, name);
            }
            cursor = null;
            if (schema != null) {
                cursor = new SchemaCursor(null, schema, 0);
                if (inTransaction == false && grammar.SupportsName() == false) {
                    probeSegment.SetDefinition(null);
                    probeSegment.SetSegmentId(name);
                    MatchSchema(probeSegment);
                    ediState.rx(probeSegment.GetDefinition());
                }
            }
        }
        /// <summary>
        /// In length mode 5, an FHS, BHS or MSH tag restarts segment cutting: the buffers are
        /// cleared, the tag and the delimiter from W() are placed in the buffer, and state returns
        /// to 0 so HandleSegmentChar finishes the segment at CR.
        /// </summary>
        public void ProcessSegmentTag(string tag) {
            if (grammar.GetLength() == 5) {
                if (EdiUtil.i(tag, "FHS") || EdiUtil.i(tag, "BHS") || EdiUtil.i(tag, "MSH")) {
                    DelimiterSet delimiters = grammar.GetBuffer();
                    EdiUtil.Sq(rawText, 0);
                    EdiUtil.Sq(segmentBuffer, 0);
                    segmentBuffer.Append(tag);
                    segmentBuffer.Append(delimiters.W());
                    state = 0;
                    return;
                }
            }
            // Otherwise ediState gets a definition from the dictionary lookup. If none is found,
            // and there is a cursor and a grammar default width, the tag is matched alone through
            // the schema, which moves the shared cursor as a real segment would; otherwise it gets
            // null.
            SegmentDefinition definition = grammar.LookupField(tag);
            if (definition != null) {
                ediState.rx(definition);
            } else if (cursor != null && grammar.GetDefaultWidth() > 0) {
                probeSegment.SetDefinition(null);
                probeSegment.SetSegmentId(tag);
                MatchSchema(probeSegment);
                ediState.rx(probeSegment.GetDefinition());
            } else {
                ediState.rx(null);
            }
        }
        /// <summary>
        /// Only segments without a definition are matched, so calling this again for a bound
        /// segment does not move the cursor.
        /// </summary>
        public void ValidateSegmentPosition(EdiSegment segment) {
            if (segment.GetDefinition() == null) {
                MatchSchema(segment);
            }
        }
    }
    /// <summary>
    /// Parsed description of one data element or component, read by SchemaLoader from a dictionary
    /// entry. Components are nested ElementDefinitions.
    /// </summary>
    class ElementDefinition : BaseErrorInfo {
        private string id = "";
        private string name = "";
        private string description = "";
        private bool required;
        private int repeatCount;
        private int minLength;
        private int maxLength;
        private int count;
        private string dataType = "";
        private ObjectList qualifiers=new ObjectList();
        private ObjectList components=new ObjectList();
        private ObjectList syntaxRules=new ObjectList();
        public ElementDefinition() {
            minLength = 0;
            // A maxLength of -1 is the default when neither "length" nor "maxlength" is given.
            maxLength = -1;
            required = false;
            repeatCount = 1;
            count = 1;
        }
        public string GetDataType() {
            return dataType;
        }
        public void SetDataType(string dataType) {
            this.dataType=dataType;
        }
        public string GetId() {
            return id;
        }
        public void SetId(string id) {
            this.id=id;
        }
        public string GetName() {
            return name;
        }
        public void SetName(string name) {
            this.name=name;
        }
        public string GetDescription() {
            return description;
        }
        public void SetDescription(string description) {
            this.description=description;
        }
        public bool IsRequired() {
            return required;
        }
        /// <summary>
        /// The input must not be null, since Trim is called on it. After EdiUtil.q, "1", "yes" and
        /// "true" set the flag, "0", "no" and "false" clear it, and anything else throws error 202.
        /// </summary>
        public void ParseRequired(string s) {
            s = EdiUtil.q(s.Trim());
            if (s.Equals("1") || s.Equals("yes") || s.Equals("true")) {
                required = true;
            }
            else {
                if (!s.Equals("0") && !s.Equals("no") && !s.Equals("false")) {
                    throw new ArchiveException(202, "Error parsing boolean value.");
                }
                required = false;
            }
        }
        public int GetRepeatCount() {
            return repeatCount;
        }
        public void SetRepeatCount(int repeatCount) {
            this.repeatCount=repeatCount;
        }
        public int GetMinLength() {
            return minLength;
        }
        public void SetMinLength(int minLength) {
            this.minLength=minLength;
        }
        public int GetMaxLength() {
            return maxLength;
        }
        public void SetMaxLength(int maxLength) {
            this.maxLength=maxLength;
        }
        public int GetCount() {
            return count;
        }
        public void SetCount(int count) {
            this.count=count;
        }
        public bool HasComponents() {
            return components.Count > 0;
        }
        public int GetComponentCount() {
            return components.Count;
        }
        /// <summary>
        /// Out-of-range indexes return null instead of throwing.
        /// </summary>
        public ElementDefinition GetComponent(int index) {
            if (index < 0 || index >= components.Count) {
                return null;
            }
            ElementDefinition component=(ElementDefinition) components[index];
            return component;
        }
        /// <summary>
        /// Adding a component clears dataType, so a composite element ends up with no data type of
        /// its own, whatever order the keys came in.
        /// </summary>
        public void AddComponent(ElementDefinition component) {
            components.Add(component);
            dataType = "";
        }
        public void AddQualifier(Qualifier qualifier) {
            qualifiers.Add(qualifier);
        }
        public int GetQualifierCount() {
            return qualifiers.Count;
        }
        public Qualifier GetQualifier(int index) {
            if (index < 0 || index >= qualifiers.Count) {
                return null;
            }
            return (Qualifier) qualifiers[index];
        }
        public void SetSyntaxRules(ObjectList rules) {
            syntaxRules = rules;
        }
        public ObjectList GetSyntaxRules() {
            return syntaxRules;
        }
    }
    /// <summary>
    /// Parsed schema: the top-level loops of the transaction set plus a table of segment
    /// definitions keyed by tag. FindSegment needs SetSegmentTable to have run first.
    /// </summary>
    sealed class EdiSchema : BaseErrorInfo {
        private string release = "";
        private string documentType = "";
        private System.Collections.Hashtable segmentTable;
        private ObjectList segments=new ObjectList();
        public EdiSchema() {
        }
        public string GetRelease() {
            return release;
        }
        public void SetRelease(string release) {
            this.release=release;
        }
        public string GetDocumentType() {
            return documentType;
        }
        public void SetDocumentType(string documentType) {
            this.documentType=documentType;
        }
        public LoopDefinition GetSegment(int index) {
            return (LoopDefinition) segments[index];
        }
        public int GetSegmentCount() {
            return segments.Count;
        }
        public void SetSegments(ObjectList segments) {
            this.segments = segments;
        }
        public void SetSegmentTable(System.Collections.Hashtable table) {
            segmentTable = table;
        }
        public SegmentDefinition2 FindSegment(string tag) {
            return (SegmentDefinition2) ReaderFactory.F(segmentTable, tag);
        }
    }
    /// <summary>
    /// Builds EdiSchema objects from JSON files. Dictionary tables can be shared through a static
    /// cache keyed by path, which ClearCache empties under a lock.
    /// </summary>
    sealed class SchemaLoader : BaseErrorInfo {
        public static bool CacheEnabled = false;
        private static System.Collections.Hashtable schemaCache = new System.Collections.Hashtable();
        /// <summary>
        /// Low-level IOExceptions that escape parsing are wrapped in ArchiveException, so callers
        /// see one exception type.
        /// </summary>
        public static EdiSchema LoadSchema(string path, ContentStream stream, string dictionaryPath) {
            JsonReader reader = new JsonReader(null, new object());
            reader.K(true);
            reader.q(true);
            reader.t(true);
            reader.v(false);
            try {
                return ParseSchema(reader, path, stream, dictionaryPath);
            }
            catch (System.IO.IOException ex) {
                throw new ArchiveException(ex);
            }
        }
        public static void ClearCache() {
            lock (schemaCache) {
                schemaCache.Clear();
            }
        }
        /// <summary>
        /// Release and DocumentType must both be present, or error 1044 is thrown. The Release
        /// value also names the dictionary file, and the TransactionSet children become the
        /// top-level loops.
        /// </summary>
        private static EdiSchema ParseSchema(JsonReader reader, string path, ContentStream stream, string dictionaryPath) {
            EdiSchema schema = new EdiSchema();
            ReadInto(reader, path, stream);
            string release="";
            if (reader.EB("/json/Release")) {
                release=reader.fD();
                schema.SetDocumentType(release);
            } else {
                throw new ArchiveException(1044, "Invalid schema.");
            }
            if (reader.EB("/json/DocumentType")) {
                schema.SetRelease(reader.fD());
            } else {
                throw new ArchiveException(1044, "Invalid schema.");
            }
            if (dictionaryPath == null || dictionaryPath.Length <= 0) {
                // With no dictionary path given, the schema's own folder is searched. "MelmeTro_" +
                // release + ".json" is tried first, then release + ".json". Error 1000 is thrown
                // if neither exists.
                string directory = (path == null ? "./" : new FileHandle(path).X() + "/");
                string dictionaryFile = directory + "MelmeTro_" + release + ".json";
                if (!EdiUtil.Sq(dictionaryFile)) {
                    dictionaryFile = directory + release + ".json";
                }
                if (!EdiUtil.Sq(dictionaryFile)) {
                    throw new ArchiveException(1000, "Could not find dictionary file MelmeTro_" + release + ".json or " + release + ".json.");
                }
                if (CacheEnabled) {
                    System.Collections.Hashtable table = GetCachedSegmentTable(dictionaryFile);
                    schema.SetSegmentTable(table);
                } else {
                    schema.SetSegmentTable(LoadSegmentTable(dictionaryFile));
                }
            } else if (CacheEnabled) {
                System.Collections.Hashtable table = GetCachedSegmentTable(dictionaryPath);
                schema.SetSegmentTable(table);
            } else {
                schema.SetSegmentTable(LoadSegmentTable(dictionaryPath));
            }
            JsonEntry transactionSet = reader.Eh("/json/TransactionSet");
            schema.SetSegments(ParseLoops(transactionSet.uO()));
            return schema;
        }
        /// <summary>
        /// Child keys are handled in document order, so a later key overrides an earlier one. For
        /// example, "length" 3 sets min and max to 3, and a following "maxlength" 5 raises the max
        /// to 5. Unknown keys are ignored.
        /// </summary>
        private static ElementDefinition ParseElement(JsonEntry node, System.Collections.Hashtable qualifiers, string parentName, int index) {
            ElementDefinition element = new ElementDefinition();
            JsonEntry child = node.uO();
            JsonEntry components = null;
            JsonEntry syntax = null;
            while (child != null) {
                string key = EdiUtil.q(child.v());
                string value = child.uv();
                if (key.Equals("id")) {
                    element.SetId(value);
                } else if (key.Equals("name")) {
                    element.SetName(value);
                } else if (key.Equals("desc")) {
                    element.SetDescription(value);
                } else if (key.Equals("required")) {
                    element.ParseRequired(value);
                } else if (key.Equals("repeat")) {
                    element.SetRepeatCount(EdiUtil.B(child.uv()));
                } else if (key.Equals("datatype")) {
                    element.SetDataType(value);
                } else if (key.Equals("length")) {
                    element.SetMinLength(EdiUtil.B(value));
                    element.SetMaxLength(element.GetMinLength());
                } else if (key.Equals("minlength")) {
                    element.SetMinLength(EdiUtil.B(value));
                } else if (key.Equals("maxlength")) {
                    element.SetMaxLength(EdiUtil.B(value));
                } else if (key.Equals("qualifiers")) {
                    element.AddQualifier(ParseQualifier(child));
                } else if (key.Equals("count")) {
                    element.SetCount(EdiUtil.B(value));
                } else if (key.Equals("components")) {
                    components = child;
                } else if (key.Equals("syntax")) {
                    syntax = child;
                } else if (key.Equals("qualifierref")) {
                    string reference = value;
                    reference = reference.Trim();
                    Qualifier qualifier = (Qualifier) ReaderFactory.F(qualifiers, reference);
                    if (qualifier == null) {
                        throw new ArchiveException(1044, "Invalid schema: Cannot find Qualifier \"" + reference + "\".");
                    }
                    element.AddQualifier(qualifier);
                }
                child = child.uu();
            }
            // Name and id are resolved before components are parsed, so components take their
            // fallback names from this element's final name. Syntax rules are read only for
            // elements that have components.
            element.SetName(ResolveName(element, parentName, index));
            element.SetId(ResolveId(element));
            if (components != null) {
                ParseComponents(element, components, qualifiers);
                if (syntax != null) {
                    element.SetSyntaxRules(ParseSyntaxRules(syntax, element.GetName()));
                }
            }
            return element;
        }
        /// <summary>
        /// Each component's index is the current component count (0, 1, 2...), which ResolveName
        /// turns into 1-based fallback names.
        /// </summary>
        private static void ParseComponents(ElementDefinition parent, JsonEntry node, System.Collections.Hashtable qualifiers) {
            for (JsonEntry child = node.uO(); child != null; child = child.uu()) {
                ElementDefinition component = ParseElement(child, qualifiers, parent.GetName(), parent.GetComponentCount());
                if (component == null) {
                    break;
                }
                parent.AddComponent(component);
            }
        }
        /// <summary>
        /// Feeds a whole source into the reader. A path starting with "*" is inline content made
        /// from the rest of the string; other paths are opened as files. Streams opened here are
        /// closed afterwards, and errors while closing are ignored, while a stream passed in is
        /// left open.
        /// </summary>
        private static void ReadInto(JsonReader reader, string path, ContentStream stream) {
            bool ownsStream = false;
            if (stream == null) {
                if (path.StartsWith("*", StringComparison.Ordinal)) {
                    stream = new ByteArrayInputStream(StringUtil2.RZ(StringUtil2.KQ(path, 1)));
                } else {
                    try {
                        path = new FileHandle(path).Xp();
                        stream = new FileContentStream(path);
                    }
                    catch (System.IO.IOException ex) {
                        throw new ArchiveException(1000, "Could not parse file: " + ArchiveException.H(ex));
                    }
                }
                ownsStream = true;
            }
            try {
                byte[] buffer = new byte[10000];
                int read;
                // Reads chunks of up to 10000 bytes, converting each one to text separately and
                // appending it to the reader until a read returns nothing.
                while ((read = stream.pN(buffer)) > 0) {
                    reader.ES(StringUtil2.pk(buffer, 0, read));
                }
            }
            catch (System.IO.IOException ex) {
                throw new ArchiveException(1000, "Could not parse file: " + ArchiveException.H(ex));
            }
            finally {
                if (ownsStream && stream != null) {
                    try {
                        stream.xo();
                    }
                    catch (System.IO.IOException) {
                    }
                }
            }
        }
        /// <summary>
        /// Qualifiers are loaded first so that segment elements can refer to them by name. The
        /// Qualifiers section is optional; a missing Segments section throws error 1044.
        /// </summary>
        private static System.Collections.Hashtable LoadSegmentTable(string path) {
            System.Collections.Hashtable segments = new System.Collections.Hashtable();
            JsonReader reader = new JsonReader(null, new object());
            reader.K(true);
            reader.q(true);
            reader.t(true);
            reader.v(false);
            ReadInto(reader, path, null);
            System.Collections.Hashtable qualifiers = new System.Collections.Hashtable();
            JsonEntry section = reader.Eh("/json/Qualifiers");
            JsonEntry entry = null;
            if (section != null) {
                entry = section.uO();
                while (entry != null) {
                    Qualifier qualifier = ParseQualifier(entry);
                    ReaderFactory.A(qualifiers, qualifier.GetName(), qualifier);
                    entry = entry.uu();
                }
            }
            section = reader.Eh("/json/Segments");
            if (section == null) {
                throw new ArchiveException(1044, "Invalid schema.");
            }
            entry = section.uO();
            while (entry != null) {
                SegmentDefinition2 segment = ParseSegment(entry, qualifiers);
                // A null result, from an entry without a key, ends the loop, and later entries are
                // not loaded.
                if (segment == null) {
                    break;
                }
                ReaderFactory.A(segments, segment.L(), segment);
                entry = entry.uu();
            }
            return segments;
        }
        /// <summary>
        /// The entry's key becomes the qualifier name. Each child adds its key as a value and its
        /// content as a text at the same index, giving two parallel lists that GetLookupTable pairs
        /// up.
        /// </summary>
        private static Qualifier ParseQualifier(JsonEntry node) {
            Qualifier qualifier = new Qualifier();
            JsonEntry entry = node;
            qualifier.SetName(entry.v());
            entry = entry.uO();
            while (entry != null) {
                qualifier.AddValue(entry.v());
                qualifier.AddText(entry.uv());
                entry = entry.uu();
            }
            return qualifier;
        }
        /// <summary>
        /// Returns null for an entry without a key. desc, elements and syntax are read; other keys
        /// are ignored.
        /// </summary>
        private static SegmentDefinition2 ParseSegment(JsonEntry node, System.Collections.Hashtable qualifiers) {
            string tag = node.v();
            if (tag == null) {
                return null;
            }
            SegmentDefinition2 segment = new SegmentDefinition2(tag);
            for (JsonEntry child = node.uO(); child != null; child = child.uu()) {
                string key = EdiUtil.q(child.v());
                if (key.Equals("desc")) {
                    segment.L(child.uv());
                } else if (key.Equals("elements")) {
                    for (JsonEntry item = child.uO(); item != null; item = item.uu()) {
                        ElementDefinition element = ParseElement(item, qualifiers, tag, segment.J());
                        if (element == null) {
                            break;
                        }
                        segment.J(element);
                    }
                } else if (key.Equals("syntax")) {
                    segment.t(ParseSyntaxRules(child, tag));
                }
            }
            return segment;
        }
        private static ObjectList ParseLoops(JsonEntry first) {
            ObjectList loops = new ObjectList();
            JsonEntry entry = first;
            while (entry != null) {
                LoopDefinition loop = ParseLoop(entry);
                loops.Add(loop);
                entry = entry.uu();
            }
            return loops;
        }
        /// <summary>
        /// max "unbounded", with quotes removed, becomes 999999. Other values of zero or below
        /// become 1; for example "0" gives a maximum of 1. A "choice" key marks the loop with
        /// e(true) and then reads its children like "loop".
        /// </summary>
        private static LoopDefinition ParseLoop(JsonEntry node) {
            LoopDefinition loop = new LoopDefinition();
            JsonEntry child = node.uO();
            JsonEntry syntax = null;
            while (child != null) {
                string key = EdiUtil.q(child.v());
                string value = child.uv();
                if (key.Equals("id")) {
                    loop.H(value);
                } else if (key.Equals("min")) {
                    int min = EdiUtil.B(value);
                    loop.L(min);
                } else if (key.Equals("max")) {
                    string max = value.Replace("\"", "");
                    if (StringUtil2.Kh(max, "unbounded")) {
                        loop.C(999999);
                    }
                    else {
                        int limit = EdiUtil.B(max);
                        loop.C(limit <= 0 ? 1 : limit);
                    }
                } else if (key.Equals("syntax")) {
                    syntax = child;
                } else if (key.Equals("loop")) {
                    ParseChildLoops(child, loop);
                } else if (key.Equals("choice")) {
                    loop.e(true);
                    ParseChildLoops(child, loop);
                }
                child = child.uu();
            }
            // Syntax rules are built after every key is read, so the prefix from K() reflects all
            // of the loop's keys.
            if (syntax != null) {
                loop.O(ParseSyntaxRules(syntax, loop.K()));
            }
            return loop;
        }
        private static void ParseChildLoops(JsonEntry node, LoopDefinition parent) {
            for (JsonEntry child = node.uO(); child != null; child = child.uu()) {
                LoopDefinition loop = ParseLoop(child);
                if (loop == null) {
                    break;
                }
                parent.K(loop);
            }
        }
        /// <summary>
        /// Returns the table loaded earlier for the same path text, or loads and stores it. Keys
        /// are the path as given, so two spellings of one file are loaded separately.
        /// </summary>
        private static System.Collections.Hashtable GetCachedSegmentTable(string path) {
            if (schemaCache.ContainsKey(path)) {
                return (System.Collections.Hashtable) ReaderFactory.F(schemaCache, path);
            }
            System.Collections.Hashtable table = LoadSegmentTable(path);
            lock(schemaCache) {
                ReaderFactory.A(schemaCache, path, table);
            }
            return table;
        }
        /// <summary>
        /// Rules that fail to parse, or whose e() is not positive, are left out of the list.
        /// </summary>
        private static ObjectList ParseSyntaxRules(JsonEntry node, string prefix) {
            ObjectList rules=new ObjectList();
            node = node.uO();
            while (node != null) {
                SyntaxRule rule = ParseSyntaxRule(node, prefix);
                if (rule != null && rule.e() > 0) {
                    rules.Add(rule);
                }
                node = node.uu();
            }
            return rules;
        }
        /// <summary>
        /// The text must have odd length of at least 3: one rule-type character, then pairs
        /// starting at odd indexes. For example, a length of 5 gives the type from index 0 and two
        /// m() calls, built from StringUtil2.pj(text, 1, 3) and (text, 3, 5) with the prefix in
        /// front.
        /// </summary>
        private static SyntaxRule ParseSyntaxRule(JsonEntry node, string prefix) {
            string text = node.uv();
            if (text == null || text.Length < 3 || text.Length % 2 == 0) {
                return null;
            }
            SyntaxRule rule = new SyntaxRule();
            rule.P(GetRuleType(text[0]));
            for (int i = 1; i < text.Length; i += 2) {
                rule.m(prefix + StringUtil2.pj(text, i, i + 2));
            }
            return rule;
        }
        /// <summary>
        /// Maps the leading rule letter to a number from 1 to 7. Any letter not listed gives 0.
        /// </summary>
        private static int GetRuleType(char code) {
            switch (code) {
            case 'E':
                return 1;
            case 'P':
                return 2;
            case 'R':
                return 3;
            case 'O':
                return 4;
            case 'C':
                return 5;
            case 'L':
                return 6;
            case 'F':
                return 7;
            default:
                return 0;
            }
        }
        /// <summary>
        /// An explicit name is kept with '#' changed to '_'. A blank name falls back to EdiUtil.W
        /// with the parent name and the 1-based position.
        /// </summary>
        private static string ResolveName(ElementDefinition element, string parentName, int index) {
            if (!EdiUtil.i(element.GetName())) {
                return Sanitize(element.GetName());
            }
            return EdiUtil.W(parentName, index + 1);
        }
        /// <summary>
        /// An explicit id is kept with '#' changed to '_'; a blank one becomes the empty string.
        /// </summary>
        private static string ResolveId(ElementDefinition element) {
            if (!EdiUtil.i(element.GetId())) {
                return Sanitize(element.GetId());
            }
            return "";
        }
        private static string Sanitize(string value) {
            return value.Replace('#', '_');
        }
    }
    /// <summary>
    /// Named code list from the dictionary, with values and their texts kept in parallel lists.
    /// </summary>
    sealed class Qualifier : BaseErrorInfo {
        private string name = "";
        private ObjectList values = new ObjectList();
        private System.Collections.Hashtable lookupTable;
        private ObjectList texts = new ObjectList();
        public Qualifier() {
        }
        public string GetName() {
            return name;
        }
        public void SetName(string name) {
            this.name=name;
        }
        public void AddText(string text) {
            texts.Add(text);
        }
        public void AddValue(string value) {
            values.Add(value);
        }
        public int GetValueCount() {
            return values.Count;
        }
        public ObjectList GetValues() {
            return values;
        }
        /// <summary>
        /// Builds the value-to-text table on the first call and reuses it after that. Values added
        /// later are not reflected in the cached table.
        /// </summary>
        public System.Collections.Hashtable GetLookupTable() {
            if (lookupTable != null) {
                return lookupTable;
            }
            System.Collections.Hashtable table = new System.Collections.Hashtable();
            for (int count = GetValueCount(), i = 0; i < count; i++) {
                ReaderFactory.A(table, values[i], texts[i]);
            }
            lookupTable = table;
            return lookupTable;
        }
    }
}
