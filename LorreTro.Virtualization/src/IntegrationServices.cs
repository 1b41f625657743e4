/*
 * Reads a virtual machine's integration-service switches from a WMI settings object into six
 * nullable flags that can be serialized, compared by value and copied. The reading constructor
 * queries one component class per flag through IsComponentEnabled, which turns errors matched by
 * InstanceNotFound.Is into false. Any other error either propagates or, with ignoreExceptions,
 * leaves only that flag null. The guest-services flag is queried only for objects passing
 * IsVirtualizationV2R2NamespaceObject and is null otherwise.
 */
using System;
using System.Management;
using System.Runtime.Serialization;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    [DataContract]
    public class IntegrationServices : ICloneable
    {
        [DataMember]
        public bool? IsOperationSystemShutdown { get; set; }

        [DataMember]
        public bool? IsTimeSynchronization { get; set; }

        [DataMember]
        public bool? IsDataExchange { get; set; }

        [DataMember]
        public bool? IsHeartbeat { get; set; }

        [DataMember]
        public bool? IsBackup { get; set; }

        [DataMember]
        public bool? IsGuestServices { get; set; }

        #region Equals & HashCode

        /// <summary>
        /// Nullable comparison is lifted, so null equals only null: an unread flag (null) and a
        /// disabled one (false) make two objects unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var another = obj as IntegrationServices;
            if (another == null)
            {
                return false;
            }

            if (IsOperationSystemShutdown == another.IsOperationSystemShutdown
                && IsTimeSynchronization == another.IsTimeSynchronization
                && IsDataExchange == another.IsDataExchange
                && IsHeartbeat == another.IsHeartbeat
                && IsBackup == another.IsBackup
                && IsGuestServices == another.IsGuestServices)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each flag contributes 0 when null and its bool hash otherwise, so null and false hash
        /// alike, and objects that Equals treats as equal always hash equal.
        /// </summary>
        public override int GetHashCode()
        {
            return (IsOperationSystemShutdown == null ? 0 : IsOperationSystemShutdown.GetHashCode()) ^
                 (IsTimeSynchronization == null ? 0 : IsTimeSynchronization.GetHashCode()) ^
                 (IsDataExchange == null ? 0 : IsDataExchange.GetHashCode()) ^
                 (IsHeartbeat == null ? 0 : IsHeartbeat.GetHashCode()) ^
                 (IsBackup == null ? 0 : IsBackup.GetHashCode()) ^
                 (IsGuestServices == null ? 0 : IsGuestServices.GetHashCode());
        }

        #endregion

        /// <summary>
        /// Every property is a nullable bool value, so the shallow copy shares no state with the
        /// source.
        /// </summary>
        public object Clone()
        {
            return base.MemberwiseClone();
        }

        public IntegrationServices()
        {
        }

        /// <summary>
        /// Each index is queried inside its own try, so one failing component does not stop the
        /// rest from being read.
        /// </summary>
        public IntegrationServices(ManagementObject settings, bool ignoreExceptions = false)
            : this()
        {
            bool?[] isValuesArr = new bool?[6];
            for (int i = 0; i < isValuesArr.Length; i++)
            {
                try
                {
                    switch (i)
                    {
                        case 0:
                            isValuesArr[0] = IsComponentEnabled(settings, "Msvm_VssComponentSettingData");
                            break;
                        case 1:
                            isValuesArr[1] = IsComponentEnabled(settings, "Msvm_TimeSyncComponentSettingData");
                            break;
                        case 2:
                            isValuesArr[2] = IsComponentEnabled(settings, "Msvm_HeartbeatComponentSettingData");
                            break;
                        case 3:
                            isValuesArr[3] = IsComponentEnabled(settings, "Msvm_KvpExchangeComponentSettingData");
                            break;
                        case 4:
                            isValuesArr[4] = IsComponentEnabled(settings, "Msvm_ShutdownComponentSettingData");
                            break;
                        case 5:
                            // Objects failing the IsVirtualizationV2R2NamespaceObject check yield
                            // null without any query.
                            isValuesArr[5] = settings.IsVirtualizationV2R2NamespaceObject() ?
                                IsComponentEnabled(settings, "Msvm_GuestServiceInterfaceComponentSettingData") :
                                default(bool?);
                            break;
                    }
                }
                catch
                {
                    // A bare throw keeps the original stack; with ignoreExceptions the failed slot
                    // stays null, which lets callers tell it apart from a component reported as
                    // disabled.
                    if (ignoreExceptions)
                    {
                        isValuesArr[i] = default(bool?);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Slots map by query order, not property order: slot 0 holds the VSS component result
            // and becomes IsBackup, and slot 3 holds the KVP exchange result and becomes
            // IsDataExchange.
            IsBackup = isValuesArr[0];
            IsTimeSynchronization = isValuesArr[1];
            IsHeartbeat = isValuesArr[2];
            IsDataExchange = isValuesArr[3];
            IsOperationSystemShutdown = isValuesArr[4];
            IsGuestServices = isValuesArr[5];
        }

        /// <summary>
        /// Exceptions matched by InstanceNotFound.Is are logged as warnings and returned as false,
        /// so they never reach the constructor's catch; others pass through unchanged.
        /// </summary>
        private static bool IsComponentEnabled(ManagementObject settings, string className)
        {
            try
            {
                return VirtCommonHelper.IsComponentEnabled(settings, className);
            }
            catch (Exception e) when (InstanceNotFound.Is(e))
            {
                Log.WarnFormat("IsComponentEnabled: {0}", e.Message);
                return false;
            }
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
