namespace SapHana.Metadata
{
	/// <summary>Reads a boolean literal: 1 for true/yes/on/1, 0 for false/no/off/0, -1 otherwise.</summary>
	internal static class BooleanParser
	{
		public static int Parse(string text)
		{
			if (text == null) return -1;
			switch (text.Trim().ToLowerInvariant())
			{
				case "true": case "yes": case "on": case "1": case "t": case "y": return 1;
				case "false": case "no": case "off": case "0": case "f": case "n": return 0;
				default: return -1;
			}
		}
	}
}
