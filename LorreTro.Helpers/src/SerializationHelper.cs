/*
 * Converts objects to and from DataContract XML, either as text or in the binary XML format of
 * XmlDictionaryWriter, and checks by reflection whether a type looks serializable. The overloads
 * without a knownTypes argument share one serializer per root type. These serializers live in
 * PreLoadedSerializers under SerializersSyncObj and are built with whatever KnownTypes holds at
 * that moment. The overloads that take knownTypes build a new serializer on each call and leave
 * the cache alone. Text from SerializeDataContract is read back by the string overloads, and bytes
 * from SerializeDataContractBytes by the byte overloads, since the two formats are not
 * interchangeable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace LorreTro.Helpers
{
    public static class SerializationHelper
    {
        /// <summary>
        /// Cache keyed by root type: a serializer is created on the first call for its type and
        /// reused afterwards, so later changes to KnownTypes do not reach types already cached.
        /// </summary>
        private static readonly Dictionary<Type, DataContractSerializer> PreLoadedSerializers = new Dictionary<Type, DataContractSerializer>();
        /// <summary>
        /// Guards only the lookup and insert in PreLoadedSerializers; the reading and writing
        /// itself runs outside the lock.
        /// </summary>
        private static readonly object SerializersSyncObj = new object();
        /// <summary>
        /// Known types given to every cached serializer; set it before the first use of a root
        /// type, because the array is read only when that type's serializer is built.
        /// </summary>
        public static Type[] KnownTypes = new Type[0];

        public static T DeserializeDataContract<T>(string dataXml)
        {
            T obj;
            using (var stringReader = new StringReader(dataXml))
            {
                var reader = new XmlTextReader(stringReader);
                // A document containing a DTD makes the read throw instead of having its entities
                // expanded.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                DataContractSerializer dataContractSerializer;
                lock (SerializersSyncObj)
                {
                    // Lookup and insert happen inside one lock, so concurrent first calls for the
                    // same type end up with a single cached serializer.
                    if (PreLoadedSerializers.ContainsKey(typeof(T)))
                    {
                        dataContractSerializer = PreLoadedSerializers[typeof(T)];
                    }
                    else
                    {
                        dataContractSerializer = new DataContractSerializer(typeof(T), KnownTypes);
                        PreLoadedSerializers[typeof(T)] = dataContractSerializer;
                    }
                }
                // The root element must carry the data contract name and namespace of T, as
                // SerializeDataContract writes them for the same root type.
                obj = (T)dataContractSerializer.ReadObject(reader);
            }
            return obj;
        }

        /// <summary>
        /// Uses the given knownTypes for this call only: the serializer is neither taken from nor
        /// added to the cache, and KnownTypes is ignored.
        /// </summary>
        public static T DeserializeDataContract<T>(string dataXml, Type[] knownTypes)
        {
            var stringReader = new StringReader(dataXml);
            var reader = new XmlTextReader(stringReader);
            reader.DtdProcessing = DtdProcessing.Prohibit;
            var dataContractSerializer = new DataContractSerializer(typeof(T), knownTypes);
            var result = (T)dataContractSerializer.ReadObject(reader);
            return result;
        }

        /// <summary>
        /// The value is written under rootType's root element and cached by rootType, so a value of
        /// a derived type must be listed in KnownTypes.
        /// </summary>
        public static string SerializeDataContract(object dataContract, Type rootType)
        {
            string result;
            using (var stringWriter = new StringWriter())
            {
                var writer = new XmlTextWriter(stringWriter);
                DataContractSerializer serializer;
                lock (SerializersSyncObj)
                {
                    if (PreLoadedSerializers.ContainsKey(rootType))
                    {
                        serializer = PreLoadedSerializers[rootType];
                    }
                    else
                    {
                        serializer = new DataContractSerializer(rootType, KnownTypes);
                        PreLoadedSerializers[rootType] = serializer;
                    }
                }

                // Together these three calls write the root element, then the members, then the
                // closing tag.
                serializer.WriteStartObject(writer, dataContract);
                serializer.WriteObjectContent(writer, dataContract);
                serializer.WriteEndObject(writer);
                result = stringWriter.ToString();
            }
            return result;
        }


        /// <summary>
        /// Same as the overload above, with the root type taken from TRootType instead of being
        /// passed in.
        /// </summary>
        public static string SerializeDataContract<TRootType>(object dataContract)
        {
            return SerializeDataContract(dataContract, typeof(TRootType));
        }

        public static T DeserializeDataContract<T>(Byte[] dataBytes)
        {
            // Expects the binary XML that SerializeDataContractBytes produces, not text; quotas
            // are at their maximum, so depth, string and array lengths are not limited.
            var reader = XmlDictionaryReader.CreateBinaryReader(dataBytes, XmlDictionaryReaderQuotas.Max);
            DataContractSerializer serializer;
            lock (SerializersSyncObj)
            {
                if (PreLoadedSerializers.ContainsKey(typeof(T)))
                {
                    serializer = PreLoadedSerializers[typeof(T)];
                }
                else
                {
                    serializer = new DataContractSerializer(typeof(T), KnownTypes);
                    PreLoadedSerializers[typeof(T)] = serializer;
                }
            }

            var result = (T)serializer.ReadObject(reader);
            return result;
        }

        public static T DeserializeDataContract<T>(Byte[] dataBytes, Type[] knownTypes)
        {
            // Binary counterpart of the knownTypes overload above: an uncached serializer, with
            // KnownTypes ignored.
            var reader = XmlDictionaryReader.CreateBinaryReader(dataBytes, XmlDictionaryReaderQuotas.Max);
            var dataContractSerializer = new DataContractSerializer(typeof(T), knownTypes);
            var result = (T)dataContractSerializer.ReadObject(reader);
            return result;
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static Byte[] SerializeDataContractBytes<TRootType>(object dataContract)
        {
            byte[] arr;
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = XmlDictionaryWriter.CreateBinaryWriter(memoryStream))
                {
                    DataContractSerializer serializer;
                    lock (SerializersSyncObj)
                    {
                        if (PreLoadedSerializers.ContainsKey(typeof(TRootType)))
                        {
                            serializer = PreLoadedSerializers[typeof(TRootType)];
                        }
                        else
                        {
                            serializer = new DataContractSerializer(typeof(TRootType), KnownTypes);
                            PreLoadedSerializers[typeof(TRootType)] = serializer;
                        }
                    }

                    serializer.WriteStartObject(writer, dataContract);
                    serializer.WriteObjectContent(writer, dataContract);
                    serializer.WriteEndObject(writer);
                }
                // ToArray runs after the writer's using block has flushed all output into the
                // stream, and MemoryStream.ToArray still returns the data once the stream is
                // closed.
                arr = memoryStream.ToArray();
            }
            return arr;
        }

        public static bool IsTypeSerializable(Type type)
        {
            var result = IsTypeSerializable(type, new List<Type>());
            return result;
        }

        /// <summary>
        /// Returns false only for a type that lacks IsSerializable and [Serializable] but has
        /// [DataContract], where some checked member type has none of IsSerializable,
        /// [Serializable] or [DataContract]. A type with none of these attributes is reported
        /// serializable. Each failing type is appended to othertypesFailingSerialization without
        /// removing duplicates, so the list must not be null.
        /// </summary>
        public static bool IsTypeSerializable(Type type, List<Type> othertypesFailingSerialization)
        {
            var isSerializable = true;
            if (!type.IsSerializable)
            {
                if (type.GetCustomAttributes(typeof(SerializableAttribute), false).Length == 0)
                {
                    // Trying to check if a class is decorated with DataContractAttribute.
                    if (type.GetCustomAttributes(typeof(DataContractAttribute), false).Length != 0)
                    {
                        // Pairs each [DataMember] member with a type to test. Example: a field of
                        // type List<Foo> adds two pairs, one for List<Foo> and one for its
                        // argument Foo.
                        var types = new List<KeyValuePair<MemberInfo, Type>>();
                        // GetFields and GetProperties without flags return public instance and
                        // static members only, so private [DataMember] members are not examined.
                        var fields = type.GetFields();
                        foreach (var fieldInfo in fields)
                        {
                            // Member is flagged to be serialized, add it to the list.
                            if (fieldInfo.GetCustomAttributes(typeof(DataMemberAttribute), false).Length != 0)
                            {
                                types.Add(new KeyValuePair<MemberInfo, Type>(fieldInfo, fieldInfo.FieldType));

                                // Examine Generic arguments which are not accessible from outside.
                                if (fieldInfo.FieldType.IsGenericType)
                                {
                                    var genTypes = fieldInfo.FieldType.GetGenericArguments();
                                    var info = fieldInfo;
                                    types.AddRange(genTypes.Select(value => new KeyValuePair<MemberInfo, Type>(info, value)));
                                }
                            }
                        }
                        var properties = type.GetProperties();
                        foreach (var propertyInfo in properties)
                        {
                            // Member is flagged to be serialized, add it to the list.
                            if (propertyInfo.GetCustomAttributes(typeof(DataMemberAttribute), false).Length != 0)
                            {
                                types.Add(new KeyValuePair<MemberInfo, Type>(propertyInfo, propertyInfo.PropertyType));

                                // Examine Generic arguments which are not accessible from outside.
                                if (propertyInfo.PropertyType.IsGenericType)
                                {
                                    var genTypes = propertyInfo.PropertyType.GetGenericArguments();
                                    var info = propertyInfo;
                                    types.AddRange(genTypes.Select(value2 => new KeyValuePair<MemberInfo, Type>(info, value2)));
                                }
                            }
                        }
                        // Only the collected types themselves are tested; their own members are
                        // not inspected, so a failing type nested deeper is not found.
                        foreach (var kvp in types)
                        {
                            var memberType = kvp.Value;
                            var memberSerializable = !(!memberType.IsSerializable && memberType.GetCustomAttributes(typeof(SerializableAttribute), false).Length == 0)
                                || memberType.GetCustomAttributes(typeof(DataContractAttribute), false).Length != 0;
                            if (!memberSerializable)
                            {
                                isSerializable = false;
                                othertypesFailingSerialization.Add(memberType);
                            }
                        }
                    }
                }
            }
            var result = isSerializable;
            return result;
        }
    }
}
