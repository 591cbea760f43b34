using System;
using System.Collections;
using System.Threading;
using LANDETRO.Journaling.Archiver.Base;
using LANDETRO.Journaling.Attendant.Base;
using LANDETRO.Journaling.Config;
using LANDETRO.Journaling.Exchdb;
using LANDETRO.Journaling.Settings;
using Xunit;

namespace LANDETRO.Journaling.Tests
{
	public class ExchdbTests : IHost, IDle
	{
		private ArrayList alLogged = new ArrayList();
		private int iResets = 0;

		public string GetConfigDir() { return AppDomain.CurrentDomain.BaseDirectory; }
		public void LogException(IPlugIn plugin, Exception ex) { LogException(plugin.GetPluginName(), ex); }
		public void LogException(string strPlugin, Exception ex) { alLogged.Add(strPlugin + ": " + ex.Message); }
		public void ResetCaches() { iResets++; }
		public bool ArchiveMessages(ArchiveSettings config, MailItems ds) { return true; }

		private void GetMails(string strFolder)
		{
			ArchiveSettings settings = new ArchiveSettings();
			ArchiveSettings.FolderRow row = settings.Folder.NewFolderRow();
			row.FolderAddress = strFolder;
			settings.Folder.AddFolderRow(row);
			new exchdb(this).GetMails(settings, new MailItems(), this, new ManualResetEvent(false), 10);
		}

		[Fact]
		public void FoldersTheDirectoryListsAreOpenedAndOthersSkipped()
		{
			DirectoryStandIn.Start();
			GetMails("Sales Store");
			Assert.Empty(alLogged);

			GetMails("Mailbox Store (MAIL2)");
			Assert.Equal(1, alLogged.Count);
			Assert.StartsWith("Exchprovider: The Exchange store could not be opened.", (string)alLogged[0]);
			Assert.Equal(0, iResets);
		}
	}
}
