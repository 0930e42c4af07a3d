/*
 * Record of one timed feature use, kept in TraceMonitor's in-memory list.
 */
using System;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Windows.Forms;

public class Features
{
    public string Capture;
    public string Feature;
    public int Value;
    public DateTime SessionStart;
    public DateTime SessionStop;
}
