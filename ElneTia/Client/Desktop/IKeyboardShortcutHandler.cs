/*
 * Registers keyboard shortcuts per screen area, tracks which area has focus (nullable, so possibly
 * none), and receives key presses by name.
 */
namespace ElneTia.Client.Desktop {
    public interface IKeyboardShortcutHandler {
        void AddShortcut(KeyboardShortcutArea area, KeyboardShortcut shortcut);

        KeyboardShortcutArea? FocusedArea { get; set; }
        
        bool KeyPressed(string key);
    }

    public enum KeyboardShortcutArea {
        RideShell = 1
    }
}
