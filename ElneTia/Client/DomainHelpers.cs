/*
 * Maps four fixed plan category ids to a specialty and returns None for any other id; for example,
 * 44 gives Triathlete and 17 gives None.
 */
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client
{
    public static class DomainHelpers
    {
        public static PlanCategorySpecialty GetSpecialtyByCategoryId(int categoryId)
        {
            return categoryId switch
            {
                18 => PlanCategorySpecialty.RoadRacer,
                44 => PlanCategorySpecialty.Triathlete,
                49 => PlanCategorySpecialty.OffRoad,
                23 => PlanCategorySpecialty.Enthusiast,
                _ => PlanCategorySpecialty.None
            };
        }
    }
}
