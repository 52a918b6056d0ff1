/*
 * Base for actual-versus-prescribed target pairs. Subclasses supply FormattedValue, and ToString
 * returns it, so formatting the object as a string shows the same text.
 */
namespace ElneTia.Client.Calendar
{
    public abstract class TargetsViewModel<T>
    {
        public TargetsViewModel(T actual, T prescribed)
        {
            Actual = actual;
            Prescribed = prescribed;
        }

        public T Actual
        {
            get;
        }

        public T Prescribed
        {
            get;
        }

        public abstract string FormattedValue
        {
            get;
        }

        public override string ToString()
        {
            return FormattedValue;
        }
    }
}
