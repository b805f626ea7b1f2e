/*
 * Drives BxClient against a Host process and records each monitor callback as a string in a
 * blocking queue, so the tests can check what was reported and in what order. The tests cover
 * connection, the channel and its samples, failure with no host, disconnection, silence after
 * UnMonitor, automatic reconnection, and calling Dispose twice.
 */
using System.Collections.Concurrent;
using System.Threading;
using BxShadowLib;
using Xunit;

namespace BxShadow.Tests
{
  public class BxClientTests
  {
    sealed class RecordingMonitor : BxClientMonitor
    {
      public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

      /// <summary>
      /// Each callback turns its arguments into one line, so a test can check a whole event with
      /// one string comparison.
      /// </summary>
      public override void OnConnect(int dwUser, string pszAddress, bool success) { Events.Add("connect " + dwUser + " " + pszAddress + " " + success); }
      public override void OnDisconnect(int dwUser) { Events.Add("disconnect " + dwUser); }
      public override void OnChannelAdded(int dwUser, int channelID, string pszName, double sampleRate) { Events.Add("channel " + channelID + " " + pszName + " " + sampleRate); }
      public override unsafe void OnChannelSamples(int dwUser, int channelID, double* pSamples, int cSamples)
      {
        for (int i = 0; i < cSamples; i++)
          Events.Add("sample " + pSamples[i]);
      }

      public string Next()
      {
        string e;
        // The 5000 ms limit makes a missing callback fail the test instead of blocking it.
        Assert.True(Events.TryTake(out e, 5000), "no event came");
        return e;
      }

      public void WaitFor(string expected)
      {
        // Throws away earlier events, such as samples that are still arriving, until the expected
        // one comes.
        while (Next() != expected) { }
      }
    }

    [Fact]
    public void ConnectReportsTheChannelAndTheHostsSamplesInOrder()
    {
      // The test expects the eight values and then 1.5 again, so the host starts its list over
      // once it reaches the end.
      using (new Host(1.5, 2.5, 3.5, 4.5, 5.5, 6.5, 7.5, 8.5))
      using (RecordingMonitor monitor = new RecordingMonitor())
      using (BxClient client = new BxClient())
      {
        client.Monitor(monitor, 7);
        client.Connect("127.0.0.1");
        Assert.True(client.IsConnected());
        Assert.Equal("connect 7 127.0.0.1 True", monitor.Next());
        Assert.Equal("channel 1 Feedback 16", monitor.Next());
        foreach (double value in new[] { 1.5, 2.5, 3.5, 4.5, 5.5, 6.5, 7.5, 8.5, 1.5 })
          Assert.Equal("sample " + value, monitor.Next());
      }
    }

    [Fact]
    public void WithNoHostConnectReportsFailure()
    {
      // Points the client at the tests' port without starting a process there, so the connection
      // attempt has nothing to reach.
      Host.UsePort();
      using (RecordingMonitor monitor = new RecordingMonitor())
      using (BxClient client = new BxClient())
      {
        client.Monitor(monitor, 1);
        client.Connect("127.0.0.1");
        Assert.False(client.IsConnected());
        Assert.Equal("connect 1 127.0.0.1 False", monitor.Next());
      }
    }

    [Fact]
    public void DisconnectReportsItAndUnMonitorStopsTheEvents()
    {
      using (new Host(1, 2))
      using (RecordingMonitor monitor = new RecordingMonitor())
      using (BxClient client = new BxClient())
      {
        client.Monitor(monitor, 1);
        client.Connect("127.0.0.1");
        client.Disconnect();
        Assert.False(client.IsConnected());
        monitor.WaitFor("disconnect 1");

        client.Connect("127.0.0.1");
        monitor.WaitFor("sample 1");
        client.UnMonitor(monitor);
        // Events queued before UnMonitor took effect are drained first, so only the 600 ms that
        // follow must stay silent.
        while (monitor.Events.TryTake(out _)) { }
        Thread.Sleep(600);
        Assert.Empty(monitor.Events);
      }
    }

    [Fact]
    public void AutoConnectReconnectsToARestartedHost()
    {
      using (RecordingMonitor monitor = new RecordingMonitor())
      using (BxClient client = new BxClient())
      {
        client.Monitor(monitor, 1);
        client.SetAutoConnect(true);
        using (new Host(1))
        {
          client.Connect("127.0.0.1");
          monitor.WaitFor("sample 1");
        }
        monitor.WaitFor("disconnect 1");
        Assert.False(client.IsConnected());
        // The second host listens on the same static port, and the client reconnects on its own
        // without another Connect call.
        using (new Host(2))
        {
          monitor.WaitFor("connect 1 127.0.0.1 True");
          monitor.WaitFor("sample 2");
          Assert.True(client.IsConnected());
        }
      }
    }

    [Fact]
    public void DisposingTwiceIsHarmless()
    {
      using (new Host(1))
      {
        RecordingMonitor monitor = new RecordingMonitor();
        BxClient client = new BxClient();
        client.Monitor(monitor, 1);
        client.Connect("127.0.0.1");
        client.Dispose();
        client.Dispose();
        monitor.Dispose();
        monitor.Dispose();
      }
    }
  }
}
