using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace LorreTro.Helpers.Storage
{
    public delegate void ApplicationDataSetVersionHandler(int currentVersion, int desiredVersion);

    internal static class Config
    {
        /// <summary>
        /// Only a file name with no directory, so callers supply the folder.
        /// </summary>
        public const string SettingsFileName = @"settings.xml";
    }

    /// <summary>
    /// The program's roaming folder and the settings kept in its settings file. Init names the
    /// folder; Current reads the file on first use after each Init.
    /// </summary>
    public sealed class ApplicationData
    {
        private static readonly object Sync = new object();
        private static ApplicationData _current;

        private ApplicationData(string folderPath)
        {
            RoamingSettings = new ApplicationDataContainer(Path.Combine(folderPath, Config.SettingsFileName));
        }

        /// <summary>
        /// The product's folder under the user's roaming application data; set by Init.
        /// </summary>
        public static string RoamingFolderPath { get; private set; }

        public static ApplicationData Current
        {
            get
            {
                lock (Sync)
                    return _current ?? (_current = new ApplicationData(RoamingFolderPath));
            }
        }

        public ApplicationDataContainer RoamingSettings { get; }

        /// <summary>
        /// Creates the folder when it is missing. A rooted name is used as the folder itself.
        /// </summary>
        public static void Init(string productFolderName)
        {
            var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productFolderName);
            Directory.CreateDirectory(folderPath);
            lock (Sync)
            {
                RoamingFolderPath = folderPath;
                _current = null;
            }
        }
    }

    /// <summary>
    /// Named values kept in one XML file, each with its type, e.g.
    /// &lt;value key="SmtpServerPort" type="System.Int32"&gt;25&lt;/value&gt;. Changes to Values stay
    /// in memory until Save.
    /// </summary>
    public sealed class ApplicationDataContainer
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string RootElement = "settings";
        private const string ValueElement = "value";
        private const string KeyAttribute = "key";
        private const string TypeAttribute = "type";

        private readonly string _filePath;
        private readonly object _saveSync = new object();

        internal ApplicationDataContainer(string filePath)
        {
            _filePath = filePath;
            Values = new ConcurrentDictionary<string, object>(Load(filePath));
        }

        public IDictionary<string, object> Values { get; }

        /// <summary>
        /// A stored value of another type is converted where it can be, e.g. a decimal read as an
        /// int; a missing or unconvertible one gives defaultValue.
        /// </summary>
        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            object value;
            if (!Values.TryGetValue(key, out value) || value == null)
                return defaultValue;
            if (value is T)
                return (T)value;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        public void Save()
        {
            lock (_saveSync)
            {
                var settings = new XmlWriterSettings { Indent = true };
                using (var writer = XmlWriter.Create(_filePath, settings))
                {
                    writer.WriteStartElement(RootElement);
                    foreach (var pair in Values)
                    {
                        if (pair.Value == null)
                            continue;
                        writer.WriteStartElement(ValueElement);
                        writer.WriteAttributeString(KeyAttribute, pair.Key);
                        writer.WriteAttributeString(TypeAttribute, pair.Value.GetType().FullName);
                        writer.WriteString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// A missing file gives no values. A file that cannot be read also gives none, so the
        /// program starts with its defaults; the next Save replaces it.
        /// </summary>
        private static Dictionary<string, object> Load(string filePath)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(filePath))
                return values;
            try
            {
                var document = new XmlDocument { XmlResolver = null };
                document.Load(filePath);
                foreach (XmlElement element in document.DocumentElement.SelectNodes(ValueElement))
                {
                    var type = Type.GetType(element.GetAttribute(TypeAttribute)) ?? typeof(string);
                    values[element.GetAttribute(KeyAttribute)] = Convert.ChangeType(element.InnerText, type, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                Log.WarnFormat("Settings file '{0}' cannot be read, defaults are used: {1}", filePath, ex.Message);
                values.Clear();
            }
            return values;
        }
    }
}
