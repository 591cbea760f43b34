using System;
using System.Collections;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LANDETRO.Journaling.ASPNET.Code
{
	/// <summary>
	/// Lists SQL Servers through the SQL Server Browser: a request goes over UDP to the address
	/// in appSettings SqlBrowser (host:port), and each instance that answers within a second is
	/// listed as "address,port", ready for a connection string.
	/// </summary>
	public class SqlLocator
	{
		private const string strCat = "SqlLocator";

		public static string[] GetServers()
		{
			string[] strBrowser = ConfigurationSettings.AppSettings["SqlBrowser"].Split(':');
			ArrayList servers = new ArrayList();
			UdpClient client = new UdpClient();
			try
			{
				client.Client.ReceiveTimeout = 1000;
				client.Send(new byte[] {0x02}, 1, strBrowser[0], int.Parse(strBrowser[1]));
				while (true)
				{
					IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
					byte[] response = client.Receive(ref remote);
					if (response.Length < 3 || response[0] != 0x05)
						continue;
					string[] fields = Encoding.ASCII.GetString(response, 3, response.Length - 3).Split(';');
					for (int i = 0; i + 1 < fields.Length; i += 2)
					{
						if (String.Compare(fields[i], "tcp", true) == 0)
							servers.Add(remote.Address + "," + fields[i + 1]);
					}
				}
			}
			catch (SocketException ex)
			{
				// the receive timeout ends the list
				System.Diagnostics.Trace.WriteLine("GetServers: " + servers.Count + " found, " + ex.Message, strCat);
			}
			finally
			{
				client.Close();
			}
			return (string[])servers.ToArray(typeof(string));
		}
	}
}
