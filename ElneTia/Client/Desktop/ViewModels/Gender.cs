/*
 * Gender values with explicit numbers, so the zero default is Female.
 */
namespace ElneTia.Client.Desktop.ViewModels {
    public enum Gender {
        Female = 0,
        Male = 1
    }
}
