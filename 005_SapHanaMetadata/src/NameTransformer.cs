using System.Text;

namespace SapHana.Metadata
{
	/// <summary>Turns a header text into a column name: trimmed, each run of other characters than letters, digits and '_' made one '_'.</summary>
	internal class NameTransformer
	{
		public string O(string name)
		{
			StringBuilder result = new StringBuilder();
			bool gap = false;
			foreach (char c in (name ?? "").Trim())
			{
				if (char.IsLetterOrDigit(c) || c == '_')
				{
					result.Append(c);
					gap = false;
				}
				else if (!gap)
				{
					result.Append('_');
					gap = true;
				}
			}
			return result.ToString();
		}
	}
}
