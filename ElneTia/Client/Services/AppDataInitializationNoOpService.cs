/*
 * Implements the app data initialization service with a CheckAndInitialize that ignores its path
 * and does nothing.
 */
namespace ElneTia.Client.Services
{
    using ElneTia.Interfaces.Attributes;
    using ElneTia.Interfaces;

    [Preserve(AllMembers = true)]
    public class AppDataInitializationNoOpService : IAppDataInitializationService
    {
        public void CheckAndInitialize(string containerFilePath)
        {
            // no op
        }
    }
}
