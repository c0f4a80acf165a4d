// Stands in for the update server of the program and of the taxonomies (the real one can't be had).
// Serves the files of a folder on http://127.0.0.1:<port>/ and, where the folder holds no such file,
// makes the two update indexes from what the folder holds:
//   <dir>/update.xml               the taxonomy versions: one TaxonomyDescription per archive (*.zip) in <dir>,
//                                  taken from the archive's META-INF/description.xml; the newest started version is Actual;
//   <dir>/ConfigUpdateProgRem.xml  the program's newest version (UpdateSettings): the installers in <dir>
//                                  named xbrlconverter-<a.b.c.d>-{windows-x64.exe|linux-x64.deb|linux-x64.rpm}.
// Usage: UpdateServer <folder> [port]   (port 8765 by default, as in the program's appsettings.json)
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace UpdateServer
{
    public static class UpdateServerHost
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            int port = args.Length > 1 ? int.Parse(args[1]) : 8765;
            Start(folder, port);
            Console.WriteLine($"Serving {folder} on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string folder, int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { break; }
                    Answer(context, Path.GetFullPath(folder));
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, string root)
        {
            string path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            string dir = Path.GetDirectoryName(path);
            byte[] body = null;
            if (path.StartsWith(root + Path.DirectorySeparatorChar))
            {
                if (File.Exists(path))
                    body = File.ReadAllBytes(path);
                else if (Directory.Exists(dir) && Path.GetFileName(path) == "update.xml")
                    body = Encoding.UTF8.GetBytes(TaxonomyIndex(dir).ToString());
                else if (Directory.Exists(dir) && Path.GetFileName(path) == "ConfigUpdateProgRem.xml")
                    body = Encoding.UTF8.GetBytes(ProgramIndex(dir).ToString());
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            body ??= Encoding.UTF8.GetBytes("Not found");
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static XElement TaxonomyIndex(string dir)
        {
            var versions = Directory.GetFiles(dir, "*.zip").OrderBy(f => f).Select(file =>
            {
                using ZipArchive zip = ZipFile.OpenRead(file);
                ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith("META-INF/description.xml"))
                    ?? zip.Entries.FirstOrDefault(e => e.FullName.EndsWith("description.xml"));
                if (entry == null)
                    return null;
                using Stream stream = entry.Open();
                XElement d = XDocument.Load(stream).Root;
                return new XElement("TaxonomyDescription",
                    new XElement("Version", (string)d.Element("Version")),
                    new XElement("DateBegin", (string)d.Element("DateBegin")),
                    new XElement("DateEnd", (string)d.Element("DateEnd")),
                    new XElement("Comments", (string)d.Element("Comments")),
                    new XElement("Archive", Path.GetFileName(file)),
                    new XElement("Actual", "false"));
            }).Where(e => e != null).ToList();
            XElement actual = versions.Where(e => DateTime.Parse((string)e.Element("DateBegin"), CultureInfo.InvariantCulture) <= DateTime.Today)
                .OrderBy(e => DateTime.Parse((string)e.Element("DateBegin"), CultureInfo.InvariantCulture)).LastOrDefault();
            actual?.SetElementValue("Actual", "true");
            return new XElement("Taxonomies", versions);
        }

        private static XElement ProgramIndex(string dir)
        {
            Regex name = new Regex(@"^xbrlconverter-(\d+\.\d+\.\d+\.\d+)-(windows-x64\.exe|linux-x64\.deb|linux-x64\.rpm)$");
            var installers = Directory.GetFiles(dir).Select(Path.GetFileName).Select(f => name.Match(f)).Where(m => m.Success).ToList();
            string version = installers.Select(m => Version.Parse(m.Groups[1].Value)).DefaultIfEmpty(new Version(0, 0, 0, 0)).Max().ToString();
            string Installer(string platform) => installers.FirstOrDefault(m => m.Groups[1].Value == version && m.Groups[2].Value == platform)?.Value;
            return new XElement("UpdateSettings",
                new XElement("Version", version),
                new XElement("UpdateUrlWindows", Installer("windows-x64.exe")),
                new XElement("UpdateUrlLinuxDeb", Installer("linux-x64.deb")),
                new XElement("UpdateUrlLinuxRpm", Installer("linux-x64.rpm")));
        }
    }
}
