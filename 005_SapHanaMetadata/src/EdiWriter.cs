/*
 * Writes EDI documents through a nesting state machine. State 0 means nothing is open, 1 an
 * interchange, 2 a functional group and 3 a transaction, and each Begin method first closes any
 * deeper open level through CloseLevels. Element, component and repeat calls fill currentSegment
 * by index counters. FlushSegment then renders the segment with the standard-specific field
 * writer, encodes it and sends the bytes to both the output stream and the listener. OpenOutput
 * acts only at state 0 and picks a file, a memory buffer or an already-set stream; CloseOutput
 * flushes it and closes it only when this writer owns it.
 */
using System;
using System.Text;
using System.IO;

namespace SapHana.Metadata {

  /// <summary>
  /// Delimiters, the standard number, the field writer and the validation level come from
  /// EdiHandlerBase2. GetStandard() selects the output path: standard 2 writes tag text for loops
  /// and groups, standard 6 goes through jsonWriter, and every other standard writes delimited
  /// segments.
  /// </summary>
  internal class EdiWriter : EdiHandlerBase2
  {
    /// <summary>
    /// A value of 0 writes no terminator after segments or raw text. 1 appends CR, 2 appends LF,
    /// and any other nonzero value appends CR LF (see WriteSegmentTerminator).
    /// </summary>
    private int segmentSuffix;
    /// <summary>
    /// 0 makes OpenOutput refuse an existing file. 2 passes true to PathContentStream, and 1 passes
    /// false. SetFileWriteMode coerces values outside 0..2 to 0.
    /// </summary>
    private int fileWriteMode;
    /// <summary>
    /// Set once the writer's suffix text has been emitted, so a later interchange to the same
    /// output skips it; SetFilePath clears it again.
    /// </summary>
    private bool headerWritten;
    /// <summary>
    /// Current nesting level: 0 means none, 1 interchange, 2 functional group, 3 transaction. Each
    /// End method lowers it, which is what lets CloseLevels terminate.
    /// </summary>
    private int state;
    /// <summary>
    /// The level in force when the current transaction began. EndTransaction restores it, and
    /// EndInterchange uses it to decide whether a group has to be closed along with the
    /// transaction.
    /// </summary>
    private int previousState;
    private int groupCount;
    private int transactionCount;
    /// <summary>
    /// Segments in the current transaction, counting the header when the writer emits one;
    /// EndTransaction passes it to the trailer.
    /// </summary>
    private int segmentCount;
    /// <summary>
    /// Running position stamped on each segment by BeginSegment; only ResetCounters sets it back to
    /// zero.
    /// </summary>
    private int segmentPosition;
    /// <summary>
    /// Position of the element being written in currentSegment. EndElement advances it, and
    /// FlushSegment and BeginSegment zero it.
    /// </summary>
    private int elementIndex;
    private int componentIndex;
    private int subComponentIndex;
    /// <summary>
    /// True between StartElement and EndElement. StartRepeatElement reads it to decide whether
    /// elementIndex must step back.
    /// </summary>
    private bool elementStarted;
    /// <summary>
    /// Stack of open loop names, replaced with an empty list by every BeginTransaction.
    /// </summary>
    private ObjectList loops;
    private EdiSegment currentSegment;
    private EdiSegment interchangeHeader;
    private EdiSegment groupHeader;
    private EdiSegment transactionHeader;
    private ElementNode transactionSchema;
    private ContentStream outputStream;
    /// <summary>
    /// Decides whether CloseOutput closes and drops outputStream. It is true for streams that
    /// OpenOutput created, and equals closeStreamAfterInterchange for a stream that was already
    /// present.
    /// </summary>
    private bool ownsOutputStream;
    private IEdiComponent listener;
    private JsonWriter2 jsonWriter;
    private bool includeUna;
    private bool transactionOnly;
    private bool includeEmptyElements;
    private bool expandQualifiers;
    private string controllingAgency;
    private string encoding;
    private bool crossFieldValidation;
    private bool datatypeValidation;
    private bool closeStreamAfterInterchange;
    private bool suppressFileOutput;
    private string loopContainerName = "";
    private string filePath = "";
    /// <summary>
    /// Receives the bytes of an owned MemoryBuffer2 when CloseOutput closes it; only Initialize
    /// clears it.
    /// </summary>
    private TextBuffer outputBuffer = new TextBuffer();

    public EdiWriter(object ediSource, object context) : base(context)
    {
      // Only an IEdiComponent source becomes the listener; with any other source, errors and
      // written bytes are not passed on.
      if (ediSource != null && ediSource is IEdiComponent) {
        listener = (IEdiComponent) ediSource;
      }
      // Runs after listener is assigned so the JsonWriter2 built here receives it. The option
      // defaults below then overwrite nothing that Initialize sets.
      this.Initialize();
      encoding = "ascii";
      includeUna = true;
      transactionOnly = false;
      includeEmptyElements = true;
      expandQualifiers = false;
      controllingAgency = "UN";
      crossFieldValidation = false;
      datatypeValidation = false;
      closeStreamAfterInterchange = false;
      suppressFileOutput = false;
    }

    public override void CloseOutputIf(bool close)
    {
      try {
        // Any exception raised while closing is discarded here.
        if (close) {
          CloseOutput();
        }
      } catch (Exception) {
      }
    }

    public bool IsCrossFieldValidation()
    {
      return crossFieldValidation;
    }

    public void SetCrossFieldValidation(bool value)
    {
      crossFieldValidation = value;
    }

    public bool IsDatatypeValidation()
    {
      return datatypeValidation;
    }

    public void SetDatatypeValidation(bool value)
    {
      datatypeValidation = value;
    }

    public int GetFileWriteMode()
    {
      return fileWriteMode;
    }

    public void SetFileWriteMode(int mode)
    {
      fileWriteMode = mode;
      // Example: SetFileWriteMode(3) stores 3 and then replaces it with 0.
      if (fileWriteMode < 0 || fileWriteMode > 2) {
        fileWriteMode = 0;
      }
    }

    public bool IsTransactionOnly()
    {
      return transactionOnly;
    }

    public void SetTransactionOnly(bool value)
    {
      transactionOnly = value;
    }

    public bool IsIncludeEmptyElements()
    {
      return includeEmptyElements;
    }

    public void SetIncludeEmptyElements(bool value)
    {
      includeEmptyElements = value;
    }

    public bool IsExpandQualifiers()
    {
      return expandQualifiers;
    }

    public void SetExpandQualifiers(bool value)
    {
      expandQualifiers = value;
    }

    public string GetControllingAgency()
    {
      return controllingAgency;
    }

    public void SetControllingAgency(string value)
    {
      controllingAgency = value;
    }

    public string GetEncoding()
    {
      return encoding;
    }

    public void SetEncoding(string value)
    {
      encoding = value;
    }

    public void SetFilePath(string path)
    {
      filePath = path;
      // A new path means a new output, so the suffix text is written again at the next
      // BeginInterchange.
      headerWritten = false;
    }

    public int GetSegmentSuffix()
    {
      return segmentSuffix;
    }

    public void SetSegmentSuffix(int suffix)
    {
      // Ignored once an interchange is open, so the terminator cannot change inside a document.
      if (state == 0) {
        segmentSuffix = suffix;
      }
    }

    public bool IsIncludeUna()
    {
      return includeUna;
    }

    public void SetIncludeUna(bool value)
    {
      includeUna = value;
    }

    public void SetHeaderWritten(bool value)
    {
      headerWritten = value;
    }

    public void ApplyStandardFlag(bool value)
    {
      // Only standards 2 and 6 forward the flag to their field writer; for other standards the
      // call has no effect.
      if (this.GetStandard() == 2 && this.GetFieldWriter() != null) {
        ((LoopSpec)GetFieldWriter()).SetStandardFlag(value);
      }
      if (this.GetStandard() == 6 && this.GetFieldWriter() != null) {
        ((ControlSpec)GetFieldWriter()).SetStandardFlag(value);
      }
    }

    public bool IsCloseStreamAfterInterchange()
    {
      return closeStreamAfterInterchange;
    }

    public void SetCloseStreamAfterInterchange(bool value)
    {
      closeStreamAfterInterchange = value;
    }

    public void SetSuppressFileOutput(bool value)
    {
      suppressFileOutput = value;
    }

    public void ResetState()
    {
      Initialize();
    }

    /// <summary>
    /// Closes all open levels and opens output. It writes the writer's suffix text once per output
    /// when includeUna is set, and starts an interchange header when the writer supports one. Any
    /// ArchiveException is reported to the listener and then rethrown.
    /// </summary>
    public void BeginInterchange(string name)
    {
      FieldWriterBase writer = GetFieldWriter();
      ArchiveException error = null;
      CloseLevels(0);
      if (GetStandard() == 6) {
        loopContainerName = ((ControlSpec)writer).RootName;
      }
      try {
        OpenOutput();
        // With no segment delimiter, no suffix and no positive default width, segments could not
        // be told apart, so this case is rejected; standard 2 is exempt.
        if (GetStandard() != 2 && GetDelimiters().GetSegment() == 0 && segmentSuffix == 0 && writer.GetDefaultWidth() <= 0) {
          throw new ArchiveException(1010, "Suffix is required when segment delimiter is empty.");
        }
        writer.SetCaption(name);
        if (includeUna && !headerWritten) {
          headerWritten = true;
          WriteString(writer.GetSuffix());
        }
        // Set only after OpenOutput, because OpenOutput acts only at state 0 and its ResetCounters
        // call sets state back to 0.
        state = 1;
        if (writer.SupportsClose()) {
          interchangeHeader = new EdiSegment();
          writer.BeginWrite(interchangeHeader);
          this.BeginSegment(interchangeHeader);
        }
        // groupCount restarts for each interchange; EndInterchange uses it for the trailer count.
        groupCount = 0;
      }
      catch (ArchiveException ex) {
        error = ex;
      }
      finally {
        // Reporting in finally and rethrowing afterwards means the listener and the caller both
        // see the same error.
        if (error != null) {
          this.ReportError(error.GetCode(), error.GetText());
        }
      }
      if (error != null) {
        throw error;
      }
    }

    /// <summary>
    /// Closes any open transaction or group, writes the pending interchange header, then starts a
    /// group header that the writer's EndWrite fills. The group header becomes currentSegment.
    /// </summary>
    public void BeginFunctionalGroup()
    {
      ArchiveException error = null;
      FieldWriterBase writer = GetFieldWriter();
      CloseLevels(1);
      try {
        OpenOutput();
        if (currentSegment != null) {
          // For standard 5 at interchange level, a pending header with no elements is not written;
          // BeginSegment below replaces it. Any other pending segment is flushed first.
          if (state != 1 || GetStandard() != 5 || currentSegment.GetElementCount() > 0) {
            FlushSegment();
          }
        }
        state = 2;
        groupHeader = new EdiSegment();
        writer.EndWrite(groupHeader);
        this.BeginSegment(groupHeader);
        transactionCount = 0;
        // Counts groups in the interchange; EndInterchange passes this number to the interchange
        // trailer.
        groupCount++;
      }
      catch (ArchiveException ex) {
        error = ex;
      }
      finally {
        if (error != null) {
          this.ReportError(error.GetCode(), error.GetText());
        }
      }
      if (error != null) {
        throw error;
      }
    }

    /// <summary>
    /// Closes any open transaction, flushes a pending header and looks up the transaction schema.
    /// It then starts the transaction header when the writer supports one and opens a fresh loop
    /// stack.
    /// </summary>
    public void BeginTransaction(string transactionType)
    {
      ArchiveException error = null;
      FieldWriterBase writer = GetFieldWriter();
      CloseLevels(2);
      try {
        OpenOutput();
        if (currentSegment != null) {
          if (state != 1 || GetStandard() != 5 || currentSegment.GetElementCount() > 0) {
            FlushSegment();
          }
        }
        transactionSchema = this.FindTransactionSchema(transactionType);
        // A missing schema is reported with code 1005 but does not stop the transaction.
        // CreateSegment then builds segments without definitions.
        if (transactionSchema == null) {
          string message = "Could not find schema for transaction set " + transactionType;
          this.ReportError(1005, message);
        }
        // Remembers whether the transaction sits directly in an interchange (1) or in a group (2),
        // so EndTransaction can return to that level.
        previousState = state;
        state = 3;
        if (writer.SupportsName()) {
          this.transactionHeader = new EdiSegment();
          // Writer lengths 1 and 2 receive the controlling agency before the header fields are
          // written.
          if (writer.GetLength() == 1) {
            ((EdifactSyntax)writer).SetAgency(GetControllingAgency());
          }
          else if (writer.GetLength() == 2) {
            ((LoopSpec)writer).SetAgency(GetControllingAgency());
          }
          writer.WriteFields(transactionSchema, transactionType, this.transactionHeader);
          this.BeginSegment(this.transactionHeader);
          // The header counts as the first segment of the transaction.
          segmentCount = 1;
        }
        else {
          segmentCount = 0;
        }
        transactionCount++;
        // Each transaction gets its own loop stack, so loop names never carry over between
        // transactions.
        loops = new ObjectList();
      }
      catch (ArchiveException ex) {
        error = ex;
      }
      finally {
        if (error != null) {
          this.ReportError(error.GetCode(), error.GetText());
        }
      }
      if (error != null) {
        throw error;
      }
    }

    /// <summary>
    /// TA1 is allowed only at interchange level; other ids need an open transaction unless
    /// outsideTransaction is set. With a schema, the definition comes from the transaction schema
    /// or else from the writer's own fields, and an unknown id throws. Without a schema the segment
    /// carries only its id.
    /// </summary>
    public void CreateSegment(string segmentId, string name, string trailer, bool outsideTransaction)
    {
      if (segmentId.Equals("TA1")) {
        if (state != 1) {
          throw EdiUtil.CreateException("Cannot create a new TA1 segment before creating a interchange first.");
        }
      }
      else if (state != 3 && !outsideTransaction) {
        throw EdiUtil.CreateException("Cannot create a new segment before creating a transaction first.");
      }
      // A pending segment is written before the new one replaces it.
      if (currentSegment != null) {
        FlushSegment();
      }
      if (transactionSchema != null) {
        SegmentDefinition definition = transactionSchema.FindSegment(segmentId);
        if (definition == null) {
          definition = GetFieldWriter().LookupField(segmentId);
        }
        if (definition == null) {
          throw EdiUtil.UnknownNameError(segmentId);
        }
        EdiSegment segment = new EdiSegment();
        segment.SetDefinition(definition);
        if (!EdiUtil.IsEmpty(name)) {
          segment.SetSegmentId(name);
        }
        if (!EdiUtil.IsEmpty(trailer)) {
          segment.SetTrailer(trailer);
        }
        this.BeginSegment(segment);
      }
      else {
        EdiSegment segment = new EdiSegment();
        // A non-empty name replaces the id written for the segment.
        segment.SetSegmentId(EdiUtil.IsEmpty(name) ? segmentId : name);
        if (!EdiUtil.IsEmpty(trailer)) {
          segment.SetTrailer(trailer);
        }
        this.BeginSegment(segment);
      }
      // Counted even for segments written outside a transaction.
      segmentCount++;
    }

    public void EndSegment()
    {
      FlushSegment();
    }

    /// <summary>
    /// Flushes the pending segment and writes the transaction trailer when the writer supports one.
    /// The transaction-level fields are then cleared, and the writer either closes output
    /// (transaction-only mode) or returns to previousState.
    /// </summary>
    public void EndTransaction()
    {
      FlushSegment();
      FieldWriterBase writer = GetFieldWriter();
      if (state == 3 && writer.SupportsBody()) {
        // Incremented before the trailer is built so the count includes the trailer itself.
        // Example: a header plus 3 segments gives 4, and the trailer receives 5.
        segmentCount++;
        currentSegment = new EdiSegment();
        writer.WriteRecordField(transactionSchema, this.transactionHeader, currentSegment, segmentCount);
        FlushSegment();
      }
      transactionSchema = null;
      this.transactionHeader = null;
      // In transaction-only mode there is no enclosing level, so output closes right after the
      // transaction.
      if (IsTransactionOnly()) {
        state = 0;
        CloseOutput();
        return;
      }
      state = previousState;
    }

    /// <summary>
    /// An open transaction is ended first. After that the state must be 2, or this throws. Every
    /// writer except length 5 writes a group trailer with the number of transactions in the group.
    /// </summary>
    public void EndFunctionalGroup()
    {
      FlushSegment();
      if (state == 3) {
        EndTransaction();
      }
      if (state != 2) {
        throw EdiUtil.CreateException("There is no open functional group");
      }
      FieldWriterBase writer = GetFieldWriter();
      if (writer.GetLength() != 5) {
        currentSegment = new EdiSegment();
        writer.WriteNameField(groupHeader, currentSegment, transactionCount);
        FlushSegment();
      }
      state = 1;
      groupHeader = null;
    }

    /// <summary>
    /// Closes whatever is still open beneath the interchange, writes the interchange trailer when
    /// supported, sets state to 0 and closes output.
    /// </summary>
    public void EndInterchange()
    {
      FlushSegment();
      if (state == 2) {
        EndFunctionalGroup();
      }
      else if (state == 3) {
        // previousState 2 means the transaction sits inside a group. EndFunctionalGroup then
        // closes both the transaction and the group.
        if (previousState == 2) {
          EndFunctionalGroup();
        }
        else {
          EndTransaction();
        }
      }
      FieldWriterBase writer = GetFieldWriter();
      if (state == 1 && writer.SupportsValue()) {
        currentSegment = new EdiSegment();
        // The count is groupCount, or transactionCount when no group was opened. Example: no
        // groups and 3 transactions gives 3.
        writer.WriteValueField(interchangeHeader, currentSegment, groupCount == 0 ? transactionCount : groupCount);
        FlushSegment();
      }
      // State is 0 before CloseOutput, so its CloseLevels(0) call finds nothing left to close and
      // does not recurse into EndInterchange.
      state = 0;
      interchangeHeader = null;
      CloseOutput();
    }

    /// <summary>
    /// With previous=true it targets the element just ended, since EndElement has already advanced
    /// elementIndex. A missing element is created through EnsureElement before its value is set.
    /// </summary>
    public void SetElementAt(string value, bool previous)
    {
      int index = previous ? elementIndex - 1 : elementIndex;
      DataElement element = null;
      if (index < currentSegment.GetElementCount()) {
        element = currentSegment.GetElement(index);
      }
      if (element == null) {
        currentSegment.EnsureElement(index);
        element = currentSegment.GetElement(index);
      }
      element.SetValue(value);
    }

    /// <summary>
    /// Requires an open transaction and flushes the pending segment first. The name is always
    /// pushed, but "*" produces no output; standard 2 writes an opening Loop tag, and standard 6
    /// writes a loop header on jsonWriter.
    /// </summary>
    public void StartLoop(string name)
    {
      if (state != 3) {
        throw EdiUtil.CreateException("Cannot start a loop before creating a transaction first.");
      }
      if (currentSegment != null) {
        FlushSegment();
      }
      loops.Add(name);
      if (GetStandard() == 2 && CompareText(name, "*") != 0) {
        string tag = "<" + name + " type=\"Loop\">";
        WriteString(tag);
      }
      if (GetStandard() == 6 && CompareText(name, "*") != 0) {
        jsonWriter.SC();
        jsonWriter.WriteHeader(loopContainerName, "Loop", 2);
        jsonWriter.WriteText(name);
        jsonWriter.CloseHeader();
      }
    }

    /// <summary>
    /// Pops the innermost loop name and throws when none is open. Standard 2 writes the matching
    /// closing tag and standard 6 closes the JSON loop, with nothing written for "*".
    /// </summary>
    public void EndLoop()
    {
      if (loops.Count == 0) {
        throw EdiUtil.CreateException("No loop need to end.");
      }
      if (currentSegment != null) {
        FlushSegment();
      }
      string name = (string) StackUtil.Peek(loops);
      loops.RemoveAt(loops.Count - 1);
      if (GetStandard() == 2 && CompareText(name, "*") != 0) {
        WriteString("</" + name + ">");
      }
      if (GetStandard() == 6 && CompareText(name, "*") != 0) {
        jsonWriter.CloseLoop();
        jsonWriter.Se();
      }
    }

    /// <summary>
    /// Writes a simple element in one call and leaves elementIndex on the next position.
    /// </summary>
    public void WriteElementString(string value)
    {
      EnsureSegment();
      StartElement();
      currentSegment.SetElementValue(elementIndex, value);
      EndElement();
    }

    /// <summary>
    /// An element still open is ended first, which advances to the next position. When the segment
    /// has a definition, a position the schema lacks throws. Component indexes go to -1 so the
    /// first component write lands at 0.
    /// </summary>
    public void StartElement()
    {
      EnsureSegment();
      if (this.elementStarted) {
        EndElement();
      }
      if (currentSegment.GetElementDefinition(elementIndex) == null && currentSegment.GetDefinition() != null) {
        throw new ArchiveException(1010, "Transaction schema does not include a data element at position " + elementIndex);
      }
      componentIndex = -1;
      subComponentIndex = -1;
      this.elementStarted = true;
    }

    /// <summary>
    /// Advances only if an element was started, so repeated calls do not skip positions.
    /// </summary>
    public void EndElement()
    {
      EnsureSegment();
      if (this.elementStarted) {
        elementIndex++;
        this.elementStarted = false;
      }
    }

    /// <summary>
    /// Requires repetition support from the writer and a repetition delimiter. After EndElement,
    /// elementIndex is stepped back so the repeat attaches to the element just written. Example:
    /// writing element 2 leaves the index at 3, and this call adds the repeat to element 2.
    /// </summary>
    public void StartRepeatElement()
    {
      EnsureSegment();
      if (!GetFieldWriter().SupportsOpen()) {
        throw new ArchiveException(1010, "The current EDI standard/version does not support repeatable elements.");
      }
      if (GetDelimiters().GetRepetition() == 0) {
        throw new ArchiveException(1010, "A RepeatDelimiter must be set before starting a new document if repeated elements are used.");
      }
      if (!this.elementStarted) {
        elementIndex--;
      }
      currentSegment.GetElement(elementIndex).AddRepeat();
      componentIndex = -1;
      subComponentIndex = -1;
    }

    public void WriteComponentString(string value)
    {
      EnsureSegment();
      if (!this.elementStarted) {
        throw new ArchiveException(1010, "StartElement must be called before calling WriteComponentString.");
      }
      // Starts from -1, so the first component written is index 0.
      componentIndex++;
      currentSegment.SetComponentValue(elementIndex, componentIndex, value);
      // Sub-component numbering restarts for each new component.
      subComponentIndex = -1;
    }

    public void WriteSubComponentString(string value)
    {
      EnsureSegment();
      if (!this.elementStarted) {
        throw new ArchiveException(1010, "StartElement must be called before calling WriteComponentString.");
      }
      // Sub-components are added to the current component, starting at 0 after each
      // WriteComponentString.
      subComponentIndex++;
      currentSegment.SetComponentByIndex(elementIndex, componentIndex, subComponentIndex, value);
    }

    /// <summary>
    /// Only standard 2 writes a group tag; a pending segment with elements is flushed first so the
    /// tag follows it.
    /// </summary>
    public void WriteFunctionalGroupMarker(bool start)
    {
      if (GetStandard() == 2) {
        if (currentSegment != null && currentSegment.GetElementCount() > 0) {
          FlushSegment();
        }
        WriteString("<" + (start ? "FunctionalGroup" : "/FunctionalGroup") + ">");
      }
    }

    /// <summary>
    /// Each recognised name returns its current value as text when queried; otherwise it applies
    /// the new value and returns an empty string. Unrecognised names go to the base class.
    /// Delimiter and suffix changes take effect only while no interchange is open.
    /// </summary>
    protected internal override string ApplyConfigurationSetting(ArgumentReader prop)
    {
      if (prop.Matches("ElementDelimiter")) {
        if (prop.IsQuery())
          return this.GetElementDelimiter().ToString();
        this.SetElementDelimiter(this.ParseDelimiter(prop));
      }
      else if (prop.Matches("SegmentDelimiter")) {
        if (prop.IsQuery())
          return this.GetSegmentDelimiter().ToString();
        this.SetSegmentDelimiter(this.ParseSegmentDelimiter(prop, true));
      }
      else if (prop.Matches("ComponentDelimiter")) {
        if (prop.IsQuery())
          return this.GetComponentDelimiter().ToString();
        this.SetComponentDelimiter(this.ParseDelimiter(prop));
      }
      else if (prop.Matches("ReleaseChar")) {
        if (prop.IsQuery())
          return this.GetReleaseChar().ToString();
        this.SetReleaseChar(this.ParseDelimiter(prop));
      }
      else if (prop.Matches("RepetitionChar")) {
        if (prop.IsQuery())
          return this.GetRepetitionChar().ToString();
        this.SetRepetitionChar(this.ParseDelimiter(prop));
      }
      else if (prop.Matches("IncludeUNA")) {
        if (prop.IsQuery())
          return this.IsIncludeUna().ToString();
        this.SetIncludeUna(prop.GetBool());
      }
      else if (prop.Matches("EdifactSyntaxVersion")) {
        if (prop.IsQuery())
          return this.GetSyntaxVersion();
        this.SetSyntaxVersion(prop.GetString());
      }
      else if (prop.Matches("SegmentSuffix")) {
        if (prop.IsQuery())
          return "" + this.GetSegmentSuffix();
        this.SetSegmentSuffix(prop.GetInt());
      }
      else if (prop.Matches("encoding")) {
        if (prop.IsQuery())
          return this.GetEncoding();
        this.SetEncoding(prop.GetString());
      }
      else if (prop.Matches("CloseStreamAfterInterchange")) {
        if (prop.IsQuery())
          return this.IsCloseStreamAfterInterchange().ToString();
        this.SetCloseStreamAfterInterchange(prop.GetBool());
      }
      else if (prop.Matches("CrossFieldValidationEnabled")) {
        if (prop.IsQuery())
          return this.IsCrossFieldValidation().ToString();
        this.SetCrossFieldValidation(prop.GetBool());
      }
      else if (prop.Matches("FieldDatatypeValidationEnabled")) {
        if (prop.IsQuery())
          return this.IsDatatypeValidation().ToString();
        this.SetDatatypeValidation(prop.GetBool());
      }
      else if (prop.Matches("TransactionOnly")) {
        if (prop.IsQuery())
          return this.IsTransactionOnly().ToString();
        this.SetTransactionOnly(prop.GetBool());
      }
      else if (prop.Matches("IncludeEmptyElements")) {
        if (prop.IsQuery())
          return this.IsIncludeEmptyElements().ToString();
        this.SetIncludeEmptyElements(prop.GetBool());
      }
      else if (prop.Matches("ExpandQualifierValues")) {
        if (prop.IsQuery())
          return this.IsExpandQualifiers().ToString();
        this.SetExpandQualifiers(prop.GetBool());
      }
      else if (prop.Matches("UNH2ControllingAgency")) {
        if (prop.IsQuery())
          return this.GetControllingAgency();
        this.SetControllingAgency(prop.GetString());
      }
      else {
        return base.ApplyConfigurationSetting(prop);
      }
      return "";
    }

    /// <summary>
    /// When both the element and the segment have definitions, elementIndex skips forward to the
    /// schema element with the same name, and running past the schema throws. Composite elements
    /// are written as components and sub-components, simple ones as values. Each repeat after the
    /// first is opened with StartRepeatElement.
    /// </summary>
    public void WriteDataElement(DataElement element, string rangeVal)
    {
      SegmentDefinition schema = currentSegment.GetDefinition();

      // try locate the general position
      ElementDefinition range = element.GetDefinition();
      if (range != null && schema != null) {
        ElementDefinition cur = currentSegment.GetElementDefinition(elementIndex);
        // Example: schema elements A, B, C with elementIndex 0 and an element defined as C. The
        // loop advances elementIndex to 2 and writes there.
        while (!EdiUtil.SameText(cur.GetName(), range.GetName())) {
          elementIndex++;
          if (elementIndex >= schema.GetElementCount())
            throw EdiUtil.UnknownNameError(element.GetName());

          cur = currentSegment.GetElementDefinition(elementIndex);
        }
      }

      //check for repetition
      if (element.IsComposite()) {
        int repeat = element.GetRepeatCount();
        if (repeat > 0) {
          this.StartElement();
          for (int i = 0; i < repeat; i++) {
            element.SelectRepeat(i);
            if (i > 0) {
              this.StartRepeatElement();
            }
            ElementCollection components = element.GetComponents();
            if (components == null || components.GetCount() <= 0) {
              //no components found, just write the element value.
              this.WriteComponentString(element.GetValue());
            }
            else {
              //components found, now write each one.
              for (int j = 0; j < components.GetCount(); j++) {
                ComponentData c = components.GetItem(j);
                bool hasChildren = c.HasSubComponents();
                // A component with children gets an empty value first; its sub-components are then
                // attached to it.
                this.WriteComponentString(hasChildren ? "" : c.GetValue());
                if (hasChildren) {
                  //write the sub-components
                  if (c.GetSubComponentCount() <= 0) {
                    this.WriteSubComponentString(c.GetValue());
                  }
                  else {
                    for (int x = 0; x < c.GetCount(); x++) {
                      ComponentData sub = c.GetItem(x);
                      this.WriteSubComponentString(sub.GetValue());
                    }
                  }
                }
              }
            }
          }
          this.EndElement();
        }
        else {
          this.StartElement();
          ElementCollection components = element.GetComponents();
          if (components == null || components.GetCount() <= 0) {
            //no components found, just write the element value.
            this.WriteComponentString(element.GetValue());
          }
          else {
            //components found, now write each one.
            for (int j = 0; j < components.GetCount(); j++) {
              ComponentData c = components.GetItem(j);
              bool hasChildren = c.HasSubComponents();
              this.WriteComponentString(hasChildren ? "" : c.GetValue());
              if (hasChildren) {
                //write the sub-components
                if (c.GetSubComponentCount() <= 0) {
                  this.WriteSubComponentString(c.GetValue());
                }
                else {
                  for (int x = 0; x < c.GetCount(); x++) {
                    ComponentData sub = c.GetItem(x);
                    this.WriteSubComponentString(sub.GetValue());
                  }
                }
              }
            }
          }
          this.EndElement();
        }
      }
      else {
        int repeat = element.GetRepeatCount();
        if (repeat > 0) {
          for (int i = 0; i < repeat; i++) {
            element.SelectRepeat(i);
            if (i > 0) {
              this.StartRepeatElement();
            }
            this.WriteElementString(element.GetValue());
          }
        }
        else {
          this.WriteElementString(element.GetValue());
        }
      }
      // elementIndex already points past the element written above, so previous=true addresses
      // that element.
      this.SetElementAt(rangeVal, true);
    }

    /// <summary>
    /// Resets the suffix, the write mode, header tracking, path, buffer, error count and all
    /// counters, and closes any open stream, ignoring IO errors. It also builds a new JSON writer.
    /// The other options keep their values.
    /// </summary>
    private void Initialize()
    {
      segmentSuffix = 0;
      fileWriteMode = 0;
      headerWritten = false;
      previousState = 0;
      transactionSchema = null;
      loops = null;
      filePath = "";
      outputBuffer.Clear();
      SetErrorCount(0);
      ResetCounters();
      if (outputStream != null) {
        try {
          outputStream.Close();
        }
        catch (IOException) {
        }
        outputStream = null;
      }
      jsonWriter = new JsonWriter2(listener, this.SyncRoot);
    }

    /// <summary>
    /// Called by OpenOutput, so counts, headers and positions start from zero for each new output.
    /// </summary>
    private void ResetCounters()
    {
      state = 0;
      segmentPosition = 0;
      segmentCount = 0;
      groupCount = 0;
      transactionCount = 0;
      currentSegment = null;
      groupHeader = null;
      interchangeHeader = null;
      transactionHeader = null;
      elementIndex = 0;
      componentIndex = 0;
      subComponentIndex = 0;
      elementStarted = false;
    }

    protected internal char GetComponentDelimiter()
    {
      return this.GetDelimiters().GetComponent();
    }

    protected internal void SetComponentDelimiter(char value)
    {
      // Delimiter setters are ignored while any level is open, so a document never mixes
      // delimiters.
      if (state == 0) {
        this.GetDelimiters().SetComponent(value);
      }
    }

    protected internal char GetElementDelimiter()
    {
      return this.GetDelimiters().GetElement();
    }

    protected internal void SetElementDelimiter(char value)
    {
      if (state == 0) {
        this.GetDelimiters().SetElement(value);
      }
    }

    protected internal char GetSegmentDelimiter()
    {
      return this.GetDelimiters().GetSegment();
    }

    protected internal void SetSegmentDelimiter(char value)
    {
      if (state == 0) {
        this.GetDelimiters().SetSegment(value);
      }
    }

    protected internal char GetRepetitionChar()
    {
      return this.GetDelimiters().GetRepetition();
    }

    protected internal void SetRepetitionChar(char value)
    {
      if (state == 0) {
        this.GetDelimiters().SetRepetition(value);
      }
    }

    protected internal char GetReleaseChar()
    {
      return this.GetDelimiters().GetRelease();
    }

    protected internal void SetReleaseChar(char value)
    {
      if (state == 0) {
        this.GetDelimiters().SetRelease(value);
      }
    }

    private string GetSyntaxVersion()
    {
      // Only standard 1 has a syntax version on its writer; every other standard reports "1".
      if (this.GetStandard() == 1) {
        return ((EdifactSyntax)this.GetFieldWriter()).GetSyntaxVersion();
      }
      return "1";
    }

    private void SetSyntaxVersion(string version)
    {
      if (this.GetStandard() == 1) {
        ((EdifactSyntax) this.GetFieldWriter()).SetSyntaxVersion(version);
      }
    }

    #region Control Flow Functions

    /// <summary>
    /// Returns at once unless the state is 0, so nested Begin calls reuse the stream already open.
    /// </summary>
    private void OpenOutput()
    {
      if (state != 0) {
        return;
      }

      // make sure the Output File is Valid.
      if (filePath.Length > 0 && GetFileWriteMode() == 0 && EdiUtil.FileExists(filePath)) {
        throw new ArchiveException(306, "File \"" + filePath + "\" exists and FileWriteMode is not set " + "to overwrite or append.");
      }

      ResetCounters();
      ownsOutputStream = false;
      if (outputStream == null) {
        // Output Stream not specified, so open up a
        // file stream to the output file.
        if (filePath.Length > 0) {
          try {
            // Mode 2 passes true to PathContentStream; mode 1 passes false.
            outputStream = new PathContentStream(filePath, GetFileWriteMode() == 2);
          }
          catch (FileNotFoundException exc) {
            throw new ArchiveException(306, "An I/O exception has occurred: " + ArchiveException.Describe(exc));
          }
        }
        else if (!suppressFileOutput) {
          // user does not want the data to be written to disk.  It
          // will be written to a buffer.
          outputStream = new MemoryBuffer2();
        }

        ownsOutputStream = true;
      }
      else {
        // A stream that is already present is closed at the end only when
        // CloseStreamAfterInterchange is set.
        ownsOutputStream = closeStreamAfterInterchange;
      }
    }

    /// <summary>
    /// Closes every open level first. It then flushes the stream and, when the stream is owned,
    /// copies memory-buffer contents into outputBuffer before closing and dropping it. IO errors
    /// become ArchiveException 306.
    /// </summary>
    private void CloseOutput()
    {
      CloseLevels(0);
      try {
        if (outputStream != null) {
          outputStream.Flush();

          if (ownsOutputStream) {
            if (outputStream is MemoryBuffer2) {
              outputBuffer.Append(((MemoryBuffer2) outputStream).ToArray());
            }

            outputStream.Close();
            outputStream = null;
          }
        }
      }
      catch (IOException) {
        throw new ArchiveException(306, "Error writing data.");
      }
    }

    private void CloseLevels(int level)
    {
      // Each End method lowers state, so the loop ends once state reaches level.
      while (state > level) {
        CloseCurrentLevel();
      }
    }

    private void EnsureSegment()
    {
      if (currentSegment == null) {
        throw new ArchiveException(1010, "A new segment must be started before writing " + "elements or components to it.");
      }
    }

    /// <summary>
    /// Ends the level that state currently names, which lowers state by at least one.
    /// </summary>
    private void CloseCurrentLevel()
    {
      FlushSegment();
      switch (state) {
        case 1:
          EndInterchange();
          break;
        case 2:
          EndFunctionalGroup();
          break;
        case 3:
          EndTransaction();
          break;
      }
    }

    /// <summary>
    /// Writes currentSegment, if any: header segments are handed to the field writer, the segment
    /// is validated when the validation level is nonzero, and it is rendered per standard and
    /// encoded. The bytes go to the stream and the listener, followed by the terminator except for
    /// standard 6.
    /// </summary>
    private void FlushSegment()
    {
      StringBuilder sb = new StringBuilder();
      string delim = "";
      int ensInc = 0;
      try {
        if (currentSegment != null) {
          NotifyHeaderSegment();

          if (base.GetValidationLevel() != 0) {
            currentSegment.SetProcessed(IsDatatypeValidation());
            currentSegment.ValidateSegment(this, true);

            if (IsCrossFieldValidation())
              currentSegment.ValidateSegmentStructure(this);
          }

          if (this.GetStandard() == 2) {
            // Standard 2 receives the same suffix mapping as WriteSegmentTerminator as its delim
            // argument.
            if (segmentSuffix == 1) {
              delim = "\r";
            }
            else if (segmentSuffix == 2) {
              delim = "\n";
            }
            else if (segmentSuffix != 0) {
              delim = "\r\n";
            }
            LoopSpec test = (LoopSpec) this.GetFieldWriter();
            test.SetFormat(GetFormatSettings());
            test.WriteSegment(currentSegment, delim, IsIncludeEmptyElements(), IsExpandQualifiers(), sb);
          }
          else if (this.GetStandard() == 6) {
            ((ControlSpec) this.GetFieldWriter()).WriteSegment(currentSegment, IsIncludeEmptyElements(), IsExpandQualifiers(), sb, jsonWriter);
          }
          else {
            if (this.GetStandard() == 5) {
              // ensInc is 1 only for FHS at interchange level, BHS at group level and MSH at
              // transaction level; every other segment gets 0.
              if (state == 1 && EdiUtil.SameText(currentSegment.GetSegmentId(), "FHS") ||
                  (state == 2 && EdiUtil.SameText(currentSegment.GetSegmentId(), "BHS") ||
                   state == 3 && EdiUtil.SameText(currentSegment.GetSegmentId(), "MSH"))) {
                // set ensInc to 1 only for FHS, BHS and MSH segments
                ensInc = 1;
              }
            }
            currentSegment.WriteSegment(GetDelimiters(), ensInc, IsIncludeEmptyElements(), sb);
          }

          // convert string to bytes using encoding
          byte[] bytes = StringUtil2.GetBytes(sb.ToString(), GetEncoding());

          // write the message string to the output stream
          if (outputStream != null) {
            outputStream.Write(bytes);
          }

          WriteBytes(bytes);

          currentSegment = null;
          // Standard 6 output is structured by jsonWriter, so no terminator follows its segments.
          if (this.GetStandard() != 6) {
            WriteSegmentTerminator();
          }
        }
      }
      catch (IOException e) {
        throw EdiUtil.WrapIOException(e);
      }
      finally {
        // Runs even when writing fails, so the next segment always starts at element 0 with no
        // component selected.
        currentSegment = null;
        elementIndex = 0;
        componentIndex = -1;
        subComponentIndex = -1;
      }
    }

    private void NotifyHeaderSegment()
    {
      // Reference comparison: only the header objects created by the Begin methods go to the field
      // writer's Flush.
      if (currentSegment == interchangeHeader || currentSegment == groupHeader || currentSegment == transactionHeader) {
        GetFieldWriter().Flush(currentSegment);
      }
    }

    /// <summary> start a new segment. </summary>
    private void BeginSegment(EdiSegment segment)
    {
      currentSegment = segment;
      subComponentIndex = -1;
      componentIndex = -1;
      elementIndex = 0;
      elementStarted = false;
      // Postfix increment: the first segment after ResetCounters gets position 0.
      segment.SetPosition(segmentPosition++);
    }

    private void WriteString(string text)
    {
      // Encoded with the configured encoding, the same one used for segments.
      byte[] bytes = StringUtil2.GetBytes(text, GetEncoding());
      WriteRaw(bytes, 0, bytes.Length);
    }

    /// <summary> write a buffer to the stream </summary>
    private void WriteRaw(byte[] write, int offset, int length)
    {
      try {
        if (write != null && length > 0) {
          // write the bytes to the output stream
          if (outputStream != null) {
            outputStream.Write(write, offset, length);
          }

          WriteBytes(write);

          WriteSegmentTerminator();
        }
      }
      catch (IOException e) {
        throw EdiUtil.WrapIOException(e);
      }
    }

    /// <summary>
    /// Suffix 1 writes CR, 2 writes LF, any other nonzero value writes CR LF, and 0 writes nothing.
    /// </summary>
    private void WriteSegmentTerminator()
    {
      byte[] segTerm;
      // write the segment terminator (if set)
      if (segmentSuffix == 1) {
        segTerm = StringUtil2.GetBytes("\r", GetEncoding());
      }
      else if (segmentSuffix == 2) {
        segTerm = StringUtil2.GetBytes("\n", GetEncoding());
      }
      else if (segmentSuffix != 0) {
        segTerm = StringUtil2.GetBytes("\r\n", GetEncoding());
      }
      else {
        return; //no terminator needed
      }

      if (outputStream != null) {
        outputStream.Write(segTerm);
      }

      WriteBytes(segTerm);
    }
    #endregion

    #region MessagingProvider functions

    /// <summary> logs messages </summary>
    public override void ReportError(int msgType, string desc)
    {
      // Without a listener the message is dropped.
      if (listener != null) {
        listener.ReportError(msgType, desc);
      }
    }

    /// <summary> logs messages </summary>
    public override void ForwardEvent(int msgType, string desc, int segCount,
                            string errType, string errCond, string errCode,
                            string errDesc, int segPos, int elePos, int cmpPos)
    {
      // The element and component positions are not passed to NotifyListener.
      this.NotifyListener(msgType, desc, segCount, errType, errCode, errDesc,
          segPos);
    }

    /// <summary> logs messages </summary>
    public virtual void NotifyListener(int msgType, string desc, int segCount,
                           string errType, string errCond, string errDesc,
                           int segPos)
    {
      if (listener != null) {
        listener.NotifyError(msgType, desc, segCount, errType, errCond, errDesc,
            segPos);
      }
    }

    /// <summary>
    /// Every byte array written to the output also passes through here, including terminators and
    /// raw text.
    /// </summary>
    public virtual void WriteBytes(byte[] data)
    {
      if (listener != null) {
        listener.OnDataWritten(data);
      }
    }
    #endregion
  }
}
