// Stand-in for Microsoft ReportViewer's ReportDataSource (Microsoft.Reporting.WebForms): a named table bound to
// a LocalReport (see LocalReport.cs).
using System.Data;

namespace Microsoft.Reporting.WebForms
{
    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; }

        public DataTable Value { get; }
    }
}
