using System;
using System.Diagnostics;
using System.Threading;
using LANDETRO.Journaling.Archiver.Base;
using LANDETRO.Journaling.Attendant.Base;
using LANDETRO.Journaling.Config;
using LANDETRO.Journaling.Exchdb;
using LANDETRO.Journaling.Settings;

namespace Examples
{
	/// <summary>
	/// Example: does the archiver's part around the Exchange connector. It loads the archive
	/// settings (their Folder rows; by default Folders.xml beside it), creates exchdb with a host
	/// that prints what is logged, and calls GetMails with an IDle that prints what it is handed.
	/// Usage: ExchdbExample.exe [settings.xml] [batch size]
	/// </summary>
	class ExchdbExample : IHost, IDle
	{
		static void Main(string[] args)
		{
			Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
			ArchiveSettings settings = new ArchiveSettings();
			Global.LoadSettings(settings, args.Length > 0 ? args[0] : "Folders.xml");
			ExchdbExample archiver = new ExchdbExample();
			exchdb connector = new exchdb(archiver);
			connector.GetMails(settings, new MailItems(), archiver, new ManualResetEvent(false), args.Length > 1 ? int.Parse(args[1]) : 10);
		}

		public string GetConfigDir()
		{
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		public void LogException(IPlugIn plugin, Exception ex)
		{
			LogException(plugin.GetPluginName(), ex);
		}

		public void LogException(string strPlugin, Exception ex)
		{
			Console.WriteLine("Logged by " + strPlugin + ": " + ex.Message);
		}

		public void ResetCaches()
		{
			Console.WriteLine("IDle: ResetCaches");
		}

		public bool ArchiveMessages(ArchiveSettings config, MailItems ds)
		{
			Console.WriteLine("IDle: ArchiveMessages, " + ds.Mail.Rows.Count + " message(s), " + ds.Attachments.Rows.Count + " attachment(s)");
			return true;
		}
	}
}
