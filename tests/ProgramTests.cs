/*
 * Runs the program's entry point in-process with command-line arguments and checks which seeded
 * shipments reach the rendered report and the email. Each test starts from empty tables, seeds
 * rows with Ship, then calls Run, which empties the report folder, records the outbox, invokes the
 * entry point and returns the single new PDF and email. The cases pin down the DAY, WEEK, MONTH
 * and YEAR periods and their boundaries, the checkpoint and agent filter, null weights, and when
 * nothing is sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EzLabel;
using IXM_OperationModels;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace GenerateAUPostAnalysisReport.Tests
{
    // Runs the program as its scheduler does, over the databases, the .rdlc and the email stand-in
    // that setup.sh starts, and reads the PDF it writes and the email it sends. Clears both tables.
    public class ProgramTests
    {
        /// <summary>
        /// Run empties this folder before each run, so any file found there afterwards counts as
        /// the program's output.
        /// </summary>
        private const string Reports = @"D:\API\Common\AUPostAnalysisReport\Reports";
        /// <summary>
        /// Resolved relative to the test binaries. Each sent email appears here as a file, and Run
        /// picks out the new one by comparing listings taken before and after the run.
        /// </summary>
        private static readonly string Outbox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/outbox");

        /// <summary>
        /// xUnit creates a new instance for every test, so both tables are emptied before each
        /// test.
        /// </summary>
        public ProgramTests()
        {
            // Makes relative paths resolve against the test output folder, whatever directory the
            // runner started in.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            using (var db = new IXM_OperationEntities())
                db.Database.ExecuteSqlRaw("DELETE FROM \"OP_HAWB_TRANS\"");
            using (var db = new EzLabelEntities())
                db.Database.ExecuteSqlRaw("DELETE FROM \"vw_bus_shipments_AustraliaPost\"");
        }

        /// <summary>
        /// Seeds one shipment with the same HAWB and time in both databases. The view row holds the
        /// HAWB twice, so it shows up as its own field between bars. The defaults (MEO, AUPOST,
        /// weight 2.5) make a row that counts.
        /// </summary>
        private static void Ship(string hawb, string at, string checkpoint = "MEO", string agent = "AUPOST", decimal? weight = 2.5m)
        {
            DateTime time = DateTime.Parse(at);
            using (var db = new IXM_OperationEntities())
                db.Database.ExecuteSqlInterpolated($"INSERT INTO \"OP_HAWB_TRANS\" VALUES ({hawb}, {checkpoint}, {agent}, {time})");
            using (var db = new EzLabelEntities())
                db.Database.ExecuteSqlInterpolated($"INSERT INTO \"vw_bus_shipments_AustraliaPost\" VALUES ({hawb}, {time}, {weight}, {hawb}, 'SYD', true)");
        }

        // Runs the program; returns the text of the PDF it wrote and of the email that carried it,
        // or nulls when it wrote none.
        private static (string Pdf, string Email) Run(params string[] args)
        {
            Directory.CreateDirectory(Reports);
            foreach (string file in Directory.GetFiles(Reports))
                File.Delete(file);
            // The outbox listing before the run. The new email is whatever file appears beyond it.
            string[] sent = Directory.Exists(Outbox) ? Directory.GetFiles(Outbox) : new string[0];

            // Invokes the static entry point of the assembly that declares EzLabelEntities,
            // passing args as its string[]. An exception from it arrives wrapped in
            // TargetInvocationException.
            typeof(EzLabelEntities).Assembly.EntryPoint.Invoke(null, new object[] { args });

            // SingleOrDefault throws if more than one file is left, so writing two reports also
            // fails the test.
            string pdf = Directory.GetFiles(Reports).SingleOrDefault();
            string email = Directory.Exists(Outbox) ? Directory.GetFiles(Outbox).Except(sent).SingleOrDefault() : null;
            // A report must be emailed, and an email must carry a report: either both exist or
            // neither does.
            Assert.Equal(pdf == null, email == null);
            if (pdf == null)
                return (null, null);
            byte[] bytes = File.ReadAllBytes(pdf);
            email = File.ReadAllText(email);
            // Line breaks are stripped because the Base64 in the email may be wrapped across
            // lines, while the whole PDF must still match.
            Assert.Contains(Convert.ToBase64String(bytes), email.Replace("\n", "").Replace("\r", ""));
            // ISO-8859-1 maps each byte to one char, so the PDF's text can be searched as a
            // string.
            return (Encoding.GetEncoding("ISO-8859-1").GetString(bytes), email);
        }

        [Fact]
        public void Day_alone_reports_yesterday()
        {
            // With no date given, DAY covers yesterday: yesterday at 10:00 is in, and the day
            // before at 10:00 is out.
            DateTime yesterday = DateTime.Today.AddDays(-1);
            Ship("IN1", yesterday.ToString("yyyy-MM-dd 10:00"));
            Ship("OUT1", yesterday.AddDays(-1).ToString("yyyy-MM-dd 10:00"));

            var (pdf, email) = Run("DAY");

            Assert.Contains("To: report.recipient@mail.example\nCC: report.cc@mail.example\nBCC: report.bcc@mail.example\nSubject: AU Post Shipments Daily Report", email);
            Assert.Contains("(Day Total)", pdf);
            // Fields are joined by " | ", so the bars make IN1 match only a whole field, not part
            // of a longer value.
            Assert.Contains("| IN1 |", pdf);
            Assert.DoesNotContain("OUT1", pdf);
        }

        /// <summary>
        /// For example, WEEK 2003-03-10 (a Monday) expects 2003-03-03 00:00 to 2003-03-09 23:59,
        /// the whole week before. DAY with two dates excludes the second date, since 2005-05-03
        /// 00:00 is out. MONTH with two dates runs through the end of the later month, 2004-03-31.
        /// </summary>
        [Theory]
        [InlineData("WEEK 2003-03-10", "Weekly", "From: 2003-03-03", "2003-03-03 00:00", "2003-03-09 23:59", "2003-03-10 00:00")]
        [InlineData("MONTH 2004-01-15 2004-03-01", "Monthly", "From: January 2004    To: March 2004", "2004-01-01 00:00", "2004-03-31 10:00", "2004-04-01 00:00")]
        [InlineData("MONTH 2024-03-15", "Monthly", "From: March 2024", "2024-03-01 00:00", "2024-03-31 10:00", "2024-04-01 00:00")]
        [InlineData("YEAR 2024-06-01", "Yearly", "From: 2024", "2024-01-01 00:00", "2024-12-31 10:00", "2025-01-01 00:00")]
        [InlineData("YEAR 2023-01-01 2024-01-01", "Yearly", "From: 2023    To: 2024", "2023-01-01 00:00", "2024-12-31 10:00", "2025-01-01 00:00")]
        [InlineData("DAY 2005-05-01 2005-05-03", "Daily", "From: 2005-05-01    To: 2005-05-03", "2005-05-01 00:00", "2005-05-02 23:59", "2005-05-03 00:00")]
        public void A_date_or_a_range_reports_its_first_and_last_day_and_not_the_day_after(
            string args, string period, string toFrom, string first, string last, string after)
        {
            Ship("FIRST", first);
            Ship("LAST", last);
            Ship("AFTER", after);
            // One minute before the first time, so a start boundary set even slightly too early is
            // caught.
            Ship("BEFORE", DateTime.Parse(first).AddMinutes(-1).ToString("yyyy-MM-dd HH:mm"));

            // Splits "WEEK 2003-03-10" into the two arguments WEEK and 2003-03-10.
            var (pdf, email) = Run(args.Split(' '));

            Assert.Contains("Subject: AU Post Shipments " + period + " Report", email);
            Assert.Contains("(" + toFrom + ")", pdf);
            Assert.Contains("| FIRST |", pdf);
            Assert.Contains("| LAST |", pdf);
            Assert.DoesNotContain("AFTER", pdf);
            Assert.DoesNotContain("BEFORE", pdf);
        }

        [Fact]
        public void Only_checkpoint_MEO_of_the_three_agents_counts()
        {
            // Each OUT row differs from an IN row in a single column, so the checkpoint filter and
            // the agent filter are each tested alone.
            Ship("IN1", "2006-06-06 10:00", "MEO", "AUPOST");
            Ship("IN2", "2006-06-06 10:00", "MEO", "AMS");
            Ship("IN3", "2006-06-06 10:00", "MEO", "AUAMS");
            Ship("OUT1", "2006-06-06 10:00", "DEL", "AUPOST");
            Ship("OUT2", "2006-06-06 10:00", "MEO", "DHL");

            string pdf = Run("DAY", "2006-06-06").Pdf;

            Assert.Contains("| IN1 |", pdf);
            Assert.Contains("| IN2 |", pdf);
            Assert.Contains("| IN3 |", pdf);
            // Both OUT1 and OUT2 contain "OUT", so one check covers both.
            Assert.DoesNotContain("OUT", pdf);
        }

        [Fact]
        public void A_shipment_without_weight_still_renders()
        {
            Ship("EMPTY", "2007-07-07 10:00", weight: null);

            // A null weight converts to an empty string, so its field is blank between two bars,
            // just before the HAWB.
            Assert.Contains("|  | EMPTY |", Run("DAY", "2007-07-07").Pdf);
        }

        [Fact]
        public void Nothing_is_sent_without_shipments_or_for_an_unknown_type()
        {
            Ship("IN1", "2008-08-08 10:00");

            // The seeded day does have a shipment, so the QUARTER call yields nothing because of
            // its type, not for lack of data.
            Assert.Null(Run("DAY", "2008-08-09").Pdf);
            Assert.Null(Run("QUARTER", "2008-08-08").Pdf);
        }
    }
}
