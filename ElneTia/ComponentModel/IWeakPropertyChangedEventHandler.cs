using System;
using System.ComponentModel;

namespace ElneTia.ComponentModel
{
    /// <summary>
    /// Represents a "wrapping" class solution to the weak event pattern.
    /// </summary>
    public interface IWeakPropertyChangedEventHandler
    {
        /// <summary>
        /// The target is held only weakly, so Handler alone does not keep the subscriber alive.
        /// </summary>
        WeakReference TargetRef { get; }
        PropertyChangedEventHandler Handler { get; }
    }
}
