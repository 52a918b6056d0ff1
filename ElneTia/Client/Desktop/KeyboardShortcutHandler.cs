using System;
using System.Collections.Generic;

namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// Keeps the shortcuts of each area and runs the one for a key handed in while its area has
    /// focus; a later shortcut for the same area and key replaces the earlier one.
    /// </summary>
    public class KeyboardShortcutHandler : IKeyboardShortcutHandler
    {
        private readonly Dictionary<Tuple<KeyboardShortcutArea, string>, KeyboardShortcut> _shortcuts =
            new Dictionary<Tuple<KeyboardShortcutArea, string>, KeyboardShortcut>();

        public KeyboardShortcutArea? FocusedArea { get; set; }

        public void AddShortcut(KeyboardShortcutArea area, KeyboardShortcut shortcut)
        {
            lock (_shortcuts)
            {
                _shortcuts[Tuple.Create(area, shortcut.Key)] = shortcut;
            }
        }

        public bool KeyPressed(string key)
        {
            KeyboardShortcut shortcut = null;
            lock (_shortcuts)
            {
                if (FocusedArea == null || !_shortcuts.TryGetValue(Tuple.Create(FocusedArea.Value, key), out shortcut))
                {
                    return false;
                }
            }

            if (shortcut.CanExecute != null && !shortcut.CanExecute())
            {
                return false;
            }

            shortcut.Action();
            return true;
        }
    }
}
