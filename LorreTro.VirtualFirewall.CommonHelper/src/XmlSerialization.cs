/*
 * Serializes any T to XML and back with XmlSerializer, going through a MemoryStream as either a
 * UTF-8 string or a byte array. Every call constructs a fresh serializer for typeof(T).
 */
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    public static class XmlSerialization
    {
        public static string XmlSerializeToString<T>(T data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, data);
                // GetBuffer exposes the stream's whole internal array, which can be longer than
                // what was written, so only Length bytes are decoded.
                return Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        public static T XmlDeserializer<T>(string xmlData)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xmlData)))
            {
                // Deserialize throws InvalidOperationException when the XML is malformed or
                // doesn't match T.
                return (T)serializer.Deserialize(ms);
            }
        }

        public static byte[] XmlSerializeToByteArray<T>(T data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, data);
                // ToArray copies just the written bytes into a new array.
                return ms.ToArray();
            }
        }

        public static T XmlDeserializer<T>(byte[] xmlData)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (MemoryStream ms = new MemoryStream(xmlData))
            {
                return (T)serializer.Deserialize(ms);
            }
        }
    }

}
