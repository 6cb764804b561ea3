/*
 * Hands folders to an external pvPlayer process and limits this application to one instance. When
 * no pvPlayer process exists, OpenFolderInPlayer starts the player with an --address argument.
 * Otherwise it sends the path over a named pipe and brings the player to the front.
 * GetPVPlayerPath looks for the executable in the parent of the application's folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ElviNex.Services.PVPlayerPipeClient
{
    class PVPlayerClient
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        static bool IsPlayerRunning()
        {
            return Process.GetProcessesByName("pvPlayer").Any();
        }
        public static string GetPVPlayerPath()
        {
            string path;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Looks for the player in the parent of the application's own folder; with no
                // parent, First gets null and throws ArgumentNullException.
                FileInfo f = (dir.Parent?.GetFiles("pvPlayer.exe")).First();
                path = f.FullName;
            }
            catch (ArgumentNullException e)
            {
                Serilog.Log.Error(e, "Unable to find Player executable.");
                // Both failures are logged and fall back to a fixed relative path.
                path = "..//pvPlayer.exe";
            }
            catch (InvalidOperationException e)
            {
                Serilog.Log.Error(e, "Unable to find Player executable.");
                path = "..//pvPlayer.exe";
            }
            
            return path;
        }

        public static void OpenFolderInPlayer(string folder)
        {
            // Only the process name is checked, so any running "pvPlayer" process gets the pipe
            // message instead of a new launch.
            if (!IsPlayerRunning()) {
                Process.Start(new ProcessStartInfo()
                {
                    Arguments = $"--address \"{folder}\"",
                    FileName = GetPVPlayerPath()
                });
            }
            else {
                try { 
                    SendOpenFolderCommand(folder);
                    
                } catch (Exception e)
                {
                    // The escaped braces leave the literal template "{path}", which Serilog fills
                    // with folder.
                    Serilog.Log.Error(e, $"Could not open path {{path}}", folder);
                }
                
            }
        }
        public static void SendOpenFolderCommand(string folder)
        {
            using NamedPipeServerStream pipeServer = new NamedPipeServerStream($"pvplayer_pipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte);
            pipeServer.WaitForConnection();
            // UTF-16 text ended by a NUL character, so "C:\a" becomes 5 characters and 10 bytes.
            var bytes = Encoding.Unicode.GetBytes($"{folder}\0");
            pipeServer.Write(bytes, 0, bytes.Length);
            pipeServer.Close();

            var res = Process.GetProcessesByName("pvPlayer");
            if (res.Length > 0)
            {
                // The first pvPlayer process found is raised; its handle may be zero if it has no
                // main window.
                SetForegroundWindow(res[0].MainWindowHandle);
            }
        }

        public static void EnsureSingleInstance()
        {
            Process[] res = Process.GetProcessesByName("ElviNex");
            // When another ElviNex process exists, the earliest-started one is focused and this
            // process exits with code 0.
            if (res.Length > 1)
            {
                var process = res.OrderBy(p => p.StartTime)
                    .FirstOrDefault();
                if (process != null)
                {
                    SetForegroundWindow(process.MainWindowHandle);
                }
                Environment.Exit(0);
            }
        }
    }
}
