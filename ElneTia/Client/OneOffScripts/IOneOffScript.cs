using ElneTia.Interfaces;

namespace ElneTia.Client.OneOffScripts
{
    public interface IOneOffScript
    {
        /// <summary>
        /// Unique identifier for this script.
        /// </summary>
        /// <value>A static readonly value, IE "Initial Sync 2/2015"</value>
        string OneOffScriptKey { get; }

        /// <summary>
        /// Runs the script once; the key identifies whether it already ran.
        /// </summary>
        void Run(IAccessor accessor);
    }
}
