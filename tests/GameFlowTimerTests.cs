/*
 * Checks the countdown timer's edge cases: only the Tick that reaches zero reports expiry (0.5
 * then 0.6 of a 1 s start, clamped to 0), negative deltas change nothing, and a zero-length start
 * never runs.
 */
using Xunit;

public sealed class GameFlowTimerTests
{
    [Fact]
    public void ExpiryIsReportedOnceOnly()
    {
        var timer = new GameFlowTimer();
        timer.Start(1f);

        Assert.False(timer.Tick(0.5f));
        Assert.True(timer.Tick(0.6f));
        Assert.Equal(0f, timer.RemainingSeconds);
        Assert.False(timer.Tick(1f));
    }

    [Fact]
    public void NegativeDeltasAreIgnored()
    {
        var timer = new GameFlowTimer();
        timer.Start(2f);

        Assert.False(timer.Tick(-5f));
        Assert.Equal(2f, timer.RemainingSeconds);
    }

    [Fact]
    public void ZeroDurationNeverRuns()
    {
        var timer = new GameFlowTimer();
        timer.Start(0f);

        Assert.False(timer.IsRunning);
        Assert.False(timer.Tick(1f));
    }
}
