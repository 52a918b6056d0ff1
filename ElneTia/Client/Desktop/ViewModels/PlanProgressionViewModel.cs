/*
 * Wraps a progression projection and builds one plan summary view model per plan in it, once, at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Client.Queries;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanProgressionViewModel
    {
        public PlanProgressionViewModel(PlanProgressionProjection projection)
        {
            // A null projection throws here, before any plans are read.
            Projection = projection ?? throw new ArgumentNullException(nameof(projection));

            Plans = projection.Plans
                .Select(x => new PlanSummaryViewModel { Model = x })
                .ToArray();
        }


        public IEnumerable<PlanSummaryViewModel> Plans { get; }
        public PlanProgressionProjection Projection { get; }
    }
}
