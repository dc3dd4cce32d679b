namespace SapHana.Metadata
{
	/// <summary>Base of the script directives (cache, include, ...) built from the nodes of a script.</summary>
	internal abstract class DirectiveBase
	{
	}
}
