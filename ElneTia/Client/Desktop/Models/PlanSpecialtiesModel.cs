/*
 * Declares an empty model type with no members or behaviour.
 */
namespace ElneTia.Client.Desktop.Models
{
    public class PlanSpecialtiesModel
    {
    }
}
