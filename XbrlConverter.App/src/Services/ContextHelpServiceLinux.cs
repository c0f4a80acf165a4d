/*
 * Opens the help start page as a file URL through an open-browser program in the help folder,
 * appending the optional key to the page name.
 */
using System.Diagnostics;
using System.IO;

namespace XbrlConverter.Services;

public class ContextHelpServiceLinux: IContextHelpService
{
    public void ShowHelp(string key = null)
    {
        string url = "file://" + Path.Combine(System.Environment.CurrentDirectory, "help", "start.htm" + key);
        Process.Start(
            Path.Combine(System.Environment.CurrentDirectory, "help", "open-browser" ),
            url);
    }
}
