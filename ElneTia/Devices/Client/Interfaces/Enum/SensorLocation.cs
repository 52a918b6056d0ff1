/*
 * Sensor mounting locations with explicit values from 0 to 16, so the numbers stay fixed if
 * members are reordered; Other is zero and is the default.
 */
namespace ElneTia.Devices.Client.Interfaces.Enum
{
    public enum SensorLocation
    {
        Other = 0,
        TopOfShoe = 1,
        InShoe = 2,
        Hip = 3,
        FrontWheel = 4,
        LeftCrank = 5,
        RightCrank = 6,
        LeftPedal = 7,
        RightPedal = 8,
        FrontHub = 9,
        RearDropout = 10,
        Chainstay = 11,
        RearWheel = 12,
        RearHub = 13,
        Chest = 14,
        Spider = 15,
        ChainRing = 16,
    }
}
