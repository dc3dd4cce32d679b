using System;

namespace SapHana.Metadata
{
	/// <summary>The outcome of writing a result's rows into a table: rows handled and the last error, if any.</summary>
	internal class ResultWrapper
	{
		public int Count;
		public Exception Error;
	}
}
