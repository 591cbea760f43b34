/*
 * A plug-in that calls CheckLicense.Publish with the configured license key when it starts. It
 * then calls UserCount.SetParams once a minute on a worker thread until it is stopped. Stop
 * signals teStop and joins the worker, and the worker clears both thread fields as it exits. An
 * error in any periodic call writes a trace line and ends the whole host process.
 */
using System;
using LANDETRO.Licensing;
using LANDETRO.Journaling.Settings;
using LANDETRO.Journaling.Attendant.Base;

namespace LANDETRO.Journaling.Attendant
{
	internal class RCWMarshalMonitor : IPlugIn
	{
		private IHost hsParent = null;
		private System.Threading.Thread thProcess = null;
		private System.Threading.AutoResetEvent teStop = null;
		private System.TimeSpan tsPeriod;
		private string strConfigDir = "";
		private const string strCat = "RCWMarshalMonitor plugin";
		private const int iProductID = 20;
		private const int iProductType = 5;

		public bool Init(IHost hostParent)
		{
			hsParent = hostParent;
			
			return true;
		}

		public bool Start()
		{
			try
			{
                ArchiveSettings set = new ArchiveSettings();
                Global.LoadSettings(set, null);
				
				tsPeriod = TimeSpan.FromMinutes(1);
				// The directory of the assembly that called Start is passed to both licensing
				// classes as their configuration location.
				strConfigDir  = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().Location);
								
				CheckLicense License = new CheckLicense(iProductID, set.License[0].LicenseKey, strConfigDir);
				UInt32 iUnknown = 0;
				
				License.Publish(iProductType, iProductID, ref iUnknown, System.IntPtr.Zero);
				License.Dispose();
				set.Dispose();

				// Create thread stuff
				teStop=new System.Threading.AutoResetEvent(false);
				thProcess=new System.Threading.Thread(new System.Threading.ThreadStart(Processing));
	
				//Start working thread
				thProcess.Start();
			}
			catch(Exception ex)
			{
                throw ex;
			}

            return true;
		}

		public void Stop()
		{
			if(teStop != null)
			{
				// Abort worker
				teStop.Set();
				if(thProcess != null)
					// Wait until finished
					thProcess.Join();
			}
		}

		private void Processing()
		{
			if(teStop != null)
			{
				// WaitOne returns false after one minute without a signal, which runs the body; a
				// Set from Stop makes it return true and ends the loop.
				while(!teStop.WaitOne(tsPeriod, false))
				{
					try
					{
						UserCount Counter = new UserCount(iProductID, strConfigDir);
						UInt32 iUnknown = 0;
						UInt32 iUsers = 0;

						Counter.SetParams(iUnknown, ref iUsers);
						Counter.Dispose();
					}
					catch(Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Error-Processing: " + ex.Message, strCat);
						//terminate attendant
						System.Diagnostics.Process.GetCurrentProcess().Kill();
					}
				}
				
				// These fields are cleared only after the loop exits, so Stop's Join has already
				// been released.
				thProcess = null;
				teStop = null;
			}
		}

		public string GetPluginName()
		{
			return "Monitor";
		}
	}
}
