/*
 * Immutable record of a device's serial number and two-part software revision. It also derives a
 * single decimal revision number.
 */
namespace ElneTia.Devices.HAL.ANT
{
    public class ProductInfoDataPageContent
    {
        public ProductInfoDataPageContent(int    serialNumber
                                        , byte   softwareRevisionMain
                                        , byte   softwareRevisionSupplemental
        )
        {
            SerialNumber                 = serialNumber;
            SoftwareRevisionMain         = softwareRevisionMain;
            SoftwareRevisionSupplemental = softwareRevisionSupplemental;
        }


        public int SerialNumber { get; }
        public byte SoftwareRevisionMain { get; }
        public byte SoftwareRevisionSupplemental { get; }

        public double ParsedSoftwareRevision
        {
            get
            {
                // When the supplemental byte is 0xFF, only the main byte counts. For example, main
                // 25 gives 2.5.
                if (SoftwareRevisionSupplemental == 0xFF)
                    return (double)SoftwareRevisionMain / 10;

                // For example, main 25 with supplemental 3 gives (2500 + 3) / 1000 = 2.503.
                return (SoftwareRevisionMain * 100 + SoftwareRevisionSupplemental) / 1000d;
            }
        }

        public override string ToString()
        {
            return
                $"SoftwareRevisionMain: {SoftwareRevisionMain}, SoftwareRevisionSupplemental: {SoftwareRevisionSupplemental}, ParsedSoftwareRevision: {ParsedSoftwareRevision}, SerialNumber: {SerialNumber}";
        }
    }
}
