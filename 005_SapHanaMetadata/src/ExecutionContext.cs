using System;
using System.Collections.Generic;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The state of one run of a script: where its output goes (SC, replaced by fC), the services
	/// it may ask for by name (St), its variables, the stack of included scripts (kej.r), the
	/// directives being executed and the log of recoverable errors (keq).
	/// </summary>
	internal sealed class ExecutionContext
	{
		public readonly ScriptState kej = new ScriptState();
		public readonly ScriptLog keq = new ScriptLog();
		private readonly IDictionary<string, object> services;
		private readonly IDictionary<string, string> variables;
		private readonly Stack<DirectiveBase> directives = new Stack<DirectiveBase>();
		private CacheWriter output;
		private object location;

		public ExecutionContext(Stream output, IDictionary<string, object> services, IDictionary<string, string> variables)
		{
			this.output = new CacheWriter(output, null, this);
			this.services = services ?? new Dictionary<string, object>();
			this.variables = variables ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>The output the script writes to.</summary>
		public CacheWriter SC() { return this.output; }

		/// <summary>Sends the output through the writer from now on.</summary>
		public void fC(CacheWriter writer) { this.output = writer; }

		/// <summary>The service registered under the name, or null.</summary>
		public object St(string name)
		{
			object service;
			return this.services.TryGetValue(name, out service) ? service : null;
		}

		/// <summary>The value of a script variable, or null.</summary>
		public string GetVariable(string name)
		{
			string value;
			return this.variables.TryGetValue(name, out value) ? value : null;
		}

		/// <summary>Sets the place in the script (for error reports) that runs next.</summary>
		public void fL(object location) { this.location = location; }

		/// <summary>A directive starts.</summary>
		public void t(DirectiveBase directive) { this.directives.Push(directive); }

		/// <summary>The directive ends.</summary>
		public void B(DirectiveBase directive)
		{
			if (this.directives.Count > 0 && ReferenceEquals(this.directives.Peek(), directive))
			{
				this.directives.Pop();
			}
		}

		/// <summary>Records the error of a directive in the log, with the place it happened.</summary>
		public void K(DirectiveBase directive, EvaluationException error)
		{
			this.keq.O("Error in " + directive.GetType().Name + (this.location == null ? "" : " at " + this.location) + ".", error);
		}

		internal sealed class ScriptState
		{
			public readonly IncludeStack r = new IncludeStack();
		}

		/// <summary>The scripts being included, innermost last: q counts, i(script) pushes, i() pops.</summary>
		internal sealed class IncludeStack
		{
			private readonly Stack<object> scripts = new Stack<object>();

			public int q() { return this.scripts.Count; }
			public void i(object script) { this.scripts.Push(script); }
			public object i() { return this.scripts.Pop(); }
		}

		/// <summary>Reports the recoverable errors of the run as trace warnings (O).</summary>
		internal sealed class ScriptLog
		{
			public void O(string message, Exception error)
			{
				System.Diagnostics.Trace.TraceWarning(error == null ? message : message + " " + error.Message);
			}
		}
	}
}
