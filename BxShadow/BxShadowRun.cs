/*
 * Runs the main settings window that links a BioExplorer client to the shadow overlay. The
 * constructor redirects console output to a log file, runs the trial check, reloads saved
 * properties and builds the overlay and the ClientMonitor from them. It then connects the client
 * with retries, and only after that fills the six limit boxes and wires the shared
 * textChangedEvent. Each text box edit goes through a relay that validates its own field and then
 * re-runs the other validators, so low and high limits stay ordered and a red field turns valid
 * once its partner moves. Accepted values go to the monitor or overlay and into
 * PersistentProperties, which are saved on closing before the client is disposed. The Default and
 * Automatic check boxes exclude each other and decide which boxes are editable and whether the
 * monitor's range updates are written into the range boxes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BxShadowLib;

namespace BxShadow
{
  /// <summary>
  /// Main window: connects to BioExplorer on the local machine, passes its feedback through a
  /// ClientMonitor to the TForm overlay, and lets the user edit the range, opacity and volume
  /// limits that are saved between runs.
  /// </summary>
  public class BxShadowRun : Form
  {
    // This delegate is invoked when the PersistentProperties
    // have been initialized (either from disk or from
    // default values) and require updates to class members
    public delegate void TextChangedHandler();

    /// <summary>
    /// Client connection, created and connected in the constructor, used by the log window button
    /// and disposed when the form closes.
    /// </summary>
    private BxClient bc = null;
    /// <summary>
    /// Monitor registered with the client; the range boxes edit its limits, and it forwards
    /// feedback to the overlay.
    /// </summary>
    private ClientMonitor bcm = null;
    /// <summary>
    /// Overlay window, built from the saved opacity and volume limits and shown or hidden by the
    /// Enable Shadow button.
    /// </summary>
    private TForm tf = null;
    /// <summary>
    /// Singleton instance; the validators also write through PersistentProperties.Instance
    /// directly, so both refer to the same saved state.
    /// </summary>
    private PersistentProperties _persistentProperties;
    private TrialLabelUpdater trialLabelUpdater;

    /// <summary>
    /// Index 0 labels the button while the overlay is hidden, index 1 while it is shown.
    /// </summary>
    private string[] button_EnableShadow_Text = { "Enable Shadow", "Disable Shadow" };
    private bool button_EnableShadow_On = true;
    /// <summary>
    /// Multicast of the six validators; each TextChanged relay removes its own validator for a
    /// moment and raises this event to re-check the others.
    /// </summary>
    public event TextChangedHandler textChangedEvent;

    private IContainer components = null;
    private Button button_ShowLogWindow;
    private Button button_EnableShadow;
    private CheckBox checkBox_fixTForm;
    private PictureBox pictureBox1;
    private Label label4;
    private Label label5;
    private Label label6;
    private Label label7;
    private Label label8;
    private Label label9;
    private TextBox textBox_HighRange;
    private TextBox textBox_LowRange;
    private TextBox textBox_HighVolume;
    private TextBox textBox_LowVolume;
    private Label label10;
    private TextBox textBox_LowOpacity;
    private TextBox textBox_HighOpacity;
    private Label label11;
    private Label label12;
    private CheckBox checkBox_Automatic;
    private Label label13;
    private Label label14;
    private Label label15;
    private Label label16;
    private CheckBox checkBox_Default;
    private LinkLabel linkLabel_TrialVersion;
    private Label label1;
    private Label label2;
    private Label label3;
    private Panel panel1;
    private Panel panel2;

    /// <summary>
    /// Any exception escaping the setup is logged and the window closes. The early return after a
    /// failed connection also leaves textChangedEvent without its validators.
    /// </summary>
    public BxShadowRun()
    {
      try
      {
        InitializeComponent();

        try
        {
          // The log lives in LocalApplicationData\BxShadow\BxShadow.log. FileMode.Create truncates
          // it on every start, and AutoFlush keeps written lines even if the process later ends
          // through Exit or FailFast. Any failure here is swallowed, so startup goes on with the
          // default console.
          string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
          Directory.CreateDirectory(String.Format("{0}\\BxShadow", localFolder));
          Console.SetOut(new StreamWriter(new FileStream(String.Format("{0}\\BxShadow\\BxShadow.log", 
            localFolder), FileMode.Create)) { AutoFlush = true });
        }
        catch
        {
        }
        // Registered after the log redirect, so unhandled exceptions land in the log file when the
        // redirect succeeded.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        // The trial check runs before the properties, overlay and client are created; the next
        // lines show the trial link and its click panel unconditionally.
        TrialChecker tc = new TrialChecker();
        tc.makeDecision(tc.checkTrial());
        this.linkLabel_TrialVersion.Visible = true;
        panel2.Visible = true;

        panel2.Cursor = Cursors.Hand;
        // The returned updater is kept in a field so the closing handler can call RequestStop on
        // it.
        this.trialLabelUpdater = tc.installTrialLabelUpdater(this.linkLabel_TrialVersion);
        this.panel1.Cursor = Cursors.Hand;

        // Reload must run before the overlay and monitor are built, since both take their starting
        // limits from these properties.
        this._persistentProperties = PersistentProperties.Instance;
        this._persistentProperties.Reload();

        this.tf = new TForm(this._persistentProperties.OpacityHigh,
          this._persistentProperties.OpacityLow, this._persistentProperties.VolumeHigh,
          this._persistentProperties.VolumeLow);
        this.tf.TFormFixedEvent += tFormFixed;
        
        // The monitor takes the low range before the high range, while the overlay above takes
        // high before low for each pair.
        this.bcm = new ClientMonitor(this._persistentProperties.LowRange,
          this._persistentProperties.HighRange);
        // This subscription is the program's data path: feedback the monitor reports is passed
        // straight to the overlay's continuousFeedback.
        this.bcm.ContinuousFeedbackEvent +=
          new ClientMonitor.ContinuousFeedbackHandler(this.tf.continuousFeedback);

        this.bc = new BxClient();
        this.bc.Monitor(this.bcm, 1);
        this.bc.SetAutoConnect(true);
        // The monitor and auto-connect are set on the client before this first attempt, and each
        // retry uses the same loopback address.
        this.bc.Connect("127.0.0.1");
        // One first attempt plus up to three retries 3 seconds apart, so the constructor can block
        // the UI thread for about 9 seconds before the window appears.
        for (int attempt = 0; attempt < 3 && !(this.bc.IsConnected()); attempt++)
        {
          Thread.Sleep(3000);
          this.bc.Connect("127.0.0.1");
        }

        if (!(this.bc.IsConnected()))
        {
          // After the message the form closes, and the return skips filling the limit boxes and
          // subscribing the validators.
          MessageBox.Show(this, "Unable to establish a connection with BioExplorer, please make sure BioExplorer is started and restart BxShadow.",
            "BxShadow: Connection Problem");
          this.Close();
          return;
        }

        // These assignments already raise TextChanged, so tf and bcm must exist by now.
        // textChangedEvent is still null at this point, which is why each relay checks for null
        // before invoking it.
        textBox_HighOpacity.Text = this._persistentProperties.OpacityHigh.ToString();
        textBox_HighRange.Text = this._persistentProperties.HighRange.ToString();
        textBox_HighVolume.Text = this._persistentProperties.VolumeHigh.ToString();
        textBox_LowOpacity.Text = this._persistentProperties.OpacityLow.ToString();
        textBox_LowRange.Text = this._persistentProperties.LowRange.ToString();
        textBox_LowVolume.Text = this._persistentProperties.VolumeLow.ToString();

        // From here on, a relay can re-run the other validators whenever one box changes.
        textChangedEvent += new TextChangedHandler(this.textBox_HighRange_TextChanged_Handler);
        textChangedEvent += new TextChangedHandler(this.textBox_LowRange_TextChanged_Handler);
        textChangedEvent += new TextChangedHandler(this.textBox_HighOpacity_TextChanged_Handler);
        textChangedEvent += new TextChangedHandler(this.textBox_LowOpacity_TextChanged_Handler);
        textChangedEvent += new TextChangedHandler(this.textBox_HighVolume_TextChanged_Handler);
        textChangedEvent += new TextChangedHandler(this.textBox_LowVolume_TextChanged_Handler);
      }
      catch (ExternalException ee)
      {
        // Both catch blocks write to the console writer, which is the log file if the redirect
        // above worked, and then close the form.
        Console.WriteLine("An exception occurred: " + ee.ToString());
        this.Close();
      }
      catch (Exception e)
      {
        Console.WriteLine("Exception occurred: " + e);
        this.Close();
      }
    }


    /// <summary>
    /// Only logs the exception object; it does not stop the runtime from ending the process.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Console.WriteLine("Uncaught Exception:" + e.ExceptionObject);
    }

    /// <summary>
    /// Asks the client to show its own log window; failures are written to the log instead of being
    /// shown to the user.
    /// </summary>
    private void button_ShowLogWindow_Click(object sender, EventArgs e)
    {
      try
      {
        this.bc.ShowLogWindow(true);
      }
      catch (ExternalException ee)
      {
        Console.WriteLine("An exception occurred: " + ee.ToString());
      }
      catch (Exception ex)
      {
        Console.WriteLine("Unexpected exception occurred: " + ex);
      }
    }


    /// <summary>
    /// FormClosed runs after FormClosing, so the properties are already saved and the trial updater
    /// already stopped when the client is disposed here.
    /// </summary>
    private void Form_BxShadowRun_FormClosed(object sender, FormClosedEventArgs e)
    {
      try
      {
        // If disposing the client throws, the process is forced down with exit code -1, and
        // FailFast is the last resort if even that fails.
        this.bc.Dispose();
      }
      catch
      {
        try
        {
          Environment.Exit(-1);
        }
        catch
        {
          Environment.FailFast("Had difficulty shutting down BioExplorer Client");
        }
      }
    }

    private void button_EnableShadow_Click(object sender, EventArgs e)
    {
      // A true flag means the overlay is hidden and this click shows it; index 1 of the text array
      // is the label for the shown state.
      if (this.button_EnableShadow_On)
      {
        this.tf.Show();
        // Showing always starts at the high opacity limit, whatever level the overlay had when it
        // was hidden.
        this.tf.Opacity = this.tf.OpacityHigh;
        this.button_EnableShadow.Text = this.button_EnableShadow_Text[1];
      }
      else
      {
        // Hiding rather than closing keeps the same overlay object for the next Show.
        this.tf.Visible = false;
        this.button_EnableShadow.Text = this.button_EnableShadow_Text[0];
      }
      // The flag flips on both paths, so each click alternates between showing and hiding.
      this.button_EnableShadow_On = !this.button_EnableShadow_On;
    }

    /// <summary>
    /// A user click on the box is pushed to the overlay's Fix property; changes in the other
    /// direction go through tFormFixed.
    /// </summary>
    private void checkBox_fixTForm_CheckedChanged(object sender, EventArgs e)
    {
      this.tf.Fix = this.checkBox_fixTForm.Checked;
    }

    /// <summary>
    /// Called through the overlay's TFormFixedEvent, subscribed in the constructor, with the
    /// overlay's new fixed state.
    /// </summary>
    private void tFormFixed(bool isFixed)
    {
      // The handler is detached while the box follows the overlay's state, so this sync does not
      // write Fix back to the overlay and loop.
      this.checkBox_fixTForm.CheckedChanged -= checkBox_fixTForm_CheckedChanged;
      this.checkBox_fixTForm.Checked = isFixed;
      this.checkBox_fixTForm.CheckedChanged += checkBox_fixTForm_CheckedChanged;
    }

    /// <summary>
    /// Accepts only a number strictly above the monitor's current low range; an equal value is
    /// refused. On refusal the text turns red and the monitor and saved value keep their last good
    /// value. Example: with low 0, "0" and "" turn red, while "0.5" is applied and saved.
    /// </summary>
    private void textBox_HighRange_TextChanged_Handler()
    {
      double value;
      // double.TryParse without a culture uses the current culture, so the decimal separator the
      // user must type depends on system settings; text that fails to parse is refused like an
      // out-of-range value.
      if (double.TryParse(this.textBox_HighRange.Text, out value) && (value > this.bcm.LowRange))
      {
        this.bcm.HighRange = value;
        this.textBox_HighRange.ForeColor = SystemColors.ControlText;
        // The saved value is written only after the monitor has taken it, so the properties hold
        // the last valid high range.
        PersistentProperties.Instance.HighRange = value;
      }
      else
        this.textBox_HighRange.ForeColor = Color.Red;
    }

    /// <summary>
    /// Mirrors the high range rule: the value must be strictly below the monitor's current high
    /// range. Ranges have no fixed bounds, so negative values pass. Example: with high 1, "1" and
    /// "abc" turn red, while "-3" and "0.9" are applied and saved.
    /// </summary>
    private void textBox_LowRange_TextChanged_Handler()
    {
      double value;
      if (double.TryParse(this.textBox_LowRange.Text, out value) && (value < this.bcm.HighRange))
      {
        this.bcm.LowRange = value;
        this.textBox_LowRange.ForeColor = SystemColors.ControlText;
        PersistentProperties.Instance.LowRange = value;
      }
      else
        this.textBox_LowRange.ForeColor = Color.Red;
    }

    /// <summary>
    /// Opacity must lie in [0, 1] and stay strictly above the overlay's low opacity. For example,
    /// with low 0.2 the value 0.2 is refused and 0.8 is accepted.
    /// </summary>
    private void textBox_HighOpacity_TextChanged_Handler()
    {
      double value;
      if (double.TryParse(this.textBox_HighOpacity.Text, out value)
        && (value <= 1.0) && (value >= 0.0) && (value > this.tf.OpacityLow))
      {
        this.tf.OpacityHigh = value;
        this.textBox_HighOpacity.ForeColor = SystemColors.ControlText;
        PersistentProperties.Instance.OpacityHigh = value;
      }
      else
        this.textBox_HighOpacity.ForeColor = Color.Red;
    }

    /// <summary>
    /// Low opacity must lie in [0, 1] and stay strictly below the overlay's high opacity. Example:
    /// with high 0.8, "0.8" and "-0.1" turn red, while "0" and "0.5" are applied and saved.
    /// </summary>
    private void textBox_LowOpacity_TextChanged_Handler()
    {
      double value;
      if (double.TryParse(this.textBox_LowOpacity.Text, out value)
        && (value <= 1.0) && (value >= 0.0) && (value < this.tf.OpacityHigh))
      {
        this.tf.OpacityLow = value;
        this.textBox_LowOpacity.ForeColor = SystemColors.ControlText;
        PersistentProperties.Instance.OpacityLow = value;
      }
      else
        this.textBox_LowOpacity.ForeColor = Color.Red;
    }

    /// <summary>
    /// Same rule as high opacity, checked against the overlay's low volume.
    /// </summary>
    private void textBox_HighVolume_TextChanged_Handler()
    {
      double value;
      if (double.TryParse(this.textBox_HighVolume.Text, out value)
        && (value <= 1.0) && (value >= 0.0) && (value > this.tf.VolumeLow))
      {
        this.tf.VolumeHigh = value;
        this.textBox_HighVolume.ForeColor = SystemColors.ControlText;
        PersistentProperties.Instance.VolumeHigh = value;
      }
      else
        this.textBox_HighVolume.ForeColor = Color.Red;
    }

    /// <summary>
    /// Same rule as low opacity, checked against the overlay's high volume. Example: with high 1,
    /// "1" and "1.5" turn red, while "0.2" is accepted.
    /// </summary>
    private void textBox_LowVolume_TextChanged_Handler()
    {
      double value;
      if (double.TryParse(this.textBox_LowVolume.Text, out value)
        && (value <= 1.0) && (value >= 0.0) && (value < this.tf.VolumeHigh))
      {
        this.tf.VolumeLow = value;
        this.textBox_LowVolume.ForeColor = SystemColors.ControlText;
        PersistentProperties.Instance.VolumeLow = value;
      }
      else
        this.textBox_LowVolume.ForeColor = Color.Red;
    }

    // The various textBoxes are sound only if the component changing the values
    // is the user and not the class itself.  For this reason, the *_TextChanged_Handlers
    // are removed from the textChangedEvent prior to calling any of the functions.
    private void textBox_HighRange_TextChanged(object sender, EventArgs e)
    {
      // The box's own handler runs first, so the other validators compare against the value it has
      // just applied.
      this.textBox_HighRange_TextChanged_Handler();
      this.textChangedEvent -= this.textBox_HighRange_TextChanged_Handler;
      // The remaining handlers re-check their own fields against the new bound, which can turn an
      // earlier red field valid again.
      if (this.textChangedEvent != null)
        this.textChangedEvent();
      this.textChangedEvent += this.textBox_HighRange_TextChanged_Handler;
    }
    private void textBox_LowRange_TextChanged(object sender, EventArgs e)
    {
      // Example: range 5..10 updated to 1..2. High "2" is refused because 2 is not above 5. Low
      // "1" is then accepted, and this relay re-runs the high handler, which now accepts 2.
      this.textBox_LowRange_TextChanged_Handler();
      this.textChangedEvent -= this.textBox_LowRange_TextChanged_Handler;
      if (this.textChangedEvent != null)
        this.textChangedEvent();
      this.textChangedEvent += this.textBox_LowRange_TextChanged_Handler;
    }
    /// <summary>
    /// The opacity and volume relays follow the same pattern; the range validators they re-run see
    /// unchanged range texts and simply reapply the same values.
    /// </summary>
    private void textBox_HighOpacity_TextChanged(object sender, EventArgs e)
    {
      this.textBox_HighOpacity_TextChanged_Handler();
      this.textChangedEvent -= this.textBox_HighOpacity_TextChanged_Handler;
      if (this.textChangedEvent != null)
        this.textChangedEvent();
      this.textChangedEvent += this.textBox_HighOpacity_TextChanged_Handler;
    }
    private void textBox_LowOpacity_TextChanged(object sender, EventArgs e)
    {
      this.textBox_LowOpacity_TextChanged_Handler();
      this.textChangedEvent -= this.textBox_LowOpacity_TextChanged_Handler;
      if (this.textChangedEvent != null)
        this.textChangedEvent();
      this.textChangedEvent += this.textBox_LowOpacity_TextChanged_Handler;
    }
    private void textBox_HighVolume_TextChanged(object sender, EventArgs e)
    {
      this.textBox_HighVolume_TextChanged_Handler();
      this.textChangedEvent -= this.textBox_HighVolume_TextChanged_Handler;
      if (this.textChangedEvent != null)
        this.textChangedEvent();
      this.textChangedEvent += this.textBox_HighVolume_TextChanged_Handler;
    }
    private void textBox_LowVolume_TextChanged(object sender, EventArgs e)
    {
      this.textBox_LowVolume_TextChanged_Handler();
      this.textChangedEvent -= this.textBox_LowVolume_TextChanged_Handler;
      if (this.textChangedEvent != null)
        this.textChangedEvent();
      this.textChangedEvent += this.textBox_LowVolume_TextChanged_Handler;
    }


    /// <summary>
    /// Target of the monitor's RangeUpdatedEvent while Automatic is on. Example in the upward
    /// direction: range 0..1 updated to 2..5. High "5" is accepted because 5 is above 0, then low
    /// "2" is accepted because 2 is below 5.
    /// </summary>
    private void updateRange(double low, double high)
    {
      // Each assignment goes through the TextChanged relays, so automatic ranges are checked,
      // applied to the monitor and saved just like typed ones.
      this.textBox_HighRange.Text = "" + high;
      this.textBox_LowRange.Text = "" + low;
    }

    /// <summary>
    /// Automatic hands the range to the monitor: it sets AutomaticRange, listens for
    /// RangeUpdatedEvent through updateRange and locks the two range boxes. Unchecking reverses
    /// each step, so later monitor updates no longer overwrite typed values.
    /// </summary>
    private void checkBox_Automatic_CheckedChanged(object sender, EventArgs e)
    {
      if (this.checkBox_Automatic.Checked)
      {
        // Unchecking Default runs its handler, which re-enables all six boxes. The range boxes are
        // disabled below only afterwards, so this line must stay first.
        this.checkBox_Default.Checked = false;
        this.bcm.AutomaticRange = true;

        // CheckedChanged fires only on a real change, so subscribing and unsubscribing alternate
        // and updateRange is attached at most once.
        this.bcm.RangeUpdatedEvent += updateRange;
        this.textBox_HighRange.Enabled = false;
        this.textBox_LowRange.Enabled = false;
      }
      else
      {
        this.bcm.AutomaticRange = false;

        this.bcm.RangeUpdatedEvent -= updateRange;
        this.textBox_HighRange.Enabled = true;
        this.textBox_LowRange.Enabled = true;
      }
    }

    /// <summary>
    /// Default shows the stored default values in all six boxes and locks them. Unchecking restores
    /// the saved user values and unlocks the boxes.
    /// </summary>
    private void checkBox_Default_CheckedChanged(object sender, EventArgs e)
    {
      if (this.checkBox_Default.Checked)
      {
        // Likewise, unchecking Automatic re-enables the range boxes and detaches updateRange
        // before the boxes are disabled below.
        this.checkBox_Automatic.Checked = false;

        this.textBox_HighRange.Enabled = false;
        this.textBox_LowRange.Enabled = false;
        this.textBox_HighOpacity.Enabled = false;
        this.textBox_LowOpacity.Enabled = false;
        this.textBox_HighVolume.Enabled = false;
        this.textBox_LowVolume.Enabled = false;

        // With the relays detached, the defaults are only shown. They do not reach the monitor,
        // the overlay or the saved properties, so the user's own values survive and are restored
        // when Default is unchecked.
        this.textBox_HighRange.TextChanged -= textBox_HighRange_TextChanged;
        this.textBox_LowRange.TextChanged -= textBox_LowRange_TextChanged;
        this.textBox_HighOpacity.TextChanged -= textBox_HighOpacity_TextChanged;
        this.textBox_LowOpacity.TextChanged -= textBox_LowOpacity_TextChanged;
        this.textBox_HighVolume.TextChanged -= textBox_HighVolume_TextChanged;
        this.textBox_LowVolume.TextChanged -= textBox_LowVolume_TextChanged;

        // Defaults are read from each setting's DefaultValue, looked up by name, so these strings
        // must match the setting names.
        this.textBox_HighRange.Text = this._persistentProperties.Properties["HighRange"].DefaultValue.ToString();
        this.textBox_LowRange.Text = this._persistentProperties.Properties["LowRange"].DefaultValue.ToString();
        this.textBox_HighOpacity.Text = this._persistentProperties.Properties["OpacityHigh"].DefaultValue.ToString();
        this.textBox_LowOpacity.Text = this._persistentProperties.Properties["OpacityLow"].DefaultValue.ToString();
        this.textBox_HighVolume.Text = this._persistentProperties.Properties["VolumeHigh"].DefaultValue.ToString();
        this.textBox_LowVolume.Text = this._persistentProperties.Properties["VolumeLow"].DefaultValue.ToString();

        // Reattached here so the relays work again once Default is unchecked and the boxes become
        // editable.
        this.textBox_HighRange.TextChanged += textBox_HighRange_TextChanged;
        this.textBox_LowRange.TextChanged += textBox_LowRange_TextChanged;
        this.textBox_HighOpacity.TextChanged += textBox_HighOpacity_TextChanged;
        this.textBox_LowOpacity.TextChanged += textBox_LowOpacity_TextChanged;
        this.textBox_HighVolume.TextChanged += textBox_HighVolume_TextChanged;
        this.textBox_LowVolume.TextChanged += textBox_LowVolume_TextChanged;
      }
      else
      {
        // Detached again so that restoring the saved texts does not re-validate or re-save them.
        this.textBox_HighRange.TextChanged -= textBox_HighRange_TextChanged;
        this.textBox_LowRange.TextChanged -= textBox_LowRange_TextChanged;
        this.textBox_HighOpacity.TextChanged -= textBox_HighOpacity_TextChanged;
        this.textBox_LowOpacity.TextChanged -= textBox_LowOpacity_TextChanged;
        this.textBox_HighVolume.TextChanged -= textBox_HighVolume_TextChanged;
        this.textBox_LowVolume.TextChanged -= textBox_LowVolume_TextChanged;

        // These come from the properties, which only ever received accepted values, so the boxes
        // show the last valid limits rather than the defaults.
        this.textBox_HighRange.Text = this._persistentProperties.HighRange.ToString();
        this.textBox_LowRange.Text = this._persistentProperties.LowRange.ToString();
        this.textBox_HighOpacity.Text = this._persistentProperties.OpacityHigh.ToString();
        this.textBox_LowOpacity.Text = this._persistentProperties.OpacityLow.ToString();
        this.textBox_HighVolume.Text = this._persistentProperties.VolumeHigh.ToString();
        this.textBox_LowVolume.Text = this._persistentProperties.VolumeLow.ToString();

        this.textBox_HighRange.TextChanged += textBox_HighRange_TextChanged;
        this.textBox_LowRange.TextChanged += textBox_LowRange_TextChanged;
        this.textBox_HighOpacity.TextChanged += textBox_HighOpacity_TextChanged;
        this.textBox_LowOpacity.TextChanged += textBox_LowOpacity_TextChanged;
        this.textBox_HighVolume.TextChanged += textBox_HighVolume_TextChanged;
        this.textBox_LowVolume.TextChanged += textBox_LowVolume_TextChanged;

        // Enabled last, once the saved texts and the relays are back in place.
        this.textBox_HighRange.Enabled = true;
        this.textBox_LowRange.Enabled = true;
        this.textBox_HighOpacity.Enabled = true;
        this.textBox_LowOpacity.Enabled = true;
        this.textBox_HighVolume.Enabled = true;
        this.textBox_LowVolume.Enabled = true;
      }
    }

    /// <summary>
    /// Runs before FormClosed, so saving and stopping the trial updater happen before the client is
    /// disposed.
    /// </summary>
    private void BxShadowRun_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Only values that passed validation were ever written to the properties, so red fields are
      // not saved.
      this._persistentProperties.Save();

      this.trialLabelUpdater.RequestStop();
    }
    #region Trial Version
    /// <summary>
    /// The trial link, the trial panel and the info labels and panel each open a new modal
    /// AboutBox, which blocks this window until it closes.
    /// </summary>
    private void linkLabel_TrialVersion_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      AboutBox ab = new AboutBox();
      ab.ShowDialog();
    }

    private void trialPeriod_aboutClicked(object sender, EventArgs e)
    {
      AboutBox ab = new AboutBox();
      ab.ShowDialog();
    }

    private void info_clicked(object sender, EventArgs e)
    {
      AboutBox ab = new AboutBox();
      ab.ShowDialog();
    }

    #endregion

    /// <summary>
    /// Disposes only the designer's component container; the client is disposed in the FormClosed
    /// handler instead.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Each box gets its Text before its TextChanged handler is attached, so nothing fires here.
    /// This matters because tf and bcm are still null during this call.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(BxShadowRun));
      this.button_ShowLogWindow = new Button();
      this.button_EnableShadow = new Button();
      this.checkBox_fixTForm = new CheckBox();
      this.label4 = new Label();
      this.label5 = new Label();
      this.label6 = new Label();
      this.label7 = new Label();
      this.label8 = new Label();
      this.label9 = new Label();
      this.textBox_HighRange = new TextBox();
      this.textBox_LowRange = new TextBox();
      this.textBox_HighVolume = new TextBox();
      this.textBox_LowVolume = new TextBox();
      this.label10 = new Label();
      this.textBox_LowOpacity = new TextBox();
      this.textBox_HighOpacity = new TextBox();
      this.label11 = new Label();
      this.label12 = new Label();
      this.checkBox_Automatic = new CheckBox();
      this.label13 = new Label();
      this.label14 = new Label();
      this.label15 = new Label();
      this.label16 = new Label();
      this.checkBox_Default = new CheckBox();
      this.linkLabel_TrialVersion = new LinkLabel();
      this.label1 = new Label();
      this.label2 = new Label();
      this.label3 = new Label();
      this.panel1 = new Panel();
      this.panel2 = new Panel();
      this.pictureBox1 = new PictureBox();
      this.panel1.SuspendLayout();
      ((ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // button_ShowLogWindow
      // 
      this.button_ShowLogWindow.Location = new Point(16, 184);
      this.button_ShowLogWindow.Margin = new Padding(3, 4, 3, 4);
      this.button_ShowLogWindow.Name = "button_ShowLogWindow";
      this.button_ShowLogWindow.Size = new Size(225, 39);
      this.button_ShowLogWindow.TabIndex = 0;
      this.button_ShowLogWindow.Text = "Show Log Window";
      this.button_ShowLogWindow.UseVisualStyleBackColor = true;
      this.button_ShowLogWindow.Click += new EventHandler(this.button_ShowLogWindow_Click);
      // 
      // button_EnableShadow
      // 
      this.button_EnableShadow.Location = new Point(16, 246);
      this.button_EnableShadow.Margin = new Padding(3, 4, 3, 4);
      this.button_EnableShadow.Name = "button_EnableShadow";
      this.button_EnableShadow.Size = new Size(223, 36);
      this.button_EnableShadow.TabIndex = 1;
      this.button_EnableShadow.Text = "Enable Shadow";
      this.button_EnableShadow.UseVisualStyleBackColor = true;
      this.button_EnableShadow.Click += new EventHandler(this.button_EnableShadow_Click);
      // 
      // checkBox_fixTForm
      // 
      this.checkBox_fixTForm.AutoSize = true;
      this.checkBox_fixTForm.Location = new Point(313, 222);
      this.checkBox_fixTForm.Margin = new Padding(3, 4, 3, 4);
      this.checkBox_fixTForm.Name = "checkBox_fixTForm";
      this.checkBox_fixTForm.Size = new Size(117, 24);
      this.checkBox_fixTForm.TabIndex = 2;
      this.checkBox_fixTForm.Text = "Fix Shadow";
      this.checkBox_fixTForm.UseVisualStyleBackColor = true;
      this.checkBox_fixTForm.CheckedChanged += new EventHandler(this.checkBox_fixTForm_CheckedChanged);
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new Point(39, 436);
      this.label4.Name = "label4";
      this.label4.Size = new Size(178, 20);
      this.label4.TabIndex = 12;
      this.label4.Text = "Desired Shadow Range";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new Point(294, 436);
      this.label5.Name = "label5";
      this.label5.Size = new Size(174, 20);
      this.label5.TabIndex = 13;
      this.label5.Text = "Desired Volume Range";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new Point(146, 354);
      this.label6.Name = "label6";
      this.label6.Size = new Size(39, 20);
      this.label6.TabIndex = 14;
      this.label6.Text = "high";
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new Point(148, 395);
      this.label7.Name = "label7";
      this.label7.Size = new Size(32, 20);
      this.label7.TabIndex = 15;
      this.label7.Text = "low";
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new Point(282, 476);
      this.label8.Name = "label8";
      this.label8.Size = new Size(39, 20);
      this.label8.TabIndex = 16;
      this.label8.Text = "high";
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Location = new Point(289, 521);
      this.label9.Name = "label9";
      this.label9.Size = new Size(32, 20);
      this.label9.TabIndex = 17;
      this.label9.Text = "low";
      // 
      // textBox_HighRange
      // 
      this.textBox_HighRange.BackColor = Color.White;
      this.textBox_HighRange.Enabled = false;
      this.textBox_HighRange.Location = new Point(184, 350);
      this.textBox_HighRange.Margin = new Padding(3, 4, 3, 4);
      this.textBox_HighRange.Name = "textBox_HighRange";
      this.textBox_HighRange.Size = new Size(129, 26);
      this.textBox_HighRange.TabIndex = 18;
      this.textBox_HighRange.Text = "1";
      this.textBox_HighRange.TextChanged += new EventHandler(this.textBox_HighRange_TextChanged);
      // 
      // textBox_LowRange
      // 
      this.textBox_LowRange.Enabled = false;
      this.textBox_LowRange.Location = new Point(184, 392);
      this.textBox_LowRange.Margin = new Padding(3, 4, 3, 4);
      this.textBox_LowRange.Name = "textBox_LowRange";
      this.textBox_LowRange.Size = new Size(129, 26);
      this.textBox_LowRange.TabIndex = 19;
      this.textBox_LowRange.Text = "0";
      this.textBox_LowRange.TextChanged += new EventHandler(this.textBox_LowRange_TextChanged);
      // 
      // textBox_HighVolume
      // 
      this.textBox_HighVolume.Enabled = false;
      this.textBox_HighVolume.Location = new Point(367, 472);
      this.textBox_HighVolume.Margin = new Padding(3, 4, 3, 4);
      this.textBox_HighVolume.Name = "textBox_HighVolume";
      this.textBox_HighVolume.Size = new Size(91, 26);
      this.textBox_HighVolume.TabIndex = 20;
      this.textBox_HighVolume.Text = "1";
      this.textBox_HighVolume.TextChanged += new EventHandler(this.textBox_HighVolume_TextChanged);
      // 
      // textBox_LowVolume
      // 
      this.textBox_LowVolume.Enabled = false;
      this.textBox_LowVolume.Location = new Point(327, 518);
      this.textBox_LowVolume.Margin = new Padding(3, 4, 3, 4);
      this.textBox_LowVolume.Name = "textBox_LowVolume";
      this.textBox_LowVolume.Size = new Size(87, 26);
      this.textBox_LowVolume.TabIndex = 21;
      this.textBox_LowVolume.Text = "0.2";
      this.textBox_LowVolume.TextChanged += new EventHandler(this.textBox_LowVolume_TextChanged);
      // 
      // label10
      // 
      this.label10.AutoSize = true;
      this.label10.Location = new Point(147, 315);
      this.label10.Name = "label10";
      this.label10.Size = new Size(167, 20);
      this.label10.TabIndex = 22;
      this.label10.Text = "Expected Data Range";
      // 
      // textBox_LowOpacity
      // 
      this.textBox_LowOpacity.Enabled = false;
      this.textBox_LowOpacity.Location = new Point(69, 519);
      this.textBox_LowOpacity.Margin = new Padding(3, 4, 3, 4);
      this.textBox_LowOpacity.Name = "textBox_LowOpacity";
      this.textBox_LowOpacity.Size = new Size(100, 26);
      this.textBox_LowOpacity.TabIndex = 26;
      this.textBox_LowOpacity.Text = "0";
      this.textBox_LowOpacity.TextChanged += new EventHandler(this.textBox_LowOpacity_TextChanged);
      // 
      // textBox_HighOpacity
      // 
      this.textBox_HighOpacity.Enabled = false;
      this.textBox_HighOpacity.Location = new Point(108, 472);
      this.textBox_HighOpacity.Margin = new Padding(3, 4, 3, 4);
      this.textBox_HighOpacity.Name = "textBox_HighOpacity";
      this.textBox_HighOpacity.Size = new Size(100, 26);
      this.textBox_HighOpacity.TabIndex = 25;
      this.textBox_HighOpacity.Text = "0.8";
      this.textBox_HighOpacity.TextChanged += new EventHandler(this.textBox_HighOpacity_TextChanged);
      // 
      // label11
      // 
      this.label11.AutoSize = true;
      this.label11.Location = new Point(33, 522);
      this.label11.Name = "label11";
      this.label11.Size = new Size(32, 20);
      this.label11.TabIndex = 24;
      this.label11.Text = "low";
      // 
      // label12
      // 
      this.label12.AutoSize = true;
      this.label12.Location = new Point(25, 476);
      this.label12.Name = "label12";
      this.label12.Size = new Size(39, 20);
      this.label12.TabIndex = 23;
      this.label12.Text = "high";
      // 
      // checkBox_Automatic
      // 
      this.checkBox_Automatic.AutoSize = true;
      this.checkBox_Automatic.Location = new Point(38, 390);
      this.checkBox_Automatic.Margin = new Padding(3, 4, 3, 4);
      this.checkBox_Automatic.Name = "checkBox_Automatic";
      this.checkBox_Automatic.Size = new Size(107, 24);
      this.checkBox_Automatic.TabIndex = 33;
      this.checkBox_Automatic.Text = "Automatic";
      this.checkBox_Automatic.UseVisualStyleBackColor = true;
      this.checkBox_Automatic.CheckedChanged += new EventHandler(this.checkBox_Automatic_CheckedChanged);
      // 
      // label13
      // 
      this.label13.AutoSize = true;
      this.label13.Location = new Point(65, 476);
      this.label13.Name = "label13";
      this.label13.Size = new Size(31, 20);
      this.label13.TabIndex = 34;
      this.label13.Text = "1 ≥";
      // 
      // label14
      // 
      this.label14.AutoSize = true;
      this.label14.Location = new Point(177, 521);
      this.label14.Name = "label14";
      this.label14.Size = new Size(35, 20);
      this.label14.TabIndex = 35;
      this.label14.Text = " ≥ 0";
      // 
      // label15
      // 
      this.label15.AutoSize = true;
      this.label15.Location = new Point(422, 521);
      this.label15.Name = "label15";
      this.label15.Size = new Size(35, 20);
      this.label15.TabIndex = 36;
      this.label15.Text = " ≥ 0";
      // 
      // label16
      // 
      this.label16.AutoSize = true;
      this.label16.Location = new Point(328, 476);
      this.label16.Name = "label16";
      this.label16.Size = new Size(31, 20);
      this.label16.TabIndex = 37;
      this.label16.Text = "1 ≥";
      // 
      // checkBox_Default
      // 
      this.checkBox_Default.AutoSize = true;
      this.checkBox_Default.Checked = true;
      this.checkBox_Default.CheckState = CheckState.Checked;
      this.checkBox_Default.Location = new Point(38, 349);
      this.checkBox_Default.Margin = new Padding(3, 4, 3, 4);
      this.checkBox_Default.Name = "checkBox_Default";
      this.checkBox_Default.Size = new Size(87, 24);
      this.checkBox_Default.TabIndex = 38;
      this.checkBox_Default.Text = "Default";
      this.checkBox_Default.UseVisualStyleBackColor = true;
      this.checkBox_Default.CheckedChanged += new EventHandler(this.checkBox_Default_CheckedChanged);
      // 
      // linkLabel_TrialVersion
      // 
      this.linkLabel_TrialVersion.AutoSize = true;
      this.linkLabel_TrialVersion.LinkColor = Color.OrangeRed;
      this.linkLabel_TrialVersion.Location = new Point(35, 570);
      this.linkLabel_TrialVersion.Name = "linkLabel_TrialVersion";
      this.linkLabel_TrialVersion.Size = new Size(121, 20);
      this.linkLabel_TrialVersion.TabIndex = 40;
      this.linkLabel_TrialVersion.TabStop = true;
      this.linkLabel_TrialVersion.Text = "TRIAL PERIOD";
      this.linkLabel_TrialVersion.Visible = false;
      this.linkLabel_TrialVersion.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel_TrialVersion_LinkClicked);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Italic, GraphicsUnit.Point, 0);
      this.label1.ForeColor = Color.Navy;
      this.label1.Location = new Point(28, 21);
      this.label1.Name = "label1";
      this.label1.Size = new Size(329, 20);
      this.label1.TabIndex = 5;
      this.label1.Text = "Designed and created by ©Jordan Blake.";
      this.label1.Click += new EventHandler(this.info_clicked);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Italic, GraphicsUnit.Point, 0);
      this.label2.ForeColor = Color.FromArgb(128, 128, 255);
      this.label2.Location = new Point(42, 42);
      this.label2.Name = "label2";
      this.label2.Size = new Size(0, 20);
      this.label2.TabIndex = 6;
      this.label2.Click += new EventHandler(this.info_clicked);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Bold, GraphicsUnit.Point, 0);
      this.label3.ForeColor = Color.Navy;
      this.label3.Location = new Point(97, 0);
      this.label3.Name = "label3";
      this.label3.Size = new Size(185, 20);
      this.label3.TabIndex = 7;
      this.label3.Text = "BxShadow version 1.2";
      this.label3.Click += new EventHandler(this.info_clicked);
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.label3);
      this.panel1.Controls.Add(this.label2);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Location = new Point(69, 607);
      this.panel1.Margin = new Padding(3, 4, 3, 4);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(367, 54);
      this.panel1.TabIndex = 41;
      this.panel1.Click += new EventHandler(this.info_clicked);
      // 
      // panel2
      // 
      this.panel2.Location = new Point(28, 569);
      this.panel2.Margin = new Padding(3, 4, 3, 4);
      this.panel2.Name = "panel2";
      this.panel2.Size = new Size(292, 28);
      this.panel2.TabIndex = 42;
      this.panel2.Visible = false;
      this.panel2.Click += new EventHandler(this.trialPeriod_aboutClicked);
      // 
      // pictureBox1
      // 
      this.pictureBox1.BorderStyle = BorderStyle.Fixed3D;
      this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.InitialImage = ((Image)(resources.GetObject("pictureBox1.InitialImage")));
      this.pictureBox1.Location = new Point(52, 15);
      this.pictureBox1.Margin = new Padding(3, 4, 3, 4);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new Size(374, 136);
      this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
      this.pictureBox1.TabIndex = 4;
      this.pictureBox1.TabStop = false;
      // 
      // BxShadowRun
      // 
      this.AutoScaleDimensions = new SizeF(9F, 20F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.LightSteelBlue;
      this.ClientSize = new Size(484, 671);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.linkLabel_TrialVersion);
      this.Controls.Add(this.checkBox_Default);
      this.Controls.Add(this.label16);
      this.Controls.Add(this.label15);
      this.Controls.Add(this.label14);
      this.Controls.Add(this.label13);
      this.Controls.Add(this.checkBox_Automatic);
      this.Controls.Add(this.textBox_LowOpacity);
      this.Controls.Add(this.textBox_HighOpacity);
      this.Controls.Add(this.label11);
      this.Controls.Add(this.label12);
      this.Controls.Add(this.label10);
      this.Controls.Add(this.textBox_LowVolume);
      this.Controls.Add(this.textBox_HighVolume);
      this.Controls.Add(this.textBox_LowRange);
      this.Controls.Add(this.textBox_HighRange);
      this.Controls.Add(this.label9);
      this.Controls.Add(this.label8);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.checkBox_fixTForm);
      this.Controls.Add(this.button_EnableShadow);
      this.Controls.Add(this.button_ShowLogWindow);
      this.Controls.Add(this.panel2);
      this.FormBorderStyle = FormBorderStyle.Fixed3D;
      this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
      this.Margin = new Padding(3, 4, 3, 4);
      this.Name = "BxShadowRun";
      this.Text = "BxShadow For BioExplorer";
      this.FormClosing += new FormClosingEventHandler(this.BxShadowRun_FormClosing);
      this.FormClosed += new FormClosedEventHandler(this.Form_BxShadowRun_FormClosed);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      ((ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
