using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the EDI components (translator, reader, writer). It holds the EDI standard in use
	/// and its grammar (US sets the standard: 0 X12, 1 EDIFACT, 2 XML, 3 TRADACOMS-style, 4 fixed
	/// width, 5 HL7-style, 6 JSON), the loaded transaction schemas (UQ loads a JSON schema file, Ul
	/// one from a stream, Uc shares another component's set, vL finds one by transaction set id),
	/// the schema settings it hands on to a writer (v/L(int) schema format, J/G XsdRootElement,
	/// D/A XsdLoopIdentifier, L/q SchemaDictionaryFile, RR/B and Rb the XML layout: 0 desc
	/// attributes, 1 comments, 2 neither), the validation level (W, set with v(int)) and the error
	/// count, and it is the error reporter of its parser: l counts an error and hands it to
	/// ForwardEvent. The readable names (GetStandard, GetFieldWriter, ...) are the same members
	/// under the names the writer uses.
	/// </summary>
	internal abstract class EdiHandlerBase2 : ConnectionContext, ErrorReporter
	{
		private int standard;
		private FieldWriterBase grammar;
		private NodeEvent schemas = new NodeEvent();
		private int schemaFormat;
		private int validationLevel = 1;
		private int errorCount;
		private int xmlLayout;
		private string xsdRootElement = "";
		private string xsdLoopIdentifier = "";
		private string dictionaryFile = "";
		private string standardVersion = "";

		protected EdiHandlerBase2(object context) : base(context)
		{
			SetStandard(0);
		}

		private void SetStandard(int value)
		{
			FieldWriterBase created = CreateGrammar(value);
			standard = value;
			grammar = created;
		}

		/// <summary>A fresh grammar for an EDI standard.</summary>
		internal static FieldWriterBase CreateGrammar(int value)
		{
			switch (value)
			{
				case 0: return new SegmentSpec();
				case 1: return new EdifactSyntax();
				case 2: return new LoopSpec();
				case 3: return new OdetteSyntax();
				case 4: return new HipaaSyntax();
				case 5: return new TradacomsSyntax();
				case 6: return new ControlSpec();
				default: throw new ArchiveException(1105, "EDI standard " + value + " is not supported.");
			}
		}

		public virtual void US(int value)
		{
			SetStandard(value);
		}

		public int n()
		{
			return standard;
		}

		public int GetStandard()
		{
			return standard;
		}

		public FieldWriterBase Rn()
		{
			return grammar;
		}

		public FieldWriterBase GetFieldWriter()
		{
			return grammar;
		}

		public DelimiterSet RU()
		{
			return grammar.GetBuffer();
		}

		public DelimiterSet GetDelimiters()
		{
			return grammar.GetBuffer();
		}

		public void F(DelimiterSet delimiters)
		{
			if (delimiters != null)
			{
				grammar.SetBuffer(delimiters);
			}
		}

		/// <summary>Loads a JSON transaction schema file (its dictionary from SchemaDictionaryFile or beside it).</summary>
		public virtual void UQ(string path)
		{
			AddSchema(SchemaLoader.LoadSchema(path, null, dictionaryFile));
		}

		public virtual void Ul(ContentStream stream)
		{
			AddSchema(SchemaLoader.LoadSchema(null, stream, dictionaryFile));
		}

		private void AddSchema(EdiSchema schema)
		{
			ElementNode node = new ElementNode(schema);
			schemas.Add(node);
			standardVersion = node.O();
		}

		public virtual void Uc(NodeEvent value)
		{
			schemas = value ?? new NodeEvent();
		}

		public NodeEvent Rf()
		{
			return schemas;
		}

		public ElementNode vL(string id)
		{
			return schemas.Find(id);
		}

		public ElementNode FindTransactionSchema(string id)
		{
			return vL(id);
		}

		/// <summary>The version of the most recently loaded schema.</summary>
		public string R()
		{
			return standardVersion;
		}

		public int v()
		{
			return schemaFormat;
		}

		public void L(int value)
		{
			schemaFormat = value;
		}

		public int W()
		{
			return validationLevel;
		}

		public int GetValidationLevel()
		{
			return validationLevel;
		}

		public void v(int value)
		{
			validationLevel = value;
		}

		public string J()
		{
			return xsdRootElement;
		}

		public void G(string value)
		{
			xsdRootElement = value ?? "";
		}

		public string D()
		{
			return xsdLoopIdentifier;
		}

		public void A(string value)
		{
			xsdLoopIdentifier = value ?? "";
		}

		public string L()
		{
			return dictionaryFile;
		}

		public void q(string value)
		{
			dictionaryFile = value ?? "";
		}

		public int RR()
		{
			return xmlLayout;
		}

		public int Rb()
		{
			return xmlLayout;
		}

		public int GetFormatSettings()
		{
			return xmlLayout;
		}

		public void B(int value)
		{
			xmlLayout = value;
		}

		public void SetErrorCount(int value)
		{
			errorCount = value;
		}

		/// <summary>The length of a name; 0 for a missing or empty one.</summary>
		public int P(string name)
		{
			return name == null ? 0 : name.Length;
		}

		public int v(string a, string b)
		{
			return string.CompareOrdinal(a, b);
		}

		public int CompareText(string a, string b)
		{
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Reports the progress of a long read to the component's progress hook.</summary>
		public void pr(int code)
		{
			ReportProgress(code, "");
		}

		public char vv(ArgumentReader setting)
		{
			return ParseDelimiter(setting);
		}

		public char O(ArgumentReader setting, bool allowLineEnd)
		{
			return ParseSegmentDelimiter(setting, allowLineEnd);
		}

		/// <summary>
		/// A delimiter setting: empty for none, one character, or its code as a decimal number or
		/// as hex after "0x" or "#" (for example "0x1D").
		/// </summary>
		public char ParseDelimiter(ArgumentReader setting)
		{
			string text = setting.q();
			if (text.Length == 0)
			{
				return '\0';
			}
			if (text.Length == 1)
			{
				return text[0];
			}
			int code;
			if ((text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
				|| (text.StartsWith("#", StringComparison.Ordinal) && int.TryParse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
				|| int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
			{
				return (char)code;
			}
			throw new ArchiveException(1010, "Invalid delimiter: \"" + text + "\".");
		}

		/// <summary>Like ParseDelimiter; with allowLineEnd "\r", "\n", "CR" and "LF" name the line-end characters.</summary>
		public char ParseSegmentDelimiter(ArgumentReader setting, bool allowLineEnd)
		{
			string text = setting.q();
			if (allowLineEnd)
			{
				if (text == "\\r" || StringUtil2.SameText(text, "CR"))
				{
					return '\r';
				}
				if (text == "\\n" || StringUtil2.SameText(text, "LF"))
				{
					return '\n';
				}
			}
			return ParseDelimiter(setting);
		}

		public void l(int code, string message, int position, string segmentId, string ruleCode, string category, string detail, int elementIndex, int line, int column)
		{
			errorCount++;
			ForwardEvent(code, message, position, segmentId, ruleCode, category, detail, elementIndex, line, column);
		}

		/// <summary>Hands a validation error to the component's listener; the base has none.</summary>
		public virtual void ForwardEvent(int code, string message, int position, string segmentId, string ruleCode, string category, string detail, int elementIndex, int line, int column)
		{
		}

		/// <summary>Closes the component's output when asked to; the base writes no output.</summary>
		public virtual void CloseOutputIf(bool close)
		{
		}

		protected internal override string ApplyConfigurationSetting(ArgumentReader setting)
		{
			if (setting.L("SchemaFormat"))
			{
				if (setting.J())
				{
					return schemaFormat.ToString(CultureInfo.InvariantCulture);
				}
				schemaFormat = setting.H();
			}
			else if (setting.L("ErrorCount") && setting.J())
			{
				return errorCount.ToString(CultureInfo.InvariantCulture);
			}
			else if (setting.L("ValidationLevel"))
			{
				if (setting.J())
				{
					return validationLevel.ToString(CultureInfo.InvariantCulture);
				}
				validationLevel = setting.H();
			}
			else if (setting.L("XsdRootElement"))
			{
				if (setting.J())
				{
					return xsdRootElement;
				}
				G(setting.q());
			}
			else if (setting.L("XsdLoopIdentifier"))
			{
				if (setting.J())
				{
					return xsdLoopIdentifier;
				}
				A(setting.q());
			}
			else if (setting.L("SchemaDictionaryFile"))
			{
				if (setting.J())
				{
					return dictionaryFile;
				}
				q(setting.q());
			}
			else if (setting.L("UseXMLComments"))
			{
				if (setting.J())
				{
					return (xmlLayout == 1).ToString();
				}
				xmlLayout = setting.A() ? 1 : 0;
			}
			else if (setting.L("EDIStandardVersion") && setting.J())
			{
				return standardVersion;
			}
			else
			{
				return base.ApplyConfigurationSetting(setting);
			}
			return "";
		}
	}
}
