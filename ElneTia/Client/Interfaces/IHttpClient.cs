using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// HTTP client bound to BaseUrl; every request can be cancelled through its token.
    /// </summary>
    public interface IHttpClient
    {
        /// <summary>
        /// Request urls are resolved against this base.
        /// </summary>
        string BaseUrl { get; }

        /// <summary>
        ///     Sends an HTTP GET request and returns the response stream.
        /// </summary>
        /// <param name="url">url converted into UrlRequest</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task<Stream> GetAsync(string url, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends an HTTP GET request and returns the deserialized result.
        /// </summary>
        /// <param name="url">url converted into UrlRequest</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task<T> GetAsync<T> (string url, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends an HTTP POST request.
        /// </summary>
        /// <param name="url">url converted into UrlRequest</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task PostAsync(string url, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends an HTTP POST request and returns the deserialized result.
        /// </summary>
        /// <param name="url">url converted into UrlRequest</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task<TResult> PostAsync<TResult>(string url, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends an HTTP POST request.
        /// </summary>
        /// <param name="url">url converted into UrlRequest</param>
        /// <param name="item">item to be posted</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task PostAsync<T> (string url, T item, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends an HTTP POST request and returns the deserialized result.
        /// </summary>
        /// <param name="url">url converted into UrlRequest</param>
        /// <param name="item">item to be posted</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task<TResult> PostAsync<T, TResult> (string url, T item, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends an HTTP PUT request.
        /// </summary>
        /// <param name="url">url converted into UrlRequest</param>
        /// <param name="item">item to be posted</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task PutAsync<T> (string url, T item, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends an HTTP PUT request and returns the deserialized result.
        /// </summary>
        /// <param name="url">url converted into UrlRequest</param>
        /// <param name="item">item to be posted</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task<TResult> PutAsync<T, TResult> (string url, T item, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Sends an HTTP DELETE request.
        /// </summary>
        /// <param name="url">url converted into UrlRequest</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task DeleteAsync (string url, CancellationToken cancellationToken = default);

        /// <summary>
        /// Registers a handler that is offered HTTP exceptions from this client.
        /// </summary>
        void Register (IHttpExceptionHandler handler);

        /// <summary>
        /// Removes a handler added by Register.
        /// </summary>
        void Unregister (IHttpExceptionHandler handler);

        /// <summary>
        ///     Sets the credentials.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        void SetCredentials (string username, string password);

        /// <summary>
        /// Clears the credentials.
        /// </summary>
        void ClearCredentials ();
    }
}
