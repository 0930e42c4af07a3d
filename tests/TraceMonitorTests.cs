/*
 * xUnit tests for TraceMonitor, both as the TraceMonitor.exe program and as library calls, and for
 * ErrorHandler, Conn, EnumHelper and a non-public SQL helper. A class fixture starts SqlServer.exe
 * once for the class. Tests check database effects by waiting for its output lines that start with
 * a statement such as "INSERT TrackUser" and hold column=value pairs, which Field extracts.
 * ErrorHandler output is checked by reading today's log files under ApplicationData and event log
 * files under the MONO_EVENTLOG_TYPE folder. Because Row searches all output since the server
 * started, tests use unique product names or Guids to find their own rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Start is separate from the constructor so a test can stop the server and start it again;
    /// each Start makes a new StandIn, and lines printed before it are no longer searchable.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        public StandIn Server;

        public SqlServerFixture()
        {
            Start();
        }

        public void Start()
        {
            // Passes port 1433 and blocks until an output line contains "listening".
            Server = new StandIn("SqlServer.exe", "1433", "listening");
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Part 004: TraceMonitor as a program and as a library, and ErrorHandler, on the SQL Server
    /// stand-in (tracedb.example mapped to 127.0.0.1).
    /// </summary>
    public class TraceMonitorTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture m_Sql;

        public TraceMonitorTests(SqlServerFixture fixture)
        {
            m_Sql = fixture;
        }

        /// <summary>
        /// The column must begin the row or follow ", " or ": ", and the value is either a quoted
        /// literal with '' kept as written or text up to the next comma; for "INSERT TrackUser:
        /// ID=5, ProductName='Test Suite'", ProductName gives "'Test Suite'" with its quotes and ID
        /// gives "5". An absent column gives "".
        /// </summary>
        private static string Field(string row, string column)
        {
            return Regex.Match(row, "(?:^|, |: )" + column + "=('(?:[^']|'')*'|[^,]*)").Groups[1].Value;
        }

        private string Row(string prefix, string column, string value)
        {
            // Returns the first line with the prefix whose column equals the value exactly,
            // including quotes, or throws TimeoutException after 20 seconds.
            return m_Sql.Server.WaitFor(l => l.StartsWith(prefix) && Field(l, column) == value);
        }

        private static string LogFile(string kind)
        {
            // Month and day are written without leading zeros, for example "Err 3-7-" followed by
            // the year and ".txt".
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Motif", "Logs",
                kind + " " + DateTime.Now.Month + "-" + DateTime.Now.Day + "-" + DateTime.Now.Year + ".txt");
        }

        private static string Read(string path)
        {
            // A missing file reads as empty, so Contains checks fail instead of throwing and
            // Length gives a zero baseline.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        private static Exception Thrown(string message, Exception inner = null)
        {
            try
            {
                // Throwing and catching gives the exception a stack trace naming Thrown, which the
                // test at 247 looks for.
                throw new InvalidOperationException(message, inner);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private static void RunProgram(string arguments)
        {
            using (System.Diagnostics.Process program = StandIn.Start("TraceMonitor.exe", arguments))
            {
                // Draining the redirected output lets the program exit without stalling on a full
                // pipe; it then gets 60 seconds.
                program.StandardOutput.ReadToEnd();
                Assert.True(program.WaitForExit(60000));
            }
        }

        private static object SqlCall(object sql, string method, params object[] args)
        {
            // Looks the method up by name only, and exceptions from the method arrive wrapped in
            // TargetInvocationException.
            return sql.GetType().GetMethod(method).Invoke(sql, args);
        }

        private static void FeatureCommand(object sql, string feature)
        {
            // Sets up a stored procedure call that inserts a feature with UserID 0 and Capture
            // "SQL".
            SqlCall(sql, "SetCommand", "sp_InsTrackFeature", CommandType.StoredProcedure, true);
            SqlCall(sql, "AddParameter", "@UserID", 0, SqlDbType.Int, ParameterDirection.Input);
            SqlCall(sql, "AddParameter", "@Capture", "SQL", SqlDbType.VarChar, ParameterDirection.Input);
            SqlCall(sql, "AddParameter", "@Feature", feature, SqlDbType.VarChar, ParameterDirection.Input);
        }

        private static void TrackFeatureBeforeStart()
        {
            // A static method, so DoCallBack can run it in another AppDomain.
            TraceMonitor.TrackFeature("Before", "Start");
        }

        #region "Jobs"

        [Fact]
        public void Program_RecordsOneSessionWithItsCommandLine()
        {
            // The slash-separated segments are product, version, company, fitting software and a
            // flag recorded as NoahModule, where "false" becomes 0.
            RunProgram("/Test Suite/9.8.7/Test Co/FitTest/false");

            string inserted = Row("INSERT TrackUser", "ProductName", "'Test Suite'");
            Assert.Equal(new[] { "'9.8.7'", "'Test Co'", "'FitTest'", "0", "'Windows 10 Pro 6.3.19045'" },
                new[] { "ProductVersion", "CompanyName", "FittingSoftwareName", "NoahModule", "OSVersion" }.Select(c => Field(inserted, c)));
            // The closing UPDATE is matched by the ID of the session's INSERT.
            string updated = Row("UPDATE TrackUser", "ID", Field(inserted, "ID"));
            Assert.NotEqual("NULL", Field(updated, "SessionStop"));
        }

        [Fact]
        public void StartAndStop_FromALibraryCaller_RecordTheSessionAndItsStop()
        {
            TraceMonitor.Start("Lib Suite", "1.0", "Lib Co", "LibFit", true);
            string inserted = Row("INSERT TrackUser", "ProductName", "'Lib Suite'");
            Assert.Equal("1", Field(inserted, "NoahModule"));
            // The session stays open, with SessionStop NULL, until Stop is called.
            Assert.Equal("NULL", Field(inserted, "SessionStop"));

            TraceMonitor.Stop();
            Assert.NotEqual("NULL", Field(Row("UPDATE TrackUser", "ID", Field(inserted, "ID")), "SessionStop"));
        }

        [Fact]
        public void Features_CarryTheSessionsId_AndValueOnlyWhenGiven()
        {
            TraceMonitor.Start("Feature Suite", "1.0", "Co", "Fit", false);
            string id = Field(Row("INSERT TrackUser", "ProductName", "'Feature Suite'"), "ID");

            // Both features must carry the ID of the session started just above.
            TraceMonitor.TrackFeature("Screen", "Open Patient");
            TraceMonitor.TrackFeatureValue("Screen", "Gain", "12 dB");

            string plain = Row("INSERT TrackFeature", "Feature", "'Open Patient'");
            string valued = Row("INSERT TrackFeature", "Feature", "'Gain'");
            // A feature tracked without a value stores NULL in Value.
            Assert.Equal(new[] { id, "'Screen'", "NULL" }, new[] { Field(plain, "UserID"), Field(plain, "Capture"), Field(plain, "Value") });
            Assert.Equal(new[] { id, "'12 dB'" }, new[] { Field(valued, "UserID"), Field(valued, "Value") });
        }

        [Fact]
        public void FeatureStartAndStop_AreKeptInMemoryOnly()
        {
            // The non-public static list is read through reflection; the same list object is then
            // watched while features start and stop.
            IList features = (IList)typeof(TraceMonitor).GetField("FeaturesList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // An unchanged line count afterwards shows the server received no statement.
            int before = m_Sql.Server.Lines.Count;

            TraceMonitor.TrackFeatureStart("Wizard", "Step 1");
            // Expects the list to hold nothing from earlier calls.
            Assert.Single(features);
            TraceMonitor.TrackFeatureStop("Wizard", "Step 1");

            Assert.Empty(features);
            Assert.Equal(before, m_Sql.Server.Lines.Count);
        }

        [Fact]
        public void Exceptions_InBothForms()
        {
            TraceMonitor.TrackException(Thrown("outer failure", Thrown("inner failure")));
            TraceMonitor.TrackException(Thrown("lonely failure"));
            TraceMonitor.TrackException(-2147467259, "plain failure");

            string nested = Row("INSERT TrackException", "Message", "'outer failure'");
            Assert.Contains("inner failure", Field(nested, "InnerException"));
            Assert.Contains("Thrown", Field(nested, "StackTrace"));
            Assert.Equal("NULL", Field(Row("INSERT TrackException", "Message", "'lonely failure'"), "InnerException"));
            string plain = Row("INSERT TrackException", "Message", "'plain failure'");
            // The code-and-message form leaves the other columns as empty strings, not NULL.
            Assert.Equal(new[] { "-2147467259", "''", "''", "''", "''" },
                new[] { "HResult", "Source", "TargetSite", "StackTrace", "InnerException" }.Select(c => Field(plain, c)));
        }

        [Fact]
        public void ErrorProc_TracksLogsAndWritesTheEventLogWithTheSystemInformation()
        {
            // The Guid makes the message unique, so EventLogEntry finds exactly one file.
            string message = "error report " + Guid.NewGuid();

            ErrorHandler.ErrorProc(Thrown(message), true, true, false);

            Row("INSERT TrackException", "Message", "'" + message + "'");
            Assert.Contains("Error Message: " + message, Read(LogFile("Err")));
            string entry = EventLogEntry(message);
            // With the database reachable the entry uses line breaks; the test at 363 expects "<br
            // />" when it is not.
            Assert.Contains("System Information: " + Environment.NewLine, entry);
            Assert.Contains("Machine Name: " + Environment.MachineName + Environment.NewLine, entry);
            Assert.DoesNotContain("<br />", entry);
        }

        [Fact]
        public void LogFiles_OfTheDay_ForErrorsMessagesAndEmails()
        {
            string text = Guid.NewGuid().ToString();

            ErrorHandler.LogError(Thrown("logged " + text));
            ErrorHandler.LogMessage("message " + text);
            ErrorHandler.LogInvalidEmails("nobody@ " + text);

            Assert.Contains("Error Message: logged " + text, Read(LogFile("Err")));
            // Message and email logs end each entry with "[End of Message]" on its own line.
            Assert.Contains("message " + text + Environment.NewLine + "[End of Message]", Read(LogFile("Msg")));
            Assert.Contains("nobody@ " + text + Environment.NewLine + "[End of Message]", Read(LogFile("Emails")));
        }

        [Fact]
        public void TotalPhysicalMemory_IsInUnitsOf1000MiB()
        {
            ulong kB = ulong.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s+(\d+)").Groups[1].Value);

            // MemTotal is in kB; 16,384,000 kB gives 16,777,216,000 bytes, 16,000 MiB and, with
            // integer division, 16.
            Assert.Equal(kB * 1024 / (1024 * 1024) / 1000, ErrorHandler.GetTotalPhysicalMemory());
        }

        [Fact]
        public void ConnectionString_IsChosenByTheServerDescription()
        {
            Conn conn = new Conn();
            Assert.Contains("Data Source=tracedb.example;Initial Catalog=TraceMonitor_IFS", conn.GetConnectionString());

            // Setting ServerName to a description selects its connection string; a name that
            // matches none, like "Staging", gives an empty string.
            conn.ServerName = EnumHelper.Description(Conn.eServerType.LocalhostEDevelopment);
            Assert.Contains("server=devpc-a.example\\SQLExpress", conn.GetConnectionString());
            conn.ServerName = EnumHelper.Description(Conn.eServerType.Development);
            Assert.Contains("Data Source=devpc-b.example\\SQLExpress", conn.GetConnectionString());

            conn.ServerName = "Staging";
            Assert.Equal(string.Empty, conn.GetConnectionString());
        }

        [Fact]
        public void EnumDescription_IsTheAttributeText_OrTheName()
        {
            Assert.Equal("Burnt Orange", EnumHelper.Description(UserColors.BurntOrange));
            Assert.Equal("Sky Blue", EnumHelper.Description(UserColors.SkyBlue));
            Assert.Equal("Right", EnumHelper.Description(System.Windows.Forms.MouseButtons.Right));
            // An undefined value falls back to its number, and an enum without a description
            // attribute gives the member name.
            Assert.Equal("99", EnumHelper.Description((UserColors)99));
        }

        #endregion "Jobs"

        #region "Error paths"

        [Fact]
        public void Program_WithTooFewSegments_RecordsTheErrorAndNoSession()
        {
            // Baselines, so only sessions and log text added by this run are counted.
            int sessions = m_Sql.Server.Lines.Count(l => l.StartsWith("INSERT TrackUser"));
            int logged = Read(LogFile("Err")).Length;

            RunProgram("/Only Product/1.0");

            // With only two segments the program fails with an out-of-range index, records it
            // under UserID 0 and inserts no session.
            Assert.Equal("0", Field(Row("INSERT TrackException", "Message", "'Index was outside the bounds of the array.'"), "UserID"));
            Assert.Contains("Index was outside the bounds of the array.", Read(LogFile("Err")).Substring(logged));
            Assert.Equal(sessions, m_Sql.Server.Lines.Count(l => l.StartsWith("INSERT TrackUser")));
        }

        [Fact]
        public void ACallBeforeStart_CarriesUserIdZero()
        {
            // A new AppDomain has its own TraceMonitor static state, so no session is open there
            // even after other tests called Start.
            AppDomain domain = AppDomain.CreateDomain("before start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(TrackFeatureBeforeStart);
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            Assert.Equal("0", Field(Row("INSERT TrackFeature", "Capture", "'Before'"), "UserID"));
        }

        [Fact]
        public void ErrorProc_WithTheDatabaseDown_StillWritesTheErrFileAndTheEventLog()
        {
            string message = "database down " + Guid.NewGuid();
            // Stopping the server takes the database away; the finally block starts a new server
            // so later tests still have one.
            m_Sql.Server.Dispose();
            try
            {
                ErrorHandler.ErrorProc(Thrown(message), false, true, false);
            }
            finally
            {
                m_Sql.Start();
            }

            Assert.Contains("Error Message: " + message, Read(LogFile("Err")));
            // Only the Err file and event log are checked, since the database cannot record the
            // error.
            Assert.Contains("System Information: <br />", EventLogEntry(message));
        }

        [Fact]
        public void Program_OnA32BitWindowsWithoutWow6432Node_RecordsTheSession()
        {
            // MONO_REGISTRY_PATH points mono's registry at a folder; a new one is built holding
            // only the native CurrentVersion key, copied from the wow6432node values.
            string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            string native = Path.Combine(Path.GetTempPath(), "registry " + Guid.NewGuid());
            string key = Path.Combine(native, "LocalMachine", "software", "microsoft", "windows nt", "currentversion");
            Directory.CreateDirectory(key);
            File.Copy(Path.Combine(registry, "LocalMachine", "software", "wow6432node", "microsoft", "windows nt", "currentversion", "values.xml"), Path.Combine(key, "values.xml"));
            // The changed variable is inherited by the program started in RunProgram.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", native);
            try
            {
                RunProgram("/32-bit Suite/1.0/Co/Fit/false");
            }
            finally
            {
                // Restored and deleted even if the run fails, so later programs use the usual
                // registry.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
                Directory.Delete(native, true);
            }

            Assert.Equal("'Windows 10 Pro 6.3.19045'", Field(Row("INSERT TrackUser", "ProductName", "'32-bit Suite'"), "OSVersion"));
        }

        [Fact]
        public void SqlHelper_KeepsATextCommandsParameters_AndRunsANonQueryOnAConnectionLeftOpen()
        {
            // The SQL type is not public, so it is created with nonPublic set to true.
            object sql = Activator.CreateInstance(typeof(TraceMonitor).Assembly.GetType("SQL"), true);
            SqlCall(sql, "SetCommand", "SELECT @Feature", CommandType.Text, true);
            SqlCall(sql, "AddParameter", "@Feature", "text", SqlDbType.VarChar, ParameterDirection.Input);
            // The private command is read back to show the text command kept its one parameter.
            SqlCommand command = (SqlCommand)sql.GetType().GetField("Cmd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sql);
            Assert.Equal("@Feature", command.Parameters.Cast<SqlParameter>().Single().ParameterName);

            FeatureCommand(sql, "reader call");
            ((SqlDataReader)SqlCall(sql, "Execute", false, CommandBehavior.Default)).Close();
            FeatureCommand(sql, "non-query after it");
            // The row checked next shows this second call ran after the reader call.
            SqlCall(sql, "Execute", true, CommandBehavior.Default);

            Row("INSERT TrackFeature", "Feature", "'non-query after it'");
        }

        #endregion "Error paths"

        private static string EventLogEntry(string message)
        {
            // The variable has the form "local:" followed by a folder, and the Application log
            // sits beneath it; Single throws unless exactly one file holds the message.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length), "Application");
            return Directory.GetFiles(folder).Select(File.ReadAllText).Single(t => t.Contains(message));
        }
    }
}
