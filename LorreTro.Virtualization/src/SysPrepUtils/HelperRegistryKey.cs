using System;
using System.Reflection;
using Microsoft.Win32;
using log4net;

namespace LorreTro.Virtualization.SysPrepUtils
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class HelperRegistryKey : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Serializable]
        public class RegException : Exceptions.LorreTroException
        {
            /// <summary>
            /// HRESULT used when a key or value is absent or has the wrong type and there is no
            /// underlying exception to take an HRESULT from.
            /// </summary>
            private const int HR_FILE_NOT_FOUND = unchecked((int) 0x80070002);

            protected RegException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

            /// <summary>
            /// The HRESULT comes from the caught exception, so the error code and the Windows
            /// result travel together with the key name.
            /// </summary>
            public RegException(string keyName, Exception failure)
                :base(new Exceptions.ErrorInfo(Exceptions.ErrorCode.CouldNotAccessRegistry, System.Runtime.InteropServices.Marshal.GetHRForException(failure), Exceptions.DetailedErrorSource.WindowsHResult, "RegistryKey", keyName, new string[0]), failure)
            {}
            /// <summary>
            /// Same as the key-only form, but the value name is added as a named detail so the
            /// error points at the value as well as the key.
            /// </summary>
            public RegException(string keyName, string valueName, Exception failure)
                :base(new Exceptions.ErrorInfo(Exceptions.ErrorCode.CouldNotAccessRegistryValue, System.Runtime.InteropServices.Marshal.GetHRForException(failure), Exceptions.DetailedErrorSource.WindowsHResult, "RegistryKey", keyName, new[] { "RegistryKeyValueName", valueName }), failure)
            {}

            public RegException(Exceptions.ErrorCode errorCode, string keyName, Exception failure)
                :base(new Exceptions.ErrorInfo(errorCode, System.Runtime.InteropServices.Marshal.GetHRForException(failure), Exceptions.DetailedErrorSource.WindowsHResult, "RegistryKey", keyName, new string[0]), failure)
            {}
            public RegException(Exceptions.ErrorCode errorCode, string keyName, string valueName, Exception failure)
                : base(new Exceptions.ErrorInfo(errorCode, System.Runtime.InteropServices.Marshal.GetHRForException(failure), Exceptions.DetailedErrorSource.WindowsHResult, "RegistryKey", keyName, new[] { "RegistryKeyValueName", valueName }), failure)
            { }

            /// <summary>
            /// Used when the registry call did not throw but returned nothing. It reports
            /// file-not-found instead of an HRESULT taken from an exception.
            /// </summary>
            public RegException(string keyName)
                :base(new Exceptions.ErrorInfo(Exceptions.ErrorCode.CouldNotAccessRegistry, HR_FILE_NOT_FOUND, Exceptions.DetailedErrorSource.WindowsHResult, "RegistryKey", keyName, new string[0]))
            {}
            public RegException(string keyName, string valueName)
                :base(new Exceptions.ErrorInfo(Exceptions.ErrorCode.CouldNotAccessRegistryValue, HR_FILE_NOT_FOUND, Exceptions.DetailedErrorSource.WindowsHResult, "RegistryKey", keyName, new[] { "RegistryKeyValueName", valueName }))
            {}
        }


        protected string KeyName;
        protected RegistryKey RegKey;

        public string Name
        {
            get
            {
                ThrowOnKeyNotExists();
                return RegKey.Name;
            }
        }

        /// <summary>
        /// A null key is accepted and gives an empty KeyName, so a missing subkey returned by
        /// OpenSubKey becomes a wrapper whose ExistsKey is false.
        /// </summary>
        public HelperRegistryKey(RegistryKey regKey)
        {
            this.KeyName = (regKey == null) ? string.Empty : regKey.Name;
            this.RegKey = regKey;
        }

        /// <summary>
        /// Only records the name for logging and error text. The derived constructors must assign
        /// RegKey afterwards.
        /// </summary>
        protected HelperRegistryKey(RegistryKey rootRegkey, string subKey)
        {
            this.KeyName = subKey;
            Log.DebugFormat("RegKey: OpenSubKey {0} under {1}", this.KeyName, rootRegkey.Name);
        }

        public HelperRegistryKey(RegistryKey rootRegkey, string subKey, bool writable)
            : this(rootRegkey, subKey)
        {
            // OpenSubKey returns null when the subkey is absent. RegKey then stays null and later
            // calls throw RegException with file-not-found.
            RegKey = OpenSubKey(rootRegkey, subKey, writable);
        }

        public HelperRegistryKey(RegistryKey rootRegkey, string subKey, System.Security.AccessControl.RegistryRights registryRights)
            : this(rootRegkey, subKey)
        {
            RegKey = OpenSubKey(rootRegkey, subKey, registryRights);
        }

        public void ThrowOnKeyNotExists()
        {
            if (!ExistsKey())
                throw new RegException(this.KeyName);
        }

        public bool ExistsKey()
        {
            return (RegKey != null);
        }

        public void Flush()
        {
            ThrowOnKeyNotExists();
            RegKey.Flush();
        }

        #region Dispose pattern

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public virtual void Dispose()
        {
            if (RegKey != null)
                RegKey.Close();
        }

        /// <summary>
        /// Throws if the key was never opened.
        /// </summary>
        public void Close()
        {
            ThrowOnKeyNotExists();
            RegKey.Close();
        }

        #endregion Dispose pattern

        private static RegistryKey OpenSubKey(RegistryKey regKey, string name, System.Security.AccessControl.RegistryRights registryRights)
        {
            RegistryKey newRegKey;
            try
            {
                // ReadWriteSubTree combined with explicit rights. A null result means the key is
                // absent and is not treated as an error here.
                newRegKey = regKey.OpenSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree, registryRights);
            }
            catch (ArgumentNullException ex)
            {
                // A null name is caught before the more general ArgumentException, because
                // ArgumentNullException derives from it.
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidKey, $@"{regKey.Name}\{name}", ex);
            }
            catch (ArgumentException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidKey, $@"{regKey.Name}\{name}", ex);
            }
            catch (ObjectDisposedException ex)
            {
                // A key that is already closed maps to the generic access error, not to a
                // permissions or IO error.
                throw new RegException($@"{regKey.Name}\{name}", ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, $@"{regKey.Name}\{name}", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, $@"{regKey.Name}\{name}", ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryIOError, $@"{regKey.Name}\{name}", ex);
            }

            return newRegKey;
        }

        protected static RegistryKey OpenSubKey(RegistryKey regKey, string name, bool writable)
        {
            RegistryKey newRegKey;
            // Built before the call so the catch blocks can name the full path, for example
            // "HKEY_LOCAL_MACHINE\SOFTWARE" plus "X" gives "HKEY_LOCAL_MACHINE\SOFTWARE\X".
            var fullName = $@"{regKey.Name}\{name}";
            try
            {
                newRegKey = regKey.OpenSubKey(name, writable);
            }
            catch (ArgumentNullException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidKey, fullName, ex);
            }
            catch (ArgumentException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidKey, fullName, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(fullName, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, fullName, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, fullName, ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryIOError, fullName, ex);
            }

            return newRegKey;
        }

        public HelperRegistryKey OpenSubKey(string name, bool writable)
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: OpenSubKey {0} under {1}", name, this.KeyName);
            // The result may wrap null. Callers should check ExistsKey before using the returned
            // key.
            return new HelperRegistryKey(OpenSubKey(this.RegKey, name, writable));
        }

        public HelperRegistryKey CreateSubKey(string name)
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: CreateSubKey {0} under {1}", name, this.KeyName);
            HelperRegistryKey newRegKey;

            // Uses KeyName, the path this wrapper was created with, rather than the live
            // RegistryKey.Name.
            var fullName = $@"{this.KeyName}\{name}";
            try
            {
                newRegKey = new HelperRegistryKey(this.RegKey.CreateSubKey(name));
            }
            catch (ArgumentNullException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidKey, fullName, ex);
            }
            catch (ArgumentException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidKey, fullName, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(fullName, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, fullName, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, fullName, ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryIOError, fullName, ex);
            }

            return newRegKey;
        }

        public void DeleteSubKey(string subkey)
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: DeleteSubKey {0} under {1}", subkey, this.KeyName);
            var fullName = $@"{this.KeyName}\{subkey}";
            try
            {
                // DeleteSubKey fails with InvalidOperationException when the subkey still has
                // children. That case is reported as a delete failure. Use DeleteSubKeyTree for a
                // key that has children.
                this.RegKey.DeleteSubKey(subkey);
            }
            catch (ArgumentException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryDeleteFailed, fullName, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(fullName, ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryDeleteFailed, fullName, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, fullName, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, fullName, ex);
            }
        }

        public void DeleteSubKeyTree(string subkey)
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: DeleteSubKeyTree {0} under {1}", subkey, this.KeyName);
            var fullName = $@"{this.KeyName}\{subkey}";
            try
            {
                // Deletes the subkey and everything beneath it.
                this.RegKey.DeleteSubKeyTree(subkey);
            }
            catch (ArgumentException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryDeleteFailed, fullName, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(fullName, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, fullName, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, fullName, ex);
            }
        }

        public string[] GetSubKeyNames()
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat("RegKey: GetSubKeyNames under {0}", this.KeyName);
            string[] subKeyNames;
            try
            {
                subKeyNames = this.RegKey.GetSubKeyNames();
            }
            catch (ArgumentException ex)
            {
                // RegKey is known to be non-null here because of the check above, so its Name can
                // be used in the error.
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidKey, this.RegKey.Name, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(this.RegKey.Name, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, this.RegKey.Name, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, this.RegKey.Name, ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryIOError, this.RegKey.Name, ex);
            }

            return subKeyNames;
        }

        private void ThrowOnValueNotExists(object value, string name)
        {
            // GetValue returns null for a missing value, so null is treated as absent. A value
            // that is present but empty is still returned.
            if (value == null)
            {
                Log.ErrorFormat(@"Couldn't find {0} in {1}", name, this.KeyName);
                throw new RegException(KeyName, name);
            }
        }

        public object GetNullableValue(string name)
        {
            ThrowOnKeyNotExists();
            return TryGetNullableValue(name);
        }

        /// <summary>
        /// Does not check that the key exists. Calling it on a null RegKey gives a
        /// NullReferenceException rather than RegException. Use GetNullableValue for the checked
        /// path.
        /// </summary>
        public object TryGetNullableValue(string name)
        {
            object value;
            try
            {
                //Throws
                value = RegKey.GetValue(name);
            }
            catch (ArgumentException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidValue, this.KeyName, name, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(KeyName, name, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                // The permission errors carry only the key, without the value name.
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, KeyName, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, KeyName, ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new RegException(KeyName, name, ex);
            }

            return value;
        }

        public object GetValue(string name)
        {
            object value = GetNullableValue(name);

            ThrowOnValueNotExists(value, name);

            return value;
        }

        public RegistryValueKind GetValueKind(string name)
        {
            // Called first so that a missing key or a missing value raises RegException before the
            // kind is looked up.
            GetValue(name);
            RegistryValueKind newValueKind;

            try
            {
                newValueKind = RegKey.GetValueKind(name);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(KeyName, name, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, KeyName, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, KeyName, ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new RegException(KeyName, name, ex);
            }

            return newValueKind;
        }

        private void ThrowValueNotType(string name, RegistryValueKind expectedType)
        {
            // Called only after GetValue has succeeded, so the key and value exist. Any other
            // exception is left to propagate unwrapped.
            if (expectedType != RegKey.GetValueKind(name))
            {
                Log.ErrorFormat(@"Type of {0} in {1} is not {2}", name, this.KeyName, expectedType);
                throw new RegException(KeyName, name);
            }
        }
        
        public string GetString(string name)
        {
            object value = GetValue(name);

            // Only REG_SZ passes. A REG_EXPAND_SZ value throws here even though it would read as a
            // string.
            ThrowValueNotType(name, RegistryValueKind.String);
            
            return (String)value;
        }

        public string[] GetValueNames()
        {
            ThrowOnKeyNotExists();
            Log.DebugFormat(@"RegKey: GetValueNames under {0}", this.KeyName);
            string[] valueNames;
            try
            {
                valueNames = this.RegKey.GetValueNames();
            }
            catch (ArgumentException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidKey, this.RegKey.Name, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(this.RegKey.Name, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, this.RegKey.Name, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryPermissions, this.RegKey.Name, ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryIOError, this.RegKey.Name, ex);
            }

            return valueNames;
        }

        /// <summary>
        /// An int is stored as DWord, a string as String, a string array as MultiString and a byte
        /// array as Binary.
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

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            ThrowOnKeyNotExists();
            try
            {
                // An ArgumentException is raised when the value does not match valueKind, for
                // example a string passed with DWord. It is reported as an invalid value.
                this.RegKey.SetValue(name, value, valueKind);
            }
            catch (ArgumentException ex)
            {
                throw new RegException(Exceptions.ErrorCode.RegistryInvalidValue, KeyName, name, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(KeyName, name, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Permission failures on write keep the default access-value code, unlike the read
                // path, which uses RegistryPermissions.
                throw new RegException(KeyName, name, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(KeyName, name, ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new RegException(KeyName, name, ex);
            }
        }

        /// <summary>
        /// There is no existence check here. A null RegKey throws NullReferenceException rather
        /// than RegException.
        /// </summary>
        public System.Security.AccessControl.RegistrySecurity GetAccessControl()
        {
            System.Security.AccessControl.RegistrySecurity registrySecurity;

            try
            {
                registrySecurity = this.RegKey.GetAccessControl();
            }
            catch (System.Security.SecurityException ex)
            {
                throw new RegException(KeyName, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(KeyName, ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new RegException(KeyName, ex);
            }

            return registrySecurity;
        }

        /// <summary>
        /// Replaces the key's security descriptor. Writing it needs the rights the key was opened
        /// with, for example ChangePermissions, when opened through RegistryRights.
        /// </summary>
        public void SetAccessControl(System.Security.AccessControl.RegistrySecurity registrySecurity)
        {
            try
            {
                this.RegKey.SetAccessControl(registrySecurity);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new RegException(KeyName, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new RegException(KeyName, ex);
            }
        }
    }
}
