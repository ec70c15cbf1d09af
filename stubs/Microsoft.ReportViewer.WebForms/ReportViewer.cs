// Stand-ins for Microsoft ReportViewer's ReportViewer web control and Warning (Microsoft.Reporting.WebForms).
// The business library uses the control only to hold a LocalReport (see LocalReport.cs), and only declares the
// warnings Render gives back; this LocalReport gives none.
namespace Microsoft.Reporting.WebForms
{
    public class ReportViewer
    {
        public LocalReport LocalReport { get; } = new LocalReport();
    }

    public sealed class Warning
    {
    }
}
