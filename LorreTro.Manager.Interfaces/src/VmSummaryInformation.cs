/*
 * Wraps one WMI virtual machine summary-information object, copying its fields into read-only
 * properties during construction. It also derives memory demand text and a memory status word from
 * usage and the available-memory percentage. The constructor rejects a null object or one with no
 * Name, and Name must parse as a Guid. MemoryAvailable is read only when the property exists;
 * otherwise it stays 0, which MemoryDemand and GetMemoryStatus treat as no data.
 */
using System;
using System.Globalization;
using System.Management;
using LorreTro.Virtualization;
using LorreTro.WMI;
using log4net;

namespace LorreTro.Manager.Interfaces
{
    public class VmSummaryInformation
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Kept for GetProperyValue; every read happens inside the constructor.
        /// </summary>
        private readonly ManagementBaseObject _managementBaseObject;
        private int _memoryAvailable;

        public VmSummaryInformation(ManagementBaseObject managementBaseObject)
        {
            _managementBaseObject = managementBaseObject;
            // Checked before any read, because the Guid constructor below would fail on a null or
            // missing Name.
            if (_managementBaseObject == null || _managementBaseObject["Name"] == null)
            {
                throw new InvalidOperationException("Invalid summary information");
            }

            Name = new Guid(GetProperyValue<string>(Msvmv1Constants.PropertyNames.Name));
            ProcessorLoad = GetProperyValue<ushort>(Msvmv1Constants.PropertyNames.ProcessorLoad);
            MemoryUsage = GetProperyValue<ulong>(Msvmv1Constants.PropertyNames.MemoryUsage);
            UpTime = GetProperyValue<ulong>(Msvmv1Constants.PropertyNames.UpTime);
            
            CreationTime = GetProperyValue<string>(Msvmv1Constants.PropertyNames.CreationTime);
            Notes = GetProperyValue<string>(Msvmv1Constants.PropertyNames.Notes);
            Heartbeat = (Heartbeat)GetProperyValue<ushort>(Msvmv1Constants.PropertyNames.Heartbeat);

            if (managementBaseObject.ContainProperty(Msvmv1Constants.PropertyNames.MemoryAvailable))
            {
                MemoryAvailable = GetProperyValue<int>(Msvmv1Constants.PropertyNames.MemoryAvailable);
            }            
        }

        public Guid Name { get; private set; }
        public ushort ProcessorLoad { get; private set; }
        public ulong MemoryUsage { get; private set; }

        public Heartbeat Heartbeat { get; private set; }
        public string Notes { get; private set; }

        public ulong UpTime { get; private set; }
        public string CreationTime { get; private set; }

        /// <summary>
        ///     Memory availability in %
        /// </summary>
        public int MemoryAvailable
        {
            get { return _memoryAvailable; }
            // An incoming int.MaxValue is stored as 0, so the memory demand and status methods
            // treat it the same as having no data.
            private set { _memoryAvailable = value == int.MaxValue ? 0 : value; }
        }

        private T GetProperyValue<T>(string propertyName)
        {
            return _managementBaseObject.TryGetPropertyValue<T>(propertyName);
        }

        public string GetMemoryDemandText()
        {
            // Returns text only for negative demand, which happens when MemoryAvailable exceeds
            // 100; for example, usage 1000 with 150% available gives 1000 − 1500 = −500 and the
            // text "-500 Mb". Otherwise it returns an empty string.
            int mb = MemoryDemand;
            return (0 > mb) ? MemoryDemand.ToString(CultureInfo.InvariantCulture) + " Mb" : string.Empty;
        }

        public int MemoryDemand
        {
            get
            {
                if (0 == MemoryAvailable)
                {
                    return 0;
                }

                // Uses long so the multiplication cannot overflow int, and integer division
                // truncates. For example, usage 2048 with 25% available gives 2048 − 512 = 1536.
                return (int)((long)MemoryUsage - ((long)MemoryUsage * MemoryAvailable / 100));
            }
        }

        /// <summary>
        /// Status ranges: 0 gives an empty string, negative values give "Warning", 1 to 10 give
        /// "Low", and anything above 10 gives "OK".
        /// </summary>
        public string GetMemoryStatus()
        {
            if (MemoryAvailable == 0)
                return string.Empty;

            if (MemoryAvailable < 0)
                return "Warning";

            if (MemoryAvailable <= 10)
                return "Low";

            return "OK";
        }

        public string GetCreationTime()
        {
            // CreationTime holds a DMTF datetime string, which ManagementDateTimeConverter parses
            // before it is formatted in the current culture.
            return CreationTime != null ? ManagementDateTimeConverter.ToDateTime(CreationTime).ToString(CultureInfo.CurrentCulture) : string.Empty;
        }
    }
}
