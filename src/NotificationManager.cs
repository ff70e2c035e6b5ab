/*
 * Shows Windows tray balloon notifications from any thread by moving all NotifyIcon work onto the
 * WPF application dispatcher. The icon is created hidden, made visible only while a balloon is
 * showing, hidden again by a timer, and disposed when the manager is finalized.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace Nexo_Import_Kontrahentow_XLS
{
    public class NotificationManager
    {
        private NotifyIcon _notifyIcon;

        public NotificationManager()
        {
            // Invoke runs synchronously on the UI thread, so Application.Current has to exist, and
            // the icon is ready when the constructor returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _notifyIcon = new NotifyIcon();
                    
                System.Windows.Resources.StreamResourceInfo iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ikonka2.ico"));

                if (iconStream != null)
                {
                    _notifyIcon.Icon = new Icon(iconStream.Stream);
                    iconStream.Stream.Dispose();
                }
                else
                {
                    // Used as the fallback when no resource stream is found.
                    _notifyIcon.Icon = SystemIcons.Error;
                }

                _notifyIcon.Visible = false;
            });
        }

        public void ShowNotification(string title, string message, ToolTipIcon iconType = ToolTipIcon.Error)
        {
            // Dymek powiadomienia ma ograniczoną długość treści,
            // dlatego skracamy tutaj (np. treść błędu może być długim opisem).
            string shortMessage = message.Length > 200 ? message.Substring(0, 200) + "..." : message;

            // Texts longer than 200 characters are cut to their first 200 plus "...", 203
            // characters in total.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_notifyIcon == null) return;

                _notifyIcon.Visible = true;
                _notifyIcon.ShowBalloonTip(5000, title, shortMessage, iconType);

                // Each call starts its own one-shot timer, one second longer than the 5-second
                // balloon timeout, which hides the icon and then stops itself.
                var timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(6)
                };
                timer.Tick += (sender, args) =>
                {
                    _notifyIcon.Visible = false;
                    ((DispatcherTimer)sender)?.Stop();
                };
                timer.Start();
            });
        }

        ~NotificationManager()
        {
            _notifyIcon?.Dispose();
        }
    }
}
