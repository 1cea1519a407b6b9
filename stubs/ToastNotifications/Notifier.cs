// Stand-in for ToastNotifications: each toast is a small borderless window in the chosen corner of the parent
// window, stacked with the others, closed when its lifetime ends or when there are more than the maximum.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Position;

namespace ToastNotifications;

public class Notifier : IDisposable
{
    private readonly NotifierConfiguration _configuration = new();
    private readonly List<Window> _toasts = [];

    public Notifier(Action<NotifierConfiguration> configure) => configure(_configuration);

    internal void Show(string message, Brush background)
    {
        Dispatcher dispatcher = _configuration.Dispatcher ?? Application.Current.Dispatcher;
        dispatcher.InvokeAsync(() =>
        {
            // Each toast is its own window here, unlike ToastNotifications, which hosts all of its
            // toasts in one transparent window over the parent.
            Window toast = new()
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                Background = background,
                Content = new TextBlock
                {
                    Text = message,
                    Foreground = Brushes.White,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 350,
                    Margin = new Thickness(12),
                },
            };
            toast.Closed += (_, _) =>
            {
                _toasts.Remove(toast);
                Arrange();
            };
            toast.MouseLeftButtonUp += (_, _) => toast.Close();

            Window? owner = _configuration.PositionProvider?.ParentWindow;
            if (owner is { IsLoaded: true })
                toast.Owner = owner;

            _toasts.Add(toast);
            toast.Show();

            int maximum = _configuration.LifetimeSupervisor?.MaximumNotificationCount ?? 5;
            while (_toasts.Count > maximum)
                _toasts[0].Close();

            Arrange();

            DispatcherTimer timer = new() { Interval = _configuration.LifetimeSupervisor?.NotificationLifetime ?? TimeSpan.FromSeconds(5) };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                toast.Close();
            };
            timer.Start();
        });
    }

    /// <summary>Places the toasts in the corner, the newest nearest to it.</summary>
    private void Arrange()
    {
        WindowPositionProvider? position = _configuration.PositionProvider;
        Window? owner = position?.ParentWindow;
        Rect area = owner is { IsLoaded: true, WindowState: not WindowState.Minimized }
            ? new Rect(owner.Left, owner.Top, owner.ActualWidth, owner.ActualHeight)
            : SystemParameters.WorkArea;
        Corner corner = position?.Corner ?? Corner.BottomRight;
        double offsetX = position?.OffsetX ?? 0, offsetY = position?.OffsetY ?? 0;

        double stacked = 0;
        for (int i = _toasts.Count - 1; i >= 0; i--)
        {
            Window toast = _toasts[i];
            bool right = corner is Corner.TopRight or Corner.BottomRight;
            bool bottom = corner is Corner.BottomRight or Corner.BottomLeft;
            toast.Left = right ? area.Right - toast.ActualWidth - offsetX : area.Left + offsetX;
            toast.Top = bottom ? area.Bottom - toast.ActualHeight - offsetY - stacked : area.Top + offsetY + stacked;
            stacked += toast.ActualHeight + 5;
        }
    }

    public void Dispose()
    {
        Dispatcher dispatcher = _configuration.Dispatcher ?? Application.Current.Dispatcher;
        dispatcher.InvokeAsync(() =>
        {
            foreach (Window toast in _toasts.ToList())
                toast.Close();
        });
        GC.SuppressFinalize(this);
    }
}
