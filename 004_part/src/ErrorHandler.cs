/*
 * Reports an exception in several places at once. ErrorProc first sends it to the database through
 * TraceMonitor.TrackException, then builds a report of the exception details plus machine and
 * culture facts. It can append the exception to a daily text log, always writes the report to the
 * Windows Application event log, and can show an OK/Cancel dialog whose Cancel ends the process.
 * The three Log methods write append-only daily files in one folder under the user's
 * ApplicationData. Each of them swallows any I/O error.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.IO;

public class ErrorHandler
{
    /// <summary>
    /// The order is database tracking, report, optional file log, event log, optional dialog. With
    /// every flag false it still tracks the exception and writes the event log.
    /// </summary>
    public static void ErrorProc(Exception ex, bool sendEmail = false, bool logException = false, bool displayMessage = false)
    {
        TraceMonitor.TrackException(ex);
        
        // The report is built with "<br />" markers; only sendEmail swaps them for newlines, so
        // otherwise the event-log entry keeps the literal markers.
        string br = "<br />";
        string strErrorMessage = "Unexpected error has occurred: " + Application.ProductName + " v" + Application.ProductVersion + br + br;
        strErrorMessage += "Error Message: " + br + ex.Message + br + br;
        strErrorMessage += "Source: " + br + ex.Source + br + br;
        strErrorMessage += "HResult: " + br + ex.HResult + br + br;
        strErrorMessage += "Target Site: " + br + ex.TargetSite.ToString() + br + br;
        strErrorMessage += "Stack Trace: " + br + ex.StackTrace + br + br;

        // The system information goes into the message that is written to the event log.
        string strSystemInfo = "System Information: " + br;
        strSystemInfo += "===============================================" + br;
        strSystemInfo += "OS Version: " + System.Environment.OSVersion.ToString() + br;
        // Width and height joined as, for example, "1920 X 1080".
        strSystemInfo += "Primary Monitor Size: " + SystemInformation.PrimaryMonitorSize.Width + " X " + SystemInformation.PrimaryMonitorSize.Height + br;
        strSystemInfo += "Monitor Count: " + SystemInformation.MonitorCount + br;
        strSystemInfo += "64 Bit Operating System: " + System.Environment.Is64BitOperatingSystem.ToString() + br;
        strSystemInfo += "User Name: " + SystemInformation.UserName + br;
        strSystemInfo += "Machine Name: " + System.Environment.MachineName + br;
        strSystemInfo += "Processor Count: " + System.Environment.ProcessorCount + br;
        strSystemInfo += "System Page Size: " + System.Environment.SystemPageSize + br;
        strSystemInfo += "Network: " + SystemInformation.Network.ToString() + br;
        // A whole number produced by GetTotalPhysicalMemory below.
        strSystemInfo += "Total Physical Memory: " + GetTotalPhysicalMemory() + br;
        strSystemInfo += "Mouse Buttons Swapped: " + SystemInformation.MouseButtonsSwapped.ToString() + br;
        strSystemInfo += "Has Shutdown Started: " + System.Environment.HasShutdownStarted.ToString() + br;

        // Each culture is written as name, LCID and English name, for example "en-US 1033 English
        // (United States)".
        CultureInfo objCultInfo = System.Globalization.CultureInfo.InstalledUICulture;
        string strCultInfo = objCultInfo.Name + " " + objCultInfo.LCID + " " + objCultInfo.EnglishName + br;
        strSystemInfo += "Installed Language Info: " + strCultInfo;

        objCultInfo = System.Globalization.CultureInfo.CurrentUICulture;
        strCultInfo = objCultInfo.Name + " " + objCultInfo.LCID + " " + objCultInfo.EnglishName + br;
        strSystemInfo += "Current UI Language Info: " + strCultInfo;

        objCultInfo = System.Globalization.CultureInfo.CurrentCulture;
        strCultInfo = objCultInfo.Name + " " + objCultInfo.LCID + " " + objCultInfo.EnglishName + br;
        strSystemInfo += "Current Language Info: " + strCultInfo;
                
        strErrorMessage += strSystemInfo;

        // LogError writes only the message, source and stack trace to the daily file, not the
        // system information gathered above.
        if (logException)
            LogError(ex);

        if (sendEmail)
            strErrorMessage = strErrorMessage.Replace("<br />", Environment.NewLine);
        
        // Written on every call, whatever the flags are.
        EventLog.WriteEntry("Application", strErrorMessage, EventLogEntryType.Error);

        // The variable is reused for the dialog text, which holds only the exception message and
        // no stack trace or system information.
        strErrorMessage = "Unexpected error has occurred: " + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine;
        strErrorMessage += Environment.NewLine + "Click OK to continue, Click Cancel to Quit.";

        //Show the Error Message
        if (displayMessage)
        {
            DialogResult dlgResult = MessageBox.Show(strErrorMessage, Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

            // Cancel ends the process through Environment.Exit(0), so the exit code is 0 even
            // after an error; OK returns to the caller.
            if (dlgResult == DialogResult.Cancel)
                Environment.Exit(0); //Quit Application
        }
    }

    /// <summary>
    /// Divides the byte count by 1,048,576 and then by 1000 using integer division. For example,
    /// 17,179,869,184 bytes gives 16,384 and then 16; any amount under 1000 × 1,048,576 bytes gives
    /// 0.
    /// </summary>
    public static ulong GetTotalPhysicalMemory()
    {
        Microsoft.VisualBasic.Devices.ComputerInfo ci = new Microsoft.VisualBasic.Devices.ComputerInfo();
        ulong memory = ci.TotalPhysicalMemory;
        
        return memory / (1024 * 1024) / (1000);
    }

    #region "Logging Subroutines"

    /// <summary>
    /// Appends one entry to the day's error file: bracketed timestamp, message, source, stack trace
    /// and end marker. Any exception is swallowed, so logging never throws to the caller.
    /// </summary>
    public static void LogError(Exception ex)
    {
        StreamWriter oWriter;
        string strLogItem;
        string sErrFile = "";
        string sDate;
        string strPath;

        try
        {
            strLogItem = "[" + DateTime.Now + "]";
            const string strEndOfMessage = "[End of Error]";

            // The date part is month-day-year with no zero padding, taken from the local clock, so
            // each calendar day gets its own file.
            sDate = DateTime.Now.Month + "-" + DateTime.Now.Day + "-" + DateTime.Now.Year;
            sErrFile = "Err " + sDate + ".txt";

            // The Logs folder sits under the user's roaming ApplicationData and is created on
            // first use.
            strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Motif\\Logs";
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);

            sErrFile = strPath + "\\" + sErrFile;

            //Instantiate Error Class
            using (oWriter = new StreamWriter(sErrFile, true))
            {
                //Write error to text file.
                oWriter.WriteLine(strLogItem);
                oWriter.WriteLine("Error Message: " + ex.Message);
                oWriter.WriteLine("Source: " + ex.Source);
                oWriter.WriteLine("Stack Trace: " + ex.StackTrace);
                oWriter.WriteLine(strEndOfMessage);
                oWriter.Flush();
                oWriter.Close();
            }
        }
        catch
        {
        }
        finally
        {
        }
    }

    /// <summary>
    /// Same folder and entry layout as LogError, but the file prefix is "Msg" and the caller's text
    /// is written unchanged.
    /// </summary>
    public static void LogMessage(string strMessageText)
    {
        string strLogItem;

        try
        {
            strLogItem = "[" + DateTime.Now + "]";
            const string strEndOfMessage = "[End of Message]";

            string strDate = DateTime.Now.Month + "-" + DateTime.Now.Day + "-" + DateTime.Now.Year;
            string strFile = "Msg " + strDate + ".txt";

            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Motif\\Logs";
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);

            strFile = strPath + "\\" + strFile;

            //Instantiate Writer Class
            using (StreamWriter oWriter = new StreamWriter(strFile, true))
            {
                //Write error to text file.
                oWriter.WriteLine(strLogItem);
                oWriter.WriteLine(strMessageText);
                oWriter.WriteLine(strEndOfMessage);
                oWriter.Flush();
                oWriter.Close();
            }
        }
        catch
        {
        }
        finally
        {
        }
    }

    /// <summary>
    /// Same as LogMessage except for the "Emails" file prefix; the content is whatever text the
    /// caller passes.
    /// </summary>
    public static void LogInvalidEmails(string strMessageText)
    {
        string strLogItem;

        try
        {
            strLogItem = "[" + DateTime.Now + "]";
            const string strEndOfMessage = "[End of Message]";

            string strDate = DateTime.Now.Month + "-" + DateTime.Now.Day + "-" + DateTime.Now.Year;
            string strFile = "Emails " + strDate + ".txt";

            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Motif\\Logs";
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);

            strFile = strPath + "\\" + strFile;

            //Instantiate Writer Class
            using (StreamWriter oWriter = new StreamWriter(strFile, true))
            {
                //Write error to text file.
                oWriter.WriteLine(strLogItem);
                oWriter.WriteLine(strMessageText);
                oWriter.WriteLine(strEndOfMessage);
                oWriter.Flush();
                oWriter.Close();
            }
        }
        catch
        {
        }
        finally
        {
        }
    }

    #endregion "Logging Subroutines"
}
