/*
 * Rewrites SQL text by replacing each parameter token with a literal taken from the parameter
 * collection. Positional ? markers are matched by a running 1-based count, and named markers are
 * matched by name first, ignoring a leading @. Text between parameters flows through the
 * tokenizer's pending segment, and the remainder after the last parameter is appended at the end.
 */
using System;
using EvdeFen.Sql;
namespace SapHana.Metadata
{
internal   class   SqlParameterInliner
{
  public   virtual   string   ResolveParameters   (  string  sql,   EvdeFen.Sql.QueryParameterCollection   parameters  ) {
    SqlTokenizer2   tokenizer   =   new   SqlTokenizer2   (sql);
    TextBuilder   result   =   new   TextBuilder   (  );
    int   index   =   1;
    // A null or empty collection returns the input unchanged. Example: for a = ? AND b = ?, the
    // first ? resolves through index 1 and the second through index 2.
    if   (parameters   !=   null   &&   parameters  .   Size   (  )   >   0	)   {
    while   (  !   tokenizer  .   IsEnd   (  )  )   {
    try   {
      SqlToken   token   =   tokenizer  .   ReadToken   (  )  ;
      if   (  token  .   IsParameter   (  )  )   {
        string   name   =   token  .   Value  ;
        QueryParameter   parameter   =   FindParameter   (  index  ,   name  ,   parameters  )  ;
        // Only add to our numbered count if it's a question mark, not a string-
        // named parameter.
        if   (  StringUtil  .   SD   (  "?"  ,   name  )  )   {
          index  ++;
        }
        // We need to drop the parameter name from the query text before
        // adding in the serialized query parameter.
        int   nameLength   =   token  .   Value  .   Length  ;
        string   text   =   tokenizer  .   GetPendingText   (  )  ;
        result  .   acM   (  StringHelper2  .   L   (  text  ,   0	,   text  .   Length   -   nameLength  )  )  ;
        result  .   acM   (  FormatParameterValue   (  parameter  )  )  ;
        // A space is written when output exists and the character after the token in the original
        // SQL is whitespace. The segment start then moves so the next pending text begins after
        // the token.
        if   (  result  .   R   (  )   >   0	&&   tokenizer  .   GetPosition   (  )   <   sql  .   Length   &&   char  .   IsWhiteSpace   (  sql   [  tokenizer  .   GetPosition   (  )]  )  )   {
          result  .   acM   (  " "  )  ;
        }
        tokenizer  .   MarkSegmentStart   (  )  ;
      }
    }   catch   (  Exception   ex  )   {
      // Any failure while reading or resolving a token, including a parameter that is not found,
      // is rethrown as EvaluationException with the same message.
      throw   new   EvaluationException   (  "Resolver"  ,   ex  .   Message  ,   ex  )  ;
    }
    }
    result  .   acM   (  tokenizer  .   GetPendingText   (  )  )  ;
    return   result  .   ToString   (  )  ;
    }
    return   sql  ;
}

  /// <summary>
  /// A null string value becomes the keyword NULL. Values of the quoted types are wrapped in single
  /// quotes with inner quotes doubled, e.g. it's becomes 'it''s'. All other values are inserted as
  /// they are.
  /// </summary>
  protected   internal   virtual   string   FormatParameterValue   (  QueryParameter   parameter  ) {
    string   value   =   parameter  .   GetValueAsString   (  )  ;
    if   (  value   ==   null	)   {
      return   "NULL"  ;
    }
    else   {
      if   (  IsQuotedDataType   (  parameter  .   GetDataType   (  )  )  )   {
        // All single quotes in a string must be replaced with 2 single quotes.
        TextBuilder   builder   =   new   TextBuilder   (  value  .   Length   +   2	)  ;
        builder  .   acM   (  "'"  )  ;
        builder  .   acM   (  value  .   Replace   (  "'"  ,   "''"  )  )  ;
        builder  .   acM   (  "'"  )  ;
        return   builder  .   ToString   (  )  ;
      }
      else   {
        return   value  ;
      }
    }
}

  /// <summary>
  /// Only these five type codes get quotes; any other code is inlined unquoted.
  /// </summary>
  protected   internal   bool   IsQuotedDataType   (  int   dataType  )
  {
    return   dataType   ==   5	||   dataType   ==   6	||   dataType   ==   16	||   dataType   ==   17	||   dataType   ==   23;
  }

  public   static   EvdeFen.Sql.QueryParameter   FindParameter   (  int   index  ,   string   name  ,   EvdeFen.Sql.QueryParameterCollection   parameters  ) {
    if   (  name   !=   null	)   {
      foreach   (  EvdeFen.Sql.QueryParameter   parameter   in   parameters) {
        string   parameterName   =   parameter  .   GetName   (  )  ;
        // the name may be prepended with @
        bool   nameHasPrefix   =   name  .   StartsWith   (  "@"  )  ;
        bool   parameterHasPrefix   =   parameterName  .   StartsWith   (  "@"  )  ;
        if   (  StringUtil  .   X   (  name  ,   nameHasPrefix   ?   1	:   0	,   parameterName  ,   parameterHasPrefix   ?   1	:   0	)  )   {
          return   parameter  ;
        }
      }
    }
    foreach   (  EvdeFen.Sql.QueryParameter   parameter   in   parameters) {
      string   parameterName   =   parameter  .   GetName   (  )  ;
      bool   hasPrefix   =   parameterName  .   StartsWith   (  "@"  )  ;
      if   (  StringUtil  .   X   (  parameterName  ,   hasPrefix   ?   1	:   0	,   index  .   ToString   (  )  ,   0	)  )   {
        return   parameter  ;
      }
    }
    throw   new   EvaluationException   (  "Resolver"  ,   MessageFormatter  .   i   (  "Parameter {0} was not found in the parameter collection."  ,   new   object[]   {  index  }  )  )  ;
  }
}
}
