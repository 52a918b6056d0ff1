/*
 * JSON shape of the receive-message command: profileData.id becomes the injected ANT message Id,
 * and the profile bytes become its Data and Size.
 */
namespace ElneTia.Embedded
{
    public class ReceivedAntMessagePayload
    {
        public int messageId { get; set; }
        public ReceivedAntMessageConfig device { get; set; }
    }
    
    public class ReceivedAntMessageConfig
    {
        public string network { get; set; }
        public MinimalANTProfileData profileData { get; set; }
    }

    public class MinimalANTProfileData
    {
        public int id { get; set; }
        public sbyte rssi { get; set; }
        public byte[] profile { get; set; }
    }
}
