/*
 * Contract for a named command whose Exec reports success as a bool and which can be terminated.
 */
namespace ElneTia.Devices.Commands.Interfaces
{
    public interface ICommandDefinition
    {
        string Name { get; }
        string ToStringFull();

        bool Exec();

        void Terminate();
    }
}
