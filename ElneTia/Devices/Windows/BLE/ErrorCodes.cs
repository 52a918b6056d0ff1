namespace ElneTia.Devices.Windows.BLE
{
    /// <summary>
    /// Error codes that carry a group in the high bits and the protocol's own code in the low byte.
    /// </summary>
    public class ErrorCodes
    {
        /// <summary>
        /// Groups: 0x2xx HCI, 0x3xx SMP, 0x4xx ATT. Example: 0x213 is HCI code 0x13,
        /// RemoteUserTerminatedConnection. Only some codes are named. Casting an unlisted number
        /// still yields a Code value without a name, so switches over it need a default branch.
        /// </summary>
        public enum Code
        {
            //HCI BLE Errors			
            NoError = 0x000,
            SerialWriteError = 0x001,
            InvalidParameter = 0x180,
            DeviceInWrongState = 0x181,
            OutOfMemory = 0x182,
            FeatureNotImplemented = 0x183,
            CommandNotRecognized = 0x184,
            Timeout = 0x185,
            NotConnected = 0x186,
            OverflowOrUnderflow = 0x187,
            UserAttribute = 0x188,
            InvalidLicenseKey = 0x189,
            CommandTooLong = 0x18a,
            OutofBonds = 0x18b,

            // HCI Error codes from THE BLUETOOTH CORE SPECIFICATION Version 4.2 Core Plus CSA | Vol 2, Part D (page 519)
            AuthenticationFailure = 0x205,
            PinOrKeyMissing = 0x206,
            MemoryCapacityExceeded = 0x207,
            ConnectionTimeout = 0x208,
            ConnectionLimitExceeded = 0x209,
            CommandDisallowed = 0x20C,
            InvalidCommandParameters = 0x212,
            RemoteUserTerminatedConnection = 0x213,
            ConnectionTerminatedByLocalHost = 0x216,
            LLResponseTimeout = 0x222,
            LLInstantPassed = 0x228,
            ControllerBusy = 0x23a,
            UnacceptableConnectionInterval = 0x23b,
            DirectedAdvertisingTimeout = 0x23c,
            MICFailure = 0x23d,
            ConnectionFailedToBeEstablished = 0x23e,

            //SMP Errors
            PasskeyEntryFailed = 0x301,
            OOBDataIsNotAvailable = 0x302,
            AuthenticationRequirements = 0x303,
            ConfirmValueFailed = 0x304,
            PairingNotSupported = 0x305,
            EncryptionKeySize = 0x306,
            CommandNotSupported = 0x307,
            UnspecifiedReason = 0x308,
            RepeatedAttempts = 0x309,
            InvalidParameters = 0x30a,

            // ATT Error Codes - Refer to Bluetooth Specification Version 4.2, Vol 3 Part F Attribute Protocol (page 1427)
            InvalidHandle = 0x401,    // ATT Error Invalid Handle
            ReadNotPermitted = 0x402, // ATT Error Read Not Permitted
            WriteNotPermitted = 0x403, // ATT Error Write Not Permitted
            InvalidPDU = 0x404,   // ATT PDU Invalid PDU
            InsufficientAuthentication = 0x405,    // ATT Error Insufficient Authentication
            RequestNotSupported = 0x406,   // ATT Error Request Not Supported
            InvalidOffset = 0x407,   // ATT Error Invalid Offset
            InsufficientAuthorization = 0x408,   // ATT Error Insufficient Authorization
            PrepareQueueFull = 0x409,   //	ATT Error Prepare Queue Full
            AttributeNotFound = 0x40A,   // ATT Error Attribute Not Found
            AttributeNotLong = 0x40B,   // ATT Error Attribute Not Long
            InsufficientEncryptionKeySize = 0x40C,   // ATT Error Insufficient Encryption Key Size
            InvalidAttributeValueLength = 0x40D,   // ATT Error Invalid Attribute Value Length
            UnlikelyError = 0x40E,   // ATT Error Unlikely Error
            InsufficientEncryption = 0x40F,   // ATT Error Insufficient Encryption
            UnsupportedGroupType = 0x410,   // ATT Error Unsupported Group Type
            InsufficientResources = 0x411,   // ATT Error Insufficient Resources
            /// <summary>
            /// Marks the start of the ATT application-defined range. Higher application codes have
            /// no names here.
            /// </summary>
            ApplicationErrorCodes = 0x480,   // ATT Application Error Codes
        }
    }
}
