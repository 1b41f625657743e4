/*
 * Turns an integration component operational status into display text, with spaced wording for the
 * two-word states and the enum's own text for anything not listed.
 */
using System.Diagnostics.CodeAnalysis;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    public static class VmIntegrationComponentOperationalStatusExt
    {
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static string AsString(this VmIntegrationComponentOperationalStatus status)
        {
            switch (status)
            {
                case VmIntegrationComponentOperationalStatus.Ok:
                    return "OK";
                case VmIntegrationComponentOperationalStatus.Error:
                    return "Error";
                case VmIntegrationComponentOperationalStatus.NoContact:
                    return "No Contact";
                case VmIntegrationComponentOperationalStatus.LostCommunication:
                    return "Lost Communication";
                case VmIntegrationComponentOperationalStatus.Disabled:
                    return "Disabled";
                case VmIntegrationComponentOperationalStatus.ApplicationCritical:
                    return "ApplicationCritical";
            }
            // Values not listed above fall through to Enum.ToString, which gives the member name
            // or, for a value outside the enum, its number as text.
            return status.ToString();
        }
    }
}
