/*
 * Rewrites the assembly's own .config file at install time from installer parameters. Install
 * reads RemotePort, SettingsDir and DebugDir from the install context and passes them to
 * UpdateSettings. UpdateSettings points the ConfigPath and SettingsXML app settings at files
 * inside SettingsDir, moves the TextListener trace file into DebugDir and, when a port is given,
 * sets the channel port. Any failure reaches the installer as an ApplicationException wrapping the
 * original error.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Xml;

namespace LANDETRO.Journaling.Attendant.Remoting
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.Container components = null;

        public ProjectInstaller() {
            // This call is required by the Designer.
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

        }
        #endregion
        
        public override void Install(IDictionary stateSaver) {
            base.Install(stateSaver);
            string strRemotePort = Context.Parameters["RemotePort"];
            string strSettingsDir = Context.Parameters["SettingsDir"];
            string strDebugDir = Context.Parameters["DebugDir"];
            try {
                UpdateSettings(strSettingsDir, strDebugDir, strRemotePort);
            }
            catch (Exception ex) {
                throw new System.ApplicationException("Unable to update remoting application settings", ex);
            }
        }

        private void UpdateSettings(string strSettingsDir, string strDebugDir, string strRemotePort) {
            // This is the same path StartUp.Start passes to RemotingConfiguration.Configure, so
            // the values written here are what remoting reads at run time.
            string configFile = Assembly.GetExecutingAssembly().Location;
            configFile += ".config";
            // A SettingsDir of C:\Data gives C:\Data\JSettings.xml and C:\Data\config.mdb.
            string strSettingsXML = strSettingsDir + "\\JSettings.xml";
            string strConfig = strSettingsDir + "\\config.mdb";

            XmlDocument doc = new XmlDocument();
            try {
                doc.Load(configFile);
                XmlNode nConfigPath = doc.SelectSingleNode("//appSettings/add[@key='ConfigPath']/@value");
                XmlNode nSettingsXML = doc.SelectSingleNode("//appSettings/add[@key='SettingsXML']/@value");
                XmlNode nDebugPath = doc.SelectSingleNode("//trace/listeners/add[@name='TextListener']/@initializeData");

                // Both app settings must already exist in the file; a missing one leaves its node
                // null and fails here, which Install then wraps.
                nConfigPath.Value = strConfig;
                nSettingsXML.Value = strSettingsXML;
                // Only the file name of the current trace path is kept, and DebugDir is joined to
                // it without a separator, so C:\Logs\ with trace.log gives C:\Logs\trace.log.
                if (nDebugPath != null)
                    nDebugPath.Value = strDebugDir + Path.GetFileName(nDebugPath.Value);

                // An empty RemotePort keeps whatever port the file already has.
                if (strRemotePort != "") {					
                    XmlNode nPort = doc.SelectSingleNode("//channels/channel/@port");
                    if (nPort != null)
                        nPort.Value = strRemotePort;
                }
                

				doc.Save(configFile);
            }
            catch (Exception ex) {
                throw ex;
            }
        }
    }
}
