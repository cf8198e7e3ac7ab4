/*
 * Connects to the SQL Server named by the first argument, recreates a people table and prints each
 * name, or prints the last error if any step fails. It then opens and closes an SQLite file in the
 * folder named by the second argument.
 */
#:project ../src/umnbase/umnbase.csproj
#:property Nullable=disable
using System;
using System.Data.SqlClient;

CSQLHandler objSql = new CSQLHandler();
objSql.InitializeDBDetails(args[0], "sa", "sa", 1, 15, 30);
SqlDataReader objReader = null;
// The && chain stops at the first failing call, so the else branch reports that step's error.
if (objSql.MakeSQLConnection(false, "example") && objSql.ExecuteQuery("drop table if exists people; create table people (name text); insert into people values ('Ada'), ('Alan')", 0)
	&& objSql.ExecuteAndReteieveMultipleValue("select name from people", ref objReader, 0))
{
	while (objReader.Read())
	{
		Console.WriteLine(objReader.GetString(0));
	}
}
else
{
	Console.WriteLine(objSql.GetlastError());
}
objSql.Dispose();
SqlLIteHandler objLite = new SqlLIteHandler(args[1] + "/example.db");
Console.WriteLine(objLite.OpenDb() ? "opened and closed " + args[1] + "/example.db" : objLite.GetError());
objLite.Close();
