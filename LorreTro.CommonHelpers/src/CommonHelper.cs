/*
 * Static helpers for reading Hyper-V state over WMI, plus one helper that packs an IP address into
 * bytes. Lookups build on each other: GetVM finds a VM by GUID, GetVirtualSystemSetting follows
 * its settings association, and GetSummaryInformation combines that setting with the service
 * object from GetServiceObject to call the GetSummaryInformation WMI method. GetVMHeartbeat and
 * the single-name overload both go through the dictionary overload. Every ManagementObject handed
 * back belongs to the caller, which must dispose it. GetWMIOperation classifies WMI event objects,
 * and JobCompleted blocks until an asynchronous WMI job finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using System.Net;
using System.Net.Sockets;
using System.Management.Automation;
using System.Xml.Serialization;

namespace LorreTro.CommonHelpers
{
    public class CommonHelper
    {
        // Summary:
        //      Serializes an <see cref="IPAddress"/> into an array of <see cref="Byte"/>.
        //
        // Parameters:
        //   ip:
        //     ip address to serialize
        //
        // Returns:
        //     Returns the address family byte followed by the address bytes.
        //
        // Exceptions:
        //   System.ArgumentException:
        //     <para>
        //     ip argument contains an invalid value.
        //     </para>
        //   System.ArgumentNullException:
        //     ip is a null reference (Nothing in Visual Basic)
        public static byte[] IpToByteArray(IPAddress ip)
        {
            byte[] rawAddress;

            if (ip != null)
            {
                // Only IPv4 and IPv6 are accepted, so every result has a first byte that
                // identifies one of those two families.
                if ((ip.AddressFamily != AddressFamily.InterNetwork) && (ip.AddressFamily != AddressFamily.InterNetworkV6))
                {
                    throw new ArgumentException(
                        String.Format("Unexpected address family {0}.", ip.AddressFamily.ToString()), "ip"
                        );
                }

                byte[] ipBytes = ip.GetAddressBytes();
                rawAddress = new byte[ipBytes.Length + 1];

                // The cast keeps only the low byte of the enum value. Both accepted families (2
                // and 23) fit in a byte, so nothing is lost.
                rawAddress[0] = (byte)ip.AddressFamily;
                Array.Copy(ipBytes, 0, rawAddress, 1, ipBytes.Length);
            }
            else
            {
                throw new ArgumentNullException("ip");
            }

            return rawAddress;
        }

        /// <summary>
        /// Checks the scope through WMIHelper.CheckConnect, then scans the query results for the
        /// first instance whose Name parses to vmId. Any failure, or no match, ends in
        /// InvalidOperationException.
        /// </summary>
        public static ManagementObject GetVM(ManagementScope scope, Guid vmId)
        {
            ManagementObject ret = null;

            try
            {
                WMIHelper.CheckConnect(scope);

                // Instances whose OnTimeInMilliseconds is NULL are filtered out by WMI itself, so
                // they can never match vmId.
                ObjectQuery query = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem WHERE OnTimeInMilliseconds != NULL");

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    using (ManagementObjectCollection objs = searcher.Get())
                    {
                        foreach (ManagementObject vm in objs)
                        {
                            // Name is parsed as a GUID and compared by value, so case or brace
                            // differences in the string do not matter. The first match wins.
                            if (vmId.Equals(new Guid(vm["Name"] as string)))
                            {
                                ret = vm;
                                break;
                            }
                        }
                    }
                }
            }
            catch (ManagementException wmiException)
            {
                // WMI errors are logged and swallowed here. The caller still gets an exception,
                // but it is the not-found InvalidOperationException below, which carries the scope
                // path and connection state.
                Logger.Write(
                    String.Format(CultureInfo.InvariantCulture,
                        "GetVM failed. Error Message: {0}",
                        wmiException.Message),
                    "Diagnostic",
                    System.Diagnostics.TraceEventType.Warning);
            }

            if (ret == null)
            {
                throw new InvalidOperationException(
                    String.Format(CultureInfo.InvariantCulture,
                    "VM with Id: {0} on management scope path: {1} not found, scope connected: {2}", 
                    vmId, scope.Path.Path, scope.IsConnected
                    ));
            }

            return ret;
        }

        /// <summary>
        /// Opens the class named by serviceName and returns its first instance, without caring how
        /// many instances exist. If there are none, it throws InvalidOperationException.
        /// </summary>
        public static ManagementObject GetServiceObject(ManagementScope scope, string serviceName)
        {
            using (ManagementClass cVirtSysMgmtServiceClass = 
                new ManagementClass(scope, new ManagementPath(serviceName), null))
            {
                using (ManagementObjectCollection cVirtSysMgmtServiceClassInstances = cVirtSysMgmtServiceClass.GetInstances())
                {
                    foreach (ManagementObject cVirtSysMgmtService in cVirtSysMgmtServiceClassInstances)
                        return cVirtSysMgmtService;

                    throw new InvalidOperationException("Can't get service object");
                }
            }
        }

        //Figures out what kind of WMI change happened
        public enum WMIOperation
        {
            /// <summary>
            /// Unknown comes first, so it is the enum's default value 0.
            /// </summary>
            Unknown,
            Creation,
            Modification,
            Deletion,
            // Names the manager service uses.
            Create = Creation,
            Modify = Modification,
            Remove = Deletion
        }
        public static WMIOperation GetWMIOperation(ManagementBaseObject eventObj)
        {
            WMIOperation eventVerb = WMIOperation.Unknown;

            // An intrinsic event's class name tells which kind of change occurred. Any other class
            // is logged and yields Unknown.
            switch (eventObj.ClassPath.RelativePath)
            {
                case "__InstanceCreationEvent":
                    eventVerb = WMIOperation.Creation;
                    break;
                case "__InstanceDeletionEvent":
                    eventVerb = WMIOperation.Deletion;
                    break;
                case "__InstanceModificationEvent":
                    eventVerb = WMIOperation.Modification;
                    break;
                default:
                    Logger.Write(
                        String.Format(CultureInfo.InvariantCulture,
                        "Unknown WMI operation {0}",
                        eventObj.ClassPath.RelativePath),
                        "Diagnostic",
                        System.Diagnostics.TraceEventType.Warning);
                    break;
            }

            return eventVerb;
        }

        public static string GetVMHeartbeat(ManagementScope scope, Guid vmId)
        {
            return GetSummaryInformation(scope, vmId, "Heartbeat");
        }

        /// <summary>
        /// Returns null when the name is absent from the result. That happens for a name outside
        /// the four known ones and for any failure the dictionary overload logs instead of
        /// throwing.
        /// </summary>
        public static string GetSummaryInformation(ManagementScope scope, Guid vmId, string info)
        {
            Dictionary<string, string> vmSummaryInformation = GetSummaryInformation(scope, vmId, new string[] { info });

            if (vmSummaryInformation.ContainsKey(info))
            {
                return vmSummaryInformation[info];
            }

            return null;
        }

        /// <summary>
        /// Returns a name-to-string map of the requested values. The service lookup sits outside
        /// the try, so its InvalidOperationException reaches the caller. Failures from GetVM and
        /// GetVirtualSystemSetting inside the try are logged and yield an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetSummaryInformation(ManagementScope scope, Guid vmId, string[] requestedInformation)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();

            using (ManagementObject VSManagementService = GetServiceObject(scope, "Msvm_VirtualSystemManagementService"))
            {
                try
                {
                    // This check runs after the service lookup, so a null or empty request still
                    // needs a reachable service before it returns an empty map.
                    if (requestedInformation == null || requestedInformation.Length == 0)
                    {
                        return ret;
                    }

                    using (ManagementObject vmSetting = GetVirtualSystemSetting(scope, vmId))
                    {
                        using (ManagementBaseObject inParams = VSManagementService.GetMethodParameters("GetSummaryInformation"))
                        {
                            // Add the input parameters.
                            string[] settings = { vmSetting.Path.Path };
                            inParams["SettingData"] = settings;

                            // Maps each known name to its request code. Unknown names add no code.
                            // A name given twice makes Dictionary.Add throw ArgumentException,
                            // which the InvalidOperationException handler does not catch.
                            var requestedInformationCodes = new Dictionary<string, uint>();

                            foreach (string ri in requestedInformation)
                            {
                                switch (ri)
                                {
                                    case "NumberofProcessors":
                                        requestedInformationCodes.Add(ri, 4u);
                                        break;
                                    case "ProcessorLoad":
                                        requestedInformationCodes.Add(ri, 101u);
                                        break;
                                    case "MemoryUsage":
                                        requestedInformationCodes.Add(ri, 103u);
                                        break;
                                    case "Heartbeat":
                                        requestedInformationCodes.Add(ri, 104u);
                                        break;
                                }
                            }

                            inParams["RequestedInformation"] = requestedInformationCodes.Values.ToArray<uint>();


                            // Execute the method and obtain the return values.
                            using (ManagementBaseObject outParams = VSManagementService.InvokeMethod("GetSummaryInformation", inParams, null))
                            {
                                // Validate that the VM information was successfully retrieved
                                if ((UInt32)outParams["ReturnValue"] == 0u)
                                {
                                    // Each returned summary object is read by the caller's
                                    // property names. A null property value stays null, and
                                    // anything else is stored as its ToString text.
                                    foreach (ManagementBaseObject sumInfo in (ManagementBaseObject[])outParams["SummaryInformation"])
                                    {
                                        foreach (string ri in requestedInformation)
                                        {
                                            object val = sumInfo[ri];
                                            ret.Add(ri, val == null ? (string)null : val.ToString());
                                        }

                                        sumInfo.Dispose();
                                    }
                                }
                                else
                                {
                                    // A non-zero ReturnValue adds nothing, so the caller receives
                                    // an empty dictionary.
                                    Logger.Write("Failed to retrieve virtual system summary information",
                                        "Diagnostic",
                                        System.Diagnostics.TraceEventType.Error);
                                }
                            }
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Write(
                        String.Format(CultureInfo.InvariantCulture,
                        "GetSummaryInformation failed: {0}",
                        ex.Message),
                        "Diagnostic",
                        System.Diagnostics.TraceEventType.Warning);
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses GetVM and disposes the VM object before returning. Through the
        /// Msvm_SettingsDefineState association it takes the first Msvm_VirtualSystemSettingData in
        /// the SettingData role. It throws InvalidOperationException if there is none.
        /// </summary>
        public static ManagementObject GetVirtualSystemSetting(ManagementScope scope, Guid vmId)
        {
            using (ManagementObject vm = GetVM(scope, vmId))
            {
                using (ManagementObjectCollection vmColl = vm.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, "SettingData", "ManagedElement", false, null))
                {
                    foreach (ManagementObject vmSetting in vmColl)
                        return vmSetting;

                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                        "Can not get Msvm_VirtualSystemSettingData instance for VM with Id: {0} on management scope path: {1}",
                        vmId, scope.Path));
                }
            }
        }

        //Refer: 
        //http://msdn.microsoft.com/en-us/library/cc136826(v=VS.85).aspx
        // 3 = Starting
        // 4 = Running
        // 7 = Completed
        public static bool JobCompleted(ManagementBaseObject outParams, ManagementScope scope)
        {
            bool success = true;

            //Get the job object
            string jobpath = (string)outParams["Job"];
            // outParams["Job"] must hold the job's WMI path. Get() loads the job's properties
            // before JobState is read.
            var job = new ManagementObject(scope, new ManagementPath(jobpath), null);
            job.Get();
            // Polls every 500 ms for as long as the job reports Starting or Running. There is no
            // timeout, so the call blocks until the job leaves those states.
            while ((ushort)job["JobState"] == 3 || (ushort)job["JobState"] == 4)
            {
                System.Console.WriteLine("In progress... {0}% completed.", job["PercentComplete"]);
                System.Threading.Thread.Sleep(500);
                job.Get();
            }
            ushort state = (ushort)job["JobState"];
            // Every final state other than Completed counts as failure. For example, a job ending
            // in state 10 prints its ErrorCode and ErrorDescription and returns false.
            if (state != 7)
            {
                UInt16 error = (UInt16)job["ErrorCode"];
                System.Console.WriteLine("Error Code:{0}", error);
                System.Console.WriteLine("ErrorDescription: {0}", (string)job["ErrorDescription"]);
                success = false;
            }

            return success;
        }

        // Summary:
        //      Returns a ManagementObject list of the specific resource type.
        //
        // Parameters:
        //   vmSettings:
        //     The virtual machine settings object.
        //   resourceType:
        //     The resource type being requested.
        //   resourceSubType:
        //     The resource subtype being requested.
        //     Note: This parameter should pass a empty string when there isn't a subtype.
        //
        // Returns:
        //     Returns the resource settings that match the type and subtype.
        public static List<ManagementObject> GetSettingsDataResourceCollection(ManagementObject vmSettings, ushort resourceType, string resourceSubType)
        {
            // The returned objects belong to the caller. Because Convert.ToString turns a null
            // property into an empty string, passing null as resourceSubType matches no setting.
            var ret = new List<ManagementObject>();

            // This is a collection of Msvm_ResourceAllocationSettingData objects
            // associated to this virtual machine settings object.
            ManagementObjectCollection resourceCollection = vmSettings.GetRelated("Msvm_ResourceAllocationsettingData");

            // Search for the appropriate settings objects by type and subtype. 
            foreach (ManagementObject resourceSetting in resourceCollection)
            {
                // The subtype is compared exactly; a null ResourceSubType is read as an
                // empty string, so it matches an empty string.
                if (Convert.ToUInt16(resourceSetting["ResourceType"]) == resourceType && // (e.g. Network, Storage)
                    Convert.ToString(resourceSetting["ResourceSubType"]) == resourceSubType)    // (e.g. Virtual, Synthetic
                {
                    // Every match is added in association order, so several devices of the same
                    // type and subtype all appear in the list.
                    ret.Add(resourceSetting);
                }
            }
            return ret;
        }
    }
}
