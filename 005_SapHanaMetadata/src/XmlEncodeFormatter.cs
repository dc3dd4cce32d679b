/*
 * Provides a formatter that XML-encodes an attribute value. GetInfo returns the descriptor markup
 * for the formatter, and Format does the conversion.
 */
namespace SapHana.Metadata
{
    using System.Data.CData.SAPHANA;
    using System;

    internal class XmlEncodeFormatter: FormatterBase, IFormatter 
    {
        
        public string GetInfo() {
            return "<rsb:info title='[rss:attr | xmlencode([encodesurroundingwhitespace])]' desc='Converts the attribute value to a XML encoded string.'><input name='encodesurroundingwhitespace' desc='The optional boolean value that specifies whether to escape surrounding whitespace. Default is true.' values='true, false' def='true' /><ns prefix=String         name=http://www.formatters.example/formatters/string /><output desc='The result of XML encoding.'/></rsb:info>";
        }

        public override string Format(string a, string[] b)
        {
            
            // Null or empty input returns an empty string before any encoding, so the encoder
            // never sees null.
            if ((StringUtil.IsNullOrEmpty(a) == true))
            {
                return "";
            }
            
            // The whitespace flag is true when no argument is passed; otherwise b[0] goes through
            // ParseBool, so an argument of "false" turns the escaping off.
            return StringUtil.XmlEncode(a, (b == null || b.Length == 0 || StringUtil.ParseBool(b[0], true) == true));
        }
    }
    
}
