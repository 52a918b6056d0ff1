/*
 * Named plan id constants; Specialty equals the literal 17 that GetSpecialtiesQuery filters on.
 */
namespace ElneTia.Client.WellKnown
{
    public class PlanIds
    {
        public const int Archive = 11;
        public const int Base = 12;
        public const int Build = 20;
        public const int Specialty = 17;
    }
}
