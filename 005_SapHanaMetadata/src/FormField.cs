namespace SapHana.Metadata
{
	/// <summary>A field of an XMPP registration form: its name and current text.</summary>
	internal sealed class FormField
	{
		public readonly string Name;
		public readonly string Value;

		public FormField(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}
}
