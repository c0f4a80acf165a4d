using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace XbrlConverter.Tests
{
    /// <summary>Finds the files under tests/data, wherever the tests are built, installs the test taxonomy and finds a free port.</summary>
    public static class TestData
    {
        public static string Root { get; } = Locate();

        public static string Path(params string[] parts) => System.IO.Path.Combine(Root, System.IO.Path.Combine(parts));

        /// <summary>
        /// Installs the test taxonomy as version 2025 in the program's taxonomy folder, as the README's example does.
        /// </summary>
        public static void InstallTaxonomy()
        {
            string from = Path("taxonomy");
            string folder = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Taxonomies");
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = System.IO.Path.Combine(folder, "2025", System.IO.Path.GetRelativePath(from, file));
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            File.WriteAllText(System.IO.Path.Combine(folder, "Taxonomies.xml"),
                "<Taxonomies ActualVersion=\"2025\" AutoUpdate=\"false\" Url=\"\"><TaxonomyDescriptions>" +
                "<TaxonomyDescription Version=\"2025\" DateBegin=\"2025-01-01\" DateEnd=\"2099-12-31\" Comments=\"Тестовая\" Archive=\"\" Actual=\"true\" Complete=\"true\"/>" +
                "</TaxonomyDescriptions></Taxonomies>");
        }

        /// <summary>A port free on this machine's loopback, for a server a test starts.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Locate([CallerFilePath] string source = "") =>
            System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(source), "..", "data"));
    }
}
