/*
 * Builds an AU Post shipment report for a DAY, WEEK, MONTH or YEAR period, renders it to PDF and
 * emails it as an attachment. Main maps one to three arguments (period type, anchor or start date,
 * optional end date) onto GenerateReport. GenerateReport turns them into a half-open time window
 * and three report parameters. The window picks HAWB numbers from tracking transactions in one
 * database, those numbers pick shipment rows from a view in a second, and ToDataTable reshapes the
 * rows for the local report. GetParameterValue reads the report folder from a settings table, and
 * an exception caught while generating ends the run with exit code 1.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Linq;

using Microsoft.Reporting.WinForms;
using EzLabel;
using IXM_OperationModels;
using GenerateAUPostAnalysisReport.UEmailService;

namespace GenerateAUPostAnalysisReport
{
    class Program
    {
        /// <summary>
        /// With no arguments nothing runs. With more than three, no branch sets the period type, so
        /// GenerateReport reaches its default case and returns without a report.
        /// </summary>
        static void Main(string[] args)
        {
            string _dateType = string.Empty;
            string _from = string.Empty;
            string _to = string.Empty;

            if (args.Count() >= 1)
            {
                if (args.Count() == 1)
                {
                    _dateType = args[0];

                    // A lone period type anchors on yesterday, so DAY covers yesterday's midnight
                    // up to today's midnight.
                    _from = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                    _to = String.Empty;
                }
                if (args.Count() == 2)
                {
                    _dateType = args[0];
                    _from = args[1];
                    _to = String.Empty;
                }
                if (args.Count() == 3)
                {
                    _dateType = args[0];
                    _from = args[1];
                    _to = args[2];
                }

                GenerateReport(_dateType, _from, _to);
            }
        }
        private static void GenerateReport(string _dateType, string _from, string _to)
        {
            try
            {
                // These are placeholders only: every case that carries on overwrites both, and the
                // default case returns before they are read.
                DateTime _dtFrom = DateTime.Now;
                DateTime _dtTo = DateTime.Now;
                // Each period case fills all three slots: the report title, the From/To caption
                // and the label for the total row.
                ReportParameter[] p = new ReportParameter[3];

                // An empty end date means the window is derived from the single anchor; otherwise
                // the else branch spans the given start and end.
                if (_to == String.Empty)
                {
                    switch (_dateType)
                    {
                        case "DAY":
                            _dtFrom = Convert.ToDateTime(_from);
                            _dtTo = _dtFrom.AddDays(1);

                            p[0] = new ReportParameter("Search", "AU Post Shipments Daily Report");
                            p[1] = new ReportParameter("ToFrom", "From: " + _dtFrom.ToString("yyyy-MM-dd"));
                            p[2] = new ReportParameter("TotalText", "Day Total");
                            break;
                        // An anchor D yields D minus seven days up to midnight of D, which is
                        // seven whole days ending the day before D. With one argument, that is the
                        // week ending two days ago.
                        case "WEEK":
                            _dtFrom = Convert.ToDateTime(_from);
                            _dtFrom = _dtFrom.AddDays(-7);
                            _dtTo = Convert.ToDateTime(_from);

                            p[0] = new ReportParameter("Search", "AU Post Shipments Weekly Report");
                            p[1] = new ReportParameter("ToFrom", "From: " + _dtFrom.ToString("yyyy-MM-dd"));
                            p[2] = new ReportParameter("TotalText", "Week Total");
                            break;
                        case "MONTH":
                            // Snaps to the 1st of the anchor's month, so an anchor on the 10th
                            // covers the 1st of that month up to the 1st of the next.
                            _dtFrom = Convert.ToDateTime(Convert.ToDateTime(_from).Year + "-" + Convert.ToDateTime(_from).Month + "-01 00:00:00");
                            _dtTo = _dtFrom.AddMonths(1);

                            p[0] = new ReportParameter("Search", "AU Post Shipments Monthly Report");
                            p[1] = new ReportParameter("ToFrom", "From: " + _dtFrom.ToString("MMMM yyyy"));
                            p[2] = new ReportParameter("TotalText", "Month Total");
                            break;
                        case "YEAR":
                            // Any anchor widens to its whole calendar year, from 1 January up to 1
                            // January of the following year.
                            _dtFrom = Convert.ToDateTime(Convert.ToDateTime(_from).Year + "-01-01 00:00:00");
                            _dtTo = _dtFrom.AddYears(1);

                            p[0] = new ReportParameter("Search", "AU Post Shipments Yearly Report");
                            p[1] = new ReportParameter("ToFrom", "From: " + _dtFrom.ToString("yyyy"));
                            p[2] = new ReportParameter("TotalText", "Year Total");
                            break;
                        default:
                            return;
                    }
                }
                else
                {
                    switch (_dateType)
                    {
                        // Both ends are used as given, each at midnight when passed as a bare
                        // date.
                        case "DAY":
                            _dtFrom = Convert.ToDateTime(_from);
                            _dtTo = Convert.ToDateTime(_to);

                            p[0] = new ReportParameter("Search", "AU Post Shipments Daily Report");
                            p[1] = new ReportParameter("ToFrom", "From: " + _dtFrom.ToString("yyyy-MM-dd") + "    To: " + _dtTo.ToString("yyyy-MM-dd"));
                            p[2] = new ReportParameter("TotalText", "Day Total");
                            break;
                        // Unlike the single-anchor case, no seven-day step is applied, so WEEK and
                        // DAY ranges differ only in their labels.
                        case "WEEK":
                            _dtFrom = Convert.ToDateTime(_from);
                            _dtTo = Convert.ToDateTime(_to);

                            p[0] = new ReportParameter("Search", "AU Post Shipments Weekly Report");
                            p[1] = new ReportParameter("ToFrom", "From: " + _dtFrom.ToString("yyyy-MM-dd") + "    To: " + _dtTo.ToString("yyyy-MM-dd"));
                            p[2] = new ReportParameter("TotalText", "Week Total");
                            break;
                        case "MONTH":
                            // The start is snapped to the 1st of its month, and zero-padding the
                            // year and month keeps the composed text in yyyy-MM-dd form.
                            _dtFrom = Convert.ToDateTime(Convert.ToDateTime(_from).Year.ToString("0000") + "-" + Convert.ToDateTime(_from).Month.ToString("00") + "-01 00:00:00");
                            // The end month is pushed to its last day, and the window to the
                            // midnight after it, so with a range, MONTH 2024-01 to 2024-03 runs
                            // from 2024-01-01 up to 2024-04-01 00:00.
                            _dtTo = Convert.ToDateTime(Convert.ToDateTime(_to).Year.ToString("0000") + "-" + Convert.ToDateTime(_to).Month + "-01 00:00:00").AddMonths(1).AddDays(-1);

                            p[0] = new ReportParameter("Search", "AU Post Shipments Monthly Report");
                            p[1] = new ReportParameter("ToFrom", "From: " + _dtFrom.ToString("MMMM yyyy") + "    To: " + _dtTo.ToString("MMMM yyyy"));
                            p[2] = new ReportParameter("TotalText", "Month Total");
                            // This moves only after the caption is built, so To shows the range's
                            // last month while the query bound becomes the 1st of the following
                            // month.
                            _dtTo = _dtTo.AddDays(1);
                            break;
                        case "YEAR":
                            _dtFrom = Convert.ToDateTime(Convert.ToDateTime(_from).Year + "-01-01 00:00:00");
                            // Year ranges end on 31 December, and the window at the midnight after it.
                            _dtTo = Convert.ToDateTime(Convert.ToDateTime(_to).Year + "-12-31 00:00:00");

                            p[0] = new ReportParameter("Search", "AU Post Shipments Yearly Report");
                            p[1] = new ReportParameter("ToFrom", "From: " + _dtFrom.ToString("yyyy") + "    To: " + _dtTo.ToString("yyyy"));
                            p[2] = new ReportParameter("TotalText", "Year Total");
                            // This is applied after the caption for the same reason, so it prints
                            // the end year while the bound becomes 1 January of the next year.
                            _dtTo = _dtTo.AddDays(1);
                            break;
                        default:
                            return;
                    }
                }

                // Both contexts stay open through the two queries and are disposed only after
                // rendering and the email step finish.
                using (EzLabelEntities _ezLabel = new EzLabelEntities())
                {
                    using (IXM_OperationEntities _iXM_Operation = new IXM_OperationEntities())
                    {
                        // The upper bound is exclusive, so a range ending at midnight leaves out
                        // that whole day.
                        List<string> _hawbList = _iXM_Operation.OP_HAWB_TRANS.Where(a => a.CHECKPOINT_CODE == "MEO" &&
                                                                                            (a.XR2_AGENT_CODE == "AUPOST" ||
                                                                                            a.XR2_AGENT_CODE == "AMS" ||
                                                                                            a.XR2_AGENT_CODE == "AUAMS") &&
                                                                                            (a.TRANS_DATETIME >= _dtFrom &&
                                                                                            a.TRANS_DATETIME < _dtTo)).Select(a => a.HAWB_NO).ToList();

                        // The HAWB list holds only MEO transactions for the three agent codes, and
                        // it can repeat a number. Contains becomes a membership test in the query,
                        // so repeats do not duplicate shipment rows. The five projected fields
                        // become the report's columns.
                        var _list = _ezLabel.vw_bus_shipments_AustraliaPost.Where(a => _hawbList.Contains(a.Hawb_No)).Select(a => new
                        {
                            a.Shipment_Date,
                            a.Total_Weight,
                            a.Status,
                            a.Hub,
                            a.IsMetro
                        }
                        ).ToList();

                        // An empty result skips rendering and email entirely and leaves the exit
                        // code at 0.
                        if (_list.Count > 0)
                        {
                            DataSet _ds = new DataSet();
                            _ds.Tables.Add(ToDataTable(_list));

                            // A missing setting comes back empty, and Path.Combine then yields
                            // just the report file name, resolved against the working directory.
                            string _reportPath = GetParameterValue("ReportPath");
                            string _labelImagesPath = GetParameterValue("LabelImagesPath");

                            //Generate Report
                            try
                            {
                                string _file = "AUPostAnalysis.rdlc";

                                Microsoft.Reporting.WinForms.ReportViewer lrv = new Microsoft.Reporting.WinForms.ReportViewer();
                                lrv.LocalReport.ReportPath = Path.Combine(_reportPath, _file);
                                lrv.LocalReport.SetParameters(p);

                                // dsShipmentAUPost is the dataset name the report binds its rows
                                // to. Clearing first leaves this table as the only source.
                                ReportDataSource _rds = new ReportDataSource("dsShipmentAUPost", _ds.Tables[0]);
                                lrv.LocalReport.DataSources.Clear();
                                lrv.LocalReport.DataSources.Add(_rds);

                                string mimeType, encoding, extension;
                                string[] streamids;
                                Microsoft.Reporting.WinForms.Warning[] warnings;
                                byte[] bytes = lrv.LocalReport.Render("PDF", null, out mimeType, out encoding, out extension, out streamids, out warnings);

                                // Frees the sandbox app domain the local report used, once the
                                // rendered bytes are in hand.
                                lrv.LocalReport.ReleaseSandboxAppDomain();

                                if (bytes != null)
                                {
                                    // The file is named by the run's timestamp to the second.
                                    // FileMode.Create replaces an existing file, so two runs in
                                    // the same second keep only the later PDF.
                                    string _pdfFile = Path.Combine(@"D:\API\Common\AUPostAnalysisReport\Reports", DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".pdf");

                                    using (FileStream _fs = new FileStream(_pdfFile, FileMode.Create))
                                    {
                                        _fs.Write(bytes, 0, bytes.Length);
                                        _fs.Close();
                                    }

                                    Credentials _credentials = new Credentials
                                    {
                                        UserName = ConfigurationManager.AppSettings["EmailUserName"],
                                        Password = ConfigurationManager.AppSettings["EmailPassword"],
                                        Culture = string.Empty
                                    };

                                    //Write Attachment FileContents
                                    Attachments[] _attachments = new Attachments[1];

                                    _attachments[0] = new Attachments();
                                    _attachments[0].FileName = Path.GetFileName(_pdfFile);

                                    byte[] fileContents;
                                    // Reads the saved PDF back to build the attachment. Read may
                                    // return fewer bytes than requested, so the loop advances
                                    // count until the stream ends.
                                    using (FileStream stream = new FileStream(_pdfFile, FileMode.Open, FileAccess.Read))
                                    {
                                        int size = (int)stream.Length;

                                        fileContents = new byte[size];
                                        int count = 0;
                                        int read;
                                        while ((read = stream.Read(fileContents, count, size - count)) > 0)
                                            count += read;
                                    }

                                    // The attachment content is carried as Base64 text rather than
                                    // raw bytes.
                                    _attachments[0].FileContents = Convert.ToBase64String(fileContents);

                                    // The subject reuses the report title set by the period
                                    // switch, for example AU Post Shipments Monthly Report for
                                    // MONTH.
                                    EmailParameter _eMailParameters = new EmailParameter
                                    {
                                        Credentials = _credentials,
                                        To = new string[] { "report.recipient@mail.example" }
                                        ,
                                        CC = new string[] { "report.cc@mail.example" }
                                        ,
                                        BCC = new string[] { "report.bcc@mail.example" }
                                        ,
                                        Subject = p[0].Values[0]
                                        ,
                                        Contents = "Dear Mr.Doe,<br /><br />Please find attached AUPost Report.<br /><br />Best Regards,<br />System Administrator"
                                        ,
                                        Attachments = _attachments
                                    };

                                    // One client is created per run and closed after a successful
                                    // send.
                                    UEmailServiceClient _uEmailServiceClient = new UEmailServiceClient();
                                    _uEmailServiceClient.SendEmailNotification(_eMailParameters);
                                    _uEmailServiceClient.Close();
                                }

                            }
                            catch (Exception ex)
                            {
                                // Rendering, file and email failures are handled here and mark the
                                // run failed with exit code 1, without reaching the outer handler.
                                Console.WriteLine(ex.Message);
                                Environment.ExitCode = 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures before rendering, such as a date Convert.ToDateTime cannot
                // parse or a database error, and reports them the same way.
                Console.WriteLine(ex.Message);
                Environment.ExitCode = 1;
            }
        }
        /// <summary>
        /// Creates one column per public property of the first record and one row per record. A
        /// null or empty sequence yields a table with no columns or rows. Nullable property types
        /// are unwrapped because DataColumn rejects Nullable&lt;T&gt;, and null values are stored
        /// as DBNull.
        /// </summary>
        internal static DataTable ToDataTable<T>(IEnumerable<T> varlist)
        {
            DataTable dtReturn = new DataTable();
            PropertyInfo[] oProps = null;

            if (varlist == null) return dtReturn;

            foreach (T rec in varlist)
            {
                if (oProps == null)
                {
                    // Later rows reuse this property array, so every record is read through the
                    // first record's runtime type.
                    oProps = rec.GetType().GetProperties();
                    foreach (PropertyInfo pi in oProps)
                    {
                        Type colType = pi.PropertyType;

                        if ((colType.IsGenericType) && (colType.GetGenericTypeDefinition() == typeof(Nullable<>)))
                        {
                            colType = colType.GetGenericArguments()[0];
                        }

                        dtReturn.Columns.Add(new DataColumn(pi.Name, colType));
                    }
                }

                DataRow dr = dtReturn.NewRow();

                foreach (PropertyInfo pi in oProps)
                {
                    dr[pi.Name] = pi.GetValue(rec, null) == null ? DBNull.Value : pi.GetValue(rec, null);
                }

                dtReturn.Rows.Add(dr);
            }
            return dtReturn;
        }
        /// <summary>
        /// Looks up one Core_Variables row by exact name and returns its Value. No match or an
        /// empty value gives an empty string, and SingleOrDefault throws if the name occurs more
        /// than once.
        /// </summary>
        internal static string GetParameterValue(string _name)
        {
            string _return = string.Empty;

            //CORE_VARIABLE
            using (EzLabelEntities _ezLabel = new EzLabelEntities())
            {
                _return = _ezLabel.Core_Variables.Where(a => a.Name == _name).Select(a => a.Value).SingleOrDefault();

                if (string.IsNullOrEmpty(_return))
                    _return = string.Empty;
            }

            return _return;
        }
    }
}
