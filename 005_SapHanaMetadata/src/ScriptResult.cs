namespace SapHana.Metadata
{
	/// <summary>A script an include directive resolved: aMI names it on the include stack, aSo runs it in a context.</summary>
	internal abstract class ScriptResult
	{
		public abstract object aMI();

		public abstract void aSo(ExecutionContext context);
	}
}
