/*
 * A client and an in-process host are keyed by the current process's SID, and messages travel as
 * fields joined by the U+001B escape character. The client sends a command and gets its fields
 * back; the host pushes a command and receives the client's reply. A second client then connects
 * under the same SID. Disposing of the host drops the connection, which raises OnConnectChanged.
 * After Disconnect, SendBackCommand returns null. With no host listening, Connect returns false.
 */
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
    public void ClientTalksToTheHostAgainAfterReconnectUntilDisconnected()
    {
        var client = new ClassPipeClient { UniqueSID = Process.GetCurrentProcess().GetProcSID() };
        var host = new OfficeHostStandIn(client.UniqueSID);

        Assert.True(client.Connect());
        Assert.True(client.IsConnected);
        Assert.Equal(new[] { "OpenFile", "/tmp/report.ods" }, client.SendBackCommand("OpenFile", "/tmp/report.ods", 5000));
        Assert.True(host.Received.TryTake(out var request, 5000));
        Assert.Equal("OpenFile\u001B/tmp/report.ods", request);

        host.Push("Ping");
        Assert.True(host.Received.TryTake(out var answer, 5000));
        // The client's reply to the pushed Ping carries "Error" as its second field.
        Assert.Equal("Ping\u001BError", answer);

        var again = new ClassPipeClient { UniqueSID = client.UniqueSID };
        var changes = 0;
        // The change count is raised atomically because the event may fire off the test thread.
        again.OnConnectChanged += (sender, args) => Interlocked.Increment(ref changes);
        Assert.True(again.Connect());
        Assert.Equal(new[] { "Save", "now" }, again.SendBackCommand("Save", "now", 3000));

        host.Dispose();
        // At least two changes are awaited: one for connecting and one for the drop when the host
        // goes away.
        Assert.True(SpinWait.SpinUntil(() => !again.IsConnected && changes >= 2, 5000));
        again.Disconnect();
        Assert.False(again.IsConnected);
        Assert.Null(again.SendBackCommand("Save", "now", 100));
    }

    [Fact]
    public void ConnectWithNoHostReturnsFalse()
    {
        var client = new ClassPipeClient { UniqueId = "NoHostListens" };

        Assert.False(client.Connect());
        client.Disconnect();
    }
}
