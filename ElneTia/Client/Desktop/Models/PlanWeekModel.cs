/*
 * Turns a PlanWeekProjection into a display-ready week by copying its entity, workouts, total time
 * and rounded TSS once in the constructor; nothing updates afterwards. Description and tips text
 * has each line feed replaced by two platform newlines, is trimmed, and is then HTML-decoded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Queries;
using static System.Environment;
using static System.Math;

namespace ElneTia.Client.Desktop.Models
{
    public class PlanWeekModel : ReactiveObject
    {
        public PlanWeekModel(PlanWeekProjection planWeek)
        {
            if (planWeek == null)
            {
                throw new ArgumentNullException(nameof(planWeek));
            }

            PlanWeek = planWeek.Entity;
            Workouts = planWeek.PlanWorkouts;
            Duration = planWeek.TotalTime;
            // Math.Round rounds midpoints to the even integer, so 2.5 becomes 2 and 3.5 becomes 4
            // before the cast.
            TotalTss = (int) Round(planWeek.TotalTss);
            Name = PlanWeek.Name;
            // A null description stays null through the null-conditional chain. Otherwise a single
            // line feed between two paragraphs becomes an empty line between them.
            Description = WebUtility.HtmlDecode(PlanWeek.Description?.Replace("\n", NewLine + NewLine).Trim());
            Tips = WebUtility.HtmlDecode(PlanWeek.Tips?.Replace("\n", NewLine + NewLine).Trim());
            SortOrder = PlanWeek.SortOrder;
        }

        public int Id => PlanWeek.Id;
        public PlanWeek PlanWeek { get; }

        public int PlanId => PlanWeek.PlanId;

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string Tips { get; private set; }

        public TimeSpan Duration { get; private set; }

        public int TotalTss { get; private set; }

        public double SortOrder { get; private set; }

        public IEnumerable<PlanWorkoutProjection> Workouts { get; }
    }
}
