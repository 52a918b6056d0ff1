/*
 * Declares a type with a parameterless constructor and no members.
 */
namespace ElneTia.Client.Desktop.Data
{
   public class MockVirtualPowerDevice
    {
        public MockVirtualPowerDevice()
        {
        }
    }
}
