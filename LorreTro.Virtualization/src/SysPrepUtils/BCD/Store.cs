/*
 * Opens a BCD store file through WMI after checking that the file exists and can be read, and
 * copies or opens objects in it by GUID. When the WMI open rejects the file, the file is first
 * copied next to the original, and the error is then logged and rethrown.
 */
using System;
using System.IO;
using LorreTro.WMI.Bcd;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;

namespace LorreTro.Virtualization.SysPrepUtils.BCD
{
	public class Store
	{
		private readonly string _storePath;
		private readonly ManagementScope _scope;
		private readonly BcdStore _store;

		private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		internal enum HandledBCDErrorCodes
		{
			/// <summary>
			/// The unchecked casts are needed because these values exceed int.MaxValue; each
			/// becomes a negative int with the same bits.
			/// </summary>
			BCDFileNotFound = unchecked( (int)0xd000000f ),
			FileNotRegistryFile = unchecked( (int)0xd000015c ),
			BCDEntryNotFound = unchecked( (int)0xd0000034 ),
		}


		public Store( ManagementScope scope, String storePath )
		{
			Log.DebugFormat( "Opening BCD file {0}", storePath );
			
			_storePath = storePath;
			_scope = scope;

			// Every failure, including a missing or unreadable file, is logged and rethrown, so
			// construction fails rather than leaving _store null.
			try
			{
				if( !File.Exists( storePath ) )
					throw new FileNotFoundException( String.Format( "BCD store file '{0}' not found", storePath ), storePath );
				if( !FileCanRead( storePath ) )
					throw new UnauthorizedAccessException( String.Format( "BCD store file '{0}' is not accessible", storePath ) );

				try
				{
					_store = BcdStore.OpenStore( _scope, _storePath );
				}
				catch( Exception )
				{
					// Overwrite is true, so this replaces any earlier copy and the file holds only
					// the most recent store that failed to open.
					string badBoot = Path.Combine( Path.GetDirectoryName( _storePath ), Constants.BadBootBcdFileName );
					File.Copy( _storePath, badBoot, true );
					Log.DebugFormat( "Copied bad BCD file from '{0}' to '{1}'", _storePath, badBoot );
					throw;
				}
			}
			catch( Exception ex )
			{
				Log.Error( ex );
				throw;
			}
		}



		/// <summary>
		/// Only IOException maps to false, and that includes a file that vanished after the
		/// File.Exists check; an UnauthorizedAccessException from File.Open propagates to the
		/// constructor's catch.
		/// </summary>
		private static bool FileCanRead( String filePath )
		{
			try
			{
				File.Open( filePath, FileMode.Open, FileAccess.Read ).Dispose();
				return true;
			}
			catch( IOException )
			{
				return false;
			}
		}

		public static void Export( ManagementScope scope, String storePath )
		{
			BcdStore.ExportStore( scope, storePath );
		}

		public Object CopyObject( String sourceStorePath, Guid sourceId )
		{
			var store = _store;
			// The flag passed is DeleteExistingObject (2), and the GUID is formatted with braces
			// before the call.
			var flag = (uint)Constants.CopyObjectFlags.DeleteExistingObject;

			var id = sourceId.ToString( "B" );
			var res = store.CopyObject( flag, id, sourceStorePath );
			return new Object( res );
		}

		public Object OpenObject( Guid id )
		{
			return new Object( _store.OpenObject( id.ToString( "B" ) ) );
		}

		/// <summary>
		/// Builds the boot manager from the stored scope and path, not from the opened store.
		/// </summary>
		public BootManager GetBootManager()
		{
			return new BootManager( _scope, _storePath );
		}
	}
}
