// Stand-in for Microsoft.Reporting.NETCore.LocalReport of the ReportViewerCore.NETCore package (not served here):
// reads the RDLC template at ReportPath and renders its text boxes and tables as a plain-text PDF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Reporting;

namespace Microsoft.Reporting.NETCore
{
    public class LocalReport : IDisposable
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        public string ReportPath { get; set; }
        public IList<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                // Multi-value parameters are flattened here into one comma-joined string. The real
                // report keeps each value separate for its expressions.
                _parameters[parameter.Name] = string.Join(", ", parameter.Values);
            }
        }

        /// <summary>
        /// The stand-in holds no rendering resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Throws when a declared parameter has no value or a declared dataset has no data source of
        /// its name; otherwise writes every text box and table of the template, in template order.
        /// </summary>
        public byte[] Render(string format)
        {
            // Only PDF is rendered. The real LocalReport also renders formats such as Excel, Word
            // and image, which this stub refuses.
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException($"Render format '{format}' is not supported.");
            }
            var report = XDocument.Load(ReportPath).Root;
            var values = new Dictionary<string, string>();
            foreach (var name in Kids(report, "ReportParameters", "ReportParameter").Select(p => (string)p.Attribute("Name")))
            {
                values[name] = _parameters.TryGetValue(name, out var value) ? value
                    : throw new InvalidOperationException($"The report parameter '{name}' has no value.");
            }
            var dataSets = new Dictionary<string, XElement>();
            foreach (var dataSet in Kids(report, "DataSets", "DataSet"))
            {
                string name = (string)dataSet.Attribute("Name");
                dataSets[name] = DataSources.Any(s => s.Name == name) ? dataSet
                    : throw new InvalidOperationException($"A data source instance has not been supplied for the dataset '{name}'.");
            }
            var lines = new List<string>();
            var ns = report.Name.Namespace;
            foreach (var item in report.Descendants().Where(e => (e.Name == ns + "Textbox" || e.Name == ns + "Tablix") && !e.Ancestors(ns + "Tablix").Any()))
            {
                if (item.Name == ns + "Textbox")
                {
                    lines.AddRange(Text(item, values, null, null));
                    continue;
                }
                string dataSetName = (string)item.Element(ns + "DataSetName");
                var rows = (DataSources.First(s => s.Name == dataSetName).Value as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                var members = Kids(item, "TablixRowHierarchy", "TablixMembers", "TablixMember").ToList();
                var tablixRows = Kids(item, "TablixBody", "TablixRows", "TablixRow").ToList();
                for (int i = 0; i < tablixRows.Count; i++)
                {
                    // A row under a Group member repeats once per data row; the others are static.
                    foreach (var row in members[i].Element(ns + "Group") != null ? rows : new List<object> { null })
                    {
                        lines.Add(string.Join(" | ", tablixRows[i].Descendants(ns + "Textbox").Select(t => string.Join(" ", Text(t, values, dataSets[dataSetName], row)))));
                    }
                }
            }
            return Pdf(lines);
        }

        private static IEnumerable<XElement> Kids(XElement element, params string[] path)
        {
            IEnumerable<XElement> found = new[] { element };
            foreach (var name in path)
            {
                found = found.Elements(element.Name.Namespace + name);
            }
            return found;
        }

        /// <summary>
        /// One line per paragraph, its text runs joined.
        /// </summary>
        private static IEnumerable<string> Text(XElement textbox, Dictionary<string, string> values, XElement dataSet, object row)
        {
            return Kids(textbox, "Paragraphs", "Paragraph").Select(p => string.Concat(Kids(p, "TextRuns", "TextRun", "Value").Select(v => Evaluate(v.Value, values, dataSet, row))));
        }

        /// <summary>
        /// A constant, =Parameters!Name.Value or =Fields!Name.Value (read from the row's property
        /// named by the field's DataField).
        /// </summary>
        private static string Evaluate(string expression, Dictionary<string, string> values, XElement dataSet, object row)
        {
            if (!expression.StartsWith("="))
            {
                return expression;
            }
            // Only these two plain forms are accepted. The real report evaluates full Visual Basic
            // expressions with functions, operators and aggregates, which this stub rejects with
            // NotSupportedException.
            var match = Regex.Match(expression, @"^=(Parameters|Fields)!(\w+)\.Value$");
            if (!match.Success)
            {
                throw new NotSupportedException($"The expression '{expression}' is not supported.");
            }
            string name = match.Groups[2].Value;
            if (match.Groups[1].Value == "Parameters")
            {
                return values.TryGetValue(name, out var value) ? value
                    : throw new InvalidOperationException($"The report parameter '{name}' is not declared.");
            }
            var field = dataSet == null ? null : Kids(dataSet, "Fields", "Field").FirstOrDefault(f => (string)f.Attribute("Name") == name);
            if (field == null)
            {
                throw new InvalidOperationException($"The field '{name}' is not in the scope of a dataset.");
            }
            string property = (string)field.Element(field.Name.Namespace + "DataField") ?? name;
            // The value is written with ToString in the current culture. The text box's Format
            // setting, which the real report applies, is ignored.
            return Convert.ToString(row?.GetType().GetProperty(property)?.GetValue(row), CultureInfo.CurrentCulture) ?? "";
        }

        /// <summary>
        /// A4 pages of Helvetica text lines (WinAnsi), with the cross-reference table a reader needs.
        /// </summary>
        private static byte[] Pdf(List<string> lines)
        {
            const int perPage = 66;
            const int width = 100;
            var wrapped = lines.SelectMany(l => Enumerable.Range(0, Math.Max(1, (l.Length + width - 1) / width)).Select(k => l.Substring(k * width, Math.Min(width, l.Length - k * width)))).ToList();
            var contents = new List<string>();
            for (int i = 0; i == 0 || i < wrapped.Count; i += perPage)
            {
                var text = new StringBuilder("BT /F1 9 Tf 11 TL 40 800 Td");
                foreach (var line in wrapped.Skip(i).Take(perPage))
                {
                    text.Append(" (").Append(Regex.Replace(line, @"[\\()]", @"\$0").Select(c => c < ' ' ? ' ' : c).ToArray()).Append(") Tj T*");
                }
                contents.Add(text.Append(" ET").ToString());
            }
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", contents.Select((c, k) => $"{4 + 2 * k} 0 R"))}] /Count {contents.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            for (int k = 0; k < contents.Count; k++)
            {
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * k} 0 R >>");
                objects.Add($"<< /Length {contents[k].Length} >>\nstream\n{contents[k]}\nendstream");
            }
            // Every character takes one byte in windows-1252, so string offsets are byte offsets.
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int n = 0; n < objects.Count; n++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{n + 1} 0 obj\n{objects[n]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append($"{offset:D10} 00000 n \n");
            }
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1252).GetBytes(pdf.ToString());
        }
    }
}
