// Stand-in for Microsoft.Reporting.WinForms (ReportViewer), a renderer that no registry here serves.
// Only the members that the program calls. It reads the .rdlc's parameters, dataset and fields, but
// not its layout: Render writes a plain text PDF of the parameter values, the field names and one
// line per row.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer
    {
        public LocalReport LocalReport { get; } = new LocalReport();
    }

    /// <summary>
    /// Empty in this stub, whereas the library's Warning carries a code, a message and a severity
    /// for each rendering warning.
    /// </summary>
    public class Warning
    {
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values.Add(value);
        }

        public string Name { get; }
        public StringCollection Values { get; } = new StringCollection();
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public DataTable Value { get; }
    }

    public class LocalReport
    {
        private readonly List<ReportParameter> _parameters = new List<ReportParameter>();

        public string ReportPath { get; set; }
        public IList<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

        private IEnumerable<XElement> Definition(string name)
        {
            return XDocument.Load(ReportPath).Descendants().Where(e => e.Name.LocalName == name);
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            var declared = Definition("ReportParameter").Select(e => (string)e.Attribute("Name")).ToList();
            foreach (var p in parameters)
            {
                if (!declared.Contains(p.Name))
                    throw new ArgumentException("The report parameter '" + p.Name + "' is not declared in " + ReportPath + ".");
                _parameters.Add(p);
            }
        }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            // This stub accepts only PDF and ignores deviceInfo. The library also renders formats
            // such as Excel, Word and Image, and it reads page settings from deviceInfo.
            if (format != "PDF")
                throw new NotSupportedException("This stand-in renders PDF only.");
            XElement dataSet = Definition("DataSet").Single();
            string[] fields = dataSet.Descendants().Where(e => e.Name.LocalName == "Field").Select(e => (string)e.Attribute("Name")).ToArray();
            var lines = _parameters.Select(p => p.Values[0]).ToList();
            lines.Add(string.Join(" | ", fields));
            foreach (ReportDataSource source in DataSources)
            {
                if (source.Name != (string)dataSet.Attribute("Name"))
                    throw new ArgumentException("The data source '" + source.Name + "' is not a dataset of " + ReportPath + ".");
                foreach (DataRow row in source.Value.Rows)
                    lines.Add(string.Join(" | ", fields.Select(f => Convert.ToString(row[f], CultureInfo.InvariantCulture))));
            }

            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];
            return Pdf(lines);
        }

        /// <summary>
        /// Does nothing in this stub, whereas the library releases the sandboxed AppDomain that
        /// report expressions run in.
        /// </summary>
        public void ReleaseSandboxAppDomain()
        {
        }

        // One A4 page for each 50 lines, in the standard Helvetica font.
        private static byte[] Pdf(List<string> lines)
        {
            int pages = (lines.Count + 49) / 50;
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<string>();
            for (int i = 0; i < pages; i++)
            {
                var text = new StringBuilder("BT /F1 10 Tf 14 TL 40 810 Td\n");
                foreach (string line in lines.Skip(i * 50).Take(50))
                    text.Append("(" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
                text.Append("ET");
                objects.Add("<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + pages + " >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString());
        }
    }
}
