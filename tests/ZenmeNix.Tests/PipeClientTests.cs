using System.Diagnostics;
using System.Threading;
using ClassNamedPipe;
using ZenmeNixHost;
using Xunit;

namespace ZenmeNix.Tests;

/// <summary>
/// The pipe client keeps one static connection, so these tests stay in one class and run in turn.
/// </summary>
public class PipeClientTests
{
    [Fact]
    public void ClientTalksToTheHostUntilDisconnected()
    {
        var client = new ClassPipeClient { UniqueSID = Process.GetCurrentProcess().GetProcSID() };
        var changes = 0;
        client.OnConnectChanged += (sender, args) => Interlocked.Increment(ref changes);
        var host = new OfficeHostStandIn(client.UniqueSID);

        Assert.True(client.Connect());
        Assert.True(client.IsConnected);
        Assert.Equal(new[] { "OpenFile", "/tmp/report.ods" }, client.SendBackCommand("OpenFile", "/tmp/report.ods", 5000));
        Assert.True(host.Received.TryTake(out var request, 5000));
        Assert.Equal("OpenFile\u001B/tmp/report.ods", request);

        host.Push("Ping");
        Assert.True(host.Received.TryTake(out var answer, 5000));
        Assert.Equal("Ping\u001BError", answer);

        host.Dispose();
        Assert.True(SpinWait.SpinUntil(() => !client.IsConnected && changes >= 2, 5000));
        client.Disconnect();
        Assert.False(client.IsConnected);
        Assert.Null(client.SendBackCommand("OpenFile", "/tmp/report.ods", 100));
    }

    [Fact]
    public void ConnectWithNoHostReturnsFalse()
    {
        var client = new ClassPipeClient { UniqueId = "NoHostListens" };

        Assert.False(client.Connect());
        client.Disconnect();
    }
}
