namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// Need a common interface for CyclingPowerMeasurementCharacteristic and ExerciseTrainer's Service
    /// </summary>
    public interface ICyclingPowerMeasurementUpdate
    {
        /// <summary>
        /// Power is in the measurement's own units; the other members are raw counter values.
        /// </summary>
        int Power { get; }
        uint SpeedEventCount { get; }
        ushort CumulativeSpeedRevolutionCount { get; }
        /// <summary>
        /// Time fields count in 1/1024 second steps, so 1024 equals one second.
        /// </summary>
        ushort SpeedTime1024 { get; }
        ushort CadenceEventCount { get; }
        ushort CadenceTime1024 { get; }
        bool HasCadence { get; }
        /// <summary>
        /// Speed and cadence fields hold data only when HasSpeed or HasCadence is true.
        /// </summary>
        bool HasSpeed { get; }
    }
}
