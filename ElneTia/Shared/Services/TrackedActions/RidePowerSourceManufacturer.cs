/*
 * A tracking action carrying the power source manufacturer as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class RidePowerSourceManufacturer : TrackingAction
    {
        public RidePowerSourceManufacturer(string value)
            : base(nameof(RidePowerSourceManufacturer), value) {}
    }
}
