/*
 * Picks a SQL Server connection string by server label. ServerName holds that label and defaults
 * to the Description of the Production enum value. GetConnectionString matches the label against
 * the string constants. Their texts equal the enum Description texts, so
 * EnumHelper.Description(value) always yields a label the switch accepts.
 */
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Net.Mail;
using System.ComponentModel;

public class Conn
{
    #region "Enumerations"

    /// <summary>
    /// Values start at 1, and each Description text equals one of the constants below.
    /// </summary>
    public enum eServerType
    {
        [Description("local host Development")]
        LocalhostEDevelopment = 1,
        [Description("Development")]
        Development,
        [Description("Testing")]
        Testing,
        [Description("Production")]
        Production
    }

    #endregion "Enumerations"

    #region "Constants"

    //Used to select the database to connect to
    public const string VS_IDE_DEV = "local host Development";
    public const string DEVELOPMENT = "Development";
    public const string TESTING = "Testing";
    public const string PRODUCTION = "Production";

    #endregion "Constants"

    #region "Member Variables"

    private string m_ServerName;

    #endregion "Member Variables"

    #region "Constructor"

    /// <summary>
    /// EnumHelper.Description returns "Production", which matches PRODUCTION, so a new Conn yields
    /// the production string until ServerName is changed.
    /// </summary>
    public Conn()
    {
        ServerName = EnumHelper.Description(eServerType.Production);
    }

    #endregion "Constructor"

    #region "Properties"

    public string ServerName
    {
        get { return m_ServerName; }
        set { m_ServerName = value; }
    }

    #endregion "Properties"

    #region "Subroutines/Functions"

    public string GetConnectionString()
    {
        // The match is exact and case-sensitive, so a label such as "production" falls through to
        // the default.
        switch (ServerName)
        {
            case VS_IDE_DEV:
                return "Persist Security Info=False;Integrated Security=SSPI;database=TraceMonitor_IFS;server=devpc-a.example\\SQLExpress";
            case DEVELOPMENT:
                return "Data Source=devpc-b.example\\SQLExpress;Initial Catalog=TraceMonitor_IFS;User Id=<db-user>;password=<db-password>";
            case TESTING:
                return "Data Source=tracedb.example;Initial Catalog=TraceMonitor_IFS;User Id=<db-user>;password=<db-password>";
            case PRODUCTION:
                return "Data Source=tracedb.example;Initial Catalog=TraceMonitor_IFS;User Id=<db-user>;password=<db-password>";
            // Any other label, null included, gives an empty string.
            default:
                return string.Empty;
        }
    }

    #endregion "Subroutines/Functions"

}
