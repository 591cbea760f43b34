using System;
using System.IO;
using LANDETRO.Journaling.Config;
using LANDETRO.Journaling.Settings;

namespace Examples
{
	/// <summary>
	/// Example: loads the archive settings (JSettings.xml) from a settings folder, by default the
	/// shipped one beside this program, and prints what was loaded.
	/// </summary>
	class ReadConfig
	{
		static void Main(string[] args)
		{
			string strRoot = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings"));
			ArchiveSettings settings = new ArchiveSettings();
			Console.WriteLine("Read " + strRoot + ": " + LANDETROReadConfig.Read(strRoot, settings));
			Console.WriteLine("Admin e-mail: " + settings.Other[0].AdminEmail);
			Console.WriteLine("All-access group: " + settings.Other[0].AllAccessGroup);
			Console.WriteLine("Version: " + settings.Other[0].MajorVer + "." + settings.Other[0].MinorVer + "." + settings.Other[0].Build);
			Console.WriteLine("Inbound archiving: " + settings.MailArchiving[0].EnableInbound + ", attachments compressed: " + settings.MailArchiving[0].CompressAttachments);
			Console.WriteLine("Monitored folders: " + settings.Folder.Rows.Count + ", exception addresses: " + settings.Exception.Rows.Count);
		}
	}
}
