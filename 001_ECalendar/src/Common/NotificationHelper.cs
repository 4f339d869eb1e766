using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace ECalendar.Common
{
    /// <summary>
    /// Shows a short message across the top of the screen for a few seconds. The phone does not
    /// show a ShellToast while the app is in front, so the message is drawn in a Popup.
    /// Call it on the UI thread.
    /// </summary>
    public class NotificationHelper
    {
        public void CreateToast(string content, string title)
        {
            StackPanel panel = new StackPanel();
            if (!string.IsNullOrEmpty(title))
            {
                panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Colors.White) });
            }
            panel.Children.Add(new TextBlock { Text = content, TextWrapping = TextWrapping.Wrap, Foreground = new SolidColorBrush(Colors.White) });

            // The top padding keeps the text below the system tray.
            Border border = new Border
            {
                Width = Application.Current.Host.Content.ActualWidth,
                Background = (Brush)Application.Current.Resources["PhoneAccentBrush"],
                Padding = new Thickness(24, 36, 24, 12),
                Child = panel
            };
            Popup popup = new Popup { Child = border };

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                popup.IsOpen = false;
            };
            popup.IsOpen = true;
            timer.Start();
        }
    }
}
