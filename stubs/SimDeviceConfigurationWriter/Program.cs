// Stand-in for Simpati's tool SimDeviceConfigurationWriter.exe, which the setup scan starts from
// Simpati's SYS folder with the arguments: host port NN initFolder [name measureFolder programFolder].
// It writes initFolder\simpati.cNN in the Simpati stand-in's format: chamber type 44444 (Simpac),
// host, port, name, folders, and the chamber's channels as the controller's variables
// (SIMPAC_DEVICES\<host>\variables) count and name them.
// Exit codes: 0 written, -1 no controller, -2 index not 01-99, -3 the file exists, -5 not written.
using System;
using System.IO;
using StandIn;

internal static class Program
{
    private static int Main(string[] args)
    {
        var device = args.Length < 4 ? null : Path.Combine(KeyValueFile.SettingFolder("SIMPAC_DEVICES"), args[0]);
        if (device == null || !Directory.Exists(device)) return -1;
        if (!int.TryParse(args[2], out var index) || index < 1 || index > 99) return -2;
        var fileName = Path.Combine(KeyValueFile.HostPath(args[3]), $"simpati.c{index:00}");
        if (File.Exists(fileName)) return -3;

        try
        {
            var variables = KeyValueFile.Of(Path.Combine(device, "variables"));
            var configuration = KeyValueFile.Of(fileName);
            int Count(string name) => int.TryParse(variables[$"HMI.{name}_NumAct"], out var count) ? count : 0;
            string Name(string name, int i) => variables[$"HMI.{name}[{i}].Name"] ?? $"{name} {i}";
            string Folder(int i) => args.Length > i ? args[i].TrimEnd('\\', '/') + "\\" : string.Empty;

            configuration["Type"] = "44444";
            configuration["TCPIP_Host[0]"] = args[0];
            configuration["TCPIP_Port[0]"] = args[1];
            configuration["OrderNo"] = variables["HMI.ChbInfo.EquipmNo"] ?? string.Empty;
            configuration["LName"] = args.Length > 4 && args[4].Length > 0 ? args[4] : args[0];
            configuration["ArchivePath"] = Folder(5);
            configuration["PrgPath"] = Folder(6);

            void Channels(string number, string channel, string name)
            {
                configuration[number] = Count(name).ToString();
                for (var i = 1; i <= Count(name); i++)
                {
                    configuration[$"{channel}[{i}].Id"] = i.ToString();
                    configuration[$"{channel}[{i}].LName"] = Name(name, i);
                }
            }
            Channels("NumControllers", "Controller", "CV");
            Channels("NumAnalogOuts", "AnalogOutput", "SV");
            Channels("NumAnalogIns", "AnalogInput", "MV");
            configuration["NumAnalogInIntern"] = Count("MV").ToString();
            Channels("NumCounters", "Counter", "CT");

            // Output 1 starts the chamber; the digital inputs repeat the outputs before the
            // controller's own inputs.
            var outputs = Count("DO") + 1;
            configuration["NumDigitalOuts"] = outputs.ToString();
            configuration["NumDigitalIns"] = (outputs + Count("DI")).ToString();
            for (var i = 1; i <= outputs + Count("DI"); i++)
            {
                if (i <= outputs)
                {
                    configuration[$"DigitalOutput[{i}].Id"] = i.ToString();
                    configuration[$"DigitalOutput[{i}].LName"] = i == 1 ? "Chamber" : Name("DO", i - 1);
                }
                configuration[$"DigitalInput[{i}].Id"] = i.ToString();
            }

            configuration["NumErrorsExt"] = Count("MS").ToString();
            for (var i = 1; i <= Count("MS"); i++)
            {
                configuration[$"Error[{i}].Id"] = i.ToString();
                configuration[$"Error[{i}].Text"] = variables[$"HMI.MS[{i}].Text"] ?? $"Message {i}";
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return -5;
        }
    }
}
