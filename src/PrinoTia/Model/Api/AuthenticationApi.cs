/*
 * Talks to the key server for password resets, device logins and token checks. Each call posts a
 * method name plus parameters and reads an integer "code" field from the JSON reply. A successful
 * login stores the returned token on the user held by RegistrationApi and persists it, while a
 * failed token check clears and persists it. Both login and token check identify the machine by
 * GetSystemId. That id is an MD5 hash built from WMI data and the stored user id, so the server
 * ties tokens to that combination.
 */
using System;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using AbCommons.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrinoTia.Model.Api
{
    public static class AuthenticationApi
    {
        private const string MethodLoginCustomer = "loginCustomer";
        private const string MethodIsTokenValid = "isTokenValid";
        private const string MethodResetPassword = "resetPassword";

        private const string ParameterUser = "login";
        private const string ParameterPassword = "password";
        private const string ParameterToken = "token";
        private const string ParameterComputerId = "systemId";

        private const string JsonCode = "code";
        private const string JsonData = "data";
        private const string JsonToken = "token";

        /// <summary>
        /// Returns true only when the reply carries code 200. An empty reply, a missing code (read
        /// as 0) or any other code gives false. A reply that is not JSON, or a code that is not an
        /// integer, throws from JObject.Parse or int.Parse to the caller.
        /// </summary>
        public static async Task<bool> ResetPassword(string user)
        {
            var data = new System.Collections.Generic.Dictionary<string, string>
            {
                {"method", MethodResetPassword},
                {ParameterUser, user}
            };

            var response = await InternetHelper.PostRequest("https://key.obrotia.example/index.php", data, 15000);
            if (string.IsNullOrWhiteSpace(response)) return false;

            var json = JObject.Parse(response);
            if (json == null) return false;

            switch (int.Parse(json[JsonCode]?.ToString() ?? "0"))
            {
                case 200:
                    return true;
                case 403:
                    //user does not exist in our database
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A blank user or password throws ArgumentException before any request. No reply or
        /// unparsable JSON maps to Later, so callers can try again. Only the server code decides
        /// the other results, and TooMany is not produced here.
        /// </summary>
        public static async Task<LoginResult> LoginComputer(string user, string password)
        {
            if (string.IsNullOrWhiteSpace(user)) throw new ArgumentException("parameter: user not valid");
            if (string.IsNullOrWhiteSpace(password)) throw new ArgumentException("parameter: password not valid");

            var data = new System.Collections.Generic.Dictionary<string, string>
            {
                {"method", MethodLoginCustomer},
                {ParameterComputerId, GetSystemId()},
                {ParameterUser, user},
                {ParameterPassword, password}
            };

            var response = await InternetHelper.PostRequest("https://key.obrotia.example/index.php", data, 15000);
            if (string.IsNullOrWhiteSpace(response)) return LoginResult.Later;

            JObject json;
            try
            {
                json = JObject.Parse(response);
            }
            catch (JsonReaderException)
            {
                return LoginResult.Later;
            }
            if (json == null) return LoginResult.Later;

            // A missing code field becomes "0" and falls to the default branch, giving
            // UnhandledError.
            switch (int.Parse(json[JsonCode]?.ToString() ?? "0"))
            {
                case 200:
                    return LoginSuccessHandler(json[JsonData]);
                case 403:
                    //user and device allocation wrong
                    return LoginWrongHandler();
                case 506:
                    //user and device allocation ok but to many devices assigned to user
                    return LoginContactSupportHandler();
                default:
                    //should not appear unless server side changed the code we expect
                    return LoginResult.UnhandledError;
            }
        }


        /// <summary>
        /// Reads the token from the reply's data object, writes it onto the shared user and
        /// persists it. Persisting also drops the cached registration, so the next access reloads
        /// it from disk.
        /// </summary>
        private static LoginResult LoginSuccessHandler(JToken json)
        {
            RegistrationApi.GetUser().Token = (string)json[JsonToken];
            RegistrationApi.StoreRegistration();
            return LoginResult.Success;
        }

        private static LoginResult LoginWrongHandler()
        {
            return LoginResult.LoginWrong;
        }

        private static LoginResult LoginContactSupportHandler()
        {
            return LoginResult.ContactSupport;
        }

        /// <summary>
        /// With no stored token, returns false without a request. The system id goes in the login
        /// parameter and the token in the password parameter. Any parsed reply other than code 200,
        /// such as 403 or 500, clears the stored token through InvalidToken.
        /// </summary>
        public static async Task<bool> IsTokenValid()
        {
            var token = RegistrationApi.GetUser().Token;
            if (string.IsNullOrWhiteSpace(token)) return false;

            var data = new System.Collections.Generic.Dictionary<string, string>
            {
                {"method", MethodIsTokenValid},
                {ParameterUser, GetSystemId()},
                {ParameterPassword, token}
            };

            var response = await InternetHelper.PostRequest("https://key.obrotia.example/index.php", data, 15000);
            // no answer says nothing about the token, so it is kept
            if (string.IsNullOrWhiteSpace(response)) return false;

            var json = JObject.Parse(response);
            if (json == null) return InvalidToken();

            switch (int.Parse(json[JsonCode]?.ToString() ?? "0"))
            {
                case 200:
                    return true;
                case 403:
                    return InvalidToken();
                default:
                    return InvalidToken();
            }
        }

        /// <summary>
        /// Setting the token to null makes later IsTokenValid calls return false at once, until
        /// LoginComputer stores a new one.
        /// </summary>
        private static bool InvalidToken()
        {
            //remove invalid token
            RegistrationApi.GetUser().Token = null;
            RegistrationApi.StoreRegistration();
            return false;
        }

        /// <summary>
        /// Concatenates the CPU id, Windows user name and stored user id, then hashes the result. A
        /// different account on the same machine, or a different processor, therefore yields a
        /// different id. A null part concatenates as an empty string.
        /// </summary>
        public static string GetSystemId()
        {
            var cpuId = GetCpuId();
            var user = GetWindowsUser();
            var id = cpuId + user + RegistrationApi.GetUser().AbUserId;
            return HashHelper.CreateMd5HexString(id);
        }

        public static string GetSystemToken()
        {
            // Starts validation without awaiting it and returns the token as it is stored now. A
            // token that the background check later clears is still returned by this call.
            Task.Factory.StartNew(() => IsTokenValid());

            return RegistrationApi.GetUser().Token;
        }

        /// <summary>
        /// Returns the processorID of the first Win32_Processor instance, or null when WMI lists
        /// none.
        /// </summary>
        private static string GetCpuId()
        {
            using (var mbs = new ManagementClass("win32_processor"))
            using (var mbsList = mbs.GetInstances())
                return mbsList.Cast<ManagementBaseObject>().Select(managementObject => managementObject.Properties["processorID"].Value.ToString()).FirstOrDefault();
        }

        /// <summary>
        /// Returns the UserName of the first Win32_ComputerSystem instance, or null when the query
        /// returns no rows.
        /// </summary>
        private static string GetWindowsUser()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
            using (var computerSystems = searcher.Get())
                return computerSystems.Cast<ManagementBaseObject>().Select(obj => obj["UserName"].ToString()).FirstOrDefault();
        }
    }
}
