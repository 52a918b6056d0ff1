/*
 * Wraps an Annotation model and adds a settable command for selecting it.
 */
using System.Windows.Input;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class AnnotationItemViewModel : ItemViewModel<Annotation>
    {
        public ICommand SelectCommand { get; set; }
    }
}
