using System;

namespace SapHana.Metadata
{
	/// <summary>How a stack grows when full: by the factor, and by at least the minimum.</summary>
	internal sealed class CapacityPolicy
	{
		private readonly int factor;
		private readonly int minimum;

		public CapacityPolicy(int factor, int minimum)
		{
			this.factor = factor;
			this.minimum = minimum;
		}

		public int Grow(int capacity)
		{
			return Math.Max(capacity * this.factor, capacity + this.minimum);
		}
	}
}
