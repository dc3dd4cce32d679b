namespace SapHana.Metadata
{
	/// <summary>Marks a connection that can move to another server of a cluster.</summary>
	internal interface IFailoverCapable
	{
	}
}
