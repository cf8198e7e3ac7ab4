using System.Net;
using System.Net.Sockets;
using Xunit;

public class SQLHandlerTests
{
	[Fact]
	public void ConnectToClosedPortFails()
	{
		TcpListener objListener = new TcpListener(IPAddress.Loopback, 0);
		objListener.Start();
		int nPort = ((IPEndPoint)objListener.LocalEndpoint).Port;
		objListener.Stop();
		CSQLHandler objHandler = new CSQLHandler();
		objHandler.InitializeDBDetails("127.0.0.1," + nPort, "sa", "pw", 1, 5, 30);
		Assert.False(objHandler.MakeSQLConnection(false, "db"));
		Assert.False(objHandler.IsDbOpen());
		Assert.Contains("Could not open a connection", objHandler.GetlastError());
	}
}
