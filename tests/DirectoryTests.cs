using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using LANDETRO.Journaling.ADRemoting;
using LANDETRO.Journaling.Exceptions;
using Xunit;

namespace LANDETRO.Journaling.Tests
{
	public class DirectoryTests
	{
		public DirectoryTests()
		{
			DirectoryStandIn.Start();
		}

		[Fact]
		public void ExchangeReadsUsersStoresAndGroups()
		{
			Exchange ex = new Exchange();
			Assert.Equal(new ArrayList(new string[] {"alice@example.com", "a.smith@example.com"}), ex.GetProxyEmails("alice"));
			Assert.Empty(ex.GetProxyEmails("nobody"));

			ArrayList users = ex.GetAccounts();
			users.Sort();
			Assert.Equal("Administrator", ((User)users[0]).Name);
			Assert.Equal("root", ((User)users[0]).Account);
			Assert.Equal("bob@example.com", ((User)users[2]).Email);

			Hashtable stores = new Hashtable();
			foreach (ExchangeStore store in ex.GetConfiguredLocations())
				stores[store.StoreName] = store;
			ExchangeStore local = (ExchangeStore)stores["Mailbox Store (" + Environment.MachineName + ")"];
			Assert.True(local.IsLocalServer && local.IsArchiving);
			Assert.Equal(LocationType.ExchangeMBStore, local.LocationType);
			Assert.Equal("journal@example.com", local.Email);
			Assert.Equal(LocationType.ExchangePFStore, ((ExchangeStore)stores["Public Folder Store (" + Environment.MachineName + ")"]).LocationType);
			Assert.False(((ExchangeStore)stores["Mailbox Store (MAIL2)"]).IsLocalServer);
			Assert.Equal(LocationType.ExchangeGroup, ((ExchangeStore)stores["staff"]).LocationType);

			Assert.Equal(new ArrayList(new string[] {"mailauditors", "staff"}), ex.GetDomainUserGroups());
		}

		[Fact]
		public void DirectoryDownIsAConnectionFailure()
		{
			DirectoryStandIn.Stop();
			try
			{
				ADException ex = Assert.Throws<ADException>(delegate { new Exchange().GetAccounts(); });
				Assert.StartsWith("The directory service could not be reached: ", ex.GetLocalizedMessage());
			}
			finally
			{
				DirectoryStandIn.Start();
			}
		}

		[Fact]
		public void RemotingHostServesLookupsToAuthenticatedCallers()
		{
			Process host = DirectoryStandIn.Run(Path.Combine(DirectoryStandIn.Root, "LANDETRO.Journaling.Attendant.Remoting/bin/Debug/LANDETRO.Journaling.Attendant.Remoting.exe"), "");
			TcpClientChannel channel = null;
			try
			{
				Assert.Contains("currently running", host.StandardOutput.ReadLine());
				channel = DirectoryStandIn.SecureChannel();
				Exchange ex = DirectoryStandIn.RemoteExchange();
				Assert.True(RemotingServices.IsTransparentProxy(ex));
				Assert.True(ex.GetProxyEmails("alice").Contains("a.smith@example.com"));
			}
			finally
			{
				if (channel != null)
					ChannelServices.UnregisterChannel(channel);
				host.StandardInput.WriteLine();
				if (!host.WaitForExit(5000))
					host.Kill();
			}
		}
	}
}
