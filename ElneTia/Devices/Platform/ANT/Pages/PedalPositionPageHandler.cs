/*
 * Decodes page 226 into a PedalPositionPageContent and passes it to the callback supplied at
 * construction, one call per page. The top two bits of byte 2 give the rider position, and byte 3
 * gives the average cadence. Bytes 4 and 5 give the right and left platform center offsets as
 * signed bytes.
 */
using System;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class PedalPositionPageHandler : IPageHandler
    {
        private readonly Action<PedalPositionPageContent> _callback;

        public PedalPositionPageHandler(Action<PedalPositionPageContent> callback)
        {
            _callback = callback;
        }

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return pageNumber == 226;
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            // The byte is reinterpreted as signed: 0xFE becomes -2 and 0x80 becomes -128, which
            // the check below turns into null.
            int? rightOffset = (sbyte?)(dataPayload[4]);
            int? leftOffset = (sbyte?)(dataPayload[5]);
            //an offset of -128 means no value
            if (rightOffset == -128)
            {
                rightOffset = null;
            }
            if (leftOffset == -128)
            {
                leftOffset = null;
            }
            var pontent = new PedalPositionPageContent
            {
                RiderPosition = ReadRiderPosition(dataPayload),
                CadenceAvgRevolutionsPerMinute = (int)dataPayload[3],
                RightPlatformCenterOffset = rightOffset,
                LeftPlatformCenterOffset = leftOffset,
            };
            _callback.Invoke(pontent);

        }

        private static RiderPosition ReadRiderPosition(byte[] dataPayload)
        {
            // Shifting right by 6 and masking with 3 leaves 0 to 3, so 0xC0 gives 3 (transitioning
            // to standing). Every value has a case, and the final return only meets the language's
            // rule that all paths return a value.
            switch ((dataPayload[2] >> 6) & 0x03)
            {
                case 0x00:
                    return RiderPosition.Seated;
                case 0x01:
                    return RiderPosition.TransitioningToSeated;
                case 0x02:
                    return RiderPosition.Standing;
                case 0x03:
                    return RiderPosition.TransitioningToStanding;
            }
            return RiderPosition.Seated;
        }

    }
}
