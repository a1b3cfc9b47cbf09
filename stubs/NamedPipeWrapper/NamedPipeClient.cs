// Stand-in for the NamedPipeWrapper library, which no package registry here serves: a small working
// replacement with only what this project calls, over System.IO.Pipes.
using System;
using System.IO.Pipes;
using System.Threading;

namespace NamedPipeWrapper
{
    /// <summary>
    /// Client end of a named pipe. Start connects on a thread of its own, trying until the server
    /// is there or Stop is called.
    /// </summary>
    public class NamedPipeClient<T> where T : class
    {
        private readonly string _pipeName;
        private readonly string _serverName;
        private readonly ManualResetEvent _connected = new ManualResetEvent(false);
        private volatile bool _stopping;
        private Thread _connector;
        private NamedPipeConnection<T, T> _connection;

        public NamedPipeClient(string pipeName, string serverName)
        {
            _pipeName = pipeName;
            _serverName = serverName;
        }

        public event ConnectionMessageEventHandler<T, T> ServerMessage;
        public event ConnectionEventHandler<T, T> Disconnected;
        public event PipeExceptionEventHandler Error;

        public bool IsConnected => _connection?.IsConnected ?? false;

        public void Start()
        {
            _stopping = false;
            _connector = new Thread(ConnectToServer) { IsBackground = true };
            _connector.Start();
        }

        public void WaitForConnection(int millisecondsTimeout)
        {
            _connected.WaitOne(millisecondsTimeout);
        }

        /// <summary>
        /// Does nothing while not connected.
        /// </summary>
        public void PushMessage(T message)
        {
            _connection?.PushMessage(message);
        }

        /// <summary>
        /// Ends the connecting and the reading threads before it returns.
        /// </summary>
        public void Stop()
        {
            _stopping = true;
            _connector?.Join();
            _connection?.Close();
        }

        private void ConnectToServer()
        {
            var stream = new NamedPipeClientStream(_serverName, _pipeName, PipeDirection.InOut);
            while (!_stopping)
            {
                try
                {
                    stream.Connect(100);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception exception)
                {
                    Error?.Invoke(exception);
                    break;
                }

                var connection = new NamedPipeConnection<T, T>(stream);
                connection.ReceiveMessage += (sender, message) => ServerMessage?.Invoke(sender, message);
                connection.Disconnected += sender => Disconnected?.Invoke(sender);
                connection.Error += (sender, exception) => Error?.Invoke(exception);
                _connection = connection;
                connection.Open();
                _connected.Set();
                return;
            }

            stream.Dispose();
        }
    }
}
