namespace SapHana.Metadata
{
	/// <summary>Event receiver given to a LegacyEncoder (handed on to its engine); no events are raised through it.</summary>
	internal interface ILegacyEncoderEvents : xgi
	{
	}
}
