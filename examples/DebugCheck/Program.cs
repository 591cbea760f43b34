using System;
using Microsoft.Win32;
using debugChecker;

namespace Examples
{
	/// <summary>
	/// Example: the troubleshooter's debug check. With an argument, that value is first written
	/// as Debug under HKLM\SOFTWARE\LANDETRO\MailArchiver\Config (Mono keeps HKLM in
	/// /etc/mono/registry).
	/// </summary>
	class DebugCheck
	{
		static void Main(string[] args)
		{
			if (args.Length > 0)
			{
				RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\LANDETRO\\MailArchiver\\Config");
				key.SetValue("Debug", args[0]);
				key.Close();
			}
			debugClass checker = new debugClass();
			bool bDebug = checker.checkDebugState();
			Console.WriteLine("Product: " + checker.getProductID());
			Console.WriteLine("Debug enabled: " + bDebug);
			if (!bDebug)
				Console.WriteLine(checker.getMessage());
		}
	}
}
