/*
 * Shared constant names, provider and database defaults, and two sentinel GUIDs.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class Constants
    {
        /// <summary>
        /// The two sentinel ids differ only in their last hex digit, and the Guid fields below are
        /// parsed from these strings when the class is first used.
        /// </summary>
        public const string AllMachinesIdString = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
        public const string AllTemplatesIdString = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFE";

        public const string AllMachines = "All";

        public const string GlobalNodeName = "Global";
        public const string TemplatesNodeName = "Templates";
        public const string TenantsNodeName = "Tenants";

        public const string FilteredReasonName = "Filtered";

        public const string DefaultProvider = "System.Data.SqlClient";

        public const string DatabaseDefaultName = "vFirewall";

        public static Guid AllMachinesId = Guid.Parse(AllMachinesIdString);
        public static Guid AllTemplatesId = Guid.Parse(AllTemplatesIdString);

        public const double OverLicenses = 1.2;

        public const string ProductName = "galtavex Cloud Security for Hyper-V";
    }
}
