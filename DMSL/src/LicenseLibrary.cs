using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DMSL
{
    /// <summary>
    /// Licence file download and validation, hardware code. A licence file is JSON signed by the maker;
    /// validation parses it, then checks hardware code, module, dates and last the signature against the
    /// maker's public key, and reports the first failing status.
    /// </summary>
    public class LicenseLibrary
    {
        public const string CLOUD_SERVICE_MODULE_NAME = "cloud";
        public const string CLOUD_SERVER_MODULE_NAME = "PublicServerEnabledFeature";

        public enum Statuses { NoProblem, Ok, fileNotFound, readError, parseError, idError, hardwareCodeError, moduleNotFound, lengthError, signatureError, downloadError }

        // Maker's public key (RSA 2048, SHA-256, PKCS#1 v1.5). Only the public half exists here.
        private const string PublicKeyModulus = "0ET4LaOlM8yp6JHJpRTC2hv5KYcrmqGziDzMre9bVX/6l8s01uEjozAF9Rshwx3lAImrkERB+t+znObucdq6aPPu6nRp+FmEVJc2ntaGNgq6o9Naujo5IKzDz+VbsTwHdOLZho5a3XueDYkIun9JTZolP1Bj6Qu4NK57BvJMhnDahSt5jFmA+W596O3fQ3jWzeG6mwVcbOc8owOU6SQ2NmCmgItixd5KT64uT8w0eRB4m4bv94JChypKNdjzJHI0dk0jkCofIqOcu4Jc3XRCUE9usrCvjDaCxr6lgn9RjHZsR6wn3DW29mMm+oOHO5KqikGIguccEkYoeC2ASI6Xyw==";
        private const string PublicKeyExponent = "AQAB";

        private readonly string licenseId;
        private readonly string hardwareCode;
        private readonly string licenseFilePath;

        /// <summary>Online licence manager; the address comes from the DMS_LICENSE_URL environment setting.</summary>
        public string urlLicFiles { get; set; } = Environment.GetEnvironmentVariable("DMS_LICENSE_URL") ?? "http://localhost:7002/licenses";

        /// <summary>The parsed file, set only when every check passed.</summary>
        public global::LicenseLibrary.LicenseFile ValidatedLicenseFile { get; private set; }

        /// <summary>The licence the last check looked at (its modules and dates), valid or not.</summary>
        public global::LicenseLibrary.License CheckedLicense { get; private set; }

        public LicenseLibrary(string licenseId, string hardwareCode, string licenseFilePath)
        {
            this.licenseId = licenseId;
            this.hardwareCode = hardwareCode;
            this.licenseFilePath = licenseFilePath;
        }

        /// <summary>The licence id: "" when there is none, "-1" when the file can't be read.</summary>
        public static string ReadLicenseIdFromFile(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
            }
            catch
            {
                return "-1";
            }
        }

        /// <summary>Code of this machine: its name and the lowest MAC address of its Ethernet/Wi-Fi adapters.</summary>
        public static bool GenerateHardwareCode(out string hardwareCode, out Statuses status)
        {
            hardwareCode = "";
            try
            {
                string mac = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .Where(a => a.Length > 0 && a.Trim('0').Length > 0)
                    .OrderBy(a => a, StringComparer.Ordinal).FirstOrDefault();
                hardwareCode = HashCode(Environment.MachineName.ToUpperInvariant() + "|" + mac);
                status = Statuses.NoProblem;
                return true;
            }
            catch
            {
                status = Statuses.hardwareCodeError;
                return false;
            }
        }

        /// <summary>Code of the public server licence, made from the client's e-mail address.</summary>
        public static bool GenerateHardwareCodePublicServer(string email, ref string hardwareCode, ref Statuses status)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                status = Statuses.hardwareCodeError;
                return false;
            }
            hardwareCode = HashCode(email.Trim().ToLowerInvariant());
            status = Statuses.NoProblem;
            return true;
        }

        private static string HashCode(string identity)
        {
            using (var sha = SHA256.Create())
            {
                string hex = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(identity)), 0, 8).Replace("-", "");
                return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
            }
        }

        /// <summary>Asks the licence manager for this id and hardware code and stores the answer as the licence file.</summary>
        public bool DownloadLicenseFile(out Statuses status, string version)
        {
            status = Statuses.downloadError;
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    var values = new Dictionary<string, string> { { "license_id", licenseId }, { "hardware_code", hardwareCode }, { "version", version } };
                    var response = client.PostAsync(urlLicFiles, new FormUrlEncodedContent(values)).Result;
                    if (!response.IsSuccessStatusCode)
                        return false;
                    File.WriteAllText(licenseFilePath, response.Content.ReadAsStringAsync().Result);
                }
            }
            catch
            {
                return false;
            }
            status = Statuses.NoProblem;
            return true;
        }

        /// <summary>Validates the licence file at the path given to the constructor (any module).</summary>
        public bool ParseAndValidateLicenseFile(DateTime softwareVersionDate, out Statuses status, bool b)
        {
            // b: both callers pass false; no check depends on it.
            status = Statuses.fileNotFound;
            ValidatedLicenseFile = null;
            if (!File.Exists(licenseFilePath))
                return false;
            string content;
            try
            {
                content = File.ReadAllText(licenseFilePath);
            }
            catch
            {
                status = Statuses.readError;
                return false;
            }
            return Validate(softwareVersionDate, content, null, out status);
        }

        /// <summary>Validates licence file content for one module.</summary>
        public bool ParseAndValidateLicenseFile_CheckModule(DateTime softwareVersionDate, string licenseFileContent, string moduleName, ref Statuses status)
        {
            return Validate(softwareVersionDate, licenseFileContent, moduleName, out status);
        }

        private bool Validate(DateTime softwareVersionDate, string content, string moduleName, out Statuses status)
        {
            ValidatedLicenseFile = null;
            CheckedLicense = null;
            JObject json;
            global::LicenseLibrary.LicenseFile file;
            try
            {
                json = JsonConvert.DeserializeObject<JObject>(content, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                file = json.ToObject<global::LicenseLibrary.LicenseFile>();
            }
            catch
            {
                json = null;
                file = null;
            }
            if (file?.Licenses == null)
            {
                status = Statuses.parseError;
                return false;
            }

            // With no licence id the licence of this machine is taken.
            var license = string.IsNullOrEmpty(licenseId)
                ? file.Licenses.FirstOrDefault(l => l.HardwareCode == hardwareCode)
                : file.GetLicenseById(licenseId);
            if (license == null)
            {
                status = string.IsNullOrEmpty(licenseId) ? Statuses.hardwareCodeError : Statuses.idError;
                return false;
            }
            CheckedLicense = license;
            if (license.HardwareCode != hardwareCode)
            {
                status = Statuses.hardwareCodeError;
                return false;
            }

            var modules = (license.Modules ?? new List<global::LicenseLibrary.Module>())
                .Where(m => moduleName == null || m.Name == moduleName).ToList();
            if (moduleName != null)
                modules = modules.Take(1).ToList();
            if (modules.Count == 0)
            {
                status = Statuses.moduleNotFound;
                return false;
            }

            // The release date must lie within the subscription; now within validity and expiration. Missing dates fail.
            DateTime now = DateTime.UtcNow;
            var current = modules.FirstOrDefault(m => softwareVersionDate <= m.SubscriptionDate && now <= m.ValidityDate && now <= m.ExpirationDate);
            if (current == null)
            {
                status = Statuses.lengthError;
                return false;
            }

            if (!SignatureIsValid(json))
            {
                status = Statuses.signatureError;
                return false;
            }
            ValidatedLicenseFile = file;
            status = Statuses.Ok;
            return true;
        }

        /// <summary>The signature covers the file's JSON without "Signature", written compactly in UTF-8.</summary>
        private static bool SignatureIsValid(JObject json)
        {
            try
            {
                byte[] signature = Convert.FromBase64String((string)json["Signature"]);
                json.Remove("Signature");
                byte[] data = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
                using (var rsa = RSA.Create())
                {
                    rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(PublicKeyModulus), Exponent = Convert.FromBase64String(PublicKeyExponent) });
                    return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
