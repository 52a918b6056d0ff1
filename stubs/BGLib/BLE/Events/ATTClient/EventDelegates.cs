/*
 * Event handler delegate types, grouped into one namespace per subsystem, so names such as
 * BootEventHandler and StatusEventHandler repeat without clashing.
 */
namespace Bluegiga.BLE.Events.ATTClient
{
    public delegate void AttributeFoundEventHandler(object sender, AttributeFoundEventArgs e);
    public delegate void AttributeValueEventHandler(object sender, AttributeValueEventArgs e);
    public delegate void FindInformationFoundEventHandler(object sender, FindInformationFoundEventArgs e);
    public delegate void GroupFoundEventHandler(object sender, GroupFoundEventArgs e);
    public delegate void IndicatedEventHandler(object sender, IndicatedEventArgs e);
    public delegate void ProcedureCompletedEventHandler(object sender, ProcedureCompletedEventArgs e);
    public delegate void ReadMultipleResponseEventHandler(object sender, ReadMultipleResponseEventArgs e);
}

namespace Bluegiga.BLE.Events.Attributes
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
    public delegate void UserReadRequestEventHandler(object sender, UserReadRequestEventArgs e);
    public delegate void ValueEventHandler(object sender, ValueEventArgs e);
}

namespace Bluegiga.BLE.Events.Connection
{
    public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);
    public delegate void FeatureIndEventHandler(object sender, FeatureIndEventArgs e);
    public delegate void RawRXEventHandler(object sender, RawRXEventArgs e);
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
    public delegate void VersionIndEventHandler(object sender, VersionIndEventArgs e);
}

namespace Bluegiga.BLE.Events.DFU
{
    public delegate void BootEventHandler(object sender, BootEventArgs e);
}

namespace Bluegiga.BLE.Events.Flash
{
    public delegate void PSKeyEventHandler(object sender, PSKeyEventArgs e);
}

namespace Bluegiga.BLE.Events.GAP
{
    public delegate void ModeChangedEventHandler(object sender, ModeChangedEventArgs e);
    public delegate void ScanResponseEventHandler(object sender, ScanResponseEventArgs e);
}

namespace Bluegiga.BLE.Events.Hardware
{
    public delegate void ADCResultEventHandler(object sender, ADCResultEventArgs e);
    public delegate void AnalogComparatorStatusEventHandler(object sender, AnalogComparatorStatusEventArgs e);
    public delegate void IOPortStatusEventHandler(object sender, IOPortStatusEventArgs e);
    public delegate void SoftTimerEventHandler(object sender, SoftTimerEventArgs e);
}

namespace Bluegiga.BLE.Events.SM
{
    public delegate void BondStatusEventHandler(object sender, BondStatusEventArgs e);
    public delegate void BondingFailEventHandler(object sender, BondingFailEventArgs e);
    public delegate void PasskeyDisplayEventHandler(object sender, PasskeyDisplayEventArgs e);
    public delegate void PasskeyRequestEventHandler(object sender, PasskeyRequestEventArgs e);
    public delegate void SMPDataEventHandler(object sender, SMPDataEventArgs e);
}

namespace Bluegiga.BLE.Events.System
{
    public delegate void BootEventHandler(object sender, BootEventArgs e);
    public delegate void DebugEventHandler(object sender, DebugEventArgs e);
    public delegate void EndpointWatermarkRXEventHandler(object sender, EndpointWatermarkRXEventArgs e);
    public delegate void EndpointWatermarkTXEventHandler(object sender, EndpointWatermarkTXEventArgs e);
    public delegate void NoLicenseKeyEventHandler(object sender, NoLicenseKeyEventArgs e);
    public delegate void ProtocolErrorEventHandler(object sender, ProtocolErrorEventArgs e);
    public delegate void ScriptFailureEventHandler(object sender, ScriptFailureEventArgs e);
}
