using System;
using TabularProgramming;
using ObriRa.Pos.Shm.Wrapper;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;
using ObriRa.DALNOLOR.Lib.SimpacInteractions.Rts;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal partial class SimpatiChamber : IComparable
    {
        /// <summary>
        /// This function reads additional MVs.
        /// </summary>
        private void ReadAdditionalMVs()
        {
            // Each entry of _addVarList is read by its own name, and the result goes to the analog
            // input numbered by the entry's Index; an empty list sends no commands.
            if (_addVarList.Count > 0)
            {
                for (var i = 0; i < _addVarList.Count; i++)
                {
                    // The cast expects every list item to be an AddvarsVariable.
                    var addVar = (AddvarsVariable) _addVarList[i];
                    // _index is a field, not a local, so after the loop it still holds the index
                    // of the last entry processed.
                    _index = addVar.Index;
                    var variableName = addVar.Name;
                    var type = addVar.Type;

                    // The outer try has an empty catch, so an exception from the command or from
                    // the fallback conversions ends only this entry and the loop goes on with the
                    // next one.
                    try
                    {
                        var returnV = SimPacInteraction.Rts.SendCommand("READ " + variableName);
                        // A failed command leaves this input's previous value in place.
                        if (!returnV.Successful) continue;
                        try
                        {
                            // For these names the reply is split on dots and packed into one
                            // number: "a.b.c" becomes (c − 2000)·10000 + b·100 + a, so
                            // "12.34.2056" gives 56·10000 + 34·100 + 12 = 563412.
                            if (variableName == "RefSrc_LastCal" || variableName == "Ref_LastCal")
                            {
                                var datum = returnV.Data.Split('.');
                                // A reply without exactly three dot-separated parts sets nothing.
                                if (datum.Length == 3)
                                {
                                    _chamber.SetAnalogInputValue((ushort) _index,
                                        ((Convert.ToDouble(datum[2]) - 2000) * 10000) +
                                        (Convert.ToDouble(datum[1]) * 100) + Convert.ToDouble(datum[0]));
                                }
                            }
                            else if (variableName == "RefSrc_NextCal" || variableName == "Ref_NextCal")
                            {
                                // Same packing as the branch above, applied to the two _NextCal
                                // names.
                                var datum = returnV.Data.Split('.');
                                if (datum.Length == 3)
                                {
                                    _chamber.SetAnalogInputValue((ushort) _index,
                                        ((Convert.ToDouble(datum[2]) - 2000) * 10000) +
                                        (Convert.ToDouble(datum[1]) * 100) + Convert.ToDouble(datum[0]));
                                }
                            }
                            else
                            {
                                // Any other variable is read as a number; a non-numeric reply
                                // throws and lands in the catch below, which tries the boolean and
                                // hexadecimal forms.
                                _chamber.SetAnalogInputValue((ushort) _index,
                                    Convert.ToDouble(ConvDecimalSep(returnV.Data)));
                            }
                        }
                        catch (Exception)
                        {
                            // Boolean replies map to 1 or 0, inverted when the entry's Type is 2:
                            // for such an entry TRUE gives 0 and FALSE gives 1.
                            if (returnV.Data.Contains("TRUE"))
                            {
                                _chamber.SetAnalogInputValue((ushort) _index, type == 2 ? 0 : 1);
                            }
                            else if (returnV.Data.Contains("FALSE"))
                            {
                                _chamber.SetAnalogInputValue((ushort) _index, type == 2 ? 1 : 0);
                            }
                            else if (returnV.Data.Contains("16#"))
                            {
                                // Text after the three-character 16# prefix is parsed as base 16,
                                // so "16#1F" sets 31; a reply matching none of these forms sets
                                // nothing.
                                var value = Convert.ToUInt32(returnV.Data.Substring(3), 16);
                                _chamber.SetAnalogInputValue((ushort) _index, value);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// This function checks if chambers value
        /// EnWriteAcs is true or not.
        /// </summary>
        /// <returns>true: if the HMI variable could be read and evaluated, false: otherwise</returns>
        private bool CheckWriteAccessAndSetOperatingMode()
        {
            // The return value reports only whether the write-access word was read and parsed, not
            // which mode is active.
            var ret = SimPacInteraction.Rts.SendCommand("READ HMI.ChbMode.EnWriteAcs");
            if (!ret.Successful)
                return false;
            try
            {
                // Skips the first three characters of the reply and parses the next eight as
                // hexadecimal, so "16#00000001" gives 1; a shorter reply, non-hex text or a value
                // above 0xFFFF throws and goes to the log below.
                _simPacOperatingMode = Convert.ToUInt16(ret.Data.Substring(3, 8), 16);
                //Extern/Simpac
                if ((_simPacOperatingMode & (int)SimPac.ChbMode_EnWriteAcs.Extern) > 0)
                {
                    // With the Extern bit set, the 0x8000 operating-mode flag is cleared; the else
                    // branch sets it, so the flag follows the inverse of that bit.
                    _chamber.DelOperatingMode(0x8000);
                    // _changeExtern and _changeIntern act as a pair of one-shot flags: the report
                    // entry is written only on the first poll after a switch, and each branch
                    // re-arms the other.
                    if (!_changeExtern)
                    {
                        _chamber.WriteReportEntry(Resources.MSG_ExternMode, 0x00);
                        _changeExtern = true;
                        _changeIntern = false;
                    }

                    // SetPowerFailConfig runs on every poll that sees the Extern bit, not only on
                    // the transition.
                    SetPowerFailConfig();
                    _simpacIntern = false;
                }
                else
                {
                    _chamber.SetOperatingMode(0x8000);
                    if (!_changeIntern)
                    {
                        _chamber.WriteReportEntry(Resources.MSG_InternMode, 0x00);
                        _changeExtern = false;
                        _changeIntern = true;
                    }

                    // GetPowerFailConfig likewise runs on every poll that takes this branch.
                    GetPowerFailConfig();
                    _simpacIntern = true; 
                }

                return true;
            }
            catch (Exception e)
            {
                // Parsing fails before any mode change is made, so the log records the raw reply
                // and the flags stay as they were.
                Logger.Log(LogLevel.Error,
                    "HMI.ChbMode.EnWriteAcs|" + ret.Data + "|" + e.Message); //Do not translate this line!
            }
            return false;
        }

        /// <summary>
        /// Mirrors the controller's Started bit into digital output 1 and operating state 2,
        /// setting or clearing both together; a failed command changes nothing.
        /// </summary>
        public void CheckChamberIsRunning()
        {
            var ret = SimPacInteraction.Rts.SendCommand("READ HMI.ChbStatus.StartMode");
            if (!ret.Successful)
                return;
            try
            {
                // ConvUiString2Ui turns the reply into an unsigned value that is masked with the
                // Started flag; any non-zero result counts as running.
                if ((ConvUiString2Ui(ret.Data) & (uint)SimPac.ChbMode_StartMode.Started) > 0)
                {
                    _chamber.SetDigitalOutputValue(1, 1);
                    _chamber.SetOperatingState(2 /*running*/);
                }
                else
                {
                    _chamber.SetDigitalOutputValue(1, 0);
                    _chamber.DelOperatingState(2 /*running*/);
                }

            }
            catch (Exception e)
            {
                // A reply that cannot be converted is logged and leaves output 1 and the operating
                // state unchanged.
                Logger.Log(LogLevel.Error,
                    "HMI.ChbStatus.StartMode|" + ret.Data + "|" + e.Message); //Do not translate this line!
            }
        }

        /// <summary>
        /// This function reads all digital inputs.
        /// </summary>
        private void ReadDigitalInputs()
        {
            // diAnzahl holds the output count: inputs 1..N mirror outputs 1..N and only the inputs
            // after them are read from the HMI, so with 4 outputs and 10 inputs, inputs 1–4 copy
            // outputs 1–4 and inputs 5–10 come from HMI.DI at GetDiIndex(1..6).
            var diAnzahl = _chamber.GetNumDigitalOuts();
            for (var i = 0; i < _chamber.GetNumDigitalOuts(); i++)
            {
                // Copies the cached output state in _chamber, so this reflects what
                // ReadDigitalOutputs or CheckChamberIsRunning last stored rather than a fresh
                // read.
                _chamber.SetDigitalInValue((ushort) (i + 1), _chamber.GetDigitalOutputValue((ushort) (i + 1)) ? 1 : 0);
            }

            // When there are no more inputs than outputs, the bound is zero or negative and no DI
            // command is sent.
            for (var i = 0; i < _chamber.GetNumDigitalIns() - diAnzahl; i++)
            {
                var index = _hmiSorter.GetDiIndex(i + 1);
                var ret =
                    SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.DI[{0}].InputVal", index));
                if (ret.Successful)
                {
                    // A reply containing TRUE counts as 1; anything else, including unexpected
                    // text, counts as 0.
                    _chamber.SetDigitalInValue((ushort) (i + 1 + diAnzahl),
                        ret.Data.Contains("TRUE") ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// This function reads all digital outputs.
        /// </summary>
        private void ReadDigitalOutputs()
        {
            // EvaluateQueue runs once before the output reads, not between them as in the analog
            // readers.
            EvaluateQueue();
            // The loop starts at 1 and writes output i + 1 from HMI index GetDoIndex(i), so with 5
            // outputs, outputs 2–5 come from GetDoIndex(1..4); output 1 is not read here and is
            // set by CheckChamberIsRunning.
            for (var i = 1; i < _chamber.GetNumDigitalOuts(); i++)
            {
                var index = _hmiSorter.GetDoIndex(i);
                var ret =
                    SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.DO[{0}].FeedBack", index));
                if (ret.Successful)
                {
                    // Output i + 1 becomes 1 when the feedback reply contains TRUE, otherwise 0.
                    _chamber.SetDigitalOutputValue((ushort) (i + 1), ret.Data.Contains("TRUE") ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// For each counter, reads its value, lower alarm limit and upper alarm limit in three
        /// separate commands; each is converted and stored on its own, so one failed or unparsable
        /// reply leaves only that field at its previous value.
        /// </summary>
        private void ReadCTs()
        {
            for (var i = 0; i < _chamber.GetNumCounters(); i++)
            {
                // _hmiSorter maps the 1-based driver counter number to the HMI array index used in
                // the commands.
                var index = _hmiSorter.GetCtIndex(i + 1);
                var ret = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.CT[{0}].AV", index));
                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.SetCounter((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.CT[{0}].AV|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }

                // AV_ALL goes to the counter's alarm minimum, and AV_ALH below goes to its alarm
                // maximum.
                ret = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.CT[{0}].AV_ALL", index));
                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.SetCounterAlarmMin((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.CT[{0}].AV_ALL|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }

                ret = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.CT[{0}].AV_ALH", index));
                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.SetCounterAlarmMax((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.CT[{0}].AV_ALH|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }
            }
        }

        /// <summary>
        /// This function reads all control variables of the setpoint generators (SVs).
        /// </summary>
        private void ReadSVs()
        {
            for (var i = 0; i < _chamber.GetNumAnalogOuts(); i++)
            {
                // EvaluateQueue runs before each setpoint read, so it is called between
                // round-trips rather than once per pass.
                EvaluateQueue();

                // Setpoint generator n fills analog output n, and SP is the only field read for
                // it.
                var index = _hmiSorter.GetSvIndex(i + 1);
                var ret =
                    SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.SV[{0}].SP", index));

                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.SetAnalogOutputValue((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.SV[{0}].SP|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }
            }
        }

        /// <summary> 
        /// This function reads all control variables of the controllers (CVs). 
        /// </summary> 
        private void ReadCVs()
        {
            // Sends six commands per controller: actual value, setpoint, alarm low and high,
            // warning low and high; each is stored on its own, so a single failure skips only that
            // field.
            for (var i = 0; i < _chamber.GetNumControllers(); i++)
            {
                var index = _hmiSorter.GetCvIndex(i + 1);
                // EvaluateQueue runs once per controller, before its six reads.
                EvaluateQueue();
                var ret = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.CV[{0}].AV", index));
                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.setActualValue((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.CV[{0}].AV|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }

                ret =
                    SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.CV[{0}].SP", index));
                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.setSetpointValue((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.CV[{0}].SP|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }

                ret = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.CV[{0}].AV_ALL", index));
                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.SetControllerAlarmMin((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.CV[{0}].AV_ALL|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }

                ret = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.CV[{0}].AV_ALH", index));
                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.SetControllerAlarmMax((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.CV[{0}].AV_ALH|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }

                ret = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.CV[{0}].AV_WLL", index));
                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.SetControllerWarnMin((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.CV[{0}].AV_WLL|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }

                ret = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.CV[{0}].AV_WLH", index));
                if (ret.Successful)
                {
                    var value = ConvDecimalSep(ret.Data);
                    try
                    {
                        _chamber.SetControllerWarnMax((ushort) (i + 1), Convert.ToDouble(value));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Error,
                            "HMI.CV[{0}].AV_WLH|" + value + "|" + e.Message); //Do not translate this line!
                    }
                }
            }
        }

        /// <summary>
        /// This function reads all control variables of the measured values (MVs).
        /// </summary>
        private void ReadMVs(bool readMvSmallerId1000, bool readMvId1000, bool writeMvId1001)
        {
            // ret and readHmiTyp are declared outside the loop because they serve as out
            // arguments; ret's latest content is also the text shown in the error logs.
            string ret = default;
            HmiVariableTypeName readHmiTyp = default;
            // The counters restart only for the groups requested in this call; a group not
            // requested keeps its count from an earlier call.
            if (readMvId1000)
                _mvId1000Counter = 0;
            if (writeMvId1001)
                _mvId1001Counter = 0;

            // Each analog input is handled by its Id: below 1000 through the fixed HMI.MV fields,
            // 1000 by reading the variable named in its LName, and 1001 by writing its value to
            // that variable. Ids above 1001, or a group whose flag is false, are skipped. The
            // non-short-circuit & gives the same result as && here because both sides are plain
            // bools.
            for (var i = 0; i < _chamber.GetNumAnalogIns(); i++)
            {
                var id = _chamber.GetAnalogInputId((ushort) (i + 1));
                if (id < 1000 & readMvSmallerId1000)
                {
                    var index = _hmiSorter.GetMvIndex(i + 1);
                    // An index below 1 is only logged; the reads below are still sent with that
                    // index.
                    if (index < 1)
                        Logger.Log(LogLevel.Warning, "ReadMvs: indexHmi = " + index + "SimpatiIndex = " + i);
                    // EvaluateQueue runs before each measured value's group of reads.
                    EvaluateQueue();
                    var ret2 =
                        SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.MV[{0}].AV", index));
                    if (ret2.Successful)
                    {
                        ret = ConvDecimalSep(ret2.Data);
                        try
                        {
                            _chamber.SetAnalogInputValue((ushort) (i + 1), Convert.ToDouble(ret));
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LogLevel.Error,
                                "HMI.MV[{0}].AV|" + ret + "|" + e.Message); //Do not translate this line!
                        }
                    }

                    // The four limits follow the same pattern: AV_ALL and AV_ALH go to alarm min
                    // and max, and AV_WLL and AV_WLH go to warning min and max.
                    ret2 = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.MV[{0}].AV_ALL", index));
                    if (ret2.Successful)
                    {
                        ret = ConvDecimalSep(ret2.Data);
                        try
                        {
                            _chamber.SetAnalogInputAlarmMin((ushort) (i + 1), Convert.ToDouble(ret));
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LogLevel.Error,
                                "HMI.MV[{0}].AV_ALL|" + ret + "|" + e.Message); //Do not translate this line!
                        }
                    }

                    ret2 = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.MV[{0}].AV_ALH", index));
                    if (ret2.Successful)
                    {
                        ret = ConvDecimalSep(ret2.Data);
                        try
                        {
                            _chamber.SetAnalogInputAlarmMax((ushort) (i + 1), Convert.ToDouble(ret));
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LogLevel.Error,
                                "HMI.MV[{0}].AV_ALH|" + ret + "|" + e.Message); //Do not translate this line!
                        }
                    }

                    ret2 = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.MV[{0}].AV_WLL", index));
                    if (ret2.Successful)
                    {
                        ret = ConvDecimalSep(ret2.Data);
                        try
                        {
                            _chamber.SetAnalogInputWarnMin((ushort) (i + 1), Convert.ToDouble(ret));
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LogLevel.Error,
                                "HMI.MV[{0}].AV_WLL|" + ret + "|" + e.Message); //Do not translate this line!
                        }
                    }

                    ret2 = SimPacInteraction.Rts.SendCommand(string.Format("READ HMI.MV[{0}].AV_WLH", index));
                    if (ret2.Successful)
                    {
                        ret = ConvDecimalSep(ret2.Data);
                        try
                        {
                            _chamber.SetAnalogInputWarnMax((ushort) (i + 1), Convert.ToDouble(ret));
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LogLevel.Error,
                                "HMI.MV[{0}].AV_WLH|" + ret + "|" + e.Message); //Do not translate this line!
                        }
                    }
                }
                else if (id == 1000 & readMvId1000)
                {
                    // SyncRoot is held while the profile dictionary and the counter are touched;
                    // _chamber is also locked around the name lookup.
                    lock (SyncRoot)
                    {
                        // Counts every Id 1000 input seen in this call, whether or not its read is
                        // attempted below.
                        _mvId1000Counter++;
                        ushort anIndexOfMvId1000 = (ushort) (i + 1);

                        string aLName;
                        lock (_chamber)
                        {
                            aLName = _chamber.GetAnalogInputLName(anIndexOfMvId1000).Trim();
                        }

                        // One HmiProfile per input number is created on first sight and kept
                        // across calls, holding the name, last response type, message, error count
                        // and a logged-once flag.
                        if (!_mvId1000List.ContainsKey(anIndexOfMvId1000))
                        {
                            _mvId1000List.Add(anIndexOfMvId1000, new HmiProfile(aLName));
                        }

                        // Because && binds tighter than ||, a read is attempted when ErrorCounter
                        // is 0, after an error whose last response was ErrorArray, or after
                        // ErrorBecauseLocked once ErrorCounter is at least 3 and the name is
                        // unchanged; any other error state skips the input and leaves its value
                        // and profile untouched.
                        if (_mvId1000List[anIndexOfMvId1000].ErrorCounter == 0 ||
                            _mvId1000List[anIndexOfMvId1000].ErrorCounter > 0 &&
                            (_mvId1000List[anIndexOfMvId1000].HmiResponseType
                                .Equals(HmiResponseType.ErrorArray) ||
                             _mvId1000List[anIndexOfMvId1000].HmiResponseType
                                 .Equals(HmiResponseType.ErrorBecauseLocked) &&
                             _mvId1000List[anIndexOfMvId1000].ErrorCounter >= 3 &&
                             _mvId1000List[anIndexOfMvId1000].Name.Equals(aLName)))
                        {
                            // A changed LName resets the profile to the -1 sentinel response type,
                            // an empty message and zero errors, so the new variable starts with a
                            // clean state.
                            if (!_mvId1000List[anIndexOfMvId1000].Name.Equals(aLName))
                            {
                                Logger.Log(LogLevel.Info,
                                    $"ReadMvId1000-VariableName was changed! index:{anIndexOfMvId1000}, OldName => NewName: {_mvId1000List[anIndexOfMvId1000].Name} => {aLName}");
                                _mvId1000List[anIndexOfMvId1000].Name = aLName;
                                _mvId1000List[anIndexOfMvId1000].HmiResponseType = (HmiResponseType) (-1);
                                _mvId1000List[anIndexOfMvId1000].ResponseMessage = string.Empty;
                                _mvId1000List[anIndexOfMvId1000].ErrorCounter = 0;
                                _mvId1000List[anIndexOfMvId1000].ResponseErrorWasLogged = false;
                            }

                            // The variable named by LName is read directly, and the reply text
                            // comes back through ret.
                            var returnV = SimPacInteraction.Rts.SendCommand("READ " + aLName, out ret);
                            if (returnV.Successful)
                            {
                                //wenn das lesen klappt muss dann error counter wieder zurueck gesetzt werden
                                _mvId1000List[anIndexOfMvId1000].ErrorCounter = 0;
                                ret = ConvDecimalSep(ret);
                                try
                                {
                                    // Checked in order: TRUE gives 1, FALSE gives 0, a 16# prefix
                                    // is parsed as hexadecimal ("16#FF" gives 255), and anything
                                    // else is parsed as a number after ConvDecimalSep.
                                    var val = ret.Contains("TRUE")
                                        ? 1
                                        : ret.Contains("FALSE")
                                            ? 0
                                            : ret.StartsWith("16#")
                                                ? Convert.ToUInt32(ret.Substring(3), 16)
                                                : Convert.ToDouble(ret);
                                    _chamber.SetAnalogInputValue(anIndexOfMvId1000, val);
                                    // Clearing the flag after a good value lets the next read or
                                    // conversion error be logged again.
                                    _mvId1000List[anIndexOfMvId1000].ResponseErrorWasLogged = false;
                                }
                                catch (Exception e)
                                {
                                    // Conversion errors are logged once per run of failures, not
                                    // on every poll.
                                    if (!_mvId1000List[anIndexOfMvId1000].ResponseErrorWasLogged)
                                    {
                                        Logger.Log(LogLevel.Error,
                                            "readMvId1000 Name: " + aLName + " | Value: " + ret + " | Exeption:" +
                                            e.Message);
                                        _mvId1000List[anIndexOfMvId1000].ResponseErrorWasLogged = true;
                                    }
                                }
                            }
                            else
                            {
                                // Each failed read increments ErrorCounter, and on every third
                                // failure (3, 6, 9, …) the input is set to -500; the failures in
                                // between leave the old value.
                                var errorcount = _mvId1000List[anIndexOfMvId1000].ErrorCounter;
                                errorcount++;
                                _mvId1000List[anIndexOfMvId1000].ErrorCounter = errorcount;
                                if (errorcount % 3 == 0)
                                {
                                    // wenn der Wert zu 3 mal nicht gelesen werden konnte, wird ein die temperature sensor als gestoert angesehen und wird eingefroren
                                    _chamber.SetAnalogInputValue(anIndexOfMvId1000, -500);
                                }

                                // This shares the logged-once flag with conversion errors, so only
                                // the first error of either kind is logged until a successful
                                // conversion clears the flag.
                                if (!_mvId1000List[anIndexOfMvId1000].ResponseErrorWasLogged)
                                {
                                    Logger.Log(LogLevel.Error,
                                        "ReadMvId1000 Name: " + aLName + " | Message: " + returnV.Message);
                                    _mvId1000List[anIndexOfMvId1000].ResponseErrorWasLogged = true;
                                }
                            }

                            // The last response type and message are stored after every attempt
                            // and decide, through the gate above, whether the next pass tries
                            // again.
                            _mvId1000List[anIndexOfMvId1000].HmiResponseType = returnV.Data;
                            _mvId1000List[anIndexOfMvId1000].ResponseMessage = returnV.Message;
                        }
                    }
                }
                else if (id == 1001 & writeMvId1001)
                {
                    // Same structure as the Id 1000 branch, but in the other direction: the
                    // chamber's current analog input value is written to the named variable.
                    lock (SyncRoot)
                    {
                        _mvId1001Counter++;
                        ushort anIndexOfMvId1001 = (ushort) (i + 1);

                        var aLName = _chamber.GetAnalogInputLName(anIndexOfMvId1001).Trim();
                        // The value to write comes from the chamber model's analog input, not from
                        // the controller.
                        double value = _chamber.GetAnalogInputValue(anIndexOfMvId1001);
                        if (!_mvId1001List.ContainsKey(anIndexOfMvId1001))
                        {
                            _mvId1001List.Add(anIndexOfMvId1001, new HmiProfile(aLName));
                        }

                        // Same gate as for Id 1000, except that the ErrorBecauseLocked case needs
                        // ErrorCounter above 3, that is at least 4.
                        if (_mvId1001List[anIndexOfMvId1001].ErrorCounter == 0 ||
                            _mvId1001List[anIndexOfMvId1001].ErrorCounter > 0 &&
                            (_mvId1001List[anIndexOfMvId1001].HmiResponseType
                                .Equals(HmiResponseType.ErrorArray) ||
                             _mvId1001List[anIndexOfMvId1001].HmiResponseType
                                 .Equals(HmiResponseType.ErrorBecauseLocked) &&
                             _mvId1001List[anIndexOfMvId1001].ErrorCounter > 3 &&
                             _mvId1001List[anIndexOfMvId1001].Name.Equals(aLName)))
                        {
                            if (!_mvId1001List[anIndexOfMvId1001].Name.Equals(aLName))
                            {
                                Logger.Log(LogLevel.Info,
                                    $"ReadMvId1001-VariableName was changed! Name: {aLName}");
                                // A rename also resets Typ to the -1 sentinel, which forces the
                                // type lookup below before the next write.
                                _mvId1001List[anIndexOfMvId1001].Name = aLName;
                                _mvId1001List[anIndexOfMvId1001].Typ = (HmiVariableTypeName) (-1);
                                _mvId1001List[anIndexOfMvId1001].HmiResponseType = (HmiResponseType) (-1);
                                _mvId1001List[anIndexOfMvId1001].ResponseMessage = string.Empty;
                                _mvId1001List[anIndexOfMvId1001].ErrorCounter = 0;
                                _mvId1001List[anIndexOfMvId1001].ResponseErrorWasLogged = false;
                            }

                            // The HMI type is looked up only while Typ is still the sentinel, then
                            // kept in the profile; a failed lookup increments ErrorCounter and is
                            // logged once.
                            if (_mvId1001List[anIndexOfMvId1001].Typ.Equals((HmiVariableTypeName) (-1)))
                            {
                                var returnV = SimPacInteraction.Rts.ReadHmiType(aLName, out readHmiTyp);
                                // Typ and the response are stored whether or not the lookup
                                // succeeded.
                                _mvId1001List[anIndexOfMvId1001].Typ = readHmiTyp;
                                _mvId1001List[anIndexOfMvId1001].HmiResponseType = returnV.Data;
                                _mvId1001List[anIndexOfMvId1001].ResponseMessage = returnV.Message;
                                if (returnV.Successful)
                                    Logger.Log(LogLevel.Debug,
                                        "Successful: WriteMvId1001-ReadHmiType Name: " + aLName +
                                        " | Value: " + value + " | Type: " + readHmiTyp);
                                else
                                {
                                    _mvId1001List[anIndexOfMvId1001].ErrorCounter++;
                                    if (!_mvId1001List[anIndexOfMvId1001].ResponseErrorWasLogged)
                                    {
                                        Logger.Log(LogLevel.Error,
                                            "WriteMvId1001-ReadHmiType Name: " + aLName + " | Value: " + value +
                                            " | Type: " + readHmiTyp + " | Message: " + returnV.Message);
                                        _mvId1001List[anIndexOfMvId1001].ResponseErrorWasLogged = true;
                                    }
                                }
                            }

                            // The write is attempted only when Typ holds something other than the
                            // -1 sentinel, which can happen on the same pass as a successful
                            // lookup.
                            if (!_mvId1001List[anIndexOfMvId1001].Typ.Equals((HmiVariableTypeName) (-1)))
                            {
                                // The WRITE command carries the variable's name and the value text,
                                // formatted from the double with the current culture.
                                var returnV = SimPacInteraction.Rts.SendCommand(string.Format("WRITE {0} {1}", aLName, value),
                                    out ret);
                                // A successful write clears the error count and re-arms logging; a
                                // failed one increments the count and logs only if nothing has
                                // been logged since the last success.
                                if (returnV.Successful)
                                {
                                    _mvId1001List[anIndexOfMvId1001].ErrorCounter = 0;
                                    _mvId1001List[anIndexOfMvId1001].ResponseErrorWasLogged = false;
                                }
                                else
                                {
                                    _mvId1001List[anIndexOfMvId1001].ErrorCounter++;
                                    if (!_mvId1001List[anIndexOfMvId1001].ResponseErrorWasLogged)
                                    {
                                        Logger.Log(LogLevel.Error,
                                            "WriteMvId1001 Name: " + aLName + " | Value: " + value + " | Type: " +
                                            _mvId1001List[anIndexOfMvId1001].Typ + " | Message: " + returnV.Message);
                                        _mvId1001List[anIndexOfMvId1001].ResponseErrorWasLogged = true;
                                    }
                                }

                                // As in the read branch, the response type kept here steers the
                                // gate on the next pass.
                                _mvId1001List[anIndexOfMvId1001].HmiResponseType = returnV.Data;
                                _mvId1001List[anIndexOfMvId1001].ResponseMessage = returnV.Message;
                            }
                        }
                    }
                }
            }
        }
    }
}
