/*
 * Data contracts describing a virtualization host with its VMs, a VM's identity, and a VM's job
 * and run status for display.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Drawing;
using System.Drawing.Imaging;


namespace LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData
{
    [DataContract]
    public class HostData : IComparable<HostData>
    {
        /// <summary>
        /// The default instance has an empty GUID, an empty name and an empty VM list.
        /// </summary>
        public HostData() : this(Guid.Empty, string.Empty)
        {
        }

        public HostData(Guid id, string name)
        {
            Name = name;
            Id = id;
            VMsList = new List<VirtualMachineData>();

        }

        #region Properties

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public List<VirtualMachineData> VMsList { get; set; }

        [DataMember]
        public HostConnectionSettings ConnectionSettings { get; set; }

        #endregion

        public int CompareTo(HostData obj)
        {
            // A null argument returns 1, so null sorts before any host.
            if (obj == null)
            {
                return 1;
            }

            // Case-insensitive name order under the current culture, so "alpha" and "Alpha"
            // compare equal.
            return String.Compare(Name, obj.Name, true);
        }
    }

    [DataContract]
    public class VirtualMachineData
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class VirtualMachineStatus
    {
        public const string RebootNowConst = "Reboot Now";

        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string JobStatus { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public string ApStatusString { get; set; }
        [DataMember]
        public string RecordBody { get; set; }
        [DataMember]
        public string RebootNow { get; set; }
        [DataMember]
        public bool Running { get; set; }

        /// <summary>
        /// Not a DataMember, so the image is left out of serialization.
        /// </summary>
        public Image Image { get; set; }
    }
}
