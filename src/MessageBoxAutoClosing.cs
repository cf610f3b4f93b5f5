/*
 * Shows a blocking message box that closes itself after a timeout in milliseconds. The private
 * constructor starts a one-shot thread-pool timer and then calls MessageBox.Show, which returns
 * only once the box closes; if the timer fires first, its callback finds the box by caption and
 * sends it WM_CLOSE.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    public class MessageBoxAutoClosing
    {
        private readonly System.Threading.Timer _timeoutTimer;
        private readonly string _caption;

        private const int WM_CLOSE = 0x0010;

        /// <summary>
        /// Opens a MessageBox which closed on timeout
        /// </summary>
        /// <param name="timeout">In Ms</param>
        private MessageBoxAutoClosing(string titel, string message, MessageBoxIcon icon, int timeout)
        {
            _caption = titel;

            // A timeout of zero or less creates no timer, so the box stays open until the user
            // closes it.
            if (timeout > 0)
            {
                _timeoutTimer = new System.Threading.Timer(OnTimerElapsed, null, timeout, System.Threading.Timeout.Infinite);
            }

            // ServiceNotification shows the box on the active desktop even without an owner
            // window.
            MessageBox.Show(message, titel, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            // Keeps the timer alive while the box is open, and stops it once the box is closed.
            _timeoutTimer?.Dispose();
        }

        public static void Show(string titel, string message, MessageBoxIcon icon, int timeout)
        {
            new MessageBoxAutoClosing(titel, message, icon, timeout);
        }

        private void OnTimerElapsed(object state)
        {
            // A null class name matches windows of any class, so the box is found by its caption
            // alone.
            IntPtr mbWnd = FindWindow(null, _caption);
            if (mbWnd != IntPtr.Zero)
                SendMessage(mbWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            _timeoutTimer.Dispose();
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
