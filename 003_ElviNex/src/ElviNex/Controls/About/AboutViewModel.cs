using System.Reflection;
using Caliburn.Micro;

namespace ElviNex.Controls.About
{
    /// <summary>
    /// The program's name and version, shown from the shell's About button.
    /// </summary>
    public class AboutViewModel : Screen
    {
        private readonly AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();

        public AboutViewModel()
        {
            DisplayName = "About";
        }

        public string ProgramName => assemblyName.Name;

        public string Version => assemblyName.Version.ToString();
    }
}
