using AbApi.Models;
using PrinoTia.Model.DataTransferObjects;

namespace ActiveProtect.Model.Api
{
    /// <summary>
    /// The default start request of the maker's API, with the registered user's e-mail and id.
    /// </summary>
    public class ActiveProtectRequestSettings : AbApiRequestSettings
    {
        public ActiveProtectRequestSettings(AbApiRequestSettings requestSettings, User user)
        {
            Url = requestSettings.Url;
            foreach (var value in requestSettings.Values) Values[value.Key] = value.Value;
            Values["em"] = user?.Email ?? "";
            Values["uid"] = user?.AbUserId ?? "";
        }
    }
}
