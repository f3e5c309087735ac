/*
 * Hashes a local file and asks the web service for that file's scan result, or uploads the file
 * itself. The user's email and id are read once at construction. They are sent with the version
 * and shop flag on each request through one WebserviceAccess instance.
 */
using ActiveProtect.Filesystem.Hash;
using ActiveProtect.Common.Webservice;
using System.Collections.Generic;
using System;
using AbLog;
using System.Net;
using PrinoTia.Model.Api;

namespace ActiveProtect.VirusTotal.AlnetorInterface
{
    public class VirusTotalCheck
    {
        private readonly WebserviceAccess _webservice;
        private readonly string _version;
        private readonly string _email;
        private readonly string _userId;
        private readonly bool _shop;

        public VirusTotalCheck(string version, bool shop)
        {
            _shop = shop;
            _version = version;
            // A missing email or user id becomes an empty string because Uri.EscapeDataString,
            // used later when building URLs, rejects null.
            _email = RegistrationApi.GetUser().Email ?? "";
            _userId = RegistrationApi.GetUser().AbUserId ?? "";
            _webservice = new WebserviceAccess();
        }

        public WebserviceResult CheckFile(string path)
        {
            // If hashing throws, the error is logged and the service is not asked.
            var hash = "";
            try
            {
                var data = Sha256Hash.GetHashForFile(path);
                hash = HashToString(data);
                Console.WriteLine(hash);
            }
            catch (Exception e)
            {
                Log.Instance.Error(e);
                return new WebserviceResult(WebserviceResultStatus.Unavailable, "", "", null);
            }

            // Only the hex hash is sent, never the file contents; an unreachable service or an
            // empty reply also comes back as an Unavailable result.
            return _webservice.GetResultForFileAsObject(hash, _version, _email, _userId, _shop);
        }

        public HttpStatusCode UploadFile(string path)
        {
            Log.Instance.Info("Uploading: " + path);
            return _webservice.UploadFile(path, _version, _email, _userId, _shop);
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits in order, so the bytes 0x0A, 0xFF give
        /// "0aff".
        /// </summary>
        private string HashToString(IEnumerable<byte> hash)
        {
            var hashString = "";

            foreach (var b in hash)
            {
                hashString += string.Format("{0:x2}", b);
            }
            return hashString;
        }
    }
}
