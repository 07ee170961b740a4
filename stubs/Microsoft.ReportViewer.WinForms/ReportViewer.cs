// Stand-in for the ReportViewerCore.WinForms package (assembly Microsoft.ReportViewer.WinForms):
// a WinForms ReportViewer that renders its LocalReport through the NETCore renderer stand-in.
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum DisplayMode
    {
        Normal,
        PrintLayout
    }

    public class ReportDataSource : Microsoft.Reporting.ReportDataSource
    {
    }

    public class ReportParameter : Microsoft.Reporting.ReportParameter
    {
        public ReportParameter(string name, string value)
            : base(name, value)
        {
        }
    }

    public class LocalReport : Microsoft.Reporting.NETCore.LocalReport
    {
        /// <summary>
        /// The data sources and parameters are read at each render, so there is nothing to rebuild.
        /// </summary>
        public void Refresh()
        {
        }
    }

    public class ReportViewer : Control
    {
        private DisplayMode _displayMode = DisplayMode.Normal;
        /// <summary>
        /// The last rendered report (PDF); this stand-in does not draw it.
        /// </summary>
        private byte[] _renderedReport;

        public LocalReport LocalReport { get; } = new LocalReport();

        public void SetDisplayMode(DisplayMode mode)
        {
            _displayMode = mode;
        }

        /// <summary>
        /// Renders the report; a missing parameter or data source throws.
        /// </summary>
        public void RefreshReport()
        {
            _renderedReport = LocalReport.Render("PDF");
        }
    }
}
