/*
 * Holds a PlanCategory entity that must be given on construction and cannot be replaced later;
 * null throws ArgumentNullException.
 */
using System;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Desktop.Models
{
    public class PlanCategoryPlansModel
    {
        public PlanCategoryPlansModel(PlanCategory entity)
        {
            Entity = entity ?? throw new ArgumentNullException(nameof(entity));
        }

        public PlanCategory Entity { get; }
    }
}
