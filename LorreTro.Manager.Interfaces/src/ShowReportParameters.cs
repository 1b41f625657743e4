using System.Collections.Generic;

namespace LorreTro.Manager.Interfaces
{
    public class ShowReportParameters
    {
        public ShowReportParameters()
        {
            LoadReportSettings();
            ShowTotalSummary = true;
        }
        
        public bool ShowHostInfo { get; set; }
        public bool ShowSummary { get; set; }
        public bool ShowTotalSummary { get; set; }
        public bool ShowCPU { get; set; }
        public bool ShowMemory { get; set; }
        public bool ShowDisk { get; set; }
        public bool ShowCheckpoints { get; set; }
        public bool ShowDVD { get; set; }
        public bool ShowIS { get; set; }
        public bool ShowDetailedVMInfo { get; set; }
        public bool ShowNetwork { get; set; }

        public Dictionary<string, string> GetReportParameters(bool includeTotalSummary = true)
        {
            var result = new Dictionary<string, string>
                {
                    { "ShowHostInfo", BoolToString(ShowHostInfo) },
                    { "ShowSummary", BoolToString(ShowSummary) },
                    { "ShowCPU", BoolToString(ShowCPU) },
                    { "ShowMemory", BoolToString(ShowMemory) },
                    { "ShowDisk", BoolToString(ShowDisk) },
                    { "ShowCheckpoints", BoolToString(ShowCheckpoints) },
                    { "ShowDVD", BoolToString(ShowDVD) },
                    { "ShowIS", BoolToString(ShowIS) },
                    { "ShowDetailedVMInfo", BoolToString(ShowDetailedVMInfo) },
                    { "ShowNetwork", BoolToString(ShowNetwork) },
                };

            if (includeTotalSummary)
                result.Add("ShowTotalSummary", BoolToString(ShowTotalSummary));
            return result;
        }

        private static string BoolToString(bool value)
        {
            return value ? "True" : "False";
        }

        #region Roaming store

        public void LoadReportSettings()
        {
            var localSettings = Helpers.Storage.ApplicationData.Current.RoamingSettings;
            ShowHostInfo     = localSettings.GetValueOrDefault("Report.ShowHostInfo",true);
            ShowSummary      = localSettings.GetValueOrDefault("Report.ShowSummary", true);
            ShowCPU          = localSettings.GetValueOrDefault("Report.ShowCPU", true);
            ShowMemory       = localSettings.GetValueOrDefault("Report.ShowMemory", true);
            ShowDisk         = localSettings.GetValueOrDefault("Report.ShowDisk",true);
            ShowCheckpoints  = localSettings.GetValueOrDefault("Report.ShowCheckpoints", true);
            ShowDVD          = localSettings.GetValueOrDefault("Report.ShowDVD", true);
            ShowIS           = localSettings.GetValueOrDefault("Report.ShowIS", true);
            ShowDetailedVMInfo = localSettings.GetValueOrDefault("Report.ShowShowDetailedVMInfo", true);
            ShowNetwork      = localSettings.GetValueOrDefault("Report.ShowNetwork", true);
        }

        public void SaveReportSettings()
        {
            var localSettings = Helpers.Storage.ApplicationData.Current.RoamingSettings;
            localSettings.Values["Report.ShowHostInfo"] = ShowHostInfo;
            localSettings.Values["Report.ShowSummary"] = ShowSummary;
            localSettings.Values["Report.ShowCPU"] = ShowCPU;
            localSettings.Values["Report.ShowMemory"] = ShowMemory;
            localSettings.Values["Report.ShowDisk"] = ShowDisk;
            localSettings.Values["Report.ShowCheckpoints"] = ShowCheckpoints;
            localSettings.Values["Report.ShowDVD"] = ShowDVD;
            localSettings.Values["Report.ShowIS"] = ShowIS;
            localSettings.Values["Report.ShowShowDetailedVMInfo"] = ShowDetailedVMInfo;
            localSettings.Values["Report.ShowNetwork"] = ShowNetwork;
            localSettings.Save();
        }
        #endregion
    }
}
