/*
 * Points the app-wide Serilog logger at rolling files in a folder shared by all users, then
 * records details of the operating system and machine. SetupFileLogger must run before
 * LogEnvironment, as App's constructor does; until then, events are discarded.
 */
using System;

using Serilog.Events;
using Serilog;
using System.IO;

using System.Management;

namespace ElviNex.Services
{
    public class FileLogger
    {
        /// <summary>
        /// This is under the common app data folder, not the per-user folder used for settings.
        /// </summary>
        public static string GetLogFolder() { return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "WELRIVEX", "ElviNex", "Logs"); }
        public static void SetupFileLogger() {

            var pathToLogFolder = GetLogFolder();

            // Settings from the app config are read first, then the file sink is added on top. A
            // new file is started each 10 MB; the newest 31 are kept.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.AppSettings()
                .WriteTo.File(pathToLogFolder + "\\elviNexLog.txt", fileSizeLimitBytes: 10000000, rollOnFileSizeLimit: true, retainedFileCountLimit: 31)
                .CreateLogger();

            Log.Information("Starting up.");
        }

        public static void LogEnvironment() {
            Log.Information("Environment OS Version: {string} ", Environment.OSVersion.ToString());
            Log.Information("Operating System Name: {string}", GetOSFriendlyName());
            Log.Information("Operating System Service Pack: {string}", Environment.OSVersion.ServicePack);
            Log.Information("Machine Name: {string}", Environment.MachineName);
            Log.Information("Processors Count: {processorCount}", Environment.ProcessorCount.ToString());
        }

        public static string GetOSFriendlyName()
        {
            // Stays empty if the query returns no rows.
            string result = string.Empty;
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            using ManagementObjectCollection results = searcher.Get();
            foreach (ManagementObject os in results)
            {
                // Only the first row's Caption is used.
                result = os["Caption"].ToString();
                break;
            }
            return result;
        }

    }
}
