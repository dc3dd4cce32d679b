/*
 * Captures whole JSON sub-objects or sub-arrays as single text values when their paths appear in
 * NameMap or AggregateMap, instead of splitting them into columns. OnStartElement matches the
 * current path through TrackAggregatePath and TrackMappedPath, starts a capture in Aggregates, and
 * pushes the parent key. OnEndElement feeds closing brackets and scalar keys into that capture.
 * When Aggregates.t() holds, it hands the text to Builder under the mapped column, or to
 * PendingValue for a page path. EmitValue removes each path that produces a value from
 * RemainingPaths, and aggregate tracking switches off when none are left. Each handler stores
 * exceptions in Failure and does nothing further once Failure is set.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// This class exposes a method to process a json data set into a SQL stream.
	/// </summary>
	internal partial class JsonStreamAggregates : JsonStreamIndexed
	{
		public override void InitializePaths(ItemList3<string> lonelyKeys)
		{
			base.InitializePaths(lonelyKeys);
			// Without aggregates the leftover-path table is dropped, so the RemainingPaths branch
			// of EmitValue never runs.
			if (!HasAggregates)
			{
				TrackAggregates = false;
				if (RemainingPaths != null)
				{
					RemainingPaths.Clear();
					RemainingPaths = null;
				}
			}
		}

		public override void SetNameMap(AttributeTable schemaMap)
		{
			base.SetNameMap(schemaMap);
			if (HasNameMap)
			{
				// RemainingPaths starts as a copy of every NameMap key with an empty value, and
				// EmitValue removes keys as their paths are seen.
				RemainingPaths = new AttributeTable(NameMap.O());
				AttributeEnumerator keys = NameMap.e();
				while (keys.aSY())
				{
					RemainingPaths.F((string)keys.aSa(), "");
				}
				TrackAggregates = true;
				return;
			}
			TrackAggregates = false;
		}

		public override void OnValue(string name)
		{
			if (Failure != null)
			{
				return;
			}
			base.OnValue(name);
			try
			{
				// LastValue is kept only while a capture runs (Aggregates.L() false); OnEndElement
				// appends it with its key and clears it in its finally block.
				if (!Aggregates.L())
				{
					LastValue = name;
				}
			}
			catch (Exception e)
			{
				Failure = e;
			}
		}

		public override void OnStartElement(string value)
		{
			if (Failure != null)
			{
				return;
			}
			base.OnStartElement(value);
			value = ResolveCurrentPath(value);
			string currentPath = Path.ToString();
			// A page path starts a capture even when Builder.q() is false, so the whole page value
			// can later be moved into PendingValue.
			if (!PageEmitted && PagePaths.A() > 0 && (ArrayOpened || ObjectOpened) && PathTracker.K(PagePaths, currentPath))
			{
				Aggregates.L(currentPath);
				TrackAggregates = true;
				CapturingPageValue = true;
			}
			else
			{
				if (!Builder.q() && !ForceTracking)
				{
					return;
				}
				// An array opening exactly at Builder.A()'s depth, when the level below is not
				// inside an array, is not tracked here.
				if (ArrayOpened && Path.W() == Builder.A().Length && !JsonStreamBase.IsInsideArray(Parser, Parser.H() - 1))
				{
					return;
				}
			}
			// When true, a new match may replace a capture that is already running; see the
			// Aggregates.J() resets in TrackAggregatePath and TrackMappedPath.
			bool pathComparison = UseHierarchy && Path.C(Builder.A());
			try
			{
				if (ArrayOpened || ObjectOpened)
				{
					string path = Path.ToString();
					if (HasAggregateMap)
					{
						TrackMappedPath(path, pathComparison);
						if (TrackArrayAggregates)
						{
							// The array form of the path is also matched; with indexed aggregates,
							// the element index from the parser is appended, tried, and popped
							// again with B().
							TrackMappedPath(ArrayPath.ToString(), false);
							if (TrackIndexedAggregates)
							{
								ArrayPath.n(Parser.A(Parser.H() - 1));
								TrackMappedPath(ArrayPath.ToString(), false);
								ArrayPath.B();
							}
						}
						PushParentKey();
					}
					if (TrackAggregates)
					{
						TrackAggregatePath(path, pathComparison);
						PushParentKey();
					}
				}
				return;
			}
			catch (Exception exception)
			{
				Failure = exception;
				return;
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
				if (!Aggregates.L())
				{
					// A closing bracket is fed to the capture (A for ']', H for '}'). If the
					// capture then reports done through t(), its text goes to PendingValue when it
					// is the page path, else to Builder under the AggregateMap name, else under
					// the NameMap name. J() then resets the capture.
					if (s.Equals("]"))
					{
						Aggregates.A();
						if (Aggregates.t())
						{
							if (CapturingPageValue && PathTracker.K(PagePaths, Aggregates.q()))
							{
								PendingValue = Aggregates.G();
								CapturingPageValue = false;
							}
							else if (HasAggregateMap && AggregateMap.ContainsKey(Aggregates.q()))
							{
								Builder.i(Aggregates.q(), (string)AggregateMap.A(Aggregates.q()), Aggregates.G());
							}
							else
							{
								Builder.i(Aggregates.q(), (string)NameMap.A(Aggregates.q()), Aggregates.G());
							}
							Aggregates.J();
							PendingArray = false;
						}
					}
					else if (s.Equals("}"))
					{
						Aggregates.H();
						if (Aggregates.t())
						{
							if (CapturingPageValue && PathTracker.K(PagePaths, Aggregates.q()))
							{
								PendingValue = Aggregates.G();
								CapturingPageValue = false;
							}
							else if (HasAggregateMap && AggregateMap.ContainsKey(Aggregates.q()))
							{
								Builder.i(Aggregates.q(), (string)AggregateMap.A(Aggregates.q()), Aggregates.G());
							}
							else
							{
								Builder.i(Aggregates.q(), (string)NameMap.A(Aggregates.q()), Aggregates.G());
							}
							Aggregates.J();
						}
					}
					else if (StringUtil.aYV(s) || Parser.B() != 0 && Parser.B() != 1)
					{
						if (!Aggregates.t())
						{
							Aggregates.L(s, LastValue);
							PendingAggregate = true;
						}
					}
				}
				base.OnEndElement(name);
			}
			catch (Exception exception)
			{
				Failure = exception;
			}
			finally
			{
				// Cleared in finally so a value or pending flag never carries into the next
				// element, even after an exception.
				LastValue = null;
				PendingAggregate = false;
			}
		}

		protected internal override void EmitValue(string column)
		{
			// This value was also appended to a capture. With indexed keys it is written under the
			// index-suffixed ArrayPath and NestedArrayPath keys. Otherwise it goes to the base
			// emitter only when the array path is not an aggregate key.
			if (PendingAggregate && StringUtil.aYV(column))
			{
				if (TrackAggregates && HasIndexedKeys)
				{
					int i = Parser.H() - 1;
					ArrayPath.n(Parser.A(i));
					string key1 = ArrayPath.ToString();
					ArrayPath.B();
					if (NameMap.ContainsKey(key1))
					{
						Builder.i(key1, (string)NameMap.A(key1), CurrentValue);
					}
					i = Parser.H() - 1;
					NestedArrayPath.n(Parser.A(i));
					string key2 = NestedArrayPath.ToString();
					NestedArrayPath.B();
					if (NameMap.ContainsKey(key2))
					{
						Builder.i(key2, (string)NameMap.A(key2), CurrentValue);
						return;
					}
				}
				else if (AggregateMap != null && !AggregateMap.ContainsKey(ArrayPath.ToString()))
				{
					base.EmitValue(column);
				}
				return;
			}
			else if (TrackAggregates && !TrackingSuspended && TrackAggregates && RemainingPaths != null && RemainingPaths.O() > 0)
			{
				// Every NameMap path reached here is removed; once the count hits 0,
				// TrackAggregates goes false and later values skip this bookkeeping.
				string currentPath = Path.ToString();
				if (RemainingPaths.ContainsKey(currentPath))
				{
					RemainingPaths.Remove(currentPath);
				}
				if (HasArrayKeys)
				{
					string currentArrayPath = ArrayPath.ToString();
					if (RemainingPaths.ContainsKey(currentArrayPath))
					{
						RemainingPaths.Remove(currentArrayPath);
					}
					string currentArrayPath2 = NestedArrayPath.ToString();
					if (RemainingPaths.ContainsKey(currentArrayPath2))
					{
						RemainingPaths.Remove(currentArrayPath2);
					}
				}
				if (RemainingPaths.O() == 0)
				{
					RemainingPaths = null;
					TrackAggregates = false;
				} 
			}
			base.EmitValue(column);
		}

		private void TrackAggregatePath(string path, bool hasHierarchyPath)
		{
			// A mapped path starts a capture when none runs, when the running one is not under
			// this path, or when hierarchy forces it. In the forced case a running capture on the
			// current path is reset first.
			if (NameMap.ContainsKey(path))
			{
				if (Aggregates.L() || !Aggregates.q().StartsWith(path) || hasHierarchyPath)
				{
					if (hasHierarchyPath && !Aggregates.L() && Path.C(Aggregates.q()))
					{
						Aggregates.J();
					}
					Aggregates.L(path);
					RemainingPaths = null;
				}
			}
			else if ((hasHierarchyPath || Aggregates.L()) && (ObjectOpened || (JsonStreamBase.IsInsideArray(Parser, Parser.H() - 1))))
			{
				// Inside an object or array element, a "path/" + WildcardToken key in NameMap also
				// counts as a match for the container.
				if (NameMap.ContainsKey(path + "/" + JsonStreamBase.WildcardToken))
				{
					path = path + "/" + JsonStreamBase.WildcardToken;
					if (hasHierarchyPath && !Aggregates.L() && PathTracker.P(path, Aggregates.q()))
					{
						Aggregates.J();
					}
					Aggregates.L(path);
					RemainingPaths = null;
				}
			}
			// Array-form and nested-array-form paths can also start a capture, unless the running
			// capture already relates to them by PathTracker.P.
			if (HasArrayKeys)
			{
				string arrayPath = ArrayPath.ToString();
				if (NameMap.ContainsKey(arrayPath))
				{
					if (Aggregates.L() || !PathTracker.P(Aggregates.q(), arrayPath))
					{
						Aggregates.L(arrayPath);
						// Starting any capture sets RemainingPaths to null, which ends the
						// early-stop tracking in EmitValue.
						RemainingPaths = null;
					}
				}
				string arrayOfArraysPath = NestedArrayPath.ToString();
				if (NameMap.ContainsKey(arrayOfArraysPath))
				{
					if (Aggregates.L() || !PathTracker.P(Aggregates.q(), arrayOfArraysPath))
					{
						Aggregates.L(arrayOfArraysPath);
						RemainingPaths = null;
					}
				}
			}
		}

		private void PushParentKey()
		{
			if (!Aggregates.L())
			{
				if (ArrayOpened)
				{
					// The key two parser levels up is the name holding the new container; arrays
					// pass it through v and objects through J.
					Aggregates.v(ResolvePathAt(Parser.H() - 2, null));
					return;
				}
				else if (ObjectOpened)
				{
					Aggregates.J(ResolvePathAt(Parser.H() - 2, null));
				}
			}
		}

		/// <summary>
		/// Same start rule as TrackAggregatePath, but it checks only AggregateMap and has no
		/// wildcard or array-form fallback.
		/// </summary>
		private void TrackMappedPath(string path, bool hasMaximumPathSubobject)
		{
			if (AggregateMap.ContainsKey(path) && (Aggregates.L() || !PathTracker.P(Aggregates.q(), path)))
			{
				if (hasMaximumPathSubobject && !Aggregates.L() && Path.C(Aggregates.q()))
				{
					Aggregates.J();
				}
				Aggregates.L(path);
			}
		}
	}
}
