using System;

namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// A key and the action it runs; canExecute, when given, must answer true for the action to run.
    /// </summary>
    public class KeyboardShortcut
    {
        public KeyboardShortcut(string key, Action action, Func<bool> canExecute)
        {
            Key = key;
            Action = action;
            CanExecute = canExecute;
        }

        public string Key { get; }

        public Action Action { get; }

        public Func<bool> CanExecute { get; }
    }
}
