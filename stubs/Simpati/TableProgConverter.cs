// Stand-in for Simpati's table-program converter (TabularProgramming). A text program starts with
// header lines `key=value`; its `Profile=` names the profile it runs on. The header check finds
// that profile among the lines of the proginfo file that the driver downloaded from the
// controller. The stand-in cannot check a program's signature, so every program counts as
// unmodified. The conversion writes the controller file `<targetFolder><targetName>.bNN` (NN: the
// chamber index) with the program's lines, and one line in the log file.
using System;
using System.Data;
using System.IO;
using System.Linq;
using StandIn;

namespace TabularProgramming
{
    public static class TableProgConverter
    {
        public static void CheckIfProgramCanRun(string sourceFile, string proginfoFile, ref DataTable header, ref bool headerFound, ref bool isUnmodified)
        {
            header = new DataTable("Header");
            header.Columns.Add("Key");
            header.Columns.Add("Value");
            foreach (var line in File.ReadLines(ProgramFile(sourceFile)).TakeWhile(l => l.Contains("=")))
            {
                var separator = line.IndexOf('=');
                header.Rows.Add(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
            }

            var profile = header.Rows.Cast<DataRow>().Where(r => "Profile".Equals(r["Key"])).Select(r => (string)r["Value"]).FirstOrDefault();
            headerFound = profile != null && File.ReadLines(KeyValueFile.HostPath(proginfoFile)).Any(l => l.Trim() == profile);
            isUnmodified = true;
        }

        public static bool ConvertTextToBFile(int index, string proginfoFile, string sourceFolder, string name, string targetFolder, string targetName, string logFile)
        {
            var target = KeyValueFile.HostPath($"{targetFolder}{targetName}.b{index:00}");
            try
            {
                File.WriteAllLines(target, File.ReadAllLines(ProgramFile(sourceFolder + name)));
                File.AppendAllText(KeyValueFile.HostPath(logFile), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {sourceFolder}{name}.txt -> {target}{Environment.NewLine}");
                return true;
            }
            catch (Exception e)
            {
                File.AppendAllText(KeyValueFile.HostPath(logFile), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {sourceFolder}{name}.txt: {e.Message}{Environment.NewLine}");
                return false;
            }
        }

        /// <summary>The driver names a text program with or without its ".txt".</summary>
        private static string ProgramFile(string sourceFile)
        {
            var path = KeyValueFile.HostPath(sourceFile);
            return File.Exists(path) ? path : path + ".txt";
        }
    }
}
