namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// Op codes of the Wahoo trainer control point. A frame starting with Reserved02 acknowledges
    /// the command whose op code follows. The Kickr commands use the ANT Kickr ids
    /// (AntKickrReferenceLibrary.ANTMessageID); the tree carries no values for the Kurt commands,
    /// so they take the ids after the Kickr spindown result.
    /// </summary>
    public enum WahooControlPointOpCodes : byte
    {
        Reserved02 = 0x02,
        ReadCalibration = 0x4A,
        KurtSetDriveCircumference = 0x5B,
        KurtSetMomentOfInertia = 0x5C,
        KurtSetDragParams = 0x5D,
        KurtSetSpindownParams = 0x5E,
        KurtSpindownResult = 0x5F,
    }
}
