namespace SapHana.Metadata
{
	/// <summary>The state object a channel creates for each exchange; it keeps its channel and flag.</summary>
	internal sealed class ChannelHandler : ChannelState
	{
		private readonly bool flag;
		private readonly ChannelBase channel;

		public ChannelHandler(bool flag, ChannelBase channel)
		{
			this.flag = flag;
			this.channel = channel;
		}
	}
}
