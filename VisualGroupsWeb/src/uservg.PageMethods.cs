/*
 * Serves the user page's browser script. The static methods marked WebMethod are ASP.NET page
 * methods that receive the user id as text, and three of them also take one packed string whose
 * fields getfielde pulls out by index. Each call opens its own SQL Server connection from the
 * connection string VGglobal supplies for "user". It then runs stored procedures that store busy
 * state, presence status, call records or wrap-up time, and it logs failures inside its try blocks
 * instead of throwing them. insertcalldetails stores a finished call and, for a connected incoming
 * call, passes its open connection to determine_category, which builds a length-prefixed list of
 * the queue's call categories. The instance members read the page language from the URL and add a
 * license notice to the update panel.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Web.SessionState;

public partial class uservg : System.Web.UI.Page, IRequiresSessionState
{
    /// <summary>
    /// Returns true when the request URL has no language= parameter, or when the five characters
    /// after it read DE-DE in any case. It returns false for any other five characters. The search
    /// is case-insensitive and runs over the whole URL text, not just the query string. Example:
    /// ...?language=en-gb gives EN-GB and false.
    /// </summary>
    public bool is_language_german()
    {
        int pos1 = 0;
        bool result = true;

        try
        {

            string url = Convert.ToString(Request.Url);

            if ((pos1 = url.IndexOf("language=", StringComparison.CurrentCultureIgnoreCase)) >= 0)
            {
                // Takes exactly five characters after the nine-character "language=" marker. When
                // fewer than five remain, Substring throws and the catch returns false, so
                // ...?language=de ends as false rather than the German default.
                string strings = url.Substring(pos1 + 9, 5).ToUpper();
                switch (strings)
                {
                    case "NL-NL":
                        result = false;
                        break;
                    case "EN-GB":
                        result = false;
                        break;
                    case "DE-DE":
                        result = true;
                        break;
                    default:
                        result = false;
                        break;
                }
            }
        }
        catch (Exception)
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Derives a busy level from the packed call-state string and stores it for the user through
    /// svg_sp_updateuserqueuebusystate. The update is skipped when a &lt;follow&gt; value in the
    /// same string is not newer than the one already stored. Nothing is returned, and every outcome
    /// ends in the log.
    /// </summary>
    [System.Web.Services.WebMethod]
    public static void updatebusystatus(string ana, string useridstring)
    {
        string s1 = string.Empty;
        try
        {
            long busystate = 0;
            long followid = -1;
            long followidpbx = -1;
            long userid = -1;
            userid = Convert.ToInt64(useridstring.Trim());

            string con_str = VGglobal.get_registry_generalconnectionstring("user");

            // Reads the odd-numbered fields 1, 3, ... 19 and stops at the first empty one. Values
            // 0 and 14 leave the level unchanged, 3 sets 2 and ends the scan, and any other value
            // sets 1, so 2 outranks 1 whatever the order. Example: fields 1, 3 and 5 holding 0, 7
            // and 3 give 0, then 1, then 2.
            for (int ip = 0; ip < 10; ip++)
            {
                s1 = getfielde(ana, 2 * ip + 1);
                if (s1 == string.Empty) break;
                if (s1 != "0" && s1 != "14")
                {
                    if (s1 == "3")
                    {
                        busystate = 2;
                        break;
                    }
                    else busystate = 1;
                }
            }
            using (SqlConnection con = new SqlConnection(con_str))
            {
                con.Open();
                try
                {
                    if (ana.IndexOf("<follow>") >= 0)
                    {
                        // The follow value is everything after the <follow> tag. Convert.ToInt32
                        // rejects any trailing text and throws into the catch below, which leaves
                        // both values at -1, so the update then goes ahead.
                        followid = Convert.ToInt32(ana.Substring(ana.IndexOf("<follow>") + 8));
                        {
                            string queryStr = string.Format("select isnull(follow, -1) from svg_ta_queuemembers where userid = {0}", userid);
                            using (SqlCommand command = new SqlCommand(queryStr, con))
                            {
                                // The isnull in the query turns a null column into -1. When the
                                // user has no row, ExecuteScalar returns null, which
                                // Convert.ToInt32 turns into 0.
                                followidpbx = Convert.ToInt32(command.ExecuteScalar());
                            }
                        }
                        // With no stored follow value, the incoming one is forced to 1, which is
                        // greater than -1 and so passes the check below.
                        if (followidpbx == -1) followid = 1;
                    }
                }
                catch (Exception)
                {
                    followid = -1;
                    followidpbx = -1;
                }
                // Updates in three cases: no usable follow value came in, the incoming value is
                // greater than the stored one, or the incoming value is 20 or less while the
                // stored one is 9980 or more. The last case accepts a sequence that has started
                // again from low numbers. Example: incoming 5 against stored 9990 updates, while
                // incoming 5 against stored 7 is refused and logged.
                if (followid == -1 || followid > followidpbx || (followid <= 20 && followidpbx >= 9980))
                {
                    try
                    {
                        
                        // Parameters are added in the procedure's order and then typed by index,
                        // so inserting a parameter in the middle shifts every index after it.
                        // Database errors here are logged and not rethrown.
                        using (SqlCommand command = new SqlCommand("svg_sp_updateuserqueuebusystate", con))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.Parameters.AddWithValue("@userid", userid);
                            command.Parameters[0].SqlDbType = SqlDbType.Int;
                            command.Parameters[0].Direction = ParameterDirection.Input;
                            command.Parameters.AddWithValue("@busystatus", busystate);
                            command.Parameters[1].SqlDbType = SqlDbType.Int;
                            command.Parameters[1].Direction = ParameterDirection.Input;
                            command.Parameters.AddWithValue("@follow", followid);
                            command.Parameters[2].SqlDbType = SqlDbType.Int;
                            command.Parameters[2].Direction = ParameterDirection.Input;
                            command.Parameters.AddWithValue("@result", "");
                            command.Parameters[3].SqlDbType = SqlDbType.Int;
                            command.Parameters[3].Direction = ParameterDirection.Output;

                            command.ExecuteNonQuery();
                        }

                    }
                    catch (Exception ex)
                    {
                        s1 = string.Format("Update busystatus svg_sp_updateuserqueuebusystate {0}", ex.Message);
                        VGglobal.global_log_to_file("user", s1, 50, 0);
                    }
                }
                else
                {
                    string s = string.Format("This busystate not updated!!!");

                    VGglobal.global_log_to_file("user", s, 51, 4);
                }
            }
        }

        catch (Exception ex)
        {
            // Catches failures outside the update, such as a null or non-numeric user id, which
            // Convert.ToInt64 rejects before any database work.
            VGglobal.global_log_to_file("user", string.Format("Update busystatus svg_sp_updateuserqueuebusystate {0}", ex.Message), 52, 0);
        }
    }

    /// <summary>
    /// Stores one finished call for the user through svg_sp_insertintousercalls and returns the
    /// reply text for the client. The reply is "0 no categoryquestion" when call logging is off in
    /// VGglobal, when the user id is empty, when the call does not qualify for categorising, or on
    /// any error. Otherwise it is determine_category's result.
    /// </summary>
    [System.Web.Services.WebMethod]
    public static string insertcalldetails(string ana, string useridstring)
    {
        long wasconnected = 0;
        string s1 = string.Empty;
        string returnstr = string.Empty;
        int pos = 100;   
        // Checked before any parsing or logging, so with the flag off the input string is not
        // examined.
        if (VGglobal.clientusercalllogging == false) return "0 no categoryquestion";
        try
        {
            VGglobal.global_log_to_file("user", string.Format("insert call details {0} for userid {1}", ana, useridstring), 67, 4);
            string con_str = VGglobal.get_registry_generalconnectionstring("user");
            if (useridstring.Trim().Length > 0)
            {
                long userid = Convert.ToInt64(useridstring.Trim());
                using (SqlConnection con = new SqlConnection(con_str))
                {
                    con.Open();

                    // Field positions in the packed string: 0 call id, 1 disconnect reason, 2
                    // outgoing flag, 3 connected flag, 4 start time, 5 end time, 6 peersnumber, 7
                    // extension, 8 calledextension, 9 calledname, 10 chargingdetails, 11
                    // lcrprefix, 12 peerspabxusername. The reads below do not follow field order.
                    // Each numeric field falls back to 0 when it is missing or not a number.
                    s1 = getfielde(ana, 0);
                    long callid;
                    try
                    {
                        callid = System.Convert.ToInt64(s1);
                    }
                    catch (Exception)
                    {
                        callid = 0;
                    }
                    s1 = getfielde(ana, 2);
                    long isoutgoingcall;
                    try
                    {
                        isoutgoingcall = Convert.ToInt64(s1);
                    }
                    catch (Exception)
                    {
                        isoutgoingcall = 0;
                    }
                    s1 = getfielde(ana, 3);
                    try
                    {
                        wasconnected = Convert.ToInt64(s1);
                    }
                    catch (Exception)
                    {
                        wasconnected = 0;
                    }
                    s1 = getfielde(ana, 1);
                    long discreason;
                    try
                    {
                        discreason = Convert.ToInt64(s1);
                    }
                    catch (Exception)
                    {
                        discreason = 0;
                    }
                    s1 = getfielde(ana, 4);
                    DateTime starttime;
                    // getdatee turns a missing or malformed time into its fixed fallback value
                    // rather than failing the insert.
                    starttime = getdatee(s1);
                    s1 = getfielde(ana, 5);
                    DateTime endtime;
                    endtime = getdatee(s1);
                    string extension;
                    extension = getfielde(ana, 7);
                    string calledextension;
                    calledextension = getfielde(ana, 8);
                    string calledname;
                    calledname = getfielde(ana, 9);
                    string peersnumber;
                    peersnumber = getfielde(ana, 6);
                    string peerspabxusername;
                    peerspabxusername = getfielde(ana, 12);
                    string lcrprefix;
                    lcrprefix = getfielde(ana, 11);
                    string chargingdetails;
                    chargingdetails = getfielde(ana, 10);

                    // The parameters are typed by index just as they are added. The two flags go
                    // as bit parameters and the texts as varchar of size 50.
                    using (SqlCommand command = new SqlCommand("svg_sp_insertintousercalls", con))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@userid", userid);
                        command.Parameters[0].SqlDbType = SqlDbType.Int;
                        command.Parameters[0].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@callid", callid);
                        command.Parameters[1].SqlDbType = SqlDbType.Int;
                        command.Parameters[1].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@isoutgoingcall", isoutgoingcall);
                        command.Parameters[2].SqlDbType = SqlDbType.Bit;
                        command.Parameters[2].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@wasconnected", wasconnected);
                        command.Parameters[3].SqlDbType = SqlDbType.Bit;
                        command.Parameters[3].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@discreason", discreason);
                        command.Parameters[4].SqlDbType = SqlDbType.Int;
                        command.Parameters[4].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@starttime", starttime);
                        command.Parameters[5].SqlDbType = SqlDbType.DateTime;
                        command.Parameters[5].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@finishedtime", endtime);
                        command.Parameters[6].SqlDbType = SqlDbType.DateTime;
                        command.Parameters[6].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@callextension", extension);
                        command.Parameters[7].SqlDbType = SqlDbType.VarChar;
                        command.Parameters[7].Size = 50;
                        command.Parameters[7].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@calledextension", calledextension);
                        command.Parameters[8].SqlDbType = SqlDbType.VarChar;
                        command.Parameters[8].Size = 50;
                        command.Parameters[8].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@calledname", calledname);
                        command.Parameters[9].SqlDbType = SqlDbType.VarChar;
                        command.Parameters[9].Size = 50;
                        command.Parameters[9].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@peersnumber", peersnumber);
                        command.Parameters[10].SqlDbType = SqlDbType.VarChar;
                        command.Parameters[10].Size = 50;
                        command.Parameters[10].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@peerspabxusername", peerspabxusername);
                        command.Parameters[11].SqlDbType = SqlDbType.VarChar;
                        command.Parameters[11].Size = 50;
                        command.Parameters[11].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@lcrprefix", lcrprefix);
                        command.Parameters[12].SqlDbType = SqlDbType.VarChar;
                        command.Parameters[12].Size = 50;
                        command.Parameters[12].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@chargingdetails", chargingdetails);
                        command.Parameters[13].SqlDbType = SqlDbType.VarChar;
                        command.Parameters[13].Size = 50;
                        command.Parameters[13].Direction = ParameterDirection.Input;

                        command.ExecuteNonQuery();
                    }

                    VGglobal.global_log_to_file("user", string.Format("insert call details point1 callid {0} isoutgoingcall {1} wasconnected {2}", callid, isoutgoingcall, wasconnected), 667, 4);
                    // Only an incoming call (outgoing flag 0) that was connected (flag 1) and has
                    // a positive call id asks for categories. determine_category runs on the same
                    // open connection with endwrapuptime false, so it sends 0 as @endmode.
                    if (callid > 0 && isoutgoingcall == 0 && wasconnected == 1)
                    {
                        
                        returnstr = determine_category(con, callid, userid, false);
                        return returnstr;
                    }
                }
            }
            else
            {
                string s = string.Format("Userid empty call details {0}", ana);
                VGglobal.global_log_to_file("user", s, 8000, 4);
            }
            return "0 no categoryquestion";
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", string.Format("Error in insertcalldetails {0} : {1}", pos, ex.Message), 8002, 0);
        }
        return "0 no categoryquestion";
    }
    
    
    /// <summary>
    /// Asks svg_sp_getcategoriesforcall which categories apply to the user's call and, when a
    /// usable answer comes back, builds the reply the client parses. The reply is a run of records:
    /// a letter tag with a number, then the text's length, a space and the text. This lets the
    /// client cut the records apart even though the texts contain spaces. A failure or a
    /// non-positive category mode gives "0 no categoryquestion". pos marks the last step reached
    /// for the error log.
    /// </summary>
    private static string determine_category(SqlConnection con, long callid, long userid, bool endwrapuptime)
    {
        string returnstr = "0 no categoryquestion";
        int categorizemode = 0, usercallsid = 0, queuenameid = 0;
        string callingstr = string.Empty;
        string callingnamestr = string.Empty;
        int pos = 100;
        int wrapuptime = 0;
        DateTime finishedtime = DateTime.Now;
        int defaultcategory = -1;
        int aftercalltimemode = -1;
        VGglobal.global_log_to_file("user", string.Format("determine category for callid {0} and userid {1} ", callid, userid), 320, 4);
        try
        {
            // Sends three inputs and creates nine output parameters with an empty value before
            // retyping them. The outputs are read back by index after ExecuteNonQuery.
            using (SqlCommand command = new SqlCommand("svg_sp_getcategoriesforcall", con))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@userid", userid);
                command.Parameters[0].SqlDbType = SqlDbType.Int;
                command.Parameters[0].Direction = ParameterDirection.Input;
                command.Parameters.AddWithValue("@callid", callid);
                command.Parameters[1].SqlDbType = SqlDbType.Int;
                command.Parameters[1].Direction = ParameterDirection.Input;
                command.Parameters.AddWithValue("@endmode", (endwrapuptime ? 1 : 0));
                command.Parameters[2].SqlDbType = SqlDbType.Int;
                command.Parameters[2].Direction = ParameterDirection.Input;
                command.Parameters.AddWithValue("@usercallsid", "");
                command.Parameters[3].SqlDbType = SqlDbType.Int;
                command.Parameters[3].Direction = ParameterDirection.Output;
                command.Parameters.AddWithValue("@queuenameid", "");
                command.Parameters[4].SqlDbType = SqlDbType.Int;
                command.Parameters[4].Direction = ParameterDirection.Output;
                command.Parameters.AddWithValue("@categorizemode", "");
                command.Parameters[5].SqlDbType = SqlDbType.Int;
                command.Parameters[5].Direction = ParameterDirection.Output;
                command.Parameters.AddWithValue("@finishedtime", "");
                command.Parameters[6].SqlDbType = SqlDbType.DateTime;
                command.Parameters[6].Direction = ParameterDirection.Output;
                command.Parameters.AddWithValue("@calling", "");
                command.Parameters[7].SqlDbType = SqlDbType.VarChar;
                command.Parameters[7].Size = 255;
                command.Parameters[7].Direction = ParameterDirection.Output;
                command.Parameters.AddWithValue("@callingname", "");
                command.Parameters[8].SqlDbType = SqlDbType.VarChar;
                command.Parameters[8].Size = 255;
                command.Parameters[8].Direction = ParameterDirection.Output;
                command.Parameters.AddWithValue("@wrapuptime", "");
                command.Parameters[9].SqlDbType = SqlDbType.Int;
                command.Parameters[9].Direction = ParameterDirection.Output;
                command.Parameters.AddWithValue("@aftercalltimemode", "");
                command.Parameters[10].SqlDbType = SqlDbType.Int;
                command.Parameters[10].Direction = ParameterDirection.Output;
                command.Parameters.AddWithValue("@defaultcategory", "");
                command.Parameters[11].SqlDbType = SqlDbType.Int;
                command.Parameters[11].Direction = ParameterDirection.Output;

                command.ExecuteNonQuery();
                VGglobal.global_log_to_file("user", string.Format("Before analysing output ", usercallsid, queuenameid, categorizemode), 0, 4);
                usercallsid = 0;
                queuenameid = 0;
                // The mode is read first and outside any inner try, so a null mode throws to the
                // outer catch and yields the default reply. The other outputs are read only when
                // the mode is positive.
                categorizemode = Convert.ToInt32(command.Parameters[5].Value);
                VGglobal.global_log_to_file("user", string.Format("After analysing output usercallsid {0} queuenameid {1} categorizemode {2} ", usercallsid, queuenameid, categorizemode), 0, 4);
                
                // Each remaining output has its own fallback. The ids and wrap-up time become 0,
                // the finish time becomes now, the texts become empty, the after-call mode becomes
                // 0 and the default category becomes -1.
                if (categorizemode > 0)
                {
                    try
                    {
                        usercallsid = Convert.ToInt32(command.Parameters[3].Value);
                    }
                    catch (Exception)
                    {
                        usercallsid = 0;
                    }
                    try
                    {
                        queuenameid = Convert.ToInt32(command.Parameters[4].Value);
                    }
                    catch (Exception)
                    {
                        queuenameid = 0;
                    }
                    try
                    {
                        finishedtime = Convert.ToDateTime(command.Parameters[6].Value);
                    }
                    catch (Exception)
                    {
                        finishedtime = DateTime.Now;
                    }
                    try
                    {
                        callingstr = Convert.ToString(command.Parameters[7].Value);
                    }
                    catch (Exception)
                    {
                        callingstr = string.Empty;
                    }
                    try
                    {
                        callingnamestr = Convert.ToString(command.Parameters[8].Value);
                    }
                    catch (Exception)
                    {
                        callingnamestr = string.Empty;
                    }
                    try
                    {
                        wrapuptime = Convert.ToInt32(command.Parameters[9].Value);
                    }
                    catch (Exception)
                    {
                        wrapuptime = 0;
                    }
                    try
                    {
                        aftercalltimemode = Convert.ToInt32(command.Parameters[10].Value);
                    }
                    catch (Exception)
                    {
                        aftercalltimemode = 0;
                    }
                    try
                    {
                        defaultcategory = Convert.ToInt32(command.Parameters[11].Value);
                    }
                    catch (Exception)
                    {
                        defaultcategory = -1;
                    }
                }
                VGglobal.global_log_to_file("user", string.Format("svg_sp_getcategoriesforlastcall usercallsid {0} queuenameid {1} categorizemode {2}", usercallsid, queuenameid, categorizemode), 4231, 4);
            }
            // All three values must be positive; otherwise the default reply set at the start is
            // returned.
            if (usercallsid > 0 && queuenameid > 0 && categorizemode > 0)
            {
                pos = 101;
                // Lists the categories linked to the queue in their sequence order. queuenameid is
                // an int, so only digits are formatted into the query.
                string queryStr = string.Format("select dbo.svg_ta_callcategories.callcategoryid, name from dbo.svg_ta_callcategories inner join dbo.svg_ta_queuecallcategories on dbo.svg_ta_callcategories.callcategoryid = dbo.svg_ta_queuecallcategories.callcategoryid where queuenameid = {0} order by sequence", queuenameid);
                pos = 102;
                using (SqlCommand command = new SqlCommand(queryStr, con))
                {
                    command.CommandType = CommandType.Text;
                    pos = 103;
                    SqlDataReader reader = command.ExecuteReader();
                    // With no linked categories nothing is appended and the default reply stays,
                    // so the client is not asked to categorise.
                    if (reader.Read())
                    {
                        pos = 104;
                        
                        // The heading is get_static_tekst text 94 followed by the caller's name,
                        // the caller's number and the finish time as day-month-year hour:minute.
                        // Only the minute is padded to two digits.
                        string timestr = string.Format("{0} ({1} {2}, {3}-{4}-{5} {6}:{7:00})",
                            new object[] { get_static_tekst(94), callingnamestr, callingstr, finishedtime.Day, finishedtime.Month, finishedtime.Year, finishedtime.Hour, finishedtime.Minute });
                        // The header record is H and the usercallsid, then the heading's length
                        // and the heading. Example: a 30-character heading for usercallsid 17
                        // gives "H17 30 " followed by the heading.
                        returnstr = string.Format("H{2} {0} {1}", timestr.Length, timestr, usercallsid);
                        pos = 105;
                        do
                        {
                            pos = 106;
                            if ((reader.IsDBNull(0) == false) && (reader.IsDBNull(1) == false))
                                returnstr += string.Format("I{0} {1} {2}", reader.GetInt32(0), reader.GetString(1).Length, reader.GetString(1));
                            pos = 107;
                        } while (reader.Read());
                        pos = 108;
                        // An F0 record carrying static text 99 always follows the categories.
                        returnstr += string.Format("F0 {0} {1}", get_static_tekst(99).Length, get_static_tekst(99));
                        // The T0 record carries the default category and the wrap-up time. It is
                        // sent only when a default exists and the after-call mode is not 3.
                        // Example: default 4 and wrap-up time 30 give the text "4 30", so the
                        // record is "T0 4 4 30".
                        if (defaultcategory > 0 && aftercalltimemode != 3)
                        {
                            string s0 = string.Format("{0} {1}", defaultcategory, wrapuptime);
                            returnstr += string.Format("T0 {0} {1}", s0.Length, s0);
                        }
                        // The N0 record always ends the reply, holding the after-call mode, the
                        // wrap-up time and static text 92 in one text.
                        string s1 = string.Format("{0} {1} {2}", aftercalltimemode, wrapuptime, get_static_tekst(92));
                        returnstr += string.Format("N0 {0} {1}", s1.Length, s1);
                        pos = 109;
                    }
                    reader.Close();
                }
                pos = 100;
                VGglobal.global_log_to_file("user", string.Format("svg_sp_getcategoriesforlastcall returning {0} ", returnstr), 884231, 4);
                pos = 111;

                return returnstr;
            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", string.Format("Error in determine_category{0} : {1}", pos, ex.Message), 8002, 0);
            // Resets the reply so that a failure part-way through the records never returns a
            // partly built list.
            returnstr = "0 no categoryquestion";
        }
        return returnstr;

    }

    /// <summary>
    /// Sets the user's queue status to 6 through svg_sp_updateuserqueuestatus, the same procedure
    /// userdatachanged uses, with -1 as the line count and an empty extension. An empty user id
    /// does nothing. A null or non-numeric id and any database error are logged.
    /// </summary>
    [System.Web.Services.WebMethod]
    public static void environnotavail(string useridstring)
    {
        int numlines = -1;
        string extension = string.Empty;
        try
        {
            string con_str = VGglobal.get_registry_generalconnectionstring("user");

            if (useridstring.Length > 0)
            {
                long userid = Convert.ToInt64(useridstring.Trim());
                using (SqlConnection con = new SqlConnection(con_str))
                {
                    con.Open();
                    VGglobal.global_log_to_file("user", string.Format("environnotavail setting to 6", new object[0]), 8003, 4);
                    using (SqlCommand command = new SqlCommand("svg_sp_updateuserqueuestatus", con))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@userid", userid);
                        command.Parameters[0].SqlDbType = SqlDbType.Int;
                        command.Parameters[0].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@status", 6);
                        command.Parameters[1].SqlDbType = SqlDbType.Int;
                        command.Parameters[1].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@numlines", numlines);
                        command.Parameters[2].SqlDbType = SqlDbType.Int;
                        command.Parameters[2].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@extension", extension);
                        command.Parameters[3].SqlDbType = SqlDbType.VarChar;
                        command.Parameters[3].Size = 255;
                        command.Parameters[3].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@result", "");
                        command.Parameters[4].SqlDbType = SqlDbType.Int;
                        command.Parameters[4].Direction = ParameterDirection.Output;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 8005, 0);
        }
    }

    /// <summary>
    /// Turns a packed presence string into a queue status, a line count and an extension, and
    /// stores them through svg_sp_updateuserqueuestatus. Fields 0 and 1 are the away and
    /// do-not-disturb flags, field 2 is the number of lines, and each line then takes four fields.
    /// Parse errors are logged and the update still runs with whatever was derived; database errors
    /// are logged too.
    /// </summary>
    [System.Web.Services.WebMethod]
    public static void userdatachanged(string ana, string useridstring)
    {
        int away = 0;
        int donotdisturb = 0;
        long newstate = 3; //aavailable
        string extension = string.Empty;
        int newline = 15;
        int numbersofline = -1;

        VGglobal.global_log_to_file("user", string.Format("userdatachanged: {0} ", ana), 1823, 4);

        // Parsed before either try block, so a null or non-numeric user id throws out of the page
        // method rather than being logged.
        long userid = Convert.ToInt64(useridstring.Trim());
        try
        {
            string s1 = getfielde(ana, 0);
            try
            {
                away = Convert.ToInt16(s1);
            }
            catch (Exception)
            {
                away = 0;
            }
            s1 = getfielde(ana, 1);
            try
            {
                donotdisturb = Convert.ToInt16(s1);
            }
            catch (Exception)
            {
                donotdisturb = 0;
            }
            // An empty field 2 sends -1 as the line count and leaves the extension empty. Text
            // that is not a number sends 0 and skips the line scan.
            s1 = getfielde(ana, 2);
            if (s1 != string.Empty)
            {
                try
                {
                    numbersofline = Convert.ToInt16(s1);
                }
                catch (Exception)
                {
                    numbersofline = 0;
                }

                if (numbersofline > 0)
                {
                    // Line n occupies fields 4n+3 to 4n+6: extension, line name, line id and
                    // outgoing flag. A parse error skips only that line, and the scan continues.
                    for (int nol = 0; nol < numbersofline; nol++)
                    {
                        try
                        {
                            int lineid = Convert.ToInt16(getfielde(ana, 4 * nol + 5));

                            string phoneextension = getfielde(ana, 4 * nol + 3);
                            string linename = getfielde(ana, 4 * nol + 4);
                            string outcall = getfielde(ana, 4 * nol + 6);
                            // Only the exact text "True" counts as outgoing. An outgoing line
                            // sends its bare extension, and a line id of 0 becomes 9999 so that it
                            // ends the scan below.
                            if (outcall == "True")
                            {
                                extension = string.Format("{0}", phoneextension);
                                if (lineid == 0000) lineid = 9999;
                            }
                            else
                            {
                                // An incoming line with a name is sent as extension->name and also
                                // ends the scan; without a name, the bare extension is used.
                                if (linename != string.Empty)
                                {
                                    extension = string.Format("{0}->{1}", phoneextension, linename);
                                    lineid = 9999;
                                }
                                else extension = phoneextension;
                            }
                            VGglobal.global_log_to_file("user", string.Format("lineid is {0} extension = {1}", lineid, extension), 18234, 4);
                            // A line id of 9999 stops the scan, so that line's extension is the
                            // one sent; otherwise the last line read wins. Example: the first line
                            // is 201 with no name and id 3, the second is 202 named Sales, and
                            // both are incoming. The first gives newline 3, and the second sets
                            // "202->Sales" and breaks.
                            if (lineid == 9999)
                            {
                                newline = lineid;
                                break;
                            }
                            if (lineid == 0 && System.Convert.ToInt16(outcall) == 1 && s1 == string.Empty)
                            {
                                newline = -1;
                                break;
                            }
                            // Otherwise keeps the lowest line id seen so far, starting from 15.
                            if (lineid < newline)
                            {
                                newline = lineid;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            else numbersofline = -1;
            // Do-not-disturb is applied after away, so with both flags at 1 the status is 5. Flags
            // other than 1 keep status 3.
            if (away == 1) newstate = 4; //away
            if (donotdisturb == 1) newstate = 5; //donotdisturb
            VGglobal.global_log_to_file("user", string.Format("Away = {0} donotdisturb = {1} newstatus = {2}", away, donotdisturb, newstate), 8007, 4);
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 8008, 0);
        }

        string con_str = VGglobal.get_registry_generalconnectionstring("user");

        try
        {
            using (SqlConnection con = new SqlConnection(con_str))
            {
                con.Open();
                using (SqlCommand command = new SqlCommand("svg_sp_updateuserqueuestatus", con))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@userid", userid);
                    command.Parameters[0].SqlDbType = SqlDbType.Int;
                    command.Parameters[0].Direction = ParameterDirection.Input;
                    command.Parameters.AddWithValue("@status", newstate);
                    command.Parameters[1].SqlDbType = SqlDbType.Int;
                    command.Parameters[1].Direction = ParameterDirection.Input;
                    command.Parameters.AddWithValue("@numlines", numbersofline);
                    command.Parameters[2].SqlDbType = SqlDbType.Int;
                    command.Parameters[2].Direction = ParameterDirection.Input;
                    command.Parameters.AddWithValue("@extension", extension);
                    command.Parameters[3].SqlDbType = SqlDbType.VarChar;
                    command.Parameters[3].Size = 255;
                    command.Parameters[3].Direction = ParameterDirection.Input;
                    command.Parameters.AddWithValue("@result", "");
                    command.Parameters[4].SqlDbType = SqlDbType.Int;
                    command.Parameters[4].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 8008, 0);
        }
    }


    /// <summary>
    /// Passes a wrap-up time increment to svg_sp_updateuseraftercalltime and reads back when the
    /// user's wrap-up ends. With categoryscreen set, it returns "1:" followed by the seconds from
    /// now to that time. Otherwise, and on any error, it returns "0:no categoryscreen".
    /// </summary>
    [System.Web.Services.WebMethod]
    public static string updateaftercalltime(int incrementplus, string useridstring, bool categoryscreen)
    {
        DateTime wrapupsuspendtime = DateTime.Now;
        try
        {
            VGglobal.global_log_to_file("user", string.Format("updateaftercalltime incrementplus = {0}, useridstring = {1} , categoryscreen {2}", incrementplus, useridstring, categoryscreen), 18007, 4);
            
            string con_str = VGglobal.get_registry_generalconnectionstring("user");

            // With an empty user id no procedure runs and the end time stays at the moment the
            // method started. A category-screen call then returns a value at or just below zero
            // seconds.
            if (useridstring.Length > 0)
            {
                int userid = Convert.ToInt32(useridstring);
                using (SqlConnection con = new SqlConnection(con_str))
                {
                    con.Open();
                    using (SqlCommand command = new SqlCommand("svg_sp_updateuseraftercalltime", con))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@userid", userid);
                        command.Parameters[0].SqlDbType = SqlDbType.Int;
                        command.Parameters[0].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@incrementplus", incrementplus);
                        command.Parameters[1].SqlDbType = SqlDbType.Int;
                        command.Parameters[1].Direction = ParameterDirection.Input;
                        command.Parameters.AddWithValue("@wrapupsuspendtime", "");
                        command.Parameters[2].SqlDbType = SqlDbType.DateTime;
                        command.Parameters[2].Direction = ParameterDirection.Output;
                        command.ExecuteNonQuery();
                        // A null output makes Convert.ToDateTime throw, which lands in the catch
                        // and gives the no-category-screen reply even when categoryscreen is set.
                        wrapupsuspendtime = Convert.ToDateTime(command.Parameters[2].Value);
                        VGglobal.global_log_to_file("user", string.Format("updateaftercalltime incrementplus = {0}, useridstring = {1} , categoryscreen {2} wrapupsuspendtime {3}", incrementplus, useridstring, categoryscreen, wrapupsuspendtime), 18007, 4);
                    }
                }
            }
            if (categoryscreen)
            {
                string returnstr = "1:{0}";
                // TotalSeconds keeps its fraction and is formatted with the current culture.
                // Example: 45.5 seconds left gives "1:45.5", or "1:45,5" under a culture with a
                // decimal comma. A time already past gives a negative number.
                TimeSpan interval = wrapupsuspendtime - DateTime.Now;
                
                return string.Format(returnstr, interval.TotalSeconds);
            }
            return "0:no categoryscreen";
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", string.Format("Error in updateaftercalltime: {0} ", ex.Message), 8008, 0);
            return "0:no categoryscreen";
        }
    }

    /// <summary>
    /// Returns field pos of a packed string, or empty when that field is missing; a null input also
    /// yields empty. Field 0 is the text between the first "[" and the first "]!-![" separator.
    /// Field n is the text between the n-th separator and the next one, so every field must be
    /// closed by a separator. Example: "A[12]!-![0]!-![3]!-![" gives 12, 0 and 3 for fields 0 to 2,
    /// while field 3 is empty because no separator follows it.
    /// </summary>
    private static string getfielde(string input, long pos)
    {
        long mpos = -1;
        string separator1 = "[";
        string separator = "]!-![";
        string returnstr = string.Empty;
        int pos1 = -1;
        int pos2 = -1;

        try
        {
            // For field 0, a "[" at index 0 gives position 0, which the check below treats as not
            // found. Field 0 therefore needs at least one character before its bracket.
            if (pos == 0) pos1 = input.IndexOf(separator1); else
            {
                pos1 = 0;
                // Finds the pos-th separator, stepping one past every match except the last so the
                // next search starts after it. A missing separator ends the search with -1.
                for (mpos = 1; mpos <= pos; mpos++)
                {

                    pos1 = input.IndexOf(separator, pos1);
                    if (pos1 < 0)
                    {
                        break;
                    }

                    if (mpos < pos) pos1++;
                }
            }
            if (pos1 <= 0) returnstr = string.Empty;
            else
            {
                pos2 = input.IndexOf(separator, pos1 + 1);
                // Skips the one-character "[" for field 0 and the five-character separator for
                // other fields. When no closing separator follows, pos2 is -1 and the field is
                // empty.
                if (pos2 >= pos1) if (pos == 0) returnstr = input.Substring(pos1 + 1, pos2 - pos1 - 1); else  returnstr = input.Substring(pos1 + 5, pos2 - pos1 - 5);
                else returnstr = string.Empty;
            }
        }
        catch (Exception)
        {
            returnstr = string.Empty;
        }
        return returnstr;
    }

    /// <summary>
    /// Reads a fixed-layout timestamp of exactly 19 characters laid out as yyyy-MM-dd HH:mm:ss. The
    /// characters between the parts are not checked. A wrong length, a non-digit part or an
    /// out-of-range value gives the fixed fallback built here.
    /// </summary>
    private static DateTime getdatee(string info)
    {
        string convert = info;
        // The length test sits outside the try, so a null argument would throw. getfielde, the
        // only source of its input here, returns empty rather than null.
        if (convert.Length != 19)
        {
            DateTime n = new DateTime(1970, 1, 1, 0, 0, 0);
            return n;
        }
        try
        {
            DateTime d = new DateTime(Convert.ToInt32(convert.Substring(0, 4)), Convert.ToInt32(convert.Substring(5, 2)),
                Convert.ToInt32(convert.Substring(8, 2)),
                Convert.ToInt32(convert.Substring(11, 2)),
                Convert.ToInt32(convert.Substring(14, 2)),
                Convert.ToInt32(convert.Substring(17, 2)));
            return d;
        }
        catch (Exception)
        {
            DateTime n = new DateTime(1970, 1, 1, 0, 0, 0);
            return n;
        }
    }

    /// <summary>
    /// Adds a notice to the update panel: the image and get_tekst text 61. It turns off Timer1 so
    /// the page stops its timed postbacks, then pushes the panel to the browser with Update. The
    /// label skips view state, so it shows only on the request that adds it.
    /// </summary>
    private void show_nodashboardlicensescreen()
    {
        System.Web.UI.WebControls.Image img1 = new System.Web.UI.WebControls.Image();
        img1.ImageUrl = "images\\VG1000.png";
        img1.CssClass = "nostatimage";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(img1);

        Label label1 = new Label();
        label1.Text = get_tekst(61);
        label1.EnableViewState = false;
        label1.CssClass = "nostattext";
        Timer1.Enabled = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(label1);
        UpdatePanel1.Update();
    }

    /// <summary>
    /// Builds the same notice as show_nodashboardlicensescreen, but with text 89 when licensesystem
    /// is 1 and text 90 for any other value.
    /// </summary>
    private void show_novglicensescreen(int licensesystem)
    {
        System.Web.UI.WebControls.Image img1 = new System.Web.UI.WebControls.Image();
        img1.ImageUrl = "images\\VG1000.png";
        img1.CssClass = "nostatimage";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(img1);

        Label label1 = new Label();
        if (licensesystem == 1)
            label1.Text = get_tekst(89);
        else
            label1.Text = get_tekst(90);
        label1.EnableViewState = false;
        label1.CssClass = "nostattext";
        Timer1.Enabled = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(label1);
        UpdatePanel1.Update();
    }
}
