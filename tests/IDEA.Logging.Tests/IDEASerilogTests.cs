/*
 * Tests check how IDEASerilog writes, reads and applies serilog.json in a folder, and how it sets
 * the LOGDIR environment variable. Each test makes a fresh temporary folder and calls the static
 * API directly, then checks the files on disk and the environment. The logging test reads the file
 * output back after flushing. Parallel runs are turned off because every test here changes the
 * same process-wide state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Serilog;
using Xunit;

// The tests share the static Log.Logger and the LOGDIR variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IDEA.Logging.Tests
{
    public class IDEASerilogTests
    {
        /// <summary>
        /// Each call creates a new uniquely named temp folder, so no test sees another's
        /// serilog.json. The folders are not deleted afterwards.
        /// </summary>
        private static string NewFolder() => Directory.CreateTempSubdirectory("idea-logging-").FullName;

        [Fact]
        public void CreateDefaultJson_KeepsExistingFileUnlessToldToOverwrite()
        {
            string dir = NewFolder();
            string file = Path.Combine(dir, "serilog.json");

            IDEASerilog.CreateDefaultJson(dir);
            Assert.Equal(IDEASerilog.JSON, File.ReadAllText(file));

            File.WriteAllText(file, "custom");
            // Passing true leaves an existing file as it is. Passing false, as in the next step,
            // overwrites it with the default JSON.
            IDEASerilog.CreateDefaultJson(dir, true);
            Assert.Equal("custom", File.ReadAllText(file));

            IDEASerilog.CreateDefaultJson(dir, false);
            Assert.Equal(IDEASerilog.JSON, File.ReadAllText(file));
        }

        [Fact]
        public void GetSerilogConfig_ReadsFileAndSetsLogDirToAppDataFolder()
        {
            string dir = NewFolder();
            IDEASerilog.CreateDefaultJson(dir);

            var config = IDEASerilog.GetSerilogConfig(dir);

            Assert.Equal("iDEAApp", config["Serilog:Properties:Application"]);
            // LOGDIR is read only after GetSerilogConfig returns, so this test expects that call
            // to set the variable and to create the folder it names.
            string logDir = Environment.GetEnvironmentVariable("LOGDIR");
            Assert.EndsWith(Path.Combine("iDEA", Process.GetCurrentProcess().ProcessName), logDir);
            Assert.True(Directory.Exists(logDir));
        }

        [Fact]
        public void GetSerilogConfig_ThrowsWhenFileIsMissing()
        {
            Assert.Throws<FileNotFoundException>(() => IDEASerilog.GetSerilogConfig(NewFolder()));
        }

        [Fact]
        public void InitializeSerilog_WritesDefaultFileAndLogsToFileUnderLogDir()
        {
            string dir = NewFolder();
            string marker = Guid.NewGuid().ToString();

            IDEASerilog.InitializeSerilog(dir);
            Log.Information("Test event {Marker}", marker);
            // The logger is flushed and closed before the files are read, so the event is on disk
            // when the test looks for it.
            Log.CloseAndFlush();

            Assert.True(File.Exists(Path.Combine(dir, "serilog.json")));
            string logs = Path.Combine(Environment.GetEnvironmentVariable("LOGDIR"), "logs");
            // Single fails unless exactly one line holds the marker. The new GUID keeps the marker
            // unique even if earlier runs left log files in the same folder.
            string line = Directory.GetFiles(logs, "log-verbose*.log")
                .SelectMany(File.ReadLines)
                .Single(l => l.Contains(marker));
            Assert.Contains("INF] Test event", line);
            foreach (string property in new[] { "MachineName", "ProcessId", "ThreadId" })
            {
                Assert.Contains($"\"{property}\":", line);
            }
            Assert.Contains("\"Application\":\"iDEAApp\"", line);
        }

        [Fact]
        public void InitializeSerilog_ReplacesBrokenFileWithDefault()
        {
            string dir = NewFolder();
            string file = Path.Combine(dir, "serilog.json");
            // This content is not valid JSON, so the test checks that initialization puts the
            // default JSON back in its place.
            File.WriteAllText(file, "{ broken");

            IDEASerilog.InitializeSerilog(dir);
            Log.CloseAndFlush();

            Assert.Equal(IDEASerilog.JSON, File.ReadAllText(file));
        }
    }
}
