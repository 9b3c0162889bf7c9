/*
 * Queues a report e-mail by inserting one row into svg_ta_smtpmails; the mail is not sent from
 * this code. The body and subject come from the report settings or from a per-language template in
 * svg_ta_templateemailbodies. Bracketed tags in either text are then filled from the report start
 * and end dates and the frequency, with day and month names looked up through get_tekst in the
 * globlanguage field. The other helpers locate logo files below the registry installation path,
 * read a server name from the registry, and run a daily clean-up driven by the lastcheck field.
 * The last helpers pick a trace file whose name carries a two-digit-year date and a time stamp,
 * and reuse today's file while it is under the size limit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using Spire.Pdf;
using Microsoft.Win32;
using System.IO;
using System.Web;
using Spire.Pdf.Graphics;
using System.Net.Mime;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Principal;
using System.Linq;
using System.Xml.Serialization;
using VG_REPORTING;

namespace EvvaNia
{
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {
        //---------------------------------------------------------------------------------------------------
        //queue email with attachments for the SMTP server
        //---------------------------------------------------------------------------------------------------
        //code based on builtin c# classes
        private bool send_email_via_w2asmtpserver_new(SqlConnection con, REPORTSTRUCT curstruct, string pdfattachments, string connectionstring, string database, DateTime startreport, DateTime endreport)
        {
            // Builds one parameterised INSERT and runs it on con, which must already be open
            // because neither command here opens it. Returns true once the insert has run. A
            // missing account returns false before any query. Any exception is logged and also
            // gives false, so from the result alone a caller cannot tell a database error from a
            // null field in curstruct.
            string insertstmttxt, usetext;
            string allattachments = string.Empty;
            string curbody = string.Empty;
            bool databasebodytemplate = false;
            string hiddenbodytemplateinlinepictures = string.Empty;
            bool insertbodypictures = false;
            bool mailerror = false;
            string templatebody = string.Empty;
            string curemailsubject = string.Empty;
            // This list grows in step with insertstmttxt. For each column the code appends either
            // a literal NULL or a named placeholder with its matching SqlParameter, so the nine
            // values line up with the nine columns named in the statement.
            List<SqlParameter> insertparameters = new List<SqlParameter>();

            try
            {
                // An id of -1 means the report has no mail account. Nothing is queued, and the log
                // line names the report id and the database.
                if (curstruct.m_smtpconfigurationid == -1)
                {
                    global_log_to_file(string.Format("No emailaccount found for report {0} in database {1}", curstruct.m_reportid, database), 900, 0);
                    return false;
                }

                if (allattachments.Length == 0)
                {
                    allattachments = pdfattachments;
                }
                else
                {
                    allattachments = allattachments + ";" + pdfattachments;
                }
                //email
                insertstmttxt = @"insert into svg_ta_smtpmails ([smtpconfigurationid], [to], [cc], [bcc],  [isbodyhtml],[body], [subject], [attachments], [hiddenattachments]) VALUES (";
                // The column list is fixed, so values must be appended in exactly that order. Only
                // the last branch, for hiddenattachments, closes the VALUES parenthesis.
                insertstmttxt += " @smtpconfigurationid";
                insertparameters.Add(new SqlParameter("@smtpconfigurationid", curstruct.m_smtpconfigurationid));
                // Recipient strings are stored as given, with no splitting or checking. An empty
                // string stores NULL. A null string throws on Length and ends in the catch, which
                // returns false. The same holds for cc, bcc, subject and hidden attachments below.
                if (curstruct.m_torecipients.Length == 0)
                {
                    insertstmttxt += string.Format(", NULL");
                }
                else
                {
                    usetext = curstruct.m_torecipients;
                    insertstmttxt += ", @to";
                    insertparameters.Add(new SqlParameter("@to", usetext));

                }

                if (curstruct.m_ccrecipients.Length == 0)
                {
                    insertstmttxt += string.Format(", NULL");
                }
                else
                {
                    usetext = curstruct.m_ccrecipients;
                    insertstmttxt += ", @cc";
                    insertparameters.Add(new SqlParameter("@cc", usetext));

                }
                if (curstruct.m_bccrecipients.Length == 0)
                {
                    insertstmttxt += string.Format(", NULL");
                }
                else
                {
                    usetext = curstruct.m_bccrecipients;
                    insertstmttxt += ", @bcc";
                    insertparameters.Add(new SqlParameter("@bcc", usetext));
                }
                // The template query runs only when the report has an empty custom body. It fills
                // three things: templatebody with its flag, the inline-picture list with
                // insertbodypictures, and the template subject. These later decide the body, the
                // subject and the hidden attachments.
                if (curstruct.m_body == String.Empty)      //no custom body --> use template from database
                {
                    // Only the first row read is used, so further template rows for the same
                    // language are ignored.
                    string sqlgetreporttemplatecmd1 = string.Format("select emailbody, emailpictures, emailsubject from [dbo].[svg_ta_templateemailbodies] where language = {0}", curstruct.m_language);
                    global_log_to_file(sqlgetreporttemplatecmd1, 900, 4);
                    using (SqlCommand getemailbodycmd = new SqlCommand(sqlgetreporttemplatecmd1, con))
                    {
                        getemailbodycmd.CommandType = CommandType.Text;
                        // The reader is closed explicitly before the INSERT below. That command
                        // reuses the same connection, and a connection normally allows only one
                        // open reader unless multiple active result sets are enabled.
                        SqlDataReader emailreader = getemailbodycmd.ExecuteReader();
                        if (emailreader.Read())      //no error
                        {
                            global_log_to_file("body template found", 1000, 4);
                            //get default emailbody for language 
                            if (!emailreader.IsDBNull(0))
                            {
                                // The flag is set only when the body column is non-null. It later
                                // chooses both the body source and whether the template subject
                                // replaces m_subject.
                                databasebodytemplate = true;
                                templatebody = emailreader.GetString(0);
                            }
                            else
                            {
                                curbody = String.Empty;
                            }
                            // The picture list is read even when the template body column is NULL.
                            // A report can therefore queue template pictures while its body is
                            // NULL.
                            if (!emailreader.IsDBNull(1)) //picture comes from database, usually with full path
                            {
                                hiddenbodytemplateinlinepictures = emailreader.GetString(1);
                                insertbodypictures = true;
                            }
                            else
                            {
                                hiddenbodytemplateinlinepictures = String.Empty;
                                insertbodypictures = false;
                            }
                            if (!emailreader.IsDBNull(2))
                            {
                                curemailsubject = emailreader.GetString(2);
                            }
                            else
                            {
                                curemailsubject = String.Empty;
                            }
                        }
                        else
                        {
                            // With no template row, all three template values stay empty and the
                            // flag stays false. The body then becomes NULL and the subject falls
                            // back to m_subject.
                            global_log_to_file("boday template not found", 1001, 4);
                        }
                        emailreader.Close();
                    }
                }

                //end email body default language template

                //isbodyhtml
                insertstmttxt += string.Format(", '{0}'", 1);

                //body

                curbody = curstruct.m_body; //get custom emailbody

                // The isbodyhtml value appended just before is always the literal '1', so every
                // queued body is treated as HTML. The body source is chosen in this order: a
                // custom m_body, then the template body, then NULL. Tags are expanded in whichever
                // text is used.
                if (curbody.Length == 0)  //no custom email body, use template
                {
                    if (!databasebodytemplate)
                    {
                        insertstmttxt += string.Format(", NULL");
                    }
                    else
                    {
                        curbody = templatebody;
                        // Tags are expanded on a copy of the template text, with the report's own
                        // dates, frequency and language.
                        replace_VisualGroups_tags(ref curbody, startreport, endreport, curstruct.m_frequencytype, curstruct.m_language);                   //add datum, productname etc. is to complete body
                        insertstmttxt += ", @body";
                        insertparameters.Add(new SqlParameter("@body", curbody));

                    }
                }
                else
                {
                    // Custom bodies get the same tag expansion, so report settings may use the
                    // same bracketed tags as templates.
                    replace_VisualGroups_tags(ref curbody, startreport, endreport, curstruct.m_frequencytype, curstruct.m_language);  //add datum, productname etc. is to complete body
                    insertstmttxt += ", @body";
                    insertparameters.Add(new SqlParameter("@body", curbody));
                    databasebodytemplate = false;
                }

                //subject
                if (databasebodytemplate == false)
                {
                    // Without a template body, the subject comes from m_subject. An empty value
                    // stores NULL instead of an empty string.
                    if (curstruct.m_subject.Length == 0)
                    {
                        insertstmttxt += string.Format(", NULL");
                    }
                    else
                    {
                        usetext = curstruct.m_subject;
                        replace_VisualGroups_tags(ref usetext, startreport, endreport, curstruct.m_frequencytype, curstruct.m_language);
                        insertstmttxt += ", @subject";
                        insertparameters.Add(new SqlParameter("@subject", usetext));
                    }
                }
                else
                {
                    // On the template path the template subject is expanded and stored even when
                    // it is empty, which gives an empty string rather than NULL. Example: a
                    // template subject of [VG_reporttypesubject] with language 0 and monthly
                    // frequency is stored as Monatsbericht.
                    usetext = curemailsubject;
                    replace_VisualGroups_tags(ref usetext, startreport, endreport, curstruct.m_frequencytype, curstruct.m_language);
                    insertstmttxt += ", @subject";
                    insertparameters.Add(new SqlParameter("@subject", usetext));
                }
                //attachements
                if (allattachments.Length == 0)
                {
                    insertstmttxt += string.Format(", NULL");
                }
                else
                {
                    // The attachment list is stored as received in pdfattachments, as one string.
                    // An empty list stores NULL.
                    usetext = allattachments;
                    insertstmttxt += ", @attachments";
                    insertparameters.Add(new SqlParameter("@attachments", usetext));
                }
                //hiddenattachements
                if ((curstruct.m_hiddenattachments.Length == 0) && (!insertbodypictures))
                {
                    // NULL is stored only when the report has no hidden attachments and no
                    // template pictures were read.
                    insertstmttxt += string.Format(", NULL)");
                }
                else
                {
                    // Template pictures replace m_hiddenattachments instead of being added to
                    // them. While insertbodypictures is set, the report's own hidden attachments
                    // are not queued.
                    if (!insertbodypictures)
                    {
                        usetext = curstruct.m_hiddenattachments;
                    }
                    else
                    {
                        usetext = hiddenbodytemplateinlinepictures;
                    }
                    insertstmttxt += ", @hiddenattachments)";
                    insertparameters.Add(new SqlParameter("@hiddenattachments", usetext));
                }
                //insert everything into table
                global_log_to_file(insertstmttxt, 1003, 4);
                // The parameters are attached after the text is complete. If the insert fails, no
                // row is written, and the catch logs the message and returns false.
                using (SqlCommand setemailbodycmd = new SqlCommand(insertstmttxt, con))
                {
                    setemailbodycmd.CommandType = CommandType.Text;
                    setemailbodycmd.Parameters.AddRange(insertparameters.ToArray());
                    setemailbodycmd.ExecuteNonQuery();
                }
                if (!mailerror)
                {
                    return true;
                }
                return false;
            }
            catch (Exception errmess)
            {
                // Every failure ends here, a null field in curstruct or a database error alike.
                global_log_to_file(string.Format("send_email_via_w2asmtpserver_new Exception:  {0} ", errmess.Message), 1100, 0);
                return false;
            }
        }
        //-------------------------------------------------------------------------------------------------------------

        private void replace_VisualGroups_tags(ref string tekst, DateTime startreport, DateTime endreport, long frequencytype, int language)
        {
            // Fills bracketed tags in tekst in place, and string.Replace changes every occurrence
            // of each tag. The language values are 0 German, 2 Dutch, 3 French and 4 Italian; any
            // other value, 1 included, gives English. A frequency other than monthly, weekly or
            // daily gets the generic word. Each tag name ends in a closing bracket, so a shorter
            // tag never matches inside a longer one. For example, [VG_reporttypebody] does not hit
            // [VG_reporttypebodydescription], nor [VG_startdate_dow] hit [VG_startdate_dow_cap].
            string usestring = string.Empty;
            // The subject form is a capitalised noun phrase suited to a subject line.
            if (tekst.IndexOf("[VG_reporttypesubject]") >= 0)
            {
                switch (language)
                {
                    case 0:                     //GERMAN
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "Monatsbericht";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "Wochenbericht";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "Tagesbericht";
                                break;
                            default:
                                usestring = "Bericht";
                                break;
                        }
                        break;
                    case 2:                     //DUTCH
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "Maandrapportage";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = " Weekrapportage";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "Dagrapportage";
                                break;
                            default:
                                usestring = "Rapportage";
                                break;
                        }
                        break;
                    case 3:                     //FRANCAIS
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "Rapport mensuel";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = " Rapport hebdomadaire";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "Rapport journalier";
                                break;
                            default:
                                usestring = "Rapport";
                                break;
                        }
                        break;
                    case 4:                     //ITALIANO
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "Rapporto mensile";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = " Rapporto settimanale";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "Rapporto giornaliero";
                                break;
                            default:
                                usestring = "Rapporto";
                                break;
                        }
                        break;
                    default:            //default to english
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "Monthly report";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "Weekly report";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "Daily report";
                                break;
                            default:
                                usestring = "Report";
                                break;
                        }
                        break;
                }
                tekst = tekst.Replace("[VG_reporttypesubject]", usestring);
            }
            // The body form is lower case for use inside a sentence. The German words use HTML
            // entities such as &ouml;, which matches the isbodyhtml value of '1' set when queuing.
            if (tekst.IndexOf("[VG_reporttypebody]") >= 0)  //in email and pdf body
            {
                switch (language)
                {
                    case 0:                 //GERMAN
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "monatlichen Nutzungsbericht";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "w&ouml;chentlichen Nutzungsbericht";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "t&auml;glichen Nutzungsbericht";
                                break;
                            default:
                                usestring = "Nutzungsbericht";
                                break;
                        }
                        break;
                    case 2:                 //DUTCH
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "maandrapportage";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "weekrapportage";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "dagrapportage";
                                break;
                            default:
                                usestring = "rapportage";
                                break;
                        }
                        break;
                    case 3:                 //FRANCAIS
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "rapport mensuel";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "rapport hebdomadaire";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "rapport journalier";
                                break;
                            default:
                                usestring = "rapport";
                                break;
                        }
                        break;
                    case 4:                     //ITALIANO
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "rapporto mensile";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "rapporto settimanale";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "rapporto giornaliero";
                                break;
                            default:
                                usestring = "rapporto";
                                break;
                        }
                        break;
                    default:            //default to english
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "monthly report";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "weekly report";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "daily report";
                                break;
                            default:
                                usestring = "report";
                                break;
                        }
                        break;
                }
                tekst = tekst.Replace("[VG_reporttypebody]", usestring);
            }
            // Expands to a phrase that itself contains start-date tags. Monthly gets month and
            // year. Weekly, daily and any other frequency get weekday, day, month and year.
            // Example: English monthly becomes "of [VG_startdate_month] [VG_startdate_year]", and
            // the tags are filled by the call below.
            if (tekst.IndexOf("[VG_reporttypebodydescription]") >= 0)
            {
                switch (language)
                {
                    case 0:                     //GERMAN
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "von [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "für die Woche ab dem [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "von [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            default:
                                usestring = "von [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;

                        }
                        break;
                    case 2:                     //DUTCH
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "van [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "van de week van [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "van [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            default:
                                usestring = "van [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                        }
                        break;
                    case 3:                     //FRANCAIS
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "de [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "de la semaine de [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "de [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            default:
                                usestring = "de [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                        }
                        break;
                    case 4:                     //ITALIANO
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "di [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "per la settimana da [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "di [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            default:
                                usestring = "di [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                        }
                        break;
                    default:            //default to english
                        switch (frequencytype)
                        {
                            case (long)reportfrequency.monthly:
                                usestring = "of [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.weekly:
                                usestring = "of the week starting on [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            case (long)reportfrequency.daily:
                                usestring = "of [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                            default:
                                usestring = "of [VG_startdate_dow] [VG_startdate_day] [VG_startdate_month] [VG_startdate_year]";
                                break;
                        }
                        break;
                }
                tekst = tekst.Replace("[VG_reporttypebodydescription]", usestring);
                // The nested call ends after one level. The inserted phrase contains no
                // description tag, so this block is skipped inside it, and the call fills the new
                // date tags. The date blocks that follow in the outer call then find nothing left.
                replace_VisualGroups_tags(ref tekst, startreport, endreport, frequencytype, language);
            }
            // Day names come from get_tekst ids 24 for Monday to 30 for Sunday. They are looked up
            // in globlanguage, not in the language argument, so the description words and the day
            // names follow different settings when the two differ.
            if (tekst.IndexOf("[VG_startdate_dow]") >= 0)
            {
                switch (startreport.DayOfWeek) //get the dayofweek for the startdate
                {
                    case DayOfWeek.Friday:
                        usestring = get_tekst(28);
                        break;
                    case DayOfWeek.Monday:
                        usestring = get_tekst(24);
                        break;
                    case DayOfWeek.Saturday:
                        usestring = get_tekst(29);
                        break;
                    case DayOfWeek.Sunday:
                        usestring = get_tekst(30);
                        break;
                    case DayOfWeek.Thursday:
                        usestring = get_tekst(27);
                        break;
                    case DayOfWeek.Tuesday:
                        usestring = get_tekst(25);
                        break;
                    case DayOfWeek.Wednesday:
                        usestring = get_tekst(26);
                        break;
                }

                tekst = tekst.Replace("[VG_startdate_dow]", usestring);
            }
            // The einddatum tags use endreport in the same way as the start-date tags use
            // startreport.
            if (tekst.IndexOf("[VG_einddatum_dow]") >= 0)
            {
                switch (endreport.DayOfWeek) //get the dayofweek for the enddate
                {
                    case DayOfWeek.Friday:
                        usestring = get_tekst(28);
                        break;
                    case DayOfWeek.Monday:
                        usestring = get_tekst(24);
                        break;
                    case DayOfWeek.Saturday:
                        usestring = get_tekst(29);
                        break;
                    case DayOfWeek.Sunday:
                        usestring = get_tekst(30);
                        break;
                    case DayOfWeek.Thursday:
                        usestring = get_tekst(27);
                        break;
                    case DayOfWeek.Tuesday:
                        usestring = get_tekst(25);
                        break;
                    case DayOfWeek.Wednesday:
                        usestring = get_tekst(26);
                        break;
                }

                tekst = tekst.Replace("[VG_einddatum_dow]", usestring);
            }

            // The _cap tags are filled from the same text ids as the plain day-name tags.
            if (tekst.IndexOf("[VG_startdate_dow_cap]") >= 0)
            {
                switch (startreport.DayOfWeek) //get the dayofweek for the startdate
                {
                    case DayOfWeek.Friday:
                        usestring = get_tekst(28);
                        break;
                    case DayOfWeek.Monday:
                        usestring = get_tekst(24);
                        break;
                    case DayOfWeek.Saturday:
                        usestring = get_tekst(29);
                        break;
                    case DayOfWeek.Sunday:
                        usestring = get_tekst(30);
                        break;
                    case DayOfWeek.Thursday:
                        usestring = get_tekst(27);
                        break;
                    case DayOfWeek.Tuesday:
                        usestring = get_tekst(25);
                        break;
                    case DayOfWeek.Wednesday:
                        usestring = get_tekst(26);
                        break;
                }

                tekst = tekst.Replace("[VG_startdate_dow_cap]", usestring);
            }

            if (tekst.IndexOf("[VG_einddatum_dow_cap]") >= 0)
            {
                switch (endreport.DayOfWeek) //get the dayofweek for the enddate
                {
                    case DayOfWeek.Friday:
                        usestring = get_tekst(28);
                        break;
                    case DayOfWeek.Monday:
                        usestring = get_tekst(24);
                        break;
                    case DayOfWeek.Saturday:
                        usestring = get_tekst(29);
                        break;
                    case DayOfWeek.Sunday:
                        usestring = get_tekst(30);
                        break;
                    case DayOfWeek.Thursday:
                        usestring = get_tekst(27);
                        break;
                    case DayOfWeek.Tuesday:
                        usestring = get_tekst(25);
                        break;
                    case DayOfWeek.Wednesday:
                        usestring = get_tekst(26);
                        break;
                }

                tekst = tekst.Replace("[VG_einddatum_dow_cap]", usestring);
            }

            // Day and year are written as plain numbers with no padding, so day 5 gives "5" and
            // not "05".
            if (tekst.IndexOf("[VG_startdate_day]") >= 0)
            {
                usestring = string.Format("{0}", startreport.Day);
                tekst = tekst.Replace("[VG_startdate_day]", usestring);
            }
            if (tekst.IndexOf("[VG_einddatum_day]") >= 0)
            {
                usestring = string.Format("{0}", endreport.Day);
                tekst = tekst.Replace("[VG_einddatum_day]", usestring);
            }
            if (tekst.IndexOf("[VG_startdate_year]") >= 0)
            {
                usestring = string.Format("{0}", startreport.Year);
                tekst = tekst.Replace("[VG_startdate_year]", usestring);
            }
            if (tekst.IndexOf("[VG_einddatum_year]") >= 0)
            {
                usestring = string.Format("{0}", endreport.Year);
                tekst = tekst.Replace("[VG_einddatum_year]", usestring);
            }
            // Month n maps to get_tekst(30 + n), from 31 for January to 42 for December. Month 3,
            // for example, gives get_tekst(33). This lookup also uses globlanguage.
            if (tekst.IndexOf("[VG_startdate_month]") >= 0)
            {
                switch (startreport.Month)
                {
                    case 1:
                        usestring = get_tekst(31);
                        break;
                    case 2:
                        usestring = get_tekst(32);
                        break;
                    case 3:
                        usestring = get_tekst(33);
                        break;
                    case 4:
                        usestring = get_tekst(34);
                        break;
                    case 5:
                        usestring = get_tekst(35);
                        break;
                    case 6:
                        usestring = get_tekst(36);
                        break;
                    case 7:
                        usestring = get_tekst(37);
                        break;
                    case 8:
                        usestring = get_tekst(38);
                        break;
                    case 9:
                        usestring = get_tekst(39);
                        break;
                    case 10:
                        usestring = get_tekst(40);
                        break;
                    case 11:
                        usestring = get_tekst(41);
                        break;
                    case 12:
                        usestring = get_tekst(42);
                        break;

                }
                tekst = tekst.Replace("[VG_startdate_month]", usestring);
            }
            // The end-date month is looked up the same way from endreport.Month.
            if (tekst.IndexOf("[VG_einddatum_month]") >= 0)
            {
                switch (endreport.Month)
                {
                    case 1:
                        usestring = get_tekst(31);
                        break;
                    case 2:
                        usestring = get_tekst(32);
                        break;
                    case 3:
                        usestring = get_tekst(33);
                        break;
                    case 4:
                        usestring = get_tekst(34);
                        break;
                    case 5:
                        usestring = get_tekst(35);
                        break;
                    case 6:
                        usestring = get_tekst(36);
                        break;
                    case 7:
                        usestring = get_tekst(37);
                        break;
                    case 8:
                        usestring = get_tekst(38);
                        break;
                    case 9:
                        usestring = get_tekst(39);
                        break;
                    case 10:
                        usestring = get_tekst(40);
                        break;
                    case 11:
                        usestring = get_tekst(41);
                        break;
                    case 12:
                        usestring = get_tekst(42);
                        break;

                }
                tekst = tekst.Replace("[VG_einddatum_month]", usestring);
            }

            // The _cap month tags use the same ids as the plain month tags.
            if (tekst.IndexOf("[VG_startdate_month_cap]") >= 0)
            {
                switch (startreport.Month)
                {
                    case 1:
                        usestring = get_tekst(31);
                        break;
                    case 2:
                        usestring = get_tekst(32);
                        break;
                    case 3:
                        usestring = get_tekst(33);
                        break;
                    case 4:
                        usestring = get_tekst(34);
                        break;
                    case 5:
                        usestring = get_tekst(35);
                        break;
                    case 6:
                        usestring = get_tekst(36);
                        break;
                    case 7:
                        usestring = get_tekst(37);
                        break;
                    case 8:
                        usestring = get_tekst(38);
                        break;
                    case 9:
                        usestring = get_tekst(39);
                        break;
                    case 10:
                        usestring = get_tekst(40);
                        break;
                    case 11:
                        usestring = get_tekst(41);
                        break;
                    case 12:
                        usestring = get_tekst(42);
                        break;

                }
                tekst = tekst.Replace("[VG_startdate_month_cap]", usestring);
            }
            if (tekst.IndexOf("[VG_einddatum_month_cap]") >= 0)
            {
                switch (endreport.Month)
                {
                    case 1:
                        usestring = get_tekst(31);
                        break;
                    case 2:
                        usestring = get_tekst(32);
                        break;
                    case 3:
                        usestring = get_tekst(33);
                        break;
                    case 4:
                        usestring = get_tekst(34);
                        break;
                    case 5:
                        usestring = get_tekst(35);
                        break;
                    case 6:
                        usestring = get_tekst(36);
                        break;
                    case 7:
                        usestring = get_tekst(37);
                        break;
                    case 8:
                        usestring = get_tekst(38);
                        break;
                    case 9:
                        usestring = get_tekst(39);
                        break;
                    case 10:
                        usestring = get_tekst(40);
                        break;
                    case 11:
                        usestring = get_tekst(41);
                        break;
                    case 12:
                        usestring = get_tekst(42);
                        break;

                }
                tekst = tekst.Replace("[VG_einddatum_month_cap]", usestring);
            }
        }

        /// <summary>
        /// Points bedrijfslogo at images\VG35.png below the registry installation path, adding a
        /// backslash when the path lacks one. Returns true only if that file exists. Otherwise it
        /// logs the full path it tried and returns false, leaving bedrijfslogo as the caller passed
        /// it.
        /// </summary>
        private bool get_bedrijfslogo(string database, ref string bedrijfslogo, ref float y_bedrijfslogo, ref float zoom_bedrijfslogo)
        {

            //old_style_logo
            string logopath = string.Empty;
            logopath = get_registry_installationpath();
            if (!logopath.EndsWith("\\"))
            {
                logopath += "\\";
            }
            logopath += "images\\VG35.png";
            if (File.Exists(logopath))
            {
                bedrijfslogo = logopath;
                return true;
            }
            global_log_to_file(string.Format("Error getting pdflogo {0}.", logopath), 2000, 0);
            return false;
        }

        /// <summary>
        /// Checks a TLS certificate. It is accepted only when there are no policy errors at all, so
        /// the machine must trust its chain. A self-signed certificate, any other chain error, a
        /// name mismatch or a missing certificate is rejected.
        /// </summary>
        private static bool CertificateValidationCallBack(
           object sender,
           System.Security.Cryptography.X509Certificates.X509Certificate certificate,
           System.Security.Cryptography.X509Certificates.X509Chain chain,
           System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            //certificate problems, a self signed certificate among them, are not accepted
            return false;
        }

        /// <summary>
        /// Reads the server name from HKLM\SOFTWARE\Velvodex\VisualGroups, value swyxserver. Returns
        /// "localhost" when the value is absent or reading fails.
        /// </summary>
        private string get_registry_swyxadmin()
        {
            // sio records the last step reached, so the log line shows where reading stopped. A
            // missing key leaves rk null, and GetValue then throws with sio equal to 3.
            long sio = 0;
            string vulexchange = string.Empty;

            try
            {
                sio = 1;
                Microsoft.Win32.RegistryKey xx;
                xx = Microsoft.Win32.Registry.LocalMachine;

                sio = 2;
                Microsoft.Win32.RegistryKey rk = xx.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                sio = 3;
                object result = rk.GetValue(("swyxserver"), ("localhost"));
                sio = 4;
                vulexchange = result.ToString();
                sio = 5;
                rk.Close();
                sio = 6;
                xx.Close();
                sio = 7;
            }
            catch (Exception err1)
            {
                global_log_to_file(string.Format("Error in getting registryvalue swyxserverstring pos {0} error {1}", sio, err1.Message), 4000, 0);
                vulexchange = "localhost";
            }
            return vulexchange;
        }

        /// <summary>
        /// Same pattern as the older logo lookup, but for images\VG1000.png. It writes a trace line
        /// first and logs the tried path on failure, leaving vglogo unchanged.
        /// </summary>
        private bool get_vglogo(ref string vglogo, ref float y_vglogo, ref float zoom_vglogo)
        {
            global_log_to_file("bedrijfslogo nieuwe stijl", 5000, 4);
            string logopath = string.Empty;
            logopath = get_registry_installationpath();
            if (!logopath.EndsWith("\\"))
            {
                logopath += "\\";
            }
            logopath += "images\\VG1000.png";
            if (File.Exists(logopath))
            {
                vglogo = logopath;
                return true;
            }
            global_log_to_file(string.Format("Error getting vglogo {0}.", logopath), 5002, 0);
            return false;
        }

        /// <summary>
        /// Compares the current time with the lastcheck field, which must already be set before the
        /// first call. A change of day of the month runs the clean-up steps. A change of month
        /// alone only moves lastcheck. Example: after exactly one month with the same day number,
        /// the month differs but the day does not, so no clean-up runs and lastcheck is refreshed.
        /// </summary>
        private void do_cleaning()
        {
            bool refresh_lastcheck = false;
            DateTime toetstijd = DateTime.Now;



            if ((toetstijd.Month != lastcheck.Month))
            {
                refresh_lastcheck = true;
            }

            if ((toetstijd.Day != lastcheck.Day))
            {
                update_hanging_lines();
                do_privacy_things();
                refresh_lastcheck = true;
            }
            if (refresh_lastcheck)
            {
                lastcheck = DateTime.Now;
            }

        }
        /// <summary>
        /// Looks only at the first "svg(" and the next ")" after it. A number between them makes
        /// the whole input be replaced by get_tekst of that number, so "Title svg(24)" returns the
        /// text for id 24 alone and drops "Title". A non-numeric part returns the input unchanged,
        /// and so does input with no tag.
        /// </summary>
        public string replace_svgtag(string input)
        {
            int tagpos;
            int closepos;
            string result = input;

            if ((tagpos = input.IndexOf("svg(")) >= 0)
            {
                if ((closepos = input.IndexOf(")", tagpos)) >= 0)
                {
                    try
                    {
                        int textid = Convert.ToInt32(input.Substring(tagpos + 4, closepos - tagpos - 4));
                        result = get_tekst(textid);
                    }
                    catch (Exception)
                    {
                        result = input;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Ids 0 to 61 index the language array chosen by globlanguage: 4 Italian, 3 French, 2
        /// Dutch, 1 English, and 0 or any other value German. Every array must therefore hold at
        /// least 62 entries. Ids above 61 return a short "no text" message in the current language
        /// and are logged.
        /// </summary>
        public string get_tekst(long nr)
        {
            string result = string.Empty;
            if (nr > 61)
            {
                result = "Geen tekst";
                try
                {
                    switch (globlanguage)
                    {
                        case 0:             //GERMAN
                            result = "Keine text";
                            break;
                        case 1:             //ENGLISH
                            result = "No text";
                            break;
                        case 2:             //DUTCH
                            result = "Geen tekst";
                            break;
                        // A language outside 0 to 2 returns the English message here without
                        // writing the log line.
                        default:
                            result = "No text";
                            return result;
                    }
                    global_log_to_file(string.Format("get text {0} error", nr), 1001, 0);
                    return result;
                }
                catch (Exception)
                {
                    global_log_to_file(string.Format("get text {0} error", nr), 1002, 0);
                    return result;
                }
            }
            else
            {
                try
                {
                    switch (globlanguage)
                    {
                        case 4:             //ITALIANO
                            return italiano[nr];
                        case 3:             //FRANCAIS
                            return francais[nr];
                        case 2:             //DUTCH
                            return dutch[nr];
                        case 1:             //ENGLISH
                            return english[nr];
                        case 0:             //GERMAN
                            return german[nr];
                        default:
                            return german[nr];
                    }
                }
                catch (Exception)
                {
                    // If the lookup throws, for example on a negative id or an array shorter than
                    // 62 entries, the same id is read from german. The result is the German text
                    // when that entry exists; otherwise a second exception reaches the caller.
                    global_log_to_file(string.Format("get text {0} error", nr), 1003, 0);
                    return german[nr];
                }
            }
        }
        public void update_hanging_lines()
        {
            //we do not use this function at this moment
        }
        /// <summary>
        /// Sets filetim to the time stamp of today's usable log file for modulename in map, or to
        /// now when there is none. Each matching file overwrites filetim, so with several matches
        /// the last file enumerated wins. Directory.EnumerateFiles promises no particular order.
        /// </summary>
        static void get_logfiletime(string map, string modulename, ref DateTime filetim)
        {
            DateTime toetstijd = DateTime.Now;
            filetim = toetstijd;
            int hour, minute, second;
            // The search text is modulename, a dash, the two-digit year, month and day, and a
            // dash. IndexOf means the module name may also appear inside a longer file-name
            // prefix.
            string logbestandstring = modulename + string.Format("-{0:00}{1:00}{2:00}-", (toetstijd.Year % 100), toetstijd.Month, toetstijd.Day);
            try
            {
                foreach (string logfilename in Directory.EnumerateFiles(map))
                {

                    // Both the name match and the .log ending are case-insensitive.
                    if ((logfilename.IndexOf(logbestandstring, StringComparison.InvariantCultureIgnoreCase) >= 0) && (logfilename.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        try
                        {
                            System.IO.FileInfo logfile = new System.IO.FileInfo(logfilename);
                            // Files of 20,000,000 bytes or more are skipped. A full log therefore
                            // leaves filetim at now, and the caller then builds a new file name.
                            if (logfile.Length < 20000000)
                            {
                                // The six characters just before ".log" are read as HHMMSS. A name
                                // ending "-093012.log" gives 09, 30 and 12, so the time is
                                // 09:30:12 today. A name that does not parse is skipped silently.
                                hour = Convert.ToInt32(logfilename.Substring(logfilename.Length - 10, 2));
                                minute = Convert.ToInt32(logfilename.Substring(logfilename.Length - 8, 2));
                                second = Convert.ToInt32(logfilename.Substring(logfilename.Length - 6, 2));
                                filetim = new DateTime(toetstijd.Year, toetstijd.Month, toetstijd.Day, hour, minute, second);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
                // An unreadable or missing directory resets filetim to now, so a new file name is
                // used.
                filetim = DateTime.Now;
            }
        }

        /// <summary>
        /// Builds the trace file path from
        /// HKLM\Software\Velvodex\VisualGroups\Reporting\CurrentVersion\Tracing, values logfile and
        /// reporting (the level). If the key is missing, the null rk throws, the exception is
        /// caught, and the default Traces folder below is used.
        /// </summary>
        static void get_log_environment(ref string logfile, ref long loglevel, long messageloglevel)
        {
            // logfile is cleared first. loglevel keeps the caller's value unless the registry
            // value parses as an integer.
            logfile = string.Empty;
            string mapname;
            int slash = 0;
            string logmodulename = string.Empty;
            DateTime toetstijd = DateTime.Now;

            try
            {
                Microsoft.Win32.RegistryKey hklm;
                hklm = Microsoft.Win32.Registry.LocalMachine;

                Microsoft.Win32.RegistryKey rk = hklm.OpenSubKey("Software\\Velvodex\\VisualGroups\\Reporting\\CurrentVersion\\Tracing", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                try
                {
                    // A missing key makes rk null. Both reads then throw and are swallowed, and
                    // rk.Close jumps to the outer catch, so the level check below never runs on
                    // that path.
                    object result = rk.GetValue(("logfile"), (string.Empty));
                    logfile = result.ToString();
                }
                catch (Exception)
                {
                }
                try
                {
                    object result = rk.GetValue(("reporting"), (string.Empty));
                    loglevel = Convert.ToInt32(result.ToString());
                }
                catch (Exception)
                {
                }
                rk.Close();
                hklm.Close();

                //should we write to logfile, yes if condition is met , otherwise do not write to logfile
                if (messageloglevel > loglevel)
                {
                    // Returning here skips both the rename and the fallback. logfile then holds
                    // the raw registry string, possibly empty, and loglevel holds the value read.
                    return;
                }

                //we write to logfile
                if ((logfile.Length > 4) && (logfile.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase)))  //we do have a logfile specified
                {
                    // A .log name without a backslash matches neither branch and is kept
                    // unchanged, so neither the date stamp nor the fallback folder is applied to
                    // it.
                    if (logfile.IndexOf("\\") >= 0)                          //check for backslash in logfile
                    {
                        mapname = string.Empty;
                        try
                        {
                            slash = logfile.LastIndexOf("\\");
                            // For C:\logs\rep.log, the length is 15 and the slash is at 7, so the
                            // module name is Substring(8, 3), "rep", and the folder is C:\logs.
                            logmodulename = logfile.Substring(slash + 1, logfile.Length - 5 - slash);
                            mapname = logfile.Substring(0, logfile.LastIndexOf("\\"));
                            //try to create the directory if it not already exists
                            System.IO.Directory.CreateDirectory(mapname);
                        }
                        catch (Exception)
                        {
                            // A folder that cannot be made clears logfile, so the rebuild below
                            // fails into the outer catch and the fallback folder is used.
                            logfile = string.Empty;
                        }
                        //check if map exists and if file exists
                        get_logfiletime(mapname, logmodulename, ref toetstijd);

                        // Example result: C:\logs\rep-YYMMDD-HHMMSS.log. An existing file from
                        // today under the size limit supplies its own time, so writing continues
                        // in that file. Otherwise the current time starts a new one.
                        logfile = logfile.Substring(0, slash) + string.Format("\\{6}-{0:00}{1:00}{2:00}-{3:00}{4:00}{5:00}.log", toetstijd.Year % 100, toetstijd.Month, toetstijd.Day, toetstijd.Hour, toetstijd.Minute, toetstijd.Second, logmodulename);
                    }
                }
                else
                {
                    // A value that is too short or does not end in .log is cleared, which sends
                    // the code to the fallback block.
                    logfile = string.Empty;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                // Used when no usable .log name is configured. An existing T-Com\Traces folder
                // under CommonApplicationData is preferred; otherwise Velvodex\Traces is created.
                if (logfile == string.Empty)
                {
                    bool tcomdir = false;
                    mapname = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\T-Com\Traces";
                    if (System.IO.Directory.Exists(mapname))
                    {
                        tcomdir = true;
                    }
                    else
                    {
                        mapname = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Velvodex\Traces";
                        try
                        {
                            //try to create the directory if it not already exists
                            System.IO.Directory.CreateDirectory(mapname);
                        }
                        catch (Exception e1)
                        {
                            logfile = string.Format("Error creating map {0}, {1}", mapname, e1);
                        }
                    }
                    // The search uses the module name "reporting", which IndexOf finds inside the
                    // longer file-name prefix built below, so today's existing fallback file is
                    // reused.
                    get_logfiletime(mapname, "reporting", ref toetstijd);
                    // The folder part comes from the same tcomdir flag as the folder searched, so
                    // the name matches the folder that was checked or created above.
                    logfile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + string.Format(@"\{6}\Traces\visualgroups_reporting-{0:00}{1:00}{2:00}-{3:00}{4:00}{5:00}.log", toetstijd.Year % 100, toetstijd.Month, toetstijd.Day, toetstijd.Hour, toetstijd.Minute, toetstijd.Second, tcomdir ? "T-Com" : "Velvodex");
                }
            }
            catch (Exception)
            {
            }
        }  //get_log_environment
    }
}
