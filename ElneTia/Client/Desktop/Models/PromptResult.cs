/*
 * Possible prompt answers named by colour; NoValue is first, so it is the default.
 */
namespace ElneTia.Client.Desktop.Models {
    public enum PromptResult {
        NoValue,
        Blue,
        Gray,
        Red,
        Green
    }
}
