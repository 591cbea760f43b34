using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using LANDETRO.Journaling.Attendant.Base;
using LANDETRO.Journaling.Localization;
using LANDETRO.Journaling.Settings;

namespace LANDETRO.Journaling.Attendant
{
	/// <summary>
	/// The attendant service: creates the plug-ins listed in ASettings.xml (in appSettings
	/// SettingsDir), calls Init and Start on each, and Stop on those running when the service
	/// stops. A plug-in that refuses or fails is logged and the others go on.
	/// </summary>
	public class AttendantService : ServiceBase, IHost
	{
		private const string strCat = "Attendant";
		private ArrayList alPlugIns = new ArrayList();
		private SimpleStrings simpleStrings1 = new SimpleStrings();

		public AttendantService()
		{
			this.ServiceName = "MailArchiverAttendant";
		}

		[STAThread]
		static void Main()
		{
			ServiceBase.Run(new AttendantService());
		}

		protected override void OnStart(string[] args)
		{
			AttendantSettings settings = new AttendantSettings();
			settings.ReadXml(Path.Combine(GetConfigDir(), "ASettings.xml"));
			string strBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationSettings.AppSettings["BasePath"]);
			foreach (AttendantSettings.PlugInRow row in settings.PlugIn)
			{
				IPlugIn plugin = null;
				try
				{
					string strPath = Path.Combine(strBase, row.Path.Replace('\\', Path.DirectorySeparatorChar));
					Trace.WriteLine("Loading " + row.Type + " from " + strPath, strCat);
					plugin = (IPlugIn)Activator.CreateInstance(Assembly.LoadFrom(strPath).GetType(row.Type, true), true);
					if (!plugin.Init(this))
						LogException(plugin, new ApplicationException(simpleStrings1.GetString("Attendant.InitFailed")));
					else if (!plugin.Start())
						LogException(plugin, new ApplicationException(simpleStrings1.GetString("Attendant.StartFailed")));
					else
						alPlugIns.Add(plugin);
				}
				catch (Exception ex)
				{
					LogException(plugin != null ? plugin.GetPluginName() : row.Type, ex);
				}
			}
		}

		protected override void OnStop()
		{
			foreach (IPlugIn plugin in alPlugIns)
			{
				try
				{
					plugin.Stop();
				}
				catch (Exception ex)
				{
					LogException(plugin, ex);
				}
			}
			alPlugIns.Clear();
		}

		public string GetConfigDir()
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationSettings.AppSettings["SettingsDir"]);
		}

		public void LogException(IPlugIn plugin, Exception ex)
		{
			LogException(plugin.GetPluginName(), ex);
		}

		/// <summary>
		/// Writes the failure to the trace and to the event log; a missing event log is ignored.
		/// </summary>
		public void LogException(string strPlugin, Exception ex)
		{
			string str = string.Format(simpleStrings1.GetString("Attendant.Error.FORMAT"), strPlugin, ex.Message);
			Trace.WriteLine(str, strCat);
			try
			{
				EventLog.WriteEntry(this.ServiceName, str, EventLogEntryType.Error);
			}
			catch
			{
			}
		}
	}
}
