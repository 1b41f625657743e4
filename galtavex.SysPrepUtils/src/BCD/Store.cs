using System;
using System.IO;
using System.Management;
using System.Reflection;
using LorreTro.WMI.Bcd;
using log4net;
using System.Linq;
using Object = LorreTro.WMI.Bcd.Object;

namespace LorreTro.SysPrepUtils.BCD
{
    /// <summary>
    /// Represents a BCD store (BcdStore class).
    /// </summary>
    public class Store
    {

        /// <summary>
        /// Holds information about handled BCD error codes
        /// </summary>
        internal enum HandledBCDErrorCodes : int
        {
            /// <summary>
            /// The codes exceed int.MaxValue, so unchecked casts keep their bit patterns as
            /// negative ints.
            /// </summary>
            BCDFileNotFound     = unchecked((int)0xD000000F),
            FileNotRegistryFile = unchecked((int)0xD000015C),
            BCDEntryNotFound    = unchecked((int)0xD0000034),
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly string _storePath;
        private readonly ManagementScope _scope;
        private readonly BcdStore _store;

        /// <summary>
        /// Initializes a new instance of BCD Store class based on the given file
        /// </summary>
        /// <param name="scope">The scope of management operations. Scope specifies the WMI namespace used for management.</param>
        /// <param name="storePath">The path to a BCD file</param>
        public Store(ManagementScope scope, string storePath)
        {
            Log.DebugFormat("Opening BCD file {0}", storePath);

            _storePath = storePath;
            _scope = scope;

            try
            {
                // The existence and read checks run first, so a missing or unreadable file fails
                // before any WMI call.
                if (!File.Exists(storePath))
                    throw new FileNotFoundException(string.Format("BCD store file '{0}' not found", storePath), storePath);

                if(!FileCanRead(storePath))
                    throw new UnauthorizedAccessException(string.Format("BCD store file '{0}' is not accessible", storePath));

                try
                {
                    _store = BcdStore.OpenStore(_scope, _storePath);
                }
                catch (Exception)
                {
                    // Copy the BCD file in case it is malformed, so that it can be examined
                    var newBcdFilename = Path.Combine(Path.GetDirectoryName(_storePath) ?? string.Empty, Constants.BadBootBcdFileName);

                    // Overwrite is allowed, so each failed open replaces the copy left by an
                    // earlier failure.
                    File.Copy(_storePath, newBcdFilename, true);

                    Log.DebugFormat("Copied bad BCD file from '{0}' to '{1}'", _storePath, newBcdFilename);

                    // A bare throw keeps the original stack trace for the outer handler that logs
                    // it.
                    throw;
                }
            }
            catch (Exception e)
            {
                // Logged, then passed on: a store that did not open has nothing to work on.
                Log.Error(e);
                throw;
            }
        }

        private static bool FileCanRead(string filePath)
        {
            try
            {
                // The handle is released at once so this probe does not hold the file while the
                // store is opened.
                File.Open(filePath, FileMode.Open, FileAccess.Read).Dispose();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Export BCD Store to the specified location. This method allows for exporting system stores only and is intended for backup purposes.
        /// </summary>
        /// <param name="scope">The scope of management operations this method applies to. Scope specifies the WMI namespace used for management.</param>
        /// <param name="storePath">Location to export the BCD store to. The directory must exist, and the call will fail if a file already exists at that location.</param>
        public static void Export(ManagementScope scope, string storePath)
        {
            BcdStore.ExportStore(scope, storePath);
        }

        /// <summary>
        /// Copy a BCD object from another BCD file and add it to current BCD store file.
        /// </summary>
        /// <param name="sourceStorePath">The path to the BCD file which contains the object to be copied. If sourceStorePath is null, then the method will copy an object from the current BCD store.</param>
        /// <param name="sourceId">The identifier of the object that is being copied.</param>
        /// <returns>The destination object that was added to the current store based on the specified object.</returns>
        public Object CopyObject(string sourceStorePath, Guid sourceId)
        {
            // The "B" format gives the braced form, e.g. {00000000-0000-0000-0000-000000000000},
            // used for BCD identifiers.
            return new Object(_store.CopyObject(0x2u, sourceId.ToString("B"), sourceStorePath));
        }

        /// <summary>
        /// Opens a BCD Object by its identifier.
        /// </summary>
        /// <param name="id">The identifier of the object to be opened.</param>
        /// <returns>The object instance.</returns>
        public Object OpenObject(Guid id)
        {
            // The identifier is passed in the same braced form as in CopyObject.
            return new Object(_store.OpenObject(id.ToString("B")));
        }

        /// <summary>
        /// Opens a <see cref="BootManager"/> for the current store and provides an access to its methods and properties.
        /// </summary>
        /// <returns></returns>
        public BootManager GetBootManager()
        {
            // The boot manager gets the scope and path rather than the opened store, so it opens
            // the file itself.
            return new BootManager(_scope, _storePath);
        }
    }
}
