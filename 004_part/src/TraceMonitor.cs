/*
 * Records usage sessions of a calling product in SQL Server. Main reads product details from the
 * command line, then Start collects machine facts and inserts a session row through
 * sp_InsTrackUser, keeping the returned identity in the static ID. Stop then stamps the end time
 * through sp_UpdTrackUser. The feature and exception tracking procedures tag their rows with that
 * same ID, which stays 0 until the insert returns one. All calls share one static SQL object and
 * its single command, so each call clears the old parameters before adding its own. Failures go to
 * ErrorHandler.ErrorProc, except in TrackException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Win32;

public class TraceMonitor
{
    /// <summary>
    /// Session row ID; new int() is 0, and every tracking call sends the current value.
    /// </summary>
    private static int ID = new int();
    private static string ProductName;
    private static string ProductVersion;
    private static string CompanyName;
    private static string FittingSoftwareName;
    private static bool NoahModule;
    private static string OSProductName;
    private static string OSCurrentVersion;
    private static string OSVersion;
    private static string PrimaryMonitorSize;
    private static int MonitorCount;
    private static bool Is64BitOperatingSystem;
    private static string UserName;
    private static string MachineName;
    private static int ProcessorCount;
    /// <summary>
    /// The whole-number memory figure, narrowed to int.
    /// </summary>
    private static int TotalPhysicalMemory;
    private static int SystemPageSize;
    private static bool Network;
    private static bool MouseButtonsSwapped;
    private static bool HasShutdownStarted;
    private static string InstalledUICulture;
    private static string CurrentUICulture;
    private static string CurrentCulture;
    private static DateTime SessionStart;
    private static DateTime SessionStop;
    /// <summary>
    /// One SQL object serves every call; its connection is built from Conn's default label,
    /// Production, when the object is constructed.
    /// </summary>
    private static SQL clsSQL = new SQL();
    /// <summary>
    /// Holds the last Execute result, which is null after any Execute(true).
    /// </summary>
    private static SqlDataReader SqlReader;
    /// <summary>
    /// Open feature timings; TrackFeatureStart adds entries and TrackFeatureStop removes them.
    /// </summary>
    private static List<Features> FeaturesList = new List<Features>();

    public static void Main()
    {
        try
        {
            // Expects "/product/version/company/fittingSoftware/noahBool" after the program's own
            // path, which is cut off first since it may hold slashes; index 0 is what is left of
            // the executable part. Fewer segments throw IndexOutOfRangeException, and a
            // non-boolean sixth segment throws FormatException.
            string[] arguments = Environment.CommandLine.Substring(Environment.GetCommandLineArgs()[0].Length).Split('/');

            // Start and Stop run back to back, so one run inserts a session row and at once stamps
            // its stop time. If the insert failed, Stop updates with ID 0.
            Start(arguments[1], arguments[2], arguments[3], arguments[4], Convert.ToBoolean(arguments[5]));
            Stop();

            Application.Exit();
        }
        catch (Exception ex)
        {
            // sendEmail and logException are true and displayMessage is false: the report goes to
            // the file log and the event log with real line breaks, and no dialog appears.
            ErrorHandler.ErrorProc(ex, true, true);
        }
        finally
        {
        }
    }

    /// <summary>
    /// Any failure here, such as a missing registry value, goes to ErrorProc and skips the insert,
    /// leaving ID at 0.
    /// </summary>
    public static void Start(string productName, string productVersion, string companyName, string fittingSoftwareName, bool noahModule)
    {
        try
        {
            ProductName = productName;
            ProductVersion = productVersion;
            CompanyName = companyName;
            FittingSoftwareName = fittingSoftwareName;
            NoahModule = noahModule;

            // Reads the 32-bit registry view; on a 32-bit OS, where that key is absent, the native
            // key holds the same values.
            string keyName = @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion";
            RegistryKey rkLocalMachine = Registry.LocalMachine;
            RegistryKey rkey = rkLocalMachine.OpenSubKey(keyName) ?? rkLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            // CurrentVersion and CurrentBuild are joined with a dot, then appended after the
            // product name with a space.
            OSProductName = rkey.GetValue("ProductName").ToString();
            OSCurrentVersion = rkey.GetValue("CurrentVersion").ToString() + "." + rkey.GetValue("CurrentBuild").ToString();
            OSVersion = OSProductName + " " + OSCurrentVersion;

            PrimaryMonitorSize = SystemInformation.PrimaryMonitorSize.Width + " X " + SystemInformation.PrimaryMonitorSize.Height;
            MonitorCount = SystemInformation.MonitorCount;
            Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
            UserName = SystemInformation.UserName;
            MachineName = Environment.MachineName;
            ProcessorCount = Environment.ProcessorCount;
            SystemPageSize = Environment.SystemPageSize;
            Network = SystemInformation.Network;
            // The memory figure is cast to int to match the Int parameter.
            TotalPhysicalMemory = (int)GetTotalPhysicalMemory();
            MouseButtonsSwapped = SystemInformation.MouseButtonsSwapped;
            HasShutdownStarted = Environment.HasShutdownStarted;

            System.Globalization.CultureInfo objCultInfo = System.Globalization.CultureInfo.InstalledUICulture;
            string strCultInfo = objCultInfo.Name + " " + objCultInfo.LCID + " " + objCultInfo.EnglishName;
            // Each culture is stored with its label prefix, for example "Current Language Info:
            // en-US 1033 English (United States)".
            InstalledUICulture = "Installed Language Info: " + strCultInfo;

            objCultInfo = System.Globalization.CultureInfo.CurrentUICulture;
            strCultInfo = objCultInfo.Name + " " + objCultInfo.LCID + " " + objCultInfo.EnglishName;
            CurrentUICulture = "Current UI Language Info: " + strCultInfo;

            objCultInfo = System.Globalization.CultureInfo.CurrentCulture;
            strCultInfo = objCultInfo.Name + " " + objCultInfo.LCID + " " + objCultInfo.EnglishName;
            CurrentCulture = "Current Language Info: " + strCultInfo;

            // Stamped before the insert because it is sent as @SessionStart.
            SessionStart = DateTime.Now;

            InsertTrackUser();
        }
        catch (Exception ex)
        {
            ErrorHandler.ErrorProc(ex, true, true);
        }
        finally
        {
            // InsertTrackUser already closed the connection in its own finally; closing a closed
            // SqlConnection is allowed.
            clsSQL.Close();
        }
    }

    public static void Stop()
    {
        try
        {
            SessionStop = DateTime.Now;

            UpdateTrackUser();
        }
        catch (Exception ex)
        {
            ErrorHandler.ErrorProc(ex, true, true);
        }
        finally
        {
            clsSQL.Close();
        }
    }

    /// <summary>
    /// Inserts one feature-use row tagged with the session ID; nothing is timed.
    /// </summary>
    public static void TrackFeature(string capture, string feature)
    {
        try
        {
            const string strSQL = "sp_InsTrackFeature";

            // True clears the parameters left by the previous call on the shared command;
            // otherwise the new ones would be appended to them.
            clsSQL.SetCommand(strSQL, CommandType.StoredProcedure, true);
            clsSQL.AddParameter("@UserID", ID, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@Capture", capture, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@Feature", feature, SqlDbType.VarChar, ParameterDirection.Input);

            // Execute(true) runs the procedure as a non-query, closes the connection and returns
            // null.
            SqlReader = clsSQL.Execute(true);
        }
        catch (Exception ex)
        {
            ErrorHandler.ErrorProc(ex, true, true);
        }
        finally
        {
            clsSQL.Close();
        }
    }

    public static void TrackFeatureValue(string capture, string feature, string value)
    {
        try
        {
            const string strSQL = "sp_InsTrackFeature";

            clsSQL.SetCommand(strSQL, CommandType.StoredProcedure, true);
            clsSQL.AddParameter("@UserID", ID, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@Capture", capture, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@Feature", feature, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@Value", value, SqlDbType.VarChar, ParameterDirection.Input);

            SqlReader = clsSQL.Execute(true);
        }
        catch (Exception ex)
        {
            ErrorHandler.ErrorProc(ex, true, true);
        }
        finally
        {
            clsSQL.Close();
        }
    }

    /// <summary>
    /// Kept only in memory; nothing is written to the database here.
    /// </summary>
    public static void TrackFeatureStart(string capture, string feature)
    {
        try
        {
            Features feat = new Features();

            feat.Capture = capture;
            feat.Feature = feature;
            feat.SessionStart = DateTime.Now;

            FeaturesList.Add(feat);
        }
        catch (Exception ex)
        {
            ErrorHandler.ErrorProc(ex, true, true);
        }
        finally
        {
        }
    }

    public static void TrackFeatureStop(string capture, string feature)
    {
        try
        {
            // Find returns the earliest-added match, so repeated starts of one pair are stopped in
            // the order they began; with no match nothing happens.
            Features feat = FeaturesList.Find(f => f.Capture == capture && f.Feature == feature);

            if (feat != null)
            {
                feat.SessionStop = DateTime.Now;

                // The stop time is set first, then the entry leaves the list.
                FeaturesList.Remove(feat);
            }
        }
        catch (Exception ex)
        {
            ErrorHandler.ErrorProc(ex, true, true);
        }
        finally
        {
        }
    }

    /// <summary>
    /// ErrorHandler.ErrorProc calls this first; the empty catch keeps a database failure here from
    /// reaching ErrorProc again.
    /// </summary>
    public static void TrackException(Exception ex)
    {
        try
        {
            const string strSQL = "sp_InsTrackException";

            clsSQL.SetCommand(strSQL, CommandType.StoredProcedure, true);
            clsSQL.AddParameter("@UserID", ID, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@HResult", ex.HResult, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@Message", ex.Message, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@Source", ex.Source, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@TargetSite", ex.TargetSite.ToString(), SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@StackTrace", ex.StackTrace, SqlDbType.VarChar, ParameterDirection.Input);
            // Null when there is no inner exception; otherwise the inner exception's full ToString
            // text.
            clsSQL.AddParameter("@InnerException", ex.InnerException != null ? ex.InnerException.ToString() : null, SqlDbType.VarChar, ParameterDirection.Input);

            SqlReader = clsSQL.Execute(true);
        }
        catch 
        {
        }
        finally
        {
        }
    }

    /// <summary>
    /// For errors known only by code and text; the other text parameters are sent as empty strings.
    /// </summary>
    public static void TrackException(int hResult, string message)
    {
        try
        {
            const string strSQL = "sp_InsTrackException";

            clsSQL.SetCommand(strSQL, CommandType.StoredProcedure, true);
            clsSQL.AddParameter("@UserID", ID, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@HResult", hResult, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@Message", message, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@Source", string.Empty, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@TargetSite", string.Empty, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@StackTrace", string.Empty, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@InnerException", string.Empty, SqlDbType.VarChar, ParameterDirection.Input);

            SqlReader = clsSQL.Execute(true);
        }
        catch 
        {
        }
        finally
        {
        }
    }

    private static void InsertTrackUser()
    {
        try
        {
            const string strSQL = "sp_InsTrackUser";

            clsSQL.SetCommand(strSQL, CommandType.StoredProcedure, true);
            clsSQL.AddParameter("@ProductName", ProductName, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@ProductVersion", ProductVersion, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@CompanyName", CompanyName, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@FittingSoftwareName", FittingSoftwareName, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@NoahModule", NoahModule, SqlDbType.Bit, ParameterDirection.Input);
            clsSQL.AddParameter("@OSVersion", OSVersion, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@PrimaryMonitorSize", PrimaryMonitorSize, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@MonitorCount", MonitorCount, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@Is64BitOperatingSystem", Is64BitOperatingSystem, SqlDbType.Bit, ParameterDirection.Input);
            clsSQL.AddParameter("@UserName", UserName, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@MachineName", MachineName, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@ProcessorCount", ProcessorCount, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@SystemPageSize", SystemPageSize, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@TotalPhysicalMemory", TotalPhysicalMemory, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@Network", Network, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@MouseButtonsSwapped", MouseButtonsSwapped, SqlDbType.Bit, ParameterDirection.Input);
            clsSQL.AddParameter("@HasShutdownStarted", HasShutdownStarted, SqlDbType.Bit, ParameterDirection.Input);
            clsSQL.AddParameter("@InstalledUICulture", InstalledUICulture, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@CurrentUICulture", CurrentUICulture, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@CurrentCulture", CurrentCulture, SqlDbType.VarChar, ParameterDirection.Input);
            clsSQL.AddParameter("@SessionStart", SessionStart, SqlDbType.DateTime, ParameterDirection.Input);

            // Execute() without closing returns a reader and leaves the connection open until the
            // finally block.
            SqlReader = clsSQL.Execute();

            //Get the Unique ID for session
            if (SqlReader.Read())
                ID = Convert.ToInt32(SqlReader["IdentityID"]);
        }
        catch (Exception ex)
        {
            ErrorHandler.ErrorProc(ex, true, true);
        }
        finally
        {
            // Closes the connection that the reader was left open on.
            clsSQL.Close();
        }
    }

    private static void UpdateTrackUser()
    {
        try
        {
            const string strSQL = "sp_UpdTrackUser";

            clsSQL.SetCommand(strSQL, CommandType.StoredProcedure, true);
            // ID selects the row to update; it is 0 when the insert failed.
            clsSQL.AddParameter("@ID", ID, SqlDbType.Int, ParameterDirection.Input);
            clsSQL.AddParameter("@SessionStop", SessionStop, SqlDbType.DateTime, ParameterDirection.Input);

            SqlReader = clsSQL.Execute(true);
        }
        catch (Exception ex)
        {
            ErrorHandler.ErrorProc(ex, true, true);
        }
        finally
        {
            clsSQL.Close();
        }
    }

    /// <summary>
    /// Same arithmetic as ErrorHandler.GetTotalPhysicalMemory, but a failure is reported and 0 is
    /// returned, so Start carries on.
    /// </summary>
    private static ulong GetTotalPhysicalMemory()
    {
        try
        {
            Microsoft.VisualBasic.Devices.ComputerInfo ci = new Microsoft.VisualBasic.Devices.ComputerInfo();
            ulong memory = ci.TotalPhysicalMemory;
            
            return memory / (1024 * 1024) / (1000);
        }
        catch (Exception ex)
        {
            ErrorHandler.ErrorProc(ex, true, true);
            return 0;
        }
        finally
        {
        }
    }

}
