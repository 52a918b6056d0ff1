/*
 * Sends the client's REST calls to one server and turns their JSON answers into objects. Every
 * public call ends in SendAsync, which adds the current credentials, serializes a body when one is
 * given and checks the status. The Read path then deserializes the answer and disposes the
 * response. A failed status goes to a snapshot of the registered handlers, in the order they were
 * registered, before it is thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using Newtonsoft.Json;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// The server's HTTP client: paths are resolved against BaseUrl, bodies are JSON, and the
    /// credentials go as HTTP Basic on every request. A non-2xx answer is offered to the registered
    /// handlers until one handles it, then thrown as an HttpException.
    /// </summary>
    public class ApiHttpClient : IHttpClient
    {
        private readonly HttpClient _client;
        private readonly List<IHttpExceptionHandler> _handlers = new List<IHttpExceptionHandler>();
        private AuthenticationHeaderValue _credentials;

        public ApiHttpClient(string baseUrl)
        {
            // GetMapImageUrl appends paths to BaseUrl, so it ends with "/".
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            // Relative paths resolve against this address: with a base ending in /api/, the path
            // rides lands under /api/rides, while without the final slash the api segment would be
            // replaced.
            _client = new HttpClient { BaseAddress = new Uri(BaseUrl) };
        }

        public string BaseUrl { get; }

        public async Task<Stream> GetAsync(string url, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync(HttpMethod.Get, url, null, cancellationToken).ConfigureAwait(false);
            // The response is not disposed here, since the returned stream reads from its content;
            // the caller owns the stream.
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public Task<T> GetAsync<T>(string url, CancellationToken cancellationToken = default) =>
            ReadAsync<T>(HttpMethod.Get, url, null, cancellationToken);

        public Task PostAsync(string url, CancellationToken cancellationToken = default) =>
            SendAsync(HttpMethod.Post, url, null, cancellationToken);

        public Task<TResult> PostAsync<TResult>(string url, CancellationToken cancellationToken = default) =>
            ReadAsync<TResult>(HttpMethod.Post, url, null, cancellationToken);

        public Task PostAsync<T>(string url, T item, CancellationToken cancellationToken = default) =>
            SendAsync(HttpMethod.Post, url, item, cancellationToken);

        public Task<TResult> PostAsync<T, TResult>(string url, T item, CancellationToken cancellationToken = default) =>
            ReadAsync<TResult>(HttpMethod.Post, url, item, cancellationToken);

        public Task PutAsync<T>(string url, T item, CancellationToken cancellationToken = default) =>
            SendAsync(HttpMethod.Put, url, item, cancellationToken);

        public Task<TResult> PutAsync<T, TResult>(string url, T item, CancellationToken cancellationToken = default) =>
            ReadAsync<TResult>(HttpMethod.Put, url, item, cancellationToken);

        public Task DeleteAsync(string url, CancellationToken cancellationToken = default) =>
            SendAsync(HttpMethod.Delete, url, null, cancellationToken);

        public void Register(IHttpExceptionHandler handler)
        {
            lock (_handlers)
            {
                _handlers.Add(handler);
            }
        }

        public void Unregister(IHttpExceptionHandler handler)
        {
            lock (_handlers)
            {
                _handlers.Remove(handler);
            }
        }

        /// <summary>
        /// This is a Basic scheme value: the user name user and the password pass become the Base64
        /// of user:pass, which is dXNlcjpwYXNz. The value is read at send time, so later requests
        /// use it.
        /// </summary>
        public void SetCredentials(string username, string password) =>
            _credentials = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));

        /// <summary>
        /// With null, later requests carry no Authorization header.
        /// </summary>
        public void ClearCredentials() => _credentials = null;

        private async Task<TResult> ReadAsync<TResult>(HttpMethod method, string url, object item, CancellationToken cancellationToken)
        {
            using (var response = await SendAsync(method, url, item, cancellationToken).ConfigureAwait(false))
            {
                // The whole body is read as a string before it is deserialized, and the response
                // is disposed once it has been parsed.
                return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            }
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, object item, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(method, url);
            request.Headers.Authorization = _credentials;
            if (item != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
            }

            // A 2xx status hands the open response to the caller.
            var response = await _client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return response;
            }

            var exception = new HttpException(response.StatusCode, response.ReasonPhrase);
            // The status and reason are already copied into the exception, so the response can be
            // released before the handlers run.
            response.Dispose();
            IHttpExceptionHandler[] handlers;
            lock (_handlers)
            {
                // The handlers are copied under the lock, so a handler can register or unregister
                // handlers from inside Handle without breaking the loop.
                handlers = _handlers.ToArray();
            }

            foreach (var handler in handlers)
            {
                // The first handler that returns true stops the loop, but the exception is thrown
                // either way.
                if (handler.Handle(exception, request.RequestUri.ToString()))
                {
                    break;
                }
            }

            throw exception;
        }
    }
}
