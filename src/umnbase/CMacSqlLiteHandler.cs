/*
 * Wraps a connection to a single SQLite database file. It opens and closes it and records the last
 * error message rather than letting OpenDb throw.
 */
using System;
using System.Data.SQLite;

internal class SqlLIteHandler
{
	private SQLiteConnection m_db;

	private string m_stringError;

	public SqlLIteHandler(string strDbPath)
	{
		// The path is appended unquoted into the connection string.
		m_db = new SQLiteConnection("Data Source=" + strDbPath);
	}

	public bool OpenDb()
	{
		bool result = false;
		m_stringError = string.Empty;
		try
		{
			m_db.Open();
			result = true;
		}
		catch (Exception ex)
		{
			m_stringError = ex.Message;
		}
		return result;
	}

	public void Close()
	{
		m_stringError = "";
		m_db.Close();
	}

	public void SetError(string stringError)
	{
		m_stringError = stringError;
	}

	public string GetError()
	{
		return m_stringError;
	}
}
