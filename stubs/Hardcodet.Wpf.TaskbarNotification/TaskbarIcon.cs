// Stand-in for Hardcodet.Wpf.TaskbarNotification: the Windows notification area is a host that is
// not here. TaskbarIcon holds its icon, tooltip and context menu; a balloon tip is written to the trace;
// a custom balloon is shown in a WPF popup at the bottom right of the work area and, after its
// timeout, asked to close through BalloonClosing (a handler that marks it handled closes it itself).
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : FrameworkElement
    {
        public static readonly RoutedEvent BalloonClosingEvent = EventManager.RegisterRoutedEvent(
            "BalloonClosing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public string ToolTipText { get; set; }

        public ImageSource IconSource { get; set; }

        public static void AddBalloonClosingHandler(DependencyObject element, RoutedEventHandler handler) =>
            ((UIElement)element).AddHandler(BalloonClosingEvent, handler);

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol) =>
            Trace.WriteLine("[" + symbol + "] " + title + ": " + message);

        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            var area = SystemParameters.WorkArea;
            var popup = new Popup
            {
                Child = balloon, PopupAnimation = animation, AllowsTransparency = true, StaysOpen = true,
                Placement = PlacementMode.AbsolutePoint, HorizontalOffset = area.Right - 340, VerticalOffset = area.Bottom - 160
            };
            popup.IsOpen = true;
            if (!timeout.HasValue) return;
            var timer = new DispatcherTimer { Interval = System.TimeSpan.FromMilliseconds(timeout.Value) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                var closing = new RoutedEventArgs(BalloonClosingEvent, balloon);
                balloon.RaiseEvent(closing);
                if (!closing.Handled) popup.IsOpen = false;
            };
            timer.Start();
        }
    }
}
