/*
 * Wraps one SQL Server connection and one reusable command object so callers can connect, switch
 * databases and run statements, scalar queries, readers or script files split on GO lines.
 * InitializeDBDetails stores the server, credentials and timeouts, and MakeSQLConnection then
 * opens the connection and creates the shared command. Each operation returns a bool, and a caught
 * exception's message goes into m_strLastError, which GetlastError reads back. Dispose closes the
 * connection if one is held.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

internal partial class CSQLHandler : IDisposable
{
	private SqlConnection m_objSecuritySqlConnection;

	private SqlCommand m_objCmd;

	private string m_strServerName;

	private string m_strDatabaseName;

	private string m_strUserName;

	private string m_strPassword;

	/// <summary>
	/// Zero selects Windows integrated security, and any other value sends the stored user name and
	/// password.
	/// </summary>
	private int m_nAuthMode;

	private int m_nConnTimeOut;

	/// <summary>
	/// Default command timeout in seconds. It is applied when the command is created and set again
	/// after each query.
	/// </summary>
	private int m_nQueryTimeout;

	/// <summary>
	/// When false, an existing connection is reused and MakeSQLConnection returns true without
	/// reconnecting.
	/// </summary>
	private bool m_bForceReconnect;

	private string m_strLastError;

	public CSQLHandler()
	{
		m_strServerName = string.Empty;
		m_strDatabaseName = string.Empty;
		m_bForceReconnect = false;
		m_objSecuritySqlConnection = null;
		m_objCmd = null;
	}

	private void ReleaseResources()
	{
		try
		{
			if (m_objSecuritySqlConnection != null)
			{
				CloseConnection();
			}
		}
		catch (Exception exception)
		{
			m_strLastError = exception.Message;
		}
	}

	private void SetlastError(string strError)
	{
		m_strLastError = strError;
	}

	public void InitializeDBDetails(string strSqlServername, string strUserName, string strPassword, int nAuthMode, int nConnTimeOut, int nQueryTimeout)
	{
		m_strServerName = strSqlServername;
		m_strUserName = strUserName;
		m_strPassword = strPassword;
		m_nAuthMode = nAuthMode;
		m_nConnTimeOut = nConnTimeOut;
		m_nQueryTimeout = nQueryTimeout;
	}

	public bool IsDbOpen()
	{
		try
		{
			// A connection counts as open when it has a non-empty current database name.
			if (m_objSecuritySqlConnection == null || m_objSecuritySqlConnection.Database == "")
			{
				return false;
			}
			return true;
		}
		catch (SqlException)
		{
			return false;
		}
	}

	public bool MakeSQLConnection(bool bForceConnect, string strDatabaseName)
	{
		m_strDatabaseName = strDatabaseName;
		m_bForceReconnect = bForceConnect;
		return MakeSQLConnection();
	}

	private bool MakeSQLConnection()
	{
		m_strLastError = string.Empty;
		try
		{
			// If a connection is already held and no reconnect is forced, the existing connection
			// and its command are kept.
			if (m_objSecuritySqlConnection != null)
			{
				if (!m_bForceReconnect)
				{
					return true;
				}
				CloseConnection();
			}
			SqlConnectionStringBuilder objBuilder = new SqlConnectionStringBuilder();
			objBuilder.DataSource = m_strServerName;
			objBuilder.InitialCatalog = m_strDatabaseName;
			objBuilder.ConnectTimeout = m_nConnTimeOut;
			if (m_nAuthMode == 0)
			{
				objBuilder.IntegratedSecurity = true;
			}
			else
			{
				objBuilder.UserID = m_strUserName;
				objBuilder.Password = m_strPassword;
			}
			SqlConnection objConnection = new SqlConnection(objBuilder.ConnectionString);
			objConnection.Open();
			m_objSecuritySqlConnection = objConnection;
			m_objCmd = m_objSecuritySqlConnection.CreateCommand();
			m_objCmd.CommandTimeout = m_nQueryTimeout;
		}
		catch (Exception exception)
		{
			m_strLastError = exception.Message;
			return false;
		}
		return true;
	}

	public bool OpenDB(string strDBName)
	{
		m_strLastError = string.Empty;
		try
		{
			// Without a connection, one is opened first using the database name last passed to
			// MakeSQLConnection, and then it is switched to strDBName.
			if (m_objSecuritySqlConnection == null && !MakeSQLConnection())
			{
				return false;
			}
			if (strDBName == "")
			{
				m_strLastError = "Please specify database name.";
				return false;
			}
			m_objSecuritySqlConnection.ChangeDatabase(strDBName);
			return true;
		}
		catch (Exception exception)
		{
			m_strLastError = exception.Message;
			return false;
		}
	}

	public bool CloseConnection()
	{
		m_strLastError = string.Empty;
		try
		{
			// Called with no connection, this throws NullReferenceException, which is caught and
			// returned as false with its message.
			m_objSecuritySqlConnection.Close();
			m_objSecuritySqlConnection = null;
			GC.Collect();
		}
		catch (Exception ex)
		{
			m_strLastError = ex.Message;
			return false;
		}
		return true;
	}

	public bool ExecuteQuery(string strQuery, int nQueryTimeout)
	{
		m_strLastError = string.Empty;
		try
		{
			if (m_objCmd == null)
			{
				m_strLastError = "Cannot connect to database";
				return false;
			}
			// Only timeouts above 60 seconds override the default. For example, 30 or 0 keep
			// m_nQueryTimeout, while 120 uses 120 for this call.
			if (nQueryTimeout > 60)
			{
				m_objCmd.CommandTimeout = nQueryTimeout;
			}
			m_objCmd.CommandText = strQuery;
			m_objCmd.ExecuteNonQuery();
			m_objCmd.CommandTimeout = m_nQueryTimeout;
		}
		catch (Exception exception)
		{
			m_strLastError = exception.Message;
			return false;
		}
		return true;
	}

	public bool ExecuteAndReteieveSingleValue(string strQuery, ref object objVal, int nQueryTimeout)
	{
		m_strLastError = string.Empty;
		try
		{
			if (m_objCmd == null)
			{
				m_strLastError = "Cannot connect to database";
				return false;
			}
			if (nQueryTimeout > 60)
			{
				m_objCmd.CommandTimeout = nQueryTimeout;
			}
			m_objCmd.CommandText = strQuery;
			objVal = m_objCmd.ExecuteScalar();
			m_objCmd.CommandTimeout = m_nQueryTimeout;
		}
		catch (Exception exception)
		{
			m_strLastError = exception.Message;
			return false;
		}
		return true;
	}

	public bool ExecuteAndReteieveMultipleValue(string strQuery, ref SqlDataReader objSqlDataReader, int nQueryTimeout)
	{
		m_strLastError = string.Empty;
		try
		{
			if (m_objCmd == null)
			{
				m_strLastError = "Cannot connect to database";
				return false;
			}
			if (nQueryTimeout > 60)
			{
				m_objCmd.CommandTimeout = nQueryTimeout;
			}
			m_objCmd.CommandText = strQuery;
			// While this reader is open, the shared connection cannot run other commands unless
			// multiple active result sets are enabled.
			objSqlDataReader = m_objCmd.ExecuteReader();
			m_objCmd.CommandTimeout = m_nQueryTimeout;
		}
		catch (Exception exception)
		{
			m_strLastError = exception.Message;
			return false;
		}
		return true;
	}

	public string GetlastError()
	{
		return m_strLastError;
	}

	public int GetDefaulQueryTimeout()
	{
		return m_nQueryTimeout;
	}

	public bool ExecuteSQLScript(string strFilePath)
	{
		m_strLastError = string.Empty;
		try
		{
			string strScript = File.ReadAllText(strFilePath);
			// Splits on lines holding only GO, in any case and with optional surrounding
			// whitespace. For example, "CREATE ...\nGO\nINSERT ..." yields two batches, and a GO
			// inside a longer line stays in its batch.
			string[] arrBatches = Regex.Split(strScript, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
			foreach (string strBatch in arrBatches)
			{
				// Empty or whitespace-only pieces, such as the one after a trailing GO, are
				// skipped.
				if (strBatch.Trim().Length > 0)
				{
					// Passing 0 runs each batch with the default timeout. The first failing batch
					// stops the script and leaves its error.
					if (!ExecuteQuery(strBatch, 0))
					{
						return false;
					}
				}
			}
		}
		catch (IOException)
		{
			return false;
		}
		return true;
	}

	public SqlConnection Getconnection()
	{
		return m_objSecuritySqlConnection;
	}

	/// <summary>
	/// Only managed cleanup is done here, which closes the connection when one exists.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseResources();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
