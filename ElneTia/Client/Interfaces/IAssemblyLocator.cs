using System.Reflection;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Abstracts away differences in how PCL and .NET maintain assemblies.
    /// </summary>
    /// <remarks>
    /// For example, in .NET, the Assembly.GetExecutingAssembly method is defined in System.Reflection and thus
    /// the caller needs to use an AssemblyName object in another namespace ergo, this interface.
    /// </remarks>
    public interface IAssemblyLocator
    {
        /// <summary>
        /// Returns the assembly in which the given type is defined.
        /// </summary>
        /// <typeparam name="T">A type in the same assembly as defined.</typeparam>
        Assembly GetAssembly<T>();
        /// <summary>
        /// Returns the entry assembly for the application.
        /// </summary>
        Assembly GetEntryAssembly();
    }
}
