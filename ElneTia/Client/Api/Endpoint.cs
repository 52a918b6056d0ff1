/*
 * Base for endpoint classes, holding the shared HTTP client and the relative path they request.
 * Both are checked once here, so subclasses can use them without their own checks.
 */
using System;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Api
{
    public abstract class Endpoint
    {
        protected Endpoint(IHttpClient client, string path)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));

            // A blank or whitespace-only path fails the same way a null one does, with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            Path = path;
        }

        public IHttpClient Client { get; }
        public string Path { get; }
    }
}
