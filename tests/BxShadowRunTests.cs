/*
 * Opens the main window against a Host process and drives it through its controls. The tests cover
 * the limits shown at start and the log, the shadow following the data, checks on typed limits and
 * saving them on close, the Default and Automatic boxes, and the About box. Settings are saved
 * before each window is made, and posted client events reach the window only while messages are
 * pumped.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BxShadow.Tests
{
  /// <summary>
  /// The main window as the start makes it, connected to the stand-in host.
  /// </summary>
  public class BxShadowRunTests
  {
    sealed class Window : IDisposable
    {
      public readonly BxShadowRun Form;

      public Window()
      {
        // Clearing the recorded first start makes the trial begin again, so the window sees 30
        // days left.
        TrialTests.ForgetFirstStart();
        Form = new BxShadowRun();
        Form.Show();
      }

      /// <summary>
      /// Searches all nested controls; Single fails unless exactly one control has that name.
      /// </summary>
      public T Find<T>(string name) where T : Control { return (T)Form.Controls.Find(name, true).Single(); }

      public TextBox Box(string name) { return Find<TextBox>("textBox_" + name); }

      public string[] Limits()
      {
        // Each pair is listed high before low, so Save(0.5, 4, ...) shows as "4", "0.5".
        return new[] { "HighRange", "LowRange", "HighOpacity", "LowOpacity", "HighVolume", "LowVolume" }.Select(name => Box(name).Text).ToArray();
      }

      public void Dispose() { Form.Close(); }
    }

    static void Save(double lowRange, double highRange, double opacityLow, double opacityHigh, double volumeLow, double volumeHigh)
    {
      PersistentProperties saved = PersistentProperties.Instance;
      saved.LowRange = lowRange;
      saved.HighRange = highRange;
      saved.OpacityLow = opacityLow;
      saved.OpacityHigh = opacityHigh;
      saved.VolumeLow = volumeLow;
      saved.VolumeHigh = volumeHigh;
      saved.Save();
    }

    static void WaitFor(Func<bool> condition)
    {
      // Pumps messages for at most 100 rounds of 50 ms, about five seconds, because the monitor
      // posts its events to the UI thread.
      for (int i = 0; i < 100 && !condition(); i++)
      {
        Application.DoEvents();
        Thread.Sleep(50);
      }
      Assert.True(condition());
    }

    static void Click(Control control)
    {
      // OnClick is protected, so it is called through reflection to raise the label's Click.
      typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
    }

    [Fact]
    public void TheStartConnectsShowsTheSavedLimitsAndLogs()
    {
      Save(0.5, 4, 0.1, 0.9, 0.3, 0.9);
      using (new Host(1))
      using (Window window = new Window())
      {
        Assert.Equal(new[] { "4", "0.5", "0.9", "0.1", "0.9", "0.3" }, window.Limits());
        string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BxShadow", "BxShadow.log");
        // FileShare.ReadWrite lets the test open the log while the program may still hold it open
        // for writing.
        using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
          Assert.Contains("BxClientMonitor::OnConnect(1, 127.0.0.1, True)", reader.ReadToEnd());
      }
    }

    [Fact]
    public void TheShadowFollowsTheHostAndCanBeEnabledAndFixed()
    {
      Save(0.5, 4, 0.1, 0.9, 0.3, 0.9);
      // With the range 0.5..4, the feedback is (2.25 − 0.5) / (4 − 0.5) = 0.5.
      using (new Host(2.25))
      using (Window window = new Window())
      {
        Button enable = window.Find<Button>("button_EnableShadow");
        enable.PerformClick();
        Assert.Equal("Disable Shadow", enable.Text);
        TForm overlay = Application.OpenForms.OfType<TForm>().Single(form => form.Visible);
        // 2.25 lies halfway in 0.5..4: the opacity goes halfway down from 0.9 to 0.1, the volume up from 0.3 to 0.9.
        WaitFor(() => Math.Abs(overlay.Opacity - 0.5) < 0.01);
        TFormTests.AssertFeedbackReached(overlay, 0.5, 0.6);

        CheckBox fix = window.Find<CheckBox>("checkBox_fixTForm");
        fix.Checked = true;
        Assert.True(overlay.Fix);
        // The overlay's double click reaches the window through TFormFixedEvent and clears the
        // check box, so the link works both ways.
        TFormTests.DoubleClick(overlay);
        Assert.False(fix.Checked);

        enable.PerformClick();
        Assert.False(overlay.Visible);
        Assert.Equal("Enable Shadow", enable.Text);
      }
    }

    [Fact]
    public void LimitsAreCheckedAsTypedAgainstEachOtherAndSavedOnClose()
    {
      // Opacity and volume start at their defaults, and Default is unchecked so the boxes can be
      // edited.
      Save(5, 10, 0, 0.8, 0.2, 1);
      using (new Host(1))
      using (Window window = new Window())
      {
        window.Find<CheckBox>("checkBox_Default").Checked = false;
        // 2 is below the saved low of 5, so the high box turns red. Typing 1 into the low box then
        // clears it, which shows that each edit checks its pair again.
        window.Box("HighRange").Text = "2";
        Assert.Equal(Color.Red, window.Box("HighRange").ForeColor);
        window.Box("LowRange").Text = "1";
        Assert.Equal(SystemColors.ControlText, window.Box("HighRange").ForeColor);
        // 1.5 lies above the 0 to 1 range that opacity can take.
        window.Box("HighOpacity").Text = "1.5";
        Assert.Equal(Color.Red, window.Box("HighOpacity").ForeColor);
        window.Box("LowVolume").Text = "x";
        Assert.Equal(Color.Red, window.Box("LowVolume").ForeColor);
        window.Box("LowOpacity").Text = "0.25";
        Assert.Equal(SystemColors.ControlText, window.Box("LowOpacity").ForeColor);
      }
      PersistentProperties saved = PersistentProperties.Instance;
      // Reload reads the stored values again, so the check covers what was written on close. The
      // refused 1.5 and "x" leave 0.8 and 0.2 in place.
      saved.Reload();
      Assert.Equal(new[] { 2, 1, 0.8, 0.25, 1, 0.2 }, new[] { saved.HighRange, saved.LowRange, saved.OpacityHigh, saved.OpacityLow, saved.VolumeHigh, saved.VolumeLow });
    }

    [Fact]
    public void DefaultShowsTheDefaultsAndUncheckingBringsBackTheUsersValues()
    {
      Save(0.5, 4, 0.1, 0.9, 0.3, 0.9);
      using (new Host(1))
      using (Window window = new Window())
      {
        CheckBox useDefault = window.Find<CheckBox>("checkBox_Default");
        useDefault.Checked = false;
        // Switching the box off first makes setting it true a real change, which raises
        // CheckedChanged whatever state the window opened in.
        useDefault.Checked = true;
        Assert.Equal(new[] { "1", "0", "0.8", "0", "1", "0.2" }, window.Limits());
        Assert.False(window.Box("LowVolume").Enabled);
        // The defaults are only shown; the saved HighRange stays 4.
        Assert.Equal(4, PersistentProperties.Instance.HighRange);
        useDefault.Checked = false;
        Assert.Equal(new[] { "4", "0.5", "0.9", "0.1", "0.9", "0.3" }, window.Limits());
        Assert.True(window.Box("LowVolume").Enabled);
      }
    }

    [Fact]
    public void AutomaticMakesTheRangeBoxesFollowTheData()
    {
      Save(0, 1, 0, 0.8, 0.2, 1);
      // The lowest and highest data values are 1 and 3; the 2s lie between them and must not move
      // the range.
      using (new Host(1, 1, 1, 1, 3, 3, 3, 3, 2, 2, 2, 2))
      using (Window window = new Window())
      {
        window.Find<CheckBox>("checkBox_Automatic").Checked = true;
        Assert.False(window.Find<CheckBox>("checkBox_Default").Checked);
        Assert.False(window.Box("HighRange").Enabled);
        WaitFor(() => window.Box("LowRange").Text == "1" && window.Box("HighRange").Text == "3");
      }
    }

    [Fact]
    public void TheInfoLabelsOpenTheAboutBox()
    {
      using (new Host(1))
      using (Window window = new Window())
      using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
      {
        string shown = null;
        timer.Tick += (sender, e) =>
        {
          AboutBox about = Application.OpenForms.OfType<AboutBox>().FirstOrDefault();
          if (about == null)
            return;
          shown = string.Join("|", about.Controls.Cast<Control>().Select(control => control.Text));
          about.Close();
        };
        // The assertions after Click need the box to be read and closed already. The timer does
        // both while its messages are pumped during Click.
        timer.Start();
        Click(window.Find<Label>("label3"));
        Assert.Contains("TRIAL PERIOD: 30 days left", shown);
        Assert.Contains("BxShadow version 1.2", shown);
      }
    }
  }
}
