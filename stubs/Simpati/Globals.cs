// Stand-in for Simpati's globals library (ObriRa.DALNOLOR.Simpati.Lib.Globals): the installation
// folders, taken from the setting SIMPATI_HOME (default: the working folder), the licence count,
// and the logger, which writes each line with its time and level to standard output.
using System;
using System.IO;
using StandIn;

namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public static class SimpatiSys
    {
        private static string Home => KeyValueFile.SettingFolder("SIMPATI_HOME");

        public static string SystemPath => Path.Combine(Home, "SYS") + "\\";

        public static string InitPath => Path.Combine(Home, "INIT") + "\\";

        public static string ProgramPoolPath => Path.Combine(Home, "PROGPOOL") + "\\";

        /// <summary>Stands in for Simpati's licence count: this stand-in holds no licence.</summary>
        public static int Licences => 0;
    }
}

namespace ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Warning,
        Error,
        Write,
        Failure
    }

    public enum ThreadContextProperties
    {
        IpAddressOrHostname
    }

    public static class Logger
    {
        [ThreadStatic]
        private static string _ipAddressOrHostname;

        public static void SetThreadContextProperty(ThreadContextProperties property, string value)
        {
            _ipAddressOrHostname = value;
        }

        public static void Log(LogLevel level, string message)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-7} [{2}] {3}", DateTime.Now, level, _ipAddressOrHostname, message);
        }

        public static void Log(Exception exception)
        {
            Log(LogLevel.Error, exception.ToString());
        }

        public static void Log(Exception exception, string context)
        {
            Log(LogLevel.Error, context + ": " + exception);
        }
    }
}
