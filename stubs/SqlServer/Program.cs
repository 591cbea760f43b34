// Stand-in for SQL Server, not the product: starts the TDS listener and the SQL Server Browser
// responder on loopback with the ports and SQLite file from this program's .config.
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
			string strDatabase = ConfigurationManager.AppSettings["Database"];
			TdsServer server = new TdsServer(iPort, iBrowserPort, strDatabase);
			server.Start();
			Console.WriteLine("SQL Server stand-in on 127.0.0.1," + iPort + " (browser UDP " + iBrowserPort + "), data in " + strDatabase);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
