/*
 * Stores settings as string pairs and reads them back as typed values. Most getters return a
 * caller-supplied default, or a fixed fallback, when the key is missing or its text does not
 * parse. The unsigned getters reuse the signed ones by reinterpreting bits, and GetEnumFromInt
 * builds on GetInt32. Only the MAC and enum getters log parse failures.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using LorreTro.Virtualization;
using log4net;

namespace LorreTro.SysPrepUtils.ConfigHelpers
{
    public class FancyDictionary
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		private readonly Dictionary<string, string> _props = new Dictionary<string, string>();

        public void Add(string key, string value)
        {
            // Dictionary.Add throws on a duplicate or null key, so each key can be added once
            // only.
            _props.Add(key, value);
        }

        public bool TryGetValue(string key, out string value)
        {
            // Empty when the key is missing, so value is never null after the call.
            value = String.Empty;
            string val;
            bool res = _props.TryGetValue(key, out val);
            if (res)
            {
                value = val;
            }
            return res;
        }

		public string GetString(string key, string defaultValue)
		{
			string str;
			if (!_props.TryGetValue(key, out str))
			{
				str = defaultValue;
			}
			return str;
		}

        public Version GetVersion(string key)
        {
            string val;
            Version version;
            // A missing key and unparsable text both give new Version(), which is 0.0.
            if (!_props.TryGetValue(key, out val) || !Converter.TryParseVersion(val, out version))
            {
                version = new Version();
            }
            return version;
        }

        public string GetMACAddress(string key)
        {
            var macAddr = String.Empty;
            // A missing key or an empty stored value skips parsing and returns the empty string.
            if (TryGetValue(key, out macAddr) && !String.IsNullOrEmpty(macAddr))
            {
                try
                {
                    macAddr = Converter.FormatMACAddress(Converter.ParseMACAddress(macAddr));
                    if (String.IsNullOrEmpty(macAddr))
						macAddr = String.Empty;
                }
                catch (LorreTro.Virtualization.Exceptions.LorreTroException ex)
                {
                    Log.Error(string.Format("Invalid MACAddress={0}", macAddr), ex);
                    // An InvalidArgument error yields an empty result after logging. Any other
                    // error code is rethrown.
                    if (ex.Error.Code != LorreTro.Virtualization.Exceptions.ErrorCode.InvalidArgument)
                        throw;
                    macAddr = String.Empty;
                }
            }
            return macAddr;
        }

		public Int64 GetInt64(string key, Int64 defaultValue)
		{
			string val;
			Int64 valInt64;
			if (!_props.TryGetValue(key, out val) || !Int64.TryParse(val, out valInt64))
			{
				return defaultValue;
			}
			return valInt64;
		}

		public UInt64 GetUInt64(string key, UInt64 defaultValue)
		{
			// The bits are reinterpreted, so "-1" returns 18446744073709551615. Text above
			// Int64.MaxValue fails the signed parse and returns the default, which survives the
			// round trip unchanged.
			return unchecked((UInt64)GetInt64(key, unchecked((Int64)defaultValue)));
		}

		public Int32 GetInt32(string key, Int32 defaultValue)
        {
            string val;
            Int32 valInt32;
            if (!_props.TryGetValue(key, out val) || !Int32.TryParse(val, out valInt32))
            {
                return defaultValue;
            }
            return valInt32;
        }

		public UInt32 GetUInt32(string key, UInt32 defaultValue)
		{
			// The same reinterpretation applies here: "-1" gives 4294967295, while the text
			// "4294967295" fails Int32 parsing and returns the default.
			return unchecked((UInt32)GetInt32(key, unchecked((Int32)defaultValue)));
		}

		public Int16 GetInt16(string key, Int16 defaultValue)
		{
			string val;
			Int16 valInt16;
			if (!_props.TryGetValue(key, out val) || !Int16.TryParse(val, out valInt16))
			{
				return defaultValue;
			}
			return valInt16;
		}

		public UInt16 GetUInt16(string key, UInt16 defaultValue)
		{
			// Text outside the UInt16 range fails parsing and yields the default.
			string val;
			UInt16 valUInt16;
			if (!_props.TryGetValue(key, out val) || !UInt16.TryParse(val, out valUInt16))
			{
				return defaultValue;
			}
			return valUInt16;
		}

        public bool GetBoolean(string key, bool defaultValue)
        {
            string str;
            bool flag;
            // Text such as "1" or "yes" is not accepted by Boolean.TryParse and returns the
            // default.
            if (!_props.TryGetValue(key, out str) || !Boolean.TryParse(str, out flag))
            {
                return defaultValue;
            }
            return flag;
        }

		public byte GetByte(string key, byte defaultValue)
		{
			string str;
			byte b;
			if (!_props.TryGetValue(key, out str) || !Byte.TryParse(str, out b))
			{
				return defaultValue;
			}
			return b;
		}

		
		public string[] GetStringArray(string key)
		{
			string str;
			_props.TryGetValue(key, out str);
			// Only a missing key reaches this branch. An empty stored value instead splits into
			// one empty element.
			if (str == null)
			{
				return new string[0];
			}

			// For example, "a, b ,c" becomes {"a","b","c"}, and empty items between commas are
			// kept.
			var result = str.Split(',');
			for (var i = 0; i < result.Length; i++)
			{
				result[i] = result[i].Trim();
			}
			return result;
		}

		public T GetEnum<T>(string key, T defaultValue)
		{
			string val;
			T type = defaultValue;

			if (_props.TryGetValue(key, out val))
			{
				try
				{
					// Matching ignores case. Any ArgumentException from Enum.Parse, including one
					// for a non-enum T, leaves the default in place.
					type = (T) Enum.Parse(typeof (T), val, true);
				}
				catch (ArgumentException ex)
				{
					Log.Error("GeEnum", ex);
				}
			}
			return type;
		}

		public T GetEnumFromInt<T>(string key, T defaultValue)
			where T : System.IConvertible
		{
			var type = typeof (T);
			var result = defaultValue;
			// The default's integer value is the fallback, so a missing or unparsable key yields
			// the default's own value.
			var val = GetInt32(key, defaultValue.ToInt32(null));
			// A number that no member defines returns the default. For example, with {A=1,B=2},
			// "2" gives B and "5" gives the default.
			if (Enum.IsDefined(type, val))
			{
				foreach (T valItem in Enum.GetValues(type))
				{
					// The loop returns the first member whose value equals the number.
					if (valItem.ToInt32(null) != val)
						continue;

					return valItem;
				}
			}
			return result;
		}
    }
}
