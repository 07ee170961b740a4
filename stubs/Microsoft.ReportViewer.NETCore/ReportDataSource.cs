// Stand-in for Microsoft.Reporting.ReportDataSource of the ReportViewerCore.NETCore package (not served here).
namespace Microsoft.Reporting
{
    /// <summary>
    /// The rows given to one dataset of the template; Name must equal the dataset's name.
    /// </summary>
    public class ReportDataSource
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
