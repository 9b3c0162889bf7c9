/*
 * Builds report output, runs retention cleanup, processes queued report requests and assembles the
 * SQL connection string for the service. create_extrainfo writes one text line into a report PDF
 * and adds a new page with its header near the bottom. do_privacy_things reads retention periods
 * from the global settings table, then blanks or deletes aged rows and walks the reporting folder
 * through ProcessDirectory and ProcessFile to delete old PDFs. requests collects unprocessed
 * report requests, turns each request text into a period with get_start_and_endmoment, builds and
 * mails the PDFs, and marks each request done. The class-level globlanguage is set per report, and
 * license_enhanced is checked before the first report is built.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.IO.Ports;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using System.Text;
using System.Security.Policy;

namespace EvvaNia
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Draws textsentence at the running y of a report PDF, first adding an A4 page when y is
        /// near the bottom. page and y are ref because a page break replaces the page and
        /// create_header, which gets y by ref, decides where the text below its heading starts. The
        /// caller must keep drawing on the page and y handed back.
        /// </summary>
        private void create_extrainfo(PdfDocument doc, ref PdfPageBase page, ref float y, PdfMargins margin, int reporttype, int repcolumns, List<STATQUEUE> rows, int startrow, int endrow, DateTime starttime, DateTime endtime, int frequency, string headtext, STATQUEUE stattotal, STATQUEUE metroblockheader, string bedrijfslogo, float y_bedrijfslogo, float zoom_bedrijfslogo, int queuenameid, string textsentence, bool lastrowfont, bool schedulemode)
        {
            // Scratch values passed by ref to create_header. They restart at zero on every call,
            // and nothing here reads them afterwards.
            float pageindwidth = 0;
            float pageindheight = 0;
            pageindwidth = 0;

            float footer = 0;
            // The bottom of the usable area is the canvas client height minus the bottom margin.
            SizeF bound = page.Canvas.ClientSize;
            footer = (bound.Height - margin.Bottom);
            // The break threshold is 97% of footer: with a footer of 800, any y above 776 starts a
            // new page. Once the document has 10 pages, no page is added and the text is drawn on
            // the current page even past the threshold.
            if (y > (footer * 0.97F) && doc.Pages.Count < 10)
            {
                // The new page reaches the caller through the ref parameter, so later draw calls
                // land on it and not on the full page.
                page = doc.Pages.Add(PdfPageSize.A4, margin);
                create_header(page, margin, ref y, ref pageindheight, ref pageindwidth, starttime, endtime, frequency, headtext, stattotal, metroblockheader, bedrijfslogo, y_bedrijfslogo, zoom_bedrijfslogo, queuenameid, schedulemode);
            }

            // A true lastrowfont picks a 7-point font and leaves y unchanged, so the caller's next
            // line starts at the same y. Otherwise a 9-point line is drawn and y advances.
            if (lastrowfont == true)
            {
                PdfTrueTypeFont textfont = new PdfTrueTypeFont(new Font("Calibri", 7, FontStyle.Regular));
                PdfStringFormat formatleft = new PdfStringFormat(PdfTextAlignment.Left);
                // Text is drawn at x = 0, one point below the current y.
                page.Canvas.DrawString(textsentence, textfont, PdfBrushes.Black, 0, y + 1, formatleft);
            }
            else
            {
                PdfTrueTypeFont textfont = new PdfTrueTypeFont(new Font("Calibri", 9, FontStyle.Regular));
                PdfStringFormat formatleft = new PdfStringFormat(PdfTextAlignment.Left);
                page.Canvas.DrawString(textsentence, textfont, PdfBrushes.Black, 0, y + 1, formatleft);
                // The advance is the font height plus 20 points of spacing: a font height of 11
                // moves y by 31.
                y += 20 + textfont.Height;
            }
        }

        /// <summary>
        /// Returns true only when a Traces folder exists in the machine-wide application data
        /// folder under one specific vendor directory. do_privacy_things uses this to choose which
        /// reporting subfolder it cleans. Directory.Exists returns false, and does not throw, for
        /// missing or inaccessible paths.
        /// </summary>
        bool is_it_tcom()
        {
            bool tcom = false;
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The path is joined with literal backslashes, so it is a Windows path.
            directory += "\\T-Com\\Traces";
            if (Directory.Exists(directory))
                tcom = true;
            return tcom;
        }

        /// <summary>
        /// Reads three retention periods, then uses one connection to blank caller identifiers and
        /// delete aged rows from call, session, mail, request, log and summary tables. It then
        /// deletes old PDF files from the reporting folder. Each statement has its own try, so one
        /// failing table does not stop the rest, and pos tags the failing step in the log. A
        /// failure while reading the settings lands in the outer catch and skips all cleanup.
        /// </summary>
        void do_privacy_things()
        {
            // These are the defaults when a setting row is missing, NULL or not a whole number: 7
            // days for caller data, 62 for user data, 7 for mail. Caller days decide when numbers
            // and names are blanked. User days decide when call and session rows are deleted. Mail
            // days cover mails, report requests and PDF files.
            int callerinformationretentiondays = 7;
            int userinformationretentiondays = 62;

            int mailinformationretentiondays = 7;
            string reportbasepath = string.Empty;
            string SQL;
            string destination;
            long pos = 0;
            string strconnectionstring = string.Empty;


            // If both registry reads fail this is empty. Open then throws, and the outer catch
            // logs pos 0.
            strconnectionstring = get_registry_generalconnectionstring();

            long yyyymmdd;
            // Only the day-summary cutoff uses this local time. The SQL statements compare against
            // the server's getdate(), so the two clocks can differ.
            DateTime now = DateTime.Now;

            try
            {
                // The value is read with GetString, so settingvalue must be a string column. Text
                // such as "30" parses; text such as "30 days" or "" makes Convert throw, and the
                // default is used.
                SQL = string.Format("select  settingvalue from [dbo].[svg_ta_globalsettings] where [settingname] = 'callerinformationretentiondays'");
                global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                using (SqlConnection database_generalConn = new SqlConnection(strconnectionstring))
                {
                    // Each of the first two settings uses its own short-lived connection, closed
                    // by its using block.
                    database_generalConn.Open();
                    using (SqlCommand database_generalcmd = new SqlCommand(SQL, database_generalConn))
                    {
                        database_generalcmd.CommandType = CommandType.Text;
                        SqlDataReader database_generalreader = database_generalcmd.ExecuteReader();
                        // With no matching row, or a NULL value, the default set above stays.
                        if (database_generalreader.Read() == true && !database_generalreader.IsDBNull(0))
                        {
                            try
                            {
                                callerinformationretentiondays = Convert.ToInt32(database_generalreader.GetString(0));

                            }
                            catch (Exception)
                            {
                                callerinformationretentiondays = 7;
                            }
                        }
                        database_generalreader.Close();
                    }
                }

                SQL = string.Format("select  settingvalue from [dbo].[svg_ta_globalsettings] where [settingname] = 'mailinformationretentiondays'");
                global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                using (SqlConnection database_generalConn = new SqlConnection(strconnectionstring))
                {
                    database_generalConn.Open();
                    using (SqlCommand database_generalcmd = new SqlCommand(SQL, database_generalConn))
                    {
                        database_generalcmd.CommandType = CommandType.Text;
                        SqlDataReader database_generalreader = database_generalcmd.ExecuteReader();
                        if (database_generalreader.Read() == true && !database_generalreader.IsDBNull(0))
                        {
                            try
                            {
                                mailinformationretentiondays = Convert.ToInt32(database_generalreader.GetString(0));
                            }
                            catch (Exception)
                            {
                                mailinformationretentiondays = 7;
                            }
                        }
                        database_generalreader.Close();
                    }
                }

                SQL = string.Format("select  settingvalue from [dbo].[svg_ta_globalsettings] where [settingname] = 'userinformationretentiondays'");
                global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);

                // This third connection stays open for all cleanup statements and the report path
                // lookup, which run inside its using block.
                using (SqlConnection database_generalConn = new SqlConnection(strconnectionstring))
                {
                    database_generalConn.Open();
                    using (SqlCommand database_generalcmd = new SqlCommand(SQL, database_generalConn))
                    {
                        database_generalcmd.CommandType = CommandType.Text;
                        SqlDataReader database_generalreader = database_generalcmd.ExecuteReader();
                        if (database_generalreader.Read() == true && !database_generalreader.IsDBNull(0))
                        {
                            try
                            {
                                userinformationretentiondays = Convert.ToInt32(database_generalreader.GetString(0));

                            }
                            catch (Exception)
                            {
                                userinformationretentiondays = 62;
                            }
                        }
                        database_generalreader.Close();
                    }

                    // pos only labels the step in error messages; it does not control flow.
                    pos = 100;
                    try
                    {
                        // dateadd(day, @days, starttime) < getdate() selects rows older than @days
                        // days. With @days 7, a row that started at 10:00 on day 1 matches from
                        // 10:00 on day 8. A NULL starttime yields NULL and never matches. Only the
                        // caller number and name are cleared; the row itself stays.
                        SQL = "update [dbo].[svg_ta_queue] set calling = null , callingname = null where dateadd(day, @days, starttime) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            // AddWithValue infers an int parameter from the C# int.
                            command.Parameters.AddWithValue("@days", callerinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }

                    pos = 200;
                    try
                    {
                        // Uses the same caller-data cutoff, here clearing peer, prefix and
                        // charging details in the user call rows.
                        SQL = "update [dbo].[svg_ta_usercalls] set [peersnumber] = null ,[peerspabxusername] = null, [lcrprefix] = null , chargingdetails = null where dateadd(day, @days, starttime) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@days", callerinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }

                    pos = 300;
                    try
                    {
                        // Deletion uses the user retention and runs after the blanking steps. With
                        // the defaults, a queue row is blanked after 7 days and removed after 62.
                        // If the user period is shorter than the caller period, rows are deleted
                        // before they would have been blanked.
                        SQL = "delete from [dbo].[svg_ta_queue]  where dateadd(day, @days, starttime) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@days", userinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }

                    pos = 400;
                    try
                    {
                        SQL = "delete from [dbo].[svg_ta_usercalls]  where dateadd(day, @days, starttime) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);

                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@days", userinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }
                    pos = 500;
                    try
                    {
                        // The connection log is aged by its logtime column under the user
                        // retention.
                        SQL = "delete from [dbo].[svg_ta_swyxconnections] where dateadd(day, @days, logtime) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@days", userinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }

                    pos = 600;
                    try
                    {
                        // Stored mails are aged by creationdatetime under the mail retention.
                        SQL = "delete from [dbo].[svg_ta_smtpmails]  where dateadd(day, @days, creationdatetime) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@days", mailinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }

                    pos = 700;
                    try
                    {
                        // Removes request rows older than the mail retention whether processed or
                        // not. A request still pending after that period is therefore never built
                        // by requests.
                        SQL = "delete from [dbo].[svg_ta_reportrequests]  where dateadd(day, @days, requestdate) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@days", mailinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }
                    pos = 800;
                    try
                    {
                        // Client requests are aged by requestdatetime under the user retention.
                        SQL = "delete from [dbo].[svg_ta_queueclientrequest]  where dateadd(day, @days, requestdatetime) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@days", userinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }
                    pos = 900;
                    try
                    {
                        // For users listed in svg_ta_queuewaitingusers, any session row with no
                        // logout and a heartbeat older than two minutes gets its last heartbeat as
                        // logout. This step must stay before the next one, which deletes by
                        // logout; rows with a NULL logout never match that delete.
                        SQL = "update svg_ta_userslog set logout = heartbeat from svg_ta_userslog inner join  svg_ta_queuewaitingusers on svg_ta_userslog.userid = svg_ta_queuewaitingusers.userid where logout is null and heartbeat < dateadd(minute, -2, getdate())";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }
                    pos = 950;
                    try
                    {
                        // Sessions are aged by logout time, so only closed sessions are removed.
                        SQL = "delete from [dbo].[svg_ta_userslog]  where dateadd(day, @days, logout) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@days", userinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }
                    pos = 1000;
                    try
                    {
                        // Wrap-up logs are aged by logtime under the user retention.
                        SQL = "delete from [dbo].[svg_ta_wrapuplogs]  where dateadd(day, @days, logtime) < getdate() ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@days", userinformationretentiondays);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }
                    pos = 1050;
                    // Encodes the local date as an integer whose numeric order matches date order.
                    // Year 2024, month 3, day 5 gives 2024*10000 + 3*100 + 5 = 20240305.
                    yyyymmdd = now.Year * 10000 + now.Month * 100 + now.Day;
                    try
                    {
                        // Keeps only rows for today or later. Every earlier day is removed,
                        // whatever the retention settings say.
                        SQL = "delete from [dbo].[svg_ta_queuedaysummaries]  where yyyymmdd < @yyyymmdd ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@yyyymmdd", yyyymmdd);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }

                    pos = 1100;
                    try
                    {
                        // Applies the same today-only cutoff to the user call day summaries.
                        SQL = "delete from [dbo].[svg_ta_usercalldaysummaries]  where yyyymmdd < @yyyymmdd ";
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.Parameters.AddWithValue("@yyyymmdd", yyyymmdd);
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }
                    pos = 1140;
                    try
                    {
                        // The period is a fixed one day, not a setting: rows that started more
                        // than 24 hours before getdate() are removed.
                        SQL = string.Format("delete from [dbo].[svg_ta_queueactual]  where dateadd(day, 1, starttime) < getdate() ");
                        global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                        using (SqlCommand command = new SqlCommand(SQL, database_generalConn))
                        {
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Error in do_privacy {0}: {1}", pos, e.Message), 10, 0);
                    }
                    pos = 1150;

                    // true means the service account's application data folder is used instead of
                    // a configured base path.
                    bool standard_application_data = true;

                    // Runs on the still-open third connection.
                    SQL = string.Format("select  settingvalue from [dbo].[svg_ta_globalsettings] where [settingname] = 'reportbasepath'");
                    global_log_to_file(string.Format("Do_privacy: {0}", SQL), 110, 4);
                    using (SqlCommand database_generalcmd = new SqlCommand(SQL, database_generalConn))
                    {
                        database_generalcmd.CommandType = CommandType.Text;
                        SqlDataReader database_generalreader = database_generalcmd.ExecuteReader();
                        if (database_generalreader.Read() == true && !database_generalreader.IsDBNull(0))
                        {
                            reportbasepath = database_generalreader.GetString(0);
                        }
                    }

                    // The configured path is trimmed and must already exist. A blank or missing
                    // folder silently falls back to application data.
                    reportbasepath = reportbasepath.Trim();
                    if (reportbasepath.Length > 0)
                    {
                        if (Directory.Exists(reportbasepath))
                        {
                            standard_application_data = false;
                        }
                    }

                    destination = reportbasepath;
                    if (standard_application_data)
                    {
                        // ApplicationData resolves for the account the service runs under.
                        destination = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    }
                    // Either base gets its closing backslash before the subfolder is added, as
                    // where the reports are made.
                    if (!destination.EndsWith("\\"))
                    {
                        destination = destination + "\\";
                    }


                    // The reporting subfolder depends on which vendor folder is_it_tcom finds.
                    if (is_it_tcom() == false)
                    {
                        destination = destination + string.Format("Velvodex\\VisualGroups\\reporting");
                    }
                    else
                    {
                        destination = destination + string.Format("T-Com\\VisualGroups\\reporting");
                    }

                    global_log_to_file(string.Format("starting to remove old pdf documents ({0} days, path = {1}", mailinformationretentiondays, destination), 4, 4);
                    // Deletes files older than the mail retention under destination. If
                    // destination does not exist, Directory.GetFiles throws, and the outer catch
                    // logs it with pos 1150.
                    ProcessDirectory(destination, mailinformationretentiondays);
                }
            }
            catch (Exception e)
            {
                // Any failure while opening connections, reading settings or walking folders ends
                // the method. Steps already run stay applied, because each statement runs on its
                // own without a surrounding transaction.
                global_log_to_file(string.Format("Error in do_privacy: {0}: {1}", pos, e.Message), 10, 0);
            }


        }

        /// <summary>
        /// Walks the tree depth-first, files before subfolders. empty reflects what was listed at
        /// the start of the call, so a folder is deleted only if it held nothing; one emptied
        /// during this pass is removed on a later run. This includes targetDirectory itself, so an
        /// empty reporting root is deleted too. Exceptions from listing or from ProcessFile are not
        /// caught here; they stop the rest of the walk and reach the caller.
        /// </summary>
        void ProcessDirectory(string targetDirectory, int mailinformationretentiondays)
        {
            bool empty = true;

            global_log_to_file(string.Format("Processed map '{0}'.", targetDirectory), 1009, 4);
            // Process the list of files found in the directory.
            foreach (string fileName in Directory.GetFiles(targetDirectory))
            {
                empty = false;
                ProcessFile(fileName, mailinformationretentiondays);
            }

            // Recurse into subdirectories of this directory.
            foreach (string subdirectory in Directory.GetDirectories(targetDirectory))
            {
                empty = false;
                ProcessDirectory(subdirectory, mailinformationretentiondays);
            }

            if (empty == true)
            {
                try
                {
                    global_log_to_file(string.Format("Deleting empty directory {0}", targetDirectory), 11, 4);
                    // The non-recursive Delete throws IOException if the folder gained content in
                    // the meantime. That error is logged and not rethrown.
                    System.IO.Directory.Delete(targetDirectory);

                }
                catch (Exception e)
                {
                    global_log_to_file(string.Format("Error deleting directory {0}: {1}", targetDirectory, e.Message), 10, 0);
                }
            }
        }

        /// <summary>
        /// Deletes the file when its creation time is older than now minus the given days. With 7
        /// days at 12:00 on day 10, files created before 12:00 on day 3 go. With 0 days, any file
        /// created before now goes. Errors from Delete, such as a locked file, propagate to
        /// ProcessDirectory.
        /// </summary>
        void ProcessFile(string path, int mailinformationretentiondays)
        {
            FileInfo fileInfo = new System.IO.FileInfo(path);

            if (fileInfo.CreationTime < DateTime.Now.AddDays(-1 * mailinformationretentiondays))
            {
                fileInfo.Delete();
                global_log_to_file(string.Format("Processed file '{0}' deleted.", path), 1009, 4);
            }
            else
            {
                global_log_to_file(string.Format("Processed file '{0}' not deleted.", path), 1009, 4);
            }
        }



        /// <summary>
        /// Collects every unprocessed report request with its report definition, then for each one:
        /// parse the requested period, build the PDFs, mail them, and stamp the request as
        /// processed. A failure at any point before the loop, or one escaping the PDF or mail
        /// calls, is caught by the part 1 handler. The current and all later requests then stay
        /// pending for the next call.
        /// </summary>
        void requests(string connectionstring, string database)
        {
            string SQL = string.Empty;
            DateTime start;
            DateTime end;
            // Makes the license check and update_hanging_lines run once per call, just before the
            // first report. With no pending requests, neither runs.
            bool urgent_done = false;
            try
            {
                int j;
                // All rows are read into memory first. The reader must be closed before other
                // commands can run on the same connection.
                List<REPORTSTRUCT> reports = new List<REPORTSTRUCT>();
                using (SqlConnection connection = new SqlConnection(connectionstring))
                {
                    connection.Open();
                    try
                    {
                        // The ordinal reads below rely on this column order. processed is null
                        // selects pending requests. Because of the inner join, a request whose
                        // reportid has no definition is never returned and never stamped.
                        using (SqlCommand command = new SqlCommand("SELECT [dbo].[svg_ta_reportdefinitions].[reportid],[name],[frequencytype],[frequencydaysofweek],[frequencyexecutiontime],[reportdatetype], [torecipients]  ,[ccrecipients] ,[subject] ,[body]    ,[htmllayout] ,[importance]   ,[readconfirmation] ,[attachments]    ,[hiddenattachments]  ,[smtpconfigurationid]  ,[language]    ,[starttime_officehours]  ,[endtime_officehours]     ,[interval_in_minutes]   ,[bccrecipients] , [request] , [reportrequestid]   FROM [dbo].[svg_ta_reportdefinitions] inner join [dbo].[svg_ta_reportrequests] on [dbo].[svg_ta_reportdefinitions].[reportid] = [dbo].[svg_ta_reportrequests].[reportid] where processed is null", connection))
                        {
                            command.CommandType = CommandType.Text;
                            SqlDataReader reader = command.ExecuteReader();
                            if (reader.Read() == true)
                            {
                                do
                                {
                                    // REPORTSTRUCT is a struct declared without new, so every
                                    // field must be assigned before the value can be added. These
                                    // assignments are also the defaults for NULL columns, with
                                    // m_requestid -1 when the request id is NULL.
                                    REPORTSTRUCT rep;
                                    rep.m_reportid = 0;
                                    rep.m_name = string.Empty;
                                    rep.m_frequencytype = 0;
                                    rep.m_frequencydaysofweek = 0;
                                    rep.m_frequencyexecutiontime = DateTime.Now;
                                    rep.m_reportdatetype = 0;
                                    rep.m_torecipients = string.Empty;
                                    rep.m_ccrecipients = string.Empty;
                                    rep.m_subject = string.Empty;
                                    rep.m_body = string.Empty;
                                    rep.m_htmllayout = false;
                                    rep.m_importance = false;
                                    rep.m_readconfirmation = false;
                                    rep.m_attachments = string.Empty;
                                    rep.m_hiddenattachments = string.Empty;
                                    rep.m_smtpconfigurationid = 0;
                                    rep.m_language = 0;
                                    rep.m_starttime_officehours = DateTime.Now;
                                    rep.m_endtime_officehours = DateTime.Now;
                                    rep.m_interval_in_minutes = 0;
                                    rep.m_bccrecipients = string.Empty;
                                    rep.m_request = string.Empty;
                                    rep.m_requestid = -1;


                                    {
                                        // Each typed getter must match the column's SQL type. A
                                        // mismatch throws InvalidCastException in the part 1
                                        // handler, and no request of this call is processed.
                                        if (!reader.IsDBNull(0))
                                        {
                                            rep.m_reportid = reader.GetInt32(0);
                                        }
                                        if (!reader.IsDBNull(1))
                                        {
                                            rep.m_name = reader.GetString(1);
                                        }
                                        if (!reader.IsDBNull(2))
                                        {
                                            rep.m_frequencytype = reader.GetInt32(2);
                                        }
                                        if (!reader.IsDBNull(3))
                                        {
                                            rep.m_frequencydaysofweek = reader.GetInt32(3);
                                        }
                                        if (!reader.IsDBNull(4))
                                        {
                                            rep.m_frequencyexecutiontime = reader.GetDateTime(4);
                                        }
                                        if (!reader.IsDBNull(5))
                                        {
                                            rep.m_reportdatetype = reader.GetInt32(5);
                                        }
                                        if (!reader.IsDBNull(6))
                                        {
                                            rep.m_torecipients = reader.GetString(6);
                                        }
                                        if (!reader.IsDBNull(7))
                                        {
                                            rep.m_ccrecipients = reader.GetString(7);
                                        }
                                        if (!reader.IsDBNull(8))
                                        {
                                            rep.m_subject = reader.GetString(8);
                                        }
                                        if (!reader.IsDBNull(9))
                                        {
                                            rep.m_body = reader.GetString(9);
                                        }
                                        if (!reader.IsDBNull(10))
                                        {
                                            rep.m_htmllayout = reader.GetBoolean(10);
                                        }
                                        if (!reader.IsDBNull(11))
                                        {
                                            rep.m_importance = reader.GetBoolean(11);
                                        }
                                        if (!reader.IsDBNull(12))
                                        {
                                            rep.m_readconfirmation = reader.GetBoolean(12);
                                        }
                                        if (!reader.IsDBNull(13))
                                        {
                                            rep.m_attachments = reader.GetString(13);
                                        }
                                        if (!reader.IsDBNull(14))
                                        {
                                            rep.m_hiddenattachments = reader.GetString(14);
                                        }
                                        if (!reader.IsDBNull(15))
                                        {
                                            rep.m_smtpconfigurationid = reader.GetInt32(15);
                                        }
                                        if (!reader.IsDBNull(16))
                                        {
                                            rep.m_language = reader.GetInt32(16);
                                        }
                                        if (!reader.IsDBNull(17))
                                        {
                                            rep.m_starttime_officehours = reader.GetDateTime(17);
                                        }
                                        if (!reader.IsDBNull(18))
                                        {
                                            rep.m_endtime_officehours = reader.GetDateTime(18);
                                        }
                                        if (!reader.IsDBNull(19))
                                        {
                                            rep.m_interval_in_minutes = reader.GetInt32(19);
                                        }
                                        if (!reader.IsDBNull(20))
                                        {
                                            rep.m_bccrecipients = reader.GetString(20);
                                        }
                                        if (!reader.IsDBNull(21))
                                        {
                                            rep.m_request = reader.GetString(21);
                                        }
                                        if (!reader.IsDBNull(22))
                                        {
                                            rep.m_requestid = reader.GetInt32(22);
                                        }
                                    }

                                    reports.Add(rep);
                                }
                                while (reader.Read() == true);
                            }
                            // Closing the reader frees the connection for the update commands in
                            // the loop.
                            reader.Close();

                            if (reports.Count > 0)
                            {

                                for (j = 0; j < reports.Count; j++)
                                {
                                    // globlanguage is class-level state, set per report. Code that
                                    // reads it during this report's PDF and mail work sees this
                                    // report's language, and it keeps the last report's value
                                    // after the loop.
                                    globlanguage = reports[j].m_language;


                                    // These fixed values are the period passed on if
                                    // get_start_and_endmoment fails before it assigns the refs.
                                    start = new DateTime(2018, 10, 1, 0, 0, 0);
                                    end = new DateTime(2018, 10, 1, 0, 0, 0);
                                    get_start_and_endmoment(reports[j].m_request, ref start, ref end);
                                    // If license_enhanced is not true, the loop ends at the first
                                    // report. Nothing is built or stamped, and the requests stay
                                    // pending until a later call or until retention cleanup
                                    // deletes them.
                                    if (urgent_done == false)
                                    {
                                        if (license_enhanced != true)
                                        {
                                            break;
                                        }
                                        update_hanging_lines();
                                        urgent_done = true;
                                    }
                                    
                                    string attachments = string.Empty;
                                    // attachments starts empty for every report. create_pdfs fills
                                    // it through ref, and it is then handed to the mail call.
                                    create_pdfs(reports[j], start, end, ref attachments, database, connectionstring, false);
                                    // The mail call receives the same open connection that the
                                    // update below uses.
                                    send_email_via_w2asmtpserver_new(connection, reports[j], attachments, connectionstring, database, start, end);


                                    // The stamp is written only after the PDF and mail calls
                                    // return. An exception escaping either of them skips this
                                    // update.
                                    try
                                    {
                                        SQL = "update [svg_ta_reportrequests] set processed = getdate() where reportrequestid = @reportrequestid";
                                        global_log_to_file(SQL, 9112, 4);

                                        using (SqlCommand updatecommand = new SqlCommand(SQL, connection))
                                        {
                                            updatecommand.CommandType = CommandType.Text;
                                            // A request whose id was NULL carries -1 here.
                                            updatecommand.Parameters.AddWithValue("@reportrequestid", reports[j].m_requestid);
                                            updatecommand.ExecuteNonQuery();
                                        }


                                    }
                                    catch (Exception e)
                                    {
                                        // If stamping fails, the request stays pending and is
                                        // built and mailed again on the next call.
                                        global_log_to_file(string.Format("Execute error in inserting reportlog: {0} ", e.Message), 810, 0);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        global_log_to_file(string.Format("Exception: Problem in requests part 1: {0} ", e.Message), 820, 0);
                    }
                }
            }
            catch (Exception e)
            {
                global_log_to_file(string.Format("Exception: Problem with requests: {0} ", e.Message), 890, 0);
            }
        }

        /// <summary>
        /// Parses a period from "d-m-yyyy" or "d-m-yyyy - d-m-yyyy" and returns it as start at
        /// 00:00:00 and end at 23:59:59. Fields are split on '-' and counted by fieldindex. Any
        /// field not parsed keeps today's value, so a request with no dash at all yields today.
        /// </summary>
        void get_start_and_endmoment(string request, ref DateTime startreport, ref DateTime endreport)
        {
            int fieldindex = 0;
            int dashpos;
            int fieldstart = 0;

            int month;
            int day;
            int year;
            int endday = 0;
            int endmonth = 0;
            int endyear = 0;

            DateTime now = System.DateTime.Now;

            try
            {
                month = now.Month;
                day = now.Day;
                year = now.Year;


                endday = day;
                endmonth = month;
                endyear = year;
                while (true)
                {
                    // Each pass takes the text from fieldstart up to the next dash as field
                    // fieldindex. The loop ends when no dash is left.
                    dashpos = request.IndexOf('-', fieldstart);
                    if (dashpos < 0)
                    {
                        break;
                    }
                    if (fieldindex == 0)
                    {
                        day = Convert.ToInt32(request.Substring(fieldstart, dashpos - fieldstart));
                    }

                    if (fieldindex == 1)
                    {
                        month = Convert.ToInt32(request.Substring(fieldstart, dashpos - fieldstart));
                    }
                    if (fieldindex == 2)
                    {
                        // The year is cut one character short, and fieldstart skips one extra
                        // character after the dash. Together they drop the spaces around the range
                        // separator. For "01-10-2018 - 31-10-2018", the dashes at 2, 5, 11, 15 and
                        // 18 give day 1, month 10, year "2018", end day 31 and end month 10. The
                        // remaining "2018" becomes the end year.
                        year = Convert.ToInt32(request.Substring(fieldstart, dashpos - fieldstart - 1));
                    }
                    if (fieldindex == 3)
                    {
                        endday = Convert.ToInt32(request.Substring(fieldstart, dashpos - fieldstart));
                    }
                    if (fieldindex == 4)
                    {
                        endmonth = Convert.ToInt32(request.Substring(fieldstart, dashpos - fieldstart));
                    }
                    fieldstart = dashpos + 1;
                    if (fieldindex == 2)
                    {
                        fieldstart++;
                    }
                    fieldindex++;
                }

                // Two dashes means one date, for example "05-03-2024". The rest of the text is the
                // year, and the end equals the start date.
                if (fieldindex == 2)  //only day month year
                {
                    year = Convert.ToInt32(request.Substring(fieldstart));
                    endday = day;
                    endyear = year;
                    endmonth = month;
                }
                // Five dashes means a full range, so the rest of the text is the end year. Other
                // dash counts leave unread parts at today's values.
                if (fieldindex == 5)
                {
                    endyear = Convert.ToInt32(request.Substring(fieldstart));
                }

                // An impossible date, such as day 31 of month 2, throws
                // ArgumentOutOfRangeException here and is logged below. Only the refs assigned
                // before the throw are changed.
                startreport = new DateTime(year, month, day, 0, 0, 0);
                endreport = new DateTime(endyear, endmonth, endday, 23, 59, 59);



                global_log_to_file(string.Format("{0} -> {1}-{2}-{3} {4}-{5}-{6}", request, day, month, year, endday, endmonth, endyear), 5566, 4);

            }
            catch (Exception e)
            {
                // A parse failure before the assignments leaves the caller's start and end values
                // untouched.
                global_log_to_file(string.Format("Error in converting request {0}", e.Message), 5567, 0);
            }
        }


        /// <summary>
        /// Builds the connection string from HKLM\SOFTWARE\Velvodex\VisualGroups. It first uses a
        /// machine-scoped DPAPI-protected password with sqluser, database and datasource. If that
        /// gives nothing, it falls back to the plain queuegeneralcon value. The result is empty if
        /// both fail, and callers opening it will then throw.
        /// </summary>
        public static string get_registry_generalconnectionstring()
        {
            long pos = 0;
            string strconnectionstring;
            strconnectionstring = string.Empty;
            try
            {
                string server;
                string useradmin;
                string password;
                string database;
                pos = 1;
                Microsoft.Win32.RegistryKey hklm;
                hklm = Microsoft.Win32.Registry.LocalMachine;
                pos = 2;
                Microsoft.Win32.RegistryKey key = hklm.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                pos = 3;
                byte[] encryptedpassword;
                // A registry value of another type makes these casts throw InvalidCastException.
                // It is logged with pos 3, and the fallback below runs.
                encryptedpassword = (byte[])key.GetValue("sqlpassword");
                string sqluser = (string)key.GetValue("sqluser");
                string sqldatabase = (string)key.GetValue("database");
                string quotedpassword;
                // All three values must exist, and datasource is checked below, otherwise this
                // branch is skipped and the fallback runs. A missing subkey makes key null, and
                // the resulting exception is logged with pos 3.
                if (encryptedpassword != null && sqluser != null && sqldatabase != null)
                {
                    object datasource = key.GetValue("datasource");
                    if (datasource != null)
                    {                           
                        // Unprotect with machine scope needs the same sql_entropy bytes that were
                        // used when the value was protected. Otherwise it throws
                        // CryptographicException, logged with pos 3, and the fallback runs.
                        byte[] passwordbytes = ProtectedData.Unprotect(encryptedpassword, sql_entropy, DataProtectionScope.LocalMachine);
                        quotedpassword = System.Text.Encoding.UTF8.GetString(passwordbytes);
                        // The password is trimmed and its single quotes are doubled, because it is
                        // placed between single quotes below: it's becomes 'it''s'.
                        quotedpassword = quotedpassword.Trim().Replace("'", "''");
                        server = datasource.ToString();
                        useradmin = sqluser;
                        password = quotedpassword;
                        database = sqldatabase;
                        // Placeholder {3} is the catalog. Datasource srv, user u, database d and
                        // password x give "Data Source=srv;Initial Catalog=d;User
                        // Id=u;Password='x';".
                        strconnectionstring = string.Format("Data Source={0};Initial Catalog={3};User Id={1};Password='{2}';", server, useradmin, password, database);
                    }
                }
                pos = 4;
                pos = 5;
                // The key is closed only on this path. An earlier throw jumps straight to the
                // catch.
                key.Close();
                pos = 6;
                hklm.Close();
                pos = 7;

               
            }
            catch (Exception e)
            {
                global_log_to_file(string.Format("Error in getting registryvalue sql password pos {0} error {1}", pos, e.Message), 1039, 0);
            }
            // The fallback runs when the first attempt threw or when any of its four values was
            // missing.
            if (strconnectionstring == string.Empty)
            {
                try
                {
                    pos = 1;
                    Microsoft.Win32.RegistryKey hklm;
                    hklm = Microsoft.Win32.Registry.LocalMachine;
                    pos = 2;
                    Microsoft.Win32.RegistryKey key = hklm.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                    pos = 3;
                    // The empty-string default makes a missing value yield "". A missing subkey
                    // leaves key null, so GetValue throws and pos 3 is logged.
                    object generalcon = key.GetValue("queuegeneralcon", string.Empty);
                    pos = 4;
                    strconnectionstring = generalcon.ToString();
                    pos = 5;

                    key.Close();
                    pos = 6;
                    hklm.Close();
                    pos = 7;
                }
                catch (Exception e)
                {
                    global_log_to_file(string.Format("Error in getting registryvalue queuegeneralcon pos {0} error {1}", pos, e.Message), 1039, 0);
                }
            }
            // Masks the password before logging, case-insensitively and quoted or not:
            // "Password='a;b'" or "pwd=x" become "Password=*****" or "pwd=*****".
            global_log_to_file(Regex.Replace(strconnectionstring, @"(?i)(password|pwd)\s*=\s*('[^']*'|[^;]*)", "$1=*****"), 1369, 4);

            return strconnectionstring;
        }
        /// <summary>
        /// Decrypts cipherText with the given key and IV using the Aes defaults, CBC mode with
        /// PKCS7 padding, and returns the whole plaintext as decoded by StreamReader (UTF-8 unless
        /// a byte order mark says otherwise). Null or empty arguments throw ArgumentNullException.
        /// Assigning a Key not 16, 24 or 32 bytes long, or an IV not 16 bytes long, throws. A wrong
        /// key or IV usually surfaces as a CryptographicException when the padding is checked.
        /// </summary>
        private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);


                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    // Decryption is lazy: blocks are decrypted as StreamReader pulls them, so
                    // padding errors show up during ReadToEnd.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {

                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                    }
                }


            }

            return plaintext;

        }


    }


}
