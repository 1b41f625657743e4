/*
 * Keeps configuration properties as string pairs and reads them back as typed values. Entries go
 * in through Add. Each getter looks up the key and parses the stored text, returning a
 * caller-supplied default or a fixed empty value when the key is missing or the text does not
 * parse. MAC address and enum reads log parse errors through the shared class logger rather than
 * passing them on, except for MAC address errors other than an invalid address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using LorreTro.Virtualization.Exceptions;
using log4net;

namespace LorreTro.Virtualization.SysPrepUtils.ConfigHelpers
{
    public class FancyDictionary
    {
        public void Add(string key, string value)
        {
            // Dictionary.Add throws on a duplicate or null key, so each key can be added only
            // once.
            _props.Add(key, value);
        }

        public bool TryGetValue(string key, ref string value)
        {
            // A null argument becomes empty, so on a miss the caller gets its own value back, or
            // empty if it passed null.
            value = value ?? string.Empty;

            string v;
            bool ret = _props.TryGetValue(key, out v);
            if (ret)
                value = v;
            return ret;
        }

        public string GetString(string key, string defaultValue)
        {
            string ret;
            if (!_props.TryGetValue(key, out ret))
                ret = defaultValue;
            return ret;
        }

        public Version GetVersion(string key)
        {
            string value;
            Version ret;
            // A missing key or unparseable text both yield new Version(), which reads as 0.0.
            if (!_props.TryGetValue(key, out value) || !Converter.TryParseVersion(value, out ret))
                ret = new Version();

            return ret;
        }

        public string GetMACAddress(string key)
        {
            string mac = string.Empty;
            // A missing key and an empty stored value both return empty without parsing. Otherwise
            // the text is parsed to bytes and formatted back, so callers get one normalized
            // spelling.
            if (TryGetValue(key, ref mac) && !string.IsNullOrEmpty(mac))
            {
                try
                {
                    byte[] data = Converter.ParseMACAddress(mac);
                    mac = Converter.FormatMACAddress(data);
                    if (string.IsNullOrEmpty(mac))
                        mac = string.Empty;
                }
                catch (LorreTroException ex)
                {
                    Log.Error(
                        string.Format("Invalid MACAddress={0}", mac), ex);
                    // Only an invalid-address error is turned into an empty result; any other
                    // LorreTroException is logged and rethrown.
                    if (ex.Error.Code == ErrorCode.NICInvalidMACAddress)
                        mac = string.Empty;
                    else
                        throw;
                }
            }

            return mac;
        }

        public Int64 GetInt64(string key, Int64 defaultValue)
        {
            string value;
            Int64 ret;
            if (!_props.TryGetValue(key, out value) || !Int64.TryParse(value, out ret))
                return defaultValue;
            return ret;
        }

        public UInt64 GetUInt64(string key, UInt64 defaultValue)
        {
            // The conversion goes through GetInt64, so stored text above Int64.MaxValue, such as
            // "18446744073709551615", fails parsing and the default is returned.
            return (UInt64)GetInt64(key, (Int64)defaultValue);
        }

        public Int32 GetInt32(string key, Int32 defaultValue)
        {
            string value;
            Int32 ret;
            if (!_props.TryGetValue(key, out value) || !Int32.TryParse(value, out ret))
                return defaultValue;
            return ret;
        }

        public UInt32 GetUInt32(string key, UInt32 defaultValue)
        {
            // The conversion goes through GetInt32, so text above Int32.MaxValue, such as
            // "4294967295", returns the default.
            return (UInt32)GetInt32(key, (Int32)defaultValue);
        }

        public Int16 GetInt16(string key, Int16 defaultValue)
        {
            string value;
            Int16 ret;
            if (!_props.TryGetValue(key, out value) || !Int16.TryParse(value, out ret))
                return defaultValue;
            return ret;
        }

        public UInt16 GetUInt16(string key, UInt16 defaultValue)
        {
            // Text outside the UInt16 range fails parsing and yields the default.
            string value;
            UInt16 ret;
            if (!_props.TryGetValue(key, out value) || !UInt16.TryParse(value, out ret))
                return defaultValue;
            return ret;
        }

        public Boolean GetBoolean(string key, Boolean defaultValue)
        {
            string value;
            Boolean ret;
            // Only "true" or "false" parse, in any case and with surrounding spaces. Text such as
            // "1" or "yes" returns the default.
            if (!_props.TryGetValue(key, out value) || !Boolean.TryParse(value, out ret))
                return defaultValue;
            return ret;
        }

        public Byte GetByte(string key, Byte defaultValue)
        {
            string value;
            Byte ret;
            if (!_props.TryGetValue(key, out value) || !Byte.TryParse(value, out ret))
            {
                return defaultValue;
            }
            return ret;
        }

        public string[] GetStringArray(string key)
        {
            string value;
            // A miss leaves value null, which yields an empty array rather than null.
            _props.TryGetValue(key, out value);

            if (value == null)
                return new string[] { };

            // Empty items are kept, so "a, b,,c" gives "a", "b", "", "c" after trimming.
            string[] elements = value.Split(',');
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i] = elements[i].Trim();
            }
            return elements;
        }

        public T GetEnum<T>(string key, T defaultValue)
        {
            T value = defaultValue;
            string valueString = string.Empty;
            if (_props.TryGetValue(key, out valueString))
            {
                try
                {
                    // Names match without regard to case. On an ArgumentException the error is
                    // logged and the default is returned.
                    value = (T)Enum.Parse(typeof (T), valueString, true);
                }
                catch (ArgumentException ex)
                {
                    Log.Error("GeEnum", ex);
                }
            }
            return value;
        }

        public T GetEnumFromInt<T>(string key, T defaultValue) where T : IConvertible
        {
            Type enumType = typeof(T);
            T value = defaultValue;
            // The default's integer value is the fallback for a missing or unparseable key. For
            // example, with member B = 2, stored "2" returns B, while stored "7" is undefined and
            // returns the default.
            Int32 valueInt = GetInt32(key, defaultValue.ToInt32(null));
            if (Enum.IsDefined(enumType, valueInt))
            {
                // Enum.GetValues means boxing!!!
                foreach (T val in Enum.GetValues(enumType))
                    if (val.ToInt32(null) == valueInt)
                    {
                        value = val;
                        break;
                    }

                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Uses the default comparer, so key lookups are case-sensitive.
        /// </summary>
        private readonly Dictionary<string, string> _props = new Dictionary<string, string>();
        private static readonly ILog Log
            = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
