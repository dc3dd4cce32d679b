/*
 * Base class for field writers. Derived classes supply rendering, lookup and the write steps,
 * while this class keeps the shared field names, delimiter set, caption, base URL and enabled
 * flag. The constructor, ResetState and ClearState each pass the same delimiter set to Initialize
 * and put the other state back to its starting values. WriteValueField, WriteNameField and
 * WriteRecordField tie a target segment to one FieldNames entry, put a number in element 0 and,
 * when WritesLength allows, rendered source text in element 1. The static WritePadded and
 * AppendRepeat pad values into a StringBuilder.
 */
using SapHana.Metadata;
using System;
using System.Text;

namespace SapHana.Metadata
{
	internal abstract class FieldWriterBase: BaseErrorInfo
	{
		/// <summary>
		/// Derived classes fill this; it is not assigned here. FirstName through SixthName read
		/// indexes 0 to 5, so they throw IndexOutOfRangeException when it is shorter and
		/// NullReferenceException while it is null.
		/// </summary>
		protected internal string[] FieldNames;
		private string baseUrl;
		private bool enabled;
		public abstract int GetLength();
		public abstract void Initialize(DelimiterSet delimiterSet);
		public abstract string RenderOpen(EdiSegment segment);
		public abstract string RenderValue(EdiSegment segment);
		public abstract string RenderName(EdiSegment segment);
		public abstract string RenderBody(EdiSegment segment);
		public abstract void ResetWriter(EdiSegment segment);
		public abstract EdiSegment CreateWriter(FieldSpan span, string text);
		public abstract SegmentDefinition LookupField(string name);
		public abstract string GetSuffix();
		public abstract void BeginWrite(EdiSegment segment);
		public abstract void EndWrite(EdiSegment segment);
		public abstract void WriteFields(ElementNode node, string text, EdiSegment segment);
		public abstract void Flush(EdiSegment segment);
		/// <summary>
		/// Field initializers run before the constructor body, so this set exists when the
		/// constructor passes it to Initialize. No code here assigns the field again, so it stays
		/// the same instance.
		/// </summary>
		private DelimiterSet delimiters = new DelimiterSet();
		private string caption = "";
		public FieldWriterBase()
		{
			Initialize(delimiters);
			baseUrl = "http://www.vendor.example";
			enabled = false;
		}

		public virtual void ResetState()
		{
			// Unlike the constructor, this sets the enabled flag through the virtual SetEnabled,
			// so overrides see the reset.
			Initialize(delimiters);
			caption = "";
			baseUrl = "http://www.vendor.example";
			this.SetEnabled(false);
		}

		public string[] GetFieldNames()
		{
			return this.FieldNames;
		}

		public virtual string GetCaption()
		{
			return caption;
		}

		protected internal virtual void SetCaption(string value)
		{
			caption = value;
		}

		public DelimiterSet GetBuffer()
		{
			return delimiters;
		}

		protected internal virtual void SetBuffer(DelimiterSet value)
		{
			// Passes value to the existing set's UM instead of replacing the field, so references
			// that GetBuffer returned earlier keep pointing at the same object.
			delimiters.UM(value);
		}

		public string GetBaseUrl()
		{
			return baseUrl;
		}

		public void SetBaseUrl(string value)
		{
			baseUrl = value;
		}

		public bool IsEnabled()
		{
			return enabled;
		}

		public virtual void SetEnabled(bool value)
		{
			enabled = value;
		}

		public bool MatchesFirstName(string name)
		{
			// Compares the name at index 0 with the argument through EdiUtil.i. The other Matches
			// methods do the same for indexes 1 to 5.
			return EdiUtil.i(FirstName(), name);
		}

		public bool MatchesSecondName(string name)
		{
			return EdiUtil.i(SecondName(), name);
		}

		public bool MatchesThirdName(string name)
		{
			return EdiUtil.i(this.ThirdName(), name);
		}

		public bool MatchesFourthName(string name)
		{
			return EdiUtil.i(FourthName(), name);
		}

		public bool MatchesFifthName(string name)
		{
			return EdiUtil.i(FifthName(), name);
		}

		public bool MatchesSixthName(string name)
		{
			return EdiUtil.i(SixthName(), name);
		}

		public string FirstName()
		{
			return this.FieldNames[0];
		}

		public string SecondName()
		{
			return this.FieldNames[1];
		}

		public string ThirdName()
		{
			return this.FieldNames[2];
		}

		public string FourthName()
		{
			return this.FieldNames[3];
		}

		public string FifthName()
		{
			return this.FieldNames[4];
		}

		public string SixthName()
		{
			return this.FieldNames[5];
		}

		public virtual void ClearState()
		{
			// Does the same reset as ResetState.
			Initialize(delimiters);
			caption = "";
			baseUrl = "http://www.vendor.example";
			this.SetEnabled(false);
		}

		public virtual string RenderHeader(EdiSegment segment)
		{
			return segment.GetElementValue(1);
		}

		/// <summary>
		/// These capability checks and the defaults below (nothing skipped, width -1, no child)
		/// hold unless a derived writer overrides them.
		/// </summary>
		public virtual bool SupportsOpen()
		{
			return true;
		}

		public virtual bool SupportsClose()
		{
			return true;
		}

		public virtual bool SupportsValue()
		{
			return true;
		}

		public virtual bool SupportsName()
		{
			return true;
		}

		public virtual bool SupportsBody()
		{
			return true;
		}

		public virtual bool IsSkipped(EdiSegment segment)
		{
			return false;
		}

		public virtual bool WritesLength()
		{
			return true;
		}

		public virtual int GetDefaultWidth()
		{
			return -1;
		}

		public virtual FieldWriterBase GetChild()
		{
			return null;
		}

		public virtual void WriteValueField(EdiSegment source, EdiSegment target, int number)
		{
			// RenderValue runs even when WritesLength is false. In that case its result is dropped
			// and element 1 is not set by this method.
			target.SetDefinition(this.LookupField(this.FieldNames[5]));
			string value = RenderValue(source);
			target.SetElementNumber(0, number);
			if (this.WritesLength())
			{
				target.SetElementValue(1, value);
			}
		}

		public virtual void WriteNameField(EdiSegment source, EdiSegment target, int number)
		{
			// Same steps as WriteValueField, but with FieldNames[4] and RenderName.
			target.SetDefinition(this.LookupField(this.FieldNames[4]));
			string value = RenderName(source);
			target.SetElementNumber(0, number);
			if (this.WritesLength())
			{
				target.SetElementValue(1, value);
			}
		}

		public virtual void WriteRecordField(ElementNode node, EdiSegment source, EdiSegment target, int number)
		{
			bool bound = false;
			string body;
			// A null node, or a null result from node.J, falls back to setting only the segment id
			// from FieldNames[3].
			if (node != null)
			{
				SegmentDefinition definition = node.J(this.FieldNames[3]);
				if (definition != null)
				{
					target.SetDefinition(definition);
					bound = true;
				}
			}
			if (!bound)
			{
				target.SetSegmentId(this.FieldNames[3]);
			}
			body = RenderBody(source);
			target.SetElementNumber(0, number);
			if (this.WritesLength())
			{
				target.SetElementValue(1, body);
			}
		}

		public static int ComputePadding(FieldDefinition field, string value)
		{
			// The result is negative when the value is longer than field.G(). AppendRepeat then
			// adds nothing, and the value is not cut. With G() of 5, "abc" gives 2.
			return field.G() - value.Length;
		}

		public static void WritePadded(FieldDefinition field, string value, DelimiterSet delimiterSet, StringBuilder output)
		{
			// Without a field, the value goes through delimiterSet.i and gets no padding.
			if (field == null)
			{
				delimiterSet.i(value, output);
				return;
			}
			string text = value;
			switch (field.u())
			{
				// Code 3 writes through delimiterSet.i and code 1 appends the text raw. Both add
				// trailing spaces counted from the original value's length.
				case 3:
				{
					delimiterSet.i(text, output);
					AppendRepeat(ComputePadding(field, value), ' ', output);
					break;
				}

				case 1:
				{
					output.Append(text);
					AppendRepeat(ComputePadding(field, value), ' ', output);
					break;
				}

				case 4:
				{
					if (text.StartsWith("-", StringComparison.Ordinal))
					{
						output.Append('-');
						text = StringUtil2.KQ(text, 1);
						// The padding is computed from the signed value, so the sign plus zeros
						// plus digits fill the width;
						// for "-42" in width 6, three zeros give "-00042".
						AppendRepeat(ComputePadding(field, value), '0', output);
						output.Append(text);
					}
					else
					{
						// Non-negative text is zero-filled on the left, so with G() of 5, "42"
						// becomes "00042".
						AppendRepeat(ComputePadding(field, value), '0', output);
						output.Append(text);
					}

					break;
				}

				default:
				{
					// Any other code appends the text without padding.
					output.Append(text);
					break;
				}
			}
		}

		public static void AppendRepeat(int count, char character, StringBuilder output)
		{
			// The post-decrement tests the old count, so 3 appends three characters and zero or a
			// negative count appends none.
			while (count-- > 0)
			{
				output.Append(character);
			}
		}
	}
}
