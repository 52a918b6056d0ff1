using ElneTia.Interfaces.Enum;

namespace ElneTia.Client
{
    public static class DomainHelpers
    {
        public static PlanCategorySpecialty GetSpecialtyByCategoryId(int categoryId)
        {
            // Only these four category ids map to a specialty. Any other id gives None.
            return categoryId switch
            {
                18 => PlanCategorySpecialty.ConeCrusher,
                44 => PlanCategorySpecialty.Polarized,
                49 => PlanCategorySpecialty.Blitz,
                23 => PlanCategorySpecialty.FTPBoost,
                _ => PlanCategorySpecialty.None
            };
        }
    }
}
