using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// An error raised while evaluating a formula, keyword or request; source names the function or
	/// component that failed and is kept in Exception.Source.
	/// </summary>
	internal class EvaluationException : Exception
	{
		public EvaluationException(string source, string message) : this(source, message, null)
		{
		}

		public EvaluationException(string source, string message, Exception inner) : base(message, inner)
		{
			this.Source = source;
		}

		/// <summary>The message text, which carries any error code the remote side sent.</summary>
		public string A()
		{
			return this.Message;
		}
	}
}
