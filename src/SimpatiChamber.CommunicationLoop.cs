/*
 * Runs one chamber's communication thread. It connects to the controller, checks it, and then
 * polls and writes values on fixed intervals until it is told to stop. Communication() is the
 * thread body: roughly every 300 ms it compares the current time with LastCommunicationTry and
 * LastFailedCommunication. While the link is not established it runs the connect-and-verify
 * sequence; once it is up it runs timed transfers, value reads and the TempCalc feed. SetExit sets
 * the flag the loop watches, and DoExit waits for the thread to end. SetCommunication switches the
 * chamber between Offline and Disabled. The comparers order chambers by SimpatiIndex.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using ObriRa.ES.Wrapper.SimKernel99_409A;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;
using ObriRa.DALNOLOR.Lib.SimpacInteractions.Rts;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;
using ObriRa.DALNOLOR.Simpati.Lib.HeaderPanel;
using System.Collections.Generic;
using System.Linq;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal partial class SimpatiChamber : IComparable
    {
        #region enums and constants

        /// <summary>
        /// The loop reads this mode on every pass: SimpacComSuccessfully enables the polling block
        /// and Disabled skips all connection attempts. In this file the loop sets only
        /// SimpacComSuccessfully and SimpacComFailed, and SetCommunication sets Offline and
        /// Disabled.
        /// </summary>
        public enum CommunicationModes
        {
            SimpacComSuccessfully,
            Offline,
            SimpacComFailed,
            SimpacSerialInvalid,
            Disabled,
            Datalogging
        }

        /// <summary>
        /// The indices and id are fixed at construction; only AddText can change afterwards.
        /// </summary>
        private class Message
        {
            public Message(ushort chamberIndex, ushort simpatiIndex, ushort id, bool addConfigured)
            {
                ChamberIndex = chamberIndex;
                SimpatiIndex = simpatiIndex;
                Id = id;
                AddConfigured = addConfigured;
            }

            public ushort ChamberIndex { get; }
            public ushort SimpatiIndex { get; }
            public ushort Id { get; }
            public bool AddConfigured { get; }
            public string AddText { get; set; }
        }

        /// <summary>
        /// An immutable name, index and type triple.
        /// </summary>
        private class AddvarsVariable
        {
            public AddvarsVariable(string varName, int index, int type)
            {
                Name = varName;
                Index = index;
                Type = type;
            }

            public string Name { get; }
            public int Index { get; }
            public int Type { get; }
        }

        /// <summary>
        /// Constant key strings and a ';' separator, grouped for use elsewhere in the class.
        /// </summary>
        internal static class SimpatiMasterFileKeywords
        {
            public const char Separator = ';';
            public const string TimeStamp = "TimeStamp";
            public const string SimpatiSerial = "SimpatiSerial";
            public const string SimC3KVersion = "SimC3KVersion";
            public const string QualifiedHostName = "QualifiedHostName";
            public const string IpAddressList = "IpAddressList";
            public const string UserName = "UserName";
        }
        #endregion

        #region private fields

        /// <summary>
        /// Static, so every SimpatiChamber instance shares this one lock object.
        /// </summary>
        private static readonly object SyncRoot = new object();
        #endregion

        #region public function
        /// <summary>
        /// The thread body. It returns only after _setExit or CommunicationRestartProcessRunning
        /// becomes true, and it always ends by setting ExitDone, which DoExit checks.
        /// </summary>
        public void Communication()
        {
            Logger.SetThreadContextProperty(ThreadContextProperties.IpAddressOrHostname, _ipAddressOrHostnameConfiguration);
            Logger.Log(LogLevel.Info, "Start communication-thread for " + _ipAddressOrHostnameConfiguration);

            //clear queue if start initial start (first start, not restart after communication-error)
            if (!CommunicationRestartProcessRunning)
            {
                // Drains the chamber queue. ReadQueueString is called until it returns "-", which
                // the loop treats as empty. This runs only on a first start, so a restart keeps
                // queued entries.
                while (_chamber.ReadQueueString() != "-")
                {
                }
                _chamber.DelZpgPrgMode(0xFFFF);
                _chamber.DelOperatingState((ushort)(SimCommV1.SimOCStatusMessage.eControllerInitialized | SimCommV1.SimOCStatusMessage.eControllerOffline));
                // Clears the operating-mode bits in mask 0x103F. The same mask is cleared on
                // disable and on communication loss.
                _chamber.DelOperatingMode(0x103F);
            }
            // Resets the flag so the while condition below can run. A later restart request sets
            // it again and ends this loop.
            CommunicationRestartProcessRunning = false;

            /* time constants */
            TimeSpan timespan1s = new TimeSpan(0, 0, 1);
            // Intervals used by the timed tasks below. Each task runs once now minus its last-run
            // time exceeds its span.
            TimeSpan timespan5s = new TimeSpan(0, 0, 5);
            TimeSpan timespan30s = new TimeSpan(0, 0, 30);
            TimeSpan timespan60s = new TimeSpan(0, 0, 60);
            TimeSpan timespan90s = new TimeSpan(0, 0, 90);
            TimeSpan timespan180s = new TimeSpan(0, 0, 180);
            // A local variable, so every call of this method starts with a full status read on its
            // first successful pass.
            DateTime dtLastSimreadStat = DateTime.MinValue;
            // With MinValue, now minus the stored time is far above any interval, so each timed
            // task is due on the first successful pass.
            _dtLastTransferProgListToSimpatiAndLoadIt = DateTime.MinValue;
            _dtLastTransferRightsToControl = DateTime.MinValue;
            _dtLastSimpatiMasterRefresh = DateTime.MinValue;
            _dtLastReadOrWriteChamberName = DateTime.MinValue;

            // Counts communication losses in a row. SetCommunication(false) also resets it.
            ComEerrorInRowCounter = 0;

            while (!_setExit && !CommunicationRestartProcessRunning)
            {
                try
                {
                    // Called on every pass before the mode check, so it also runs while
                    // communication is disabled.
                    _chamber.setWatchdogDriver(true);
                    if (CommunicationMode != CommunicationModes.Disabled)
                    {
                        DateTime now = DateTime.UtcNow;
                        // The stored try and failure times are local times. They are converted to
                        // UTC so they compare with now.
                        DateTime lastCommTry = LastCommunicationTry.ToUniversalTime();
                        DateTime dtLastFailedCom = LastFailedCommunication.ToUniversalTime();

                        // The same instant as now, in local time. It is stored in
                        // LastCommunicationTry and LastSuccessfulCommunication and is used for the
                        // 03:00 day check.
                        DateTime timeNow = now.ToLocalTime();
                        // Limits a communication attempt to about once per second. The negative
                        // check also lets it run when the stored time lies in the future. For
                        // example, after a clock step back the stored time 10:00:05 against now
                        // 10:00:03 gives -2 s, and the branch runs instead of waiting.
                        if (now - lastCommTry > timespan1s || (now - lastCommTry).TotalSeconds < 0d)
                        {
                            EvaluateQueue();
                            LastCommunicationTry = timeNow;
                            // After a failure, a reconnect is tried again only after 5 s. The same
                            // future-time guard applies.
                            if (now - dtLastFailedCom > timespan5s || (now - dtLastFailedCom).TotalSeconds < 0d)
                            {
                                // A reconnect is needed when there is no interaction object, the
                                // link reports not ok, or the mode is anything other than success.
                                if (SimPacInteraction == null || !IsCommunicationOk || CommunicationMode != CommunicationModes.SimpacComSuccessfully)
                                {
                                    // Each check in this chain must pass in turn. Any failure
                                    // stores the try time as LastFailedCommunication, so the 5 s
                                    // check above delays the next attempt.
                                    if (CommunicationStartOrRestart())
                                    {
                                        var simServVersionResult = GetSimServVersion();
                                        // A failed version read right after connecting is treated
                                        // as a controller restart. The sleep then blocks this
                                        // thread for 15 s, and an exit request is only noticed
                                        // after it.
                                        if (simServVersionResult.Successful)
                                        {
                                            Logger.Log(LogLevel.Info, "Communication connect or reconnect was detected!");
                                        }
                                        else
                                        {
                                            Logger.Log(LogLevel.Info, "Chamber start or restart was detected! Wait 15 seconds for complete initialization of control");
                                            Thread.Sleep(15000);
                                        }

                                        if (CheckSerialNumber(true))
                                        {
                                            try
                                            {
                                                // Any exception in reading or converting the version
                                                // falls back to 1. Version 1 fails every later gate
                                                // (>= 2, 7, 29 and 38).
                                                HmiVersion = Convert.ToUInt16(SimPacInteraction.Rts.SendCommand("READ HMI.Version").Data);
                                            }
                                            catch
                                            {
                                                HmiVersion = 1;
                                            }
                                            Logger.Log(LogLevel.Info, string.Format("HMI_Version: {0}", HmiVersion));

                                            // The profile and message count check runs only for
                                            // HmiVersion 2 and above, and only when the ignore
                                            // flag is not set.
                                            if (_ignoreNumberOfProfilesAndMessages || HmiVersion < 2 || CheckNumberOfProfilesAndMessages())
                                            {
                                                if (CheckIfSimpatiMaster(true))
                                                {
                                                    // Built anew on each successful connect, replacing
                                                    // any sorter from an earlier connection.
                                                    _hmiSorter = new HmiSorter(SimPacInteraction, 20, 20, 80, 20, 30, 30, 40);

                                                    Logger.Log(LogLevel.Info, "Running HMI-Sorter");
                                                    RefreshMessageList();

                                                    // When the serial is ignored, the queue and status
                                                    // bits are cleared here as well, the same way as on
                                                    // a first start.
                                                    if (_ignoreSerial)
                                                    {
                                                        do { } while (_chamber.ReadQueueString() != "-");
                                                        _chamber.DelZpgPrgMode(0xFFFF);
                                                        _chamber.DelOperatingState((ushort)(SimCommV1.SimOCStatusMessage.eControllerInitialized | SimCommV1.SimOCStatusMessage.eControllerOffline));
                                                        _chamber.DelOperatingMode(0x103F);
                                                    }

                                                    _chamber.SetOrderNo(SerialNumberChamber);

                                                    LastSuccessfulCommunication = timeNow;

                                                    // This guard means a Disabled mode set meanwhile is
                                                    // not overwritten by a successful connect.
                                                    if (CommunicationMode != CommunicationModes.Disabled)
                                                        CommunicationMode = SimpatiChamber.CommunicationModes.SimpacComSuccessfully;

                                                    _chamber.SetOperatingState((ushort)SimCommV1.SimOCStatusMessage.eControllerInitialized);
                                                    // Error status is set to error count + 1 with false
                                                    // here. On communication loss it is set with true.
                                                    _chamber.SetErrorStatus((ushort)(_chamber.GetNumErrorsExt() + 1), false);

                                                    DoRebuildListByProgramsOnControl();
                                                    SyncTimeAndDate();

                                                    // The driver version is written only when HmiVersion
                                                    // is at least 29. An empty version string becomes
                                                    // "unknow". SetCommunication(false) writes 0 under
                                                    // the same gate.
                                                    if (HmiVersion >= 29)
                                                    {
                                                        AssemblyName asmName = Assembly.GetExecutingAssembly().GetName();
                                                        string SimC3KVer = Convert.ToString(asmName.Version) == string.Empty ? "unknow" : Convert.ToString(asmName.Version);
                                                        SimPacInteraction.Rts.SendCommand("WRITE HMI.ChbInfo.SimC3KVer \"" + SimC3KVer + "\"");
                                                    }

                                                    //tempCalc
                                                    if (HmiVersion >= 7)
                                                    {
                                                        // Digital outputs are 1-based. Any output whose long
                                                        // name contains "AutoLinTab" gets id 1234. The first
                                                        // output with id 1234 becomes the TempCalc trigger,
                                                        // and TempCalc is created with a 10 s interval and
                                                        // initialized before the loop breaks.
                                                        for (ushort i = 1; i <= _chamber.GetNumDigitalOuts(); i++)
                                                        {
                                                            if (_chamber.GetDigitalOutputLName(i).Contains("AutoLinTab"))
                                                            {
                                                                _chamber.SetDigitalOutputId(i, 1234);
                                                            }
                                                            if (_chamber.GetDigitalOutputId(i) == 1234)
                                                            {
                                                                _indexTriggerTempCalc = i;
                                                                _tempCalc = new TempCalc(SimPacInteraction, 10);
                                                                _tempCalc.InitTempCalc();
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Below HmiVersion 7 the calculation is switched
                                                        // off, so the TempCalc block in the polling section
                                                        // is skipped.
                                                        _tempCalc = null;
                                                    }

                                                    CheckSimpacArchiving();
                                                    DoTransferProgInfoFileToSimpati();
                                                    ReadProfileFormat();

                                                    // Runs last, after all setup transfers, and clears
                                                    // only bit 0x1000 of the operating mode.
                                                    _chamber.DelOperatingMode(0x1000);
                                                }
                                                else
                                                {
                                                    LastFailedCommunication = LastCommunicationTry;
                                                }
                                            }
                                            else
                                            {
                                                LastFailedCommunication = LastCommunicationTry;
                                            }
                                        }
                                        else
                                        {
                                            LastFailedCommunication = LastCommunicationTry;
                                        }
                                    }
                                    else
                                    {
                                        // Every failed step stores the try time as the failure
                                        // time. This starts the 5 s back-off before the next
                                        // connect.
                                        LastFailedCommunication = LastCommunicationTry;
                                    }
                                }
                            }
                            // Also runs in the same pass right after a successful connect, so the
                            // first reads happen at once.
                            if (CommunicationMode.Equals(CommunicationModes.SimpacComSuccessfully))
                            {
                                LastSuccessfulCommunication = timeNow;

                                // The program list is sent every 90 s. The archive and bias
                                // transfers additionally need a USB stick, a day of year different
                                // from the last transfer, and a local hour of 3 or later. For
                                // example, at 02:59 they are skipped; the first 90 s tick after
                                // 03:00 runs them and records the day.
                                if (now - _dtLastTransferProgListToSimpatiAndLoadIt > timespan90s)
                                {
                                    DoTransferProgListToSimpatiAndLoadIt();
                                    if (_foundUsbStick && _numDay != timeNow.DayOfYear && timeNow.Hour >= 3)
                                    {
                                        DoTransferSimpacArchiveToSimpati(_simpacArchivePath, _chamber.GetArchivePath(), SimpatiIndex);
                                        _numDay = timeNow.DayOfYear;
                                        DoTransferBiasFileToControl(_simpacArchivePath);
                                    }
                                }

                                // Checked every 60 s, but it acts only when HmiVersion is 38 or
                                // higher.
                                if (now - _dtLastReadOrWriteChamberName > timespan60s)
                                {
                                    if (HmiVersion >= 38)
                                    {
                                        CheckAndWriteChamberNameToChamber();
                                    }
                                }
                                // A refresh with false, compared with true during the connect
                                // sequence.
                                if (now - _dtLastSimpatiMasterRefresh > timespan180s)
                                {
                                    CheckIfSimpatiMaster(false);
                                }

                                if (now - _dtLastTransferRightsToControl > timespan30s)
                                {
                                    DoTransferUrcRightsToControl();
                                    DoTransferXmlRightsToControl();
                                }

                                // Queue handling, program-mode sync and CV/SV reads all depend on
                                // this check. The order is: queue first, then mode to the control,
                                // run check, and mode back.
                                if (CheckWriteAccessAndSetOperatingMode())
                                {
                                    EvaluateQueue();
                                    ZpgProgramModeSimpatiToControl();
                                    CheckChamberIsRunning();
                                    ProgramModeControlToSimpati();

                                    ReadCVs();
                                    ReadSVs();
                                }

                                // Every 5 s all status values are read. Between those reads, MV
                                // reads repeat while their counters are 20 or below. For example,
                                // with _mvId1000Counter at 5 and _mvId1001Counter at 25, only
                                // ReadMVs(false, true, false) runs.
                                if (now - dtLastSimreadStat > timespan5s)
                                {
                                    CheckCpuLoad();

                                    ReadDigitalOutputs();
                                    ReadDigitalInputs();

                                    ReadMVs(true, true, true);
                                    ReadAdditionalMVs();

                                    ReadCTs();

                                    ReadMSs();

                                    dtLastSimreadStat = now;
                                }
                                else if (_mvId1000Counter <= 20 || _mvId1001Counter <= 20)
                                {
                                    if (_mvId1000Counter <= 20 && _mvId1001Counter <= 20)
                                    {
                                        ReadMVs(false, true, true);
                                    }
                                    else if (_mvId1000Counter <= 20)
                                    {
                                        ReadMVs(false, true, false);
                                    }

                                    if (_mvId1001Counter <= 20)
                                    {
                                        ReadMVs(false, false, true);
                                    }
                                }

                                //calc
                                if (_tempCalc != null)
                                {
                                    // First resets all 15 temperature states and the humidity
                                    // state to 0. The inputs found below then set theirs to 1, so
                                    // sensors missing in this pass are written as inactive.
                                    for (int i = 1; i <= _tempCalc.GetTempMaxTempValues(); i++)
                                    {
                                        _tempCalc.SetMvTempState(i, 0);
                                    }
                                    _tempCalc.SetMvHumState(1, 0);
                                    for (int i = 0; i < _chamber.GetNumAnalogIns(); i++)
                                    {
                                        int mvId = _chamber.GetAnalogInputId((ushort)(i + 1));
                                        // Ids 5001 to 5015 map to temperature slots 1 to 15; for
                                        // example, id 5003 fills slot 3.
                                        if (mvId > 5000 && mvId <= 5000 + _tempCalc.GetTempMaxTempValues())
                                        {
                                            _tempCalc.SetMvTemp(mvId - 5000, _chamber.GetAnalogInputValue((ushort)(i + 1)));
                                            _tempCalc.SetMvTempState(mvId - 5000, 1);
                                        }
                                        else if (mvId == 5200)
                                        {
                                            _tempCalc.Set_TClima_Value(_chamber.GetAnalogInputValue((ushort)(i + 1)));
                                            _tempCalc.Set_TClima_State(1);
                                        }
                                        else if (mvId == 5201)
                                        {
                                            _tempCalc.SetPressureValue(_chamber.GetAnalogInputValue((ushort)(i + 1)));
                                            _tempCalc.SetPressureState(1);
                                        }
                                        else if (mvId >= 5100 && mvId <= 5102)
                                        {
                                            // Ids 5100 to 5102 select humidity reference type 0 to
                                            // 2; for example, 5102 gives type 2.
                                            _tempCalc.SetHumRefType(mvId - 5100);
                                            _tempCalc.SetMvHum(1, _chamber.GetAnalogInputValue((ushort)(i + 1)));
                                            _tempCalc.SetMvHumState(1, 1);
                                        }
                                    }
                                    // The value of the trigger output chosen during connect drives
                                    // RunTempCalc's auto-adjust edge.
                                    _tempCalc.RunTempCalc(_chamber.GetDigitalOutputValue(_indexTriggerTempCalc));
                                }

                                //watch dog driver
                                Return<string> simDrvAlive = SimPacInteraction.Rts.SendCommand("READ HMI.ChbMode.SimDrvAlive");
                                // Inverts the value on every pass when the read succeeds. The
                                // interpolated bool is written as "True" or "False"; for example,
                                // a read of "False" writes True.
                                if (simDrvAlive.Successful)
                                {
                                    SimPacInteraction.Rts.SendCommand($"WRITE HMI.ChbMode.SimDrvAlive {!Convert.ToBoolean(simDrvAlive.Data)}");  //toggle value between true and false
                                }

                                // On loss the mode becomes failed, the initialized bit and the
                                // 0x103F mode bits are cleared, error status is set with true, and
                                // the loss counter is incremented.
                                if (!IsCommunicationOk && CommunicationMode != CommunicationModes.Disabled)
                                {
                                    CommunicationMode = SimpatiChamber.CommunicationModes.SimpacComFailed;
                                    Logger.Log(LogLevel.Warning, "Communication-lost in communication-thread for " + _ipAddressOrHostnameConfiguration);
                                    _chamber.DelOperatingState((ushort)SimCommV1.SimOCStatusMessage.eControllerInitialized);
                                    _chamber.DelOperatingMode(0x103F);
                                    _chamber.SetErrorStatus((ushort)(_chamber.GetNumErrorsExt() + 1), true);

                                    ComEerrorInRowCounter++;
                                    //force refresh if MVs and programlist has to be read again
                                    _mvId1000List.Clear();
                                    _mvId1001List.Clear();
                                }
                            }
                        }
                    }
                    else
                    {
                        // The initialized or offline bits may still be set while disabled.
                        // SetCommunication(false) clears them, and the queue is still evaluated
                        // every pass.
                        if (CommunicationMode == CommunicationModes.Disabled)
                        {
                            if ((_chamber.GetOperatingState() & (ushort)SimCommV1.SimOCStatusMessage.eControllerInitialized) > 0 ||
                                (_chamber.GetOperatingState() & (ushort)SimCommV1.SimOCStatusMessage.eControllerOffline) > 0)
                            {
                                SetCommunication(false);
                            }
                        }
                        EvaluateQueue();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception marks communication failed, unless it is disabled, and stores
                    // the failure time so the 5 s back-off applies.
                    Logger.Log(ex);
                    if (CommunicationMode != CommunicationModes.Disabled)
                        CommunicationMode = SimpatiChamber.CommunicationModes.SimpacComFailed;

                    LastFailedCommunication = LastCommunicationTry;
                }
                finally
                {
                    // Set on every pass whatever the outcome. The 300 ms sleep paces the loop.
                    LastCommunicationTrySuccessful = DateTime.UtcNow;
                    Thread.Sleep(300);
                }
            }

            // Only an exit request disables the watchdog and communication. A restart request
            // leaves the loop without these steps.
            if (_setExit)
            {
                try
                {
                    Logger.Log(LogLevel.Info, "Disable watchdog-driver");
                    _chamber.setWatchdogDriverActive(false);
                    SetCommunication(false);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, "Context: _setExit=true");
                }
            }

            // Set on both exit paths, so DoExit returns at once after the loop has finished.
            ExitDone = true;
            Logger.Log(LogLevel.Info, "Finished Communication-Thread for " + _ipAddressOrHostnameConfiguration);
        }

        /// <summary>
        /// Only sets the flag. The loop sees it at its next condition check, which can be one full
        /// pass later, including any 15 s wait.
        /// </summary>
        public void SetExit()
        {
            Logger.Log(LogLevel.Info, "Establish exit for communication-Thread " + _ipAddressOrHostnameConfiguration);
            _setExit = true;
        }

        /// <summary>
        /// Waits up to 5 s for the thread and aborts it if it has not ended by then.
        /// </summary>
        public void DoExit()
        {
            if (ExitDone) { return; }

            // Wait for finish, otherwise make abort
            if (!_comThread.Join(5000))
            {
                _comThread.Abort();
                Logger.Log(LogLevel.Info, "DoCommunicate - Thread killed for chamber: " + SimpatiIndex);
            }
            else
            {
                Logger.Log(LogLevel.Info, "DoCommunicate - Thread finished for chamber: " + SimpatiIndex);
            }
        }

        /// <summary>
        /// If the chamber mutex cannot be attached, the text is dropped without notice.
        /// </summary>
        private void SetComment(string commentText)
        {
            if (false == AttachMutexOfChamberAccess())
            {
                return;
            }
            _comment = commentText;
            DetachMutexOfChamberAccess();
        }

        /// <summary>
        /// Returns a "* " prefix when a USB stick was found, otherwise "- ", then the state text
        /// and the comment. When disabled it returns the comment alone. If the mutex is not
        /// available it returns a fixed text.
        /// </summary>
        public string GetComment()
        {
            string returnMessage = "cannot access mutexThread";
            if (AttachMutexOfChamberAccess())
            {
                var usbStickInfo = _foundUsbStick ? "* " : "- ";
                if (CommunicationMode.Equals(CommunicationModes.Disabled))
                {
                    returnMessage = _comment;
                }
                else
                {
                    returnMessage = usbStickInfo + GetComState() + _comment;
                }
                DetachMutexOfChamberAccess();
            }

            return returnMessage;
        }

        /// <summary>
        /// Enabling sets Offline, which the loop treats as a reason to reconnect. Host, port and
        /// order number are reloaded from the chamber only when the configured host changed.
        /// Disabling clears the controller-side entries while still connected, then resets all
        /// local state. An exception part way is only logged, so the later steps are then not done.
        /// </summary>
        public void SetCommunication(bool enable)
        {
            try
            {
                if (enable)
                {
                    CommunicationMode = SimpatiChamber.CommunicationModes.Offline;
                    if (_chamber.GetTCPIP_Host(0) != _ipAddressOrHostnameConfiguration)
                    {
                        _ipAddressOrHostnameConfiguration = _chamber.GetTCPIP_Host(0);
                        _portConfiguration = _chamber.GetTCPIP_Port(0);
                        _serialNumberConfiguration = _chamber.GetOrderNo();
                    }
                    Logger.Log(LogLevel.Info, "Communication was enabled!");
                }
                else
                {

                    if (CommunicationMode == CommunicationModes.SimpacComSuccessfully)
                    {
                        if (HmiVersion >= 29)
                        {
                            SimPacInteraction.Rts.SendCommand("WRITE HMI.ChbInfo.SimC3KVer 0");
                        }
                        //Delete Simpati master-file
                        string masterFile = SimpacRootDirectory + "pac3000/SimpatiMaster";
                        // IsConnected is checked first, so FileExists is not called on a closed
                        // transfer connection.
                        if (SimPacInteraction.FileTransfer.IsConnected && SimPacInteraction.FileTransfer.FileExists(masterFile, false).Data)
                        {
                            if (SimPacInteraction.FileTransfer.DeleteFile(masterFile).Data)
                            {
                                Logger.Log(LogLevel.Info, "Disable Simpati-master-communication!");
                            }
                            else
                            {
                                // The same text is logged at Error level when the delete reports
                                // false.
                                Logger.Log(LogLevel.Error, "Disable Simpati-master-communication!");
                            }
                        }
                    }

                    // Set before Disconnect, so the loop's next pass takes the disabled branch
                    // instead of reconnecting.
                    CommunicationMode = SimpatiChamber.CommunicationModes.Disabled;
                    SimPacInteraction?.Disconnect();
                    SetCpuLoad(-2d);
                    ComEerrorInRowCounter = 0;

                    //remove active messages
                    do { } while (_chamber.ReadQueueString() != "-");
                    _chamber.DelZpgPrgMode(0xFFFF);
                    _chamber.DelOperatingState((ushort)(SimCommV1.SimOCStatusMessage.eControllerInitialized | SimCommV1.SimOCStatusMessage.eControllerOffline));
                    _chamber.DelOperatingMode(0x103F);

                    SetComment(Resources.MSG_CommunicationWasDisabled);
                    Logger.Log(LogLevel.Info, "Communication was disabled!");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        // Report Error
        private void ReportError(string message)
        {
            // Writes "failed - message" to the report and also shows the message on screen.
            _chamber.WriteReportEntry(Resources.MSG_Failed + Resources.Minus + message, 0);
            ShowErrorMessage(message);
        }

        // Report Error
        private void ShowErrorMessage(string message)
        {
            // Prefixes the zero-based chamber number as two digits; for example, SimpatiIndex 3
            // gives "02:0030:1000000#" followed by the message.
            ShowMessage((SimpatiIndex - 1).ToString("#00") + ":0030:1000000#" + message);
        }

        /// <summary>
        /// A failed command becomes an exception built by the factory from the command text and
        /// topic.
        /// </summary>
        private void SendCommandOrThrow(string command, string topic)
        {
            if (!SimPacInteraction.Rts.SendCommand(command).Successful)
            {
                throw commandExceptionFactory.CreateException(command, topic);
            }
        }

        #endregion

        #region IComparer interface implementation
        /// <summary>
        /// Orders by SimpatiIndex. obj must be a SimpatiChamber; a null or another type throws.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            int other = ((SimpatiChamber)obj).SimpatiIndex;
            if (SimpatiIndex > other)
            {
                return 1;
            }
            if (SimpatiIndex < other)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns a new comparer on each call.
        /// </summary>
        public static IComparer SortByChamberIdAscending()
        {
            return new SortByChamberIdAscendingHelper();
        }

        public static IComparer SortByChamberIdDescending()
        {
            return new SortByChamberIdDescendingHelper();
        }

        /// <summary>
        /// Orders by SimpatiIndex from lowest to highest; for example, 2 against 5 returns -1.
        /// </summary>
        public class SortByChamberIdAscendingHelper : IComparer
        {
            int IComparer.Compare(object chamberA, object chamberB)
            {
                int simpatiIndexA = ((SimpatiChamber)chamberA).SimpatiIndex;
                int simpatiIndexB = ((SimpatiChamber)chamberB).SimpatiIndex;
                if (simpatiIndexA > simpatiIndexB)
                {
                    return 1;
                }
                if (simpatiIndexA < simpatiIndexB)
                {
                    return -1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Reverses the ascending rule, so 2 against 5 returns 1 and chamber 5 sorts first.
        /// </summary>
        public class SortByChamberIdDescendingHelper : IComparer
        {
            int IComparer.Compare(object chamberA, object chamberB)
            {
                int simpatiIndexA = ((SimpatiChamber)chamberA).SimpatiIndex;
                int simpatiIndexB = ((SimpatiChamber)chamberB).SimpatiIndex;
                if (simpatiIndexA < simpatiIndexB)
                {
                    return 1;
                }
                if (simpatiIndexA > simpatiIndexB)
                {
                    return -1;
                }
                return 0;
            }
        }
        #endregion
    }
}
