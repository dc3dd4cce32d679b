namespace SapHana.Metadata
{
	/// <summary>Event receiver given to a DecoderBase (handed on to its engine); no events are raised through it.</summary>
	internal interface IDecoderBaseEvents : xEW
	{
	}
}
