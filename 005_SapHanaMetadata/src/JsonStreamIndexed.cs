/*
 * Adds array-index awareness to the JSON stream. ArrayPath, and NestedArrayPath when
 * TrackNestedArrays is set, follow the parser path with element indexes, so NameMap keys
 * containing '[' or ending in ']' can match single elements. SetNameMap scans the keys to set
 * HasIndexedKeys and HasArrayKeys. The start and end handlers keep the index paths in step with
 * the parser, and EmitValue writes matching values to Builder. With indexing on, WriteIndexEntry
 * adds counter columns per object, and FlushPending moves finished rows into Context or Output,
 * possibly adding one final @isoutervalue row.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// This class exposes a method to process a json data set into a SQL stream.
	/// </summary>
	internal partial class JsonStreamIndexed : JsonStream
	{
		public override void SetNameMap(AttributeTable schemaMap)
		{
			base.SetNameMap(schemaMap);
			if (HasNameMap)
			{
				AttributeEnumerator keys = NameMap.e();
				while (keys.aSY())
				{
					string key = (string)keys.aSa();
					// For example "a/b[0]" sets both flags, while "[x" sets neither, since it has
					// no closing bracket and its '[' is at position 0.
					if (!HasIndexedKeys && key.EndsWith("]"))
					{
						HasIndexedKeys = true;
					}
					if (!HasArrayKeys && key.IndexOf('[') > 0)
					{
						HasArrayKeys = true;
					}
				}
			}
		}

		public override void SetIgnoreCase(bool v)
		{
			base.SetIgnoreCase(v);
			ArrayPath.F(v);
			NestedArrayPath.F(v);
		}

		public override void OnStartElement(string value)
		{
			if (Failure != null)
			{
				return;
			}
			base.OnStartElement(value);
			value = ResolveCurrentPath(value);
			// NestedArrayPath is updated before the Builder.q() check, so it stays in step even
			// when no row is being built.
			if (TrackNestedArrays)
			{
				try
				{
					UpdateNestedArrayPath(value, ArrayOpened, ObjectOpened);
				}
				catch (Exception exception)
				{
					Failure = exception;
					return;
				}
			}
			if (!Builder.q())
			{
				return;
			}
			try
			{
				UpdateArrayPath(value, ArrayOpened, ObjectOpened);
				if (IndexingEnabled && ObjectOpened)
				{
					OnStackChanged();
				}
			}
			catch (Exception exception)
			{
				Failure = exception;
			}
		}

		public override void OnEndElement(string name)
		{
			if (Failure != null)
			{
				return;
			}
			string s = ResolveCurrentPath(name);
			try
			{
				// At or above the builder depth, a scalar end resets ArrayPath to a copy of Path
				// through the final branch of UpdateArrayPath.
				if (StringUtil.aYV(s) && ArrayPath.W() <= Builder.A().Length)
				{
					UpdateArrayPath(s, false, false);
				}
				base.OnEndElement(name);
				if (!StringUtil.aYV(s))
				{
					// Named ends pop one level from the index paths after the base handler runs,
					// undoing the push made in OnStartElement.
					ArrayPath.B();
					if (TrackNestedArrays)
					{
						NestedArrayPath.B();
					}
				}
			}
			catch (Exception exception)
			{
				Failure = exception;
			}
		}

		protected internal override void EmitValue(string column)
		{
			if (HasIndexedKeys && StringUtil.aYV(column))
			{
				// The current element index is appended, looked up in NameMap, and removed again,
				// so the index paths are unchanged afterwards.
				int i = Parser.H() - 1;
				ArrayPath.n(Parser.A(i));
				string key1 = ArrayPath.ToString();
				ArrayPath.B();
				if (NameMap.ContainsKey(key1))
				{
					Builder.i(key1, (string)NameMap.A(key1), CurrentValue);
				}
				if (TrackNestedArrays)
				{
					NestedArrayPath.n(Parser.A(i));
					string key2 = NestedArrayPath.ToString();
					NestedArrayPath.B();
					if (NameMap.ContainsKey(key2))
					{
						Builder.i(key2, (string)NameMap.A(key2), CurrentValue);
					}
				}
			}
			if (HasArrayKeys)
			{
				string arrayPath = ArrayPath.ToString();
				if (NameMap.ContainsKey(arrayPath))
				{
					Builder.i(arrayPath, (string)NameMap.A(arrayPath), CurrentValue);
					if (ArrayPath.v() && arrayPath.Length != Path.W())
					{
						base.StoreValue(column, true);
					}
					// A NameMap match on the array path ends handling here, so the plain ArrayPath
					// entry below is not written.
					return;
				}
				else if (TrackNestedArrays)
				{
					string arrayOfArraysPath = NestedArrayPath.ToString();
					if (NameMap.ContainsKey(arrayOfArraysPath))
					{
						Builder.i(arrayOfArraysPath, (string)NameMap.A(arrayOfArraysPath), CurrentValue);
						if (NestedArrayPath.v() && arrayOfArraysPath.Length != Path.W())
						{
							base.StoreValue(column, true);
						}
						return;
					}
				}
			}
			if (CollectValues && Builder.q())
			{
				// Values under a repeat path go to the base emitter; otherwise the value is keyed
				// by ArrayPath unless NameMap owns that key.
				if (HasRepeatPaths && RepeatPaths.Contains(Builder.A()))
				{
					base.EmitValue(column);
					return;
				}
				string currentPath = ArrayPath.ToString();
				if (!HasNameMap || !NameMap.ContainsKey(currentPath))
				{
					Builder.e(currentPath, CurrentValue);
				}
			}
			base.StoreValue(column, true);
		}

		protected internal override void FlushPending()
		{
			bool addBlankRow = false;
			ValueList olrItem = null;
			// Each ready row fills Context's ConnectionInfo with Builder's values and column
			// table. In IndexMode 2 with an outer prefix, a row whose inner index column is
			// missing or empty is held in olrItem instead of being sent; only the last such row
			// survives.
			while (Builder.i())
			{
				EmitPage();
				ConnectionInfo result = Context.VZ();
				result.Zd(true);
				result.ZV(Builder.y());
				result.ZE(Builder.e());
				if (IndexMode == 2 && !StringUtil.aYV(OuterIndexPrefix))
				{
					if (OuterIndexColumn < 0 || StringUtil.aYV(result.Zo(OuterIndexColumn)))
					{
						olrItem = result.hT() as ValueList;
						continue;
					}
				}
				addBlankRow = true;
				if (Output == null)
				{
					Context.hY();
				}
				else
				{
					Output.O(Context);
				}
			}
			// If no row was sent and the stream has ended, one more row is produced flagged
			// @isoutervalue = "true", reusing the held row's values or a fresh Builder row.
			if (!addBlankRow && IsEndOfStream && EmitOuterValue)
			{
				ConnectionInfo result = Context.VZ();
				result.Zd(true);
				if (olrItem != null)
				{
					AttributeTable data = Builder.e();
					int outerValueIndex;
					if (data.ContainsKey("@isoutervalue"))
					{
						outerValueIndex = (int)data.A("@isoutervalue");
					}
					else
					{
						// The flag column is added once, at the end of the column table. For
						// example, with 4 columns it gets index 4, and olrItem is padded with
						// nulls to 5 entries before the flag is set.
						outerValueIndex = data.O();
						data.F("@isoutervalue", data.O());
					}
					while (olrItem.H() <= outerValueIndex)
					{
						olrItem.Add(null);
					}
					olrItem.v(outerValueIndex, "true");
					result.ZV(olrItem);
				}
				else
				{
					Builder.i("/json/@isoutervalue", "@isoutervalue", "true");
					Builder.G();
					result.ZV(Builder.y());
				}
				result.ZE(Builder.e());
				if (Output == null)
				{
					Context.hY();
				}
				else
				{
					Output.O(Context);
				}
			}
		}

		private void UpdateArrayPath(string value, bool hasMaximumPathObjectOrValueIndex, bool key1)
		{
			// Below the builder depth, a container start appends the parent's index when the
			// parent level is '[' and otherwise calls q(), while a key start pushes its name. At
			// or above that depth, only a container nested in an array gets the index step;
			// anything else resets ArrayPath to Path.
			if (ArrayPath.W() > Builder.A().Length)
			{
				if (hasMaximumPathObjectOrValueIndex || key1)
				{
					int i = Parser.H() - 2;
					if (Parser.i(i).Equals("["))
					{
						ArrayPath.n(Parser.A(i));
					}
					else
					{
						ArrayPath.q();
					}
				}
				else
				{
					ArrayPath.H(value);
				}
			}
			else
			{
				if (hasMaximumPathObjectOrValueIndex && JsonStreamBase.IsNestedInArray(Parser, Parser.H() - 1))
				{
					int i = Parser.H() - 2;
					if (Parser.i(i).Equals("["))
					{
						ArrayPath.n(Parser.A(i));
					}
					else
					{
						ArrayPath.q();
					}
					return;
				}
				ArrayPath.u();
				ArrayPath.t(Path.ToString());
			}
		}

		private void UpdateNestedArrayPath(string value, bool hasMaximumPathObjectOrValueIndex, bool key1)
		{
			// Any container start appends the parent's index, or calls q() when the parent is not
			// '['; a key start pushes its name. Unlike UpdateArrayPath, there is no builder-depth
			// test.
			if (hasMaximumPathObjectOrValueIndex && JsonStreamBase.IsNestedInArray(Parser, Parser.H() - 1))
			{
				int i = Parser.H() - 2;
				if (Parser.i(i).Equals("["))
				{
					NestedArrayPath.n(Parser.A(i));
				}
				else
				{
					NestedArrayPath.q();
				}
				return;
			}
			if (hasMaximumPathObjectOrValueIndex || key1)
			{
				int i = Parser.H() - 2;
				if (Parser.i(i).Equals("["))
				{
					NestedArrayPath.n(Parser.A(i));
				}
				else
				{
					NestedArrayPath.q();
				}
				return;
			}
			NestedArrayPath.H(value);
		}

		protected internal override void OnStackChanged()
		{
			WriteIndexEntry(false);
		}

		protected internal void WriteIndexEntry(bool hasMaximumPathObjectOrValueIndex)
		{
			if (!IndexingEnabled || IndexMode == 0)
			{
				return;
			}
			// Index columns are written only when ArrayPath is exactly at Builder.A()'s depth, or
			// when Builder.A() is a repeat path.
			if (!(ArrayPath.W() == Builder.A().Length || (HasRepeatPaths && RepeatPaths.Contains(Builder.A()))))
			{
				return;
			}
			if (IndexMode == 2)
			{
				// IndexCounters[0] counts outer entries at BasePathLength, and IndexCounters[1]
				// counts inner entries at row depth. Both are written as columns, and shorter
				// paths are ignored.
				PathTracker placeholderBuffer = (ArrayPath.W() == 0 && HasRepeatPaths) ? Path : ArrayPath;
				string arrayPath = placeholderBuffer.ToString();
				int arrayPathLength = arrayPath.Length;
				if (arrayPathLength < BasePathLength)
				{
					return;
				}
				if (arrayPathLength == BasePathLength)
				{
					IndexCounters[0]++;
					return;
				}
				// A true argument lets a path two characters shorter count as row depth;
				// OnStackChanged always passes false.
				if (arrayPath.Length + (hasMaximumPathObjectOrValueIndex ? 2 : 0) == Builder.A().Length)
				{
					if (!StringUtil.aYV(OuterIndexPrefix))
					{
						placeholderBuffer.H(OuterIndexPrefix + IndexColumnName);
						string tryOuterPlaceholder = placeholderBuffer.ToString();
						placeholderBuffer.B();
						if (NameMap.ContainsKey(tryOuterPlaceholder))
						{
							Builder.i(tryOuterPlaceholder, (string)NameMap.A(tryOuterPlaceholder), StringUtil.aYN(IndexCounters[0]));
						}
						else
						{
							Builder.i(tryOuterPlaceholder, OuterIndexPrefix + IndexColumnName, StringUtil.aYN(IndexCounters[0]));
						}
					}
					IndexCounters[1]++;
					placeholderBuffer.H(IndexColumnName);
					string tryPlaceholder = placeholderBuffer.ToString();
					placeholderBuffer.B();
					if (NameMap.ContainsKey(tryPlaceholder))
					{
						string placeholder = (string)NameMap.A(tryPlaceholder);
						Builder.i(tryPlaceholder, placeholder, StringUtil.aYN(IndexCounters[1]));
						// The first time the inner index column appears in the column table, its
						// position is saved in OuterIndexColumn, which FlushPending uses to hold
						// back rows whose value there is empty.
						if (OuterIndexColumn < 0 && Builder.e().ContainsKey(placeholder))
						{
							OuterIndexColumn = (int)Builder.e().A(placeholder);
						}
					}
					else
					{
						Builder.i(tryPlaceholder, IndexColumnName, StringUtil.aYN(IndexCounters[1]));
						if (OuterIndexColumn < 0 && Builder.e().ContainsKey(IndexColumnName))
						{
							OuterIndexColumn = (int)Builder.e().A(IndexColumnName);
						}
					}
				}
				else
				{
					// For other lengths the keys are built from the PathTracker.s form of the
					// path, and only when Builder.A() relates to it by PathTracker.P.
					string t = PathTracker.s(arrayPath, IgnoreCase);
					if (PathTracker.P(Builder.A(), t))
					{
						if (!StringUtil.aYV(OuterIndexPrefix))
						{
							string key1 = Builder.A() + "/" + PathTracker.H(OuterIndexPrefix + IndexColumnName, IgnoreCase);
							if (NameMap.ContainsKey(key1))
							{
								Builder.i(key1, (string)NameMap.A(key1), StringUtil.aYN(IndexCounters[0]));
							}
							else
							{
								Builder.i(key1, OuterIndexPrefix + IndexColumnName, StringUtil.aYN(IndexCounters[0]));
							}
						}
						IndexCounters[1]++;
						string key2 = t + "/" + PathTracker.H(IndexColumnName, IgnoreCase);
						if (NameMap.ContainsKey(key2))
						{
							string placeholder = (string)NameMap.A(key2);
							Builder.i(key2, placeholder, StringUtil.aYN(IndexCounters[1]));
							if (OuterIndexColumn < 0 && Builder.e().ContainsKey(placeholder))
							{
								OuterIndexColumn = (int)Builder.e().A(placeholder);
							}
						}
						else
						{
							Builder.i(key2, IndexColumnName, StringUtil.aYN(IndexCounters[1]));
							if (OuterIndexColumn < 0 && Builder.e().ContainsKey(IndexColumnName))
							{
								OuterIndexColumn = (int)Builder.e().A(IndexColumnName);
							}
						}
					}
				}
				return;
			}
			if (IndexMode == 1)
			{
				int placeholderIndex;
				// Each distinct Builder.A() gets a slot on first sight: the next number from
				// IndexSlots.G(), a counter of 0, and a column name built from the path,
				// NameSeparator and IndexColumnName. With repeat paths, a name clash with an
				// earlier slot is renamed through JsonPathColumnNames.R.
				if (!IndexSlots.ContainsKey(Builder.A()))
				{
					placeholderIndex = IndexSlots.G();
					if (placeholderIndex >= IndexCounters.Length)
					{
						GrowIndexSlots();
					}
					IndexSlots.v(Builder.A(), placeholderIndex);
					IndexCounters[placeholderIndex] = 0;
					IndexNames[placeholderIndex] = JsonPathColumnNames.K(Builder.A(), NameSeparator, HasRepeatPaths) + NameSeparator + IndexColumnName;
					if (HasRepeatPaths)
					{
						for (int i = placeholderIndex - 1; i >= 0; i--)
						{
							if (IndexNames[placeholderIndex].Equals(IndexNames[i]))
							{
								IndexNames[placeholderIndex] = JsonPathColumnNames.R(Builder.A(), NameSeparator, HasRepeatPaths, true) + NameSeparator + IndexColumnName;
								break;
							}
						}
					}
				}
				else
				{
					placeholderIndex = IndexSlots.i(Builder.A());
				}
				// Counters are incremented before writing, so the first object under a path is
				// numbered 1.
				IndexCounters[placeholderIndex]++;
				string tryplaceholder;
				if (HasRepeatPaths && RepeatPaths.Contains(Builder.A()))
				{
					tryplaceholder = Builder.A() + "/" + IndexColumnName;
				}
				else
				{
					ArrayPath.H(IndexColumnName);
					tryplaceholder = ArrayPath.ToString();
					ArrayPath.B();
				}
				if (NameMap.ContainsKey(tryplaceholder))
				{
					Builder.i(tryplaceholder, (string)NameMap.A(tryplaceholder), StringUtil.aYN(IndexCounters[placeholderIndex]));
				}
				else
				{
					Builder.i(tryplaceholder, IndexNames[placeholderIndex], StringUtil.aYN(IndexCounters[placeholderIndex]));
				}
			}
		}

		private void GrowIndexSlots()
		{
			// Doubles both arrays, for example from 8 to 16, copying the IndexSlots.G() used
			// entries. It is called before a new slot number reaches the current length.
			int i = IndexCounters.Length * 2;
			int[] pos = new int[i];
			string[] placeholders = new string[i];
			for (int j = 0; j < IndexSlots.G(); j++)
			{
				pos[j] = IndexCounters[j];
				placeholders[j] = IndexNames[j];
			}
			IndexCounters = pos;
			IndexNames = placeholders;
		}
	}
}
