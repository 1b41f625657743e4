// Stands in for Microsoft.Reporting.WinForms (the Report Viewer control): a local report, its
// definition (an RDLC embedded in the calling assembly or a file) and the data sources given to it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public sealed class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }

        /// <summary>A DataTable or any IEnumerable of rows.</summary>
        public object Value { get; set; }
    }

    public sealed class ReportDataSourceCollection : Collection<ReportDataSource>
    {
        public ReportDataSource this[string name] => this.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public sealed class LocalReport
    {
        private string embeddedResource;
        private Assembly resourceAssembly;

        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        public string ReportPath { get; set; }

        /// <summary>Read from the assembly that sets it, as the real viewer does.</summary>
        public string ReportEmbeddedResource
        {
            get { return embeddedResource; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                embeddedResource = value;
                resourceAssembly = Assembly.GetCallingAssembly();
            }
        }

        /// <summary>The data sets of the definition: name and field names (DataField of each Field).</summary>
        internal IList<KeyValuePair<string, string[]>> ReadDataSets()
        {
            XDocument rdl;
            if (!string.IsNullOrEmpty(embeddedResource))
            {
                using (var s = resourceAssembly.GetManifestResourceStream(embeddedResource))
                {
                    if (s == null) throw new InvalidOperationException("The report definition '" + embeddedResource + "' has not been found.");
                    rdl = XDocument.Load(s);
                }
            }
            else if (!string.IsNullOrEmpty(ReportPath))
            {
                rdl = XDocument.Load(ReportPath);
            }
            else
            {
                throw new InvalidOperationException("The report definition for report 'Report' has not been specified.");
            }
            return rdl.Descendants().Where(e => e.Name.LocalName == "DataSet")
                .Select(ds => new KeyValuePair<string, string[]>(
                    (string)ds.Attribute("Name"),
                    ds.Descendants().Where(f => f.Name.LocalName == "Field")
                        .Select(f => f.Elements().FirstOrDefault(d => d.Name.LocalName == "DataField")?.Value ?? (string)f.Attribute("Name"))
                        .ToArray()))
                .ToList();
        }
    }
}
