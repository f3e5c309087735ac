using System.Diagnostics;
using AbApi.Interfaces;

namespace ActiveProtect.Model.Api.AbApiHandler
{
    /// <summary>
    /// An update the user downloads himself: the download page the API names is opened.
    /// </summary>
    public class CustomDownloadUpdateManuallyHandler : IAbApiEventHandler
    {
        public void Execute(string data)
        {
            AbLog.Log.Instance.Info("Update available for manual download: " + data);
            Process.Start(data);
        }
    }
}
