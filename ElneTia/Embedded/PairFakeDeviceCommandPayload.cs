/*
 * JSON shape of the pair-fake-device command: the RPC message id plus the requested device's
 * network and id.
 */
namespace ElneTia.Embedded
{
    public class PairFakeAntDeviceCommandPayload
    {
        public int messageId { get; set; }
        public PairFakeAntDeviceConfig device { get; set; }
    }
    
    public class PairFakeAntDeviceConfig
    {
        public string network { get; set; }
        public string id { get; set; }
    }
}
