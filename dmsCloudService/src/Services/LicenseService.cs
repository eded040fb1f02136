/*
 * Checks that a license file and a license-id file exist on disk, validates the license locally
 * for the cloud-service module, uploads the file to the auth API, then validates it again for the
 * cloud-server module against a hardware code derived from the license email. Every failed check
 * returns at once with a ResponseItem whose ErrorResponse has the same header and a message naming
 * that check, so a caller sees only the first failure. On success the result carries the license
 * email and the trimmed license id in a LicenseInfo.
 */
using System;
using System.IO;
using dmsCloudService.Services.Interfaces;
using System.Linq;
using System.Threading.Tasks;
using dmsCloudService.ApiClient;
using Microsoft.Extensions.Logging;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Enums;

namespace dmsCloudService.Services
{
    public class LicenseService : ILicenseService
    {
        private readonly IAuthApiClient authApiClient;

        /// <summary>
        /// ValidateLicense reads this field for the existence check and the file reads, but the
        /// LicenseLibrary constructions there take their own path literal, so changing this field
        /// does not change the path the library is given.
        /// </summary>
        public string LicenseFilePath = "C:\\ProgramData\\DMS\\cfg\\license.json";

        /// <summary>
        /// Holds the license id as plain text; whitespace around it is trimmed before use.
        /// </summary>
        public string LicenseIdFilePath = "C:\\ProgramData\\DMS\\cfg\\licenseId.txt";

        public LicenseService(
            IAuthApiClient authApiClient)
        {
            this.authApiClient = authApiClient ?? throw new ArgumentNullException(nameof(authApiClient));
        }

        public async Task<ResponseItem<LicenseInfo>> ValidateLicense()
        {
            // Check if license file exists
            if (!File.Exists(this.LicenseFilePath))
            {
                return new ResponseItem<LicenseInfo>()
                {
                    Error = new ErrorResponse()
                    {
                        Header = "Export can not be started",
                        Type = ErrorResponseType.Error,
                        Messages = new string[] { "License file is missing" }
                    }
                };
            }
            // Check if licenseId exists
            if (!File.Exists(this.LicenseIdFilePath))
            {
                return new ResponseItem<LicenseInfo>()
                {
                    Error = new ErrorResponse()
                    {
                        Header = "Export can not be started",
                        Type = ErrorResponseType.Error,
                        Messages = new string[] { "LicenseId file is missing" }
                    }
                };
            }

            // Read the license Id
            var licenseIdString = await File.ReadAllTextAsync(this.LicenseIdFilePath);
            // Trimming makes a file that holds only spaces or a newline count as empty, so it
            // fails the check below instead of reaching the license library.
            var licenseId = licenseIdString.Trim();

            if (string.IsNullOrEmpty(licenseId))
            {
                return new ResponseItem<LicenseInfo>()
                {
                    Error = new ErrorResponse()
                    {
                        Header = "Export can not be started",
                        Type = ErrorResponseType.Error,
                        Messages = new string[] { "LicenseId is empty" }
                    }
                };
            }

            // READ license file content
            var licenseFileContent = await File.ReadAllTextAsync(this.LicenseFilePath);

            // INITIATE licence library
            // Set default hardware code
            string hardwareCode = null;
            // status is passed by ref through every later library call, so each call starts from
            // the value the previous one left.
            DMSL.LicenseLibrary.Statuses status = default;
            // GenerateHardwareCode fills both hardwareCode and status. Its result and
            // status are not checked before they are used.
            DMSL.LicenseLibrary.GenerateHardwareCode(out hardwareCode, out status);
            // This first instance is built from the id read from disk; its ValidatedLicenseFile
            // later supplies both the email and the list of license ids tried below.
            var licenseLibrary = new DMSL.LicenseLibrary(licenseId, hardwareCode, "C:\\ProgramData\\DMS\\cfg\\license.json");
            var softwareVersionDate = new DateTime(2019, 1, 1);

            // VALIDATE localy what is local
            bool isFileParsedAndMacIdValid =
                licenseLibrary.ParseAndValidateLicenseFile_CheckModule(
                    softwareVersionDate, licenseFileContent, DMSL.LicenseLibrary.CLOUD_SERVICE_MODULE_NAME, ref status);

            // This must pass before the email is read below, because ValidatedLicenseFile is the
            // result of this parse.
            if (isFileParsedAndMacIdValid == false)
            {
                return new ResponseItem<LicenseInfo>()
                {
                    Error = new ErrorResponse()
                    {
                        Header = "Export can not be started",
                        Type = ErrorResponseType.Error,
                        Messages = new string[] { "CloudExport license is missing or not valid" }
                    }
                };
            }

            // Get license file
            var licenseFile = await File.ReadAllBytesAsync(this.LicenseFilePath);


            // UPLOAD license file to the server
            // Get email from license file
            string email = licenseLibrary.ValidatedLicenseFile.Client.EmailAddress;
            // The upload runs before the public-server check and the module check, so the file is
            // sent even when either of those later fails.
            await this.authApiClient.UploadLicenseFile(email, licenseFile);

            // hardwareCode is passed by ref and replaced with a code derived from the email; the
            // instances created in the lambda below use this new code, not the one from
            // GenerateHardwareCode.
            bool isFileParsedAndMacIdValidPublic =
                DMSL.LicenseLibrary.GenerateHardwareCodePublicServer(
                    email, ref hardwareCode, ref status);

            if (isFileParsedAndMacIdValidPublic == false)
            {
                return new ResponseItem<LicenseInfo>()
                {
                    Error = new ErrorResponse()
                    {
                        Header = "Export can not be started",
                        Type = ErrorResponseType.Error,
                        Messages = new string[] { $"Hardware code for public server can not be generated for {email}" }
                    }
                };
            }

            // The Licenses list is taken from the first library before Any starts, so reassigning
            // licenseLibrary inside the lambda does not change what is enumerated. Any stops at
            // the first id that validates for the cloud-server module and returns false for an
            // empty list.
            bool isFileValid = licenseLibrary.ValidatedLicenseFile.Licenses.Select(c => c.LicenseId).Any(
                id =>
                {
                    licenseLibrary = new DMSL.LicenseLibrary(id, hardwareCode, "C:\\ProgramData\\DMS\\cfg\\license.json");
                    return licenseLibrary.ParseAndValidateLicenseFile_CheckModule(
                        softwareVersionDate, licenseFileContent, DMSL.LicenseLibrary.CLOUD_SERVER_MODULE_NAME, ref status);
                });

            if (isFileValid == false)
            {
                return new ResponseItem<LicenseInfo>()
                {
                    Error = new ErrorResponse()
                    {
                        Header = "Export can not be started",
                        Type = ErrorResponseType.Error,
                        Messages = new string[] { $"CloudServer license is missing or not valid" }
                    }
                };
            }

            // Only this return sets IsSuccessful; the LicenseId reported is the one read from the
            // id file, not the id that matched in the loop above.
            return new ResponseItem<LicenseInfo>()
            {
                IsSuccessful = true,
                Item = new LicenseInfo()
                {
                    Email = email,
                    LicenseId = licenseId
                }
            };
        }
    }

    /// <summary>
    /// Payload returned by a successful ValidateLicense.
    /// </summary>
    public class LicenseInfo
    {
        public string LicenseId { get; set; }

        public string Email { get; set; }
    }
}
