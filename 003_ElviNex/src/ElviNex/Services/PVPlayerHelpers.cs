/*
 * Reports whether any process named pvPlayer is running; the name is matched without the .exe
 * extension.
 */
using Newtonsoft.Json;
using System.Diagnostics;
using System.Linq;
using Serilog;
using Serilog.Events;
using System.Management;

namespace ElviNex.Services
{
    public class PVPlayerHelpers
    {


        public static bool IsPlayerRunning()
        {
           return   Process.GetProcessesByName("pvPlayer").Any();           
        }

    }
}
