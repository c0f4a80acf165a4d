using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XbrlConverter.XbrlCsv;
using Xunit;

namespace XbrlConverter.Tests.XbrlCsv
{
    /// <summary>
    /// The xBRL-CSV check as the program runs it: XbrlCsvValidator starts the checker
    /// (stubs/xbrlcsvconverter, built here into a temp folder with jdk/bin/java) and polls it
    /// until it reports the end. A package's faults are checked through the program's
    /// dialog (PanelsTests); here a stop and the check after it.
    /// </summary>
    public class XbrlCsvCheckTests
    {
        private const string Metadata = @"{""documentInfo"": {""documentType"": ""https://xbrl.org/2021/xbrl-csv""},
            ""tableTemplates"": {""facts"": {""columns"": {""period"": {}, ""revenue"": {""dimensions"": {""concept"": ""ex:Revenue""}}, ""name"": {}}}},
            ""tables"": {""y2024"": {""template"": ""facts"", ""url"": ""y2024.csv""}, ""y2023"": {""template"": ""facts"", ""url"": ""../data/y2023.csv""}";

        private static readonly Lazy<string> WorkDir = new Lazy<string>(() =>
        {
            var dir = Directory.CreateTempSubdirectory("xbrlcsv").FullName;
            var build = Process.Start("bash", new[] { TestData.Path("..", "..", "stubs", "xbrlcsvconverter", "build.sh"), dir });
            build.WaitForExit();
            Assert.Equal(0, build.ExitCode);
            return dir;
        });

        [Fact]
        public void Check_StoppedBeforeItStarts_EndsAndTheNextCheckRuns()
        {
            var entries = new[] { ("rep/reports/report.json", Metadata + "}}"), ("rep/reports/y2024.csv", "period,revenue,name\n"), ("rep/data/y2023.csv", "period,revenue,name\n") };
            var validator = new XbrlCsvValidator(TestData.FreePort());
            // Stop is pressed while Validate still waits to start the check: as soon as the checker answers.
            var stop = Task.Run(() =>
            {
                while (!validator.GetProgress().ContinueWith(t => t.IsCompletedSuccessfully).Result) Thread.Sleep(10);
                validator.StopValidation().Wait();
            });
            try
            {
                Check(validator, entries);
                // The next check kills the stopped checker and starts its own, whose records are handed on.
                Assert.NotEmpty(Check(validator, entries));
            }
            finally
            {
                validator.KillValidationProcess();
            }
        }

        /// <summary>Runs the check of a package made of the given entries to CHECK_FINISHED and gives the records before it; the checker stays up as it does in the program.</summary>
        private static List<LogRecord> Check(XbrlCsvValidator validator, params (string name, string text)[] entries)
        {
            var dir = Directory.CreateTempSubdirectory("xbrlcsv").FullName;
            var package = Path.Combine(dir, "package.zip");
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
                foreach (var (name, text) in entries)
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write(text);
            var schema = Path.Combine(dir, "schema.json");
            File.WriteAllText(schema, "{\"$schema\": \"http://json-schema.org/draft-07/schema#\", \"type\": \"object\"}");

            validator.Validate(package, schema, TestData.Path("taxonomy.zip"), XbrlCsvValidatorConfig.GetBuilder().build(), WorkDir.Value, dir);
            Assert.True(validator.ReceiveLogRecords().Wait(TimeSpan.FromSeconds(60)));
            var records = validator.Log.ToList();
            Assert.Same(LogRecord.CHECK_FINISHED_LOG_RECORD, records.Last());
            return records.Take(records.Count - 1).ToList();
        }
    }
}
