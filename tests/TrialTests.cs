/*
 * Checks the days left after a fresh and an old first start, and that the label updater sets its
 * text and stops. The registry record is cleared so each run starts anew.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace BxShadow.Tests
{
  public class TrialTests
  {
    internal static void ForgetFirstStart()
    {
      Registry.CurrentUser.DeleteSubKeyTree(@"Software\BxShadow", false);
    }

    [Fact]
    public void TheTrialStartsWithThirtyDaysAndIsOverAfterThem()
    {
      ForgetFirstStart();
      try
      {
        Assert.Equal(30, new TrialChecker().checkTrial());
        // A first start 31 days ago gives 30 − 31 = −1, which is clamped to 0.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\BxShadow"))
          key.SetValue("FirstStart", DateTime.UtcNow.AddDays(-31).ToString("o", CultureInfo.InvariantCulture));
        Assert.Equal(0, new TrialChecker().checkTrial());
      }
      finally
      {
        ForgetFirstStart();
      }
    }

    [Fact]
    public void TheUpdaterShowsTheDaysLeftUntilItIsStopped()
    {
      ForgetFirstStart();
      using (LinkLabel label = new LinkLabel())
      {
        TrialLabelUpdater updater = new TrialChecker().installTrialLabelUpdater(label);
        Assert.Equal("TRIAL PERIOD: 30 days left", label.Text);
        // Stopping runs on another thread with a 5 s limit, so a hang fails the test. Setting the
        // event wakes the minute-long wait at once.
        Thread stopping = new Thread(updater.RequestStop);
        stopping.Start();
        Assert.True(stopping.Join(5000));
      }
    }
  }
}
