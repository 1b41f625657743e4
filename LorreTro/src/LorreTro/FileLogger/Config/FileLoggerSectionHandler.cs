/*
 * Reads logging settings from the application configuration file. Log4NetSettings loads the
 * log4net section as XML on first use and reads its values from that section's first appender
 * element. SectionHandler and ChildConfigElement bind a custom section whose outputIntervalSeconds
 * element carries a required value attribute. ExtendedLog4NetRollingFileAppender loads that
 * section under the name fileLogger.
 */
using System;
using System.Configuration;
using System.Xml;

namespace LorreTro.FileLogger.Config
{
    /// <summary>
    /// It reads log4net settings from the caller config file
    /// </summary>
    public class Log4NetSettings
    {
        private static XmlElement _log4netRoot = null;
        private static XmlElement log4netRoot
        {
            get
            {
                // The cache stays null while the section is absent, so each read queries
                // ConfigurationManager again until a section is found.
                if (_log4netRoot == null)
                    _log4netRoot = (XmlElement)ConfigurationManager.GetSection("log4net");

                return _log4netRoot;
            }

            set
            {
                _log4netRoot = value;
            }
        }

        private static XmlElement _appenderElement = null;
        /// <summary>
        /// This is the first child element named appender under the section root; the properties
        /// below never read any later appender elements.
        /// </summary>
        internal static XmlElement AppenderElement
        {
            get
            {
                if (_appenderElement == null)
                {
                    //Default log4net appender config elements.
                    _appenderElement = log4netRoot["appender"];
                }

                return _appenderElement;
            }

            set
            {
                _appenderElement = value;
            }
        }

        public static bool IsSettingInConfigFile
        {
            get
            {
                // True only when the log4net section exists and its element is not empty;
                // Logger.Setup uses this to skip its built-in defaults.
                if (log4netRoot != null && !log4netRoot.IsEmpty)
                    return true;

                return false;
            }
        }

        public static string FilePattern
        {
            get
            {
                return AppenderElement["file"].GetAttribute("value");
            }
        }

        public static string DatePattern
        {
            get
            {
                // Strips every single quote, so a pattern such as yyyy-MM-dd'.log' becomes
                // yyyy-MM-dd.log.
                return AppenderElement["datePattern"].GetAttribute("value").Replace("'", "");
            }
        }

        public static int MaxBackUpsInDays
        {
            get
            {
                // Parses the value attribute as a whole number with Convert.ToInt32, so "14" gives
                // 14.
                return Convert.ToInt32(AppenderElement["maxSizeRollBackups"].GetAttribute("value"));
            }
        }

        public static string RollingStyle
        {
            get
            {
                return AppenderElement["rollingStyle"].GetAttribute("value");
            }
        }
    }

    public class SectionHandler : ConfigurationSection
    {
        public SectionHandler()
        {

        }

        /// <summary>
        /// Maps the outputIntervalSeconds child element; its value stays a string here and the
        /// appender converts it to seconds.
        /// </summary>
        [ConfigurationProperty("outputIntervalSeconds")]
        public ChildConfigElement outputIntervalSeconds
        {
            get { return (ChildConfigElement)this["outputIntervalSeconds"]; }
        }
    }


    public class ChildConfigElement : ConfigurationElement
    {
        public ChildConfigElement() { }

        /// <summary>
        /// Because the attribute is required, loading the section fails when this element is
        /// present without a value attribute; the appender catches that and uses its default.
        /// </summary>
        [ConfigurationProperty("value", IsRequired = true)]
        public string Value
        {
            get { return (string)this["value"]; }
        }
    }
}
