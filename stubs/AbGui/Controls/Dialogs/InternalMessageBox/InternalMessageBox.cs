// Stand-in for the maker's AbGui library: a message box shown inside the window (an overlay
// control placed in the window), and the helper that shows it and reports the clicked button.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AbGui.Controls.Dialogs.InternalMessageBox
{
    public enum InternalMessageBoxImage
    {
        None,
        Information,
        Question,
        Warning,
        Error
    }

    public class InternalMessageBox : Border
    {
        private readonly TextBlock _header = new TextBlock { FontWeight = FontWeights.Bold };
        private readonly TextBlock _message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 6) };
        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        /// <summary>
        /// The box that the helper shows: the last one loaded.
        /// </summary>
        internal static InternalMessageBox Current { get; private set; }

        public InternalMessageBox()
        {
            Visibility = Visibility.Collapsed;
            Background = Brushes.White;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(12);
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            MaxWidth = 420;
            Child = new StackPanel { Children = { _header, _message, _buttons } };
            Loaded += (s, e) => Current = this;
        }

        internal void Show(string header, string message, InternalMessageBoxImage image, MessageBoxButton buttons,
            Action<MessageBoxResult> callback)
        {
            _header.Text = image == InternalMessageBoxImage.None ? header : image + ": " + header;
            _message.Text = message;
            _buttons.Children.Clear();
            foreach (var result in Results(buttons))
            {
                var button = new Button { Content = result.ToString(), Padding = new Thickness(12, 2, 12, 2), Margin = new Thickness(4, 0, 0, 0) };
                button.Click += (s, e) =>
                {
                    Visibility = Visibility.Collapsed;
                    callback?.Invoke(result);
                };
                _buttons.Children.Add(button);
            }
            Visibility = Visibility.Visible;
        }

        private static MessageBoxResult[] Results(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel: return new[] { MessageBoxResult.OK, MessageBoxResult.Cancel };
                case MessageBoxButton.YesNo: return new[] { MessageBoxResult.Yes, MessageBoxResult.No };
                case MessageBoxButton.YesNoCancel: return new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel };
                default: return new[] { MessageBoxResult.OK };
            }
        }
    }

    public static class InternalMessageBoxHelper
    {
        /// <summary>
        /// Shows the window's message box; without one, a system message box.
        /// </summary>
        public static void Show(string header, string message, InternalMessageBoxImage image, MessageBoxButton buttons,
            Action<MessageBoxResult> callback)
        {
            if (InternalMessageBox.Current != null)
                InternalMessageBox.Current.Show(header, message, image, buttons, callback);
            else
                callback?.Invoke(MessageBox.Show(message, header, buttons));
        }

        public static void Show(string message, InternalMessageBoxImage image, MessageBoxButton buttons) =>
            Show(image.ToString(), message, image, buttons, null);
    }
}
