namespace SapHana.Metadata
{
	/// <summary>
	/// A simple (non-composite) element of the runtime schema: J optional, G/rS the minimum and
	/// maximum length, u the data type code (1 identifier, 2 binary, 3 alphanumeric, 4 integer
	/// numeric, 5 date, 6 time, 7 decimal, 0 other), s the code list check, v whether the field has
	/// a code list, i the name and y the id.
	/// </summary>
	internal class FieldDefinition : ElementDefinition
	{
		public FieldDefinition()
		{
		}

		public FieldDefinition(string id, string name, bool required, string dataType, int minLength, int maxLength)
		{
			SetId(id);
			SetName(name);
			ParseRequired(required ? "true" : "false");
			SetDataType(dataType);
			SetMinLength(minLength);
			SetMaxLength(maxLength);
		}

		public bool J()
		{
			return !IsRequired();
		}

		public int G()
		{
			return GetMinLength();
		}

		public int rS()
		{
			return GetMaxLength();
		}

		public string i()
		{
			return GetName();
		}

		public string y()
		{
			return GetId();
		}

		public bool v()
		{
			return GetQualifierCount() > 0;
		}

		public int u()
		{
			string type = GetDataType() ?? "";
			switch (type.Trim())
			{
				case "ID":
				case "id":
					return 1;
				case "B":
				case "b":
					return 2;
				case "AN":
				case "an":
				case "A":
				case "a":
				case "ST":
				case "TX":
					return 3;
				case "DT":
				case "dt":
					return 5;
				case "TM":
				case "tm":
					return 6;
				case "R":
				case "r":
				case "n":
					return 7;
			}
			return type.Length > 0 && type[0] == 'N' && EdiUtil.m(type.Length > 1 ? type.Substring(1) : "0") ? 4 : 0;
		}

		/// <summary>An empty value, or a field with no code list, always passes.</summary>
		public bool s(string value)
		{
			if (EdiUtil.i(value) || GetQualifierCount() == 0)
			{
				return true;
			}
			for (int index = 0; index < GetQualifierCount(); index++)
			{
				if (GetQualifier(index).GetLookupTable().ContainsKey(value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The runtime form of an element read from a JSON dictionary.</summary>
		internal static ElementDefinition From(ElementDefinition source)
		{
			ElementDefinition target = source.HasComponents() ? new ComponentDefinition() : new FieldDefinition();
			target.SetId(source.GetId());
			target.SetName(source.GetName());
			target.SetDescription(source.GetDescription());
			target.ParseRequired(source.IsRequired() ? "true" : "false");
			target.SetRepeatCount(source.GetRepeatCount());
			target.SetMinLength(source.GetMinLength());
			target.SetMaxLength(source.GetMaxLength());
			target.SetCount(source.GetCount());
			target.SetDataType(source.GetDataType());
			for (int index = 0; index < source.GetQualifierCount(); index++)
			{
				target.AddQualifier(source.GetQualifier(index));
			}
			for (int index = 0; index < source.GetComponentCount(); index++)
			{
				target.AddComponent(From(source.GetComponent(index)));
			}
			target.SetSyntaxRules(source.GetSyntaxRules());
			return target;
		}
	}
}
