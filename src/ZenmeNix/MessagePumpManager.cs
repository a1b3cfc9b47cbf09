/*
 * Runs a Windows Forms message loop on a background STA thread that owns a hidden window, so
 * native messages reach MessageReceived handlers on that thread. StartMessagePump returns only
 * after the window exists. StopMessagePump posts the exit message to that window and then joins
 * the thread, so StartMessagePump must run first.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenmeNix
{
    /// <summary>
    /// See also: https://msdn.microsoft.com/en-us/library/windows/desktop/ms644944(v=vs.85).aspx#message_only
    /// </summary>
    /// 
    public class MessagePumpManager
    {
        /// <summary>
        /// WM_USER + 1, a private message that ends the loop.
        /// </summary>
        public const int WM_APPEXIT = 0x0401;
        AutoResetEvent messagePumpRunning = new AutoResetEvent(false);

        [DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        Thread messagePumpThread;

        public void StartMessagePump()
        {
            messagePumpThread = new Thread(RunMessagePump) { IsBackground = true };
            messagePumpThread.SetApartmentState(ApartmentState.STA);
            messagePumpThread.Start();

            messagePumpRunning.WaitOne();
        }

        MessageHandler messageHandler;

        void RunMessagePump()
        {
            // Created on the pump thread so that this thread's Application.Run dispatches its
            // window's messages.
            messageHandler = new MessageHandler();

            messagePumpRunning.Set();

            Application.Run();
        }

        public void StopMessagePump()
        {
            if (messageHandler != null)
            {
                PostMessage(messageHandler.Handle, WM_APPEXIT, IntPtr.Zero, IntPtr.Zero);
            }
            messagePumpThread.Join();
        }


        public class MessageHandler : NativeWindow
        {
            public event EventHandler<Message> MessageReceived;

            public MessageHandler()
            {
                CreateHandle(new CreateParams());
            }

            protected override void WndProc(ref Message m)
            {
                // Handlers see every message, including the exit message, before the loop stops.
                MessageReceived?.Invoke(this, m);

                if (m.Msg == WM_APPEXIT)
                {
                    Application.ExitThread();
                }

                // Let control handle any unprocessed messages.
                base.WndProc(ref m);
               
            }

       
        }
    }
}
