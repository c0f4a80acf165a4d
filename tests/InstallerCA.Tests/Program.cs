using System;
using System.Collections;
using System.Configuration.Install;

using Microsoft.Win32;

namespace InstallerCA.Tests
{
	// Runs without an X display: a question (MessageBox) would throw, so a test that passes asked nothing.
	static class Program
	{
		const string Key = @"SOFTWARE\Welverio\Конвертер";

		static int passed, failed;

		static int Main()
		{
			Run("no earlier folder: the target folder is stored", () =>
			{
				Registry.LocalMachine.DeleteSubKeyTree(Key, false);
				return Install("/opt/welverio/") == "/opt/welverio/";
			});
			Run("same folder in other case: stored, nothing asked", () =>
			{
				Registry.LocalMachine.CreateSubKey(Key).SetValue("InstLoc", "/OPT/Welverio/");
				return Install("/opt/welverio/") == "/opt/welverio/";
			});
			Console.WriteLine(passed + " passed, " + failed + " failed");
			return failed;
		}

		// Installs into the folder as the installer does and returns the stored folder.
		static string Install(string targetDir)
		{
			var installer = new InstallerCA();
			installer.Context = new InstallContext();
			installer.Context.Parameters["targetdir"] = targetDir;
			installer.Install(new Hashtable());
			return (string)Registry.LocalMachine.OpenSubKey(Key).GetValue("InstLoc");
		}

		static void Run(string name, Func<bool> test)
		{
			bool ok;
			try { ok = test(); }
			catch (Exception ex) { Console.WriteLine(ex); ok = false; }
			Console.WriteLine((ok ? "PASS " : "FAIL ") + name);
			if (ok) passed++; else failed++;
		}
	}
}
