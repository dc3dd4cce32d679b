/*
 * Keeps two JSON processors. outputWriter builds formatted outgoing documents through the Write*
 * helpers, and inputBuffer holds a loaded response that the Get*, path and Read* helpers query.
 * LoadResponse replaces the input content. Callers then pick a location with SetContent,
 * PathExists or the Append* helpers and read values there. HandleProperty exposes the same reads
 * as X-prefixed string properties. The constructor and Reset both run Initialize, so each starts
 * with reset writers and a cleared number buffer.
 */
namespace SapHana.Metadata
{
  abstract class JsonDocumentBase : IFileSizeSource
  {
    public JsonDocumentBase(object parent, object context)
      : base(parent, context)
    {
      outputWriter = new JsonWriter2(parent, context);
      inputBuffer = new JsonWriter2(parent, context);
      Initialize();
    }

    private void Initialize()
    {
      BeginOutputObject();
      BeginInputObject();
      numberBuffer.Clear();
    }

    public ObjectList GetNodes()
    {
      return inputBuffer.C();
    }

    public int GetNodeCount()
    {
      return inputBuffer.GetChildCount();
    }

    public string GetElement()
    {
      return inputBuffer.GetElementName();
    }

    public string GetParent()
    {
      return inputBuffer.GetParentPath();
    }

    public string GetXPath()
    {
      return inputBuffer.GetXPath();
    }

    public void SetContent(string path)
    {
      inputBuffer.uT(path);
    }

    public string GetSubTree()
    {
      return inputBuffer.GetSubTree();
    }

    public string GetText()
    {
      return inputBuffer.A();
    }

    public override void Reset()
    {
      base.Reset();
      Initialize();
    }

    /// <summary>
    /// Only the X-prefixed names are handled here, and any other name goes to base.HandleProperty.
    /// A recognised name whose request is not a getter falls through to the final empty string, and
    /// XPath is the only one with a working setter.
    /// </summary>
    protected internal override string HandleProperty(ArgumentReader request)
    {
      if (request.IsName("XChildCount"))
      {
        if (request.IsGetter())
          return GetNodeCount().ToString();
      }
      else if (request.IsName("XChildName"))
      {
        if (request.IsGetter())
        {
          int idx = request.GetIndex();

          // The index must lie in 0..count-1 of the child list. For example, with 3 children an
          // index of 3 or -1 ends at the empty string returned at the bottom.
          if ((idx >= 0) &&
              (idx < GetNodeCount()))
            return ((JsonEntry)GetNodes()[idx]).GetName();
        }
      }
      else if (request.IsName("XChildXText"))
      {
        if (request.IsGetter())
        {
          int idx = request.GetIndex();

          if ((idx >= 0) &&
              (idx < GetNodeCount()))
            return ((JsonEntry)GetNodes()[idx]).GetText();
        }
      }
      else if (request.IsName("XElement"))
      {
        if (request.IsGetter())
          return GetElement();
      }
      else if (request.IsName("XParent"))
      {
        if (request.IsGetter())
          return GetParent();
      }
      else if (request.IsName("XPath"))
      {
        if (request.IsGetter())
          return GetXPath();

        SetContent(request.GetStringValue());
      }
      else if (request.IsName("XSubTree"))
      {
        if (request.IsGetter())
          return GetSubTree();
      }
      else if (request.IsName("XText"))
      {
        if (request.IsGetter())
          return GetText();
      }
      else
        return base.HandleProperty(request);

      return "";
    }

    protected internal override void LoadResponse(TextBuffer response)
    {
      // The input is reset before the empty check, so an empty response still discards whatever
      // the previous response left in inputBuffer.
      BeginInputObject();

      if (response.GetLength() == 0)
        return;

      inputBuffer.u(response.GetText());

      inputBuffer.SL();

      // This is the same call SetContent("/json") makes, done last so that it applies to the newly
      // loaded text.
      inputBuffer.uT("/json");
    }

    internal void BeginOutputObject()
    {
      outputWriter.Reset();
      outputWriter.SetFormatted(true);
      outputWriter.uv(3);
    }

    internal void WriteArrayField(string name, StringList values, int valueType)
    {
      // uH is called only when the name is non-null and P returns a positive value for it. SK, the
      // values and SO follow either way, so an empty list still reaches SK and SO.
      if (name != null &&
          P(name) > 0)
        outputWriter.uH(name);

      outputWriter.SK();

      for (int i = 0; i < values.GetCount(); i++)
        outputWriter.H(values.Get(i), valueType);

      outputWriter.SO();
    }

    internal void WriteArrayIfAny(string name, StringList values, int valueType)
    {
      // Unlike WriteArrayField, a null or rejected name or a null or empty list leaves
      // outputWriter untouched.
      if (name == null ||
          P(name) <= 0 ||
          values == null ||
          values.GetCount() == 0)
        return;

      WriteArrayField(name, values, valueType);
    }

    internal void WriteStringPair(string name, string value)
    {
      outputWriter.P(name, value, 2);
    }

    internal void WriteFieldIfPresent(string name, string value, int valueType)
    {
      // The field is skipped when the name or the value is null or gets zero or less from P, so
      // absent optional values never reach outputWriter.
      if (name == null ||
          P(name) <= 0 ||
          value == null ||
          P(value) <= 0)
        return;

      outputWriter.P(name, value, valueType);
    }

    internal void WriteBool(string name, bool value)
    {
      // Booleans go out as lowercase "true" or "false" with type 4, while WriteInt and WriteLong
      // below both pass the decimal text of the number with type 3.
      outputWriter.P(name, value ? "true" : "false", 4);
    }

    internal void WriteInt(string name, int value)
    {
      outputWriter.P(name, value.ToString(), 3);
    }

    internal void WriteLong(string name, long value)
    {
      outputWriter.P(name, value.ToString(), 3);
    }

    internal void BeginInputObject()
    {
      inputBuffer.Reset();
      inputBuffer.SetFormatted(true);
      inputBuffer.uv(3);
    }

    internal void WriteList(StringList values)
    {
      values.Clear();

      // The navigation flag is saved and handed back to uS in the finally block, so it is restored
      // even if a cast to JsonEntry throws.
      bool back_up = inputBuffer.GetNavigationFlag();
      try
      {
        ObjectList nodes = GetNodes();

        int count = GetNodeCount();
        for (int i = 0; i < count; i++)
          values.Add(((JsonEntry)nodes[i]).GetText());
      }
      finally
      {
        inputBuffer.uS(back_up);
      }
    }

    internal bool IsTrueLiteral()
    {
      // This is true when v returns 0 for "true" and the current text. IsNullLiteral applies the
      // same test to "null".
      return v("true", GetText()) == 0;
    }

    internal int ReadInt()
    {
      numberBuffer.SetText(GetText());
      return numberBuffer.ToInt();
    }

    internal long ReadLong()
    {
      numberBuffer.SetText(GetText());
      return numberBuffer.ToLong();
    }

    internal bool IsNullLiteral()
    {
      return v("null", GetText()) == 0;
    }

    internal void AppendPath(string path, string suffix)
    {
      SetContent(path + suffix);
    }

    internal void AppendIndex(string path, int index)
    {
      AppendIndexed(path, index, "");
    }

    internal void AppendIndexed(string path, int index, string suffix)
    {
      // For example, path "/json/items", index 2 and suffix "/id" give "/json/items/[2]/id".
      // AppendIndex passes an empty suffix, which gives "/json/items/[2]".
      SetContent(path + "/[" + index.ToString() + "]" + suffix);
    }

    internal bool HasPath(string path)
    {
      return inputBuffer.HasXPath(path);
    }

    internal bool TryReadPath(string path, TextBuffer result)
    {
      return TryReadPathStrict(path, false, result);
    }

    internal bool TryReadPathStrict(string path, bool strict, TextBuffer result)
    {
      // The current path is captured so that, after a successful read, uT puts the position back
      // where the caller had it.
      string savedPath = inputBuffer.GetXPath();

      if (PathExists(path) == false)
        return false;

      // In strict mode a null literal counts as not found, and result is left unchanged.
      if (strict == true)
        if (IsNullLiteral() == true)
          return false;

      result.SetText(inputBuffer.A());
      inputBuffer.uT(savedPath);

      return true;
    }

    internal bool PathExists(string path)
    {
      return inputBuffer.TrySetXPath(path);
    }

    internal bool HasCombinedPath(string path, string suffix)
    {
      // The two parts are joined with no separator, so the suffix must bring its own slash, as in
      // "/json" + "/data".
      return PathExists(path + suffix);
    }

    private TextBuffer numberBuffer = new TextBuffer();

    protected internal JsonWriter2 outputWriter;
    protected internal JsonWriter2 inputBuffer;
  }
}
