/*
 * Checks how ApiHttpClient handles an authentication failure. Each test instance starts the server
 * from DesktopStartTests and disposes it afterwards. The test registers a logout handler wired to
 * a proxy IMemberService, then asserts that a request with a wrong password both throws an
 * HttpException with status 401 and calls Logout once.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using ElneTia.Client.Api;
using ElneTia.Client.Domain;
using ElneTia.Client.Exceptions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTiaApi;
using Xunit;

namespace ElneTia.Tests
{
    /// <summary>
    /// The client's HTTP client against the stand-in server on its sample data.
    /// </summary>
    public class ServerTests : IDisposable
    {
        private readonly ApiServer _server = DesktopStartTests.Server();
        private readonly ApiHttpClient _client;

        public ServerTests() => _client = new ApiHttpClient(_server.Start());

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// Signed in as someone, counts logouts.
        /// </summary>
        public class SignedIn : DispatchProxy
        {
            /// <summary>
            /// A public field, so the test can read the count after casting the proxy back to
            /// SignedIn.
            /// </summary>
            public int Logouts;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == "Logout") Logouts++;
                // Every call except the CurrentMember getter returns null, so the proxy looks
                // signed in and does nothing else.
                return method.Name == "get_CurrentMember" ? new Member() : null;
            }
        }

        [Fact]
        public async Task WrongPasswordReachesTheLogoutHandlerAndThrows401()
        {
            var members = DispatchProxy.Create<IMemberService, SignedIn>();
            _client.Register(new LogoutMemberHttpExceptionHandler(members, new NullFileLogger()));
            _client.SetCredentials("rider@example.com", "wrong");

            var e = await Assert.ThrowsAsync<HttpException>(() => new Members(_client).GetAsync(true));

            Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
            // The handler ran while the request failed, so Logout was called exactly once.
            Assert.Equal(1, ((SignedIn)(object)members).Logouts);
        }
    }
}
