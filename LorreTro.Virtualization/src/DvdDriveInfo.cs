/*
 * Serializable record of where a DVD drive attaches. It is given either as a controller type with
 * controller and drive addresses, each defaulting to -1, or as a connection string.
 */
using System.Runtime.Serialization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    [DataContract]
    public class DvdDriveInfo
    {

        public DvdDriveInfo(ControllerType controllerType, int controllerAddress = -1, int driveAdddress = -1)
        {
            ControllerType = controllerType;
            ControllerAddress = controllerAddress;
            DriveAddress = driveAdddress;
        }

        /// <summary>
        /// Chaining sets ControllerType to Unknown and both addresses to -1 before Connection is
        /// assigned.
        /// </summary>
        public DvdDriveInfo(string connection) : this(ControllerType.Unknown)
        {
            Connection = connection;
        }

        [DataMember]
        public ControllerType ControllerType { get; private set; }

        [DataMember]
        public int ControllerAddress { get; private set; }

        [DataMember]
        public int DriveAddress { get; private set; }

        [DataMember]
        public string Connection { get; private set; }

        /// <summary>
        /// Connection is the only property a caller can change after construction, because every
        /// other setter is private.
        /// </summary>
        public void SetConnection(string connection)
        {
            Connection = connection;
        }
    }
}
