/*
 * Builds and tracks a BGLib attribute write to one connection. GetRaw serialises the write through
 * BGLib. IsFinished merges four sources into one stream of result codes: a write response for this
 * channel with a nonzero result, the timeout signal mapped to code 389, and the base class's
 * procedure-completed and channel-closed streams.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Events.ATTClient;
using Bluegiga.BLE.Responses.ATTClient;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
    public class BLECommandATTClientAttributeWrite : BluegigaChannelCommand, IBluegigaCommand
    {
        /// <summary>
        /// Attribute handle on the remote device that the bytes are written to.
        /// </summary>
        private readonly UInt16 _atthandle;
        private readonly byte[] _data;
        private readonly IObservable<Unit> _closeChannelOnTimeoutObservable;

        public BLECommandATTClientAttributeWrite(byte connection, UInt16 atthandle, byte[] data, IObservable<Unit> closeChannelOnTimeoutObservable) : base(connection)
        {
            _atthandle = atthandle;
            _data = data;
            _closeChannelOnTimeoutObservable = closeChannelOnTimeoutObservable;
        }

        #region Public Methods

        public override string GetLogString()
        {
            // BitConverter.ToString logs the payload as hyphen-separated hex, so {0x01, 0xAB}
            // appears as "01-AB".
            return $"BLECommandATTClientAttributeWrite(connection:{Channel}, atthandle:{_atthandle}, data:{BitConverter.ToString(_data)})";
        }

        public override byte[] GetRaw(BGLib bgLib)
        {
            return bgLib.BLECommandATTClientAttributeWrite(Channel, _atthandle, _data);
        }

        #endregion

        /// <summary>
        /// A write response with result 0 is filtered out here, so a successful write finishes only
        /// through one of the other merged streams. Responses for other connections are ignored.
        /// </summary>
        public override IObservable<ushort> IsFinished(BGLib bgLib)
        {
            return Observable.Merge(
                Observable.FromEventPattern<AttributeWriteEventHandler, object, AttributeWriteEventArgs>(
                        h => bgLib.BLEResponseATTClientAttributeWrite += h,
                        h => bgLib.BLEResponseATTClientAttributeWrite -= h)
                    .Where(e => e.EventArgs.connection == Channel && e.EventArgs.result != 0)
                    .Select(e => e.EventArgs.result),
                _closeChannelOnTimeoutObservable.Select(_ => (ushort)389),
                AttProcedureCompletedObservable(bgLib),
                ChannelClosedObservable(bgLib));
        }
    }
}
