/*
 * Parses an include directive from a DOM node's attributes and runs the referenced script when
 * executed. The constructor accepts only file/document, resolvelocal and language attributes, and
 * may resolve the script right away. Execute brackets ExecuteInclude with context calls;
 * ExecuteInclude evaluates the file expression, resolves the script, caps nesting depth, and
 * pushes and pops a context stack around the run. When a language is set, execution does nothing
 * and LoadSource supplies the raw file text. Resolved scripts and loaded text share one
 * per-instance cache.
 */
using System;

namespace SapHana.Metadata
{
	internal sealed class IncludeDirective : DirectiveBase
	{
		public IncludeDirective(DomNode domNode)
		{
			this.node = domNode;
			this.sourceName = Info.H(domNode);
			this.basePath = this.node.kby.kbm;
			AttributeEnumerator enumerator = this.node.Y.P();
			// Records resolvelocal=true; it is acted on only after every attribute has been read.
			bool flag = false;
			while (enumerator.aSY())
			{
				AttributeInfo attribute = (AttributeInfo)enumerator.aSa();
				string text = attribute.H();
				string text2 = attribute.C();
				// file/document are matched case-insensitively by prefix, while resolvelocal and
				// language are case-sensitive prefixes; any other name throws.
				if (text.ToLower().StartsWith("file") || text.ToLower().StartsWith("document"))
				{
					this.fileExpression = new ExpressionValue(text2, this.node);
				}
				else if (text.StartsWith("resolvelocal"))
				{
					if (string.Equals(text2.ToLower(), "true"))
					{
						flag = true;
					}
				}
				else
				{
					if (!text.StartsWith("language"))
					{
						throw new IncludeException(this.GetSourceName(), "Unknown attribute " + text + ".", this.node);
					}
					this.language = text2;
				}
			}
			// A language without a non-empty file expression is rejected.
			if (this.language != null && (this.fileExpression == null || this.fileExpression.ToString().Equals("")))
			{
				throw new IncludeException(this.GetSourceName(), "The file to be included must be specified when language is set.", this.node);
			}
			// Eager resolution uses the unevaluated expression text and forces the directive's
			// base path as the script's base.
			if (flag && this.language == null && this.fileExpression != null)
			{
				ScriptResult result = this.ResolveScript(null, this.fileExpression.ToString(), true);
				if (result != null)
				{
					this.node.D().kbx = result.aMI();
				}
			}
		}

		public void Execute(ExecutionContext context)
		{
			// A language-set include is never executed here.
			if (this.language != null)
			{
				return;
			}
			context.fL(this.node.kbu);
			context.t(this);
			try
			{
				IncludeDirective.ExecuteInclude(this, context);
			}
			catch (EvaluationException ex)
			{
				// The context is notified of the evaluation failure before it is rethrown; B still
				// runs in finally.
				context.K(this, ex);
				throw;
			}
			finally
			{
				context.B(this);
			}
		}

		public static void ExecuteInclude(IncludeDirective directive, ExecutionContext context)
		{
			if (directive.language != null)
			{
				return;
			}
			// Unlike the constructor, the file expression is evaluated against the runtime
			// context.
			ScriptResult result = directive.ResolveScript(context, directive.fileExpression.q(context), false);
			if (result == null)
			{
				return;
			}
			// The check runs before the push, so it throws once the stack already holds 201
			// entries, for example from a script that includes itself.
			if (context.kej.r.q() > 200)
			{
				throw new IncludeException(directive.GetSourceName(), "Unable to include file because scripts circular references.", directive.node);
			}
			context.kej.r.i(result.aMI());
			try
			{
				result.aSo(context);
			}
			finally
			{
				// Pops the entry pushed above even if the script throws.
				context.kej.r.i();
			}
		}

		public string GetLanguage()
		{
			return this.language;
		}

		public string LoadSource()
		{
			string text = AttributeNames.J(null, this.basePath, this.fileExpression.ToString());
			// Cached by the combined path, so repeated calls read the file once.
			if (this.cache.ContainsKey(text))
			{
				return (string)this.cache.A(text);
			}
			string text2 = null;
			try
			{
				text2 = AttributeNames.uu(null, text);
			}
			catch (EvaluationException ex)
			{
				throw new IncludeException(this.GetSourceName(), "Unable to read the file specified in include." + ErrorFormatter.A(ex), this.node);
			}
			this.cache.F(text, text2);
			return text2;
		}

		private ScriptResult ResolveScript(ExecutionContext context, string text, bool useBasePath)
		{
			string text2 = text;
			try
			{
				string concreteDocRefName = text2;
				// The cache key is the unresolved text, so the same text returns the same result
				// regardless of context.
				if (this.cache.ContainsKey(text))
				{
					return (ScriptResult)this.cache.A(text);
				}
				if (text2 != null && !text2.Equals(""))
				{
					string concreteDocRefSchemaName = this.basePath;
					if (text2.StartsWith("compiled://"))
					{
						text2 = StringHelper2.F(text2, "compiled://".Length);
					}
					// Paths containing '~' are resolved by uS, which also replaces the name passed
					// to i; other paths are joined to the base path when one exists.
					if (text2.IndexOf('~') != -1)
					{
						concreteDocRefName = (text2 = AttributeNames.uS(context, text2));
					}
					else if (concreteDocRefSchemaName != null)
					{
						text2 = AttributeNames.J(context, concreteDocRefSchemaName, text2);
					}
					string text3 = text2;
					string text4 = AttributeNames.e(text2);
					if (useBasePath)
					{
						text4 = concreteDocRefSchemaName;
					}
					ScriptResult result = null;
					// Lookup order: B first only when option 1 is set, then i, then B, and finally
					// a newly built CompiledScript initialised by n().
					if (ScriptOptions.C(1))
					{
						result = AttributeNames.B(context, text3, text4);
					}
					if (result == null)
					{
						result = AttributeNames.i(context, text2, this.basePath, concreteDocRefName);
					}
					if (result == null)
					{
						result = AttributeNames.B(context, text3, text4);
					}
					if (result == null)
					{
						CompiledScript compiled = new CompiledScript(text3, text4);
						compiled.n();
						result = compiled;
					}
					// Links this node and the compiled script's root node to each other.
					if (result is CompiledScript && this.node != null)
					{
						DomNode included = ((CompiledScript)(object)result).K;
						this.node.G(included);
						included.u(this.node);
					}
					this.cache.F(text, result);
					return result;
				}
			}
			catch (Exception ex)
			{
				// Any failure is reported with the path as far as it had been rewritten.
				throw new IncludeException(this.GetSourceName(), "Could not include file " + text2 + ". " + ErrorFormatter.A(ex), this.node);
			}
			// Reached only for null or empty text.
			return null;
		}

		public string GetSourceName()
		{
			return this.sourceName;
		}

		public void WriteTo(CodeWriter writer)
		{
			// Writers other than CSharpWriter receive only the source name.
			if (writer is CSharpWriter)
			{
				this.WriteCSharp((CSharpWriter)writer);
				return;
			}
			writer.aSQ(this.GetSourceName());
		}

		private void WriteCSharp(CSharpWriter writer)
		{
			if (this.node != null)
			{
				writer.aSb(this.node).O();
			}
			// Emits a call to RSBIncludeKeyWord.Exec with the source name, file expression,
			// language and a working-directory call.
			writer.aMh("RSBIncludeKeyWord").aMh(".Exec(");
			writer.L("RSBIncludeKeyWord", new object[]
			{
				this.GetSourceName(),
				this.fileExpression,
				this.language,
				"getWorkingDirectory()"
			}).aMh(", ");
			writer.D().aMh(")").F();
		}

		private string sourceName;

		private DomNode node;

		private ExpressionValue fileExpression;

		private string language;

		private string basePath;

		private AttributeTable cache = new AttributeTable();

		/// <summary>
		/// Supplies the directive names; the constructor derives sourceName from it.
		/// </summary>
		internal static DirectiveInfo Info = new DirectiveInfo("include", "rsb:include", "api:include", "arc:include", Array.Empty<string>());
	}
}
