using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.AccessControl;
using LorreTro.Virtualization.Exceptions;
using log4net;
using Microsoft.Win32;

namespace LorreTro.SysPrepUtils
{
    /// <summary>
    /// Wraps a RegistryKey and turns framework exceptions into RegException, carrying an error code
    /// and the full key path. RegKey may be null when the key was not found. Most members call
    /// ThrowOnKeyNotExists first, so they throw instead of failing on the null. Dispose is the
    /// exception: it does not throw when the key is absent.
    /// </summary>
    public class HelperRegistryKey : IDisposable
    {
        protected string KeyName;
        protected RegistryKey RegKey;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Name
        {
            get
            {
                ThrowOnKeyNotExists();
                return RegKey.Name;
            }
        }

        /// <summary>
        /// A null regKey is accepted. KeyName becomes empty, and ExistsKey returns false.
        /// </summary>
        public HelperRegistryKey(RegistryKey regKey)
        {
            KeyName = regKey == null ? string.Empty : regKey.Name;
            RegKey = regKey;
        }

        /// <summary>
        /// Only records the name and logs. RegKey stays null until the calling constructor assigns
        /// it. rootRegkey must not be null, because its Name is read here.
        /// </summary>
        protected HelperRegistryKey(RegistryKey rootRegkey, string subKey)
        {
            KeyName = subKey;
            Log.DebugFormat("RegKey: OpenSubKey {0} under {1}", KeyName, rootRegkey.Name);
        }

        /// <summary>
        /// If the subkey is missing, OpenSubKey returns null and no exception is thrown here. Check
        /// ExistsKey before use.
        /// </summary>
        public HelperRegistryKey(RegistryKey rootRegkey, string subKey, bool writable) : this(rootRegkey, subKey)
        {
            RegKey = OpenSubKey(rootRegkey, subKey, writable);
        }

        /// <summary>
        /// Opened with ReadWriteSubTree, so the requested rights apply to the whole subtree and not
        /// only to this key.
        /// </summary>
        public HelperRegistryKey(RegistryKey rootRegkey, string subKey, RegistryRights registryRights) : this(rootRegkey, subKey)
        {

            RegKey = OpenSubKey(rootRegkey, subKey, registryRights);
        }

        public void ThrowOnKeyNotExists()
        {
            if (!ExistsKey())
            {
                throw new RegException(KeyName);
            }
        }

        public bool ExistsKey()
        {
            return RegKey != null;
        }

        public void Flush()
        {
            ThrowOnKeyNotExists();
            RegKey.Flush();
        }

        /// <summary>
        /// Unlike Close, this does not throw when the key is absent, so it is safe in using blocks
        /// around keys that may not exist.
        /// </summary>
        public virtual void Dispose()
        {
            if (RegKey != null)
            {
                RegKey.Close();
            }
        }

        public void Close()
        {
            ThrowOnKeyNotExists();
            RegKey.Close();
        }

        /// <summary>
        /// ArgumentNullException derives from ArgumentException, so its catch must stay first or
        /// the code will not compile. Both map to RegistryKeyNullName.
        /// </summary>
        private static RegistryKey OpenSubKey(RegistryKey regKey, string name, RegistryRights registryRights)
        {
            try
            {
                return regKey.OpenSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree, registryRights);
            }
            catch (ArgumentNullException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNullName, $"{regKey.Name}\\{name}", exc);
            }
            catch (ArgumentException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNullName, $"{regKey.Name}\\{name}", exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException($"{regKey.Name}\\{name}", exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, $"{regKey.Name}\\{name}", exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, $"{regKey.Name}\\{name}", exc);
            }
            catch (IOException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyHandleInvalid, $"{regKey.Name}\\{name}", exc);
            }
        }

        protected static RegistryKey OpenSubKey(RegistryKey regKey, string name, bool writable)
        {
            RegistryKey subKey;
            // Built before the try block, so every catch reports the same root\name path.
            var fullName = $"{regKey.Name}\\{name}";
            try
            {
                subKey = regKey.OpenSubKey(name, writable);
            }
            catch (ArgumentNullException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNullName, fullName, exc);
            }
            catch (ArgumentException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNullName, fullName, exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException(fullName, exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, fullName, exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, fullName, exc);
            }
            catch (IOException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyHandleInvalid, fullName, exc);
            }
            return subKey;
        }

        /// <summary>
        /// Returns a new wrapper even when the subkey is missing, so check ExistsKey on the result.
        /// The result holds its own handle and must be disposed separately.
        /// </summary>
        public HelperRegistryKey OpenSubKey(string name, bool writable)
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: OpenSubKey {0} under {1}", name, KeyName);
            return new HelperRegistryKey(OpenSubKey(RegKey, name, writable));
        }

        /// <summary>
        /// Opens the subkey if it already exists and creates it otherwise. Messages use KeyName, so
        /// the reported path is relative to how this wrapper was built.
        /// </summary>
        public HelperRegistryKey CreateSubKey(string name)
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: CreateSubKey {0} under {1}", name, KeyName);
            try
            {
                return new HelperRegistryKey(RegKey.CreateSubKey(name));
            }
            catch (ArgumentNullException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNullName, $"{KeyName}\\{name}", exc);
            }
            catch (ArgumentException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNullName, $"{KeyName}\\{name}", exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException($"{KeyName}\\{name}", exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, $"{KeyName}\\{name}", exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, $"{KeyName}\\{name}", exc);
            }
            catch (IOException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyHandleInvalid, $"{KeyName}\\{name}", exc);
            }
        }

        /// <summary>
        /// ObjectDisposedException derives from InvalidOperationException, so its catch must come
        /// before the InvalidOperationException catch. A missing subkey (ArgumentException) and a
        /// subkey that still has children (InvalidOperationException) both map to
        /// RegistryKeyNameNotExists.
        /// </summary>
        public void DeleteSubKey(string subkey)
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: DeleteSubKey {0} under {1}", subkey, KeyName);
            try
            {
                RegKey.DeleteSubKey(subkey);
            }
            catch (ArgumentException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNameNotExists, $"{KeyName}\\{subkey}", exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException($"{KeyName}\\{subkey}", exc);
            }
            catch (InvalidOperationException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNameNotExists, $"{KeyName}\\{subkey}", exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, $"{KeyName}\\{subkey}", exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, $"{KeyName}\\{subkey}", exc);
            }
        }

        /// <summary>
        /// Deletes the subkey and everything beneath it. A missing subkey surfaces as
        /// ArgumentException and maps to RegistryKeyNameNotExists.
        /// </summary>
        public void DeleteSubKeyTree(string subkey)
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: DeleteSubKeyTree {0} under {1}", subkey, KeyName);
            try
            {
                RegKey.DeleteSubKeyTree(subkey);
            }
            catch (ArgumentException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNameNotExists, $"{KeyName}\\{subkey}", exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException($"{KeyName}\\{subkey}", exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, $"{KeyName}\\{subkey}", exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, $"{KeyName}\\{subkey}", exc);
            }
        }

        public string[] GetSubKeyNames()
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: GetSubKeyNames under {0}", KeyName);
            try
            {
                return RegKey.GetSubKeyNames();
            }
            catch (ArgumentException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNullName, RegKey.Name, exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException(RegKey.Name, exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, RegKey.Name, exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, RegKey.Name, exc);
            }
            catch (IOException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyHandleInvalid, RegKey.Name, exc);
            }
        }

        /// <summary>
        /// A null value means the named value is absent. The error carries HR_FILE_NOT_FOUND
        /// through the two-string RegException constructor.
        /// </summary>
        private void ThrowOnValueNotExists(object value, string name)
        {
            if (value == null)
            {
                Log.ErrorFormat("Couldn't find {0} in {1}", name, KeyName);
                throw new RegException(KeyName, name);
            }
        }

        /// <summary>
        /// Returns null when the value does not exist. It throws only when the key itself is absent
        /// or cannot be read.
        /// </summary>
        public object GetNullableValue(string name)
        {
            ThrowOnKeyNotExists();
            return TryGetNullableValue(name);
        }

        /// <summary>
        /// Skips the key-existence check. RegKey must be non-null here, or the call fails before
        /// any catch can map the exception.
        /// </summary>
        public object TryGetNullableValue(string name)
        {
            try
            {
                return RegKey.GetValue(name);
            }
            catch (ArgumentException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyValueIllegal, KeyName, name, exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException(KeyName, name, exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, KeyName, exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, KeyName, exc);
            }
            catch (IOException exc)
            {
                throw new RegException(KeyName, name, exc);
            }
        }

        /// <summary>
        /// Unlike GetNullableValue, a missing value throws instead of returning null.
        /// </summary>
        public object GetValue(string name)
        {
            object value = GetNullableValue(name);
            ThrowOnValueNotExists(value, name);
            return value;
        }

        public RegistryValueKind GetValueKind(string name)
        {
            // Called only for its existence check, and the result is discarded. A missing value
            // therefore raises the value-level RegException before GetValueKind runs.
            GetValue(name);
            try
            {
                return RegKey.GetValueKind(name);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException(KeyName, name, exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, KeyName, exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, KeyName, exc);
            }
            catch (IOException exc)
            {
                throw new RegException(KeyName, name, exc);
            }
        }

        /// <summary>
        /// Compares the stored kind exactly. For example, a REG_EXPAND_SZ value fails a String
        /// check even though it reads back as a string.
        /// </summary>
        private void ThrowValueNotType(string name, RegistryValueKind expectedType)
        {
            if (expectedType != RegKey.GetValueKind(name))
            {
                Log.ErrorFormat("Type of {0} in {1} is not {2}", name, KeyName, expectedType);
                throw new RegException(KeyName, name);
            }
        }

        /// <summary>
        /// The cast cannot fail, because the kind was checked to be String first.
        /// </summary>
        public string GetString(string name)
        {
            object value = GetValue(name);
            ThrowValueNotType(name, RegistryValueKind.String);
            return (string) value;
        }

        public string[] GetValueNames()
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: GetValueNames under {0}", KeyName);
            try
            {
                return RegKey.GetValueNames();
            }
            catch (ArgumentException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyNullName, RegKey.Name, exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException(RegKey.Name, exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, RegKey.Name, exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyAccessDenied, RegKey.Name, exc);
            }
            catch (IOException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyHandleInvalid, RegKey.Name, exc);
            }
        }

        /// <summary>
        /// The typed overloads fix the stored kind: int becomes DWord, string becomes String,
        /// string[] becomes MultiString, and byte[] becomes Binary.
        /// </summary>
        public void SetValue(string name, int value)
        {
            SetValue(name, value, RegistryValueKind.DWord);
        }

        public void SetValue(string name, string value)
        {
            SetValue(name, value, RegistryValueKind.String);
        }

        public void SetValue(string name, string[] values)
        {
            SetValue(name, values, RegistryValueKind.MultiString);
        }

        public void SetValue(string name, byte[] values)
        {
            SetValue(name, values, RegistryValueKind.Binary);
        }

        /// <summary>
        /// The value must match valueKind. A mismatch raises ArgumentException, which is reported
        /// as RegistryKeyValueIllegal.
        /// </summary>
        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            ThrowOnKeyNotExists();
            try
            {
                RegKey.SetValue(name, value, valueKind);
            }
            catch (ArgumentException exc)
            {
                throw new RegException(ErrorCode.RegistryKeyValueIllegal, KeyName, name, exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException(KeyName, name, exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(KeyName, name, exc);
            }
            catch (SecurityException exc)
            {
                throw new RegException(KeyName, name, exc);
            }
            catch (IOException exc)
            {
                throw new RegException(KeyName, name, exc);
            }
        }

        /// <summary>
        /// Does not call ThrowOnKeyNotExists, so RegKey must be non-null before calling. The same
        /// applies to SetAccessControl.
        /// </summary>
        public RegistrySecurity GetAccessControl()
        {
            try
            {
                return RegKey.GetAccessControl();
            }
            catch (SecurityException exc)
            {
                throw new RegException(KeyName, exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException(KeyName, exc);
            }
            catch (InvalidOperationException exc)
            {
                throw new RegException(KeyName, exc);
            }
        }

        public void SetAccessControl(RegistrySecurity registrySecurity)
        {
            try
            {
                RegKey.SetAccessControl(registrySecurity);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new RegException(KeyName, exc);
            }
            catch (ObjectDisposedException exc)
            {
                throw new RegException(KeyName, exc);
            }
        }

        [Serializable]
        public class RegException : LorreTroException
        {
            /// <summary>
            /// 0x80070002 does not fit in an int as a literal, so unchecked is needed to
            /// reinterpret it. Its value is -2147024894.
            /// </summary>
            private const int HR_FILE_NOT_FOUND = unchecked((int) 0x80070002);

            protected RegException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            /// <summary>
            /// The HRESULT is taken from the caught exception, so the error info reflects the
            /// underlying failure.
            /// </summary>
            public RegException(string keyName, Exception failure)
                : base(
                    new ErrorInfo(ErrorCode.RegistryKeyFailure, Marshal.GetHRForException(failure),
                        DetailedErrorSource.RegistryKey, "RegistryKey", keyName), failure)
            {
            }

            public RegException(string keyName, string valueName, Exception failure)
                : base(
                    new ErrorInfo(ErrorCode.RegistryKeyValueFailure, Marshal.GetHRForException(failure),
                        DetailedErrorSource.RegistryKey, "RegistryKey", keyName, "RegistryKeyValueName", valueName), failure)
            {
            }

            public RegException(ErrorCode errorCode, string keyName, Exception failure)
                : base(
                    new ErrorInfo(errorCode, Marshal.GetHRForException(failure), DetailedErrorSource.RegistryKey,
                        "RegistryKey", keyName), failure)
            {
            }

            public RegException(ErrorCode errorCode, string keyName, string valueName, Exception failure)
                : base(
                    new ErrorInfo(errorCode, Marshal.GetHRForException(failure), DetailedErrorSource.RegistryKey,
                        "RegistryKey", keyName, "RegistryKeyValueName", valueName), failure)
            {
            }

            /// <summary>
            /// Used when there is no underlying exception, for example when the key handle is null.
            /// It always reports HR_FILE_NOT_FOUND.
            /// </summary>
            public RegException(string keyName)
                : base(
                    new ErrorInfo(ErrorCode.RegistryKeyFailure, HR_FILE_NOT_FOUND, DetailedErrorSource.RegistryKey, "RegistryKey",
                        keyName))
            {
            }

            /// <summary>
            /// Used for a missing value and for a value of the wrong kind. Both report
            /// HR_FILE_NOT_FOUND.
            /// </summary>
            public RegException(string keyName, string valueName)
                : base(
                    new ErrorInfo(ErrorCode.RegistryKeyValueFailure, HR_FILE_NOT_FOUND, DetailedErrorSource.RegistryKey,
                        "RegistryKey", keyName, "RegistryKeyValueName", valueName))
            {
            }
        }
    }
}
