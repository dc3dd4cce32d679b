/*
 * Translates EDI interchanges to and from two other representations, which its error messages call
 * JSON and XML, and answers string-keyed configuration reads and writes. Translate resets the
 * parser and writer and picks a grammar for each side from the component type and the input and
 * output formats. It then feeds characters one at a time from a stream, a file path or an
 * in-memory string to the parser. The On handlers each record the segment, update a bit mask of
 * open envelopes, raise an optional listener event and drive the writer, whose bytes come back
 * through OnDataWritten into an output stream or a text buffer. After parsing, CheckComplete fails
 * the run if a segment or envelope is left open, and GenerateXmlEdi separately builds a skeleton
 * XML document from the most recently loaded schema.
 */
using System;
namespace SapHana.Metadata {
  internal class EdiTranslator : EdiHandlerBase2, IEdiComponent, EdiHandlerBase {
    private bool overwrite;
    private int inputFormat;
    private int outputFormat;
    /// <summary>
    /// Null until a delimiter setting is written. The first write stores the default set for the
    /// current component type, and later writes change that same object until a component type
    /// change or ClearDelimiters drops it.
    /// </summary>
    private DelimiterSet customDelimiters;
    private bool includeFooters;
    private bool closeStreamAfterTranslate;
    private bool crossFieldValidation;
    private bool datatypeValidation;
    private bool expandQualifierValues;
    private int reservedIndex;
    private int componentType;
    private int segmentSuffix;
    /// <summary>
    /// Bit mask of open envelopes, as named by CheckComplete's messages: 1 is the interchange, 2
    /// the functional group and 4 the transaction set. For example, 3 means an interchange and a
    /// group are open with no transaction set.
    /// </summary>
    private int openEnvelopes;
    private string isaDelimiter;
    /// <summary>
    /// True once any delimiter setting has been written; US then pushes the delimiters into the
    /// parser grammar, and ConfigureWriter hands them to the writer.
    /// </summary>
    private bool delimitersOverridden;
    private bool useSchemaId;
    private bool preserveWhitespace;
    private bool allowShortIsa;
    private bool alwaysOutputFunctionalGroup;
    private bool outputDelimitersAttr;
    private bool includeMetaInXmlEdi;
    private bool includeNullAttr;
    /// <summary>
    /// True only while Translate is parsing, so CheckBusy rejects a nested Translate with error
    /// 1100.
    /// </summary>
    private bool busy;
    private EdiParser parser;
    private EdiWriter writer;
    /// <summary>
    /// Last segment passed to a handler; GetFieldValue reads from it, so field queries always refer
    /// to the segment most recently handled.
    /// </summary>
    private EdiSegment currentSegment;
    private ContentStream inputStream;
    private ContentStream outputStream;
    private IEdiListener listener;

    /// <summary>
    /// When true, SetFormatMode maps mode numbers instead of storing them, and Translate refuses
    /// equal input and output formats.
    /// </summary>
    protected internal bool strictMode;

    private string inputData = "";
    private string inputPath = "";
    /// <summary>
    /// Collects writer output as text when no output stream is open; it is cleared at the start of
    /// each Translate.
    /// </summary>
    private TextBuffer output = new TextBuffer();
    private string outputPath = "";
    private string renamingRulesData = "";
    private string encoding = "ASCII";
    private string outputEncoding = "";
    private string ixMetaXml = "";
    private string gsMetaXml = "";
    private string txMetaXml = "";
    private string xmlNamespace = "http://www.edi-translator.example";
    /// <summary>
    /// Names of the loops currently open, innermost last; OnPendingTag pushes, OnLoopExit pops, and
    /// BuildLoopPath joins them.
    /// </summary>
    private ObjectList loopPath = new ObjectList();
    /// <summary>
    /// Parallel to renameTo: RenameElement replaces entry i here with entry i there.
    /// </summary>
    private ObjectList renameFrom = new ObjectList();
    private ObjectList renameTo = new ObjectList();
    private ObjectList reservedItems = new ObjectList();
    private ObjectList reservedList = new ObjectList();
    private TextBuffer reservedBuffer = new TextBuffer();
    /// <summary>
    /// A listener object that does not implement IEdiListener is ignored, and every Raise and
    /// notify method then drops its event because it checks for null.
    /// </summary>
    public EdiTranslator(object listenerObject, object owner) : base(owner) {
      if (listenerObject != null && listenerObject is IEdiListener) {
        listener = (IEdiListener)listenerObject;
      }

      // The parser is built around this instance and, on the next line, also gets it as its error
      // sink.
      parser = new EdiParser(this);
      parser.SetErrorSink(this);
      this.writer = new EdiWriter(this, new object());
      currentSegment = null;
      closeStreamAfterTranslate = true;
      crossFieldValidation = false;
      datatypeValidation = false;
      includeFooters = true;
      encoding = "ASCII";
      this.xmlNamespace = "http://www.edi-translator.example";
      strictMode = true;
      outputDelimitersAttr = true;
      includeMetaInXmlEdi = true;
      includeNullAttr = true;
      expandQualifierValues = false;
      this.ClearDelimiters();
      // Reset calls into the parser and writer, so it must run after both are created above.
      this.Reset();
    }

    /// <summary>
    /// Restores the per-run options (formats, paths, streams, delimiter override flag, loop and
    /// rename lists) and resets the parser and writer. Encoding, the validation flags, strictMode,
    /// footers, the meta XML strings and the namespace are left as they are.
    /// </summary>
    private void Reset() {
      overwrite = false;
      // Defaults are input format 0, output format 1, component type 1 and segment suffix 3. The
      // component type is assigned directly here, without going through SetComponentType.
      this.inputFormat = 0;
      outputFormat = 1;
      this.inputData = "";
      inputPath = "";
      output.B();
      outputPath = "";
      inputStream = null;
      outputStream = null;
      reservedIndex = -1;
      componentType = 1;
      segmentSuffix = 3;
      this.openEnvelopes = 0;
      delimitersOverridden = false;
      useSchemaId = false;
      preserveWhitespace = false;
      allowShortIsa = false;
      isaDelimiter = "";
      alwaysOutputFunctionalGroup = false;
      busy = false;
      currentSegment = null;
      loopPath.Clear();
      renameFrom.Clear();
      renameTo.Clear();
      reservedList.Clear();
      parser.ResetParser();
      this.writer.ResetState();
      reservedItems.Clear();
      reservedBuffer.B();
    }

    public void SetInputPath(string path) {
      inputPath = path;
    }

    public string GetOutput() {
      return output.i();
    }

    public string GetEncoding() {
      return encoding;
    }

    public void SetEncoding(string value) {
      encoding = value;
    }

    public string GetOutputEncoding() {
      return this.outputEncoding;
    }

    public void SetOutputEncoding(string value) {
      this.outputEncoding = value;
    }

    public int GetComponentType() {
      return componentType;
    }

    /// <summary>
    /// Changing the type drops custom delimiters, because the defaults built in GetDelimiters
    /// depend on it; setting the same value keeps them.
    /// </summary>
    public void SetComponentType(int value) {
      if (componentType != value) {
        componentType = value;
        this.ClearDelimiters();
      }
    }

    /// <summary>
    /// In strict mode, modes 2 to 6 select component types 0 to 4 with input format 0. Mode 0
    /// selects input format 1, and every other value, including 1, selects input format 2. For
    /// example, mode 4 gives component type 2 and input format 0. Outside strict mode the mode is
    /// stored unchanged as the input format.
    /// </summary>
    public void SetFormatMode(int mode) {
      if (strictMode) {
        if (mode == 2) {
          this.SetComponentType(0);
          this.inputFormat = 0;
          return;
        } else if (mode == 3) {
          this.SetComponentType(1);
          this.inputFormat = 0;
          return;
        } else if (mode == 4) {
          this.SetComponentType(2);
          this.inputFormat = 0;
          return;
        } else if (mode == 5) {
          this.SetComponentType(3);
          this.inputFormat = 0;
          return;
        } else if (mode == 6) {
          this.SetComponentType(4);
          this.inputFormat = 0;
          return;
        } else if (mode == 0) {
          this.inputFormat = 1;
          return;
        } else {
          this.inputFormat = 2;
          return;
        }
      } else {
        this.inputFormat = mode;
      }
    }

    public void SetOverwrite(bool value) {
      overwrite = value;
    }

    public void SetUseSchemaId(bool value) {
      useSchemaId = value;
    }

    /// <summary>
    /// Maps a standard number to a component type (0→1, 1→0, 3→2, 4→3, 5→4). Any other number, such
    /// as 2, 6 or 7, keeps the current type, so choosing a non-EDI grammar neither changes it nor
    /// drops custom delimiters. After base.US runs, the grammar from Rn() is configured and handed
    /// to the parser.
    /// </summary>
    public override void US(int standard) {
      int type = componentType;
      switch (standard) {
        case 0: type = 1; break;
        case 1: type = 0; break;
        case 3: type = 2; break;
        case 4: type = 3; break;
        case 5: type = 4; break;
      }
      this.SetComponentType(type);
      base.US(standard);
      FieldWriterBase grammar = Rn();
      // A grammar of length 2 is cast to LoopSpec and receives the three meta XML strings, Rb()
      // and the whitespace flag.
      if (grammar.GetLength() == 2) {
        LoopSpec spec = (LoopSpec)(object)grammar;
        spec.v(ixMetaXml);
        spec.m(gsMetaXml);
        spec.e(txMetaXml);
        spec.u(Rb());
        spec.J(preserveWhitespace);
      }
      // Applied after the meta setup, so written delimiters reach the grammar the parser receives
      // on the next step.
      if (delimitersOverridden) {
        grammar.SetBuffer(GetDelimiters());
      }
      parser.SetGrammar(grammar);
    }

    public bool GetExpandQualifierValues() {
      return expandQualifierValues;
    }

    public void SetExpandQualifierValues(bool value) {
      expandQualifierValues = value;
    }

    public void Translate() {
      CheckBusy();
      // The two non-EDI formats cannot be translated into each other; this check applies even
      // outside strict mode.
      if (this.inputFormat == 1 && outputFormat == 2 || this.inputFormat == 2 && outputFormat == 1) {
        throw new ArchiveException(1105, "Translation between JSON and XML is not supported.");
      }

      // Equal input and output formats are rejected only in strict mode.
      if (strictMode && this.inputFormat == outputFormat) {
        throw new ArchiveException(1105, "InputFormat and OutputFormat must be different.");
      }

      // PrepareTranslation resets the parser and writer, so ConfigureWriter must come after it, or
      // the grammars and options it sets would be wiped.
      PrepareTranslation();
      ConfigureWriter();
      output.B();
      busy = true;
      // A stream opened here from outputPath is always closed at the end; a caller-supplied stream
      // is closed only when CloseStreamAfterTranslate is true.
      bool closeStream = closeStreamAfterTranslate;
      try {
        // outputPath is used only when no output stream was supplied.
        if (outputStream == null && !EdiUtil.i(outputPath)) {
          closeStream = true;
          outputStream = CreateOutputStream(outputPath);
        }

        // Input precedence is a supplied stream first, then inputPath, then inputData.
        if (inputStream != null) {
          ParseStream(inputStream);
        } else if (!EdiUtil.i(inputPath)) {
          ParseFile(inputPath);
        } else {
          ParseString(this.inputData);
        }

        // Reached only when parsing returned normally, so envelope checks never mask a parse
        // error.
        CheckComplete();
      } finally {
        busy = false;
        if (closeStream && outputStream != null) {
          try {
            outputStream.xo();
            // Cleared so a later run does not reuse the closed stream.
            outputStream = null;
          } catch (System.IO.IOException) {
          }
        }
      }
    }

    /// <summary>
    /// Clears the three meta XML strings and restores the default namespace before the full Reset.
    /// </summary>
    public virtual void ResetMetaData() {
      this.ixMetaXml = "";
      this.gsMetaXml = "";
      this.txMetaXml = "";
      this.xmlNamespace = "http://www.edi-translator.example";
      this.Reset();
    }

    /// <summary>
    /// Each of these three overrides updates this instance first and then repeats the change on the
    /// writer, passing base.v() where needed, so the writer side follows the parser side.
    /// </summary>
    public override void UQ(string value) {
      base.UQ(value);
      this.writer.L(base.v());
      this.writer.UQ(value);
    }

    public override void Uc(NodeEvent value) {
      base.Uc(value);
      this.writer.Uc(value);
    }

    public override void Ul(ContentStream stream) {
      base.Ul(stream);
      this.writer.L(base.v());
      this.writer.Uc(Rf());
    }

    /// <summary>
    /// A recognised name is read when setting.J() is true, returning the current value as a string,
    /// or written otherwise, after which an empty string is returned. Unmatched names go to the
    /// base class.
    /// </summary>
    protected internal override string ApplyConfigurationSetting(ArgumentReader setting) {
      // Encoding sits in a separate if. A written Encoding therefore also runs the chain below
      // and, with no other name matching, ends in the final else and reaches the base class as
      // well; a read returns before that.
      if (setting.L("Encoding")) {
        if (setting.J()) {
          return GetEncoding();
        } else {
          SetEncoding(setting.q());
        }
      }

      if (setting.L("OutputEncoding")) {
        if (setting.J()) {
          return GetOutputEncoding();
        } else {
          this.SetOutputEncoding(setting.q());
        }
      } else if (setting.L("CrossFieldValidationEnabled")) {
        if (setting.J()) {
          return crossFieldValidation.ToString() ?? "";
        } else {
          crossFieldValidation = setting.A();
        }
      } else if (setting.L("FieldDatatypeValidationEnabled")) {
        if (setting.J()) {
          return datatypeValidation.ToString() ?? "";
        } else {
          datatypeValidation = setting.A();
        }
      } else if (setting.L("RenamingRulesData")) {
        if (setting.J()) {
          return this.renamingRulesData;
        } else {
          this.renamingRulesData = setting.q();
        }
      } else if (setting.L("CloseStreamAfterTranslate")) {
        if (setting.J()) {
          return closeStreamAfterTranslate.ToString() ?? "";
        } else {
          closeStreamAfterTranslate = setting.A();
        }
      } else if (setting.L("ComponentType")) {
        if (setting.J()) {
          return string.Concat(this.GetComponentType());
        } else {
          this.SetComponentType(setting.H());
        }
      } else if (setting.L("IXMetaXML")) {
        if (setting.J()) {
          return ixMetaXml;
        } else {
          ixMetaXml = setting.q();
        }
      } else if (setting.L("GSMetaXML")) {
        if (setting.J()) {
          return gsMetaXml;
        } else {
          gsMetaXml = setting.q();
        }
      } else if (setting.L("TXMetaXML")) {
        if (setting.J()) {
          return txMetaXml;
        } else {
          txMetaXml = setting.q();
        }
      } else if (setting.L("XsdLoopIdentifier") || setting.L("XsdRootElement") || setting.L("SchemaDictionaryFile") || setting.L("UseXMLComments")) {
        this.writer.ApplyConfigurationSetting(setting);
        return base.ApplyConfigurationSetting(setting);
      } else if (setting.L("IncludeFooters")) {
        if (setting.J()) {
          return includeFooters.ToString() ?? "";
        } else {
          includeFooters = setting.A();
        }
      } else if (setting.L("AllowShortISA")) {
        if (setting.J()) {
          return allowShortIsa.ToString() ?? "";
        } else {
          allowShortIsa = setting.A();
        }
      } else if (setting.L("ISADelimiter")) {
        if (setting.J()) {
          return isaDelimiter ?? "";
        } else {
          isaDelimiter = setting.q();
        }
      } else if (setting.L("AllowTrailingSeparator")) {
        // Kept on the parser rather than in a field here.
        if (setting.J()) {
          return parser.IsValidating().ToString() ?? "";
        } else {
          parser.SetValidating(setting.A());
        }
      } else if (setting.J() && setting.L("EDIStandardVersion")) {
        return R();
      } else if (setting.L("ElementDelimiter")) {
        if (setting.J()) {
          return GetDelimiters().W().ToString() ?? "";
        } else {
          // GetDelimiters returns the stored set once one exists, so successive delimiter writes
          // build up in a single set. The first write starts from the current component type's
          // defaults.
          customDelimiters = GetDelimiters();
          customDelimiters.D(this.vv(setting));
          delimitersOverridden = true;
        }
      } else if (setting.L("SegmentDelimiter")) {
        if (setting.J()) {
          return GetDelimiters().J().ToString() ?? "";
        } else {
          customDelimiters = GetDelimiters();
          // Segment and repetition characters are read with O(setting, true); element, component
          // and release characters are read with vv(setting).
          customDelimiters.F(O(setting, true));
          delimitersOverridden = true;
        }
      } else if (setting.L("ComponentDelimiter")) {
        if (setting.J()) {
          return GetDelimiters().B().ToString() ?? "";
        } else {
          customDelimiters = GetDelimiters();
          customDelimiters.i(this.vv(setting));
          delimitersOverridden = true;
        }
      } else if (setting.L("ReleaseChar")) {
        if (setting.J()) {
          return GetDelimiters().i().ToString() ?? "";
        } else {
          customDelimiters = GetDelimiters();
          customDelimiters.K(this.vv(setting));
          delimitersOverridden = true;
        }
      } else if (setting.L("RepetitionChar")) {
        if (setting.J()) {
          return GetDelimiters().q().ToString() ?? "";
        } else {
          customDelimiters = GetDelimiters();
          customDelimiters.P(O(setting, true));
          delimitersOverridden = true;
        }
      } else if (setting.L("ExpandQualifierValues")) {
        if (setting.J()) {
          return GetExpandQualifierValues().ToString() ?? "";
        } else {
          SetExpandQualifierValues(setting.A());
          // Stored both here and on the writer; GetSampleValue and GenerateXmlEdi read the local
          // field.
          this.writer.SetExpandQualifiers(GetExpandQualifierValues());
        }
      } else if (setting.L("IncludeUNA") || setting.L("IncludeEmptyElements")) {
        return this.writer.ApplyConfigurationSetting(setting);
      } else if (setting.L("Namespace")) {
        if (setting.J()) {
          return this.xmlNamespace;
        } else {
          this.xmlNamespace = setting.q();
        }
      } else if (setting.L("UseSchemaId")) {
        if (setting.J()) {
          return useSchemaId.ToString() ?? "";
        } else {
          useSchemaId = setting.A();
        }
      } else if (setting.L("PreserveWhitespace")) {
        if (setting.J()) {
          return preserveWhitespace.ToString() ?? "";
        } else {
          preserveWhitespace = setting.A();
        }
      } else if (setting.L("GenerateXMLEDI") && setting.J()) {
        return GenerateXmlEdi();
      } else if (setting.L("GenerateXMLEDIIncludeMeta")) {
        if (setting.J()) {
          return includeMetaInXmlEdi.ToString() ?? "";
        } else {
          includeMetaInXmlEdi = setting.A();
        }
      } else if (setting.L("GenerateXMLEDIIncludeNullAttr")) {
        if (setting.J()) {
          return includeNullAttr.ToString() ?? "";
        } else {
          includeNullAttr = setting.A();
        }
      } else if (setting.L("GetFieldValue") && setting.J()) {
        // setting.v() supplies the comma-separated index path described at GetFieldValue.
        return GetFieldValue(setting.v());
      } else if (setting.L("AlwaysOutputFunctionalGroup")) {
        if (setting.J()) {
          return alwaysOutputFunctionalGroup.ToString() ?? "";
        } else {
          alwaysOutputFunctionalGroup = setting.A();
        }
      } else if (setting.L("OutputDelimitersAttrInXML")) {
        if (setting.J()) {
          return outputDelimitersAttr.ToString() ?? "";
        } else {
          outputDelimitersAttr = setting.A();
        }
      } else if (setting.L("LastIXControlNumber")) {
        if (setting.J()) {
          return parser.GetTransactionType() ?? "";
        }
      } else if (setting.L("LastTransactionControlNumber")) {
        if (setting.J()) {
          return parser.GetGroupCode() ?? "";
        }
      } else {
        return base.ApplyConfigurationSetting(setting);
      }

      // Every write handled above ends here with an empty result.
      return "";
    }

    private void ClearDelimiters() {
      delimitersOverridden = false;
      customDelimiters = null;
    }

    /// <summary>
    /// Without an override, a fresh default set is built on each call for component types 0 to 4.
    /// For type 5 or any other value, no syntax fills it, and the set is returned as constructed.
    /// </summary>
    private DelimiterSet GetDelimiters() {
      if (customDelimiters == null) {
        DelimiterSet delimiters = new DelimiterSet();
        if (componentType == 0) {
          new EdifactSyntax().Uh(delimiters);
        } else if (componentType == 1) {
          new SegmentSpec().Uh(delimiters);
        } else if (componentType == 2) {
          new OdetteSyntax().Uh(delimiters);
        } else if (componentType == 3) {
          new HipaaSyntax().Uh(delimiters);
        } else if (componentType == 4) {
          new TradacomsSyntax().Uh(delimiters);
        }

        return delimiters;
      }

      return customDelimiters;
    }
    /// <summary>
    /// Parses the first element's value with EdiUtil.B to give the count passed to end events; a
    /// segment with no elements gives 0.
    /// </summary>
    private int GetCountValue(EdiSegment segment) {
      if (segment.GetElementCount() <= 0) {
        return 0;
      }

      return EdiUtil.B(segment.GetElement(0).G());
    }

    private void CheckBusy() {
      if (busy) {
        throw new ArchiveException(1100, "Component is busy.");
      }
    }

    /// <summary>
    /// StartInterchangeIfNeeded comes before the first character and FlushPending after the last;
    /// ParseStream and ParseFile use the same bracket.
    /// </summary>
    private void ParseString(string data) {
      parser.StartInterchangeIfNeeded();
      for (int index = 0; index < data.Length; index++) {
        parser.ProcessCharacter(data[index]);
      }

      parser.FlushPending();
    }

    /// <summary>
    /// Decodes with the Encoding setting in chunks of up to 10000 characters and calls pr(0) after
    /// each chunk. The reader is not closed here, so the stream is left to Translate's close rule.
    /// </summary>
    private void ParseStream(ContentStream stream) {
      System.IO.StreamReader reader = null;
      try {
        reader = new System.IO.StreamReader(stream, System.Text.Encoding.GetEncoding(encoding));
        char[] buffer = new char[10000];
        int count = 0;
        parser.StartInterchangeIfNeeded();
        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
          for (int index = 0; index < count; index++) {
            parser.ProcessCharacter(buffer[index]);
          }

          this.pr(0);
        }

        parser.FlushPending();
      } catch (System.IO.IOException ioe) {
        throw new ArchiveException(ioe, 303, ArchiveException.H(ioe));
      }
    }

    /// <summary>
    /// Opens the file through ReaderFactory with the Encoding setting and closes the reader on
    /// every path, ignoring an IOException from Close. Read failures become code 303 with a message
    /// prefix.
    /// </summary>
    private void ParseFile(string path) {
      System.IO.TextReader reader = null;
      try {
        reader = ReaderFactory.L(new FileContentStream(path), encoding);
        char[] buffer = new char[10000];
        int count = 0;
        parser.StartInterchangeIfNeeded();
        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
          for (int index = 0; index < count; index++) {
            parser.ProcessCharacter(buffer[index]);
          }
        }

        parser.FlushPending();
      } catch (System.IO.IOException ioe) {
        throw new ArchiveException(ioe, 303, "Could not parse EDI file: " + ArchiveException.H(ioe));
      } finally {
        if (reader != null) {
          try {
            reader.Close();
            reader = null;
          } catch (System.IO.IOException) {
          }
        }
      }
    }

    /// <summary>
    /// Leftover parser text is checked first, then the envelopes from innermost to outermost, so
    /// only the deepest open level is reported. For example, openEnvelopes 3 (interchange and
    /// group) gives the open functional group error.
    /// </summary>
    private void CheckComplete() {
      // Whitespace-only leftover text, such as a trailing line break, is not an error.
      if (parser.GetRawText().Trim().Length > 0) {
        throw new ArchiveException(1014, "Invalid input: Document contains incomplete segments.");
      }

      if ((this.openEnvelopes & 4) != 0) {
        throw new ArchiveException(1015, "Invalid input: Document contains an open transaction set.");
      }

      if ((this.openEnvelopes & 2) != 0) {
        throw new ArchiveException(1015, "Invalid input: Document contains an open functional group.");
      }

      if ((this.openEnvelopes & 1) != 0) {
        throw new ArchiveException(1015, "Invalid input: Document contains an open interchange.");
      }
    }

    /// <summary>
    /// For input format 0, the parser gets the EDI standard and the writer gets grammar 6 for
    /// output format 2, or grammar 2 with namespace and delimiter-attribute options for output
    /// format 1. For input format 1 the parser gets grammar 2, and for format 2 it gets grammar 6,
    /// while the writer gets the EDI standard. Each EDI standard used here maps back in US to the
    /// current component type, so custom delimiters survive.
    /// </summary>
    private void ConfigureWriter() {
      // An empty OutputEncoding falls back to the input Encoding.
      this.writer.SetEncoding(this.outputEncoding.Length > 0 ? GetOutputEncoding() : GetEncoding());
      this.writer.G(base.J());
            writer.A(D());
      if (componentType == 0) {
        if (this.inputFormat == 0) {
          US(1);
          if (outputFormat == 2) {
            this.writer.US(6);
            ((ControlSpec)(object)this.writer.Rn()).W(1);
          } else if (outputFormat == 1) {
            this.writer.US(2);
            LoopSpec spec = (LoopSpec)(object)this.writer.Rn();
            spec.Si(1);
            spec.i(this.xmlNamespace);
            spec.X(outputDelimitersAttr);
          }
        } else if (this.inputFormat == 1) {
          US(2);
          this.writer.US(1);
        } else if (this.inputFormat == 2) {
          US(6);
          ((ControlSpec)(object)Rn()).W(1);
          this.writer.US(1);
        }
      } else if (componentType == 1) {
        if (this.inputFormat == 0) {
          US(0);
          if (outputFormat == 2) {
            this.writer.US(6);
            ((ControlSpec)(object)this.writer.Rn()).W(0);
          } else if (outputFormat == 1) {
            this.writer.US(2);
            LoopSpec spec = (LoopSpec)(object)this.writer.Rn();
            spec.Si(0);
            spec.i(this.xmlNamespace);
            spec.X(outputDelimitersAttr);
          }
        } else if (this.inputFormat == 1) {
          US(2);
          this.writer.US(0);
        } else if (this.inputFormat == 2) {
          US(6);
          ((ControlSpec)(object)Rn()).W(0);
          this.writer.US(0);
        }
      } else if (componentType == 5) {
        if (this.inputFormat == 0) {
          US(7);
          if (outputFormat == 2) {
            this.writer.US(6);
            ((ControlSpec)(object)this.writer.Rn()).W(7);
          } else if (outputFormat == 1) {
            this.writer.US(2);
            LoopSpec spec = (LoopSpec)(object)this.writer.Rn();
            spec.Si(7);
            spec.i(this.xmlNamespace);
            spec.X(outputDelimitersAttr);
          }
        } else if (this.inputFormat == 1) {
          US(2);
          this.writer.US(7);
        } else if (this.inputFormat == 2) {
          US(6);
          ((ControlSpec)(object)Rn()).W(7);
          this.writer.US(7);
        }
      } else if (componentType == 2) {
        if (this.inputFormat == 0) {
          US(3);
          if (outputFormat == 2) {
            this.writer.US(6);
            ((ControlSpec)(object)this.writer.Rn()).W(3);
          } else if (outputFormat == 1) {
            this.writer.US(2);
            LoopSpec spec = (LoopSpec)(object)this.writer.Rn();
            spec.Si(3);
            spec.i(this.xmlNamespace);
            spec.X(outputDelimitersAttr);
          }
        } else if (this.inputFormat == 1) {
          US(2);
          this.writer.US(3);
        } else if (this.inputFormat == 2) {
          US(6);
          ((ControlSpec)(object)Rn()).W(3);
          this.writer.US(3);
        }
      } else if (componentType == 3) {
        if (this.inputFormat == 0) {
          US(4);
          if (outputFormat == 2) {
            this.writer.US(6);
            ((ControlSpec)(object)this.writer.Rn()).W(4);
          } else if (outputFormat == 1) {
            this.writer.US(2);
            LoopSpec spec = (LoopSpec)(object)this.writer.Rn();
            spec.Si(4);
            spec.i(this.xmlNamespace);
            spec.X(outputDelimitersAttr);
          }
        } else if (this.inputFormat == 1) {
          // Only component types 3 and 4 also pass their standard number to the parser's LoopSpec
          // when reading format 1.
          US(2);
          this.writer.US(4);
          ((LoopSpec)(object)Rn()).Si(4);
        } else if (this.inputFormat == 2) {
          US(6);
          ((ControlSpec)(object)Rn()).W(4);
          this.writer.US(4);
        }
      } else if (componentType == 4) {
        if (this.inputFormat == 0) {
          US(5);
          if (outputFormat == 2) {
            this.writer.US(6);
            ((ControlSpec)(object)this.writer.Rn()).W(5);
          } else if (outputFormat == 1) {
            this.writer.US(2);
            LoopSpec spec = (LoopSpec)(object)this.writer.Rn();
            spec.Si(5);
            spec.i(this.xmlNamespace);
            spec.X(outputDelimitersAttr);
          }
        } else if (this.inputFormat == 1) {
          US(2);
          this.writer.US(5);
          ((LoopSpec)(object)Rn()).Si(5);
        } else if (this.inputFormat == 2) {
          US(6);
          ((ControlSpec)(object)Rn()).W(5);
          this.writer.US(5);
        }
      }

      // Passed to the writer only after its grammar has been chosen above.
      if (delimitersOverridden) {
        this.writer.F(customDelimiters);
      }

      this.writer.SetSegmentSuffix(segmentSuffix);
      this.writer.ApplyStandardFlag(useSchemaId);
      this.writer.SetSuppressFileOutput(true);
      this.writer.v(0);
      // The two validation flags set through configuration reach the parser only here, at the
      // start of each run.
      parser.SetValidationLevel(base.W());
      parser.SetEarlyTerminatorAllowed(allowShortIsa);
      parser.SetTerminatorOverride(isaDelimiter);
      parser.SetVerboseReporting(crossFieldValidation);
      parser.SetSuppressingEmpty(datatypeValidation);
    }

    /// <summary>
    /// Clears the parser and writer state, the envelope mask and the loop path, so a run after a
    /// failed one starts with nothing open.
    /// </summary>
    private void PrepareTranslation() {
      parser.ResetParser();
      this.writer.ResetState();
      this.writer.q(L());
      this.writer.B(RR());
      busy = false;
      this.openEnvelopes = 0;
      loopPath.Clear();
    }

    /// <summary>
    /// Applies only to EDI input. The first matching renameFrom entry wins, and an unmatched name
    /// is returned unchanged.
    /// </summary>
    private string RenameElement(string name) {
      if (this.inputFormat == 0) {
        for (int count = renameFrom.Count, index = 0; index < count; index++) {
          if (name.Equals(renameFrom[index])) {
            return (string)renameTo[index];
          }
        }
      }

      return name;
    }

    /// <summary>
    /// Joins the open loop names and the given name with slashes. With loops A and B open, N1 gives
    /// A/B/N1; with none open, the name alone is returned.
    /// </summary>
    private string BuildLoopPath(string name) {
      int count = loopPath.Count;
      if (count == 0) {
        return name;
      }

      string path = "";
      for (int index = 0; index < count; index++) {
        path = path + (string)loopPath[index] + "/";
      }

      path += name;
      return path;
    }

    /// <summary>
    /// Rejects an empty name with 1000 and, unless overwrite is set, an existing file with 304. Any
    /// exception while creating the stream also becomes 304, naming the file.
    /// </summary>
    private ContentStream CreateOutputStream(string fileName) {
      if (EdiUtil.i(fileName)) {
        throw new ArchiveException(1000, "The file name cannot be empty.");
      }

      if (!overwrite && EdiUtil.Sq(fileName)) {
        throw new ArchiveException(304, "File exists and overwrite is set to false.");
      }

      ContentStream stream = null;
      try {
        stream = new PathContentStream(fileName);
      } catch (System.Exception) {
        throw new ArchiveException(304, "Failed to create output stream for the file '" + fileName + "'.");
      }

      return stream;
    }

    /// <summary>
    /// When the input had a service string and the writer includes one, the parser grammar's buffer
    /// is copied to the writer grammar unless delimiters were overridden. Header elements are
    /// written only when the writer grammar's SupportsClose is true.
    /// </summary>
    private void WriteInterchangeHeader(EdiSegment segment) {
      FieldWriterBase target = this.writer.Rn();
      if (this.parser.HasServiceString() && this.writer.IsIncludeUna()) {
        this.writer.SetIncludeUna(true);
        if (!delimitersOverridden) {
          FieldWriterBase source = Rn();
          target.SetBuffer(source.GetBuffer());
        }
      }

      this.writer.BeginInterchange("");
      if (target.SupportsClose()) {
        this.WriteElements(segment);
      }
    }

    /// <summary>
    /// The service-string flag is cleared, so it does not carry into the next interchange. The
    /// trailer is written only for EDI input with footers on and SupportsValue true, or when the
    /// child grammar (or the grammar itself, if it has none) reports IsSkipped for the segment.
    /// </summary>
    private void WriteInterchangeTrailer(EdiSegment segment) {
      if (parser.HasServiceString()) {
        parser.SetServiceString(false);
      }

      FieldWriterBase grammar = Rn();
      FieldWriterBase child = grammar.GetChild() != null ? grammar.GetChild() : grammar;
      if ((grammar.SupportsValue() && includeFooters && this.inputFormat == 0) || child.IsSkipped(segment)) {
        WriteSegment(segment, true);
      }

      this.writer.EndInterchange();
      this.writer.SetHeaderWritten(false);
    }

    private void WriteGroupHeader(EdiSegment segment) {
      this.writer.BeginFunctionalGroup();
      this.WriteElements(segment);
    }

    /// <summary>
    /// Same rule as the interchange trailer, without the SupportsValue test.
    /// </summary>
    private void WriteGroupTrailer(EdiSegment segment) {
      FieldWriterBase grammar = Rn();
      FieldWriterBase child = grammar.GetChild() != null ? grammar.GetChild() : grammar;
      if ((includeFooters && this.inputFormat == 0) || child.IsSkipped(segment)) {
        WriteSegment(segment, true);
      }

      this.writer.EndFunctionalGroup();
    }

    /// <summary>
    /// The caption is copied from the parser grammar to the writer grammar before BeginTransaction;
    /// elements are written only when SupportsName is true.
    /// </summary>
    private void WriteTransactionHeader(EdiSegment segment) {
      FieldWriterBase source = Rn();
      FieldWriterBase target = this.writer.Rn();
      string code = source.RenderOpen(segment);
      target.SetCaption(source.GetCaption());
      this.writer.BeginTransaction(code);
      if (target.SupportsName()) {
        this.WriteElements(segment);
      }
    }

    /// <summary>
    /// Transaction trailers have no IsSkipped path: only EDI input with footers on and SupportsBody
    /// true writes them.
    /// </summary>
    private void WriteTransactionTrailer(EdiSegment segment) {
      if (Rn().SupportsBody() && includeFooters && this.inputFormat == 0) {
        WriteSegment(segment, true);
      }

      this.writer.EndTransaction();
    }

    private void WriteLoopStart(string name) {
      this.writer.StartLoop(name);
    }

    private void WriteLoopEnd() {
      this.writer.EndLoop();
    }

    private void WriteDataSegment(EdiSegment segment) {
      WriteSegment(segment, false);
    }

    /// <summary>
    /// A segment with no definition but a stored error fails the whole translation by throwing that
    /// error.
    /// </summary>
    private void WriteSegment(EdiSegment segment, bool isTrailer) {
      if (segment.GetDefinition() == null && segment.GetError() != null) {
        throw segment.GetError();
      }

      string name = RenameElement(segment.GetDisplayName());
      // A zero from P for the renamed name drops the segment without any writer call.
      if (name != null && this.P(name) == 0) {
        return;
      }

      // For EDI input, the path uses the original display name, and the writer may also get the
      // renamed and original names. For other input, the path uses the renamed name.
      if (this.inputFormat == 0) {
        string path = BuildLoopPath(segment.GetDisplayName());
        if (v(name, segment.GetDisplayName()) == 0) {
          this.writer.CreateSegment(path, null, null, isTrailer);
        } else {
          this.writer.CreateSegment(path, name, segment.GetDisplayName(), isTrailer);
        }
      } else {
        string renamedPath = BuildLoopPath(name);
        this.writer.CreateSegment(renamedPath, null, null, isTrailer);
      }

      // Elements must be written before EndSegment closes the segment.
      this.WriteElements(segment);
      this.writer.EndSegment();
    }

    private void WriteElements(EdiSegment segment) {
      // An exception while writing elements is passed on to the caller, so the translation fails
      // instead of closing the segment with elements missing.
      try {
        for (int count = segment.GetElementCount(), index = 0; index < count; index++) {
          DataElement element = segment.GetElement(index);
          string name = RenameElement(element.W());
          // A null name still writes the element; a non-null name is written only when P gives a
          // nonzero result.
          if (name == null || this.P(name) != 0) {
            this.writer.WriteDataElement(element, name);
          }
        }
      } catch (System.Exception) {
        throw;
      }
    }

    /// <summary>
    /// Only the length of the result is used, in AppendField.
    /// </summary>
    private string GetNillableAttribute(FieldDefinition field) {
      if (field.J() && field.G() > 0) {
        return "nillable=\"true\"";
      }

      return "";
    }

    /// <summary>
    /// Builds a sample document from the last schema in Rf().e() and fails with 1005 when there is
    /// none. The grammar's enabled flag follows ExpandQualifierValues before the two header
    /// definitions are looked up.
    /// </summary>
    private string GenerateXmlEdi() {
      ObjectList schemas = Rf().e();
      if (schemas.Count == 0) {
        throw new ArchiveException(1005, "No schema.");
      }

      ElementNode schema = (ElementNode)schemas[schemas.Count - 1];
      FieldWriterBase grammar = Rn();
      grammar.SetEnabled(expandQualifierValues);
      SegmentDefinition interchangeHeader = grammar.LookupField(grammar.FirstName());
      SegmentDefinition groupHeader = grammar.LookupField(grammar.SecondName());
      System.Text.StringBuilder xml = new System.Text.StringBuilder();
      string indent = "  ";
      string newLine = "\r\n";
      xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
      xml.Append(newLine);
      xml.Append("<Interchange Delimiters=\"Delimiters1\" xmlns=\"" + this.xmlNamespace + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
      xml.Append(newLine);
      // Interchange meta is written only when meta is included and the grammar's SupportsClose is
      // true.
      if (includeMetaInXmlEdi && grammar.SupportsClose()) {
        xml.Append(indent);
        xml.Append("<Meta>");
        xml.Append(newLine);
        AppendSegment(xml, indent + indent, indent, newLine, interchangeHeader, true);
        xml.Append(indent);
        xml.Append("</Meta>");
        xml.Append(newLine);
      }

      // The FunctionalGroup wrapper appears only with AlwaysOutputFunctionalGroup; its Meta
      // ignores SupportsClose.
      if (alwaysOutputFunctionalGroup) {
        xml.Append(indent);
        xml.Append("<FunctionalGroup>");
        xml.Append(newLine);
        if (includeMetaInXmlEdi) {
          xml.Append(indent + indent);
          xml.Append("<Meta>");
          xml.Append(newLine);
          AppendSegment(xml, indent + indent + indent, indent, newLine, groupHeader, true);
          xml.Append(indent + indent);
          xml.Append("</Meta>");
          xml.Append(newLine);
        }
      }

      // TransactionSet is indented two levels whether or not the FunctionalGroup wrapper was
      // written.
      xml.Append(indent + indent);
      xml.Append("<TransactionSet>");
      xml.Append(newLine);
      AppendTransactionSet(xml, indent + indent + indent, indent, newLine, schema);
      xml.Append(indent + indent);
      xml.Append("</TransactionSet>");
      xml.Append(newLine);
      if (alwaysOutputFunctionalGroup) {
        xml.Append(indent);
        xml.Append("</FunctionalGroup>");
        xml.Append(newLine);
      }

      xml.Append("</Interchange>");
      return xml.ToString();
    }

    /// <summary>
    /// The path holds up to four comma-separated indexes: the element, a value passed to H, the
    /// component and the sub-value, each descending one level. For example, "1" returns element 1's
    /// value and "1,0,2" returns component 2's B(). Out-of-range indexes, more than four parts or
    /// no current segment give null.
    /// </summary>
    private string GetFieldValue(string path) {
      EdiSegment segment = currentSegment;
      if (segment == null || segment.GetElementCount() <= 0) {
        return null;
      }

      string[] parts = StringUtil2.A(path, ",", true);
      if (parts.Length == 0 || parts.Length > 4) {
        return null;
      }

      int index = StringUtil2.RE(parts[0]);
      if (index < 0 || index >= segment.GetElementCount()) {
        return null;
      }

      DataElement element = segment.GetElement(index);
      if (parts.Length == 1) {
        return element.G();
      }

      index = StringUtil2.RE(parts[1]);
      // Index 0 passes even when J() is 0; higher values must be below J().
      if (index < 0 || index > 0 && index >= element.J()) {
        return null;
      }

      // H is applied to the element first, so the later G() and v(index) calls read after it.
      element.H(index);
      if (parts.Length == 2) {
        return element.G();
      }

      index = StringUtil2.RE(parts[2]);
      if (index < 0 || index >= element.z()) {
        return null;
      }

      ComponentData component = element.v(index);
      if (parts.Length == 3) {
        return component.B();
      }

      index = StringUtil2.RE(parts[3]);
      if (index < 0 || index >= component.J()) {
        return null;
      }

      return component.y(index);
    }

    /// <summary>
    /// The schema's first child is written as the transaction set's Meta header. Children from
    /// index 1 on are written as loops (kind 2) or segments (kind 1), and other kinds are skipped.
    /// </summary>
    private void AppendTransactionSet(System.Text.StringBuilder xml, string prefix, string indent, string newLine, ElementNode schema) {
      xml.Append(prefix);
      xml.Append("<" + LoopSpec.Sv(schema) + " " + TypeAttribute("TransactionSet") + ">");
      xml.Append(newLine);
      SegmentDefinition header = (SegmentDefinition)(object)schema.W(0);
      xml.Append(prefix + indent);
      xml.Append("<Meta>");
      xml.Append(newLine);
      AppendSegment(xml, prefix + indent + indent, indent, newLine, header, true);
      xml.Append(prefix + indent);
      xml.Append("</Meta>");
      xml.Append(newLine);
      for (int index = 1; index < schema.A(); index++) {
        NodeDefinition node = schema.W(index);
        // A kind 3 node with children is replaced by its first child before the kind check.
        if (node.J() == 3 && node.A() > 0) {
          node = node.W(0);
        }

        if (node.J() == 2) {
          this.AppendLoop(xml, prefix + indent, indent, newLine, (LoopDefinition2)(object)node);
        } else if (node.J() == 1) {
          AppendSegment(xml, prefix + indent, indent, newLine, (SegmentDefinition)(object)node, false);
        }
      }

      xml.Append(prefix);
      xml.Append("</" + LoopSpec.Sv(schema) + ">");
      xml.Append(newLine);
    }

    /// <summary>
    /// A loop for which t() is true is skipped with all its content; nested loops recurse one
    /// indent deeper.
    /// </summary>
    private void AppendLoop(System.Text.StringBuilder xml, string prefix, string indent, string newLine, LoopDefinition2 loop) {
      if (loop.t()) {
        return;
      }

      xml.Append(prefix);
      xml.Append("<" + loop.u() + " " + TypeAttribute("Loop") + ">");
      xml.Append(newLine);
      for (int index = 0; index < loop.A(); index++) {
        NodeDefinition node = loop.W(index);
        if (node.J() == 3 && node.A() > 0) {
          node = node.W(0);
        }

        if (node.J() == 2) {
          this.AppendLoop(xml, prefix + indent, indent, newLine, (LoopDefinition2)(object)node);
        } else if (node.J() == 1) {
          AppendSegment(xml, prefix + indent, indent, newLine, (SegmentDefinition)(object)node, false);
        }
      }

      xml.Append(prefix);
      xml.Append("</" + loop.u() + ">");
      xml.Append(newLine);
    }

    /// <summary>
    /// With footers off, a segment whose u() matches the grammar's fourth name is left out. Meta
    /// segments get no wrapper element, and their fields stay at the caller's indent.
    /// </summary>
    private void AppendSegment(System.Text.StringBuilder xml, string prefix, string indent, string newLine, SegmentDefinition definition, bool isMeta) {
      if (!includeFooters && Rn().MatchesFourthName(definition.u())) {
        return;
      }

      string childPrefix = isMeta ? prefix : prefix + indent;
      if (!isMeta) {
        xml.Append(prefix);
        xml.Append("<" + definition.rd() + " " + TypeAttribute("Segment") + ">");
        xml.Append(newLine);
      }

      for (int index = 0; index < definition.Ng(); index++) {
        ElementDefinition element = definition.L(index);
        if (!element.HasComponents()) {
          AppendField(xml, childPrefix, indent, newLine, (FieldDefinition)(object)element);
        } else if (element.HasComponents()) {
          AppendComposite(xml, childPrefix, indent, newLine, (ComponentDefinition)(object)element);
        }
      }

      if (!isMeta) {
        xml.Append(prefix);
        xml.Append("</" + definition.rd() + ">");
        xml.Append(newLine);
      }
    }

    private void AppendField(System.Text.StringBuilder xml, string prefix, string indent, string newLine, FieldDefinition field) {
      // Uses y() when UseSchemaId is on and P(y()) is positive, otherwise i(), then applies
      // renaming and EdiUtil.H; an empty result skips the field.
      string name = EdiUtil.H(RenameElement(useSchemaId && this.P(field.y()) > 0 ? field.y() : field.i()));
      if (name.Length <= 0) {
        return;
      }

      string sample = GetSampleValue(field);
      // xsi:nil appears only when the null-attribute setting is on, the field is nillable and the
      // sample is non-empty; an empty sample gives a self-closing element without it.
      bool nillable = includeNullAttr && this.GetNillableAttribute(field).Length > 0;
      if (sample.Length > 0) {
        xml.Append(prefix);
        // A desc attribute is added only when Rb() is 0.
        xml.Append("<" + name + (Rb() == 0 ? " desc=\"\"" : "") + (nillable ? " xsi:nil=\"false\"" : "") + ">");
        xml.Append(sample);
        xml.Append("</" + name + ">");
      } else {
        xml.Append(prefix);
        xml.Append("<" + name + (Rb() == 0 ? " desc=\"\"" : "") + "/>");
      }

      xml.Append(newLine);
    }

    /// <summary>
    /// Composites recurse into nested composites one indent deeper and use the same name choice and
    /// skip rule as fields.
    /// </summary>
    private void AppendComposite(System.Text.StringBuilder xml, string prefix, string indent, string newLine, ComponentDefinition composite) {
      string name = EdiUtil.H(RenameElement(useSchemaId && this.P(composite.y()) > 0 ? composite.y() : composite.GetName()));
      if (name.Length <= 0) {
        return;
      }

      xml.Append(prefix);
      xml.Append("<" + name + " " + TypeAttribute("Composite") + (Rb() == 0 ? " desc=\"\"" : "") + ">");
      xml.Append(newLine);
      for (int index = 0; index < composite.i(); index++) {
        ElementDefinition element = composite.u(index);
        if (element.HasComponents()) {
          AppendComposite(xml, prefix + indent, indent, newLine, (ComponentDefinition)(object)element);
        } else {
          AppendField(xml, prefix + indent, indent, newLine, (FieldDefinition)(object)element);
        }
      }

      xml.Append(prefix);
      xml.Append("</" + name + ">");
      xml.Append(newLine);
    }

    private string TypeAttribute(string type) {
      return "type=\"" + type + "\"";
    }

    /// <summary>
    /// Writes G() lowercase x characters, then uppercase X up to rS(). For example, G 2 and rS 5
    /// give xxXXX. A gap of 128 or more is abbreviated, so G 1 and rS 200 give x followed by
    /// sixteen X, dots and (199).
    /// </summary>
    private string GetSampleValue(FieldDefinition field) {
      System.Text.StringBuilder sample = new System.Text.StringBuilder();
      for (int index = 0; index < field.G(); index++) {
        sample.Append("x");
      }

      if (field.rS() - field.G() < 128) {
        for (int index = field.G(); index < field.rS(); index++) {
          sample.Append("X");
        }
      } else {
        sample.Append("XXXXXXXXXXXXXXXX....(").Append(field.rS() - field.G()).Append(")");
      }

      // With qualifier expansion on and v() true, the sample is wrapped as a Code element followed
      // by an empty Value element.
      if (expandQualifierValues && field.v()) {
        return "<Code>" + sample.ToString() + "</Code><Value/>";
      }

      return sample.ToString();
    }

    /// <summary>
    /// Sets the interchange bit. When one grammar has length 1 (EDIFACT) and the other has length 2
    /// or 6, a value is copied between the EDIFACT grammar and the other side's LoopSpec or
    /// ControlSpec before the header is rendered, reported and written.
    /// </summary>
    public void OnInterchangeHeader(EdiSegment segment) {
      currentSegment = segment;
      this.openEnvelopes = this.openEnvelopes | 1;
      FieldWriterBase target = this.writer.Rn();
      FieldWriterBase source = Rn();
      if (source.GetLength() == 1) {
        EdifactSyntax edifact = (EdifactSyntax)(object)source;
        if (target.GetLength() == 2) {
          ((LoopSpec)(object)target).H(edifact.i());
        } else if (target.GetLength() == 6) {
          ((ControlSpec)(object)target).C(edifact.i());
        }
      } else if (target.GetLength() == 1) {
        EdifactSyntax edifactTarget = (EdifactSyntax)(object)target;
        if (source.GetLength() == 2) {
          LoopSpec spec = (LoopSpec)(object)source;
          edifactTarget.L(spec.q());
        } else if (source.GetLength() == 6) {
          ControlSpec control = (ControlSpec)(object)source;
          edifactTarget.L(control.L());
        }
      }

      string header = source.RenderValue(segment);
      RaiseStartEvent(segment.GetSegmentId(), header, parser.GetRawText());
      this.WriteInterchangeHeader(segment);
    }

    public void OnInterchangeTrailer(EdiSegment segment) {
      FieldWriterBase grammar = Rn();
      // A group still open under AlwaysOutputFunctionalGroup is closed first, with an end event
      // named by FifthName, count 0 and a closing writer marker.
      if (alwaysOutputFunctionalGroup && (this.openEnvelopes & 2) != 0) {
        this.openEnvelopes &= ~2;
        RaiseEndEvent(grammar.FifthName(), "", 0, "");
        this.writer.WriteFunctionalGroupMarker(false);
      }

      currentSegment = segment;
      // The interchange bit is cleared before rendering, so a render failure does not leave it
      // set.
      this.openEnvelopes &= ~1;
      string trailer = "";
      try {
        trailer = grammar.RenderHeader(segment);
      } catch (ArchiveException) {
        // A missing control number is passed to l with code 10 at the position one past the last
        // element; trailer stays empty, and the event and write still happen.
        l(10, "IX End Control Number is missing.", segment.GetPosition(), segment.GetSegmentId(), "000", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
      }

      RaiseCompositeEvent(segment.GetSegmentId(), trailer, parser.GetRawText());
      this.WriteInterchangeTrailer(segment);
    }

    /// <summary>
    /// Opens a functional group (bit 2), renders its header with RenderName, reports it and writes
    /// it.
    /// </summary>
    public void OnControlSegment(EdiSegment segment) {
      currentSegment = segment;
      this.openEnvelopes = this.openEnvelopes | 2;
      string header = Rn().RenderName(segment);
      RaiseDataEvent(segment.GetSegmentId(), header, parser.GetRawText());
      this.WriteGroupHeader(segment);
    }
    /// <summary>
    /// Closes the functional group (bit 2); the event count comes from the segment's first element.
    /// </summary>
    public void OnDataSegment(EdiSegment segment) {
      currentSegment = segment;
      this.openEnvelopes &= ~2;
      FieldWriterBase grammar = Rn();
      string trailer = "";
      try {
        trailer = grammar.RenderHeader(segment);
      } catch (ArchiveException) {
        l(10, "GS End Control Number is missing.", segment.GetPosition(), segment.GetSegmentId(), "000", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
      }

      RaiseEndEvent(segment.GetSegmentId(), trailer, GetCountValue(segment), parser.GetRawText());
      WriteGroupTrailer(segment);
    }

    public void OnGroupHeader(EdiSegment segment) {
      FieldWriterBase grammar = Rn();
      // With AlwaysOutputFunctionalGroup on and no group open, a group is opened synthetically,
      // named by SecondName, before the transaction set.
      if (alwaysOutputFunctionalGroup && (this.openEnvelopes & 2) == 0) {
        this.openEnvelopes = this.openEnvelopes | 2;
        RaiseDataEvent(grammar.SecondName(), "", "");
        this.writer.WriteFunctionalGroupMarker(true);
      }

      currentSegment = segment;
      this.openEnvelopes = this.openEnvelopes | 4;
      // For UNH, the controlling agency is first cleared, then taken from component 3 of element 1
      // when that element has at least four components, so an earlier message's value never
      // carries over.
      if ("UNH".Equals(segment.GetSegmentId())) {
        this.writer.SetControllingAgency("");
        if (segment.GetElementCount() >= 2) {
          DataElement element = segment.GetElement(1);
          if (element.z() >= 4) {
            ComponentData component = element.v(3);
            this.writer.SetControllingAgency(component.B());
          }
        }
      }

      string body = grammar.RenderBody(segment);
      string code = grammar.RenderOpen(segment);
      RaiseElementEvent(segment.GetSegmentId(), body, code, parser.GetRawText());
      WriteTransactionHeader(segment);
    }

    /// <summary>
    /// Closes the transaction set (bit 4) and reports it with the count from the first element.
    /// </summary>
    public void OnGroupTrailer(EdiSegment segment) {
      currentSegment = segment;
      this.openEnvelopes &= ~4;
      FieldWriterBase grammar = Rn();
      string trailer = "";
      try {
        trailer = grammar.RenderHeader(segment);
      } catch (ArchiveException) {
        l(10, "TX End Control Number is missing.", segment.GetPosition(), segment.GetSegmentId(), "000", "8", "1", segment.GetElementCount() + 1, segment.GetStartOffset(segment.GetElementCount() + 1), segment.GetEndOffset(segment.GetElementCount() + 1));
      }

      this.RaiseBeginEvent(segment.GetSegmentId(), trailer, GetCountValue(segment), parser.GetRawText());
      WriteTransactionTrailer(segment);
    }

    /// <summary>
    /// The loop name is pushed after the writer starts the loop, so segments inside it get it in
    /// their BuildLoopPath prefix.
    /// </summary>
    public void OnPendingTag(string name) {
      RaiseLoopStart(name);
      this.WriteLoopStart(name);
      loopPath.Add(name);
    }

    /// <summary>
    /// Pairs with OnPendingTag and removes the innermost loop name.
    /// </summary>
    public void OnLoopExit() {
      RaiseLoopEnd();
      WriteLoopEnd();
      loopPath.RemoveAt(loopPath.Count - 1);
    }

    /// <summary>
    /// Records the segment, raises the trigger event with display name and raw value, then writes
    /// it as a non-trailer segment.
    /// </summary>
    public void AcceptSegment(EdiSegment segment) {
      currentSegment = segment;
      RaiseTriggerEvent(segment.GetSegmentId(), segment.GetDisplayName(), segment.GetRawValue(), parser.GetRawText());
      this.WriteDataSegment(segment);
    }

    public void HandleIgnoredString(string value) {
    }

    public void HandleIgnoredSegment(EdiSegment segment) {
    }

    /// <summary>
    /// An unknown schema id triggers OnSchemaLoaded with R() and a second lookup; if that still
    /// finds nothing, null is passed to the parser.
    /// </summary>
    public void StartSchemaMatch(FieldWriterBase grammar, string schemaId) {
      ElementNode schema = this.vL(schemaId);
      if (schema == null) {
        OnSchemaLoaded(schemaId, R());
        schema = this.vL(schemaId);
      }

      parser.SetSchema(schema);
    }

    /// <summary>
    /// Output goes to the stream when one is open, and any exception becomes code 1000; otherwise
    /// the bytes are decoded with the writer's encoding and appended to the text buffer.
    /// </summary>
    public void OnDataWritten(byte[] data) {
      if (outputStream != null) {
        try {
          outputStream.ww(data);
        } catch (System.Exception) {
          throw new ArchiveException(1000, "Failed to write output data to output stream.");
        }
      } else {
        output.H(StringUtil2.KY(data, this.writer.GetEncoding()));
      }
    }

    public override void ReportError(int code, string message) {
      if (listener != null) {
        listener.Tk(code, message);
      }
    }

    public virtual void OnSchemaLoaded(string schemaId, string version) {
      if (listener != null) {
        listener.To(schemaId, version);
      }
    }

    /// <summary>
    /// The start and end offsets are not passed to the listener.
    /// </summary>
    public override void ForwardEvent(int code, string message, int position, string segmentId, string elementPosition, string componentPosition, string text, int elementIndex, int startOffset, int endOffset) {
      if (listener != null) {
        listener.j(code, message, position, segmentId, elementPosition, componentPosition, text, elementIndex);
      }
    }

    /// <summary>
    /// Passes "000" to the listener right after the segment id, followed by this method's element
    /// and component positions.
    /// </summary>
    public virtual void NotifyError(int code, string message, int position, string segmentId, string elementPosition, string componentPosition, int elementIndex) {
      if (listener != null) {
        listener.j(code, message, position, segmentId, "000", elementPosition, componentPosition, elementIndex);
      }
    }

    /// <summary>
    /// Like every Raise method below, this does nothing without a listener.
    /// </summary>
    public virtual void RaiseStartEvent(string tag, string controlNumber, string fullSegment) {
      if (listener != null) {
        listener.cY(tag, controlNumber, fullSegment);
      }
    }

    public virtual void RaiseDataEvent(string tag, string controlNumber, string fullSegment) {
      if (listener != null) {
        listener.cj(tag, controlNumber, fullSegment);
      }
    }

    public virtual void RaiseElementEvent(string tag, string controlNumber, string code, string fullSegment) {
      if (listener != null) {
        listener.Ma(tag, controlNumber, code, fullSegment);
      }
    }

    public virtual void RaiseLoopStart(string name) {
      if (listener != null) {
        listener.Nb(name);
      }
    }

    public virtual void RaiseLoopEnd() {
      if (listener != null) {
        listener.Nx();
      }
    }

    public virtual void RaiseBeginEvent(string tag, string controlNumber, int count, string fullSegment) {
      if (listener != null) {
        listener.MY(tag, controlNumber, count, fullSegment);
      }
    }

    public virtual void RaiseEndEvent(string tag, string controlNumber, int count, string fullSegment) {
      if (listener != null) {
        listener.Mj(tag, controlNumber, count, fullSegment);
      }
    }

    public virtual void RaiseCompositeEvent(string tag, string controlNumber, string fullSegment) {
      if (listener != null) {
        listener.cM(tag, controlNumber, fullSegment);
      }
    }

    public virtual void RaiseTriggerEvent(string tag, string name, string value, string fullSegment) {
      if (listener != null) {
        listener.MM(tag, name, value, fullSegment);
      }
    }
  }
}
