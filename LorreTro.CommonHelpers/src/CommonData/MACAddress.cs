/*
 * Holds a six-byte hardware address and converts it to and from text. Parse accepts
 * colon-separated hex pairs or twelve bare hex digits, fills a byte array and passes it to the
 * constructor, which checks the length and copies the bytes into the one serialized field.
 * ToString formats that field, and TryParse wraps Parse.
 */
using System;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using System.Globalization;
using System.Runtime.Serialization;


namespace LorreTro.CommonHelpers.CommonData
{
    [DataContract(IsReference = true)]
    public class MACAddress
    {
        public const int Length = 6;
        
        /// <summary>
        /// Only this array is serialized. DataContractSerializer does not run the constructor when
        /// it reads an instance, so the constructor's length check does not apply to deserialized
        /// addresses.
        /// </summary>
        [DataMember]
        private byte[] _address;

        public MACAddress(byte[] b)
        {
            if (b == null)
            {
                throw new ArgumentNullException("b");
            }

            if (b.Length != 6)
            {
                throw new ArgumentOutOfRangeException("b");
            }

            // Copying means later writes to the caller's array do not change this address.
            _address = new byte[b.Length];
            Array.Copy(b, _address, b.Length);
        }

        public byte[] GetAddressBytes()
        {
            return _address;
        }

        public override string ToString()
        {
            // Bytes 0, 26, 43, 60, 77, 94 print as "00:1A:2B:3C:4D:5E".
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", 
                _address[0], _address[1], _address[2], _address[3], _address[4], _address[5]);
        }

        public static MACAddress Parse(string strAddress)
        {
            strAddress = strAddress.Trim();

            if (String.IsNullOrEmpty(strAddress))
            {
                throw new ArgumentNullException(strAddress);
            }

            if (strAddress.Contains(":"))
            {
                // Each piece is trimmed before parsing, so text with spaces after the colons, such
                // as "00: 1A: 2B: 3C: 4D: 5E", still reads as six bytes.
                string[] bytes = strAddress.Split(new string[] { ":", ": " }, StringSplitOptions.RemoveEmptyEntries);

                if (bytes.Length != 6)
                {
                    throw new ArgumentOutOfRangeException(strAddress);
                }


                byte[] bres = new byte[6];
                int index = 0;
                foreach (string b in bytes)
                {
                    bres[index++] = byte.Parse(b.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                return new MACAddress(bres);
            }
            else 
            {
                // Without colons, "001A2B3C4D5E" is read two characters at a time into 0x00, 0x1A,
                // 0x2B, 0x3C, 0x4D and 0x5E.
                if (strAddress.Length != 6 * 2)
                {
                    throw new ArgumentOutOfRangeException(strAddress);
                }

                byte[] bres = new byte[6];

                for (int i = 0; i < 6; i++)
                {
                    bres[i] = byte.Parse(strAddress.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                return new MACAddress(bres);
            }
        }

         public static bool TryParse(string strAddress, out MACAddress mac)
        {
             mac = new MACAddress(new byte[6]);

             // Any exception from Parse, including one for a non-hex digit or a wrong piece count,
             // makes this return false.
             try
             {
                 mac = Parse(strAddress);
                 return true;
             }
             catch
             {
             }

             return false;
        }

        bool CompareArrays(byte[] first, byte[] second)
        {
            bool result = true;


            if (first == null && second == null)
            {
                result = true;
            }
            else
            {
                for (int i = 0; i < first.Length && result != false ; i++)
                {
                    if (first[i] != second[i])
                    {
                        result = false;
                    }
                }
            }


            return result;
        }
    }
}
