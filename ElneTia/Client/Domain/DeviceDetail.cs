/*
 * Local row describing a sensor device: its name, ANT manufacturer and model ids, advertising
 * data, which radios it supports, its sensor type, optional help content ids and an update time.
 * IsDefault is a reusable filter for devices that support neither Bluetooth nor ANT, and ToString
 * gives a one-line dump for logs.
 */
using System;
using System.Linq.Expressions;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class DeviceDetail : IEntity<int>, IUpdatable
    {
        /// <summary>
        /// Kept as an expression tree rather than a delegate, so a query provider can translate it
        /// instead of only running it in memory. It is true only when both SupportsBluetooth and
        /// SupportsAnt are false.
        /// </summary>
        public static Expression<Func<DeviceDetail, bool>> IsDefault =>
            d => !d.SupportsBluetooth && !d.SupportsAnt;

        #region properties

        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public int? AntManufacturerId { get; set; }

        public int? AntModelId { get; set; }

        public string AdvertisingData { get; set; }

        public bool SupportsBluetooth { get; set; }

        public bool SupportsAnt { get; set; }

        public SensorType SensorType { get; set; }

        public int? PairingHelpId { get; set; }

        public int? BestPracticesId { get; set; }

        public DateTime Updated { get; set; }

        #endregion properties

        #region methods

        /// <summary>
        /// AdvertisingData is left out of the output. Null nullable ids print as empty text, e.g.
        /// "AntModelId: , SupportsBluetooth: True".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id: {0}, Name:{1}, AntManufacturerId: {2}, AntModelId: {3}, " +
                                 "SupportsBluetooth: {4}, SupportsAnt: {5}, SensorType: {6}, PairingHelpId: {7}, " +
                                 "BestPracticesId: {8}, Updated {9}",
                Id, Name, AntManufacturerId, AntModelId, SupportsBluetooth, SupportsAnt, SensorType, PairingHelpId,
                BestPracticesId, Updated);
        }

        #endregion methods
    }
}
