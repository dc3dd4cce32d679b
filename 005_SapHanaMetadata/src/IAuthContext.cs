namespace SapHana.Metadata
{
	/// <summary>
	/// Marks the clients that authorize their requests through an OAuth settings object (created
	/// with the client as its owner).
	/// </summary>
	internal interface IAuthContext
	{
	}
}
