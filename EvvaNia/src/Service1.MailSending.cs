/*
 * Sends queued mail: reads the rows of the mail table that have status 0 and a startdatetime that
 * has passed, each joined to its SMTP configuration row. For each row it builds a MailMessage from
 * the mail's own fields plus the configuration's default sender and recipient lists, sends it with
 * SmtpClient, and writes the outcome back to the row's status, tries and time columns. All of this
 * runs only when license_enhanced is set. A global setting read first decides whether credentials
 * get the decrypted password as text or the form made by ToUTF8StringConvert. The mail query keeps
 * one reader open on its connection for the whole loop, so password decryption and every status
 * update open connections of their own, while errorPosition records the last step reached so that
 * handlers can log it and pick a status update.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.ServiceProcess;
using System.Text;

namespace EvvaNia
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Handles every due mail in one pass. connectionstring is used for each connection opened
        /// here. database only fills the database fields of the W2ASMTP holder, because the SQL
        /// text names tables as dbo.&lt;table&gt;, so they resolve in the database that the
        /// connection string opens. Failures are caught at three levels: per address, per mail row,
        /// and around the whole query, so one bad address or row does not stop the others.
        /// </summary>
        private void actual_send_email(String connectionstring, String database)
        {
            // Id of the row being handled. It lives outside the loop so the send handler and the
            // per-mail handler can name the row in their update statements. A null id leaves 0,
            // and those updates then target smtpmailid = 0.
            int smtpmailid = 0;
            // Fields of the current mail row, set from their columns in the read steps below.
            // DBNull becomes an empty string, false or 0, so the later Trim and Length calls do
            // not meet null.
            String mailfrom;
            String mailto;
            String mailcc;
            String mailbcc;
            String subject;
            bool isbodyhtml;
            String body;
            String attachments;
            String hiddenAttachments;
            String name = string.Empty;
            // Fields of the configuration row joined to the mail, read from columns 13 to 19 and
            // 24.
            String server;
            int port;
            int authorisation;
            String username;
            String password = string.Empty;
            String certificate;
            // Configuration defaults. conffrom is the sender only when the mail's own from is
            // blank. confto, confcc and confbcc are added ahead of the mail's own lists, not in
            // place of them.
            String conffrom;
            String confto;
            String confcc;
            String confbcc;

            // Progress marker that starts at 1000 and is overwritten before each step. Handlers
            // log it to show where a failure happened. The send handler tests for exactly 1063 and
            // the per-mail handler for anything above 1009, so renumbering steps changes which
            // status update runs.
            int errorPosition = 1000;
            // Decrypted password after UTF-8 encoding and byte-to-char mapping. It goes into the
            // credentials only when the plain-password setting row is absent.
            String bytecharpassword = string.Empty;
            // Last SQL text built. The outer handler logs it, and the send handler may run it a
            // second time, so it is reassigned at each stage.
            String query = string.Empty;

            // Reader over the due mails. It stays open on dbConn for the whole loop, which is why
            // decryption and the status updates open dbConn2 and dbConn3 rather than reusing that
            // connection.
            SqlDataReader rdr;

            // Positions of '[' and ']' in an address, or of the last backslash and the last
            // underscore in an attachment path. Every parse below reuses them.
            int a_pos;
            int b_pos;
            // Shared scratch counter, used in turn for the setting row count, the inline
            // attachment number, the rows affected by an update, and the index of the disposal
            // loop.
            int count = 0;
            String attachmentfile;
            String address;
            // True only when exactly one row named smtpplainpassword exists. This method checks
            // only that the row is there and never reads its value.
            bool plainpasswordexists = false;
            // Byte length of the stored password from column 24, used to size the buffer for
            // column 18.
            int pwlength = 0;
            // Without license_enhanced the method ends here: nothing is read, sent or updated.
            if (license_enhanced)
            {
                // Declared outside the try so the catch can log the text.
                String settingquery = string.Empty;
                try
                {
                    using (SqlConnection dbConn = new SqlConnection(connectionstring))
                    {
                        dbConn.Open();
                        // count(*) counts the rows with that setting name. Exactly one sets
                        // plainpasswordexists, and zero or two or more leave it false. If the
                        // query fails, the catch logs it and the flag also stays false, so the
                        // byte-mapped password form is used.
                        settingquery = string.Format("SELECT count(*) from svg_ta_globalsettings where settingname = 'smtpplainpassword'");
                        global_log_to_file(settingquery, 8888, 4);
                        {
                            using (SqlCommand command = new SqlCommand(settingquery, dbConn))
                            {
                                count = Convert.ToInt32(command.ExecuteScalar());
                            }
                        }
                        if (count == 1) plainpasswordexists = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failure here only affects which password form is chosen; the mail run
                    // still goes on.
                    global_log_to_file(String.Format("Error in query: {0}: {1}", settingquery, ex.Message), 2399, 0);
                }

                // Covers building the query, the main connection and the reader. A failure at that
                // level is caught at the end and logged with errorPosition and the query text, and
                // that handler runs no update on any row.
                try
                {
                    // Holder for the database and table names; here it only supplies the
                    // String.Format arguments of the queries.
                    W2ASMTP w2asmtp = new W2ASMTP();

                    w2asmtp.smtpmaildatabase = database;
                    w2asmtp.smtpconfigurationdatabase = database;
                    w2asmtp.smtpconfigurationtable = "svg_ta_smtpconfigurations";
                    w2asmtp.smtpmailtable = "svg_ta_smtpmails";

                    // Builds the select list by position: 0 smtpmailid, 1 smtpconfigurationid, 2
                    // from, 3 to, 4 cc, 5 bcc, 6 subject, 7 isbodyhtml, 8 body, 9 status, 10
                    // tries, 11 attachments, 12 hiddenattachments. From the configuration table
                    // come 13 name, 14 server, 15 port, 16 authorisation, 17 username, 18
                    // password, 19 certificate, 20 from, 21 to, 22 cc, 23 bcc, and 24 the
                    // password's byte length. The reads below use these ordinals, so reordering or
                    // adding columns must keep them in step. The trailing comma joins this part to
                    // the next.
                    query = 
                          String.Format("Select dbo.{1}.smtpmailid,  dbo.{1}.smtpconfigurationid, dbo.{1}.[from], dbo.{1}.[to], " +
                          "dbo.{1}.cc, dbo.{1}.bcc, dbo.{1}.subject, dbo.{1}.isbodyhtml, dbo.{1}.body, dbo.{1}.status, dbo.{1}.tries " +
                          "  , dbo.{1}.attachments ,  dbo.{1}.hiddenattachments ,", 
                          w2asmtp.smtpmaildatabase, w2asmtp.smtpmailtable, w2asmtp.smtpconfigurationdatabase, w2asmtp.smtpconfigurationtable);
                    errorPosition = 1001;
                    // Keeps only rows with status 0 whose startdatetime has been reached.
                    // Authorisation 0 or 1 passes without credentials, and any other value needs a
                    // non-null username and password. server, port and the configuration's from
                    // must be non-null, so columns 14, 15 and 20 never take their DBNull branches
                    // for returned rows. isnull(DATALENGTH(...),0) gives 0 for a null password.
                    // There is no ORDER BY, so rows come in whatever order SQL Server returns.
                    query += String.Format("dbo.{3}.name, dbo.{3}.server, dbo.{3}.port, dbo.{3}.authorisation, " +
                        "dbo.{3}.username, dbo.{3}.password, dbo.{3}.certificate, dbo.{3}.[from], " +
                        "dbo.{3}.[to], dbo.{3}.cc, dbo.{3}.bcc, isnull(DATALENGTH(dbo.{3}.password),0)  from dbo.{1} inner join dbo.{3} " +
                        "on dbo.{1}.smtpconfigurationid = dbo.{3}.smtpconfigurationid where dbo.{1}.status = 0 and dbo.{1}.startdatetime <= getdate()" +
                        " and ((dbo.{3}.authorisation = 0 OR dbo.{3}.authorisation = 1) or (dbo.{3}.username is not null and " +
                        "dbo.{3}.password is not null)) and " +
                        " dbo.{3}.server is not null and dbo.{3}.port is not null and dbo.{3}.[from] is not null",
                        w2asmtp.smtpmaildatabase, w2asmtp.smtpmailtable, w2asmtp.smtpconfigurationdatabase, w2asmtp.smtpconfigurationtable);
                    errorPosition = 1002;
                    // Logs the full query text before it runs.
                    global_log_to_file(query, 840, 4);

                    // Main connection. The reader opened on it stays open until every row has been
                    // handled.
                    using (SqlConnection dbConn = new SqlConnection(connectionstring))
                    {
                        dbConn.Open();

                        using (SqlCommand cmd = new SqlCommand(query, dbConn))
                        {
                            errorPosition = 1005;
                            cmd.CommandType = CommandType.Text;

                            errorPosition = 1006;
                            // The reader uses default, non-sequential access, so columns can be
                            // read out of order, as column 24 is read before column 18 below.
                            rdr = cmd.ExecuteReader();

                            errorPosition = 1007;
                            // The first Read tests whether any row exists, and the do-while then
                            // handles that row and each one after it. With no due mail nothing
                            // below runs.
                            if (rdr.Read())
                            {
                                errorPosition = 1008;
                                do
                                {
                                    // The reads and the decryption are inside the per-mail try, so
                                    // a failure there ends this mail only, not the whole batch.
                                    try
                                    {
                                    // Each read step first sets errorPosition to its own number.
                                    // GetInt32, GetString and GetBoolean throw
                                    // InvalidCastException when the column's SQL type does not
                                    // match, and such a failure is then logged with the column it
                                    // happened at.
                                    errorPosition = 1009;
                                    if (rdr.IsDBNull(0))
                                        smtpmailid = 0;
                                    else
                                        smtpmailid = rdr.GetInt32(0);
                                    errorPosition = 1010;
                                    if (!rdr.IsDBNull(1))
                                        rdr.GetInt32(1);
                                    errorPosition = 1011;
                                    // The mail's own sender; when it is blank, the configuration
                                    // sender conffrom is used instead.
                                    if (rdr.IsDBNull(2))
                                        mailfrom = string.Empty;
                                    else
                                        mailfrom = rdr.GetString(2);
                                    errorPosition = 1012;
                                    if (rdr.IsDBNull(3))
                                        mailto = string.Empty;
                                    else
                                        mailto = rdr.GetString(3);
                                    errorPosition = 1013;
                                    if (rdr.IsDBNull(4))
                                        mailcc = string.Empty;
                                    else
                                        mailcc = rdr.GetString(4);
                                    errorPosition = 1014;
                                    if (rdr.IsDBNull(5))
                                        mailbcc = string.Empty;
                                    else
                                        mailbcc = rdr.GetString(5);
                                    errorPosition = 1015;
                                    if (rdr.IsDBNull(6))
                                        subject = string.Empty;
                                    else
                                        subject = rdr.GetString(6);
                                    errorPosition = 1016;
                                    // GetBoolean needs an SQL bit column here.
                                    if (rdr.IsDBNull(7))
                                        isbodyhtml = false;
                                    else
                                        isbodyhtml = rdr.GetBoolean(7);
                                    errorPosition = 1017;
                                    // Body as stored; its &apos; entities are replaced before it
                                    // is put on the message.
                                    if (rdr.IsDBNull(8))
                                        body = string.Empty;
                                    else
                                        body = rdr.GetString(8);
                                    errorPosition = 1018;
                                    if (!rdr.IsDBNull(9))
                                        rdr.GetInt32(9);
                                    errorPosition = 1019;
                                    if (!rdr.IsDBNull(10))
                                        rdr.GetInt32(10);
                                    errorPosition = 1020;
                                    // Semicolon-separated file paths, attached as visible
                                    // attachments.
                                    if (rdr.IsDBNull(11))
                                        attachments = string.Empty;
                                    else
                                        attachments = rdr.GetString(11);
                                    errorPosition = 1021;
                                    // Semicolon-separated file paths, attached inline with
                                    // generated content ids.
                                    if (rdr.IsDBNull(12))
                                        hiddenAttachments = string.Empty;
                                    else
                                        hiddenAttachments = rdr.GetString(12);
                                    errorPosition = 1022;
                                    if (rdr.IsDBNull(13))
                                        name = string.Empty;
                                    else
                                        name = rdr.GetString(13);
                                    errorPosition = 1023;
                                    // SMTP host. The query's non-null filter means the empty
                                    // branch is not taken for returned rows.
                                    if (rdr.IsDBNull(14))
                                        server = string.Empty;
                                    else
                                        server = rdr.GetString(14);
                                    errorPosition = 1024;
                                    // GetInt32 throws InvalidCastException if the column is not an
                                    // SQL int, which ends this mail through the per-mail handler.
                                    if (rdr.IsDBNull(15))
                                        port = 0;
                                    else
                                        port = rdr.GetInt32(15);
                                    errorPosition = 1025;
                                    // At the client setup below, codes 1 and 3 turn on SSL and
                                    // codes 2 and 3 add credentials.
                                    if (rdr.IsDBNull(16))
                                        authorisation = 0;
                                    else
                                        authorisation = rdr.GetInt32(16);
                                    errorPosition = 1026;
                                    if (rdr.IsDBNull(17))
                                        username = string.Empty;
                                    else
                                        username = rdr.GetString(17);
                                    errorPosition = 1027;
                                    // Read before column 18 because its value sizes the byte
                                    // buffer; default reader access allows this order.
                                    if (rdr.IsDBNull(24))
                                        pwlength = 0;
                                    else
                                        pwlength = rdr.GetInt32(24);
                                    errorPosition = 102711;
                                    // A null or zero-length stored password gives an empty text
                                    // password and skips decryption.
                                    if (rdr.IsDBNull(18) || pwlength==0)
                                        password = string.Empty;
                                    else
                                    {
                                        // The buffer has exactly DATALENGTH bytes, so GetBytes
                                        // copies the whole stored value from offset 0 in one call.
                                        byte[] passwordbytes = new byte[pwlength];
                                        rdr.GetBytes(18, 0, passwordbytes, 0, pwlength);
                                        // decrypt_password gets its own open connection because
                                        // the reader holds dbConn. dbConn2 is disposed as soon as
                                        // the call returns.
                                        using (SqlConnection dbConn2 = new SqlConnection(connectionstring))
                                        {
                                            dbConn2.Open();
                                            password = decrypt_password("reporting", dbConn2, passwordbytes, 1);
                                        }
                                        // Leading and trailing whitespace is removed from the
                                        // decrypted text before either password form is built.
                                        password = password.Trim();
                                        // UTF-8 bytes are mapped one byte per char. ASCII text
                                        // comes out unchanged, but 'é' encodes to 0xC3 0xA9 and
                                        // becomes the two chars 'Ã©', so the two password forms
                                        // differ only for non-ASCII passwords.
                                        bytecharpassword = ToUTF8StringConvert(Encoding.UTF8.GetBytes(password));
                                    }
                                    errorPosition = 1028;
                                    if (rdr.IsDBNull(19))
                                        certificate = string.Empty;
                                    else
                                        rdr.GetString(19);
                                    errorPosition = 1029;
                                    // Configuration sender. The query requires it to be non-null,
                                    // but it may still be blank.
                                    if (rdr.IsDBNull(20))
                                        conffrom = string.Empty;
                                    else
                                        conffrom = rdr.GetString(20);
                                    errorPosition = 1030;
                                    // Default To list from the configuration, added before the
                                    // mail's own To list.
                                    if (rdr.IsDBNull(21))
                                        confto = string.Empty;
                                    else
                                        confto = rdr.GetString(21);
                                    errorPosition = 1031;
                                    if (rdr.IsDBNull(22))
                                        confcc = string.Empty;
                                    else
                                        confcc = rdr.GetString(22);
                                    errorPosition = 1032;
                                    if (rdr.IsDBNull(23))
                                        confbcc = string.Empty;
                                    else
                                        confbcc = rdr.GetString(23);
                                    errorPosition = 1033;
                                        // A new client for each mail, so port, host, SSL and
                                        // credentials all come from this row's configuration.
                                        SmtpClient client = new SmtpClient();
                                        errorPosition = 1034;
                                        // The query excludes a null port and server, so these are
                                        // the configuration's stored values.
                                        client.Port = port;
                                        errorPosition = 1035;
                                        client.Host = server;
                                        errorPosition = 1037;
                                        /* Determine Authorization */
                                        //					 * 0 = Normal (Anonymous)  
                                        //					 * 1 = Secure Sockets Layer ( SSL ) 
                                        //					 *	2 = Credentials (User Authorization required) 
                                        //					 * 3 = SSL plus User Authorization
                                        if (authorisation == 1 || authorisation == 3)
                                            client.EnableSsl = true;
                                        else
                                            client.EnableSsl = false;

                                        // Credentials are set only for codes 2 and 3. With the SSL
                                        // test above, code 3 gets both, and any value outside 0 to
                                        // 3 gets neither.
                                        if (authorisation == 2 || authorisation == 3)
                                        {
                                            errorPosition = 11037;
                                            // The setting picks the password form: with the
                                            // setting row present the decrypted, trimmed text is
                                            // used, otherwise the byte-mapped form.
                                            if (!plainpasswordexists)
                                            {
                                                client.Credentials = new NetworkCredential(username, bytecharpassword);
                                                // The format string has only {0}, so the password
                                                // argument is not inserted. The log shows the
                                                // username followed by fixed mask characters, and
                                                // the same holds for the other branch.
                                                global_log_to_file(String.Format("username = {0} utf8 password ????????? ", username, bytecharpassword), 3356, 4);
                                            }
                                            else
                                            {
                                                client.Credentials = new NetworkCredential(username, password);
                                                global_log_to_file(String.Format("username = {0} plain password ********** ", username, password), 3357, 4);
                                            }

                                        }
                                        else
                                        {
                                            // Mono's SmtpClient has no default credentials and refuses the setting.
                                            try { client.UseDefaultCredentials = true; } catch (NotImplementedException) { }
                                            errorPosition = 11041;
                                        }
                                        errorPosition = 1038;
                                        // One message per row. Its attachments are disposed in the
                                        // finally block after the send attempt.
                                        MailMessage msg = new MailMessage();

                                        errorPosition = 1039;
                                        // Sender parsing: the text between the first '[' and the
                                        // first ']' is the address, the text before '[' is the
                                        // display name, and both are trimmed. For 'Sales [addr]',
                                        // a_pos is 6 and b_pos is 11, which splits it into 'addr'
                                        // and 'Sales'. At least one character must sit between the
                                        // brackets, otherwise the whole string goes to
                                        // MailAddress. There is no local catch, so an invalid
                                        // address ends the mail in the per-mail handler.
                                        if (mailfrom.Trim().Length > 0)
                                        {
                                            a_pos = mailfrom.IndexOf("[");
                                            b_pos = mailfrom.IndexOf("]");
                                            if ((a_pos >= 0) && (b_pos >= 0) && (b_pos > (a_pos + 1)))
                                            {
                                                errorPosition = 1040;
                                                MailAddress mailaddress = new MailAddress(mailfrom.Substring(a_pos + 1, b_pos - a_pos - 1).Trim(), mailfrom.Substring(0, a_pos).Trim());
                                                errorPosition = 1041;
                                                msg.From = mailaddress;
                                            }
                                            else
                                            {
                                                errorPosition = 1042;
                                                MailAddress mailaddress = new MailAddress(mailfrom);
                                                errorPosition = 1043;
                                                msg.From = mailaddress;
                                            }
                                            errorPosition = 1044;

                                        }
                                        else
                                        {
                                            errorPosition = 1045;
                                            // Fallback sender from the configuration, parsed the
                                            // same way. A blank value makes MailAddress throw,
                                            // which ends this mail through the per-mail handler.
                                            a_pos = conffrom.IndexOf("[");
                                            b_pos = conffrom.IndexOf("]");
                                            if ((a_pos >= 0) && (b_pos >= 0) && (b_pos > (a_pos + 1)))
                                            {
                                                errorPosition = 1046;
                                                MailAddress mailaddress = new MailAddress(
                                                  conffrom.Substring(a_pos + 1, b_pos - a_pos - 1).Trim(),
                                                  conffrom.Substring(0, a_pos).Trim());
                                                errorPosition = 1047;
                                                msg.From = mailaddress;
                                            }
                                            else
                                            {
                                                errorPosition = 1048;
                                                MailAddress mailaddress = new MailAddress(conffrom);
                                                errorPosition = 1049;
                                                msg.From = mailaddress;
                                            }
                                        }
                                        errorPosition = 1050;
                                        msg.IsBodyHtml = isbodyhtml;
                                        errorPosition = 1051;
                                        // "&apos;" entities in the stored body are turned back
                                        // into apostrophes before sending.
                                        msg.Body = body.Replace("&apos;", "'");
                                        errorPosition = 1052;
                                        msg.Subject = subject;
                                        errorPosition = 1053;
                                        // Recipient lists are separated by semicolons, and each
                                        // entry is plain or written as 'Name [addr]'. Each entry
                                        // is added on its own, and a bad one is logged and skipped
                                        // so the rest still go. For 'a[x];b[y];' (length 10), the
                                        // first ';' at 4 gives 'a[x]' and the next start is 5. The
                                        // ';' at 9 is the last character, so 'b[y]' is added and
                                        // the loop stops without an empty entry. With 'x;;y' the
                                        // middle entry is empty, MailAddress throws on it, and
                                        // that is logged.
                                        if (confto.Trim().Length > 0)
                                        {
                                            errorPosition = 1054;
                                            int segmentstart = 0;
                                            int separatorpos;

                                            do
                                            {
                                                if ((separatorpos = confto.IndexOf(";", segmentstart)) > 0)
                                                {
                                                    address = confto.Substring(segmentstart, separatorpos - segmentstart);
                                                }
                                                else
                                                {
                                                    address = confto.Substring(segmentstart).Trim();
                                                }
                                                a_pos = address.IndexOf("[");
                                                b_pos = address.IndexOf("]");
                                                try
                                                {
                                                    if ((a_pos >= 0) && (b_pos >= 0) && (b_pos > (a_pos + 1)))
                                                    {
                                                        MailAddress mailaddress = new MailAddress(
                                                          address.Substring(a_pos + 1, b_pos - a_pos - 1).Trim(),
                                                          address.Substring(0, a_pos).Trim());
                                                        msg.To.Add(mailaddress);
                                                    }
                                                    else
                                                    {
                                                        MailAddress mailaddress = new MailAddress(address);
                                                        msg.To.Add(mailaddress);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    global_log_to_file(String.Format("Error trying to add emailaddress {0} (to) : error {1}", address, ex.Message), 842, 0);
                                                }

                                                if ((separatorpos > 0) && (separatorpos != (confto.Length - 1)))
                                                    segmentstart = separatorpos + 1;
                                                else
                                                    break;
                                            }
                                            while (true);
                                        }
                                        // The mail's own To entries are added after the
                                        // configuration's, into the same To collection, so both
                                        // sets receive the message.
                                        if (mailto.Trim().Length > 0)
                                        {
                                            errorPosition = 1055;
                                            int segmentstart = 0;
                                            int separatorpos;

                                            do
                                            {
                                                if ((separatorpos = mailto.IndexOf(";", segmentstart)) > 0)
                                                {
                                                    address = mailto.Substring(segmentstart, separatorpos - segmentstart);
                                                }
                                                else
                                                {
                                                    address = mailto.Substring(segmentstart).Trim();
                                                }
                                                a_pos = address.IndexOf("[");
                                                b_pos = address.IndexOf("]");
                                                try
                                                {
                                                    if ((a_pos >= 0) && (b_pos >= 0) && (b_pos > (a_pos + 1)))
                                                    {
                                                        MailAddress mailaddress = new MailAddress(
                                                          address.Substring(a_pos + 1, b_pos - a_pos - 1).Trim(),
                                                          address.Substring(0, a_pos).Trim());
                                                        msg.To.Add(mailaddress);
                                                    }
                                                    else
                                                    {
                                                        MailAddress mailaddress = new MailAddress(address);
                                                        msg.To.Add(mailaddress);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    global_log_to_file(String.Format("Error trying to add emailaddress (toconf) {0} : error {1}", address, ex.Message), 850, 0);
                                                }
                                                if ((separatorpos > 0) && (separatorpos != (mailto.Length - 1)))
                                                    segmentstart = separatorpos + 1;
                                                else
                                                    break;
                                            }
                                            while (true);
                                        }
                                        // CC list: the configuration's entries first, then the
                                        // mail's own below, parsed the same way.
                                        if (confcc.Trim().Length > 0)
                                        {
                                            errorPosition = 1056;
                                            int segmentstart = 0;
                                            int separatorpos;

                                            do
                                            {
                                                if ((separatorpos = confcc.IndexOf(";", segmentstart)) > 0)
                                                {
                                                    address = confcc.Substring(segmentstart, separatorpos - segmentstart);
                                                }
                                                else
                                                {
                                                    address = confcc.Substring(segmentstart).Trim();
                                                }
                                                a_pos = address.IndexOf("[");
                                                b_pos = address.IndexOf("]");
                                                try
                                                {
                                                    if ((a_pos >= 0) && (b_pos >= 0) && (b_pos > (a_pos + 1)))
                                                    {
                                                        MailAddress mailaddress = new MailAddress(
                                                          address.Substring(a_pos + 1, b_pos - a_pos - 1).Trim(),
                                                          address.Substring(0, a_pos).Trim());
                                                        msg.CC.Add(mailaddress);
                                                    }
                                                    else
                                                    {
                                                        MailAddress mailaddress = new MailAddress(address);
                                                        msg.CC.Add(mailaddress);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    global_log_to_file(String.Format("Error trying to add emailaddress {0} (cc) : error {1}", address, ex.Message), 860, 0);
                                                }
                                                if ((separatorpos > 0) && (separatorpos != (confcc.Length - 1)))
                                                    segmentstart = separatorpos + 1;
                                                else
                                                    break;
                                            }
                                            while (true);
                                        }
                                        // The mail's own CC entries, added after the
                                        // configuration's into the same CC collection.
                                        if (mailcc.Trim().Length > 0)
                                        {
                                            errorPosition = 1057;
                                            int segmentstart = 0;
                                            int separatorpos;

                                            do
                                            {
                                                if ((separatorpos = mailcc.IndexOf(";", segmentstart)) > 0)
                                                {
                                                    address = mailcc.Substring(segmentstart, separatorpos - segmentstart);
                                                }
                                                else
                                                {
                                                    address = mailcc.Substring(segmentstart).Trim();
                                                }
                                                a_pos = address.IndexOf("[");
                                                b_pos = address.IndexOf("]");
                                                try
                                                {
                                                    if ((a_pos >= 0) && (b_pos >= 0) && (b_pos > (a_pos + 1)))
                                                    {
                                                        MailAddress mailaddress = new MailAddress(
                                                          address.Substring(a_pos + 1, b_pos - a_pos - 1).Trim(),
                                                          address.Substring(0, a_pos).Trim());
                                                        msg.CC.Add(mailaddress);
                                                    }
                                                    else
                                                    {
                                                        MailAddress mailaddress = new MailAddress(address);
                                                        msg.CC.Add(mailaddress);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    global_log_to_file(String.Format("Error trying to add emailaddress (ccconf) {0} : error {1}", address, ex.Message), 871, 0);
                                                }
                                                if ((separatorpos > 0) && (separatorpos != (mailcc.Length - 1)))
                                                    segmentstart = separatorpos + 1;
                                                else
                                                    break;
                                            }
                                            while (true);
                                        }
                                        // BCC list: the configuration's entries first, then the
                                        // mail's own below, parsed the same way.
                                        if (confbcc.Trim().Length > 0)
                                        {
                                            errorPosition = 1058;
                                            int segmentstart = 0;
                                            int separatorpos;

                                            do
                                            {
                                                if ((separatorpos = confbcc.IndexOf(";", segmentstart)) > 0)
                                                {
                                                    address = confbcc.Substring(segmentstart, separatorpos - segmentstart);
                                                }
                                                else
                                                {
                                                    address = confbcc.Substring(segmentstart).Trim();
                                                }
                                                a_pos = address.IndexOf("[");
                                                b_pos = address.IndexOf("]");
                                                try
                                                {
                                                    if ((a_pos >= 0) && (b_pos >= 0) && (b_pos > (a_pos + 1)))
                                                    {
                                                        MailAddress mailaddress = new MailAddress(
                                                          address.Substring(a_pos + 1, b_pos - a_pos - 1).Trim(),
                                                          address.Substring(0, a_pos).Trim());
                                                        msg.Bcc.Add(mailaddress);
                                                    }
                                                    else
                                                    {
                                                        MailAddress mailaddress = new MailAddress(address);
                                                        msg.Bcc.Add(mailaddress);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    global_log_to_file(String.Format("Error trying to add emailaddress {0} (bcc) : error {1}", address, ex.Message), 871, 0);
                                                }
                                                if ((separatorpos > 0) && (separatorpos != (confbcc.Length - 1)))
                                                    segmentstart = separatorpos + 1;
                                                else
                                                    break;
                                            }
                                            while (true);
                                        }
                                        // The mail's own BCC entries, added after the
                                        // configuration's into the same Bcc collection.
                                        if (mailbcc.Trim().Length > 0)
                                        {
                                            errorPosition = 1059;
                                            int segmentstart = 0;
                                            int separatorpos;

                                            do
                                            {
                                                if ((separatorpos = mailbcc.IndexOf(";", segmentstart)) > 0)
                                                {
                                                    address = mailbcc.Substring(segmentstart, separatorpos - segmentstart);
                                                }
                                                else
                                                {
                                                    address = mailbcc.Substring(segmentstart).Trim();
                                                }
                                                a_pos = address.IndexOf("[");
                                                b_pos = address.IndexOf("]");
                                                try
                                                {
                                                    if ((a_pos >= 0) && (b_pos >= 0) && (b_pos > (a_pos + 1)))
                                                    {
                                                        MailAddress mailaddress = new MailAddress(
                                                          address.Substring(a_pos + 1, b_pos - a_pos - 1).Trim(),
                                                          address.Substring(0, a_pos).Trim());
                                                        msg.Bcc.Add(mailaddress);
                                                    }
                                                    else
                                                    {
                                                        MailAddress mailaddress = new MailAddress(address);
                                                        msg.Bcc.Add(mailaddress);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    global_log_to_file(String.Format("Error trying to add emailaddress (bccconf) {0} : error {1}", address, ex.Message), 872, 0);
                                                }
                                                if ((separatorpos > 0) && (separatorpos != (mailbcc.Length - 1)))
                                                    segmentstart = separatorpos + 1;
                                                else
                                                    break;
                                            }
                                            while (true);
                                        }
                                        errorPosition = 1060;
                                        // Hidden attachments become inline parts numbered in list
                                        // order: the first gets ContentId w2apict1, the second
                                        // w2apict2, so an HTML body can point at them with cid:
                                        // references. count is reset to 0 first because it still
                                        // holds an earlier value. Attachment opens the file at
                                        // once, so a missing path throws. The catch then drops
                                        // that file and every later hidden one without logging,
                                        // while earlier ones stay and the mail is still sent.
                                        try
                                        {
                                            count = 0;
                                            if (hiddenAttachments.Length > 0)
                                            {
                                                int segmentstart = 0;
                                                int separatorpos;

                                                do
                                                {
                                                    if ((separatorpos = hiddenAttachments.IndexOf(";", segmentstart)) > 0)
                                                    {
                                                        attachmentfile = hiddenAttachments.Substring(segmentstart, separatorpos - segmentstart);
                                                    }
                                                    else
                                                    {
                                                        attachmentfile = hiddenAttachments.Substring(segmentstart);
                                                    }

                                                    count++;
                                                    Attachment attachment = new Attachment(attachmentfile);
                                                    attachment.ContentId = string.Format("w2apict{0}", count);
                                                    attachment.ContentDisposition.Inline = true;
                                                    msg.Attachments.Add(attachment);

                                                    if ((separatorpos > 0) && (separatorpos != (hiddenAttachments.Length - 1)))
                                                        segmentstart = separatorpos + 1;
                                                    else
                                                        break;
                                                }
                                                while (true);
                                            }
                                        }
                                        catch
                                        {

                                        }
                                        errorPosition = 1061;
                                        // Visible attachments get a display name from the path:
                                        // the text between the last backslash and the last
                                        // underscore, plus .pdf. For dir\Report_17.dat, a_pos is 3
                                        // and b_pos is 10, so the name is Report.pdf. With no
                                        // backslash, or no underscore after the last one, the
                                        // Attachment keeps its default name. A failure logs 'Error
                                        // before smtp' and skips the rest of the list, and the
                                        // mail is still sent.
                                        try
                                        {
                                            if (attachments.Length > 0)
                                            {
                                                int segmentstart = 0;
                                                int separatorpos;

                                                do
                                                {
                                                    if ((separatorpos = attachments.IndexOf(";", segmentstart)) > 0)
                                                    {
                                                        attachmentfile = attachments.Substring(segmentstart, separatorpos - segmentstart);
                                                    }
                                                    else
                                                    {
                                                        attachmentfile = attachments.Substring(segmentstart);
                                                    }
                                                    Attachment attachment = new Attachment(attachmentfile);
                                                    a_pos = attachmentfile.LastIndexOf("\\");
                                                    b_pos = attachmentfile.LastIndexOf("_");
                                                    if ((a_pos >= 0) && (b_pos >= 0) && (b_pos > a_pos))
                                                    {
                                                        attachment.Name = string.Format("{0}.pdf", attachmentfile.Substring(a_pos + 1, b_pos - a_pos - 1));
                                                    }
                                                    msg.Attachments.Add(attachment);

                                                    if ((separatorpos > 0) && (separatorpos != (attachments.Length - 1)))
                                                        segmentstart = separatorpos + 1;
                                                    else
                                                        break;
                                                }
                                                while (true);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            global_log_to_file(String.Format("Error before smtp : {0}", ex.Message), 526, 0);
                                        }
                                        errorPosition = 1062;
                                        msg.Body = body.Replace("&apos;", "'");
                                        // This is the marker the send handler tests for. It stays
                                        // set through the send, and only the success update moves
                                        // it on to 1067 and later, so a failed update can be told
                                        // apart from a failed send.
                                        errorPosition = 1063;
                                        try
                                        {
                                            global_log_to_file(msg.Body, 556, 4);
                                            // Synchronous send. On success the row gets status 10,
                                            // one more try and the current statusdatetime. With no
                                            // recipients at all, Send throws
                                            // InvalidOperationException, which carries no reply
                                            // code, so the handler below takes the retry branch.
                                            client.Send(msg);
                                            // Only {1}, the table, and {2}, the id, appear in the
                                            // text. smtpmailid is an int, so it goes in as digits.
                                            query = String.Format("update [dbo].[{1}] set status = '10' , tries = tries + 1, statusdatetime = getdate() where smtpmailid = {2}",
                                                w2asmtp.smtpmaildatabase, w2asmtp.smtpmailtable, smtpmailid);

                                            errorPosition = 1067;
                                            // A separate connection, because dbConn still holds
                                            // the open reader.
                                            using (SqlConnection dbConn3 = new SqlConnection(connectionstring))
                                            {
                                                errorPosition = 1068;
                                                dbConn3.Open();

                                                errorPosition = 1069;
                                                using (SqlCommand cmdDummy = new SqlCommand(query, dbConn3))
                                                {
                                                    errorPosition = 1070;
                                                    cmdDummy.CommandType = CommandType.Text;

                                                    errorPosition = 1071;
                                                    // A row count other than 1 replaces query with a
                                                    // message text; nothing is logged on this path.
                                                    count = cmdDummy.ExecuteNonQuery();
                                                    if (count != 1)
                                                    {
                                                        errorPosition = 1072;
                                                        query = String.Format("Update returned {0} rows affected.", count);
                                                    }
                                                }

                                                errorPosition = 1073;
                                                dbConn3.Close();

                                                errorPosition = 1074;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logs the send or update failure before the status
                                            // decision is made.
                                            global_log_to_file(ex.Message, 912, 0);
                                            // Starts as retryable; only a reply code of 510 or
                                            // more turns it off.
                                            bool erroractionshouldnotstop = true;
                                            try
                                            {
                                                // The server's reply code decides: 510 or more,
                                                // such as 550 or 552, marks the failure as
                                                // permanent. A failure without a reply, such as a
                                                // refused or lost connection, has no code, so
                                                // digits of an address or port in its text do not
                                                // count and the mail is retried.
                                                if (ex is SmtpException && (int)((SmtpException)ex).StatusCode >= 510)
                                                    erroractionshouldnotstop = false;
                                            }
                                            catch (Exception ex2)
                                            {
                                                // A failure while testing the code is only logged,
                                                // and the mail is then treated as retryable.
                                                global_log_to_file(ex2.Message, 4912, 0);
                                            }
                                            // The CASE tests tries before this update adds one.
                                            // Retries continue while the stored count is 0 to 4,
                                            // which gives six attempts at most before status 11.
                                            // Both branches push startdatetime one hour ahead.
                                            // Status 12 marks a failure found by the reply code.
                                            // Past 1063 Send went through and only the status 10
                                            // update failed; query still holds that update and it
                                            // is run again below, so the mail is not sent twice.
                                            if (errorPosition == 1063 && erroractionshouldnotstop)
                                                query = String.Format("update [dbo].[{1}] set status = case when tries < 5 then 0 else 11 end , tries = tries + 1, startdatetime = dateadd(hour, 1, getdate()) where smtpmailid = {2}",
                                                    w2asmtp.smtpmaildatabase, w2asmtp.smtpmailtable, smtpmailid);
                                            else if (errorPosition == 1063)
                                                query = String.Format("update [dbo].[{1}] set status = 12 , tries = tries + 1, startdatetime = dateadd(hour, 1, getdate()) where smtpmailid = {2}",
                                                    w2asmtp.smtpmaildatabase, w2asmtp.smtpmailtable, smtpmailid);

                                            // Runs the chosen update on a fresh connection. If
                                            // this update throws, the finally below still disposes
                                            // the attachments and sets errorPosition to 1064 and
                                            // then 1065. The per-mail handler then logs 1065 and
                                            // runs its 30-minute reschedule update.
                                            errorPosition = 1067;
                                            using (SqlConnection dbConn3 = new SqlConnection(connectionstring))
                                            {
                                                errorPosition = 1068;
                                                dbConn3.Open();

                                                errorPosition = 1069;
                                                using (SqlCommand cmdDummy = new SqlCommand(query, dbConn3))
                                                {
                                                    errorPosition = 1070;
                                                    cmdDummy.CommandType = CommandType.Text;

                                                    errorPosition = 1071;
                                                    count = cmdDummy.ExecuteNonQuery();
                                                    if (count != 1)
                                                    {
                                                        errorPosition = 1072;
                                                        query = String.Format("Update returned {0} rows affected.", count);
                                                        // Logs a count other than 1, such as 0 when no row
                                                        // has this smtpmailid.
                                                        global_log_to_file(query, 67, 0);
                                                    }
                                                }

                                                errorPosition = 1073;
                                                dbConn3.Close();

                                                errorPosition = 1074;
                                            }



                                        }
                                        finally
                                        {
                                        // Runs after every send attempt whatever its outcome;
                                        // errors during disposal are ignored.
                                        errorPosition = 1064;
                                        try
                                        {
                                            errorPosition = 1065;
                                            // Disposing the attachments releases their open file
                                            // streams whether the send succeeded or failed, also
                                            // when the status update above throws.
                                            for (count = 0; count < msg.Attachments.Count; count++)
                                            {
                                                msg.Attachments[count].Dispose();
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        }

                                        // Marks the row as finished without any error reaching the
                                        // per-mail handler.
                                        errorPosition = 1066;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure while reading, building or sending the message is
                                        // logged with the last errorPosition reached, and the loop
                                        // moves on to the next mail.
                                        global_log_to_file(String.Format("Error in smtp part position {0} reason: {1} inner {2}", errorPosition, ex.Message, ex.InnerException), 870, 0);
                                        // Once this row's id is read (past 1009), the mail is put
                                        // back for a later try.
                                        if (errorPosition > 1009)
                                        {
                                            // 2000 tags a failure of the reschedule update itself
                                            // in the log below.
                                            errorPosition = 2000;
                                            try
                                            {
                                                using (SqlConnection dbConn3 = new SqlConnection(connectionstring))
                                                {
                                                    dbConn3.Open();
                                                    // Puts the mail back to status 0, counts the
                                                    // attempt, stamps statusdatetime and holds the mail
                                                    // back 30 minutes. This update sets status 0
                                                    // whatever tries holds, so such a row is picked up
                                                    // again after each delay. For example, a blank
                                                    // sender with a blank configuration sender fails at
                                                    // 1048 on each pass and is rescheduled each time.
                                                    query = String.Format("update [dbo].[{1}] set status = '0' , tries = tries + 1, statusdatetime = getdate(), startdatetime = dateadd(mi, 30, getdate()) where smtpmailid = {2}",
                                                        w2asmtp.smtpmaildatabase, w2asmtp.smtpmailtable, smtpmailid);

                                                    using (SqlCommand cmdDummy = new SqlCommand(query, dbConn3))
                                                    {
                                                        cmdDummy.CommandType = CommandType.Text;

                                                        count = cmdDummy.ExecuteNonQuery();
                                                        if (count != 1)
                                                        {
                                                            query = String.Format("Update returned {0} rows affected.", count);
                                                        }
                                                    }

                                                    dbConn3.Close();
                                                }
                                            }
                                            catch (Exception ex2)
                                            {
                                                // The failure is only logged, and the row stays as
                                                // it was before this update.
                                                global_log_to_file(String.Format("Error in smtp part position {0} reason: {1} inner {2}", errorPosition, ex2.Message, ex2.InnerException), 880, 0);
                                            }
                                        }
                                    }

                                    // 1075 marks the end of a row; if the next Read throws, the
                                    // outer handler logs this value.
                                    errorPosition = 1075;
                                }
                                while (rdr.Read());
                                errorPosition = 1076;
                            }
                            // Closes the reader once every row has been handled; dbConn is
                            // disposed when its using block ends.
                            rdr.Close();
                            errorPosition = 1077;
                        }
                        errorPosition = 1079;
                        errorPosition = 1080;
                    }
                }
                catch (Exception ex)
                {
                    // Logs the last errorPosition and then whatever query last held: the select,
                    // an update, or a rows-affected message.
                    global_log_to_file(String.Format("Error in sending smtp position {0} reason: {1}", errorPosition, ex.Message), 880, 0);
                    global_log_to_file(query, 881, 0);
                }
            }
        }

        /// <summary>
        /// Maps each byte to the char with the same code, 0 to 255, one char per byte, so the
        /// result has as many chars as the input has bytes. Bytes 0x41 0xC3 0xA9 give 'AÃ©', and an
        /// empty array gives an empty string. The string is built by repeated concatenation.
        /// </summary>
        private string ToUTF8StringConvert(byte[] bytes)
        {
            string result = string.Empty;
            foreach (byte b in bytes)
            {
                // (Char)b widens the byte unchanged to a UTF-16 code unit. No decoding happens, so
                // the bytes of a multi-byte UTF-8 sequence stay separate chars.
                result = result + (Char)b;
            }
            return result;
        }
    }
}
