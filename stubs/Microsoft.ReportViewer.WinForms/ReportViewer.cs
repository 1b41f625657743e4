// Stands in for Microsoft.Reporting.WinForms (the Report Viewer control): RefreshReport shows each
// data set of the local report's definition plainly, its name over a read-only grid of the rows of
// the data source of that name, one column per field of the definition.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        private readonly FlowLayoutPanel pages;

        public ReportViewer()
        {
            pages = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                BackColor = Color.White
            };
            Controls.Add(pages);
        }

        public LocalReport LocalReport { get; } = new LocalReport();

        public bool ShowBackButton { get; set; } = true;

        public bool ShowRefreshButton { get; set; } = true;

        public bool ShowStopButton { get; set; } = true;

        public void RefreshReport()
        {
            pages.SuspendLayout();
            pages.Controls.Clear();
            try
            {
                foreach (var ds in LocalReport.ReadDataSets())
                {
                    pages.Controls.Add(new Label { Text = ds.Key, AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(3, 9, 3, 3) });
                    var source = LocalReport.DataSources[ds.Key];
                    if (source == null)
                    {
                        pages.Controls.Add(new Label { Text = "A data source instance has not been supplied for the data source '" + ds.Key + "'.", AutoSize = true });
                        continue;
                    }
                    pages.Controls.Add(Grid(ds.Key, ds.Value, source.Value));
                }
            }
            catch (Exception ex)
            {
                pages.Controls.Add(new Label { Text = "An error occurred during local report processing. " + ex.Message, AutoSize = true });
            }
            pages.ResumeLayout();
        }

        private DataGridView Grid(string name, string[] fields, object value)
        {
            var grid = new DataGridView
            {
                Name = name,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                Width = Math.Max(200, ClientSize.Width - 30),
                BackgroundColor = Color.White
            };
            foreach (var f in fields) grid.Columns.Add(f, f);
            foreach (var row in Rows(value))
                grid.Rows.Add(fields.Select(f => Field(row, f)).ToArray());
            grid.Height = grid.ColumnHeadersHeight + grid.Rows.Cast<DataGridViewRow>().Sum(r => r.Height) +
                SystemInformation.HorizontalScrollBarHeight + 4;
            return grid;
        }

        private static IEnumerable Rows(object value)
        {
            if (value is DataTable table) return table.Rows;
            if (value is IEnumerable list && !(value is string)) return list;
            return new[] { value };
        }

        private static object Field(object row, string field)
        {
            if (row is DataRow dr) return dr.Table.Columns.Contains(field) ? dr[field] : null;
            return TypeDescriptor.GetProperties(row)[field]?.GetValue(row);
        }
    }
}
