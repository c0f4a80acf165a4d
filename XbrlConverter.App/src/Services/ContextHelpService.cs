/*
 * Opens the compiled help file in the Windows HTML Help viewer, appending the optional key to the
 * start page path.
 */
using System.Diagnostics;
using System.IO;

namespace XbrlConverter.Services;

public class ContextHelpService: IContextHelpService
{
    public void ShowHelp(string key = null)
    {
        Process.Start(
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows), @"hh.exe"),
            Path.Combine(System.Environment.CurrentDirectory, "help", "help.chm::/start.htm" + key));
    }
}
