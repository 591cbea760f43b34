/*
 * Setup installer that points the web application's web.config at the installed folders and remote
 * server. Install reads the folder and remoting parameters from the setup context. UpdateSettings
 * then rewrites the ConfigPath and SettingsXML settings, the TextListener log path, the DAL
 * assembly paths and each well-known remoting URL. It saves the file and registers an event log
 * source. Any failure surfaces as an ApplicationException, which fails the install.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Web.Hosting;
using System.Web;

namespace LANDETRO.Journaling.ASPNET.Installer
{
	[RunInstaller(true)]
	public class ProjectInstaller: System.Configuration.Install.Installer 
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
					components.Dispose();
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
			components = new System.ComponentModel.Container();
		}
		#endregion

		public override void Install(System.Collections.IDictionary stateSaver)
		{
			base.Install(stateSaver);
			// Parameters come from the setup context; a missing one reads as null.
			string strBaseDir = base.Context.Parameters["BaseDir"];
			string strSettingsDir = base.Context.Parameters["SettingsDir"];
			string strDataDir = base.Context.Parameters["DataDir"];
			string strDALDir = base.Context.Parameters["DALDir"];
			string strDebugDir = base.Context.Parameters["DebugDir"];
			string strRemoteMachine = base.Context.Parameters["RemoteMachine"];
			string strRemotePort = base.Context.Parameters["RemotePort"];
			
			try
			{
				UpdateSettings(strBaseDir,strSettingsDir,strDataDir,strDALDir,strDebugDir,strRemoteMachine,strRemotePort);
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Unable to update ASPNET application settings",ex);
			}
		}
		
		private void UpdateSettings(string strBaseDir, string strSettingsDir, string strDataDir, 
			string strDALDir, string strDebugDir, string strRemoteMachine, string strRemotePort)
		{
			// A backslash is added when joining, so these folders are given without a trailing
			// one: C:\App gives C:\App\web.config.
			string strWebConfig = strBaseDir+@"\web.config";
			string strXMLSettings = strSettingsDir+@"\JSettings.xml";
			string strMDBSettings = strSettingsDir+@"\config.mdb";
			XmlDocument oXML = new XmlDocument();
			// With no resolver, Load fetches no external DTDs or entities.
			oXML.XmlResolver = null;
			try
			{
				oXML.Load(strWebConfig);
				XmlNode oNodeConfigFile = oXML.SelectSingleNode("//appSettings/add[@key='ConfigPath']/@value");
				XmlNode oNodeXMLConfigFile = oXML.SelectSingleNode("//appSettings/add[@key='SettingsXML']/@value");
				XmlNode oNodeTextListener = oXML.SelectSingleNode("//trace/listeners/add[@name='TextListener']/@initializeData");

				// Both settings must exist in web.config; if either is absent, SelectSingleNode
				// returns null, this line throws, and the install fails.
				oNodeConfigFile.Value = strMDBSettings;
				oNodeXMLConfigFile.Value = strXMLSettings;
				if (oNodeTextListener != null)
					oNodeTextListener.Value = strDebugDir+Path.GetFileName(oNodeTextListener.Value);

				XmlNode oNodeDALAccess = oXML.SelectSingleNode("//appSettings/add[@key='DALAccess']/@value");
				XmlNode oNodeDALMSSQL = oXML.SelectSingleNode("//appSettings/add[@key='DALMSSQL']/@value");
				if (oNodeDALAccess!=null)
					oNodeDALAccess.Value = strDALDir+@"\"+Path.GetFileName(oNodeDALAccess.Value);
				if (oNodeDALMSSQL!=null)
					oNodeDALMSSQL.Value = strDALDir+@"\"+Path.GetFileName(oNodeDALMSSQL.Value);

				// Update Remoting
				if (strRemoteMachine!="" && strRemotePort!="")
				{
					XmlNodeList oListURL = oXML.SelectNodes("//wellknown/@url");
					UriBuilder url;
					foreach(XmlNode oRemotingURL in oListURL)
					{
						url = new UriBuilder(oRemotingURL.Value);
						url.Host = strRemoteMachine;
						url.Port = Int32.Parse(strRemotePort);
						oRemotingURL.Value = url.ToString();
					}
				}

				// The file is saved before the event log step, so a failure there cannot lose
				// these edits.
				oXML.Save(strWebConfig);

				// register custom eventlog source
				string strEventLogSource = "LANDETRO MailArchiver UI";
				// Creating a source needs administrative rights; any failure is ignored so the
				// install can still finish.
				try
				{
					if (!EventLog.SourceExists(strEventLogSource))
						EventLog.CreateEventSource(strEventLogSource,"Application");
				}
				catch {} //we allow this to fail silently
			}
			catch (Exception e)
			{
				throw e;
			}
		}

	}
}
