/*
 * Collects parsed values, turns the first record into HeaderMap and hands each later record with
 * that header to Source. Values is replaced after every record.
 */
namespace SapHana.Metadata {
	internal class RecordWriter : RecordSink {
  #region Private Fields
  private string namePrefix;
  protected internal ConnectionHandle3 Source;
  protected internal AttributeTable HeaderMap;
  protected internal ValueList Values;
  private bool addRowNumber;
  private bool genericNames;
  private int rowNumber;
  private NameTransformer nameTransformer;
  #endregion 
  protected internal bool ToLowerNames;
  public EvaluationException LastError;
  public virtual void AddValue(string value) {
   Values.Add(value);
  }
  public virtual void CommitRecord() {
   // BuildHeader returns true only when it has just built a header from non-generic names, and
   // that record is then used up as the header. With genericNames, the first record is passed on
   // as data as well.
   if (!BuildHeader()) {
    if (addRowNumber) {
     // The counter is pre-incremented, so the first data record gets "1" under the rows@next
     // header.
     Values.Add("" + ( ++rowNumber ));
    }
    try {
     ConnectionInfo info = Source.VZ();
     info.Zd(true);
     info.ZE(HeaderMap);
     info.ZV(Values);
     Source.hY();
    }
    catch (EvaluationException ex) {
     // An EvaluationException is stored in LastError instead of being thrown, and later records
     // still go through.
     LastError = ex;
    }
   }
   Values = new ValueList();
  }
  protected internal bool BuildHeader() {
   if (HeaderMap == null) {
    HeaderMap = new AttributeTable();
    int index = 0;
    foreach(object value in  Values) {
     string name = value.ToString();
     // Names go through lowercasing, nameTransformer.O, generic replacement and the prefix, in
     // that order. The prefix "t." with genericNames gives "t.Col0".
     if (ToLowerNames) {
      name = name.ToLower();
     }
     if (nameTransformer != null) {
      name = nameTransformer.O(name);
     }
     if (genericNames) {
      name = "Col" + index;
     }
     if (this.namePrefix != null) {
      name = this.namePrefix + name;
     }
     HeaderMap.F(name, index++);
    }
    if (addRowNumber) {
     HeaderMap.F("rows@next", index);
    }
    return !genericNames;
   }
   return false;
  }
	}
}
