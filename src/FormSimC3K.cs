/*
 * Runs a Windows Forms tray application that reads a chamber address list, starts communication
 * for each chamber it finds and shows their states in a grid that a timer rebuilds every 5000 ms.
 * The constructor stores the options and, only when it creates the named mutex itself, writes
 * bias.txt with the local UTC offset. Load fills the grid with gray placeholder rows, starts the
 * chambers with pauses and then starts the timer. Each tick re-applies the tray visibility flag,
 * checks the installation's exit mode, samples this process's CPU, memory and handle counts,
 * rewrites bias.txt once per day, rebuilds the rows and restarts stale chamber communication. Grid
 * row i is filled from chamber i in both Load and the tick, and the double-click handler relies on
 * that order.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ObriRa.Pos.Shm.Wrapper;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    public partial class FormSimC3K : Form
    {
        // ReSharper disable InconsistentNaming
        private const string AppName = "SimC3k";
        // ReSharper restore InconsistentNaming

        private readonly string _addressListFileName;
        /// <summary>
        /// Created in Load; the tick reads its pass value and exit mode from it.
        /// </summary>
        private Installation _installation;
        /// <summary>
        /// Filled from the address list in Load; chambers are looked up by position 0 to
        /// _numChambers - 1, the same positions as the grid rows.
        /// </summary>
        private SimPacCollection _chamberList;
        /// <summary>
        /// Count returned by ReadAddressList; every loop over chambers and grid rows uses it as the
        /// upper bound.
        /// </summary>
        private int _numChambers;
        private readonly bool _ignoreSerial;
        private readonly bool _ignoreNumberOfProfilesAndMessages;
        private readonly bool _setSerialToChamberName;
        /// <summary>
        /// Wanted visibility of the form. Each tick writes it back to Visible and to the Show and
        /// Hide menu items, so any handler that changes it takes effect on the next tick at the
        /// latest.
        /// </summary>
        private bool _visible;

        /// <summary>
        /// The peaks start at -1, so the first successful reading always becomes the new peak; they
        /// are shown after a slash behind the current value.
        /// </summary>
        private double _maxCpuLoad = -1;
        private double _maxPrivateMemory = -1;
        private int _maxHandles = -1;
        /// <summary>
        /// Day of year of the last bias write and daily log line; -1 matches no day, so the first
        /// tick writes bias.txt and logs once.
        /// </summary>
        private int _numDay = -1;
        /// <summary>
        /// 300 seconds, used both as the minimum gap between communication restarts and as the age
        /// at which a last successful try counts as stale.
        /// </summary>
        private readonly TimeSpan _diffTime300Sek = new TimeSpan(0, 0, 300);
        /// <summary>
        /// Created on first use in the tick and kept, so each NextValue call measures the span
        /// since the previous tick rather than starting over.
        /// </summary>
        private PerformanceCounter _pcCpuLoad;
        private PerformanceCounter _pcPrivateMemory;
        /// <summary>
        /// Named mutex shared with any process that opens the same name; it serializes writes to
        /// bias.txt. Stays null if creating it threw.
        /// </summary>
        private readonly Mutex _mutexOfBiasAccess;

        /// <summary>
        /// True only when the registry value reads exactly "1"; a missing key, a missing value
        /// (null ToString throws and is caught) or any other text gives false. In true mode,
        /// double-clicking the first column opens the web page instead of toggling communication.
        /// </summary>
        private bool IsPart11
        {
            get
            {
                var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\simpati\\ElfuhrElf");
                if (key == null) return false;
                try
                {
                    // ReSharper disable once PossibleNullReferenceException
                    return key.GetValue("Part11").ToString().Equals("1");
                }
                catch (NullReferenceException)
                {
                    return false;
                }
                finally
                {
                    // Runs after either return, so the key is closed whether or not the value
                    // could be read.
                    key.Close();
                }
            }
        }

        /// <summary>
        /// InitializeComponent runs first, so the designer controls exist before Load uses them.
        /// </summary>
        public FormSimC3K(string addressFileName, bool ignoreSerial, bool setSerialToChamberName,
            bool ignoreNumberOfProfilesAndMessages)
        {
            InitializeComponent();

            // Plain string concatenation: no path separator is added between the init path and the
            // given name.
            _addressListFileName = SimpatiSys.InitPath + addressFileName;
            _ignoreSerial = ignoreSerial;
            _ignoreNumberOfProfilesAndMessages = ignoreNumberOfProfilesAndMessages;
            _setSerialToChamberName = setSerialToChamberName;
            Logger.Log(LogLevel.Info, "SimC3k-Start-----------------------------------------------------------------------------------------------");

            // CreateMutex returns true only when this call created the mutex. If it already
            // existed, or creating it failed, no bias file is written here, and the first timer
            // tick writes it instead.
            if (CreateMutex(out _mutexOfBiasAccess, "SIMC3K_BIAS_ACCESS_MUTEX"))
            {
                CreateBiasFile();
            }
        }

        private void GvChambers_MouseClick(object sender, MouseEventArgs e)
        {
            // A click on the header or on empty space below the rows gives RowIndex -1 and clears
            // the selection, which the tick would otherwise restore.
            if (gvChambers.HitTest(e.X, e.Y).RowIndex < 0)
            {
                gvChambers.ClearSelection();
            }
        }

        /// <summary>
        /// The row index doubles as the chamber index, which holds because rows are added in
        /// chamber order, the columns are not sortable and users cannot add or delete rows.
        /// </summary>
        private void GvChambers_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var hti = gvChambers.HitTest(e.X, e.Y);
            if (hti.RowIndex < 0) return;
            var chamber = _chamberList.GetSimpatiChamber(hti.RowIndex);

            // Only the first column toggles communication, and only outside the registry mode;
            // every other double-click on a row opens the chamber's address in the default browser
            // unless the chamber is offline.
            if (hti.ColumnIndex == 0)
            {
                if (!IsPart11)
                {
                    if (!chamber.CommunicationMode.Equals(SimpatiChamber.CommunicationModes.Disabled))
                    {
                        // Default button is Cancel; only an explicit Yes disables communication,
                        // and No or Cancel leave it unchanged. The enable branch below follows the
                        // same rule.
                        if (MessageBox.Show(Properties.Resources.MSG_QuestionDisableCommunication, Properties.Resources.MSG_Question, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button3).Equals(DialogResult.Yes))
                        {
                            chamber.SetCommunication(false);
                        }
                    }
                    else
                    {
                        if (chamber.CommunicationMode.Equals(SimpatiChamber.CommunicationModes.Disabled))
                        {
                            if (MessageBox.Show(Properties.Resources.MSG_QuestionEnableCommunication, Properties.Resources.MSG_Question, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button3).Equals(DialogResult.Yes))
                            {
                                chamber.SetCommunication(true);
                            }
                        }
                    }
                }
                else
                {
                    // In registry mode the first column behaves like the others and opens the
                    // chamber's page.
                    if (!chamber.CommunicationMode.Equals(SimpatiChamber.CommunicationModes.Offline))
                    {
                        Process.Start("http://" + chamber.IpAddressOrHostname);
                    }
                }
            }
            else
            {
                if (!chamber.CommunicationMode.Equals(SimpatiChamber.CommunicationModes.Offline))
                {
                    Process.Start("http://" + chamber.IpAddressOrHostname);
                }
            }
        }

        /// <summary>
        /// Sets the flag only; Visible itself is set by the next tick from this value.
        /// </summary>
        private void FormSimC3K_MouseCaptureChanged(object sender, EventArgs e)
        {
            _visible = true;
        }

        /// <summary>
        /// Only a user close is turned into hide-to-tray. Other close reasons, such as
        /// Application.Exit or a Windows shutdown, still close the form; they also remove the tray
        /// icon here, on the window's thread, rather than leave it to the finalizer.
        /// </summary>
        private void FormSimC3K_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Normal;
                _visible = false;
                Visible = _visible;
                tsmiShow.Enabled = !_visible;
                tsmiHide.Enabled = _visible;
            }
            else
            {
                niSimC3k.Dispose();
            }
        }

        /// <summary>
        /// Builds the title, logs it, reads the address list, adds one placeholder row per chamber,
        /// starts every chamber's communication and finally starts the update timer.
        /// </summary>
        private void FormSimC3K_Load(object sender, EventArgs e)
        {
            Text = AppName + Properties.Resources.Combination + Assembly.GetExecutingAssembly().GetName().Version + Properties.Resources.Combination + _addressListFileName;
            var extension = _ignoreSerial ? Properties.Resources.TXT_IgnoreSerial : string.Empty;
            // Appends the second option text, with a slash in front only if something is already
            // there. With ignoreSerial and setSerialToChamberName set but not the profiles option,
            // the result is the ignore-serial text, a slash, then the chamber-name text.
            extension += string.IsNullOrEmpty(extension.Trim()) ? _ignoreNumberOfProfilesAndMessages ? Properties.Resources.TXT_IgnoreNumberOfProfilesAndMessages : string.Empty : _ignoreNumberOfProfilesAndMessages ? Properties.Resources.Slash + Properties.Resources.TXT_IgnoreNumberOfProfilesAndMessages : string.Empty;
            extension += string.IsNullOrEmpty(extension.Trim()) ? _setSerialToChamberName ? Properties.Resources.TXT_ChangeChamberNameToSerial : string.Empty : _setSerialToChamberName ? Properties.Resources.Slash + Properties.Resources.TXT_ChangeChamberNameToSerial : string.Empty;
            // The option texts are wrapped between ClipOn and ClipTo and added only when at least
            // one option is set.
            Text += string.IsNullOrEmpty(extension.Trim()) ? string.Empty : Properties.Resources.ClipOn + extension + Properties.Resources.ClipTo;
            Logger.Log(LogLevel.Info, Text);

            niSimC3k.Text = AppName + Properties.Resources.Combination + Assembly.GetExecutingAssembly().GetName().Version;

            _installation = new Installation();

            _chamberList = new SimPacCollection(_addressListFileName, _ignoreSerial, _ignoreNumberOfProfilesAndMessages, _setSerialToChamberName);
            // The false argument is passed straight to ReadAddressList; its returned count sets
            // how many rows and chambers everything below handles.
            _numChambers = _chamberList.ReadAddressList(false);
            Logger.Log(LogLevel.Info, "Chambers found: " + _numChambers);

            // With no chambers found, the form waits five seconds, logs and asks the application
            // to exit.
            if (_numChambers < 1)
            {
                Thread.Sleep(5000);
                Logger.Log(LogLevel.Info, "SimC3k-Exit (no chambers with SimPac-controller found)");
                Application.Exit();
            }

            for (var i = 0; i < _numChambers; i++)
            {
                var chamber = _chamberList.GetSimpatiChamber(i);

                // Placeholder row in gray: status Offline, CPU "---" and the establishing text in
                // the comment column. Only eight of the eleven cells are given, so the error
                // counter, restarts and version start empty until the first tick rebuilds the
                // rows.
                gvChambers.Rows.Add(new DataGridViewRow
                {
                    DefaultCellStyle = new DataGridViewCellStyle { ForeColor = Color.Gray },
                    Cells =
                    {
                        new DataGridViewTextBoxCell{ Value = Properties.Resources.MSG_Offline },
                        new DataGridViewTextBoxCell{ Value = chamber.SimpatiIndex },
                        new DataGridViewTextBoxCell{ Value = chamber.ChamberName },
                        new DataGridViewTextBoxCell{ Value = chamber.SerialNumberSimpati },
                        new DataGridViewTextBoxCell{ Value = chamber.IpAddressOrHostname },
                        new DataGridViewTextBoxCell{ Value = chamber.Port },
                        new DataGridViewTextBoxCell{ Value = "---" },
                        new DataGridViewTextBoxCell{ Value = Properties.Resources.MSG_EstablishingCommunication }
                    }
                });
            }
            // Adding rows selects the first one by default; clearing it prevents the tick from
            // carrying that selection over.
            gvChambers.ClearSelection();

            for (var i = 0; i < _numChambers; i++)
            {
                var chamber = _chamberList.GetSimpatiChamber(i);
                Logger.Log(LogLevel.Info, "Starting communication thread for chamber: " + chamber.SimpatiIndex);
                chamber.StartCommunication();
                Logger.Log(LogLevel.Info, "Running communication thread for chamber: " + chamber.SimpatiIndex);
                // Pauses one second after chambers 0, 5, 10 and so on. For 12 chambers that is
                // after 0, 5 and 10, three seconds in total, all on the UI thread before the timer
                // starts.
                if (i % 5 == 0)
                {
                    Thread.Sleep(1000);
                }
            }
            // The row count equals _numChambers at this point, since one row was added per
            // chamber.
            var numThreadRunning = gvChambers.Rows.Count;
            Logger.Log(LogLevel.Info, "All communication threads running for " + numThreadRunning + " chambers");

            // Only now do ticks begin, so the first refresh comes 5000 ms after all chambers were
            // started.
            timerUpdate.Start();
        }

        /// <summary>
        /// Toggles between shown and hidden. When shown, it restores a minimized window and brings
        /// it to the front.
        /// </summary>
        private void NiSimC3K_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            _visible = !Visible;
            Visible = _visible;
            tsmiShow.Enabled = !_visible;
            tsmiHide.Enabled = _visible;
            if (!_visible) return;
            WindowState = FormWindowState.Normal;
            Activate();
            BringToFront();
        }

        private void TsmiShow_Click(object sender, EventArgs e)
        {
            _visible = true;
            Visible = _visible;
            tsmiShow.Enabled = !_visible;
            tsmiHide.Enabled = _visible;
            WindowState = FormWindowState.Normal;
            Activate();
            BringToFront();
        }

        private void TsmiHide_Click(object sender, EventArgs e)
        {
            _visible = false;
            Visible = _visible;
            tsmiShow.Enabled = !_visible;
            tsmiHide.Enabled = _visible;
        }

        /// <summary>
        /// Asks with No as default. On Yes, every chamber is told to exit, then the exit is awaited
        /// before the application ends.
        /// </summary>
        private void TsmiClose_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.MSG_QuestionStopDriver, Properties.Resources.MSG_Question, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2).Equals(DialogResult.Yes))
            {
                for (var i = 0; i < _numChambers; i++)
                {
                    _chamberList.GetSimpatiChamber(i).SetExit();
                }
                bool exitDone = false;
                var toWait = new TimeSpan(0, 0, 10);
                var dtStart = DateTime.UtcNow;
                // Polls every 500 ms for at most 10 seconds, so about 20 checks. exitDone is set
                // to true each round and reset if any chamber is not done, so the loop ends early
                // only when all chambers report done.
                while (!exitDone && DateTime.UtcNow - dtStart < toWait)
                {
                    Thread.Sleep(500);
                    exitDone = true;
                    for (var i = 0; i < _numChambers; i++)
                    {
                        if (!_chamberList.GetSimpatiChamber(i).ExitDone) exitDone = false;
                    }
                }
                // After the 10 seconds without all chambers done, DoExit is called on every
                // chamber, including those already finished.
                if (!exitDone)
                {
                    for (var i = 0; i < _numChambers; i++)
                    {
                        _chamberList.GetSimpatiChamber(i).DoExit();
                    }
                }
                Logger.Log(LogLevel.Info, "Application Exit by user");
                Application.Exit();
            }
        }

        /// <summary>
        /// Returns createdNew from the Mutex constructor: true only if this call created the named
        /// mutex. The mutex is not owned initially; on an exception mut is null and the result
        /// stays false.
        /// </summary>
        private bool CreateMutex(out Mutex mut, string mutexName)
        {
            var result = false;
            try
            {
                mut = new Mutex(false, mutexName, out result);
                Logger.Log(LogLevel.Info, "StartSimC3k: new Mutex: SIMC3K_BIAS_ACCESS_MUTEX - " + (result ? "true" : "already exists"));
            }
            catch (Exception e)
            {
                // ReSharper disable once RedundantAssignment
                mut = null;
                Logger.Log(e);
            }
            return result;
        }

        /// <summary>
        /// Blocks without a timeout until the mutex is owned, also when it was abandoned. Returns
        /// false only if the wait throws for another reason.
        /// </summary>
        private bool AttachMutex(Mutex mut)
        {
            var result = false;
            try
            {
                mut.WaitOne();
                result = true;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                // When WaitOne throws AbandonedMutexException, the calling thread still owns the
                // mutex, so the result is true and the caller must release it as normal.
                result = ex is AbandonedMutexException;
            }
            return result;
        }

        /// <summary>
        /// ReleaseMutex throws if this thread does not own the mutex; that exception is logged and
        /// dropped.
        /// </summary>
        private void DetachMutex(Mutex mut)
        {
            try
            {
                mut.ReleaseMutex();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        public void CloseMutex(Mutex mut)
        {
            try
            {
                mut.Close();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Overwrites bias.txt in the working directory with one line "bias:" plus the negated
        /// local UTC offset in minutes, holding the named mutex while writing. If the mutex is
        /// null, AttachMutex fails on the call and the file is not written.
        /// </summary>
        private void CreateBiasFile()
        {
            var offset = DateTimeOffset.Now.Offset;
            // Negated offset: UTC+02:00 gives 120 minutes, so the file reads bias:-120; UTC-05:00
            // gives bias:300.
            var bias = -1.0 * offset.TotalMinutes;
            StreamWriter swBias = null;

            if (AttachMutex(_mutexOfBiasAccess))
            {
                try
                {
                    // append is false, so each call replaces the whole file. Encoding.Default is
                    // the system's ANSI code page on .NET Framework.
                    swBias = new StreamWriter("bias.txt", false, Encoding.Default);
                    swBias.WriteLine("bias:" + bias);
                    swBias.Flush();
                    Logger.Log(LogLevel.Info, "Created file bias.txt, offset: " + bias);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
                finally
                {
                    if (swBias != null)
                    {
                        swBias.Close();
                    }
                }
                // Released only after the writer is closed in finally, so another process holding
                // the mutex next sees a complete file.
                DetachMutex(_mutexOfBiasAccess);
            }
        }

        /// <summary>
        /// Runs every 5000 ms on the UI thread. One outer try logs any failure, so a bad tick never
        /// stops the timer.
        /// </summary>
        private void TimerUpdate_Tick(object sender, EventArgs e)
        {
            try
            {
                // Applies the flag set by the tray, menu or mouse capture handlers.
                Visible = _visible;
                tsmiShow.Enabled = !_visible;
                tsmiHide.Enabled = _visible;
                // Close in the tray menu is enabled only while the installation's pass value
                // equals this exact number.
                tsmiClose.Enabled = _installation.getAllPass() == 36863;

                // An exit mode above 1 signals every chamber to exit and ends the application at
                // once, without the wait loop used by the menu Close.
                if (_installation.getExitMode() > 1)
                {
                    for (var i = 0; i < _numChambers; i++)
                    {
                        var chamber = _chamberList.GetSimpatiChamber(i);
                        chamber.SetExit();
                    }
                    // Disabled before Application.Exit so no further tick runs while the form
                    // closes.
                    timerUpdate.Enabled = false;
                    Logger.Log(LogLevel.Info, "Application.Exit by simpati shutdown! ExitMode: " + _installation.getExitMode());
                    Application.Exit();
                }
                else
                {
                    double cpuLoad;
                    double privateMemory;
                    int handles;
                    try
                    {
                        cpuLoad = double.NaN;
                        try
                        {
                            if (_pcCpuLoad == null)
                            {
                                // Process-instance counter selected by the process name; if
                                // creation throws, the field stays null and the next tick tries
                                // again.
                                _pcCpuLoad = new PerformanceCounter
                                {
                                    CategoryName = "Process",
                                    CounterName = "% Processor Time",
                                    InstanceName = Process.GetCurrentProcess().ProcessName
                                };
                            }
                            // A rate counter's first NextValue returns 0, so the first tick shows
                            // 0.0; later ticks give the average over the 5 s between calls.
                            cpuLoad = _pcCpuLoad.NextValue();
                            if (cpuLoad > _maxCpuLoad) _maxCpuLoad = cpuLoad;
                            labelCpuLoad.Text = Properties.Resources.TXT_CpuLoad + Properties.Resources.NewLine + cpuLoad.ToString("0.0") + Properties.Resources.Percent + Properties.Resources.Slash + _maxCpuLoad.ToString("0.0") + Properties.Resources.Percent;
                        }
                        catch (Exception)
                        {
                            labelCpuLoad.Text = Properties.Resources.TXT_CpuLoad + Properties.Resources.NewLine + Properties.Resources.MSG_AccessDenied;
                        }

                        privateMemory = double.NaN;
                        try
                        {
                            if (_pcPrivateMemory == null)
                            {
                                _pcPrivateMemory = new PerformanceCounter
                                {
                                    CategoryName = "Process",
                                    CounterName = "Working Set - Private",
                                    InstanceName = Process.GetCurrentProcess().ProcessName
                                };
                            }
                            // The counter gives bytes; dividing by 1024 gives kilobytes, for
                            // example 52,428,800 bytes becomes 51,200 KB.
                            privateMemory = _pcPrivateMemory.NextValue() / 1024f;
                            if (privateMemory > _maxPrivateMemory) _maxPrivateMemory = privateMemory;
                            labelMemory.Text = Properties.Resources.TXT_Memory + Properties.Resources.NewLine + privateMemory.ToString("###,##0") + Properties.Resources.Kilobyte + Properties.Resources.Slash + _maxPrivateMemory.ToString("###,##0") + Properties.Resources.Kilobyte;
                        }
                        catch (Exception)
                        {
                            // Fallback when the private working set cannot be read: the same
                            // counter object is switched to Working Set.
                            try
                            {
                                if (_pcPrivateMemory == null)
                                {
                                    _pcPrivateMemory = new PerformanceCounter
                                    {
                                        CategoryName = "Process",
                                        CounterName = "Working Set",
                                        InstanceName = Process.GetCurrentProcess().ProcessName
                                    };
                                }
                                // Needed when the field already exists with the private name.
                                // After this the field keeps the Working Set name, so later ticks
                                // read it through the first branch without failing over again.
                                _pcPrivateMemory.CounterName = "Working Set";
                                privateMemory = _pcPrivateMemory.NextValue() / 1024f;
                                if (privateMemory > _maxPrivateMemory) _maxPrivateMemory = privateMemory;
                                labelMemory.Text = Properties.Resources.TXT_Memory + Properties.Resources.NewLine + privateMemory.ToString("###,##0") + Properties.Resources.Kilobyte + Properties.Resources.Slash + _maxPrivateMemory.ToString("###,##0") + Properties.Resources.Kilobyte;
                            }
                            catch (Exception)
                            {
                                labelMemory.Text = Properties.Resources.TXT_Memory + Properties.Resources.NewLine + Properties.Resources.MSG_AccessDenied;
                            }
                        }

                        // -1, like NaN for CPU and memory above, marks a value that could not be
                        // read; the daily log line prints the access-denied text for such values.
                        handles = -1;
                        try
                        {
                            handles = Process.GetCurrentProcess().HandleCount;
                            if (handles > _maxHandles) _maxHandles = handles;
                            labelHandles.Text = Properties.Resources.TXT_Handles + Properties.Resources.NewLine + handles + Properties.Resources.Slash + _maxHandles.ToString();
                        }
                        catch (Exception)
                        {
                            labelHandles.Text = Properties.Resources.TXT_Handles + Properties.Resources.NewLine + Properties.Resources.MSG_AccessDenied;
                        }
                        // The day of year changes at midnight, so bias.txt is rewritten and one
                        // statistics line is logged per day, plus once on the first tick.
                        if (_numDay != DateTime.Now.DayOfYear)
                        {
                            CreateBiasFile();
                            Logger.Log(LogLevel.Info, "CPU Load: " + (double.IsNaN(cpuLoad) ? Properties.Resources.MSG_AccessDenied : cpuLoad.ToString("##0")) + " %" + Properties.Resources.Slash + _maxCpuLoad.ToString("##0") + " % Memory: " + (double.IsNaN(privateMemory) ? Properties.Resources.MSG_AccessDenied : privateMemory.ToString("###,##0")) + " KB" + Properties.Resources.Slash + _maxPrivateMemory + " KB Handles: " + (handles.Equals(-1) ? Properties.Resources.MSG_AccessDenied : Convert.ToString(handles)) + Properties.Resources.Slash + _maxHandles.ToString());
                            _numDay = DateTime.Now.DayOfYear;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }

                    // Rows are cleared and rebuilt below, so the selected index is saved first and
                    // restored at the end if that row still exists.
                    var selRow = gvChambers.SelectedRows.Count > 0 ? gvChambers.SelectedRows[0].Index : -1;
                    gvChambers.Rows.Clear();
                    for (var i = 0; i < _numChambers; i++)
                    {
                        var chamber = _chamberList.GetSimpatiChamber(i);
                        var comment = chamber.GetComment();
                        // The comment cell is built from the chamber's comment, then its add-vars
                        // file name if set, then the seconds since the timestamp that matches the
                        // mode, each part separated by " | ".
                        if (!string.IsNullOrEmpty(chamber.AddvarsFileName))
                        {
                            comment += " | ";
                            comment += chamber.AddvarsFileName;
                        }

                        string stCommunication;
                        // Successful communication shows Active or an FTP error and counts from
                        // the last success; Offline counts from the last try; both failure modes
                        // show Failed and count from the last failure; Disabled adds no time.
                        switch (chamber.CommunicationMode)
                        {
                            case SimpatiChamber.CommunicationModes.SimpacComSuccessfully:
                                stCommunication = chamber.FtpCommunicationOk ? Properties.Resources.MSG_Active : Properties.Resources.MSG_FtpError;
                                // Shown with two decimals and a group separator, for example 12.5
                                // seconds as "12.50" and 1234 seconds as "1,234.00".
                                comment += " | " + (DateTime.Now - chamber.LastSuccessfulCommunication).TotalSeconds.ToString("#,##0.00");
                                break;
                            case SimpatiChamber.CommunicationModes.Offline:
                                stCommunication = Properties.Resources.MSG_Offline;
                                comment += " | " + (DateTime.Now - chamber.LastCommunicationTry).TotalSeconds.ToString("#,##0.00");
                                break;
                            case SimpatiChamber.CommunicationModes.SimpacComFailed:
                            case SimpatiChamber.CommunicationModes.SimpacSerialInvalid:
                                stCommunication = Properties.Resources.MSG_Failed;
                                comment += " | " + (DateTime.Now - chamber.LastFailedCommunication).TotalSeconds.ToString("#,##0.00");
                                break;
                            case SimpatiChamber.CommunicationModes.Disabled:
                                stCommunication = Properties.Resources.MSG_Disabled;
                                break;
                            default:
                                stCommunication = string.Empty;
                                break;
                        }

                        // The row color comes from the chamber. A negative CPU load is shown as
                        // "---", and a version of 0 or less as an empty cell.
                        gvChambers.Rows.Add(new DataGridViewRow
                        {
                            DefaultCellStyle = new DataGridViewCellStyle { ForeColor = chamber.Color },
                            Cells =
                            {
                                new DataGridViewTextBoxCell{ Value = stCommunication },
                                new DataGridViewTextBoxCell{ Value = chamber.SimpatiIndex },
                                new DataGridViewTextBoxCell{ Value = chamber.ChamberName },
                                new DataGridViewTextBoxCell{ Value = chamber.SerialNumberSimpati },
                                new DataGridViewTextBoxCell{ Value = chamber.IpAddressOrHostname },
                                new DataGridViewTextBoxCell{ Value = chamber.Port },
                                new DataGridViewTextBoxCell{ Value = chamber.GetCpuLoad() < 0 ? "---" : chamber.GetCpuLoad().ToString("#####0.0") },
                                new DataGridViewTextBoxCell{Value = comment},
                                new DataGridViewTextBoxCell{ Value = chamber.ComEerrorInRowCounter },
                                new DataGridViewTextBoxCell{ Value = chamber.NumRestarts },
                                new DataGridViewTextBoxCell{ Value = chamber.HmiVersion > 0.0 ? (object)chamber.HmiVersion : "" }
                            }
                        });
                        // A restart is considered only for chambers that are not disabled, have no
                        // restart running and were last restarted more than 300 seconds ago.
                        if (!chamber.CommunicationMode.Equals(SimpatiChamber.CommunicationModes.Disabled) && !chamber.CommunicationRestartProcessRunning && DateTime.UtcNow - chamber.LastCommunicationRestart > _diffTime300Sek)
                        {
                            // A default DateTime converted to UTC stands for no successful try
                            // yet. With a recorded success, the restart happens once it is over
                            // 300 s old; without one, it happens after more than 60 errors in a
                            // row.
                            if ((!chamber.LastCommunicationTrySuccessful.Equals(new DateTime().ToUniversalTime()) && DateTime.UtcNow - chamber.LastCommunicationTrySuccessful > _diffTime300Sek) || (chamber.LastCommunicationTrySuccessful.Equals(new DateTime().ToUniversalTime()) && chamber.ComEerrorInRowCounter > 60))
                            {
                                chamber.RestartCommunication();
                            }
                        }
                    }
                    gvChambers.ClearSelection();
                    // Restores the selection by position; the same index points to the same
                    // chamber, because rows are rebuilt in chamber order.
                    if (selRow >= 0 && gvChambers.Rows.Count > selRow) gvChambers.Rows[selRow].Selected = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
    }
}
