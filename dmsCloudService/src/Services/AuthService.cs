/*
 * Wraps the auth API client, turning its company-activation lookup into a ResponseItem that
 * carries a ready-made error for the export path, and passing on the client-credentials access
 * token.
 */
using System;
using System.Threading.Tasks;
using dmsCloudService.ApiClient;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Responses;

namespace dmsCloudService.Services
{
    public class AuthService : IAuthService
    {
        private readonly IAuthApiClient authApiClient;

        public AuthService(IAuthApiClient authApiClient)
        {
            this.authApiClient = authApiClient ?? throw new ArgumentNullException(nameof(authApiClient));
        }

        public async Task<ResponseItem<Guid>> GetCompanyIdIfRootUserActivated(string email)
        {
            var activateCompanyResponse = await authApiClient.GetCompanyIdIfRootUserActivated(email);

            // On success Item is the company id and Error is null; on failure Item is Guid.Empty
            // and Error holds the "Export can not be started" message, so callers can test either
            // IsSuccessful or Error.
            var responseItem = new ResponseItem<Guid>
            {
                IsSuccessful = activateCompanyResponse.IsSuccessful,
                Item = activateCompanyResponse.IsSuccessful ? activateCompanyResponse.Item : Guid.Empty,
                Error = !activateCompanyResponse.IsSuccessful ? new ErrorResponse
                {
                    Header = "Export can not be started",
                    Type = ErrorResponseType.Error,
                    Messages = new[]
                       {
                            $"Company root user is not activated"
                       }
                } : null
            };

            return responseItem;
        }

        public async Task<string> GetAccessToken()
        {
            // Only the token string is passed on; the client response's IsSuccessful flag is not
            // consulted here.
            return (await authApiClient.GetAccessTokenByClientCredentials()).Item;
        }
    }
}
