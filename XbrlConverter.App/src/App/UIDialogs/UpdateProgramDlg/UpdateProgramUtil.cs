using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using XbrlConverter.Model;

namespace XbrlConverter.App.UIDialogs.UpdateProgramDlg
{
    public class UpdateProgramUtil
    {
        public static Uri GetDownloadUri(Uri baseUri, UpdateSettings settings)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new Uri(baseUri, settings.UpdateUrlWindows.Replace("http://", "https://"));
            }
            // Any platform that is not Windows, macOS included, gets the Linux .deb address.
            return new Uri(baseUri, settings.UpdateUrlLinuxDeb.Replace("http://", "https://"));
        }

        public static void RunUpdateProgram(string updateFolder)
        {

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string updateProgram = Directory.GetFiles(updateFolder, "xbrlconverter*windows-x64.exe").FirstOrDefault();
                if (updateProgram == null)
                {
                    // Setup.exe is the fallback when no installer matches the versioned name
                    // pattern.
                    updateProgram = Directory.GetFiles(updateFolder, "Setup.exe").FirstOrDefault();
                }
                if (updateProgram != null)
                {
                    Process.Start(Path.Combine(updateFolder, updateProgram));
                    Environment.Exit(0);
                    return;
                }
                // Reached only when neither pattern matches a file.
                throw new Exception("Не найден файл установки программы в скачанном архиве");
            }
            else
            {
                string updateProgram = Directory.GetFiles(updateFolder, "xbrlconverter*linux-x64.deb").FirstOrDefault();
                if (updateProgram != null)
                {
                    // ArgumentList passes each argument separately, so a path containing spaces
                    // needs no quoting.
                    var startInfo = new ProcessStartInfo("sudo");
                    startInfo.ArgumentList.Add("dpkg");
                    startInfo.ArgumentList.Add("-i");
                    startInfo.ArgumentList.Add(Path.Combine(updateFolder, updateProgram));
                    Process.Start(startInfo);
                    Environment.Exit(0);
                    return;
                }
                throw new Exception("Не найден файл установки программы в скачанном архиве");
            }
        }
    }
}
