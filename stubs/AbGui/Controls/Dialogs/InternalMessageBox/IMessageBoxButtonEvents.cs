// Stand-in for the maker's AbGui library: content of a message box that reports its button clicks.
using System.Windows;

namespace AbGui.Controls.Dialogs.InternalMessageBox
{
    public delegate void OnButtonClicked(MessageBoxResult result);

    public interface IMessageBoxButtonEvents
    {
        event OnButtonClicked OnButtonClicked;
    }
}
