/*
 * Answers HTTP calls about telephony queue calls: each request carries a rid value, a numeric
 * function code and call data in the query string, and gets back a small HTML body of tags.
 * Page_Load checks the rid, then runs the branch that matches the function code. Each branch opens
 * its own SQL Server connection and calls stored procedures for the call. Queue activation is
 * gated by a license check whose result is cached per queue and per day in Application state.
 * Function 4 can look up the caller's name over LDAP. Several branches pass their open connection
 * to check_for_usercall to record a per-user call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Text;

namespace ASP
{
/// <summary>
/// Page class behind the endpoint. It keeps no instance fields, so a request's state lives in
/// Page_Load's locals, the query string and the shared Application dictionary.
/// </summary>
[System.Runtime.CompilerServices.CompilerGlobalScope()]
public class ecrvg_aspx : System.Web.UI.Page
{
    /// <summary>
    /// Handles one request from start to end. It reads and parses every query parameter up front,
    /// so a branch can use any value whether or not that function needs it. It then compares rid
    /// and runs only the block whose function code matches. Every reply is written with
    /// Response.Write as a tiny HTML document. An error inside a matched branch is written back as
    /// an Error body. An error outside the branches, such as in logging or in reading the
    /// connection string, is only logged and sends no body.
    /// </summary>
    private void Page_Load(object sender, EventArgs e)
    {
        // This is the page to handle the webcalls for ECR and ECRBasic
        string returnstring = string.Empty;
        // The x-prefixed strings hold raw query-string values exactly as sent. A string is null
        // when its parameter is absent, and several of them go straight into stored-procedure
        // parameters or reply tags without any change.
        string xrid;
        string xfunction;
        string xvolgnr;
        string xcallid;
        string xqueuenameid;
        string xcalled;
        string xwantedphone;
        string xpriorityorderby;
        string xcalling;
        string xcallingpartyname;
        string xresult;
        string xworkphone;
        string xdeactivatemode;
        string xconnecteduserid;
        string xconnectedusername;

        // Numeric counterparts of the query values. A value filled by int.TryParse stays 0 when
        // its parameter is missing or not a whole number, so a bad callid is sent to the database
        // as 0 instead of raising an error.
        int callid;
        int function;
        int volgnr;
        int priorityorderby;
        int result;
        int deactivatemode;
        // actualqueueid and queueid start at 0 because only function 0 assigns them. The LDAP
        // setting queries later pass queueid as an extra format argument that their SQL text never
        // uses.
        int actualqueueid = 0;
        int queueid = 0;
        int ringtime;
        int language;
        string holdmusic;
        int rankannouncement;
        int offercallback;
        int callbackinterval;
        string callbackconnectto;
        string callbackannouncement;
        int connecteduserid;
        // Decides whether function 0 queries the database for the license or trusts today's cached
        // stamp. It is always reassigned before it is read.
        bool needtocheckforlicense = false;
        string sqlexpression = string.Empty;
        // LDAP connection settings and lookup results, used only when function 4 is called with
        // ldap=1 and the global ldapenableldap setting equals 1. They are read from
        // svg_ta_globalsettings rows.
        string ldapserver;
        string ldapsearchstring;
        int ldapport;
        int ldapauthorisation;
        string ldapusername;
        string ldappassword;
        int ldap;
        string ldap_org;
        string ldap_dc;
        string ldap_company;
        string ldap_cn;

        // check if the correct secret on the webpage
        xrid = Request.QueryString["rid"];
        xfunction = Request.QueryString["function"];
        // TryParse leaves function at 0 when the parameter is missing or malformed. A request with
        // no function code therefore runs the queue-activation branch.
        int.TryParse(xfunction, out function);
        xvolgnr = Request.QueryString["volgnr"];
        int.TryParse(xvolgnr, out volgnr);
        xcallid = Request.QueryString["callid"];
        int.TryParse(xcallid, out callid);
        xcalled = Request.QueryString["called"];
        xqueuenameid = Request.QueryString["queuenameid"];
        xwantedphone = Request.QueryString["wantedphone"];
        xpriorityorderby = Request.QueryString["priority"];
        int.TryParse(xpriorityorderby, out priorityorderby);
        xcalling = Request.QueryString["calling"];
        xcallingpartyname = Request.QueryString["callingpartyname"];
        xresult = Request.QueryString["result"];
        int.TryParse(xresult, out result);
        xworkphone = Request.QueryString["tel"];
        xdeactivatemode = Request.QueryString["deactivatemode"];
        xconnecteduserid = Request.QueryString["connecteduserid"];
        // deactivatemode is passed only to svg_sp_waitforuser in function 4. A missing or invalid
        // value becomes 0.
        int.TryParse(xdeactivatemode, out deactivatemode);
        // Convert.ToInt32 returns 0 for a null string but throws on text that is not a number. The
        // catch turns both a missing and a malformed connecteduserid into 0, so functions 2 and 12
        // still run.
        try
        {
            xconnecteduserid = Request.QueryString["connecteduserid"];
            connecteduserid = Convert.ToInt32(xconnecteduserid);
        }
        catch
        {
            connecteduserid = 0;
        }
        // Sent as @connectedusername by functions 2 and 12. check_for_usercall reads the same
        // query parameter again on its own.
        xconnectedusername = Request.QueryString["connectedusername"];

        // Outer guard. Exceptions here are logged with their message only and no response body is
        // written, so the caller gets an empty reply.
        try
        {
            // proces the calls to this webpage
            string logurl = String.IsNullOrEmpty(xrid) ? Convert.ToString(Request.Url) : Convert.ToString(Request.Url).Replace(xrid, "******");
            // Masks every occurrence of the rid value in the URL before the URL is logged. For
            // rid=abc the logged URL shows rid=****** in its place. When rid is empty, no Replace
            // runs, because Replace with an empty search string throws.
            VGglobal.global_log_to_file("ecr", logurl, 10, 4);
            // Connection string for the "ecr" section, read once per request. Each function branch
            // opens its own SqlConnection with it.
            string datasource = VGglobal.get_registry_generalconnectionstring("ecr");

            // Only an exact, case-sensitive match of rid unlocks any function. Any other value,
            // including a missing rid, gets the fixed rejection body below and touches no
            // database.
            if (xrid == "<rid-secret>")
            {
                // Inner guard for all function branches. Any exception from SQL, a conversion or
                // LDAP setup is written back to the caller as an Error body that holds the full
                // exception text.
                try
                {
                    VGglobal.global_log_to_file("ecr", String.Format("Entering correct rid {0}", logurl), 12, 4);
                    // Queue activation. It checks that the queue may take calls and inserts the
                    // call through svg_sp_insertintoqueue. It answers OK with the queue's
                    // settings, or NoLicense.
                    if (function == 0) // an activation of the queue
                    {
                        DateTime nu;
                        string today;
                        string licensekeyapp;
                        needtocheckforlicense = false;
                        // Defaults used in the reply when the stored procedure is not run. The
                        // procedure's outputs replace them when it is run.
                        ringtime = 20;
                        language = 0;
                        holdmusic = string.Empty;
                        actualqueueid = 0;
                        offercallback = 0;
                        rankannouncement = 1;
                        // Unlike the TryParse fields, this throws on non-numeric text, which ends
                        // in the Error reply. A missing queuenameid converts to 0.
                        queueid = Convert.ToInt32(xqueuenameid);
                        // Application key shared by all requests for the same queue; queue 7 uses
                        // "License_7". It holds the date text of the last successful license
                        // check.
                        string licenseappkey = string.Format("License_{0}", queueid);
                        try
                        {
                            // Application state returns null for a key never set, and
                            // Convert.ToString turns that into an empty string, which never
                            // matches today's text.
                            licensekeyapp = Convert.ToString(Application[licenseappkey]);
                        }
                        catch (Exception exc)
                        {
                            VGglobal.global_log_to_file("ecr", String.Format("Licenseinfo error {0}", exc.Message), 12, 0);
                            licensekeyapp = "";
                        }
                        nu = System.DateTime.Now;
                        // Builds the date text as month-year-day without padding. On day 3 of
                        // month 11 in year 2024 it is "11-2024-3". It changes at midnight, so a
                        // cached license stamp is valid only for the calendar day it was written.
                        today = String.Format("{0}-{1}-{2}", nu.Month, nu.Year, nu.Day);
                        // check if somebody tried to get the session variable, if so do the licensecheck in any case
                        if (licensekeyapp == today && nu.Second != 15 && nu.Second != 45 && nu.Second != 21)
                            needtocheckforlicense = false;
                        else
                            needtocheckforlicense = true;
                        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection(datasource))
                        {
                            Connection.Open();
                            int number_active = 0;
                            // Full check. First it confirms that exactly one active row exists for
                            // this queue id; any other count, including 0, leaves number_active at
                            // that count and ends in NoLicense.
                            if (needtocheckforlicense)
                            {
                                // Do the license check
                                VGglobal.global_log_to_file("ecr", "checking the license", 20, 4);
                                // queueid is an int, so the formatted SQL text can only hold
                                // digits and a sign.
                                sqlexpression = String.Format("select count(*) from svg_ta_queuenames  where queuenameid = {0} and active = '1'", queueid);
                                VGglobal.global_log_to_file("ecr", sqlexpression, 30, 4);
                                using (SqlCommand command = new SqlCommand(sqlexpression, Connection))
                                {
                                    command.CommandType = System.Data.CommandType.Text;
                                    number_active = (int)command.ExecuteScalar();
                                }
                                if (number_active == 1)
                                {
                                    // Only check licenses if really necessary
                                    bool needtoignorelicense=false;
                                    int activelicensecount=0;
                                    int baselicenses = -1;
                                    int contactcount = 0;
                                    int pbxlicensecount = 0;
                                    // Fills the license counters by reference. The sum of contact
                                    // and PBX licenses is the number of active queues allowed when
                                    // baselicenses is 0.
                                    VGglobal.get_licenses_glob("ecr", 0, -1, ref needtoignorelicense, ref contactcount, ref pbxlicensecount, ref baselicenses);
                                    activelicensecount = contactcount + pbxlicensecount;
                                    int numberactive = 0;
                                    // With baselicenses at 0, the rank of this queue among the
                                    // active queues is its count of active ids up to and including
                                    // its own. Only that rank is compared with the license total.
                                    if (baselicenses == 0) // do the check
                                    {
                                        sqlexpression = String.Format("select count(*) from svg_ta_queuenames  where queuenameid <=  {0} and active = '1'", queueid);
                                        VGglobal.global_log_to_file("ecr", sqlexpression, 224, 4);
                                        using (SqlCommand command = new SqlCommand(sqlexpression, Connection))
                                        {
                                            command.CommandType = System.Data.CommandType.Text;
                                            numberactive = (int)command.ExecuteScalar();
                                        }
                                    }
                                    // Passes when baselicenses is positive, or when the rank fits
                                    // the license total. Example: with 3 licenses and active
                                    // queues 2, 5, 9 and 12, queue 9 has rank 3 and passes, while
                                    // queue 12 has rank 4 and gets NoLicense. A negative
                                    // baselicenses skips the count, so numberactive stays 0 and
                                    // the check fails.
                                    if ((baselicenses > 0) || ((numberactive > 0) && (numberactive <= activelicensecount)))
                                    {
                                        number_active = 1;
                                        // Records the successful check so later requests for this
                                        // queue on the same day can skip the database count.
                                        Application[licenseappkey] = today;
                                    }
                                    else
                                        number_active = 0;

                                }
                                else
                                    VGglobal.global_log_to_file("ecr", "count != 1", 20, 4);
                            }
                            else
                            {
                                VGglobal.global_log_to_file("ecr", "license already checked, continue", 350, 4);
                                // Trusts the cached stamp and treats the queue as licensed without
                                // querying svg_ta_queuenames.
                                number_active = 1;
                            }
                            // Defaults for the callback values. They stay in place only when the
                            // stored procedure is not run.
                            callbackinterval = 90;
                            callbackconnectto = string.Empty;
                            callbackannouncement = string.Empty;
                            if (number_active == 1)
                            {

                                // Try to put the call in the queue
                                using (SqlCommand command = new SqlCommand("svg_sp_insertintoqueue", Connection))
                                {
                                    // Parameters are referenced by position, so the order of the
                                    // Add calls must match the indexes used to set types and to
                                    // read outputs later. Inputs come first, then outputs from
                                    // @language at index 7 to @returnval at index 17.
                                    command.CommandType = System.Data.CommandType.StoredProcedure;
                                    // Call id
                                    command.Parameters.AddWithValue("@callid", callid);
                                    command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                    // Queue name id
                                    command.Parameters.AddWithValue("@queuenameid", queueid);
                                    command.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                                    // called telephone number
                                    command.Parameters.AddWithValue("@called", xcalled);
                                    command.Parameters[2].SqlDbType = System.Data.SqlDbType.VarChar;
                                    command.Parameters[2].Size = 256;
                                    command.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                                    // priority
                                    command.Parameters.AddWithValue("@priority", priorityorderby);
                                    command.Parameters[3].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[3].Direction = System.Data.ParameterDirection.Input;
                                    // telephonenumber of caller
                                    command.Parameters.AddWithValue("@calling", xcalling);
                                    command.Parameters[4].SqlDbType = System.Data.SqlDbType.VarChar;
                                    command.Parameters[4].Size = 256;
                                    command.Parameters[4].Direction = System.Data.ParameterDirection.Input;
                                    // result
                                    command.Parameters.AddWithValue("@result", result);
                                    command.Parameters[5].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[5].Direction = System.Data.ParameterDirection.Input;
                                    // Calling party name
                                    command.Parameters.AddWithValue("@callingname", xcallingpartyname);
                                    command.Parameters[6].SqlDbType = System.Data.SqlDbType.VarChar;
                                    command.Parameters[6].Size = 256;
                                    command.Parameters[6].Direction = System.Data.ParameterDirection.Input;
                                    // The output parameters carry the queue's language code, rank,
                                    // hold music, ring time, queue id, rank announcement and
                                    // callback settings back from the procedure.
                                    command.Parameters.Add("@language", System.Data.SqlDbType.Int);
                                    command.Parameters[7].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.AddWithValue("@queuerang", string.Empty);
                                    command.Parameters[8].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[8].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.Add("@holdmusic", System.Data.SqlDbType.VarChar, 255);
                                    command.Parameters[9].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.Add("@ringtime", System.Data.SqlDbType.Int);
                                    command.Parameters[10].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.Add("@queueid", System.Data.SqlDbType.Int);
                                    command.Parameters[11].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.Add("@rangmodeannouncement", System.Data.SqlDbType.Int);
                                    command.Parameters[12].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.Add("@offercallback", System.Data.SqlDbType.Int);
                                    command.Parameters[13].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.Add("@callbackinterval", System.Data.SqlDbType.Int);
                                    command.Parameters[14].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.Add("@callbackconnectto", System.Data.SqlDbType.VarChar, 255);
                                    command.Parameters[15].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.Add("@callbackannouncement", System.Data.SqlDbType.VarChar, 255);
                                    command.Parameters[16].Direction = System.Data.ParameterDirection.Output;
                                    command.Parameters.AddWithValue("@returnval", String.Empty);
                                    command.Parameters[17].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[17].Direction = System.Data.ParameterDirection.Output;
                                    VGglobal.global_log_to_file("ecr", "Before executing sp", 440, 4);
                                    command.ExecuteNonQuery();
                                    // Each integer output is converted through its text form. A
                                    // DBNull formats as an empty string, which Convert.ToInt32
                                    // rejects, so any NULL integer output ends in the Error reply
                                    // instead of a default.
                                    language = Convert.ToInt32(String.Format("{0}", command.Parameters[7].Value));
                                    int queuerang = Convert.ToInt32(String.Format("{0}", command.Parameters[8].Value));
                                    holdmusic = String.Format("{0}", command.Parameters[9].Value);
                                    ringtime = Convert.ToInt32(String.Format("{0}", command.Parameters[10].Value));
                                    // Keeps the ring time within 5 to 10000. A procedure value of
                                    // 3 or 20000 becomes 20, while 30 is kept.
                                    if (ringtime < 5 || ringtime > 10000)
                                        ringtime = 20;
                                    actualqueueid = Convert.ToInt32(String.Format("{0}", command.Parameters[11].Value));
                                    rankannouncement = Convert.ToInt32(String.Format("{0}", command.Parameters[12].Value));
                                    offercallback = Convert.ToInt32(String.Format("{0}", command.Parameters[13].Value));
                                    callbackinterval = Convert.ToInt32(String.Format("{0}", command.Parameters[14].Value));
                                    callbackconnectto = String.Format("{0}", command.Parameters[15].Value);
                                    callbackannouncement = String.Format("{0}", command.Parameters[16].Value);
                                    VGglobal.global_log_to_file("ecr", String.Format("actualqueueid = {0}",actualqueueid),12204, 4);
                                    // Closes the connection while it is still inside the using
                                    // block. Only the reply is built after this, with values
                                    // already copied into locals.
                                    Connection.Close();
                                }
                            }
                            // number_active is 1 only when the queue is licensed, or was cached as
                            // licensed. Only in that case was the call inserted, and the reply
                            // starts with OK.
                            if (number_active == 1)
                            {
                                // Callback mode 2 is reported to the caller as 1, and only this
                                // mode adds the callback interval, target and announcement tags.
                                // Any other value goes into the callback tag unchanged, without
                                // those extra tags.
                                if (offercallback == 2)
                                {
                                    offercallback = 1;
                                    // Turns the language code into a culture name by adding up
                                    // five conditional pieces, where at most one is not empty.
                                    // Code 2 gives "nl-NL". A code outside 0 to 4 gives an empty
                                    // language tag. The tag names, with their spelling, make up
                                    // the reply format.
                                    returnstring = String.Format("<html><head></head><body>OK<language>{0}</language><ringtime>{1}</ringtime><holdmusic>{2}</holdmusic><rankannoucement>{3}</rankannoucement><callback>{4}</callback><callbackinterval>{5}</callbackinterval><callbackconnectto>{6}</callbackconnectto><callbackannouncement>{7}</callbackannouncement></body></html>",
                                       (language == 0 ? "de-DE" : "") +
                                       (language == 1 ? "en-GB" : "") +
                                       (language == 2 ? "nl-NL" : "") +
                                       (language == 3 ? "fr-FR" : "") +
                                       (language == 4 ? "it-IT" : "")
                                       , ringtime, holdmusic, rankannouncement, offercallback, callbackinterval, callbackconnectto, callbackannouncement);
                                }
                                else
                                    returnstring = String.Format("<html><head></head><body>OK<language>{0}</language><ringtime>{1}</ringtime><holdmusic>{2}</holdmusic><rankannoucement>{3}</rankannoucement><callback>{4}</callback></body></html>",
                                        (language == 0 ? "de-DE" : "") +
                                        (language == 1 ? "en-GB" : "") +
                                        (language == 2 ? "nl-NL" : "") +
                                        (language == 3 ? "fr-FR" : "") +
                                        (language == 4 ? "it-IT" : "")
                                        , ringtime, holdmusic, rankannouncement, offercallback);
                                Response.Write(returnstring);
                                VGglobal.global_log_to_file("ecr", returnstring, 10001, 4);
                            }
                            else
                            {
                                // Sent both when the queue is not active and when the license
                                // count does not cover it. In either case no call was inserted.
                                returnstring = String.Format("<html><head></head><body><reason>NoLicense</reason></body></html>");
                                Response.Write(returnstring);
                                VGglobal.global_log_to_file("ecr", returnstring, 10002, 4);
                            }
                        }
                    }
                    // Call ended. The call is removed through one of two procedures, and the user
                    // call may then be logged on the same connection.
                    if (function == 1) // a call has ended
                    {
                        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection(datasource))
                        {
                            Connection.Open();

                            // Just remove the call from the queue
                            string xcallback = Request.QueryString["callback"];
                            // callback=1 hands the ended call to svg_sp_callbackfromtel. Any other
                            // value, including a missing one, uses svg_sp_disconnectfromtel.
                            if (xcallback == "1")
                            {
                                using (SqlCommand command = new SqlCommand("svg_sp_callbackfromtel", Connection))
                                {
                                    command.CommandType = System.Data.CommandType.StoredProcedure;
                                    // Call id
                                    command.Parameters.AddWithValue("@callid", callid);
                                    command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                    // return value
                                    command.Parameters.AddWithValue("@returnval", String.Empty);
                                    command.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[1].Direction = System.Data.ParameterDirection.Output;
                                    command.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                using (SqlCommand command = new SqlCommand("svg_sp_disconnectfromtel", Connection))
                                {
                                    command.CommandType = System.Data.CommandType.StoredProcedure;
                                    // Call id
                                    command.Parameters.AddWithValue("@callid", callid);
                                    command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                    // return value
                                    command.Parameters.AddWithValue("@returnval", String.Empty);
                                    command.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                                    command.Parameters[1].Direction = System.Data.ParameterDirection.Output;
                                    command.ExecuteNonQuery();
                                }
                            }
                            // Must run before Connection.Close, because check_for_usercall runs
                            // its procedure on this open connection.
                            check_for_usercall(Connection, function, callid, false);

                            Connection.Close();
                        }
                        // Written only after both procedures succeed. A failure goes to the Error
                        // reply instead.
                        returnstring = String.Format("<html><head></head><body>OK</body></html>");
                        Response.Write(returnstring);
                        VGglobal.global_log_to_file("ecr", returnstring, 10011, 4);
                    }
                    // Call connected. It records which user answered, with the id and name from
                    // the query, through svg_sp_connectfromtelgroupinfo.
                    if (function == 2) // a call is being connected
                    {
                        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection(datasource))
                        {
                            Connection.Open();

                            // Add the queueinfo to svg_queueactual
                            using (SqlCommand command = new SqlCommand("svg_sp_connectfromtelgroupinfo", Connection))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                // Call id
                                command.Parameters.AddWithValue("@callid", callid);
                                command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                // userid queue answers call
                                command.Parameters.AddWithValue("@connecteduserid", connecteduserid);
                                command.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                                // Username squ answers call
                                command.Parameters.AddWithValue("@connectedusername", xconnectedusername);
                                command.Parameters[2].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[2].Size = 256;
                                command.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                                // return value
                                command.Parameters.AddWithValue("@returnval", String.Empty);
                                command.Parameters[3].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[3].Direction = System.Data.ParameterDirection.Output;
                                command.ExecuteNonQuery();
                            }

                            // Function 2 makes check_for_usercall read connecteduserid,
                            // connectedusername and phone from the query.
                            check_for_usercall(Connection, function, callid, false);

                            Connection.Close();
                        }
                        returnstring = String.Format("<html><head></head><body>OK</body></html>");
                        Response.Write(returnstring);
                        VGglobal.global_log_to_file("ecr", returnstring, 10021, 4);
                    }
                    // Reactivation after a deactivation. The procedure is chosen by the rejected
                    // flag.
                    if (function == 3) // a call is reactivated after a deactivation
                    {
                        string sprocedure = "svg_sp_reactivatefromtel";
                        bool rejected = false;
                        // Only the text "true", in any letter case, selects the rejected variant.
                        // That also makes check_for_usercall log function 13 in place of 3.
                        if (string.Equals(Request.QueryString["rejected"], "true", StringComparison.OrdinalIgnoreCase))
                        {
                            rejected = true;
                            sprocedure = "svg_sp_reactivaterejectedfromtel";
                        }
                        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection(datasource))
                        {
                            Connection.Open();

                            // Add the queueinfo to svg_queueactual
                            using (SqlCommand command = new SqlCommand(sprocedure, Connection))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                // Call id
                                command.Parameters.AddWithValue("@callid", callid);
                                command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                // return value
                                command.Parameters.AddWithValue("@returnval", String.Empty);
                                command.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[1].Direction = System.Data.ParameterDirection.Output;
                                command.ExecuteNonQuery();
                            }

                            check_for_usercall(Connection, function, callid, rejected);

                            Connection.Close();
                        }
                        returnstring = String.Format("<html><head></head><body>OK</body></html>");
                        Response.Write(returnstring);
                        VGglobal.global_log_to_file("ecr", returnstring, 10031, 4);
                    }
                    // Wait for a user. svg_sp_waitforuser returns the phone and extension to route
                    // to, the waiting count, a routing state and the calling number. The reply
                    // reports these, and can add a caller name found over LDAP.
                    if (function == 4) // a request to wait until a user is calling
                    {
                        // Default used if the ringtime output cannot be converted.
                        ringtime = 20;
                        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection(datasource))
                        {
                            Connection.Open();

                            // The ldap query flag turns on both the name lookup and the
                            // callingname tag in the reply. Only the exact text "1" counts.
                            string xldap = Request.QueryString["ldap"];
                            // Add the queueinfo to svg_queueactual
                            using (SqlCommand command = new SqlCommand("svg_sp_waitforuser", Connection))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                // Call id
                                command.Parameters.AddWithValue("@callid", callid);
                                command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                command.Parameters.AddWithValue("@deactivatemode", deactivatemode);
                                command.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                                // Tel to return
                                command.Parameters.AddWithValue("@phone", string.Empty);
                                // Outputs are again reached by index: phone 2, extension 3,
                                // waiting 4, routing 5, ringtime 6, calling 7. Adding or moving a
                                // parameter shifts every read below.
                                command.Parameters[2].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[2].Size = 256;
                                command.Parameters[2].Direction = System.Data.ParameterDirection.Output;
                                command.Parameters.AddWithValue("@extension", string.Empty);
                                command.Parameters[3].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[3].Size = 256;
                                command.Parameters[3].Direction = System.Data.ParameterDirection.Output;
                                command.Parameters.AddWithValue("@waiting", string.Empty);
                                command.Parameters[4].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[4].Direction = System.Data.ParameterDirection.Output;
                                command.Parameters.AddWithValue("@routing", string.Empty);
                                command.Parameters[5].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[5].Direction = System.Data.ParameterDirection.Output;
                                command.Parameters.AddWithValue("@ringtime", string.Empty);
                                command.Parameters[6].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[6].Direction = System.Data.ParameterDirection.Output;
                                command.Parameters.AddWithValue("@calling", string.Empty);
                                command.Parameters[7].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[7].Size = 256;
                                command.Parameters[7].Direction = System.Data.ParameterDirection.Output;
                                // return value
                                command.Parameters.AddWithValue("@returnval", string.Empty);
                                command.Parameters[8].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[8].Direction = System.Data.ParameterDirection.Output;
                                command.ExecuteNonQuery();
                                string phone;
                                string extension;
                                int waiting;
                                int routing;
                                // Each output is read in its own try block. A conversion failure,
                                // such as a NULL integer that formats as empty text, logs a
                                // message and falls back to an empty string or 0, or to 20 for
                                // ringtime, and does not fail the request.
                                try
                                {
                                    phone = String.Format("{0}", command.Parameters[2].Value);
                                }
                                catch(Exception)
                                {
                                    VGglobal.global_log_to_file("ecr", "error converting phone"
                                            , 0
                                            , 4);
                                    phone = string.Empty;
                                }
                                try
                                {
                                  extension = String.Format("{0}", command.Parameters[3].Value);
                                }
                                catch (Exception)
                                {
                                    VGglobal.global_log_to_file("ecr", "error converting extension"
                                            , 0
                                            , 4);
                                    extension = string.Empty;
                                }
                                try
                                {
                                  waiting = Convert.ToInt32(String.Format("{0}", command.Parameters[4].Value));
                                }
                                catch (Exception)
                                {
                                    VGglobal.global_log_to_file("ecr", "error converting waiting"
                                            , 0
                                            , 4);
                                    waiting = 0;
                                }
                                try
                                {
                                  routing = Convert.ToInt32(String.Format("{0}", command.Parameters[5].Value));
                                }
                                catch (Exception)
                                {
                                    VGglobal.global_log_to_file("ecr", "error converting routing special"
                                            , 0
                                            , 4);
                                    routing = 0;
                                }
                                try
                                {
                                    ringtime = Convert.ToInt32(String.Format("{0}", command.Parameters[6].Value));
                                }
                                catch (Exception)
                                {
                                    VGglobal.global_log_to_file("ecr", "error converting ringtime"
                                            , 0
                                            , 4);
                                    ringtime = 20;

                                }
                                // The LDAP work sits in one try block. Any failure in settings,
                                // decryption or the search is logged, and the reply is still sent
                                // with whatever caller name has been set by then.
                                if (xldap == "1")
                                {
                                    try
                                    {
                                        // Replaces the calling number from the query with the
                                        // procedure's @calling output. This value is what the LDAP
                                        // filter searches for.
                                        xcalling = Convert.ToString(command.Parameters[7].Value);
                                        // Check for ldap
                                        ldapserver = string.Empty;
                                        ldapsearchstring = string.Empty;
                                        ldapusername = string.Empty;
                                        ldapport = 0;
                                        ldapauthorisation = 0;
                                        ldappassword = string.Empty;
                                        ldap_cn = string.Empty;
                                        ldap_org = string.Empty;
                                        ldap_dc = string.Empty;
                                        ldap_company = string.Empty;
                                        // Reads the global switch. A missing or NULL value gives
                                        // 0, and anything but 1 skips the lookup, leaving the
                                        // caller name from the query.
                                        sqlexpression = string.Format("SELECT isnull(settingvalue, 0) from svg_ta_globalsettings where settingname = 'ldapenableldap'"
                                                , queueid);
                                        VGglobal.global_log_to_file("ecr", sqlexpression, 555, 4);
                                        using (SqlCommand settingcommand = new SqlCommand(sqlexpression, Connection))
                                        {
                                            ldap = Convert.ToInt32(settingcommand.ExecuteScalar());
                                        }
                                        if (ldap == 1)
                                        {

                                            sqlexpression = string.Format("SELECT isnull(settingvalue, '') from svg_ta_globalsettings where settingname = 'ldapserver'"
                                                , queueid);
                                            VGglobal.global_log_to_file("ecr", sqlexpression, 555, 4);
                                            using (SqlCommand settingcommand = new SqlCommand(sqlexpression, Connection))
                                            {
                                                ldapserver = Convert.ToString(settingcommand.ExecuteScalar());
                                            }
                                            sqlexpression = string.Format("SELECT isnull(settingvalue, '') from svg_ta_globalsettings where settingname = 'ldapsearchstring'"
                                                , queueid);
                                            VGglobal.global_log_to_file("ecr", sqlexpression, 555, 4);
                                            using (SqlCommand settingcommand = new SqlCommand(sqlexpression, Connection))
                                            {
                                                ldapsearchstring = Convert.ToString(settingcommand.ExecuteScalar());
                                            }
                                            sqlexpression = string.Format("SELECT isnull(settingvalue, '0') from svg_ta_globalsettings where settingname = 'ldapport'"
                                                , queueid);
                                            VGglobal.global_log_to_file("ecr", sqlexpression, 555, 4);
                                            using (SqlCommand settingcommand = new SqlCommand(sqlexpression, Connection))
                                            {
                                                ldapport = Convert.ToInt32(settingcommand.ExecuteScalar());
                                            }
                                            sqlexpression = string.Format("SELECT isnull(settingvalue, '0') from svg_ta_globalsettings where settingname = 'ldapauthorisation'"
                                                , queueid);
                                            VGglobal.global_log_to_file("ecr", sqlexpression, 555, 4);
                                            using (SqlCommand settingcommand = new SqlCommand(sqlexpression, Connection))
                                            {
                                                ldapauthorisation = Convert.ToInt32(settingcommand.ExecuteScalar());
                                            }
                                            // Authorisation modes 2 and 3 bind with a stored user
                                            // name and password. Modes 1 and 3 request an
                                            // encrypted connection, and mode 0 uses neither.
                                            if (ldapauthorisation == 2 || ldapauthorisation == 3)
                                            {
                                                sqlexpression = string.Format("SELECT isnull(settingvalue, '') from svg_ta_globalsettings where settingname = 'ldapusername'"
                                                    , queueid);
                                                VGglobal.global_log_to_file("ecr", sqlexpression, 555, 4);
                                                using (SqlCommand settingcommand = new SqlCommand(sqlexpression, Connection))
                                                {
                                                    ldapusername = Convert.ToString(settingcommand.ExecuteScalar());
                                                }
                                                // The password is kept as binary in settingbinvalue.
                                                // When it is NULL, an empty varbinary is returned,
                                                // so the cast to byte[] below is given bytes rather
                                                // than a DBNull.
                                                sqlexpression = string.Format("SELECT isnull(settingbinvalue, convert(varbinary, '')) from svg_ta_globalsettings where settingname = 'ldappassword'"
                                                    , queueid);
                                                VGglobal.global_log_to_file("ecr", sqlexpression, 555, 4);
                                                byte[] byteinput;

                                                // Descrypt password
                                                using (SqlCommand settingcommand = new SqlCommand(sqlexpression, Connection))
                                                {
                                                    byteinput = (byte[])settingcommand.ExecuteScalar();
                                                    // VGglobal.decrypt_password turns the stored bytes
                                                    // into the bind password, using the same open
                                                    // connection and the two numeric arguments given
                                                    // here.
                                                    ldappassword = VGglobal.decrypt_password("ecr",
                                                                         Connection,
                                                                         byteinput,
                                                                         2,
                                                                         16);
                                                }
                                            }


                                            // The search string from settings may hold "(dc=...)"
                                            // and "(ou=...)" parts, matched without regard to
                                            // case. They are moved out of the filter and into the
                                            // base DN of the LDAP path.
                                            int ptr_dc_open = ldapsearchstring.IndexOf("(dc=", StringComparison.OrdinalIgnoreCase);
                                            int ptr_dc_close = 0;
                                            int ptr_org_open = ldapsearchstring.IndexOf("(ou=", StringComparison.OrdinalIgnoreCase);
                                            int ptr_org_close = 0;
                                            string basedn;
                                            if (ptr_dc_open >= 0)
                                            {
                                                // Takes the text between the four-character opener
                                                // and the next closing parenthesis. For "(dc=corp)"
                                                // that is "corp". Only the first dc and the first ou
                                                // part are used.
                                                ptr_dc_close = ldapsearchstring.IndexOf(")", ptr_dc_open);
                                                if (ptr_dc_close >= 0)
                                                    ldap_dc = ldapsearchstring.Substring(ptr_dc_open + 4, ptr_dc_close - ptr_dc_open - 4);
                                            }
                                            if (ptr_org_open >= 0)
                                            {
                                                ptr_org_close = ldapsearchstring.IndexOf(")", ptr_org_open);
                                                if (ptr_org_close >= 0)
                                                    ldap_org = ldapsearchstring.Substring(ptr_org_open + 4, ptr_org_close - ptr_org_open - 4);
                                            }
                                            string newsearchstring = ldapsearchstring;

                                            // Get the proper ldap connectionstring
                                            try
                                            {
                                                if (ptr_dc_open >= 0 && ptr_org_open >= 0)
                                                    if (ptr_org_open < ptr_dc_open)
                                                    {
                                                        basedn = string.Format("LDAP://{0}:{1}/ou={2},dc={3}"
                                                            , ldapserver
                                                            , ldapport
                                                            , ldap_org
                                                            , ldap_dc);
                                                        // Removes the later part first, so the earlier
                                                        // part's saved positions still point at the right
                                                        // characters. In the example the dc part goes, then
                                                        // the ou part, leaving "(tel={0})".
                                                        newsearchstring = newsearchstring.Substring(0, ptr_dc_open) + newsearchstring.Substring(ptr_dc_close + 1);
                                                        newsearchstring = newsearchstring.Substring(0, ptr_org_open) + newsearchstring.Substring(ptr_org_close + 1);

                                                    }
                                                    else
                                                    {
                                                        basedn = string.Format("LDAP://{0}:{1}/dc={3},ou={2}"
                                                            , ldapserver
                                                            , ldapport
                                                            , ldap_org
                                                            , ldap_dc);
                                                        // Here dc comes before ou, so ou, the later part, is
                                                        // removed first for the same reason.
                                                        newsearchstring = newsearchstring.Substring(0, ptr_org_open) + newsearchstring.Substring(ptr_org_close + 1);
                                                        newsearchstring = newsearchstring.Substring(0, ptr_dc_open) + newsearchstring.Substring(ptr_dc_close + 1);
                                                    }
                                                else
                                                    if (ptr_dc_open < 0 && ptr_org_open < 0)
                                                    basedn = string.Format("LDAP://{0}:{1}"
                                                        , ldapserver
                                                        , ldapport
                                                            );
                                                else
                                                        if (ptr_dc_open < 0)
                                                {
                                                    // Only an ou part was found. It becomes the whole
                                                    // base DN and is cut from the filter.
                                                    basedn = string.Format("LDAP://{0}:{1}/ou={2}"
                                                        , ldapserver
                                                        , ldapport
                                                        , ldap_org
                                                            );
                                                    newsearchstring = newsearchstring.Substring(0, ptr_org_open) + newsearchstring.Substring(ptr_org_close + 1);
                                                }
                                                else
                                                {
                                                    // Only a dc part was found. It becomes the base DN
                                                    // and is cut from the filter.
                                                    basedn = string.Format("LDAP://{0}:{1}/dc={2}"
                                                        , ldapserver
                                                        , ldapport
                                                        , ldap_dc
                                                            );
                                                    newsearchstring = newsearchstring.Substring(0, ptr_dc_open) + newsearchstring.Substring(ptr_dc_close + 1);
                                                }

                                            }
                                            catch (Exception)
                                            {
                                                // Any exception while cutting the string falls back
                                                // to a server-and-port path and the unchanged search
                                                // string.
                                                basedn = string.Format("LDAP://{0}:{1}"
                                                    , ldapserver
                                                    , ldapport
                                                        );
                                                newsearchstring = ldapsearchstring;
                                            }
                                            // Fills the {0} placeholder with the calling number
                                            // after RFC 4515 escaping, so characters such as '*'
                                            // or '(' in it are matched as text and do not change
                                            // the filter.
                                            newsearchstring = newsearchstring.Replace("{0}", EscapeLdapFilterValue(xcalling));


                                            // An empty password is logged as it is, while any
                                            // other password shows as asterisks. The user name and
                                            // both filter strings are logged in full.
                                            VGglobal.global_log_to_file("ecr", String.Format("Doing LDAP with initstring {0} searchstring {1} authentication {2} user {3} password {4}  orgsearchstring {5}"
                                                    , basedn
                                                    , newsearchstring
                                                    , ldapauthorisation
                                                    , ldapusername
                                                    , ldappassword == string.Empty ? ldappassword : "******"
                                                    , ldapsearchstring)
                                                    , 4477, 4);

                                            // The path is bound with no authentication flags at
                                            // first. The flags and credentials below are then set
                                            // according to the authorisation mode.
                                            DirectoryEntry entry = new DirectoryEntry(basedn);
                                            entry.AuthenticationType = AuthenticationTypes.None;
                                            if (ldapauthorisation == 2 || ldapauthorisation == 3)
                                            {
                                                entry.Username = ldapusername;
                                                entry.Password = ldappassword;

                                            }
                                            if (ldapauthorisation == 1 || ldapauthorisation == 3)
                                                entry.AuthenticationType = AuthenticationTypes.Encryption;

                                            DirectorySearcher Searcher = new DirectorySearcher(entry);
                                            // Caps the client-side wait at 8 seconds. Beyond that,
                                            // the search ends before a result is returned and the
                                            // caller name stays empty.
                                            Searcher.ClientTimeout = new TimeSpan(0, 0, 8);
                                            Searcher.Filter = newsearchstring;

                                            // Searches the whole subtree under the base DN.
                                            // FindOne returns only the first match, or null when
                                            // nothing matches.
                                            Searcher.SearchScope = SearchScope.Subtree;

                                            VGglobal.global_log_to_file("ecr", String.Format("Before findone with path {0} and name {1}", entry.Path, entry.Name), 4477, 4);
                                            SearchResult res = Searcher.FindOne();
                                            VGglobal.global_log_to_file("ecr", "After findone", 555, 4);
                                            if (res != null)
                                            {
                                                try
                                                {
                                                    // A directory may return an attribute as a byte
                                                    // array or as a string. Byte arrays are decoded as
                                                    // UTF-8. A missing company or cn throws here, is
                                                    // logged, and leaves that value empty.
                                                    if (res.Properties["company"][0].GetType().IsArray)
                                                        ldap_company = System.Text.Encoding.UTF8.GetString((byte[])res.Properties["company"][0]);
                                                    else
                                                        ldap_company = Convert.ToString(res.Properties["company"][0]);
                                                }
                                                catch (Exception propexc)
                                                {
                                                    VGglobal.global_log_to_file("ecr", String.Format("Error getting company from ldap: {0}", propexc.Message), 8234, 0);
                                                }
                                                try
                                                {
                                                    if (res.Properties["cn"][0].GetType().IsArray)
                                                        ldap_cn = System.Text.Encoding.UTF8.GetString((byte[])res.Properties["cn"][0]);
                                                    else
                                                        ldap_cn = Convert.ToString(res.Properties["cn"][0]);
                                                }
                                                catch (Exception propexc)
                                                {
                                                    VGglobal.global_log_to_file("ecr", String.Format("Error getting cn from ldap: {0}", propexc.Message), 8234, 0);
                                                }
                                                // Example: company "Sales Dept" and cn "Front Desk"
                                                // give "Sales Dept - Front Desk". Without a company,
                                                // only the cn is used. When no entry is found, the
                                                // name is cleared even if the query supplied one.
                                                if (ldap_company == string.Empty)
                                                    xcallingpartyname = ldap_cn;
                                                else
                                                    xcallingpartyname = String.Format("{0} - {1}", ldap_company, ldap_cn);
                                            }
                                            else
                                                xcallingpartyname = string.Empty;


                                            VGglobal.global_log_to_file("ecr", String.Format("Resulting callingname from ldap: {0}", xcallingpartyname), 8234, 4);
                                            // Disposed only on the success path. If the search
                                            // throws, the catch below logs the error and these
                                            // objects are not disposed here.
                                            Searcher.Dispose();
                                            entry.Dispose();
                                        }
                                    }
                                    catch (Exception ldapexc)
                                    {
                                        // Logged with level 0, the same level as the other error
                                        // logs in this file.
                                        VGglobal.global_log_to_file("ecr", String.Format("Error in LDAP procedure : {0} ", ldapexc.Message), 1555, 0);
                                    }
                                }

                                VGglobal.global_log_to_file("ecr", "before creating answers"
                                    , 10641, 4);
                                // 2 = no more agents, 3 = agents not active because of number of calls, 4 agents not active because of deactivatemode
                                if (xldap == "1")
                                {
                                    // Routing states 1 to 4 add a reason and the raw number as
                                    // subreason. State 2 reads WaitTimeExceeded and the others
                                    // read NoAgent. Any other state, 0 included, gives a plain
                                    // phone reply.
                                    if (routing == 1 || routing == 2 || routing == 3 || routing == 4)
                                        returnstring = String.Format("<html><head></head><body><phone>{0}</phone><waiting>{1}</waiting><reason>{2}</reason><subreason>{4}</subreason><callingname>{3}</callingname><extension>{5}</extension></body></html>"
                                            , phone, waiting, routing == 2 ? "WaitTimeExceeded" : "NoAgent", xcallingpartyname, routing, extension);
                                    else
                                        returnstring = String.Format("<html><head></head><body><phone>{0}</phone><waiting>{1}</waiting><callingname>{2}</callingname><extension>{3}</extension></body></html>"
                                            , phone, waiting, xcallingpartyname, extension);
                                }
                                else
                                {
                                    if (routing == 1 || routing == 2 || routing == 3 || routing == 4)
                                        returnstring = String.Format("<html><head></head><body><phone>{0}</phone><waiting>{1}</waiting><reason>{2}</reason><subreason>{3}</subreason><extension>{4}</extension></body></html>"
                                            , phone, waiting, routing == 2 ? "WaitTimeExceeded" : "NoAgent", routing, extension);
                                    else
                                        returnstring = String.Format("<html><head></head><body><phone>{0}</phone><waiting>{1}</waiting><extension>{2}</extension></body></html>"
                                            , phone, waiting, extension);
                                }
                                // The reply is written before the database update below, so the
                                // caller already has its answer even if the update then throws.
                                Response.Write(returnstring);
                                VGglobal.global_log_to_file("ecr", returnstring, 10041, 4);

                                VGglobal.global_log_to_file("ecr", "before doing the ldap thing", 15541, 4);
                                // Stores the name found over LDAP on the queued call. An empty
                                // name is never written, so an earlier stored name is not cleared.
                                if (xldap == "1")
                                {
                                    // Add the callername to the queuename table
                                    if (xcallingpartyname != string.Empty)
                                    {
                                        VGglobal.global_log_to_file("ecr", "before setting executestring", 15541, 4);
                                        // Parameterized, so the caller name text is sent as data
                                        // and not as SQL.
                                        sqlexpression = "update svg_ta_queueactual set callingname = @callingname where callid = @callid";
                                        VGglobal.global_log_to_file("ecr", String.Format("before executing :::{0}", sqlexpression), 15541, 4);
                                        using (SqlCommand updatecommand = new SqlCommand(sqlexpression, Connection))
                                        {
                                            updatecommand.Parameters.AddWithValue("@callingname", xcallingpartyname);
                                            updatecommand.Parameters.AddWithValue("@callid", callid);
                                            VGglobal.global_log_to_file("ecr", sqlexpression, 44, 4);
                                            updatecommand.ExecuteNonQuery();
                                        }
                                        VGglobal.global_log_to_file("ecr", "after executing ", 15541, 4);
                                    }
                                }
                            }
                            Connection.Close();
                        }
                    }
                    // Outgoing call through a queue name. svg_sp_maketb records the call, with
                    // 64-character limits on the phone numbers.
                    if (function == 5) // an outgoing call through claimto_basic with queuename
                    {
                        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection(datasource))
                        {
                            Connection.Open();

                            // Create an entry for an outgoing call using a queuename
                            using (SqlCommand command = new SqlCommand("svg_sp_maketb", Connection))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                // Call id
                                command.Parameters.AddWithValue("@callid", callid);
                                command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                // called telephone number
                                command.Parameters.AddWithValue("@called", xcalled);
                                command.Parameters[1].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[1].Size = 64;
                                command.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                                // telephonenumber of caller
                                command.Parameters.AddWithValue("@calling", xcalling);
                                command.Parameters[2].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[2].Size = 64;
                                command.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                                // telephonenumber of queuename
                                command.Parameters.AddWithValue("@wantedphone", xwantedphone);
                                command.Parameters[3].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[3].Size = 64;
                                command.Parameters[3].Direction = System.Data.ParameterDirection.Input;
                                // return value
                                command.Parameters.AddWithValue("@returnval", string.Empty);
                                command.Parameters[4].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[4].Direction = System.Data.ParameterDirection.Output;
                                command.ExecuteNonQuery();
                                // Parameter index 2 is the @calling input, so the phone tag
                                // repeats the calling value that was sent, not a result from the
                                // procedure.
                                returnstring = "<html><head></head><body><phone>" + command.Parameters[2].Value + "</phone></body></html>";
                                Response.Write(returnstring);
                                VGglobal.global_log_to_file("ecr", returnstring, 10051, 4);

                            }
                            Connection.Close();
                        }
                    }
                    // Outgoing call. It only acknowledges with OK and does no database work and no
                    // logging.
                    if (function == 6) // an outgoing call
                    {
                        Response.Write("<html><head></head><body>OK</body></html>");
                    }

                    // Call arrived on a queue-name entry. It is recorded through
                    // svg_sp_insertintoqueuename with the same caller data as function 0, but with
                    // no license check and no settings returned.
                    if (function == 10) // A call has come in on the fake queue, insert the call
                    {
                        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection(datasource))
                        {
                            Connection.Open();

                            // Add the queueinfo to svg_queuenames
                            using (SqlCommand command = new SqlCommand("svg_sp_insertintoqueuename", Connection))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                // Call id
                                command.Parameters.AddWithValue("@callid", callid);
                                command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                // called telephone number
                                command.Parameters.AddWithValue("@called", xcalled);
                                command.Parameters[1].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[1].Size = 256;
                                command.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                                // priority
                                command.Parameters.AddWithValue("@priority", priorityorderby);
                                command.Parameters[2].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                                // telephonenumber of caller
                                command.Parameters.AddWithValue("@calling", xcalling);
                                command.Parameters[3].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[3].Size = 256;
                                command.Parameters[3].Direction = System.Data.ParameterDirection.Input;
                                // Calling party name
                                command.Parameters.AddWithValue("@callingname", xcallingpartyname);
                                command.Parameters[4].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[4].Size = 256;
                                command.Parameters[4].Direction = System.Data.ParameterDirection.Input;
                                // result
                                command.Parameters.AddWithValue("@result", result);
                                command.Parameters[5].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[5].Direction = System.Data.ParameterDirection.Input;
                                // return value
                                command.Parameters.AddWithValue("@returnval", string.Empty);
                                command.Parameters[6].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[6].Direction = System.Data.ParameterDirection.Output;
                                command.ExecuteNonQuery();
                            }

                            Connection.Close();
                        }
                        returnstring = "<html><head></head><body>OK</body></html>";
                        Response.Write(returnstring);
                        VGglobal.global_log_to_file("ecr", returnstring, 100101, 4);
                    }

                    // Asks svg_sp_anyqueueclientrequests for a name linked to the call and returns
                    // it in the phone tag. A NULL output shows as an empty tag.
                    if (function == 11)
                    {
                        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection(datasource))
                        {
                            Connection.Open();

                            using (SqlCommand command = new SqlCommand("svg_sp_anyqueueclientrequests", Connection))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                // Call id
                                command.Parameters.AddWithValue("@callid", callid);
                                command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                // return value
                                command.Parameters.AddWithValue("@swyxname", string.Empty);
                                command.Parameters[1].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[1].Size = 255;
                                command.Parameters[1].Direction = System.Data.ParameterDirection.Output;
                                command.ExecuteNonQuery();
                                returnstring = String.Format("<html><head></head><body><phone>{0}</phone></body></html>", command.Parameters[1].Value);
                                Response.Write(returnstring);
                                VGglobal.global_log_to_file("ecr", returnstring, 100111, 4);
                            }

                            Connection.Close();
                        }
                    }

                    // Updates the connected user of an existing call. Afterwards
                    // check_for_usercall takes the user from usercalluserid and the phone from
                    // disconnectedusername.
                    if (function == 12) // a call is being connected
                    {
                        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection(datasource))
                        {
                            Connection.Open();

                            // Add the queueinfo to svg_queueactual
                            using (SqlCommand command = new SqlCommand("svg_sp_updateconnectedinfo", Connection))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                // Call id
                                command.Parameters.AddWithValue("@callid", callid);
                                command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                                // userid queue answers call
                                command.Parameters.AddWithValue("@connecteduserid", connecteduserid);
                                command.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                                // Username squ answers call
                                command.Parameters.AddWithValue("@connectedusername", xconnectedusername);
                                command.Parameters[2].SqlDbType = System.Data.SqlDbType.VarChar;
                                command.Parameters[2].Size = 256;
                                command.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                                // return value
                                command.Parameters.AddWithValue("@returnval", String.Empty);
                                command.Parameters[3].SqlDbType = System.Data.SqlDbType.Int;
                                command.Parameters[3].Direction = System.Data.ParameterDirection.Output;
                                command.ExecuteNonQuery();
                            }

                            check_for_usercall(Connection, function, callid, false);

                            Connection.Close();
                        }
                        returnstring = String.Format("<html><head></head><body>OK</body></html>");
                        Response.Write(returnstring);
                        VGglobal.global_log_to_file("ecr", returnstring, 10021, 4);
                    }
                    // Enhanced-license probe, made without a database connection of its own. It
                    // answers with a daily hash when get_licenses_glob sets needtoignorelicense,
                    // and with Noenhancedlicense otherwise.
                    if (function == 100)
                    {
                        bool needtoignorelicense=false;
                        int baselicenses = -1;
                        int contactcount = 0;
                        int pbxlicensecount = 0;
                        VGglobal.get_licenses_glob("ecr", 3, -1, ref needtoignorelicense, ref contactcount, ref pbxlicensecount, ref baselicenses);
                        if (needtoignorelicense)
                        {
                            DateTime nu = System.DateTime.Now;
                            // The hash input holds the current month, year and day between fixed
                            // markers, so the hash changes every day and the receiving side must
                            // compute it with the same date.
                            String input = String.Format("<salt>{0}<salt>{1}<salt>{2}<salt>", nu.Month, nu.Year, nu.Day);
                            SHA1 sha1 = new SHA1CryptoServiceProvider();
                            Byte[] hashvalue = sha1.ComputeHash(Encoding.UTF8.GetBytes(input));
                            StringBuilder sb = new StringBuilder();
                            // Writes each hash byte as two lowercase hex digits. The 20-byte SHA-1
                            // value becomes a 40-character string.
                            for (int i = 0; i < hashvalue.Length; i++)
                                sb.Append(hashvalue[i].ToString("x2"));
                            Response.Write(String.Format("<html><head></head><body>Validenhancedlicense<crypt>{0}</crypt></body></html>", sb.ToString()));
                            VGglobal.global_log_to_file("ecr", "License found", 1001001, 4);
                        }
                        else
                        {
                            Response.Write(String.Format("<html><head></head><body>Noenhancedlicense</body></html>"));
                            VGglobal.global_log_to_file("ecr", "<html><head></head><body>Noenhancedlicense</body></html>", 1001002, 4);
                        }

                    }
                    // A function code that matches no branch falls through to here and writes
                    // nothing, so the caller gets an empty body.
                    VGglobal.global_log_to_file("ecr", "ending big loop", 88941, 4);
                }
                catch (Exception exc)
                {
                    // Includes the full exception text, stack trace included, in the reply and in
                    // the log.
                    returnstring = "<html><head></head><body>Error:" + exc.ToString() + "</body></html>";
                    Response.Write(returnstring);
                    VGglobal.global_log_to_file("ecr", returnstring, 1008882, 4);
                }
            }
            else
                Response.Write("<html><head></head><body>geen juiste rid</body></html>");
        }
        catch (Exception exc)
        {
            // Only the message is kept here. No response is written.
            VGglobal.global_log_to_file("ecr", String.Format("Error in processing call: {0}", exc.Message), 55, 0);
        }
    }

    /// <summary>
    /// Escapes the characters that carry meaning in an LDAP search filter as a backslash followed
    /// by two hex digits. For example, "12*(3)" becomes "12\2a\283\29". Null or empty input is
    /// returned unchanged.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;
        // Starts with capacity for the input length. Each escaped character adds two more
        // characters to the result.
        StringBuilder sb = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            switch (c)
            {
                // The backslash is escaped as well, so an escape sequence that is already in the
                // input cannot pass through as one.
                case '\\': sb.Append("\\5c"); break;
                case '*': sb.Append("\\2a"); break;
                case '(': sb.Append("\\28"); break;
                case ')': sb.Append("\\29"); break;
                case '\0': sb.Append("\\00"); break;
                default: sb.Append(c); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Writes one user-call record through svg_sp_insertintousercallsfromserver on the caller's
    /// open connection. When VGglobal.clientusercalllogging is true, it returns at once and writes
    /// nothing. Any error, such as non-numeric query values, is logged and not rethrown, so the
    /// calling branch still sends its OK reply.
    /// </summary>
    public void check_for_usercall(SqlConnection con, int function, int callid, bool rejected)
    {
        // Check if we need to log the user call
        if (VGglobal.clientusercalllogging)
            return;
        try
        {
            // usercallstarttime controls the logging. A missing value converts to 0 and skips the
            // record, while text that is not a number throws into the catch below.
            string xusercallstarttime = Request.QueryString["usercallstarttime"];
            int iusercallstarttime = Convert.ToInt32(xusercallstarttime);
            if (iusercallstarttime > 0)
            {
                int iusercalluserid = 0;
                string xusercallusername = string.Empty;
                string xphone = string.Empty;
                string xusercallendtime = Request.QueryString["usercallendtime"];
                int iusercallendtime = Convert.ToInt32(xusercallendtime);
                string xusercallwasconnected = Request.QueryString["usercallwasconnected"];
                int iusercallwasconnected = Convert.ToInt32(xusercallwasconnected);
                string xqueuenameid = Request.QueryString["queuenameid"];
                int iqueuenameid = Convert.ToInt32(xqueuenameid);
                string xusercalluserid;
                // Functions 1 and 2 take the user from the connected-user query values. Function 3
                // logs no user, and function 12 uses usercalluserid with disconnectedusername as
                // the phone. Any other function code leaves user id 0 and empty name and phone.
                if (function == 1)
                {
                    xusercalluserid = Request.QueryString["connecteduserid"];
                    iusercalluserid = Convert.ToInt32(xusercalluserid);
                    xusercallusername = Request.QueryString["connectedusername"];
                    xphone = Request.QueryString["phone"];
                }
                if (function == 2)
                {
                    xusercalluserid = Request.QueryString["connecteduserid"];
                    iusercalluserid = Convert.ToInt32(xusercalluserid);
                    xusercallusername = Request.QueryString["connectedusername"];
                    xphone = Request.QueryString["phone"];
                }
                if (function == 3)
                {
                    iusercalluserid = 0;
                    xusercallusername = string.Empty;
                    xphone = Request.QueryString["phone"];
                }
                if (function == 12)
                {
                    xusercalluserid = Request.QueryString["usercalluserid"];
                    iusercalluserid = Convert.ToInt32(xusercalluserid);
                    xusercallusername = string.Empty;
                    xphone = Request.QueryString["disconnectedusername"];
                }
                // Duration is the difference of the two query times, in their own units. Start
                // 1000 and end 1045 give 45. A missing end time converts to 0 and gives a negative
                // duration.
                int duration = iusercallendtime - iusercallstarttime;
                VGglobal.global_log_to_file("ecr", String.Format("Going to call svg_sp_insertintousercallsfromserver connecteduserid = X{0}X , callid = X{1}X, queuenameid = X{2}X, usercallwasconnected = X{3}X, duration = X{4}X, connectedusername = X{5}X, phone = X{6}X, function = X{7}X"
                                                , iusercalluserid
                                                , callid
                                                , iqueuenameid
                                                , iusercallwasconnected
                                                , duration
                                                , xusercallusername
                                                , xphone
                                                , function)
                        , 2011, 4);
                // Parameters are set by index, in the same order as the Add calls, so they must
                // stay in step.
                using (SqlCommand command = new SqlCommand("svg_sp_insertintousercallsfromserver", con))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    // Swyxuser id
                    command.Parameters.AddWithValue("@swyxuserid", iusercalluserid);
                    command.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    command.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                    // Call id
                    command.Parameters.AddWithValue("@callid", callid);
                    command.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                    command.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                    // Queuenameid
                    command.Parameters.AddWithValue("@queuenameid", iqueuenameid);
                    command.Parameters[2].SqlDbType = System.Data.SqlDbType.Int;
                    command.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                    // Wasconnected
                    command.Parameters.AddWithValue("@wasconnected", iusercallwasconnected);
                    // The int was-connected value is sent as a bit parameter.
                    command.Parameters[3].SqlDbType = System.Data.SqlDbType.Bit;
                    command.Parameters[3].Direction = System.Data.ParameterDirection.Input;
                    // Duration
                    command.Parameters.AddWithValue("@duration", duration);
                    command.Parameters[4].SqlDbType = System.Data.SqlDbType.Int;
                    command.Parameters[4].Direction = System.Data.ParameterDirection.Input;
                    // connectedusername
                    command.Parameters.AddWithValue("@connectedusername", xusercallusername);
                    command.Parameters[5].SqlDbType = System.Data.SqlDbType.VarChar;
                    command.Parameters[5].Size = 50;
                    command.Parameters[5].Direction = System.Data.ParameterDirection.Input;
                    // Phonenumber
                    command.Parameters.AddWithValue("@phone", xphone);
                    command.Parameters[6].SqlDbType = System.Data.SqlDbType.VarChar;
                    command.Parameters[6].Size = 50;
                    command.Parameters[6].Direction = System.Data.ParameterDirection.Input;
                    // Function
                    command.Parameters.AddWithValue("@function", function + (function == 3 && rejected ? 10 : 0));
                    command.Parameters[7].SqlDbType = System.Data.SqlDbType.Int;
                    command.Parameters[7].Direction = System.Data.ParameterDirection.Input;


                    command.ExecuteNonQuery();
                }
            }
        }
        catch (Exception exc)
        {
            // Swallows the error after logging it, so a failed user-call record never changes the
            // reply of the branch that made the call.
            VGglobal.global_log_to_file("ecr", String.Format("Error in check_for_usercall {0}", exc.Message), 353, 0);
        }
    }
}
}
