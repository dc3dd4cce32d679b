/*
 * Holds one item's attributes as a table from name to ValueList and serves the hash-mode requests
 * AttributeItem forwards. SetValueChecked and AppendValue first turn the name into an
 * AttributeSpec with AttributeNames.uM and act on spec.x, while SetSingleValue, SetValueList and
 * AddValue use the name as given. Reads of a name without a colon fall back to the default
 * namespace prefixes. SetSingleValue and SetValueList remove the key on null, while AppendValue
 * and AddValue ignore a null value.
 */
using System;

namespace SapHana.Metadata
{
	internal sealed class HashItem
	{
		/// <summary>
		/// Prefixes tried in order by FindAttributeValues; created lazily by GetDefaultNamespaces
		/// and may be the same list object another item holds.
		/// </summary>
		private ValueList defaultNamespaces;

		private bool caseSensitive;

		/// <summary>
		/// SetAttributes can replace this with a table that another item also uses.
		/// </summary>
		private AttributeTable attributes = new AttributeTable();

		public HashItem(bool isCaseSensitive)
		{
			caseSensitive = isCaseSensitive;
		}

		/// <summary>
		/// Each stored list is passed through the ValueList constructor before being stored on the
		/// copy; default namespaces are left unset.
		/// </summary>
		public static HashItem Clone(HashItem source)
		{
			if (source == null)
			{
				return null;
			}
			HashItem copy = new HashItem(source.IsCaseSensitive());
			AttributeEnumerator keys = AttributeNames.pu(source.attributes);
			while (keys.aSY())
			{
				string key = (string)keys.aSa();
				ValueList values = new ValueList((ValueList)source.attributes.A(key));
				copy.SetValueList(key, values);
			}
			return copy;
		}

		/// <summary>
		/// With matching case sensitivity, each source key overwrites this item's list for that
		/// key. Otherwise each value goes through SetValueChecked quietly as key#n, with n counting
		/// from 1, so key "a" with two values leads to calls for "a#1" and "a#2", and any call the
		/// spec check rejects is skipped without an error.
		/// </summary>
		public void MergeFrom(HashItem source)
		{
			if (source == null)
			{
				return;
			}
			AttributeEnumerator keys = AttributeNames.pu(source.attributes);
			while (keys.aSY())
			{
				string key = (string)keys.aSa();
				ValueList values = new ValueList((ValueList)source.attributes.A(key));
				if (source.IsCaseSensitive() == IsCaseSensitive())
				{
					this.SetValueList(key, values);
					continue;
				}
				for (int index = 0; index < values.H(); index++)
				{
					SetValueChecked(string.Concat(key, "#", index + 1), (string)values.H(index), true);
				}
			}
		}

		public bool IsCaseSensitive()
		{
			return caseSensitive;
		}

		/// <summary>
		/// Switching to case-sensitive is always allowed; switching off throws once attributes.O()
		/// is above zero.
		/// </summary>
		public void SetCaseSensitive(bool value)
		{
			if (!value && attributes.O() > 0)
			{
				throw new EvaluationException("RSBItem", "An item that already has attributes cannot be changed from case-sensitive to case-insensitive.");
			}
			caseSensitive = value;
		}

		public AttributeTable GetAttributes()
		{
			return attributes;
		}

		public void SetAttributes(AttributeTable table)
		{
			attributes = table;
		}

		public ValueList GetDefaultNamespaces()
		{
			if (defaultNamespaces == null)
			{
				defaultNamespaces = new ValueList();
			}
			return defaultNamespaces;
		}

		public void SetDefaultNamespaces(ValueList namespaces)
		{
			defaultNamespaces = namespaces;
		}

		/// <summary>
		/// Each key is split at its first colon into prefix and local name, unless an '@' comes
		/// before that colon: "ns:item" gives "ns" and "item", while "x@y:z" stays whole as the
		/// local name. Without spec.C, only an empty prefix matches, or any prefix when
		/// LegacyMode.K(5) holds and spec.f is "*". Matches are recorded with an empty value,
		/// either as key#n for every value when spec.H is set and J is -1, or as the key itself.
		/// </summary>
		public void CollectMatches(AttributeSpec spec, AttributeTable matches, bool recursive)
		{
			AttributeEnumerator keys = AttributeNames.pu(attributes);
			while (keys.aSY())
			{
				int colon = 0;
				bool prefixMatches = false;
				bool nameMatches = false;
				string key = (string)keys.aSa();
				string prefix = "";
				string localName = "";
				colon = key.IndexOf(':');
				if (colon != -1)
				{
					int at = key.IndexOf('@');
					if (at >= 0 && colon > at)
					{
						colon = -1;
					}
				}
				if (colon != -1)
				{
					prefix = StringHelper2.L(key, 0, colon);
					localName = StringHelper2.F(key, colon + 1);
				}
				else
				{
					localName = key;
				}
				if (spec.C != null)
				{
					if (WildcardMatcher.y(prefix, spec.C))
					{
						prefixMatches = true;
					}
				}
				else
				{
					if (prefix.Equals(""))
					{
						prefixMatches = true;
					}
					if (LegacyMode.K(5) && spec.f.Equals("*"))
					{
						prefixMatches = true;
					}
				}
				if (spec.f != null)
				{
					if (spec.l)
					{
						if (WildcardMatcher.y(localName, spec.f))
						{
							nameMatches = true;
						}
					}
					else if (spec.f.Equals(localName))
					{
						nameMatches = true;
					}
				}
				if (prefixMatches & nameMatches)
				{
					ValueList values = (ValueList)attributes.A(key);
					if (spec.H && spec.J == -1)
					{
						for (int index = 0; index < values.H(); index++)
						{
							matches.F(string.Concat(key, "#", index + 1), "");
						}
					}
					else
					{
						matches.F(key, "");
					}
				}
			}
		}

		/// <summary>
		/// For name "id" with namespaces ["a","b"], the keys "id", "a:id" and "b:id" are tried in
		/// that order, and the first hit wins.
		/// </summary>
		public ValueList FindAttributeValues(string name)
		{
			ValueList values = (ValueList)attributes.A(name);
			if (values == null && defaultNamespaces != null && name.IndexOf(':') == -1)
			{
				for (int index = 0; index < defaultNamespaces.H(); index++)
				{
					string prefix = (string)defaultNamespaces.H(index);
					values = (ValueList)attributes.A(prefix + ":" + name);
					if (values != null)
					{
						break;
					}
				}
			}
			return values;
		}

		/// <summary>
		/// A negative position asks for the one value, so it throws when there are several and
		/// otherwise reads element 0; a position past the end gives null.
		/// </summary>
		public object GetValueAt(string name, int position)
		{
			ValueList values = FindAttributeValues(name);
			if (values == null)
			{
				return null;
			}
			if (values.H() > 1 && position < 0)
			{
				throw new EvaluationException("rsb:item", "More than one value is available for the attribute '" + name + "'. Please be explicit by using a name of the form attrname#1.");
			}
			if (position < 0)
			{
				position = 0;
			}
			if (position >= values.H())
			{
				return null;
			}
			return values.i(position);
		}

		/// <summary>
		/// quiet turns an unparsable name, a spec with l set and the 32768 limit into a false
		/// return. Without spec.H, the value replaces the whole list through SetSingleValue.
		/// </summary>
		public bool SetValueChecked(string name, string value, bool quiet)
		{
			AttributeSpec spec = AttributeNames.uM(name, caseSensitive);
			if (spec == null)
			{
				if (quiet)
				{
					return false;
				}
				throw new EvaluationException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			if (spec.l)
			{
				if (quiet)
				{
					return false;
				}
				throw new EvaluationException("rsb:item", "Attribute '" + name + "' is a meta attribute used to find the number of values available. It cannot be set.");
			}
			name = spec.x;
			if (spec.H)
			{
				ValueList values = (ValueList)attributes.A(name);
				if (values == null)
				{
					if (value != null)
					{
						values = new ValueList();
					}
					else
					{
						// A null value for a key that has no list changes nothing.
						return false;
					}
				}
				if (value != null)
				{
					if (spec.J == -1)
					{
						values.Add(value);
					}
					else
					{
						// Checked before padding, so the loop below never grows a list past 32768
						// entries.
						if (spec.J > 32768)
						{
							if (quiet)
							{
								return false;
							}
							throw new EvaluationException("rsb:item", "An attribute cannot hold more than 32768 values.");
						}
						// Pads the list with empty strings up to spec.J entries so that index J -
						// 1 exists; with 1 stored value and J = 3, two empty strings are added
						// before the write.
						for (int index = values.H(); index < spec.J; index++)
						{
							values.O("", values.H());
						}
						values.H(value, spec.J - 1);
					}
					// Needed because a list created just above is not yet in the table.
					attributes.F(name, values);
				}
				else if (values.H() >= spec.J && spec.J > 0)
				{
					values.G(spec.J - 1);
					if (values.H() == 0)
					{
						attributes.Remove(name);
					}
				}
			}
			else
			{
				this.SetSingleValue(name, value);
			}
			return true;
		}

		public void SetSingleValue(string name, string value)
		{
			if (value != null)
			{
				ValueList values = new ValueList();
				values.O(value, 0);
				attributes.F(name, values);
			}
			else
			{
				attributes.Remove(name);
			}
		}

		public void SetValueList(string name, ValueList values)
		{
			if (values != null)
			{
				attributes.F(name, values);
			}
			else
			{
				attributes.Remove(name);
			}
		}

		/// <summary>
		/// Unlike AddValue, refuses specs with l or H set and stores under spec.x.
		/// </summary>
		public void AppendValue(string name, string value)
		{
			if (value == null)
			{
				return;
			}
			AttributeSpec spec = AttributeNames.uM(name, caseSensitive);
			if (spec == null)
			{
				throw new EvaluationException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			if (spec.l || spec.H)
			{
				throw new EvaluationException("rsb:item", "Attribute '" + name + "' is a meta attribute used to find the number of values available. It cannot be set.");
			}
			name = spec.x;
			ValueList values = (ValueList)attributes.A(name);
			if (values == null)
			{
				values = new ValueList();
			}
			values.Add(value);
			attributes.F(name, values);
		}

		public void AddValue(string name, string value)
		{
			if (value != null)
			{
				ValueList values = (ValueList)attributes.A(name);
				if (values == null)
				{
					values = new ValueList();
				}
				values.Add(value);
				attributes.F(name, values);
			}
		}

		public void RemoveAttributes(ValueList names)
		{
			if (names == null)
			{
				// A fresh table also detaches this item from any table it shared through
				// SetAttributes.
				attributes = new AttributeTable();
				return;
			}
			for (int index = 0; index < names.H(); index++)
			{
				attributes.Remove(names.H(index));
			}
		}

		/// <summary>
		/// Writes one line per key as "key=v1, v2" followed by a space and CRLF.
		/// </summary>
		public override string ToString()
		{
			TextBuilder builder = new TextBuilder();
			AttributeEnumerator keys = AttributeNames.pu(attributes);
			while (keys.aSY())
			{
				string key = (string)keys.aSa();
				builder.acM(key).acM("=");
				ValueList values = FindAttributeValues(key);
				for (int index = 0; index < values.H(); index++)
				{
					string value = (string)values.i(index);
					builder.acM(value);
					if (index != values.H() - 1)
					{
						builder.acM(", ");
					}
				}
				builder.acM(" \r\n");
			}
			return builder.ToString();
		}
	}
}
