using System;
using System.IO;
using System.Management;
using Microsoft.Win32;
using LorreTro.Helpers;

namespace LorreTro.WMI
{
    /// <summary>
    /// Reads and writes values in one registry hive of a remote host through the WMI StdRegProv
    /// class. Every call opens a new management class, and a non-zero return code is thrown as an
    /// InvalidOperationException.
    /// </summary>
    public class StdRegProv
    {
        private ManagementScope Scope { get; }
        private RegistryHive Hive { get; }

        public StdRegProv(ManagementScope scope, RegistryHive registryHive)
        {
            // The hive is fixed for the lifetime of the instance; a different hive needs a new
            // instance.
            Scope = scope.GetScope(WmiConnectionType.CimV2);
            Hive = registryHive;
        }


        public byte[] GetBinaryValue(string regkey, string valueName)
        {
            return GetValue<byte[]>(WmiMethodName.GetBinaryValue, WmiPropertyName.uValue, regkey, valueName);
        }

        public UInt32 GetDwordValue(string regkey, string valueName)
        {
            return GetValue<UInt32>(WmiMethodName.GetDWORDValue, WmiPropertyName.uValue, regkey, valueName);
        }

        public string GetExpandedStringValue(string regkey, string valueName)
        {
            return GetValue<string>(WmiMethodName.GetExpandedStringValue, WmiPropertyName.sValue, regkey, valueName);
        }

        public string[] GetMultiStringValue(string regkey, string valueName)
        {
            return GetValue<string[]>(WmiMethodName.GetMultiStringValue, WmiPropertyName.sValue, regkey, valueName);
        }

        public string GetStringValue(string regkey, string valueName)
        {
            return GetValue<string>(WmiMethodName.GetStringValue, WmiPropertyName.sValue, regkey, valueName);
        }

        public UInt64 GetQwordValue(string regkey, string valueName)
        {
            return GetValue<UInt64>(WmiMethodName.GetQWORDValue, WmiPropertyName.uValue, regkey, valueName);
        }

        public ManagementBaseObject GetSecurityDecsriptor(string regkey, string valueName)
        {
            return GetValue<ManagementBaseObject>(WmiMethodName.GetSecurityDecsriptor, WmiPropertyName.Descriptor, regkey, valueName);
        }

        /// <summary>
        /// The names of the key's subkeys.
        /// </summary>
        public string[] EnumKey(string regkey)
        {
            using (var managementClass = WmiHelper.CreateManagementClass(Scope, "StdRegProv"))
            using (var inParams = managementClass.RetryGetMethodParameters(WmiMethodName.EnumKey.ToString()))
            {
                inParams[WmiPropertyName.hDefKey.ToString()] = (UInt32)Hive;
                inParams[WmiPropertyName.sSubKeyName.ToString()] = regkey;
                using (var outParams = InvokeMethod(managementClass, WmiMethodName.EnumKey.ToString(), inParams, KeyValueNameToString(regkey, string.Empty)))
                {
                    return outParams.TryGetPropertyValue<string[]>(WmiPropertyName.sNames.ToString(), false) ?? new string[0];
                }
            }
        }

        public void SetBinaryValue(string regkey, string valueName, byte[] value)
        {
            SetValue(WmiMethodName.SetBinaryValue, WmiPropertyName.uValue, regkey, valueName, value);
        }

        public void SetDwordValue(string regkey, string valueName, UInt32 value)
        {
            SetValue(WmiMethodName.SetDWORDValue, WmiPropertyName.uValue, regkey, valueName, value);
        }

        public void SetExpandedStringValue(string regkey, string valueName, string value)
        {
            SetValue(WmiMethodName.SetExpandedStringValue, WmiPropertyName.sValue, regkey, valueName, value);
        }

        public void SetMultiStringValue(string regkey, string valueName, string[] value)
        {
            SetValue(WmiMethodName.SetMultiStringValue, WmiPropertyName.sValue, regkey, valueName, value);
        }

        public void SetStringValue(string regkey, string valueName, string value)
        {
            SetValue(WmiMethodName.SetStringValue, WmiPropertyName.sValue, regkey, valueName, value);
        }

        public void SetQwordValue(string regkey, string valueName, UInt64 value)
        {
            SetValue(WmiMethodName.SetQWORDValue, WmiPropertyName.uValue, regkey, valueName, value);
        }

        public void SetSecurityDecsriptor(string regkey, string valueName, ManagementBaseObject value)
        {
            SetValue(WmiMethodName.SetSecurityDecsriptor, WmiPropertyName.Descriptor, regkey, valueName, value);
        }

        /// <summary>
        /// Name of the output property differs by value type: uValue for binary, DWORD and QWORD
        /// values, sValue for string values, and Descriptor for security descriptors. The enum
        /// names are passed as text, so they must match the WMI names exactly.
        /// </summary>
        private T GetValue<T>(WmiMethodName methodName, WmiPropertyName resultPropertyName, string regkey, string valueName)
        {
            using (var managementClass = WmiHelper.CreateManagementClass(Scope, "StdRegProv"))
            using (var inParams = managementClass.RetryGetMethodParameters(methodName.ToString()))
            {
                    // RegistryHive values match the HKEY handle values, so the cast gives the
                    // hDefKey number StdRegProv expects.
                    inParams[WmiPropertyName.hDefKey.ToString()] = (UInt32)Hive;
                    inParams[WmiPropertyName.sSubKeyName.ToString()] = regkey;
                    inParams[WmiPropertyName.sValueName.ToString()] = valueName;
                using (var outParams = InvokeMethod(managementClass, methodName.ToString(), inParams, KeyValueNameToString(regkey, valueName)))
                {
                    // The output object is disposed when the method returns, so only the extracted
                    // value is handed back.
                    return outParams.TryGetPropertyValue<T>(resultPropertyName.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Writes one value; the input property name for the data is chosen the same way as the
        /// output property in GetValue.
        /// </summary>
        private void SetValue<T>(WmiMethodName methodName, WmiPropertyName resultPropertyName, string regkey, string valueName, T value)
        {
            using (var managementClass = WmiHelper.CreateManagementClass(Scope, "StdRegProv"))
            using (var inParams = managementClass.RetryGetMethodParameters(methodName.ToString()))
            {
                inParams[WmiPropertyName.hDefKey.ToString()] = (UInt32)Hive;
                inParams[WmiPropertyName.sSubKeyName.ToString()] = regkey;
                inParams[WmiPropertyName.sValueName.ToString()] = valueName;
                inParams[resultPropertyName.ToString()] = value;
                // The output is disposed at once; only the return-code check inside InvokeMethod
                // matters here.
                using (InvokeMethod(managementClass, methodName.ToString(), inParams, KeyValueNameToString(regkey, valueName)))
                {
                }
            }
        }

        private ManagementBaseObject InvokeMethod(ManagementClass instance, string methodName, ManagementBaseObject inParams, string keyValueName)
        {
            var output =  instance.RetryInvokeMethod(methodName, inParams);

            // Any non-zero code, for example a missing key or value, is turned into an exception
            // naming the method, key and host.
            if ((uint) output.GetWmiReturnCode() != 0)
                throw new InvalidOperationException(string.Format("Failed method '{0}', registry key '{1}' on '{2}'. WMI return code: {3}",
                                                                  methodName, keyValueName, Scope.GetServer(),  output.GetWmiReturnCode()));
            return output;
        }

        /// <summary>
        /// Builds a readable key path for error messages only, for example
        /// HKEY_LOCAL_MACHINE\SOFTWARE\X\Name. An unknown hive gives an empty prefix.
        /// </summary>
        private string KeyValueNameToString(string keyName, string valueName)
        {
            return Path.Combine(RegistryHiveToString(Hive), keyName, valueName);
        }

        private static string RegistryHiveToString(RegistryHive hive)
        {
            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    return "HKEY_CLASSES_ROOT";
                case RegistryHive.CurrentUser:
                    return "HKEY_CURRENT_USER";
                case RegistryHive.LocalMachine:
                    return "HKEY_LOCAL_MACHINE";
                case RegistryHive.Users:
                    return "HKEY_USERS";
                case RegistryHive.PerformanceData:
                    return "HKEY_PERFORMANCE_DATA";
                case RegistryHive.CurrentConfig:
                    return "HKEY_CURRENT_CONFIG";
                case RegistryHive.DynData:
                    return "HKEY_DYN_DATA";
                default:
                    return string.Empty;
            }
        }

        private enum WmiPropertyName
        {
            hDefKey,
            sSubKeyName,
            sValueName,
            uValue,
            sValue,
            sNames,
            Descriptor
        }

        private enum WmiMethodName
        {
            GetBinaryValue,
            GetDWORDValue,
            GetExpandedStringValue,
            GetMultiStringValue,
            GetQWORDValue,
            GetStringValue,
            GetSecurityDecsriptor,
            SetBinaryValue,
            SetDWORDValue,
            SetExpandedStringValue,
            SetMultiStringValue,
            SetQWORDValue,
            SetStringValue,
            SetSecurityDecsriptor,
            EnumKey
        }

    }
}
