/*
 * Declares two Unicode entry points of regcount.dll: ProcessInit fills a caller-held uint by
 * reference, and ProcessMain takes a wait handle plus that uint.
 */
using System;
using System.Runtime.InteropServices;

namespace LANDETRO.Journaling.Attendant.Regcount 
{
	internal class PIWrappers
	{
		[DllImport("regcount.dll", EntryPoint="ProcessInit",CharSet=CharSet.Unicode )]
		internal static extern int ProcessInit(ref uint pdwPlugPtr, string lpwszRegINI, string lpwszAppDir, string lpwszPlugRegKey);

		[DllImport("regcount.dll", EntryPoint="ProcessMain", CharSet=CharSet.Unicode)]
		internal static extern int ProcessMain(IntPtr hStopEvt, ref uint pdwPlugPtr);
	}
}
