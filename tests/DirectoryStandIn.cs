using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using LANDETRO.Journaling.ADRemoting;
using Microsoft.Samples.Runtime.Remoting.Security;

namespace LANDETRO.Journaling.Tests
{
	/// <summary>
	/// Test helper: runs the directory stand-in's start script (slapd on the port in ADPath) and
	/// finds the repository's built programs.
	/// </summary>
	public class DirectoryStandIn
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));

		/// <summary>
		/// Starts slapd unless it already answers.
		/// </summary>
		public static void Start()
		{
			try
			{
				new System.Net.Sockets.TcpClient("127.0.0.1", 3890).Close();
				return;
			}
			catch (System.Net.Sockets.SocketException)
			{
			}
			Process p = Process.Start("bash", Path.Combine(Root, "stubs/Directory/start.sh"));
			p.WaitForExit();
			if (p.ExitCode != 0)
				throw new Exception("The directory stand-in did not start");
		}

		public static void Stop()
		{
			Process.Start("bash", "-c \"pid=$(cat /tmp/landetro-directory/slapd.pid); kill $pid; while kill -0 $pid 2>/dev/null; do sleep 0.1; done\"").WaitForExit();
		}

		/// <summary>
		/// A remoting client channel with the security sink, as the web application has it.
		/// </summary>
		public static TcpClientChannel SecureChannel()
		{
			Hashtable props = new Hashtable();
			props["name"] = "secure";
			BinaryClientFormatterSinkProvider formatter = new BinaryClientFormatterSinkProvider();
			formatter.Next = new SecurityClientChannelSinkProvider(props, null);
			TcpClientChannel channel = new TcpClientChannel(props, formatter);
			ChannelServices.RegisterChannel(channel, false);
			return channel;
		}

		public static Exchange RemoteExchange()
		{
			return (Exchange)Activator.GetObject(typeof(Exchange), "tcp://127.0.0.1:8085/Exchange.rem");
		}

		/// <summary>
		/// Copies a built program's folder, so a test may change its files.
		/// </summary>
		public static string Copy(string strFolder)
		{
			string strCopy = Path.Combine(Path.GetTempPath(), "copy" + Guid.NewGuid().ToString("N"));
			Process.Start("cp", "-r " + Path.Combine(Root, strFolder) + " " + strCopy).WaitForExit();
			return strCopy;
		}

		public static Process Run(string strExe, string strArguments)
		{
			return Run("mono", Path.GetFileName(strExe) + " " + strArguments, Path.GetDirectoryName(strExe));
		}

		public static Process Run(string strProgram, string strArguments, string strFolder)
		{
			ProcessStartInfo info = new ProcessStartInfo(strProgram, strArguments);
			info.WorkingDirectory = strFolder;
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			return Process.Start(info);
		}
	}
}
