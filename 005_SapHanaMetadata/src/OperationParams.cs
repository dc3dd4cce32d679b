namespace SapHana.Metadata
{
	/// <summary>
	/// The parameters of an OAuth operation: Zo reads one, Ik sets one and Io sets a default that
	/// a value given already keeps.
	/// </summary>
	internal sealed class OperationParams : ConnectionInfo
	{
		public void Io(string name, string value)
		{
			if (string.IsNullOrEmpty(Zo(name)))
			{
				Ik(name, value);
			}
		}
	}
}
