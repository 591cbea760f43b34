/*
 * Tests for the settings layer: loading and saving the settings datasets through an XML file and a
 * database file, loading through the web cache, merging a view-state copy back, reading settings
 * from a root folder, reversible text encryption and exception messages. Most tests call
 * CopyShippedSettings first, so their writes land in a private copy of the shipped Settings
 * folder. The web-form test instead writes the shipped file beside the test binaries and puts the
 * old value back before it returns. The assembly attribute turns off parallel runs, so no two
 * tests touch those files at once.
 */
using System;
using System.IO;
using LANDETRO.Journaling.Config;
using LANDETRO.Journaling.Exceptions;
using LANDETRO.Journaling.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANDETRO.Journaling.Tests
{
	public class SettingsTests
	{
		/// <summary>
		/// Returns a new temp directory, named with a hyphen-free GUID, that holds a copy of each
		/// file in the Settings folder beside the test binaries; nothing deletes it afterwards.
		/// </summary>
		private static string CopyShippedSettings()
		{
			string strDir = Path.Combine(Path.GetTempPath(), "jset" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(strDir);
			// GetFiles is not recursive, so only files directly in Settings are copied and any
			// subfolders are left out.
			foreach (string strFile in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings")))
				File.Copy(strFile, Path.Combine(strDir, Path.GetFileName(strFile)));
			return strDir;
		}

		[Fact]
		public void InstallerFormRoundTripKeepsEveryTable()
		{
			string strDir = CopyShippedSettings();
			string strXml = Path.Combine(strDir, "JSettings.xml");
			string strMdb = Path.Combine(strDir, "config.mdb");
			ArchiveSettings aset = new ArchiveSettings();
			DLESettings dleset = new DLESettings();
			// Fills both datasets from the copied XML and database files; the nulls sit where the
			// web form passes its cache.
			Global.LoadSettings(aset, dleset, null, strXml, strMdb, null);
			// Each change is in a different table, so one round trip shows that every table is
			// both saved and loaded.
			aset.License[0].LicenseKey = "KEY-1";
			aset.Other[0].MajorVer = 3;
			dleset.dledb[0].dbpass = SimpleEncryption.SimpleEncrypt("s3cret");
			ArchiveSettings.ExceptionRow row = aset.Exception.NewExceptionRow();
			row.Address = "boss@example.com";
			// Linking the new row to the first Exceptions row through its typed relation lets the
			// final assertion check that parent links survive a reload.
			row.ExceptionsRow = aset.Exceptions[0];
			aset.Exception.AddExceptionRow(row);
			Global.SaveSettings(aset, dleset, strXml, strMdb);

			// Fresh datasets, so every value asserted below can only have come from the files
			// SaveSettings wrote.
			ArchiveSettings aset2 = new ArchiveSettings();
			DLESettings dleset2 = new DLESettings();
			Global.LoadSettings(aset2, dleset2, null, strXml, strMdb, null);
			Assert.Equal("KEY-1", aset2.License[0].LicenseKey);
			Assert.Equal(3, aset2.Other[0].MajorVer);
			Assert.Equal("s3cret", SimpleEncryption.SimpleDecrypt(dleset2.dledb[0].dbpass));
			// Assert.Same needs the reloaded child row to point at the very parent row instance in
			// the reloaded dataset, not just an equal one.
			Assert.Same(aset2.Exceptions[0], aset2.Exception.FindByAddress("boss@example.com").ExceptionsRow);
		}

		/// <summary>
		/// The web form of loading and saving, through the cache: what a cached load, a load
		/// after saving and the saved file show.
		/// </summary>
		public class WebFormSettings : MarshalByRefObject
		{
			/// <summary>
			/// The array holds the starting admin address, a cached load taken after the in-memory
			/// change but before saving, a load after saving, and the saved file's text.
			/// </summary>
			public string[] Run()
			{
				System.Web.Caching.Cache cache = new System.Web.Caching.Cache();
				ArchiveSettings aset = new ArchiveSettings();
				DLESettings dleset = new DLESettings();
				// A null path means the settings file that sits under the base directory is used,
				// the one read back below.
				Global.LoadSettings(aset, dleset, cache, null);
				string strEmail = aset.Other[0].AdminEmail;
				try
				{
					aset.Other[0].AdminEmail = "changed@example.com";
					ArchiveSettings cached = new ArchiveSettings();
					// The test expects this load to show the starting address, so it must come
					// from the cache and not from the unsaved edit.
					Global.LoadSettings(cached, new DLESettings(), cache, null);
					Global.SaveSettings(aset, dleset, cache, null);
					ArchiveSettings reloaded = new ArchiveSettings();
					Global.LoadSettings(reloaded, new DLESettings(), cache, null);
					return new string[] {strEmail, cached.Other[0].AdminEmail, reloaded.Other[0].AdminEmail,
						File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings/JSettings.xml"))};
				}
				finally
				{
					// Restores the starting address and saves again, so the shipped file is as it
					// was for later runs.
					aset.Other[0].AdminEmail = strEmail;
					Global.SaveSettings(aset, dleset, cache, null);
				}
			}
		}

		[Fact]
		public void WebFormServesCachedCopyUntilSaved()
		{
			// System.Web's cache takes over Mono's configuration for the rest of the process, so
			// this runs in an application domain of its own.
			AppDomain domain = AppDomain.CreateDomain("webform", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				// The instance is created inside the new domain and handed back as a proxy, so Run
				// and its System.Web cache work over there.
				string[] seen = ((WebFormSettings)domain.CreateInstanceAndUnwrap(typeof(WebFormSettings).Assembly.FullName, typeof(WebFormSettings).FullName)).Run();
				Assert.Equal(seen[0], seen[1]);
				Assert.Equal("changed@example.com", seen[2]);
				Assert.Contains("changed@example.com", seen[3]);
			}
			finally
			{
				// Unloading throws away the domain along with the System.Web state it picked up.
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void ViewStateCopyMergesBackIntoSettings()
		{
			ArchiveSettings aset = new ArchiveSettings();
			Global.LoadSettings(aset, Path.Combine(CopyShippedSettings(), "JSettings.xml"));
			ArchiveSettings part = new ArchiveSettings();
			// The partial copy holds only the two exception tables and one new folder row, as a
			// page would keep them between posts.
			part.Merge(aset.Exceptions);
			part.Merge(aset.Exception);
			ArchiveSettings.FolderRow folder = part.Folder.NewFolderRow();
			folder.FolderAddress = "Mailbox Store (SRV1)";
			part.Folder.AddFolderRow(folder);
			// AcceptChanges marks every row unchanged, so the XML below holds current values
			// without pending edits.
			part.AcceptChanges();

			ArchiveSettings restored = new ArchiveSettings();
			restored.ReadXml(new StringReader(part.GetXml()));
			aset.Folder.Clear();
			// The test expects the exception rows from the XML to line up with the ones already
			// there, leaving exactly one Exceptions row.
			aset.Merge(restored);
			Assert.NotNull(aset.Folder.FindByFolderAddress("Mailbox Store (SRV1)"));
			Assert.Equal(1, aset.Exceptions.Rows.Count);
		}

		[Fact]
		public void ConfigReaderLoadsTheSettingsOfTheGivenRoot()
		{
			string strDir = CopyShippedSettings();
			ArchiveSettings aset = new ArchiveSettings();
			Global.LoadSettings(aset, Path.Combine(strDir, "JSettings.xml"));
			aset.Other[0].AdminEmail = "root@example.org";
			aset.WriteXml(Path.Combine(strDir, "JSettings.xml"));

			ArchiveSettings loaded = new ArchiveSettings();
			// Read is given only the root folder and must find the JSettings.xml rewritten above
			// and return true.
			Assert.True(LANDETROReadConfig.Read(strDir, loaded));
			Assert.Equal("root@example.org", loaded.Other[0].AdminEmail);
		}

		[Fact]
		public void SimpleEncryptionHidesAndRestoresText()
		{
			// The non-ASCII letter and the dollar signs show that characters outside plain letters
			// survive the round trip.
			string strSecret = "pa$$wörd";
			string strEncrypted = SimpleEncryption.SimpleEncrypt(strSecret);
			Assert.NotEqual(strSecret, strEncrypted);
			Assert.Equal(strSecret, SimpleEncryption.SimpleDecrypt(strEncrypted));
			Assert.Equal("", SimpleEncryption.SimpleDecrypt(SimpleEncryption.SimpleEncrypt("")));
		}

		[Fact]
		public void ExceptionsGiveTheTextOfTheirTypeAndCode()
		{
			// The text comes from the exception type plus a detail: an AD code picks its own
			// wording, an empty code falls back to a general one, the detail is the inner message
			// for AD errors and the first argument for database errors.
			Exception inner = new Exception("refused");
			Assert.Equal("The directory service could not be reached: refused", new ADException("CONNECTIONFAILED", inner).GetLocalizedMessage());
			Assert.Equal("The directory look-up failed: refused", new ADException("", inner).GetLocalizedMessage());
			Assert.Equal("The journaling database reported an error: timeout", new DALException("timeout", inner).GetLocalizedMessage());
			Assert.Equal("The mail archiver reported an error: x", new JournalingException("x").GetLocalizedMessage());
		}
	}
}
