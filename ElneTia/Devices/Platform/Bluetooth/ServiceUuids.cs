/*
 * Tables of Bluetooth service identifiers. ServiceUuid pairs a service's Guid with the byte array
 * used for matching and flags whether it counts as cycling. Services lists the known services, and
 * CyclingServices keeps those flagged as cycling. CyclingRelatedServices is a separate array kept
 * by hand and is not derived from Services, so a new service has to be added to each list it
 * belongs in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Devices.Platform.Bluetooth
{
    public class ServiceUuid
    {
        public ServiceUuid(Guid idGuid, byte[] idByteArray, bool isCycling)
        {
            IdByteArray = idByteArray;
            IdGuid = idGuid;
            IsCycling = isCycling;
        }

        public Guid IdGuid { get; }

        public byte[] IdByteArray { get; }

        public bool IsCycling { get; }
    }

    public static class ServiceUuids
    {
        /// <summary>
        /// Static fields initialize in textual order, so these arrays must stay above
        /// CyclingRelatedServices and Services; otherwise those would capture null.
        /// </summary>
        public static readonly byte[] GenericAccessService = {0x18, 0x00};
        public static readonly byte[] DeviceInformation = {0x18, 0x0A};
        public static readonly byte[] Battery = {0x18, 0x0F};
        public static readonly byte[] CyclingPower = {0x18, 0x18};
        public static readonly byte[] CyclingSpeedCadence = {0x18, 0x16};
        public static readonly byte[] HeartRate = {0x18, 0x0D};
        public static readonly byte[] Ftms = { 0x18, 0x26 };
        public static readonly byte[] KineticInRide = {0xE9, 0x41, 0x01, 0x00, 0xB4, 0x34, 0x44, 0x6B, 0xB5, 0xCC, 0x36, 0x59, 0x2F, 0xC4, 0xC7, 0x24};
        public static readonly byte[] KineticSmartControl = {0xE9, 0x41, 0x02, 0x00, 0xB4, 0x34, 0x44, 0x6B, 0xB5, 0xCC, 0x36, 0x59, 0x2F, 0xC4, 0xC7, 0x24};
        public static readonly byte[] TacxBle = {0x6e, 0x40, 0xfe, 0xc1, 0xb5, 0xa3, 0xf3, 0x93, 0xe0, 0xa9, 0xe5, 0x0e, 0x24, 0xdc, 0xca, 0x9e};
        public static readonly byte[] Elite = {0x34, 0x7b, 0x00, 0x01, 0x76, 0x35, 0x40, 0x8b, 0x89, 0x18, 0x8f, 0xf3, 0x94, 0x9c, 0xe5, 0x92};
        public static readonly byte[] PowerBeam = { 0xC0, 0xF4, 0x01, 0x3A, 0xA8, 0x37, 0x41, 0x65, 0xBA, 0xB9, 0x65, 0x4E, 0xF7, 0x07, 0x47, 0xC6 };
        public static readonly byte[] WahooAdvancedFitnessMachine = new byte[] {0xA0, 0x26, 0xEE, 0x0B, 0x0A, 0x7D, 0x4A, 0xB3, 0x97, 0xFA, 0xF1, 0x50, 0x0F, 0x9F, 0xEB, 0x8B};

        /// <summary>
        /// Nine services; unlike CyclingServices it does not include WahooAdvancedFitnessMachine.
        /// </summary>
        public static readonly byte[][] CyclingRelatedServices = {CyclingPower, CyclingSpeedCadence, HeartRate, KineticInRide, KineticSmartControl, TacxBle, Elite, PowerBeam, Ftms};

        /// <summary>
        /// Built once at type initialization, so a malformed Guid string makes the first use of
        /// ServiceUuids throw TypeInitializationException.
        /// </summary>
        public static readonly IReadOnlyList<ServiceUuid> Services = new List<ServiceUuid>
        {
            new ServiceUuid(Guid.Parse("0000180A-0000-1000-8000-00805F9B34FB"), DeviceInformation, false),
            new ServiceUuid(Guid.Parse("0000180F-0000-1000-8000-00805F9B34FB"), Battery, false),
            new ServiceUuid(Guid.Parse("00001818-0000-1000-8000-00805F9B34FB"), CyclingPower, true),
            new ServiceUuid(Guid.Parse("00001816-0000-1000-8000-00805F9B34FB"), CyclingSpeedCadence, true),
            new ServiceUuid(Guid.Parse("0000180D-0000-1000-8000-00805F9B34FB"), HeartRate, true),
            new ServiceUuid(Guid.Parse("00001826-0000-1000-8000-00805F9B34FB"), Ftms, true),
            new ServiceUuid(Guid.Parse("E9410100-B434-446B-B5CC-36592FC4C724"), KineticInRide, true),
            new ServiceUuid(Guid.Parse("E9410200-B434-446B-B5CC-36592FC4C724"), KineticSmartControl, true),
            new ServiceUuid(Guid.Parse("6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E"), TacxBle, true),
            new ServiceUuid(Guid.Parse("347B0001-7635-408B-8918-8FF3949CE592"), Elite, true),
            new ServiceUuid(Guid.Parse("c0f4013a-a837-4165-bab9-654ef70747c6"), PowerBeam, true),
            new ServiceUuid(Guid.Parse("a026ee0b-0a7d-4ab3-97fa-f1500f9feb8b"), WahooAdvancedFitnessMachine, true)
        };

        /// <summary>
        /// Evaluated after Services because it is declared below it. ToList takes a snapshot, which
        /// here holds the ten entries flagged true, leaving out DeviceInformation and Battery.
        /// </summary>
        public static readonly IReadOnlyList<ServiceUuid> CyclingServices = Services.Where(x => x.IsCycling).ToList();
    }
}
