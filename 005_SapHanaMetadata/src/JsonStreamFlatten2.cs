/*
 * Flattens JSON into path/value pairs collected in Builder, which GetFlattened returns, and
 * refuses a name map. A container deeper than Builder.A() is captured as text in Containers, and
 * ContainerTypes can record "object" or "array" for it. ElementPath adds index-suffixed element
 * entries, limited by ArrayLimit. OnValue appends scalar text to ValueBuffer while a capture runs,
 * and OnEndElement closes brackets and reports finished captures through AddElement. ValueBuffer
 * is reset after every end event.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// This class exposes a method to process a json data set into a SQL stream.
	/// </summary>
	internal partial class JsonStreamFlatten2 : JsonStream
	{
		public override IndexMap<string, string> GetFlattened()
		{
			return Builder.W();
		}

		public override void SetNameMap(AttributeTable schemaMap)
		{
			throw new EvaluationException("JsonStreamFlatten", "ElementMap is not available here.  Please use JsonStream, JsonStreamIndexed or JsonStreamAggregates");
		}

		public override void SetIgnoreCase(bool v)
		{
			base.SetIgnoreCase(v);
			// ElementPath must match keys with the same case rule as the base paths.
			ElementPath.F(v);
		}

		public override void OnValue(string name)
		{
			base.OnValue(name);
			try
			{
				if (!Containers.L())
				{
					ValueBuffer.acM(name);
				}
			}
			catch (Exception exception)
			{
				Failure = exception;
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
			if (!Builder.q())
			{
				return;
			}
			// With repeat paths, an array at exactly Builder.A()'s depth is skipped here.
			if (HasRepeatPaths && (ArrayOpened && Path.W() == Builder.A().Length))
			{
				return;
			}
			try
			{
				if (Containers.L())
				{
					if (ObjectOpened && !IgnoreObjects)
					{
						// Only containers below the builder path start a capture; objects are
						// skipped entirely when IgnoreObjects is set.
						if (Path.W() > Builder.A().Length)
						{
							string path = Path.ToString();
							Containers.L(path);
							if (EmitTypes)
							{
								ContainerTypes.v(path, "object");
							}
						}
					}
					else if (ArrayOpened && Path.W() > Builder.A().Length)
					{
						string path = Path.ToString();
						Containers.L(path);
						if (EmitTypes)
						{
							ContainerTypes.v(path, "array");
						}
						if (ArraysAllowed())
						{
							// ElementPath either pushes the parent's key, when it already holds a
							// path, or is set to this array path to begin element naming.
							if (ElementPath.W() > 0)
							{
								ElementPath.H(ResolvePathAt(Parser.H() - 2, null));
							}
							else
							{
								ElementPath.t(path);
							}
						}
					}
				}
				else if (ElementPath.W() > 0)
				{
					if (ArrayOpened || ObjectOpened)
					{
						// i moves down through levels where IsInsideArray holds, and the index
						// Parser.A(i) at the level reached is checked against ArrayLimit.
						int i  = Parser.H() - 2;
						while (JsonStreamBase.IsInsideArray(Parser, i))
						{
							i--;
						}
						if (WithinLimit(Parser.A(i)))
						{
							if (Parser.i(i).Equals("["))
							{
								ElementPath.n(Parser.A(i));
							}
							else
							{
								ElementPath.q();
							}
							if (Containers.v() < 2)
							{
								if (ObjectOpened && !IgnoreObjects)
								{
									string ka = ElementPath.ToString();
									Containers.L(ka);
									if (EmitTypes)
									{
										ContainerTypes.v(ka, "object");
									}
								}
								else if (ArrayOpened && ArraysAllowed())
								{
									string ka = ElementPath.ToString();
									Containers.L(ka);
									if (EmitTypes)
									{
										ContainerTypes.v(ka, "array");
									}
								}
							}
						}
						else
						{
							// When the element index exceeds ArrayLimit, q() is called instead of
							// appending the index.
							ElementPath.q();
						}
					}
					else
					{
						ElementPath.H(value);
					}
				}
				if (!Containers.L())
				{
					if (ArrayOpened)
					{
						Containers.v(ResolvePathAt(Parser.H() - 2, null));
					}
					else if (ObjectOpened)
					{
						Containers.J(ResolvePathAt(Parser.H() - 2, null));
					}
				}
			}
			catch (Exception exception)
			{
				Failure = exception;
			}
		}

		public override void OnEndElement(string name)
		{
			try
			{
				string s = ResolveCurrentPath(name);
				bool s2 = StringUtil.aYV(s);
				if (!Containers.L())
				{
					if (s.Equals("]"))
					{
						Containers.A();
						if (Containers.t())
						{
							AddElement(Containers.q(), Containers.G());
							Containers.J();
							PendingArray = false;
						}
					}
					else if (s.Equals("}"))
					{
						Containers.H();
						if (Containers.t())
						{
							AddElement(Containers.q(), Containers.G());
							Containers.J();
						}
					}
					else if (s2 || (Parser.B() != 0 && Parser.B() != 1))
					{
						if (Containers.v() < 2)
						{
							if (ElementPath.W() > 0)
							{
								if (s2)
								{
									// A scalar array member gets its index appended to ElementPath
									// for one entry; the index is popped straight away.
									int i = Parser.A(Parser.H() - 1);
									if (WithinLimit(i))
									{
										ElementPath.n(i);
										AddElement(ElementPath.ToString(), CurrentValue);
										ElementPath.B();
									}
								}
								else
								{
									AddElement(ElementPath.ToString(), CurrentValue);
								}
							}
						}
						if (!Containers.t())
						{
							// The key and the buffered value text are appended to the open capture
							// unless it already reports done.
							Containers.L(s, ValueBuffer.ToString());
						}
					}
				}
				else if (s2 && Path.W() == Builder.A().Length)
				{
					// With no capture running, a scalar directly under the builder path is
					// reported under Path plus its element index when within ArrayLimit.
					int i = Parser.A(Parser.H() - 1);
					if (WithinLimit(i))
					{
						Path.n(i);
						AddElement(Path.ToString(), CurrentValue);
						Path.B();
					}
				}
				// Only named ends pop ElementPath; scalar members already removed their temporary
				// index.
				if (!s2)
				{
					ElementPath.B();
				}
				base.OnEndElement(name);
			}
			catch (Exception exception)
			{
				Failure = exception;
			}
			finally
			{
				ValueBuffer.J(0);
			}
		}

		protected internal override void EmitValue(string column)
		{
			string path = Path.ToString();
			// A page-path value is kept in PendingValue whatever else happens; the value itself
			// reaches Builder only when no capture is running.
			if (!PageEmitted && PagePaths.A() > 0 && PathTracker.K(PagePaths, path))
			{
				PendingValue = CurrentValue;
			}
			if (Builder.q() && Containers.L())
			{
				Builder.e(path, CurrentValue);
			}
		}

		protected internal virtual void AddElement(string path, string value)
		{
			Builder.e(path, value);
		}

		private bool ArraysAllowed()
		{
			// ArrayLimit 0 disables array expansion.
			return ArrayLimit != 0;
		}

		private bool WithinLimit(int i)
		{
			// A negative limit means unlimited; a limit of 3 accepts indexes 0 to 2.
			return ArrayLimit < 0 || i < ArrayLimit;
		}
	}
}
