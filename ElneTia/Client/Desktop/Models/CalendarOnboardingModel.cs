/*
 * Carries a single CurrentPlan value and holds no logic of its own.
 */
using ElneTia.Client.Domain;

namespace ElneTia.Client.Desktop.Models
{
	public class CalendarOnboardingModel
	{
		public CurrentPlan CurrentPlan { get; set; }
	}
}
