/*
 * Feeds sample blocks straight into ClientMonitor and collects what it raises in blocking queues,
 * because its events are posted through a synchronization context and may arrive on another
 * thread.
 */
using System.Collections.Concurrent;
using Xunit;

namespace BxShadow.Tests
{
  public class ClientMonitorTests
  {
    static unsafe void Feed(ClientMonitor monitor, params double[] block)
    {
      fixed (double* samples = block)
        monitor.OnChannelSamples(1, 1, samples, block.Length);
    }

    static T Next<T>(BlockingCollection<T> raised)
    {
      T value;
      Assert.True(raised.TryTake(out value, 5000), "nothing was raised");
      return value;
    }

    [Fact]
    public void ABlocksMeanIsPlacedInTheRangeAndClamped()
    {
      using (ClientMonitor monitor = new ClientMonitor(10, 20))
      {
        BlockingCollection<double> feedback = new BlockingCollection<double>();
        monitor.ContinuousFeedbackEvent += feedback.Add;
        Feed(monitor, 12, 14, 16);
        // The block 12, 14, 16 has a mean of 14, and (14 − 10) / (20 − 10) = 0.4.
        Assert.Equal(0.4, Next(feedback), 6);
        // A mean of 7 gives −0.3, which clamps to 0; the later 25 gives 1.5, which clamps to 1.
        Feed(monitor, 5, 9);
        Assert.Equal(0.0, Next(feedback));
        Feed(monitor, 25);
        Assert.Equal(1.0, Next(feedback));
      }
    }

    [Fact]
    public void AutomaticRangeFollowsTheLowestAndHighestValuesSeen()
    {
      using (ClientMonitor monitor = new ClientMonitor(0, 1))
      {
        BlockingCollection<string> ranges = new BlockingCollection<string>();
        monitor.RangeUpdatedEvent += (low, high) => ranges.Add(low + ".." + high);
        monitor.AutomaticRange = true;
        Feed(monitor, 5);
        // The first 5 sets both low and high to 5 and raises nothing; this 8 makes the range 5..8.
        Feed(monitor, 8);
        Assert.Equal("5..8", Next(ranges));
        Feed(monitor, 6);
        // The mean of 2 lowers the low; the 6 before it lay inside the range and raised nothing.
        Feed(monitor, 1, 3);
        Assert.Equal("2..8", Next(ranges));
        Assert.Equal(2, monitor.LowRange);
        Assert.Equal(8, monitor.HighRange);
        Assert.False(ranges.TryTake(out _, 300));
      }
    }
  }
}
