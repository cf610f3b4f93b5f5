/*
 * Handles the file and status traffic between this chamber object and its controller. ReadMSs
 * mirrors alarm activity and text into `_chamber`, and ReadProfileFormat logs the display format
 * of each channel. DoDownloadOrUploadByZpg reads request bits from `_chamber` and dispatches to
 * the program upload or download. Those methods, and the program delete, keep `_chamber`'s program
 * list, `_programTypeList` and the controller's `pac3000/SimProg` slot files in step; the upload
 * and delete then regenerate the list and set a refresh bit in HMI.Prog.Control.
 * DoTransferSimpacArchiveToSimpati moves finished .h/.r archive pairs from the controller to a
 * local folder and deletes them on the controller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using TabularProgramming;
using ObriRa.Pos.Shm.Wrapper;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal partial class SimpatiChamber : IComparable
    {
        #region Methods
        /// <summary>
        /// Polls each message's active flag and acts only on a change from the status stored in
        /// `_chamber`. A failed read leaves the stored status as it is, so the change is picked up
        /// on a later call.
        /// </summary>
        private void ReadMSs()
        {
            foreach (KeyValuePair<ushort, Message> msg in _messageList)
            {
                // The controller slot is addressed by ChamberIndex, while `_chamber` is addressed
                // by the dictionary key; the two numberings are not interchangeable.
                Return<string> err = SimPacInteraction.Rts.SendCommand($"READ HMI.MS[{msg.Value.ChamberIndex}].MsgActive");
                if (err.Successful)
                {
                    // Convert.ToBoolean on a string accepts only "True" or "False", ignoring case
                    // and surrounding whitespace. Any other reply, such as "1", throws
                    // FormatException, which nothing in this method catches.
                    bool simpatiErrorTriggered = Convert.ToBoolean(err.Data);

                    if (simpatiErrorTriggered != _chamber.GetErrorStatusById(msg.Key))
                    {
                        if (msg.Value.AddConfigured)
                        {
                            if (simpatiErrorTriggered)
                            {
                                // The controller's own text of the message is appended to the
                                // message text as the controller-side part. That happens only
                                // while the alarm is active.
                                Return<string> simpatiMessage = SimPacInteraction.Rts.SendCommand($"READ HMI.MS[{msg.Value.ChamberIndex}].Text");
                                if (simpatiMessage.Successful)
                                {
                                    // Taking the part before the first '|' strips any controller
                                    // text added earlier, so suffixes never pile up. Example:
                                    // "Door open | old" becomes "Door open | new", with the quotes
                                    // around the reply trimmed off.
                                    string val = _chamber.GetMSG_TextById(msg.Key).Split('|')[0].Trim();
                                    _chamber.SetMSG_TextById(msg.Key, val + " | " + simpatiMessage.Data.Trim('"'));
                                }
                            }
                            else
                            {
                                // When the alarm clears, the text drops back to its local part
                                // only, e.g. "Door open | Sensor" becomes "Door open".
                                string val = _chamber.GetMSG_TextById(msg.Key).Split('|')[0].Trim();
                                _chamber.SetMSG_TextById(msg.Key, val);
                            }
                        }
                        // The status is written after the text update, even when AddConfigured is
                        // false. Without this line the comparison above would stay unequal and the
                        // text would be rewritten on every poll.
                        _chamber.SetErrorStatusById(msg.Key, simpatiErrorTriggered);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the display format of every controller, analog output, internal analog input and
        /// counter, using one pattern for each group. A 1-based local number is mapped to the HMI
        /// index by `_hmiSorter`, the Format value is read and logged as "[n]-Name:
        /// digits.decimals".
        /// </summary>
        private void ReadProfileFormat()
        {
            try
            {
                for (ushort pv = 1; pv <= _chamber.GetNumControllers(); pv++)
                {
                    int profileIndex = _hmiSorter.GetCvIndex(pv);
                    // The read goes out before the id test, so a command is sent even for entries
                    // whose id is 65535; their result is simply not logged.
                    Return<string> profileFormat = SimPacInteraction.Rts.SendCommand($"READ HMI.CV[{profileIndex}].Format");
                    if ((_chamber.GetControllerId(pv) != 65535) && profileFormat.Successful)
                    {
                        try
                        {
                            // Every 'F' is removed before splitting. Example: "F5.2" gives
                            // ["5","2"] and logs "[1]-Name: 5.2"; ".2" gives ["","2"] and logs
                            // ".2". A reply without '.' has no pf[1] and throws, which the catch
                            // below logs along with the raw reply.
                            string[] pf = profileFormat.Data.Replace("F", string.Empty).Split('.');
                            string rrpf = $"[{pv}]-{_chamber.GetControllerLName(pv)}: ";
                            if (!string.IsNullOrEmpty(pf[0])) rrpf += pf[0];
                            if (!string.IsNullOrEmpty(pf[1])) rrpf += "." + pf[1];
                            Logger.Log(LogLevel.Write, rrpf);
                        }
                        catch (Exception e)
                        {
                            // Each entry has its own catch, so one unreadable format does not stop
                            // the remaining entries of the loop.
                            Logger.Log(LogLevel.Failure, $"HMI.CV[{profileIndex}].Format | {profileFormat.Data} | {e.Message}");
                        }
                    }
                }

                // Same pattern for analog outputs, mapped through GetSvIndex and read from HMI.SV.
                for (ushort av = 1; av <= _chamber.GetNumAnalogOuts(); av++)
                {
                    int analogOutIndex = _hmiSorter.GetSvIndex(av);
                    Return<string> analogOutFormat = SimPacInteraction.Rts.SendCommand($"READ HMI.SV[{analogOutIndex}].Format");
                    if ((_chamber.GetAnalogOutputId(av) != 65535) && analogOutFormat.Successful)
                    {
                        try
                        {
                            string[] pf = analogOutFormat.Data.Replace("F", string.Empty).Split('.');
                            string rrpf = $"[{av}]-{_chamber.GetAnalogOutputLName(av)}: ";
                            if (!string.IsNullOrEmpty(pf[0])) rrpf += pf[0];
                            if (!string.IsNullOrEmpty(pf[1])) rrpf += "." + pf[1];
                            Logger.Log(LogLevel.Write, rrpf);
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LogLevel.Failure, $"HMI.SV[{analogOutIndex}].Format | {analogOutFormat.Data} | {e.Message}");
                        }
                    }
                }

                // Same pattern for internal analog inputs, mapped through GetMvIndex and read from
                // HMI.MV.
                for (ushort av = 1; av <= _chamber.GetNumAnalogInIntern(); av++)
                {
                    int analogInIndex = _hmiSorter.GetMvIndex(av);
                    Return<string> analogInFormat = SimPacInteraction.Rts.SendCommand($"READ HMI.MV[{analogInIndex}].Format");
                    if ((_chamber.GetAnalogInputId(av) != 65535) && analogInFormat.Successful)
                    {
                        try
                        {
                            string[] pf = analogInFormat.Data.Replace("F", string.Empty).Split('.');
                            string rrpf = $"[{av}]-{_chamber.GetAnalogInputLName(av)}: ";
                            if (!string.IsNullOrEmpty(pf[0])) rrpf += pf[0];
                            if (!string.IsNullOrEmpty(pf[1])) rrpf += "." + pf[1];
                            Logger.Log(LogLevel.Write, rrpf);
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LogLevel.Failure, $"HMI.MV[{analogInIndex}].Format | {analogInFormat.Data} | {e.Message}");
                        }
                    }
                }

                // Same pattern for counters, mapped through GetCtIndex and read from HMI.CT.
                for (ushort cv = 1; cv <= _chamber.GetNumCounters(); cv++)
                {
                    int counterIndex = _hmiSorter.GetCtIndex(cv);
                    Return<string> counterFormat = SimPacInteraction.Rts.SendCommand($"READ HMI.CT[{counterIndex}].Format");
                    if ((_chamber.GetCounterId(cv) != 65535) && counterFormat.Successful)
                    {
                        try
                        {
                            string[] pf = counterFormat.Data.Replace("F", string.Empty).Split('.');
                            string rrpf = $"[{cv}]-{_chamber.GetCounterLName(cv)}: ";
                            if (!string.IsNullOrEmpty(pf[0])) rrpf += pf[0];
                            if (!string.IsNullOrEmpty(pf[1])) rrpf += "." + pf[1];
                            Logger.Log(LogLevel.Write, rrpf);
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LogLevel.Failure, $"HMI.CT[{counterIndex}].Format | {counterFormat.Data} | {e.Message}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only by exceptions outside the per-entry try blocks, such as from the
                // count or index lookups; those end all remaining loops.
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Reads the request bits once and dispatches. Bit value 2 or 1024 requests a transfer to
        /// the controller, and both are then cleared together with 1026 (2 + 1024). Bit value 4
        /// requests a transfer back and is cleared on its own. Both can run in one call,
        /// to-controller first. Because prgMode is captured up front, bits that change during the
        /// first transfer do not affect the second test.
        /// </summary>
        private void DoDownloadOrUploadByZpg()
        {
            if (!FtpCommunicationOk)
                return; //Event will never finish - but request will be renewed
            ushort prgMode = _chamber.GetZpgPrgMode();
            // The bits are cleared after the transfer returns, whether or not it succeeded. A
            // failure is signalled separately, through bit 8 inside the transfer.
            if (((prgMode & 2) > 0) || ((prgMode & 1024) > 0)) 
            {
                DoTransferProgramToControl();
                _chamber.DelZpgPrgMode(1026);
            }
            if ((prgMode & 4) > 0)
            {
                DoTransferProgramToSimpati();
                _chamber.DelZpgPrgMode(4);
            }
        }

        /// <summary>
        /// Sends one program to the controller's slot. A ".txt" name takes the text path: check the
        /// header and modification state, convert to a binary, upload the binary as .b01 and then
        /// the text as .txt. Any other name uploads the local .bNN as .b01 and removes the
        /// controller's .txt. On success the slot's list entries are updated, the list is
        /// regenerated, a refresh is requested and the transfer is reported. On failure bit 8 is
        /// cleared and an error reported.
        /// </summary>
        private void DoTransferProgramToControl()
        {
            if (!FtpCommunicationOk)
                return; //Event will never finish - but request will be renewed
            bool usePrgFromFolder = false;
            bool success = false;
            string nameToTransfer = "";
            string prgNameNoExtension = _chamber.GetZpgPrgDownName();
            // Path.GetExtension returns "" for a name without a dot. Examples: "Ramp.txt" becomes
            // "Ramp" on the text path; "Ramp.b01" becomes "Ramp" on the binary path; "Ramp" stays
            // unchanged on the binary path.
            string prgExtension = Path.GetExtension(prgNameNoExtension);
            if (!string.IsNullOrEmpty(prgExtension))
            {
                prgNameNoExtension = Path.GetFileNameWithoutExtension(prgNameNoExtension);
                if (prgExtension.ToLower().Equals(".txt"))
                    usePrgFromFolder = true;
            }

            // Mode is read again here rather than taken from the caller. The caller clears bit
            // 1024 only after this method returns, so the bit still selects the pool folder at
            // this point.
            string sourcefolder = ((_chamber.GetZpgPrgMode() & 1024) > 0) ? _simpatiProgPoolPath : _chamber.GetPrgPath();

            ushort prgNumber = _chamber.GetZpgDownPrgNumber();
            // "#000" pads to three digits, so program 7 maps to ".../SimProg/P007".
            string SimPacDestFileNameNoExt = $"{SimpacRootDirectory}pac3000/SimProg/P{prgNumber:#000}";

            // Called before any file is checked, so it runs even when the transfer below fails.
            DoTransferProgListToSimpatiAndLoadIt();

            if (usePrgFromFolder)
            {
                try
                {
                    string sourceFile = $@"{sourcefolder}{prgNameNoExtension}";
                    string xvarFilePath = $"{_simpatiInitPath}proginfo.c{SimpatiIndex:00}";
                    DataTable headerData = null;
                    bool headerFound = false;
                    bool isUnmodified = false;
                    // The two flags returned by reference choose the branch: no header, a modified
                    // program, or conversion and upload.
                    TableProgConverter.CheckIfProgramCanRun(sourceFile, xvarFilePath, ref headerData, ref headerFound, ref isUnmodified);

                    // After this log the method falls through with success still false, so the
                    // failure block at the end clears bit 8 and reports the error.
                    if (!headerFound)
                    {
                        Logger.Log(LogLevel.Failure, $"No matching profile found: {sourcefolder}{prgNameNoExtension}");
                    }
                    else if (!isUnmodified)
                    {
                        // This branch returns early and skips the final block, so it clears bit 8
                        // and reports the error itself.
                        _chamber.DelZpgPrgMode(8);
                        string msg = Resources.MSG_TransferProgramToControl + Resources.Colon + string.Format(Resources.MSG_TextPogramManipulated, prgNameNoExtension);
                        ReportError(msg);
                        Logger.Log(LogLevel.Failure, string.Format(Resources.MSG_TextPogramManipulated, sourcefolder + prgNameNoExtension));
                        return;
                    }
                    else
                    {
                        // The converter writes its output into `_folderForTemp` and its log into
                        // `_folderForLog`, so both must exist before the call.
                        if (!Directory.Exists(_folderForTemp))
                            Directory.CreateDirectory(_folderForTemp);
                        if (!Directory.Exists(_folderForLog))
                            Directory.CreateDirectory(_folderForLog);

                        string convertTextToBFileLog = $"{_folderForLog}ConvertTextToBFile_{SimpatiIndex}.log";

                        if (TableProgConverter.ConvertTextToBFile(SimpatiIndex, xvarFilePath, sourcefolder, prgNameNoExtension, _folderForTemp, prgNameNoExtension, convertTextToBFileLog))
                        {
                            // "#00" gives the local suffix from the chamber index: index 3 yields
                            // "Ramp.b03". The controller side is always named .b01.
                            string localFileOfSimProgTransfer = $@"{_folderForTemp}{prgNameNoExtension}.b{SimpatiIndex:#00}";
                            success = DoUploadFile(localFileOfSimProgTransfer, $"{SimPacDestFileNameNoExt}.b01");
                            // The temporary binary is removed whether or not the upload worked; a
                            // failed delete is only logged.
                            try { File.Delete(localFileOfSimProgTransfer); }
                            catch (Exception exception)
                            {
                                Logger.Log(LogLevel.Failure, "Program File could not be deleted: " + exception.Message);
                            }

                            if (success)
                            {
                                nameToTransfer = $@"{sourcefolder}{prgNameNoExtension}.txt";
                                // The text is uploaded only after the binary succeeded. From here
                                // success reflects the text upload, and nameToTransfer points at
                                // the .txt, so the size reported later is the text file's.
                                success = DoUploadFile(nameToTransfer, $"{SimPacDestFileNameNoExt}.txt");
                                if (success)
                                {
                                    // Programs are numbered from 1 and the type list from 0, so
                                    // program 7 is element 6.
                                    _programTypeList[prgNumber - 1] = SimPac.AutoProgTypes.TextNormal;
                                }
                            }
                        }
                        else
                        {
                            Logger.Log(LogLevel.Failure, "Konvert of txt-prgramm to bxx-program: " + _chamber.GetPrgPath() + prgNameNoExtension);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(LogLevel.Failure, "Download of txt prgramm: " + e.Message);
                }
            }
            else
            {
                // Binary path: the local file carries the chamber suffix (e.g. .b03), while the
                // controller copy is always .b01.
                nameToTransfer = $@"{sourcefolder}{prgNameNoExtension}.b{SimpatiIndex:#00}";
                success = DoUploadFile(nameToTransfer, $"{SimPacDestFileNameNoExt}.b01");
                if (success)
                {
                    // Removing the controller's .txt matters because DoTransferProgramToSimpati
                    // fetches a .txt whenever one exists in the slot, which would pair an old text
                    // with the new binary.
                    DeleteFileOnControl($"{SimPacDestFileNameNoExt}.txt");
                    _programTypeList[prgNumber - 1] = SimPac.AutoProgTypes.BinarySymbolic;
                }
            }

            if (success)
            {
                // Stays 0 if the file cannot be read; the value is used only in the report text.
                long fileLength = 0;
                try
                {
                    fileLength = new FileInfo(nameToTransfer).Length;
                }
                catch { }

                _chamber.SetZpgPrgUsed(prgNumber, true);
                // Spaces become underscores before the name goes into the program list, so "Hot
                // Soak" is stored as "Hot_Soak". The altered name also appears in the report.
                prgNameNoExtension = prgNameNoExtension?.Replace(" ", "_");
                _chamber.SetZpgPrgListName(prgNumber, prgNameNoExtension);
                FileInfo fileInfo = new FileInfo(nameToTransfer);
                _chamber.SetZpgPrgListSteps(prgNumber, (ushort)fileInfo.Length);
                // The list is regenerated after the slot entries are set, so the new program is
                // included. Its result only changes the report text; it does not undo the
                // transfer.
                Return result = DoGenerateProgListByShmAndTransferToControl();
                Return<string> retProgControl = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.Control");
                if (retProgControl.Successful)
                {
                    try
                    {
                        // Read-modify-write sets the RefreshProgName bit and keeps every other
                        // bit. Parse or write errors are swallowed, and a failed read skips the
                        // refresh entirely.
                        uint prgControl = ConvUiString2Ui(retProgControl.Data);
                        prgControl = prgControl | (uint)SimPac.Prog_Control.RefreshProgName;
                        SimPacInteraction.Rts.SendCommand($"WRITE HMI.Prog.Control {prgControl}");
                    }
                    catch
                    {
                    }
                }

                // The file size uses group separators, so 12345 is shown as "12,345" in an
                // invariant-like culture. The error suffix is added only when list generation
                // failed.
                string msg = Resources.MSG_TransferProgramToControl + Resources.Colon + prgNameNoExtension +
                             Resources.Combination + Resources.MSG_To + Resources.Combination +
                             Resources.MSG_ProgramPlace + Resources.Combination + prgNumber.ToString("00") + Resources.NewLine + Resources.NewLine +
                             Resources.MSG_FileSize + fileLength.ToString("#,##0") +
                             (result.Successful ? "" :
                                Resources.NewLine + Resources.NewLine + Resources.MSG_Error + Resources.Colon + "GenerateProgListByShmAndTransferToControl");
                _chamber.WriteReportEntry(msg, 0);
                // The prefix shows the chamber zero-based with two digits: SimpatiIndex 1 gives
                // "00".
                ShowMessage((SimpatiIndex - 1).ToString("#00") + ":0030:2000000#" + msg);
            }
            else
            {
                // Reached when no upload succeeded, including the no-header and conversion-failure
                // cases on the text path.
                _chamber.DelZpgPrgMode(8);
                string msg = Resources.MSG_TransferProgramToControl + Resources.Colon + prgNameNoExtension +
                             Resources.Combination + Resources.MSG_To + Resources.Combination +
                             Resources.MSG_ProgramPlace + Resources.Combination + prgNumber.ToString("00");
                ReportError(msg);
            }
        }

        /// <summary>
        /// Copies the controller slot P###.txt and/or P###.b01 into the local program path under
        /// the requested name. Each local target is deleted first. UnauthorizedAccessException
        /// aborts with an error report, while other delete errors are only logged. success holds
        /// the last download tried, so when both files exist the .b01 result replaces the .txt
        /// result. When neither exists, an error is reported.
        /// </summary>
        private void DoTransferProgramToSimpati()
        {           
            try
            {
                if (!FtpCommunicationOk)
                    return; //Event will never finish - but request will be renewed
                bool success = false;
                string sourcefile = _chamber.GetZpgPrgDownName();
                string destinationfile = _chamber.GetPrgPath();
                string fileToTransfer;
                ushort prgNumber = _chamber.GetZpgDownPrgNumber();
                string sourceFolder = SimpacRootDirectory + "pac3000/SimProg/";
                string fileToCheck = $"{sourceFolder}P{prgNumber:#000}.txt";
                // Only Data is read. A failed check counts as "not there", and that file is
                // skipped.
                Return<bool> doesFileExist = SimPacInteraction.FileTransfer.FileExists(fileToCheck, false);
                if (doesFileExist.Data)
                {
                    // Only a warning; the transfer goes ahead.
                    if (_programTypeList[prgNumber - 1] == SimPac.AutoProgTypes.SpecialExtensions)
                    {
                        Logger.Log(LogLevel.Warning, "Program with special extensions was detected, support for such programs may be limited!");
                    }
                    fileToTransfer = $"{sourceFolder}P{prgNumber:#000}.txt";
                    fileToCheck = $@"{destinationfile}{sourcefile}.txt";
                    try
                    {
                        System.IO.File.Delete(fileToCheck);
                    }
                    catch (UnauthorizedAccessException exptn)
                    {
                        Logger.Log(LogLevel.Failure, "Program File could not be deleted: " + exptn.Message);
                        string msg = (Resources.MSG_TransferProgramFromControl +
                                      Resources.Colon + Resources.MSG_ProgramPlace + Resources.Combination +
                                      prgNumber.ToString("00") + Resources.Combination +
                                      Resources.MSG_To + Resources.Combination + sourcefile);
                        ReportError(msg);
                        return;
                    }
                    catch (Exception exptn)
                    {
                        Logger.Log(LogLevel.Failure, "Program File could not be deleted: " + exptn.Message);
                    }
                    success = DoDownload(fileToTransfer, fileToCheck);
                }

                fileToCheck = $@"{sourceFolder}P{prgNumber:#000}.b01";
                doesFileExist = SimPacInteraction.FileTransfer.FileExists(fileToCheck, false);
                if (doesFileExist.Data)
                {
                    fileToTransfer = $"{sourceFolder}P{prgNumber:#000}.b01";
                    // The reverse of the upload mapping: the controller's .b01 is stored locally
                    // with the chamber suffix, e.g. .b03 for index 3.
                    fileToCheck = $@"{destinationfile}{sourcefile}.b{SimpatiIndex:#00}";
                    try
                    {
                        System.IO.File.Delete(fileToCheck);
                    }
                    catch (UnauthorizedAccessException exptn)
                    {
                        Logger.Log(LogLevel.Failure, "Program File could not be deleted: " + exptn.Message);
                        string msg = (Resources.MSG_TransferProgramFromControl +
                                      Resources.Colon + Resources.MSG_ProgramPlace + Resources.Combination +
                                      prgNumber.ToString("00") + Resources.Combination +
                                      Resources.MSG_To + Resources.Combination + sourcefile);
                        ReportError(msg);
                        return;
                    }
                    catch (Exception exptn)
                    {
                        Logger.Log(LogLevel.Failure, "Program File could not be deleted: " + exptn.Message);
                    }
                    // Overwrites any result of the .txt download above.
                    success = DoDownload(fileToTransfer, fileToCheck);
                }

                if (success)
                {
                    
                    string msg = Resources.MSG_TransferProgramFromControl +
                                                 Resources.Colon + Resources.MSG_ProgramPlace + Resources.Combination +
                                                 prgNumber.ToString("00") + Resources.Combination +
                                                 Resources.MSG_To + Resources.Combination + sourcefile;
                    _chamber.WriteReportEntry(msg, 0);
                    ShowMessage((SimpatiIndex - 1).ToString("#00") + ":0030:2000000#" + msg);
                }
                else
                {
                    string msg = (Resources.MSG_TransferProgramFromControl +
                           Resources.Colon + Resources.MSG_ProgramPlace + Resources.Combination +
                           prgNumber.ToString("00") + Resources.Combination +
                           Resources.MSG_To + Resources.Combination + sourcefile);
                    ReportError(msg);
                }
            }
            catch (Exception e)
            {
               // Exceptions are only logged here; unlike the failure branch, no error report is
               // shown.
               Logger.Log(e);
            }
        }

        /// <summary>
        /// Removes a program from the controller's list and slot. Unused slots return silently. The
        /// local entries are cleared and the list regenerated before any file is deleted. Only when
        /// generation and both deletes succeed is a refresh requested and the removal reported;
        /// every other path ends in ReportError.
        /// </summary>
        private void DoDeleteProgramOnControl(ushort programNumber)
        {
            try
            {
                if (!FtpCommunicationOk)
                    return; //Event will never finish - but request will be renewed
                if (!_chamber.GetZpgPrgUsed(programNumber))
                    return; //that Programm is not in program list
                // "000" pads the same way as "#000" in the transfer methods, so program 7 maps to
                // P007.
                string SimPacFileToDeleteNoExt = $"{SimpacRootDirectory}pac3000/SimProg/" + $"P{programNumber:000}";
                string prgName = _chamber.GetZpgPrgListName(programNumber);
                // The entries are cleared before the controller is touched, so they stay cleared
                // even when the later deletes fail and the error is reported.
                _chamber.SetZpgPrgUsed(programNumber, false);
                _chamber.SetZpgPrgListName(programNumber, string.Empty);
                _chamber.SetZpgPrgListSteps(programNumber, 0);
                _programTypeList[programNumber - 1] = SimPac.AutoProgTypes.NoProgramExist;
                Return result = DoGenerateProgListByShmAndTransferToControl();
                string msg = Resources.MSG_DeleteProgramFromControl + Resources.Colon +
                             Resources.ClipOn + $"{programNumber:00}" + Resources.ClipTo + Resources.Minus + prgName;
                if (result.Successful)
                {
                    // The .txt is deleted only after the .b01 delete reports success, because &&
                    // stops at the first false. A slot that holds only a binary has no .txt to
                    // delete.
                    if (SimPacInteraction.FileTransfer.DeleteFile($"{SimPacFileToDeleteNoExt}.b01").Data &&
                        (!SimPacInteraction.FileTransfer.FileExists($"{SimPacFileToDeleteNoExt}.txt", false).Data ||
                         SimPacInteraction.FileTransfer.DeleteFile($"{SimPacFileToDeleteNoExt}.txt").Data))
                    {
                        Return<string> retProgControl = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.Control");
                        if (retProgControl.Successful)
                        {
                            try
                            {
                                uint prgControl = ConvUiString2Ui(retProgControl.Data);
                                prgControl = prgControl | (uint)SimPac.Prog_Control.RefreshProgName;
                                SimPacInteraction.Rts.SendCommand($"WRITE HMI.Prog.Control {prgControl}");
                            }
                            catch
                            {
                            }
                        }
                        _chamber.WriteReportEntry(msg, 0);
                        ShowMessage((SimpatiIndex - 1).ToString("#00") + ":0030:2000000#" + msg);
                        // This return skips the ReportError below, which is reached only on
                        // failure.
                        return;
                    }
                }
                ReportError(msg);
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Moves finished archive pairs from the controller to a local folder. The .h files in
        /// sourcePath are listed, and the file for the current date is skipped. For each remaining
        /// file, .h and then .r are downloaded into `_folderForTemp`, moved to the destination with
        /// the simpatiIndex parameter as suffix (.h02/.r02 for 2), and deleted on the controller
        /// only when both destination files exist.
        /// </summary>
        private void DoTransferSimpacArchiveToSimpati(string sourcePath, string destinationPath, int simpatiIndex)
        {
            if (!FtpCommunicationOk)
                return; //if not possible event will never finish - but request will be renewed

            Logger.Log(LogLevel.Write, "START: DoTransferSimpacArchiveToSimpati");
            sourcePath = PimpDirectorySeparator(sourcePath, false);
            destinationPath = PimpDirectorySeparator(destinationPath, true);
            // This return comes after the START log, so no FINISHED line follows it.
            if (!_foundUsbStick)
                return;

            try
            {
                IList<string> transferFileList = SimPacInteraction.FileTransfer.GetDirectoryList(sourcePath, ".h").Data;
                if (transferFileList == null || transferFileList.Count < 1)
                    Logger.Log(LogLevel.Write, "No files for transfer found!");
                else
                {
                    // The current-date file is removed by exact name. The check inside the loop
                    // catches entries that differ, for example by carrying a path, and it also
                    // follows the clock if the date changes during the run.
                    string lastOpenedFile = $"{DateTime.Now:yyyy-MM-dd}.h";
                    transferFileList.Remove(lastOpenedFile);
                    Logger.Log(LogLevel.Write, "Found files for transfer: " + transferFileList.Count);
                    if (!Directory.Exists(_folderForTemp))
                        Directory.CreateDirectory(_folderForTemp);
                    // i counts only the files actually handled and drives the "n / total" progress
                    // text.
                    int i = 0;
                    foreach (string file in transferFileList)
                    {
                        string localFile = Path.GetFileNameWithoutExtension(file);
                        string today = $"{DateTime.Now:yyyy-MM-dd}";
                        if (localFile != today)
                        {
                            SetComment(Resources.MSG_SyncingFile + (i + 1) + Resources.Slash + transferFileList.Count);
                            Logger.Log(LogLevel.Write, "Syncing file: " + (i + 1) + " / " + transferFileList.Count);
                            // File.Delete does not throw for a missing file, so this only clears a
                            // leftover copy before the download.
                            try { File.Delete($@"{_folderForTemp}{localFile}.h"); }
                            catch (Exception e)
                            {
                                Logger.Log(LogLevel.Failure, "File could not be deleted: " + e.Message);
                            }
                            bool success = SimPacInteraction.FileTransfer.DownloadFile($@"{sourcePath}{localFile}.h", $@"{_folderForTemp}{localFile}.h").Data;
                            if (success)
                            {
                                Logger.Log(LogLevel.Write, $"FTP-Get: {sourcePath}{localFile}.h > {_folderForTemp}{localFile}.h");
                                try { File.Delete($@"{_folderForTemp}{localFile}.r"); }
                                catch (Exception e)
                                {
                                    Logger.Log(LogLevel.Failure, "File could not be deleted: " + e.Message);
                                }
                                // The .r is tried only after the .h arrived, and from here success
                                // reflects the .r download.
                                success = SimPacInteraction.FileTransfer.DownloadFile($@"{sourcePath}{localFile}.r", $@"{_folderForTemp}{localFile}.r").Data;
                                if (success)
                                {
                                    Logger.Log(LogLevel.Write, $"FTP-Get: {sourcePath}{localFile}.r > {_folderForTemp}{localFile}.r");
                                }
                                else
                                {
                                    Logger.Log(LogLevel.Failure, $"FTP-Get: {sourcePath}{localFile}.r > {_folderForTemp}{localFile}.r");
                                }
                            }
                            else
                            {
                                Logger.Log(LogLevel.Failure, $"FTP-Get: {sourcePath}{localFile}.h > {_folderForTemp}{localFile}.h");
                            }
                            i++;
                            if (success)
                            {
                                string newFileName = localFile;
                                // If either destination name is already taken, the base name gets
                                // "_" plus a yyyyMMddHHmmss timestamp, so existing files are never
                                // overwritten.
                                if (File.Exists(destinationPath + newFileName + ".h" + simpatiIndex.ToString("00")) ||
                                    File.Exists(destinationPath + newFileName + ".r" + simpatiIndex.ToString("00")))
                                    newFileName = newFileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                // If the .h move succeeds and the .r move fails, the .r stays in
                                // temp, the check below fails and the controller keeps both files.
                                // The next run then finds the .h taken and uses a timestamped
                                // name.
                                try
                                {
                                    File.Move($@"{_folderForTemp}{localFile}.h", destinationPath + newFileName + ".h" + simpatiIndex.ToString("00"));
                                    File.Move($@"{_folderForTemp}{localFile}.r", destinationPath + newFileName + ".r" + simpatiIndex.ToString("00"));
                                }
                                catch (Exception exc)
                                {
                                    Logger.Log(LogLevel.Failure, "File could not be moved: " + exc.Message);
                                }
                                // Controller files are deleted only after both local copies are
                                // confirmed, so nothing is lost when a move fails.
                                if (File.Exists(destinationPath + newFileName + ".h" + simpatiIndex.ToString("00")) &&
                                   File.Exists(destinationPath + newFileName + ".r" + simpatiIndex.ToString("00")))
                                {
                                    Logger.Log(DeleteFileOnControl($"{sourcePath}{localFile}.h") ? LogLevel.Write : LogLevel.Failure, $"FTP-Delete: {sourcePath}{localFile}.h");
                                    Logger.Log(DeleteFileOnControl($"{sourcePath}{localFile}.r") ? LogLevel.Write : LogLevel.Failure, $"FTP-Delete: {sourcePath}{localFile}.r");
                                }
                            }
                        }
                    }
                }
                Logger.Log(LogLevel.Write, "FINISHED: DoTransferSimpacArchiveToSimpati");
            }
            catch (Exception e)
            {
                // An exception ends the loop; files not yet handled stay on the controller for a
                // later call.
                SetComment("Exception DoTransferSimpacArchiveToSimpati");
                Logger.Log(e);
            }
        }
        #endregion
    }
}
