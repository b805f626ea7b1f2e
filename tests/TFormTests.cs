/*
 * Checks how TForm turns feedback into an opacity and a volume level, read back from winmm, and
 * how a double click toggles Fix and reports it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace BxShadow.Tests
{
  public class TFormTests
  {
    // Reads back the level that TForm gave the winmm stand-in from stubs/.
    [DllImport("winmm.dll")]
    static extern uint waveOutGetVolume(IntPtr hwo, out uint volume);

    internal static void AssertFeedbackReached(TForm overlay, double opacity, double volume)
    {
      uint level;
      waveOutGetVolume(IntPtr.Zero, out level);
      // Both channels carry the same level, so the expected value has that level in both the low
      // and the high word.
      uint expected = (uint)Math.Round(volume * 0xFFFF);
      Assert.Equal(opacity, overlay.Opacity, 2);
      Assert.Equal(expected << 16 | expected, level);
    }

    internal static void DoubleClick(TForm overlay)
    {
      // OnDoubleClick is protected, so it is raised through reflection.
      typeof(TForm).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(overlay, new object[] { EventArgs.Empty });
    }

    [Fact]
    public void FeedbackMovesOpacityDownAndVolumeUpBetweenTheLimits()
    {
      using (TForm overlay = new TForm(0.8, 0.2, 1.0, 0.2))
      {
        overlay.continuousFeedback(0);
        AssertFeedbackReached(overlay, 0.8, 0.2);
        overlay.continuousFeedback(1);
        AssertFeedbackReached(overlay, 0.2, 1.0);
        // Feedback 0.25 gives opacity 0.8 + (0.2 − 0.8) × 0.25 = 0.65 and volume 0.2 + (1.0 − 0.2)
        // × 0.25 = 0.4.
        overlay.continuousFeedback(0.25);
        AssertFeedbackReached(overlay, 0.65, 0.4);
      }
    }

    [Fact]
    public void ADoubleClickTogglesFixAndRaisesTheNewState()
    {
      using (TForm overlay = new TForm(0.8, 0.2, 1.0, 0.2))
      {
        // This starts as null, so each assertion shows that the event was raised with the new
        // state.
        bool? raised = null;
        overlay.TFormFixedEvent += isFixed => raised = isFixed;
        DoubleClick(overlay);
        Assert.True(raised);
        Assert.Equal(FormBorderStyle.None, overlay.FormBorderStyle);
        DoubleClick(overlay);
        Assert.False(raised);
        Assert.Equal(FormBorderStyle.Sizable, overlay.FormBorderStyle);
      }
    }
  }
}
