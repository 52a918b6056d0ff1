/*
 * Mac advertisement with its data as JSON text; it is similar only to another Mac advertisement,
 * and the JSON is not compared.
 */
namespace ElneTia.Devices.Studio.Bluetooth
{
    public class MacAdvertisementData : BaseAdvertisementData
    {
        public string AdvertisementDataJson { get; set; }

        public override bool IsSimilarTo(BaseAdvertisementData ad)
        {
            if (!(ad is MacAdvertisementData))
                return false;
            return base.IsSimilarTo(ad);
        }
    }
}
