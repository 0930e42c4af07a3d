using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Windows.Forms;

internal class SQL
{
    #region "Member Variables"

    /// <summary>
    /// The static Conn is shared by every SQL instance, so SetServerName changes the target for all
    /// of them.
    /// </summary>
    private static Conn Conn = new Conn();
    /// <summary>
    /// Built once at construction from the current server name, so a later server change needs
    /// SetConnection.
    /// </summary>
    private SqlConnection Connection = new SqlConnection(Conn.GetConnectionString());
    SqlCommand Cmd = new SqlCommand();
    private SqlDataReader SqlReader;

    #endregion "Member Variables"

    #region "Subroutines"

    public void SetServerName(string serverName)
    {
        Conn.ServerName = serverName;
    }

    public string GetServerName()
    {
        return Conn.ServerName;
    }

    public string GetConnectionInfo()
    {
        return Connection.DataSource + " - " + Connection.Database;
    }

    public void SetConnection()
    {
        Connection = new SqlConnection(Conn.GetConnectionString());
    }

    public void SetConnection(string sConnection)
    {
        Connection = new SqlConnection(sConnection);
    }

    /// <summary>
    /// The command object is reused, so parameters from the previous call remain unless
    /// bClearParameters is true.
    /// </summary>
    public void SetCommand(string sText, CommandType eType, Boolean bClearParameters = false)
    {
        //Clear the command parameters
        if (bClearParameters)
            Clear();

        Cmd.Connection = Connection;
        Cmd.CommandText = sText;
        Cmd.CommandType = eType;
    }

    public void AddParameter(string sName, object oValue, SqlDbType eSqlDbType, ParameterDirection eDirection = ParameterDirection.Input)
    {
        //Declare new input parameters
        SqlParameter spParameters = new SqlParameter();

        //Set SqlParameter properties
        spParameters.ParameterName = sName;
        spParameters.SqlDbType = eSqlDbType;
        spParameters.Direction = eDirection;
        spParameters.Value = oValue;

        //Add parameters to command collection
        Cmd.Parameters.Add(spParameters);
    }

    /// <summary>
    /// With bCloseConnection set, a stored procedure runs as a non-query, the connection is closed
    /// and null is returned; otherwise a reader is returned, and the caller must close it.
    /// </summary>
    public SqlDataReader Execute(bool bCloseConnection = false, CommandBehavior eCommandBehavior = CommandBehavior.Default)
    {
        SqlDataReader Return = null;

        //Open Connection based on command type and if connection is closed
        //Execute Non Query for stored procedures, static queries are automatically supported by ExecuteReader
        if (Connection.State == ConnectionState.Closed)
        {
            Connection.Open();
        }

        //Non Query
        if (Cmd.CommandType == CommandType.StoredProcedure & bCloseConnection)
            Cmd.ExecuteNonQuery();

        //Execute Reader
        if (!bCloseConnection)
            SqlReader = Cmd.ExecuteReader(eCommandBehavior); //Close Connection Behavior
        else
            SqlReader = null;

        //Return the Reader
        Return = SqlReader;
        
        //Close Connection
        if (bCloseConnection)
            Close();

        return Return;
    }

    public void Close()
    {
        Connection.Close();
    }

    public void Clear()
    {
        Cmd.Parameters.Clear();
    }

    #endregion "Subroutines"

}
