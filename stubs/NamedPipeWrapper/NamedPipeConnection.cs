// Stand-in for the NamedPipeWrapper library, which no package registry here serves: a small working
// replacement with only what this project calls, over System.IO.Pipes.
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace NamedPipeWrapper
{
    public delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, TRead message)
        where TRead : class
        where TWrite : class;

    /// <summary>
    /// One end of a pipe. Each message travels as one frame: its length in four bytes, then the
    /// message serialized. Frames are read on a thread of the connection's own.
    /// </summary>
    public class NamedPipeConnection<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        private readonly PipeStream _stream;
        private readonly object _writeLock = new object();
        private Thread _reader;
        private volatile bool _closed;

        internal NamedPipeConnection(PipeStream stream)
        {
            _stream = stream;
        }

        public event ConnectionMessageEventHandler<TRead, TWrite> ReceiveMessage;
        public event ConnectionEventHandler<TRead, TWrite> Disconnected;
        public event ConnectionExceptionEventHandler<TRead, TWrite> Error;

        public bool IsConnected => !_closed && _stream.IsConnected;

        internal void Open()
        {
            _reader = new Thread(ReadMessages) { IsBackground = true };
            _reader.Start();
        }

        public void PushMessage(TWrite message)
        {
            using (var buffer = new MemoryStream())
            {
                new BinaryFormatter().Serialize(buffer, message);
                var frame = buffer.ToArray();
                lock (_writeLock)
                {
                    _stream.Write(BitConverter.GetBytes(frame.Length), 0, 4);
                    _stream.Write(frame, 0, frame.Length);
                    _stream.Flush();
                }
            }
        }

        /// <summary>
        /// Closes the pipe and waits for the reading thread to end.
        /// </summary>
        internal void Close()
        {
            _closed = true;
            _stream.Dispose();
            if (_reader != null && _reader != Thread.CurrentThread)
            {
                _reader.Join();
            }
        }

        private void ReadMessages()
        {
            try
            {
                byte[] header;
                while ((header = ReadFrame(4)) != null)
                {
                    var frame = ReadFrame(BitConverter.ToInt32(header, 0));
                    if (frame == null)
                    {
                        break;
                    }

                    using (var buffer = new MemoryStream(frame))
                    {
                        ReceiveMessage?.Invoke(this, (TRead)new BinaryFormatter().Deserialize(buffer));
                    }
                }
            }
            catch (Exception exception)
            {
                if (!_closed)
                {
                    Error?.Invoke(this, exception);
                }
            }

            _closed = true;
            Disconnected?.Invoke(this);
        }

        /// <summary>
        /// Null when the other end closed the pipe.
        /// </summary>
        private byte[] ReadFrame(int length)
        {
            var data = new byte[length];
            for (int read = 0, count; read < length; read += count)
            {
                count = _stream.Read(data, read, length - read);
                if (count == 0)
                {
                    return null;
                }
            }

            return data;
        }
    }
}
