/*
 * Drives the reporting service's scheduled work by calling its non-public methods through Harness
 * on a Service1 whose licence flag is already set. Each test stores a report base path in
 * svg_ta_globalsettings, inserts queue calls, report definitions, requests or mails, runs one
 * service step and checks PDF files, mail rows and log rows. PDFs go into a temporary folder per
 * test process and are read back with pdftotext. The mail tests start a local SMTP server and
 * openssl, so those tools must be installed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using EvvaNia;
using Xunit;

namespace VisualGroups.Tests
{
    /// <summary>R3-R5 run from behind the licence gate: the test sets license_enhanced itself, as a granted licence would.</summary>
    public class ReportingTests
    {
        /// <summary>
        /// The process id keeps the folders of parallel test runs apart. The folder name ends with
        /// '/', so the file names appended later need no separator.
        /// </summary>
        static readonly string Reports = Path.Combine(Path.GetTempPath(), "vg-reports-" + Process.GetCurrentProcess().Id) + "/";

        /// <summary>The service with its report base path set, by default with its closing backslash.</summary>
        static Service1 Licensed(string basepath = null)
        {
            Directory.CreateDirectory(Reports);
            // The setting is replaced rather than added, so only one row holds reportbasepath. By
            // default the folder's closing '/' becomes a backslash, and R4 passes the path with no
            // closing separator.
            Site.Sql("delete from svg_ta_globalsettings where settingname = 'reportbasepath'; insert into svg_ta_globalsettings (settingname, settingvalue) values ('reportbasepath', @p0)", basepath ?? Reports.TrimEnd('/') + "\\");
            Service1 service = new Service1();
            // The licence flag is set directly; the service's licence check is never run.
            Harness.Set(service, "license_enhanced", true);
            return service;
        }

        /// <summary>A queue with two answered calls and one missed call on the given day; returns the queue's name.</summary>
        static string QueueWithCalls(DateTime day)
        {
            // The tick remainder varies the queue name between calls, so a PDF found later can be
            // matched to this queue.
            string name = "Sales" + DateTime.Now.Ticks % 100000;
            int queue = Site.Id("insert into svg_ta_queuenames (queuename, active) values (@p0, 1)", name);
            DateTime start = day.Date.AddHours(10);
            // The three calls start together at 10:00 and end 90 s later. Only the two result-20
            // calls get a connection time, 30 s after the start.
            foreach (int result in new[] { 20, 20, 11 })
                Site.Sql("insert into svg_ta_queue (queuenameid, callid, starttime, connectiontime, disconnectiontime, result) values (@p0, 7, @p1, @p2, @p3, @p4)", queue, start, result == 20 ? (object)start.AddSeconds(30) : null, start.AddSeconds(90), result);
            return name;
        }

        static int Definition(int daysofweek)
        {
            // R3 passes 127 and expects the scheduled step to run the report. R4 passes 0 and
            // reaches the report only through a request.
            return Site.Id("insert into svg_ta_reportdefinitions (name, frequencytype, frequencydaysofweek, frequencyexecutiontime, reportdatetype, torecipients, subject, body, smtpconfigurationid, language, starttime_officehours, endtime_officehours, interval_in_minutes) "
                + "values ('Daily', 0, @p0, '2000-01-01T00:00:00', 1, 'boss@example.local', 'Report', 'See the attachments', 1, 1, '2000-01-01T08:00:00', '2000-01-01T18:00:00', 60)", daysofweek);
        }

        static string Text(string pdf)
        {
            // The standard output is read to its end before WaitForExit, so a full pipe cannot
            // block the pdftotext process.
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        static string[] Pdfs(int reportid)
        {
            // Report file names end with _ and the report id. The search covers all subfolders
            // because the files land below the base path.
            return Directory.GetFiles(Reports, "*_" + reportid + ".pdf", SearchOption.AllDirectories);
        }

        [Fact]
        public void R3_due_definition_gives_overview_and_queue_pdfs_a_mail_and_a_log_once()
        {
            Service1 service = Licensed();
            string queue = QueueWithCalls(DateTime.Today.AddDays(-1));
            int report = Definition(127);

            Harness.Call(service, "scheduling", Harness.Connection, "VisualGroups");

            string[] pdfs = Pdfs(report);
            Assert.Contains(pdfs, f => Path.GetFileName(f).StartsWith("VisualGroupsReporting_" + queue + "_Day_"));
            Assert.Contains(pdfs, f => Path.GetFileName(f).Contains("_Total_"));
            string overview = Text(pdfs.First(f => f.Contains("_Total_")));
            // The queue row is expected to show 3 calls, 2 answered and 1 missed, followed by
            // further figures and 66%.
            Assert.Matches(queue + @"\s+3\s+2\s+1\s+60\s+50\s+66%", overview);
            string attachments = (string)Site.Sql("select attachments from svg_ta_smtpmails where attachments like @p0", "%_" + report + ".pdf%");
            // The attachment list is separated by semicolons and may hold empty entries. Its
            // backslashes are turned into '/' so the paths compare with the files found.
            Assert.Equal(pdfs.OrderBy(f => f), attachments.Split(';').Where(a => a.Length > 0).Select(a => a.Replace('\\', '/')).OrderBy(f => f));
            Assert.Equal(1, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_reportlogs where reportid = @p0", report)));

            // A second run must add no log row, so a due report is made only once.
            Harness.Call(service, "scheduling", Harness.Connection, "VisualGroups");
            Assert.Equal(1, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_reportlogs where reportid = @p0", report)));
        }

        [Fact]
        public void R4_pending_request_gives_pdfs_for_its_range_and_is_marked_processed()
        {
            Service1 service = Licensed(Reports.TrimEnd('/'));
            DateTime day = DateTime.Today.AddDays(-3);
            string queue = QueueWithCalls(day);
            int report = Definition(0);
            // The request names its range as day-month-year of the test day and of the next day,
            // each without leading zeros.
            int request = Site.Id("insert into svg_ta_reportrequests (reportid, request) values (@p0, @p1)", report, string.Format("{0}-{1}-{2} - {3}-{4}-{5}", day.Day, day.Month, day.Year, day.AddDays(1).Day, day.AddDays(1).Month, day.AddDays(1).Year));

            Harness.Call(service, "requests", Harness.Connection, "VisualGroups");

            // The expected Day file carries the date of the day after the requested start.
            Assert.Contains(Pdfs(report), f => Path.GetFileName(f) == string.Format("VisualGroupsReporting_{0}_Day_{1:yyyy_MM_dd}_{2}.pdf", queue, day.AddDays(1), report));
            Assert.Equal(1, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_reportrequests where reportrequestid = @p0 and processed is not null", request)));
        }

        static int Mail(int configuration, string attachment)
        {
            return Site.Id("insert into svg_ta_smtpmails (smtpconfigurationid, [to], subject, body, isbodyhtml, attachments) values (@p0, 'boss@example.local', 'Report', 'Body', 1, @p1)", configuration, attachment);
        }

        [Fact]
        public void R5_queued_mail_is_sent_with_its_attachment_and_a_permanent_refusal_ends_at_12()
        {
            Service1 service = Licensed();
            // The attachment's name ends with _1. The mailbox check below expects it under the
            // same name without that ending.
            string attachment = Reports + "\\VisualGroupsReporting_Mail_Day_2026_01_01_1.pdf";
            File.WriteAllText(attachment, "%PDF-1.4 test");
            int sent = Mail(1, attachment);
            // This configuration points at the local server on port 2526. With --size 50 that
            // server refuses any message over 50 bytes, and the test expects the mail to end with
            // status 12.
            int refusing = Site.Id("insert into svg_ta_smtpconfigurations (name, server, port, authorisation, [from]) values ('Refusing', '127.0.0.1', 2526, 0, 'reporting@localhost')");
            int refused = Mail(refusing, attachment);
            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:2526 --size 50") { UseShellExecute = false });
            try
            {
                // The pause gives the server time to listen before the send step runs.
                System.Threading.Thread.Sleep(1500);
                Harness.Call(service, "actual_send_email", Harness.Connection, "VisualGroups");
            }
            finally
            {
                // The server is killed in finally, so it does not outlive a failing test.
                server.Kill();
            }

            Assert.Equal(10, Convert.ToInt32(Site.Sql("select status from svg_ta_smtpmails where smtpmailid = @p0", sent)));
            Assert.Equal(12, Convert.ToInt32(Site.Sql("select status from svg_ta_smtpmails where smtpmailid = @p0", refused)));
            // The mail sent with configuration 1 is expected in the new folder of the mailbox
            // below the RUN directory.
            string mailbox = Path.Combine(Environment.GetEnvironmentVariable("RUN"), "mail", "new");
            Assert.Contains(Directory.GetFiles(mailbox), f => File.ReadAllText(f).Contains("filename=VisualGroupsReporting_Mail_Day_2026_01_01.pdf"));
        }

        [Fact]
        public void R5_the_mail_servers_certificate_check_refuses_a_self_signed_certificate()
        {
            string key = Reports + "smtp.key", certificate = Reports + "smtp.crt";
            Directory.CreateDirectory(Reports);
            Process.Start(new ProcessStartInfo("openssl", string.Format("req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=127.0.0.1 -keyout {0} -out {1}", key, certificate)) { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            X509Certificate2 selfsigned = new X509Certificate2(certificate);
            X509Chain chain = new X509Chain();
            // The chain must fail to build, or the callback checks below would test nothing.
            Assert.False(chain.Build(selfsigned));

            // The callback's answer follows the policy errors passed in: chain errors give false,
            // and none gives true for the same certificate.
            Assert.False((bool)Harness.Call(new Service1(), "CertificateValidationCallBack", null, selfsigned, chain, SslPolicyErrors.RemoteCertificateChainErrors));
            Assert.True((bool)Harness.Call(new Service1(), "CertificateValidationCallBack", null, selfsigned, chain, SslPolicyErrors.None));
        }
    }
}
