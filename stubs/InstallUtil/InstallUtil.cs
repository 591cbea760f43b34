// Stand-in for installutil, not it: the installers read all their settings from
// Context.Parameters, and Mono's InstallContext keeps the slash and lower-cases the name of each
// argument ("/A=1" becomes "/a" = "true"), so they find none of them. This one
// loads the assembly, runs each [RunInstaller(true)] installer's Install and then Commit, with
// every /name=value argument in Context.Parameters; a failed Install rolls back the others.
// Usage: InstallUtil.exe /name=value ... assembly
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallUtilStandIn
{
	class InstallUtil
	{
		static int Main(string[] args)
		{
			Hashtable parameters = new Hashtable();
			string strAssembly = null;
			foreach (string arg in args)
			{
				if (arg.StartsWith("/") && arg.IndexOf('=') > 0)
					parameters[arg.Substring(1, arg.IndexOf('=') - 1)] = arg.Substring(arg.IndexOf('=') + 1);
				else
					strAssembly = arg;
			}
			if (strAssembly == null)
			{
				Console.Error.WriteLine("Usage: InstallUtil.exe /name=value ... assembly");
				return 1;
			}

			ArrayList installers = new ArrayList();
			foreach (Type type in Assembly.LoadFrom(strAssembly).GetTypes())
			{
				object[] attrs = type.GetCustomAttributes(typeof(RunInstallerAttribute), false);
				if (type.IsSubclassOf(typeof(Installer)) && attrs.Length > 0 && ((RunInstallerAttribute)attrs[0]).RunInstaller)
				{
					Installer installer = (Installer)Activator.CreateInstance(type);
					installer.Context = new InstallContext();
					foreach (DictionaryEntry entry in parameters)
						installer.Context.Parameters[(string)entry.Key] = (string)entry.Value;
					installers.Add(installer);
				}
			}
			Hashtable state = new Hashtable();
			int iDone = 0;
			try
			{
				for (; iDone < installers.Count; iDone++)
					((Installer)installers[iDone]).Install(state);
				foreach (Installer installer in installers)
					installer.Commit(state);
			}
			catch (Exception ex)
			{
				for (Exception e = ex; e != null; e = e.InnerException)
					Console.Error.WriteLine(e.Message);
				for (int i = 0; i < iDone; i++)
					((Installer)installers[i]).Rollback(state);
				return 1;
			}
			Console.WriteLine("Installed " + strAssembly);
			return 0;
		}
	}
}
