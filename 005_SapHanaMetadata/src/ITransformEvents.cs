namespace SapHana.Metadata
{
	/// <summary>A listener that may change the columns of a schema before it is reported.</summary>
	internal interface ITransformEvents
	{
		void FireTransformSchema(TransformEventArgs e);
	}
}
