// Stand-in for the office host program that serves the pipe "ZenmeNixHost" + a session id; that
// program is not part of this repo and can't be had. It answers each "command ESC param" with the
// same two fields, keeps every message it receives and can push a message to the client.
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using NamedPipeWrapper;

namespace ZenmeNixHost
{
    public sealed class OfficeHostStandIn : IDisposable
    {
        private readonly NamedPipeServerStream _server;
        private readonly Thread _listener;
        private NamedPipeConnection<string, string> _connection;

        public OfficeHostStandIn(int sessionId)
        {
            _server = new NamedPipeServerStream("ZenmeNixHost" + sessionId, PipeDirection.InOut, 1);
            _listener = new Thread(Listen) { IsBackground = true };
            _listener.Start();
        }

        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

        public void Push(string message)
        {
            _connection.PushMessage(message);
        }

        public void Dispose()
        {
            _server.Dispose();
            _listener.Join();
            _connection?.Close();
        }

        private void Listen()
        {
            try
            {
                _server.WaitForConnection();
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            var connection = new NamedPipeConnection<string, string>(_server);
            connection.ReceiveMessage += (sender, message) =>
            {
                Received.Add(message);
                var fields = message.Split('\u001B');
                if (fields.Length == 2)
                {
                    sender.PushMessage(fields[0] + "\u001B" + fields[1]);
                }
            };
            _connection = connection;
            connection.Open();
        }
    }
}
