/*
 * Declares an empty class with only a parameterless constructor, so its instances carry no data.
 */
namespace ElneTia.Client.Services
{
    public class DisableSyncToken
    {
        public DisableSyncToken()
        {
        }
    }
}
