using System;
using System.Collections;
using System.Configuration.Install;

namespace InstallerCA.Host
{
	// Does what the installer does with the custom action: sets the install context's
	// parameter targetdir (the folder given as the first argument) and calls Install.
	static class Program
	{
		static int Main(string[] args)
		{
			var installer = new InstallerCA();
			installer.Context = new InstallContext();
			installer.Context.Parameters["targetdir"] = args[0];
			try
			{
				installer.Install(new Hashtable());
			}
			catch (InstallException ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}
			Console.WriteLine("InstLoc = " + installer.Context.Parameters["targetdir"]);
			return 0;
		}
	}
}
