/*
 * Checks how CommandLineArgs validates its required version and channel and parses the pipe option
 * into network types.
 */
using System;
using ElneTia.Devices.Studio;
using ElneTia.Embedded;
using Xunit;

namespace ElneTia.Tests
{
    public class CommandLineArgsTests
    {
        [Fact]
        public void VersionAndChannelAreRequired()
        {
            Assert.False(new CommandLineArgs(new[] { "--channel=Development" }).VerifyRequiredArguments());
            Assert.False(new CommandLineArgs(new[] { "--version=1.0" }).VerifyRequiredArguments());
            Assert.True(new CommandLineArgs(new[] { "--version=1.0", "--channel=Beta", "--disableBluetooth" }).VerifyRequiredArguments());
        }

        [Fact]
        public void TestModeRefusesOtherSettings()
        {
            Assert.True(new CommandLineArgs(new[] { "--version=jest-devices-test", "--channel=Development" }).VerifyRequiredArguments());
            // The test version value passes only with the Development channel and no
            // --disableBluetooth; any other combination throws instead of returning false.
            Assert.Throws<ArgumentException>(() => new CommandLineArgs(new[] { "--version=jest-devices-test", "--channel=Beta" }).VerifyRequiredArguments());
            Assert.Throws<ArgumentException>(() => new CommandLineArgs(new[] { "--version=jest-devices-test", "--channel=Development", "--disableBluetooth" }).VerifyRequiredArguments());
        }

        [Fact]
        public void PipeSelectsNamedNetworksOrAll()
        {
            // Without --pipe no network is selected.
            Assert.Empty(new CommandLineArgs(new string[0]).Pipe);
            // A bare --pipe selects every NetworkType value, while a list keeps the known names in
            // order and skips unknown ones such as Foo.
            Assert.Equal(Enum.GetValues(typeof(NetworkType)).Length, new CommandLineArgs(new[] { "--pipe" }).Pipe.Length);
            Assert.Equal(new[] { NetworkType.Ant, NetworkType.Bluegiga }, new CommandLineArgs(new[] { "--pipe=Ant,Foo,Bluegiga" }).Pipe);
        }
    }
}
