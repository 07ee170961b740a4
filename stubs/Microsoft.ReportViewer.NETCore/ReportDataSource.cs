// Stand-in for Microsoft.Reporting.ReportDataSource of the ReportViewerCore.NETCore package (not served here).
namespace Microsoft.Reporting
{
    /// <summary>
    /// The rows given to one dataset of the template; Name must equal the dataset's name.
    /// </summary>
    public class ReportDataSource
    {
        public ReportDataSource()
        {
        }

        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }
}
