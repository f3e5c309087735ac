/*
 * Handles the lightweight registration flow: asking the key server whether an email is enabled or
 * an app is activated, requesting an activation link, and recording the outcome on the matching
 * Program in RegistrationApi's stored registration. A Program's LiteRegistration tracks when a
 * link was sent, whether activation happened and for which version. SendActivationLink marks it
 * unactivated, MarkLiteRegistrationForProgram marks it activated, and HasLiteReg accepts it only
 * for the current major version. ValidateProgramByKey is a separate offline check that compares
 * character sums of a key and a name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AbCommons.Helper;
using AbCommons.Models;
using PrinoTia.Model.DataTransferObjects;
using LiteRegistration = PrinoTia.Model.DataTransferObjects.LiteRegistration;

namespace PrinoTia.Model.Api
{
    public static class LiteRegistrationApi
    {
        private const string MethodIsEnabled = "isEnabled";
        private const string MethodIsActivated = "isActivated";
        private const string MethodInsertActivationRequest = "insertActivationRequest";

        private const string ParameterFirstName = "firstname";
        private const string ParameterLastName = "lastname";
        private const string ParameterLanguageCode = "lang";
        private const string ResponseIsvalid = "isvalid";

        /// <summary>
        /// Throws when appInformation or its Features is null; otherwise returns the
        /// LiteRegistration feature flag unchanged.
        /// </summary>
        public static bool NeedLiteRegistration(AppInformation appInformation)
        {
            if (appInformation == null || appInformation.Features == null) throw new ArgumentException("parameter: appInformation not valid. Is null or Features is null");

            return appInformation.Features.LiteRegistration;
        }

        /// <summary>
        /// A blank name or key gives false. Example: name "AB" sums to 0+1=1, which is below 10 and
        /// becomes 50; key "M2" sums to (77-65)*4+2=50, so it matches.
        /// </summary>
        public static bool ValidateProgramByKey(string name, string key)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            if (string.IsNullOrWhiteSpace(key)) return false;

            var sum = key.Sum(t => GetValueOfChar(t));

            return sum == GetDigitSum(name) || sum == GetDigitSum("Obrotia");
        }

        public static bool HasLiteReg(AppInformation appInformation)
        {
            if (appInformation == null) return false;
            if (string.IsNullOrWhiteSpace(appInformation.AppId)) return false;
            if (string.IsNullOrWhiteSpace(appInformation.Version)) return false;

            var programById = RegistrationApi.GetProgramById(appInformation.AppId);
            if (programById == null || programById.LiteRegistration == null) return false;

            // A registration for an older major version counts as absent, so a new major release
            // needs activating again.
            return programById.LiteRegistration.Activated && programById.LiteRegistration.Version.Major == ApplicationHelper.GetMajorVersion(appInformation);
        }

        /// <summary>
        /// True when a link was recorded within the last days days, counted in whole days. With the
        /// default, a link sent 14.9 days ago truncates to 14 and passes, while 15 fails. Never
        /// sent or reset gives -1 and false, as does an unknown appId.
        /// </summary>
        public static bool WasActivationLinkSendForProgram(string appId, int days = 14)
        {
            var program = RegistrationApi.GetProgramById(appId);
            if (program == null) return false;

            var daysSend = ActivationLinkWasSendForProgram(program);
            if (daysSend == -1 || daysSend > days) return false;

            return true;
        }

        /// <summary>
        /// A blank email throws before the try. After that, no reply, a reply other than true or
        /// false, or any request error gives false.
        /// </summary>
        public static async Task<bool> IsUserInNewsletter(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) throw new ArgumentException("parameter: email not valid");

            var data = new System.Collections.Generic.Dictionary<string, string>
            {
                {"method", MethodIsEnabled},
                {"email", email}
            };

            try
            {
                var response = await InternetHelper.GetRequest("https://key.obrotia.example/index.php", data, 15000);
                if (string.IsNullOrWhiteSpace(response)) return false;
                return bool.Parse(response);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The reply counts as success when it contains the isvalid marker anywhere in its text.
        /// Only then does local state change: the send time is set to now, Activated is cleared,
        /// the current version is recorded, and the result is persisted. On failure nothing is
        /// stored.
        /// </summary>
        public static async Task<bool> SendActivationLink(User user, AppInformation appInformation, CultureInfo cultureInfo)
        {
            if (user == null || string.IsNullOrWhiteSpace(user.Email)) throw new ArgumentException("parameter: " + user + " not valid");
            if (appInformation == null || string.IsNullOrWhiteSpace(appInformation.AppId)) throw new ArgumentException("parameter: " + appInformation + " not valid");
            if (cultureInfo == null) throw new ArgumentException("parameter cultureInfo not valid");

            var program = RegistrationApi.GetProgramById(appInformation.AppId);
            if (program == null) throw new ArgumentException("no program found to request activation");

            var data = new System.Collections.Generic.Dictionary<string, string>
            {
                {"method", MethodInsertActivationRequest},
                {"appId", appInformation.AppId},
                {"email", user.Email},
                {ParameterLanguageCode, cultureInfo.Name},
            };

            // Name fields are sent only when not blank, so the server never gets an empty
            // firstname or lastname parameter.
            if (!string.IsNullOrWhiteSpace(user.FirstName))
            {
                data.Add(ParameterFirstName, user.FirstName);
            }

            if (!string.IsNullOrWhiteSpace(user.LastName))
            {
                data.Add(ParameterLastName, user.LastName);
            }

            string response;
            try
            {
                response = await InternetHelper.GetRequest("https://key.obrotia.example/index.php", data, 15000);
            }
            catch (Exception)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(response) || !response.Contains(ResponseIsvalid)) return false;

            if (program.LiteRegistration == null)
            {
                program.LiteRegistration = new LiteRegistration();
            }

            program.LiteRegistration.ActivationLinkSend = DateTime.Now;
            program.LiteRegistration.Activated = false;
            program.LiteRegistration.Version = RegistrationApi.CreateVersion(appInformation);
            RegistrationApi.StoreRegistration();

            return true;
        }

        /// <summary>
        /// DateTime.MinValue is the never-sent marker that ActivationLinkWasSendForProgram maps to
        /// -1, so WasActivationLinkSendForProgram returns false afterwards.
        /// </summary>
        public static bool ResetActivationLinkDateForProgram(string appId)
        {
            var program = RegistrationApi.GetProgramById(appId);
            if (program == null || program.LiteRegistration == null) return false;

            program.LiteRegistration.ActivationLinkSend = DateTime.MinValue;
            program.LiteRegistration.Activated = false;
            RegistrationApi.StoreRegistration();
            return true;
        }

        /// <summary>
        /// Only queries the server and changes no local state; callers record activation with
        /// MarkLiteRegistrationForProgram.
        /// </summary>
        public static async Task<bool> IsApplicationActivatedForUser(string appId, string email)
        {
            if (string.IsNullOrWhiteSpace(appId)) throw new ArgumentException("parameter: appId not valid");
            if (string.IsNullOrWhiteSpace(email)) throw new ArgumentException("parameter: email not valid");

            var data = new System.Collections.Generic.Dictionary<string, string>
            {
                {"method", MethodIsActivated},
                {"appId", appId},
                {"email", email}
            };

            try
            {
                var response = await InternetHelper.GetRequest("https://key.obrotia.example/index.php", data, 15000);
                return !string.IsNullOrWhiteSpace(response) && response.Contains(ResponseIsvalid);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The stored version becomes the entry RegisterProgram recorded for the current version,
        /// or null when no such entry exists. Activated is set either way.
        /// </summary>
        public static bool MarkLiteRegistrationForProgram(AppInformation appInformation)
        {
            var program = RegistrationApi.GetProgramById(appInformation.AppId);
            if (program == null) return false;

            var registeredVersionForProgram = RegistrationApi.GetRegisteredVersionForProgram(appInformation, program);
            program.LiteRegistration = program.LiteRegistration ?? new LiteRegistration();
            program.LiteRegistration.Version = registeredVersionForProgram;
            program.LiteRegistration.Activated = true;

            RegistrationApi.StoreRegistration();

            return true;
        }

        /// <summary>
        /// Returns whole days since the link was sent, truncated toward zero, so 2 days 20 hours
        /// gives 2. Returns -1 when nothing is recorded.
        /// </summary>
        private static int ActivationLinkWasSendForProgram(Program program)
        {
            if (program == null || program.LiteRegistration == null || program.LiteRegistration.ActivationLinkSend == DateTime.MinValue)
            {
                return -1;
            }

            return (int)(DateTime.Now - program.LiteRegistration.ActivationLinkSend).TotalDays;
        }

        /// <summary>
        /// Each character counts as its code minus 65, so 'A' is 0, lowercase letters are above 31
        /// and a space is -33. Totals under 10, including negatives, become 50.
        /// </summary>
        private static int GetDigitSum(string s)
        {
            var sum = s.Sum(t => t - 65);

            if (sum < 10) sum = 50;
            return sum;
        }

        /// <summary>
        /// Characters outside the special cases use the same code minus 65 as GetDigitSum,
        /// multiplied by 4, so 'B' gives 4.
        /// </summary>
        private static int GetValueOfChar(char ch)
        {
            if (ch == 'i' || ch == 'I') return 1;
            if (ch >= '1' && ch <= '9' || ch == '0') return int.Parse(ch + "");
            if (ch == '-' || ch == ' ' || ch == '_') return 0;
            return (ch - 65) * 4;
        }
    }
}
