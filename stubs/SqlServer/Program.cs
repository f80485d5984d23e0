// Stand-in for a SQL Server (none can run here): starts the TDS server of CTdsServer.cs.
// Usage: dotnet run --project stubs/SqlServer -- <port> <data folder>
namespace SqlServerStandIn {
using System;
using System.Threading;


public static class Program {
	public static int Main(string[] i_sarrArgs) {
		if(i_sarrArgs.Length != 2) {
			Console.Error.WriteLine("usage: SqlServer <port> <data folder>");
			return 2;
		}
		CTdsServer oServer = new CTdsServer(int.Parse(i_sarrArgs[0]), i_sarrArgs[1]);
		oServer.Start();
		Console.WriteLine("SQL Server stand-in on 127.0.0.1,{0}, databases in {1}", oServer.p_nPort, i_sarrArgs[1]);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}
}
