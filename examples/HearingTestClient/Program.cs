/*
 * Calls each hearing test service operation once through the generated proxy: first synchronously,
 * then with the Begin/End pair, and finally with the event-based Async call. The ID returned by
 * saveTestResult is reused for getTestResult and associateMemberToSession, so the save must run
 * first.
 */
using System;
using System.Threading;
using com_peldelinws;

namespace HearingTestClient
{
    /// <summary>
    /// The proxy's caller: points it at the service address given on the command line and runs
    /// each operation once, printing the answers.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: HearingTestClient.exe http://127.0.0.1:<port>/service/hearingtestservice.cfc");
                return 1;
            }

            hearingtestservice_wrapService service = new hearingtestservice_wrapService();
            // The address from the command line replaces the proxy's default one.
            service.Url = args[0];
            const string user = "audiologist";
            const string password = "secret";

            string sessionID = service.saveTestResult(user, password,
                "<testResult><serialNumber>SN-4711</serialNumber><ear>left</ear><threshold hz=\"1000\">35</threshold></testResult>");
            Console.WriteLine("saveTestResult: " + sessionID);
            Console.WriteLine("getTestResult: " + service.getTestResult(user, password, sessionID, "SN-4711"));

            Console.WriteLine("saveProgramResult: " + service.saveProgramResult(user, password,
                "<programResult><serialNumber>SN-4711</serialNumber><program>Quiet</program><gain>12</gain></programResult>"));
            Console.WriteLine("getProgramResult: " + service.getProgramResult(user, password, "SN-4711"));

            Console.WriteLine("getSessionInfo: " + service.getSessionInfo(user, password));
            Console.WriteLine("associateMemberToSession: " + service.associateMemberToSession(user, password, sessionID, 90210, "medpro.jones"));

            // No callback or state is passed, so EndgetSessionInfo blocks until the reply arrives
            // and then returns its string.
            IAsyncResult pending = service.BegingetSessionInfo(user, password, null, null);
            Console.WriteLine("EndgetSessionInfo: " + service.EndgetSessionInfo(pending));

            ManualResetEvent done = new ManualResetEvent(false);
            service.getProgramResultCompleted += (sender, e) =>
            {
                // Error is checked first because Result calls RaiseExceptionIfNecessary, which
                // throws for a failed or cancelled call.
                Console.WriteLine("getProgramResultCompleted: " + (e.Error != null ? "error " + e.Error.Message : e.Result));
                done.Set();
            };
            service.getProgramResultAsync(user, password, "SN-4711");
            // Waits at most 30 seconds for the handler so that Main does not end before the reply.
            // On a timeout the false result is ignored, and Main still returns 0.
            done.WaitOne(TimeSpan.FromSeconds(30));
            return 0;
        }
    }
}
