/*
 * Runs CSQLHandler against a Python stub server that one fixture starts for the whole test class.
 * The tests cover connecting, running scripts and single statements, reading values and rows,
 * switching databases, closing and disposing, and the error text left after failures. Each test
 * uses its own database name.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

public class SqlServerStub : IDisposable
{
	public Process m_objProcess;

	public string m_strServer;

	public SqlServerStub()
	{
		string strScript = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/sqlserver.py");
		// The script path climbs four levels from the test output folder. Standard output is
		// redirected so the constructor can read the port the stub reports.
		m_objProcess = Process.Start(new ProcessStartInfo("python3", new[] { strScript, "0", Directory.CreateTempSubdirectory().FullName }) { RedirectStandardOutput = true });
		// Blocks until the stub writes its first line. That line is used as the port in the
		// host,port form a SQL Server data source accepts.
		m_strServer = "127.0.0.1," + m_objProcess.StandardOutput.ReadLine();
	}

	public void Dispose()
	{
		// Kills the stub once xUnit disposes the class fixture.
		m_objProcess.Kill();
	}
}

/// <summary>
/// IClassFixture builds a single SqlServerStub and shares it across every test here.
/// </summary>
public class SQLHandlerTests : IClassFixture<SqlServerStub>
{
	private string m_strServer;

	public SQLHandlerTests(SqlServerStub objStub)
	{
		m_strServer = objStub.m_strServer;
	}

	private static CSQLHandler Handler(string strServer)
	{
		CSQLHandler objHandler = new CSQLHandler();
		objHandler.InitializeDBDetails(strServer, "sa", "pw", 1, 5, 30);
		return objHandler;
	}

	private CSQLHandler Connect(string strDatabaseName)
	{
		CSQLHandler objHandler = Handler(m_strServer);
		Assert.True(objHandler.MakeSQLConnection(false, strDatabaseName), objHandler.GetlastError());
		return objHandler;
	}

	[Fact]
	public void ConnectReportsConnection()
	{
		// Port 1 is expected to refuse the connection, which exercises the failure path before a
		// real connect.
		CSQLHandler objHandler = Handler("127.0.0.1,1");
		Assert.False(objHandler.MakeSQLConnection(false, "db"));
		Assert.False(objHandler.IsDbOpen());
		Assert.Contains("Could not open a connection", objHandler.GetlastError());
		objHandler = Connect("connect");
		Assert.True(objHandler.IsDbOpen());
	}

	[Fact]
	public void ExecuteScriptAndReadValue()
	{
		CSQLHandler objHandler = Connect("script");
		string strPath = Path.GetTempFileName();
		// The GO separators differ in case and surrounding spaces, and they split the script into
		// two batches.
		File.WriteAllText(strPath, "create table s (a int)\ngo\ninsert into s values (4);\ninsert into s values (2);\n  GO  \n");
		Assert.True(objHandler.ExecuteSQLScript(strPath));
		// A second run fails because its create table meets the existing table s. The sum of 42
		// checked below is 4 + 2 + 36, so neither failed run added rows.
		Assert.False(objHandler.ExecuteSQLScript(strPath));
		Assert.False(objHandler.ExecuteSQLScript(strPath + ".missing"));
		Assert.True(objHandler.ExecuteQuery("insert into s values (36)", 0));
		object objVal = null;
		Assert.True(objHandler.ExecuteAndReteieveSingleValue("select sum(a) from s", ref objVal, 0));
		Assert.Equal("42", objVal);
	}

	[Fact]
	public void ReadRows()
	{
		SqlDataReader objReader = null;
		Assert.True(Connect("rows").ExecuteAndReteieveMultipleValue("select 'a' union all select 'b'", ref objReader, 0));
		string strRows = "";
		while (objReader.Read())
		{
			strRows += objReader.GetString(0);
		}
		Assert.Equal("ab", strRows);
	}

	[Fact]
	public void OpenDBConnectsAndSwitches()
	{
		CSQLHandler objHandler = Handler(m_strServer);
		Assert.True(objHandler.OpenDB("first"), objHandler.GetlastError());
		Assert.True(objHandler.OpenDB("second"));
		Assert.Equal("second", objHandler.Getconnection().Database);
		// An empty name is rejected with a fixed message rather than a server error.
		Assert.False(objHandler.OpenDB(""));
		Assert.Equal("Please specify database name.", objHandler.GetlastError());
	}

	[Fact]
	public void CloseAndDispose()
	{
		CSQLHandler objHandler = Connect("close");
		Assert.True(objHandler.CloseConnection());
		Assert.False(objHandler.IsDbOpen());
		Assert.True(objHandler.MakeSQLConnection(false, "close"));
		// Passing true on an open handler still succeeds and moves the connection to the "reopen"
		// database.
		Assert.True(objHandler.MakeSQLConnection(true, "reopen"));
		Assert.Equal("reopen", objHandler.Getconnection().Database);
		objHandler.Dispose();
		Assert.Null(objHandler.Getconnection());
		Assert.False(objHandler.CloseConnection());
	}

	[Fact]
	public void FailuresKeepTheirMessage()
	{
		CSQLHandler objHandler = new CSQLHandler();
		// Without InitializeDBDetails or a connection, ExecuteQuery fails with a fixed message.
		Assert.False(objHandler.ExecuteQuery("select 1", 0));
		Assert.Equal("Cannot connect to database", objHandler.GetlastError());
		objHandler = Connect("errors");
		Assert.False(objHandler.ExecuteQuery("select * from missing", 0));
		Assert.Contains("no such table: missing", objHandler.GetlastError());
	}
}
