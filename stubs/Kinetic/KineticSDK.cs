// Stand-in for the Kinetic SDK (namespace Kinetic), which is not served. Plain: it keeps the key
// it is launched with and checks nothing.
namespace Kinetic
{
    public static class KineticSDK
    {
        public static string ApiKey { get; private set; }

        public static void launch(string apiKey)
        {
            ApiKey = apiKey;
        }
    }
}
