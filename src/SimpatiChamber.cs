/*
 * Manages one chamber that Simpati has configured as a SIMPAC and reaches over TCP/IP. The full
 * constructor reads the configuration, detects the decimal separator and opens two named mutexes.
 * When the installation marks the slot as used and the chamber type matches, it also points the
 * chamber object's TCP/IP interface at the configured host and port and turns on its watchdog.
 * Assigning SimPacInteraction opens the RTS connection and then the file-transfer connection. The
 * check methods send RTS READ and WRITE commands over that connection and compare the replies with
 * the Simpati configuration, calling SetCommunication(false) on a mismatch. One named mutex is
 * shared under a fixed name by every instance in every process, and the other is per Simpati
 * index, so ownership must be released by the thread that took it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Drawing;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using ObriRa.Pos.Shm.Wrapper;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;
using ObriRa.DALNOLOR.Lib.SimpacInteractions.FileTransfer;
using ObriRa.DALNOLOR.Lib.SimpacInteractions.Rts;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;
using Timer = System.Timers.Timer;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal partial class SimpatiChamber : IComparable
    {
        #region Fields

        /// <summary>
        /// Configured host, port and order number. The host, port and serial properties return
        /// these only while no chamber object exists, and the SimPacInteraction setter connects to
        /// this host in every case.
        /// </summary>
        private string _ipAddressOrHostnameConfiguration;
        private ushort _portConfiguration;
        private string _serialNumberConfiguration;
        private SimpacInteractions _simPacInteraction;

        //Configuration
        private readonly bool _ignoreSerial;
        private readonly bool _ignoreNumberOfProfilesAndMessages;
        /// <summary>
        /// When true, CheckSerialNumber copies the serial number read from the chamber into the
        /// Simpati chamber name before comparing, so the rename happens even when the numbers
        /// differ.
        /// </summary>
        private readonly bool _setSerialToChamberName;
        private TempCalc _tempCalc = null;
        private readonly ArrayList _addVarList = new ArrayList();
        //TranferLists
        private readonly SortedList<ushort, Message> _messageList = new SortedList<ushort, Message>();
        private readonly Dictionary<ushort, HmiProfile> _mvId1000List = new Dictionary<ushort, HmiProfile>();
        private readonly Dictionary<ushort, HmiProfile> _mvId1001List = new Dictionary<ushort, HmiProfile>();

        private readonly CommandExceptionFactory commandExceptionFactory = new CommandExceptionFactory();
        private bool _setExit = false;
        /// <summary>
        /// Stays null unless the installation slot for this index is marked '1', and is always null
        /// in the lightweight constructor. ChamberName and the check methods call it without a null
        /// test.
        /// </summary>
        private readonly Chamber _chamber = null;
        private int _index;
        private readonly string _simpatiSystemPath;
        private readonly string _simpatiInitPath;
        private readonly string _simpatiProgPoolPath;
        private readonly string _folderForTemp;
        private readonly string _folderForLog;
        private readonly string _logFileName;
        //Simpati
        private ushort _simPacOperatingMode;

        //Display
        private string _comment;
        private SimpatiChamber.CommunicationModes _communicationMode = CommunicationModes.Offline;
        private Thread _comThread;
        private uint _mvId1000Counter;
        private uint _mvId1001Counter;
        private bool _changeExtern;
        private bool _changeIntern;
        private bool _autoProgWasRunning;
        /// <summary>
        /// Starts at -2; the full constructor passes -1 to SetCpuLoad as its last step.
        /// </summary>
        private double _cpuLoad = -2;
        private double _lastCpuLoad = -2;
        private readonly SimPac.AutoProgTypes[] _programTypeList = new SimPac.AutoProgTypes[120];
        private int _numDay = -1;
        private HmiSorter _hmiSorter;
        private DateTime _dtLastTransferProgListToSimpatiAndLoadIt;
        private DateTime _dtLastTransferRightsToControl;
        private DateTime _dtLastSimpatiMasterRefresh;
        private DateTime _dtLastReadOrWriteChamberName;
        private ushort _indexTriggerTempCalc;

        /// <summary>
        /// Named system-wide mutexes created only by the full constructor. If they are null,
        /// AttachMutex hits a NullReferenceException on mut.ToString(), logs it and returns false.
        /// </summary>
        private Mutex _mutexOfBiasAccess;
        private Mutex _mutexOfChamberAccess;
        private bool _foundUsbStick;
        private string _simpacArchivePath;
        private bool _simpacIntern = true;

        #endregion Fields

        #region Ctors

        /// <summary>
        /// Order matters here: the paths and log name are built while _chamber is still null, and
        /// the chamber link is configured last.
        /// </summary>
        public SimpatiChamber(int index, string ipAddressOrHostname, ushort port, string serialNumber,
            ushort simpatiIndex, string addVarFileName, bool ignoreSerial,
            bool ignoreNumberOfProfilesAndMessages, bool setSerialToChamberName)
        {
            _index = index;
            _ipAddressOrHostnameConfiguration = ipAddressOrHostname;
            _portConfiguration = port;
            _serialNumberConfiguration = serialNumber;
            SimpatiIndex = simpatiIndex;
            AddvarsFileName = addVarFileName;
            _ignoreSerial = ignoreSerial;
            _ignoreNumberOfProfilesAndMessages = ignoreNumberOfProfilesAndMessages;
            _setSerialToChamberName = setSerialToChamberName;
            
            _simpatiSystemPath = SimpatiSys.SystemPath;
            _simpatiInitPath = SimpatiSys.InitPath;
            _simpatiProgPoolPath = SimpatiSys.ProgramPoolPath;
            _mvId1000Counter = 0;
            _mvId1001Counter = 0;

            // TrimEnd is needed because GetParent of a path ending in a backslash returns that
            // same folder. With a system path X:\Root\Sys\ and index 3, this gives
            // X:\Root\Temp\SimC3k\chm#03\.
            _folderForTemp =  Directory.GetParent(SimpatiSys.SystemPath.TrimEnd('\\')) + @"\Temp\SimC3k\" + "chm#" + SimpatiIndex.ToString("#00") + @"\";
            _folderForLog = Directory.GetParent(SimpatiSys.SystemPath.TrimEnd('\\')) + @"\Log\SimC3k\";
            // {00} is placeholder 0 with no format string, so index 3 yields "_3" rather than
            // "_03". IpAddressOrHostname still returns the configured host at this point because
            // _chamber is not yet assigned.
            _logFileName = string.Format(@"SimC3K_" + IpAddressOrHostname + "_{00}", SimpatiIndex) + ".log";

            Logger.Log(LogLevel.Info, "new SimpatiChamber: " + SimpatiIndex.ToString("00") +
                                      "-----------------------------------------------------------------------------------------------");
            Logger.Log(LogLevel.Info, "SimC3k startup");


            try
            {
                var d = Convert.ToDouble("123,4");
                if (d > 123.3 && d < 123.5)
                    UseGermanDecimalSep = true;
                else
                    UseGermanDecimalSep = false;
            }
            catch (Exception e)
            {
                UseGermanDecimalSep = false;
            }
            Logger.Log(LogLevel.Info, "UseGermanDecimalSep: " + UseGermanDecimalSep);

            try
            {
                bool mutexWasCreated;
                // The bias mutex has one fixed name, so every instance and process shares it. The
                // chamber mutex name carries the index formatted "#00", e.g. index 3 gives
                // SIMC3K_CHAMBER_ACCESS_03. initiallyOwned is false, so nothing is held until
                // AttachMutex waits on it.
                _mutexOfBiasAccess = new Mutex(false, "SIMC3K_BIAS_ACCESS_MUTEX", out mutexWasCreated);
                Logger.Log(LogLevel.Info, "StartCommunication: new Mutex: SIMC3K_BIAS_ACCESS_MUTEX - " +
                                          (mutexWasCreated ? "true" : "already exists"));
                _mutexOfChamberAccess =
                    new Mutex(false, "SIMC3K_CHAMBER_ACCESS_" + SimpatiIndex.ToString("#00"), out mutexWasCreated);
                Logger.Log(LogLevel.Info, "StartCommunication: new Mutex: SIMC3K_CHAMBER_ACCESS_" +
                                          SimpatiIndex.ToString("#00") + @" - " +
                                          (mutexWasCreated ? "true" : "already exists"));
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }

            // The usage string is indexed with SimpatiIndex - 1, so index 1 reads the first
            // character; only the character '1' enables chamber setup.
            if (new Installation().GetAnlagenNutzung()[SimpatiIndex - 1] == '1')
            {
                _chamber = new Chamber(SimpatiIndex);

                var type = _chamber.GetType();
                // Only this type value marks the chamber as SIMPAC. Any other value leaves
                // _chamber set but IsConfiguredAsSimpacInSimpati false, and puts the type into the
                // comment.
                if (type == 44444)
                {
                    IsConfiguredAsSimpacInSimpati = true;
                    // AddvarsFileNameWithPath is null when no addvars name was given, so the file
                    // is read only when one was configured.
                    if (!string.IsNullOrEmpty(AddvarsFileNameWithPath))
                    {
                        ReadAddVarFile(AddvarsFileNameWithPath);
                    }

                    SetComment(Resources.MSG_EstablishingCommunication);
                    // From here on, IpAddressOrHostname, Port and SerialNumberSimpati read these
                    // values back from the chamber object instead of the configuration fields.
                    _chamber.SetComInterface(1, 0); // 1 = COM_TYPE_TCPIP
                    _chamber.SetTCPIP_Host(_ipAddressOrHostnameConfiguration, 0);
                    _chamber.SetTCPIP_Port(_portConfiguration, 0);
                    _chamber.SetOrderNo(_serialNumberConfiguration);

                    Logger.Log(LogLevel.Info, "Set watchdog-driver active");
                    _chamber.setWatchdogDriverActive(true);
                }
                else
                {
                    IsConfiguredAsSimpacInSimpati = false;
                    SetComment(Resources.MSG_IllegalChamberType + type);
                }
            }

            Logger.Log(LogLevel.Info, "Set*******");
            SetCpuLoad(-1);
            Logger.Log(LogLevel.Info, "new SimpatiChamber: Done");
        }

        /// <summary>
        /// Lightweight constructor: it assumes SIMPAC, creates no chamber, no mutexes and no
        /// folders, so IpAddressOrHostname, Port and SerialNumberSimpati fall back to the
        /// configured values. The addvars file name is kept so that the address list is written
        /// back with it.
        /// </summary>
        public SimpatiChamber(string ipAddressOrHostname, ushort port, string serialNumber, ushort simpatiIndex, string addVarFileName = null)
        {
            IsConfiguredAsSimpacInSimpati = true;
            AddvarsFileName = addVarFileName;
            _ipAddressOrHostnameConfiguration = ipAddressOrHostname;
            _portConfiguration = port;
            _serialNumberConfiguration = serialNumber;
            SimpatiIndex = simpatiIndex;

            // Everything this constructor skips keeps its default: _chamber and both mutexes stay
            // null, the ignore and rename flags are false, the temp and log folders are null, and
            // UseGermanDecimalSep is false.
            _simpatiSystemPath = SimpatiSys.SystemPath;
            _simpatiInitPath = SimpatiSys.InitPath;
            _simpatiProgPoolPath = SimpatiSys.ProgramPoolPath;
        }

        #endregion Ctors

        #region Properties

        /// <summary>
        /// Reads the host from the chamber object when there is one; otherwise returns the
        /// configured value.
        /// </summary>
        public string IpAddressOrHostname => _chamber == null ? _ipAddressOrHostnameConfiguration : _chamber.GetTCPIP_Host(0);

        /// <summary>
        /// Same fallback written with null propagation: a null _chamber yields null, and ??
        /// substitutes the configured port.
        /// </summary>
        public ushort Port => _chamber?.GetTCPIP_Port(0) ?? _portConfiguration;

        public bool IsConfiguredAsSimpacInSimpati { get; private set; }

        public int ComEerrorInRowCounter { get; private set; }
        public uint NumRestarts { get; private set; }

        public CommunicationModes CommunicationMode
        {
            get => _communicationMode;
            private set
            {
                _communicationMode = value;
            }
        }

        public DateTime LastSuccessfulCommunication { get; private set; }

        public DateTime LastCommunicationTry { get; private set; }

        public DateTime LastCommunicationTrySuccessful { get; private set; }

        public DateTime LastFailedCommunication { get; private set; }

        public DateTime LastCommunicationRestart { get; private set; }

        public ushort HmiVersion { get; private set; }

        public bool CommunicationRestartProcessRunning { get; private set; }

        public string SerialNumberSimpati => _chamber == null ? _serialNumberConfiguration : _chamber.GetOrderNo();

        private string SerialNumberChamber { get; set; }

        public ushort SimpatiIndex { get; }

        /// <summary>
        /// Dereferences _chamber directly, so it throws NullReferenceException on an instance built
        /// with the lightweight constructor or with an unused slot.
        /// </summary>
        public string ChamberName => _chamber.GetLName();

        private SimpacInteractions SimPacInteraction
        {
            get { return _simPacInteraction; }
            set
            {
                // The new value is stored before connecting, so the getter returns it even if both
                // connects fail.
                _simPacInteraction = value;

                // The file-transfer connection is attempted only after the RTS connection
                // succeeds. Its result is only logged, so FtpCommunicationOk must be checked
                // separately.
                Return rtVal = _simPacInteraction.Connect(
                    _ipAddressOrHostnameConfiguration,
                    ConnectCommands.Rts);

                Logger.Log(LogLevel.Info, rtVal.Message);

                if (rtVal.Successful)
                {
                    if (_simPacInteraction.IsSimpac11)
                    {
                        Logger.Log(LogLevel.Info, "Simpac >= 1.1 was detected!");
                    }
                    else
                    {
                        Logger.Log(LogLevel.Info, "Simpac 1.0 was detected!");
                    }

                    rtVal = _simPacInteraction.Connect(
                        _ipAddressOrHostnameConfiguration,
                        ConnectCommands.FileTransfer);

                    Logger.Log(LogLevel.Info, rtVal.Message);
                }
            }
        }

        /// <summary>
        /// Both channels must report connected; a missing SimPacInteraction makes both false.
        /// </summary>
        private bool IsCommunicationOk => FtpCommunicationOk && RtsCommunicationOk;

        /// <summary>
        /// Null propagation makes this false until SimPacInteraction has been assigned, and while
        /// FileTransfer is null.
        /// </summary>
        public bool FtpCommunicationOk => SimPacInteraction?.FileTransfer?.IsConnected == true;

        public bool RtsCommunicationOk => SimPacInteraction?.Rts?.IsConnected == true;

        public string SimpacRootDirectory = "/{SimpacRootDirectory}/";

        public Color Color
        {
            get
            {
                switch (CommunicationMode)
                {
                    case CommunicationModes.SimpacComSuccessfully:
                        // A successful mode shows green only while FTP is also connected, so an
                        // RTS-only link shows light coral.
                        return FtpCommunicationOk
                            ? Color.Green
                            : Color.LightCoral;
                    case CommunicationModes.SimpacComFailed:
                    case CommunicationModes.SimpacSerialInvalid:
                        return Color.Red;
                    case CommunicationModes.Disabled:
                        return Color.Black;
                    default:
                        return Color.Gray;
                }
            }
        }

        public string AddvarsFileName { get; }

        /// <summary>
        /// The init path and file name are joined by plain concatenation with no separator
        /// inserted.
        /// </summary>
        public string AddvarsFileNameWithPath => string.IsNullOrEmpty(AddvarsFileName) ? null : _simpatiInitPath + AddvarsFileName;

        public bool ExitDone { get; private set; }
        /// <summary>
        /// Set only by the full constructor's culture probe; the lightweight constructor leaves it
        /// false.
        /// </summary>
        public bool UseGermanDecimalSep { get; }

        #endregion Properties

        #region ChamberCommunication

        #region Mutex

        /// <summary>
        /// Blocks without a timeout until the named mutex is owned and returns true; an abandoned
        /// mutex is owned too, and is logged. Any other exception is logged and returns false, so
        /// callers must not call Detach after a false result.
        /// </summary>
        private bool AttachMutex(ref Mutex mut)
        {
            bool mutexAttached = false;
            try
            {
                mut.ToString(); // do not remove, without write access to var mut, the following WaitOne will destroy mut and mutexAttached will be true
                mut.WaitOne();
                mutexAttached = true;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                mutexAttached = e is AbandonedMutexException;
            }

            return mutexAttached;
        }

        private void DetachMutex(Mutex mut)
        {
            try
            {
                // ReleaseMutex throws when the calling thread does not own the mutex, e.g. after a
                // failed attach or on a different thread. The exception is only logged.
                mut.ReleaseMutex();
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        public void CloseMutex(Mutex mut)
        {
            try
            {
                // Close releases this handle only; a named mutex stays in the system while another
                // process still holds a handle to it.
                mut.Close();
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        private bool AttachMutexOfBiasAccess()
        {
            // The field is passed by ref so AttachMutex works on the stored mutex itself.
            return AttachMutex(ref _mutexOfBiasAccess);
        }

        private void DetachMutexOfBiasAccess()
        {
            DetachMutex(_mutexOfBiasAccess);
        }

        public void CloseMutexOfBiasAccess()
        {
            CloseMutex(_mutexOfBiasAccess);
        }

        private bool AttachMutexOfChamberAccess()
        {
            return AttachMutex(ref _mutexOfChamberAccess);
        }

        private void DetachMutexOfChamberAccess()
        {
            DetachMutex(_mutexOfChamberAccess);
        }

        public void CloseMutexOfChamberAccess()
        {
            CloseMutex(_mutexOfChamberAccess);
        }

        #endregion Mutex

        #region CommunicationMethods

        /// <summary>
        /// Returns true if the chamber's equipment number equals the Simpati order number, or if
        /// _ignoreSerial is set. Returns false after disabling communication on a mismatch. Throws
        /// if the read fails or the mode is Disabled. reportingAndLogging only controls info and
        /// error output; the ignore warning is always written.
        /// </summary>
        private bool CheckSerialNumber(bool reportingAndLogging)
        {
            try
            {
                // A null SimPacInteraction or Rts makes this throw, which the catch below rewraps.
                var ret = SimPacInteraction.Rts.SendCommand("READ HMI.ChbInfo.EquipmNo");
                if (ret.Successful
                    && CommunicationMode != CommunicationModes.Disabled
                    )
                {
                    SerialNumberChamber = ret.Data;

                    if (_setSerialToChamberName)
                    {
                        _chamber.SetLName(SerialNumberChamber);
                        if (reportingAndLogging)
                        {
                            Logger.Log(LogLevel.Info,"Set chamber name to: " + SerialNumberChamber);
                            _chamber.WriteReportEntry(Resources.MSG_SetChamberNameTo + SerialNumberChamber,0);
                        }
                    }

                    // Equals is an ordinal, case-sensitive comparison, so "ab12" and "AB12" count
                    // as different serial numbers.
                    if (SerialNumberSimpati.Equals(SerialNumberChamber))
                    {
                        if (reportingAndLogging)
                        {
                            Logger.Log(LogLevel.Info,
                                "Found ---------------> SimPac with Serial Number: " + SerialNumberSimpati +
                                " and IP-Address: " + IpAddressOrHostname);
                            _chamber.WriteReportEntry(Resources.MSG_FoundSimPacwithSerialNumber + SerialNumberSimpati,0);
                        }

                        return true;
                    }

                    if (_ignoreSerial)
                    {
                        Logger.Log(LogLevel.Warn, "Serial number check was disabled (Chamber | Simpati): " +
                                                  SerialNumberChamber + " | " + SerialNumberSimpati);
                        _chamber.WriteReportEntry(Resources.MSG_Warning + Resources.MSG_SerialNumberCheckWasDisabled + SerialNumberChamber + @" | "  + SerialNumberSimpati,0);
                        return true;
                    }

                    // The comment and report entry are set only after SetCommunication(false), and
                    // the report entry only when reporting is requested.
                    SetCommunication(false);
                    SetComment(Resources.MSG_InvalidSerialNumber + SerialNumberChamber + Resources.Combination + Resources.MSG_CommunicationWasDisabled);
                    if (reportingAndLogging)
                    {
                        Logger.Log(LogLevel.Error,
                            "Invalid serial number (Chamber != Simpati): " + SerialNumberChamber + " != " +
                            SerialNumberSimpati + " The communication with the chamber was disabled!");
                        _chamber.WriteReportEntry(Resources.MSG_InvalidSerialNumber + SerialNumberChamber + Resources.Combination + Resources.MSG_CommunicationWasDisabled,0);
                    }

                    //Overwrite old value to ignore this communication error
                    SerialNumberChamber = SerialNumberSimpati;

                    return false;
                }

                // Reached when the read failed or the mode is Disabled. The catch below wraps this
                // message again, so it ends up prefixed "CheckSerialNumber: CheckSerialNumber
                // (Chamber != Simpati)".
                throw new Exception("CheckSerialNumber (Chamber != Simpati): " + SerialNumberChamber + " != " +
                                    SerialNumberSimpati);
            }
            catch (Exception e)
            {
                // Every failure, including the one thrown just above, leaves as a plain Exception
                // with the original message prefixed and no inner exception.
                throw new Exception("CheckSerialNumber: " + e.Message);
            }
        }

        /// <summary>
        /// Pushes the Simpati chamber name to the chamber, and only does so while the SIMPAC
        /// operating mode grants external write access.
        /// </summary>
        private void CheckAndWriteChamberNameToChamber()
        {
            // The timestamp is taken before the try, so a failed attempt also counts as the last
            // read or write.
            _dtLastReadOrWriteChamberName = DateTime.UtcNow;
            try
            {
                // Bit test on _simPacOperatingMode: any set Extern bit enables the check, and the
                // other mode bits are ignored.
                if ((_simPacOperatingMode & (int)SimPac.ChbMode_EnWriteAcs.Extern) > 0)
                {
                    var chamberName = SimPacInteraction.Rts.SendCommand("READ HMI.ChbInfo.Name");
                    // A failed read skips the write; only a successful read with a different name
                    // triggers it.
                    if (chamberName.Successful && chamberName.Data != ChamberName)
                    {
                        Logger.Log(LogLevel.Info, "Chamber-Name mismatch (Chamber != Simpati): " + chamberName.Data +
                                                  " != " + ChamberName);
                        Logger.Log(LogLevel.Debug, "Change Chamber-Name on chamber!");
                        // The name is sent inside double quotes as a single RTS argument.
                        var written =
                            SimPacInteraction.Rts.SendCommand("WRITE HMI.ChbInfo.Name \"" + ChamberName + "\"");

                        if (written.Successful)
                        {
                            Logger.Log(LogLevel.Info, "Chamber-Name was changed on chamber to: " + ChamberName);
                        }
                        else
                        {
                            Logger.Log(LogLevel.Error,
                                "Change Chamber-Name on chamber. Message: " + written.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are rethrown with the prefix "ReadOrWriteChamberName:", not the method
                // name.
                throw new Exception("ReadOrWriteChamberName: " + e.Message);
            }
        }

        /// <summary>
        /// Counts the configured Simpati ids of each kind and compares them in a fixed order with
        /// the chamber's NumAct counters: controllers, digital outputs, digital inputs, set values,
        /// counters, messages, measured values. Only the first mismatch is logged; any mismatch
        /// then disables communication and returns false.
        /// </summary>
        private bool CheckNumberOfProfilesAndMessages()
        {
            try
            {
                ushort controllersSimpati = 0;
                // Ids run from 1 to the reported count inclusive; slots holding 65535 are not
                // counted.
                for (ushort i = 1; i <= _chamber.GetNumControllers(); i++)
                {
                    if (_chamber.GetControllerId(i) != 65535)
                        controllersSimpati++;
                }

                var controllersChamber = SimPacInteraction.Rts.SendCommand("READ HMI.CV_NumAct");
                // && short-circuits, so Convert.ToUInt16 runs only on a successful reply. A
                // non-numeric or out-of-range reply throws and is rewrapped by the catch at the
                // end.
                if (controllersChamber.Successful && Convert.ToUInt16(controllersChamber.Data) ==
                    controllersSimpati)
                {
                    ushort digOutSimpati = 0;
                    for (ushort i = 1; i <= _chamber.GetNumDigitalOuts(); i++)
                    {
                        // Digital outputs and inputs also skip id 1, so a slot holding id 1 is
                        // never counted.
                        if (_chamber.GetDO_Id(i) != 65535 && _chamber.GetDO_Id(i) != 1)
                            digOutSimpati++;
                    }

                    var digOutChamber = SimPacInteraction.Rts.SendCommand("READ HMI.DO_NumAct");
                    if (digOutChamber.Successful && Convert.ToUInt16(digOutChamber.Data) == digOutSimpati)
                    {
                        ushort digInSimpati = 0;
                        for (ushort i = 1; i <= _chamber.GetNumDigitalIns(); i++)
                        {
                            if (_chamber.GetDI_Id(i) != 65535 && _chamber.GetDI_Id(i) != 1)
                                digInSimpati++;
                        }

                        // Attention: DigitalOutputs Ids are deleted from the DigitalInput count -> compare different
                        digInSimpati -= digOutSimpati;

                        // The value compared here is the filtered input count minus the output
                        // count. For example, 10 counted inputs and 4 counted outputs are compared
                        // with a chamber value of 6.
                        var digInChamber = SimPacInteraction.Rts.SendCommand("READ HMI.DI_NumAct");
                        if (digInChamber.Successful && Convert.ToUInt16(digInChamber.Data) == digInSimpati)
                        {
                            ushort anOutSimpati = 0;
                            for (ushort i = 1; i <= _chamber.GetNumAnalogOuts(); i++)
                            {
                                if (_chamber.GetAnalogOutputId(i) != 65535)
                                    anOutSimpati++;
                            }

                            var anOutChamber = SimPacInteraction.Rts.SendCommand("READ HMI.SV_NumAct");
                            if (anOutChamber.Successful && Convert.ToUInt16(anOutChamber.Data) == anOutSimpati)
                            {
                                ushort counterSimpati = 0;
                                for (ushort i = 1; i <= _chamber.GetNumCounters(); i++)
                                {
                                    if (_chamber.GetCounterId(i) != 65535)
                                        counterSimpati++;
                                }

                                var counterChamber = SimPacInteraction.Rts.SendCommand("READ HMI.CT_NumAct");
                                if (counterChamber.Successful && Convert.ToUInt16(counterChamber.Data) ==
                                    counterSimpati)
                                {
                                    ushort errorsSimpati = 0;
                                    for (ushort i = 1; i <= _chamber.GetNumErrorsExt(); i++)
                                    {
                                        if (_chamber.GetErrorId(i) != 65535)
                                            errorsSimpati++;
                                    }

                                    var errorsChamber = SimPacInteraction.Rts.SendCommand("READ HMI.MS_NumAct");
                                    if (errorsChamber.Successful && Convert.ToUInt16(errorsChamber.Data) ==
                                        errorsSimpati)
                                    {
                                        ushort inputsSimpati = 0;
                                        for (ushort i = 1; i <= _chamber.GetNumAnalogInIntern(); i++)
                                        {
                                            if (_chamber.GetAnalogInputId(i) != 65535)
                                                inputsSimpati++;
                                        }

                                        var inputsChamber = SimPacInteraction.Rts.SendCommand("READ HMI.MV_NumAct");
                                        if (inputsChamber.Successful && Convert.ToUInt16(inputsChamber.Data) ==
                                            inputsSimpati)
                                        {
                                            // Success is logged with only the method name and
                                            // returns before communication is touched.
                                            Logger.Log(LogLevel.Info, nameof(CheckNumberOfProfilesAndMessages));
                                            return true;
                                        }

                                        Logger.Log(LogLevel.Error,
                                            $"CheckNumberOfProfilesAndMesages, Counter of Measured value (Chamber != Simpati): {inputsChamber.Data} != {inputsSimpati}");
                                    }
                                    else
                                    {
                                        Logger.Log(LogLevel.Error,
                                            $"CheckNumberOfProfilesAndMesages, Counter of Messages (Chamber != Simpati): {errorsChamber.Data} != {errorsSimpati}");
                                    }
                                }
                                else
                                {
                                    Logger.Log(LogLevel.Error,
                                        $"CheckNumberOfProfilesAndMesages, Counter of Counters (Chamber != Simpati): {counterChamber.Data} != {counterSimpati}");
                                }
                            }
                            else
                            {
                                Logger.Log(LogLevel.Error,
                                    $"CheckNumberOfProfilesAndMesages, Counter of Set values (Chamber != Simpati): {anOutChamber.Data} != {anOutSimpati}");
                            }
                        }
                        else
                        {
                            Logger.Log(LogLevel.Error,
                                $"CheckNumberOfProfilesAndMesages, Counter of Digital inputs (Chamber != Simpati): {digInChamber.Data} != {digInSimpati}");
                        }
                    }
                    else
                    {
                        Logger.Log(LogLevel.Error,
                            $"CheckNumberOfProfilesAndMesages, Counter of Digital outputs (Chamber != Simpati): {digOutChamber.Data} != {digOutSimpati}");
                    }
                }
                else
                {
                    Logger.Log(LogLevel.Error,
                        $"CheckNumberOfProfilesAndMesages, Counter of Controlled values (Chamber != Simpati): {controllersChamber.Data} != {controllersSimpati}");
                }

                // Reached by every failed comparison, including a failed read, since each failure
                // drops out of its if and falls through to here.
                SetCommunication(false);
                Logger.Log(LogLevel.Error, "CheckNumberOfProfilesAndMessages - Communication was disabled!");
                SetComment(Resources.MSG_CommunicationWasDisabledNumberOfProfilesNotMatch);
                _chamber.WriteReportEntry(Resources.MSG_CommunicationWasDisabledNumberOfProfilesNotMatch,0);
                return false;
            }
            catch (Exception e)
            {
                // Conversion and RTS failures leave as a plain Exception prefixed with the method
                // name; the original stack and type are not kept.
                throw new Exception("CheckNumberOfProfilesAndMessages: " + e.Message);
            }
        }

        #endregion CommunicationMethods

        #endregion ChamberCommunication
    }
}
