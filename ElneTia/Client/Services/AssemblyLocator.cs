/*
 * Finds the assembly that defines a given type and the assembly the process was started from.
 */
using System.Reflection;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Services
{
    public class AssemblyLocator : IAssemblyLocator
    {
        public Assembly GetAssembly<T>() => typeof(T).Assembly;

        public Assembly GetEntryAssembly() => Assembly.GetEntryAssembly();
    }
}
