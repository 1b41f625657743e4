/*
 * Declares read access to stored infrastructure data, meaning VM groups, host data and tenant
 * lists, plus rendering a list of VM ids as one string.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using LorreTro.VirtualFirewall.CommonDataTypes;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    public interface IInfrastructureStorage : IVMNamesResolver
    {
        List<VMGroup> GetVMGroups();
        List<CommonDataTypes.VirtualizationObjectsData.HostData> GetHostsList();
        List<TenantInfo> GetTenants(bool includeGlobal = false);
    }

    public interface IVMNamesResolver
    {
        string GetVMNamesString(List<Guid> vmIdList);
    }
}
