/*
 * Declares a single Close operation for objects that can be closed on request.
 */
namespace ElneTia.Client.Desktop {
    public interface ICloseableBehavior {
        void Close();
    }
}
