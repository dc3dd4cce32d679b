// Stand-in: PPMd (zip method 98) compression is refused (NotSupportedException).
namespace SapHana.Metadata
{
	/// <summary>
	/// The PPMd (variant I) model of zip method 98, of the given order and memory in MB. There is
	/// no PPMd coder here: starting the model (e) refuses, so PpmdEncoder fails and nothing is
	/// written with this method.
	/// </summary>
	internal sealed class PpmdModel
	{
		private readonly int maxOrder;
		private readonly int memoryMegabytes;

		public PpmdModel(int maxOrder, int memoryMegabytes)
		{
			this.maxOrder = maxOrder;
			this.memoryMegabytes = memoryMegabytes;
		}

		public bool e(long reserved)
		{
			throw new System.NotSupportedException("PPMd compression (order " + maxOrder + ", " + memoryMegabytes + " MB) is not supported.");
		}

		public int m(RangeState state, BitWriter output)
		{
			throw new System.NotSupportedException("PPMd compression is not supported.");
		}

		/// <summary>
		/// What the model codes next: the encoder's input, or the end of the data.
		/// </summary>
		internal sealed class RangeState
		{
			private readonly PpmdEncoder source;

			public RangeState()
			{
			}

			public RangeState(PpmdEncoder source)
			{
				this.source = source;
			}
		}
	}
}
