using DefLogs;
using DNA.Utils;
using System.Reflection;

namespace DNA
{
    /// <summary>
    /// Describes the running program as a Windows service and registers it with the service manager.
    /// </summary>
    public class ServiceHelper
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }

        private static ServiceHelper _Default;
        public static ServiceHelper Default
        {
            get
            {
                if (_Default == null)
                {
                    var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                    var name = assembly.GetName().Name;
                    _Default = new ServiceHelper
                    {
                        ServiceName = name,
                        DisplayName = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? name
                    };
                }
                return _Default;
            }
        }

        /// <summary>
        /// Registers the running executable under Default's names with sc create, or removes it
        /// with sc delete.
        /// </summary>
        public static void AutoInstall(bool uninstall = false)
        {
            var name = Default.ServiceName;
            var command = uninstall
                ? $"sc delete \"{name}\""
                : $"sc create \"{name}\" binPath= \"{Assembly.GetEntryAssembly().Location}\" DisplayName= \"{Default.DisplayName}\" start= auto";
            var exitCode = Proc.CmdRunWait(command);
            var action = uninstall ? "Uninstall" : "Install";
            if (exitCode == 0)
                Log.O($"{action} of service ^4{name}^ succeeded.");
            else
                Log.E($"{action} of service {name} failed: sc exited with {exitCode}.");
        }
    }
}
