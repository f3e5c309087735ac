// Stand-in for the maker's AbGui library: a window's title bar with its title and the minimize,
// maximize and close buttons, which act on the window it sits in.
using System.Windows;
using System.Windows.Controls;

namespace AbGui.Controls.Bars
{
    public class Titlebar : DockPanel
    {
        public Titlebar()
        {
            var title = new TextBlock { Margin = new Thickness(8, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };
            Children.Add(Button("×", window => window.Close()));
            Children.Add(Button("□", window =>
                window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized));
            Children.Add(Button("_", window => window.WindowState = WindowState.Minimized));
            Children.Add(title);
            Loaded += (s, e) => title.Text = Window.GetWindow(this)?.Title;
        }

        private UIElement Button(string text, System.Action<Window> action)
        {
            var button = new Button { Content = text, Width = 32 };
            button.Click += (s, e) => action(Window.GetWindow(this));
            SetDock(button, Dock.Right);
            return button;
        }
    }
}
