using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// A boxed int: L parses a decimal number (and throws when the text is not one), O gives the
	/// value back.
	/// </summary>
	internal sealed class ErrorCodeInfo
	{
		private readonly int value;

		public ErrorCodeInfo(int value)
		{
			this.value = value;
		}

		public static int L(string text)
		{
			return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public int O()
		{
			return value;
		}
	}
}
