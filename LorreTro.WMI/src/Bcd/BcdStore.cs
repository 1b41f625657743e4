using System;
using System.Management;

namespace LorreTro.WMI.Bcd
{
    /// <summary>
    /// A BCD store of a host through the BCD provider (root\WMI BcdStore): the system store
    /// (empty file path) or a store file opened on the host.
    /// </summary>
    public class BcdStore
    {
        internal const string BcdNamespace = @"root\WMI";

        private readonly ManagementScope _scope;
        private readonly string _filePath;

        private BcdStore(ManagementScope scope, string filePath)
        {
            _scope = scope;
            _filePath = filePath ?? string.Empty;
        }

        public string FilePath => _filePath;

        /// <summary>
        /// The root\WMI namespace on the host of the scope, with the scope's connection options.
        /// </summary>
        internal static ManagementScope GetBcdScope(ManagementScope scope)
        {
            return new ManagementScope(new ManagementPath { Server = scope.Path.Server, NamespacePath = BcdNamespace }, scope.Options);
        }

        /// <summary>
        /// Opens the store file (the system store for an empty path); InvalidOperationException when
        /// the provider refuses it.
        /// </summary>
        public static BcdStore OpenStore(ManagementScope scope, string file)
        {
            var bcdScope = GetBcdScope(scope);
            using (var storeClass = bcdScope.CreateManagementClass("BcdStore"))
            using (var inParams = storeClass.GetMethodParameters("OpenStore"))
            {
                inParams["File"] = file ?? string.Empty;
                using (var outParams = storeClass.InvokeMethod("OpenStore", inParams, null))
                {
                    var store = Succeeded(outParams, "OpenStore", file)["Store"] as ManagementBaseObject;
                    return new BcdStore(bcdScope, store?.TryGetPropertyValue<string>("FilePath") ?? file);
                }
            }
        }

        /// <summary>
        /// Exports the system store of the host to the file (which must not exist yet).
        /// </summary>
        public static void ExportStore(ManagementScope scope, string file)
        {
            OpenStore(scope, string.Empty).Invoke("ExportStore", null, p => p["File"] = file);
        }

        public Object OpenObject(string id)
        {
            return new Object(_scope, Invoke("OpenObject", "Object", p => p["Id"] = id));
        }

        /// <summary>
        /// Copies the object of another store file (this store for a null path) into this store.
        /// </summary>
        public Object CopyObject(uint flags, string sourceId, string sourceStoreFile)
        {
            return new Object(_scope, Invoke("CopyObject", "Object", p =>
            {
                p["SourceStoreFile"] = sourceStoreFile ?? _filePath;
                p["SourceId"] = sourceId;
                p["Flags"] = flags;
            }));
        }

        private ManagementBaseObject Invoke(string methodName, string outName, Action<ManagementBaseObject> setParams)
        {
            using (var store = new ManagementObject(_scope, new ManagementPath($"BcdStore.FilePath=\"{_filePath.Replace(@"\", @"\\")}\""), null))
            using (var inParams = store.GetMethodParameters(methodName))
            {
                setParams(inParams);
                using (var outParams = store.InvokeMethod(methodName, inParams, null))
                {
                    var result = Succeeded(outParams, methodName, _filePath);
                    return outName == null ? null : (ManagementBaseObject)result[outName];
                }
            }
        }

        /// <summary>
        /// The BCD methods answer true or false.
        /// </summary>
        internal static ManagementBaseObject Succeeded(ManagementBaseObject outParams, string methodName, string storePath)
        {
            if (!(outParams["ReturnValue"] is bool ok && ok))
                throw new InvalidOperationException($"BCD {methodName} failed on store '{storePath}'");
            return outParams;
        }
    }
}
