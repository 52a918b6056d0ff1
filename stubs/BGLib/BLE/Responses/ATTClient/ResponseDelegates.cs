/*
 * Response handler delegate types, grouped into one namespace per subsystem, so names such as
 * ResetEventHandler and DebugEventHandler repeat without clashing.
 */
namespace Bluegiga.BLE.Responses.ATTClient
{
    public delegate void AttributeWriteEventHandler(object sender, AttributeWriteEventArgs e);
    public delegate void ExecuteWriteEventHandler(object sender, ExecuteWriteEventArgs e);
    public delegate void FindByTypeValueEventHandler(object sender, FindByTypeValueEventArgs e);
    public delegate void FindInformationEventHandler(object sender, FindInformationEventArgs e);
    public delegate void IndicateConfirmEventHandler(object sender, IndicateConfirmEventArgs e);
    public delegate void PrepareWriteEventHandler(object sender, PrepareWriteEventArgs e);
    public delegate void ReadByGroupTypeEventHandler(object sender, ReadByGroupTypeEventArgs e);
    public delegate void ReadByHandleEventHandler(object sender, ReadByHandleEventArgs e);
    public delegate void ReadByTypeEventHandler(object sender, ReadByTypeEventArgs e);
    public delegate void ReadLongEventHandler(object sender, ReadLongEventArgs e);
    public delegate void ReadMultipleEventHandler(object sender, ReadMultipleEventArgs e);
    public delegate void WriteCommandEventHandler(object sender, WriteCommandEventArgs e);
}

namespace Bluegiga.BLE.Responses.Attributes
{
    public delegate void ReadEventHandler(object sender, ReadEventArgs e);
    public delegate void ReadTypeEventHandler(object sender, ReadTypeEventArgs e);
    public delegate void SendEventHandler(object sender, SendEventArgs e);
    public delegate void UserReadResponseEventHandler(object sender, UserReadResponseEventArgs e);
    public delegate void UserWriteResponseEventHandler(object sender, UserWriteResponseEventArgs e);
    public delegate void WriteEventHandler(object sender, WriteEventArgs e);
}

namespace Bluegiga.BLE.Responses.Connection
{
    public delegate void ChannelMapGetEventHandler(object sender, ChannelMapGetEventArgs e);
    public delegate void ChannelMapSetEventHandler(object sender, ChannelMapSetEventArgs e);
    public delegate void DisconnectEventHandler(object sender, DisconnectEventArgs e);
    public delegate void FeaturesGetEventHandler(object sender, FeaturesGetEventArgs e);
    public delegate void GetRssiEventHandler(object sender, GetRssiEventArgs e);
    public delegate void GetStatusEventHandler(object sender, GetStatusEventArgs e);
    public delegate void RawTXEventHandler(object sender, RawTXEventArgs e);
    public delegate void UpdateEventHandler(object sender, UpdateEventArgs e);
    public delegate void VersionUpdateEventHandler(object sender, VersionUpdateEventArgs e);
}

namespace Bluegiga.BLE.Responses.DFU
{
    public delegate void FlashSetAddressEventHandler(object sender, FlashSetAddressEventArgs e);
    public delegate void FlashUploadEventHandler(object sender, FlashUploadEventArgs e);
    public delegate void FlashUploadFinishEventHandler(object sender, FlashUploadFinishEventArgs e);
    public delegate void ResetEventHandler(object sender, ResetEventArgs e);
}

namespace Bluegiga.BLE.Responses.Flash
{
    public delegate void ErasePageEventHandler(object sender, ErasePageEventArgs e);
    public delegate void PSDefragEventHandler(object sender, PSDefragEventArgs e);
    public delegate void PSDumpEventHandler(object sender, PSDumpEventArgs e);
    public delegate void PSEraseAllEventHandler(object sender, PSEraseAllEventArgs e);
    public delegate void PSEraseEventHandler(object sender, PSEraseEventArgs e);
    public delegate void PSLoadEventHandler(object sender, PSLoadEventArgs e);
    public delegate void PSSaveEventHandler(object sender, PSSaveEventArgs e);
    public delegate void ReadDataEventHandler(object sender, ReadDataEventArgs e);
    public delegate void WriteDataEventHandler(object sender, WriteDataEventArgs e);
}

namespace Bluegiga.BLE.Responses.GAP
{
    public delegate void ConnectDirectEventHandler(object sender, ConnectDirectEventArgs e);
    public delegate void ConnectSelectiveEventHandler(object sender, ConnectSelectiveEventArgs e);
    public delegate void DiscoverEventHandler(object sender, DiscoverEventArgs e);
    public delegate void EndProcedureEventHandler(object sender, EndProcedureEventArgs e);
    public delegate void SetAdvDataEventHandler(object sender, SetAdvDataEventArgs e);
    public delegate void SetAdvParametersEventHandler(object sender, SetAdvParametersEventArgs e);
    public delegate void SetDirectedConnectableModeEventHandler(object sender, SetDirectedConnectableModeEventArgs e);
    public delegate void SetFilteringEventHandler(object sender, SetFilteringEventArgs e);
    public delegate void SetModeEventHandler(object sender, SetModeEventArgs e);
    public delegate void SetPrivacyFlagsEventHandler(object sender, SetPrivacyFlagsEventArgs e);
    public delegate void SetScanParametersEventHandler(object sender, SetScanParametersEventArgs e);
}

namespace Bluegiga.BLE.Responses.Hardware
{
    public delegate void ADCReadEventHandler(object sender, ADCReadEventArgs e);
    public delegate void AnalogComparatorConfigIrqEventHandler(object sender, AnalogComparatorConfigIrqEventArgs e);
    public delegate void AnalogComparatorEnableEventHandler(object sender, AnalogComparatorEnableEventArgs e);
    public delegate void AnalogComparatorReadEventHandler(object sender, AnalogComparatorReadEventArgs e);
    public delegate void I2CReadEventHandler(object sender, I2CReadEventArgs e);
    public delegate void I2CWriteEventHandler(object sender, I2CWriteEventArgs e);
    public delegate void IOPortConfigDirectionEventHandler(object sender, IOPortConfigDirectionEventArgs e);
    public delegate void IOPortConfigFunctionEventHandler(object sender, IOPortConfigFunctionEventArgs e);
    public delegate void IOPortConfigIrqEventHandler(object sender, IOPortConfigIrqEventArgs e);
    public delegate void IOPortConfigPullEventHandler(object sender, IOPortConfigPullEventArgs e);
    public delegate void IOPortIrqDirectionEventHandler(object sender, IOPortIrqDirectionEventArgs e);
    public delegate void IOPortIrqEnableEventHandler(object sender, IOPortIrqEnableEventArgs e);
    public delegate void IOPortReadEventHandler(object sender, IOPortReadEventArgs e);
    public delegate void IOPortWriteEventHandler(object sender, IOPortWriteEventArgs e);
    public delegate void SPIConfigEventHandler(object sender, SPIConfigEventArgs e);
    public delegate void SPITransferEventHandler(object sender, SPITransferEventArgs e);
    public delegate void SetRxgainEventHandler(object sender, SetRxgainEventArgs e);
    public delegate void SetSoftTimerEventHandler(object sender, SetSoftTimerEventArgs e);
    public delegate void SetTxpowerEventHandler(object sender, SetTxpowerEventArgs e);
    public delegate void TimerComparatorEventHandler(object sender, TimerComparatorEventArgs e);
    public delegate void UsbEnableEventHandler(object sender, UsbEnableEventArgs e);
}

namespace Bluegiga.BLE.Responses.SM
{
    public delegate void DeleteBondingEventHandler(object sender, DeleteBondingEventArgs e);
    public delegate void EncryptStartEventHandler(object sender, EncryptStartEventArgs e);
    public delegate void GetBondsEventHandler(object sender, GetBondsEventArgs e);
    public delegate void PasskeyEntryEventHandler(object sender, PasskeyEntryEventArgs e);
    public delegate void SetBondableModeEventHandler(object sender, SetBondableModeEventArgs e);
    public delegate void SetOobDataEventHandler(object sender, SetOobDataEventArgs e);
    public delegate void SetParametersEventHandler(object sender, SetParametersEventArgs e);
    public delegate void WhitelistBondsEventHandler(object sender, WhitelistBondsEventArgs e);
}

namespace Bluegiga.BLE.Responses.System
{
    public delegate void AddressGetEventHandler(object sender, AddressGetEventArgs e);
    public delegate void AesDecryptEventHandler(object sender, AesDecryptEventArgs e);
    public delegate void AesEncryptEventHandler(object sender, AesEncryptEventArgs e);
    public delegate void AesSetkeyEventHandler(object sender, AesSetkeyEventArgs e);
    public delegate void EndpointRXEventHandler(object sender, EndpointRXEventArgs e);
    public delegate void EndpointSetWatermarksEventHandler(object sender, EndpointSetWatermarksEventArgs e);
    public delegate void EndpointTXEventHandler(object sender, EndpointTXEventArgs e);
    public delegate void GetConnectionsEventHandler(object sender, GetConnectionsEventArgs e);
    public delegate void GetCountersEventHandler(object sender, GetCountersEventArgs e);
    public delegate void GetInfoEventHandler(object sender, GetInfoEventArgs e);
    public delegate void HelloEventHandler(object sender, HelloEventArgs e);
    public delegate void ReadMemoryEventHandler(object sender, ReadMemoryEventArgs e);
    public delegate void RegReadEventHandler(object sender, RegReadEventArgs e);
    public delegate void RegWriteEventHandler(object sender, RegWriteEventArgs e);
    public delegate void ResetEventHandler(object sender, ResetEventArgs e);
    public delegate void WhitelistAppendEventHandler(object sender, WhitelistAppendEventArgs e);
    public delegate void WhitelistClearEventHandler(object sender, WhitelistClearEventArgs e);
    public delegate void WhitelistRemoveEventHandler(object sender, WhitelistRemoveEventArgs e);
}

namespace Bluegiga.BLE.Responses.Test
{
    public delegate void ChannelModeEventHandler(object sender, ChannelModeEventArgs e);
    public delegate void DebugEventHandler(object sender, DebugEventArgs e);
    public delegate void GetChannelMapEventHandler(object sender, GetChannelMapEventArgs e);
    public delegate void PHYEndEventHandler(object sender, PHYEndEventArgs e);
    public delegate void PHYRXEventHandler(object sender, PHYRXEventArgs e);
    public delegate void PHYResetEventHandler(object sender, PHYResetEventArgs e);
    public delegate void PHYTXEventHandler(object sender, PHYTXEventArgs e);
}
