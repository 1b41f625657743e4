using System;
using System.Data;

namespace LorreTro.Scanner.Data
{
    /// <summary>
    /// Typed data set of the scan report: one table per data set of Reports/ScannerReport.rdlc,
    /// whose names and string columns the report reads. A scan fills it (MainForm.ScanThread) and the
    /// report window shows it.
    /// </summary>
    public class ScannerReport : DataSet
    {
        public ScannerReport()
        {
            DataSetName = "ScannerReport";
            Tables.Add(ReportGlobals = new ReportGlobalsDataTable());
            Tables.Add(Firewalling = new FirewallingDataTable());
            Tables.Add(Performance = new PerformanceDataTable());
            Tables.Add(NetworkPerformance = new NetworkPerformanceDataTable());
            Tables.Add(StoragePerformance = new StoragePerformanceDataTable());
        }

        public ReportGlobalsDataTable ReportGlobals { get; }

        public FirewallingDataTable Firewalling { get; }

        public PerformanceDataTable Performance { get; }

        public NetworkPerformanceDataTable NetworkPerformance { get; }

        public StoragePerformanceDataTable StoragePerformance { get; }

        /// <summary>A table of string columns whose rows are of type TRow.</summary>
        public abstract class ReportTable<TRow> : DataTable where TRow : DataRow
        {
            private readonly Func<DataRowBuilder, TRow> newRow;

            protected ReportTable(string name, Func<DataRowBuilder, TRow> newRow, params string[] columns) : base(name)
            {
                this.newRow = newRow;
                foreach (var c in columns) Columns.Add(c, typeof(string));
            }

            protected override Type GetRowType() => typeof(TRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => newRow(builder);

            protected void Add(params object[] values)
            {
                var row = NewRow();
                row.ItemArray = values;
                Rows.Add(row);
            }
        }

        /// <summary>A row whose columns read and write as strings.</summary>
        public abstract class ReportRow : DataRow
        {
            protected ReportRow(DataRowBuilder builder) : base(builder)
            {
            }

            protected string Get(string column) => this[column] as string;

            protected void Set(string column, string value) => this[column] = value;
        }

        /// <summary>One row per finished scan: each tile's issue count and colour, and the IDS and anti-virus summaries.</summary>
        public class ReportGlobalsDataTable : ReportTable<ReportGlobalsRow>
        {
            internal ReportGlobalsDataTable() : base("ReportGlobals", b => new ReportGlobalsRow(b),
                "FWIssues", "FWColor", "IDSIssues", "IDSColor", "IDSSummary", "PerfIssues", "PerfColor", "AVIssues", "AVColor", "AVSummary")
            {
            }

            public ReportGlobalsRow NewReportGlobalsRow() => (ReportGlobalsRow)NewRow();

            public void AddReportGlobalsRow(ReportGlobalsRow row) => Rows.Add(row);
        }

        public class ReportGlobalsRow : ReportRow
        {
            internal ReportGlobalsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string FWIssues { get => Get("FWIssues"); set => Set("FWIssues", value); }
            public string FWColor { get => Get("FWColor"); set => Set("FWColor", value); }
            public string IDSIssues { get => Get("IDSIssues"); set => Set("IDSIssues", value); }
            public string IDSColor { get => Get("IDSColor"); set => Set("IDSColor", value); }
            public string IDSSummary { get => Get("IDSSummary"); set => Set("IDSSummary", value); }
            public string PerfIssues { get => Get("PerfIssues"); set => Set("PerfIssues", value); }
            public string PerfColor { get => Get("PerfColor"); set => Set("PerfColor", value); }
            public string AVIssues { get => Get("AVIssues"); set => Set("AVIssues", value); }
            public string AVColor { get => Get("AVColor"); set => Set("AVColor", value); }
            public string AVSummary { get => Get("AVSummary"); set => Set("AVSummary", value); }
        }

        /// <summary>One row per virtual switch and its filtering state.</summary>
        public class FirewallingDataTable : ReportTable<FirewallingRow>
        {
            internal FirewallingDataTable() : base("Firewalling", b => new FirewallingRow(b), "switch", "state")
            {
            }

            public void AddFirewallingRow(string @switch, string state) => Add(@switch, state);
        }

        public class FirewallingRow : ReportRow
        {
            internal FirewallingRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string @switch { get => Get("switch"); set => Set("switch", value); }
            public string state { get => Get("state"); set => Set("state", value); }
        }

        /// <summary>One row per scan: the host's performance figures as shown.</summary>
        public class PerformanceDataTable : ReportTable<PerformanceRow>
        {
            internal PerformanceDataTable() : base("Performance", b => new PerformanceRow(b),
                "vMonitorEnabled", "OkStatus", "CriticalStatus", "VPdivLP", "LpuUsage", "VpuUsage", "MemoryAvailable", "MemoryPressure")
            {
            }

            public PerformanceRow NewPerformanceRow() => (PerformanceRow)NewRow();

            public void AddPerformanceRow(PerformanceRow row) => Rows.Add(row);
        }

        public class PerformanceRow : ReportRow
        {
            internal PerformanceRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string vMonitorEnabled { get => Get("vMonitorEnabled"); set => Set("vMonitorEnabled", value); }
            public string OkStatus { get => Get("OkStatus"); set => Set("OkStatus", value); }
            public string CriticalStatus { get => Get("CriticalStatus"); set => Set("CriticalStatus", value); }
            public string VPdivLP { get => Get("VPdivLP"); set => Set("VPdivLP", value); }
            public string LpuUsage { get => Get("LpuUsage"); set => Set("LpuUsage", value); }
            public string VpuUsage { get => Get("VpuUsage"); set => Set("VpuUsage", value); }
            public string MemoryAvailable { get => Get("MemoryAvailable"); set => Set("MemoryAvailable", value); }
            public string MemoryPressure { get => Get("MemoryPressure"); set => Set("MemoryPressure", value); }
        }

        /// <summary>One row per network interface.</summary>
        public class NetworkPerformanceDataTable : ReportTable<UnitPerformanceRow>
        {
            internal NetworkPerformanceDataTable() : base("NetworkPerformance", b => new UnitPerformanceRow(b), "Name", "Usage", "QueueLength")
            {
            }

            public void AddNetworkPerformanceRow(string Name, string Usage, string QueueLength) => Add(Name, Usage, QueueLength);
        }

        /// <summary>One row per physical disk.</summary>
        public class StoragePerformanceDataTable : ReportTable<UnitPerformanceRow>
        {
            internal StoragePerformanceDataTable() : base("StoragePerformance", b => new UnitPerformanceRow(b), "Name", "Usage", "QueueLength")
            {
            }

            public void AddStoragePerformanceRow(string Name, string Usage, string QueueLength) => Add(Name, Usage, QueueLength);
        }

        public class UnitPerformanceRow : ReportRow
        {
            internal UnitPerformanceRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Name { get => Get("Name"); set => Set("Name", value); }
            public string Usage { get => Get("Usage"); set => Set("Usage", value); }
            public string QueueLength { get => Get("QueueLength"); set => Set("QueueLength", value); }
        }
    }
}
