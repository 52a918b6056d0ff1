/*
 * Byte-sized enum naming the estimate kind: None, Tss or Rpe.
 */
namespace ElneTia.Model.Enums
{
    public enum StressEstimateType : byte
    {
        None = 0x00,
        Tss = 0x01,
        Rpe = 0x02,
    }
}
