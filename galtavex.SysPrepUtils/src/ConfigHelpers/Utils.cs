/*
 * Converts deserialized configuration arrays into FancyDictionary collections and handles a few
 * small conversions. The Populate overloads nest: each level creates a container, calls the
 * overload one level down to fill it, and appends it. A null array at any level adds nothing. When
 * isEncoded is set, every Data value passes through the hex decoder. The other helpers convert
 * byte counts to megabytes, recognise certain kernel file names and build a service pack label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorreTro.SysPrepUtils.ConfigHelpers
{
    public static class Utils
    {
        public static void Populate(Data[] arr, FancyDictionary dictionary, bool isEncoded)
        {
            if (arr != null)
            {
                foreach (Data data in arr)
                {
                    string value = isEncoded ? DecodeHex4EncodedString(data.Value) : data.Value;
                    dictionary.Add(data.Item, value);                   
                }
            }           
        }

        internal static void Populate(Element[] arr, List<FancyDictionary> list, bool isEncoded)
        {
            if (arr != null)
            {
                foreach (Element e in arr)
                {
                    FancyDictionary d = new FancyDictionary();
                    Populate(e.Data, d, isEncoded);
                    list.Add(d);
                }
            }
        }

        internal static void Populate(ElementList[] arr, List<List<FancyDictionary>> listList, bool isEncoded)
        {
            if (arr != null)
            {
                foreach (ElementList e in arr)
                {
                    List<FancyDictionary> list = new List<FancyDictionary>();                    
                    Populate(e.Element, list, isEncoded);
                    listList.Add(list);
                }
            }
        }

        /// <summary>
        /// Unlike the other overloads, an EList whose E array is empty still appends an empty list,
        /// so listListAggList gets one entry per EList.
        /// </summary>
        internal static void Populate(EList[] arr, List<List<AggregateList>> listListAggList, bool isEncoded)
        {
            if (arr != null)
            {
                foreach (EList eList in arr)
                {
                    List<AggregateList> listAggList = new List<AggregateList>();
                    if(eList.E.Length > 0)
                    {
                        E[] eArr = eList.E;
                        foreach (E e in eArr)
                        {
                            var aggList = new AggregateList();
                            aggList.Head = new FancyDictionary();
                            Populate(e.Head, aggList.Head, isEncoded);
                            // Head is always created, but Leaves stays unset when the source has
                            // no Leaves.
                            if (e.Leaves != null)
                            {
                                aggList.Leaves = new List<FancyDictionary>();
                                Populate(e.Leaves.Element, aggList.Leaves, isEncoded);
                            }
                            listAggList.Add(aggList);
                        }

                    }
                    listListAggList.Add(listAggList);
                }
            }
        }

        /// <summary>
        /// Bytes are divided by 1048576 (1024*1024) and roundUpValue is added before rounding.
        /// Decimal.Round rounds midpoints to even, so 1572864 bytes with 0 gives 1.5, which rounds
        /// to 2, while 2621440 bytes gives 2.5, which rounds to 2.
        /// </summary>
        public static decimal GetSizeInMB(decimal size, decimal roundUpValue)
        {
            return Decimal.Round(size / 1048576 + roundUpValue, 0 );
        }

        /// <summary>
        /// Each '#' must be followed by exactly four hex digits giving one UTF-16 code unit, so
        /// "a#0041b" becomes "aAb". All other characters are copied unchanged.
        /// </summary>
        public static string DecodeHex4EncodedString(string encodedCDATA)
        {
            if(String.IsNullOrEmpty(encodedCDATA))
                return encodedCDATA;
            StringBuilder sb = new StringBuilder();
            int index = 0;
            while (index < encodedCDATA.Length)
            {
                char c = encodedCDATA[index++];
                if (c != '#')
                {
                    sb.Append(c);
                    continue;
                }
                ushort number;
                // A '#' with fewer than four characters after it, or followed by non-hex text,
                // makes the whole input come back unchanged rather than partly decoded.
                if ((index + 4 > encodedCDATA.Length) || !(UInt16.TryParse(encodedCDATA.Substring(index, 4), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out number)))
                    return encodedCDATA;
                sb.Append((char)number);
                index += 4;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true for hal.dll and ntoskrnl.exe in any case. For ntkrnlpa.exe it returns true
        /// only when internalFileName differs from fileName ignoring case, so ("NTKRNLPA.EXE",
        /// "ntkrnlpa.exe") gives false and ("ntkrnlpa.exe", "ntkrnlmp.exe") gives true.
        /// </summary>
        public static bool IsRenamedSysFile(string fileName, string internalFileName)
        {
            string original = fileName.ToLowerInvariant();
            return (original == "hal.dll" || original == "ntoskrnl.exe") 
                || (original == "ntkrnlpa.exe" && 
                    !fileName.Equals(internalFileName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Zero maps to "RTM" and any other value to "SP" plus the number, so 2 gives "SP2".
        /// </summary>
        public static string GetSPKey(int servicePackMajorVersion)
        {
            if (servicePackMajorVersion == 0)
                return string.Format("RTM");
            return string.Format("SP{0}", servicePackMajorVersion);
        }
    }
}
