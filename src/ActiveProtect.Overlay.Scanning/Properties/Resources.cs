using System.Drawing;

namespace ActiveProtect.Overlay.Scanning.Properties
{
    /// <summary>
    /// The handler's overlay icon, embedded in the assembly (a blank placeholder).
    /// </summary>
    internal static class Resources
    {
        internal static Icon rotate => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("rotate.ico"));
    }
}
