using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace BxShadow.Tests
{
  /// <summary>
  /// Runs the stand-in host from stubs/ on a free port, which BX_HOST_PORT hands to the client.
  /// </summary>
  sealed class Host : IDisposable
  {
    static readonly int port = FreePort();
    readonly Process process;

    public Host(params double[] samples)
    {
      UsePort();
      string file = Path.GetTempFileName();
      File.WriteAllLines(file, Array.ConvertAll(samples, v => v.ToString("R")));
      process = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bxhost"), file)
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
      });
      process.StandardOutput.ReadLine(); // "listening on ...": the file has been read
      File.Delete(file);
    }

    public static void UsePort()
    {
      Environment.SetEnvironmentVariable("BX_HOST_PORT", port.ToString());
    }

    static int FreePort()
    {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int free = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return free;
    }

    public void Dispose()
    {
      process.Kill();
      process.WaitForExit();
    }
  }
}
