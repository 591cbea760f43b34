using System;
using System.Configuration;
using System.IO;
using System.Security.Principal;
using System.Web.Caching;

namespace LANDETRO.Journaling.Settings
{
	/// <summary>
	/// Loads and saves the archive settings (appSettings SettingsXML) and the journaling database
	/// settings (appSettings ConfigPath) as DataSet XML. The web forms keep a copy in the cache
	/// until either file changes or the settings are saved.
	/// </summary>
	public class Global
	{
		private const string strCat = "Settings";
		private const string CACHE_ARCHIVE = "SETTINGS_ArchiveSettings";
		private const string CACHE_DLE = "SETTINGS_DLESettings";
		private static readonly string strSettingsXMLKey = ConfigurationSettings.AppSettings["SettingsXML"];
		private static readonly string strConfigPathKey = ConfigurationSettings.AppSettings["ConfigPath"];

		/// <summary>
		/// Resolves a settings path; a null path takes the appSettings value, and a relative one is
		/// taken from the application's base folder.
		/// </summary>
		private static string SettingsPath(string strPath, string strDefault)
		{
			if (strPath == null)
				strPath = strDefault;
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strPath);
		}

		public static void LoadSettings(ArchiveSettings set, string strSettingsXML)
		{
			string strPath = SettingsPath(strSettingsXML, strSettingsXMLKey);
			System.Diagnostics.Trace.WriteLine("LoadSettings: " + strPath, strCat);
			set.Clear();
			set.ReadXml(strPath);
		}

		public static void LoadSettings(ArchiveSettings aset, DLESettings dleset, Cache cache, string strSettingsXML, string strConfigPath, WindowsIdentity identity)
		{
			strSettingsXML = SettingsPath(strSettingsXML, strSettingsXMLKey);
			strConfigPath = SettingsPath(strConfigPath, strConfigPathKey);
			if (cache != null && cache[CACHE_ARCHIVE] != null && cache[CACHE_DLE] != null)
			{
				aset.Clear();
				aset.Merge((ArchiveSettings)cache[CACHE_ARCHIVE]);
				dleset.Clear();
				dleset.Merge((DLESettings)cache[CACHE_DLE]);
				return;
			}
			LoadSettings(aset, strSettingsXML);
			System.Diagnostics.Trace.WriteLine("LoadSettings: " + strConfigPath, strCat);
			dleset.Clear();
			dleset.ReadXml(strConfigPath);
			if (cache != null)
			{
				CacheDependency dep = new CacheDependency(new string[] {strSettingsXML, strConfigPath});
				cache.Insert(CACHE_ARCHIVE, aset.Copy(), dep);
				cache.Insert(CACHE_DLE, dleset.Copy(), new CacheDependency(null, new string[] {CACHE_ARCHIVE}));
			}
		}

		public static void LoadSettings(ArchiveSettings aset, DLESettings dleset, Cache cache, WindowsIdentity identity)
		{
			LoadSettings(aset, dleset, cache, null, null, identity);
		}

		public static void SaveSettings(ArchiveSettings aset, DLESettings dleset, string strSettingsXML, string strConfigPath)
		{
			strSettingsXML = SettingsPath(strSettingsXML, strSettingsXMLKey);
			strConfigPath = SettingsPath(strConfigPath, strConfigPathKey);
			System.Diagnostics.Trace.WriteLine("SaveSettings: " + strSettingsXML + ", " + strConfigPath, strCat);
			aset.WriteXml(strSettingsXML);
			dleset.WriteXml(strConfigPath);
		}

		public static void SaveSettings(ArchiveSettings aset, DLESettings dleset, Cache cache, WindowsIdentity identity)
		{
			SaveSettings(aset, dleset, (string)null, (string)null);
			if (cache != null)
				cache.Remove(CACHE_ARCHIVE);
		}
	}
}
