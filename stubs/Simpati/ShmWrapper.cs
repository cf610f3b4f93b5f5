// Stand-in for Simpati's shared memory (ObriRa.Pos.Shm.Wrapper), file-backed so that a person can
// play Simpati while the driver runs. Under SIMPATI_HOME\INIT:
//   simpati.cNN   the chamber's configuration and shared-memory values, as key=value lines
//   queue.cNN     Simpati's requests to the chamber, one line each (what;index;value)
//   report.cNN    one line per report entry
//   installation  AllPass= and ExitMode=
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using StandIn;

namespace ObriRa.Pos.Shm.Wrapper
{
    public class Installation
    {
        private static KeyValueFile Settings => KeyValueFile.Of(SimpatiSys.InitPath + "installation");

        /// <summary>'1' at position NN-1 for every chamber NN that Simpati has configured.</summary>
        public string GetAnlagenNutzung()
        {
            return new string(Enumerable.Range(1, 99)
                .Select(i => File.Exists(KeyValueFile.HostPath(SimpatiSys.InitPath + $"simpati.c{i:00}")) ? '1' : '0')
                .ToArray());
        }

        public int getAllPass()
        {
            return int.TryParse(Settings["AllPass"], out var value) ? value : 0;
        }

        public int getExitMode()
        {
            return int.TryParse(Settings["ExitMode"], out var value) ? value : 0;
        }
    }

    public class Chamber
    {
        private static readonly object FileLock = new object();
        private readonly KeyValueFile _values;
        private readonly string _queue;
        private readonly string _report;

        public Chamber(ushort index)
        {
            _values = KeyValueFile.Of(SimpatiSys.InitPath + $"simpati.c{index:00}");
            _queue = KeyValueFile.HostPath(SimpatiSys.InitPath + $"queue.c{index:00}");
            _report = KeyValueFile.HostPath(SimpatiSys.InitPath + $"report.c{index:00}");
        }

        #region values

        private string Text(string key) => _values[key] ?? string.Empty;

        private ushort Word(string key) => ushort.TryParse(_values[key], out var value) ? value : (ushort)0;

        private uint Long(string key) => uint.TryParse(_values[key], out var value) ? value : 0;

        private double Number(string key) => double.TryParse(_values[key], NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;

        private bool Flag(string key) => _values[key] == "1" || bool.TryParse(_values[key], out var value) && value;

        /// <summary>An id that Simpati has not set marks an unused channel.</summary>
        private ushort Id(string key) => ushort.TryParse(_values[key], out var value) ? value : (ushort)65535;

        private void Set(string key, object value) => _values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);

        private void SetBits(string key, ushort bits) => Set(key, (ushort)(Word(key) | bits));

        private void DelBits(string key, ushort bits) => Set(key, (ushort)(Word(key) & ~bits));

        /// <summary>The configured error that carries this Simpati error id.</summary>
        private string Error(ushort id)
        {
            for (var i = 1; i <= GetNumErrorsExt(); i++)
            {
                if (Id($"Error[{i}].Id") == id) return $"Error[{i}]";
            }
            return $"Error[id {id}]";
        }

        #endregion

        #region configuration

        /// <summary>The chamber type that Simpati has configured (44444: Simpac).</summary>
        public new int GetType() => Word("Type");

        public void SetComInterface(ushort type, int slot) => Set($"ComInterface[{slot}]", type);

        public string GetTCPIP_Host(int slot) => Text($"TCPIP_Host[{slot}]");

        public void SetTCPIP_Host(string host, int slot) => Set($"TCPIP_Host[{slot}]", host);

        public ushort GetTCPIP_Port(int slot) => Word($"TCPIP_Port[{slot}]");

        public void SetTCPIP_Port(ushort port, int slot) => Set($"TCPIP_Port[{slot}]", port);

        public string GetOrderNo() => Text("OrderNo");

        public void SetOrderNo(string orderNo) => Set("OrderNo", orderNo);

        public string GetLName() => Text("LName");

        public void SetLName(string name) => Set("LName", name);

        public string GetNameUser() => Text("NameUser");

        public string GetPrgPath() => Text("PrgPath");

        public string GetArchivePath() => Text("ArchivePath");

        public ushort GetPowerFailureTime() => Word("PowerFailureTime");

        public void SetPowerFailureTime(ushort minutes) => Set("PowerFailureTime", minutes);

        public double GetPowerFailureDelta() => Number("PowerFailureDelta");

        public void SetPowerFailureDelta(double delta) => Set("PowerFailureDelta", delta);

        public void setWatchdogDriverActive(bool active) => Set("WatchdogDriverActive", active);

        public void setWatchdogDriver(bool alive) => Set("WatchdogDriver", alive);

        public void SetCpuLoad(double load) => Set("CpuLoad", load);

        #endregion

        #region operating mode and state

        public ushort GetOperatingMode() => Word("OperatingMode");

        public void SetOperatingMode(ushort bits) => SetBits("OperatingMode", bits);

        public void DelOperatingMode(ushort bits) => DelBits("OperatingMode", bits);

        public ushort GetOperatingState() => Word("OperatingState");

        public void SetOperatingState(ushort bits) => SetBits("OperatingState", bits);

        public void DelOperatingState(ushort bits) => DelBits("OperatingState", bits);

        #endregion

        #region channels

        public ushort GetNumControllers() => Word("NumControllers");

        public ushort GetControllerId(ushort i) => Id($"Controller[{i}].Id");

        public string GetControllerLName(ushort i) => Text($"Controller[{i}].LName");

        public void setActualValue(ushort i, double value) => Set($"Controller[{i}].ActualValue", value);

        public void setSetpointValue(ushort i, double value) => Set($"Controller[{i}].SetpointValue", value);

        public void SetControllerAlarmMin(ushort i, double value) => Set($"Controller[{i}].AlarmMin", value);

        public void SetControllerAlarmMax(ushort i, double value) => Set($"Controller[{i}].AlarmMax", value);

        public void SetControllerWarnMin(ushort i, double value) => Set($"Controller[{i}].WarnMin", value);

        public void SetControllerWarnMax(ushort i, double value) => Set($"Controller[{i}].WarnMax", value);

        public ushort GetNumAnalogOuts() => Word("NumAnalogOuts");

        public ushort GetAnalogOutputId(ushort i) => Id($"AnalogOutput[{i}].Id");

        public string GetAnalogOutputLName(ushort i) => Text($"AnalogOutput[{i}].LName");

        public void SetAnalogOutputValue(ushort i, double value) => Set($"AnalogOutput[{i}].Value", value);

        public ushort GetNumAnalogIns() => Word("NumAnalogIns");

        public ushort GetNumAnalogInIntern() => Word("NumAnalogInIntern");

        public ushort GetAnalogInputId(ushort i) => Id($"AnalogInput[{i}].Id");

        public string GetAnalogInputLName(ushort i) => Text($"AnalogInput[{i}].LName");

        public double GetAnalogInputValue(ushort i) => Number($"AnalogInput[{i}].Value");

        public void SetAnalogInputValue(ushort i, double value) => Set($"AnalogInput[{i}].Value", value);

        public void SetAnalogInputAlarmMin(ushort i, double value) => Set($"AnalogInput[{i}].AlarmMin", value);

        public void SetAnalogInputAlarmMax(ushort i, double value) => Set($"AnalogInput[{i}].AlarmMax", value);

        public void SetAnalogInputWarnMin(ushort i, double value) => Set($"AnalogInput[{i}].WarnMin", value);

        public void SetAnalogInputWarnMax(ushort i, double value) => Set($"AnalogInput[{i}].WarnMax", value);

        public ushort GetNumCounters() => Word("NumCounters");

        public ushort GetCounterId(ushort i) => Id($"Counter[{i}].Id");

        public string GetCounterLName(ushort i) => Text($"Counter[{i}].LName");

        public void SetCounter(ushort i, double value) => Set($"Counter[{i}].Value", value);

        public void SetCounterAlarmMin(ushort i, double value) => Set($"Counter[{i}].AlarmMin", value);

        public void SetCounterAlarmMax(ushort i, double value) => Set($"Counter[{i}].AlarmMax", value);

        public ushort GetNumDigitalOuts() => Word("NumDigitalOuts");

        public ushort GetDO_Id(ushort i) => GetDigitalOutputId(i);

        public ushort GetDigitalOutputId(ushort i) => Id($"DigitalOutput[{i}].Id");

        public void SetDigitalOutputId(ushort i, ushort id) => Set($"DigitalOutput[{i}].Id", id);

        public string GetDigitalOutputLName(ushort i) => Text($"DigitalOutput[{i}].LName");

        public bool GetDigitalOutputValue(ushort i) => Flag($"DigitalOutput[{i}].Value");

        public void SetDigitalOutputValue(ushort i, int value) => Set($"DigitalOutput[{i}].Value", value);

        public ushort GetNumDigitalIns() => Word("NumDigitalIns");

        public ushort GetDI_Id(ushort i) => Id($"DigitalInput[{i}].Id");

        public void SetDigitalInValue(ushort i, int value) => Set($"DigitalInput[{i}].Value", value);

        public ushort GetNumErrorsExt() => Word("NumErrorsExt");

        public ushort GetErrorId(ushort i) => Id($"Error[{i}].Id");

        public void SetErrorStatus(ushort i, bool active) => Set($"Error[{i}].Status", active);

        public bool GetErrorStatusById(ushort id) => Flag(Error(id) + ".Status");

        public void SetErrorStatusById(ushort id, bool active) => Set(Error(id) + ".Status", active);

        public string GetMSG_TextById(ushort id) => Text(Error(id) + ".Text");

        public void SetMSG_TextById(ushort id, string text) => Set(Error(id) + ".Text", text);

        #endregion

        #region automatic programs (ZPG)

        public ushort GetZpgPrgMode() => Word("ZpgPrgMode");

        public void DelZpgPrgMode(ushort bits) => DelBits("ZpgPrgMode", bits);

        public string GetZpgPrgDownName() => Text("ZpgPrgDownName");

        public ushort GetZpgDownPrgNumber() => Word("ZpgDownPrgNumber");

        public string GetZpgPrgName() => Text("ZpgPrgName");

        public void SetZpgPrgName(string name) => Set("ZpgPrgName", name);

        public void SetZpgNameStopper(string name) => Set("ZpgNameStopper", name);

        public ushort GetZpgPrgNum(int slot) => Word($"ZpgPrgNum[{slot}]");

        public void SetZpgPrgNum(ushort number, int slot) => Set($"ZpgPrgNum[{slot}]", number);

        public uint GetZpgForerunTime() => Long("ZpgForerunTime");

        public void SetZpgForerunTime(uint seconds) => Set("ZpgForerunTime", seconds);

        public void SetZpgForerunStep(ushort step) => Set("ZpgForerunStep", step);

        public ushort GetZpgTotalLoops(int slot) => Word($"ZpgTotalLoops[{slot}]");

        public void SetZpgTotalLoops(ushort loops, int slot) => Set($"ZpgTotalLoops[{slot}]", loops);

        public void SetZpgActLoops(ushort loops, int slot) => Set($"ZpgActLoops[{slot}]", loops);

        public void SetZpgPrgActLoopMode(ushort mode, int slot) => Set($"ZpgPrgActLoopMode[{slot}]", mode);

        public void SetZpgPrgActLine(ushort line, int slot) => Set($"ZpgPrgActLine[{slot}]", line);

        public void SetZpgPrgActLineTime(uint seconds, int slot) => Set($"ZpgPrgActLineTime[{slot}]", seconds);

        public void SetZpgPrgTimeActive(double seconds, int slot) => Set($"ZpgPrgTimeActive[{slot}]", seconds);

        public void SetZpgPrgTimeTotal(double seconds, int slot) => Set($"ZpgPrgTimeTotal[{slot}]", seconds);

        public uint GetZpgTimeStart() => Long("ZpgTimeStart");

        public void SetZpgTimeStart(uint unixTime) => Set("ZpgTimeStart", unixTime);

        public void SetZpgTimeStop(uint unixTime) => Set("ZpgTimeStop", unixTime);

        public void SetMaxDownPrg(char name) => Set("MaxDownPrg", name);

        public void SetMaxUpPrg(char name) => Set("MaxUpPrg", name);

        public ushort GetZpgPrgCount() => Word("ZpgCountPrg");

        public void SetZpgCountPrg(ushort count) => Set("ZpgCountPrg", count);

        public bool GetZpgPrgUsed(ushort i) => Flag($"ZpgPrg[{i}].Used");

        public void SetZpgPrgUsed(ushort i, bool used) => Set($"ZpgPrg[{i}].Used", used);

        public string GetZpgPrgListName(ushort i) => Text($"ZpgPrg[{i}].ListName");

        public void SetZpgPrgListName(ushort i, string name) => Set($"ZpgPrg[{i}].ListName", name);

        public ushort GetZpgPrgListSteps(ushort i) => Word($"ZpgPrg[{i}].ListSteps");

        public void SetZpgPrgListSteps(ushort i, ushort steps) => Set($"ZpgPrg[{i}].ListSteps", steps);

        #endregion

        #region queue and report

        /// <summary>Takes Simpati's oldest request; "-" when there is none.</summary>
        public string ReadQueueString()
        {
            lock (FileLock)
            {
                if (!File.Exists(_queue)) return "-";
                var lines = File.ReadAllLines(_queue).Where(l => l.Trim().Length > 0).ToList();
                if (lines.Count == 0) return "-";
                File.WriteAllLines(_queue, lines.Skip(1));
                return lines[0].Trim();
            }
        }

        public void WriteReportEntry(string text)
        {
            WriteReportEntry(text, 0);
        }

        public void WriteReportEntry(string text, int kind)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss};{kind};{text.Replace("\r", string.Empty).Replace('\n', ' ')}";
            lock (FileLock)
            {
                File.AppendAllText(_report, line + Environment.NewLine);
            }
        }

        #endregion
    }
}
