using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Xunit;

namespace LANDETRO.Journaling.Tests
{
	public class AttendantTests
	{
		[Fact]
		public void ServiceRunsPluginsAndLogsTheRefusedOnes()
		{
			DirectoryStandIn.Start();
			string strFolder = DirectoryStandIn.Copy("LANDETRO.Journaling.Attendant/bin/Debug");
			Process service = DirectoryStandIn.Run("mono-service", "--no-daemon -l:" + strFolder + "/attendant.lock -d:" + strFolder + " LANDETRO.Journaling.Attendant.exe", strFolder);
			TcpClientChannel channel = DirectoryStandIn.SecureChannel();
			try
			{
				// The remoting plug-in serves the directory once the service has started it.
				bool bServed = false;
				for (int i = 0; i < 50 && !bServed; i++)
				{
					try
					{
						bServed = DirectoryStandIn.RemoteExchange().GetProxyEmails("bob").Contains("bob@example.com");
					}
					catch (Exception)
					{
						Thread.Sleep(200);
					}
				}
				Assert.True(bServed);
			}
			finally
			{
				ChannelServices.UnregisterChannel(channel);
				Process.Start("kill", "-TERM " + service.Id).WaitForExit();
				if (!service.WaitForExit(10000))
					service.Kill();
			}
			string strLog = File.ReadAllText(Path.Combine(strFolder, "Attendant.log"));
			Assert.Contains("Regcount plugin: Init", strLog);
			Assert.Contains("Error in plug-in Regcount: the plug-in refused to initialize", strLog);
			Assert.Contains("Error in plug-in Monitor: The licence key is not valid", strLog);
			Assert.Contains("Remoting plugin: Stop", strLog);
		}

		[Fact]
		public void RemotingInstallerRewritesItsConfig()
		{
			string strFolder = DirectoryStandIn.Copy("LANDETRO.Journaling.Attendant.Remoting/bin/Debug");
			Process install = DirectoryStandIn.Run(Path.Combine(DirectoryStandIn.Root, "stubs/InstallUtil/bin/Debug/InstallUtil.exe"),
				"/RemotePort=9095 /SettingsDir=/opt/archiver/Settings /DebugDir=/var/log/archiver/ " + strFolder + "/LANDETRO.Journaling.Attendant.Remoting.exe");
			install.WaitForExit();
			Assert.Equal(0, install.ExitCode);
			string strConfig = File.ReadAllText(Path.Combine(strFolder, "LANDETRO.Journaling.Attendant.Remoting.exe.config"));
			Assert.Contains("port=\"9095\"", strConfig);
			Assert.Contains("value=\"/opt/archiver/Settings\\JSettings.xml\"", strConfig);
			Assert.Contains("value=\"/opt/archiver/Settings\\config.mdb\"", strConfig);
			Assert.Contains("initializeData=\"/var/log/archiver/Remoting.log\"", strConfig);
		}
	
		[Fact]
		public void WebInstallerRewritesWebConfig()
		{
			string strFolder = DirectoryStandIn.Copy("LANDETRO.Journaling.ASPNET/src");
			Process install = DirectoryStandIn.Run(Path.Combine(DirectoryStandIn.Root, "stubs/InstallUtil/bin/Debug/InstallUtil.exe"),
				"/BaseDir=" + strFolder + " /SettingsDir=/opt/archiver/Settings /DataDir=/opt/archiver/Data /DALDir=/opt/archiver/DAL /DebugDir=/var/log/archiver/ /RemoteMachine=127.0.0.2 /RemotePort=9085 " + strFolder + "/bin/LANDETRO.Journaling.ASPNET.dll");
			install.WaitForExit();
			Assert.Equal(0, install.ExitCode);
			string strConfig = File.ReadAllText(Path.Combine(strFolder, "web.config"));
			Assert.Contains("value=\"/opt/archiver/Settings\\JSettings.xml\"", strConfig);
			Assert.Contains("value=\"/opt/archiver/DAL\\LANDETRO.Journaling.DAL.MSSQL.dll\"", strConfig);
			Assert.Contains("url=\"tcp://127.0.0.2:9085/Exchange.rem\"", strConfig);
			Assert.Contains("initializeData=\"/var/log/archiver/LANDETRO.Web.log\"", strConfig);
		}
	}
}
