using System;
using System.Diagnostics;
using System.IO;

namespace LANDETRO.Journaling.Tests
{
	/// <summary>
	/// Test helper: runs the directory stand-in's start script (slapd on the port in ADPath) and
	/// finds the repository's built programs.
	/// </summary>
	public class DirectoryStandIn
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));

		public static void Start()
		{
			Process p = Process.Start("bash", Path.Combine(Root, "stubs/Directory/start.sh"));
			p.WaitForExit();
			if (p.ExitCode != 0)
				throw new Exception("The directory stand-in did not start");
		}

		public static void Stop()
		{
			Process.Start("bash", "-c \"kill $(cat /tmp/landetro-directory/slapd.pid); sleep 0.5\"").WaitForExit();
		}

		public static Process Run(string strExe, string strArguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", Path.GetFileName(strExe) + " " + strArguments);
			info.WorkingDirectory = Path.GetDirectoryName(strExe);
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			return Process.Start(info);
		}
	}
}
