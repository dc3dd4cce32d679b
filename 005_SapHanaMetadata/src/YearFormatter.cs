/*
 * Provides a formatter that returns the year of a date-valued attribute. GetInfo describes it, and
 * Format takes an optional input format from the first argument, parses out the year part and
 * returns it as a string.
 */
namespace SapHana.Metadata
{
    using System.Data.CData.SAPHANA;
    using System;

    internal class YearFormatter: FormatterBase, IFormatter 
    {
        
        public string GetInfo() {
            return "<rsb:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([inputformat])]' desc='Returns the year component of the date represented by the attribute value.'><ns prefix='Date'           name=http://www.formatters.example/formatters/date /><input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/><output desc='The year.'/></rsb:info>";
        }

        public override string Format(string a, string[] b)
        {
            try
            {
                // With no argument, null is passed as the format, which leaves format detection to
                // ParseDatePart.
                string d = null;
                if ((b != null && b.Length != 0))
                {
                    d = b[0];
                }
                
                return (StringUtil.ToInvariantString(StringUtil.ParseDatePart(a, DateTimeValue.YearPart(), d).GetValue()));
            }
            catch (Exception e)
            {
                // Any failure, such as an unparsable date or a bad format, is rethrown as an
                // EvaluationException carrying the formatter name and the original message.
                throw new EvaluationException(StringUtil.GetFormatterName(this), StringUtil.GetMessage(e));
            }
        }
    }
    
}
