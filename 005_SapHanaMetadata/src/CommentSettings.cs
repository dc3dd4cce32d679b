namespace SapHana.Metadata
{
	/// <summary>
	/// The listener a comment component is given; the component raises no event on it.
	/// </summary>
	internal interface CommentSettings
	{
	}
}
