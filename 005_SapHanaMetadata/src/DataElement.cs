using System.Collections.Generic;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// One data element of a segment: its name (W, set with G(name)), its schema definition (C),
	/// and one or more repeats, each a value (G, set with W(value)) and its components (i). H
	/// selects the repeat the other members work on; J counts the repeats of a repeated element (0
	/// for a plain one) and m the repeats up to the last one holding data. ha/hl are the line and
	/// column where the element starts in the source. The Get/Set/Is names are the same members
	/// under the names the writer uses; SetValue stores the name the writer was given.
	/// </summary>
	internal class DataElement
	{
		private sealed class Repeat
		{
			public string Value = "";
			public readonly ElementCollection Components = new ElementCollection();
		}

		private string name = "";
		private string id = "";
		private string raw;
		private ElementDefinition definition;
		private readonly List<Repeat> repeats = new List<Repeat> { new Repeat() };
		private int current;
		private int line;
		private int column;

		private Repeat Current
		{
			get { return repeats[current]; }
		}

		public string W()
		{
			return name;
		}

		public string GetName()
		{
			return name;
		}

		public void G(string value)
		{
			name = value ?? "";
		}

		public void SetValue(string value)
		{
			if (value != null)
			{
				name = value;
			}
		}

		public string X()
		{
			return definition != null ? definition.GetId() : id;
		}

		public string O()
		{
			return definition != null && !EdiUtil.i(definition.GetName()) ? definition.GetName() : name;
		}

		public string G()
		{
			return Current.Value;
		}

		public string GetValue()
		{
			return Current.Value;
		}

		public void W(string value)
		{
			Current.Value = value ?? "";
		}

		/// <summary>The source text of the element as read, or its value when it was not read.</summary>
		public string y()
		{
			return raw ?? Current.Value;
		}

		internal void SetSource(string text, int sourceLine, int sourceColumn)
		{
			raw = text;
			line = sourceLine;
			column = sourceColumn;
		}

		public int ha()
		{
			return line;
		}

		public int hl()
		{
			return column;
		}

		public int q()
		{
			return EdiUtil.B(Current.Value);
		}

		public ElementDefinition C()
		{
			return definition;
		}

		public ElementDefinition GetDefinition()
		{
			return definition;
		}

		public void K(ElementDefinition value)
		{
			e(value);
		}

		/// <summary>Binding a definition also gives the element the definition's name and id.</summary>
		public void e(ElementDefinition value)
		{
			definition = value;
			if (value != null)
			{
				if (!EdiUtil.i(value.GetName()))
				{
					name = value.GetName();
				}
				id = value.GetId();
			}
		}

		public bool e()
		{
			return definition != null ? definition.HasComponents() : Current.Components.GetCount() > 0;
		}

		public bool IsComposite()
		{
			return e();
		}

		public int J()
		{
			return repeats.Count > 1 ? repeats.Count : 0;
		}

		public int GetRepeatCount()
		{
			return J();
		}

		public int m()
		{
			int count = J();
			while (count > 0 && IsEmpty(repeats[count - 1]))
			{
				count--;
			}
			return count;
		}

		public void H(int index)
		{
			if (index >= 0 && index < repeats.Count)
			{
				current = index;
			}
		}

		public void SelectRepeat(int index)
		{
			H(index);
		}

		/// <summary>Adds an empty repeat after the last one and selects it.</summary>
		public void AddRepeat()
		{
			repeats.Add(new Repeat());
			current = repeats.Count - 1;
		}

		public bool hh()
		{
			return IsEmpty(Current);
		}

		public bool hV()
		{
			foreach (Repeat repeat in repeats)
			{
				if (!IsEmpty(repeat))
				{
					return false;
				}
			}
			return true;
		}

		private static bool IsEmpty(Repeat repeat)
		{
			return repeat.Value.Length == 0 && repeat.Components.e();
		}

		public ElementCollection i()
		{
			return Current.Components;
		}

		public ElementCollection GetComponents()
		{
			return Current.Components;
		}

		public int z()
		{
			return Current.Components.GetCount();
		}

		public ComponentData v(int index)
		{
			return Current.Components.GetItem(index);
		}

		public void J(ComponentData component)
		{
			Current.Components.G(component);
		}

		public void t(int index, string value)
		{
			Current.Components.At(index).i(value);
		}

		public void e(int index, int subIndex, string value)
		{
			Current.Components.At(index).At(subIndex).i(value);
		}

		/// <summary>Clears the value and components of the selected repeat.</summary>
		public void hW()
		{
			Current.Value = "";
			Current.Components.Items.Clear();
		}

		/// <summary>
		/// Writes the selected repeat: the components joined by the component delimiter (trailing
		/// empty ones left out unless includeEmpty is set), or the value, with delimiters escaped.
		/// </summary>
		public void G(DelimiterSet delimiters, bool includeEmpty, StringBuilder output)
		{
			ElementCollection components = Current.Components;
			if (components.GetCount() == 0)
			{
				delimiters.i(Current.Value, output);
				return;
			}
			int count = components.GetCount();
			if (!includeEmpty)
			{
				while (count > 1 && components.GetItem(count - 1).e())
				{
					count--;
				}
			}
			for (int index = 0; index < count; index++)
			{
				if (index > 0)
				{
					output.Append(delimiters.B());
				}
				components.GetItem(index).i(delimiters, includeEmpty, output);
			}
		}

		/// <summary>Checks every repeat against the element's own definition.</summary>
		public void F(EdiSegment segment, int position, ErrorReporter reporter)
		{
			if (definition != null)
			{
				Validate(definition, segment, position, reporter);
			}
		}

		/// <summary>
		/// Checks the element against the definition at its position; an element with no definition
		/// there is reported as not defined in the schema.
		/// </summary>
		public void C(ElementDefinition expected, int position, EdiSegment segment, ErrorReporter reporter)
		{
			if (expected == null)
			{
				reporter.l(14, "Element " + name + " is not defined in the schema, but is present.", segment.GetPosition(), segment.GetSegmentId(), "000", "8", "13", position, segment.GetStartOffset(position), segment.GetEndOffset(position));
				return;
			}
			Validate(expected, segment, position, reporter);
		}

		private void Validate(ElementDefinition expected, EdiSegment segment, int position, ErrorReporter reporter)
		{
			int selected = current;
			if (expected.GetRepeatCount() > 0 && repeats.Count > expected.GetRepeatCount())
			{
				reporter.l(14, "Element " + name + " has " + repeats.Count + " repeats, more than the " + expected.GetRepeatCount() + " allowed.", segment.GetPosition(), segment.GetSegmentId(), "000", "8", "12", position, segment.GetStartOffset(position), segment.GetEndOffset(position));
			}
			for (int index = 0; index < repeats.Count; index++)
			{
				current = index;
				ComponentDefinition composite = expected as ComponentDefinition;
				if (composite != null)
				{
					ElementCollection components = Current.Components;
					if (components.GetCount() == 0 && Current.Value.Length > 0)
					{
						components = new ElementCollection();
						components.At(0).i(Current.Value);
					}
					EdiSegment.ValidateComposite(segment, reporter, composite, position, components);
				}
				else if (expected is FieldDefinition)
				{
					EdiSegment.ValidateField(segment, reporter, (FieldDefinition)expected, Current.Value, position, 0);
				}
			}
			current = selected;
		}

		/// <summary>Checks the syntax rules of a composite definition over its components.</summary>
		public void v(int segmentPosition, string segmentId, int position, ErrorReporter reporter)
		{
			if (definition == null || !definition.HasComponents() || definition.GetSyntaxRules() == null)
			{
				return;
			}
			ElementCollection components = Current.Components;
			foreach (object item in definition.GetSyntaxRules())
			{
				SyntaxRule rule = (SyntaxRule)item;
				string message = rule.Check(delegate (string componentName)
				{
					for (int index = 0; index < definition.GetComponentCount(); index++)
					{
						if (EdiUtil.B(definition.GetComponent(index).GetName(), componentName))
						{
							return index < components.GetCount() ? !components.GetItem(index).e() : index == 0 && Current.Value.Length > 0;
						}
					}
					return false;
				});
				if (message != null)
				{
					reporter.l(rule.e() == 1 ? 14 : 10, "Composite " + name + ": " + message, segmentPosition, segmentId, "000", "8", rule.e() == 1 ? "10" : "2", position, line, column);
				}
			}
		}
	}
}
