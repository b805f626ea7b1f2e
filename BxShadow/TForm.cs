using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BxShadow
{
  /// <summary>
  /// The shadow: a plain dark window over the screen, on top and out of the taskbar. Feedback moves
  /// its opacity from OpacityHigh (at 0) to OpacityLow (at 1) and the sound volume from VolumeLow to
  /// VolumeHigh. While not fixed it can be moved and sized to cover just the area to shade; a double
  /// click toggles Fix.
  /// </summary>
  public class TForm : Form
  {
    public delegate void TFormFixedHandler(bool isFixed);

    public event TFormFixedHandler TFormFixedEvent;

    private bool isFixed;

    /// <summary>
    /// Sets both channels' volume, each from 0 to 0xFFFF: left in the low word, right in the high.
    /// </summary>
    [DllImport("winmm.dll")]
    private static extern uint waveOutSetVolume(IntPtr hwo, uint dwVolume);

    public TForm(double opacityHigh, double opacityLow, double volumeHigh, double volumeLow)
    {
      this.OpacityHigh = opacityHigh;
      this.OpacityLow = opacityLow;
      this.VolumeHigh = volumeHigh;
      this.VolumeLow = volumeLow;

      this.BackColor = Color.Black;
      this.ControlBox = false;
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.ShowInTaskbar = false;
      this.TopMost = true;
      this.StartPosition = FormStartPosition.Manual;
      this.Bounds = Screen.PrimaryScreen.WorkingArea;
      this.Text = "";
    }

    public double OpacityHigh { get; set; }

    public double OpacityLow { get; set; }

    public double VolumeHigh { get; set; }

    public double VolumeLow { get; set; }

    /// <summary>
    /// A fixed overlay loses its border, so it can no longer be moved or sized.
    /// </summary>
    public bool Fix
    {
      get { return this.isFixed; }
      set
      {
        this.isFixed = value;
        this.FormBorderStyle = value ? FormBorderStyle.None : FormBorderStyle.Sizable;
      }
    }

    protected override void OnDoubleClick(EventArgs e)
    {
      base.OnDoubleClick(e);
      this.Fix = !this.Fix;
      this.TFormFixedEvent?.Invoke(this.Fix);
    }

    public void continuousFeedback(double feedback)
    {
      if (this.InvokeRequired)
      {
        this.BeginInvoke(new ClientMonitor.ContinuousFeedbackHandler(this.continuousFeedback), feedback);
        return;
      }
      this.Opacity = this.OpacityHigh + (this.OpacityLow - this.OpacityHigh) * feedback;
      uint level = (uint)Math.Round((this.VolumeLow + (this.VolumeHigh - this.VolumeLow) * feedback) * 0xFFFF);
      waveOutSetVolume(IntPtr.Zero, (level << 16) | level);
    }
  }
}
