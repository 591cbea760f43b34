using System;
using System.Threading;
using LANDETRO.Journaling.Config;
using LANDETRO.Journaling.Settings;

namespace LANDETRO.Journaling.Archiver.Base
{
	/// <summary>
	/// The archiver's side that stores the messages a connector reads.
	/// </summary>
	public interface IDle
	{
		void ResetCaches();
		bool ArchiveMessages(ArchiveSettings config, MailItems ds);
	}

	/// <summary>
	/// A connector that reads the monitored folders and hands each message to the IDle.
	/// </summary>
	public interface IMailboxConnector
	{
		void GetMails(ArchiveSettings config, MailItems col, IDle dle, ManualResetEvent stopEvent, int iBatchSize);
		string GetPluginName();
	}
}
