using System;
using System.Threading;
using System.Windows.Forms;

namespace BxShadow
{
  /// <summary>
  /// Keeps the trial label showing the days left, from its own background thread, until RequestStop.
  /// </summary>
  public class TrialLabelUpdater
  {
    private readonly LinkLabel label;
    private readonly TrialChecker trialChecker;
    private readonly ManualResetEvent stopRequested = new ManualResetEvent(false);
    private readonly Thread thread;

    public TrialLabelUpdater(LinkLabel label, TrialChecker trialChecker)
    {
      this.label = label;
      this.trialChecker = trialChecker;
      this.label.Text = LabelText(trialChecker.checkTrial());
      this.thread = new Thread(this.run) { IsBackground = true, Name = "TrialLabelUpdater" };
      this.thread.Start();
    }

    internal static string LabelText(int daysLeft)
    {
      return String.Format("TRIAL PERIOD: {0} days left", daysLeft);
    }

    private void run()
    {
      // The label is changed on its own UI thread, and only once its window exists.
      while (!this.stopRequested.WaitOne(TimeSpan.FromMinutes(1)))
      {
        string text = LabelText(this.trialChecker.checkTrial());
        if (this.label.IsHandleCreated)
          this.label.BeginInvoke((MethodInvoker)delegate { this.label.Text = text; });
      }
    }

    /// <summary>
    /// Ends the thread and waits for it.
    /// </summary>
    public void RequestStop()
    {
      this.stopRequested.Set();
      this.thread.Join();
    }
  }
}
