/*
 * Joins every key of ExtensionDefault.defaultExtensionDict with commas, for example
 * "7z,386,3GR,...", with no trailing comma.
 */
using System.Collections.Generic;
using System.Text;

namespace LorreTro.CommonHelpers
{
    public static class DefaultAppliocationSetting
    {
               public static string DefaultConfigExtension()
        {
            StringBuilder sbDefVal = new StringBuilder();
            foreach (var keyValue in ExtensionDefault.defaultExtensionDict)
            {
                sbDefVal = sbDefVal.Append(keyValue.Key).Append(',');
            }
            // Drops the final comma; an empty dictionary would make Length - 1 negative and Remove
            // would throw.
            sbDefVal = sbDefVal.Remove(sbDefVal.Length - 1, 1);
            return sbDefVal.ToString();
        }
    }
}
