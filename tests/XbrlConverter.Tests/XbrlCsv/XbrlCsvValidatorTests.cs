using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using XbrlConverter.XbrlCsv;
using Xunit;

namespace XbrlConverter.Tests.XbrlCsv
{
    public class XbrlCsvValidatorTests
    {
        [Fact]
        public void Validate_WithoutCheckerProgram_FailsWithProcessNotStarted()
        {
            // A "java" that exits at once: the checker's web server never comes up.
            var dir = Directory.CreateTempSubdirectory("xbrlcsv").FullName;
            Directory.CreateDirectory(Path.Combine(dir, "jdk", "bin"));
            var java = Path.Combine(dir, "jdk", "bin", "java");
            File.WriteAllText(java, "#!/bin/sh\nexit 1\n");
            File.SetUnixFileMode(java, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var validator = new XbrlCsvValidator(port);
            var config = XbrlCsvValidatorConfig.GetBuilder().build();

            Assert.Throws<ValidationProcessNotStartedException>(() =>
                validator.Validate("package.zip", "schema.json", "taxonomy.zip", config, dir, dir));
            Assert.False(validator.IsRunning);
        }

        [Fact]
        public void Validate_KillsALeftoverChecker()
        {
            // A checker left from an earlier run: a process whose command line names java and the checker jar.
            using var leftover = Process.Start("/bin/sh", new[] { "-c", "sleep 60; true", "java", "xbrlcsvconverter.jar" });
            var dir = Directory.CreateTempSubdirectory("xbrlcsv").FullName;

            Assert.Throws<Win32Exception>(() =>
                new XbrlCsvValidator(0).Validate("package.zip", "schema.json", "taxonomy.zip", XbrlCsvValidatorConfig.GetBuilder().build(), dir, dir));
            Assert.True(leftover.WaitForExit(5000));
        }
    }
}
