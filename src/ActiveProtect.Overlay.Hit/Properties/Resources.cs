using System.Drawing;

namespace ActiveProtect.Overlay.Hit.Properties
{
    /// <summary>
    /// The handler's overlay icon, embedded in the assembly (a blank placeholder).
    /// </summary>
    internal static class Resources
    {
        internal static Icon hit => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("hit.ico"));
    }
}
