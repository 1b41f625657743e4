/*
 * Reads the service's tuning values from the appSettings section of the application configuration
 * and caches each one in a static field the first time it is read. Integer properties use 0 to
 * mean "not yet read": while the field is 0 the key is parsed, and a missing or unparsable key
 * falls back to a built-in default. AVLogDirectory uses null for the same purpose. Three boolean
 * properties keep a separate parsed flag, and the two monitoring-enabled flags are parsed on every
 * read. ReloadSettings refreshes the section and clears the caches it lists, so later reads pick
 * up edited values.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.IO;

namespace LorreTro.VirtualFirewall.Helpers
{
    internal static class ConfigParameters
    {
        #region private fields

        /// <summary>
        /// Each int cache holds 0 until its property first parses a value. A configured value of 0
        /// parses successfully but leaves the field at 0, so that key is read again on every access
        /// and 0 is returned each time.
        /// </summary>
        private static int _OverloadCheckPeriod;
        private static int _ProcessorOverload;
        private static int _MemoryOverload;
        private static int _DiskOverload;
        private static int _NetworkOverload;

        private static int _SchedulerCheckPeriod;
        private static int _VMSchedulerRetainPeriodDays;

        private static int _AVSchedulerCheckPeriod;
        private static int _AVExpiredStartPeriodMin;
        private static int _AVExpiredVMIsNotRunningPeriodMin;
        private static int _AVStartShufflePeriodSec;
        private static string _AVLogDirectory;

        private static int _HostPerformanceQueryPeriod;
        private static int _VMPerformanceQueryPeriod;
        
        private static int _CheckConnectionTimeout;

        private static int _RestartMonitoringIfConnectionFailTimeout;

        private static int _WaitCancelVMUpdaterMax;
        private static int _WaitCancelVMUpdaterSleepTime;
        private static int _CheckConnectTimeout;
        private static int _CheckMSClusterTimeout;
        private static int _CheckMSClusterRetryCount;

        private static int _KVPItemLengthMax;
        private static int _KVPWaitUpdateMax;
        private static int _KVPWaitUpdateSleepTime;

        /// <summary>
        /// The Parsed flags record that the matching boolean has been read. False is a valid cached
        /// value, so it cannot mean "unread" the way 0 does for the int fields.
        /// </summary>
        private static bool ScheduleEnabledParsed = false;
        private static bool _ScheduleEnabled;

        private static bool UpdateVMListOnStartUpParsed = false;
        private static bool _UpdateVMListOnStartUp;

        private static bool DefaultMonitoringStateParsed = false;
        private static bool _DefaultMonitoringState;
        #endregion

        #region public methods
        /// <summary>
        /// Calls RefreshSection so the next AppSettings lookup reloads the section instead of using
        /// ConfigurationManager's cached copy, then zeroes caches so their getters parse again.
        /// Example: after OverloadCheckPeriod returned 60000, changing the key to 120000 and
        /// calling this method makes the next read return 120000.
        /// </summary>
        public static void ReloadSettings()
        {
            ConfigurationManager.RefreshSection("appSettings");
            
            _OverloadCheckPeriod = 0;
            _ProcessorOverload = 0;
            _MemoryOverload = 0;
            _DiskOverload = 0;

            _SchedulerCheckPeriod = 0;
            _VMSchedulerRetainPeriodDays = 0;

            _AVSchedulerCheckPeriod = 0;
            _AVExpiredStartPeriodMin = 0;
            _AVExpiredVMIsNotRunningPeriodMin = 0;
            _AVStartShufflePeriodSec = 0;
            // Null, not an empty string, is what makes AVLogDirectory resolve its value again.
            _AVLogDirectory = null;

            _HostPerformanceQueryPeriod = 0;
            _VMPerformanceQueryPeriod = 0;

            _CheckConnectTimeout = 0;
            _CheckMSClusterTimeout = 0;
            _CheckMSClusterRetryCount = 0;

            _KVPItemLengthMax = 0;
            _KVPWaitUpdateMax = 0;
            _KVPWaitUpdateSleepTime = 0;

            // Only DefaultMonitoringState's flag is cleared here. ScheduleEnabled and
            // UpdateVMListOnStartUp keep the value they first read.
            DefaultMonitoringStateParsed = false;
        }
        #endregion

        #region public readonly parameters
        public static int OverloadCheckPeriod
        {
            get
            {
                // While the field is 0, TryParse either stores the configured number or returns
                // false. A missing key (AppSettings gives null) or text such as "abc" makes it
                // write 0 and return false, so the default 60000 is assigned and cached. Once the
                // field is non-zero it is returned without reading the configuration.
                if (_OverloadCheckPeriod == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["OverloadCheckPeriod"], out _OverloadCheckPeriod))
                {
                    _OverloadCheckPeriod = 60000;
                }
                return _OverloadCheckPeriod;
            }
        }

        public static int ProcessorOverload
        {
            get
            {
                // Same pattern, with 80 as the fallback. No range check is applied, so any Int32,
                // negative ones included, is returned as configured.
                if (_ProcessorOverload == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["ProcessorOverload"], out _ProcessorOverload))
                {
                    _ProcessorOverload = 80;
                }
                return _ProcessorOverload;
            }
        }

        public static int MemoryOverload
        {
            get
            {
                // Falls back to 90 when the key is absent or not an integer; otherwise the
                // configured number is cached and returned.
                if (_MemoryOverload == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["MemoryOverload"], out _MemoryOverload))
                {
                    _MemoryOverload = 90;
                }
                return _MemoryOverload;
            }
        }

        public static int DiskOverload
        {
            get
            {
                // Falls back to 80 on a missing or unparsable key.
                if (_DiskOverload == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["DiskOverload"], out _DiskOverload))
                {
                    _DiskOverload = 80;
                }
                return _DiskOverload;
            }
        }

        public static int NetworkOverload
        {
            get
            {
                // Falls back to 80 on a missing or unparsable key. A configured 0 is re-read on
                // each access.
                if (_NetworkOverload == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["NetworkOverload"], out _NetworkOverload))
                {
                    _NetworkOverload = 80;
                }
                return _NetworkOverload;
            }
        }

        public static int SchedulerCheckPeriod
        {
            get
            {
                // Falls back to 30000.
                if (_SchedulerCheckPeriod == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["SchedulerCheckPeriod"], out _SchedulerCheckPeriod))
                {
                    _SchedulerCheckPeriod = 30000;
                }
                return _SchedulerCheckPeriod;
            }
        }

        public static int VMSchedulerRetainPeriodDays
        {
            get
            {
                // Falls back to 5 when the key is absent or not an integer.
                if (_VMSchedulerRetainPeriodDays == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["VMSchedulerRetainPeriodDays"], out _VMSchedulerRetainPeriodDays))
                {
                    _VMSchedulerRetainPeriodDays = 5;
                }
                return _VMSchedulerRetainPeriodDays;
            }
        }

        public static int AVSchedulerCheckPeriod
        {
            get
            {
                // Falls back to 180000 on a missing or unparsable key.
                if (_AVSchedulerCheckPeriod == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["AVSchedulerCheckPeriod"], out _AVSchedulerCheckPeriod))
                {
                    _AVSchedulerCheckPeriod = 180000;
                }
                return _AVSchedulerCheckPeriod;
            }
        }

        public static int AVExpiredStartPeriodMin
        {
            get
            {
                // Falls back to 10.
                if (_AVExpiredStartPeriodMin == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["AVExpiredStartPeriodMin"], out _AVExpiredStartPeriodMin))
                {
                    _AVExpiredStartPeriodMin = 10;
                }
                return _AVExpiredStartPeriodMin;
            }
        }

        public static int AVExpiredVMIsNotRunningPeriodMin
        {
            get
            {
                // Falls back to 30.
                if (_AVExpiredVMIsNotRunningPeriodMin == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["AVExpiredVMIsNotRunningPeriodMin"], out _AVExpiredVMIsNotRunningPeriodMin))
                {
                    _AVExpiredVMIsNotRunningPeriodMin = 30;
                }
                return _AVExpiredVMIsNotRunningPeriodMin;
            }
        }
        public static int AVStartShufflePeriodSec
        {
            get
            {
                // Falls back to 60 on a missing or unparsable key.
                if (_AVStartShufflePeriodSec == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["AVStartShufflePeriodSec"], out _AVStartShufflePeriodSec))
                {
                    _AVStartShufflePeriodSec = 60;
                }
                return _AVStartShufflePeriodSec;
            }
        }

        public static string AVLogDirectory
        {
            get
            {
                // A non-empty configured path is cached exactly as written, whether relative or
                // absolute. An empty or missing key resolves to a logs folder beside the executing
                // assembly; for example, an assembly in C:\Svc gives C:\Svc\logs. The path is only
                // computed here, not created.
                if (_AVLogDirectory == null)
                {
                    _AVLogDirectory = ConfigurationManager.AppSettings["AVLogDirectory"];
                    if (string.IsNullOrEmpty(_AVLogDirectory))
                    {
                        _AVLogDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        _AVLogDirectory = Path.Combine(_AVLogDirectory, "logs");
                    }
                }
                return _AVLogDirectory;
            }
        }

        public static bool HostPerformanceMonitoringEnabled
        {
            get
            {
                bool hostPerformanceMonitoringEnabled;
                // Not cached: every access reads and parses the key again, so the value follows
                // the refreshed section without any reset in ReloadSettings. bool.TryParse accepts
                // "true" or "false" in any letter case. Anything else, such as "1", "yes" or a
                // missing key, yields true.
                if (!bool.TryParse(ConfigurationManager.AppSettings["HostPerformanceMonitoringEnabled"], out hostPerformanceMonitoringEnabled))
                {
                    hostPerformanceMonitoringEnabled = true;
                }
                return hostPerformanceMonitoringEnabled;
            }
        }

        public static int HostPerformanceQueryPeriod
        {
            get
            {
                // Falls back to 30000.
                if (_HostPerformanceQueryPeriod == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["HostPerformanceQueryPeriod"], out _HostPerformanceQueryPeriod))
                {
                    _HostPerformanceQueryPeriod = 30000;
                }
                return _HostPerformanceQueryPeriod;
            }
        }

        public static bool VMPerformanceMonitoringEnabled
        {
            get
            {
                bool vmPerformanceMonitoringEnabled;
                // Parsed on every access like HostPerformanceMonitoringEnabled, and defaults to
                // true when the text is not a boolean word.
                if (!bool.TryParse(ConfigurationManager.AppSettings["VMPerformanceMonitoringEnabled"], out vmPerformanceMonitoringEnabled))
                {
                    vmPerformanceMonitoringEnabled = true;
                }
                return vmPerformanceMonitoringEnabled;
            }
        }

        public static int VMPerformanceQueryPeriod
        {
            get
            {
                // Falls back to 30000.
                if (_VMPerformanceQueryPeriod == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["VMPerformanceQueryPeriod"], out _VMPerformanceQueryPeriod))
                {
                    _VMPerformanceQueryPeriod = 30000;
                }
                return _VMPerformanceQueryPeriod;
            }
        }

        public static int CheckConnectionTimeout
        {
            get
            {
                // Falls back to 30000 on a missing or unparsable key.
                if (_CheckConnectionTimeout == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["CheckConnectionTimeout"], out _CheckConnectionTimeout))
                {
                    _CheckConnectionTimeout = 30000;
                }
                return _CheckConnectionTimeout;
            }
        }

        public static int RestartMonitoringIfConnectionFailTimeout
        {
            get
            {
                // Falls back to 10000.
                if (_RestartMonitoringIfConnectionFailTimeout == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["RestartMonitoringIfConnectionFailTimeout"], out _RestartMonitoringIfConnectionFailTimeout))
                {
                    _RestartMonitoringIfConnectionFailTimeout = 10000;
                }
                return _RestartMonitoringIfConnectionFailTimeout;
            }
        }

        public static int WaitCancelVMUpdaterMax
        {
            get
            {
                // Falls back to 5000.
                if (_WaitCancelVMUpdaterMax == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["WaitCancelVMUpdaterMax"], out _WaitCancelVMUpdaterMax))
                {
                    _WaitCancelVMUpdaterMax = 5000;
                }
                return _WaitCancelVMUpdaterMax;
            }
        }

        public static int WaitCancelVMUpdaterSleepTime
        {
            get
            {
                // Falls back to 100.
                if (_WaitCancelVMUpdaterSleepTime == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["WaitCancelVMUpdaterSleepTime"], out _WaitCancelVMUpdaterSleepTime))
                {
                    _WaitCancelVMUpdaterSleepTime = 100;
                }
                return _WaitCancelVMUpdaterSleepTime;
            }
        }

        public static int CheckConnectTimeout
        {
            get
            {
                // Falls back to 10000 on a missing or unparsable key.
                if (_CheckConnectTimeout == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["CheckConnectTimeout"], out _CheckConnectTimeout))
                {
                    _CheckConnectTimeout = 10000;
                }
                return _CheckConnectTimeout;
            }
        }

        public static int CheckMSClusterTimeout
        {
            get
            {
                // Falls back to 300.
                if (_CheckMSClusterTimeout == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["CheckMSClusterTimeout"], out _CheckMSClusterTimeout))
                {
                    _CheckMSClusterTimeout = 300;
                }
                return _CheckMSClusterTimeout;
            }
        }

        public static int CheckMSClusterRetryCount
        {
            get
            {
                // Falls back to 50.
                if (_CheckMSClusterRetryCount == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["CheckMSClusterRetryCount"], out _CheckMSClusterRetryCount))
                {
                    _CheckMSClusterRetryCount = 50;
                }
                return _CheckMSClusterRetryCount;
            }
        }

        public static int KVPItemLengthMax
        {
            get
            {
                // Falls back to 1000.
                if (_KVPItemLengthMax == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["KVPItemLengthMax"], out _KVPItemLengthMax))
                {
                    _KVPItemLengthMax = 1000;
                }
                return _KVPItemLengthMax;
            }
        }

        public static int KVPWaitUpdateMax
        {
            get
            {
                // Falls back to 10000.
                if (_KVPWaitUpdateMax == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["KVPWaitUpdateMax"], out _KVPWaitUpdateMax))
                {
                    _KVPWaitUpdateMax = 10000;
                }
                return _KVPWaitUpdateMax;
            }
        }

        public static int KVPWaitUpdateSleepTime
        {
            get
            {
                // Falls back to 100 on a missing or unparsable key.
                if (_KVPWaitUpdateSleepTime == 0 && !Int32.TryParse(ConfigurationManager.AppSettings["KVPWaitUpdateSleepTime"], out _KVPWaitUpdateSleepTime))
                {
                    _KVPWaitUpdateSleepTime = 100;
                }
                return _KVPWaitUpdateSleepTime;
            }
        }

        public static bool ScheduleEnabled
        {
            get
            {
                // Reads the key once. After that the cached result, including the default true, is
                // returned for as long as the flag stays set.
                if (!ScheduleEnabledParsed)
                {
                    if (!Boolean.TryParse(ConfigurationManager.AppSettings["ScheduleEnabled"], out _ScheduleEnabled))
                    {
                        _ScheduleEnabled = true;
                    }
                    ScheduleEnabledParsed = true;
                }
                return _ScheduleEnabled;
            }
        }

        public static bool UpdateVMListOnStartUp
        {
            get
            {
                if (!UpdateVMListOnStartUpParsed)
                {
                    // Text such as "1" or "yes" is not accepted by bool.TryParse, so it yields
                    // true, as a missing key does.
                    if (!Boolean.TryParse(ConfigurationManager.AppSettings["UpdateVMListOnStartUp"], out _UpdateVMListOnStartUp))
                    {
                        _UpdateVMListOnStartUp = true;
                    }
                    UpdateVMListOnStartUpParsed = true;
                }
                return _UpdateVMListOnStartUp;
            }
        }

        public static bool DefaultMonitoringState
        {
            get
            {
                // ReloadSettings clears this flag, so unlike the two properties above, this value
                // is parsed again after a reload.
                if (!DefaultMonitoringStateParsed)
                {
                    if (!Boolean.TryParse(ConfigurationManager.AppSettings["DefaultMonitoringState"], out _DefaultMonitoringState))
                    {
                        _DefaultMonitoringState = true;
                    }
                    DefaultMonitoringStateParsed = true;
                }
                return _DefaultMonitoringState;
            }
        }

        #endregion

    }
}
