// Stand-in for ToastNotifications: where the toasts go and how long they stay.
using System.Windows;
using System.Windows.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications.Core
{
    public class NotifierConfiguration
    {
        public WindowPositionProvider? PositionProvider { get; set; }

        public TimeAndCountBasedLifetimeSupervisor? LifetimeSupervisor { get; set; }

        public Dispatcher? Dispatcher { get; set; }
    }
}

namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    }

    public class WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
    {
        /// <summary>The window the toasts belong to: the one given, or the main window once there is one.</summary>
        public Window? ParentWindow => parentWindow ?? Application.Current?.MainWindow;

        public Corner Corner { get; } = corner;

        public double OffsetX { get; } = offsetX;

        public double OffsetY { get; } = offsetY;
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count) => Count = count;

        public int Count { get; }

        public static MaximumNotificationCount FromCount(int count) => new(count);
    }

    /// <summary>
    /// This class only holds the two values, and Notifier applies them itself. The library's
    /// supervisor closes expired and surplus toasts on its own.
    /// </summary>
    public class TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
    {
        public TimeSpan NotificationLifetime { get; } = notificationLifetime;

        public int MaximumNotificationCount { get; } = maximumNotificationCount.Count;
    }
}
