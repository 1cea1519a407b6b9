// Stand-in for ToastNotifications.Messages: the four kinds of toast.
using System.Windows.Media;

namespace ToastNotifications.Messages;

/// <summary>
/// Only the message-only overloads exist here; the library's also take display options.
/// </summary>
public static class NotifierExtensions
{
    public static void ShowSuccess(this Notifier notifier, string message) => notifier.Show(message, Brushes.SeaGreen);

    public static void ShowInformation(this Notifier notifier, string message) => notifier.Show(message, Brushes.SteelBlue);

    public static void ShowWarning(this Notifier notifier, string message) => notifier.Show(message, Brushes.DarkOrange);

    public static void ShowError(this Notifier notifier, string message) => notifier.Show(message, Brushes.Firebrick);
}
