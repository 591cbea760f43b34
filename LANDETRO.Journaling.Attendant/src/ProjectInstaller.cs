/*
 * Installs the attendant as a Windows service and rewrites its settings during setup. Install
 * reads directories, keys and version numbers from the installer context parameters and hands them
 * to UpdateSettings. UpdateSettings updates the journal settings and config database through
 * Global, repoints plug-in paths in the attendant XML, and patches this assembly's .config file.
 * The service registration steps in base Install, Commit, Rollback and Uninstall run only when the
 * InstallService parameter is exactly "true", while the settings are updated on every Install.
 * Under that same condition, Commit tries to start the service through servController, which
 * carries the same service name as AttendantInstaller.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Xml;
using System.Threading;
using System.Globalization;
using LANDETRO.Journaling.Settings;
using LANDETRO.Journaling.Localization;

namespace LANDETRO.Journaling.Attendant
{
	/// <summary>
	/// RunInstaller(true) makes installer tools pick up this class and call its Install, Commit,
	/// Rollback and Uninstall overrides.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private ServiceProcessInstaller AttendantProcessInstaller;
		private ServiceInstaller AttendantInstaller;
		private ServiceController servController;
		/// <summary>
		/// Supplies the localized "ServiceName" string used as the service display name.
		/// </summary>
		private SimpleStrings simpleStrings1;
		private System.ComponentModel.Container components = null;

		public ProjectInstaller()
		{
			// InitializeComponent must run first, because the display name assignment below uses
			// AttendantInstaller and simpleStrings1, which it creates.
			InitializeComponent();
			// When the uiCulture app setting is present, it sets both cultures of the installing
			// thread before the display name is looked up; when it is absent, the thread keeps its
			// current cultures.
			string uiCulture = System.Configuration.ConfigurationSettings.AppSettings["uiCulture"];
		    if (uiCulture != null)
		    {
				// CreateSpecificCulture maps a neutral name such as "de" to a specific culture,
				// which CurrentCulture needs, while the UI culture keeps the name as given.
				System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(uiCulture);
			    System.Threading.Thread.CurrentThread.CurrentUICulture =
				    new CultureInfo(uiCulture);
		    }

			AttendantInstaller.DisplayName = simpleStrings1.GetString("ServiceName");
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}		

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AttendantProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.AttendantInstaller = new System.ServiceProcess.ServiceInstaller();
			this.servController = new System.ServiceProcess.ServiceController();
			this.simpleStrings1 = new LANDETRO.Journaling.Localization.SimpleStrings();
			((System.ComponentModel.ISupportInitialize)(this.simpleStrings1)).BeginInit();
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					  this.AttendantProcessInstaller,
																					  this.AttendantInstaller});
			this.AttendantProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.AttendantProcessInstaller.Password = null;
			this.AttendantProcessInstaller.Username = null;
			this.AttendantInstaller.ServiceName = "MailArchiverAttendant";
			this.AttendantInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			this.servController.ServiceName = "MailArchiverAttendant";
			((System.ComponentModel.ISupportInitialize)(this.simpleStrings1)).EndInit();
		}
		#endregion


		/// <summary>
		/// Runs three stages in order: the journal settings, then the attendant plug-in XML, then
		/// the service .config file. A failing stage stops the later ones, but the files saved by
		/// earlier stages stay written. strBaseDir, strSettingsDir and strDebugDir must end with a
		/// separator, because file names are appended to them directly.
		/// </summary>
		private void UpdateSettings(string strBaseDir, string strSettingsDir,
			string strDebugDir, string strDataDir, string strDALDir, string strRegKey, string strLicKey, 
			string strAdminEmail, bool bUpgrade, string strTempDir, string strMajorVer, string strMinorVer, string strBuild)
		{
			string strPluginDir = strBaseDir + "Plugins\\";
			string strAttendantConfigXML = strSettingsDir + "ASettings.xml";
			string strJournalSettings = strSettingsDir + "JSettings.xml";
			string strConfigDB = strSettingsDir + "config.mdb";
			string strJournalingDB = strDataDir + "\\JournalDB.mdb";

			//Archive Settings
			ArchiveSettings aset = new ArchiveSettings();
			DLESettings dleset = new DLESettings();
			try
			{	
				// Fills aset and dleset from the same two paths that SaveSettings writes back at
				// the end of this block.
				Global.LoadSettings(aset, dleset, null, strJournalSettings, strConfigDB, null);
				// On an upgrade, the license key, admin email and journal database location are
				// left as loaded; only the version fields are refreshed.
				if(!bUpgrade)
				{
					//License
					aset.License[0].LicenseKey = strLicKey;
					
					//Other
					aset.Other[0].AdminEmail = strAdminEmail;
					
					//JournalingDB
					dleset.dledb[0].dbbackend = 0;
					dleset.dledb[0].dbpath = strJournalingDB;
				}

				// int.Parse throws when the MajorVer or MinorVer parameter is missing or not
				// numeric, so the whole update fails before anything is saved.
				aset.Other[0].MajorVer = int.Parse(strMajorVer);
				aset.Other[0].MinorVer = int.Parse(strMinorVer);
				aset.Other[0].Build = strBuild;
				Global.SaveSettings(aset, dleset, strJournalSettings, strConfigDB);
			}
			catch(Exception ex)
			{
				throw ex;
			}

			AttendantSettings Settings  = new AttendantSettings();
			try
			{
				// Update plug-ins paths
				//
				Settings.ReadXml(strAttendantConfigXML, XmlReadMode.InferSchema);
				// Keeps only each plug-in's file name and moves it under the base Plugins folder,
				// e.g. "D:\old\Foo.dll" with base "C:\App\" becomes "C:\App\Plugins\Foo.dll".
				foreach(AttendantSettings.PlugInRow Row in Settings.PlugIn)
				{
					// Concatenate plug-in physical path with the service plug-ins directory (eliminate full path, if it exists)
					Row.Path = strPluginDir + System.IO.Path.GetFileName(Row.Path);
				}
				Settings.WriteXml(strAttendantConfigXML, XmlWriteMode.WriteSchema);
			}
			catch(Exception ex)
			{
                throw ex;
			}

			// Update config settings (directories, file names)
			// 
			XmlDocument xmlSettings  = new XmlDocument();
			// The executing assembly's path plus ".config" gives its application configuration
			// file, e.g. "Attendant.exe" becomes "Attendant.exe.config".
			string strSettingsPath = System.Reflection.Assembly.GetExecutingAssembly().Location + ".config";
			XmlNode FilePath;
			XmlNode TraceFile;
			XmlNode AttendantSettingXML;
			XmlNode MailArchiverConfigDB;
			XmlNode BaseArchiverPath;
			XmlNode TempArchiverPath;
			XmlNode PluginRegKey;
			XmlNode DataAccessDB;
			XmlNode DataAccessMSSQL;
			try
			{
				xmlSettings.Load(strSettingsPath);
				// SelectSingleNode returns null for a missing key. The six nodes assigned below
				// must therefore exist in the .config file, or the assignment throws, while the
				// trace listener and the DAL entries are optional.
				FilePath = xmlSettings.SelectSingleNode("//appSettings/add[@key='SettingsDir']/@value");
				TraceFile = xmlSettings.SelectSingleNode("//trace/listeners/add[@name='TextListener']/@initializeData");
				AttendantSettingXML = xmlSettings.SelectSingleNode("//appSettings/add[@key='SettingsXML']/@value");			
				MailArchiverConfigDB = xmlSettings.SelectSingleNode("//appSettings/add[@key='ConfigPath']/@value");
				BaseArchiverPath = xmlSettings.SelectSingleNode("//appSettings/add[@key='BasePath']/@value");
				TempArchiverPath = xmlSettings.SelectSingleNode("//appSettings/add[@key='TempPath']/@value");
				PluginRegKey = xmlSettings.SelectSingleNode("//appSettings/add[@key='PluginRegKey']/@value");

				FilePath.Value = strSettingsDir;
				AttendantSettingXML.Value = strJournalSettings;
				MailArchiverConfigDB.Value = strConfigDB;
				BaseArchiverPath.Value = strBaseDir;
				TempArchiverPath.Value = strTempDir;
				// strRegKey needs a trailing backslash, e.g. "Software\X\" becomes
				// "Software\X\Attendant\Regcount\".
				PluginRegKey.Value = strRegKey + "Attendant\\Regcount\\";


				// Keeps the existing trace file name and places it in the debug directory.
				if(TraceFile != null) TraceFile.Value = strDebugDir + System.IO.Path.GetFileName(TraceFile.Value);
			
				DataAccessDB = xmlSettings.SelectSingleNode("//appSettings/add[@key='DALAccess']/@value");
				DataAccessMSSQL = xmlSettings.SelectSingleNode("//appSettings/add[@key='DALMSSQL']/@value");

				// Concatenate DAL directory with DAL file names
				if(DataAccessDB != null)	DataAccessDB.Value  = strDALDir + "\\" + System.IO.Path.GetFileName(DataAccessDB.Value);
				// A backslash is inserted here because strDALDir is joined without one, unlike the
				// other directories.
				if(DataAccessMSSQL != null)	DataAccessMSSQL.Value  = strDALDir + "\\" + System.IO.Path.GetFileName(DataAccessMSSQL.Value);

				// Save service settings
				xmlSettings.Save(strSettingsPath);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// A parameter that was not passed reads as null and reaches UpdateSettings unchanged.
		/// </summary>
		public override void Install(IDictionary stateSaver)
		{
			if(this.Context.Parameters["InstallService"] == "true")
				base.Install(stateSaver);

			// Service properties
			string strBaseDir = this.Context.Parameters["BaseDir"];
			string strSettingsDir = this.Context.Parameters["SettingsDir"];
			string strDebugDir = this.Context.Parameters["DebugDir"];
			string strDataDir = this.Context.Parameters["DataDir"];
			string strDALDir = this.Context.Parameters["DALDir"];
			string strRegKey = this.Context.Parameters["RegKey"];
			string strLicKey = (string)(this.Context.Parameters["LicKey"]);
			string strAdminEmail = this.Context.Parameters["Email"];
			string strMajorVer = this.Context.Parameters["MajorVer"];
			string strMinorVer = this.Context.Parameters["MinorVer"];
			string strBuild = this.Context.Parameters["Build"];
			string strTempDir = this.Context.Parameters["TempDir"];
			string strUpgrade = this.Context.Parameters["Upgrade"];
			// Only the exact lowercase "true" counts as an upgrade; any other value, or none, is
			// treated as a fresh install.
			bool bUpgrade = (strUpgrade == "true");

			// Update settings file
			try
			{
				UpdateSettings(strBaseDir, strSettingsDir, strDebugDir, strDataDir, strDALDir, strRegKey, strLicKey, 
					strAdminEmail, bUpgrade, strTempDir, strMajorVer, strMinorVer, strBuild);
			}
			catch(Exception ex)
			{
				// Throwing from Install makes the installer framework report the message and roll
				// the installation back.
				throw new System.ApplicationException("Unable to update attendant settings", ex);
			}
		}

		public override void Commit(IDictionary savedState)
		{
			if(this.Context.Parameters["InstallService"] == "true")
			{
				base.Commit(savedState);
				// Start the service
				try
				{
					// Any start failure is discarded, so Commit still succeeds and the service
					// stays registered but stopped.
					servController.Start();
				}
				catch{}
			}
		}

		/// <summary>
		/// Rollback and Uninstall touch the service registration only when the same InstallService
		/// value is passed again.
		/// </summary>
		public override void Rollback(IDictionary savedState)
		{
			if(this.Context.Parameters["InstallService"] == "true")
				base.Rollback(savedState);
		}

		public override void Uninstall(IDictionary savedState)
		{
			if(this.Context.Parameters["InstallService"] == "true")
				base.Uninstall(savedState);
		}
	}
}
