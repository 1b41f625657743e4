/*
 * Wraps one BCD element: a packed 32-bit type split into class, format and subtype, plus the value
 * read from a WMI object. The WMI constructor decodes the object's Type property and then uses the
 * decoded format to choose which property holds the value, so the format decides what Data
 * contains. Device builds on that constructor, treats Data as a nested WMI device object, and
 * chooses a wrapper by device type when DeviceData is read.
 */
using System;
using System.Management;
using LorreTro.WMI.Bcd;

namespace LorreTro.Virtualization.SysPrepUtils.BCD
{
	public class Element
	{
		public Constants.BCDE_CLASS Class { get; private set; }
		public Constants.BCDE_FORMAT Format { get; private set; }
		public UInt32 SubType { get; private set; }

		public object Data { get; set; }

		/// <summary>
		/// Repacks the three parts on every read instead of keeping the raw value, so class
		/// LIBRARY, format STRING and subtype 4 give 0x12000004.
		/// </summary>
		public UInt32 Type { get { return Constants.MAKE_BCDE_DATA_TYPE( this.Class, this.Format, this.SubType ); } }

		/// <summary>
		/// Reads a named property only when Data is itself a WMI object, as for device elements;
		/// for strings, integers, null and other values it returns null instead of throwing.
		/// </summary>
		public object this[string propertyName]
		{
			get
			{
				if( this.Data is ManagementBaseObject )
				{
					ManagementBaseObject obj = (this.Data as ManagementBaseObject);
					return obj[propertyName];
				}
				else
					return null;
			}
		}

		public Element( object data, Constants.BCDE_CLASS classs, Constants.BCDE_FORMAT format, UInt32 subtype )
		{
			this.Data = data;
			this.Class = classs;
			this.Format = format;
			this.SubType = subtype;
		}

		public Element( object data, UInt32 type )
		{
			this.Data = data;
			this.Class = Constants.GET_BCDE_DATA_CLASS( type );
			this.Format = Constants.GET_BCDE_DATA_FORMAT( type );
			this.SubType = Constants.GET_BCDE_DATA_SUBTYPE( type );
		}

		public Element( ManagementBaseObject eObj )
		{
			// A null object gives an element with class and format NONE, no data, and SubType left
			// at its default of 0.
			if( eObj == null )
			{
				this.Class = Constants.BCDE_CLASS.NONE;
				this.Format = Constants.BCDE_FORMAT.NONE;
				this.Data = null;
			}
			else
			{
				// The unboxing cast needs Type to hold a UInt32. A type of 0x12000004 decodes to
				// LIBRARY, STRING, subtype 4, so the switch below reads the String property.
				UInt32 type = (UInt32)eObj.GetPropertyValue( "Type" );

				this.Class = Constants.GET_BCDE_DATA_CLASS( type );
				this.Format = Constants.GET_BCDE_DATA_FORMAT( type );
				this.SubType = Constants.GET_BCDE_DATA_SUBTYPE( type );

				String BCDE_FORMAT_PropName;
				switch( this.Format )
				{
					case Constants.BCDE_FORMAT.DEVICE:
						BCDE_FORMAT_PropName = "Device";
						break;
					case Constants.BCDE_FORMAT.STRING:
						BCDE_FORMAT_PropName = "String";
						break;
					case Constants.BCDE_FORMAT.OBJECT:
						BCDE_FORMAT_PropName = "Id";
						break;
					case Constants.BCDE_FORMAT.OBJECT_LIST:
						BCDE_FORMAT_PropName = "Ids";
						break;
					case Constants.BCDE_FORMAT.INTEGER:
						BCDE_FORMAT_PropName = "Integer";
						break;
					case Constants.BCDE_FORMAT.BOOLEAN:
						BCDE_FORMAT_PropName = "Boolean";
						break;
					case Constants.BCDE_FORMAT.INTEGER_LIST:
						BCDE_FORMAT_PropName = "Integers";
						break;
					// Any format outside 1 to 7 lands here, including nibble values 8 to 15, which
					// have no named member.
					case Constants.BCDE_FORMAT.NONE:
					default:
						BCDE_FORMAT_PropName = "ObjectId";
						break;
				}

				this.Data = eObj.GetPropertyValue( BCDE_FORMAT_PropName );
			}
		}

		public override String ToString()
		{
			return String.Format( "Element: type={0} (class={1}, format={2}, subtype={3}), data={4}",
				this.Type.ToString( "X" ), this.Class, this.Format, this.SubType, this.Data );
		}

	}

	public class Device : Element
	{
		public BcdDeviceData.DeviceTypeValues DeviceType
		{
			get { return _deviceData.DeviceType; }
		}

		public object DeviceData
		{
			get
			{
				// Partition, File, Unknown and Locate build a new wrapper over the same WMI object
				// on each read; Boot, Ram and any other type return the wrapper made in the
				// constructor.
				switch( DeviceType )
				{
					case BcdDeviceData.DeviceTypeValues.Boot:
						return _deviceData;
					case BcdDeviceData.DeviceTypeValues.Partition:
						return new BcdDevicePartitionData( _deviceDataObj );
					case BcdDeviceData.DeviceTypeValues.File:
						return new BcdDeviceFileData( _deviceDataObj );
					case BcdDeviceData.DeviceTypeValues.Ram:
						return _deviceData;
					case BcdDeviceData.DeviceTypeValues.Unknown:
						return new BcdDeviceUnknownData( _deviceDataObj );
					case BcdDeviceData.DeviceTypeValues.Locate:
						return new BcdDeviceLocateElementData( _deviceDataObj );
					default:
						return _deviceData;
				}
			}
		}

		private readonly ManagementBaseObject _deviceDataObj;
		private readonly BcdDeviceData _deviceData;

		public Device( ManagementBaseObject eObj )
			: base( eObj )
		{
			// The cast throws InvalidCastException when the base constructor stored a non-null
			// value that is not a WMI object, as it does for an element whose format is not
			// DEVICE.
			_deviceDataObj = (ManagementBaseObject)Data;
			_deviceData = new BcdDeviceData( _deviceDataObj );
		}

		public override String ToString()
		{
			return String.Format( "{0}, deviceType={1}", base.ToString(), DeviceType );
		}
	}
}
