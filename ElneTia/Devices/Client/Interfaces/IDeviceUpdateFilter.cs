/*
 * Device update filter: Initialize binds it to a controller and returns a filter, then Filter
 * gives a bool for each update.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDeviceUpdateFilter<TKey, TValue> where TKey : class, IDevice
    {
        IDeviceUpdateFilter<TKey, TValue> Initialize(IDeviceController controller);

        bool Filter(IDeviceUpdate<TKey, TValue> update);
    }
}
