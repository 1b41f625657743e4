/*
 * Represents one port or an inclusive port range and converts it to and from text: ParsePorts
 * splits a comma list and hands each piece to Parse, which reads one number or a hyphenated pair,
 * and ToString writes the same form back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Globalization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContract(IsReference = true)]
    public class Port : ICloneable
    {
        public const string AllPortsString = "All";
        
        [DataMember]
        public ushort minPort;
        [DataMember]
        public ushort maxPort;

        public Port()
        {
        }

        public Port(ushort minPort, ushort maxPort):
            this()
        {
            this.minPort = minPort;
            this.maxPort = maxPort;
        }

        public override string ToString()
        {
            return (minPort != maxPort ? minPort.ToString(CultureInfo.InvariantCulture) + "-" + maxPort.ToString(CultureInfo.InvariantCulture) : minPort.ToString(CultureInfo.InvariantCulture));
        }

        public static List<Port> ParsePorts(String portsStr)
        {
            List<Port> result = new List<Port>();

            // A null or empty string, or "All" in any letter case, means the whole range 0 to
            // 65535.
            if (String.IsNullOrEmpty(portsStr) || String.Compare(portsStr, AllPortsString, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                result.Add(new Port(0, 65535));

                return result;
            }

            String[] sep = {", ", ","};

            // Empty entries are dropped, so "80,,443" yields two ports; a bad entry makes Parse
            // throw and no list is returned.
            String[] portStrArr = portsStr.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            foreach (string portString in portStrArr)
            {
                result.Add(Parse(portString));
            }

            return result;
        }

        public static Port Parse(String portString)
        {
            Port result = new Port();

            String[] sep = { "- ", "-" };

            String[] minMaxStr = portString.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            // Three or more pieces, or none, leave both ports at zero.
            if (minMaxStr.Length == 1)
            {
                // ushort.Parse throws FormatException or OverflowException for text that is not a
                // number from 0 to 65535.
                ushort port = ushort.Parse(minMaxStr[0], CultureInfo.InvariantCulture);

                result.minPort = port;
                result.maxPort = port;
            }
            else if (minMaxStr.Length == 2)
            {
                ushort minPort = ushort.Parse(minMaxStr[0], CultureInfo.InvariantCulture);
                ushort maxPort = ushort.Parse(minMaxStr[1], CultureInfo.InvariantCulture);

                // A reversed range such as "90-80" is stored as 80 to 90.
                if (minPort > maxPort)
                {
                    ushort tmpPort = minPort;
                    minPort = maxPort;
                    maxPort = tmpPort;
                }

                result.minPort = minPort;
                result.maxPort = maxPort;
            }

            return result;
        }

        /// <summary>
        /// Catches every exception from Parse; port is assigned only on success, so on failure it
        /// keeps the value passed in.
        /// </summary>
        public static bool TryParse(string portString, ref Port port)
        {
            var bResult = false;

            try
            {
                port = Parse(portString);
                bResult = true;
            }
            catch
            {
            }

            return bResult;
        }

        public object Clone()
        {
            return new Port(minPort, maxPort);
        }
    }
}
