/*
 * Wraps one named-pipe client. The client is kept in a static field, so every instance shares it.
 * It connects to a local pipe and exchanges messages whose fields are separated by the escape
 * character. Connect replaces any earlier client, subscribes to its events and waits for a
 * connection; disconnects and errors only raise OnConnectChanged. SendBackCommand sends a command
 * with its parameter. It then polls until ThisClient_ServerMessage sees a reply whose first field
 * names that command, and the split reply comes back through the ReceivedCommand fields.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace ClassNamedPipe
{
    public class ClassPipeClient
    {
        /// <summary>
        /// Reads the shared static client, so it is false before any Connect and after Disconnect
        /// clears the field.
        /// </summary>
        public bool IsConnected { get => ThisClient?.IsConnected ?? false; }
        public event EventHandler OnConnectChanged;
        public bool IsSubscribedEvents { get; internal set; } = false;

        public string UniqueId = "ZenmeNixHost";
        public int UniqueSID = 0;

        /// <summary>
        /// Static, so calling Connect or Disconnect on any instance stops the client another
        /// instance opened.
        /// </summary>
        public static NamedPipeWrapper.NamedPipeClient<string> ThisClient;

        internal bool Connect()
        {
            try
            {
                ThisClient?.Stop();
                ThisClient = null;

                // The pipe name is UniqueId followed by UniqueSID, for example
                // "ZenmeNixHost0", on the local machine.
                ThisClient = new NamedPipeWrapper.NamedPipeClient<string>(string.Format("{0}{1}", this.UniqueId, this.UniqueSID), ".");
                ThisClient.Disconnected += ThisClient_Disconnected;
                ThisClient.Error += ThisClient_Error;
                ThisClient.ServerMessage += ThisClient_ServerMessage;
                ThisClient.Start();

                // The wait's outcome is not checked here; subscribers are notified either way and
                // read IsConnected, which is also what Connect returns.
                ThisClient.WaitForConnection(3000);
                OnConnectChanged?.Invoke(this, EventArgs.Empty);

                return ThisClient.IsConnected;
            }
            catch { return false; }
        }
        private void ThisClient_Disconnected(NamedPipeWrapper.NamedPipeConnection<string, string> connection)
        {
            OnConnectChanged?.Invoke(this, EventArgs.Empty);
        }
        private void ThisClient_Error(Exception exception)
        {
            OnConnectChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ThisClient_ServerMessage(NamedPipeWrapper.NamedPipeConnection<string, string> connection, string message)
        {
            try
            {
                var strings = message.Split('\u001B');

                if (strings.Length == 0) return;

                var command = strings[0];
                // Only the first reply naming the awaited command is captured; once
                // ReceivedCommand is true, later messages fall through to the check below.
                if (!ReceivedCommand)
                    if (command == ReceivedCommandText)
                    {
                        ReceivedCommand = true;
                        ReceivedCommandResult = strings;

                        return;
                    }

                // A message with no parameter field that is not the awaited reply is answered with
                // its own command name and "Error".
                if (strings.Length < 2)
                {
                    Send(new string[] { command, "Error" });
                    return;
                }
            }
            catch { }
        }

        internal void Disconnect()
        {
            ThisClient?.Stop();
            ThisClient = null;
        }

        public bool ReceivedCommand;
        public string ReceivedCommandText;
        public string[] ReceivedCommandResult;
        private int TimeWaitAnswer = 10000;
        public string[] SendBackCommand(string command, string param, int timeWait)
        {
            try
            {
                if (ThisClient == null) return null;

                // The shared fields are reset before sending, so a reply is matched against this
                // command and a timeout leaves the result null.
                ReceivedCommand = false;
                ReceivedCommandText = command;
                ReceivedCommandResult = null;

                // A wait of 0 selects the default of 10000 ms.
                if (timeWait == 0) timeWait = TimeWaitAnswer;

                command = command + "\u001B" + param;
                ThisClient.PushMessage(command);

                var tick = Environment.TickCount;
                // Int subtraction wraps unchecked, so the elapsed time stays correct if TickCount
                // rolls over during the wait.
                while (Environment.TickCount - tick < timeWait)
                {
                    if (ReceivedCommand)
                    {
                        break;
                    }

                    // Pumping the message loop keeps a calling UI thread responsive while it
                    // polls.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                return ReceivedCommandResult;
            }
            catch { return null; }
        }

        /// <summary>
        /// Joins the fields with the separator and drops the trailing one, so {"Open", "Error"}
        /// becomes "Open", escape, "Error".
        /// </summary>
        private static void Send(string[] strings)
        {
            string sSend = "";
            foreach (var str in strings)
                sSend = sSend + str + "\u001B";
            if (sSend.Length > 0) sSend = sSend.Substring(0, sSend.Length - 1);

            ThisClient?.PushMessage(sSend);
        }
    }
}
