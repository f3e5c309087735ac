// Stand-in for the maker's AbGui library: the loading icon; its art is a blank placeholder circle.
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AbGui.Resources.Icons.Vector
{
    public class LoadingIcon : Shape
    {
        public LoadingIcon()
        {
            Width = 32;
            Height = 32;
        }

        protected override Geometry DefiningGeometry => new EllipseGeometry(new Rect(0, 0, Width, Height));
    }
}
