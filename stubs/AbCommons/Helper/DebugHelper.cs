// Stand-in for the maker's AbCommons library: tells the designer from a running program.
using System.ComponentModel;
using System.Windows;

namespace AbCommons.Helper
{
    public static class DebugHelper
    {
        public static bool IsDesignTime() => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}
