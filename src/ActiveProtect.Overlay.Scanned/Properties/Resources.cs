using System.Drawing;

namespace ActiveProtect.Overlay.Scanned.Properties
{
    /// <summary>
    /// The handler's overlay icon, embedded in the assembly (a blank placeholder).
    /// </summary>
    internal static class Resources
    {
        internal static Icon check => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("check.ico"));
    }
}
