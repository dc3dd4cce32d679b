/*
 * Wraps any object as a channel, and each CreateState call returns a new ChannelHandler bound to
 * this wrapper.
 */
using SapHana.Metadata;
namespace SapHana.Metadata
{
	internal sealed class ChannelWrapper : ChannelBase
	{
		public ChannelWrapper(object c) : base(null, c)
		{
		}
		protected internal override ChannelState CreateState()
		{
			return new ChannelHandler(false, this);
		}
	}
}
