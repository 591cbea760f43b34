// Stand-in for SQL Server, not the product: starts the TDS listener and the SQL Server Browser
// responder on loopback with the ports and the data folder from this program's .config.
using System;
using System.Configuration;
using System.Threading;

namespace SqlServerStandIn
{
	class Program
	{
		static void Main(string[] args)
		{
			int iPort = int.Parse(ConfigurationManager.AppSettings["Port"]);
			int iBrowserPort = int.Parse(ConfigurationManager.AppSettings["BrowserPort"]);
			string strDataDir = ConfigurationManager.AppSettings["DataDir"];
			TdsServer server = new TdsServer(iPort, iBrowserPort, strDataDir);
			server.Start();
			Console.WriteLine("SQL Server stand-in on 127.0.0.1," + iPort + " (browser UDP " + iBrowserPort + "), databases in " + strDataDir);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
