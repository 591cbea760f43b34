/*
 * Adapts the native regcount library to the host's plug-in lifecycle. Init keeps the host and
 * calls ProcessInit, which fills pdwPlugPtr. Start creates a stop event and runs Processing on a
 * new thread, which hands the event's handle and the same pdwPlugPtr to ProcessMain. Stop sets the
 * event and joins the worker. Nonzero native results and exceptions are traced, and exceptions
 * also go to the host's LogException.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using LANDETRO.Journaling.Attendant.Base;

namespace LANDETRO.Journaling.Attendant.Regcount
{
	public class StartUp : IPlugIn
	{		
		private const string strCat = "Regcount plugin";
		private IHost hsParent = null;
		private Thread thProcess = null;
		private AutoResetEvent teStop = null;	
		private string strConfigDir = "";
		/// <summary>
		/// ProcessInit writes this by reference, and ProcessMain receives the same field by
		/// reference, so both native calls work on one shared value.
		/// </summary>
		private uint pdwPlugPtr = 0;

		public bool Init (IHost hostParent)
		{
            Trace.WriteLine("Init", strCat);
            
			hsParent = hostParent;
			strConfigDir = hsParent.GetConfigDir ();

			string	strRegKeyINI = "";
			// Uses the directory of the assembly that called Init, not this plug-in's own
			// assembly.
			string	strAppDirectory = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) ;
			// If the key is absent, AppSettings returns null, and null is passed on to
			// ProcessInit.
			string	strPluginRegKey = ConfigurationSettings.AppSettings["PluginRegKey"];

			Trace.WriteLine("Init. Initializing REGCOUNT.DLL from: " + strAppDirectory + @"\registrykey.ini; Regkey: " + 
				strPluginRegKey, StartUp.strCat); 
			
			// Load regcount.dll
			try
			{	
				int	iRetVal;

				iRetVal = PIWrappers.ProcessInit(ref pdwPlugPtr, strRegKeyINI, strAppDirectory,
					strPluginRegKey);
				
				// Any nonzero code counts as failure, and the host gets false.
				if (iRetVal != 0)
				{
                    Trace.WriteLine("Error: Init - regcount error:" + iRetVal, strCat);					
					return false;
				}
			}
			catch (Exception ex)
			{
                Trace.WriteLine("Error: Init - " + ex.Message, strCat);				
				hsParent.LogException (this, ex); // Log Plugin's exception
				return false;
			}
          
			return true;
		}

		public bool Start()
		{
            Trace.WriteLine("Start", strCat);
			try
			{
                Trace.WriteLine("Starting regcount in worker thread", strCat);				
				// The event must exist before the thread starts, because Processing reads
				// teStop.Handle right away.
				teStop = new AutoResetEvent(false);
				thProcess = new Thread (new ThreadStart (Processing));
				thProcess.Start ();
			}
			catch (Exception ex)
			{
                Trace.WriteLine("Error-Start: " + ex.Message, strCat);
				hsParent.LogException (this, ex); // Log Plugin's exception
			}

			return true;			
		}

		public void     Stop()
		{
            Trace.WriteLine("Stop", strCat);
            // The worker clears both fields when it ends, so Stop works on its own copies.
            AutoResetEvent teStopping = teStop;
            Thread thStopping = thProcess;
            if (teStopping != null)
			{
				// Join waits until Processing has returned and cleared both fields.
				teStopping.Set ();
                if (thStopping != null)
                {
                    thStopping.Join();
                }				
                Trace.WriteLine("Thread stoped", strCat);
			}

			return;
		}

		private void Processing()
		{
            Trace.WriteLine("Worker thread started", strCat);

			try
			{
				// Wait for event -Stop-
				int	iRetVal;

				// The worker stays blocked here until the native call returns, so the stop event's
				// handle is how Stop reaches it.
				iRetVal = PIWrappers.ProcessMain (teStop.Handle, ref pdwPlugPtr);
				if (iRetVal != 0)
				{
                    Trace.WriteLine("Error: Processing - regcount error:" + iRetVal, strCat);
					return;
				}
			}
			catch (Exception ex)
			{
                Trace.WriteLine("Error-Processing: " + ex.Message, strCat);				
                hsParent.LogException(this, ex); // Log Plugin's exception
			}

            Trace.WriteLine("Shutting down worker thread", strCat);

			// Once these are null, a later Stop sees no event and skips both Set and Join.
			thProcess = null;
			teStop = null;
		}

		public string GetPluginName()
		{
			return "Regcount";

		}
	}
}
