// Stand-in for the Notification.Wpf library (not served by NuGet here): only the members ZaltaLio uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notification.Wpf
{
    public enum NotificationType { None, Information, Success, Warning, Error, Notification }

    public enum NotificationTextTrimType { NoTrim }

    public class TextContentSettings { }

    /// <summary>Shows each notification as a small topmost window at the top right of the screen.</summary>
    public class NotificationManager
    {
        private static readonly List<Window> Open = new();
        private readonly Dispatcher _dispatcher;

        public NotificationManager(Dispatcher dispatcher = null) => _dispatcher = dispatcher;

        // areaName, the buttons, trimming and the text settings are accepted and not used.
        public void Show(string title, string message, NotificationType type = NotificationType.None, string areaName = "",
            TimeSpan? expirationTime = null, Action onClick = null, Action onClose = null, Action LeftButton = null,
            string LeftButtonText = null, Action RightButton = null, string RightButtonText = null,
            NotificationTextTrimType trim = NotificationTextTrimType.NoTrim, uint RowsCountWhenTrim = 2, bool CloseOnClick = true,
            TextContentSettings TitleSettings = null, TextContentSettings MessageSettings = null, bool ShowXbtn = true, object icon = null)
        {
            // ShowXbtn and icon are ignored too, so no close button or icon is drawn, unlike
            // Notification.Wpf, which shows an X button when ShowXbtn is true. Here a notification
            // closes only on its timer or on a click with CloseOnClick.
            var dispatcher = _dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            void Run() => Open.Add(Create(title, message, type, expirationTime ?? TimeSpan.FromSeconds(5), onClick, onClose, CloseOnClick));
            if (dispatcher.CheckAccess()) Run(); else dispatcher.BeginInvoke((Action)Run);
        }

        private static Window Create(string title, string message, NotificationType type, TimeSpan expiration,
            Action onClick, Action onClose, bool closeOnClick)
        {
            var colour = type switch
            {
                NotificationType.Success => Colors.SeaGreen, NotificationType.Warning => Colors.DarkOrange,
                NotificationType.Error => Colors.Firebrick, NotificationType.Information => Colors.SteelBlue, _ => Colors.DimGray,
            };
            var text = new StackPanel { Margin = new Thickness(12, 8, 12, 10) };
            text.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, FontSize = 14, TextWrapping = TextWrapping.Wrap });
            text.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
            var area = SystemParameters.WorkArea;
            var window = new Window
            {
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, Topmost = true, ShowInTaskbar = false,
                ShowActivated = false, Width = 320, SizeToContent = SizeToContent.Height, Left = area.Right - 330,
                Top = area.Top + 10 + Open.Sum(w => w.ActualHeight + 6),
                Background = new SolidColorBrush(colour), Foreground = Brushes.White, Content = text,
            };
            var timer = new DispatcherTimer { Interval = expiration };
            timer.Tick += (s, e) => window.Close();
            window.MouseLeftButtonUp += (s, e) => { onClick?.Invoke(); if (closeOnClick) window.Close(); };
            window.Closed += (s, e) => { timer.Stop(); Open.Remove(window); onClose?.Invoke(); };
            window.Show();
            timer.Start();
            return window;
        }
    }
}

namespace Notification.Wpf.Controls
{
    public enum NotificationPosition { TopRight }

    /// <summary>Placeholder for the in-window notification area; notifications always show at the screen corner.</summary>
    public class NotificationArea : Control
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(NotificationPosition), typeof(NotificationArea), new PropertyMetadata(NotificationPosition.TopRight));

        public static readonly DependencyProperty MaxItemsProperty = DependencyProperty.Register(
            nameof(MaxItems), typeof(int), typeof(NotificationArea), new PropertyMetadata(int.MaxValue));

        public NotificationPosition Position { get => (NotificationPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public int MaxItems { get => (int)GetValue(MaxItemsProperty); set => SetValue(MaxItemsProperty, value); }
    }
}
