/*
 * Drives Service1 from tests through Harness: one test starts it, waits in the service log for its
 * start message and the end of its first global synchronisation, then disables its timer and stops
 * it, checking the stop message. The other expects its licence check to return false.
 */
using System;
using System.IO;
using System.Timers;
using EvvaNia;
using Xunit;

namespace VisualGroups.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void R1_start_first_tick_and_stop_are_logged()
        {
            string log = Harness.ServiceLog;
            // Log length before start; WaitFor and the final Substring look only at text written
            // after it.
            long offset = Harness.ReadLog(log).Length;
            Service1 service = new Service1();
            Harness.Call(service, "OnStart", new object[] { new string[0] });
            // Stopping in finally keeps the timer from ticking on after a failed assertion.
            try
            {
                Assert.True(Harness.WaitFor(log, offset, "Starting Velvodex VisualGroups Reporting and Maintenance service", 40));
                Assert.True(Harness.WaitFor(log, offset, "Ending global synchronisation", 60));
            }
            finally
            {
                ((Timer)Harness.Get(service, "servertimer")).Enabled = false;
                Harness.Call(service, "OnStop");
            }
            Assert.Contains("Stopping Velvodex VisualGroups Reporting and Maintenance service.", Harness.ReadLog(log).Substring((int)offset));
        }

        [Fact]
        public void R2_licence_server_refuses()
        {
            Service1 service = new Service1();
            Assert.False((bool)Harness.Call(service, "checklicense"));
        }
    }
}
