/*
 * Answers a request with call center data as JSON text. Page_Load reads the parameters from the
 * query string, falls back to headers of the same name, and takes credentials only from the
 * Username and Password headers. It checks through SWConfigDataClientLib that the caller holds one
 * of four built-in roles, then validates the function name, both timestamps (via check_datetime),
 * the filter and the numeric ids, answering 401, 403 or 400 when a check fails. getjsondata runs
 * the SQL for the chosen function and builds the JSON by string concatenation, reporting failures
 * and missing single records through two ref flags that Page_Load turns into 500 or 404.
 */
using System;
using System.Data.SqlClient;
using SWConfigDataClientLib;



// This webpage exports call center data (queues, users, calls, logs, wallboards)
// in formatted JSON format.


public partial class apirest : System.Web.UI.Page
{
    /// <summary>
    /// Handles the whole request in a fixed order: read parameters, authenticate, validate, then
    /// write the output of getjsondata. Every early exit sets its status code before Response.End.
    /// The outer catch logs any escaping exception together with the last pos value reached.
    /// </summary>
    protected void Page_Load(Object sender, EventArgs e)
    {
        // Credentials are filled only from request headers and are never read from the query
        // string.
        string vgusername = string.Empty;
        string vgpassword = string.Empty;

        // Each request parameter starts as an empty string, so the header loop below can tell
        // whether the query string already supplied it.
        string vgfunction = string.Empty;
        string vgqueuenameid = string.Empty;

        // The two timestamps stay strings throughout: they are checked by check_datetime and then
        // handed unchanged to the SQL parameters in getjsondata.
        string vgdatetimefrom = string.Empty;
        string vgdatetimeto = string.Empty;
        string vgfilter = string.Empty;
        string vguserid = string.Empty;

        // Set through ref by getjsondata when its database work throws; it turns the response into
        // 500.
        bool error = false;
        DateTime dtfrom = DateTime.Now;
        DateTime dtto = DateTime.Now;
        // Progress marker, raised in steps of 100 as Page_Load advances and written to the log by
        // the outer catch. For example, an exception logged with pos = 300 happened after the
        // headers were read but before the role check passed.
        int pos = 100;
        // Stays true until the role check passes. It decides both the 401 at the end of the try
        // block and whether the outer catch answers 401.
        bool unauthorised = true;




        // ----------------------- MAIN FUNCTION


        try
        {

            VGglobal.global_log_to_file("api", "Starting apivg.aspx", 2, 4);

            try
            {
                // A missing key yields null, which is normalised to an empty string so that the
                // later comparisons against string.Empty and the header fallback work.
                vgfunction = Request.QueryString["Vgfunction"];
                if (vgfunction == null) vgfunction = string.Empty;
                vgqueuenameid = Request.QueryString["queuenameid"];
                if (vgqueuenameid == null) vgqueuenameid = string.Empty;
                vgdatetimefrom = Request.QueryString["datetimefrom"];
                if (vgdatetimefrom == null) vgdatetimefrom = string.Empty;
                vgdatetimeto = Request.QueryString["datetimeto"];
                if (vgdatetimeto == null) vgdatetimeto = string.Empty;
                vgfilter = Request.QueryString["filter"];
                if (vgfilter == null) vgfilter = string.Empty;
                vguserid = Request.QueryString["userid"];
                if (vguserid == null) vguserid = string.Empty;
            }
            catch (Exception ex)
            {
                // A failure here is only logged. Any parameter not yet read stays empty and can
                // still be filled from a header below.
                VGglobal.global_log_to_file("api", string.Format("Catch  error in query string {0}", ex.Message), 13, 0);
            }

            pos = 200;

            // Walks every request header once. Names are compared case-insensitively, and only the
            // first value of each header is used.
            for (int i = 0; i < this.Request.Headers.Count; i++)
            {
                // The value of a header named Password, in any letter case, is replaced by
                // asterisks in the log; every other header is logged as sent.
                VGglobal.global_log_to_file("api", string.Format("Header = {0} Value = {1}", this.Request.Headers.GetKey(i), (string.Compare(this.Request.Headers.GetKey(i), "Password", true) == 0) ? "******" : this.Request.Headers.GetValues(i)[0]), 2, 4);
                // Username and Password are taken from headers regardless of what the query string
                // holds.
                if (string.Compare(this.Request.Headers.GetKey(i), "Username", true) == 0) vgusername = this.Request.Headers.GetValues(i)[0];
                if (string.Compare(this.Request.Headers.GetKey(i), "Password", true) == 0) vgpassword = this.Request.Headers.GetValues(i)[0];
                // The remaining parameters are taken from a header only if the query string left
                // them empty, so the query string has priority. For example, ?filter=missed
                // together with a filter header of all still yields missed.
                if ((string.Compare(this.Request.Headers.GetKey(i), "VGfunction", true) == 0) && (vgfunction == string.Empty)) vgfunction = this.Request.Headers.GetValues(i)[0];
                if ((string.Compare(this.Request.Headers.GetKey(i), "queuenameid", true) == 0) && (vgqueuenameid == string.Empty)) vgqueuenameid = this.Request.Headers.GetValues(i)[0];
                if ((string.Compare(this.Request.Headers.GetKey(i), "datetimefrom", true) == 0) && (vgdatetimefrom == string.Empty)) vgdatetimefrom = this.Request.Headers.GetValues(i)[0];
                if ((string.Compare(this.Request.Headers.GetKey(i), "datetimeto", true) == 0) && (vgdatetimeto == string.Empty)) vgdatetimeto = this.Request.Headers.GetValues(i)[0];
                if ((string.Compare(this.Request.Headers.GetKey(i), "filter", true) == 0) && (vgfilter == string.Empty)) vgfilter = this.Request.Headers.GetValues(i)[0];
                if ((string.Compare(this.Request.Headers.GetKey(i), "userid", true) == 0) && (vguserid == string.Empty)) vguserid = this.Request.Headers.GetValues(i)[0];
            }


            pos = 300;
            // Set before any output, so both the JSON body and the bare error responses carry this
            // content type.
            Response.ContentType = "application/json";

            // Only the username is shown between the X marks; the password slot always shows
            // asterisks.
            VGglobal.global_log_to_file("api", string.Format("Setting username: X{0}X and password x{1}X", vgusername, "******"), 7, 4);

            // The configuration client gets its web service base URL from the registry helper and
            // the caller's header credentials. The role queries below run with these credentials,
            // and a refused login throws into the outer catch.
            SWConfigDataClientLib.LibManager swconfigman = new LibManager();
            swconfigman.WSBaseUrl = VGglobal.get_registry_swyxadmin("api");
            swconfigman.AuthenticationMode = SProxyObject.AuthenticationMode.VelvodexITOnly;
            swconfigman.Username = vgusername;
            swconfigman.Password = vgpassword;

            // Access needs any one of the four built-in roles. The checks short-circuit, so later
            // roles are queried only when earlier ones are missing. Without any of them, the
            // request reaches the 401 below.
            if ((swconfigman.HasCurrentUserRole(WSConfigManager.BuildInRoles.WebTKPluginAppRole)) ||
                (swconfigman.HasCurrentUserRole(WSConfigManager.BuildInRoles.VelvodexITAdministrator)) ||
                (swconfigman.HasCurrentUserRole(WSConfigManager.BuildInRoles.VelvodexServerAdministrator)) ||
                (swconfigman.HasCurrentUserRole(WSConfigManager.BuildInRoles.BVGP_MonitoringUsers)))
            {
                pos = 400;
                VGglobal.global_log_to_file("api", string.Format("User has some admin rights"), 4, 4);
                // 200 is the default. It is replaced only by a validation failure (403 or 400), an
                // error (500), or a missing single record (404).
                Response.StatusCode = 200;
                unauthorised = false;

                pos = 500;

                // Function names are matched case-insensitively. Anything other than the nine
                // listed names is refused with 403 before any database access.
                if ((string.Compare(vgfunction, "queues", true) != 0) &&
                    (string.Compare(vgfunction, "users", true) != 0) &&
                    (string.Compare(vgfunction, "calls", true) != 0) &&
                    (string.Compare(vgfunction, "userattempts", true) != 0) &&
                    (string.Compare(vgfunction, "userslog", true) != 0) &&
                    (string.Compare(vgfunction, "categories", true) != 0) &&
                    (string.Compare(vgfunction, "wallboards", true) != 0) &&
                    (string.Compare(vgfunction, "wrapuplogs", true) != 0) &&
                    (string.Compare(vgfunction, "firstcall", true) != 0)
                    )
                {
                    VGglobal.global_log_to_file("api", string.Format("Unknown vgfunction {0} : Valid functions are queues, users, calls , userattempts, userslog, categories, wallboards, wrapuplogs and firstcall.", vgfunction), 15, 0);
                    Response.StatusCode = 403;
                    // Response.End aborts the request thread in ASP.NET, so control continues in
                    // the outer catch with a ThreadAbortException. Because unauthorised is already
                    // false there, the status code set here is kept.
                    Response.End();
                    Response.Close();
                    return;
                }

                pos = 600;
                // check_datetime accepts an empty value, so a missing datetimefrom passes here.
                // Whether a function requires it is decided in the next steps.
                if (!check_datetime(vgdatetimefrom))
                {
                    VGglobal.global_log_to_file("api", string.Format("Datetimefrom {0} has wrong format (for instance 2019-11-06T16:12:26.000Z).", vgdatetimefrom), 15, 0);
                    Response.StatusCode = 400;
                    Response.End();
                    Response.Close();
                    return;
                }

                pos = 700;
                // Same format rule for the upper bound, which is also allowed to be empty at this
                // point.
                if (!check_datetime(vgdatetimeto))
                {
                    VGglobal.global_log_to_file("api", string.Format("Datetimeto {0} has wrong format (for instance 2019-11-06T16:12:26.000Z).", vgdatetimeto), 16, 0);
                    Response.StatusCode = 400;
                    Response.End();
                    Response.Close();
                    return;
                }

                pos = 800;
                // These four functions select rows by a time window, so both bounds are required.
                // Each missing bound is logged separately before the 400 is sent.
                if ((string.Compare(vgfunction, "calls", true) == 0) ||
                    (string.Compare(vgfunction, "userattempts", true) == 0) ||
                    (string.Compare(vgfunction, "userslog", true) == 0) ||
                    (string.Compare(vgfunction, "wrapuplogs", true) == 0))
                    if ((vgdatetimefrom == string.Empty) ||
                        (vgdatetimeto == string.Empty))
                    {
                        if (vgdatetimefrom == string.Empty) VGglobal.global_log_to_file("api", string.Format("Datetimefrom {0} is empty. Not allowed with vgfunction {1}", vgdatetimefrom, vgfunction), 16, 0);
                        if (vgdatetimeto == string.Empty) VGglobal.global_log_to_file("api", string.Format("Datetimeto {0} is empty. Not allowed with vgfunction {1}", vgdatetimeto, vgfunction), 16, 0);
                        Response.StatusCode = 400;
                        Response.End();
                        Response.Close();
                        return;
                    }

                pos = 900;
                // Only calls and userattempts use the filter, compared case-insensitively. Empty
                // and all add no condition, and missed and connected narrow the query in
                // getjsondata. Any other value is refused with 400.
                if ((string.Compare(vgfunction, "calls", true) == 0) ||
                    (string.Compare(vgfunction, "userattempts", true) == 0))
                    if ((vgfilter != string.Empty) && 
                        (string.Compare(vgfilter, "all", true) != 0) &&
                        (string.Compare(vgfilter, "missed", true) != 0) &&
                        (string.Compare(vgfilter, "connected", true) != 0))
                    {
                        VGglobal.global_log_to_file("api", string.Format("Unknown filter {0}  with vgfunction {1}", vgfilter, vgfunction), 16, 0);
                        Response.StatusCode = 400;
                        Response.End();
                        Response.Close();
                        return;
                    }

                pos = 1000;
                // queuenameid is only validated where it is used. Non-numeric text, overflow and
                // "0" all become 0 and are rejected, and so are negative numbers.
                if ((string.Compare(vgfunction, "queues", true) == 0) ||
                   (string.Compare(vgfunction, "calls", true) == 0))
                    if (vgqueuenameid != string.Empty)
                    {
                        int s = 0;
                        try
                        {
                            s = Convert.ToInt32(vgqueuenameid);
                        }
                        catch (Exception)
                        {
                            s = 0;
                        }
                        if (s <= 0)
                        {
                            VGglobal.global_log_to_file("api", string.Format("Invalid queuenameid {0}  with vgfunction {1}", vgqueuenameid, vgfunction), 16, 0);
                            Response.StatusCode = 400;
                            Response.End();
                            Response.Close();
                            return;
                        }
                    }

                pos = 1100;
                // Same rule as queuenameid: 0, negative numbers and non-numeric text are rejected.
                if ((string.Compare(vgfunction, "users", true) == 0) ||
                    (string.Compare(vgfunction, "userattempts", true) == 0) ||
                    (string.Compare(vgfunction, "userslog", true) == 0) ||
                    (string.Compare(vgfunction, "wrapuplogs", true) == 0))
                    if (vguserid != string.Empty)
                    {
                        int s = 0;
                        try
                        {
                            s = Convert.ToInt32(vguserid);
                        }
                        catch (Exception)
                        {
                            s = 0;
                        }
                        if (s <= 0)
                        {
                            VGglobal.global_log_to_file("api", string.Format("Invalid userid {0}  with vgfunction {1}", vguserid, vgfunction), 16, 0);
                            Response.StatusCode = 400;
                            Response.End();
                            Response.Close();
                            return;
                        }
                    }

                pos = 1200;
                // Starts true. getjsondata clears it only when a single queue or user was asked
                // for and no row matched.
                bool datafound = true;
                // The body is written before the status code changes. This works because output
                // stays buffered until the Flush below sends the headers, so the 500 or 404 has to
                // be decided before that call.
                Response.Write(getjsondata(vgfunction, vgqueuenameid, vgdatetimefrom, vgdatetimeto, vgfilter, vguserid, ref error, ref datafound));
                // An error takes precedence over not-found. In that case the body written above
                // can be partial JSON, built before the exception occurred.
                if (error) Response.StatusCode = 500;
                else if (!datafound) Response.StatusCode = 404;
                // Sends the headers and the buffered body, after which the status code is fixed.
                Response.Flush();
            }
            else
            {
                // No role matched. Nothing is written, and unauthorised stays true, so the block
                // below answers 401.
                VGglobal.global_log_to_file("api", string.Format("User has no admin rights!!!!!!"), 5, 0);
            }

            if (unauthorised)
            {
                // Reached without an exception only when the role check failed.
                Response.StatusCode = 401;
                Response.End();
                Response.Close();
            }
            else Response.Close();
        }
        catch (Exception ex)
        {
            // pos shows where Page_Load was when the exception escaped. For example, pos = 300
            // means the failure occurred while creating the configuration client or querying
            // roles.
            VGglobal.global_log_to_file("api", string.Format("Catch final error {0} on pos = {1}", ex.Message, pos), 3, 0);
            // A refused PBX login throws before the role check: it answers 401 like a missing role.
            if (unauthorised && !(ex is System.Threading.ThreadAbortException)) Response.StatusCode = 401;
        }
    }

    /// <summary>
    /// Builds the JSON text for one function and returns it; its inputs arrive already validated by
    /// Page_Load. The function names are distinct, so at most one branch runs, and an unknown name
    /// returns an empty string. Any exception sets error and returns whatever text was built up to
    /// that point; datafound is cleared only in the queues and users branches.
    /// </summary>
    public string getjsondata(string vgfunction, string vgqueuenameid, string vgdatetimefrom, string vgdatetimeto,
                              string vgfilter, string vguserid, ref bool error, ref bool datafound)
    {
        // 0 means no id was given. The queues and users branches then return an array of all rows
        // instead of a single object.
        int queuenameid = 0;
        int userid = 0;

        string retval = string.Empty;
        string querystr = string.Empty;
        // Shared by every branch. It is true until the first element is written, so a comma goes
        // before every element except the first.
        bool firstel = true;

        // Each input is wrapped in X marks in the log, which makes leading or trailing spaces
        // visible.
        VGglobal.global_log_to_file("api", string.Format("vgfunction X{0}X , vgqueuenameid X{1}X, datetimefrom X{2}X, datetimeto X{3}X, filter X{4}X ,userid X{5}X, error X{6}X ", vgfunction, vgqueuenameid, vgdatetimefrom, vgdatetimeto, vgfilter, vguserid, error), 200, 4);



        // The same connection string also serves the extra connection that each wallboard opens
        // below.
        string generalconnectionstring = VGglobal.get_registry_generalconnectionstring("api");
        try
        {
            // The using block closes the connection even when a query throws, before the catch at
            // the end runs.
            using (SqlConnection myconn = new SqlConnection(generalconnectionstring))
            {
                // This one connection serves every branch except the nested wallboard queries.
                myconn.Open();


                // ---------------------------  queues
                if (string.Compare(vgfunction, "queues", true) == 0)
                {

                    // Page_Load has already rejected 0, negative and non-numeric input, so this conversion
                    // does not throw for requests that come through it.
                    if (vgqueuenameid != string.Empty) queuenameid = Convert.ToInt32(vgqueuenameid);

                    querystr = @"SELECT [queuenameid],[queuename] ,[priority],[queuecolorfg] ,[queuecolorbg] ,[callstrategy] ,[language] ,[ringtime] ,[forward_nousernumber],[maxwaitingtime] ,[maxwaitingtimenumber] ,[wrapuptime],[notifycolourokfg] ,[notifycolourokbg],[notifycolournotokfg] ,[notifycolournotokbg],[active] ,[license],[swyxuserid] ,[allowuserstochangepreferences],[holdmusic],[lastusermode] ,[lastusercallwithinseconds] ,[lastuserwaitforuserseconds], [callvalidminseconds]   FROM [dbo].[svg_ta_queuenames]";
                    // The id is written into the SQL text as the int that Page_Load has already
                    // shown to be positive.
                    if (queuenameid > 0) querystr += string.Format(" where queuenameid = {0}", queuenameid);
                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        SqlDataReader reader = command.ExecuteReader();
                        // With an id, the result is a bare object; without one, the rows are
                        // wrapped in an array. For example, queuenameid 5 gives {...}, while no id
                        // gives [ {...},{...} ].
                        if (queuenameid == 0) retval = "[\n";
                        else retval = "";

                        // Read is called once to detect an empty result. The do-while then handles
                        // that first row before reading the next.
                        if (reader.Read())
                        {
                            do
                            {
                                if (!firstel) retval += ",\n"; else firstel = false;
                                retval += "{\n";
                                // Each NULL column is written as a default (0 for numbers, an
                                // empty string for text, false for flags), so every object carries
                                // the same keys.
                                if (!reader.IsDBNull(0)) retval += string.Format("\"queueNameId\": {0},\n", reader.GetInt32(0)); else retval += string.Format("\"queueNameId\": {0},\n", 0);
                                // Text is passed through adjust_string_for_json before being
                                // placed between quotes.
                                if (!reader.IsDBNull(1)) retval += string.Format("\"name\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(1))); else retval += string.Format("\"name\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(2)) retval += string.Format("\"priority\": {0},\n", reader.GetInt32(2)); else retval += string.Format("\"priority\": {0},\n", 0);
                                if (!reader.IsDBNull(3))
                                {
                                    int queuecolorfg = reader.GetInt32(3);
                                    // The colour is stored as one int and split into three
                                    // components by division. For 1193046 (hex 123456) this gives
                                    // 1193046 / 65536 = 18, (1193046 / 256) % 256 = 52 and 1193046
                                    // % 256 = 86, so [18,52,86]. A NULL colour is written as a
                                    // plain 0, not as an array.
                                    retval += string.Format("\"queuecolorfg\": [\n{0},\n{1},\n{2}],\n", queuecolorfg / 65536, (queuecolorfg / 256) % 256, queuecolorfg % 256);
                                } else retval += string.Format("\"queuecolorfg\": {0},\n", 0);
                                if (!reader.IsDBNull(4))
                                {
                                    int color = reader.GetInt32(4);
                                    // Same three-way split for the background colour, written
                                    // under the key color.
                                    retval += string.Format("\"color\": [\n{0},\n{1},\n{2}],\n", color / 65536, (color / 256) % 256, color % 256);
                                } else
                                    retval += string.Format("\"color\": {0},\n", 0);
                                if (!reader.IsDBNull(5)) retval += string.Format("\"callStrategy\": {0},\n", reader.GetInt32(5)); else retval += string.Format("\"callStrategy\": {0},\n", 0);
                                if (!reader.IsDBNull(6)) retval += string.Format("\"language\": {0},\n", reader.GetInt32(6)); else retval += string.Format("\"language\": {0},\n", 0);
                                if (!reader.IsDBNull(7)) retval += string.Format("\"ringtime\": {0},\n", reader.GetInt32(7)); else retval += string.Format("\"ringtime\": {0},\n", 0);
                                if (!reader.IsDBNull(8)) retval += string.Format("\"forwardNoUser\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(8))); else retval += string.Format("\"forwardNoUser\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(9)) retval += string.Format("\"maxWaitingTime\": {0},\n", reader.GetInt32(9)); else retval += string.Format("\"maxWaitingTime\": {0},\n", 0);
                                if (!reader.IsDBNull(10)) retval += string.Format("\"forwardMaxWaitingTime\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(10))); else retval += string.Format("\"forwardMaxWaitingTime\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(11)) retval += string.Format("\"wrapupTime\": {0},\n", reader.GetInt32(11)); else retval += string.Format("\"wrapupTime\": {0},\n", 0);
                                if (!reader.IsDBNull(12))
                                {
                                    int notifycolourokfg = reader.GetInt32(12);
                                    // The four notify colours use the same split and the same
                                    // plain 0 for NULL.
                                    retval += string.Format("\"notifycolourokfg\": [\n{0},\n{1},\n{2}],\n", notifycolourokfg / 65536, (notifycolourokfg / 256) % 256, notifycolourokfg % 256);
                                }
                                else  retval += string.Format("\"notifycolourokfg\": {0},\n", 0);
                                if (!reader.IsDBNull(13))
                                {
                                    int notifycolourokbg = reader.GetInt32(13);
                                    retval += string.Format("\"notifycolourokbg\": [\n{0},\n{1},\n{2}],\n", notifycolourokbg / 65536, (notifycolourokbg / 256) % 256, notifycolourokbg % 256);
                                } else 
                                    retval += string.Format("\"notifycolourokbg\": {0},\n", 0);
                                if (!reader.IsDBNull(14))
                                {
                                    int notifycolournotokfg = reader.GetInt32(14);
                                    retval += string.Format("\"notifycolournotokfg\": [\n{0},\n{1},\n{2}],\n", notifycolournotokfg / 65536, (notifycolournotokfg / 256) % 256, notifycolournotokfg % 256);
                                } else
                                    retval += string.Format("\"notifycolournotokfg\": {0},\n", 0);
                                if (!reader.IsDBNull(15))
                                {
                                    int notifycolournotokbg = reader.GetInt32(15);
                                    retval += string.Format("\"notifycolournotokbg\": [\n{0},\n{1},\n{2}],\n", notifycolournotokbg / 65536, (notifycolournotokbg / 256) % 256, notifycolournotokbg % 256);
                                } else 
                                    retval += string.Format("\"notifycolournotokbg\": {0},\n", 0);
                                // Boolean columns become the JSON literals true or false.
                                if (!reader.IsDBNull(16)) retval += string.Format("\"active\": {0},\n", reader.GetBoolean(16) ? "true" : "false"); else retval += string.Format("\"active\": {0},\n", "false");
                                // Column 17, [license], is selected but not written. The reads
                                // that follow use indexes 18 to 24, which have to stay aligned
                                // with the SELECT list order.
                                if (!reader.IsDBNull(18)) retval += string.Format("\"swyxuserid\": {0},\n", reader.GetInt32(18)); else retval += string.Format("\"swyxuserid\": {0},\n", 0);
                                if (!reader.IsDBNull(19)) retval += string.Format("\"allowUserToChangePreference\": {0},\n", reader.GetBoolean(19) ? "true" : "false"); else retval += string.Format("\"allowUserToChangePreference\": {0},\n", "false");
                                if (!reader.IsDBNull(20)) retval += string.Format("\"holdMusic\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(20))); else retval += string.Format("\"holdMusic\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(21)) retval += string.Format("\"lastusermode\": {0},\n", reader.GetInt32(21)); else retval += string.Format("\"lastusermode\": {0},\n", 0);
                                if (!reader.IsDBNull(22)) retval += string.Format("\"lastusercallwithinseconds\": {0},\n", reader.GetInt32(22)); else retval += string.Format("\"lastusercallwithinseconds\": {0},\n", 0);
                                if (!reader.IsDBNull(23)) retval += string.Format("\"lastuserwaitforuserseconds\": {0},\n", reader.GetInt32(23)); else retval += string.Format("\"lastuserwaitforuserseconds\": {0},\n", 0);
                                // The last key has no trailing comma, which keeps the object valid
                                // JSON.
                                if (!reader.IsDBNull(24)) retval += string.Format("\"callvalidminseconds\": {0}\n", reader.GetInt32(24)); else retval += string.Format("\"callvalidminseconds\": {0}\n", 0);
                                retval += "}\n";
                            } while (reader.Read());
                            // Only the array form gets a closing bracket.
                            if (queuenameid == 0) retval += @"]";
                        }
                        else if (queuenameid == 0) retval = "[]"; else
                        {
                            // A requested queue id with no matching row gives a single-space body
                            // and datafound false, which Page_Load turns into 404. The list form
                            // answers [] instead.
                            retval = " ";
                            datafound = false;
                        }
                        reader.Close();
                    }

                }

                // ---------------------------
                // ---------------------------  users
                if (string.Compare(vgfunction, "users", true) == 0)
                {
                    // Same single-object versus array rule as for queues, keyed on userid.
                    if (vguserid != string.Empty) userid = Convert.ToInt32(vguserid);

                    querystr = @"SELECT [userid],[name],[active],[swyxuserid],[aftercalltimemode] FROM [dbo].[svg_ta_users]";
                    // The id is appended as the validated int, and without it all users are
                    // listed.
                    if (userid > 0) querystr += string.Format(" where userid = {0}", userid);
                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        SqlDataReader reader = command.ExecuteReader();
                        if (userid == 0) retval = "[\n";
                        else retval = "";

                        if (reader.Read())
                        {
                            do
                            {
                                if (!firstel) retval += ",\n"; else firstel = false;
                                retval += "{\n";
                                if (!reader.IsDBNull(0)) retval += string.Format("\"userId\": {0},\n", reader.GetInt32(0)); else retval += string.Format("\"userId\": {0},\n", 0);
                                if (!reader.IsDBNull(1)) retval += string.Format("\"name\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(1))); else retval += string.Format("\"name\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(2)) retval += string.Format("\"active\": {0},\n", reader.GetBoolean(2) ? "true" : "false"); else retval += string.Format("\"active\": {0},\n", "false");
                                // Column 4, [aftercalltimemode], is selected but not written. This
                                // key ends the object and has no trailing comma.
                                if (!reader.IsDBNull(3)) retval += string.Format("\"velvodexUserId\": {0}\n", reader.GetInt32(3)); else retval += string.Format("\"velvodexUserId\": {0}\n", 0);
                                retval += "}\n";
                            } while (reader.Read());
                            if (userid == 0) retval += @"]";
                        }
                        else if (userid == 0) retval = "[]"; else
                        {
                            // A requested user with no row gives a blank body and datafound false,
                            // so Page_Load answers 404.
                            retval = " ";
                            datafound = false;
                        }
                        reader.Close();
                    }
                }

                // ---------------------------
                // ---------------------------  calls
                if (string.Compare(vgfunction, "calls", true) == 0)
                {
                    // queuenameid narrows the calls to one queue; without it, calls from all
                    // queues are included.
                    if (vgqueuenameid != string.Empty) queuenameid = Convert.ToInt32(vgqueuenameid);


                    // The last column computes callvalid. It is 0 when result is 11 to 14 and the
                    // seconds from start to disconnection are fewer than the queue's
                    // callvalidminseconds, and 1 otherwise. For example, with a minimum of 10, a
                    // call with result 12 that disconnected after 4 seconds gives 0, and one that
                    // lasted 15 seconds gives 1. A NULL minimum counts as 0.
                    querystr = @"SELECT  [queueid],[queuenameid],[callid],[called],[priority],[starttime],[calling],[userrequesttime],[userid],[phone],[connectiontry],[connectiontime],[disconnectiontime],[endtime] ,[result],[livedate],[callingname],[specialrouting],[connectedusername],[connecteduserid],[connecteduseroutsidevggroup],[lastusermode],[lastuserid],[lastusermodevalid], case when [result] >= 11 and [result] <= 14 and datediff(second, [starttime], [disconnectiontime]) < (select isnull(callvalidminseconds,0) from [dbo].[svg_ta_queuenames] where [dbo].[svg_ta_queuenames].[queuenameid] = [dbo].[svg_ta_queue].[queuenameid]) then 0 else 1 end  FROM [dbo].[svg_ta_queue]";
                    // Calls are selected by disconnection time, with both bounds inclusive. The
                    // bounds are bound as parameters holding the raw validated strings, so the
                    // database converts them for the comparison.
                    querystr += " where disconnectiontime >= @datetimefrom and disconnectiontime <= @datetimeto";
                    if (queuenameid > 0) querystr += string.Format(" and  queuenameid = {0}", queuenameid);

                    if (vgfilter != string.Empty)
                    {
                        // missed keeps result codes 11 to 14, and connected keeps result 20. all
                        // adds no condition.
                        if (string.Compare(vgfilter, "missed", true) == 0) querystr += string.Format(" and result >= 11 and result <= 14");
                        if (string.Compare(vgfilter, "connected", true) == 0) querystr += string.Format(" and result = 20");
                    }

                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        command.Parameters.AddWithValue("@datetimefrom", vgdatetimefrom);
                        command.Parameters.AddWithValue("@datetimeto", vgdatetimeto);
                        SqlDataReader reader = command.ExecuteReader();
                        // Calls always answer an array, even when one queue was requested.
                        retval = "[\n";

                        if (reader.Read())
                        {
                            do
                            {
                                if (!firstel) retval += ",\n"; else firstel = false;
                                retval += "{\n";
                                if (!reader.IsDBNull(0)) retval += string.Format("\"queueId\": {0},\n", reader.GetInt32(0)); else retval += string.Format("\"queueId\": {0},\n", 0);
                                if (!reader.IsDBNull(1)) retval += string.Format("\"queuenameid\": {0},\n", reader.GetInt32(1)); else retval += string.Format("\"queuenameid\": {0},\n", 0);
                                if (!reader.IsDBNull(2)) retval += string.Format("\"callid\": {0},\n", reader.GetInt32(2)); else retval += string.Format("\"callid\": {0},\n", 0);
                                if (!reader.IsDBNull(3)) retval += string.Format("\"called\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(3))); else retval += string.Format("\"called\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(4)) retval += string.Format("\"priority\": {0},\n", reader.GetInt32(4)); else retval += string.Format("\"priority\": {0},\n", 0);
                                if (!reader.IsDBNull(5))
                                {
                                    DateTime myDateTime = reader.GetDateTime(5);
                                    // Every time value is written field by field as
                                    // yyyy-MM-ddTHH:mm:ss.000Z. The stored value is used as-is,
                                    // with no time zone conversion, and milliseconds are always
                                    // written as 000.
                                    retval += string.Format("\"starttime\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"starttime\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(6)) retval += string.Format("\"calling\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(6))); else retval += string.Format("\"calling\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(7))
                                {
                                    DateTime myDateTime = reader.GetDateTime(7);
                                    retval += string.Format("\"userrequesttime\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"userrequesttime\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(8)) retval += string.Format("\"userid\": {0},\n", reader.GetInt32(8)); else retval += string.Format("\"userid\": {0},\n", 0);
                                if (!reader.IsDBNull(9)) retval += string.Format("\"phone\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(9))); else retval += string.Format("\"phone\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(10)) retval += string.Format("\"connectiontry\": {0},\n", reader.GetInt32(10)); else retval += string.Format("\"connectiontry\": {0},\n", 0);
                                if (!reader.IsDBNull(11))
                                {
                                    DateTime myDateTime = reader.GetDateTime(11);
                                    retval += string.Format("\"connectiontime\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"connectiontime\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(12))
                                {
                                    DateTime myDateTime = reader.GetDateTime(12);
                                    retval += string.Format("\"disconnectiontime\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"disconnectiontime\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(13))
                                {
                                    DateTime myDateTime = reader.GetDateTime(13);
                                    retval += string.Format("\"endtime\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"endtime\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(14)) retval += string.Format("\"result\": {0},\n", reader.GetInt32(14)); else retval += string.Format("\"result\": {0},\n", 0);
                                if (!reader.IsDBNull(15))
                                {
                                    DateTime myDateTime = reader.GetDateTime(15);
                                    retval += string.Format("\"livedate\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"livedate\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(16)) retval += string.Format("\"callingname\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(16))); else retval += string.Format("\"callingname\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(17)) retval += string.Format("\"specialrouting\": {0},\n", reader.GetInt32(17)); else retval += string.Format("\"specialrouting\": {0},\n", 0);
                                if (!reader.IsDBNull(18)) retval += string.Format("\"connectedusername\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(18))); else retval += string.Format("\"connectedusername\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(19)) retval += string.Format("\"connecteduserid\": {0},\n", reader.GetInt32(19)); else retval += string.Format("\"connecteduserid\": {0},\n", 0);
                                if (!reader.IsDBNull(20)) retval += string.Format("\"connecteduseroutsidevggroup\": {0},\n", reader.GetInt32(20)); else retval += string.Format("\"connecteduseroutsidevggroup\": {0},\n", 0);
                                if (!reader.IsDBNull(21)) retval += string.Format("\"lastusermode\": {0},\n", reader.GetInt32(21)); else retval += string.Format("\"lastusermode\": {0},\n", 0);
                                if (!reader.IsDBNull(22)) retval += string.Format("\"lastuserid\": {0},\n", reader.GetInt32(22)); else retval += string.Format("\"lastuserid\": {0},\n", 0);
                                if (!reader.IsDBNull(23)) 
                                {
                                    DateTime myDateTime = reader.GetDateTime(23);
                                    retval += string.Format("\"lastusermodevalid\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                       myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"lastusermodevalid\": \"{0}\",\n", "");
                                // callvalid comes from the computed column and is the last key, so
                                // it has no trailing comma.
                                if (!reader.IsDBNull(24)) retval += string.Format("\"callvalid\": {0}\n", reader.GetInt32(24)); else retval += string.Format("\"callvalid\": {0}\n", 0);
                                retval += "}\n";

                            } while (reader.Read());
                            // userid is not assigned in this branch, so it is still 0 here and the
                            // closing bracket is always appended.
                            if (userid == 0) retval += @"]";

                        }
                        else retval = "[]";
                        reader.Close();
                    }
                }

                // ---------------------------
                // ---------------------------  userattempts
                if (string.Compare(vgfunction, "userattempts", true) == 0)
                {
                    // userid narrows the result to one user's attempts; otherwise attempts by all
                    // users are returned.
                    if (vguserid != string.Empty) userid = Convert.ToInt32(vguserid);

                    // Each user call row is joined to its queue call by callid, so attempts
                    // without a matching queue row are not returned. queueNameId and callvalid
                    // come from the queue side, and callvalid is computed exactly as in calls.
                    querystr = @"SELECT [id] ,[dbo].[svg_ta_usercalls].[userid],  [dbo].[svg_ta_usercalls].[callid] , [dbo].[svg_ta_queue].[queuenameid] ,[isoutgoingcall] ,[wasconnected] ,[discreason] ,[dbo].[svg_ta_usercalls].[starttime],[finishedtime] ,[callextension],[calledextension]  ,[calledname] ,[peersnumber],[peerspabxusername] ,[lcrprefix] ,[chargingdetails]  ,[logdate], [category], case when [result] >= 11 and [result] <= 14 and datediff(second, [dbo].[svg_ta_queue].[starttime], [disconnectiontime]) < (select isnull(callvalidminseconds,0) from [dbo].[svg_ta_queuenames] where [dbo].[svg_ta_queuenames].[queuenameid] = [dbo].[svg_ta_queue].[queuenameid]) then 0 else 1 end  FROM [dbo].[svg_ta_usercalls] inner join [dbo].[svg_ta_queue] on [dbo].[svg_ta_usercalls].[callid] = [dbo].[svg_ta_queue].[callid]";
                    // Only incoming attempts are kept (isoutgoingcall = 0). The window applies to
                    // the queue call's disconnection time, not to the attempt's own start or
                    // finish time.
                    querystr += @" where isoutgoingcall = 0 and disconnectiontime >= @datetimefrom and disconnectiontime <= @datetimeto";
                    if (userid > 0) querystr += string.Format(@" and [dbo].[svg_ta_usercalls].userid = {0}", userid);

                    if (vgfilter != string.Empty)
                    {
                        // Here missed and connected test the attempt's wasconnected flag rather
                        // than the queue call's result code.
                        if (string.Compare(vgfilter, "missed", true) == 0) querystr += string.Format(@" and wasconnected = 0");
                        if (string.Compare(vgfilter, "connected", true) == 0) querystr += string.Format(@" and wasconnected = 1");
                    }

                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        command.Parameters.AddWithValue("@datetimefrom", vgdatetimefrom);
                        command.Parameters.AddWithValue("@datetimeto", vgdatetimeto);
                        SqlDataReader reader = command.ExecuteReader();
                        // userattempts always answers an array.
                        retval = "[\n";

                        if (reader.Read())
                        {
                            do
                            {
                                if (!firstel) retval += ",\n"; else firstel = false;
                                retval += "{\n";
                                if (!reader.IsDBNull(0)) retval += string.Format("\"Id\": {0},\n", reader.GetInt32(0)); else retval += string.Format("\"Id\": {0},\n", 0);
                                if (!reader.IsDBNull(1)) retval += string.Format("\"userId\": {0},\n", reader.GetInt32(1)); else retval += string.Format("\"userId\": {0},\n", 0);
                                if (!reader.IsDBNull(2)) retval += string.Format("\"callId\": {0},\n", reader.GetInt32(2)); else retval += string.Format("\"callId\": {0},\n", 0);
                                if (!reader.IsDBNull(3)) retval += string.Format("\"queueNameId\": {0},\n", reader.GetInt32(3)); else retval += string.Format("\"queueNameId\": {0},\n", 0);
                                if (!reader.IsDBNull(4)) retval += string.Format("\"isoutgoingcall\": {0},\n", reader.GetBoolean(4) ? "true" : "false"); else retval += string.Format("\"isoutgoingcall\": {0},\n", "false");
                                if (!reader.IsDBNull(5)) retval += string.Format("\"wasConnected\": {0},\n", reader.GetBoolean(5) ? "true" : "false"); else retval += string.Format("\"wasConnected\": {0},\n", "false");
                                if (!reader.IsDBNull(6)) retval += string.Format("\"disconnectReason\": {0},\n", reader.GetInt32(6)); else retval += string.Format("\"disconnectReason\": {0},\n", 0);
                                if (!reader.IsDBNull(7))
                                {
                                    DateTime myDateTime = reader.GetDateTime(7);
                                    retval += string.Format("\"startTime\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"startTime\": \"{0}\",\n", "");

                                if (!reader.IsDBNull(8))
                                {
                                    DateTime myDateTime = reader.GetDateTime(8);
                                    retval += string.Format("\"endTime\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"endTime\": \"{0}\",\n", "");

                                // Column 9 is [callextension], written under the key Extension.
                                if (!reader.IsDBNull(9)) retval += string.Format("\"Extension\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(9))); else retval += string.Format("\"Extension\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(10)) retval += string.Format("\"calledextension\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(10))); else retval += string.Format("\"calledextension\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(11)) retval += string.Format("\"calledname\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(11))); else retval += string.Format("\"calledname\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(12)) retval += string.Format("\"peersnumber\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(12))); else retval += string.Format("\"peersnumber\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(13)) retval += string.Format("\"peerspabxusername\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(13))); else retval += string.Format("\"peerspabxusername\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(14)) retval += string.Format("\"lcrprefix\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(14))); else retval += string.Format("\"lcrprefix\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(15)) retval += string.Format("\"chargingdetails\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(15))); else retval += string.Format("\"chargingdetails\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(16))
                                {
                                    DateTime myDateTime = reader.GetDateTime(16);
                                    retval += string.Format("\"logdate\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"logdate\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(17)) retval += string.Format("\"category\": {0},\n", reader.GetInt32(17)); else retval += string.Format("\"category\": {0},\n", 0);
                                if (!reader.IsDBNull(18)) retval += string.Format("\"callvalid\": {0}\n", reader.GetInt32(18)); else retval += string.Format("\"callvalid\": {0}\n", 0);
                                retval += "}\n";

                            } while (reader.Read());
                            retval += "]";

                        }
                        else retval = "[]";
                        reader.Close();
                    }
                }

                // ---------------------------
                // --------------------------- userslog
                if (string.Compare(vgfunction, "userslog", true) == 0)
                {
                    // Before reading, this UPDATE closes open log rows (logout NULL) of users
                    // listed in svg_ta_queuewaitingusers whose heartbeat is more than two minutes
                    // old. It uses the heartbeat as the logout time, so a userslog request also
                    // changes stored data.
                    querystr = @"update svg_ta_userslog set logout = heartbeat from svg_ta_userslog inner join  svg_ta_queuewaitingusers on svg_ta_userslog.userid = svg_ta_queuewaitingusers.userid where logout is null and heartbeat < dateadd(minute, -2, getdate())";
                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        // Runs on every userslog request before the SELECT, so the returned rows
                        // already show these logouts.
                        command.ExecuteNonQuery();
                    }

                    // ---------------
                    if (vguserid != string.Empty) userid = Convert.ToInt32(vguserid);

                    // A row is returned when its login or its logout falls inside the window, with
                    // both bounds inclusive. A session that began before the window and ended
                    // after it matches neither test.
                    querystr = @"SELECT  [ID] ,[userid],[queuenameid],[login],[logout] FROM [dbo].[svg_ta_userslog]";
                    querystr += @" where ((login >= @datetimefrom and login <= @datetimeto) or (logout >= @datetimefrom and logout <= @datetimeto))";
                    if (userid > 0) querystr += string.Format(@" and userid = {0}", userid);
                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {

                        command.CommandType = System.Data.CommandType.Text;
                        command.Parameters.AddWithValue("@datetimefrom", vgdatetimefrom);
                        command.Parameters.AddWithValue("@datetimeto", vgdatetimeto);
                        SqlDataReader reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            // The opening bracket is written only once the first row is known to
                            // exist.
                            retval = "[\n";
                            do
                            {
                                if (!firstel) retval += ",\n"; else firstel = false;
                                retval += "{\n";
                                if (!reader.IsDBNull(0)) retval += string.Format("\"id\": {0},\n", reader.GetInt32(0)); else retval += string.Format("\"id\": {0},\n", 0);
                                if (!reader.IsDBNull(1)) retval += string.Format("\"userId\": {0},\n", reader.GetInt32(1)); else retval += string.Format("\"userId\": {0},\n", 0);
                                if (!reader.IsDBNull(2))
                                {
                                    // queuenameid encodes the kind of entry: a positive value is
                                    // queueLogin, 0 is vgLogin, -1 is velvodexNotAvailable and -2
                                    // is wrapUpTime. Any other negative number writes no action
                                    // key. The raw number is always written as queueNameId.
                                    int action = reader.GetInt32(2);
                                    if (action > 0) retval += string.Format("\"action\": \"queueLogin\",\n");
                                    if (action == 0) retval += string.Format("\"action\": \"vgLogin\",\n");
                                    if (action == -1) retval += string.Format("\"action\": \"velvodexNotAvailable\",\n");
                                    if (action == -2) retval += string.Format("\"action\": \"wrapUpTime\",\n");
                                    retval += string.Format("\"queueNameId\": {0},\n", action);
                                } else retval += string.Format("\"queueNameId\": {0},\n", -4);
                                if (!reader.IsDBNull(3))
                                {
                                    DateTime myDateTime = reader.GetDateTime(3);
                                    retval += string.Format("\"login\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\",\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                } else retval += string.Format("\"login\": \"{0}\",\n", "");
                                // logout is the last key and has no trailing comma. An open
                                // session writes it as an empty string.
                                if (!reader.IsDBNull(4))
                                {
                                    DateTime myDateTime = reader.GetDateTime(4);
                                    retval += string.Format("\"logout\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\"\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                } else retval += string.Format("\"logout\": \"{0}\"\n", "");
                                retval += "}\n";

                            } while (reader.Read());
                            retval += @"]";
                        }
                        else
                        {
                            // No rows gives an empty array followed by a newline.
                            retval = "[";
                            retval += "]\n";

                        }
                        reader.Close();
                    }
                }

                // ---------------------------
                // --------------------------- categories
                if (string.Compare(vgfunction, "categories", true) == 0)
                {
                    // Lists every category, with no filter or time window.
                    querystr = @"SELECT [callcategoryid],[name] FROM [dbo].[svg_ta_callcategories]";
                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        SqlDataReader reader = command.ExecuteReader();

                        retval = "[\n";

                        if (reader.Read())
                        {
                            do
                            {
                                if (!firstel) retval += ",\n"; else firstel = false;
                                retval += "{\n";
                                if (!reader.IsDBNull(0)) retval += string.Format("\"categoryId\": {0},\n", reader.GetInt32(0)); else retval += string.Format("\"categoryId\": {0},\n", 0);
                                if (!reader.IsDBNull(1)) retval += string.Format("\"name\": \"{0}\"\n", VGglobal.adjust_string_for_json(reader.GetString(1))); else retval += string.Format("\"name\": \"{0}\"\n", "");
                                retval += "}\n";

                            } while (reader.Read());
                            retval += "]";

                        }
                        else retval = "[]";
                        reader.Close();
                    }
                }

                // -----------------------------
                // ----------------------------- firstcall
                if (string.Compare(vgfunction, "firstcall", true) == 0)
                {
                    // Returns the starttime of the row with the lowest queueid as a single object,
                    // not as an array.
                    querystr = @"select top(1) starttime from [dbo].[svg_ta_queue] order by queueid";
                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        SqlDataReader reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            // An empty table and a NULL starttime both write starttime as an empty
                            // string, so this function always answers exactly one object.
                            if (!reader.IsDBNull(0))
                            {
                                DateTime myDateTime = reader.GetDateTime(0);
                                // The doubled braces produce literal braces in string.Format.
                                retval += string.Format("{{ \"starttime\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\"\n}}\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                            }
                            else retval += string.Format("{{ \"starttime\": \"{0}\"\n}}\n", "");
                        }
                        else retval += string.Format("{{ \"starttime\": \"{0}\"\n}}\n","");

                        reader.Close();
                    }
                }

                // ------------------------------
                // ------------------------------- Wallboard
                if (string.Compare(vgfunction, "wallboards", true) == 0)
                {
                    // Lists every wallboard configuration. Each object also carries its own queues
                    // and users arrays, read per wallboard.
                    querystr = @"SELECT  [wallboardid],[wallboardname] ,[displayname],[design] ,[language] ,[refreshinseconds] ,[waiting_parameter],[agentsbusy_parameter],[agentsavailable_parameter],[avgwaitingtime_parameter] ,[servicelevel_parameter],[missed_parameter],[wallboardtype],[authorisation] FROM [dbo].[svg_ta_wallboardconfigurations]";
                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        SqlDataReader reader = command.ExecuteReader();
                        retval = "[\n";

                        if (reader.Read())
                        {
                            do
                            {
                                if (!firstel) retval += ",\n"; else firstel = false;
                                retval += "{\n";
                                // Kept in a variable because the nested queries below select by
                                // it. A NULL id is treated as 0.
                                Int32 wallboardid = 0; 
                                if (!reader.IsDBNull(0)) {
                                    wallboardid = reader.GetInt32(0);
                                    retval += string.Format("\"wallboardId\": {0},\n", wallboardid);
                                }
                                else
                                {
                                    wallboardid = 0;
                                    retval += string.Format("\"wallboardId\": {0},\n", 0);
                                }
                                if (!reader.IsDBNull(1)) retval += string.Format("\"wallboardname\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(1))); else retval += string.Format("\"wallboardname\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(2)) retval += string.Format("\"displayname\": \"{0}\",\n", VGglobal.adjust_string_for_json(reader.GetString(2))); else retval += string.Format("\"displayname\": \"{0}\",\n", "");
                                if (!reader.IsDBNull(3)) retval += string.Format("\"design\": {0},\n", reader.GetInt32(3)); else retval += string.Format("\"design\": {0},\n", 0);
                                if (!reader.IsDBNull(4)) retval += string.Format("\"language\": {0},\n", reader.GetInt32(4)); else retval += string.Format("\"language\": {0},\n", 0);
                                if (!reader.IsDBNull(5)) retval += string.Format("\"refreshinseconds\": {0},\n", reader.GetInt32(5)); else retval += string.Format("\"refreshinseconds\": {0},\n", 0);
                                if (!reader.IsDBNull(6)) retval += string.Format("\"waiting_parameter\": {0},\n", reader.GetInt32(6)); else retval += string.Format("\"waiting_parameter\": {0},\n", 0);
                                if (!reader.IsDBNull(7)) retval += string.Format("\"agentsbusy_parameter\": {0},\n", reader.GetInt32(7)); else retval += string.Format("\"agentsbusy_parameter\": {0},\n", 0);
                                if (!reader.IsDBNull(8)) retval += string.Format("\"agentsavailable_parameter\": {0},\n", reader.GetInt32(8)); else retval += string.Format("\"agentsavailable_parameter\": {0},\n", 0);
                                if (!reader.IsDBNull(9)) retval += string.Format("\"avgwaitingtime_parameter\": {0},\n", reader.GetInt32(9)); else retval += string.Format("\"avgwaitingtime_parameter\": {0},\n", 0);
                                if (!reader.IsDBNull(10)) retval += string.Format("\"servicelevel_parameter\": {0},\n", reader.GetInt32(10)); else retval += string.Format("\"servicelevel_parameter\": {0},\n", 0);
                                if (!reader.IsDBNull(11)) retval += string.Format("\"missed_parameter\": {0},\n", reader.GetInt32(11)); else retval += string.Format("\"missed_parameter\": {0},\n", 0);
                                if (!reader.IsDBNull(12)) retval += string.Format("\"wallboardtype\": {0},\n", reader.GetInt32(12)); else retval += string.Format("\"wallboardtype\": {0},\n", 0);
                                // authorisation keeps its trailing comma because the queues and
                                // users arrays follow inside the same object.
                                if (!reader.IsDBNull(13)) retval += string.Format("\"authorisation\": {0},\n", reader.GetInt32(13)); else retval += string.Format("\"authorisation\": {0},\n", 0);

                                // queues - extract queues by wallboardid
                                using (SqlConnection myqueuesconn = new SqlConnection(generalconnectionstring))
                                {
                                    // Separate first-element flag for the nested arrays. It is
                                    // reset for each wallboard and again before the users array.
                                    bool firstnestedel = true;
                                    myqueuesconn.Open();

                                    // This overwrites querystr, so the query logged after the loop
                                    // is a nested one, not the wallboard query.
                                    querystr = string.Format(@"SELECT [queuenameid],[waiting_parameter],[agentsbusy_parameter],[agentsavailable_parameter],[avgwaitingtime_parameter],[servicelevel_parameter],[missed_parameter],[sequence] FROM[dbo].[svg_ta_wallboardqueues] where[wallboardid] = {0}", wallboardid); 
                                    retval += string.Format(@"""queues"":[");
                                    using (SqlCommand queuecommand = new SqlCommand(querystr, myqueuesconn))
                                    {
                                        queuecommand.CommandType = System.Data.CommandType.Text;
                                        SqlDataReader queuereader = queuecommand.ExecuteReader();
                                        // With no rows the loop is skipped and the array stays
                                        // empty, as in "queues":[].
                                        if (queuereader.Read())
                                            do
                                            {
                                                if (!firstnestedel) retval += ",\n"; else firstnestedel = false;
                                                retval += "{\n";
                                                if (!queuereader.IsDBNull(0)) retval += string.Format("\"queuenameId\": {0},\n", queuereader.GetInt32(0)); else retval += string.Format("\"queuenameId\": {0},\n", 0);
                                                if (!queuereader.IsDBNull(1)) retval += string.Format("\"waiting_parameter\": {0},\n", queuereader.GetInt32(1)); else retval += string.Format("\"waiting_parameter\": {0},\n", 0);
                                                if (!queuereader.IsDBNull(2)) retval += string.Format("\"agentsbusy_parameter\": {0},\n", queuereader.GetInt32(2)); else retval += string.Format("\"agentsbusy_parameter\": {0},\n", 0);
                                                if (!queuereader.IsDBNull(3)) retval += string.Format("\"agentsavailable_parameter\": {0},\n", queuereader.GetInt32(3)); else retval += string.Format("\"agentsavailable_parameter\": {0},\n", 0);
                                                if (!queuereader.IsDBNull(4)) retval += string.Format("\"avgwaitingtime_parameter\": {0},\n", queuereader.GetInt32(4)); else retval += string.Format("\"avgwaitingtime_parameter\": {0},\n", 0);
                                                if (!queuereader.IsDBNull(5)) retval += string.Format("\"servicelevel_parameter\": {0},\n", queuereader.GetInt32(5)); else retval += string.Format("\"servicelevel_parameter\": {0},\n", 0);
                                                if (!queuereader.IsDBNull(6)) retval += string.Format("\"missed_parameter\": {0},\n", queuereader.GetInt32(6)); else retval += string.Format("\"missed_parameter\": {0},\n", 0);
                                                if (!queuereader.IsDBNull(7)) retval += string.Format("\"sequence\": {0}\n", queuereader.GetInt32(7)); else retval += string.Format("\"sequence\": {0}\n", 0);
                                                retval += "}\n";
                                            } while (queuereader.Read());
                                        queuereader.Close();
                                    }
                                    // Closes the queues array and adds the comma before users.
                                    retval += string.Format(@"],");

                                    // extract users by wallboardid
                                    querystr = string.Format(@"SELECT [userid],[sequence] FROM[dbo].[svg_ta_wallboardusers] where[wallboardid] = {0}",wallboardid);
                                    // The users query runs on the same per-wallboard connection,
                                    // after the queue reader has been closed.
                                    retval += string.Format(@"""users"":[");
                                    firstnestedel = true;
                                    using (SqlCommand queuecommand = new SqlCommand(querystr, myqueuesconn))
                                    {
                                        queuecommand.CommandType = System.Data.CommandType.Text;
                                        SqlDataReader userreader = queuecommand.ExecuteReader();
                                        if (userreader.Read())
                                            do
                                            {
                                                if (!firstnestedel) retval += ",\n"; else firstnestedel = false;
                                                retval += "{\n";
                                                if (!userreader.IsDBNull(0)) retval += string.Format("\"userId\": {0},\n", userreader.GetInt32(0)); else retval += string.Format("\"userId\": {0},\n", 0);
                                                // sequence is the last key of a user entry and has
                                                // no trailing comma.
                                                if (!userreader.IsDBNull(1)) retval += string.Format("\"sequence\": {0}\n", userreader.GetInt32(1)); else retval += string.Format("\"sequence\": {0}\n", 0);
                                                retval += "}\n";
                                            } while (userreader.Read());
                                        userreader.Close();
                                    }
                                    retval += string.Format(@"]");
                                }
                                // Closes the wallboard object after its users array.
                                retval += "}\n";

                            } while (reader.Read());
                            retval += "]";

                        }
                        else retval = "[]";
                        reader.Close();
                    }
                }
                
                // ----------------------------
                // ----------------------------- wrapuplog
                if (string.Compare(vgfunction, "wrapuplogs", true) == 0)
                {
                    // userid narrows the wrap-up log to one user; otherwise all users are
                    // returned.
                    if (vguserid != string.Empty) userid = Convert.ToInt32(vguserid);

                    querystr = @"select [wrapuplogid],[userid],[action],[callid],[duration],[logtime] FROM [dbo].[svg_ta_wrapuplogs]";
                    // Entries are selected by logtime, with both bounds inclusive.
                    querystr += " where [logtime] >= @datetimefrom and [logtime] <= @datetimeto";
                    if (userid > 0) querystr += string.Format(" and userid = {0}", userid);
                    using (SqlCommand command = new SqlCommand(querystr, myconn))
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        command.Parameters.AddWithValue("@datetimefrom", vgdatetimefrom);
                        command.Parameters.AddWithValue("@datetimeto", vgdatetimeto);
                        SqlDataReader reader = command.ExecuteReader();
                        retval = "[\n";

                        if (reader.Read())
                        {
                            do
                            {
                                if (!firstel) retval += ",\n"; else firstel = false;
                                retval += "{\n";
                                if (!reader.IsDBNull(0)) retval += string.Format("\"wrapuplogid\": {0},\n", reader.GetInt32(0)); else retval += string.Format("\"wrapuplogid\": {0},\n", 0);
                                if (!reader.IsDBNull(1)) retval += string.Format("\"userid\": {0},\n", reader.GetInt32(1)); else retval += string.Format("\"userid\": {0},\n", 0);
                                if (!reader.IsDBNull(2)) retval += string.Format("\"action\": {0},\n", reader.GetInt32(2)); else retval += string.Format("\"action\": {0},\n", 0);
                                if (!reader.IsDBNull(3)) retval += string.Format("\"callid\": {0},\n", reader.GetInt32(3)); else retval += string.Format("\"callid\": {0},\n", 0);
                                if (!reader.IsDBNull(4)) retval += string.Format("\"duration\": {0},\n", reader.GetInt32(4)); else retval += string.Format("\"duration\": {0},\n", 0);
                                if (!reader.IsDBNull(5))
                                {
                                    DateTime myDateTime = reader.GetDateTime(5);
                                    // logtime uses the same time format as elsewhere and, as the
                                    // last key, has no trailing comma.
                                    retval += string.Format("\"logtime\": \"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.000Z\"\n", myDateTime.Year, myDateTime.Month, myDateTime.Day,
                                    myDateTime.Hour, myDateTime.Minute, myDateTime.Second);
                                }
                                else retval += string.Format("\"logtime\": \"{0}\"\n", "");
                                retval += "}\n";

                            } while (reader.Read());
                            retval += "]";

                        }
                        else retval = "[]";
                        reader.Close();
                    }
                }

            }

            // Logs the last SQL text assigned; for wallboards this is the last nested users query.
            VGglobal.global_log_to_file("api", string.Format("Query =  {0}", querystr), 32, 4);
        }
        catch (Exception ex)
        {
            // The partial retval is still returned; Page_Load writes it and answers 500.
            error = true;
            VGglobal.global_log_to_file("api", string.Format("Catch final in getjsondata {0}:\n{1}", ex.Message, querystr), 3, 0);
        }

        // Stays an empty string when no branch matched the function name.
        return retval;
    }


    /// <summary>
    /// Accepts an empty string, or a 24-character timestamp of the form yyyy-MM-ddTHH:mm:ss.fffZ.
    /// Only the separators and the digit positions are checked, not value ranges, so a month of 13
    /// passes here and is left to the database query.
    /// </summary>
    private static bool check_datetime(string datetimeex)
    {
        bool retval = true;

        try
        {
            // Empty means the parameter was not given. Page_Load decides per function whether that
            // is allowed.
            if (datetimeex == string.Empty) return true;
            if (datetimeex.Length == 0) return true;
            // A fixed length of 24 allows exactly three fraction digits before the Z.
            if (datetimeex.Length != 24) return false;
            // Fixed positions: 4 and 7 hold '-', 10 holds 'T', 13 and 16 hold ':', 19 holds '.',
            // and 23 holds 'Z'.
            if ((datetimeex.Substring(23, 1) != @"Z") ||
                (datetimeex.Substring(10, 1) != @"T")) return false;
            if ((datetimeex.Substring(4, 1) != @"-") ||
                (datetimeex.Substring(7, 1) != @"-")) return false;
            if ((datetimeex.Substring(13, 1) != @":") ||
                (datetimeex.Substring(16, 1) != @":") ||
                (datetimeex.Substring(19, 1) != @".")) return false;
            // Every other position before 23 must parse as a single digit. The first one that
            // fails sets the result to false and stops the loop.
            for (int i = 0; i < 23; i++)
            {
                if ((i == 4) || (i == 7) || (i == 10) || (i == 13) || (i == 16) || (i == 19)) continue;
                try
                {
                    // Convert.ToInt32 throws on a character that is not a digit; the parsed value
                    // itself is discarded.
                    Convert.ToInt32(datetimeex.Substring(i, 1));
                }
                catch
                {
                    retval = false;
                    break;
                }

            }
        }
        catch (Exception ex)
        {
            // An unexpected exception is only logged, and retval keeps its current value.
            VGglobal.global_log_to_file("api", string.Format("Catch final in check_datetime {0}", ex.Message), 3, 0);
        }

        return retval;
    }
}
