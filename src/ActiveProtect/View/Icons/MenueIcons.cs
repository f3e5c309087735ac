using ActiveProtect.View.Controls;
using ActiveProtect.ViewModel.ViewModels;

namespace ActiveProtect.View.Icons
{
    /// <summary>
    /// The menus window's navigation icons: buttons for the three pages (their art is a blank
    /// placeholder, so they show their labels).
    /// </summary>
    public class Menuestatistikicon : NavigationButton
    {
        public Menuestatistikicon()
        {
            MenueType = ActiveProtectStates.Statistics;
            ButtonLabelling = "Statistics";
        }
    }

    public class Menueprotokollicon : NavigationButton
    {
        public Menueprotokollicon()
        {
            MenueType = ActiveProtectStates.Protocol;
            ButtonLabelling = "Protocol";
        }
    }

    public class Menueeinstellungenicon : NavigationButton
    {
        public Menueeinstellungenicon()
        {
            MenueType = ActiveProtectStates.Settings;
            ButtonLabelling = "Settings";
        }
    }
}
