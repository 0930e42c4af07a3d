/*
 * Runs the generated SOAP proxy hearingtestservice_wrapService against a locally started
 * HearingTestService process. The fixture picks a free port, starts the process once for the whole
 * test class and hands over its URL. Each test builds a new proxy aimed at that URL and exercises
 * the synchronous, Begin/End and event-based asynchronous forms of the calls, plus cancellation
 * and fault delivery. The same service process serves every test, so data saved by one test stays
 * visible to the others. For that reason each test uses its own user names and serial numbers.
 */
using System;
using System.Threading;
using System.Web.Services.Protocols;
using com_peldelinws;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shared by all tests in the class through IClassFixture, so it is built once and disposed
    /// after the last test.
    /// </summary>
    public sealed class HearingTestServiceFixture : IDisposable
    {
        public readonly string Url;
        private readonly StandIn m_Service;

        public HearingTestServiceFixture()
        {
            // Gets a port number from FreePort and passes it to StandIn as a string; the same
            // number goes into Url.
            int port = StandIn.FreePort();
            m_Service = new StandIn("HearingTestService.exe", port.ToString(), "listening");
            Url = "http://127.0.0.1:" + port + "/service/hearingtestservice.cfc";
        }

        public void Dispose()
        {
            m_Service.Dispose();
        }
    }

    /// <summary>
    /// Part 001: the proxy's jobs against the web service stand-in.
    /// </summary>
    public class HearingTestServiceTests : IClassFixture<HearingTestServiceFixture>
    {
        /// <summary>
        /// Field initializers run per test instance, so each test gets its own proxy and can change
        /// its Url without affecting the others.
        /// </summary>
        private readonly hearingtestservice_wrapService m_Service = new hearingtestservice_wrapService();

        public HearingTestServiceTests(HearingTestServiceFixture fixture)
        {
            m_Service.Url = fixture.Url;
        }

        /// <summary>
        /// Builds the XML the service stores. When sessionID is left empty, the element stays empty
        /// and the document is compared back unchanged.
        /// </summary>
        private static string TestResult(string serialNumber, string sessionID = "")
        {
            return "<testResult><sessionID>" + sessionID + "</sessionID><serialNumber>" + serialNumber + "</serialNumber><threshold hz=\"500\">20</threshold></testResult>";
        }

        [Fact]
        public void TestResult_IsReadBackForItsSessionAndSerialNumber()
        {
            // Saving with an empty session ID returns a new session ID, and saving again with that
            // ID adds a second serial number to the same session.
            string sessionID = m_Service.saveTestResult("ann", "pw", TestResult("SN-1"));
            m_Service.saveTestResult("ann", "pw", TestResult("SN-2", sessionID));

            // Each serial number reads back the exact document saved for it, including the empty
            // sessionID of the first one.
            Assert.Equal(TestResult("SN-1"), m_Service.getTestResult("ann", "pw", sessionID, "SN-1"));
            Assert.Equal(TestResult("SN-2", sessionID), m_Service.getTestResult("ann", "pw", sessionID, "SN-2"));
        }

        [Fact]
        public void ProgramResult_IsReadBackBySerialNumber_InTheBeginEndForm()
        {
            string xml = "<programResult><serialNumber>SN-77</serialNumber><program>Music</program></programResult>";
            // Begin is called with a null callback and a null state, and End blocks until the
            // result arrives; the save returns the serial number taken from the XML.
            Assert.Equal("SN-77", m_Service.EndsaveProgramResult(m_Service.BeginsaveProgramResult("bob", "pw", xml, null, null)));

            Assert.Equal(xml, m_Service.EndgetProgramResult(m_Service.BegingetProgramResult("bob", "pw", "SN-77", null, null)));
        }

        [Fact]
        public void SessionInfo_ListsTheCallersSessionsOnly()
        {
            // Two different users save; the info for one must list only that user's session IDs as
            // id attributes.
            string mine = m_Service.saveTestResult("carl", "pw", TestResult("SN-3"));
            string theirs = m_Service.saveTestResult("dora", "pw", TestResult("SN-4"));

            string info = m_Service.getSessionInfo("carl", "pw");

            Assert.Contains("id=\"" + mine + "\"", info);
            Assert.DoesNotContain("id=\"" + theirs + "\"", info);
        }

        [Fact]
        public void AssociateMember_RecordsMemberAndMedProUserOnTheSession()
        {
            string sessionID = m_Service.saveTestResult("eve", "pw", TestResult("SN-5"));

            // The member number and the medPro user name show up as attributes in that user's
            // session info.
            m_Service.associateMemberToSession("eve", "pw", sessionID, 4711, "medpro.eve");

            Assert.Contains("memberID=\"4711\" medProUsername=\"medpro.eve\"", m_Service.getSessionInfo("eve", "pw"));
        }

        [Fact]
        public void CancelAsync_CompletesThePendingCallAsCancelled()
        {
            getSessionInfoCompletedEventArgs args = null;
            ManualResetEvent done = new ManualResetEvent(false);
            m_Service.getSessionInfoCompleted += (s, e) => { args = e; done.Set(); };
            object state = new object();
            // A listener on a free loopback port that never accepts connections or replies, so the
            // request stays pending until it is cancelled.
            System.Net.Sockets.TcpListener silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            m_Service.Url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port + "/service/hearingtestservice.cfc";
            try
            {
                m_Service.getSessionInfoAsync("fay", "pw", state);
                // CancelAsync finds the pending call by the same state object that was passed to
                // getSessionInfoAsync.
                m_Service.CancelAsync(state);

                // Waits at most 20 seconds for the completed event, so a cancellation that never
                // arrives fails the test instead of hanging it.
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            }
            finally
            {
                // Stops the listener even when the wait fails, so the port is released.
                silent.Stop();
            }
            Assert.True(args.Cancelled);
            Assert.Same(state, args.UserState);
        }

        [Fact]
        public void Fault_ArrivesAsSoapException_FromASyncCall()
        {
            // A synchronous call surfaces a service fault as a SoapException whose message
            // includes the unknown serial number.
            SoapException e = Assert.Throws<SoapException>(() => m_Service.getProgramResult("gus", "pw", "never-saved"));
            Assert.Contains("never-saved", e.Message);
        }

        [Fact]
        public void Fault_ArrivesAsTheErrorOfTheCompletedEvent_FromAnAsyncCall()
        {
            getTestResultCompletedEventArgs args = null;
            ManualResetEvent done = new ManualResetEvent(false);
            m_Service.getTestResultCompleted += (s, e) => { args = e; done.Set(); };

            m_Service.getTestResultAsync("hal", "pw", "no-such-session", "SN-6");

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            // In the event form, the fault arrives in Error instead of being thrown.
            Assert.IsType<SoapException>(args.Error);
            Assert.Contains("no-such-session", args.Error.Message);
            // AsyncCompletedEventArgs throws TargetInvocationException when Result is read while
            // Error is set.
            Assert.Throws<System.Reflection.TargetInvocationException>(() => args.Result);
        }
    }
}
