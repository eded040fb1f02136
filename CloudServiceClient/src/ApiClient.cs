/*
 * Wraps one HttpClient bound to a base address and offers JSON GET, raw-text GET and POST on
 * relative paths for derived clients. A GET that gets a non-success reply returns a default value
 * instead of throwing.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace CloudServiceClient
{
    public abstract class ApiClient
    {
        private readonly HttpClient client;

        protected ApiClient(string baseAddress)
        {
            client = new HttpClient
            {
                BaseAddress = new System.Uri(baseAddress)
            };
        }

        protected async Task<T> Get<T>(string path)
        {
            var response = await client.GetAsync(path).ConfigureAwait(false);

            // Any non-2xx status yields default(T), which is null for reference types, so callers
            // cannot tell an error reply from an empty one.
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(content);
            }

            return default(T);
        }

        protected async Task<string> Get(string path)
        {
            var response = await client.GetAsync(path).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the reply whatever its status, so callers must check it themselves.
        /// </summary>
        protected async Task<HttpResponseMessage> Post(string path, System.Net.Http.HttpContent content)
        {
            return await client.PostAsync(path, content).ConfigureAwait(false);
        }
    }
}
