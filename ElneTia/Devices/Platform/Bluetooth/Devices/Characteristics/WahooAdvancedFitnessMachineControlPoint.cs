/*
 * Talks to an optional control point that reports and sets a tilt value. Requests are an op code
 * byte followed by optional parameters, written through the base ControlPointDecoder.
 * Notifications starting 0xfe are responses to requests, and those starting 0xfd are unsolicited
 * events. Both kinds can update CurrentTilt, the only state the class keeps.
 */
using System;
using Bluegiga.BLE.Events.ATTClient;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class WahooAdvancedFitnessMachineControlPoint : ControlPointDecoder, INeedsNotifications
    {
        private static readonly byte[] WahooAdvancedFitnessMachineControlPointServiceUuid = new byte[]
        {
            0xa0,
            0x26,
            0xee,
            0x0b,
            0x0a,
            0x7d,
            0x4a,
            0xb3,
            0x97,
            0xfa,
            0xf1,
            0x50,
            0x0f,
            0x9f,
            0xeb,
            0x8b
        };

        private static readonly byte[] WahooAdvancedFitnessMachineControlPointUuid = new byte[]
        {
            0x8b,
            0xeb,
            0x9f,
            0x0f,
            0x50,
            0xf1,
            0xfa,
            0x97,
            0xb3,
            0x4a,
            0x7d,
            0x0a,
            0x37,
            0xe0,
            0x26,
            0xa0
        };

        /// <summary>
        /// Raw signed value from the last successful tilt response or event; null until one is
        /// received.
        /// </summary>
        private short? _currentTilt = null;

        public override byte[] Uuid
        {
            get { return WahooAdvancedFitnessMachineControlPointUuid; }
        }

        public override byte[] ServiceUuid
        {
            get { return WahooAdvancedFitnessMachineControlPointServiceUuid; }
        }

        public override bool IsOptional
        {
            get
            {
                return true;
            }
        }

        public short? CurrentTilt
        {
            get { return _currentTilt; }
            set { _currentTilt = value; }
        }

        public override void HandleAttributeReceived(IAttribute e)
        {
            // Byte 0 selects the message kind and byte 1 the code, so anything shorter than two
            // bytes is dropped.
            if (e?.Value == null || e.Value.Length < 2)
            {
                return;
            }

            if (e.Value[0] == 0xfe)
            {
                ProcessResponse(e.Value);
            }
            else if (e.Value[0] == 0xfd)
            {
                ProcessEvent(e.Value);
            }
        }

        private void ProcessResponse(byte[] msg)
        {
            switch (msg[1])
            {
                case (byte) WahooAdvancedControlPointOpCodes.GetTiltMode:
                    break;
                case (byte) WahooAdvancedControlPointOpCodes.GetCurrentTilt:
                    // Response layout: 0xfe, op code, result code, then a signed 16-bit tilt at
                    // bytes 3 and 4, read by BitConverter in host byte order. A failed result
                    // keeps the previous tilt.
                    if (msg.Length >= 5 && msg[2]== (byte)WahooAdvancedControlResponseCodes.Success)
                    {
                        CurrentTilt = BitConverter.ToInt16(msg, 3);
                    }
                    break;
                case (byte) WahooAdvancedControlPointOpCodes.GetTiltLimits:
                    break;
            }
        }

        private void ProcessEvent(byte[] msg)
        {
            switch (msg[1])
            {
                case (byte) WahooAdvancedControlEventCodes.TargetTiltChanged:
                    break;
                case (byte) WahooAdvancedControlEventCodes.TiltModeChanged:
                    break;
                case (byte) WahooAdvancedControlEventCodes.CurrentTiltChanged:
                    // Events carry no result code, so the tilt sits at bytes 2 and 3.
                    if (msg.Length >= 4)
                    {
                        CurrentTilt = BitConverter.ToInt16(msg, 2);
                    }
                    break;
                case (byte) WahooAdvancedControlEventCodes.TiltLimitsChanged:
                    break;
                case (byte) WahooAdvancedControlEventCodes.TiltLimitsAvailable:
                    break;
            }
        }

        public void GetTiltMode()
        {
            WriteToControlPoint(BuildMsg(WahooAdvancedControlPointOpCodes.GetTiltMode), 0, 1);
        }

        public void GetCurrentTilt()
        {
            WriteToControlPoint(BuildMsg(WahooAdvancedControlPointOpCodes.GetCurrentTilt), 0, 1);
        }

        public void GetTiltLimits()
        {
            WriteToControlPoint(BuildMsg(WahooAdvancedControlPointOpCodes.GetTiltLimits), 0, 1);
        }

        /// <summary>
        /// Because data is a params array, a call with no parameters passes an empty array, not
        /// null. That call yields the one-byte message {op code} through the copy branch, so
        /// GetTiltMode sends {0x67}. Only an explicit null reaches the first branch.
        /// </summary>
        private static byte[] BuildMsg(WahooAdvancedControlPointOpCodes opCode, params byte[] data)
        {
            if (data == null)
            {
                return new byte[] { (byte) opCode };
            }
            else
            {
                byte[] msg = new byte[1 + data.Length];
                msg[0] = (byte) opCode;
                Buffer.BlockCopy(data, 0, msg, 1, data.Length);
                return msg;
            }
        }

        public void SetTargetTilt(double target)
        {
            // The target is clamped to 0..19, scaled by 100 and rounded by Convert.ToInt16, so the
            // top value of 1900 fits easily in a short. For 7.5, the value 750 (0x02ee) is sent as
            // {0x66, 0xee, 0x02} on a little-endian host.
            if (target < 0)
            {
                target = 0;
            }

            if (target > 19)
            {
                target = 19;
            }

            byte[] parameter = BitConverter.GetBytes(Convert.ToInt16(target * 100));
            byte[] msg = BuildMsg(WahooAdvancedControlPointOpCodes.SetTargetTilt, parameter);
            WriteToControlPoint(msg, 0, 1);
        }

        /// <summary>
        /// Of these, this class sends only SetTargetTilt, GetTiltMode, GetCurrentTilt and
        /// GetTiltLimits.
        /// </summary>
        protected enum WahooAdvancedControlPointOpCodes
        {
            None = 0,
            GetHubHeight = 0x01,
            SetHubHeight = 0x02,
            GetWheelBase = 0x03,
            SetWheelBase = 0x04,
            GetTargetTilt = 0x65,
            SetTargetTilt = 0x66,
            GetTiltMode = 0x67,
            GetCurrentTilt = 0x68,
            GetTiltLimits = 0x69
        }

        /// <summary>
        /// The result byte is at index 2 of a response; only Success lets a tilt reading through.
        /// </summary>
        protected enum WahooAdvancedControlResponseCodes
        {
            None = 0,
            Success = 0x01,
            OpCodeNotSupported = 0x02,
            InvalidParameter = 0x03,
            OperationFailed = 0x04,
            InvalidState = 0x05,
            DeviceNotAvailable = 0x06
        }

        /// <summary>
        /// The code byte is at index 1 of a 0xfd event; only CurrentTiltChanged changes state.
        /// </summary>
        protected enum WahooAdvancedControlEventCodes
        {
            None = 0,
            HubHeightChanged = 0x01,
            WheelBaseChanged = 0x02,
            TargetTiltChanged = 0x32,
            TiltModeChanged = 0x33,
            CurrentTiltChanged = 0x34,
            TiltLimitsChanged = 0x35,
            TiltLimitsAvailable = 0x36
        }
    }
}
