namespace SapHana.Metadata
{
	/// <summary>Errors of the JSON readers: H formats the message and files it under the given code.</summary>
	internal static class JsonErrorFactory
	{
		public static EvaluationException H(string code, string format, params object[] args)
		{
			return MessageFormatter.i(code, format, args);
		}
	}
}
