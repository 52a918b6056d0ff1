/*
 * Satisfies ITrainerModeManager for the embedded service while refusing its work: GetTestMode
 * throws a plain Exception and TrySaveTestMode throws NotImplementedException, so any caller
 * reaching either fails.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded
{
    public class StubTrainerModeManager : ITrainerModeManager
    {
        private readonly Dictionary<int, Dictionary<string, ITrainerMode>> _trainerModes = new Dictionary<int, Dictionary<string, ITrainerMode>>();

        public ITrainerMode GetTestMode(ITrainerDevice device, int memberId)
        {
            throw new Exception("The embedded service should not be dealing with test trainer mode.");
        }

        /// <summary>
        /// The default null trainer makes no difference, because the method throws for every
        /// argument.
        /// </summary>
        public void TrySaveTestMode(ITrainerMode mode, ITrainerDevice trainer = null)
        {
            throw new NotImplementedException("This method is only used from UI code.");
        }
    }
}
