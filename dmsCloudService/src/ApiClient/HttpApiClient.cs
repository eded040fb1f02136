/*
 * Sends JSON requests through one long-lived HttpClient and turns the responses into typed
 * results. Subclasses build a call with Send, then either Read the body as T or only check the
 * status. Call and Call<T> join these two steps.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace dmsCloudService.ApiClient
{
    // JSON over HTTP against one configured base address; a bearer token and extra headers per call.
    public abstract class HttpApiClient
    {
        /// <summary>
        /// One client per instance, reused for every request. Its base address and 60-second
        /// timeout are fixed at construction, and a request that runs past the timeout is
        /// cancelled.
        /// </summary>
        protected readonly HttpClient client;

        protected HttpApiClient(Uri baseAddress)
        {
            client = new HttpClient { BaseAddress = baseAddress, Timeout = TimeSpan.FromSeconds(60) };
        }

        protected async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null, string accessToken = null, IDictionary<string, string> headers = null, HttpContent content = null)
        {
            // Explicit content takes precedence over body. Otherwise a non-null body is serialized
            // to UTF-8 JSON, and with neither the request has no content.
            var request = new HttpRequestMessage(method, path)
            {
                Content = content ?? (body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"))
            };
            if (accessToken != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // Values go in unvalidated, but a content header such as Content-Type is refused by
            // request headers, so TryAdd returns false and that entry is skipped.
            foreach (var header in headers ?? new Dictionary<string, string>()) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return await client.SendAsync(request);
        }

        // 404 gives the default (null); any other failure throws.
        protected static async Task<T> Read<T>(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.NotFound) return default;
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        protected async Task<T> Call<T>(HttpMethod method, string path, object body, string accessToken, IDictionary<string, string> headers) =>
            await Read<T>(await Send(method, path, body, accessToken, headers));

        /// <summary>
        /// Unlike Call&lt;T&gt;, a 404 here throws, because the response goes straight to
        /// EnsureSuccessStatusCode without passing through Read.
        /// </summary>
        protected async Task Call(HttpMethod method, string path, object body, string accessToken, IDictionary<string, string> headers) =>
            (await Send(method, path, body, accessToken, headers)).EnsureSuccessStatusCode();
    }
}
