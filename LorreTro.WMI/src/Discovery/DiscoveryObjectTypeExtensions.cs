/*
 * Helpers for DiscoveryObjectType flags: a membership test in which Any matches every type, and
 * display text that maps Any to "Unknown", ClusterNode to "Cluster Node" and any other value to
 * its enum name.
 */
using LorreTro.WMI;

namespace LorreTro.WMI.Discovery {
    
    public static class DiscoveryObjectTypeExtensions {
   
        public static bool ContainsObjectType(this DiscoveryObjectType objectTypes, DiscoveryObjectType objectType) {
            return objectTypes == DiscoveryObjectType.Any || (objectTypes & objectType) != 0;
        }

        public static string AsString(this DiscoveryObjectType objectType) {
            switch (objectType) {
                case DiscoveryObjectType.Any:
                    return @"Unknown";
                case DiscoveryObjectType.ClusterNode:
                    return @"Cluster Node";
                default:
                    return objectType.ToString();
            }
        }
    }
}
