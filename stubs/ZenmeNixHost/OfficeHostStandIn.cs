// Stand-in for the office host program that serves the pipe "ZenmeNixHost" + a session id; that
// program is not part of this repo and can't be had. It serves one client after another, answers
// each "command ESC param" with the same two fields, keeps every message it receives and can push
// a message to the client connected now.
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using NamedPipeWrapper;

namespace ZenmeNixHost
{
    public sealed class OfficeHostStandIn : IDisposable
    {
        private readonly string _pipeName;
        private readonly object _gate = new object();
        private readonly Thread _listener;
        private NamedPipeServerStream _server;
        private NamedPipeConnection<string, string> _connection;
        private bool _disposed;

        public OfficeHostStandIn(int sessionId)
        {
            _pipeName = "ZenmeNixHost" + sessionId;
            _server = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 2);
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
            lock (_gate)
            {
                _disposed = true;
                _server.Dispose();
            }

            _listener.Join();
            _connection?.Close();
        }

        /// <summary>
        /// Serves one client at a time; when a client goes, the pipe is served again for the next.
        /// </summary>
        private void Listen()
        {
            while (true)
            {
                try
                {
                    _server.WaitForConnection();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                var ended = new ManualResetEvent(false);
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
                connection.Disconnected += sender => ended.Set();
                _connection = connection;
                connection.Open();
                ended.WaitOne();

                lock (_gate)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    // The next instance is made before this one closes, so a client that
                    // connects meanwhile is kept for it.
                    var next = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 2);
                    connection.Close();
                    _server = next;
                }
            }
        }
    }
}
