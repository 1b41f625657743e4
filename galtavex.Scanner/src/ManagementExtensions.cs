/*
 * Reads a named property of a WMI object and casts it to T.
 */
using System.Management;

namespace LorreTro.Scanner
{
    static class ManagementExtensions
    {
        public static T Get<T>(this ManagementBaseObject mbo, string prop)
        {
            return (T)mbo[prop];
        }
    }
}
