/*
 * Exercises the wallboard and admin pages over HTTP and checks them against rows inserted straight
 * into their database. Site builds each request: form postbacks copy the page's __VIEWSTATE and
 * __EVENTVALIDATION back in, and page-method replies are read from their JSON "d" string. Its Sql
 * and Id helpers seed tables with parameterised statements. The wallboard tests seed a queue,
 * calls and agents and compare the computed figures. The admin tests keep one CookieContainer per
 * test so login and language carry across postbacks.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace VisualGroups.Tests
{
    /// <summary>The pages as their users reach them (HTTP through nginx on 127.0.0.1:8080) and the database they use.</summary>
    static class Site
    {
        /// <summary>
        /// A null body makes Send leave the method at its default GET.
        /// </summary>
        public static string Get(string path, CookieContainer cookies = null)
        {
            return Send(path, null, null, cookies);
        }

        public static string Send(string path, string contenttype, string body, CookieContainer cookies = null)
        {
            // Port comes from WEBPORT, else 8080; callers pass the path without a leading slash.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WEBPORT") ?? "8080") + "/" + path);
            // A null container keeps no cookies, as PageMethod relies on; tests needing a session
            // pass their own.
            request.CookieContainer = cookies;
            request.Timeout = 60000;
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.Method = "POST";
                request.ContentType = contenttype;
                using (Stream s = request.GetRequestStream())
                    s.Write(data, 0, data.Length);
            }
            // GetResponse throws WebException on an error status, so a failing page fails the
            // test.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>Posts the form of the page back as the browser does, with the given fields ("name", "value", ...).</summary>
        public static string PostBack(string path, string html, CookieContainer cookies, params string[] fields)
        {
            StringBuilder body = new StringBuilder();
            // Only matches attributes rendered in name, id, value order; values are escaped
            // because they may hold '+', '/' and '='.
            foreach (Match m in Regex.Matches(html, "name=\"(__VIEWSTATE|__EVENTVALIDATION)\" id=\"\\w+\" value=\"([^\"]*)\""))
                body.AppendFormat("{0}={1}&", m.Groups[1].Value, Uri.EscapeDataString(m.Groups[2].Value));
            // Fields come in name/value pairs; an odd count throws at fields[i + 1].
            for (int i = 0; i < fields.Length; i += 2)
                body.AppendFormat("{0}={1}&", fields[i], Uri.EscapeDataString(fields[i + 1]));
            return Send(path, "application/x-www-form-urlencoded", body.ToString(), cookies);
        }

        /// <summary>A page method's answer: the string "d" of its JSON reply, unescaped.</summary>
        public static string PageMethod(string path, string json)
        {
            string reply = Send(path, "application/json; charset=utf-8", json);
            return Regex.Unescape(Regex.Match(reply, "\"d\":\"(.*)\"}$").Groups[1].Value);
        }

        /// <summary>Runs a statement on the pages' database (registry value queuegeneralcon); @p0, @p1... are the arguments.</summary>
        public static object Sql(string sql, params object[] args)
        {
            using (SqlConnection con = new SqlConnection(Harness.Connection))
            using (SqlCommand com = new SqlCommand(sql, con))
            {
                con.Open();
                // Argument i binds to @p{i}; null binds as DBNull.
                for (int i = 0; i < args.Length; i++)
                    com.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                // Returns the first column of the first row, or null when there is none.
                return com.ExecuteScalar();
            }
        }

        public static int Id(string sql, params object[] args)
        {
            // SCOPE_IDENTITY in the same batch returns the identity from this insert, not from
            // another scope.
            return Convert.ToInt32(Sql(sql + " SELECT CAST(SCOPE_IDENTITY() AS int)", args));
        }
    }

    public class WallboardAdminTests
    {
        [Fact]
        public void W3_getwallboarddata_returns_the_figures_and_warnings_of_the_wallboard()
        {
            // The Guid keeps the queue name unique across runs.
            int queue = Site.Id("INSERT INTO svg_ta_queuenames (queuename, active) VALUES (@p0, 1)", "wallboard " + Guid.NewGuid());
            int wallboard = Site.Id("INSERT INTO svg_ta_wallboardconfigurations (displayname, language, servicelevel_parameter, missed_parameter) VALUES ('Hotline', 1, 70, 2)");
            Site.Sql("INSERT INTO svg_ta_wallboardqueues (wallboardid, queuenameid) VALUES (@p0, @p1)", wallboard, queue);
            // Start is 60 seconds ago and connection @p1 seconds after it. The asserted figures
            // fit these rows: results 20 count as answered (waits 10 and 30, average 20), result
            // 11 as missed, and 2 of 3 truncates to a service level of 66.
            string call = "INSERT INTO svg_ta_queue (queuenameid, callid, starttime, connectiontime, result) VALUES (@p0, 0, dateadd(second, -60, getdate()), dateadd(second, @p1, dateadd(second, -60, getdate())), @p2)";
            Site.Sql(call, queue, 10, 20);
            Site.Sql(call, queue, 30, 20);
            Site.Sql(call, queue, 0, 11);
            // An unconnected call started now is the one expected as waiting.
            Site.Sql("INSERT INTO svg_ta_queue (queuenameid, callid, starttime, result) VALUES (@p0, 0, getdate(), 0)", queue);
            // One agent per busy state gives the expected available 1 and busy 1.
            foreach (int busystate in new[] { 0, 1 })
            {
                int user = Site.Id("INSERT INTO svg_ta_users (name) VALUES ('wallboard agent')");
                Site.Sql("INSERT INTO svg_ta_queuemembers (userid, queuenameid) VALUES (@p0, @p1)", user, queue);
                Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid, status, busystate) VALUES (@p0, 3, @p1)", user, busystate);
            }

            string data = Site.PageMethod("wallboardvg.aspx/getwallboarddata", "{\"wallboardid\":" + wallboard + "}");

            // Substring checks ignore key order but need each figure rendered as a quoted string.
            foreach (string figure in new[] { "\"displayname\":\"Hotline\"", "\"answered\":\"2\"", "\"missed\":\"1\"", "\"servicelevel\":\"66\"",
                                              "\"avwaitingtime\":\"20\"", "\"waiting\":\"1\"", "\"available\":\"1\"", "\"busy\":\"1\"",
                                              "\"sele_war\":\"2\"", "\"missed_war\":\"1\"", "\"blocktext7\":\"missed\"" })
                Assert.Contains(figure, data);
            // The queue list must start with this wallboard's only queue.
            Assert.Matches("\"queues\":\\[\\{\"queuenameid\":\"" + queue + "\"", data);

            // A wallboard that asks for a login keeps its figures from a session that has not logged in.
            Site.Sql("UPDATE svg_ta_wallboardconfigurations SET authorisation = 1 WHERE wallboardid = @p0", wallboard);
            data = Site.PageMethod("wallboardvg.aspx/getwallboarddata", "{\"wallboardid\":" + wallboard + "}");
            Assert.Contains("\"authorisation\":\"1\"", data);
            // Neither figures nor display name may appear, only the authorisation flag.
            Assert.DoesNotContain("answered", data);
            Assert.DoesNotContain("Hotline", data);
        }

        [Fact]
        public void W3_log_to_file_writes_the_client_message_to_the_trace_log()
        {
            string message = "wallboard client " + Guid.NewGuid();
            // Send is used directly since only the log is checked, not the reply.
            Site.Send("wallboardvg.aspx/log_to_file", "application/json; charset=utf-8", "{\"message\":\"" + message + "\",\"loglevel\":0}");
            // The page's message must appear in the file Harness.ServiceLog names.
            Assert.Contains("99999 " + message, Harness.ReadLog(Harness.ServiceLog));
        }

        [Fact]
        public void A1_login_block_cancel_and_log_off_drive_the_refresh()
        {
            CookieContainer cookies = new CookieContainer();
            string page = Site.Get("adminvg.aspx", cookies);
            // The page's script state carries "enabled", false until someone logs in.
            Assert.Contains("\"enabled\":false", page);

            // Setting __EVENTTARGET raises the hidden field's postback; its value is user and
            // password split by ';'.
            page = Site.PostBack("adminvg.aspx", page, cookies, "__EVENTTARGET", "HiddenCheckfunction", "HiddenCheckfunction", "supervisor;super1");
            Assert.Contains("\"enabled\":true", page);
            Assert.DoesNotContain("id=\"warningsign\"", page);
            page = Site.PostBack("adminvg.aspx", page, cookies, "__EVENTTARGET", "Hiddenblock", "Hiddenblock", "1");
            Assert.Contains("\"enabled\":false", page);
            // The cancel button wins even though Hiddenblock is still posted as 1.
            page = Site.PostBack("adminvg.aspx", page, cookies, "CancelRef", "", "Hiddenblock", "1");
            Assert.Contains("\"enabled\":true", page);
            // An image button click is posted as name.x and name.y coordinates.
            page = Site.PostBack("adminvg.aspx", page, cookies, "logoff.x", "1", "logoff.y", "1");
            Assert.Contains("\"enabled\":false", page);

            // A wrong password shows the warning and leaves the refresh disabled.
            page = Site.PostBack("adminvg.aspx", page, cookies, "__EVENTTARGET", "HiddenCheckfunction", "HiddenCheckfunction", "supervisor;wrong");
            Assert.Contains("id=\"warningsign\"", page);
            Assert.Contains("\"enabled\":false", page);
        }

        [Fact]
        public void A1_language_choice_holds_for_the_later_requests()
        {
            CookieContainer cookies = new CookieContainer();
            string page = Site.Get("adminvg.aspx", cookies);
            page = Site.PostBack("adminvg.aspx", page, cookies, "germanflag.x", "1", "germanflag.y", "1");
            Assert.Contains("__cultureInfo = '{\"name\":\"de-DE\"", page);
            // A plain GET with the same cookies keeps German, so the choice outlives the postback.
            Assert.Contains("__cultureInfo = '{\"name\":\"de-DE\"", Site.Get("adminvg.aspx", cookies));
            // Posts back from the page of the German postback, not the one the GET returned.
            page = Site.PostBack("adminvg.aspx", page, cookies, "englishflag.x", "1", "englishflag.y", "1");
            Assert.Contains("__cultureInfo = '{\"name\":\"en-GB\"", page);
        }
    }
}
