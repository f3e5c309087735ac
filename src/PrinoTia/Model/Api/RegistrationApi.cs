/*
 * Keeps the locally stored registration: the user, each installed program and its recorded
 * versions. It lives in an XML entry inside a zip under local application data, opened with the
 * Password constant. The Registration property loads it lazily and caches it. StoreRegistration
 * writes the cached instance back and drops the cache, so the next read reloads from disk. Both
 * wait on the same named mutex, so processes using that name do not read and write the file at
 * once. TrackPrograms reports versions not yet tracked to the key server and marks them tracked
 * after a true reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AbCommons.Helper;
using AbCommons.Models;
using PrinoTia.Model.DataTransferObjects;
using AbZip.Serialization;
using Newtonsoft.Json.Linq;
using Version = PrinoTia.Model.DataTransferObjects.Version;

namespace PrinoTia.Model.Api
{
    public static class RegistrationApi
    {
        internal const string Api = "https://key.obrotia.example/index.php";
        private const string MethodRegisterPrograms = "registerPrograms";

        internal const string ParameterMethod = "method";
        internal const string ParameterEmail = "email";
        internal const string ParameterAffiliate = "affiliate";
        internal const string ParameterActivationDate = "activationDate";
        internal const string ParameterAppId = "appId";
        internal const string ParameterRegister = "register";
        internal const string ParameterVersions = "versions";
        internal const string ParameterVersion = "version";
        internal const string ParameterPrograms = "programs";
        internal const string ParameterProgram = "program";
        internal const string ParameterOsVersion = "osVersion";
        internal const string ParameterOsLang = "osLang";

        /// <summary>
        /// Path of the zip archive; the XML entry inside it is named by UserIdFileName.
        /// </summary>
        public static readonly string UserIdFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotia", UserIdZipFile);
        private const string UserIdFileName = "ui.xml";
        private const string UserIdZipFile = ".data";
        private const string Password = "userdata_entries";

        private const string Obrotia = "Obrotia";

        /// <summary>
        /// Cache of the loaded registration; null means the next Registration read loads from disk.
        /// </summary>
        private static Registration _registration;

        /// <summary>
        /// Every program is listed in the request, including ones whose versions array ends up
        /// empty, but only untracked versions are listed. Returns true without a request when
        /// nothing is untracked.
        /// </summary>
        public static async Task<bool> TrackPrograms()
        {
            var json = new JObject();
            json.Add(ParameterEmail, GetUser().Email);
            json.Add(ParameterOsVersion, WindowsVersionHelper.VersionString);
            json.Add(ParameterOsLang, CultureInfo.CurrentUICulture.Name);
            var programs = new JArray();
            json.Add(ParameterPrograms, programs);
            var anythingToTrack = false;
            var sent = new HashSet<string>();
            foreach (var program in Registration.Programs)
            {
                var programJson = new JObject();
                programJson.Add(ParameterAppId, program.AppId);
                programs.Add(programJson);

                var versions = new JArray();
                programJson.Add(ParameterVersions, versions);

                foreach (var version in program.InstallationDates.Values)
                {
                    if (version.IsTracked) continue;

                    anythingToTrack = true;
                    // Sent versions are remembered by a key of app id, version string and
                    // affiliate joined by '|'. After the await, Registration may return a freshly
                    // loaded instance, so marking must match by value rather than by object.
                    sent.Add(program.AppId + "|" + version.GetVersionString() + "|" + version.Affiliate);

                    var versionJson = new JObject();
                    versionJson.Add(ParameterAffiliate, version.Affiliate);
                    versionJson.Add(ParameterVersion, version.GetVersionString());
                    versionJson.Add(ParameterActivationDate, version.InstallationTime.ToLongDateString());
                    versions.Add(versionJson);
                }
            }

            //nothing to track
            if (!anythingToTrack) return true;

            var data = new Dictionary<string, string>
            {
                {ParameterMethod, MethodRegisterPrograms},
                {ParameterRegister, json.ToString()}
            };

            try
            {
                var response = await InternetHelper.PostRequest(Api, data, 15000);
                if (string.IsNullOrWhiteSpace(response)) return false;
                // bool.Parse accepts only true or false text; anything else throws and is caught,
                // giving false.
                var registrationIsSuccessful = bool.Parse(response);

                if (registrationIsSuccessful)
                {
                    // Only versions that were in the request are marked; versions added during the
                    // request stay untracked for the next call.
                    foreach (var version in Registration.Programs.SelectMany(program => program.InstallationDates.Values
                                 .Where(version => sent.Contains(program.AppId + "|" + version.GetVersionString() + "|" + version.Affiliate))))
                    {
                        version.IsTracked = true;
                    }

                    StoreRegistration();
                }

                return registrationIsSuccessful;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// AppId, Affiliate and Version must be non-blank. Registering a version whose key already
        /// exists leaves that entry unchanged, but the registration is still written.
        /// </summary>
        public static void RegisterProgram(AppInformation appInformation)
        {
            if (appInformation == null || string.IsNullOrWhiteSpace(appInformation.AppId) || string.IsNullOrWhiteSpace(appInformation.Affiliate) || string.IsNullOrWhiteSpace(appInformation.Version))
            {
                throw new ArgumentException("appInformation not valid");
            }

            AddProgramVersion(appInformation.AppName, appInformation.AppId, CreateVersion(appInformation));
            StoreRegistration();
        }

        public static bool HasLocalEmail()
        {
            return !string.IsNullOrWhiteSpace(GetUser().Email);
        }

        /// <summary>
        /// Each call stamps the current time and an untracked state; Major and Minor come from
        /// ApplicationHelper.
        /// </summary>
        internal static Version CreateVersion(AppInformation appInformation)
        {
            return new Version
            {
                Affiliate = appInformation?.Affiliate,
                InstallationTime = DateTime.Now,
                IsTracked = false,
                Major = ApplicationHelper.GetMajorVersion(appInformation),
                Minor = ApplicationHelper.GetMinorVersion(appInformation)
            };
        }

        public static User GetUser()
        {
            return Registration.User;
        }

        /// <summary>
        /// Fields are copied only when non-blank, and any non-blank field counts as a change even
        /// if it equals the stored value. It returns false without writing only when a user exists
        /// and none of the three fields is given. When no user is stored, the passed object itself
        /// becomes the stored user.
        /// </summary>
        public static bool UpdateOrRegisterUser(User user)
        {
            if (user == null) throw new ArgumentException("parameter: User not valid");

            var localUser = GetUser();
            var changed = false;

            if (localUser == null)
            {
                localUser = user;
                changed = true;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(user.Email))
                {
                    changed = true;
                    localUser.Email = user.Email;
                }

                if (!string.IsNullOrWhiteSpace(user.FirstName))
                {
                    changed = true;
                    localUser.FirstName = user.FirstName;
                }

                if (!string.IsNullOrWhiteSpace(user.LastName))
                {
                    changed = true;
                    localUser.LastName = user.LastName;
                }
            }

            if (!changed) return false;

            Registration.User = localUser;
            StoreRegistration();
            return true;
        }

        private static Registration LoadRegistration()
        {
            // Falls back to an empty Registration when deserialization returns null.
            return (Registration) ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(Registration), UserIdFileName, UserIdFilePath, Password) ?? new Registration();
        }

        /// <summary>
        /// Registration is read while this mutex is held. A mutex is reentrant for its owning
        /// thread, so the getter's own wait on the same name succeeds.
        /// </summary>
        internal static void StoreRegistration()
        {
            using (var singleInstanceMutex = new Mutex(false, "AbCore.PrinoTia"))
            {
                if (!singleInstanceMutex.WaitOne()) return;

                try
                {
                    ZipedXmlSerializationHelper.SerializeToFileInZip(Registration, UserIdFileName, UserIdFilePath, Password);
                    // Clearing the cache makes the next read reload the file, so objects fetched
                    // before this call are not the instances that later reads return.
                    _registration = null;
                }
                finally
                {
                    singleInstanceMutex.ReleaseMutex();
                }
            }
        }

        internal static Registration Registration
        {
            get
            {
                using (var singleInstance = new Mutex(false, "AbCore.PrinoTia"))
                {
                    if (!singleInstance.WaitOne()) return null;

                    var registration = _registration;
                    if (registration == null)
                    {
                        registration = LoadRegistration();
                        _registration = registration;
                    }

                    singleInstance.ReleaseMutex();

                    return registration;
                }
            }
        }

        /// <summary>
        /// Matches AppId with ordinal, case-sensitive equality; returns null when no program has
        /// that id.
        /// </summary>
        public static Program GetProgramById(string appId)
        {
           return Registration.Programs.FirstOrDefault(tmp => tmp.AppId == appId);
        }

        /// <summary>
        /// Versions are keyed by version.ToString(). An existing key returns the program unchanged,
        /// keeping its first installation time. A new program is created with the given name and
        /// appended.
        /// </summary>
        private static Program AddProgramVersion(string name, string appId, Version version)
        {
            var program = GetProgramById(appId);

            if (program != null)
            {
                if (program.InstallationDates.ContainsKey(version.ToString())) return program;
                
                program.InstallationDates.Add(version.ToString(), version);
            }
            else
            {
                program = new Program
                {
                    Name = name,
                    AppId = appId
                };
                program.InstallationDates.Add(version.ToString(), version);
                Registration.Programs.Add(program);
            }

            return program;
        }

        /// <summary>
        /// A fresh version is built only to compute the lookup key the same way AddProgramVersion
        /// does. The out parameter then holds the stored entry, or null when none matches.
        /// </summary>
        internal static Version GetRegisteredVersionForProgram(AppInformation appInformation, Program program)
        {
            if (program == null) return null;

            var version = CreateVersion(appInformation);
            if (!program.InstallationDates.TryGetValue(version.ToString(), out version)) return null;

            return version;
        }
        
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            if (email.Length < 7) return false;
            if (!InternetHelper.IsEmailValidRegex(email)) return false;
            if (InternetHelper.IsEmailSpam(email)) return false;

            return true;
        }
    }
}
