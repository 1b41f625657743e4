/*
 * Holds, read-only, what editing a virtual machine needs: its version, generation, resource list,
 * replication settings mode and optional summary information.
 */
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Replication;
using System;
using System.Collections.Generic;

namespace LorreTro.Manager.Interfaces
{
    public class EditVmData
    {

        public EditVmData(Version version, VirtualSystemSubType generation, List<VmResources> resources, VmReplicationInfo replicationInfo = null, VmSummaryInformation summary = null)
        {
            Version = version;
            Generation = generation;
            Resources = resources;
            // When no replication info is given, the mode is Disabled.
            ReplicationSettingsMode = replicationInfo?.Mode ?? ReplicationSettingsMode.Disabled;
            SummaryInformation = summary;
        }

        public Version Version { get; }

        public VirtualSystemSubType Generation { get; }

        public List<VmResources> Resources { get; }

        public ReplicationSettingsMode ReplicationSettingsMode { get; }

        public VmSummaryInformation SummaryInformation { get; }
    }
}
