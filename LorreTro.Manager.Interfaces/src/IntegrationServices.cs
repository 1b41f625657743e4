/*
 * Holds six nullable on/off flags for a virtual machine's guest integration components, read from
 * a WMI settings object, and gives the class value equality, hashing and shallow copying. The
 * reading constructor queries each component setting class in turn through the private
 * IsComponentEnabled wrapper. That wrapper reports a missing component instance as false and logs
 * a warning. Other failures are rethrown, or, when ignoreExceptions is set, leave only that flag
 * null while the remaining flags still load. The guest-service flag is queried only for objects in
 * the V2R2 namespace and is null otherwise.
 */
using System;
using System.Management;
using System.Management.Instrumentation;
using LorreTro.Virtualization;
using LorreTro.WMI;
using log4net;

namespace LorreTro.Manager.Interfaces
{
    public class IntegrationServices : ICloneable
    {
        /// <summary>
        /// Logger named after the declaring type; IsComponentEnabled writes its missing-component
        /// warnings here.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A null flag means the value was never set or could not be read, which is distinct from
        /// false (component present but disabled).
        /// </summary>
        public bool? IsOperationSystemShutdown { get; set; }
        public bool? IsTimeSynchronization { get; set; }
        public bool? IsDataExchange { get; set; }
        public bool? IsHeartbeat { get; set; }
        public bool? IsBackup { get; set; }
        public bool? IsGuestServices { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as IntegrationServices;
            if (other == null)
            {
                return false;
            }

            // Each !(a != b) on nullables is true when both sides are null or both hold the same
            // value, so null matches only null; evaluation stops at the first differing flag.
            return
                !(IsOperationSystemShutdown != other.IsOperationSystemShutdown) &&
                !(IsTimeSynchronization != other.IsTimeSynchronization) &&
                !(IsDataExchange != other.IsDataExchange) &&
                !(IsHeartbeat != other.IsHeartbeat) &&
                !(IsBackup != other.IsBackup) &&
                !(IsGuestServices != other.IsGuestServices);
        }

        public override int GetHashCode()
        {
            // Null flags contribute 0, and true hashes to 1 while false hashes to 0, so pairs of
            // true flags cancel in the XOR; for example, two true flags with the rest false or
            // null give 0.
            return (IsOperationSystemShutdown.HasValue ? IsOperationSystemShutdown.GetHashCode() : 0) ^
                (IsTimeSynchronization.HasValue ? IsTimeSynchronization.GetHashCode() : 0) ^
                (IsDataExchange.HasValue ? IsDataExchange.GetHashCode() : 0) ^
                (IsHeartbeat.HasValue ? IsHeartbeat.GetHashCode() : 0) ^
                (IsBackup.HasValue ? IsBackup.GetHashCode() : 0) ^
                (IsGuestServices.HasValue ? IsGuestServices.GetHashCode() : 0);
        }

        public object Clone()
        {
            // All six properties are nullable value types, so the shallow copy is fully
            // independent of the original.
            return MemberwiseClone();
        }

        public IntegrationServices()
        {
        }
        public IntegrationServices(ManagementObject settings, bool ignoreExceptions = false)
            : this()
        {
            // Results are gathered here first and assigned to the properties only after every read
            // has finished; slot order is backup, time sync, heartbeat, data exchange, shutdown,
            // guest services.
            var values = new bool?[6];

            // The loop-and-switch gives each component read its own try/catch, so one failing read
            // touches only its own slot.
            for (int i = 0; i < 6; i++)
            {
                try
                {
                    switch (i)
                    {
                        case 0:
                            values[0] = IsComponentEnabled(settings, "Msvm_VssComponentSettingData");
                            break;
                        case 1:
                            values[1] = IsComponentEnabled(settings, "Msvm_TimeSyncComponentSettingData");
                            break;
                        case 2:
                            values[2] = IsComponentEnabled(settings, "Msvm_HeartbeatComponentSettingData");
                            break;
                        case 3:
                            values[3] = IsComponentEnabled(settings, "Msvm_KvpExchangeComponentSettingData");
                            break;
                        case 4:
                            values[4] = IsComponentEnabled(settings, "Msvm_ShutdownComponentSettingData");
                            break;
                        case 5:
                            // Only V2R2 namespace objects are queried for the guest service
                            // interface; for others the slot is null without a WMI call.
                            values[5] = settings.IsVirtualizationV2R2NamespaceObject() ? IsComponentEnabled(settings, "Msvm_GuestServiceInterfaceComponentSettingData") : (bool?)null;
                            break;
                    }
                }
                catch
                {
                    // Without ignoreExceptions the original exception propagates and the
                    // constructor fails.
                    if (!ignoreExceptions)
                    {
                        throw;
                    }

                    // With ignoreExceptions, a failure at i = 2, for example, leaves IsHeartbeat
                    // null while the other five flags are still read.
                    values[i] = null;
                }
            }

            // Maps the slots onto the properties; the property order here differs from the order
            // in which the slots were read.
            IsBackup = values[0];
            IsTimeSynchronization = values[1];
            IsHeartbeat = values[2];
            IsDataExchange = values[3];
            IsOperationSystemShutdown = values[4];
            IsGuestServices = values[5];
        }

        /// <summary>
        /// Catches only InstanceNotFoundException and turns it into false rather than null; any
        /// other exception reaches the constructor's catch block.
        /// </summary>
        private static bool IsComponentEnabled(ManagementObject settings, string className)
        {
            try
            {
                return settings.IsComponentEnabled(className);
            }
            catch (InstanceNotFoundException ex)
            {
                Log.Warn(ex.Message);
                return false;
            }
        }
    }
}
