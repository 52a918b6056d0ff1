/*
 * Groups a plan with its category and a specialty value in one read-only object. Plan and category
 * are required and checked in that order, so a null plan is reported first; the specialty enum is
 * stored as given.
 */
using System;
using ElneTia.Client.Domain;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Desktop.Models
{
    public class PlanModel
    {
        public PlanModel(PlanCategory category, Plan plan, PlanCategorySpecialty specialty)
        {
            Plan = plan ?? throw new ArgumentNullException(nameof(plan));
            Category = category ?? throw new ArgumentNullException(nameof(category));
            Specialty = specialty;
        }

        public Plan Plan { get; }
        public PlanCategory Category { get; }
        public PlanCategorySpecialty Specialty { get; }
    }
}
