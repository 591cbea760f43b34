/*
 * Tests for two support tools: a debug checker that reads a Debug value from the registry, and a
 * product-information collector that copies installation files into a support folder and writes a
 * results XML file listing them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using debugChecker;
using Microsoft.Win32;
using productInfo;
using Xunit;

namespace LANDETRO.Journaling.Tests
{
	public class ToolsTests
	{
		[Fact]
		public void DebugStateFollowsTheRegistryValue()
		{
			// CreateSubKey opens the key or creates it; writing under the local machine hive needs
			// rights to do so.
			RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\LANDETRO\\MailArchiver\\Config");
			debugClass checker = new debugClass();
			try
			{
				key.SetValue("Debug", "0");
				Assert.False(checker.checkDebugState());
				key.SetValue("Debug", "1");
				Assert.True(checker.checkDebugState());
			}
			finally
			{
				key.Close();
			}
			// Splitting on the checker's url gives two pieces only when the url appears exactly
			// once in the message.
			Assert.Equal(1, checker.getMessage().Split(new string[] {checker.url}, StringSplitOptions.None).Length - 1);
		}

		[Fact]
		public void ProductInfoWritesTheResultsOfEveryStep()
		{
			string strRoot = Path.Combine(Path.GetTempPath(), "prod" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(strRoot, "Support"));
			// Each file's text is its own relative path, so each copy can be matched to its
			// source; copies[i] is the support subfolder expected for files[i].
			string[] files = {"ASPNET/web.config", "Attendant/LANDETRO.Journaling.Attendant.exe.config", "Attendant/Plugins/Remoting.config", "DebugLogs/Attendant.log", "Settings/JSettings.xml"};
			string[] copies = {"config/ASPNET", "config/Attendant", "config/Attendant/Plugins", "debug", "settings"};
			foreach (string strFile in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(strRoot, strFile)));
				File.WriteAllText(Path.Combine(strRoot, strFile), strFile);
			}
			ProgressBar pB = new ProgressBar();
			MainClass collector = new MainClass("Support", strRoot, ref pB);
			collector.getProductDetailsToRetrieve();
			Assert.True(collector.processProductInfoCollection());
			// The collector is expected to have moved the progress bar to 4 by the end of its
			// steps.
			Assert.Equal(4, pB.Value);
			string strResults = File.ReadAllText(Path.Combine(strRoot, "Support", "pimoduleresults.xml"));
			Assert.Contains("<value>MailArchiver2</value>", strResults);
			Assert.Contains("<InstallationFiles>", strResults);
			Assert.DoesNotContain("File copying failed", strResults);
			for (int i = 0; i < files.Length; i++)
			{
				Assert.Contains(Path.GetFileName(files[i]) + "</file>", strResults);
				Assert.Equal(files[i], File.ReadAllText(Path.Combine(strRoot, "Support", copies[i], Path.GetFileName(files[i]))));
			}
		}
	}
}
