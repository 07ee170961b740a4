// Stand-in for Microsoft.Reporting.ReportParameter of the ReportViewerCore.NETCore package (not served here).
using System.Collections.Generic;

namespace Microsoft.Reporting
{
    /// <summary>
    /// A value for one parameter that the template declares.
    /// </summary>
    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values.Add(value);
        }

        public string Name { get; set; }
        public List<string> Values { get; } = new List<string>();
    }
}
