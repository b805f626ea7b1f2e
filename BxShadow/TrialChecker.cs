using System;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BxShadow
{
  /// <summary>
  /// The trial period: 30 days from the program's first start on this user account, which is
  /// recorded under HKEY_CURRENT_USER\Software\BxShadow.
  /// </summary>
  public class TrialChecker
  {
    private const int TrialDays = 30;

    /// <summary>
    /// Records the first start the first time, and returns the days left, from 0 to 30. A record
    /// that can't be read counts as a trial that has ended.
    /// </summary>
    public int checkTrial()
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\BxShadow"))
      {
        object recorded = key.GetValue("FirstStart");
        if (recorded == null)
        {
          recorded = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
          key.SetValue("FirstStart", recorded);
        }
        DateTime firstStart;
        if (!DateTime.TryParse(recorded.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out firstStart))
          return 0;
        int daysLeft = TrialDays - (int)(DateTime.UtcNow - firstStart.ToUniversalTime()).TotalDays;
        return Math.Max(0, Math.Min(TrialDays, daysLeft));
      }
    }

    /// <summary>
    /// Lets the program go on while days are left; otherwise tells the user and ends it.
    /// </summary>
    public void makeDecision(int daysLeft)
    {
      if (daysLeft > 0)
        return;
      MessageBox.Show("The trial period of BxShadow has ended.", "BxShadow: Trial Period");
      Environment.Exit(1);
    }

    public TrialLabelUpdater installTrialLabelUpdater(LinkLabel label)
    {
      return new TrialLabelUpdater(label, this);
    }
  }
}
