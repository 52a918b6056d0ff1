/*
 * Base for command definitions: subclasses supply the name, full text and Exec, while Terminate
 * defaults to doing nothing.
 */
namespace ElneTia.Devices.Commands.Interfaces
{
    public abstract class AbstractCommandDefinition : ICommandDefinition
    {
        public abstract string Name { get; }

        public abstract string ToStringFull();

        public abstract bool Exec();

        public virtual void Terminate()
        {
            return;
        }
    }
}
