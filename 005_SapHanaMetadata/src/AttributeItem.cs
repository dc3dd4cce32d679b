/*
 * Wraps one set of named attribute values held in either a HashItem or a VectorItem, chosen at
 * construction and tracked by hashBased, and forwards nearly every read and write to whichever
 * store is active. Value lookups by name ask this item's own store first and, when recursive, then
 * try the children in list order, stopping at the first child that yields a value. The searching
 * flag stays set for the span of each lookup, so a chain of children that leads back to an item
 * gets no result there instead of recursing forever. Index-based members throw on hash-backed
 * items, and the attribute-table members throw on vector-backed ones. A separate properties table
 * holds string pairs apart from the attributes.
 */
using System;

namespace SapHana.Metadata
{
	internal class AttributeItem
	{
		private HashItem hashItem;

		private VectorItem vectorItem;

		/// <summary>
		/// Set while this item is inside FindValues, FindValue or CollectAttributeNames; a nested
		/// call on the same item during that time returns null or adds nothing.
		/// </summary>
		private bool searching;

		/// <summary>
		/// Created lazily by AddChild, GetChildren, EnsureChildren and MergeFrom; after Duplicate
		/// or CopyFrom with shareChildren, or after SetChildren or ReplaceChildren, the list object
		/// may be shared with another owner, so changes through one show in the other.
		/// </summary>
		private ItemList2 children;

		public string Name;

		/// <summary>
		/// Created on first write; keys are the result of AttributeNames.Sm, both when stored and
		/// when looked up.
		/// </summary>
		private AttributeTable properties;

		/// <summary>
		/// Defaults to a case-insensitive, hash-backed item.
		/// </summary>
		public AttributeItem()
			: this("anonymous", false, true)
		{
		}

		public AttributeItem(string name)
			: this(name, false, true)
		{
		}

		/// <summary>
		/// Decides which of hashItem and vectorItem every dispatching member uses; the field
		/// initializer runs before the constructor bodies, which then set it explicitly.
		/// </summary>
		private bool hashBased = true;

		public AttributeItem(string name, bool caseSensitive, bool useHash)
		{
			Name = name;
			hashBased = useHash;
			if (useHash)
			{
				hashItem = new HashItem(caseSensitive);
			}
			else
			{
				this.vectorItem = new VectorItem(caseSensitive);
			}
		}

		public AttributeItem(string name, HashItem item)
		{
			Name = name;
			hashBased = true;
			hashItem = item;
		}

		public AttributeItem(string name, VectorItem item)
		{
			Name = name;
			hashBased = false;
			this.vectorItem = item;
		}

		/// <summary>
		/// HashItem.Clone leaves the default namespaces unset, so the SetValues call at the end
		/// supplies them. For a hash-backed source, GetValues returns the stored list (creating it
		/// on the source if absent) and SetValues stores it as given, so copy and source end up
		/// holding the same namespace list object.
		/// </summary>
		public static AttributeItem Clone(AttributeItem source, bool withChildren)
		{
			AttributeItem copy = null;
			if (source.IsHashBased())
			{
				copy = new AttributeItem(source.Name, HashItem.Clone(source.hashItem));
			}
			else
			{
				copy = new AttributeItem(source.Name, VectorItem.D(source.vectorItem));
			}
			if (withChildren && source.children != null)
			{
				copy.children = new ItemList2();
				copy.children.J(source.children);
			}
			if (source.properties != null)
			{
				AttributeEnumerator keys = AttributeNames.pu(source.properties);
				while (keys.aSY())
				{
					string key = (string)keys.aSa();
					copy.SetProperty(key, (string)source.properties.A(key));
				}
			}
			copy.SetValues(source.GetValues());
			return copy;
		}

		/// <summary>
		/// For a hash-backed source, the new HashItem receives the source's own attribute table
		/// through SetAttributes, so both items read and write one table. Properties are not
		/// carried over.
		/// </summary>
		public static AttributeItem Duplicate(AttributeItem source, bool shareChildren)
		{
			string name = source.Name;
			bool isHash = source.IsHashBased();
			AttributeItem result = null;
			if (isHash)
			{
				HashItem hash = new HashItem(source.IsCaseSensitive());
				try
				{
					hash.SetAttributes(source.GetAttributeHash());
				}
				catch (EvaluationException)
				{
				}
				result = new AttributeItem(name, hash);
				result.SetValues(source.GetValues());
			}
			else
			{
				VectorItem vector = VectorItem.G(source.vectorItem);
				result = new AttributeItem(name, vector);
			}
			if (shareChildren)
			{
				result.children = source.children;
			}
			return result;
		}

		/// <summary>
		/// Rebuilds this item in place from source and takes on its mode, sharing a hash-backed
		/// source's attribute table as Duplicate does. Children are replaced only when
		/// shareChildren is true, and existing properties are kept.
		/// </summary>
		public void CopyFrom(AttributeItem source, bool shareChildren)
		{
			Name = source.Name;
			if (source.IsHashBased())
			{
				HashItem hash = new HashItem(source.IsCaseSensitive());
				try
				{
					hash.SetAttributes(source.GetAttributeHash());
				}
				catch (EvaluationException)
				{
				}
				hashBased = true;
				hashItem = hash;
			}
			else
			{
				VectorItem vector = VectorItem.G(source.vectorItem);
				Name = source.Name;
				hashBased = false;
				this.vectorItem = vector;
			}
			if (shareChildren)
			{
				children = source.children;
			}
			SetValues(source.GetValues());
		}

		/// <summary>
		/// Returns a new item with the same name, case sensitivity and mode that holds only the
		/// attributes matching pattern. Their values are gathered from this item and, if recursive,
		/// from its children. A hash-backed result receives a ValueList built from the found
		/// values. A vector-backed result receives a list only when more than one value is found;
		/// otherwise it gets the single value read through GetAttribute.
		/// </summary>
		public virtual AttributeItem SelectAttributes(string pattern, bool recursive)
		{
			bool caseSensitive = false;
			if (hashBased)
			{
				caseSensitive = hashItem.IsCaseSensitive();
			}
			else
			{
				caseSensitive = this.vectorItem.i();
			}
			AttributeItem result = new AttributeItem(Name, caseSensitive, hashBased);
			ValueList names = SelectMatching(pattern, recursive);
			for (int index = 0; index < names.H(); index++)
			{
				string attributeName = (string)names.H(index);
				if (hashBased)
				{
					result.SetAttributeValues(attributeName, new ValueList(this.FindValues(attributeName, recursive)));
				}
				else
				{
					ValueList values = this.FindValues(attributeName, recursive);
					if (values != null && values.H() > 1)
					{
						result.SetAttributeValues(attributeName, new ValueList(values));
					}
					else
					{
						result.SetAttribute(attributeName, this.GetAttribute(attributeName, recursive));
					}
				}
			}
			return result;
		}

		public bool IsCaseSensitive()
		{
			if (hashBased)
			{
				return hashItem.IsCaseSensitive();
			}
			return this.vectorItem.i();
		}

		/// <summary>
		/// On the hash side, HashItem throws when switching to case-insensitive once attributes are
		/// stored.
		/// </summary>
		public void SetCaseSensitive(bool caseSensitive)
		{
			if (hashBased)
			{
				hashItem.SetCaseSensitive(caseSensitive);
			}
			else
			{
				this.vectorItem.B(caseSensitive);
			}
		}

		/// <summary>
		/// Adding the same child twice has no effect. Contains is checked only when the list
		/// already exists, since a freshly created list is empty.
		/// </summary>
		public virtual void AddChild(AttributeItem child)
		{
			if (children == null)
			{
				children = new ItemList2();
			}
			else if (children.Contains(child))
			{
				return;
			}
			children.Add(child);
		}

		/// <summary>
		/// Never returns null; like EnsureChildren, it creates and keeps an empty list on first
		/// call.
		/// </summary>
		public virtual ItemList2 GetChildren()
		{
			if (children == null)
			{
				children = new ItemList2();
			}
			return children;
		}

		public virtual void SetChildren(ItemList2 list)
		{
			children = list;
		}

		public virtual void ClearChildren()
		{
			if (children != null)
			{
				children.Clear();
			}
		}

		public virtual void AppendValue(string name, string value)
		{
			if (hashBased)
			{
				hashItem.AppendValue(name, value);
			}
			else
			{
				this.vectorItem.A(name, value);
			}
		}

		/// <summary>
		/// A null, "*" or "*:*" pattern leaves names null, which the stores receive as a request to
		/// drop everything (HashItem replaces its whole table). Any other pattern removes only
		/// names matched on this item itself, because SelectMatching runs non-recursively here.
		/// </summary>
		public virtual void RemoveAttributes(string pattern)
		{
			ValueList names = null;
			if (pattern != null && !pattern.Equals("*") && !pattern.Equals("*:*"))
			{
				names = SelectMatching(pattern, false);
			}
			if (hashBased)
			{
				hashItem.RemoveAttributes(names);
			}
			else
			{
				this.vectorItem.DG(names);
			}
		}

		/// <summary>
		/// Returns the HashItem's live table, so edits to it change the item directly.
		/// </summary>
		public AttributeTable GetAttributeHash()
		{
			if (hashBased)
			{
				return hashItem.GetAttributes();
			}
			throw new EvaluationException("rsbVectorItem", "The attribute hash is not available for the Vector items.");
		}

		/// <summary>
		/// For a hash-backed item, this is the default namespace list, created empty on first
		/// request and returned as the stored object, which is why AddValue can add to it directly.
		/// </summary>
		public ValueList GetValues()
		{
			if (hashBased)
			{
				return hashItem.GetDefaultNamespaces();
			}
			return this.vectorItem.K();
		}

		public void AddValue(string value)
		{
			this.GetValues().Add(value);
		}

		public void SetValues(ValueList values)
		{
			if (hashBased)
			{
				hashItem.SetDefaultNamespaces(values);
			}
			else
			{
				this.vectorItem.n(values);
			}
		}

		/// <summary>
		/// Reads source.hashItem or source.vectorItem according to this item's mode, not the
		/// source's; HashItem.MergeFrom returns at once for a null source.
		/// </summary>
		public virtual void MergeFrom(AttributeItem source, bool withChildren)
		{
			if (hashBased)
			{
				hashItem.MergeFrom(source.hashItem);
			}
			else
			{
				this.vectorItem.v(source.vectorItem);
			}
			if (withChildren && source.children != null)
			{
				if (children == null)
				{
					children = new ItemList2();
				}
				children.J(source.children);
			}
		}

		public int IndexOfKey(string name)
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Using a key index is not applicable for a hashtable based item.");
			}
			return this.vectorItem.q(name);
		}

		/// <summary>
		/// Goes through GetAttribute rather than FindValue. When the spec has neither the H nor the
		/// l flag, an attribute holding several values therefore throws here, whereas
		/// GetValue(name, recursive) returns the first value.
		/// </summary>
		public string GetValue(string name)
		{
			return this.GetAttribute(name, true);
		}

		/// <summary>
		/// In hash mode the name becomes an AttributeSpec via AttributeNames.uM, and a null spec
		/// gives a null result; vector mode asks FindValue with position -1.
		/// </summary>
		public virtual string GetAttribute(string name, bool recursive)
		{
			if (hashBased)
			{
				AttributeSpec spec = AttributeNames.uM(name, hashItem.IsCaseSensitive());
				if (spec == null)
				{
					return null;
				}
				return this.GetAttribute(spec, recursive);
			}
			return (string)FindValue(name, recursive, -1);
		}

		/// <summary>
		/// With spec.l set, matching names are gathered into a table, and the result is
		/// string.Concat of matches.O(). Otherwise values are found under spec.x. With spec.H set,
		/// a J of -1 gives string.Concat of values.H(), and a positive J reads element J - 1 (J = 2
		/// reads element 1), or gives null when values.H() is below J. Without spec.H, one value is
		/// returned, none gives null and more than one throws.
		/// </summary>
		public virtual string GetAttribute(AttributeSpec spec, bool recursive)
		{
			string result = null;
			ValueList values = null;
			if (spec.l)
			{
				AttributeTable matches = new AttributeTable();
				CollectAttributeNames(spec, matches, recursive);
				result = string.Concat(matches.O());
			}
			else
			{
				values = this.FindValues(spec.x, recursive);
				if (values != null)
				{
					if (spec.H)
					{
						if (spec.J == -1)
						{
							result = string.Concat(values.H());
						}
						else if (values.H() >= spec.J)
						{
							result = (string)values.H(spec.J - 1);
						}
					}
					else
					{
						if (values.H() > 1)
						{
							throw new EvaluationException("rsb:item", "More than one value is available for the attribute '" + spec.f + "'. Please be explicit by using a name of the form attrname#1.");
						}
						if (values.H() == 1)
						{
							result = (string)values.H(0);
						}
					}
				}
			}
			return result;
		}

		public string GetValueAt(string name, int position)
		{
			return this.GetValueAtIndex(name, true, position);
		}

		/// <summary>
		/// Positions are 1-based for callers: 0 throws, and any other value is lowered by one, so
		/// position 3 reads stored element 2. In hash mode the name must yield a spec with neither
		/// the H nor the l flag, and the lookup uses spec.x.
		/// </summary>
		public virtual string GetValueAtIndex(string name, bool recursive, int position)
		{
			if (position == 0)
			{
				throw new EvaluationException("rsb:item", "Attribute value index cannot be 0. Attribute value index start from 1.");
			}
			position--;
			string result = null;
			if (hashBased)
			{
				AttributeSpec spec = AttributeNames.uM(name, hashItem.IsCaseSensitive());
				if (spec == null || spec.H || spec.l)
				{
					throw new EvaluationException("rsb:item", "Invalid attribute name: '" + name + "'.");
				}
				result = (string)FindValue(spec.x, recursive, position);
			}
			else
			{
				result = (string)FindValue(name, recursive, position);
			}
			return result;
		}

		/// <summary>
		/// An index outside 0 to vectorItem.B().H() - 1 gives null. A ValueList entry is refused
		/// with a pointer to the two-index overload, so only string or null entries come back.
		/// </summary>
		public virtual string GetValueByIndex(int index)
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
			}
			if (index < 0 || index >= this.vectorItem.B().H())
			{
				return null;
			}
			if (this.vectorItem.u(index) is ValueList)
			{
				throw new EvaluationException("rsb:item", "More than one value is available for the attribute at index '" + index + "'. Please be explicit by using the getAttr(index, arrayIndex) method.");
			}
			if (this.vectorItem.u(index) is string)
			{
				return (string)this.vectorItem.u(index);
			}
			if (this.vectorItem.u(index) == null)
			{
				return null;
			}
			throw new EvaluationException("rsbgetAttrCount", "Object type returned by getValue is not supported:" + this.vectorItem.u(index).GetType().Name);
		}

		public virtual string GetAttribute(int index, int position)
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
			}
			return this.vectorItem.W(index, position);
		}

		public int CountValues(string name)
		{
			return CountValues(name, true);
		}

		/// <summary>
		/// In hash mode, a spec with H set whose J is no greater than the stored count yields 1;
		/// otherwise the result is the full count under spec.x. With three stored values, J = 2
		/// gives 1, J = -1 also passes the test and gives 1, and J = 5 fails it and gives 3.
		/// </summary>
		public virtual int CountValues(string name, bool recursive)
		{
			int count = 0;
			ValueList values = null;
			bool caseSensitive = hashBased ? hashItem.IsCaseSensitive() : this.vectorItem.i();
			if (hashBased)
			{
				AttributeSpec spec = AttributeNames.uM(name, caseSensitive);
				if (spec == null || spec.l)
				{
					throw new EvaluationException("rsb:item", "Invalid attribute name: '" + name + "'.");
				}
				values = this.FindValues(spec.x, recursive);
				if (values != null)
				{
					if (spec.H && values.H() >= spec.J)
					{
						count = 1;
					}
					else
					{
						count = values.H();
					}
				}
			}
			else
			{
				values = this.FindValues(name, recursive);
				if (values != null)
				{
					count = values.H();
				}
			}
			return count;
		}

		/// <summary>
		/// Mirrors GetValueByIndex: a ValueList entry reports values.H(), a string reports 1, a
		/// null entry or out-of-range index reports 0, and any other type throws.
		/// </summary>
		public virtual int CountValuesAt(int index)
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
			}
			if (index < 0 || index >= this.vectorItem.B().H())
			{
				return 0;
			}
			if (this.vectorItem.u(index) is ValueList)
			{
				return ((ValueList)this.vectorItem.u(index)).H();
			}
			if (this.vectorItem.u(index) is string)
			{
				return 1;
			}
			if (this.vectorItem.u(index) == null)
			{
				return 0;
			}
			throw new EvaluationException("rsbgetAttrCount", "Object type returned by getValue is not supported:" + this.vectorItem.u(index).GetType().Name);
		}

		/// <summary>
		/// Asks FindValue for position 0, which in a hash-backed item reads the first of several
		/// values without throwing; any EvaluationException becomes null.
		/// </summary>
		public virtual string GetValue(string name, bool recursive)
		{
			try
			{
				return (string)FindValue(name, recursive, 0);
			}
			catch (EvaluationException)
			{
			}
			return null;
		}

		/// <summary>
		/// Only when this item's store gives null and recursive is set are the children tried, in
		/// list order, returning the first non-null result. The finally block clears searching even
		/// when a store throws, so the item is not left refusing every later lookup.
		/// </summary>
		public virtual ValueList FindValues(string name, bool recursive)
		{
			ValueList values = null;
			if (!searching)
			{
				searching = true;
				try
				{
					if (hashBased)
					{
						values = hashItem.FindAttributeValues(name);
					}
					else
					{
						values = this.vectorItem.i(name);
					}
					if (values == null & recursive && children != null)
					{
						for (int index = 0; index < children.A(); index++)
						{
							values = ((AttributeItem)children.y(index)).FindValues(name, recursive);
							if (values != null)
							{
								break;
							}
						}
					}
				}
				finally
				{
					searching = false;
				}
			}
			return values;
		}

		/// <summary>
		/// Same search order and guard as FindValues, but asks each store for the value at
		/// position, so a null at that position here falls through to the children.
		/// </summary>
		public virtual object FindValue(string name, bool recursive, int position)
		{
			object value = null;
			if (!searching)
			{
				searching = true;
				try
				{
					if (hashBased)
					{
						value = hashItem.GetValueAt(name, position);
					}
					else
					{
						value = this.vectorItem.u(name, position);
					}
					if (value == null & recursive && children != null)
					{
						for (int index = 0; index < children.A(); index++)
						{
							value = ((AttributeItem)children.y(index)).FindValue(name, recursive, position);
							if (value != null)
							{
								break;
							}
						}
					}
				}
				finally
				{
					searching = false;
				}
			}
			return value;
		}

		public virtual ItemList2 EnsureChildren()
		{
			if (children == null)
			{
				children = new ItemList2();
			}
			return children;
		}

		public ValueList MatchAttributes(string pattern)
		{
			return SelectMatching(pattern, true);
		}

		/// <summary>
		/// Unlike the value lookups, it never stops early: this item's store and every child
		/// reached recursively add their matches to the one shared table.
		/// </summary>
		private void CollectAttributeNames(AttributeSpec spec, AttributeTable matches, bool recursive)
		{
			if (!searching)
			{
				searching = true;
				try
				{
					if (hashBased)
					{
						hashItem.CollectMatches(spec, matches, recursive);
					}
					else
					{
						this.vectorItem.u(spec, matches, recursive);
					}
					if (recursive && children != null)
					{
						for (int index = 0; index < children.A(); index++)
						{
							((AttributeItem)children.y(index)).CollectAttributeNames(spec, matches, recursive);
						}
					}
				}
				finally
				{
					searching = false;
				}
			}
		}

		/// <summary>
		/// A null pattern becomes "*:*", and a pattern for which uM gives no spec returns an empty
		/// list rather than throwing. The result holds the collected table keys in the order the
		/// enumerator yields them.
		/// </summary>
		public virtual ValueList SelectMatching(string pattern, bool recursive)
		{
			if (pattern == null)
			{
				pattern = "*:*";
			}
			AttributeTable matches = new AttributeTable();
			bool caseSensitive = hashBased ? hashItem.IsCaseSensitive() : this.vectorItem.i();
			AttributeSpec spec = AttributeNames.uM(pattern, caseSensitive);
			if (spec == null)
			{
				return new ValueList();
			}
			CollectAttributeNames(spec, matches, recursive);
			ValueList names = new ValueList();
			AttributeEnumerator keys = AttributeNames.pu(matches);
			while (keys.aSY())
			{
				names.Add(keys.aSa());
			}
			return names;
		}

		/// <summary>
		/// Quiet mode makes the stores return false on rejected names instead of throwing, and the
		/// catch turns any other EvaluationException into false as well.
		/// </summary>
		public virtual bool TrySetAttribute(string name, string value)
		{
			try
			{
				return SetAttributeCore(name, value, -1, true);
			}
			catch (EvaluationException)
			{
			}
			return false;
		}

		public virtual void SetAttribute(string name, string value)
		{
			SetAttributeCore(name, value, -1, false);
		}

		public virtual void SetAttributeAt(string name, string value, int position)
		{
			SetAttributeCore(name, value, position, false);
		}

		/// <summary>
		/// In hash mode the name must give a spec with neither the H nor the l flag, and the list
		/// is stored under spec.D; vector mode uses the name as given.
		/// </summary>
		public void SetAttributeList(string name, ValueList values)
		{
			if (hashBased)
			{
				AttributeSpec spec = AttributeNames.uM(name, hashItem.IsCaseSensitive());
				if (spec == null || spec.H || spec.l)
				{
					throw new EvaluationException("rsb:item", "Invalid attribute name: '" + name + "'.");
				}
				SetAttributeValues(spec.D, values);
			}
			else
			{
				SetAttributeValues(name, values);
			}
		}

		/// <summary>
		/// position reaches only the vector store; the hash store ignores it and works from the
		/// spec it derives from the name.
		/// </summary>
		private bool SetAttributeCore(string name, string value, int position, bool quiet)
		{
			if (hashBased)
			{
				return hashItem.SetValueChecked(name, value, quiet);
			}
			return this.vectorItem.R(name, value, position, quiet);
		}

		/// <summary>
		/// Refuses to overwrite a ValueList entry, so multi-valued entries must be changed one
		/// element at a time through SetValueAt.
		/// </summary>
		public virtual void SetValueAtIndex(int index, string value)
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
			}
			if (this.vectorItem.u(index) is ValueList)
			{
				throw new EvaluationException("rsb:item", "More than one value is available for the attribute at index '" + index + "'. Please be explicit by using the getAttr(index, arrayIndex, aval) method.");
			}
			this.vectorItem.P(value, index);
		}

		public virtual void SetValueAt(int index, string value, int position)
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
			}
			this.vectorItem.n(value, index, position);
		}

		public virtual void ReplaceChildren(ItemList2 list)
		{
			children = list;
		}

		/// <summary>
		/// In hash mode the name is used as given, without spec parsing, and a null value removes
		/// the attribute.
		/// </summary>
		public virtual void SetAttributeValue(string name, string value)
		{
			if (hashBased)
			{
				hashItem.SetSingleValue(name, value);
			}
			else
			{
				this.vectorItem.O(name, value, -1);
			}
		}

		/// <summary>
		/// Does nothing on a vector-backed item.
		/// </summary>
		public virtual void SetHashAttribute(string name, string value)
		{
			if (hashBased)
			{
				hashItem.SetSingleValue(name, value);
			}
		}

		/// <summary>
		/// In hash mode the list object is stored as given, and a null list removes the attribute.
		/// </summary>
		public virtual void SetAttributeValues(string name, ValueList values)
		{
			if (hashBased)
			{
				hashItem.SetValueList(name, values);
			}
			else
			{
				this.vectorItem.i(name, values);
			}
		}

		public void SetAttributeHash(AttributeTable table)
		{
			if (hashBased)
			{
				hashItem.SetAttributes(table);
				return;
			}
			throw new EvaluationException("rsbVectorItem", "Hashes are not supported in vector based items.");
		}

		public override string ToString()
		{
			if (hashBased)
			{
				return hashItem.ToString();
			}
			return this.vectorItem.ToString();
		}

		/// <summary>
		/// Acts only when the mode actually changes. The new store is empty and case-insensitive
		/// and the old one is discarded, so all attributes and default namespaces are lost, while
		/// children and properties are kept.
		/// </summary>
		public void SwitchMode(bool useVector)
		{
			if (hashBased != !useVector)
			{
				hashBased = !useVector;
				if (hashBased)
				{
					hashItem = new HashItem(false);
					this.vectorItem = null;
				}
				else
				{
					hashItem = null;
					this.vectorItem = new VectorItem(false);
				}
			}
		}

		public AttributeTable GetKeyIndex()
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Getting key index is not applicable for a hashtable based item.");
			}
			return this.vectorItem.L();
		}

		public void SetKeyIndex(AttributeTable table)
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Setting key index is not applicable for a hashtable based item.");
			}
			this.vectorItem.y(table);
		}

		public bool IsVectorBased()
		{
			return !hashBased;
		}

		public ValueList GetValueList()
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Getting values is not applicable for a hashtable based item.");
			}
			return this.vectorItem.B();
		}

		public void SetValueList(ValueList values)
		{
			if (hashBased)
			{
				throw new EvaluationException("rsbHashItem", "Setting values is not applicable for a hashtable based item.");
			}
			this.vectorItem.X(values);
		}

		public bool IsHashBased()
		{
			return hashBased;
		}

		/// <summary>
		/// Returns null when Sm gives null for the name or when no property has been set yet;
		/// unlike GetProperties, reading never creates the table.
		/// </summary>
		public virtual string GetProperty(string name)
		{
			string key = null;
			if ((key = AttributeNames.Sm(name)) == null)
			{
				return null;
			}
			if (properties == null)
			{
				return null;
			}
			return (string)properties.A(key);
		}

		public virtual AttributeTable GetProperties()
		{
			if (properties == null)
			{
				properties = new AttributeTable();
			}
			return properties;
		}

		/// <summary>
		/// Ignores the pair when AttributeNames.i is true for name or value, or when Sm gives null.
		/// Otherwise it creates the table on first use and stores under Sm's result, the same key
		/// GetProperty and RemoveProperty look up.
		/// </summary>
		public virtual void SetProperty(string name, string value)
		{
			if (!AttributeNames.i(name) && !AttributeNames.i(value) && (name = AttributeNames.Sm(name)) != null)
			{
				if (properties == null)
				{
					properties = new AttributeTable();
				}
				properties.F(name, value);
			}
		}

		/// <summary>
		/// Removes the entry only when the stored value equals value under ordinal string
		/// comparison; a different value leaves it in place.
		/// </summary>
		public virtual void RemoveProperty(string name, string value)
		{
			if (properties != null && !AttributeNames.i(name) && !AttributeNames.i(value) && (name = AttributeNames.Sm(name)) != null)
			{
				string current = (string)properties.A(name);
				if (current != null && current.Equals(value))
				{
					properties.Remove(name);
				}
			}
		}
	}
}
