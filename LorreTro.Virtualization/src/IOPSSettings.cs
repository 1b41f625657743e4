/*
 * Holds a disk's IOPS reservation, IOPS limit and persistent-reservation flag, and moves them to
 * and from a WMI disk object. The WMI constructor and SetIOPS act only when ContainIOPS finds both
 * the limit and the reservation properties. Both treat the persistent-reservation property as
 * optional. Equality, hashing and cloning cover all three values.
 */
using System;
using System.Management;
using System.Runtime.Serialization;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    [DataContract]
    public class IOPSSettings : ICloneable
    {
        /// <summary>
        /// These WMI property names are shared by the constructor, SetIOPS and ContainIOPS, so
        /// reads and writes use the same keys.
        /// </summary>
        private const string IOPSLimitPropertyName = "IOPSLimit";
        private const string IOPSReservationPropertyName = "IOPSReservation";
        private const string PersistentReservationsSupportedPropertyName = "PersistentReservationsSupported";

        [DataMember]
        public bool PersistentReservationsSupported { get; private set; }

        [DataMember]
        public ulong IOPSReservation { get; private set; }

        [DataMember]
        public ulong IOPSLimit { get; private set; }

        /// <summary>
        /// The persistent-reservation flag is ignored here, so only two zero numbers count as
        /// empty.
        /// </summary>
        public bool IsIOPSEmpty() { return IOPSLimit == 0 && IOPSReservation == 0; }

        public IOPSSettings() { }

        public IOPSSettings(ulong reservation, ulong limit, bool prSupported = false) : this()
        {
            IOPSReservation = reservation;
            IOPSLimit = limit;
            PersistentReservationsSupported = prSupported;
        }

        public IOPSSettings(ManagementBaseObject diskObj) : this()
        {
            // If either IOPS property is missing, the object keeps its zero and false defaults.
            if (!ContainIOPS(diskObj)) return;
            // These are unboxing casts, so the WMI values must be boxed UInt64. Any other boxed
            // type throws InvalidCastException.
            IOPSReservation = (ulong)diskObj[IOPSReservationPropertyName];
            IOPSLimit = (ulong)diskObj[IOPSLimitPropertyName];
            if (diskObj.ContainProperty(PersistentReservationsSupportedPropertyName))
                PersistentReservationsSupported = (bool)diskObj[PersistentReservationsSupportedPropertyName];
        }

        public void SetIOPS(ManagementBaseObject diskObj)
        {
            // Leaves the WMI object untouched when it lacks either IOPS property.
            if (!ContainIOPS(diskObj)) return;
            diskObj[IOPSReservationPropertyName] = IOPSReservation;
            diskObj[IOPSLimitPropertyName] = IOPSLimit;
            if (diskObj.ContainProperty(PersistentReservationsSupportedPropertyName))
                diskObj[PersistentReservationsSupportedPropertyName] = PersistentReservationsSupported;
        }

        public static bool ContainIOPS(ManagementBaseObject diskObj)
        {
            return diskObj.ContainProperty(IOPSLimitPropertyName) && diskObj.ContainProperty(IOPSReservationPropertyName);
        }

        public override bool Equals(object obj)
        {
            var o = obj as IOPSSettings;
            if (o == null) return false;

            return IOPSReservation == o.IOPSReservation
                && IOPSLimit == o.IOPSLimit
                && PersistentReservationsSupported == o.PersistentReservationsSupported;
        }

        public override int GetHashCode()
        {
            return IOPSReservation.GetHashCode()
                ^ IOPSLimit.GetHashCode()
                ^ PersistentReservationsSupported.GetHashCode();
        }

        /// <summary>
        /// Every field is a value type, so the shallow copy shares nothing with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
