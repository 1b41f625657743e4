/*
 * Manages virtual switches and Fibre Channel SANs on a virtualization host over WMI. It works with
 * both the older switch schema and the newer Ethernet-switch schema, and most operations branch on
 * IsV2 or on IsVirtualizationV2NamespaceObject. On the newer schema, switch ports are Ethernet
 * port allocation setting data that are serialized to text and added or removed through
 * AddResourceSettings and RemoveResourceSettings. On the older schema, switch ports, internal
 * Ethernet ports and LAN endpoints are created, connected, bound and torn down by separate service
 * calls, and the scope is reconnected after each adapter binding change. Changing a switch's
 * connection type takes the caller's current SwitchConnectionType and adds or clears internal and
 * external ports to match. WMI objects enumerated here are disposed inside using blocks, so
 * results are copied out as path strings, clones or plain values first.
 */
namespace LorreTro.Virtualization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Threading.Tasks;

    using LorreTro.Virtualization.Enums;
    using LorreTro.Virtualization.Exceptions;
    using global::LorreTro.WMI;
    using global::LorreTro.Helpers;

    /// <summary>
    /// Apart from one constant, the class keeps no fields of its own. Every operation goes through
    /// the Scope, IsV2, ManagementServiceInstance and InvokeMethodAsync members it inherits, so one
    /// instance is tied to a single connected scope and service object.
    /// </summary>
    public class VirtualSwitchManagementService : ManagementServiceBase
    {
        /// <summary>
        /// Prepended to a pool id to build a SAN pool's element name. The pool id itself is stored
        /// without the prefix, so lookups by pool id do not include it.
        /// </summary>
        private const string VirtualSanElementNamePrefix = "Virtual SAN - ";

        /// <summary>
        /// Both service class names are passed to the lookup, the older schema's name first and
        /// then the newer one. The object found becomes the service whose methods are invoked by
        /// every call below.
        /// </summary>
        public VirtualSwitchManagementService(ManagementScope scope)
            : base(VirtCommonHelper.GetServiceObject(scope, "Msvm_VirtualSwitchManagementService", "Msvm_VirtualEthernetSwitchManagementService"))
        {
        }

        #region Switch information

        /// <summary>
        /// Get information about switch connections and bandwidth reservation setting.
        /// </summary>
        private SwitchInformation GetSwitchInformation(
            ManagementObject ethernetSwitch,
            ActionOnPortDelegate onInternalEthernetPort = null,
            ActionOnPortDelegate onExternalEthernetPort = null)
        {
            // The result starts as Private with empty lists. Type is recomputed from the collected
            // ports at the end, so the starting value matters only if that step changes.
            SwitchInformation result = new SwitchInformation
            {
                Type = SwitchConnectionType.Private,
                PortList = new List<PortInfo>(),
                SwitchFeatureList = new List<SwitchFeatureType>()
            };

            // The switch's ports are reached through the Msvm_SystemDevice association. Each port
            // is examined through its allocation setting data, not through the port object itself.
            using (var ethernetSwitchPorts = ethernetSwitch.RetryGetRelated(
                                                "Msvm_EthernetSwitchPort",
                                                "Msvm_SystemDevice"))
            {
                foreach (ManagementObject ethernetSwitchPort in 
                        ethernetSwitchPorts.Cast<ManagementObject>())
                {
                    // The port object is disposed when this block exits, including when the
                    // continue below skips the port, so nothing read from it can be used after the
                    // loop iteration.
                    using (ethernetSwitchPort)
                    {
                        // ConnectedName stays null unless a VirtualMachine or External port fills
                        // it in; internal ports and unclassified ports keep null.
                        PortInfo portInfo = new PortInfo()
                        {
                            Type = PortConnectionType.Nothing,
                            FeatureList = new List<PortFeatureType>()
                        };

                        using (var ethernetPortAllocationSettingData = ethernetSwitchPort.RetryGetFirstOrDefaultRelated(
                                                                        "Msvm_EthernetPortAllocationSettingData",
                                                                        "Msvm_ElementSettingData"))
                        {
                            // A port with no allocation setting data is skipped entirely and never
                            // added to PortList, so the list can be shorter than the number of
                            // switch ports.
                            if (ethernetPortAllocationSettingData == null) continue;

                            // The type is decided from the allocation setting data alone, and the
                            // switch below chooses how the connected name and the callbacks are
                            // filled in.
                            portInfo.Type = DeterminePortType(ethernetPortAllocationSettingData);
                            switch (portInfo.Type)
                            {
                                // port connected to the VM
                                case PortConnectionType.VirtualMachine:
                                    // For a VM port, the name shown is the ElementName of the VM's
                                    // system setting data, reached from the port settings through
                                    // the component association.
                                    using (var vm = ethernetPortAllocationSettingData.RetryGetFirstRelated(
                                                        "Msvm_VirtualSystemSettingData",
                                                        "Msvm_VirtualSystemSettingDataComponent"))
                                    {
                                        portInfo.ConnectedName = (string)vm["ElementName"];
                                    }
                                    break;

                                // internal port connected to a host
                                case PortConnectionType.Internal:
                                    // Internal ports get no connected name here; the host object
                                    // is created only when a callback is supplied and is disposed
                                    // as soon as the callback returns, so the callback must copy
                                    // anything it keeps.
                                    if (onInternalEthernetPort != null)
                                    {
                                        using (var connectionHost = CreateManagementObject(VirtCommonHelper.GetConnection(ethernetPortAllocationSettingData)))
                                        {
                                            onInternalEthernetPort(ethernetPortAllocationSettingData, connectionHost);
                                        }
                                    }
                                    break;

                                // external port connected to a nic or a team of nics
                                case PortConnectionType.External:
                                    // The adapter object is always created for external ports
                                    // because its ElementName is needed even without a callback;
                                    // it is disposed after the optional callback runs.
                                    using (var connectionNic = CreateManagementObject(VirtCommonHelper.GetConnection(ethernetPortAllocationSettingData)))
                                    {
                                        portInfo.ConnectedName = (string)connectionNic["ElementName"];

                                        if (onExternalEthernetPort != null)
                                            onExternalEthernetPort(
                                                            ethernetPortAllocationSettingData,
                                                            connectionNic);
                                    }
                                    break;
                            }

                            // Features are read for every port that has allocation data, whatever
                            // its connection type, including ports classified as Nothing.
                            using (var portFeatures = ethernetPortAllocationSettingData.RetryGetRelated(
                                                                "Msvm_EthernetSwitchPortFeatureSettingData",
                                                                "Msvm_EthernetPortSettingDataComponent"))
                            {
                                foreach (ManagementObject portFeature in portFeatures.Cast<ManagementObject>())
                                {
                                    using (portFeature)
                                    {
                                        portInfo.FeatureList.Add(DeterminePortFeatureType(portFeature));
                                    }
                                }
                            }
                        }

                        // Only ports that reached this line, that is ports with allocation setting
                        // data, appear in PortList, in the order the association enumerates them.
                        result.PortList.Add(portInfo);
                    }
                }
            }

            // Switch-level settings and features are read after all ports are processed; the
            // SwitchSettings value is built while the setting object is still alive.
            using (var ethernetSwitchSetting = ethernetSwitch.RetryGetFirstRelated(
                                                        "Msvm_VirtualEthernetSwitchSettingData",
                                                        "Msvm_SettingsDefineState"))
            using (var switchFeatures = ethernetSwitchSetting.RetryGetRelated(
                                                        "Msvm_EthernetSwitchFeatureSettingData",
                                                        "Msvm_VirtualEthernetSwitchSettingDataComponent"))
            {
                result.Settings = new SwitchSettings(ethernetSwitchSetting);

                // Each switch feature is mapped to its enum value and then disposed; unknown
                // feature classes are kept as Unknown entries.
                foreach (ManagementObject switchFeature in switchFeatures.Cast<ManagementObject>())
                {
                    using (switchFeature)
                    {
                        result.SwitchFeatureList.Add(DetermineSwitchFeatureType(switchFeature));
                    }
                }
            }

            // The switch type is derived only from port types: internal plus external gives
            // External, internal alone Internal, external alone ExternalOnly, none Private.
            result.Type = DetermineSwitchConnectionType(result.PortList);

            return result;
        }

        /// <summary>
        /// The connection path is checked first, so a port with a host or adapter connection is
        /// never classified by its Parent, even when Parent is set.
        /// </summary>
        private static PortConnectionType DeterminePortType(ManagementObject portSettings)
        {
            // The connection value is a WMI object path or null; only its class name is examined.
            // For example, a connection whose class is Msvm_WiFiPort gives External, and a
            // connection to any other class falls through to the Parent check.
            string cn = VirtCommonHelper.GetConnection(portSettings);
            if (cn != null)
            {
                var mp = new ManagementPath(cn);
                //connected to WMI Class Msvm_ComputerSystem - Port connected to a host
                if (string.Equals(mp.ClassName, "Msvm_ComputerSystem", StringComparison.OrdinalIgnoreCase))
                    return PortConnectionType.Internal;
                //connected to a nic or a team of nics - Port connected to a physical NIC on the host
                else if (string.Equals(mp.ClassName, "Msvm_ExternalEthernetPort", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(mp.ClassName, "Msvm_WiFiPort", StringComparison.OrdinalIgnoreCase))
                    return PortConnectionType.External;
            }

            // A port with neither a recognised connection nor a synthetic or emulated parent is
            // reported as Nothing.
            string parent = (string)portSettings["Parent"];
            // Parent is read as a string; a null or empty value skips straight to Nothing.
            if (!string.IsNullOrEmpty(parent))
            {
                var mp = new ManagementPath(parent);
                //connected to a Virtual Machine - Synthetic or emulated port
                if (string.Equals(mp.ClassName, "Msvm_SyntheticEthernetPortSettingData", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(mp.ClassName, "Msvm_EmulatedEthernetPortSettingData", StringComparison.OrdinalIgnoreCase))
                    return PortConnectionType.VirtualMachine;
            }

            return PortConnectionType.Nothing;
        }

        /// <summary>
        /// The match on class name is an exact, case-sensitive string switch, unlike the
        /// case-insensitive comparisons used for connection classes in DeterminePortType.
        /// </summary>
        private static PortFeatureType DeterminePortFeatureType(ManagementObject portFeature)
        {
            var result = PortFeatureType.Unknown;

            // Any feature class not listed here maps to Unknown rather than throwing, so new
            // feature classes still appear in FeatureList.
            switch (portFeature.Path.ClassName)
            {
                case "Msvm_EthernetSwitchPortOffloadSettingData":
                    result = PortFeatureType.Offload;
                    break;
                case "Msvm_EthernetSwitchPortVlanSettingData":
                    result = PortFeatureType.Vlan;
                    break;
                case "Msvm_EthernetSwitchPortAclSettingData":
                    result = PortFeatureType.Acl;
                    break;
                case "Msvm_EthernetSwitchPortBandwidthSettingData":
                    result = PortFeatureType.Bandwidth;
                    break;
                case "Msvm_EthernetSwitchPortSecuritySettingData":
                    result = PortFeatureType.Security;
                    break;
                case "Msvm_EthernetSwitchPortProfileSettingData":
                    result = PortFeatureType.Profile;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Only the switch bandwidth setting class is recognised; every other switch feature class
        /// becomes Unknown.
        /// </summary>
        private static SwitchFeatureType DetermineSwitchFeatureType(ManagementObject switchFeature)
        {
            var result = SwitchFeatureType.Unknown;

            switch (switchFeature.Path.ClassName)
            {
                case "Msvm_VirtualEthernetSwitchBandwidthSettingData":
                    result = SwitchFeatureType.Bandwidth;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Only Internal and External port types set a flag; VirtualMachine and Nothing ports are
        /// ignored, and an empty port list leaves the result Private.
        /// </summary>
        private static SwitchConnectionType DetermineSwitchConnectionType(
            IEnumerable<PortInfo> switchPorts)
        {
            var result = SwitchConnectionType.Private;

            var hasInternalPort = false;
            var hasExternalPort = false;
            foreach (var port in switchPorts)
            {
                switch (port.Type)
                {
                    case PortConnectionType.Internal:
                        hasInternalPort = true;
                        break;
                    case PortConnectionType.External:
                        hasExternalPort = true;
                        break;
                }
            }

            // Example: ports {Internal, VirtualMachine} give Internal; {External, VirtualMachine}
            // give ExternalOnly; VM-only ports leave the switch Private.
            if (hasInternalPort && hasExternalPort)
                result = SwitchConnectionType.External;
            else if (hasInternalPort)
                result = SwitchConnectionType.Internal;
            else if (hasExternalPort)
                result = SwitchConnectionType.ExternalOnly;

            return result;
        }

        #endregion

        #region V2 services
        /// <summary>
        /// Builds the newer schema's switch settings as embedded text and hands them, with the
        /// already serialized port settings in switchSettings.Ports, to the system definition call.
        /// The returned task completes with the created switch object.
        /// </summary>
        private Task<ManagementObject> CreateSwitchAsync(string switchName, SwitchSettings switchSettings)
        {
            string settings;
            // The settings instance is a fresh in-memory class instance; only its text form leaves
            // this block, so disposing it afterwards does not affect the request.
            using (var sd = WmiHelper.CreateClassInstance(
                                            Scope,
                                            "Msvm_VirtualEthernetSwitchSettingData"))
            {
                sd["ElementName"] = switchName;
                // Notes is an array property, so the single note is wrapped in a one-element
                // array.
                sd["Notes"] = new []{ switchSettings.Notes };

                // The SR-IOV preference is always written, whether true or false.
                sd["IOVPreferred"] = switchSettings.IOVPrefered;
                // BandwidthReservationMode is written only when SR-IOV is not preferred; with
                // IOVPreferred set the property keeps its class default.
                if (!switchSettings.IOVPrefered)
                    sd["BandwidthReservationMode"] = switchSettings.BandwidthMode;

                // The text is captured before the instance is disposed, which is why settings is
                // declared outside the using block.
                settings = sd.GetWmiText();
            }

            // create switch asynchronous
            return VirtCommonHelper.DefineSystemAsync(
                                        ManagementServiceInstance,
                                        settings,
                                        switchSettings.Ports);
        }

        /// <summary>
        /// Returns the resource pool's default synthetic Ethernet port object; the subtype string
        /// is resolved for the current schema through IsV2. The caller owns and disposes the
        /// object.
        /// </summary>
        public ManagementObject GetDefaultSyntheticAdapter()
        {
            return ResourcePoolConfigurationService.GetDefaultObjectFromResourcePool(
                                                        Scope,
                                                        VirtCommonHelper.GetResourceSubType("Synthetic Ethernet Port", IsV2));
        }

        /// <summary>
        /// Same as the synthetic lookup but for the emulated Ethernet port subtype.
        /// </summary>
        public ManagementObject GetDefaultEmulatedAdapter()
        {
            return ResourcePoolConfigurationService.GetDefaultObjectFromResourcePool(
                                                        Scope,
                                                        VirtCommonHelper.GetResourceSubType("Emulated Ethernet Port", IsV2));
        }

        /// <summary>
        /// This default allocation setting data is the template that the port creation methods
        /// rename and point at a connection before serializing it. Each call returns a new object
        /// that the caller disposes.
        /// </summary>
        public ManagementObject GetDefaultEthernetPortAllocationSettingData()
        {
            return ResourcePoolConfigurationService.GetDefaultObjectFromResourcePool(
                                                        Scope,
                                                        ResourceType.EthernetConnection);
        }

        /// <summary>
        /// No ports are supplied, so the new switch has no connections and is a private switch.
        /// </summary>
        private Task<ManagementObject> V2CreatePrivateSwitchAsync(string switchName, string switchNotes)
        {
            return CreateSwitchAsync(switchName, new SwitchSettings(switchNotes));
        }

        /// <summary>
        /// The single port is the host-facing internal connection built from the switch name, so
        /// the switch is created as Internal in one call.
        /// </summary>
        private Task<ManagementObject> V2CreateInternalSwitchAsync(string switchName, string switchNotes)
        {
            return CreateSwitchAsync(switchName,
                                     new SwitchSettings(switchNotes,
                                                        CreateInternalPortV2(switchName)));
        }

        /// <summary>
        /// The internal port is always requested here (the true argument), so an external switch
        /// made on the newer schema also gets a host connection and classifies as External rather
        /// than ExternalOnly.
        /// </summary>
        private Task<ManagementObject> V2CreateExternalSwitchAsync(ManagementObject externalAdapter,
                                                                   string switchName,
                                                                   string switchNotes,
                                                                   VmSwitchBandwidthMode bandwidthMode = VmSwitchBandwidthMode.Default,
                                                                   bool enableSrIov = false)
        {
            return CreateSwitchAsync(switchName,
                                     new SwitchSettings(switchNotes,
                                                        CreateExternalPortsV2(externalAdapter, switchName, true),
                                                        bandwidthMode,
                                                        enableSrIov));
        }

        /// <summary>
        /// Returns a one-element array holding the serialized internal port, named with the switch
        /// name plus "_Internal". For example, switch "lab" gives a port named "lab_Internal".
        /// </summary>
        private string[] CreateInternalPortV2(string switchName)
        {
            using (var hc = VirtCommonHelper.GetHostComputerSystem(Scope))
            {
                using (var connection = GetDefaultEthernetPortAllocationSettingData())
                {
                    connection["ElementName"] = switchName + "_Internal";
                    // The internal port is connected to the host computer system path, which is
                    // what DeterminePortType and FilterInternalPorts later read back as Internal.
                    VirtCommonHelper.SetConnection(true, connection, hc.Path.Path);

                    return new[] { connection.GetWmiText() };
                }
            }
        }

        /// <summary>
        /// Adds external connectivity to an existing switch. On the newer schema the external port
        /// and, if requested, the internal port are added as resource settings. On the older
        /// schema, switch ports are created and the adapter is bound or set up through dedicated
        /// service methods.
        /// </summary>
        private async Task CreateExternalEthernetPortsAsync(ManagementObject sw, ManagementObject extEth,
                                                            bool createInternalPort)
        {
            var virtualSwitchName = (string)sw.GetPropertyValue("ElementName");

            if (IsV2)
            {
                // switch supports multiple connections
                // add ports as new connections

                await AddConnectionsAsync(sw, CreateExternalPortsV2(extEth, virtualSwitchName, createInternalPort)).
                                            ConfigureAwait(false);
            }
            else
            {
                // On the older schema both switch ports are created before any binding; the
                // internal one exists only when createInternalPort is set, otherwise the variable
                // is null.
                using (var internalPort = createInternalPort
                        ? await CreateSwitchPortAsync(
                                    sw.ToString(),
                                    Guid.NewGuid().ToString(),
                                    virtualSwitchName + "_InternalPort").
                                    ConfigureAwait(false)
                        : null)
                using (var externalPort = await CreateSwitchPortAsync(
                                                        sw.ToString(),
                                                        Guid.NewGuid().ToString(),
                                                        virtualSwitchName + "_ExternalPort").
                                                        ConfigureAwait(false))
                {
                    if (!createInternalPort)
                    {
                        // Binding the adapter to the switch can drop the management connection, so
                        // the scope is reconnected before querying the adapter's LAN endpoint.
                        await BindExternalEthernetPortAsync(extEth)
                                .ConfigureAwait(false);
                        
                        await ReconnectScope()
                                .ConfigureAwait(false);

                        // The adapter's LAN endpoint is read only after the reconnect, and its
                        // path becomes the endpoint that the external switch port is connected to.
                        using (var externalNicEndPoint = extEth.RetryGetFirstOrDefaultRelated(
                                                                            "CIM_LANEndpoint"))
                        {
                            await ConnectSwitchPortAsync(externalPort.ToString(), externalNicEndPoint.ToString())
                                    .ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // SetupSwitch binds the adapter and connects both ports in one call; the
                        // scope is reconnected afterwards for the same reason as the binding path.
                        await SetupSwitchAsync(extEth, externalPort, virtualSwitchName, internalPort)
                                .ConfigureAwait(false);

                        await ReconnectScope()
                                .ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds serialized port settings for an external adapter connection, named with the
        /// switch name plus "_External", and optionally a second host-facing port named with
        /// "_Internal". For example, switch "lab" with an internal port gives "lab_External" and
        /// "lab_Internal".
        /// </summary>
        private string[] CreateExternalPortsV2(
            ManagementObject externalAdapter,
            string switchName,
            bool createInternalPort)
        {
            using (var hc = VirtCommonHelper.GetHostComputerSystem(Scope))
            {
                using (var connection = GetDefaultEthernetPortAllocationSettingData())
                {
                    connection["ElementName"] = switchName + "_External";
                    VirtCommonHelper.SetConnection(true, connection, externalAdapter.Path.Path);

                    if (!createInternalPort)
                        return new[] { connection.GetWmiText() };
                        
                    // The internal connection is cloned from the external one so both share the
                    // same default allocation settings and differ only in name and connection
                    // target.
                    using (var iConnection = (ManagementObject)connection.Clone())
                    {
                        iConnection["ElementName"] = switchName + "_Internal";
                        VirtCommonHelper.SetConnection(true, iConnection, hc.Path.Path);

                        // The external connection is listed first and the internal one second.
                        return new[] { connection.GetWmiText(), iConnection.GetWmiText() };
                    }
                }
            }
        }
        #endregion

        #region Creation

        /// <summary>
        /// On the older schema the switch is created by CreateSwitch with the caller's friendly
        /// name and name, and the created switch path is opened and returned. On the newer schema
        /// only the friendly name is used.
        /// </summary>
        public async Task<ManagementObject> CreatePrivateSwitchAsync(string switchName, string name)
        {
            if (IsV2)
            {
                // On the newer schema the name argument is not used; only the switch name is
                // passed and notes are left empty.
                return await V2CreatePrivateSwitchAsync(switchName, string.Empty).
                                        ConfigureAwait(false);
            }

            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("CreateSwitch"))
            {
                inParams["FriendlyName"] = switchName;
                inParams["Name"] = name;
                // The number of learnable MAC addresses for a newly created switch on the older
                // schema.
                inParams["NumLearnableAddresses"] = 1024;
                inParams["ScopeOfResidence"] = null;

                // InvokeMethodAsync runs the service method; only its out parameter is checked
                // here, not the return code.
                var result = await InvokeMethodAsync("CreateSwitch", inParams).ConfigureAwait(false);

                // path to created switch
                var switchObjectPath = (string)result.OutParameters["CreatedVirtualSwitch"].Value;
                // An empty created-switch path is treated as failure even if the method call
                // itself reported no error.
                if (string.IsNullOrEmpty(switchObjectPath))
                    throw new InvalidOperationException("Create switch failed");

                // The returned object is opened from the created path; the caller owns and
                // disposes it.
                return CreateManagementObject(switchObjectPath);
            }
        }

        /// <summary>
        /// On the newer schema the switch is created already connected to the host. On the older
        /// schema a private switch is created first and then given an internal port through
        /// MakeInternalAsync starting from Private.
        /// </summary>
        public async Task<ManagementObject> CreateInternalSwitchAsync(string virtualSwitchName, string switchName)
        {
            if (IsV2)
            {
                return await V2CreateInternalSwitchAsync(virtualSwitchName, string.Empty).
                                        ConfigureAwait(false);
            }

            // The private switch is disposed when this block exits, so a copy of it is returned
            // on the older schema path.
            using (var sw = await CreatePrivateSwitchAsync(virtualSwitchName, switchName).ConfigureAwait(false))
            {
                if (sw != null)
                {
                    await MakeInternalAsync(sw, SwitchConnectionType.Private).ConfigureAwait(false);
                    return (ManagementObject)sw.Clone();
                }
            }

            // Reached only when the private switch creation yields null.
            return null;
        }
        #endregion

        #region Extensions

        /// <summary>
        /// Moves a switch to Private from the type the caller says it currently has. The caller's
        /// value is trusted, and no current type is read from the switch here. External clears both
        /// external and internal ports, while ExternalOnly clears only the external ones.
        /// </summary>
        public async Task MakePrivateAsync(
            ManagementObject sw,
            SwitchConnectionType initialConfiguration)
        {
            // A switch that is already Private, or any unlisted type, needs no change and nothing
            // is called.
            switch (initialConfiguration)
            {
                case SwitchConnectionType.External:
                    await ClearExternalAsync(sw, true).ConfigureAwait(false);
                    break;
                case SwitchConnectionType.ExternalOnly:
                    await ClearExternalAsync(sw, false).ConfigureAwait(false);
                    break;
                case SwitchConnectionType.Internal:
                    await ClearInternalAsync(sw).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Moves a switch to Internal. From External only the external connection is cleared,
        /// because the internal port already exists; from Private an internal port is added. A
        /// switch that is already Internal is left unchanged.
        /// </summary>
        public async Task MakeInternalAsync(
            ManagementObject sw,
            SwitchConnectionType initialConfiguration)
        {
            switch (initialConfiguration)
            {
                case SwitchConnectionType.External:
                    await ClearExternalAsync(sw, false).ConfigureAwait(false);
                    break;
                case SwitchConnectionType.ExternalOnly:
                    // The internal port is added before the external one is removed, so the switch
                    // always keeps at least one host-facing connection during the change.
                    await CreateInternalEthernetPortAsync(sw).ConfigureAwait(false);

                    await ClearExternalAsync(sw, false).ConfigureAwait(false);
                    break;
                case SwitchConnectionType.Private:
                    await CreateInternalEthernetPortAsync(sw).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Adds one host-facing internal port to an existing switch. The newer schema adds a
        /// serialized internal connection. The older schema creates an internal Ethernet port with
        /// a dynamic MAC, creates a switch port and connects the two.
        /// </summary>
        private async Task CreateInternalEthernetPortAsync(ManagementObject sw)
        {
            if (IsV2)
            {
                await AddConnectionsAsync(sw, CreateInternalPortV2(sw["ElementName"] as string)).
                                            ConfigureAwait(false);

                return;
            }

            var virtualSwitchName = sw["ElementName"] as string;
            // A fresh GUID is used as the internal port's Name, while the switch's ElementName is
            // its friendly name.
            var swId = Guid.NewGuid().ToString();

            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("CreateInternalEthernetPortDynamicMac"))
            {
                inParams["Name"] = swId;
                inParams["FriendlyName"] = virtualSwitchName;

                var result = await InvokeMethodAsync("CreateInternalEthernetPortDynamicMac", inParams).ConfigureAwait(false);

                // If creating the internal Ethernet port does not complete, no switch port is
                // created and the method returns without error.
                if (result.WmiReturnCode == WmiReturnCode.Completed)
                {
                    // The created internal Ethernet port's path is opened to reach its switch LAN
                    // endpoint, which the new switch port is then connected to.
                    var path = (string)result.OutParameters["CreatedInternalEthernetPort"].Value;

                    using (var ethPort = CreateManagementObject(path))
                    using (var endpoint = ethPort.RetryGetFirstRelated("Msvm_SwitchLANEndpoint"))
                    {
                        using (var swport = await CreateSwitchPortAsync(sw.ToString(),
                                                                        Guid.NewGuid().ToString(),
                                                                        virtualSwitchName + "_InternalPort").ConfigureAwait(false))
                        {
                            // Without a switch port, the internal Ethernet port stays created but
                            // unconnected.
                            if (swport != null)
                            {
                                await ConnectSwitchPortAsync(swport.ToString(), endpoint.ToString()).
                                    ConfigureAwait(false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every host-facing internal connection from a switch. The newer schema drops all
        /// matching allocation settings in one RemoveResourceSettings call. The older schema
        /// disconnects and deletes each internal port found.
        /// </summary>
        private async Task ClearInternalAsync(ManagementObject sw)
        {
            if (sw.IsVirtualizationV2NamespaceObject())
            {
                await RemoveConnectionsAsync(
                    GetPorts(sw, FilterInternalPorts).ToArray()).
                    ConfigureAwait(false);

                return;
            }

            // The ports are collected first and then processed in order, so this method returns
            // only after disconnect, delete and port removal finish.
            var internalPorts = new List<Tuple<string, ManagementObject>>();
            // The Ethernet port is cloned because FindEthernetPortsAndExecute disposes it after
            // the callback returns; the switch port is kept as its path string.
            FindEthernetPortsAndExecute(sw,
                (switchPort, ethPort) => internalPorts.Add(
                    Tuple.Create(switchPort.ToString(), (ManagementObject)ethPort.Clone())),
                null);

            // Ports are handled one at a time and in enumeration order; a failure on one port does
            // not stop the loop from moving to the next.
            foreach (var internalPort in internalPorts)
            {
                using (var ethPort = internalPort.Item2)
                {
                    // Each step runs only if the previous one completed: disconnect, then delete
                    // the internal Ethernet port, then delete the switch port.
                    var disconnected = await DisconnectSwitchPortAsync(internalPort.Item1).
                                ConfigureAwait(false);

                    if (disconnected)
                    {
                        disconnected = await DeleteInternalEthernetPortAsync(ethPort)
                                        .ConfigureAwait(false);

                        if (disconnected)
                        {
                            await DeleteSwitchPortAsync(internalPort.Item1).
                                    ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks every older-schema switch port, each port's LAN endpoints, and each endpoint's
        /// first Ethernet port, and calls the internal or external callback with the switch port
        /// and Ethernet port. Both objects are disposed right after the callback, so callbacks copy
        /// paths or clone.
        /// </summary>
        private static void FindEthernetPortsAndExecute(
            ManagementObject sw,
            ActionOnPortDelegate onInternalEthernetPort,
            ActionOnPortDelegate onExternalEthernetPort)
        {
            // This traversal uses the older schema's switch-port and LAN-endpoint classes, so
            // newer-schema objects are rejected up front.
            if (sw.IsVirtualizationV2NamespaceObject()) throw new NotSupportedException("The method not supported on this host");

            using (var switchPorts = sw.RetryGetRelated("Msvm_SwitchPort"))
            {
                foreach (ManagementObject switchPort in switchPorts.Cast<ManagementObject>())
                {
                    using (switchPort)
                    {
                        using (var lanEndpoints = switchPort.RetryGetRelated("Msvm_SwitchLANEndpoint"))
                        {
                            foreach (ManagementObject lanEndpoint in lanEndpoints.Cast<ManagementObject>())
                            {
                                using (lanEndpoint)
                                {
                                    // Only the first Ethernet port related to each LAN endpoint is
                                    // looked at.
                                    var nicEthPort = lanEndpoint.RetryGetRelated("CIM_EthernetPort").
                                                    Cast<ManagementObject>().FirstOrDefault();
                                    // A LAN endpoint with no associated Ethernet port is skipped.
                                    if (nicEthPort == null) continue;

                                    using (nicEthPort)
                                    {
                                        // Only internal, external and Wi-Fi ports reach a
                                        // callback; other Ethernet port classes are ignored.
                                        if (nicEthPort.Path.ClassName == "Msvm_InternalEthernetPort")
                                        {
                                            // A missing callback just skips the endpoint; passing
                                            // null is how callers ask for only internal or only
                                            // external ports.
                                            if (onInternalEthernetPort == null) continue;
                                            onInternalEthernetPort(switchPort, nicEthPort);
                                        }
                                        else if (nicEthPort.Path.ClassName == "Msvm_ExternalEthernetPort"
                                                    || nicEthPort.Path.ClassName == "Msvm_WiFiPort")
                                        {
                                            if (onExternalEthernetPort == null) continue;
                                            onExternalEthernetPort(switchPort, nicEthPort);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists every external Fibre Channel port on the host with its WWPN and WWNN. For each one
        /// it also resolves the path of the virtual Fibre Channel switch that owns the matching
        /// endpoint, which takes two extra queries per port.
        /// </summary>
        internal static List<FcPortInfo> GetFcPortInfo(ManagementScope scope)
        {
            var result = new List<FcPortInfo>();

            using (var managementClass = WmiHelper.CreateManagementClass(scope,
                                                            "Msvm_ExternalFcPort"))
            using (var instances = managementClass.GetInstances())
            {
                foreach (ManagementBaseObject instance in instances)
                {
                    using (instance)
                    {
                        // The port name and node name strings are read directly from the WMI
                        // instance into the WorldWideName value.
                        var wwn = new WorldWideName((string)instance["WWPN"], (string)instance["WWNN"]);
                        var portInfo = new FcPortInfo(wwn,
                                                      GetFcHostResourcePath(scope, wwn),
                                                      (bool)instance["IsHyperVCapable"]);
                        result.Add(portInfo);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one SanInfo per non-primordial Fibre Channel connection pool from the pool id,
        /// the pool settings' Notes and the FC port allocation settings' HostResource.
        /// </summary>
        public static List<SanInfo> GetSanInfo(ManagementScope scope)
        {
            List<SanInfo> sanInfos = new List<SanInfo>();

            using (var sans = ResourcePoolConfigurationService.GetResourcePools(
                                    scope,
                                    ResourceType.FCConnection,
                                    VirtCommonHelper.GetResourceSubType("FibreChannel Connection", true)))
            {
                // filter out unmanaged resource pools
                foreach (var san in sans.Cast<ManagementObject>()
                            .Where(san => !((bool)san["Primordial"])))
                {
                    using (san)
                    {
                        // Each pool must have both related setting objects; the first of each
                        // association is used.
                        using (var rasd = san.RetryGetFirstRelated(
                                                "Msvm_ResourcePoolSettingData"))
                        using (var fpasds = san.RetryGetFirstRelated(
                                                "Msvm_FcPortAllocationSettingData"))
                        {
                            // HostResource is read as a string array; a missing value yields null
                            // in SanInfo.
                            SanInfo sanInfo = new SanInfo(san["PoolId"] as string,
                                                          rasd["Notes"] as string,
                                                          fpasds["HostResource"] as string[]);

                            sanInfos.Add(sanInfo);
                        }
                    }
                }
            }

            return sanInfos;
        }

        /// <summary>
        /// Writes the WWPN range and optionally a new WWNN into the management service settings and
        /// saves them through the virtual system management service. A false result is turned into
        /// an exception.
        /// </summary>
        public static async Task ConfigWwnGeneratorAsync(ManagementScope scope, WwnGenerator generator)
        {
            using (var vmms = new VirtualSystemManagementService(scope))
            using (var vmmsSettingData = VirtCommonHelper.GetVirtualMachineManagementServiceSettings(scope))
            {
                vmmsSettingData["MinimumWWPNAddress"] = generator.MinWwpn;
                vmmsSettingData["MaximumWWPNAddress"] = generator.MaxWwpn;

                // The node name is changed only when a new one is supplied; an empty or null value
                // keeps the current WWNN.
                if (!string.IsNullOrEmpty(generator.NewWwnn))
                {
                    vmmsSettingData["CurrentWWNNAddress"] = generator.NewWwnn;
                }

                // The whole settings object, including both range properties, is sent in one
                // modify call.
                bool result = await vmms.ModifyServiceSettingsAsync(vmmsSettingData).ConfigureAwait(false);
                if(!result) throw new InvalidOperationException("Failed to configurate WWN Generator");
            }
        }

        /// <summary>
        /// Renames a SAN and/or replaces its host resources as two separate pool modifications. If
        /// the settings change succeeds and the resource change then fails, the first change stays
        /// applied.
        /// </summary>
        public static async Task ModifySanAsync(ManagementScope scope,
                                                string poolId,
                                                string newName,
                                                string newNotes,
                                                string[] newHostResources)
        {
            using (var rpcs = new ResourcePoolConfigurationService(scope))
            {
                // The pool path is looked up once and used for both modifications.
                var resourcePoolPath = GetFcResourcePoolPath(scope, poolId);

                // A blank new name skips the settings update, so notes cannot be changed without
                // also passing a name.
                if (!string.IsNullOrWhiteSpace(newName))
                {
                    var resourcePoolSettingData = GetFcResourcePoolSettingDataEmbedded(scope, newName, newNotes);

                    var result = await rpcs.ModifyPoolSettingsAsync(
                                    resourcePoolPath,
                                    resourcePoolSettingData).ConfigureAwait(false);

                    if (!result) throw new InvalidOperationException(string.Format("Failed to modify SAN '{0}'", poolId));
                }

                // Null means leave host resources unchanged; an empty array is passed on and
                // cleared to null by GetFcNewPoolAllocationSettings.
                if (newHostResources != null)
                {
                    // A null pool id resolves to the root Fibre Channel pool, which serves as the
                    // parent of every SAN.
                    string[] parentPoolPathArray = new[] { 
                                            GetFcResourcePoolPath(scope, null)
                                    };

                    // The new allocation settings carry the same pool id, so the pool's resources
                    // are replaced by the given host resource paths.
                    string[] newPoolAllocationSettingsArray = new[] {
                                            GetFcNewPoolAllocationSettings(scope, poolId, newHostResources)
                                    };

                    var result = await rpcs.ModifyPoolResourcesAsync(resourcePoolPath,
                                                            parentPoolPathArray,
                                                            newPoolAllocationSettingsArray).ConfigureAwait(false);

                    if (!result) throw new InvalidOperationException(string.Format("Failed to modify SAN '{0}'", poolId));
                }
            }
        }

        /// <summary>
        /// Deletes the pool with the given id; any false result from the pool service raises an
        /// exception naming the pool id.
        /// </summary>
        public static async Task DeleteSanAsync(ManagementScope scope, string poolId)
        {
            using (var rpcs = new ResourcePoolConfigurationService(scope))
            {
                var result = await rpcs.DeletePoolAsync(GetFcResourcePoolPath(scope, poolId));
                if (!result) throw new InvalidOperationException(string.Format("Failed to delete SAN '{0}'", poolId));
            }
        }

        /// <summary>
        /// Creates a new SAN pool under the root Fibre Channel pool. It combines the embedded pool
        /// settings, the root pool path and one allocation setting listing the host resources, and
        /// throws if the pool service reports failure.
        /// </summary>
        public static async Task CreateSanAsync(ManagementScope scope,
                                                string poolId,
                                                string notes,
                                                string[] hostResourcePaths)
        {
            // The pool id is used both as the pool id and, with the prefix, as the element name,
            // e.g. "fab1" becomes "Virtual SAN - fab1".
            var resourcePoolSettingData = GetFcResourcePoolSettingDataEmbedded(scope, poolId, notes);

            // RootPool
            string[] resourcePoolPathArray = new[] {
                                    GetFcResourcePoolPath(scope, null)
                            };

            string[] newPasArray = new[] {
                                    GetFcNewPoolAllocationSettings(scope, poolId, hostResourcePaths)
                            };

            using (var rpcs = new ResourcePoolConfigurationService(scope))
            {
                var result = await rpcs.CreatePoolAsync(resourcePoolSettingData, resourcePoolPathArray, newPasArray);
                if (!result)
                    throw new InvalidOperationException(
                        string.Format("Failed to create a new SAN on pool '{0}'", resourcePoolSettingData));
            }
        }

        /// <summary>
        /// Returns the embedded text of new pool settings of the Fibre Channel connection type,
        /// with the pool id as id, the prefixed id as element name, and the given notes.
        /// </summary>
        private static string GetFcResourcePoolSettingDataEmbedded(ManagementScope scope, string poolId, string notes)
        {
            using (var rpEmbedded = ResourcePoolConfigurationService.CreateInstance(
                                                scope,
                                                poolId,
                                                VirtualSanElementNamePrefix + poolId,
                                                ResourceType.FCConnection,
                                                "FibreChannel Connection",
                                                null,
                                                notes))
            {
                return rpEmbedded.GetWmiText();
            }
        }

        /// <summary>
        /// Returns only the path string of the located pool, for use as a method argument.
        /// </summary>
        private static string GetFcResourcePoolPath(ManagementScope scope, string poolId)
        {
            return ResourcePoolConfigurationService.GetResourcePool(scope, ResourceType.FCConnection, poolId).
                ReturnPath();
        }

        /// <summary>
        /// Returns the default Fibre Channel port allocation setting data from the pool named by
        /// sanName; the caller disposes it.
        /// </summary>
        public static ManagementObject GetDefaultFcPortAllocationSettingData(
                                        ManagementScope scope,
                                        string sanName)
        {
            return ResourcePoolConfigurationService.GetDefaultObjectFromResourcePool(
                                                scope,
                                                ResourceType.FCPort,
                                                sanName);
        }

        /// <summary>
        /// The WWN parts and the endpoint's SystemName are inserted into WQL filters as they are.
        /// For example, an endpoint with SystemName "X" leads to a query for the switch whose Name
        /// is 'X'.
        /// </summary>
        private static string GetFcHostResourcePath(ManagementScope scope, WorldWideName wwn)
        {
            using (var endPoint = scope.GetFirstWmiObject(
                                    "Msvm_FcEndpoint",
                                    string.Format("SystemCreationClassName = '{0}' AND WWNN = '{1}' AND WWPN = '{2}'",
                                                    "Msvm_VirtualFcSwitch",
                                                    wwn.NodeName,
                                                    wwn.PortName)))
            {
                // The endpoint's SystemName names the virtual Fibre Channel switch that owns it;
                // the switch path is the host resource.
                return scope.GetFirstWmiObject(
                            "Msvm_VirtualFcSwitch",
                            string.Format("Name='{0}'", endPoint["SystemName"])).
                            ReturnPath();
            }
        }

        /// <summary>
        /// Builds the embedded text of one resource allocation setting that ties the listed host
        /// resources to the pool, typed as an FC port with the Fibre Channel connection subtype.
        /// </summary>
        private static string GetFcNewPoolAllocationSettings(ManagementScope scope, string poolId, string[] hostResourcePaths)
        {
            using (var rasd = WmiHelper.CreateClassInstance(
                            scope,
                            "Msvm_ResourceAllocationSettingData"))
            {
                rasd["ResourceType"] = (ushort)ResourceType.FCPort;
                rasd["ResourceSubType"] = VirtCommonHelper.GetResourceSubType("FibreChannel Connection", true);
                rasd["OtherResourceType"] = string.Empty;
                rasd["PoolId"] = poolId;

                // An empty host-resource array is stored as null so the property is unset rather
                // than an empty list.
                if (hostResourcePaths != null && hostResourcePaths.Length == 0) 
                    hostResourcePaths = null;

                rasd["HostResource"] = hostResourcePaths;

                return rasd.GetWmiText();
            }
        }

        /// <summary>
        /// An older-schema call that connects a switch port to a LAN endpoint, both given as paths.
        /// Callers here ignore the returned flag except in the internal port teardown chain.
        /// </summary>
        public async Task<bool> ConnectSwitchPortAsync(string switchPortPath, string lanEndPointPath)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("ConnectSwitchPort"))
            {
                inParams["SwitchPort"] = switchPortPath;
                inParams["LANEndpoint"] = lanEndPointPath;

                var result = await InvokeMethodAsync("ConnectSwitchPort", inParams).ConfigureAwait(false);
                // Only a Completed return code counts as success; any other code, including a
                // started job, returns false.
                return result.WmiReturnCode == WmiReturnCode.Completed;
            }
        }

        /// <summary>
        /// Disconnects a switch port by path and reports true only when the call completed.
        /// </summary>
        public async Task<bool> DisconnectSwitchPortAsync(string switchPortPath)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("DisconnectSwitchPort"))
            {
                inParams["SwitchPort"] = switchPortPath;

                var result = await InvokeMethodAsync("DisconnectSwitchPort", inParams).ConfigureAwait(false);
                return result.WmiReturnCode == WmiReturnCode.Completed;
            }
        }

        /// <summary>
        /// Unlike connect and disconnect, this returns no success flag, so callers cannot tell
        /// whether the port was deleted.
        /// </summary>
        public async Task DeleteSwitchPortAsync(string switchPortPath)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("DeleteSwitchPort"))
            {
                inParams["SwitchPort"] = switchPortPath;

                await InvokeMethodAsync("DeleteSwitchPort", inParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes an internal Ethernet port, passing the object itself; the result gates the
        /// switch port deletion in ClearInternalAsync.
        /// </summary>
        private async Task<bool> DeleteInternalEthernetPortAsync(ManagementObject ethPort)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("DeleteInternalEthernetPort"))
            {
                inParams["InternalEthernetPort"] = ethPort;

                var result = await InvokeMethodAsync("DeleteInternalEthernetPort", inParams).ConfigureAwait(false);
                return result.WmiReturnCode == WmiReturnCode.Completed;
            }
        }

        /// <summary>
        /// Lists the path of each of the switch's port allocation settings that the filter accepts.
        /// The host computer system path is read once and handed to the filter with each port.
        /// </summary>
        private List<string> GetPorts(ManagementObject sw, FilterReleatedConnectionsDelegate filter)
        {
            using (var settingData = sw.RetryGetFirstRelated(
                                        "Msvm_VirtualEthernetSwitchSettingData",
                                        "Msvm_SettingsDefineState"))
            using (var switchPorts = settingData.RetryGetRelated(
                                        "Msvm_EthernetPortAllocationSettingData",
                                        "Msvm_VirtualSystemSettingDataComponent"))
            {
                List<string> filtered = new List<string>();

                using (var hc = VirtCommonHelper.GetHostComputerSystem(Scope))
                {
                    string hostPath = hc.Path.Path;

                    foreach (var portObj in switchPorts)
                    {
                        var port = (ManagementObject)portObj;

                        using (port)
                        {
                            // Paths are captured before the port object is disposed, so callers
                            // get strings that outlive the WMI objects.
                            if (filter(port, hostPath)) filtered.Add(port.Path.Path);
                        }
                    }
                }

                return filtered;
            }
        }

        /// <summary>
        /// Shared filter signature: each filter gets a port allocation setting and the host path,
        /// and returns whether that port belongs in the result.
        /// </summary>
        private static bool FilterInternalPorts(ManagementObject portConnection, string hostPath)
        {
            var cn = VirtCommonHelper.GetConnection(portConnection);

            // A port is internal when its connection equals the host computer system path,
            // compared without regard to case.
            return cn != null && string.Equals(cn, hostPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Accepts ports connected to a physical Ethernet or Wi-Fi adapter, the same classes that
        /// DeterminePortType reports as External; hostPath is not used.
        /// </summary>
        private static bool FilterExternalPorts(ManagementObject portConnection, string hostPath)
        {
            var cn = VirtCommonHelper.GetConnection(portConnection);

            if (cn != null)
            {
                var mp = new ManagementPath(cn);
                if (string.Equals(mp.ClassName, "Msvm_ExternalEthernetPort", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(mp.ClassName, "Msvm_WiFiPort", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts every port, so ClearExternalAsync with removeInternalPort removes all of the
        /// switch's listed connections at once.
        /// </summary>
        private static bool FilterAnyPorts(ManagementObject portConnection, string hostPath)
        {
            return true;
        }

        /// <summary>
        /// Adds serialized port settings to the switch's configuration. It returns the resulting
        /// setting paths when the call completed and null otherwise; the callers in this class
        /// discard the value.
        /// </summary>
        public async Task<string[]> AddConnectionsAsync(ManagementObject sw, IEnumerable<string> ports)
        {
            using (var ethernetSwitchSetting = sw.RetryGetFirstRelated(
                                                "Msvm_VirtualEthernetSwitchSettingData",
                                                "Msvm_SettingsDefineState"))
            {
                using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("AddResourceSettings"))
                {
                    inParams["AffectedConfiguration"] = ethernetSwitchSetting.Path.Path;
                    inParams["ResourceSettings"] = ports.ToArray();

                    var result = await InvokeMethodAsync("AddResourceSettings", inParams).ConfigureAwait(false);
                    if (result.WmiReturnCode == WmiReturnCode.Completed)
                    {
                        return (string[])result.OutParameters["ResultingResourceSettings"].Value;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Removes the given port allocation settings by path; any return code from the service
        /// call is ignored here.
        /// </summary>
        private async Task RemoveConnectionsAsync(
            ICollection<string> ports)
        {
            // An empty list makes no WMI call, so clearing a switch with no matching ports is a
            // no-op.
            if (ports.Count > 0)
            {
                using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("RemoveResourceSettings"))
                {
                    inParams["ResourceSettings"] = ports;

                    await InvokeMethodAsync("RemoveResourceSettings", inParams).ConfigureAwait(false);
                }
            }
        }
        #endregion

        #region Vlan

        /// <summary>
        /// On the newer schema the VLAN is set only on the first internal port found. On the older
        /// schema it is set on every internal switch port. External ports are never changed here.
        /// </summary>
        public async Task SetSwitchVlanAsync(ManagementObject sw, ushort vlanId)
        {
            if (sw.IsVirtualizationV2NamespaceObject())
            {
                // First() throws when the switch has no internal port, so a VLAN can be set here
                // only on a switch with a host connection.
                using (var iPort = WmiHelper.CreateManagementObject(sw.Scope, GetPorts(sw, FilterInternalPorts).First()))
                {
                    await VirtualSystemManagementService.SetSwitchPortVlanAsync(iPort, vlanId, ManagementServiceInstance).ConfigureAwait(false);
                }

                return;
            }

            var internalPorts = new List<ManagementObject>();
            FindEthernetPortsAndExecute(
                sw,
                (internalPort, ethPort) => internalPorts.Add((ManagementObject)internalPort.Clone()),
                null);

            foreach (var internalPort in internalPorts)
            {
                using (internalPort)
                {
                    await VirtualSystemManagementService.SetSwitchPortVlanAsync(internalPort, vlanId, ManagementServiceInstance).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Reads the access VLAN of a switch port. The newer schema reads AccessVlanId from the
        /// port's VLAN setting data, and the older schema reads AccessVLAN through the port's VLAN
        /// endpoint.
        /// </summary>
        public static ushort GetSwitchPortVlan(ManagementObject switchPort)
        {
            if (switchPort.IsVirtualizationV2NamespaceObject())
            {
                using (var eevData = switchPort.RetryGetFirstOrDefaultRelated("Msvm_EthernetSwitchPortVlanSettingData"))
                {
                    // A port without VLAN settings reports 0.
                    if(eevData != null)
                    {
                        return (ushort)eevData["AccessVlanId"];
                    }
                    return 0;
                }
            }
            
            using (var lanE = switchPort.RetryGetFirstRelated("Msvm_VLANEndpoint"))
            {
                // Example: a port with no VLAN endpoint reports 0 as well, matching the
                // newer-schema path.
                if (lanE == null) return 0;

                using (var eEvData = lanE.RetryGetFirstRelated("Msvm_VLANEndpointSettingData"))
                {
                    return (ushort)eEvData["AccessVLAN"];
                }
            }
        }

        /// <summary>
        /// Returns the first VLAN endpoint setting data from the first endpoint in mode 2. The
        /// returned object is not disposed here, so the caller owns it; null means no endpoint
        /// qualified.
        /// </summary>
        public ManagementObject GetSwitchPortVlanSettings(ManagementObject switchPort)
        {
            using (var lanEndpoints = switchPort.RetryGetRelated("Msvm_VLANEndpoint"))
            {
                foreach (var lanEndpointObj in lanEndpoints)
                {
                    var lanEndpoint = (ManagementObject)lanEndpointObj;
                    using (lanEndpoint)
                    {
                        var endpointMode = (ushort)lanEndpoint["OperationalEndpointMode"];
                        // Only endpoints whose operational mode value is 2 are considered; the
                        // first matching setting data is returned and the others are not read.
                        if (endpointMode == 2)
                        {
                            using (var epsData = lanEndpoint.RetryGetRelated("Msvm_VLANEndpointSettingData"))
                            {
                                foreach (ManagementObject singleEpsd in epsData)
                                    return singleEpsd;
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion

        #region SwitchInfo
        /// <summary>
        /// Get Switch configuration info
        /// </summary>
        public SwitchInfo GetSwitchInfo(ManagementObject sw, NetworkSwitchId switchId = null)
        {
            // An explicit switchId wins; otherwise an id is built from the switch object itself.
            var info = new SwitchInfo
            {
                SwitchId = switchId ?? new NetworkSwitchId(sw),
                Description = sw["Description"] as string
            };

            // On the newer schema the type comes from GetSwitchInformation; the counters below are
            // used only on the older schema.
            if (IsV2)
            {
                // The callbacks fill VlanId and ExternalAdapter while GetSwitchInformation walks
                // the ports. Ports, type and settings are then copied from its result.
                var switchInformation = GetSwitchInformation(
                    sw,
                    (switchPort, ethPort) =>
                    {
                        // If several internal ports exist, the VLAN of the last one visited wins;
                        // the same holds for the external adapter.
                        info.VlanId = GetSwitchPortVlan(switchPort);
                    },
                    (switchPort, ethPort) =>
                    {
                        info.ExternalAdapter = new ExternalAdapter(ethPort);
                    });

                //Type
                info.Type = switchInformation.Type;
                //Settings
                info.Settings = switchInformation.Settings;
                //PortList
                info.PortList = switchInformation.PortList;

                return info;
            }

            // On the older schema the internal and external counts decide the type in the same way
            // as DetermineSwitchConnectionType. For example, one internal and zero external gives
            // Internal.
            int internalPortCount = 0;
            int externalPortCount = 0;

            FindEthernetPortsAndExecute(sw,
                (switchPort, ethPort) =>
                {
                    info.VlanId = GetSwitchPortVlan(switchPort);
                    internalPortCount++;
                },
                (switchPort, ethPort) =>
                {
                    info.ExternalAdapter = new ExternalAdapter(ethPort);
                    externalPortCount++;
                });

            // determine connection type
            if (!sw.IsVirtualizationV2NamespaceObject())
            {
                if (internalPortCount == 0 && externalPortCount == 0)
                    info.Type = SwitchConnectionType.Private;
                else if (internalPortCount != 0 && externalPortCount == 0)
                    info.Type = SwitchConnectionType.Internal;
                else if (internalPortCount != 0 && externalPortCount != 0)
                    info.Type = SwitchConnectionType.External;
                else if (internalPortCount == 0 && externalPortCount != 0)
                    info.Type = SwitchConnectionType.ExternalOnly;
                else
                    info.Type = SwitchConnectionType.NonStandard;
            }

            return info;
        }

        /// <summary>
        /// Finds the adapter and creates an external switch on it. The newer schema does this in
        /// one call with an internal port. The older schema creates a private switch and converts
        /// it, deleting it again if the conversion throws HyperVException.
        /// </summary>
        public async Task<ManagementObject> CreateExternalSwitchAsync(string switchName,
                                                                      string name,
                                                                      ExternalAdapter externalEthernet,
                                                                      VmSwitchBandwidthMode bandwidthMode = VmSwitchBandwidthMode.Default,
                                                                      bool enableSrIov = false)
        {
            using (var externalAdapter = GetExternalEthernetAdapter(externalEthernet))
            {
                // An adapter not found as an Ethernet or Wi-Fi port yields null rather than an
                // exception.
                if (externalAdapter == null) return null;


                if (IsV2)
                {
                    var sw = await V2CreateExternalSwitchAsync(
                                                    externalAdapter,
                                                    switchName,
                                                    string.Empty,
                                                    bandwidthMode,
                                                    enableSrIov).
                            ConfigureAwait(false);

                    return sw;
                }

                // On the older schema, name is passed to CreateSwitch as the switch Name, while
                // switchName is the friendly name.
                using (var sw = await CreatePrivateSwitchAsync(switchName, name)
                                        .ConfigureAwait(false))
                {
                    if (sw == null) return null;
                    try
                    {
                        await MakeExternalAsync(
                            sw,
                            externalAdapter,
                            true,
                            SwitchConnectionType.Private).
                            ConfigureAwait(false);
                        // A clone is returned because sw is disposed when the using block exits.
                        return (ManagementObject)sw.Clone();
                    }
                    catch (HyperVException)
                    {
                        // delete a virtual switch whether it is impossible to make configure the switch and ports with success
                        DeleteSwitchAsync(sw).Wait(DefaultTimeout);

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the caller's stated current type, like MakePrivateAsync, and clears the matching
        /// ports before the switch is destroyed. A Private switch goes straight to deletion.
        /// </summary>
        public async Task DeleteEthernetSwitchAsync(ManagementObject sw, SwitchConnectionType initialConfiguration)
        {
            // Ports are cleared according to the current type before the switch itself is
            // destroyed.
            switch (initialConfiguration)
            {
                case SwitchConnectionType.External:
                    await ClearExternalAsync(sw, true).ConfigureAwait(false);
                    break;
                case SwitchConnectionType.ExternalOnly:
                    await ClearExternalAsync(sw, false).ConfigureAwait(false);
                    break;
                case SwitchConnectionType.Internal:
                    await ClearInternalAsync(sw).ConfigureAwait(false);
                    break;
            }

            await DeleteSwitchAsync(sw).ConfigureAwait(false);
        }

        /// <summary>
        /// DestroySystem on the newer schema and DeleteSwitch on the older schema; the returned
        /// task is the method invocation itself.
        /// </summary>
        private Task DeleteSwitchAsync(ManagementObject mo)
        {
            string method = IsV2 ? "DestroySystem" : "DeleteSwitch";

            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(method))
            {
                // The parameter name differs between the two schemas though both take the switch
                // object.
                inParams[IsV2 ? "AffectedSystem" : "VirtualSwitch"] = mo;

                return InvokeMethodAsync(method, inParams);
            }
        }

        /// <summary>
        /// Adds or keeps the external adapter connection and sets whether an internal port exists,
        /// starting from the type the caller says the switch has. Any HyperVException is wrapped
        /// with a message about the adapter probably being bound to another switch.
        /// </summary>
        public async Task MakeExternalAsync(
            ManagementObject virtualSwitch,
            ManagementObject extEth,
            bool createInternalPort,
            SwitchConnectionType initialConfiguration)
        {
            // A null adapter makes this a no-op.
            if (extEth == null) return;

            try
            {
                switch (initialConfiguration)
                {
                    case SwitchConnectionType.External:
                        // An External switch asked to stay with internal port unchanged does
                        // nothing; without it the internal port is removed.
                        if (!createInternalPort)
                            await ClearInternalAsync(virtualSwitch).ConfigureAwait(false);
                        break;
                    case SwitchConnectionType.ExternalOnly:
                        if (createInternalPort)
                            await CreateInternalEthernetPortAsync(virtualSwitch).ConfigureAwait(false);
                        break;
                    case SwitchConnectionType.Internal:
                        // The external ports are added without a new internal port because the
                        // switch already has one; it is removed afterwards only if not wanted.
                        await CreateExternalEthernetPortsAsync(virtualSwitch, extEth, false).ConfigureAwait(false);
                        if (!createInternalPort)
                            await ClearInternalAsync(virtualSwitch).ConfigureAwait(false);
                        break;
                    case SwitchConnectionType.Private:
                        await CreateExternalEthernetPortsAsync(virtualSwitch, extEth, createInternalPort).ConfigureAwait(false);
                        break;
                }
            }
            // Can happen, if another vswitch is already bound to this extEth
            catch (HyperVException ex)
            {
                throw new HyperVException("Setup virtual external network failed. Probably selected network already bound to another virtual network.", ex);
            }
        }

        /// <summary>
        /// An older-schema call that binds the adapter and wires both switch ports at once. The
        /// internal Ethernet port it creates gets a fresh GUID as its name and the switch name as
        /// its friendly name.
        /// </summary>
        private Task SetupSwitchAsync(ManagementObject extEth,
                                             ManagementObject externalPort,
                                             string virtualSwitchName,
                                             ManagementObject internalPort)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("SetupSwitch"))
            {
                inParams["ExternalEthernetPort"] = extEth;
                inParams["ExternalSwitchPort"] = externalPort;

                inParams["InternalEthernetPortFriendlyName"] = virtualSwitchName;
                inParams["InternalEthernetPortName"] = Guid.NewGuid().ToString();
                inParams["InternalSwitchPort"] = internalPort;

                return InvokeMethodAsync("SetupSwitch", inParams);
            }
        }

        /// <summary>
        /// Binds the adapter on the older schema; CreateExternalEthernetPortsAsync follows it with
        /// a reconnect before the endpoint lookup.
        /// </summary>
        private Task BindExternalEthernetPortAsync(ManagementObject externalEthernet)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("BindExternalEthernetPort"))
            {
                inParams["ExternalEthernetPort"] = externalEthernet;

                return InvokeMethodAsync("BindExternalEthernetPort", inParams);
            };
        }

        /// <summary>
        /// Removes the switch's external connection and, when removeInternalPort is set, its
        /// internal one too. On the older schema, the paths captured during the traversal are those
        /// of the last internal and last external port visited.
        /// </summary>
        private async Task ClearExternalAsync(ManagementObject sw, bool removeInternalPort)
        {
            string internalEthPath = null;
            string externalEthPath = null;
            string internalSwitchPort = null;
            string externalSwitchPort = null;

            if (sw.IsVirtualizationV2NamespaceObject())
            {
                await RemoveConnectionsAsync(removeInternalPort
                                           ? GetPorts(sw, FilterAnyPorts).ToArray()
                                           : GetPorts(sw, FilterExternalPorts).ToArray()).
                    ConfigureAwait(false);

                return;
            }

            FindEthernetPortsAndExecute(
                sw,
                (switchPort, ethPort) =>
                {
                    internalEthPath = ethPort.ToString();
                    internalSwitchPort = switchPort.ToString();
                },
                (switchPort, ethPort) =>
                {
                    externalEthPath = ethPort.ToString();
                    externalSwitchPort = switchPort.ToString();
                });

            if (removeInternalPort)
            {
                // Teardown unbinds the adapter and removes the internal Ethernet port together;
                // the switch ports are deleted after the scope is reconnected.
                await TeardownSwitchAsync(externalEthPath, internalEthPath).
                        ConfigureAwait(false);

                await ReconnectScope().ConfigureAwait(false);

                await DeleteSwitchPortAsync(externalSwitchPort).
                        ConfigureAwait(false);

                await DeleteSwitchPortAsync(internalSwitchPort).
                        ConfigureAwait(false);
            }
            else
            {
                // Only the adapter is unbound and its switch port deleted, so the internal port
                // stays.
                await UnbindExternalEthernetPortAsync(externalEthPath).
                        ConfigureAwait(false);

                await ReconnectScope().ConfigureAwait(false);

                await DeleteSwitchPortAsync(externalSwitchPort).
                        ConfigureAwait(false);
            }
        }

        private async Task ReconnectScope()
        {
            // Retries the connection up to 10 times, one second apart, about 10 seconds in all; if
            // every attempt fails the method returns without error.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    // On success the loop exits immediately without the delay; the delay runs only
                    // after a failed attempt.
                    Scope.Connect();
                    break;
                }
                // ignore wmi connection exception
                catch (Exception) { }

                await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Unbinds an adapter by path on the older schema; ClearExternalAsync calls it before
        /// reconnecting and deleting the switch port.
        /// </summary>
        public Task UnbindExternalEthernetPortAsync(string externalEthPath)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("UnbindExternalEthernetPort"))
            {
                inParams["ExternalEthernetPort"] = externalEthPath;

                return InvokeMethodAsync("UnbindExternalEthernetPort", inParams);
            };
        }

        /// <summary>
        /// The internal Ethernet port parameter is set only when a path was found, so a switch with
        /// no internal port is torn down with just the adapter.
        /// </summary>
        private Task TeardownSwitchAsync(string externalEthPath, string internalEthPath)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("TeardownSwitch"))
            {
                inParams["ExternalEthernetPort"] = externalEthPath;
                if (internalEthPath != null) inParams["InternalEthernetPort"] = internalEthPath;

                return InvokeMethodAsync("TeardownSwitch", inParams);
            };
        }

        /// <summary>
        /// On the newer schema this adds a default port allocation setting named with name and no
        /// connection, and opens the first resulting setting. friendlyName is not used on this
        /// path.
        /// </summary>
        private async Task<ManagementObject> CreateSwitchPortAsync(ManagementObject virtualSwitch, string name, string friendlyName)
        {
            if (!IsV2)
            {
                return await CreateSwitchPortAsync(virtualSwitch.ToString(), name, friendlyName).ConfigureAwait(false);
            }

            using (var ethernetSwitchSetting = virtualSwitch.RetryGetFirstRelated(
                                                "Msvm_VirtualEthernetSwitchSettingData",
                                                "Msvm_SettingsDefineState"))
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("AddResourceSettings"))
            {
                using (var port = GetDefaultEthernetPortAllocationSettingData())
                {
                    port["ElementName"] = name;

                    inParams["AffectedConfiguration"] = ethernetSwitchSetting.Path.Path;
                    inParams["ResourceSettings"] = new[] { port.GetWmiText() };

                    var result = await InvokeMethodAsync("AddResourceSettings", inParams).ConfigureAwait(false);

                    // The first resulting settings path is opened so the returned object stays
                    // usable.
                    var resultingResourceSettings = result.OutParameters["ResultingResourceSettings"].Value as string[];
                    if (resultingResourceSettings != null && resultingResourceSettings.Length > 0)
                    {
                        return CreateManagementObject(resultingResourceSettings[0]);
                    }

                    // Null is returned when the call produced no resulting settings.
                    return null;
                }
            }
        }

        /// <summary>
        /// The older schema's CreateSwitchPort takes the switch path, name and friendly name and
        /// returns the created port path, which is opened and handed to the caller.
        /// </summary>
        public async Task<ManagementObject> CreateSwitchPortAsync(
            string virtualSwitchPath, string name, string friendlyName)
        {
            // The newer schema goes through the object overload, and the older schema through this
            // string overload; each delegates to the other only once.
            if (IsV2)
            {
                using (var vs = CreateManagementObject(virtualSwitchPath))
                {
                    return await CreateSwitchPortAsync(vs, name, friendlyName).ConfigureAwait(false);
                }
            }

            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("CreateSwitchPort"))
            {
                inParams["VirtualSwitch"] = virtualSwitchPath;
                inParams["Name"] = name;
                inParams["FriendlyName"] = friendlyName;
                inParams["ScopeOfResidence"] = null;

                var result = await InvokeMethodAsync("CreateSwitchPort", inParams).ConfigureAwait(false);

                // The created port is opened from its path; callers dispose it.
                return CreateManagementObject((string)result.OutParameters["CreatedSwitchPort"].Value);
            }
        }

        /// <summary>
        /// Looks up an adapter by DeviceId, which is placed inside a WQL filter in quotes. The
        /// caller disposes the returned object, and null means neither class has a match.
        /// </summary>
        public ManagementObject GetExternalEthernetAdapter(ExternalAdapter adapter)
        {
            var result = Scope.GetFirstOrDefaultWmiObject(
                                            "Msvm_ExternalEthernetPort",
                                            string.Format("DeviceId='{0}'", adapter.DeviceId));
            if (result == null)
            {
                // Wi-Fi ports are searched only when the class exists on the host, and only if no
                // Ethernet port matched.
                if (WmiHelper.ClassExists(Scope, "Msvm_WiFiPort"))
                    result = Scope.GetFirstOrDefaultWmiObject(
                                            "Msvm_WiFiPort",
                                            string.Format("DeviceId='{0}'", adapter.DeviceId));
            }

            return result;
        }

        /// <summary>
        /// Loads every instance of the given adapter class that matches the filter and wraps each
        /// one in an ExternalAdapter before the WMI object is disposed. For example, bound true and
        /// showDisabled false gives "IsBound=True AND EnabledState=" followed by the numeric
        /// enabled value.
        /// </summary>
        private IEnumerable<ExternalAdapter> AddExternalAdapters(
                                                string className,
                                                bool? bound,
                                                bool showDisabled)
        {
            var extEthernets = new List<ExternalAdapter>();

            // Null clauses are dropped; with bound unset and disabled shown, the filter is empty
            // and all instances are returned.
            var where = string.Join(" AND ", new[] 
                                    {
                                        bound.HasValue ? string.Format("IsBound={0}", bound.Value) : null,
                                        showDisabled ? null : string.Format("EnabledState={0}", (ushort)EnabledState.Enabled)
                                    }.Where(p => p != null));

            using (var extEthernetsObjects = Scope.GetWmiObjects(
                                                    className,
                                                    string.IsNullOrEmpty(where) ? null : where))
            {
                foreach (ManagementObject extEthernetsObject in extEthernetsObjects.OfType<ManagementObject>())
                {
                    using (extEthernetsObject)
                    {
                        extEthernets.Add(new ExternalAdapter(extEthernetsObject));
                    }
                }
            }

            return extEthernets;
        }

        /// <summary>
        /// Ethernet adapters come first, followed by Wi-Fi adapters when that class exists, each
        /// group filtered the same way.
        /// </summary>
        public IList<ExternalAdapter> GetExternalEthernets(bool? bound, bool showDisabled = false)
        {
            var extEthernets = new List<ExternalAdapter>();

            extEthernets.AddRange(AddExternalAdapters("Msvm_ExternalEthernetPort", bound, showDisabled));

            if (WmiHelper.ClassExists(Scope, "Msvm_WiFiPort"))
                extEthernets.AddRange(AddExternalAdapters("Msvm_WiFiPort", bound, showDisabled));

            return extEthernets;
        }

        /// <summary>
        /// Returns the id of the switch an adapter is connected to. It gives
        /// NetworkSwitchId.NotConnectedSwitchId when there is no enabled connection, and null when
        /// the connected switch is not found.
        /// </summary>
        public NetworkSwitchId GetCurrentSwitchForConnection(ManagementObject adapter)
        {
            string connection;

            // Ignore disabled ports on GetCurrentSwitchForConnection() calls
            using (var eth = IsV2 ? GetEthernetPortAllocationSettingData(adapter) : null)
            {
                // A disabled port on the newer schema is treated as not connected.
                var portEnabled = true;
                if (IsV2 && eth != null)
                    portEnabled = (EnabledState)eth["EnabledState"] == EnabledState.Enabled;

                // The newer schema reads the connection from the adapter's allocation settings,
                // and the older schema from the adapter itself; a missing allocation setting on
                // the newer schema passes null in.
                connection = portEnabled ? VirtCommonHelper.GetConnection(IsV2, IsV2 ? eth : adapter) : null;
            }

            // No connection maps to the not-connected id rather than null.
            if (string.IsNullOrEmpty(connection)) return NetworkSwitchId.NotConnectedSwitchId;

            try
            {
                //We may connect to the V1 switch from our V2 code and uses V1-schema properties.
                ManagementObject sw;
                // On the newer schema the connection is the switch path itself. On the older
                // schema the connected object's SystemName is used as the switch Name in a lookup.
                if (IsV2)
                {
                    sw = CreateManagementObject(connection);
                }
                else
                {
                    using (var ethernetPortAllocationSettingData = CreateManagementObject(connection))
                    {
                        sw = GetSwitchById(ethernetPortAllocationSettingData.TryGetPropertyValue<string>("SystemName"));
                    }
                }
                using (sw)
                {
                    return GetSwitchId(sw);
                }
            }
            catch (ManagementException ex)
            {
                // A connection pointing to a switch that no longer exists yields null.
                if (ex.ErrorCode == ManagementStatus.NotFound) return null;
                throw;
            }
        }

        /// <summary>
        /// Returns the adapter's existing allocation setting data, or creates one from the defaults
        /// under the adapter's virtual system settings. Creation waits for the service call to
        /// finish before returning.
        /// </summary>
        internal ManagementObject GetOrCreateEthernetPortV2(ManagementObject adapter)
        {
            // An existing allocation setting data is returned directly; otherwise a new port
            // is created from the default settings.
            var peps = GetEthernetPortAllocationSettingData(adapter);
            if (peps != null) return peps;

            using (var parent = adapter.RetryGetFirstRelated("Msvm_VirtualSystemSettingData"))
            using (var vss = new VirtualSystemManagementService(adapter.Scope))
            using (var epasd = GetDefaultEthernetPortAllocationSettingData())
                return CreateManagementObject(vss.CreateEthernetPortV2Async(epasd, adapter, parent.ToString()).GetResult());
        }

        /// <summary>
        /// Finds the allocation setting data whose Parent is the given adapter path. The path is
        /// escaped before it goes into the WQL filter, and a null object or path gives null.
        /// </summary>
        internal ManagementObject GetEthernetPortAllocationSettingData(ManagementObject parentPort)
        {
            if (parentPort?.Path == null) return null;

            var result = Scope.GetFirstOrDefaultWmiObject(
                            "Msvm_EthernetPortAllocationSettingData",
                            string.Format("Parent = '{0}'", parentPort.Path.Path.EscapePath()));

            // The server part of the path is set to this host's system name so the object can be
            // reopened from its path.
            if (result != null) result.Path.Server = SystemName;

            return result;
        }

        /// <summary>
        /// A NotFound management error while building the id also yields null; other errors
        /// propagate.
        /// </summary>
        public static NetworkSwitchId GetSwitchId(ManagementObject sw)
        {
            try
            {
                // A null switch returns null rather than an id.
                return sw != null ? new NetworkSwitchId(sw) : null;
            }
            catch (ManagementException ex)
            {
                if (ex.ErrorCode == ManagementStatus.NotFound) return null;
                throw;
            }
        }

        /// <summary>
        /// Looks the switch up by its Name in the class for the current schema; GetFirstWmiObject
        /// is expected to return one match.
        /// </summary>
        private ManagementObject GetSwitchById(string switchId)
        {
            // The switch id is inserted into the WQL filter as-is.
            return Scope.GetFirstWmiObject(IsV2 ? "Msvm_VirtualEthernetSwitch" : "Msvm_VirtualSwitch",
                                           string.Format("Name='{0}'", switchId));
        }

        public ManagementObject GetSwitch(NetworkSwitchId switchId)
        {
            return GetSwitchById(switchId.Id);
        }

        /// <summary>
        /// Returns an id for every switch of the current schema's class; each switch object is
        /// disposed after its id is built.
        /// </summary>
        public IList<NetworkSwitchId> GetVirtualSwitches()
        {
            var switchIds = new List<NetworkSwitchId>();

            using (var virtualSwitches = Scope.GetWmiObjects(
                                                IsV2 ? "Msvm_VirtualEthernetSwitch" : "Msvm_VirtualSwitch",
                                                null))
            {
                foreach (ManagementObject virtualSwitch in virtualSwitches.Cast<ManagementObject>())
                {
                    using (virtualSwitch)
                    {
                        switchIds.Add(new NetworkSwitchId(virtualSwitch));
                    }
                }
            }

            return switchIds;
        }

        /// <summary>
        /// The switch's extensions in the order the switch applies them (its settings'
        /// ExtensionOrder).
        /// </summary>
        public NetworkExtension[] GetSwitchExtensions(NetworkSwitchId switchId)
        {
            var extensions = new List<NetworkExtension>();
            string[] order;
            using (var sw = GetSwitchById(switchId.Id))
            using (var sExtensions = sw.RetryGetRelated("Msvm_EthernetSwitchExtension"))
            using (var setting = sw.RetryGetFirstRelated("Msvm_VirtualEthernetSwitchSettingData", "Msvm_SettingsDefineState"))
            {
                foreach (ManagementObject sExtension in sExtensions.Cast<ManagementObject>())
                {
                    using (sExtension)
                    {
                        extensions.Add(new NetworkExtension(sExtension));
                    }
                }

                // Order entries are reduced to relative paths, so entries compare equal even if
                // their server or namespace parts differ. A missing ExtensionOrder becomes an
                // empty order, which puts all extensions last in enumeration order.
                order = (setting.TryGetPropertyValue<string[]>("ExtensionOrder") ?? new string[0])
                        .Select(p => new ManagementPath(p).RelativePath).ToArray();
            }

            // An extension the order does not name comes last.
            return extensions.OrderBy(e =>
            {
                // For example, order [B, A] with extensions [A, B, C] gives [B, A, C]; OrderBy is
                // stable, so extensions missing from the order keep their enumerated sequence.
                var i = Array.FindIndex(order, p => string.Equals(p, new ManagementPath(e.ObjectPath).RelativePath, StringComparison.OrdinalIgnoreCase));
                return i < 0 ? int.MaxValue : i;
            }).ToArray();
        }

        /// <summary>
        /// ModifySystemSettings
        /// </summary>
        private async Task ModifySystemSettings(ManagementBaseObject ethernetSwitchSetting)
        {
            // The setting object is sent as embedded text, so changes made to it before this call
            // are what the service applies.
            var switchSettingText = ethernetSwitchSetting.GetWmiText();

            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("ModifySystemSettings"))
            {
                inParams["SystemSettings"] = switchSettingText;

                await InvokeMethodAsync("ModifySystemSettings", inParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The new order replaces ExtensionOrder as given, so entries should be extension paths in
        /// the same form the setting already holds.
        /// </summary>
        public Task ReorderSwitchExtensionsAsync(ManagementObject sw, string[] newExtensionOrder)
        {
            using (var setting = sw.RetryGetFirstRelated(
                                            "Msvm_VirtualEthernetSwitchSettingData",
                                            "Msvm_SettingsDefineState"))
            {
                setting["ExtensionOrder"] = newExtensionOrder;

                return ModifySystemSettings(setting);
            }
        }

        public async Task<ManagementObject> RenameSwitchAsync(ManagementObject sw, string newSwitchName, string notes)
        {
            // The id is taken before renaming so the switch can be fetched again after the change,
            // since the name is what changes.
            var swId = GetSwitchId(sw);
            if (sw.IsVirtualizationV2NamespaceObject())
            {
                using (var ethernetSwitchSetting = sw.RetryGetFirstRelated(
                                                        "Msvm_VirtualEthernetSwitchSettingData",
                                                        "Msvm_SettingsDefineState"))
                {
                    ethernetSwitchSetting["ElementName"] = newSwitchName;
                    ethernetSwitchSetting["Notes"] = new[] { notes };

                    // The setting is saved and also passed to ModifySystemSettings before the
                    // switch is read again.
                    ethernetSwitchSetting.RetryPut();
                    await ModifySystemSettings(ethernetSwitchSetting);
                }

                return GetSwitchById(swId.Id);
            }

            // On the older schema the ElementName is written to the switch object itself, and
            // notes are not used.
            sw["ElementName"] = newSwitchName;
            sw.RetryPut();

            return GetSwitchById(swId.Id);
        }

        /// <summary>
        /// Callback used by both port traversals: the first argument is the switch port or its
        /// allocation settings, and the second is the connected host, adapter or Ethernet port
        /// object, which is disposed after the call.
        /// </summary>
        private delegate void ActionOnPortDelegate(ManagementObject port, ManagementObject ethPort);
        private delegate bool FilterReleatedConnectionsDelegate(ManagementObject portConnection, string hostPath);

        #endregion

        #region Internal types
        /// <summary>
        /// Nothing covers ports whose connection and parent match none of the known classes.
        /// </summary>
        public enum PortConnectionType
        {
            Nothing, Internal, External, VirtualMachine
        }

        /// <summary>
        /// Unknown stands for any port feature class not mapped by DeterminePortFeatureType.
        /// </summary>
        public enum PortFeatureType
        {
            Unknown,

            Acl,
            Bandwidth,
            Offload,
            Profile,
            Security,
            Vlan
        }

        internal enum SwitchFeatureType
        {
            Unknown,

            Bandwidth
        }

        /// <summary>
        /// The collected result of GetSwitchInformation; GetSwitchInfo copies Type, Settings and
        /// PortList into SwitchInfo, and SwitchFeatureList is not copied.
        /// </summary>
        private struct SwitchInformation
        {
            public SwitchSettings Settings;
            public SwitchConnectionType Type;
            public List<PortInfo> PortList;
            public List<SwitchFeatureType> SwitchFeatureList;
        }

        /// <summary>
        /// A value type whose FeatureList is a shared reference, so copies of a PortInfo share one
        /// list.
        /// </summary>
        public struct PortInfo
        {
            public PortConnectionType Type;
            public string ConnectedName;
            public List<PortFeatureType> FeatureList;
        }
        #endregion
    }
}
