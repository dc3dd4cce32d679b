/*
 * Tracks one lease's lifecycle as bit flags in a single int and schedules retries from a fixed
 * delay table. Start, Stop and ScheduleNextAttempt each call into the host and then replace the
 * whole state, while MarkFailed only adds its flag to the current state.
 */
namespace SapHana.Metadata {
  internal class LeaseState {
    public LeaseState(LeaseHost host) {
      this.state = 1;
      this.retryDelays = new long[]{1L,3L,10L,30L,60L,120L,600L,1440L};
      this.host = host;
    }

    public LeaseHost GetHost() {
      return this.host;
    }

    public void ScheduleNextAttempt() {
      if(this.attemptCount >= this.retryDelays.Length) {
        this.state = 8;
      }
      else {
        // Delays are read as minutes: the third attempt (attemptCount 2) lands 10 × 60 = 600
        // seconds after now. Once all eight are used the state becomes 8, which none of the Is
        // methods report.
        this.nextAttempt = GetNowSeconds() + this.retryDelays[this.attemptCount++] * 60L;
        this.state = 4;
      }
      this.host.S();
    }

    public void MarkFailed() {
      this.state |= 16;
    }

    public bool IsRunning() {
      return (this.state & 2) != 0;
    }

    public bool IsPending() {
      return (this.state & 1) != 0;
    }

    public bool IsScheduled() {
      return (this.state & 4) != 0;
    }

    public bool IsFailed() {
      return (this.state & 16) != 0;
    }

    public long GetNextAttemptTime() {
      return this.nextAttempt;
    }

    public long GetLeaseExpiry() {
      return this.leaseExpiry;
    }

    public void SetLeaseExpiry(long nextLogin) {
      this.leaseExpiry = nextLogin;
    }

    public static long GetNowSeconds() {
      return Clock.aSa() / 1000L;
    }

    public long ReadHostValue() {
      return this.host.p();
    }

    public void Start() {
      this.host.i();
      this.state = 2;
    }

    public void Stop() {
      this.host.S();
      this.state = 1;
    }

    public void Reset() {
      this.state = 1;
    }

    private int state;

    private readonly long[] retryDelays;

    private long nextAttempt;

    private long leaseExpiry;

    private int attemptCount;

    private LeaseHost host;
  }
}
