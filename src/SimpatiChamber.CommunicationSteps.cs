using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal partial class SimpatiChamber : IComparable
    {
        /// <summary>
        /// A master file that is not refreshed for two refresh periods (the communication loop
        /// refreshes it every 180 s) belongs to a Simpati that no longer runs.
        /// </summary>
        private static readonly TimeSpan SimpatiMasterTimeout = new TimeSpan(0, 0, 360);

        #region Communication thread

        public void StartCommunication()
        {
            _comThread = new Thread(Communication) { IsBackground = true, Name = "Communication " + SimpatiIndex.ToString("00") };
            _comThread.Start();
        }

        /// <summary>
        /// Ends the running loop through CommunicationRestartProcessRunning, waits for it as DoExit
        /// does, and starts a new one, which keeps Simpati's queue and clears the flag.
        /// </summary>
        public void RestartCommunication()
        {
            Logger.Log(LogLevel.Warning, "Restart communication-thread for " + _ipAddressOrHostnameConfiguration);
            CommunicationRestartProcessRunning = true;
            if (_comThread != null && !_comThread.Join(5000))
            {
                _comThread.Abort();
                Logger.Log(LogLevel.Info, "RestartCommunication - Thread killed for chamber: " + SimpatiIndex);
            }

            NumRestarts++;
            LastCommunicationRestart = DateTime.UtcNow;
            var restart = Resources.MSG_CommunicationStart_Restart + Resources.Combination +
                          (LastSuccessfulCommunication == default(DateTime)
                              ? Resources.MSG_NoCommunicationSinceSimC3kStart
                              : Resources.MSG_SimpacLost + Resources.Colon + LastSuccessfulCommunication.ToString("dd.MM.yyyy HH:mm:ss"));
            SetComment(restart);
            _chamber.WriteReportEntry(restart, 0);

            ExitDone = false;
            StartCommunication();
        }

        #endregion

        #region Display

        public double GetCpuLoad()
        {
            return _cpuLoad;
        }

        /// <summary>
        /// The controller's CPU load, -1 while unknown and -2 while communication is disabled, for
        /// the grid and for Simpati.
        /// </summary>
        private void SetCpuLoad(double cpuLoad)
        {
            _cpuLoad = cpuLoad;
            _chamber?.SetCpuLoad(cpuLoad);
        }

        /// <summary>Short state of the two links: "R" for RTS, "F" for FTP, "-" where one is down.</summary>
        private string GetComState()
        {
            return (RtsCommunicationOk ? "R" : "-") + (FtpCommunicationOk ? "F" : "-") + " ";
        }

        /// <summary>
        /// Shows an operator message of the form "II:SSSS:K000000#text" (zero-based chamber index,
        /// seconds to show, kind 1 error or 2 information) on a thread of its own, so the
        /// communication loop goes on while the box is open.
        /// </summary>
        private void ShowMessage(string message)
        {
            try
            {
                var header = message.Substring(0, message.IndexOf('#')).Split(':');
                var text = message.Substring(message.IndexOf('#') + 1);
                var timeout = Convert.ToInt32(header[1]) * 1000;
                var icon = header[2].StartsWith("1") ? MessageBoxIcon.Error : MessageBoxIcon.Information;
                var caption = "SimC3K" + Resources.Colon + " " + SimpatiIndex.ToString("00") + Resources.Minus + ChamberName;

                var messageThread = new Thread(() => MessageBoxAutoClosing.Show(caption, text, icon, timeout)) { IsBackground = true };
                messageThread.SetApartmentState(ApartmentState.STA);
                messageThread.Start();
            }
            catch (Exception e)
            {
                Logger.Log(e, "ShowMessage: " + message);
            }
        }

        #endregion

        #region CommunicationMethods

        /// <summary>
        /// Reads the controller's server version. Right after a controller start the read fails
        /// until the controller has finished its initialization.
        /// </summary>
        private Return GetSimServVersion()
        {
            var version = SimPacInteraction.Rts.SendCommand("READ HMI.ChbInfo.SimServVer");
            Logger.Log(version.Successful ? LogLevel.Info : LogLevel.Warning,
                "SimServ-Version: " + (version.Successful ? version.Data : version.Message));
            return version;
        }

        /// <summary>
        /// Keeps this driver's master file on the controller. A fresh master file of a Simpati on
        /// another host means the chamber is used there: communication is disabled and the comment
        /// names who holds it.
        /// </summary>
        private bool CheckIfSimpatiMaster(bool reportingAndLogging)
        {
            _dtLastSimpatiMasterRefresh = DateTime.UtcNow;
            try
            {
                var masterFile = SimpacRootDirectory + "pac3000/SimpatiMaster";
                var properties = IPGlobalProperties.GetIPGlobalProperties();
                var hostName = string.IsNullOrEmpty(properties.DomainName) ? properties.HostName : properties.HostName + "." + properties.DomainName;

                if (SimPacInteraction.FileTransfer.FileExists(masterFile, false).Data)
                {
                    var download = DownloadMemoryStreamFromFtpFile(masterFile);
                    if (download.Successful)
                    {
                        var master = Encoding.Default.GetString(download.Data.ToArray())
                            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(line => line.Split(new[] { SimpatiMasterFileKeywords.Separator }, 2))
                            .Where(item => item.Length == 2)
                            .GroupBy(item => item[0])
                            .ToDictionary(group => group.Key, group => group.First()[1]);
                        string Value(string keyword) => master.TryGetValue(keyword, out var value) ? value : string.Empty;

                        if (Value(SimpatiMasterFileKeywords.QualifiedHostName) != hostName &&
                            DateTime.TryParseExact(Value(SimpatiMasterFileKeywords.TimeStamp), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var timeStamp) &&
                            DateTime.UtcNow - timeStamp < SimpatiMasterTimeout)
                        {
                            var holder = Resources.MSG_ChamberAlreadyUsed + Resources.Combination +
                                         Resources.MSG_Hostname + Resources.Colon + Value(SimpatiMasterFileKeywords.QualifiedHostName) + Resources.Comma +
                                         Resources.MSG_IpAddresses + Resources.Colon + Value(SimpatiMasterFileKeywords.IpAddressList) + Resources.Comma +
                                         Resources.MSG_UserName + Resources.Colon + Value(SimpatiMasterFileKeywords.UserName) + Resources.Comma +
                                         Resources.MSG_SimC3kVersion + Resources.Colon + Value(SimpatiMasterFileKeywords.SimC3KVersion) + Resources.Comma +
                                         Resources.MSG_SerialNumber + Resources.Colon + Value(SimpatiMasterFileKeywords.SimpatiSerial);
                            SetCommunication(false);
                            SetComment(holder);
                            if (reportingAndLogging)
                            {
                                Logger.Log(LogLevel.Error, holder);
                                _chamber.WriteReportEntry(holder, 0);
                            }
                            return false;
                        }
                    }
                }

                var ipAddressList = NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                    .Where(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(unicast => unicast.Address.ToString());
                var lines = new[]
                {
                    SimpatiMasterFileKeywords.TimeStamp + SimpatiMasterFileKeywords.Separator + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    SimpatiMasterFileKeywords.SimpatiSerial + SimpatiMasterFileKeywords.Separator + SerialNumberSimpati,
                    SimpatiMasterFileKeywords.SimC3KVersion + SimpatiMasterFileKeywords.Separator + Assembly.GetExecutingAssembly().GetName().Version,
                    SimpatiMasterFileKeywords.QualifiedHostName + SimpatiMasterFileKeywords.Separator + hostName,
                    SimpatiMasterFileKeywords.IpAddressList + SimpatiMasterFileKeywords.Separator + string.Join(",", ipAddressList),
                    SimpatiMasterFileKeywords.UserName + SimpatiMasterFileKeywords.Separator + Environment.UserName
                };
                using (var memoryStream = new MemoryStream(Encoding.Default.GetBytes(string.Join("\r\n", lines) + "\r\n")))
                {
                    var written = UploadMemoryStreamFileToFtp(memoryStream, masterFile);
                    if (reportingAndLogging || !written)
                    {
                        Logger.Log(written ? LogLevel.Info : LogLevel.Error, "Write Simpati-master-file: " + masterFile);
                    }
                    return written;
                }
            }
            catch (Exception e)
            {
                throw new Exception("CheckIfSimpatiMaster: " + e.Message);
            }
        }

        /// <summary>
        /// One entry per error that Simpati has configured, keyed by its Simpati id; the n-th
        /// configured error is the controller's message n.
        /// </summary>
        private void RefreshMessageList()
        {
            _messageList.Clear();
            ushort chamberIndex = 0;
            for (ushort i = 1; i <= _chamber.GetNumErrorsExt(); i++)
            {
                var id = _chamber.GetErrorId(i);
                if (id == 65535) continue;
                chamberIndex++;
                _messageList[id] = new Message(chamberIndex, i, id, true);
            }
            Logger.Log(LogLevel.Info, "RefreshMessageList: " + _messageList.Count + " messages");
        }

        private void SyncTimeAndDate()
        {
            var now = ConvertTimeAndDateToLocalString(Convert.ToUInt32((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds));
            var result = SimPacInteraction.Rts.SendCommand("WRITE HMI.ChbMode.DateTime \"" + now + "\"");
            var msg = Resources.MSG_SimpacSyncTimeAndDate + Resources.Colon + now + Resources.Combination +
                      (result.Successful ? Resources.MSG_Successful : Resources.MSG_Failed);
            Logger.Log(result.Successful ? LogLevel.Info : LogLevel.Error, msg);
            _chamber.WriteReportEntry(msg, 0);
        }

        /// <summary>The controller's USB stick, where it keeps its daily archive files.</summary>
        private void CheckSimpacArchiving()
        {
            _simpacArchivePath = SimpacRootDirectory + "USB/";
            _foundUsbStick = SimPacInteraction.FileTransfer.DirectoryExists(_simpacArchivePath).Data;
            Logger.Log(LogLevel.Info, "USB-Stick " + (_foundUsbStick ? "found: " : "not found: ") + _simpacArchivePath);
        }

        /// <summary>
        /// Carries Simpati's requests to the controller, one queue line each: "CV;n;value" and
        /// "SV;n;value" set points, "DO;n;0|1" outputs (output 1 starts and stops the chamber),
        /// "QUIT" confirms the errors and "DELPRG;n" deletes a program. Without communication the
        /// requests are dropped.
        /// </summary>
        private void EvaluateQueue()
        {
            string request;
            while ((request = _chamber.ReadQueueString()) != "-")
            {
                try
                {
                    if (CommunicationMode != CommunicationModes.SimpacComSuccessfully || !RtsCommunicationOk)
                    {
                        Logger.Log(LogLevel.Warning, "EvaluateQueue - no communication, dropped: " + request);
                        continue;
                    }

                    var item = request.Split(';');
                    switch (item[0].Trim().ToUpperInvariant())
                    {
                        case "CV":
                            SendCommandOrThrow($"WRITE HMI.CV[{_hmiSorter.GetCvIndex(Convert.ToInt32(item[1]))}].SP {item[2].Trim().Replace(',', '.')}", nameof(EvaluateQueue));
                            break;
                        case "SV":
                            SendCommandOrThrow($"WRITE HMI.SV[{_hmiSorter.GetSvIndex(Convert.ToInt32(item[1]))}].SP {item[2].Trim().Replace(',', '.')}", nameof(EvaluateQueue));
                            break;
                        case "DO":
                            var output = Convert.ToInt32(item[1]);
                            var on = item[2].Trim() != "0";
                            SendCommandOrThrow(output == 1
                                ? $"WRITE HMI.ChbMode.StartMode {(on ? (int)SimPac.ChbMode_StartMode.Started : 0)}"
                                : $"WRITE HMI.DO[{_hmiSorter.GetDoIndex(output - 1)}].SP {(on ? "TRUE" : "FALSE")}", nameof(EvaluateQueue));
                            break;
                        case "QUIT":
                            ConfirmErrors();
                            break;
                        case "DELPRG":
                            DoDeleteProgramOnControl(Convert.ToUInt16(item[1]));
                            break;
                        default:
                            Logger.Log(LogLevel.Warning, "EvaluateQueue - unknown request: " + request);
                            continue;
                    }
                    Logger.Log(LogLevel.Info, "EvaluateQueue: " + request);
                }
                catch (Exception e)
                {
                    Logger.Log(LogLevel.Error, "EvaluateQueue: " + request + " | " + e.Message);
                }
            }
        }

        #endregion

        #region Conversions and files

        /// <summary>A controller number text ('.' decimal) in the form the current culture parses.</summary>
        private string ConvDecimalSep(string value)
        {
            return UseGermanDecimalSep ? value.Replace(".", ",") : value;
        }

        /// <summary>A controller word, "16#" with hex digits or decimal.</summary>
        private static uint ConvUiString2Ui(string value)
        {
            value = value.Trim();
            return value.StartsWith("16#") ? Convert.ToUInt32(value.Substring(3), 16) : Convert.ToUInt32(value);
        }

        /// <summary>Unix seconds as the controller's local time text, e.g. 2015-6-6-13-47-23.</summary>
        private static string ConvertTimeAndDateToLocalString(uint unixTime)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime).ToLocalTime()
                .ToString("yyyy-M-d-H-m-s", CultureInfo.InvariantCulture);
        }

        /// <summary>The path with one kind of separator and a trailing one: the PC's or the controller's '/'.</summary>
        private static string PimpDirectorySeparator(string path, bool pcSeparator)
        {
            if (string.IsNullOrEmpty(path)) return path;
            var separator = pcSeparator ? Path.DirectorySeparatorChar : '/';
            return path.Replace('\\', separator).Replace('/', separator).TrimEnd(separator) + separator;
        }

        /// <summary>The additional variables, one a line: name,analog-input index,type.</summary>
        private void ReadAddVarFile(string fileName)
        {
            try
            {
                foreach (var line in File.ReadAllLines(fileName))
                {
                    var token = line.Split(',');
                    if (token.Length < 3) continue;
                    _addVarList.Add(new AddvarsVariable(token[0].Trim(), Convert.ToInt32(token[1]), Convert.ToInt32(token[2])));
                }
                Logger.Log(LogLevel.Info, "ReadAddVarFile: " + fileName + ", variables: " + _addVarList.Count);
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Error, "ReadAddVarFile: " + fileName + " " + e.Message);
            }
        }

        #endregion
    }
}
