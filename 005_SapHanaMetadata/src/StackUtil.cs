namespace SapHana.Metadata
{
	/// <summary>Stack and fill helpers: Peek and i read the top (last) item of a list; i(a, from, to, c) fills a range.</summary>
	internal static class StackUtil
	{
		public static object Peek(ObjectList stack) { return stack.Count == 0 ? null : stack[stack.Count - 1]; }
		public static object i(ObjectList stack) { return Peek(stack); }

		public static void i(char[] target, int from, int to, char value)
		{
			for (int index = from; index < to; index++) target[index] = value;
		}
	}
}
