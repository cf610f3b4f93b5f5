/*
 * Moves files and program lists between the local side and the controller through
 * SimPacInteraction.FileTransfer, and passes pending program commands to the controller's
 * HMI.Prog.Control word. Rights files (.urc and .xml) are uploaded under a fixed controller name
 * and removed again when a local marker file asks for it. A bias file is uploaded under a mutex,
 * and the program-info file is downloaded. The program list proglist.l01 can be rebuilt from the
 * program files on the controller, generated from the _chamber slot state, or downloaded and
 * loaded into _chamber and _programTypeList. The upload and download helpers check
 * FtpCommunicationOk, log failures and return false or an unsuccessful Return instead of throwing.
 * After a list upload, the code sets the RefreshProgName bit in HMI.Prog.Control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static ObriRa.DALNOLOR.Simpati.Driver.C3K.SimPac;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;
using ObriRa.DALNOLOR.Lib.SimpacInteractions.FileTransfer;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using ObriRa.DALNOLOR.Simpati.Lib;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal partial class SimpatiChamber : IComparable
    {
        #region DoTransfer-, Reading- & Writing-, Loading- and Creating-Files

        /// <summary>
        /// Do the transfer of the ur-file and delete files on control and SIMPATI
        /// </summary>
        private void DoTransferUrcRightsToControl()
        {
            // Any exception in the body is logged here and the method returns normally, so callers
            // never see a failure.
            try
            {
                // The time stamp is taken before the FTP check, so it is updated even when the
                // method returns at once without doing anything.
                _dtLastTransferRightsToControl = DateTime.UtcNow;
                if (!FtpCommunicationOk) return;

                // The paths are joined by plain concatenation, so _simpatiInitPath must already
                // end with a separator. The local side uses backslashes and the controller path
                // uses forward slashes.
                var directoryFullPath = _simpatiInitPath + "UM\\";
                var directoryFtpPath  = SimpacRootDirectory + @"UM/";
                // Each chamber's local file is uploaded under the same fixed controller name. For
                // example, with SimpatiIndex 7 the file chamberRights_007.urc is sent as
                // UM/chamberRights.urc.
                var ftpFilename       = directoryFtpPath + "chamberRights.urc";

                var fileFullNameSrc = directoryFullPath + "chamberRights_" + SimpatiIndex.ToString("000") + ".urc";
                if (File.Exists(fileFullNameSrc))
                {
                    // The controller directory is created only when it is missing. If creation
                    // fails, the return below also skips the .del handling that follows.
                    if (!SimPacInteraction.FileTransfer.DirectoryExists(directoryFtpPath).Data)
                    {
                        Logger.Log(LogLevel.Warning, "UR-Directory not exists on controller. Try create the Program-Directory, ...");
                        if (!SimPacInteraction.FileTransfer.CreateDirectory(directoryFtpPath).Data)
                        {
                            Logger.Log(LogLevel.Error, "Directory could not be created: " + directoryFtpPath);
                            return;
                        }
                        else
                        {
                            Logger.Log(LogLevel.Info, "Create UR-Directory on control: " + directoryFtpPath);
                        }
                    }

                    // DoUploadFile deletes the old controller file before uploading. The local
                    // file is removed only after a successful upload, so a failed upload leaves it
                    // in place and the next call tries again.
                    if (DoUploadFile(fileFullNameSrc, ftpFilename))
                    {
                        Logger.Log(LogLevel.Info, "Synchronize file: " + fileFullNameSrc);

                        _chamber.WriteReportEntry(Resources.MSG_UserManagementFileSuccessfullyTransferred);
                        try
                        {
                            // Removing the source marks the transfer as done. If the delete fails,
                            // it is only logged, and the same file will be uploaded again on the
                            // next call.
                            File.Delete(fileFullNameSrc);
                        }
                        catch (Exception e1)
                        {
                            Logger.Log(LogLevel.Error, "Program File could not be deleted: " + e1.Message);
                        }                       
                    }
                }

                // A .del file with the same index is a request to remove the controller copy; only
                // its existence matters. When both the .urc and the .del file exist, the upload
                // runs first and the delete second, so the controller ends up without the file.
                fileFullNameSrc = directoryFullPath + "chamberRights_" + SimpatiIndex.ToString("000") + ".del";
                // The && makes sure the controller delete is only attempted when the marker
                // exists. DeleteFileOnControl counts as success whenever DeleteFile does not
                // throw.
                if (File.Exists(fileFullNameSrc) && DeleteFileOnControl(ftpFilename))
                {
                    Logger.Log(LogLevel.Info, "Delete file: " + fileFullNameSrc);

                    _chamber.WriteReportEntry(Resources.MSG_UserManagementFileSuccessfullyRemoved);
                    try
                    {
                        // Removing the marker stops the controller delete from running again on
                        // every call.
                        File.Delete(fileFullNameSrc);
                    }
                    catch (Exception e1)
                    {
                        Logger.Log(LogLevel.Error, "Program File could not be deleted: " + e1.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Do the transfer of the xml-file and delete files on control and SIMPATI
        /// </summary>
        private void DoTransferXmlRightsToControl()
        {
            // Works exactly like DoTransferUrcRightsToControl, but for the .xml rights file. It
            // sets the same time stamp field.
            try
            {
                _dtLastTransferRightsToControl = DateTime.UtcNow;
                if (!FtpCommunicationOk) return;

                var directoryFullPath = _simpatiInitPath + "UM\\";
                var directoryFtpPath  = SimpacRootDirectory + @"UM/";
                // The XML file also goes to one fixed controller name, so SimpatiIndex 3 uploads
                // chamberRights_003.xml as UM/chamberRights.xml.
                var ftpFilename       = directoryFtpPath + "chamberRights.xml";

                var fileFullNameSrc = directoryFullPath + "chamberRights_" + SimpatiIndex.ToString("000") + ".xml";
                if (File.Exists(fileFullNameSrc))
                {
                    if (!SimPacInteraction.FileTransfer.DirectoryExists(directoryFtpPath).Data)
                    {
                        Logger.Log(LogLevel.Warning, "UR-Directory not exists on controller. Try create the Program-Directory, ...");
                        if (!SimPacInteraction.FileTransfer.CreateDirectory(directoryFtpPath).Data)
                        {
                            Logger.Log(LogLevel.Error, "Directory could not be created: " + directoryFtpPath);
                            return;
                        }
                        else
                        {
                            Logger.Log(LogLevel.Info, "Create UR-Directory on control: " + directoryFtpPath);
                        }
                    }

                    if (DoUploadFile(fileFullNameSrc, ftpFilename))
                    {
                        Logger.Log(LogLevel.Info, "Synchronize file: " + fileFullNameSrc);

                        _chamber.WriteReportEntry(Resources.MSG_UserManagementFileSuccessfullyTransferred);
                        try
                        {
                            File.Delete(fileFullNameSrc);
                        }
                        catch (Exception e1)
                        {
                            Logger.Log(LogLevel.Error, "Program File could not be deleted: " + e1.Message);
                        }
                    }
                }

                // The removal marker for the XML file is the full file name plus .del, for example
                // chamberRights_003.xml.del, which keeps it apart from the .urc marker
                // chamberRights_003.del.
                fileFullNameSrc = directoryFullPath + "chamberRights_" + SimpatiIndex.ToString("000") + ".xml.del";
                if (File.Exists(fileFullNameSrc) && DeleteFileOnControl(ftpFilename))
                {
                    Logger.Log(LogLevel.Info, "Delete file: " + fileFullNameSrc);

                    _chamber.WriteReportEntry(Resources.MSG_UserManagementFileSuccessfullyRemoved);
                    try
                    {
                        File.Delete(fileFullNameSrc);
                    }
                    catch (Exception e1)
                    {
                        Logger.Log(LogLevel.Error, "Program File could not be deleted: " + e1.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Transfer the temperature-bias-file to control
        /// </summary>
        private void DoTransferBiasFileToControl(string pathForBiasFile)
        {
            try
            {
                // Without FTP the method returns before taking the mutex, so no detach is needed.
                if (!FtpCommunicationOk) return;

                // Bias access is serialised by a mutex, released also when the transfer throws.
                if (AttachMutexOfBiasAccess())                                                      // Get mutex
                {
                    try
                    {
                        // A missing controller directory is not created here. The upload is just
                        // skipped, and the mutex is still released by the finally.
                        if (SimPacInteraction.FileTransfer.DirectoryExists(pathForBiasFile).Data)      // Files will only transfered if path exists
                        {
                            // The target is the directory path returned by PimpDirectorySeparator
                            // with bias.txt appended. The local source below is passed as the bare
                            // name bias.txt.
                            var filePath = PimpDirectorySeparator(pathForBiasFile, false) + "bias.txt";

                            SimPacInteraction.FileTransfer.UploadFile("bias.txt", filePath);
                            Logger.Log(LogLevel.Info, "Written bias-File: " + filePath);
                        }
                    }
                    finally
                    {
                        // Detach is reached only when attach returned true, so a mutex that was
                        // never taken is never released.
                        DetachMutexOfBiasAccess();                                                  // Free mutex
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Transfer Progam-Info-File (proginfo.cxx) to Simpati
        /// </summary>
        private void DoTransferProgInfoFileToSimpati()
        {
            // Unlike the other transfers, this one logs a warning when there is no FTP connection
            // before returning.
            if (!FtpCommunicationOk)
            {
                Logger.Log(LogLevel.Warning, "No established FTP-Communication!");
                return;
            }
            
            try
            {
                // The local target name carries the index as two digits: SimpatiIndex 2 gives
                // proginfo.c02 under _simpatiInitPath. An index of 100 or more gives three digits,
                // for example proginfo.c100.
                var targetFileName = string.Format("{0}proginfo.c{1:D2}", _simpatiInitPath, SimpatiIndex);

                var sourceFileName = SimpacRootDirectory + "pac3000/simprog/programinfo.c02";

                // The .c02 source is tried first and .c01 is used only when .c02 does not exist.
                // If .c01 is missing as well, the download below fails and an error is logged.
                if (FtpCommunicationOk && !SimPacInteraction.FileTransfer.FileExists(sourceFileName, false).Data)
                {
                    sourceFileName = SimpacRootDirectory + "pac3000/simprog/programinfo.c01";
                }

                // The .Data flag of the download result decides between the info log and the error
                // log. Exceptions are logged separately by the catch.
                if (SimPacInteraction.FileTransfer.DownloadFile(sourceFileName, targetFileName).Data)
                {
                    Logger.Log(LogLevel.Info, "DoTransferProgInfoFileToSimpati: " + sourceFileName);
                }
                else
                {
                    Logger.Log(LogLevel.Error,                   "DoTransferProgInfoFileToSimpati: " + sourceFileName);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Do read all programs from control and create this list new together with automatic programs
        /// </summary>
        /// <returns>
        /// Return
        /// </returns>
        private Return DoRebuildListByProgramsOnControl()
        {
            try
            {
                // The list is reset before the FTP check, so even a call that fails at once leaves
                // the program slots cleared.
                InitProgList();

                if (!FtpCommunicationOk)
                    return new Return(false, "FTP Communication not Ok!");

                // The list is written into memory and uploaded while both streams are still open,
                // because disposing the writer at the end of the using also disposes the
                // MemoryStream.
                using (var memoryStream = new MemoryStream())
                using (var ms = new StreamWriter(memoryStream, Encoding.Default))
                {
                    var sourcePath = SimpacRootDirectory + @"pac3000/SimProg/";
                    if (!SimPacInteraction.FileTransfer.DirectoryExists(sourcePath).Data)
                    {
                        Logger.Log(LogLevel.Warning, "Program-Directory not exists on controller. Try create the Program-Directory, ...");
                        // The result of creating the directory is only logged. The rebuild goes on
                        // even if creation failed.
                        Logger.Log(SimPacInteraction.FileTransfer.CreateDirectory(sourcePath).Data ? LogLevel.Info : LogLevel.Error, "Create Program-Directory on control");
                    }

                    // Keys are file names such as P005.txt, and the lookups below depend on that.
                    // A null listing becomes an empty list, so the merge and the lookups are safe.
                    var directory = SimPacInteraction.FileTransfer.GetDirectoryListDetail(sourcePath, ".txt").Data ?? new SortedList<string, FileTransfer.FileListDetails>();            // All ASCII programs
                    var directoryBinaryInstructions = SimPacInteraction.FileTransfer.GetDirectoryListDetail(sourcePath, ".b01").Data;          // All binary programs
                    if (directoryBinaryInstructions != null)
                        foreach (var keyVal in directoryBinaryInstructions)
                            directory.Add(keyVal.Key, keyVal.Value);

                    if (directory.Count < 1)
                    {
                        Logger.Log(LogLevel.Warning, "DoRebuildListByProgramsOnControl: No automatic programs found!");
                    }

                    // Holds the old list, keyed by slot index. Each value is [name, third column,
                    // type], so names and types survive the rebuild.
                    var stExistingPrograms = new SortedList<ushort, string[]>();

                    var fileListName = "proglist.l01";
                    var filePathFtp  = sourcePath + fileListName;
                    if (SimPacInteraction.FileTransfer.FileExists(filePathFtp, false).Data)
                    {
                        var rsMemory = DownloadMemoryStreamFromFtpFile(filePathFtp);
                        if (rsMemory.Successful)
                        {
                            using (var streamReader = new StreamReader(new MemoryStream(rsMemory.Data.ToArray()), Encoding.Default))
                            {
                                string lineRead;
                                while ((lineRead = streamReader.ReadLine()) != null)
                                {
                                    var lstLine = lineRead.Split(new[] { ',' });
                                    if (lstLine.Length >= 3)
                                    {
                                        // A non-numeric first field throws and aborts the whole
                                        // rebuild. A negative number wraps in the ushort cast (for
                                        // example -1 becomes 65535) and is then rejected by the
                                        // range check.
                                        var index = (ushort)Convert.ToInt32(lstLine[0]);
                                        // Only slots 1 to 120 are kept. A slot that appears twice
                                        // makes SortedList.Add throw, which aborts the rebuild
                                        // through the outer catch.
                                        if (index > 0 && index < 121)
                                        {
                                            // The fourth field, the program type, is optional; a
                                            // line without it takes type 1 (TextNormal).
                                            stExistingPrograms.Add(index, new[] { lstLine[1], lstLine[2], lstLine.Length > 3 ? lstLine[3] : "1" });
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // If no program files were found, nothing is written, but the empty stream is
                    // still uploaded below, so proglist.l01 on the controller becomes empty.
                    if (directory.Count > 0)
                        for (ushort i = 1; i <= 120; i++)
                        {
                            // When both P###.txt and P###.b01 exist for a slot, the .txt entry
                            // wins and the .b01 file is ignored.
                            if (directory.ContainsKey(string.Format("P{0:000}.txt", i)))
                            {
                                // A program that appears as P###.txt takes its type from column 4
                                // of the old list. Without an old entry it falls back to TextNormal.
                                // Enum.Parse throws on an unknown type name, and that aborts the
                                // whole rebuild through the outer catch.
                                _programTypeList[i - 1] = stExistingPrograms.ContainsKey(i) ? (AutoProgTypes)Enum.Parse(typeof(AutoProgTypes), stExistingPrograms.Values[stExistingPrograms.IndexOfKey(i)][2]) : AutoProgTypes.TextNormal;

                                // Every slot that was found gets a step count of 1 in _chamber.
                                // The file written below, however, stores the program file's size
                                // in its third column.
                                _chamber.SetZpgPrgUsed(i, true);
                                _chamber.SetZpgPrgListName(i,  stExistingPrograms.ContainsKey(i) ? stExistingPrograms.Values[stExistingPrograms.IndexOfKey(i)][0] : string.Format("P{0:000}", i));
                                _chamber.SetZpgPrgListSteps(i, 1);

                                // Example: P005.txt of 1234 bytes with the old line "5,Heat,10,3"
                                // is written as "005,Heat,1234,3". Without an old line it becomes
                                // "005,Automatic_Program_005,1234,1", while _chamber gets the name
                                // P005.
                                ms.Write(stExistingPrograms.ContainsKey(i)
                                                ? string.Format("{0:000},{1},{2},{3}\r\n", i, stExistingPrograms.Values[stExistingPrograms.IndexOfKey(i)][0], directory.Values[directory.IndexOfKey(string.Format("P{0:000}.txt", i))].Size, stExistingPrograms.Values[stExistingPrograms.IndexOfKey(i)][2])
                                                : string.Format("{0:000},Automatic_Program_{1:000},{2},1\r\n", i, i, directory.Values[directory.IndexOfKey(string.Format("P{0:000}.txt", i))].Size));
                            }
                            else if (directory.ContainsKey(string.Format("P{0:000}.b01", i)))
                            {
                                // A binary program always gets BinarySymbolic in memory, and its
                                // line always has 2 in the type column, whatever type the old list
                                // held.
                                _programTypeList[i - 1] = AutoProgTypes.BinarySymbolic;
                                    
                                _chamber.SetZpgPrgUsed(i, true);
                                _chamber.SetZpgPrgListName(i,  stExistingPrograms.ContainsKey(i) ? stExistingPrograms.Values[stExistingPrograms.IndexOfKey(i)][0] : string.Format("P{0:000}", i));
                                _chamber.SetZpgPrgListSteps(i, 1);

                                ms.Write(stExistingPrograms.ContainsKey(i)
                                                ? string.Format("{0:000},{1},{2},2\r\n", i, stExistingPrograms.Values[stExistingPrograms.IndexOfKey(i)][0], directory.Values[directory.IndexOfKey(string.Format("P{0:000}.b01", i))].Size)
                                                : string.Format("{0:000},Automatic_Program_{1:000},{2},2\r\n", i, i, directory.Values[directory.IndexOfKey(string.Format("P{0:000}.b01", i))].Size));
                            }
                        }
                    // Flush moves the writer's buffered text into memoryStream. Without it, the
                    // upload could send a short or empty file.
                    ms.Flush();

                    // UploadMemoryStreamFileToFtp deletes the old list on the controller first, so
                    // a failed upload leaves the controller with no list.
                    var rs = new Return(UploadMemoryStreamFileToFtp(memoryStream, filePathFtp));
                    if (rs.Successful)
                    {
                        // Send broadcast
                        var rsRead = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.Control");
                        if (rsRead.Successful)
                        {
                            try
                            {
                                // Parse OperatingModeSimpati //
                                var mode = ConvUiString2Ui(rsRead.Data);
                                mode |= (uint)Prog_Control.RefreshProgName;
                                SimPacInteraction.Rts.SendCommand($"WRITE HMI.Prog.Control {mode}");
                            }
                            catch
                            { }
                        }
                    }

                    // The upload result decides the log level and is also what the method returns.
                    Logger.Log(rs.Successful ? LogLevel.Info : LogLevel.Error, "DoRebuildListByProgramsOnControl");
                    return rs;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return new Return(false, e.Message);
            }
        }

        /// <summary>
        /// Does the generate program list by SHM and transfer to control.
        /// </summary>
        /// <returns>Return</returns>
        private Return DoGenerateProgListByShmAndTransferToControl()
        {
            try
            {
                if (!FtpCommunicationOk)
                    return new Return(false, "ERROR: DoGenerateProgListByShmAndTransferToControl: FTP-Communication faild");

                using (var memoryStream = new MemoryStream())
                using (var ms = new StreamWriter(memoryStream, Encoding.Default))
                {
                    // Only slots marked used are written, in ascending order. The ushort loop
                    // covers slots 1 to 120.
                    for (ushort i = 1; i <= 120; i++)
                        if (_chamber.GetZpgPrgUsed(i))
                        {
                            // "#000" pads the slot number to three digits (1 becomes "001"). The
                            // type is written as its numeric value with "D", and Enum.Parse reads
                            // that back when the list is loaded. Names must not contain commas or
                            // line breaks, because the reader splits on commas and reads line by
                            // line.
                            ms.Write(i.ToString("#000") +
                                     "," + _chamber.GetZpgPrgListName(i) +
                                     "," + _chamber.GetZpgPrgListSteps(i).ToString() +
                                     "," + _programTypeList[i - 1].ToString("D") + "\r\n");
                        }
                    // Without this Flush, text still held in the writer's buffer would be missing
                    // from the upload.
                    ms.Flush();

                    // Transfer ProgList via FTP to control
                    // ####################################

                    var sourcePath = SimpacRootDirectory + @"pac3000/SimProg/";
                    var filePathFtp = sourcePath + "proglist.l01";
                    // The directory check comes after the content is built. Only the creation
                    // result is logged, and the upload is attempted either way.
                    if (!SimPacInteraction.FileTransfer.DirectoryExists(sourcePath).Data)
                    {
                        Logger.Log(LogLevel.Warning, "Program-Directory not exists on controller. Try create the Program-Directory, ...");
                        Logger.Log(SimPacInteraction.FileTransfer.CreateDirectory(sourcePath).Data ? LogLevel.Info : LogLevel.Error, "Create Program-Directory on control");
                    }

                    // On success, the same refresh-bit broadcast as in the rebuild is sent. Unlike
                    // the rebuild, success is not logged here; the caller logs it.
                    var rs = new Return(UploadMemoryStreamFileToFtp(memoryStream, filePathFtp));
                    if (rs.Successful)
                    {
                        // Send broadcast
                        var rsRead = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.Control");
                        if (rsRead.Successful)
                        {
                            try
                            {
                                // Parse OperatingModeSimpati //
                                var mode = ConvUiString2Ui(rsRead.Data);
                                mode |= (uint)Prog_Control.RefreshProgName;
                                SimPacInteraction.Rts.SendCommand($"WRITE HMI.Prog.Control {mode}");
                            }
                            catch
                            { }
                        }
                    }
                    // Returns the upload result. A failure of the broadcast step does not change
                    // it.
                    return rs;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return new Return(false, e.Message);
            }
        }

        /// <summary>
        /// Transfer the program list to the control and load it
        /// </summary>
        private void DoTransferProgListToSimpatiAndLoadIt()
        {
            try
            {
                // The stamp is set before the FTP check, so it also marks calls that return early.
                _dtLastTransferProgListToSimpatiAndLoadIt = DateTime.UtcNow;
                if (!FtpCommunicationOk) return;

                var sourcePath = SimpacRootDirectory + @"pac3000/SimProg/";
                var filePathFtp = sourcePath + "proglist.l01";

                // There are three outcomes. If the directory is missing, a list is generated from
                // the state InitProgList just set. If the list file is missing, the list is
                // rebuilt from the programs on the controller. Otherwise the existing list is
                // downloaded and loaded. The first two branches return without loading anything.
                if (!SimPacInteraction.FileTransfer.DirectoryExists(sourcePath).Data)
                {
                    Logger.Log(LogLevel.Warning, "Program-Directory not exists on controller. Try create the Program-Directory, ...");
                    if (!SimPacInteraction.FileTransfer.CreateDirectory(sourcePath).Data)
                    {
                        Logger.Log(LogLevel.Error, "Create Program-Directory on control");
                        return;
                    }
                    Logger.Log(LogLevel.Info, "Create Program-Directory on control");

                    Logger.Log(LogLevel.Warning, "Programlist not exists on controller. Initiate an empty program List, ...");
                    // The slots are reset before generating, so the uploaded list reflects the
                    // state right after InitProgList.
                    InitProgList();
                    var rs = DoGenerateProgListByShmAndTransferToControl();
                    if (rs.Successful)
                    { Logger.Log(LogLevel.Info, "Initiate an empty program List and transfer to control"); }
                    else
                    { Logger.Log(LogLevel.Error, "Generate ProgList by SharedMemory and transfer to control. Message: " + rs.Message); }
                    return;
                }

                if (!SimPacInteraction.FileTransfer.FileExists(filePathFtp, false).Data)
                {
                    Logger.Log(LogLevel.Warning, "Programlist not exists on controller. Rebuild program list by programs on control, ...");
                    // The rebuild also fills _chamber and _programTypeList, so no separate load is
                    // needed after it.
                    var rs = DoRebuildListByProgramsOnControl();
                    if (rs.Successful)
                    { Logger.Log(LogLevel.Info, "Rebuild program list by programs on control"); }
                    else
                    { Logger.Log(LogLevel.Error, "Rebuild program list by programs on control. Message: " + rs.Message); }
                    return;
                }


                var rsMemory = DownloadMemoryStreamFromFtpFile(filePathFtp);
                if (rsMemory.Successful)
                {
                    try
                    {
                        // The reset happens only after a successful download, so a failed download
                        // keeps the list currently in memory.
                        InitProgList();

                        using (var streamReader = new StreamReader(new MemoryStream(rsMemory.Data.ToArray()), Encoding.Default))
                        {
                            string lineRead;
                            while ((lineRead = streamReader.ReadLine()) != null)
                            {
                                var lstLine = lineRead.Split(new[] { ',' });
                                if (lstLine.Length >= 3)
                                {
                                    // Lines with fewer than three fields, or a slot outside 1 to
                                    // 120, are skipped.
                                    var index = (ushort)Convert.ToInt32(lstLine[0]);
                                    if (index > 0 && index < 121)
                                    {
                                        _chamber.SetZpgPrgUsed(index, true);
                                        _chamber.SetZpgPrgListName(index, lstLine[1]);
                                        // The steps column is parsed as a number and wraps in the
                                        // ushort cast (70000 becomes 4464). A non-numeric value
                                        // throws into the catch below: lines already read stay
                                        // applied and the remaining lines are dropped.
                                        _chamber.SetZpgPrgListSteps(index, (ushort)Convert.ToInt32(lstLine[2]));
                                        if (lstLine.Length > 3) // optional column with program type
                                        {
                                            // Enum.Parse accepts either the type name or its
                                            // number, so lines written with ToString("D") load
                                            // correctly. An unknown value throws and stops the
                                            // reading.
                                            _programTypeList[index - 1] = (AutoProgTypes)Enum.Parse(typeof(AutoProgTypes), lstLine[3]);
                                        }
                                        else
                                        {
                                            // If the list has no type column, the type is read per
                                            // slot from HMI.Prog.ProgTyp. If that read fails, the
                                            // slot keeps the type it had after InitProgList.
                                            var rsRead = SimPacInteraction.Rts.SendCommand($"READ HMI.Prog.ProgTyp[{index}]");
                                            if (rsRead.Successful)
                                            {
                                                _programTypeList[index - 1] = (AutoProgTypes)Enum.Parse(typeof(AutoProgTypes), rsRead.Data);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A parse error is logged here, and the slots set before the bad line are
                        // kept.
                        Logger.Log(LogLevel.Error, "DoTransferProgListToSimpatiAndLoadIt File could not be opened or read: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }
       
        #endregion

        #region Read/write File Methodes
        /// <summary>
        /// Deletes the file on control.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>true if the file was successfully deleted else false</returns>
        private bool DeleteFileOnControl(string fileName)
        {
            if (!FtpCommunicationOk) return false;

            try
            {
                // The result of DeleteFile is not inspected. The method returns true whenever no
                // exception is thrown, including when the file did not exist.
                SimPacInteraction.FileTransfer.DeleteFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return false;
            }
        }

        /// <summary>
        /// Do upload a file from PC-System to folder of control
        /// </summary>
        /// <param name="sourceFileName">Source path and filename</param>
        /// <param name="targetFileNameFtp">target path and filename in the FTP-folder</param>
        private bool DoUploadFile(string sourceFileName, string targetFileNameFtp)
        {
            if (!FtpCommunicationOk) return false;

            var returnValue = false;

            try
            {
                // The old target is removed first and the result is ignored, so a missing target
                // does not stop the upload. If the upload then fails, the controller has no copy
                // left.
                DeleteFileOnControl(targetFileNameFtp);

                // The method returns the .Data flag of the upload. An exception leaves it false
                // and is logged with the source and target names.
                returnValue = SimPacInteraction.FileTransfer.UploadFile(sourceFileName, targetFileNameFtp).Data;
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Error, "DoUploadFile: " + sourceFileName + " -> " + targetFileNameFtp + " " + e.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Do upload a file from PC-System to folder of control
        /// </summary>
        /// <param name="memoryStream">MemoryStream which contains the file to be transfered</param>
        /// <param name="targetFileNameFtp">target path and filename in the FTP-folder</param>
        private bool UploadMemoryStreamFileToFtp(MemoryStream memoryStream, string targetFileNameFtp)
        {
            if (!FtpCommunicationOk) return false;

            try
            {
                DeleteFileOnControl(targetFileNameFtp);

                // Same delete-then-upload order as DoUploadFile, but the data comes from a stream.
                // Exceptions become false.
                return SimPacInteraction.FileTransfer.UploadMemoryStream(memoryStream, targetFileNameFtp).Data;
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Error, "UploadMemoryStreamFileToFtp: " + targetFileNameFtp
                                                                                             + " " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Do download a file to the PC-System.
        /// </summary>
        /// <param name="sourceFileName">Source path and file name on the control</param>
        /// <param name="targetFileName">Target path and file name on the PC-System</param>
        private bool DoDownload(string sourceFileName, string targetFileName)
        {
            if (!FtpCommunicationOk) return false;

            var returnValue = false;
            try
            {
                // Returns false when there is no FTP connection, when the download reports
                // failure, or when it throws.
                returnValue = SimPacInteraction.FileTransfer.DownloadFile(sourceFileName, targetFileName).Data;
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Error, "DoDownload: " + sourceFileName + " -> " + targetFileName
                                                                                               + " " + e.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Do download a file to the PC-System.
        /// </summary>
        /// <param name="sourceFileName">Source path and file name on the control</param>
        private Return<MemoryStream> DownloadMemoryStreamFromFtpFile(string sourceFileName)
        {
            if (!FtpCommunicationOk) return new Return<MemoryStream>(false, "Error on FTP-Communication");
            try
            {
                // The library's Return is passed through as it is. Only thrown exceptions are
                // turned into an unsuccessful Return with the message attached.
                return SimPacInteraction.FileTransfer.DownloadMemoryStream(sourceFileName);
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Error, "DownloadMemoryStreamFromFtpFile: " + sourceFileName + " " + e.Message);
                return new Return<MemoryStream>(false, "ERROR: DownloadMemoryStreamFromFtpFile: " + sourceFileName + " " + e.Message);
            }
        }

        #endregion

        private void ZpgProgramModeSimpatiToControl()
        {
            // Pending commands are passed to the controller only while the Extern bit is set in
            // _simPacOperatingMode. Otherwise only the transfers run, and a start request is
            // refused.
            if ((_simPacOperatingMode & (int)ChbMode_EnWriteAcs.Extern) > 0)
            {
                // Optionen verarbeiten, die Controller und Simpati gemeinsam verarbeiten //
                var optPidAPC = _chamber.GetZpgPrgMode();
                // The control word is read, changed by every pending request, and written back
                // once at the end. Bits not touched by a request stay as they were read.
                var rsRead = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.Control");
                if (rsRead.Successful)
                {
                    try
                    {
                        // Parse OperatingModeSimpati //
                        var mode = ConvUiString2Ui(rsRead.Data);

                        if ((optPidAPC & 0x0010) > 0)                                   // AutoStop                 PID-APC
                        {
                            // Stop keeps only the three lowest bits of the control word. For
                            // example, 45 (0x2D) becomes 5. It also resets ProfileNo to 0 and
                            // records the current user as the one who stopped the program.
                            mode &= 0x0007;
                            SimPacInteraction.Rts.SendCommand("WRITE HMI.Prog.ProfileNo 0");
                            _chamber.SetZpgNameStopper(_chamber.GetNameUser());
                            _chamber.WriteReportEntry(Resources.MSG_AutoStop + Resources.Colon + _chamber.GetZpgPrgName());
                            _chamber.DelZpgPrgMode(0x0010);
                        }
                        // Pause and continue are checked separately, so both bits can be set in
                        // the same write when both were requested.
                        if ((optPidAPC & 0x0020) > 0)                                   // AutoPause                PID-APC
                        {
                            mode |= (uint)Prog_Control.Pause;
                            _chamber.WriteReportEntry(Resources.MSG_AutoPause + Resources.Colon + _chamber.GetZpgPrgName());
                            _chamber.DelZpgPrgMode(0x0020);
                        }
                        if ((optPidAPC & 0x0040) > 0)                                   // AutoContinue             PID-APC
                        {
                            mode |= (uint)Prog_Control.Continue;
                            _chamber.WriteReportEntry(Resources.MSG_AutoContinue + Resources.Colon + _chamber.GetZpgPrgName());
                            _chamber.DelZpgPrgMode(0x0040);
                        }
                        
                        // The start bit is set in the control word, but the request is not cleared
                        // here. It is checked again after the transfer step below.
                        if ((optPidAPC & 0x0008) > 0)                                   // AutoStart                PID-APC
                        {
                            mode |= (uint)Prog_Control.Start;
                        }

                        // If reading or parsing fails, the catch logs the raw value that was read,
                        // and no write takes place.
                        SimPacInteraction.Rts.SendCommand($"WRITE HMI.Prog.Control {mode}");
                    }
                    catch (Exception e)
                    { Logger.Log(LogLevel.Error, "HMI.Prog.Control|" + rsRead.Data + "|" + e.Message); }
                }

                // Runs even when the control word could not be read.
                DoDownloadOrUploadByZpg();

                // The mode is read again instead of reusing optPidAPC, so the start decision uses
                // the value as it stands after the transfer step.
                optPidAPC = _chamber.GetZpgPrgMode();
                if ((optPidAPC & 0x0008) > 0)                                           // AutoStart                PID-APC
                {
                    try
                    {
                        StartProgram();
                    }
                    catch (CommandException e)
                    {
                        ReportError(e.Message);
                    }
                    finally
                    {
                        // The start request is cleared even when StartProgram throws. Only a
                        // CommandException is caught and reported; any other exception leaves this
                        // method.
                        _chamber.DelZpgPrgMode(0x0008);
                    }
                }
            }
            else
            {
                // In internal mode, stop, pause and continue requests are not handled here and
                // stay pending. Only a start request is cleared, and it is reported as not
                // allowed.
                DoDownloadOrUploadByZpg();
                if ((_chamber.GetZpgPrgMode() & 0x0008) > 0)                            // AutoStart                PID-APC
                {
                    _chamber.DelZpgPrgMode(0x0008);
                    var msg = Resources.MSG_AutoProgStartNotAllowed + Resources.NewLine + Resources.NewLine + Resources.MSG_ChamberInInternalMode;
                    _chamber.WriteReportEntry(msg);
                    // The refusal is written to the report and also shown as an error message.
                    ShowErrorMessage(msg);
                }
            }
        }
    }
}
