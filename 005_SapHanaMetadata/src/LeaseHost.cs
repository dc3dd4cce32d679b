namespace SapHana.Metadata
{
	/// <summary>
	/// What a lease runs on: i starts it, S stops it, p gives the time it was last started in
	/// seconds since 1970 (0 before it ever started).
	/// </summary>
	internal sealed class LeaseHost
	{
		private long started;
		private bool running;

		public void i()
		{
			started = Clock.aSa() / 1000L;
			running = true;
		}

		public void S()
		{
			running = false;
		}

		public long p()
		{
			return started;
		}

		public override string ToString()
		{
			return running ? "running since " + started : "stopped";
		}
	}
}
