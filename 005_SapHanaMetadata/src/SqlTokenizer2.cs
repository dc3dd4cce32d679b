/*
 * Splits a SQL statement string into SqlToken values by moving a single character cursor,
 * `position`, through the text. ReadToken skips whitespace and any literal prefix in front of a
 * quote, then chooses a reader by the first character: parameter, identifier or keyword, quoted
 * string, number, comment, operator or punctuation. Comments are consumed and ReadToken runs
 * again, so they are not returned as tokens. PeekToken and PeekTokens read ahead and then restore
 * the cursor state. FormatValue, FormatToken and FormatIdentifier work the other way, turning
 * values and tokens back into SQL text. Every error goes through CreateParseError, which throws
 * with the whole statement included.
 */
namespace SapHana.Metadata {
  using System;
  using System.Globalization;
  using EvdeFen.Sql;

  internal class SqlTokenizer2 {
    private string text;
    /// <summary>
    /// Index of the next character to read; each reader advances it with NextChar and steps back
    /// one with Backtrack after reading a character that belongs to the next token.
    /// </summary>
    private int position; // position of current char
    protected internal SqlToken currentToken; //Last Token returned by ReadToken
    /// <summary>
    /// Set by ReadToken after whitespace is skipped, so it points at the token's first character,
    /// including any literal prefix.
    /// </summary>
    private int tokenStart; // Marks start of last scanned token
    protected internal bool lastTokenQuoted; //Token Quoting flag
    /// <summary>
    /// Start of the span that GetPendingText returns; only MarkSegmentStart moves it.
    /// </summary>
    private int segmentStart; // Marks start of non-whitespace text

    /// <summary>
    /// Prefixes stripped before a single-quoted literal, so N'abc' yields the Str token abc; a
    /// constructor replaces them only when it is given a non-empty list.
    /// </summary>
    private string[] literalPrefixes = new string[] { "_latin1", "_utf8", "N" };
    /// <summary>
    /// Only single-character prefixes can match, because ReadToken compares each entry against one
    /// character.
    /// </summary>
    private string[] parameterPrefixes = new string[] { "?", "@" };
    /// <summary>
    /// Inside quoted text, this character makes the next character literal and is itself dropped.
    /// </summary>
    private readonly char escapeChar;
    public SqlTokenizer2(string a) {
      text = a;
      position = 0;
      tokenStart = 0;
      segmentStart = 0;
      currentToken = SqlToken.None;
      escapeChar = '\\';
    }
    [System.Obsolete]
    public SqlTokenizer2(string a, char b) {
      text = a;
      position = 0;
      tokenStart = 0;
      segmentStart = 0;
      currentToken = SqlToken.None;
      escapeChar = b;
    }
    /// <summary>
    /// Reads the escape character and the two prefix lists from the extension; null or empty lists
    /// keep the defaults.
    /// </summary>
    public SqlTokenizer2(string a, TokenizerExtension b) {
      text = a;
      position = 0;
      tokenStart = 0;
      segmentStart = 0;
      currentToken = SqlToken.None;
      escapeChar = b.GetEscapeChar();
      string[] c = b.GetLiteralStrPrefix();
      if (c != null && c.Length != 0) {
        literalPrefixes = c;
      }
      string[] g = b.GetParameterPrefix();
      if (g != null && g.Length != 0) {
        parameterPrefixes = g;
      }
    }
    private static System.Globalization.CultureInfo J = System.Globalization.CultureInfo.InvariantCulture;
    public SqlToken GetCurrentToken() {
      return currentToken;
    }

    public string GetText() {
      return text;
    }

    /// <summary>
    /// Returns the text from the last MarkSegmentStart up to the cursor, with spaces, tabs, line
    /// breaks and semicolons trimmed from both ends; the cursor is pulled back by one when it lies
    /// beyond the text's length.
    /// </summary>
    public string GetPendingText() {
      int a = position;
      if (a > text.Length) {
        a--;
      }
      return StringHelper2.SubstringBetween(text, segmentStart, a).Trim(new char[] {
          ' ',
          '\t',
          '\r',
          '\n',
          ';'
      });
    }

    /// <summary>
    /// Skips whitespace first, so the segment starts at the next visible character.
    /// </summary>
    public void MarkSegmentStart() {
      SkipWhitespace();
      segmentStart = position;
    }

    public int GetPosition() {
      return position;
    }

    public int GetTokenStart() {
      return tokenStart;
    }

    /// <summary>
    /// An empty token at the end of input is returned without an error, so callers must check
    /// IsEmpty themselves.
    /// </summary>
    public SqlToken ReadIdentifier() {
      SqlToken a = ReadToken();
      if (a.IsEmpty() || a.Kind == TokenKind.Identifier) {
        return a;
      }
      throw CreateParseError(ErrorFormatter2.Format("Expected identifier but found {0} with value '{1}' instead at position {2}.", a.Kind, a.Value, GetPosition()));
    }


    /// <summary>
    /// Matches through SqlToken.IsKeyword and throws if the text ended or if a different token was
    /// read; the token is consumed either way.
    /// </summary>
    public void ExpectKeyword(string a) {
      SqlToken b = ReadToken();
      if (b.IsEmpty()) {
        throw CreateParseError(ErrorFormatter2.Format("Expected {0} but statement ended prematurely.", a));
      }
      if (!b.IsKeyword(a)) {
        throw CreateParseError(ErrorFormatter2.Format("Expected identifier but found {0} with value '{1}' instead at position {2}.", b.Kind, b.Value, GetPosition()));
      }
    }

    /// <summary>
    /// Compares the whole token with the given text through SqlToken.Equals.
    /// </summary>
    public void ExpectToken(string a) {
      SqlToken b = ReadToken();
      if (b.IsEmpty()) {
        throw CreateParseError(ErrorFormatter2.Format("Expected {0} but statement ended prematurely.", a));
      }
      if (!b.Equals(a)) {
        throw CreateParseError(ErrorFormatter2.Format("Expected token '{0}' but found {1} with value '{2}' instead at position {3}.", a, b.Kind, b.Value, GetPosition()));
      }
    }

    /// <summary>
    /// Order of the checks matters: '?' comes before the parameter prefixes, and identifier starts
    /// come before string starts. Because letters, '"' and '#' count as identifier starts, only a
    /// single quote reaches the string reader.
    /// </summary>
    public virtual SqlToken ReadToken() {
      char a;
      // Whitespace and NUL characters before a token are never part of it.
      SkipWhitespace();
      if (IsEnd()) {
        currentToken = SqlToken.None;
        lastTokenQuoted = false;
        return SqlToken.None;
      }
      tokenStart = position;
      a = CurrentChar();
      // Cleared before reading so a quoted reader can set lastTokenQuoted again for this token.
      currentToken = SqlToken.None;
      lastTokenQuoted = false;
      // Tries each prefix in turn from the saved position. If all of its characters match and a
      // quote follows, the loop stops with the cursor on the quote. Otherwise the cursor goes back
      // and the next prefix is tried.
      for (int i = 0; i < literalPrefixes.Length; i++) {
        string token = literalPrefixes[i];
        int num = position;
        int length = token.Length;
        int j = 0;
        int num2;
        do {
          if (IsEnd()) {
            break;
          }
          a = NextChar();
          if (a != token[j]) {
            break;
          }
          num2 = j + 1;
          j = num2;

        } while (num2 < length);
        // Example: in N'x' the prefix N matches, the cursor rests on the quote, and a becomes the
        // quote, so the string reader takes over.
        if (j == length && !IsEnd() && '\'' == CurrentChar()) {
          a = CurrentChar();
          break;
        }
        position = num;
      }
      // A bare '?' becomes the anonymous parameter token without reading a name.
      if (a == '?') {
        NextChar();
        currentToken = SqlToken.AnonParam;
        return currentToken;
      }
      // A named parameter keeps its prefix character and continues through letters, digits and any
      // of $@:#_. Example: @id, then a space, gives the Parameter token @id.
      if (StringUtil.ContainsString(parameterPrefixes, a.ToString() ?? "", true)) {
        TextBuilder stringBuilder = new TextBuilder();
        stringBuilder.Append(a);
        NextChar();
        while (!IsEnd()) {
          a = NextChar();
          if (IsParameterTerminator(a)) {
            Backtrack();
            break;
          }
          stringBuilder.Append(a);
        }
        currentToken = new SqlToken(stringBuilder.ToString(), TokenKind.Parameter);
        return currentToken;
      }
      if (IsIdentifierStart(a)) {
        currentToken = ReadIdentifierToken();
        return currentToken;
      }
      if (IsStringStart(a)) {
        currentToken = ReadStringToken();
        return currentToken;
      }
      // A minus sign starts a number only if a digit follows, or a dot and then a digit; otherwise
      // it falls through to the comment or operator checks.
      if (char.IsDigit(a) || a == '-' && char.IsDigit(PeekNextChar()) || IsDecimalStart(a)) {
        currentToken = ReadNumberToken();
        return currentToken;
      }
      if (a == '/' && PeekNextChar() == '*') {
        NextChar();
        NextChar();
        // The comment token is dropped: ReadToken is called again, so the caller gets the token
        // after the comment.
        currentToken = ReadBlockComment();
        currentToken = ReadToken();
        return currentToken;
      }
      // Both -- and // start a comment that runs to the end of the line.
      if (a == '-' && PeekNextChar() == '-' || a == '/' && PeekNextChar() == '/') {
        NextChar();
        NextChar();
        currentToken = ReadLineComment();
        currentToken = ReadToken();
        return currentToken;
      }
      if (IsOperatorChar(a)) {
        currentToken = ReadOperatorToken();
        return currentToken;
      }
      if (a == '(') {
        NextChar();
        currentToken = SqlToken.Open;
        return currentToken;
      }
      if (a == ')') {
        NextChar();
        currentToken = SqlToken.Close;
        return currentToken;
      }
      if (a == '.') {
        NextChar();
        currentToken = SqlToken.Dot;
        return currentToken;
      }
      // A semicolon gives the same empty token as the end of input, so callers see it as the end
      // of the statement.
      if (a == ';') {
        NextChar();
        currentToken = SqlToken.None;
        return currentToken;
      }
      if (a == '{') {
        NextChar();
        currentToken = SqlToken.ESCInitiator;
        return currentToken;
      }
      if (a == '}') {
        NextChar();
        currentToken = SqlToken.ESCTerminator;
        return currentToken;
      }
      // Characters that match no rule stop parsing with an error that gives the character and its
      // offset.
      throw CreateParseError(ErrorFormatter2.Format("Unknown token {0} encountered during parsing at position {1}", a, position));
    }

    /// <summary>
    /// True for .5 and for -.5; PeekAhead(2) looks at the character two places after the minus
    /// sign.
    /// </summary>
    private bool IsDecimalStart(char a) {
      return a == '.' && char.IsDigit(PeekNextChar()) || a == '-' && PeekNextChar() == '.' && char.IsDigit(PeekAhead(2));
    }

    /// <summary>
    /// Saves and restores position, tokenStart and currentToken. lastTokenQuoted is not among them,
    /// so after a peek it describes the token that was peeked.
    /// </summary>
    public SqlToken PeekToken() {
      int num = position;
      SqlToken sqlToken = currentToken;
      int num2 = tokenStart;
      SqlToken result = ReadToken();
      position = num;
      tokenStart = num2;
      currentToken = sqlToken;
      return result;
    }

    /// <summary>
    /// Reads `a` tokens in a row from the current point, then restores the same three fields as
    /// PeekToken; slots past the end of input hold the empty token.
    /// </summary>
    public SqlToken[] PeekTokens(int a) {
      int num = position;
      int num2 = tokenStart;
      SqlToken sqlToken = currentToken;
      SqlToken[] array = new SqlToken[a];
      int num3 = 0;
      while (a-- > 0) {
        array[num3++] = ReadToken();
      }
      position = num;
      tokenStart = num2;
      currentToken = sqlToken;
      return array;
    }

    /// <summary>
    /// DATETIME values are wrapped in single quotes as they are. STRING values also double every
    /// backslash and single quote, so O'Brien becomes 'O''Brien'. Other types are returned as their
    /// plain text. A null value gives null.
    /// </summary>
    public static string FormatValue(SqlValue a, RebuildOptions b) {
      if (a != null) {
        if (a.GetValueType() == SqlValueType.DATETIME) {
          return "'" + a.GetValueAsString(null) + "'";
        }
        if (a.GetValueType() == SqlValueType.STRING) {
          string text = a.GetValueAsString("");
          TextBuilder stringBuilder = new TextBuilder("'");
          for (int i = 0; i < text.Length; i++) {
            char c = text[i];
            if (c == '\\') {
              stringBuilder.Append('\\');
            } else if (c == '\'') {
              stringBuilder.Append('\'');
            }
            stringBuilder.Append(c);
          }
          stringBuilder.Append("'");
          return stringBuilder.ToString();
        }
        return a.GetValueAsString("");
      }
      return null;
    }

    /// <summary>
    /// Identifiers are quoted through the options, and keywords, operators, booleans, numbers and
    /// NULL are written as they are. Every other kind is written as a single-quoted string, escaped
    /// the same way as in FormatValue.
    /// </summary>
    public static string FormatToken(SqlToken a, RebuildOptions b) {
      switch (a.Kind) {
      case TokenKind.Identifier:
        return FormatIdentifier(a.Value, b);
      case TokenKind.Keyword:
      case TokenKind.Operator:
      case TokenKind.Bool:
      case TokenKind.Number:
      case TokenKind.Null:
        return a.Value;
      default: {
          string text = a.Value;
          TextBuilder stringBuilder = new TextBuilder("'");
          for (int i = 0; i < text.Length; i++) {
            char c = text[i];
            if (c == '\\') {
              stringBuilder.Append('\\');
            } else if (c == '\'') {
              stringBuilder.Append('\'');
            }
            stringBuilder.Append(c);
          }
          stringBuilder.Append("'");
          return stringBuilder.ToString();
        }
      }
    }

    /// <summary>
    /// The text is trimmed first; a bare * is left unquoted so that SELECT * stays valid.
    /// </summary>
    internal static string FormatIdentifier(string a, RebuildOptions b) {
      string text = a.Trim();
      if (!StringUtil.EqualsString("*", text)) {
        return b.QuoteIdentifier(text);
      }
      return text;
    }



    /// <summary>
    /// Reads one character at a time and steps back on the first visible one, leaving the cursor on
    /// it.
    /// </summary>
    private void SkipWhitespace() {
      char a;
      while (!IsEnd()) {
        a = NextChar();
        if (!char.IsWhiteSpace(a) && a != '\0') {
          Backtrack();
          return;
        }
      }
    }

    /// <summary>
    /// Bracket, double-quote and backtick identifiers record their delimiters and set
    /// lastTokenQuoted. A * is read as a one-character identifier. Bare words end at whitespace, a
    /// dot, a parameter terminator, or the :: cast operator once at least one character has been
    /// read.
    /// </summary>
    private SqlToken ReadIdentifierToken() {
      char a = CurrentChar();
      SqlToken result = null;
      if (a == '[') {
        result = new SqlToken(ReadBracketQuoted(), true, "[", "]", TokenKind.Identifier);
      } else if (a == '"') {
        result = new SqlToken(ReadDoubleQuoted(), true, "\"", "\"", TokenKind.Identifier);
      } else if (a == '`') {
        result = new SqlToken(ReadBacktickQuoted(), true, "`", "`", TokenKind.Identifier);
      } else if (a == '*') {
        result = new SqlToken(NextChar().ToString() ?? "", TokenKind.Identifier);
      } else {
        TextBuilder stringBuilder = new TextBuilder();
        while (!IsEnd()) {
          a = NextChar();
          if (char.IsWhiteSpace(a)) {
            Backtrack();
            break;
          }
          if (a == '.') {
            Backtrack();
            break;
          }
          if (IsParameterTerminator(a) || (a == ':' && CurrentChar() == ':' && stringBuilder.Length() > 0)) {
            Backtrack();
            break;
          }
          stringBuilder.Append(a);
        }
        if (stringBuilder.Length() <= 0) {
          result = SqlToken.None;
        }
        string text = stringBuilder.ToString();
        // Keyword lookup uses the upper-cased text, but the token keeps the original spelling.
        result = new SqlToken(text, GetTokenKind(text.ToUpperInvariant()));
      }
      return result;
    }

    /// <summary>
    /// A single quote starts a quoted Str token. Unquoted text runs to whitespace, which is
    /// consumed, or to a terminator, which is stepped back so the next token can read it.
    /// </summary>
    private SqlToken ReadStringToken() {
      char a = CurrentChar();
      if (a == '\'') {
        return new SqlToken(ReadBracketQuoted(), true, "'", "'", TokenKind.Str);
      }
      if (a == '"') {
        return new SqlToken(ReadBracketQuoted(), true, "\"", "\"", TokenKind.Str);
      }
      TextBuilder stringBuilder = new TextBuilder();
      while (!IsEnd()) {
        a = NextChar();
        if (char.IsWhiteSpace(a)) {
          break;
        }
        if (IsStringTerminator(a)) {
          Backtrack();
          break;
        }
        stringBuilder.Append(a);
      }
      if (stringBuilder.Length() <= 0) {
        return SqlToken.None;
      }
      return new SqlToken(stringBuilder.ToString(), TokenKind.Str);
    }

    /// <summary>
    /// `flag` stays true while only digits and dots have been read. `flag2` records an exponent
    /// letter seen in that state, and `flag3` then accepts a sign after it. Example: 1e-5 is read
    /// whole, while in 3-1 the minus ends the number at 3.
    /// </summary>
    public virtual SqlToken ReadNumberToken() {
      SqlToken result = SqlToken.None;
      TextBuilder stringBuilder = new TextBuilder();
      bool flag = true;
      bool flag2 = false;
      while (!IsEnd()) {
        char c = NextChar();
        if (stringBuilder.Length() > 0 & flag && (c == 'E' || c == 'e')) {
          flag2 = true;
        }
        if (!char.IsDigit(c) && c != '.' && stringBuilder.Length() > 0) {
          flag = false;
        }
        bool flag3 = flag2 && (c == '+' || c == '-');
        // Letters do not end a number, so 0x1F and 12abc are read whole; the kind is decided after
        // the loop.
        if (c == ',' || c == ')' || c == '=' || c == ';' || (stringBuilder.Length() > 0 && c != '.' && !char.IsLetterOrDigit(c) && !flag3)) {
          Backtrack();
          break;
        }
        // A whitespace character ends the number and is consumed, not stepped back.
        if (char.IsWhiteSpace(c)) {
          break;
        }
        stringBuilder.Append(c);
      }
      if (stringBuilder.Length() > 0) {
        string value = stringBuilder.ToString();
        double num = 0.0;
        try {
          // 0x followed by only hex digits is a Number; 0x with anything else becomes a Str.
          if (value.StartsWith("0x")) {
            if (IsHexString(StringHelper2.SubstringFrom(value, 2))) {
              result = new SqlToken(stringBuilder.ToString(), TokenKind.Number);
            } else {
              result = new SqlToken(stringBuilder.ToString(), TokenKind.Str);
            }
          } else {
            num = StringUtil.ParseDouble(value, 0.0, J);
            // Leading-dot values are rewritten with the invariant culture, so .5 becomes 0.5 and
            // -.25 becomes -0.25; other numbers keep their source text.
            if ((value.StartsWith("-.") || value.StartsWith(".")) && num != 0.0) {
              IFormatProvider numberFormat = J.NumberFormat;
              result = new SqlToken(num.ToString(null, numberFormat), TokenKind.Number);
            } else {
              result = new SqlToken(value, TokenKind.Number);
            }
          }
        } catch (Exception) {
          result = new SqlToken(stringBuilder.ToString(), TokenKind.Str);
        }
      }
      return result;
    }

    private SqlToken ReadBlockComment() {
      SqlToken result = SqlToken.None;
      TextBuilder stringBuilder = new TextBuilder();
      while (!IsEnd()) {
        char c = NextChar();
        if (c == '*' && CurrentChar() == '/') {
          NextChar();
          break;
        }
        stringBuilder.Append(c);
      }
      if (stringBuilder.Length() > 0) {
        result = new SqlToken(stringBuilder.ToString(), TokenKind.Comment);
      }
      return result;
    }

    /// <summary>
    /// Called after -- or // has been consumed. The line ends at \r\n, \n or \r, and the line break
    /// is consumed.
    /// </summary>
    private SqlToken ReadLineComment() {
      SqlToken result = SqlToken.None;
      TextBuilder stringBuilder = new TextBuilder();
      while (!IsEnd()) {
        char c = NextChar();
        if (c == '\r' && CurrentChar() == '\n') {
          NextChar();
          break;
        }
        if (c == '\n' || c == '\r') {
          break;
        }
        stringBuilder.Append(c);
      }
      if (stringBuilder.Length() > 0) {
        result = new SqlToken(stringBuilder.ToString(), TokenKind.Comment);
      }
      return result;
    }

    /// <summary>
    /// Tries the two-character operators ||, !=, &lt;&gt;, &lt;=, &gt;= and ==, and the
    /// three-character &lt;=&gt;. If no pair matches, the second character is stepped back and the
    /// first is returned on its own.
    /// </summary>
    private SqlToken ReadOperatorToken() {
      if (IsEnd()) {
        return SqlToken.None;
      }
      char c = NextChar();
      bool flag = c == '!' || c == '<' || c == '>' || c == '=' || c == '|';
      if (flag && !IsEnd()) {
        char c2 = NextChar();
        if (c == '|' && c2 == '|') {
          return new SqlToken(c.ToString() + c2, TokenKind.Operator);
        }
        if (c == '!' && c2 == '=') {
          return new SqlToken(c.ToString() + c2, TokenKind.Operator);
        }
        if (c == '<' && c2 == '>') {
          return new SqlToken(c.ToString() + c2, TokenKind.Operator);
        }
        if (c == '<' && c2 == '=') {
          // The position is saved so that <= followed by anything other than > can rewind to just
          // after the =.
          int num = GetPosition();
          char c3 = NextChar();
          if (c3 == '>') {
            return new SqlToken(c.ToString() + c2 + c3, TokenKind.Operator);
          }
          SetPosition(num);
          return new SqlToken(c.ToString() + c2, TokenKind.Operator);
        }
        if (c == '>' && c2 == '=') {
          return new SqlToken(c.ToString() + c2, TokenKind.Operator);
        }
        if (c == '=' && c2 == '=') {
          return new SqlToken(c.ToString() + c2, TokenKind.Operator);
        }
        Backtrack();
      }
      return new SqlToken(c.ToString() ?? "", TokenKind.Operator);
    }

    private string ReadDoubleQuoted() {
      NextChar();
      char endChar = '"';
      lastTokenQuoted = true;
      return ReadQuoted(endChar);
    }

    private string ReadBacktickQuoted() {
      NextChar();
      char endChar = '`';
      lastTokenQuoted = true;
      return ReadQuoted(endChar);
    }

    /// <summary>
    /// The closing character is the opening one when that is a single or double quote, and ]
    /// otherwise; the string readers reuse this for their quotes.
    /// </summary>
    private string ReadBracketQuoted() {
      char c = NextChar();
      char endChar = ']';
      if (c == '"' || c == '\'') {
        endChar = c;
      }
      lastTokenQuoted = true;
      return ReadQuoted(endChar);
    }

    /// <summary>
    /// `num` is the offset of the opening quote, used in the error. `flag` records that the closing
    /// quote was found, `flag2` marks a pending escaped character, and `flag3` tracks a doubled
    /// quote. Example: 'it''s' gives it's, because the first quote of the pair is kept and the
    /// second is skipped.
    /// </summary>
    private string ReadQuoted(char a) {
      TextBuilder stringBuilder = new TextBuilder();
      int num = position - 1;
      bool flag = false;
      bool flag2 = false;
      bool flag3 = false;
      while (!IsEnd()) {
        char c = NextChar();
        if (flag2) {
          stringBuilder.Append(c);
          flag2 = false;
          continue;
        }
        if (c == a) {
          // A quote counts as closing only when it is not followed by another quote and no pair is
          // open; a quote that is the last character of the text always closes.
          if (!IsEnd() && (CurrentChar() == a | flag3)) {
            if (!flag3) {
              stringBuilder.Append(c);
            }
            flag3 = !flag3;
            continue;
          }
          flag = true;
          break;
        }
        if (c == escapeChar) {
          flag2 = true;
        } else {
          stringBuilder.Append(c);
        }
      }
      // Text that ends before the closing quote is a parse error rather than a partial token.
      if (!flag) {
        throw CreateParseError(ErrorFormatter2.Format("Could not find expected closing quote character {0} matching the one found at position {1}", a, num));
      }
      return stringBuilder.ToString();
    }

    private char CurrentChar() {
      return text[position];
    }

    private bool IsStringTerminator(char a) {
      if (char.IsLetterOrDigit(a)) {
        return false;
      }
      if (IsStringStart(a)) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Letters, digits and $@:#_ continue a parameter or bare identifier; any other character ends
    /// it.
    /// </summary>
    private bool IsParameterTerminator(char a) {
      if (char.IsLetterOrDigit(a)) {
        return false;
      }
      return "$@:#_".IndexOf(a) < 0;
    }

    private bool IsIdentifierStart(char a) {
      if (char.IsLetter(a)) {
        return true;
      }
      if (a == '"') {
        return true;
      }
      return "#$@:_[*`".IndexOf(a) >= 0;
    }

    /// <summary>
    /// Letters, '#' and both quote kinds count, but ReadToken checks identifier starts first.
    /// </summary>
    private bool IsStringStart(char a) {
      if (char.IsLetter(a)) {
        return true;
      }
      if (a == '#') {
        return true;
      }
      if (a == '\'' || a == '"') {
        return true;
      }
      return false;
    }

    private bool IsOperatorChar(char a) {
      return "!<=>*,+-%/|&".IndexOf(a) >= 0;
    }

    public bool IsEnd() {
      return position >= text.Length;
    }

    /// <summary>
    /// Returns the character after the cursor without moving it.
    /// </summary>
    private char PeekNextChar() {
      NextChar();
      char result = CurrentChar();
      Backtrack();
      return result;
    }

    /// <summary>
    /// Returns the character `a` places past the cursor, then moves the cursor back by `a`.
    /// </summary>
    private char PeekAhead(int a) {
      char result = '\0';
      for (int i = 0; i < a; i++) {
        NextChar();
        result = CurrentChar();
      }
      position -= a;
      return result;
    }

    /// <summary>
    /// Reading past the end is reported as a malformed statement, not as an index error.
    /// </summary>
    public char NextChar() {
      if (IsEnd()) {
        throw CreateParseError(ErrorFormatter2.Format("End of input text was reached."));
      }
      return text[position++];
    }

    protected internal void Backtrack() {
      position--;
    }

    public void SetPosition(int a) {
      position = a;
    }

    /// <summary>
    /// Throws the exception itself, so a `throw CreateParseError(...)` at a call site never reaches
    /// its own throw.
    /// </summary>
    public Exception CreateParseError(string a) {
      throw ErrorFormatter2.CreateException("SqlException", "Malformed SQL Statement: {0}\r\nStatement:{1}", a, text);
    }

    /// <summary>
    /// Expects upper-case text and looks only at the listed words. TRUE and FALSE give Bool and
    /// NULL gives Null. A leading @ gives Parameter, and any other word, AND, OR and BY included,
    /// gives Identifier.
    /// </summary>
    private static TokenKind GetTokenKind(string a) {
      switch (a[0]) {
      case '@':
        return TokenKind.Parameter;
      case 'A':
        if (a.Equals("ASC")) {
          return TokenKind.Keyword;
        }
        break;
      case 'C':
        if (a.Equals("CROSS")) {
          return TokenKind.Keyword;
        }
        if (a.Equals("COLLATE")) {
          return TokenKind.Keyword;
        }
        if (a.Equals("CURRENT_DATE")) {
          return TokenKind.Keyword;
        }
        if (a.Equals("CURRENT_TIMESTAMP")) {
          return TokenKind.Keyword;
        }
        if (a.Equals("CURRENT_TIME")) {
          return TokenKind.Keyword;
        }
        break;
      case 'D':
        if (a.Equals("DISTINCT")) {
          return TokenKind.Keyword;
        }
        if (a.Equals("DESC")) {
          return TokenKind.Keyword;
        }
        break;
      case 'E':
        if ("EXCEPT".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("EXISTS".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'F':
        if ("FROM".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("FALSE".Equals(a)) {
          return TokenKind.Bool;
        }
        break;
      case 'G':
        if ("GROUP".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'H':
        if ("HAVING".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'I':
        if ("INNER".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("INTERSECT".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("IS".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("INTO".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("INTERVAL".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'J':
        if ("JOIN".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'L':
        if ("LIMIT".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("LIKE".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("LOCALTIME".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("LOCALTIMESTAMP".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'M':
        if ("MINUS".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'N':
        if ("NOT".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("NATURAL".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("NULL".Equals(a)) {
          return TokenKind.Null;
        }
        break;
      case 'O':
        if ("ON".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("OFFSET".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("ORDER".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'S':
        if ("SELECT".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("SET".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'P':
        if ("PIVOT".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'T':
        if ("TRUE".Equals(a)) {
          return TokenKind.Bool;
        }
        break;
      case 'U':
        if ("UNION".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("USING".Equals(a)) {
          return TokenKind.Keyword;
        }
        if ("UNPIVOT".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      case 'W':
        if ("WHERE".Equals(a)) {
          return TokenKind.Keyword;
        }
        break;
      }
      return TokenKind.Identifier;
    }

    /// <summary>
    /// An empty or null string is not hex, so 0x on its own is not a Number.
    /// </summary>
    private bool IsHexString(string a) {
      if (StringUtil.IsNullOrEmpty(a)) {
        return false;
      }
      char[] array = a.ToCharArray();
      char[] array2 = array;
      foreach (char c in array2) {
        if (!StringUtil.IsHexDigit(c)) {
          return false;
        }
      }
      return true;
    }
  }
}
