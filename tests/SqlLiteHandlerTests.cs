/*
 * Checks that OpenDb creates the database file and leaves GetError empty. When the folder is
 * missing, it should fail with an "unable to open" message.
 */
using System.IO;
using Xunit;

public class SqlLiteHandlerTests
{
	[Fact]
	public void OpenDbCreatesFile()
	{
		string strPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "a.db");
		SqlLIteHandler objHandler = new SqlLIteHandler(strPath);
		Assert.True(objHandler.OpenDb());
		Assert.Equal("", objHandler.GetError());
		Assert.True(File.Exists(strPath));
		objHandler.Close();
	}

	[Fact]
	public void OpenDbInMissingFolderFails()
	{
		// The file name is valid, but its folder does not exist.
		SqlLIteHandler objHandler = new SqlLIteHandler(Path.Combine(Path.GetTempPath(), "no-such-folder", "a.db"));
		Assert.False(objHandler.OpenDb());
		Assert.Contains("unable to open", objHandler.GetError());
	}
}
