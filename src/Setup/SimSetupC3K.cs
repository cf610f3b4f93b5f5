/*
 * Registers a climate chamber controller at a given IP address and port by reading its name and
 * serial number over a connection, and then launching SimDeviceConfigurationWriter.exe to write
 * its configuration file. A constructor loads the chamber address list; StartScan then checks that
 * list for clashes on IP address, serial number and chamber index, asking the user before removing
 * each clashing entry. It backs up any existing configuration file, runs the writer process and
 * waits for it to finish. It then adds the new chamber to the list and reports the writer's exit
 * code in a message box. ExitCode and IsRunning hold the outcome for callers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Setup
{
    /// <summary>
    /// Holds one setup request, and its StartScan method shows message boxes, so it expects to run
    /// where WinForms dialogs can be shown.
    /// </summary>
    public class SimSetupC3K
    {
        /// <summary>
        /// Address list loaded from the init folder in the constructor and used for every clash
        /// check and for the final Add.
        /// </summary>
        private readonly SimPacCollection _chamberList;
        /// <summary>
        /// Chamber index as a string padded to at least two digits, so 3 becomes "03" and 12 stays
        /// "12"; it forms the configuration file suffix and a writer argument.
        /// </summary>
        private readonly string _chamberIndex;
        private readonly string _ipAddress;
        private readonly ushort _port;
        private readonly bool _overwriteConfiguration;
        /// <summary>
        /// Defaults to true; only the longer constructor can turn it off. With the short
        /// constructor the name is still read, but it is never passed on, because
        /// _optionalArguments is false.
        /// </summary>
        private readonly bool _readNameFromChamber = true;
        private string _chamberName;
        private readonly string _measurePath;
        private readonly string _programPath;
        private readonly bool _optionalArguments;
        private readonly string _simpatiInitPath;
        private readonly string _simpatiSystemPath;

        /// <summary>
        /// Equipment number read from the chamber during StartScan; it is used for the
        /// serial-number clash check and in the success message.
        /// </summary>
        private string _serialNumber;
        private string _simpatiConfigFileName;
        private SimpacInteractions _simPacInteraction;

        public bool IsRunning { get; private set; }
        public int ExitCode { get; private set; }

        public SimSetupC3K(string addressListFileName, int chamberIndex, string ipAddress, ushort port, bool overwriteConfiguration)
        {
            // Trailing backslashes are stripped so that a path quoted as the last part of an
            // argument cannot end in \" and escape its own closing quote.
            _simpatiInitPath = SimpatiSys.InitPath.TrimEnd(new []{'\\'});
            _simpatiSystemPath = SimpatiSys.SystemPath.TrimEnd(new []{'\\'});
            _chamberList = new SimPacCollection(Path.Combine(_simpatiInitPath, addressListFileName));
            // The list is cleared before reading so it holds only the file's current entries.
            _chamberList.Clear();
            _chamberList.ReadAddressList(true);
            _chamberIndex = chamberIndex.ToString("00");
            _ipAddress = ipAddress;
            _port = port;
            _overwriteConfiguration = overwriteConfiguration;
            IsRunning = false;
            // -1 is the result until the writer reports its own code, so early returns that set
            // nothing else leave it at -1.
            ExitCode = -1;
            _optionalArguments = false;
        }

        public SimSetupC3K(string addressListFileName, int chamberIndex, string ipAddress, ushort port, bool overwriteConfiguration, bool readNameFromChamber, string chamberName, string measurePath, string programPath)
        {
            _simpatiInitPath = SimpatiSys.InitPath.TrimEnd(new []{'\\'});
            _simpatiSystemPath = SimpatiSys.SystemPath.TrimEnd(new []{'\\'});
            
            _chamberList = new SimPacCollection(Path.Combine(_simpatiInitPath, addressListFileName));
            _chamberList.Clear();
            _chamberList.ReadAddressList(true);
            _chamberIndex = chamberIndex.ToString("00");
            _ipAddress = ipAddress;
            _port = port;
            _overwriteConfiguration = overwriteConfiguration;
            _readNameFromChamber = readNameFromChamber;
            // Backslashes are trimmed from both ends of the name, but only from the end of the two
            // paths.
            _chamberName = chamberName.Trim(new[] { '\\' });
            _measurePath = measurePath.TrimEnd(new[] { '\\' });
            _programPath = programPath.TrimEnd(new[] { '\\' });
            IsRunning = false;
            ExitCode = -1;
            // Marks that the name, measure path and program path are to be appended as extra
            // writer arguments.
            _optionalArguments = true;
        }

        private static string EscapeQuotes(string value)
        {
            // Returns an empty string for null, so a missing value still yields an empty quoted
            // argument; a"b becomes a\"b so that embedded quotes reach the writer literally.
            return value == null ? string.Empty : value.Replace("\"", "\\\"");
        }

        public void StartScan()
        {
            // Scanning proceeds only if the IP address is not yet listed or overwriting was
            // requested; otherwise it goes straight to the information message at the end.
            if (!_chamberList.IsIpAddressExists(_ipAddress) || _overwriteConfiguration)
            {
                SimpatiChamber simpatiChamber = null;
                try
                {
                    _simPacInteraction = new SimpacInteractions();
                    _simPacInteraction.Connect(_ipAddress, ConnectCommands.RtsPCore, null, null);

                    // A name read successfully from the chamber replaces any name given to the
                    // constructor; on failure the given name is kept.
                    if (_readNameFromChamber && _simPacInteraction.Rts.IsConnected)
                    {
                        var readName = _simPacInteraction.Rts.SendCommand("READ HMI.ChbInfo.Name");
                        if (readName.Successful)
                        {
                            _chamberName = readName.Data;
                        }
                    }

                    if (_simPacInteraction.Rts.IsConnected)
                    {
                        var readSerialNumber = _simPacInteraction.Rts.SendCommand("READ HMI.ChbInfo.EquipmNo");
                        if (readSerialNumber.Successful)
                        {
                            _serialNumber = readSerialNumber.Data;
                            // Reachable under overwrite: the IP address is already listed, so the
                            // user must confirm removing it. A refusal ends the scan with -102.
                            if (_chamberList.IsIpAddressExists(_ipAddress))
                            {
                                var ipAddressAlreadyUsed = MessageBox.Show(Resources.MSG_IpAddressAlreadyInUse + Resources.Combination + _ipAddress + Resources.NewLine + Resources.NewLine + Resources.MSG_DoYouWantToRemoveEntry, Resources.MSG_Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                                if (ipAddressAlreadyUsed.Equals(DialogResult.Yes))
                                {
                                    // If removal fails, the method returns silently and ExitCode
                                    // stays -1; the finally block still disconnects.
                                    if (!_chamberList.RemoveEntryWithIpAddress(_ipAddress))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    ExitCode = -102;
                                    return;
                                }
                            }

                            //display message box
                            if (_chamberList.IsSerialNumberExists(_serialNumber))
                            {
                                var serialNumberAlreadyUsed = MessageBox.Show(Resources.MSG_SerialNumberAlreadyInUse + Resources.Combination + readSerialNumber.Data + Resources.NewLine + Resources.NewLine + Resources.MSG_DoYouWantToRemoveEntry, Resources.MSG_Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                                if (serialNumberAlreadyUsed.Equals(DialogResult.Yes))
                                {
                                    if (!_chamberList.RemoveEntryWithSerialNumber(_serialNumber))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    ExitCode = -102;
                                    return;
                                }
                            }

                            // Turns the padded string back into a number, so "03" gives 3. A
                            // negative index such as "-03" throws here and reaches the outer
                            // catch.
                            var chamberIndexAsInt = Convert.ToUInt16(_chamberIndex);
                            if (_chamberList.IsSimpatiIndexExists(chamberIndexAsInt))
                            {
                                var simpatiIndexAlreadyUsed = MessageBox.Show(Resources.MSG_ChamberIndexAlreadyUsedInSimpati + Resources.Combination + _chamberIndex + Resources.NewLine + Resources.NewLine + Resources.MSG_DoYouWantToRemoveEntry, Resources.MSG_Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                                if (simpatiIndexAlreadyUsed.Equals(DialogResult.Yes))
                                {
                                    if (!_chamberList.RemoveEntryWithSimpatiIndex(chamberIndexAsInt))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    ExitCode = -102;
                                    return;
                                }
                            }

                            // The chamber record is built now but is only added to the list after
                            // the writer process has finished.
                            simpatiChamber = new SimpatiChamber(_ipAddress, _port, _serialNumber, chamberIndexAsInt);
                        }
                        else
                        {
                            // A failed serial-number read is reported the same way as a missing
                            // connection.
                            MessageBox.Show(Resources.MSG_NoSimPacFoundAtIpAddress +Resources.Combination + _ipAddress, Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(Resources.MSG_NoSimPacFoundAtIpAddress + Resources.Combination + _ipAddress, Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }

                    // With index "03", this gives "simpati.c03" in the init folder.
                    _simpatiConfigFileName = "simpati.c" + _chamberIndex;
                    if (File.Exists(Path.Combine(_simpatiInitPath, _simpatiConfigFileName)))
                    {
                        var confFileAlreadyExists = MessageBox.Show(Resources.MSG_ConfigurationFileAlreadyExists + Resources.Combination + _simpatiConfigFileName + Resources.NewLine + Resources.NewLine + Resources.MSG_DoYouWantOverwriteIt, Resources.MSG_Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (confFileAlreadyExists.Equals(DialogResult.Yes))
                        {
                            try
                            {
                                // Renames the old file by appending _ plus a
                                // day-month-year-hour-minute-second stamp and .bak. If the rename
                                // fails, only an information box is shown and the scan continues,
                                // so the writer may then find the file still present.
                                File.Move(Path.Combine(_simpatiInitPath, _simpatiConfigFileName), Path.Combine(_simpatiInitPath, _simpatiConfigFileName + "_" + DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".bak"));
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(Resources.MSG_BackupFailed+Resources.NewLine+Resources.NewLine+ex.Message, Resources.MSG_Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else
                        {
                            ExitCode = -102;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from connecting, the list checks or the dialogs ends the scan
                    // here without running the writer.
                    MessageBox.Show(ex.Message, Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                finally
                {
                    // Runs on every exit from the try block, including each early return, so the
                    // connection is closed before the writer starts.
                    _simPacInteraction.Disconnect(DisconnectCommands.All, null);
                }

                // Each value is wrapped in quotes and escaped, giving "name" "measure" "program";
                // the short constructor adds nothing.
                string optional = _optionalArguments ? "\"" + EscapeQuotes(_chamberName) + "\" \"" + EscapeQuotes(_measurePath) + "\" \"" + EscapeQuotes(_programPath) + "\"" : string.Empty;

                // Arguments are IP, port, padded index and the quoted init path, then the optional
                // part, for example <ip> <port> 03 "<init path>" "<name>" "<measure>" "<program>".
                var simDeviceConfigurationWriter = new Process
                {
                    StartInfo =
                    {
                        WorkingDirectory = _simpatiSystemPath,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        FileName = Path.Combine(_simpatiSystemPath, "SimDeviceConfigurationWriter.exe"),
                        Arguments = _ipAddress + " " + _port + " " + _chamberIndex + " \"" + _simpatiInitPath + "\" " + optional
                    }
                };
                try
                {
                    simDeviceConfigurationWriter.Start();

                    try
                    {
                        IsRunning = true;
                        // Blocks the calling thread and polls in 150 ms steps until the process
                        // has exited; IsRunning is true only while this loop runs.
                        do
                        {
                            if (simDeviceConfigurationWriter.HasExited)
                            {
                                IsRunning = false;
                            }
                        }
                        while (IsRunning && !simDeviceConfigurationWriter.WaitForExit(150));
                        IsRunning = false;
                        // ExitCode now comes from the writer itself, so 0 and the negative codes
                        // below replace the -1 default.
                        ExitCode = simDeviceConfigurationWriter.ExitCode;

                        // The chamber is added whatever the exit code is, unless its IP address is
                        // already listed, which can happen when an overwrite was done without
                        // removing the old entry.
                        if (!_chamberList.IsIpAddressExists(_ipAddress))
                        {
                            _chamberList.Add(simpatiChamber);
                        }

                        // Maps the writer's exit codes to messages: 0 is success, -1 to -5 are
                        // specific failures, and any other value gets a generic scan error.
                        switch (ExitCode)
                        {
                            case 0:
                                MessageBox.Show(string.Format(Resources.MSG_SimpacControllerFound, _serialNumber) + Resources.Combination + _ipAddress, Resources.MSG_Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                break;
                            case -1:
                                MessageBox.Show(Resources.MSG_1_ServerCommunicationError + Resources.Combination + _ipAddress, Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                break;
                            case -2:
                                MessageBox.Show(Resources.MSG_2_ChamberIndexIsInvalid + Resources.Combination + _chamberIndex, Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                break;
                            case -3:
                                MessageBox.Show(Resources.MSG_3_ConfigurationFileAlreadyExists + Resources.Combination + Path.Combine(_simpatiInitPath, _simpatiConfigFileName), Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                break;
                            case -4:
                                MessageBox.Show(Resources.MSG_4_ConfigurationFileIsReadonly + Resources.Combination + Path.Combine(_simpatiInitPath, _simpatiConfigFileName), Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                break;
                            case -5:
                                MessageBox.Show(Resources.MSG_5_ConfigurationFileCouldntCreated + Resources.Combination + Path.Combine(_simpatiInitPath, _simpatiConfigFileName), Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                break;
                            default:
                                MessageBox.Show(Resources.MSG_ErrorScanning + Resources.Combination + _ipAddress, Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                break;
                        }
                    }
                    catch
                    {
                        // Any exception while waiting or reporting kills the writer and names the
                        // configuration file in a plain message.
                        simDeviceConfigurationWriter.Kill();
                        MessageBox.Show(Resources.MSG_Killed_SimDeviceConfigurationWriter_ErrorCreatingInitFile + Resources.Combination + _simpatiConfigFileName);
                    }
                }
                catch (Exception ex)
                {
                    // Reached when the executable cannot be started, for example when it is
                    // missing from the system folder; ExitCode then stays -1.
                    MessageBox.Show(Resources.MSG_ErrorLaunching + Resources.Combination + simDeviceConfigurationWriter.StartInfo.FileName + Resources.Combination + ex.Message, Resources.MSG_Error);
                }
                // Releases the process handle whether or not the start succeeded.
                simDeviceConfigurationWriter.Dispose();
            }
            else
            {
                MessageBox.Show(Resources.MSG_IpAddressAlreadyInUse + Resources.Combination + _ipAddress, Resources.MSG_Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
