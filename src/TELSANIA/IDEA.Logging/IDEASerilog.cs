using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace IDEA.Logging
{
    /// <summary>
    /// Helper methods for configuring Serilog logging.
    /// </summary>
    public static class IDEASerilog
    {
        /// <summary>
        /// Default Serilog configuration written to <c>serilog.json</c>.
        /// </summary>
        public const string JSON =
"""
{
  "Serilog": {
    "Using": [ "Serilog.Sinks.Console", "Serilog.Sinks.File" ],
    "Enrich": [ "FromLogContext", "WithMachineName", "WithProcessId", "WithThreadId" ],
    "MinimumLevel": "Verbose",
    "WriteTo": [
      {
        "Name": "Console"
      },
      {
        "Name": "File",
        "Args": {
          "path": "%LOGDIR%/logs/log-verbose.log",
          "shared": true,
          "rollingInterval": "Day",
          "restrictedToMinimumLevel": "Verbose",
          "retainedFileCountLimit": "10",
          "rollOnFileSizeLimit": true,
          "fileSizeLimitBytes": 5000000,
          "outputTemplate": "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj} {Properties:j}{NewLine}{Exception}"
        }
      }           
    ],
    "Destructure": [
      {
        "Name": "ToMaximumDepth",
        "Args": { "maximumDestructuringDepth": 4 }
      },
      {
        "Name": "ToMaximumStringLength",
        "Args": { "maximumStringLength": 300 }
      },
      {
        "Name": "ToMaximumCollectionCount",
        "Args": { "maximumCollectionCount": 10 }
      }
    ],
    "Properties": {
      "Application": "iDEAApp"
    }
  }
}

""";

        private const string SETTINGSFILEPATH = "serilog.json";
        /// <summary>
        /// Must match the %LOGDIR% placeholder in the file path of JSON.
        /// </summary>
        private const string LOG_DIRECTORY = "LOGDIR";

        /// <summary>
        /// Loads the Serilog configuration from the specified directory.
        /// </summary>
        /// <param name="basePath">Path containing the configuration file.</param>
        /// <returns>An <see cref="IConfigurationRoot"/> instance.</returns>
        public static IConfigurationRoot GetSerilogConfig(string basePath)
        {
            // The default JSON's file path uses %LOGDIR%, so this must be set before the
            // configuration is read. It always points at the user config directory, even when
            // basePath differs, and it is set process-wide.
            Environment.SetEnvironmentVariable(LOG_DIRECTORY, SerilogAppData.GetConfigDir());

            Console.WriteLine("Serilog Base path: {0}", basePath);
            // With optional: false, a missing serilog.json throws here rather than yielding an
            // empty configuration.
            return new ConfigurationBuilder()
                .SetBasePath(basePath)
                .AddJsonFile(SETTINGSFILEPATH, optional: false, reloadOnChange: true)
                .Build();
        }

        /// <summary>
        /// Loads the Serilog configuration from the default application data directory.
        /// </summary>
        /// <returns>An <see cref="IConfigurationRoot"/> instance.</returns>
        public static IConfigurationRoot GetSerilogConfig()
        {
            // GetConfigDir creates the directory, so only serilog.json itself can be missing here.
            return GetSerilogConfig(SerilogAppData.GetConfigDir());
        }

        /// <summary>
        /// Creates the default <c>serilog.json</c> file.
        /// </summary>
        /// <param name="path">Directory where the file should be created.</param>
        /// <param name="checkIfExists">When true the file is not overwritten if it already exists.</param>
        public static void CreateDefaultJson(string path, bool checkIfExists = true)
        {
            string fullpath = Path.Combine(path, SETTINGSFILEPATH);

            // With checkIfExists, an existing file is kept untouched even if its contents are
            // invalid.
            if (checkIfExists && File.Exists(fullpath))
            {
                return;
            }

            // The directory is not created here, so a custom path must already exist. The default
            // limits cap file logs at about 10 files × 5,000,000 bytes ≈ 50 MB.
            File.WriteAllText(fullpath, JSON);
        }

        /// <summary>
        /// Creates the default <c>serilog.json</c> in the application's data directory.
        /// </summary>
        public static void CreateDefaultJson()
        {
            CreateDefaultJson(SerilogAppData.GetConfigDir(), true);
        }

        /// <summary>
        /// Creates the global Serilog logger using the specified configuration directory.
        /// </summary>
        /// <param name="basePath">Path containing <c>serilog.json</c>.</param>
        private static void CreateLogger(string basePath)
        {
            // This replaces the process-wide static logger used by every Log.* call.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(GetSerilogConfig(basePath))
                .CreateLogger();
        }

        /// <summary>
        /// Initializes Serilog using the specified configuration directory. If the
        /// configuration file is invalid a default file will be created.
        /// </summary>
        /// <param name="basePath">Directory containing <c>serilog.json</c>.</param>
        public static void InitializeSerilog(string basePath)
        {
            // Ensure default file exists but do not overwrite
            CreateDefaultJson(basePath, true);
            // Only InvalidDataException triggers the reset. A malformed serilog.json surfaces as
            // that type from the file configuration provider; any other exception propagates
            // unchanged.
            try
            {
                CreateLogger(basePath);
            }
            catch (InvalidDataException)
            {
                // File may be present but invalid so overwrite it with default
                CreateDefaultJson(basePath, false);
                // A second failure propagates, since there is no further retry.
                CreateLogger(basePath);
            }
        }

        /// <summary>
        /// Initializes Serilog using the default application configuration folder.
        /// </summary>
        public static void InitializeSerilog()
        {
            InitializeSerilog(SerilogAppData.GetConfigDir());
        }
    }

    /// <summary>
    /// Provides access to the Serilog configuration directory under the current user's profile.
    /// </summary>
    internal static class SerilogAppData
    {
        /// <summary>
        /// Application data directory used for Serilog configuration.
        /// </summary>
        private static readonly string _appDataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
            "iDEA", Process.GetCurrentProcess().ProcessName);

        /// <summary>
        /// Gets the configuration directory, creating it if it does not exist.
        /// </summary>
        /// <returns>Path to the configuration directory.</returns>
        public static string GetConfigDir()
        {
            if (!Directory.Exists(_appDataDir))
            {
                Directory.CreateDirectory(_appDataDir);
            }

            return _appDataDir;
        }

        /// <summary>
        /// Gets the full path to the specified file within the configuration directory.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <returns>Full path to the file.</returns>
        public static string GetFilename(string filename)
        {
            // As a side effect, this creates the config directory if it is absent.
            return Path.Combine(GetConfigDir(), filename);
        }
    }
}
