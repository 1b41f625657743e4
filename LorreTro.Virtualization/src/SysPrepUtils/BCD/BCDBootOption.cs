/*
 * Holds the settings of one boot entry: its GUID, its OsEntry, the boot device path, the Windows
 * directory, the boot app type and its element types. It passes kernel and HAL detection on to the
 * OsEntry. A static helper turns registry bytes into WMI-form data by dropping a fixed leading
 * block.
 */
using System;
using System.Runtime.InteropServices;

namespace LorreTro.Virtualization.SysPrepUtils.BCD
{
    public class BCDBootOption
    {
        #region constants

        #endregion constants

        // constructor
        protected const int regAndWmiDataLengthDiff = 16;
        public BCDBootOption(OsEntry osEntry)
        {
            OsEntry = osEntry;
        }

        #region public fields
        public Guid Guid;
        public OsEntry OsEntry;
        public string BootDevicePath = string.Empty;
        public string WindowsDir = string.Empty;
        public BootAppType BootAppType = BootAppType.Other;
        public UInt32[] ElementTypes = new UInt32[0];
        #endregion public fields

        #region public properties
        bool uh = false;
        /// <summary>
        /// Virtual and backed by a plain field that starts false, so derived classes can supply
        /// their own recognition logic.
        /// </summary>
        public virtual bool IsBootDeviceRecognized
        {
            set
            {
                uh = value;
            }
            get
            {
                return uh;
            }

        }
        #endregion public properties

        #region public methods
        public void SetDetectKernelAndHal()
        {
            // A null OsEntry makes this call do nothing.
            if (OsEntry != null)
                OsEntry.SetDetectKernelAndHal();
        }


        #endregion public methods


        #region internal static methods
        internal static byte[] GetWmiDataFromRegistry(byte[] regData)
        {
            // Input of 16 bytes or fewer, or null, gives an empty array. For example, 40 registry
            // bytes give 24 bytes copied from offset 16.
            if (regData == null || regData.Length <= regAndWmiDataLengthDiff)
                return new byte[0];

            byte[] wmiBytes = new byte[regData.Length - regAndWmiDataLengthDiff];
            Array.Copy(regData, regAndWmiDataLengthDiff, wmiBytes, 0, wmiBytes.Length);
            return wmiBytes;
        }

        #endregion internal static methods

    }
}
