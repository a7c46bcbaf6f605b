// Stand-in for Crestron's SDK (the control system's host library, served by no registry here):
// the console of the control system, with only the members that the driver uses.
using System;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        /// <summary>The environment variable that gives the OS version the `version` command reports.</summary>
        public const string OsVersionSetting = "CRESTRON_OS_VERSION";

        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>Answers `version` from the setting; false when the setting is absent or for any other command.</summary>
        public static bool SendControlSystemCommand(string command, ref string reply)
        {
            string version = Environment.GetEnvironmentVariable(OsVersionSetting);
            if (command != "version" || string.IsNullOrEmpty(version))
                return false;
            reply = "OS Version: " + version;
            return true;
        }
    }
}
