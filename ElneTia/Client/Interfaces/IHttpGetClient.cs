/*
 * GET client that returns a response as bytes, as a wrapped string result, or as a stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace ElneTia.Client.Interfaces
{
    public interface IHttpGetClient
    {
        Task<byte[]> GetAsync(string url);
        Task<HttpContentResult<string>> GetStringAsync(string url);
        Task<Stream> GetStreamAsync(string url);
    }
}
