/*
 * Runs the service's retention step once against rows and files aged on both sides of the
 * retention settings, then checks which were blanked, deleted or kept. The test tags each row it
 * creates, so the checks only count those rows. It also stores a report base path without a
 * closing separator and expects old PDFs below it to be removed.
 */
using System;
using System.IO;
using EvvaNia;
using Xunit;

namespace VisualGroups.Tests
{
    public class RetentionTests
    {
        // A call in queue 0, which no test creates, so that no other test's queue counts it as waiting.
        static int Queue(int daysago)
        {
            // The row stores a caller number and name, which the retention step may blank. Its
            // start time is daysago days before now.
            return Site.Id("insert into svg_ta_queue (queuenameid, callid, calling, callingname, starttime) values (0, 1, '0612345678', 'Caller', @p0)", DateTime.Now.AddDays(-daysago));
        }

        static int Calling(int queueid)
        {
            // The count is 1 only while both caller fields are still set, and 0 once they are
            // blanked or the row is gone.
            return Convert.ToInt32(Site.Sql("select count(*) from svg_ta_queue where queueid = @p0 and calling is not null and callingname is not null", queueid));
        }

        [Fact]
        public void R6_rows_past_the_retention_settings_are_blanked_or_deleted()
        {
            string tag = "r6" + DateTime.Now.Ticks;
            // The 1-day row is expected to stay whole, the 10-day row to lose its caller fields,
            // and the 70-day row to be deleted.
            int recent = Queue(1), pastcaller = Queue(10), pastuser = Queue(70);
            Site.Sql("insert into svg_ta_usercalls (userid, peersnumber, starttime) values (1, @p0, @p1)", tag + "uc", DateTime.Now.AddDays(-10));
            Site.Sql("insert into svg_ta_smtpmails (smtpconfigurationid, subject, creationdatetime) values (1, @p0, @p1)", tag + "oldmail", DateTime.Now.AddDays(-10));
            // The mail without a creation time is expected to survive, while the one 10 days old
            // is deleted.
            Site.Sql("insert into svg_ta_smtpmails (smtpconfigurationid, subject) values (1, @p0)", tag + "newmail");
            Site.Sql("insert into svg_ta_queuedaysummaries (yyyymmdd) values (@p0)", 20000101L);
            // The seconds of the clock vary the user id between runs. The id is read back from the
            // row so the log row below uses the stored value.
            int waiting = Site.Id("insert into svg_ta_queuewaitingusers (userid) values (@p0)", 9000 + DateTime.Now.Second);
            int user = Convert.ToInt32(Site.Sql("select userid from svg_ta_queuewaitingusers where queuewaitinguserid = @p0", waiting));
            // The log row has no logout. The step is expected to close it by setting logout to its
            // heartbeat.
            Site.Sql("insert into svg_ta_userslog (userid, login, heartbeat) values (@p0, @p1, @p1)", user, DateTime.Now.AddMinutes(-10));
            // The report base path is set without its closing separator; its reports past the retention are removed.
            string reports = Path.Combine(Path.GetTempPath(), tag), folder = Path.Combine(reports, "Velvodex/VisualGroups/reporting/2026/01/01");
            Directory.CreateDirectory(folder);
            string oldpdf = Path.Combine(folder, "old.pdf"), newpdf = Path.Combine(folder, "new.pdf");
            File.WriteAllText(oldpdf, "%PDF");
            File.WriteAllText(newpdf, "%PDF");
            // Only the file's last write time ages it. At 100 days old it is expected to be
            // removed, while the fresh file stays.
            File.SetLastWriteTime(oldpdf, DateTime.Now.AddDays(-100));
            Site.Sql("delete from svg_ta_globalsettings where settingname = 'reportbasepath'; insert into svg_ta_globalsettings (settingname, settingvalue) values ('reportbasepath', @p0)", reports);

            Harness.Call(new Service1(), "do_privacy_things");

            Assert.Equal(1, Calling(recent));
            Assert.Equal(0, Calling(pastcaller));
            Assert.Equal(1, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_queue where queueid = @p0", pastcaller)));
            Assert.Equal(0, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_queue where queueid = @p0", pastuser)));
            Assert.Equal(0, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_usercalls where peersnumber = @p0", tag + "uc")));
            Assert.Equal(0, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_smtpmails where subject = @p0", tag + "oldmail")));
            Assert.Equal(1, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_smtpmails where subject = @p0", tag + "newmail")));
            Assert.Equal(0, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_queuedaysummaries where yyyymmdd = 20000101")));
            Assert.Equal(1, Convert.ToInt32(Site.Sql("select count(*) from svg_ta_userslog where userid = @p0 and logout = heartbeat", user)));
            Assert.False(File.Exists(oldpdf));
            Assert.True(File.Exists(newpdf));
        }
    }
}
