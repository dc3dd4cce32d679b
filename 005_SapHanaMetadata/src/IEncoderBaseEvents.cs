namespace SapHana.Metadata
{
	/// <summary>Event receiver given to an EncoderBase (handed on as its ConnectionHandler); no events are raised through it.</summary>
	internal interface IEncoderBaseEvents : ConnectionHandler
	{
	}
}
