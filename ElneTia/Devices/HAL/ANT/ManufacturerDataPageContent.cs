/*
 * Immutable record of a device's hardware revision, manufacturer id and model number, with value
 * equality over all three fields. Product behaviors choose their settings by matching
 * ManufacturerId and ModelNumber.
 */
namespace ElneTia.Devices.HAL.ANT
{
    public class ManufacturerDataPageContent
    {
        public ManufacturerDataPageContent(int hwRevision
                                         , int mfgId
                                         , int modelNumber
        )
        {
            HardwareRevision = hwRevision;
            ManufacturerId   = mfgId;
            ModelNumber      = modelNumber;
        }

        public int HardwareRevision { get; }
        public int ManufacturerId { get; }
        public int ModelNumber { get; }

        public override string ToString()
        {
            return $"HardwareRevision: {HardwareRevision}, ManufacturerId: {ManufacturerId}, ModelNumber: {ModelNumber}";
        }

        protected bool Equals(ManufacturerDataPageContent compareTo)
        {
            return HardwareRevision == compareTo.HardwareRevision && ManufacturerId == compareTo.ManufacturerId &&
                   ModelNumber == compareTo.ModelNumber;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so a subclass instance never equals a base instance
            // with the same three values.
            if (obj.GetType() != GetType()) return false;
            return Equals((ManufacturerDataPageContent)obj);
        }

        public override int GetHashCode()
        {
            // 397 is prime so we multiply to get a 'unique' hash code.
            // If all fields had the same value we would get 0 otherwise.
            unchecked
            {
                // Folds in each field with multiply-by-397 and XOR. Unchecked lets the
                // multiplication wrap instead of throwing, and equal objects always get equal
                // hashes.
                int hashCode = HardwareRevision;
                hashCode = (hashCode * 397) ^ ManufacturerId;
                hashCode = (hashCode * 397) ^ ModelNumber;
                return hashCode;
            }
        }

        internal bool IsTacx()
        {
            // This is the same id that TacxProductBehavior matches.
            return ManufacturerId == 89;
        }
    }
}
