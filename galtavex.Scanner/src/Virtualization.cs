/*
 * Queries Hyper-V through WMI in the root\virtualization\v2 namespace of the local machine, and
 * checks two Windows services by name, to report whether the role is present, which virtual
 * switches have the extension enabled, and whether each service is running.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.ServiceProcess;

namespace LorreTro.Scanner
{
    class Virtualization
    {
        const string VIRTUALIZATION_V2 = @"\\.\root\virtualization\v2";
        const string LORRETRO_SOFTWARE_VENDOR = "galtavex Software Inc.";

        public static bool IsVFirewallEnabled(string switchGuid)
        {
            var moc = GetWmiQuery("select * from Msvm_EthernetSwitchExtension");

            // The first extension whose SystemName equals the switch id and whose ElementName is
            // the vendor string decides the result; with no match the answer is false.
            foreach (ManagementObject mo in moc.Get()) {
                var swId = mo.Get<string>("SystemName");
                var name = mo.Get<string>("ElementName");
                var state = Convert.ToInt32(mo["EnabledState"]);

                if (swId == switchGuid && name == LORRETRO_SOFTWARE_VENDOR)
                {
                    // EnabledState 2 is the CIM value for Enabled; any other state, such as
                    // disabled or starting, counts as not enabled.
                    return state == 2;
                }
            }

            return false;
        }

        public static List<VirtualSwitchState> GetVirtualSwitchStates()
        {
            var result = new List<VirtualSwitchState>();

            var moc = GetWmiQuery("select * from Msvm_VirtualEthernetSwitch");

            foreach (ManagementObject mo in moc.Get()) {
                // The switch's Name is the id that extension rows carry in SystemName, and each
                // switch runs one more extension query.
                var swId = mo.Get<string>("Name");
                result.Add(new VirtualSwitchState
                {
                    VirtualSwitchName = mo.Get<string>("ElementName"),
                    VirtualSwitchGuid = swId,
                    ExtensionEnabled = IsVFirewallEnabled(swId)
                });
            }

            return result;
        }

        public static bool IsHyperVRoleEnabled()
        {
            var moc = GetWmiQuery("select * from Msvm_ComputerSystem").Get();

            // Any Msvm_ComputerSystem instance, which includes the host itself, is taken to mean
            // the role is there.
            return moc.Count > 0;
        }

        public static ServiceState GetVFirewallState()
        {
            try
            {
                var ctrl = new ServiceController("59vFWManager");

                // A missing service makes reading Status throw InvalidOperationException, giving
                // NotInstalled; Stopped, paused or pending states all map to NotRunning.
                return ctrl.Status == ServiceControllerStatus.Running ?
                    ServiceState.Running :
                        ServiceState.NotRunning;
            } catch (InvalidOperationException)
            {
                return ServiceState.NotInstalled;
            }
        }

        public static ServiceState GetVMonitorState()
        {
            try
            {
                var ctrl = new ServiceController("59vMonitor");

                return ctrl.Status == ServiceControllerStatus.Running ?
                    ServiceState.Running :
                        ServiceState.NotRunning;
            }
            catch (InvalidOperationException)
            {
                return ServiceState.NotInstalled;
            }
        }

        static ManagementObjectSearcher GetWmiQuery(string query, string scope = VIRTUALIZATION_V2)
        {
            return new ManagementObjectSearcher(scope, query);
        }
    }
}
