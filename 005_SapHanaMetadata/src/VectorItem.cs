namespace SapHana.Metadata {
	/// <summary>
	/// The position-ordered attribute store of AttributeItem (the counterpart of HashItem). B holds
	/// one slot per attribute (a string, a ValueList of several values, or null) and L maps each
	/// name to its slot; K are the default namespaces tried for unprefixed names.
	/// </summary>
	internal sealed class VectorItem {
		private bool caseSensitive;
		private ValueList values = new ValueList();
		private AttributeTable keyIndex = new AttributeTable();
		private ValueList defaultNamespaces;

		public VectorItem(bool isCaseSensitive) {
			caseSensitive = isCaseSensitive;
		}

		/// <summary>A copy whose value lists are copied too.</summary>
		public static VectorItem D(VectorItem source) {
			if (source == null) {
				return null;
			}
			VectorItem copy = G(source);
			for (int index = 0; index < copy.values.H(); index++) {
				if (copy.values.H(index) is ValueList) {
					copy.values.H(new ValueList((ValueList)copy.values.H(index)), index);
				}
			}
			return copy;
		}

		/// <summary>A copy with its own slot list and key index that shares the value lists.</summary>
		public static VectorItem G(VectorItem source) {
			if (source == null) {
				return null;
			}
			VectorItem copy = new VectorItem(source.caseSensitive);
			copy.values = new ValueList(source.values);
			AttributeEnumerator keys = source.keyIndex.e();
			while (keys.aSY()) {
				object key = keys.aSa();
				copy.keyIndex.F(key, source.keyIndex.A(key));
			}
			copy.defaultNamespaces = source.defaultNamespaces;
			return copy;
		}

		public bool i() { return caseSensitive; }

		public void B(bool value) { caseSensitive = value; }

		public ValueList B() { return values; }

		public void X(ValueList list) { values = list ?? new ValueList(); }

		public AttributeTable L() { return keyIndex; }

		public void y(AttributeTable table) { keyIndex = table ?? new AttributeTable(); }

		public ValueList K() {
			if (defaultNamespaces == null) {
				defaultNamespaces = new ValueList();
			}
			return defaultNamespaces;
		}

		public void n(ValueList namespaces) { defaultNamespaces = namespaces; }

		private string Key(string name) { return caseSensitive || name == null ? name : name.ToLowerInvariant(); }

		/// <summary>The slot of the name, trying the default namespaces for an unprefixed name; -1 when absent.</summary>
		public int q(string name) {
			object index = keyIndex.A(Key(name));
			if (index == null && defaultNamespaces != null && name.IndexOf(':') == -1) {
				for (int i = 0; i < defaultNamespaces.H() && index == null; i++) {
					index = keyIndex.A(Key(defaultNamespaces.H(i) + ":" + name));
				}
			}
			return index == null ? -1 : (int)index;
		}

		public object u(int index) { return index < 0 || index >= values.H() ? null : values.H(index); }

		/// <summary>The values of the name as a list (a single value becomes a list of one), or null.</summary>
		public ValueList i(string name) {
			object value = u(q(name));
			if (value == null) {
				return null;
			}
			if (value is ValueList) {
				return (ValueList)value;
			}
			ValueList list = new ValueList();
			list.Add(value);
			return list;
		}

		/// <summary>A value by 0-based position; a negative position asks for the only value.</summary>
		public object u(string name, int position) {
			ValueList list = i(name);
			if (list == null) {
				return null;
			}
			if (position < 0) {
				if (list.H() > 1) {
					throw new EvaluationException("rsb:item", "More than one value is available for the attribute '" + name + "'. Please be explicit by using a name of the form attrname#1.");
				}
				position = 0;
			}
			return position < list.H() ? list.H(position) : null;
		}

		public string W(int index, int position) {
			object value = u(index);
			if (value is ValueList) {
				ValueList list = (ValueList)value;
				return position >= 0 && position < list.H() ? (string)list.H(position) : null;
			}
			return position == 0 ? (string)value : null;
		}

		/// <summary>Sets the slot of the name, adding the name at the end when it is new.</summary>
		public void i(string name, object value) {
			int index = q(name);
			if (index < 0) {
				keyIndex.F(Key(name), values.H());
				values.Add(value);
			} else {
				values.H(value, index);
			}
		}

		public void O(string name, string value, int position) {
			if (position < 0) {
				i(name, value);
				return;
			}
			int index = q(name);
			if (index < 0) {
				i(name, null);
				index = q(name);
			}
			n(value, index, position);
		}

		public void P(string value, int index) { values.H(value, index); }

		/// <summary>Sets one position of a slot, padding with empty values; the slot becomes a list when needed.</summary>
		public void n(string value, int index, int position) {
			object current = u(index);
			ValueList list;
			if (current is ValueList) {
				list = (ValueList)current;
			} else {
				list = new ValueList();
				if (current != null) {
					list.Add(current);
				}
			}
			while (list.H() <= position) {
				list.Add("");
			}
			list.H(value, position);
			values.H(list.H() == 1 ? list.H(0) : list, index);
		}

		public void A(string name, string value) {
			if (value == null) {
				return;
			}
			ValueList list = i(name);
			if (list == null) {
				i(name, value);
				return;
			}
			list = new ValueList(list);
			list.Add(value);
			i(name, list);
		}

		/// <summary>Sets a value by name ("a", "a#n" or "a#" to append); quiet makes bad names return false.</summary>
		public bool R(string name, string value, int position, bool quiet) {
			AttributeSpec spec = AttributeNames.uM(name, caseSensitive);
			if (spec == null || spec.l) {
				if (quiet) {
					return false;
				}
				throw new EvaluationException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			if (spec.H) {
				if (spec.J == -1) {
					A(spec.x, value);
				} else {
					O(spec.x, value, spec.J - 1);
				}
			} else {
				O(spec.x, value, position);
			}
			return true;
		}

		/// <summary>Removes the named slots (all of them for null) and rebuilds the key index.</summary>
		public void DG(ValueList names) {
			if (names == null) {
				values = new ValueList();
				keyIndex = new AttributeTable();
				return;
			}
			ValueList keptValues = new ValueList();
			AttributeTable keptIndex = new AttributeTable();
			AttributeEnumerator keys = keyIndex.e();
			while (keys.aSY()) {
				string key = (string)keys.aSa();
				if (!names.Contains(key)) {
					keptIndex.F(key, keptValues.H());
					keptValues.Add(values.H((int)keyIndex.A(key)));
				}
			}
			values = keptValues;
			keyIndex = keptIndex;
		}

		public void v(VectorItem source) {
			if (source == null) {
				return;
			}
			AttributeEnumerator keys = source.keyIndex.e();
			while (keys.aSY()) {
				string key = (string)keys.aSa();
				i(key, source.values.H((int)source.keyIndex.A(key)));
			}
		}

		/// <summary>Adds to matches the names that fit the spec, as HashItem.CollectMatches does.</summary>
		public void u(AttributeSpec spec, AttributeTable matches, bool recursive) {
			AttributeEnumerator keys = keyIndex.e();
			while (keys.aSY()) {
				string key = (string)keys.aSa();
				int colon = key.IndexOf(':');
				string prefix = colon >= 0 ? key.Substring(0, colon) : "";
				string localName = colon >= 0 ? key.Substring(colon + 1) : key;
				bool prefixMatches = spec.C != null ? WildcardMatcher.y(prefix, spec.C) : prefix.Length == 0;
				bool nameMatches = spec.f != null && (spec.l ? WildcardMatcher.y(localName, spec.f) : spec.f.Equals(localName));
				if (prefixMatches && nameMatches) {
					ValueList list = i(key);
					if (spec.H && spec.J == -1 && list != null) {
						for (int index = 0; index < list.H(); index++) {
							matches.F(key + "#" + (index + 1), "");
						}
					} else {
						matches.F(key, "");
					}
				}
			}
		}

		public override string ToString() {
			TextBuilder builder = new TextBuilder();
			AttributeEnumerator keys = keyIndex.e();
			while (keys.aSY()) {
				string key = (string)keys.aSa();
				builder.acM(key).acM("=");
				ValueList list = i(key);
				for (int index = 0; list != null && index < list.H(); index++) {
					builder.acM(list.H(index));
					if (index != list.H() - 1) {
						builder.acM(", ");
					}
				}
				builder.acM(" \r\n");
			}
			return builder.ToString();
		}
	}
}
