/*
 * Configures a rolling file logger when the app is constructed. At startup it reads the
 * -backupFolder= and -currentFolder= arguments and passes each folder that exists to the main
 * window before showing it. Unhandled dispatcher exceptions are written to the same log.
 */
using Serilog;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace DordeDor
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public App()
		{
			// The log file sits beside the executable and rolls daily or at 1 GiB (1024*1024*1024
			// bytes), with 31 files kept.
			Log.Logger = new LoggerConfiguration()
						.WriteTo.File(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"exporter.log.txt"), fileSizeLimitBytes: 1024 * 1024 * 1024, rollOnFileSizeLimit: true, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31)
						.CreateLogger();
			Log.Information("Exporter started.");
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			string DefaultLeftPlaybackFolder = "";
			string DefaultRightPlaybackFolder = "";
			MainWindow mainWindow = new MainWindow();
			if (e.Args != null)
			{
				Log.Information("Started with arguments: {Args}", e.Args);
				// Unrecognised arguments are ignored, and when a flag repeats, its last value
				// wins.
				foreach (string arg in e.Args)
				{
					if (arg.StartsWith("-backupFolder="))
					{
						DefaultRightPlaybackFolder = arg.Replace("-backupFolder=", "");
					}
					else if (arg.StartsWith("-currentFolder="))
					{
						DefaultLeftPlaybackFolder = arg.Replace("-currentFolder=", "");
					}
				}

				// Empty or nonexistent paths fail Directory.Exists, so the window keeps its own
				// defaults.
				if (Directory.Exists(DefaultRightPlaybackFolder))
					mainWindow.DefaultSaveDirectory = DefaultRightPlaybackFolder;
				if (Directory.Exists(DefaultLeftPlaybackFolder))
					mainWindow.CheckForVideo(DefaultLeftPlaybackFolder);
			}
			mainWindow.Show();
		}

		private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// This only logs the exception and leaves Handled unchanged.
			Log.Error(e?.Exception, "Unhandled exception in app.");
		}
	}
}
