using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace LorreTro.CommonHelpers
{
	/// <summary>
	/// XmlSerialization
	/// </summary>
	public static class XmlSerialization
	{
		/// <summary>
		/// XmlSerializeToString
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="data"></param>
		/// <returns></returns>
		public static string XmlSerializeToString<T>(T data)
		{
			// GetBuffer can be longer than the data, so only stream.Length bytes are decoded. A
			// leading UTF-8 byte order mark, if the serializer writes one, stays in the string.
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (MemoryStream stream = new MemoryStream())
			{
				serializer.Serialize(stream, data);
				return System.Text.Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
			}
		}
		/// <summary>
		/// XmlDeserializer
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="xmlData"></param>
		/// <returns></returns>
		public static T XmlDeserializer<T>(string xmlData)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlData)))
			{
				return (T)serializer.Deserialize(stream);
			}
		}

		/// <summary>
		/// XmlSerializeToByteArray
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="data"></param>
		/// <returns></returns>
		public static byte[] XmlSerializeToByteArray<T>(T data)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (MemoryStream stream = new MemoryStream())
			{
				serializer.Serialize(stream, data);
				// ToArray copies exactly stream.Length bytes, including any byte order mark, and
				// XmlDeserializer(byte[]) reads them back.
				return stream.ToArray();
			}
		}
		/// <summary>
		/// XmlDeserializer
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="xmlData"></param>
		/// <returns></returns>
		public static T XmlDeserializer<T>(byte[] xmlData)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (MemoryStream stream = new MemoryStream(xmlData))
			{
				return (T)serializer.Deserialize(stream);
			}
		}
	}
}
