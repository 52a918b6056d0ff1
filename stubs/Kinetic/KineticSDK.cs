// Stand-in for the Kinetic SDK (namespace Kinetic), which is not served. It validates no licence key
// and unlocks nothing: whatever key is given, the codecs of this stand-in decode nothing.
namespace Kinetic
{
    public static class KineticSDK
    {
        public static void launch(string apiKey)
        {
        }
    }
}
