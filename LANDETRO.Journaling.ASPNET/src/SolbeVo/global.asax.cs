/*
 * Application-wide ASP.NET event handlers. On start, remoting is configured from the site's
 * web.config. On each request, backslash or non-canonical paths are rejected with a 404, and the
 * thread cultures are set from the browser's first preferred language. Unhandled errors are
 * formatted with localized patterns and written to the Windows event log. The remaining handlers
 * are empty.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Configuration;
using System.Runtime.Remoting;
using System.IO;
using LANDETRO.Journaling.Localization;

namespace SolbeVo
{
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// Built in InitializeComponent from the constructor; only Application_Error reads it, for
		/// its two error format strings.
		/// </summary>
		private LANDETRO.Journaling.Localization.SimpleStrings simpleStrings1;

		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{
			Trace.WriteLine("Application started","GLOBAL.ASAX");
			try 
			{
				// Get the path of the web.config, build proper path to it
				string strPath = Context.Request.PhysicalApplicationPath + "web.config";
				Trace.WriteLine("Loading remoting configuration from: " + strPath,"GLOBAL.ASAX");
				// If this throws, the failure is only traced, so the application still starts,
				// just without that remoting configuration.
				RemotingConfiguration.Configure(strPath);
			} 
			catch (Exception ex) 
			{
				// unable to connect to remote instance of AD Controller - display user friendly error
				Trace.WriteLine("Unable to connect to AD remoting: " + ex.Message,"GLOBAL.ASAX");
			}
		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{
		}
 
		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
			// A path that GetFullPath normalizes to something different, such as one with ".."
			// segments, fails the equality test. These requests are answered with 404 before any
			// page runs.
			if ((Request.Path.IndexOf('\\') >= 0 )|| (Path.GetFullPath(Request.PhysicalPath) != Request.PhysicalPath))
				throw new HttpException(404, "not found");
			try
			{
				// UserLanguages is null when the request has no Accept-Language header, and an
				// unknown tag throws. The empty catch then leaves the default culture in place.
				// CreateSpecificCulture turns a neutral tag such as "de" into a specific culture
				// for formatting, while the UI culture uses the tag as given.
				Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(this.Request.UserLanguages[0]);
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(this.Request.UserLanguages[0]);
			}
			catch{}
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}
		
		protected void Application_Error(Object sender, EventArgs e)
		{
			try
			{
				// A configured "uiCulture" makes the logged text use one fixed language. Without
				// the key, the culture chosen in BeginRequest stays.
				string strCulture = ConfigurationSettings.AppSettings["uiCulture"];
				if (strCulture != null)
				{
					Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(strCulture);
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCulture);
				}

				Trace.WriteLine("Unhandled error intercepted","GLOBAL.ASAX");
				string strPattern = simpleStrings1.GetString("global_asax.Error.FORMAT");
				string strInnerException = simpleStrings1.GetString("global_asax.Error.Inner.FORMAT");

				// The main pattern gets {0} request path, {1} message and {2} stack trace. The
				// inner pattern gets {0} message and {1} stack trace, and only one level of inner
				// exception is added.
				string str = string.Format(strPattern,Request.Path,Server.GetLastError().Message,Server.GetLastError().StackTrace);
		
				if (Server.GetLastError().InnerException != null)
				{
					str += string.Format(strInnerException,Server.GetLastError().InnerException.Message,Server.GetLastError().InnerException.StackTrace);
				}

				Trace.WriteLine("Error: " + Server.GetLastError().Message,"GLOBAL.ASAX");
				if (Server.GetLastError().InnerException != null)
				{
					Trace.WriteLine("Error: " + Server.GetLastError().InnerException.Message,"GLOBAL.ASAX");
				}

				string strSource = "LANDETRO MailArchiver UI";
				// Server.ClearError is never called here, so ASP.NET's normal error handling still
				// runs after logging.
				using (EventLog el = new EventLog())
				{
					el.Source = strSource; 
					el.WriteEntry(str, EventLogEntryType.Error);
				}
			}
			catch
			{
				// ignore exceptions that occured in the event log
			}
		}
		
		protected void Session_End(Object sender, EventArgs e)
		{

		}
		
		protected void Application_End(Object sender, EventArgs e)
		{

		}
			
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.simpleStrings1 = new LANDETRO.Journaling.Localization.SimpleStrings();
			((System.ComponentModel.ISupportInitialize)(this.simpleStrings1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.simpleStrings1)).EndInit();
		}
		#endregion
	}
}
