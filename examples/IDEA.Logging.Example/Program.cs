using System;
using IDEA.Logging;
using Serilog;

namespace IDEA.Logging.Example
{
    /// <summary>
    /// Sets up logging the way an application does, then logs a few events.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Uses the folder given as the first argument for <c>serilog.json</c>, else the app-data folder.
        /// </summary>
        /// <param name="args">Optional folder holding <c>serilog.json</c>.</param>
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                IDEASerilog.InitializeSerilog(args[0]);
            }
            else
            {
                IDEASerilog.InitializeSerilog();
            }

            Log.Information("Example started at {Time}", DateTime.Now);
            var order = new { Id = 42, Customer = "ACME", Lines = new[] { "bolt", "nut" } };
            // The @ makes Serilog store the object's properties as structured data instead of its
            // ToString text.
            Log.Debug("Processing order {@Order}", order);
            // LOGDIR is read here because logging setup sets it.
            Log.Warning("Log directory is {LogDir}", Environment.GetEnvironmentVariable("LOGDIR"));
            // Flushes buffered sinks before exit, or the last events may never reach disk.
            Log.CloseAndFlush();
        }
    }
}
