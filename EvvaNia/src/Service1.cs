/*
 * Runs as a Windows service that, on a repeating timer, checks the license, runs init_task and
 * do_cleaning, and builds PDF statistics reports. The timer is switched off at the start of each
 * tick and switched back on at the end, so runs never overlap, and it skips work in the last
 * minutes before midnight. create_pdfs drives report building: it fetches datasets through
 * create_data, gets an output path from create_filename, and hands each table to
 * create_proptable_page. create_proptable_page cuts a table into page-sized slices and calls
 * create_proptable once for each slice. The layout calls share the current page and the vertical
 * cursor y by ref, and each table starts where the previous one ended.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.IO;
using System.Threading;
using System.Text;
using System.Timers;
using Microsoft.Win32; 
using VG_REPORTING;

namespace EvvaNia
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Set back to false in OnStart, so the start message is logged by the first timer tick
        /// rather than by OnStart itself.
        /// </summary>
        private bool windowsservicestartedmessage_given = false;
        private int globlanguage = 0;
        /// <summary>
        /// Overwritten with the result of checklicense on each tick that passes the 15-minute
        /// license check.
        /// </summary>
        private bool license_enhanced = false;
        /// <summary>
        /// Static, so the instance event handler and OnStart share one timer. Its Interval is
        /// changed on every tick.
        /// </summary>
        static System.Timers.Timer servertimer;
        System.ComponentModel.IContainer components;
        static DateTime lastcheck;
        /// <summary>
        /// Compared against now plus 15 minutes on each tick. OnStart sets it one day back, so the
        /// first tick always runs the license check.
        /// </summary>
        static DateTime lastlicensecheck;

        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {

            // Both timestamps start one day in the past, so any "older than N minutes" test passes
            // on the first tick.
            lastcheck = DateTime.Now.AddDays(-1);
            lastlicensecheck = DateTime.Now.AddDays(-1);

            windowsservicestartedmessage_given = false;

            servertimer = new System.Timers.Timer();
            servertimer.Elapsed += new System.Timers.ElapsedEventHandler(this.servertimer_Elapsed);
            servertimer.Interval = 2 * 60 * 1000; // milliseconds, means 2 minutes
            servertimer.Interval = 20 * 1000; // milliseconds, means 20 seconds 

            // The last Interval written before this line applies, so the first tick fires 20
            // seconds after start. Each tick then sets its own next interval.
            servertimer.Enabled = true;

            // This callback is process-wide: it applies to every connection made through
            // ServicePointManager in this service, not just one request.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationCallBack);

        }

        protected override void OnStop()
        {

            // Only logs here. The start message is written from the first timer tick instead.
            global_log_to_file("Stopping Velvodex VisualGroups Reporting and Maintenance service.", 1, 0);

        }
        private void servertimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            // Stops the timer while the work runs, so a slow run cannot overlap the next tick.
            // Each normal exit path below re-enables it.
            servertimer.Enabled = false;
            // This one timestamp decides the midnight window below, so the window check does not
            // drift during the tick.
            DateTime dt = System.DateTime.Now;

            System.Reflection.Assembly assembly;

            assembly = System.Reflection.Assembly.GetExecutingAssembly();

            if (!windowsservicestartedmessage_given)
            {
                // The version comes from the running assembly's metadata, so the log shows which
                // build started.
                global_log_to_file(String.Format("Starting Velvodex VisualGroups Reporting and Maintenance service ({0}).", assembly.GetName().Version), 1, 0);
                windowsservicestartedmessage_given = true;
            }


            // From 23:57 to 23:59 no work is done. The timer is re-armed for 5 minutes, so a tick
            // at 23:58 next fires around 00:03, after midnight.
            if (dt.Hour == 23 && dt.Minute >= 57)
            {
                servertimer.Interval = 5 * 60 * 1000; // temporarily stopping maintenance to start up timer for end_of_day job
                servertimer.Enabled = true;
                return;
            }
            
            global_log_to_file(String.Format("Starting global synchronisation ({0})", assembly.GetName().Version), 2, 4);
            global_log_to_file("Init_task()", 4, 4);

            // Only runs when lastlicensecheck is more than 15 minutes old. When it runs,
            // license_enhanced simply mirrors checklicense's result.
            if (lastlicensecheck.AddMinutes(15) < DateTime.Now)
            {
                if (!checklicense())
                    license_enhanced = false;
                else
                    license_enhanced = true;
            }

            // init_task must run before do_cleaning, and both run on the timer thread while the
            // timer is disabled.
            init_task();
            do_cleaning();
            global_log_to_file(String.Format("Ending global synchronisation  ({0})", assembly.GetName().Version), 5, 4);

            // The 5-minute interval is counted from the end of this run, not from its start,
            // because the timer is enabled only after the work completes.
            servertimer.Interval = 5 * 60 * 1000; // milliseconds, means 5 minutes
            servertimer.Enabled = true;
        }


        /// <summary>
        /// Builds a full PDF path and returns true, or logs and returns false. On failure, filename
        /// is left empty if the database step fails, or holds no file name if folder creation
        /// fails. The date folder uses today's date, while the file name uses the report's end
        /// date.
        /// </summary>
        private bool create_filename(int frequencytype, DateTime startdatetime_report, DateTime enddatetime_report, string name, ref string filename, int reportid)
        {

            // Characters that are illegal or awkward in Windows file names become underscores. For
            // example, "A/B C" becomes "A_B_C".
            name = name.Replace("|", "_");
            name = name.Replace("\\", "_");
            name = name.Replace("/", "_");
            name = name.Replace("?", "_");
            name = name.Replace(":", "_");
            name = name.Replace("<", "_");
            name = name.Replace(">", "_");
            name = name.Replace("*", "_");
            name = name.Replace("\"", "_");
            name = name.Replace(" ", "_");
            name = name.Replace(";", "_");

            // Cleared first, so a caller that ignores the return value never reuses an old path.
            filename = String.Empty;
            string connectionstring, commandstring;
            string path = String.Empty;
            connectionstring = get_registry_generalconnectionstring();
            // Reads one setting row. If no row is found, or the value is NULL, path stays empty
            // and the fallback below is used.
            commandstring = String.Format("select  settingvalue from [dbo].[svg_ta_globalsettings] where [settingname] = 'reportbasepath'");

            bool standard_application_data = true;
            DateTime dt = DateTime.Now;

            try
            {
                using (SqlConnection dbconnectionOut = new SqlConnection(connectionstring))
                {

                    dbconnectionOut.Open();

                    using (SqlCommand command = new SqlCommand(commandstring, dbconnectionOut))
                    {

                        command.CommandType = CommandType.Text;
                        SqlDataReader rdrOut = command.ExecuteReader();
                        if (rdrOut.Read() && !rdrOut.IsDBNull(0))
                        {
                            path = rdrOut.GetString(0);
                        }
                    }
                }
                // Whitespace is trimmed before the existence test. A configured folder that does
                // not exist is not created here; the application data folder is used instead.
                path = path.Trim();
                if (path.Length > 0 && Directory.Exists(path))
                    standard_application_data = false;

                if (standard_application_data)
                {
                    // This is the special folder for the account the service runs under.
                    path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }
                // Either base gets its closing backslash before the subfolder is added.
                if (!path.EndsWith("\\"))
                    path = path + "\\";

                // is_it_milabex() only picks which top-level subfolder is used. The year/month/day
                // layout below is the same in both branches.
                if (!is_it_milabex())
                {
                    // The date folders come from DateTime.Now, with month and day padded to two
                    // digits. For example, month 3 and day 5 give "...\\03\\05".
                    path = path + String.Format("Velvodex\\VisualGroups\\reporting\\{0}\\{1:00}\\{2:00}", dt.Year, dt.Month, dt.Day);
                }

                else
                {
                    path = path + String.Format("MilaBex\\VisualGroups\\reporting\\{0}\\{1:00}\\{2:00}", dt.Year, dt.Month, dt.Day);
                }

                try
                {
                    // CreateDirectory creates every missing level and does nothing if the folder
                    // already exists, so repeated runs on the same day reuse one folder.
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    global_log_to_file(String.Format("Error creating map {0}: {1}", path, ex.Message), 8, 0);
                    return false;
                }

                // The frequency word is "Month" for monthly, "Week" for weekly and "Day" for any
                // other value. The year is padded to four digits and month/day to two, then the
                // report id is added. For example, a weekly report id 17 ending on the 5th of
                // month 3 ends with "_Week_<yyyy>_03_05_17.pdf".
                filename = path + "\\VisualGroupsReporting_" + name + "_" +
                    String.Format("{0}_{1,4:0000}_{2,2:00}_{3,2:00}_{4}.pdf", frequencytype == (int)reportfrequency.monthly ? "Month" : frequencytype == (int)reportfrequency.weekly ? "Week" : "Day", enddatetime_report.Year, enddatetime_report.Month, enddatetime_report.Day, reportid);

                try
                {
                    // Any existing file with the same name is removed so the later SaveToFile
                    // writes a fresh report. A failure here is ignored and does not stop the
                    // report.
                    File.Delete(filename);
                }

                catch (Exception) { }



            }
            catch (Exception ex)
            {
                // Catches database errors from the settings query, as well as path errors that
                // happen before the inner try.
                global_log_to_file(String.Format("Error creating map {0}: {1}", path, ex.Message), 10, 0);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Writes one summary PDF plus one PDF per active queue. Each saved path is added to
        /// attachments, separated by semicolons. Any exception is logged; attachments then keeps
        /// the files that were already saved.
        /// </summary>
        private void create_pdfs(REPORTSTRUCT schedstr, DateTime startdatetime_report, DateTime enddatetime_report, ref string attachments, string database, string connectionstring, bool schedulemode)
        {
            string filename;
            int queueindex;
            int repcolumns = 0;
            int startrow = 0;
            int endrow = 4096;
            filename = String.Empty;
            // Reset even though it is a ref parameter, so the caller only ever receives paths
            // created in this call.
            attachments = String.Empty;
            try
            {

                string bedrijfslogo = string.Empty;
                float bedrijfslogoy = 1.0F;
                float bedrijfslogozoom = 0.2F;
                // If the logo lookup fails, no documents are produced and attachments stays empty.
                if (!get_bedrijfslogo(database, ref bedrijfslogo, ref bedrijfslogoy, ref bedrijfslogozoom))
                return;

                global_log_to_file(String.Format("get_bedrijfslogo returned {0}", bedrijfslogo), 11, 4);

                float pageindheight, pageindwidth, y;
                Spire.Pdf.Graphics.PdfUnitConvertor unitConverter = new Spire.Pdf.Graphics.PdfUnitConvertor();
                Spire.Pdf.Graphics.PdfMargins margin = new Spire.Pdf.Graphics.PdfMargins();

                //Set Margin
                margin.Top = unitConverter.ConvertUnits(1f, Spire.Pdf.Graphics.PdfGraphicsUnit.Centimeter, Spire.Pdf.Graphics.PdfGraphicsUnit.Point);
                margin.Bottom = margin.Top;
                margin.Left = unitConverter.ConvertUnits(1f, Spire.Pdf.Graphics.PdfGraphicsUnit.Centimeter, Spire.Pdf.Graphics.PdfGraphicsUnit.Point);
                margin.Right = unitConverter.ConvertUnits(1f, Spire.Pdf.Graphics.PdfGraphicsUnit.Centimeter, Spire.Pdf.Graphics.PdfGraphicsUnit.Point);

                y = 0f;
                pageindheight = 0f;
                pageindwidth = 0f;


                DateTime dtt = DateTime.Now;

                // generate date
                List<STATQUEUE> queuerows = new List<STATQUEUE>();
                // Source type 1 returns the queue overview. Row 0 is the header and the last row
                // is the totals row. -1 sits in the queue id position, where the per-queue pass
                // below gives a real queuenameid.
                create_data(schedstr, ref queuerows, 1, startdatetime_report, enddatetime_report, -1, ref repcolumns, connectionstring);
                global_log_to_file(String.Format("create_data returns {0} records.", queuerows.Count), 100, 4);


                if (queuerows.Count > 0)
                {
                    // The summary document is built with more than three rows, or with exactly
                    // three rows when the totals row's statqueuestring1 is "0". For example,
                    // header + one queue + totals of "12" gives no summary, only that queue's own
                    // document.
                    if ((queuerows.Count == 3 && queuerows[queuerows.Count - 1].statqueuestring1 == "0") || (queuerows.Count > 3))
                    {
                        // If no file name can be created for the summary, the whole method
                        // returns, and no per-queue documents are made either.
                        if (!create_filename(schedstr.m_frequencytype, startdatetime_report, enddatetime_report, get_tekst(43), ref filename, schedstr.m_reportid))
                        {
                            global_log_to_file(String.Format("create_filename returned false."), 101, 0);
                            return;
                        }
                        global_log_to_file(String.Format("{0}", filename), 102, 4);
                        Spire.Pdf.PdfDocument doc = new Spire.Pdf.PdfDocument();
                        Spire.Pdf.PdfPageBase page = doc.Pages.Add(Spire.Pdf.PdfPageSize.A4, margin);

                        float footer = page.Canvas.ClientSize.Height - margin.Bottom;


                        // The header gets the totals row and the header row. It sets y and the
                        // page indicator sizes by ref, and later tables and create_pagenumbering
                        // use those values.
                        create_header(page, margin, ref y, ref pageindheight, ref pageindwidth, startdatetime_report, enddatetime_report,
                            schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, schedulemode);
                        //create now first page proptable
                        create_proptable_page(doc, ref page, ref y, margin, 1, repcolumns, queuerows, 1, queuerows.Count - 2, startdatetime_report, enddatetime_report,
                            schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, 101, schedulemode);

                        List<STATQUEUE> station = new List<STATQUEUE>();

                        // repcolumns is passed by ref to every create_data call. Each table is
                        // laid out with whatever value the most recent call left.
                        create_data(schedstr, ref station, 4, startdatetime_report, enddatetime_report, -1, ref repcolumns, connectionstring);
                        // A count above 1 means at least one data row beyond the header row.
                        if (station.Count > 1)
                            create_proptable_page(doc, ref page, ref y, margin, 4, repcolumns, station, startrow, endrow, startdatetime_report, enddatetime_report,
                                schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, 105, schedulemode);


                        // The full queue-data table is only added when the totals row's
                        // statqueuestring1 is not "0".
                        if (queuerows[queuerows.Count - 1].statqueuestring1 != "0")
                        {
                            List<STATQUEUE> queuedata = new List<STATQUEUE>();
                            create_data(schedstr, ref queuedata, 2, startdatetime_report, enddatetime_report, -1, ref repcolumns, connectionstring);
                            create_proptable_page(doc, ref page, ref y, margin, 2, repcolumns, queuedata, startrow, endrow, startdatetime_report, enddatetime_report,
                                schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, 102, schedulemode);
                        }

                        List<STATQUEUE> users = new List<STATQUEUE>();
                        create_data(schedstr, ref users, 3, startdatetime_report, enddatetime_report, -1, ref repcolumns, connectionstring);

                        if (users.Count > 1)
                        {
                            create_proptable_page(doc, ref page, ref y, margin, 3, repcolumns, users, startrow, endrow, startdatetime_report, enddatetime_report,
                                schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, 103, schedulemode);
                        }


                        List<STATQUEUE> extra = new List<STATQUEUE>();
                        create_data(schedstr, ref extra, 5, startdatetime_report, enddatetime_report, -1, ref repcolumns, connectionstring);

                        if (extra.Count > 1)
                        {
                            // This section's heading combines get_tekst(50) with
                            // extra[0].statqueuestring6. It is placed before the extra table
                            // itself.
                            create_extrainfo(doc, ref page, ref y, margin, 5, repcolumns, users, startrow, endrow, startdatetime_report, enddatetime_report,
                        schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, String.Format("{0} {1}", get_tekst(50), extra[0].statqueuestring6), false, schedulemode);

                            // Forcing repcolumns to 3 marks the extra table as spanning several
                            // pages, because that page only starts from the third page onward.
                            repcolumns = 3;  // means over more pages (reset to 2 is present already multipage)  - extrapage will only start at third page so use this for scrollbar symbol criteria ...
                            create_proptable_page(doc, ref page, ref y, margin, 5, repcolumns, extra, startrow, endrow, startdatetime_report, enddatetime_report,
                                schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, 104, schedulemode);

                        }
                        else if (extra[0].statqueuestring6 != "0")
                            create_extrainfo(doc, ref page, ref y, margin, 5, repcolumns, users, startrow, endrow, startdatetime_report, enddatetime_report,
                        schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, String.Format("{0} {1}", get_tekst(50), extra[0].statqueuestring6), false, schedulemode);


                        List<STATQUEUE> activity = new List<STATQUEUE>();
                        create_data(schedstr, ref activity, 6, startdatetime_report, enddatetime_report, -1, ref repcolumns, connectionstring);

                        if (activity.Count > 1)
                        {
                            create_proptable_page(doc, ref page, ref y, margin, 6, repcolumns, activity, startrow, endrow, startdatetime_report, enddatetime_report,
                                schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, 103, schedulemode);
                        }


                        // The closing text block comes last, with get_tekst(44) and the flag set
                        // to true, after all tables.
                        create_extrainfo(doc, ref page, ref y, margin, 5, repcolumns, users, startrow, endrow, startdatetime_report, enddatetime_report,
                            schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, get_tekst(44), true, schedulemode);


                        // Runs after every page exists. It uses the pageindwidth/pageindheight
                        // values set by the create_header calls in this method.
                        create_pagenumbering(doc, margin, pageindwidth, pageindheight, schedstr.m_frequencytype);
                        doc.SaveToFile(filename);
                        doc.Close();
                        // Builds a semicolon-separated list. The first path is added without a
                        // leading separator.
                        if (attachments.Length == 0)
                            attachments = filename;
                        else
                            attachments = attachments + ";" + filename;

                        global_log_to_file(String.Format("filename = {0}", filename), 105, 4);

                    }



                    // A per-queue document is made for each middle row, skipping queuerows[0] (header)
                    // and the last row (totals), and only for queues whose count is not "0".
                    if (queuerows.Count > 2)
                        for (queueindex = 1; queueindex < (((queuerows.Count > 2) ? (queuerows.Count - 1) : (queuerows.Count))); queueindex++)
                            if (queuerows[queueindex].statqueuestring1 != "0")
                            {
                                // A failed path for one queue is logged and only that queue is
                                // skipped. The remaining queues still get their documents.
                                if (!create_filename(schedstr.m_frequencytype, startdatetime_report, enddatetime_report, queuerows[queueindex].statqueuestring0, ref filename, schedstr.m_reportid))
                                {
                                    global_log_to_file(String.Format("create_filename returned false."), 101, 0);
                                    continue;
                                }
                                global_log_to_file(filename, 1003, 4);
                                Spire.Pdf.PdfDocument doc = new Spire.Pdf.PdfDocument();
                                Spire.Pdf.PdfPageBase page = doc.Pages.Add(Spire.Pdf.PdfPageSize.A4, margin);

                                // The title is get_tekst(10) followed by the queue name, and the
                                // queue's own row replaces the totals row in the header.
                                create_header(page, margin, ref y, ref pageindheight, ref pageindwidth, startdatetime_report, enddatetime_report,
                                    schedstr.m_frequencytype, String.Format("{1}: {0}", queuerows[queueindex].statqueuestring0, get_tekst(10)), queuerows[queueindex], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, queuerows[queueindex].queuenameid, schedulemode);

                                List<STATQUEUE> queu = new List<STATQUEUE>();
                                // Queue data is fetched before the station table is drawn. The
                                // station table comes first in the document, but the station fetch
                                // runs after this one, so it sets repcolumns.
                                create_data(schedstr, ref queu, 2, startdatetime_report, enddatetime_report, queuerows[queueindex].queuenameid, ref repcolumns, connectionstring);

                                List<STATQUEUE> station = new List<STATQUEUE>();
                                create_data(schedstr, ref station, 4, startdatetime_report, enddatetime_report, queuerows[queueindex].queuenameid, ref repcolumns, connectionstring);

                                // Continuation headers for the station table use the summary title
                                // and totals row. The other tables in this document repeat the
                                // queue-specific title.
                                if (station.Count > 1)
                                    create_proptable_page(doc, ref page, ref y, margin, 4, repcolumns, station, startrow, endrow, startdatetime_report, enddatetime_report,
                                        schedstr.m_frequencytype, get_tekst(11), queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, -1, 109, schedulemode);

                                create_proptable_page(doc, ref page, ref y, margin, 2, repcolumns, queu, startrow, endrow, startdatetime_report, enddatetime_report,
                                    schedstr.m_frequencytype, String.Format("{1}: {0}", queuerows[queueindex].statqueuestring0, get_tekst(10)), queuerows[queueindex], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, queuerows[queueindex].queuenameid, 106, schedulemode);

                                // The list is emptied as soon as its table is drawn, to free
                                // memory while later datasets load.
                                queu.Clear();

                                List<STATQUEUE> users = new List<STATQUEUE>();
                                create_data(schedstr, ref users, 3, startdatetime_report, enddatetime_report, queuerows[queueindex].queuenameid, ref repcolumns, connectionstring);
                                // Logs the row count for this queue, its index and its id, so an
                                // empty section can be traced to its create_data call.
                                global_log_to_file(String.Format("{2}: Livi 3 returned: {0} for queueid {1} - name {3}", users.Count, queuerows[queueindex].queuenameid, queueindex, queuerows[queueindex].statqueuestring0), 1002, 4);

                                if (users.Count > 1)
                                {
                                    create_proptable_page(doc, ref page, ref y, margin, 3, repcolumns, users, startrow, endrow, startdatetime_report, enddatetime_report,
                                        schedstr.m_frequencytype, String.Format("{1}: {0}", queuerows[queueindex].statqueuestring0, get_tekst(10)), queuerows[queueindex], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, queuerows[queueindex].queuenameid, 107, schedulemode);
                                }

                                List<STATQUEUE> extra = new List<STATQUEUE>();
                                create_data(schedstr, ref extra, 5, startdatetime_report, enddatetime_report, queuerows[queueindex].queuenameid, ref repcolumns, connectionstring);
                                global_log_to_file(String.Format("{2}: Livi 5 returned: {0} for queueid {1} - name {3}", extra.Count, queuerows[queueindex].queuenameid, queueindex, queuerows[queueindex].statqueuestring0), 1002, 4);

                                // Same layout as the summary: a heading, then the extra table,
                                // with repcolumns forced to 3 for that table.
                                if (extra.Count > 1)
                                {
                                    create_extrainfo(doc, ref page, ref y, margin, 5, repcolumns, users, startrow, endrow, startdatetime_report, enddatetime_report,
                                schedstr.m_frequencytype, queuerows[queueindex].statqueuestring0, queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, queuerows[queueindex].queuenameid, String.Format("{0} {1}", get_tekst(50), extra[0].statqueuestring6), false, schedulemode);

                                    repcolumns = 3;  // means over more pages (reset to 2 is present already multipage)  - extrapage will only start at third page so use this for scrollbar symbol criteria ...
                                    create_proptable_page(doc, ref page, ref y, margin, 5, repcolumns, extra, startrow, endrow, startdatetime_report, enddatetime_report,
                                        schedstr.m_frequencytype, String.Format("{1}: {0}", queuerows[queueindex].statqueuestring0, get_tekst(10)), queuerows[queueindex], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, queuerows[queueindex].queuenameid, 108, schedulemode);

                                }
                                else if (extra[0].statqueuestring6 != "0")
                                    create_extrainfo(doc, ref page, ref y, margin, 5, repcolumns, users, startrow, endrow, startdatetime_report, enddatetime_report,
                                schedstr.m_frequencytype, queuerows[queueindex].statqueuestring0, queuerows[queuerows.Count - 1], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, queuerows[queueindex].queuenameid, String.Format("{0} {1}", get_tekst(50), extra[0].statqueuestring6), false, schedulemode);

                                users.Clear();

                                List<STATQUEUE> activity = new List<STATQUEUE>();
                                create_data(schedstr, ref activity, 6, startdatetime_report, enddatetime_report, queuerows[queueindex].queuenameid, ref repcolumns, connectionstring);
                                global_log_to_file(String.Format("{2}: Livi 6 returned: {0} for queueid {1} - name {3}", activity.Count, queuerows[queueindex].queuenameid, queueindex, queuerows[queueindex].statqueuestring0), 1002, 0);

                                if (activity.Count > 1)
                                {
                                    create_proptable_page(doc, ref page, ref y, margin, 6, repcolumns, activity, startrow, endrow, startdatetime_report, enddatetime_report,
                                        schedstr.m_frequencytype, String.Format("{1}: {0}", queuerows[queueindex].statqueuestring0, get_tekst(10)), queuerows[queueindex], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, queuerows[queueindex].queuenameid, 107, schedulemode);
                                }


                                activity.Clear();


                                // The closing block gets the queue name as its title text and
                                // get_tekst(44) with the flag set to true.
                                create_extrainfo(doc, ref page, ref y, margin, 3, repcolumns, users, startrow, endrow, startdatetime_report, enddatetime_report,
                                    schedstr.m_frequencytype, queuerows[queueindex].statqueuestring0, queuerows[queueindex], queuerows[0], bedrijfslogo, bedrijfslogoy, bedrijfslogozoom, queuerows[queueindex].queuenameid, get_tekst(44), true, schedulemode);


                                // Each per-queue document is numbered, saved and closed before the
                                // next queue starts. A failure in a later queue does not lose
                                // files already saved.
                                create_pagenumbering(doc, margin, pageindwidth, pageindheight, schedstr.m_frequencytype);
                                doc.SaveToFile(filename);
                                doc.Close();
                                if (attachments.Length == 0)
                                    attachments = filename;
                                else
                                    attachments = attachments + ";" + filename;
                            }
                }

                // Releases the overview rows once every document has been written.
                queuerows.Clear();
            }
            catch (Exception ec)
            {
                // Only the message is logged. Documents saved before the error stay in
                // attachments.
                global_log_to_file(String.Format("Error in create_pdfs {0}", ec.Message), 120, 0);
            }
        }

        /// <summary>
        /// Places rows start..end of one table, either on the current page or across new pages. The
        /// caller's page and y are updated by ref, so the next table continues below this one.
        /// source is only written to the log.
        /// </summary>
        private void create_proptable_page(Spire.Pdf.PdfDocument doc, ref Spire.Pdf.PdfPageBase page, ref float y, Spire.Pdf.Graphics.PdfMargins margin,
            int reporttype, int repcolumns, List<STATQUEUE> rows, int startrow, int endrow,
        DateTime starttime, DateTime endtime, int frequency, string headtext, STATQUEUE stattotal, STATQUEUE metroblockheader, string bedrijfslogo,
            float y_bedrijfslogo, float zoom_bedrijfslogo, int queuenameid, int source, bool schedulemode)
        {


            //startrow and endrow are given as a parameter to be able to split up proptables over multiple pages if they are too big to fit on one page.

            global_log_to_file(String.Format("create_proptable_page reporttype {0} from {1} to {2}, repcolumns {3} source {4}", reporttype, startrow, endrow, repcolumns, source), 450, 4);
            // Filled by create_proptable but not read anywhere in this method.
            float tablesize = 0;
            int start;
            int end;
            float footer;
            float height;
            // Locals, so page indicator sizes set by headers on pages added here never reach the
            // caller.
            float pageindheight = 0;
            float pageindwidth = 0;

            try
            {


                // Row 0 of rows is always the header row, so data rows start at 1 at the earliest.
                // A startrow of 0 or 1, or one past the list, falls back to 1.
                start = (startrow > 1 && startrow < rows.Count) ? startrow : 1;
                // An endrow of 4096, or any value not below rows.Count, clamps to the last index,
                // so the callers' fixed 4096 means "to the end".
                end = (endrow >= 1 && endrow < rows.Count) ? endrow : (rows.Count - 1);
                // this is the number of rows that wil be present in the proptale.  This is controlled by attribute: start and end.
                // Start and endrow are based on the valid selection. So rows[start] is the first row and rows[end] is the last. And is the number of rows that will be in the proptable.

                // if reporttype = 2 then it's queue data

                footer = page.Canvas.ClientSize.Height - margin.Bottom;

                // Height estimate: 36.42 for the table head plus 15 per row, matching row.Height
                // in create_proptable. For example, y=500 with rows 1..10 gives
                // 36.42+135+500=671.42. If that is below the footer, the whole table goes on this
                // page.
                if ((height = 36.42F + ((end - start) * 15) + y) < footer)
                {
                    create_proptable(doc, page, ref y, margin, reporttype, repcolumns, rows, start, end, ref tablesize, 1);
                    return;
                }

                else if (y > (footer * 0.75f))
                {
                    page = doc.Pages.Add(Spire.Pdf.PdfPageSize.A4, margin);
                    create_header(page, margin, ref y, ref pageindheight, ref pageindwidth, starttime, endtime, frequency, headtext, stattotal, metroblockheader, bedrijfslogo, y_bedrijfslogo, zoom_bedrijfslogo, queuenameid, schedulemode);
                }

                // Second chance on the new page (or the same page if none was added). If
                // everything fits now, one call draws it.
                if ((height = 36.42F + ((end - start) * 15) + y) < footer)
                {
                    create_proptable(doc, page, ref y, margin, reporttype, repcolumns, rows, start, end, ref tablesize, 3);
                    return;
                }

                // Otherwise the rows are split into slices. For example, with y=100, footer=800
                // and rows 1..60, the first slice is rows 1..45 (36.42+44*15+100=796.42 fits, the
                // next row does not). The next page then starts at row 46.
                int i = start;
                while (true)
                {
                    // Walk i forward until adding row i would cross the footer, then step back one
                    // so rows[start..i] fits. If even the first row does not fit, i ends at start
                    // - 1 and that slice is empty.
                    if ((height = 36.42F + ((i - start) * 15) + y) >= footer)
                    {
                        // After stepping back, control falls through to draw the slice; it does
                        // not continue the loop.
                        i -= 1;
                    }
                    else if (i != end)
                    {
                        i++;
                        continue;
                    }


                    global_log_to_file(String.Format("2 create_proptable from {0} till {1} calcend {2} startrow {3} endrow {4} reporttype {5}", start, i, end, startrow, endrow, reporttype), 200, 4);
                    // y advances past the drawn slice. The following create_header call then sets
                    // y for the new page.
                    create_proptable(doc, page, ref y, margin, reporttype, repcolumns, rows, start, i, ref tablesize, 2);

                    // The loop ends only once the slice reaches end, so the last page may hold
                    // fewer rows than fit.
                    if (i == end)
                        break;

                    page = doc.Pages.Add(Spire.Pdf.PdfPageSize.A4, margin);
                    create_header(page, margin, ref y, ref pageindheight, ref pageindwidth, starttime, endtime, frequency, headtext, stattotal, metroblockheader, bedrijfslogo, y_bedrijfslogo, zoom_bedrijfslogo, queuenameid, schedulemode);


                    // The next slice starts right after the last drawn row, and i is reset to grow
                    // from there.
                    start = i + 1;
                    i = start;
                }


            }
            catch (Exception ec)
            {
                // An error stops the current table, but the caller continues with the next
                // section.
                global_log_to_file(String.Format("Error in create_proptable_page {0}", ec.Message), 120, 0);
            }
        }


        /// <summary>
        /// Draws rows[startrow..endrow] as one grid at y, with rows[0] as its column header. It
        /// then moves y below the grid and returns the grid height through tablesize.
        /// </summary>
        private void create_proptable(Spire.Pdf.PdfDocument doc, Spire.Pdf.PdfPageBase page, ref float y, Spire.Pdf.Graphics.PdfMargins margin,
            int reporttype, int repcolumns, List<STATQUEUE> rows, int startrow, int endrow, ref float tablesize, int source)
        {
            global_log_to_file(String.Format("create_proptable reporttype {0} from {1} to {2}, source {3}, repcolumns {4}", reporttype, startrow, endrow, source, repcolumns), 130, 4);
            int rowindex = 0;
            try
            {

                // White borders hide the inner lines between cells. The dark-gray pens draw the
                // outer frame and column separators in three thicknesses.
                Spire.Pdf.Graphics.PdfPen whiteborder = new Spire.Pdf.Graphics.PdfPen(System.Drawing.Color.White, 0.2f);
                Spire.Pdf.Graphics.PdfPen thinborder = new Spire.Pdf.Graphics.PdfPen(System.Drawing.Color.DarkGray, 0.1f);
                Spire.Pdf.Graphics.PdfPen thickborder = new Spire.Pdf.Graphics.PdfPen(System.Drawing.Color.DarkGray, 0.2f);
                Spire.Pdf.Graphics.PdfPen doublethickborder = new Spire.Pdf.Graphics.PdfPen(System.Drawing.Color.DarkGray, 0.4f);
                float column_width;
                float width;

                // This is the same clamping as in create_proptable_page, so a direct call also
                // never draws the header row rows[0] as data.
                int start = (startrow > 1 && startrow < rows.Count) ? startrow : 1;
                int end = (endrow >= 1 && endrow < rows.Count) ? endrow : (rows.Count - 1);

                // The first column is 1.75 columns wide. 8 columns fill 1.75+7=8.75 widths, and 7
                // columns fill 1.75+6=7.75 widths, so the grid spans the page's client width.
                if (repcolumns == 8)
                    column_width = page.Canvas.ClientSize.Width / 8.75f;
                else
                   column_width = page.Canvas.ClientSize.Width / 7.75f;
             
                width = 1.75f * column_width;

                Spire.Pdf.Grid.PdfGrid queuegrid = new Spire.Pdf.Grid.PdfGrid();
                create_griddefaults(queuegrid, repcolumns, column_width, width);
                // The head row is built from rows[0], which is why the data loop starts at index 1
                // or later.
                create_gridhead(queuegrid, repcolumns, rows[0], thinborder, thickborder, doublethickborder, reporttype);

                for (rowindex = start; rowindex <= end; rowindex++)
                {
                    Spire.Pdf.Grid.PdfGridRow row = queuegrid.Rows.Add();
                    // Fixed at 15 points, the same per-row height that create_proptable_page uses
                    // to decide page breaks.
                    row.Height = 15;
                    // The first column, the row label, is left-aligned. Value columns are
                    // centered.
                    row.Cells[0].StringFormat = new Spire.Pdf.Graphics.PdfStringFormat(Spire.Pdf.Graphics.PdfTextAlignment.Left, Spire.Pdf.Graphics.PdfVerticalAlignment.Top);
                    row.Cells[1].StringFormat = new Spire.Pdf.Graphics.PdfStringFormat(Spire.Pdf.Graphics.PdfTextAlignment.Center, Spire.Pdf.Graphics.PdfVerticalAlignment.Top);
                    row.Cells[2].StringFormat = new Spire.Pdf.Graphics.PdfStringFormat(Spire.Pdf.Graphics.PdfTextAlignment.Center, Spire.Pdf.Graphics.PdfVerticalAlignment.Top);

                    row.Cells[0].Value = rows[rowindex].statqueuestring0;
                    row.Cells[1].Value = rows[rowindex].statqueuestring1;
                    row.Cells[2].Value = rows[rowindex].statqueuestring2;


                    // Each cell gets a thick left and top border and a white right border, so only
                    // thick vertical lines show between columns.
                    row.Cells[0].Style.Borders.Left = doublethickborder;
                    row.Cells[0].Style.Borders.Right = whiteborder;
                    row.Cells[0].Style.Borders.Top = doublethickborder;
                    row.Cells[1].Style.Borders.Left = doublethickborder;
                    row.Cells[1].Style.Borders.Right = whiteborder;
                    row.Cells[1].Style.Borders.Top = doublethickborder;
                    row.Cells[2].Style.Borders.Left = doublethickborder;

                    // Cell 2 gets a white right edge only when more columns follow it. The cases
                    // below give the real last column a thick right edge.
                    if (repcolumns > 3)
                        row.Cells[2].Style.Borders.Right = whiteborder;

                    row.Cells[2].Style.Borders.Top = doublethickborder;



                    if (repcolumns > 3)
                    {
                        row.Cells[3].StringFormat = new Spire.Pdf.Graphics.PdfStringFormat(Spire.Pdf.Graphics.PdfTextAlignment.Center, Spire.Pdf.Graphics.PdfVerticalAlignment.Top);
                        row.Cells[3].Value = rows[rowindex].statqueuestring3;
                        row.Cells[3].Style.Borders.Left = doublethickborder;
                        if (repcolumns > 4)
                            row.Cells[3].Style.Borders.Right = whiteborder;
                        row.Cells[3].Style.Borders.Top = doublethickborder;

                    }
                    if (repcolumns > 4)
                    {
                        row.Cells[4].StringFormat = new Spire.Pdf.Graphics.PdfStringFormat(Spire.Pdf.Graphics.PdfTextAlignment.Center, Spire.Pdf.Graphics.PdfVerticalAlignment.Top);
                        row.Cells[4].Value = rows[rowindex].statqueuestring4;
                        row.Cells[4].Style.Borders.Left = doublethickborder;
                        if (repcolumns > 5)
                            row.Cells[4].Style.Borders.Right = whiteborder;
                        row.Cells[4].Style.Borders.Top = doublethickborder;
                    }
                    if (repcolumns > 5)
                    {
                        row.Cells[5].StringFormat = new Spire.Pdf.Graphics.PdfStringFormat(Spire.Pdf.Graphics.PdfTextAlignment.Center, Spire.Pdf.Graphics.PdfVerticalAlignment.Top);
                        row.Cells[5].Value = rows[rowindex].statqueuestring5;
                        row.Cells[5].Style.Borders.Left = doublethickborder;
                        if (repcolumns > 6)
                            row.Cells[5].Style.Borders.Right = whiteborder;
                        row.Cells[5].Style.Borders.Top = doublethickborder;
                    }
                    if (repcolumns > 6)
                    {
                        row.Cells[6].StringFormat = new Spire.Pdf.Graphics.PdfStringFormat(Spire.Pdf.Graphics.PdfTextAlignment.Center, Spire.Pdf.Graphics.PdfVerticalAlignment.Top);
                        row.Cells[6].Value = rows[rowindex].statqueuestring6;
                        row.Cells[6].Style.Borders.Left = doublethickborder;

                        row.Cells[6].Style.Borders.Top = doublethickborder;
                        if (repcolumns > 7)
                            row.Cells[6].Style.Borders.Right = whiteborder;
                    }
                    // Closes the frame on the right at whichever column is last for this
                    // repcolumns value.
                    if (repcolumns == 3)
                        row.Cells[2].Style.Borders.Right = doublethickborder;
                    if (repcolumns == 4)
                        row.Cells[3].Style.Borders.Right = doublethickborder;
                    if (repcolumns == 5)
                        row.Cells[4].Style.Borders.Right = doublethickborder;
                    if (repcolumns == 7)
                        row.Cells[6].Style.Borders.Right = doublethickborder;
                    // With 8 columns, the last cell gets its own value and a thick right edge.
                    if (repcolumns == 8)
                    {
                        row.Cells[7].Style.Borders.Left = doublethickborder;
                        row.Cells[7].Value = rows[rowindex].statqueuestring7;

                        row.Cells[7].Style.Borders.Right = doublethickborder;
                        row.Cells[7].Style.Borders.Top = doublethickborder;
                        row.Cells[7].Style.Borders.Right = doublethickborder;

                    }

                    // Only the last row of this slice gets a thick bottom border. Each page's
                    // slice therefore ends with a closed frame.
                    if (rowindex == end)
                    {
                        row.Cells[0].Style.Borders.Bottom = doublethickborder;
                        row.Cells[1].Style.Borders.Bottom = doublethickborder;
                        row.Cells[2].Style.Borders.Bottom = doublethickborder;
                        if (repcolumns > 3)
                            row.Cells[3].Style.Borders.Bottom = doublethickborder;
                        if (repcolumns > 4)
                            row.Cells[4].Style.Borders.Bottom = doublethickborder;
                        if (repcolumns > 5)
                            row.Cells[5].Style.Borders.Bottom = doublethickborder;
                        if (repcolumns > 6)
                            row.Cells[6].Style.Borders.Bottom = doublethickborder;
                        if (repcolumns > 7)
                            row.Cells[7].Style.Borders.Bottom = doublethickborder;

                    }
                    else
                    {
                        row.Cells[0].Style.Borders.Bottom = whiteborder;
                        row.Cells[1].Style.Borders.Bottom = whiteborder;
                        row.Cells[2].Style.Borders.Bottom = whiteborder;
                        if (repcolumns > 3)
                            row.Cells[3].Style.Borders.Bottom = whiteborder;
                        if (repcolumns > 4)
                            row.Cells[4].Style.Borders.Bottom = whiteborder;
                        if (repcolumns > 5)
                            row.Cells[5].Style.Borders.Bottom = whiteborder;
                        if (repcolumns > 6)
                            row.Cells[6].Style.Borders.Bottom = whiteborder;
                        if (repcolumns > 7)
                            row.Cells[7].Style.Borders.Bottom = whiteborder;

                    }
                }

                // Drawn at x 0 inside the page's client area, at the current y.
                Spire.Pdf.Graphics.PdfLayoutResult gridresult = queuegrid.Draw(page, new PointF(0.0f, y));
                tablesize = gridresult.Bounds.Height;
                // Adds a 15-point gap below the grid, so the next table or text block does not
                // touch it.
                y = y + gridresult.Bounds.Height + 15.0f;


            }
            catch (Exception ec)
            {
                global_log_to_file(String.Format("Error in create_proptable {0}", ec.Message), 120, 0);
            }
        }
            }
}
