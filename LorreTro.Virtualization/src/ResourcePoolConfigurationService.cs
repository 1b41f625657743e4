/*
 * Calls the pool management methods of the host's Msvm_ResourcePoolConfigurationService and looks
 * up resource pools and their default settings with WQL filters. Each instance method fills the
 * parameter object for one WMI method, awaits the base class's InvokeMethodAsync, and reduces the
 * outcome to whether the return code equals Success. The static helpers build WHERE clauses from a
 * resource type, a subtype and a pool id, where a null or empty id selects the primordial pool.
 * The default-settings lookup goes from the pool to its allocation capabilities, then to the
 * SettingsDefineCapabilities association whose ValueRole is 0, and finally to the settings object
 * that association references. That object is returned loaded and is owned by the caller.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Each instance is bound to the service object found in the scope passed to the constructor.
    /// </summary>
    public class ResourcePoolConfigurationService : ManagementServiceBase
    {
        #region Constructors

        public ResourcePoolConfigurationService(ManagementScope scope)
            : base(scope.GetServiceObject("Msvm_ResourcePoolConfigurationService"))
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The await sits inside the using block, so inParams is disposed only after the WMI call
        /// completes.
        /// </summary>
        public async Task<bool> CreatePoolAsync(string poolSettings, string[] parentPools, string[] allocationSettings)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.CreatePool))
            {
                inParams[WmiParameterNames.PoolSettings] = poolSettings;
                inParams[WmiParameterNames.ParentPools] = parentPools;
                inParams[WmiParameterNames.AllocationSettings] = allocationSettings;

                var result = await InvokeMethodAsync(WmiMethodNames.CreatePool, inParams).ConfigureAwait(false);

                // Any code other than Success becomes false, and the code itself is not passed
                // back to the caller.
                return result.WmiReturnCode == WmiReturnCode.Success;
            }
        }

        /// <summary>
        /// The pool is passed as a single string, with no array wrapping.
        /// </summary>
        public async Task<bool> DeletePoolAsync(string pool)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.DeletePool))
            {
                inParams[WmiParameterNames.Pool] = pool;

                var result = await InvokeMethodAsync(WmiMethodNames.DeletePool, inParams).ConfigureAwait(false);

                return result.WmiReturnCode == WmiReturnCode.Success;
            }
        }

        /// <summary>
        /// Only the child pool and its new settings are sent. Parent pools and allocations are left
        /// out.
        /// </summary>
        public async Task<bool> ModifyPoolSettingsAsync(string childPool, string poolSettings)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.ModifyPoolSettings))
            {
                inParams[WmiParameterNames.ChildPool] = childPool;
                inParams[WmiParameterNames.PoolSettings] = poolSettings;

                var result = await InvokeMethodAsync(WmiMethodNames.ModifyPoolSettings, inParams).ConfigureAwait(false);

                return result.WmiReturnCode == WmiReturnCode.Success;
            }
        }

        /// <summary>
        /// This replaces the child pool's parents and allocations, and leaves its settings
        /// untouched.
        /// </summary>
        public async Task<bool> ModifyPoolResourcesAsync(string childPool, string[] parentPools, string[] allocationSettings)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.ModifyPoolResources))
            {
                inParams[WmiParameterNames.ChildPool] = childPool;
                inParams[WmiParameterNames.ParentPools] = parentPools;
                inParams[WmiParameterNames.AllocationSettings] = allocationSettings;

                var result = await InvokeMethodAsync(WmiMethodNames.ModifyPoolResources, inParams).ConfigureAwait(false);

                return result.WmiReturnCode == WmiReturnCode.Success;
            }
        }

        /// <summary>
        /// Builds an unsaved Msvm_ResourcePoolSettingData; the caller owns the returned object
        /// and disposes it.
        /// </summary>
        public static ManagementObject CreateInstance(ManagementScope scope, string poolId, string elementName,
            ResourceType resourceType, string baseResourceSubType, string otherResourceType = null, string notes = null)
        {
            var settings = WmiHelper.CreateClassInstance(scope, "Msvm_ResourcePoolSettingData");
            {
                settings[WmiMemberNames.PoolId] = poolId;
                settings[WmiMemberNames.ElementName] = elementName;
                // The enum is written as its numeric ushort value.
                settings[WmiMemberNames.ResourceType] = (ushort) resourceType;
                // The subtype is the v2 form of baseResourceSubType.
                settings[WmiMemberNames.ResourceSubType] = VirtCommonHelper.GetResourceSubType(baseResourceSubType, true);
                // OtherResourceType is always written, as an empty string when null. Notes, by
                // contrast, is set only when a value is given.
                settings[WmiMemberNames.OtherResourceType] = otherResourceType ?? string.Empty;
                if(notes != null)
                    settings[WmiMemberNames.Notes] = notes;
                return settings;
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// These property names serve both when writing settings and inside the WQL filters below.
        /// </summary>
        private static class WmiMemberNames
        {
            public const string PoolId = "PoolId";
            public const string ElementName = "ElementName";
            public const string ResourceType = "ResourceType";
            public const string ResourceSubType = "ResourceSubType";
            public const string OtherResourceType = "OtherResourceType";
            public const string Notes = "Notes";
            public const string ValueRole = "ValueRole";
            public const string Primordial = "Primordial";
        }

        private static class WmiMethodNames
        {
            public const string CreatePool = "CreatePool";
            public const string DeletePool = "DeletePool";
            public const string ModifyPoolSettings = "ModifyPoolSettings";
            public const string ModifyPoolResources = "ModifyPoolResources";
        }

        private static class WmiParameterNames
        {
            public const string PoolSettings = "PoolSettings";
            public const string ParentPools = "ParentPools";
            public const string AllocationSettings = "AllocationSettings";
            public const string Pool = "Pool";
            public const string ChildPool = "ChildPool";
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added before a quote
        /// is not doubled again. For example, a'b\c becomes a\'b\\c. Null passes through, and
        /// string.Format then writes nothing between the quotes.
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// This produces "ResourceType = N AND ResourceSubType = 'sub'", where N is the enum's
        /// numeric value. When the type is Other, the subtype is compared with OtherResourceType
        /// instead. The combined text is then used as the format string of the outer string.Format.
        /// </summary>
        private static string CreateResourceTypeFilter(ResourceType resourceType, string resourceSubtype)
        {
            var result =
                string.Format(CultureInfo.InvariantCulture, string.Format("{0} = {1} AND ", WmiMemberNames.ResourceType, (ushort)resourceType) +
                    ((resourceType == ResourceType.Other)
                    ? string.Format("{0} = '{1}'", WmiMemberNames.OtherResourceType, EscapeWql(resourceSubtype))
                    : string.Format("{0} = '{1}'", WmiMemberNames.ResourceSubType, EscapeWql(resourceSubtype))));

            return result;
        }

        /// <summary>
        /// A null or empty id gives "Primordial = TRUE". Any other id gives "PoolId = 'id'", with
        /// the id escaped.
        /// </summary>
        private static string CreatePoolIdFilter(string poolId)
        {
            return string.IsNullOrEmpty(poolId)
                ? string.Format("{0} = TRUE", WmiMemberNames.Primordial)
                : string.Format("{0} = '{1}'", WmiMemberNames.PoolId, EscapeWql(poolId));
        }

        /// <summary>
        /// Returns every pool that matches the type and subtype. The caller owns and disposes the
        /// collection.
        /// </summary>
        public static ManagementObjectCollection GetResourcePools(ManagementScope scope, ResourceType resourceType, string resourceSubtype)
        {
            return WmiHelper.GetWmiObjects(scope, "Msvm_ResourcePool", CreateResourceTypeFilter(resourceType, resourceSubtype));
        }

        /// <summary>
        /// The three overloads differ only in their pool filter: here it is type, subtype and pool
        /// id. Each overload disposes the pool and returns a separate settings object.
        /// </summary>
        internal static ManagementObject GetDefaultObjectFromResourcePool(ManagementScope scope,
            ResourceType resourceType, string resourceSubType, string poolId)
        {
            using (var pool = WmiHelper.GetFirstWmiObject(scope, "Msvm_ResourcePool",
                string.Format("{0} AND {1}", CreateResourceTypeFilter(resourceType, resourceSubType), CreatePoolIdFilter(poolId))))
            {
                return GetDefaultObjectFromResourcePool(pool);
            }
        }

        /// <summary>
        /// This filter has no resource type clause, so the first pool with a matching subtype and
        /// pool id is used.
        /// </summary>
        internal static ManagementObject GetDefaultObjectFromResourcePool(ManagementScope scope, string resourceSubType, string poolId = null)
        {
            using (var pool = WmiHelper.GetFirstWmiObject(scope, "Msvm_ResourcePool",
                string.Format("{0} = '{1}' AND {2}", WmiMemberNames.ResourceSubType, EscapeWql(resourceSubType), CreatePoolIdFilter(poolId))))
            {
                return GetDefaultObjectFromResourcePool(pool);
            }
        }

        internal static ManagementObject GetDefaultObjectFromResourcePool(ManagementScope scope, ResourceType resourceType, string poolId = null)
        {
            using (var pool = GetResourcePool(scope, resourceType, poolId))
            {
                return GetDefaultObjectFromResourcePool(pool);
            }
        }

        /// <summary>
        /// Filters by resource type and pool id only, and takes the first match. With no id, that
        /// is the primordial pool of the type.
        /// </summary>
        internal static ManagementObject GetResourcePool(ManagementScope scope, ResourceType resourceType, string poolId = null)
        {
            // The returned pool is owned by the caller, which disposes it.
            var pool = WmiHelper.GetFirstWmiObject(scope, "Msvm_ResourcePool",
                string.Format("{0} = {1} AND {2}", WmiMemberNames.ResourceType, (ushort)resourceType, CreatePoolIdFilter(poolId)));
            {
                return pool;
            }
        }

        private static ManagementObject GetDefaultObjectFromResourcePool(ManagementObject resourcePool)
        {
            ManagementObject defaults = null;
            // Uses the first Msvm_AllocationCapabilities object linked to the pool through
            // Msvm_ElementCapabilities.
            using (var allocCaps = resourcePool.RetryGetFirstRelated("Msvm_AllocationCapabilities", "Msvm_ElementCapabilities"))
            {
                foreach (var item in allocCaps.RetryGetRelationships("Msvm_SettingsDefineCapabilities").Cast<ManagementObject>())
                {
                    // Every association object is disposed after it is checked, including the one
                    // that matched, which is why a clone is kept.
                    using (item)
                    {
                        // In the CIM SettingsDefineCapabilities association, ValueRole 0 marks the
                        // default setting. The unboxing cast throws if the property is null or not
                        // a ushort.
                        if ((ushort)item[WmiMemberNames.ValueRole] == 0)
                        {
                            defaults = (ManagementObject) item.Clone();
                            break;
                        }
                    }
                }
            }

            // use using statement to ensure defaults is always disposed
            using (defaults)
            {
                // C# allows using on null and skips Dispose in that case, so this throw still
                // leaves nothing undisposed.
                if (defaults == null)
                    throw new ManagementException(string.Format("Unable to find the default settings for '{0}'!", resourcePool.Path.Path));

                // PartComponent holds the path of the settings object. It is bound in the pool's
                // scope and loaded with RetryGet, so the caller receives populated properties. The
                // clone is disposed when the block exits.
                var resourceSetting = WmiHelper.CreateManagementObject(resourcePool.Scope, (string) defaults["PartComponent"]);
                resourceSetting.RetryGet();
                return resourceSetting;
            }
        }

        #endregion
    }
}
