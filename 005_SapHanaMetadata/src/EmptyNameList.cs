/*
 * Keeps one shared empty string array in a private static field.
 */
namespace SapHana.Metadata
{
	internal class EmptyNameList 
	  {
		private static string[] names = new string[0];
	}
}
