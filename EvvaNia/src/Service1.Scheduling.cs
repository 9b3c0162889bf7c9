/*
 * Runs the service's periodic report pass and the helpers it relies on. init_task takes the
 * general connection string from the registry and calls scheduling, requests and actual_send_email
 * in that order, each guarded on its own. scheduling loads every report definition, reads each
 * one's newest log row and asks get_last_schedule whether a new report moment has passed. For a
 * due report it derives the reporting window, builds the PDFs, mails them and logs the moment so a
 * later pass does not repeat it. create_data and create_pagenumbering serve the PDF step, and
 * failures go to global_log_to_file with passwords masked by hide_password.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using System.IO;
using System.Net.NetworkInformation;
using System.Drawing;
using Microsoft.Win32;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using System.Security.Principal;
using VG_REPORTING;


namespace EvvaNia
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Fills rows with one STATQUEUE per row of the stored procedure and sets repcolumns from
        /// the first row. NULL text columns become empty strings, and the others pass through
        /// replace_svgtag.
        /// </summary>
        void create_data(REPORTSTRUCT schedstr, ref List<STATQUEUE> rows, int reporttype, DateTime startdatetime_report, DateTime enddatetime_report, int queuenameid, ref int repcolumns, string connectionstring)
        {
            DateTime current_activity;
            DateTime current_stime;
            SqlDataReader myReader;
            int nrofrecords;
            int position;
            // position records the last step begun, and the catch at the end writes it into the
            // log line. A failure while opening the connection leaves 3, one in ExecuteReader
            // leaves 6 and one while reading rows leaves 8.
            position = 0;
            nrofrecords = 0;
            current_activity = DateTime.Now;
            current_stime = DateTime.Now;
            try
            {
                position = 2;
                using (SqlConnection cnn = new SqlConnection(connectionstring))
                {
                    position = 3;
                    cnn.Open();
                    position = 4;
                    // The procedure gets ten typed inputs. Frequency type, interval, office hours,
                    // report id and language come from the report definition; report type, the two
                    // report datetimes and the queue name id come from the caller.
                    using (SqlCommand cmd = new SqlCommand("svg_sp_queuepdfreport", cnn))
                    {
                        position = 5;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Each parameter's type and direction are set by index right after it is
                        // added, so the indexes 0 to 9 must follow the order of the AddWithValue
                        // calls. Inserting a parameter in between would retype the wrong one.
                        cmd.Parameters.AddWithValue("@reporttype", reporttype);
                        cmd.Parameters[0].SqlDbType = SqlDbType.Int;
                        cmd.Parameters[0].Direction = ParameterDirection.Input;
                        cmd.Parameters.AddWithValue("@frequencytype", schedstr.m_frequencytype);
                        cmd.Parameters[1].SqlDbType = SqlDbType.Int;
                        cmd.Parameters[1].Direction = ParameterDirection.Input;
                        cmd.Parameters.AddWithValue("@interval", schedstr.m_interval_in_minutes);
                        cmd.Parameters[2].SqlDbType = SqlDbType.Int;
                        cmd.Parameters[2].Direction = ParameterDirection.Input;
                        cmd.Parameters.AddWithValue("@startdatetime_report ", startdatetime_report);
                        cmd.Parameters[3].SqlDbType = SqlDbType.DateTime;
                        cmd.Parameters[3].Direction = ParameterDirection.Input;
                        cmd.Parameters.AddWithValue("@enddatetime_report", enddatetime_report);
                        cmd.Parameters[4].SqlDbType = SqlDbType.DateTime;
                        cmd.Parameters[4].Direction = ParameterDirection.Input;
                        cmd.Parameters.AddWithValue("@starttime_officehours ", schedstr.m_starttime_officehours);
                        cmd.Parameters[5].SqlDbType = SqlDbType.DateTime;
                        cmd.Parameters[5].Direction = ParameterDirection.Input;
                        cmd.Parameters.AddWithValue("@endtime_officehours", schedstr.m_endtime_officehours);
                        cmd.Parameters[6].SqlDbType = SqlDbType.DateTime;
                        cmd.Parameters[6].Direction = ParameterDirection.Input;
                        cmd.Parameters.AddWithValue("@queuenameid", queuenameid);
                        cmd.Parameters[7].SqlDbType = SqlDbType.Int;
                        cmd.Parameters[7].Direction = ParameterDirection.Input;
                        cmd.Parameters.AddWithValue("@reportid", schedstr.m_reportid);
                        cmd.Parameters[8].SqlDbType = SqlDbType.Int;
                        cmd.Parameters[8].Direction = ParameterDirection.Input;
                        cmd.Parameters.AddWithValue("@language", schedstr.m_language);
                        cmd.Parameters[9].SqlDbType = SqlDbType.Int;
                        cmd.Parameters[9].Direction = ParameterDirection.Input;
                        position = 6;
                        myReader = cmd.ExecuteReader();
                        position = 7;
                        // The list is cleared only when at least one row comes back. An empty
                        // result leaves rows and repcolumns as the caller passed them.
                        if (myReader.Read())
                        {
                            position = 8;
                            rows.Clear();
                            do
                            {
                                // Report type 1 returns the queue name id in column 0, so its text
                                // columns start one ordinal later. Every other type has text from
                                // column 0 on, and queuenameid stays 0.
                                if (reporttype != 1)
                                {
                                    STATQUEUE statq;
                                    statq = new STATQUEUE();
                                    statq.queuenameid = 0;

                                    // Columns 0 to 6 map one to one onto statqueuestring0 to
                                    // statqueuestring6. NULL becomes an empty string, and any
                                    // other value must be a string, because GetString throws on
                                    // other types. That exception reaches the outer catch and ends
                                    // the read.
                                    if (myReader.IsDBNull(0))
                                    {
                                        statq.statqueuestring0 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring0 = replace_svgtag(myReader.GetString(0));
                                    }
                                    if (myReader.IsDBNull(1))
                                    {
                                        statq.statqueuestring1 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring1 = replace_svgtag(myReader.GetString(1));
                                    }
                                    if (myReader.IsDBNull(2))
                                    {
                                        statq.statqueuestring2 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring2 = replace_svgtag(myReader.GetString(2));
                                    }
                                    if (myReader.IsDBNull(3))
                                    {
                                        statq.statqueuestring3 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring3 = replace_svgtag(myReader.GetString(3));
                                    }
                                    if (myReader.IsDBNull(4))
                                    {
                                        statq.statqueuestring4 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring4 = replace_svgtag(myReader.GetString(4));
                                    }
                                    if (myReader.IsDBNull(5))
                                    {
                                        statq.statqueuestring5 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring5 = replace_svgtag(myReader.GetString(5));
                                    }
                                    if (myReader.IsDBNull(6))
                                    {
                                        statq.statqueuestring6 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring6 = replace_svgtag(myReader.GetString(6));
                                    }
                                    // there is a problem with String.Empty. uppercase on it fails. create risk for an six column report.
                                    try
                                    {
                                        // The eighth text column sits in its own try so a result
                                        // with only seven columns still yields rows. Reading
                                        // ordinal 7 past the last column throws, and the catch
                                        // stores an empty string instead.
                                        if (myReader.IsDBNull(7))
                                        {
                                            statq.statqueuestring7 = string.Empty;
                                        }
                                        else
                                        {
                                            statq.statqueuestring7 = replace_svgtag(myReader.GetString(7));
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        statq.statqueuestring7 = String.Empty;
                                    }
                                    // The column count is fixed from the first row only; later
                                    // rows never change repcolumns.
                                    if (nrofrecords == 0)
                                    {
                                        if (reporttype != 6)
                                        {
                                            // ToUpper makes the check case-insensitive. A first
                                            // row whose eighth text is NULL, absent, "empty" or
                                            // "Empty" gives a 7-column report, and any other text
                                            // gives 8.
                                            if ((statq.statqueuestring7.ToUpper() == "EMPTY") || (statq.statqueuestring7 == String.Empty))
                                            {
                                                repcolumns = 7;
                                            }
                                            else
                                            {
                                                repcolumns = 8;
                                            }
                                        }
                                        else
                                        {
                                            // for export of cust queues
                                            if (string .Compare(statq.statqueuestring4, "noncat", true) == 0)
                                            {
                                                // In report type 6 the fifth text column of the
                                                // first row decides. "noncat" in any letter case
                                                // gives 4 columns; anything else, including an empty
                                                // string, gives 3.
                                                repcolumns = 4;
                                            }
                                            else
                                            {
                                                repcolumns = 3;
                                            }
                                        }
                                    }
                                    // nrofrecords only serves to recognise the first row for the
                                    // column rule above.
                                    nrofrecords++;
                                    rows.Add(statq);
                                }
                                else
                                {
                                    // Same per-row mapping as the branch above, shifted by one
                                    // ordinal. Column 0 is read with GetInt32 as the queue name
                                    // id, with NULL giving 0. Columns 1 to 7 fill statqueuestring0
                                    // to statqueuestring6, and column 8 fills statqueuestring7.
                                    STATQUEUE statq;
                                    statq = new STATQUEUE();
                                    if (myReader.IsDBNull(0))
                                    {
                                        statq.queuenameid = 0;
                                    }
                                    else
                                    {
                                        statq.queuenameid = myReader.GetInt32(0);
                                    }
                                    if (myReader.IsDBNull(1))
                                    {
                                        statq.statqueuestring0 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring0 = replace_svgtag(myReader.GetString(1));
                                    }
                                    if (myReader.IsDBNull(2))
                                    {
                                        statq.statqueuestring1 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring1 = replace_svgtag(myReader.GetString(2));
                                    }
                                    if (myReader.IsDBNull(3))
                                    {
                                        statq.statqueuestring2 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring2 = replace_svgtag(myReader.GetString(3));
                                    }
                                    if (myReader.IsDBNull(4))
                                    {
                                        statq.statqueuestring3 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring3 = replace_svgtag(myReader.GetString(4));
                                    }
                                    if (myReader.IsDBNull(5))
                                    {
                                        statq.statqueuestring4 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring4 = replace_svgtag(myReader.GetString(5));
                                    }
                                    if (myReader.IsDBNull(6))
                                    {
                                        statq.statqueuestring5 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring5 = replace_svgtag(myReader.GetString(6));
                                    }
                                    if (myReader.IsDBNull(7))
                                    {
                                        statq.statqueuestring6 = string.Empty;
                                    }
                                    else
                                    {
                                        statq.statqueuestring6 = replace_svgtag(myReader.GetString(7));
                                    }
                                    // there is a problem with String.Empty. uppercase on it fails. create risk for an six column report.
                                    try
                                    {
                                        // Ordinal 8 is guarded the way ordinal 7 is in the other
                                        // branch. A type-1 result with eight columns in total, the
                                        // id plus seven texts, still produces rows, with an empty
                                        // eighth text.
                                        if (myReader.IsDBNull(8))
                                        {
                                            statq.statqueuestring7 = string.Empty;
                                        }
                                        else
                                        {
                                            statq.statqueuestring7 = replace_svgtag(myReader.GetString(8));
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        statq.statqueuestring7 = string.Empty;
                                    }
                                    // als eerste nog bepalen hoeveel kolommen er nodig is

                                    if (nrofrecords == 0)
                                    {
                                        // The first-row column rule is the same as in the other
                                        // branch. Here the eighth text column is result ordinal 8,
                                        // because column 0 holds the id.
                                        if (reporttype != 6)
                                        {
                                            if ((statq.statqueuestring7.ToUpper() == "EMPTY") || (statq.statqueuestring7 == String.Empty))
                                            {
                                                repcolumns = 7;
                                            }
                                            else
                                            {
                                                repcolumns = 8;
                                            }
                                        }
                                        else
                                        {
                                            // for export of cust queues
                                            if (String.Compare(statq.statqueuestring4, "noncat", true) == 0)
                                            {
                                                repcolumns = 4;
                                            }
                                            else
                                            {
                                                repcolumns = 3;
                                            }
                                        }
                                    }
                                    nrofrecords++;
                                    rows.Add(statq);
                                }
                            } while (myReader.Read());
                            myReader.Close();
                        }
                    }
                }
            }
            catch (Exception r)
            {
                // position tells which step failed. On a failure while reading, rows keeps
                // the rows added so far. The connection string is logged with its password masked.
                global_log_to_file(string.Format("Error in create_data pos {1} ({2}) : {0}", r.Message, position, hide_password(connectionstring)), 202, 0);
            }
        }
        /// <summary>
        /// Stamps every page of doc with a left-aligned page indicator and a centred footer. The
        /// indicator goes to (pageindwidth + margin.Left, pageindheight + margin.Top), and the
        /// footer sits 30 units above the bottom of each page's client area. frequency picks the
        /// report-type word: monthly gives text 3, weekly text 2 and any other value text 1. The
        /// page count is read once at the start, so the method must run after all pages have been
        /// added. For a three-page document, page 2 gets the indicator " 2/3".
        /// </summary>
        void create_pagenumbering(PdfDocument doc, PdfMargins margin, float pageindwidth, float pageindheight, int frequency)
        {
            long pagenumber = 1, nrofpages = doc.Pages.Count;
            DateTime now = DateTime.Now;
            string reporttypetekst;

            if (frequency == (int)reportfrequency.monthly)
            {
                reporttypetekst = get_tekst(3);
            }
            else if (frequency == (int)reportfrequency.weekly)
            {
                reporttypetekst = get_tekst(2);
            }
            else
            {
                reporttypetekst = get_tekst(1);
            }

            // The font, brush and both formats are created once per call and shared by every page
            // in the loop.
            PdfTrueTypeFont font = new PdfTrueTypeFont(new System.Drawing.Font("Calibri Light", 11, System.Drawing.FontStyle.Regular));
            PdfBrush brush = PdfBrushes.Black;
            PdfStringFormat sformatpagina = new PdfStringFormat(PdfTextAlignment.Left);
            PdfStringFormat sformatfooter = new PdfStringFormat(PdfTextAlignment.Center);

            foreach (PdfPageBase page in doc.Pages)
            {
                string pageindicator = string.Format(" {0}/{1}", pagenumber, nrofpages);
                // The footer reads: a fixed product name, the report-type word, a separator bar,
                // text 19, the page number, text 20, then the total. For example, page 2 of 3 puts
                // 2 after text 19 and 3 after text 20.
                string footertext = string.Format("Velvodex VisualGroups {2} | {3} {0} {4} {1}", pagenumber, nrofpages, reporttypetekst, get_tekst(19), get_tekst(20));
                // pagenumber is raised after both strings are built, so the first page enumerated
                // shows 1 and each following page one more.
                pagenumber++;
                page.Canvas.DrawString(pageindicator, font, brush, pageindwidth + margin.Left, pageindheight + margin.Top, sformatpagina);
                // Width / 2f combined with the centred format puts the footer's midpoint at the
                // horizontal centre of the page.
                page.Canvas.DrawString(footertext, font, brush, page.Canvas.ClientSize.Width / 2f, page.Canvas.ClientSize.Height - 30, sformatfooter);
            }
        }

        /// <summary>
        /// Appends one line to the log file named by get_log_environment, only when messageloglevel
        /// does not exceed the level it reports. The line holds a time stamp, the position code and
        /// the message. Every error in these methods is logged at level 0, while the trace lines
        /// use level 4 and appear only when the program level is 4 or more. Being static, it needs
        /// no service instance. Any failure opening or writing the file is swallowed, so a logging
        /// problem does not throw into the caller.
        /// </summary>
        static void global_log_to_file(string message, long pos, long messageloglevel)
        {
            long proglevel;
            string logfilename;
            proglevel = 0;
            logfilename = string.Empty;

            // proglevel stays 0 and the file name stays empty unless get_log_environment sets
            // them; it is consulted on every call, before the level check.
            get_log_environment(ref logfilename, ref proglevel, messageloglevel);

            // Lower numbers mean more important. A message at level 0 passes whenever proglevel is
            // 0 or more, and one at level 4 needs proglevel of at least 4.
            if (messageloglevel <= proglevel)
            {
                try
                {
                    StreamWriter log;
                    // File.AppendText creates the file if it is absent and otherwise appends. The
                    // writer is closed after each line, so the file is not held open between
                    // messages.
                    log = File.AppendText(logfilename);
                    // The time stamp is DateTime.Now in the current culture's default date and
                    // time format, followed by the position code and the message.
                    log.WriteLine("{0} {1} {2}", DateTime.Now, pos, message);
                    log.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns the connection string rebuilt by SqlConnectionStringBuilder, with any non-empty
        /// password replaced by five asterisks, for use in log lines. A string the builder cannot
        /// parse gives an empty string rather than the original text. Example: "Data
        /// Source=srv;User ID=u;Password=abc" comes back with Password=*****. A string without a
        /// password, such as one using integrated security, comes back rebuilt with the same
        /// content.
        /// </summary>
        static string hide_password(string connectionstring)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionstring);
                if (!string.IsNullOrEmpty(builder.Password))
                {
                    builder.Password = "*****";
                }
                // The builder's ConnectionString is the rebuilt text, including the replaced
                // password, so only the masked form leaves this method.
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                // Returning empty instead of the input keeps an unparsable string, which could
                // still hold a password, out of the log.
                return string.Empty;
            }
        }

        // dit is de routine die kijkt of het tijd is om een periodieke taak te doen.

        bool get_last_schedule(ref DateTime repmoment, ref DateTime lastexecutiondate, ref DateTime lastrepmoment, int freqtype, int freqdef, DateTime freqtime)
        {
            // Returns true when a report moment has passed that lastrepmoment does not yet cover,
            // with that moment in repmoment. In the weekday path repmoment is written as soon as a
            // candidate day is found, even if the result then turns out false. Callers should use
            // it only after a true result.
            bool result;
            result = false;
            int dag, start, ix, w;
            DateTime nu;
            // now is read once, so every check in one call compares against the same instant.
            nu = DateTime.Now;
            TimeSpan ts;

            // Monthly reports use a month count instead of the weekday mask. With the last report
            // moment at the end of January, a run in February gives 1 and waits; a run in March
            // gives 2 and is due.
            if (freqtype == (int)reportfrequency.monthly)
            {
                // if current month is between last executiontime
                if (((nu.Year - lastrepmoment.Year) * 12 + nu.Month - lastrepmoment.Month) > 1)
                {
                    // now calculate the reporting moment
                    // first set to first of this month
                    repmoment = new DateTime(nu.Year, nu.Month, 1, 0, 0, 0);
                    // we need 23:59:59 of the last day of the reportperiod.
                    repmoment = repmoment.AddSeconds(-1);
                    // Example: a run on the 5th of a month sets repmoment to 23:59:59 on the last
                    // day of the month before. That is the end of the last full month, and once
                    // logged it becomes the lastrepmoment for the next month count.
                    result = true;
                }
            }
            else
            {
                // DayOfWeek numbers Sunday as 0 through Saturday as 6. Bit 0 of freqdef stands for
                // Sunday and bit 6 for Saturday.
                dag = (int)nu.DayOfWeek; // dag van vandaag   

                // A mask of zero or less selects no day, and the method returns false without
                // touching repmoment.
                if (freqdef > 0)
                {
                    // loop eentje achterwaarts
                    // we beginnen altijd op nu , en met vandaag gaan we kijken of  er vanavond een rapport komt.
                    start = freqdef;
                    // The loop walks back from today over at most seven days, with ix 0 being
                    // today and ix 6 six days ago. The first day whose bit is set and whose moment
                    // has passed decides the result, so only the most recent scheduled moment is
                    // checked.
                    for (ix = 0; ix <= 6; ix++)
                    {
                        // Wrapping by 7 maps, for example, today Tuesday (2) with ix 4 to w = -2 +
                        // 7 = 5, which is Friday.
                        w = dag - ix;
                        if (w < 0)
                        {
                            w = w + 7;
                        }

                        // Tests weekday bit w. A mask of 2 selects Monday only, and 65 selects
                        // Sunday and Saturday (1 + 64).
                        if ((start & (1 << w)) > 0)
                        {
                            // this is the first candidate
                            // extra controle : je zou kunnen beginnen op een dag en de exacte tijd nog niet hebben gehad
                            if ((ix > 0) || (nu.Hour > freqtime.Hour) || ((nu.Hour == freqtime.Hour) && (nu.Minute >= freqtime.Minute)))
                            {
                                // These four steps move now back ix days and then set its hour,
                                // minute and second to freqtime's by adding the differences. The
                                // date part of freqtime is ignored, and now's fraction of a second
                                // is kept. Example: now Wednesday 10:15:30, Monday bit set,
                                // freqtime 08:00:00 gives ix 2 and repmoment Monday 08:00:00.
                                repmoment = nu.AddDays(ix * -1); // haal nu ix dagen af.
                                repmoment = repmoment.AddHours(freqtime.Hour - nu.Hour); // dan set ie de uren hetzelfde.
                                repmoment = repmoment.AddMinutes(freqtime.Minute - nu.Minute); // dan set ie de minuten hetzelfde
                                repmoment = repmoment.AddSeconds(freqtime.Second - nu.Second); // dan set ie de seconden hetzelfde.

                                // 2 we hebben de reportmomentdatetime.
                                // Als laatste is er een controle of er sinds deze reportmoment niet al een rapport met deze reportmoment gedraaid heeft.
                                if ((lastrepmoment.Year < repmoment.Year) ||
                                    ((lastrepmoment.Year == repmoment.Year) && (lastrepmoment.Month < repmoment.Month)) ||
                                    ((lastrepmoment.Year == repmoment.Year) && (lastrepmoment.Month == repmoment.Month) && (lastrepmoment.Day < repmoment.Day)) ||
                                    ((lastrepmoment.Year == repmoment.Year) && (lastrepmoment.Month == repmoment.Month) && (lastrepmoment.Day == repmoment.Day) && (lastrepmoment.Hour < repmoment.Hour)) ||
                                    ((lastrepmoment.Year == repmoment.Year) && (lastrepmoment.Month == repmoment.Month) && (lastrepmoment.Day == repmoment.Day) && (lastrepmoment.Hour == repmoment.Hour) && (lastrepmoment.Minute < repmoment.Minute)))
                                {
                                    // The comparison above asks whether lastrepmoment is earlier
                                    // than repmoment to the minute. Seconds are ignored, so a log
                                    // entry in the same minute counts as already done.
                                    if (freqtype == 2)
                                    {
                                        // neem 1 week
                                        ts = repmoment - lastrepmoment;
                                        // TimeSpan.Days truncates, so type 2 needs at least 8
                                        // whole days since the last moment. A gap of 7 days and 23
                                        // hours gives 7 and is not due.
                                        if (ts.Days > 7)
                                        {
                                            result = true;
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                    }
                                    else if (freqtype == 3)
                                    {
                                        // neem 3 weken
                                        ts = repmoment - lastrepmoment;
                                        // Type 3 needs at least 22 whole days, by the same
                                        // truncation; any other frequency type is due as soon as
                                        // the moment is newer than the log.
                                        if (ts.Days > 21)
                                        {
                                            result = true;
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                    }
                                    else
                                    {
                                        result = true;
                                    }
                                    break;
                                }
                                else
                                {
                                    // A log entry at or after the candidate also ends the search,
                                    // so earlier scheduled days are never considered once the
                                    // latest one is found.
                                    result = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs one service pass against the general connection string from the registry: first the
        /// scheduled reports, then the requests, then the deferred mails. Each call has its own
        /// try, so an exception in one step is logged with code 202 and the later steps still run.
        /// All three receive the same fixed database name.
        /// </summary>
        void init_task()
        {
            string connectionstring;

            connectionstring = get_registry_generalconnectionstring();

            try
            {
                scheduling(connectionstring, "VisualGroups");
            }
            catch (Exception r)
            {
                // Placeholder 2 is filled with the constant 1, so the three failure lines read
                // alike and only the exception text shows which step failed.
                global_log_to_file(string.Format("Error in schedule in subscriptiontype {2} for database {0}: {1}", "VisualGroups", r.Message, 1), 202, 0);
            }

            // en dan de requests
            try
            {
                requests(connectionstring, "VisualGroups");
            }
            catch (Exception r)
            {
                global_log_to_file(string.Format("Error in schedule in subscriptiontype {2} for database {0}: {1}", "VisualGroups", r.Message, 1), 202, 0);
            }

            // en dan de deferred rapporten
            try
            {
                actual_send_email(connectionstring, "VisualGroups");
            }
            catch (Exception r)
            {
                global_log_to_file(string.Format("Error in schedule in subscriptiontype {2} for database {0}: {1}", "VisualGroups", r.Message, 1), 202, 0);
            }
        }

        /// <summary>
        /// Fills databases with the distinct database names from the queue owners table. NULL names are
        /// skipped. On an error the list keeps whatever was read before the failure.
        /// </summary>
        void get_all_clients(ref List<string> databases)
        {
            string connectionstring;
            string s;
            connectionstring = get_registry_generalconnectionstring();

            // The masked connection string is traced at level 4 before any query, so it appears
            // only when logging is set to at least 4.
            global_log_to_file(hide_password(connectionstring), 300, 4);
            // The list is emptied before connecting. When the connection fails, the caller gets an
            // empty list rather than old contents.
            databases.Clear();

            try
            {
                using (SqlConnection cnn = new SqlConnection(connectionstring))
                {
                    cnn.Open();
                    // DISTINCT returns each database name once. There is no ORDER BY, so the order
                    // is whatever the server returns.
                    using (SqlCommand cmd = new SqlCommand("select distinct [database] from svg_ta_queueowners", cnn))
                    {
                        cmd.CommandType = CommandType.Text;
                        using (SqlDataReader myReader = cmd.ExecuteReader())
                        {
                            while (myReader.Read()) // er zijn clienten
                            {
                                if (myReader.IsDBNull(0))
                                {
                                    s = string.Empty;
                                }
                                else
                                {
                                    s = myReader.GetString(0);
                                    databases.Add(s);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception r)
            {
                // The failure is logged as two level-0 lines: the masked connection string under
                // code 400, then the message under code 401.
                global_log_to_file(hide_password(connectionstring), 400, 0);
                global_log_to_file(string.Format("Error in get_all_clients (svg_ta_queueowners) : {0}", r.Message), 401, 0);
            }
        }

        /// <summary>
        /// Reads the datasource value from the product's key under HKEY_LOCAL_MACHINE and returns
        /// it as text, or an empty string when the value is absent. If the key is missing,
        /// OpenSubKey returns null and the GetValue call throws. The error is then logged with
        /// position 3, and an empty string is returned. position marks the last step begun, for the
        /// log line.
        /// </summary>
        string get_registry_datasource()
        {
            long position;
            string datasource;
            position = 0;

            datasource = string.Empty;
            try
            {
                position = 1;
                RegistryKey hklm = Registry.LocalMachine;
                position = 2;
                RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\Velvodex\VisualGroups", RegistryKeyPermissionCheck.ReadSubTree);
                position = 3;
                // The string.Empty default turns a missing value into an empty string instead of
                // null, so ToString always has an object to convert.
                Object o = key.GetValue("datasource", string.Empty);
                position = 4;
                datasource = o.ToString();
                position = 5;
                key.Close();
                position = 6;
                hklm.Close();
                position = 7;
            }
            catch (Exception r)
            {
                global_log_to_file(string.Format("Error in getting registryvalue datasource pos {0} error {1}", position, r.Message), 500, 0);
            }

            return datasource;
        }


         /// <summary>
         /// Same lookup as get_registry_datasource for the installationpath value, logging failures
         /// with code 600. An empty string comes back when the key or the value is missing.
         /// </summary>
         string get_registry_installationpath()
        {
            long position;
            string installationpath;
            position = 0;
            installationpath = string.Empty;
            try
            {
                position = 1;
                RegistryKey hklm = Registry.LocalMachine;
                position = 2;
                RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\Velvodex\VisualGroups", RegistryKeyPermissionCheck.ReadSubTree);
                position = 3;
                Object o = key.GetValue("installationpath", string.Empty);
                position = 4;
                installationpath = o.ToString();
                position = 5;
                key.Close();
                position = 6;
                hklm.Close();
                position = 7;
            }
            catch (Exception r)
            {
                global_log_to_file(string.Format("Error in getting registryvalue installationpath pos {0} error {1}", position, r.Message), 600, 0);
            }

            return installationpath;
        }

            /// <summary>
            /// Same lookup for the queuespecialcon value, logging failures with code 601; the
            /// caller gets an empty string when the key or the value is missing.
            /// </summary>
            string get_registry_specialconnectionstring()
        {
            long position;
            string specialconnectionstring;
            position = 0;
            specialconnectionstring = string.Empty;
            try
            {
                position = 1;
                RegistryKey hklm = Registry.LocalMachine;
                position = 2;
                RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\Velvodex\VisualGroups", RegistryKeyPermissionCheck.ReadSubTree);
                position = 3;
                Object o = key.GetValue("queuespecialcon", string.Empty);
                position = 4;
                specialconnectionstring = o.ToString();
                position = 5;
                key.Close();
                position = 6;
                hklm.Close();
                position = 7;
            }
            catch (Exception r)
            {
                global_log_to_file(string.Format("Error in getting registryvalue queuespecialcon pos {0} error {1}", position, r.Message), 601, 0);
            }

            return specialconnectionstring;
        }

        /// <summary>
        /// Produces and sends every scheduled report that is due on the given connection. All
        /// definitions are read into memory first and the reader is closed, because the same
        /// connection then runs the per-report log query, the mail step and the log insert. For
        /// each report it sets the shared language, reads the newest log row and lets
        /// get_last_schedule decide. A due report gets its window computed, then create_pdfs and
        /// send_email_via_w2asmtpserver_new run, and a log row records the moment. An exception
        /// reaching here during one report ends the pass for the remaining ones.
        /// </summary>
        void scheduling(string connectionstring, string database)
        {
            int teller;
            bool mustdo;
            bool hanginglinesdone;
            DateTime repmoment;
            DateTime lastexecutiondate;
            DateTime lastrepmoment;
            DateTime startreporttime;
            DateTime endreporttime;

            // hanginglinesdone makes update_hanging_lines run at most once per pass, and only when
            // some report is due.
            hanginglinesdone = false;

            try
            {
                List<REPORTSTRUCT> reports = new List<REPORTSTRUCT>();
                SqlDataReader myReader;

                using (SqlConnection cnn = new SqlConnection(connectionstring))
                {
                    cnn.Open();
                    try
                    {
                        // The order of the selected columns fixes the ordinals read below. Adding
                        // or moving a column in this list means shifting every reader index after
                        // it.
                        using (SqlCommand cmd = new SqlCommand("SELECT [reportid],[name],[frequencytype],[frequencydaysofweek],[frequencyexecutiontime],[reportdatetype], "
                        + "[torecipients]  ,[ccrecipients] ,[subject] ,[body]    ,[htmllayout] ,[importance]   ,[readconfirmation] ,[attachments]    ,[hiddenattachments]  ,[smtpconfigurationid]  ,[language]    ,[starttime_officehours]  ,[endtime_officehours]     ,[interval_in_minutes]   ,[bccrecipients]     FROM [dbo].[svg_ta_reportdefinitions]", cnn))
                        {
                            cmd.CommandType = CommandType.Text;

                            myReader = cmd.ExecuteReader();
                            if (myReader.Read())
                            {
                                do
                                {
                                    REPORTSTRUCT rep;
                                    rep = new REPORTSTRUCT();
                                    // Every column is checked for NULL first. Numbers default to
                                    // 0, texts to empty strings, flags to false and the three time
                                    // columns to the current time.
                                    if (myReader.IsDBNull(0))
                                    {
                                        rep.m_reportid = 0;
                                    }
                                    else
                                    {
                                        rep.m_reportid = myReader.GetInt32(0);
                                    }
                                    if (myReader.IsDBNull(1))
                                    {
                                        rep.m_name = string.Empty;
                                    }
                                    else
                                    {
                                        rep.m_name = myReader.GetString(1);
                                    }
                                    if (myReader.IsDBNull(2))
                                    {
                                        rep.m_frequencytype = 0;
                                    }
                                    else
                                    {
                                        rep.m_frequencytype = myReader.GetInt32(2);
                                    }
                                    if (myReader.IsDBNull(3))
                                    {
                                        rep.m_frequencydaysofweek = 0;
                                    }
                                    else
                                    {
                                        rep.m_frequencydaysofweek = myReader.GetInt32(3);
                                    }
                                    if (myReader.IsDBNull(4))
                                    {
                                        // A NULL execution time becomes now, and get_last_schedule
                                        // uses only its hour, minute and second. The moment then
                                        // falls at the time of this pass, so the report is due on
                                        // the spot if its weekday bit is set.
                                        rep.m_frequencyexecutiontime = DateTime.Now;
                                    }
                                    else
                                    {
                                        rep.m_frequencyexecutiontime = myReader.GetDateTime(4);
                                    }
                                    if (myReader.IsDBNull(5))
                                    {
                                        rep.m_reportdatetype = 0;
                                    }
                                    else
                                    {
                                        rep.m_reportdatetype = myReader.GetInt32(5);
                                    }
                                    if (myReader.IsDBNull(6))
                                    {
                                        rep.m_torecipients = string.Empty;
                                    }
                                    else
                                    {
                                        rep.m_torecipients = myReader.GetString(6);
                                    }
                                    if (myReader.IsDBNull(7))
                                    {
                                        rep.m_ccrecipients = string.Empty;
                                    }
                                    else
                                    {
                                        rep.m_ccrecipients = myReader.GetString(7);
                                    }
                                    if (myReader.IsDBNull(8))
                                    {
                                        rep.m_subject = string.Empty;
                                    }
                                    else
                                    {
                                        rep.m_subject = myReader.GetString(8);
                                    }
                                    if (myReader.IsDBNull(9))
                                    {
                                        rep.m_body = string.Empty;
                                    }
                                    else
                                    {
                                        rep.m_body = myReader.GetString(9);
                                    }
                                    if (myReader.IsDBNull(10))
                                    {
                                        rep.m_htmllayout = false;
                                    }
                                    else
                                    {
                                        rep.m_htmllayout = myReader.GetBoolean(10);
                                    }
                                    if (myReader.IsDBNull(11))
                                    {
                                        rep.m_importance = false;
                                    }
                                    else
                                    {
                                        rep.m_importance = myReader.GetBoolean(11);
                                    }
                                    if (myReader.IsDBNull(12))
                                    {
                                        rep.m_readconfirmation = false;
                                    }
                                    else
                                    {
                                        rep.m_readconfirmation = myReader.GetBoolean(12);
                                    }
                                    if (myReader.IsDBNull(13))
                                    {
                                        rep.m_attachments = string.Empty;
                                    }
                                    else
                                    {
                                        rep.m_attachments = myReader.GetString(13);
                                    }
                                    if (myReader.IsDBNull(14))
                                    {
                                        rep.m_hiddenattachments = string.Empty;
                                    }
                                    else
                                    {
                                        rep.m_hiddenattachments = myReader.GetString(14);
                                    }
                                    if (myReader.IsDBNull(15))
                                    {
                                        rep.m_smtpconfigurationid = 0;
                                    }
                                    else
                                    {
                                        rep.m_smtpconfigurationid = myReader.GetInt32(15);
                                    }
                                    if (myReader.IsDBNull(16))
                                    {
                                        rep.m_language = 0;
                                    }
                                    else
                                    {
                                        rep.m_language = myReader.GetInt32(16);
                                    }
                                    if (myReader.IsDBNull(17))
                                    {
                                        rep.m_starttime_officehours = DateTime.Now;
                                    }
                                    else
                                    {
                                        rep.m_starttime_officehours = myReader.GetDateTime(17);
                                    }
                                    if (myReader.IsDBNull(18))
                                    {
                                        rep.m_endtime_officehours = DateTime.Now;
                                    }
                                    else
                                    {
                                        rep.m_endtime_officehours = myReader.GetDateTime(18);
                                    }
                                    if (myReader.IsDBNull(19))
                                    {
                                        rep.m_interval_in_minutes = 0;
                                    }
                                    else
                                    {
                                        rep.m_interval_in_minutes = myReader.GetInt32(19);
                                    }
                                    if (myReader.IsDBNull(20))
                                    {
                                        rep.m_bccrecipients = string.Empty;
                                    }
                                    else
                                    {
                                        rep.m_bccrecipients = myReader.GetString(20);
                                    }

                                    // These two fields are not in the table. Every definition read
                                    // here gets an empty request and request id -1.
                                    rep.m_request = string.Empty;
                                    rep.m_requestid = -1;
                                    reports.Add(rep);
                                } while (myReader.Read());
                            }
                            // The reader must be closed before the next command on cnn, since a
                            // SqlConnection without multiple active result sets allows only one
                            // open reader.
                            myReader.Close();

                            if (reports.Count > 0)
                            {
                                for (teller = 0; teller < reports.Count; teller++)
                                {
                                    // globlanguage is shared state. It is set per report before
                                    // anything for that report is produced, and it keeps the last
                                    // report's value after the pass.
                                    globlanguage = reports[teller].m_language;
                                    global_log_to_file(string.Format("Language = {0}", globlanguage), 2712, 4);

                                    // even een aanname. first time via deze report
                                    lastexecutiondate = new DateTime(2000, 1, 1, 1, 1, 1);
                                    // These early values stand for a report that never ran. A
                                    // definition without log rows is due at once: any current
                                    // moment is later, and the month and day gaps are large.
                                    repmoment = new DateTime(2000, 1, 1, 1, 1, 1);
                                    lastrepmoment = new DateTime(2000, 1, 1, 1, 1, 1);

                                    // Only the newest log row by execution time is read, and its
                                    // report date becomes lastrepmoment. A NULL in either column
                                    // leaves the early default for that field.
                                    using (SqlCommand cmd1 = new SqlCommand(String.Format("select top 1 [executiondatetime] , [reportdate] from dbo.svg_ta_reportlogs where [reportid] = {0} order by [executiondatetime] DESC", reports[teller].m_reportid), cnn))
                                    {
                                        cmd1.CommandType = CommandType.Text;

                                        myReader = cmd1.ExecuteReader(); // niet scalar lezen, dit moeten er nul of meer zijn
                                        if (myReader.Read())  // Ergens een keer gestart
                                        {
                                            if (!myReader.IsDBNull(0))
                                            {
                                                lastexecutiondate = myReader.GetDateTime(0);
                                            }
                                            if (!myReader.IsDBNull(1))
                                            {
                                                lastrepmoment = myReader.GetDateTime(1);
                                            }
                                        }
                                    }

                                    // Closing here frees cnn for the mail step and the insert that
                                    // follow for a due report.
                                    myReader.Close();

                                    global_log_to_file(string.Format("last date {0} {1} lastrepmoment {2} {3}", lastexecutiondate.ToShortDateString(), lastexecutiondate.ToShortTimeString(), lastrepmoment.ToShortDateString(), lastrepmoment.ToShortTimeString()), 800, 4);
                                    // om te bepalen of hier iets ingeschedult moet worden neem ik plaatje moment.
                                    mustdo = get_last_schedule(ref repmoment, ref lastexecutiondate, ref lastrepmoment,
                                                               reports[teller].m_frequencytype, reports[teller].m_frequencydaysofweek, reports[teller].m_frequencyexecutiontime);

                                    global_log_to_file(string.Format("get_last_schedule: rep moment {0} {1} must do {2}", repmoment.ToShortDateString(), repmoment.ToShortTimeString(), mustdo), 801, 4);

                                    global_log_to_file(string.Format("mustdo = {0}", mustdo), 802, 4);
                                    if (mustdo)
                                    {
                                        // hangende regels eenmalig opruimen
                                        if (!hanginglinesdone)
                                        {
                                            // Without license_enhanced the break leaves the whole
                                            // loop at the first due report, before anything is
                                            // produced. No report is sent in that pass, while
                                            // reports checked before it were not due anyway.
                                            if (!license_enhanced)
                                            {
                                                break;
                                            }
                                            update_hanging_lines();
                                            hanginglinesdone = true;
                                        }

                                        // dan kijken wat de reporttimes moeten zijn.
                                        startreporttime = new DateTime(2011, 10, 1, 0, 0, 0);

                                        // The fixed early start set just above stays only for a
                                        // frequency type none of the branches below handles. The
                                        // end starts as repmoment.
                                        endreporttime = repmoment;
                                        // For monthly reports, repmoment is already the last
                                        // second of the month before, so the window runs from
                                        // 00:00:00 on the 1st of that month up to that second.
                                        if (reports[teller].m_frequencytype == (int)reportfrequency.monthly)
                                        {
                                            // set to first of this month                            
                                            startreporttime = new DateTime(endreporttime.Year, endreporttime.Month, 1, 0, 0, 0);
                                        }
                                        else
                                        {
                                            // eindtijd wordt 23:59:59 van de dag ervoor
                                            if (reports[teller].m_reportdatetype == 1)
                                            {
                                                // Date type 1 moves the end back to 23:59:59 of the
                                                // day before repmoment. Repmoment Monday 08:00:00,
                                                // minus 8 hours, 0 minutes and 1 second, gives
                                                // Sunday 23:59:59. Other date types keep repmoment
                                                // itself as the end.
                                                endreporttime = repmoment.AddHours(repmoment.Hour * -1);
                                                endreporttime = endreporttime.AddMinutes(repmoment.Minute * -1);
                                                endreporttime = endreporttime.AddSeconds((repmoment.Second + 1) * -1);
                                            }

                                            // Daily reports start at midnight of the end's day. An
                                            // end of Sunday 23:59:59 gives Sunday 00:00:00; with
                                            // date type not 1 and an end of Monday 08:00:00, the
                                            // start is Monday 00:00:00.
                                            if (reports[teller].m_frequencytype == (int)reportfrequency.daily)
                                            {
                                                startreporttime = endreporttime.AddHours(endreporttime.Hour * -1);
                                                startreporttime = startreporttime.AddMinutes(endreporttime.Minute * -1);
                                                startreporttime = startreporttime.AddSeconds(endreporttime.Second * -1);
                                            }

                                            if (reports[teller].m_frequencytype == (int)reportfrequency.weekly)
                                            {
                                                // 1 week.
                                                startreporttime = endreporttime.AddDays(-7);
                                                // Adding one second after going back 7 days puts the
                                                // start right after the previous window's end. An
                                                // end of Sunday 23:59:59 gives a start of Monday
                                                // 00:00:00 six days earlier.
                                                startreporttime = startreporttime.AddSeconds(1);
                                            }
                                            // Types 2 and 3 are tested after the weekly branch and
                                            // by their raw numbers, so when one of them applies it
                                            // sets the final start. Type 2 reaches back 14 days
                                            // and type 3 28 days, each plus one second.
                                            if (reports[teller].m_frequencytype == 2)
                                            {
                                                // 2 weken.
                                                startreporttime = endreporttime.AddDays(-14);
                                                startreporttime = startreporttime.AddSeconds(1);
                                            }
                                            if (reports[teller].m_frequencytype == 3)
                                            {
                                                // 4 weken.
                                                startreporttime = endreporttime.AddDays(-28);
                                                startreporttime = startreporttime.AddSeconds(1);
                                            }
                                        }
                                        // Traced at level 4 with code 805, showing the window and
                                        // the moment it was derived from.
                                        global_log_to_file(string.Format("Reporting time from {0}-{1}-{2} {3}:{4}:{5} till {6}-{7}-{8} {9}:{10}:{11} \n based on repmoment {12}-{13}-{14} {15}:{16}:{17} reportdatedefinition {18} frequency {19}.",
                                                                           startreporttime.Year, startreporttime.Month, startreporttime.Day, startreporttime.Hour, startreporttime.Minute, startreporttime.Second,
                                                                           endreporttime.Year, endreporttime.Month, endreporttime.Day, endreporttime.Hour, endreporttime.Minute, endreporttime.Second,
                                                                           repmoment.Year, repmoment.Month, repmoment.Day, repmoment.Hour, repmoment.Minute, repmoment.Second,
                                                                           reports[teller].m_reportdatetype, reports[teller].m_frequencytype), 805, 4);

                                        // attchs starts empty and is filled by create_pdfs through
                                        // ref. The mail call receives the result, so these two
                                        // calls must stay in this order.
                                        string attchs = string.Empty;
                                        create_pdfs(reports[teller], startreporttime, endreporttime, ref attchs, database, connectionstring, true);

                                        // The mail step shares the open connection cnn and also
                                        // gets the same window that was used for the PDFs.
                                        send_email_via_w2asmtpserver_new(cnn, reports[teller], attchs, connectionstring, database, startreporttime, endreporttime);
                                        // The log row is written only after the mail call returns.
                                        // Its report date is repmoment in ISO 8601 form to the
                                        // second, and the next pass reads it back as lastrepmoment
                                        // so the same moment is not produced again. If the insert
                                        // fails, the error is only logged, and the next pass finds
                                        // the report due once more.
                                        try
                                        {
                                            // en nu is het tijd om te vertellen dat er een nieuw exemplaar gemaakt is.
                                            using (SqlCommand cmd1 = new SqlCommand(string.Format("insert into [svg_ta_reportlogs] (reportid, executiondatetime, reportdate) VALUES ('{0}', getdate(), '{1}-{2:00}-{3:00}T{4:00}:{5:00}:{6:00}')", reports[teller].m_reportid, repmoment.Year, repmoment.Month, repmoment.Day, repmoment.Hour, repmoment.Minute, repmoment.Second), cnn))
                                            {
                                                cmd1.CommandType = CommandType.Text;
                                                cmd1.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception r)
                                        {
                                            global_log_to_file(string.Format("Execute error in inserting reportlog: {0} ", r.Message), 810, 0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception r)
                    {
                        // Catches failures after the connection opened, including any from the
                        // report loop, which ends the pass for the remaining definitions.
                        global_log_to_file(string.Format("Exception: Problem in report part 1: {0} ", r.Message), 820, 0);
                    }
                }
            }
            catch (Exception r)
            {
                // Failures that occur before the inner try, such as opening the connection, land
                // here with code 890 and skip every report of this pass.
                global_log_to_file(string.Format("Exception: Problem with report: {0} ", r.Message), 890, 0);
            }

        }

    }
}
