using System;

namespace ElneTia.Devices.Platform.Mock.Commands
{
    /// <summary>
    /// A mock command with its runtime type, so a receiver can deserialize to the concrete class.
    /// </summary>
    public class MockDeviceCommandWrapper
    {
        public MockDeviceCommandWrapper()
        {
        }

        public MockDeviceCommandWrapper(AbstractMockDeviceCommand command)
        {
            CommandType = command.GetType();
            Command = command;
        }

        public Type CommandType { get; set; }
        public AbstractMockDeviceCommand Command { get; set; }
    }
}
