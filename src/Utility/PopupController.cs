/*
 * Shows a network error dialog on the UI thread and suppresses repeats. The flag
 * IsNetErrorMessageBox is read and set only inside the dispatched lambda, and a one-second timer
 * clears it. Calls made while the dialog is open, or within a second after it closes, show
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using TalmeTra.Views.CustomControl;

namespace TalmeTra.Utility
{
    public class PopupController
    {
        private static bool IsNetErrorMessageBox = false;
        private static Action fb;

        private static void MessageBoxTimer(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null) timer.Stop();
            IsNetErrorMessageBox = false;
        }

        public static void NetErrorMessageBox()
        {
            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                {
                    if (IsNetErrorMessageBox)
                        return;
                    IsNetErrorMessageBox = true;
                    // Show blocks until the dialog is dismissed, so the timer starts only after
                    // the dialog closes.
                    MessageBox.Show("无法连接服务器，请检查您的网络连接.", "网络提示", MessageBoxButton.OK);
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 1);
                    timer.Tick += MessageBoxTimer;
                    timer.Start();
                }
            );
        }
    }
}
