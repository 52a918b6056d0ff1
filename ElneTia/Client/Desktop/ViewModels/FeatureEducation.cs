/*
 * A plain data holder for a titled feature with a description, image URL and list of points; it
 * has no behaviour or validation.
 */
using System.Collections.Generic;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class FeatureEducation
    {
        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public IList<string> Points { get; set; }

        public string Title { get; set; }
    }
}
