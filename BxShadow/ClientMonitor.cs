using System;
using System.Threading;
using BxShadowLib;

namespace BxShadow
{
  /// <summary>
  /// Turns the host's sample blocks into feedback: each block's mean, placed in the expected data
  /// range [LowRange, HighRange] as a fraction from 0 to 1. With AutomaticRange on, the range is the
  /// lowest and highest value seen since it was switched on. The samples arrive on the client
  /// library's thread, so both events are raised on the thread that made the monitor.
  /// </summary>
  public class ClientMonitor : BxClientMonitor
  {
    public delegate void ContinuousFeedbackHandler(double feedback);
    public delegate void RangeUpdatedHandler(double low, double high);

    public event ContinuousFeedbackHandler ContinuousFeedbackEvent;
    public event RangeUpdatedHandler RangeUpdatedEvent;

    private readonly SynchronizationContext context;
    private bool automaticRange;
    private double seenLow;
    private double seenHigh;

    public ClientMonitor(double lowRange, double highRange)
    {
      this.LowRange = lowRange;
      this.HighRange = highRange;
      this.context = SynchronizationContext.Current ?? new SynchronizationContext();
    }

    public double LowRange { get; set; }

    public double HighRange { get; set; }

    public bool AutomaticRange
    {
      get { return this.automaticRange; }
      set
      {
        this.seenLow = double.MaxValue;
        this.seenHigh = double.MinValue;
        this.automaticRange = value;
      }
    }

    public override unsafe void OnChannelSamples(int dwUser, int channelID, double* pSamples, int cSamples)
    {
      if (cSamples <= 0)
        return;
      double sum = 0;
      for (int i = 0; i < cSamples; i++)
        sum += pSamples[i];
      double value = sum / cSamples;

      if (this.automaticRange && (value < this.seenLow || value > this.seenHigh))
      {
        double low = this.seenLow = Math.Min(this.seenLow, value);
        double high = this.seenHigh = Math.Max(this.seenHigh, value);
        if (low < high)
        {
          this.LowRange = low;
          this.HighRange = high;
          this.context.Post(state => this.RangeUpdatedEvent?.Invoke(low, high), null);
        }
      }

      double feedback = Math.Min(1.0, Math.Max(0.0, (value - this.LowRange) / (this.HighRange - this.LowRange)));
      this.context.Post(state => this.ContinuousFeedbackEvent?.Invoke(feedback), null);
    }
  }
}
