using System;
using EvvaNia;
using Xunit;

namespace VisualGroups.Tests
{
    public class RetentionTests
    {
        static int Queue(int daysago)
        {
            return Harness.Int("insert into svg_ta_queue (queuenameid, callid, calling, callingname, starttime) values (1, 1, '0612345678', 'Caller', @t); select cast(scope_identity() as int)", "@t", DateTime.Now.AddDays(-daysago));
        }

        static int Calling(int queueid)
        {
            return Harness.Int("select count(*) from svg_ta_queue where queueid = @q and calling is not null and callingname is not null", "@q", queueid);
        }

        [Fact]
        public void R6_rows_past_the_retention_settings_are_blanked_or_deleted()
        {
            string tag = "r6" + DateTime.Now.Ticks;
            int recent = Queue(1), pastcaller = Queue(10), pastuser = Queue(70);
            Harness.Sql("insert into svg_ta_usercalls (userid, peersnumber, starttime) values (1, @c, @t)", "@c", tag + "uc", "@t", DateTime.Now.AddDays(-10));
            Harness.Sql("insert into svg_ta_smtpmails (smtpconfigurationid, subject, creationdatetime) values (1, @s, @t)", "@s", tag + "oldmail", "@t", DateTime.Now.AddDays(-10));
            Harness.Sql("insert into svg_ta_smtpmails (smtpconfigurationid, subject) values (1, @s)", "@s", tag + "newmail");
            Harness.Sql("insert into svg_ta_queuedaysummaries (yyyymmdd) values (@d)", "@d", 20000101L);
            int waiting = Harness.Int("insert into svg_ta_queuewaitingusers (userid) values (@u); select cast(scope_identity() as int)", "@u", 9000 + DateTime.Now.Second);
            int user = Harness.Int("select userid from svg_ta_queuewaitingusers where queuewaitinguserid = @w", "@w", waiting);
            Harness.Sql("insert into svg_ta_userslog (userid, login, heartbeat) values (@u, @t, @t)", "@u", user, "@t", DateTime.Now.AddMinutes(-10));

            Harness.Call(new Service1(), "do_privacy_things");

            Assert.Equal(1, Calling(recent));
            Assert.Equal(0, Calling(pastcaller));
            Assert.Equal(1, Harness.Int("select count(*) from svg_ta_queue where queueid = @q", "@q", pastcaller));
            Assert.Equal(0, Harness.Int("select count(*) from svg_ta_queue where queueid = @q", "@q", pastuser));
            Assert.Equal(0, Harness.Int("select count(*) from svg_ta_usercalls where peersnumber = @c", "@c", tag + "uc"));
            Assert.Equal(0, Harness.Int("select count(*) from svg_ta_smtpmails where subject = @s", "@s", tag + "oldmail"));
            Assert.Equal(1, Harness.Int("select count(*) from svg_ta_smtpmails where subject = @s", "@s", tag + "newmail"));
            Assert.Equal(0, Harness.Int("select count(*) from svg_ta_queuedaysummaries where yyyymmdd = 20000101"));
            Assert.Equal(1, Harness.Int("select count(*) from svg_ta_userslog where userid = @u and logout = heartbeat", "@u", user));
        }
    }
}
