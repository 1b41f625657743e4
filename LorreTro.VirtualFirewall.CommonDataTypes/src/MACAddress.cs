/*
 * Holds a six-byte hardware address and converts it to and from text. The constructor rejects any
 * other length and copies the input, while Parse accepts colon-separated hex pairs or twelve bare
 * hex digits. TryParse wraps Parse and turns every exception into a false result.
 */
using System;

using System.Runtime.Serialization;
using System.Globalization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
	[DataContract(IsReference=true)]
	public class MACAddress
	{
    /// <summary>
    /// Byte count enforced by the constructor and by both forms that Parse accepts.
    /// </summary>
    public const int Length = 6;

    [DataMember]
    private byte[] _address;

    public MACAddress(byte[] b)
    {
      if (b == null)
      {
        throw new ArgumentNullException("b");
      }

      if (b.Length != MACAddress.Length)
      {
        throw new ArgumentOutOfRangeException("b");
      }

      _address = new byte[b.Length];
      Array.Copy(b, _address, b.Length);

    } // MACAddress

    /// <summary>
    /// Returns the internal array itself, so writing to the result changes this address.
    /// </summary>
    public byte[] GetAddressBytes()
    {
      return this._address;

    } // GetAddressBytes


    /// <summary>
    /// Always uppercase two-digit hex with colons, for example "00:1A:2B:3C:4D:5E", which Parse
    /// reads back.
    /// </summary>
    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture
        , "{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}"
            , _address[0], _address[1], _address[2]
            , _address[3], _address[4], _address[5]);
    }

    // static parse functions
    public static MACAddress Parse(string strAddress)
    {
      // A null argument throws NullReferenceException here; TryParse catches it and returns false.
      strAddress = strAddress.Trim();
      if (string.IsNullOrEmpty(strAddress))
      {
        throw new ArgumentNullException(strAddress);
      }

      if (strAddress.Contains(":"))
      {
        // Empty entries are removed and each part is trimmed, so "00: 1A: 2B: 3C: 4D: 5E" parses
        // as well; exactly six parts are required.
        string[] strParts = strAddress.Split(new string[] { ":"
            , ": "}, StringSplitOptions.RemoveEmptyEntries);
        if (strParts.Length != MACAddress.Length)
        {
          throw new ArgumentOutOfRangeException(strAddress);
        }

        byte[] bAddress = new byte[MACAddress.Length];
        int nIndex = 0;
        foreach (string strPart in strParts)
        {
          // byte.Parse throws FormatException for non-hex text and OverflowException for a part
          // such as "100".
          bAddress[nIndex++] = byte.Parse(strPart.Trim()
            , NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        return new MACAddress(bAddress);
      }

      // Without colons only twelve hex digits are accepted, so the dash form "00-1A-2B-3C-4D-5E"
      // (17 characters) throws.
      if (strAddress.Length != 12)
      {
        throw new ArgumentOutOfRangeException(strAddress);
      }

      byte[] bRawAddress = new byte[MACAddress.Length];
      for (int i = 0; i < MACAddress.Length; i++)
      {
        bRawAddress[i] = byte.Parse(strAddress.Substring(i * 2, 2)
          , NumberStyles.HexNumber, CultureInfo.InvariantCulture);
      }

      return new MACAddress(bRawAddress);

    } // Parse

    public static bool TryParse(string strAddress, out MACAddress mac)
    {
      // Starts from a new six-byte address of zeros, so a failed parse leaves mac set to that
      // value rather than null.
      mac = new MACAddress(new byte[MACAddress.Length]);
      try
      {
        mac = MACAddress.Parse(strAddress);
        return true;
      }
      catch
      {
      }
      return false;
    }

    /// <summary>
    /// Compares binary arrays.
    /// </summary>
    /// <param name="first">First array to compare</param>
    /// <param name="second">Second array to compare</param>
    /// <returns>Returns true if all elements are the same in both arrays.
    /// Returns false if arrays have different length or at least one element is different.</returns>
    private bool CompareArrays(Byte[] first, Byte[] second)
    {
      Boolean result = true;

      if (first == null && second == null)
      {
        result = true;
      }
      else if (first == null || second == null || first.Length != second.Length)
      {
        result = false;
      }
      else
      {
        for (int i = 0; i < first.Length && result != false; i++)
          if (first[i] != second[i])
          {
            result = false;

          } // if
      } // if

      return result;

    } // CompareArrays

  } // MACAddress

}
