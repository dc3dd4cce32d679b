namespace SapHana.Metadata {
  using System;

  /// This class represents a fixed point decimal number.  It contains a scaled field leaving it to the
  /// user to specify the decimal point.  For example the number 1.3333 with four digits of precession is
  /// 13333 with a scale of -4.
  /// <p>
  /// Numbers of this type are immutable.  Once created, their value may not be changed.
  public class DecimalValue {
    public static int GeneralFormat = 0;

    public static int FixedFormat = 1;

    public static int ExponentFormat = 2;

    private int scale;

    private bool positive;

    private DigitString digits;

    private String digitText;

    /// Create a fixed point number from a string representation.
    public DecimalValue(String str, int scale, bool isPositive) : this(new DigitString(str), scale, isPositive) {
    }


    /// Create a fixed point number from a BigInteger.
    internal DecimalValue(DigitString bigInteger, int scale, bool isPositive) {
      this.digits = bigInteger;
      this.scale = scale;
      this.positive = isPositive;
    }

    private String GetDigits() {
      if(this.digitText == null) {
        this.digitText = this.digits.ToString();
      }
      return this.digitText;
    }

    /// Gets the arithmetic scale of this <code>DecimalValue</code> .
    public int GetScale() {
      return this.scale;
    }

    /// Gets the precision of this <code>DecimalValue</code> .
    public int GetPrecision() {
      // Example: digits "123" with scale -5 (0.00123) give 5; with scale 2 (12300) they give 5.
      int num = this.GetDigits().Length;
      if(this.scale < 0) {
        if(-this.scale > num) {
          return -this.scale;
        }
        return num;
      }
      return num + this.scale;
    }

    /// Returns whether this DecimalValue is positive.
    public bool IsPositive() {
      return this.positive;
    }

    // get the number as a decimal
    public decimal ToDecimal(int precision) {
      if(precision <= 0) {
        return decimal.Zero;
      }
      if(this.GetPrecision() > precision) {
        String str;
        String fraction;
        String text = this.GetDigits();
        int num = text.Length + this.GetScale();
        // The whole value lies after the decimal point; -num leading zeros come first, and they
        // use up precision as well.
        if(num <= 0) {
          str = "0";
          if(precision <= -num) {
            fraction = "0";
          }
          else if(precision >= text.Length + -num) {
            fraction = this.Zeros(-num) + text;
          }
          else {
            fraction = this.Zeros(-num) + StringUtil2.L(text, 0, precision - -num);
          }
        }
        else if(num >= text.Length) {
          fraction = "0";
          if(precision <= text.Length) {
            str = text.Length == precision ? text : StringUtil2.L(text, 0, precision);
          }
          else if(precision >= num) {
            str = num == text.Length ? text : text + this.Zeros(num - text.Length);
          }
          else {
            str = text + this.Zeros(precision - text.Length);
          }
        }
        else if(precision <= num) {
          str = StringUtil2.L(text, 0, num == precision ? num : precision);
          fraction = "0";
        }
        else if(precision >= text.Length) {
          str = StringUtil2.L(text, 0, num);
          fraction = StringUtil2.L(text, num, text.Length);
        }
        else {
          str = StringUtil2.L(text, 0, num);
          fraction = StringUtil2.L(text, num, precision);
        }
        return decimal.Parse((this.IsPositive() ? "" : "-") + str + "." + fraction, System.Globalization.CultureInfo.InvariantCulture);
      }
      // When precision is large enough, the general "digitsE±n" form is parsed, which
      // NumberStyles.Any accepts.
      return decimal.Parse(this.ToString(), System.Globalization.NumberStyles.Any);
    }

    /// <summary>
    /// Gets a string representation of this number.
    /// The string can be formatted to resemble a whole number, a number with a decimal point in the
    /// correct position, of a number in scientific notation.
    /// </summary>
    /// <param name="format">
    /// <see cref="GeneralFormat"/>, <see cref="FixedFormat"/>, or <see cref="ExponentFormat"/>
    /// </param>
    public String Format(int format) {
      String text;
      TextBuilder stringBuilder;
      if (format == DecimalValue.FixedFormat) {
        text = this.GetDigits();
        int num = this.GetScale();
        // Trailing zeros are moved into the scale so fixed output has no padded fraction; for
        // example "1200" with scale -2 becomes "12" with scale 0, giving "12".
        int num2 = this.CountTrailingZeros(text);
        if(num2 > 0) {
          text = StringUtil2.L(text, 0, text.Length - num2);
          num += num2;
        }
        stringBuilder = new TextBuilder();
        if (num == 0) {
          if (!this.positive) {
            stringBuilder.acM("-");
          }
          stringBuilder.acM(text);
        }
        else if(num > 0) {
          if (!this.positive) {
            stringBuilder.acM("-");
          }
          stringBuilder.acM(text);
          stringBuilder.acM(this.Zeros(num));
        }
        else {
          // num3 is the count of integer digits; when it is negative, that many zeros go after
          // "0.", so "5" with scale -3 becomes "0.005".
          int num3 = text.Length - -num;
          if(num3 == 0) {
            stringBuilder.Ub(0, "0.");
            stringBuilder.acM(text);
          }
          else if(num3 > 0) {
            stringBuilder.acM(text);
            stringBuilder.Ub(num3, ".");
          }
          else {
            stringBuilder.acM(text);
            stringBuilder.Ub(0, this.Zeros(-num3));
            stringBuilder.Ub(0, "0.");
          }
          if (!this.positive) {
            stringBuilder.Ub(0, "-");
          }
        }
        return stringBuilder.ToString();
      }
      if (format == DecimalValue.ExponentFormat) {
        text = this.GetDigits();
        int num6 = this.GetScale();
        int num7 = this.CountTrailingZeros(text);
        if(num7 > 0) {
          text = StringUtil2.L(text, 0, text.Length - num7);
          num6 += num7;
        }
        stringBuilder = new TextBuilder();
        stringBuilder.acM(text);
        stringBuilder.Ub(1, ".");
        if(text.Length == 1) {
          stringBuilder.acM("0");
        }
        if(num6 >= 0) {
          int num8 = text.Length - 1 + num6;
          if(num8 > 0) {
            stringBuilder.acM("E+");
            stringBuilder.acM(num8);
          }
        }
        else {
          // Example: digits "123" with scale -5 give exponent 2 - 5 = -3, which prints "1.23E-3".
          int num9 = text.Length - 1 - -num6;
          if(num9 > 0) {
            stringBuilder.acM("E+");
            stringBuilder.acM(num9);
          }
          else if(num9 < 0) {
            stringBuilder.acM("E-");
            stringBuilder.acM(-num9);
          }
        }
        if (!this.positive) {
          stringBuilder.Ub(0, "-");
        }
        return stringBuilder.ToString();
      }

      stringBuilder = new TextBuilder();
      if (!this.positive) {
        stringBuilder.acM("-");
      }
      stringBuilder.acM(this.GetDigits());
      if(this.scale != 0) {
        if(this.scale > 0) {
          stringBuilder.acM("E+");
          stringBuilder.acM(scale);
        }
        else {
          stringBuilder.acM("E-");
          stringBuilder.acM(-this.scale);
        }
      }
      return stringBuilder.ToString();
    }

    public override String ToString() {
      return this.Format(DecimalValue.GeneralFormat);
    }

    private String Zeros(int times) {
      TextBuilder stringBuilder = new TextBuilder();
      while(times-- > 0) {
        stringBuilder.acM('0');
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Count trailing zeroes in specified string. Used to strip trailing zeroes off BigInteger.ToString(), because it does not do this.
    /// </summary>
    private int CountTrailingZeros(String str) {
      int num = 0;
      // Stops at index 2, so the first two characters are never counted; "100" counts zero
      // trailing zeros.
      for (int i = str.Length - 1; i > 1; i--) {
        if(str[i] != '0') {
          break;
        }
        num++;
      }
      return num;
    }
  }
}
