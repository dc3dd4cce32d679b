namespace SapHana.Metadata
{
	/// <summary>One action of an ALTER statement.</summary>
	internal abstract class AlterAction
	{
	}
}
