using System;
using System.Windows.Forms;

namespace BxShadow
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      BxShadowRun form = new BxShadowRun();
      // The window closes itself when it can't reach the host or fails to start; then there is nothing to run.
      if (!form.IsDisposed)
        Application.Run(form);
    }
  }
}
