/*
 * Client-side wrapper over the management WCF service: each public method hands one proxy
 * operation, as a lambda, to the inherited Use, and reshapes arguments where the proxy's signature
 * differs (sequences copied to lists, schedules packed and unpacked, group and tenant objects
 * spread into fields). CreateClient builds the net.tcp proxy from connection settings and chooses
 * one of three ways to authenticate: explicit Windows credentials, the caller's own Windows
 * identity, or a custom-user login sent after the channel opens. Operations that licensing can
 * refuse catch every exception and hand it to CheckForLicenseException, which always throws.
 * SendVMIPData is the one operation that bypasses Use and goes through a separate internal-service
 * client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
using LorreTro.VirtualFirewall.WCFClientHelper.ManagementServiceReference;

namespace LorreTro.VirtualFirewall.WCFClientHelper
{
    /// <summary>
    /// The reboot, schedule and AV-update members below are grouped under their own regions but
    /// share the same Use pattern and connection settings as every other member.
    /// </summary>
    public class ManagementServiceClient : ServiceClientBase<ManagementWCFServiceClient>, IScheduleManager, IRebootManagerConsole
    {
        /// <summary>
        /// Static and not readonly, so these values are shared by every instance, and a change
        /// affects each binding built afterwards; 0,5,0 is five minutes and 0,40,0 is forty
        /// minutes.
        /// </summary>
        protected static TimeSpan ConnectionOperationsTimeout = new TimeSpan(0,5,0);
        protected static TimeSpan InactivityTimeout = new TimeSpan(0,40,0);

        /// <summary>
        /// Only stores the settings; no channel is opened here, so a bad host name or bad
        /// credentials surface on the first call that needs the proxy, not in the constructor.
        /// </summary>
        public ManagementServiceClient(ManagementServiceConnectionSettings settings)
        {
            ConnectionSettings = settings;
        }

        /// <summary>
        /// Overrides the base class's factory. It returns an already opened proxy, and for custom
        /// users one that has already logged in, or it throws.
        /// </summary>
        protected override ManagementWCFServiceClient CreateClient(HostConnectionSettings settings)
        {
            // The cast requires the settings object to be a ManagementServiceConnectionSettings;
            // any other HostConnectionSettings subtype throws InvalidCastException before anything
            // is built.
            var connectionSettings = (ManagementServiceConnectionSettings) settings;

            ManagementWCFServiceClient result = null;

            WindowsIdentity.GetCurrent();
            var identity = EndpointIdentity.CreateUpnIdentity(string.Empty);
            EndpointAddress address = new EndpointAddress(new Uri(string.Format("net.tcp://{0}:8789/ManagementWCFService", settings.HostName)), identity);
            // Open, close and send are each limited to five minutes, while ReceiveTimeout gets the
            // forty-minute value. 33554432 bytes is 32 MiB; in buffered mode WCF requires
            // MaxBufferSize to equal MaxReceivedMessageSize, so the two must be changed together.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport)
            { 
                CloseTimeout = ConnectionOperationsTimeout,
                OpenTimeout = ConnectionOperationsTimeout,
                ReceiveTimeout = InactivityTimeout,
                SendTimeout = ConnectionOperationsTimeout,
                TransferMode = TransferMode.Buffered,
                MaxBufferSize = 33554432,
                MaxReceivedMessageSize = 33554432
            };

            // Explicit Windows credentials are used only when a user name is given and the user is
            // not a custom user. A custom user's name and password are not Windows credentials, so
            // they are sent later through LoginCustomUser instead.
            if ((!string.IsNullOrEmpty(settings.UserName)) && (!connectionSettings.IsCustomUser))
            {
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                result = new ManagementWCFServiceClient(binding, address);
                result.ClientCredentials.Windows.ClientCredential.UserName = settings.UserName;
                result.ClientCredentials.Windows.ClientCredential.Password = settings.Password;
            }
            else
            {
                // No credentials are set here, so the binding's default Windows transport
                // credential is used, which authenticates as the identity of the calling process.
                result = new ManagementWCFServiceClient(binding, address);
            }
            // Applies in both branches: the service may act as this Windows identity on its own
            // machine, but Impersonation does not let it delegate the identity to further
            // machines.
            result.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            
            // The channel is opened before the login below so that the login travels over the
            // already authenticated transport; an open failure throws here, before any login
            // attempt.
            result.Open();


            if (connectionSettings.IsCustomUser)
            {
                // The login sends settings.Password as it is stored in the settings; a false
                // result becomes LoginFailedException carrying the user name, so the caller never
                // receives a proxy that failed to log in.
                if (!result.LoginCustomUser(settings.UserName, connectionSettings.TenantName, settings.Password))
                {
                    throw new LoginFailedException(settings.UserName);
                }
            }

            return result;
        }

        #region IManagementConsole Members

        /// <summary>
        /// Each sequence is copied with ToList because the proxy takes List parameters; the copy
        /// happens when the lambda runs, so a deferred query is evaluated then. A null sequence
        /// stays null rather than becoming an empty list, so the service sees the same null or
        /// empty distinction the caller passed.
        /// </summary>
        public bool AddIPRule( Guid vmId, Guid ruleId, string ruleName, string ruleDescription, RuleAction action, TrafficDirection direction,
        Protocol protocol, IEnumerable<IPAddressEndpoint> ipAddresses, IEnumerable<Guid> remoteVMIds, IEnumerable<MACAddressEndpoint>  macAddresses,
        IEnumerable<Port> localPorts, IEnumerable<Port> remotePorts, TargetAddressType targetAddressType, bool applyNow)
        {
            return Use(InternalClient => InternalClient.AddIPRule(vmId, ruleId, ruleName, ruleDescription, action, direction, protocol,
                                                                  ipAddresses != null ? ipAddresses.ToList() : null,
                                                                  remoteVMIds != null ? remoteVMIds.ToList() : null,
                                                                  macAddresses != null ? macAddresses.ToList() : null,
                                                                  localPorts != null ? localPorts.ToList() : null,
                                                                  remotePorts != null ? remotePorts.ToList() : null,
                                                                  targetAddressType, applyNow));
        }

        public bool AddARPRule(Guid vmId, Guid ruleId, string ruleName, string ruleDescription, RuleAction action, TrafficDirection direction,
        IEnumerable<IPAddressEndpoint> ipAddresses, IEnumerable<Guid> remoteVMIds, IEnumerable<MACAddressEndpoint> macAddresses, bool applyNow)
        {
            return Use(InternalClient => InternalClient.AddARPRule(vmId, ruleId, ruleName, ruleDescription, action, direction,
                                                                  ipAddresses != null ? ipAddresses.ToList() : null,
                                                                  remoteVMIds != null ? remoteVMIds.ToList() : null,
                                                                  macAddresses != null ? macAddresses.ToList() : null, 
                                                                  applyNow));
        }

        /// <summary>
        /// Unlike AddIPRule, a null rulesSet is not passed through: the List constructor throws
        /// ArgumentNullException when the lambda runs.
        /// </summary>
        public bool AddRulesRange(IEnumerable<Rule> rulesSet)
        {
            return
                Use(
                    InternalClient =>
                    InternalClient.AddRulesRange(new List<Rule>(rulesSet)));
        }

        public bool RemoveRule(Guid ruleId, bool applyNow)
        {
            return Use(InternalClient => InternalClient.RemoveRule(ruleId, applyNow));
        }

        /// <summary>
        /// The list is passed as given, without a copy, so the caller's instance is what gets
        /// serialized.
        /// </summary>
        public bool RemoveRulesRange(List<Guid> ruleIds, bool applyNow)
        {
            return Use(InternalClient => InternalClient.RemoveRulesRange(ruleIds, applyNow));
        }

        /// <summary>
        /// The nullable enum parameters and null sequences are forwarded unchanged as null,
        /// together with the id and applyNow, so the service receives exactly which values the
        /// caller left out.
        /// </summary>
        public bool ChangeRule(Guid ruleId, string ruleName, string ruleDescription, RuleAction? action, TrafficDirection? direction,
                               Protocol? protocol,
                               IEnumerable<IPAddressEndpoint> ipAddresses, IEnumerable<Guid> remoteVMIds, IEnumerable<MACAddressEndpoint> macAddresses, IEnumerable<Port> localPorts,
                               IEnumerable<Port> remotePorts, TargetAddressType? targetAddressType, bool applyNow)
        {
            return
                Use(
                    InternalClient =>
                    InternalClient.ChangeRule(ruleId, ruleName, ruleDescription, action, direction, protocol, ipAddresses != null
                                                                                                                   ? ipAddresses.ToList()
                                                                                                                   : null,
                                              remoteVMIds != null ? remoteVMIds.ToList() : null, macAddresses != null ? macAddresses.ToList() : null,
                                              localPorts != null ? localPorts.ToList() : null, remotePorts != null ? remotePorts.ToList() : null,
                                              targetAddressType, applyNow));
        }

        public List<Rule> GetVMRules(Guid vmId)
        {
            return Use(InternalClient => InternalClient.GetVMRules(vmId));
        }

        public VMSettings GetVMSettings(Guid vmId)
        {
            return Use(InternalClient => InternalClient.GetVMSettings(vmId));
        }

        /// <summary>
        /// Every exception goes to CheckForLicenseException, which always throws, so the initial
        /// false is never returned through the catch path: a caller gets the proxy's result or an
        /// exception.
        /// </summary>
        public bool SetVMSettings(Guid vmId, VMSettings settings)
        {
            var result = false;
            try
            {
                result = Use(InternalClient => InternalClient.SetVMSettings(vmId, settings));
            }
            catch (Exception ex)
            {
                // A licensing fault comes out as LicenseNeedException and any other exception is
                // rethrown, so callers can handle the licensing case by its own type.
                CheckForLicenseException(ex);
            }
            return result;
        }

        public VMLanEndpointInformation GetVMLANEndpointInformation(Guid vmId)
        {
            return Use(InternalClient => InternalClient.GetVMEndpointInfo(vmId));
        }

        public List<VMGroup> GetTenantVMGroups(Guid ownerId)
        {
            return Use( InternalClient => InternalClient.GetVMGroups(ownerId) );
        }

        public VMGroup GetVMGroup(Guid groupId)
        {
            return Use( InternalClient => InternalClient.GetVMGroup(groupId) );
        }

        public List<Guid> GetVMGroupMembers(Guid groupId)
        {
            return Use( InternalClient => InternalClient.GetVMGroupMembers(groupId) );
        }

        /// <summary>
        /// The proxy expects name before ownerId, unlike this method's order; both the owner id and
        /// the name are Guid and string, so the compiler would not catch a swap of owner id with
        /// another Guid argument elsewhere, and the order here must be kept.
        /// </summary>
        public void AddVMGroup(Guid ownerId, string name, string description)
        {
            Use(delegate(ManagementWCFServiceClient InternalClient)
                {
                    InternalClient.AddVMGroup(name, ownerId, description);
                });
        }

        public void RemoveVMGroup(Guid groupId)
        {
            Use(delegate(ManagementWCFServiceClient InternalClient)
            {
                InternalClient.RemoveVMGroup(groupId);
            });
        }

        /// <summary>
        /// Only Id, Name and Description are sent, so other members of the group object are
        /// ignored; a null group throws NullReferenceException when the lambda runs.
        /// </summary>
        public void ChangeVMGroup(VMGroup group)
        {
            Use(delegate(ManagementWCFServiceClient InternalClient)
            {
                InternalClient.ChangeVMGroup(group.Id, group.Name, group.Description);
            });
        }

        public VMCommonInformation GetCommonVMInfo(Guid vmId)
        {
            return Use(InternalClient => InternalClient.GetVMCommonInfo(vmId) );
        }


        public List<Guid> GetVMGroupList(Guid vmId)
        {
            return Use( InternalClient => InternalClient.GetVMGroupList(vmId) );
        }

        public void SetVMGroupList(Guid vmId, List<Guid> groupList)
        {
            Use(delegate(ManagementWCFServiceClient InternalClient)
            {
                InternalClient.SetVMGroupList(vmId, groupList);
            });
        }

        public List<RuleGroup> GetRuleTemplates(Guid ownerId)
        {
            // Rule templates are rule groups of type Template.
            return Use( InternalClient => InternalClient.GetRuleGroups(ownerId, RuleGroup.RuleGroupType.Template) );
        }

        /// <summary>
        /// Calls the general rule-group operation by id; nothing here checks that the group is of
        /// type Template, and the same holds for RemoveRuleTemplate and ChangeRuleTemplate.
        /// </summary>
        public RuleGroup GetRuleTemplate(Guid Id)
        {
            return Use( InternalClient => InternalClient.GetRuleGroup(Id) );
        }

        public void AddRuleTemplate(Guid ownerId, string name, string description)
        {
            Use(delegate(ManagementWCFServiceClient InternalClient)
            {
                // The group is created with type Template so that GetRuleTemplates lists it.
                InternalClient.AddRuleGroup(name, description, ownerId, RuleGroup.RuleGroupType.Template);
            });
        }

        public void RemoveRuleTemplate(Guid Id)
        {
            Use(delegate(ManagementWCFServiceClient InternalClient)
            {
                InternalClient.RemoveRuleGroup(Id);
            });
        }

        public void ChangeRuleTemplate(RuleGroup template)
        {
            Use(delegate(ManagementWCFServiceClient InternalClient)
            {
                InternalClient.ChangeRuleGroup(template.Id, template.Name, template.Description);
            });
        }


        /// <summary>
        /// The timeout is forwarded to the service unchanged; its unit is not set on this side.
        /// </summary>
        public List<VMInformationDto> GetVMs(Guid hostId, int timeout)
        {
            return Use(InternalClient => InternalClient.GetVMs(hostId, timeout) );
        }

        /// <summary>
        /// Returns information about VMs activity state
        /// </summary>
        /// <param name="vmIDs">List of target VM IDs</param>
        public Dictionary<Guid, VMState> GetVMStates(List<Guid> vmIDs)
        {
            return Use(InternalClient => InternalClient.GetVMStates(vmIDs));
        }

        /// <summary>
        /// Connects to the management host and gets current states for the VM
        /// </summary>
        /// <param name="vmId">VM ID to test</param>
        public VMState GetVMState(Guid vmId)
        {
            return Use(InternalClient => InternalClient.GetVMState(vmId));
        }

        /// <summary>
        /// Sets AV protection VM State as enabled
        /// </summary>
        /// <param name="vmId">VMId</param>
        /// <param name="newState">Is AV protection state is enabled for the VM</param>
        public void SetAVCheckState(Guid vmId, bool newState)
        {
            // The proxy result is discarded; failures surface only as exceptions, with licensing
            // faults converted as in SetVMSettings.
            try
            {
                Use(InternalClient => InternalClient.SetVMAVState(vmId, newState));
            }
            catch (Exception ex)
            {
                CheckForLicenseException(ex);
            }
        }

        /// <summary>
        /// Sets Monitoring VM State as enabled
        /// </summary>
        /// <param name="vmId">VMId</param>
        /// <param name="newState">Is Monitoring VM State is enabled for the VM</param>
        public bool SetMonitoringState(Guid vmId, bool newState)
        {
            var result = false;
            try
            {
                result = Use(InternalClient => InternalClient.SetVMMonitoringState(vmId, newState));
            }
            catch (Exception ex)
            {
                CheckForLicenseException(ex);
            }
            return result;
        }

        /// <summary>
        /// Sets VM states for multiple VMs
        /// </summary>
        /// <param name="states">dictionary: key - VM ID, value - new state</param>
        /// <param name="stateType">what kind of state we change (AntiVirus or monitoring)</param>
        public void SetVMRangeState(Dictionary<Guid, bool> states, VMStates stateType)
        {
            // All entries of the dictionary go in one call, and stateType selects which kind of
            // state the boolean values set.
            try
            {
                Use(InternalClient => InternalClient.SetVMRangeState(states, stateType));
            }
            catch (Exception ex)
            {
                CheckForLicenseException(ex);
            }
        }

        public List<VirtualMachineStatus> GetVirtualMachineStatusList(Guid hostId)
        {
            return Use(InternalClient => InternalClient.GetVirtualMachineStatusList(hostId));
        }

        public List<VFWEvent> GetLogRecords(Guid vmId)
        {
            return Use(InternalClient => InternalClient.GetFilteringEvents(vmId));
        }

        /// <summary>
        /// Overload of GetLogRecords mapped to a different proxy operation that takes a start date
        /// and a maximum count; the overload without them calls GetFilteringEvents.
        /// </summary>
        public List<VFWEvent> GetLogRecords(Guid vmId, DateTime startDate, int maxCount)
        {
            return Use(InternalClient => InternalClient.GetFilteringEventsWithParameters(vmId, startDate, maxCount));
        }

        public IEnumerable<IDSEvent> GetIDSLog(Guid vmId)
        {
            return Use(InternalClient => InternalClient.GetIDSLog(vmId));
        }

        public IEnumerable<IDSEvent> GetIDSLog(Guid vmId, DateTime startDate, DateTime endDate, int priority, int maxCount)
        {
            return Use(InternalClient => InternalClient.GetIDSLogWithFilter(vmId, startDate, endDate, priority, maxCount));
        }

        public List<HostConnectionSettings> GetMonitoredHostsList()
        {
            return Use(InternalClient => InternalClient.GetMonitoredHostsList());
        }

        public void AddHostsToMonitoring(List<HostConnectionSettings> newHostSettings)
        {
            Use(InternalClient => InternalClient.AddHostsToMonitoring(newHostSettings));
        }

        /// <summary>
        /// Sets new monitored hosts list
        /// </summary>
        /// <param name="newHostsList">New monitored hosts list</param>
        public void SetMonitoredHostsList(List<HostConnectionSettings> newHostsList)
        {
            Use(InternalClient => InternalClient.SetMonitoredHostsList(newHostsList));
        }

        /// <summary>
        /// Removes specified hostId from monitored hosts list, if it exists in the list
        /// </summary>
        /// <param name="hostId">Host ID to remove</param>
        public void RemoveMonitoredHost(Guid hostId)
        {
            Use(InternalClient => InternalClient.RemoveMonitoredHost(hostId));
        }

        /// <summary>
        /// Returns hosts list from the management service
        /// </summary>
        /// <returns>Hosts list</returns>
        public List<HostData> GetHostsList()
        {
            return Use(InternalClient => InternalClient.GetHostsList());
        }

        /// <summary>
        /// The same service operation that CreateClient calls right after opening, exposed here to
        /// run again over the proxy Use supplies.
        /// </summary>
        public bool LoginCustomUser(string userName, string tenantName, string pswdHash)
        {
            return Use(InternalClient => InternalClient.LoginCustomUser(userName, tenantName, pswdHash));
        }

        public TenantInfo GetTenantInfo(Guid tenantId)
        {
            return Use(InternalClient => InternalClient.GetTenantInfo(tenantId));
        }

        public List<TenantInfo> GetTenantsList()
        {
            return Use(InternalClient => InternalClient.GetAllTenants());
        }

        /// <summary>
        /// Only Name, Id and VirtualMachines are sent, while ChangeTenant passes the whole
        /// TenantInfo object.
        /// </summary>
        public void AddTenant(TenantInfo newTenant)
        {
            Use(InternalClient => InternalClient.AddTenant(newTenant.Name, newTenant.Id, newTenant.VirtualMachines));
        }

        public void ChangeTenant(TenantInfo newTenant)
        {
            Use(InternalClient => InternalClient.ChangeTenant(newTenant));
        }

        public void RemoveTenant(Guid tenantId)
        {
            Use(InternalClient => InternalClient.RemoveTenant(tenantId));
        }

        public void SetTenantUserPermissions(Guid tenantId, List<UserPermissions> permissions)
        {
            Use(InternalClient => InternalClient.SetUserPermissions(tenantId, permissions));
        }

        public List<UserPermissions> GetTenantUsers(Guid tenantId)
        {
            return Use(InternalClient => InternalClient.GetTenantUsers(tenantId));
        }

        public List<CustomUser> GetAllUsers()
        {
            return Use(InternalClient => InternalClient.GetAllUsers());
        }

        public Dictionary<Guid, UserPermissions> GetUserPermissions()
        {
            return Use(InternalClient => InternalClient.GetUserPermissions());
        }

        public void AddUser(CustomUser newUser, string pswdHash)
        {
            Use(InternalClient => InternalClient.AddUser(newUser, pswdHash));
        }

        public void RemoveUser(Guid userId)
        {
            Use(InternalClient => InternalClient.RemoveUser(userId));
        }

        public void SetUserPassword(Guid userId, string passwordHash)
        {
            Use(InternalClient => InternalClient.SetUserPassword(userId, passwordHash));
        }

        /// <summary>
        /// The schedule is converted with Pack before sending, and GetSchedules converts back with
        /// Unpack, so the two must stay paired; a null schedule throws NullReferenceException
        /// inside the lambda.
        /// </summary>
        public bool SetSchedule(Schedule schedule)
        {
            return Use(InternalClient => InternalClient.SetSchedule(schedule.Pack()));
        }

        public bool RemoveSchedule(Guid scheduleId)
        {
            return Use(InternalClient => InternalClient.RemoveSchedule(scheduleId));
        }

        public List<Schedule> GetSchedules()
        {
            // Asks for the schedules under Constants.AllMachinesId and unpacks each returned item
            // into a Schedule, all inside the lambda, so the list is complete before Use returns.
            return Use(InternalClient => InternalClient.GetSchedules(Constants.AllMachinesId).Select(o => Schedule.Unpack(o)).ToList());
        }

        /// <summary>
        /// The proxy takes objectId and isTargetHost before the command, the reverse of this
        /// signature. The empty initial value is not returned on failure, since the catch always
        /// throws.
        /// </summary>
        public string PushAVCommand(AVActionType avCommand, Guid objectId, bool isTargetHost)
        {
            var result = string.Empty;
            try
            {
                result = Use(InternalClient => InternalClient.PushAVCommand(objectId, isTargetHost, avCommand));
            }
            catch (Exception ex)
            {
                CheckForLicenseException(ex);
            }
            return result;
        }

        public IEnumerable<AVLogRecord> GetAVLogs(Guid targetId, int count)
        {
            return Use(InternalClient => InternalClient.GetAVLogs(targetId, count));
        }

        /// <summary>
        /// The install flag picks between installing and its opposite in the same proxy call;
        /// licensing faults are converted as elsewhere.
        /// </summary>
        public void InstallAPAgent(Guid targetId, bool install)
        {
            try
            {
                Use(InternalClient => InternalClient.InstallApAgent(targetId, install));
            }
            catch (Exception ex)
            {
                CheckForLicenseException(ex);
            }
        }

        public List<QuarantineStorageRecord> GetQuarantineLog(Guid targetId)
        {
            return Use(InternalClient => InternalClient.GetAPLog(targetId));
        }
        
        public ApStatus GetApStatus(Guid targetId)
        {
            return Use(InternalClient => InternalClient.GetApStatus(targetId));
        }

        public List<APStatusRecord> GetAPStatusRecord(Guid targetId)
        {
            return Use(InternalClient => InternalClient.GetAPStatusRecords(targetId));
        }


        /// <summary>
        /// typeId is forwarded as an int, so this code does not check it against any set of values.
        /// </summary>
        public void QuarantineAction(QuarantineStorageRecord record, int typeId)
        {
            Use( InternalClient => InternalClient.QuarantineAction(record, typeId) );
        }

        #region AvUpdateManager stuff
        /// <summary>
        /// Written as an anonymous delegate instead of a lambda, which works the same way with Use;
        /// the policy is sent through SetAVPolicy.
        /// </summary>
        public void SavePolicy(UpdatePolicyDeferredWork policy)
        {
            Use(delegate(ManagementWCFServiceClient InternalClient)
            {
                InternalClient.SetAVPolicy(policy);
            });
        }

        public UpdatePolicyDeferredWork GetPolicy()
        {
            return Use(InternalClient => InternalClient.GetPolicy());
        }
        #endregion

        #region RebootManagerConsole stuff
        public VMRebootScheduler GetRebootScheduler(Guid vm)
        {
            return Use(InternalClient => InternalClient.GetRebootScheduler(vm));
        }

        public void UpdateRebootStatus(Guid vmId, RebootRequired? rebootStatus, DateTime? dTime)
        {
            Use(InternalClient => InternalClient.UpdateRebootStatus(vmId, rebootStatus, dTime));
        }

        public VMStatusEnum GetVMStatus(Guid vmId)
        {
            return Use(InternalClient => InternalClient.GetVMStatus(vmId));
        }

        public HostDefinitionsInfo GetHostDefinitionsInfo(Guid hostId)
        {
            return Use(InternalClient => InternalClient.GetHostDefinitionsInfo(hostId));
        }
#region AV Update Settings

        public AVUpdateSettings GetAVUpdateSettings()
        {
            return Use(InternalClient => InternalClient.GetAVUpdateSettings());
        }

        public void SetAVUpdateSettings(AVUpdateSettings avSettings)
        {
            Use(InternalClient => InternalClient.SetAVUpdateSettings(avSettings));
        }

        /// <summary>
        /// A new InternalServiceClient is built from this instance's ConnectionSettings on every
        /// call, so it uses the same host and credentials but none of the connection settings from
        /// this class's binding.
        /// </summary>
        public void SendVMIPData(Dictionary<Guid, List<IPAddress>> ipData)
        {
            // The management contract has no operation for it: the IP data goes to the internal
            // service of the same management server.
            new InternalServiceClient(ConnectionSettings).SendVMIPData(ipData);
        }

#endregion // AV Update Settings

        #endregion // RebootManagerConsole stuff

        public LicenseSummaryInformation GetLicenseInformation()
        {
            return Use(InternalClient => InternalClient.GetLicenseInformation());
        }

        public List<LicensePublicInformation> GetInstalledLicenses()
        {
            return Use(InternalClient => InternalClient.GetInstalledLicenses());
        }

        public bool InstallLicense(string licenseContent)
        {
            return Use(InternalClient => InternalClient.InstallLicense(licenseContent));
        }

        public void SetSyslogSettings(SyslogSettings settings)
        {
            Use(InternalClient => InternalClient.SetSyslogSettings(settings));
        }

        public SyslogSettings GetSyslogSettings()
        {
            return Use(InternalClient => InternalClient.GetSyslogSettings());
        }

        public void SetManagementServersList(List<string> hostList)
        {
            Use(InternalClient => InternalClient.SetManagementServersList(hostList));
        }

        public List<string> GetManagementServersList()
        {
            return Use(InternalClient => InternalClient.GetManagementServersList());
        }

        /// <summary>
        /// maxConnections defaults to 0 and is forwarded unchanged; the raw byte array from the
        /// proxy is returned without being parsed here.
        /// </summary>
        public byte[] QueryConnections(ConnectionsTableRequest request, int maxConnections = 0)
        {
            return Use(InternalClient => InternalClient.QueryConnections(request, maxConnections));
        }

        public List<AuditEvent> GetAuditEvents(DateTime startDate, DateTime endDate)
        {
            return Use(InternalClient => InternalClient.GetAuditEvents(startDate, endDate));
        }

        public SmtpServerSettings GetSmtpServerSettings(Guid id)
        {
            return Use(InternalClient => InternalClient.GetSmtpServerSettings(id));
        }

        public void SaveSmtpServerSettings(SmtpServerSettings data)
        {
            Use(InternalClient => InternalClient.SaveSmtpServerSettings(data));
        }

        /// <summary>
        /// Never returns normally: a FaultException&lt;ExceptionDetail&gt; whose Detail.Type names
        /// LicenseNeedException, compared case-insensitively with the type's full name, becomes a
        /// new local LicenseNeedException. Any other exception, including faults of other types, is
        /// rethrown. Such detail faults arrive when the service includes exception details in its
        /// faults.
        /// </summary>
        private void CheckForLicenseException(Exception ex)
        {
            var faultException = ex as FaultException<ExceptionDetail>;
            if (faultException != null)
            {
                // A service-side LicenseNeedException reaches the client only as its type name in
                // the fault detail, so matching the name is the only way to recognise it.
                if (string.Compare(faultException.Detail.Type, typeof (LicenseNeedException).FullName, true) == 0)
                {
                    throw new LicenseNeedException();
                }
            }
            throw ex;
        }

        /// <summary>
        /// Makes a service round trip through Use, so a connection or login failure surfaces here
        /// as an exception.
        /// </summary>
        public void PingServer()
        {
            Use(InternalClient => InternalClient.PingServer());
        }
        #endregion
    }
}
