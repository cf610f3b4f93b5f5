/*
 * Runs a setup dialog where the user picks a chamber slot 01–99, a TCP/IP address or host name,
 * and the measured-data and program-data folders, then runs a SimSetupC3K scan on a worker thread.
 * On load it reads the licence count and paths from Globals.SimpatiSys and derives default data
 * folders from the system path. It then fills the chamber list and the licence labels. A slot
 * whose init file "simpati.cNN" exists under the init path is listed with a trailing "*", and each
 * such file counts as a used licence. The Search click validates its inputs before calling
 * StartSetup. PerformProgress holds the UI thread while the worker runs, then refreshes the list
 * and licence counts.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Globals = ObriRa.DALNOLOR.Simpati.Lib.Globals;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Setup
{
    public partial class FormSimSetupC3K : Form
    {
        #region Constants
        /// <summary>
        /// Default port, written into the port box on every load while that box is disabled.
        /// </summary>
        private const string Port = "2048";
        /// <summary>
        /// Appended to an installation path that already ends in a backslash, so the result also
        /// ends in a backslash.
        /// </summary>
        private const string MeasureFolder = @"MEASURE\";
        private const string SimprogFolder = @"SIMPROG\";
        #endregion
        #region Private Vars

        /// <summary>
        /// Passed unchanged to each SimSetupC3K this form creates.
        /// </summary>
        private readonly string _addressListFileName;
        /// <summary>
        /// Two-digit slot text with any "*" removed; set by StartSetup and reset to null on load.
        /// </summary>
        private String _chamberNumber;
        private string _initPath;

        /// <summary>
        /// Set only when the system path exists; it stays null otherwise, and the folder boxes then
        /// keep their designer text.
        /// </summary>
        private string _installationPath;
        private int _licences;
        private SimSetupC3K _simSetupC3K;
        private string _sysPath;
        /// <summary>
        /// Worker running SimSetupC3K.StartScan; PerformProgress polls IsAlive to know when the
        /// scan has ended.
        /// </summary>
        private Thread _tScanProcess;
        private IContainer components;
        private Button btnSearch;
        private Button btnClose;
        private GroupBox gbxDirectories;
        private Button btnSelectProgram;
        private Button btnSelectMeasure;
        private TextBox tbxProgramData;
        private TextBox tbxMeasuredData;
        private Label lblProgramData;
        private Label lblMeasuredData;
        private Label lblChamberName;
        private TextBox tbChamberName;
        private Label lblNumberOfChamber;
        private ComboBox cbxNumber;
        private Label lblLicencesFree;
        private Label lblLicencesPurchased;
        private Label lblDescription;
        private GroupBox gbxInterfaces;
        private TextBox tbxHostName;
        private Label lblPort;
        private MaskedTextBox tbxPort;
        private RadioButton rbTcpIpHostName;
        private RadioButton rbTcpIpAdr;
        private CheckBox cbxOverwriteChamberConfiguration;
        private FolderBrowserDialog folderSelect;
        private Label lblLicencesPurchasedD;
        private Label lblLicencesFreeD;
        private IpTextBox mtbIpAddress;
        private ProgressBar pbSearch;
        private CheckBox cbxReadNameFromChamber;
        private GroupBox gbxChamberName;
        #endregion

        #region Ctors
        /// <summary>
        /// InitializeComponent must run first because it creates the checkbox that
        /// overwriteConfiguration preselects.
        /// </summary>
        public FormSimSetupC3K(string addressListFileName, bool overwriteConfiguration)
        {
            InitializeComponent();
            _addressListFileName = addressListFileName;
            cbxOverwriteChamberConfiguration.Checked = overwriteConfiguration;
        }
        #endregion

        #region Form Handling
        /// <summary>
        /// Restores IP-address mode each time the form loads, whatever the previous selection was.
        /// </summary>
        private void FormSimSetupC3K_Load(object sender, EventArgs e)
        {
            _chamberNumber = null;
            rbTcpIpAdr.Checked = true;
            rbTcpIpHostName.Checked = false;
            tbxHostName.Enabled = false;
            mtbIpAddress.Enabled = true;
            tbxPort.Enabled = false;
            tbxPort.Text = Port;

            _licences = Globals.SimpatiSys.Licences;
            _sysPath = Globals.SimpatiSys.SystemPath;
            _initPath = Globals.SimpatiSys.InitPath;

            if (Directory.Exists(_sysPath))
            {
                // Walks two directory levels up from the system path with GetParent and adds a
                // trailing backslash, so that MeasureFolder and SimprogFolder can be appended
                // directly.
                _installationPath = Directory.GetParent(Directory.GetParent(_sysPath).FullName).FullName;
                _installationPath = _installationPath.EndsWith(@"\") ? _installationPath : _installationPath + @"\";
            }

            // Directory.Exists returns false for a null path, which covers the case where the
            // system path was missing.
            if (Directory.Exists(_installationPath))
            {
                tbxMeasuredData.Text = _installationPath + MeasureFolder;
                tbxProgramData.Text = _installationPath + SimprogFolder;
            }

            RefreshChambers();
            RefreshLicences();
        }
        #endregion

        #region Button Handling
        /// <summary>
        /// The free-licence label is always numeric, because RefreshLicences writes a number in
        /// both of its branches. A slot marked "*" already has an init file, so it passes this gate
        /// even when no licence is free.
        /// </summary>
        private void BtnSearch_Click(object sender, EventArgs e)
        {
            var allFine = true;
            var dataPathes = false;
            if (Convert.ToInt32(lblLicencesFreeD.Text) > 0 || cbxNumber.Text.Contains("*"))
            {
                // MaskFull is false until every required position of the mask from the resources
                // is filled.
                if (!tbxPort.MaskFull)
                {
                    MessageBox.Show(Properties.Resources.MSG_NoValidPort, Properties.Resources.MSG_Error,
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    allFine = false;
                }
                else
                {
                    // A zero port clears allFine, but the folder checks below still run, so all
                    // errors found are shown in one click.
                    if (Convert.ToInt32(tbxPort.Text) == 0)
                    {
                        MessageBox.Show(Properties.Resources.MSG_NoValidPort + Properties.Resources.Combination +
                                        Properties.Resources.MSG_NoValidPort,
                            Properties.Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        allFine = false;
                    }
                }

                // The DirectoryInfo constructor throws on an empty or malformed path; the catch
                // shows the message and leaves dataPathes false.
                try
                {
                    var measureDir = new DirectoryInfo(tbxMeasuredData.Text);
                    var programDir = new DirectoryInfo(tbxProgramData.Text);

                    if (!measureDir.Exists)
                    {
                        MessageBox.Show(Properties.Resources.MSG_MeasuredDataPathNotExist,
                            Properties.Resources.MSG_Error,
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else if (!programDir.Exists)
                    {
                        MessageBox.Show(Properties.Resources.MSG_ProgramDataPathNotExist, Properties.Resources.MSG_Error,
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        dataPathes = true;
                    }
                }
                catch (Exception exp)
                {
                    dataPathes = false;
                    MessageBox.Show(exp.Message, Properties.Resources.MSG_Error, MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                }

                if (allFine & dataPathes)
                {
                    // IPAddress.TryParse accepts the text, and ToString hands on the address in
                    // its canonical form.
                    if (rbTcpIpAdr.Checked)
                    {
                        IPAddress tcpIpAdr;
                        if (IPAddress.TryParse(mtbIpAddress.Text, out tcpIpAdr))
                            StartSetup(tcpIpAdr.ToString());
                        else
                        {
                            mtbIpAddress.Focus();
                            MessageBox.Show(Properties.Resources.MSG_NoValidIpAddress,
                                Properties.Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }

                    // This is a separate check rather than an else, but
                    // OnrbTcpIpAdr_CheckedChanged keeps exactly one of the two radio buttons
                    // checked.
                    if (rbTcpIpHostName.Checked)
                    {
                        // An empty host name is the only host-name case rejected here.
                        if (tbxHostName.Text.Length == 0)
                        {
                            MessageBox.Show(Properties.Resources.MSG_NoHostname, Properties.Resources.MSG_Error,
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }

                        StartSetup(tbxHostName.Text);
                    }
                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.MSG_NoLicences, Properties.Resources.MSG_Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// A selected "07*" becomes "07", which converts to 7, so the file removed below is the
        /// system path followed by "sim_c07".
        /// </summary>
        private void StartSetup(string strTcpIpAdrOrHost)
        {
            _chamberNumber = null;
            string number = cbxNumber.Items[cbxNumber.SelectedIndex].ToString();
            if (number.Contains("*"))
            {
                number = number.Substring(0, number.LastIndexOf('*'));
                _chamberNumber = number;
            }
            else
            {
                _chamberNumber = number;
            }

            // A failed delete is reported as Simpati or another process still running, and the
            // setup is abandoned before any thread starts.
            try
            {
                string sim = String.Format("{0}sim_c{1:00}", _sysPath, Convert.ToInt32(_chamberNumber));
                if (File.Exists(sim))
                    File.Delete(sim);
            }
            catch (Exception)
            {
                MessageBox.Show(
                    Properties.Resources.MSG_SimpatiOrProzessRun + Properties.Resources.NewLine +
                    Properties.Resources.MSG_PleaseStopAndTry,
                    Properties.Resources.MSG_Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            _simSetupC3K = new SimSetupC3K(_addressListFileName, Convert.ToInt32(_chamberNumber), 
                strTcpIpAdrOrHost, Convert.ToUInt16(tbxPort.Text), cbxOverwriteChamberConfiguration.Checked, 
                cbxReadNameFromChamber.Checked, tbChamberName.Text,
                tbxMeasuredData.Text, tbxProgramData.Text);
            // StartScan runs on the new thread, while PerformProgress blocks this UI thread until
            // that thread finishes.
            _tScanProcess = new Thread(_simSetupC3K.StartScan);
            _tScanProcess.Start();
            PerformProgress();
        }

        /// <summary>
        /// Disables every input so the settings cannot change during the scan. The loop sleeps 100
        /// ms per pass and shows the marquee bar only while IsRunning is true; Refresh is needed
        /// because the loop keeps the UI thread busy. Afterwards the list and licence labels are
        /// rebuilt, so a newly written init file shows up as "*" and as a used licence.
        /// </summary>
        private void PerformProgress()
        {
            cbxNumber.Enabled = false;
            gbxInterfaces.Enabled = false;
            tbChamberName.Enabled = false;
            gbxDirectories.Enabled = false;
            cbxOverwriteChamberConfiguration.Enabled = false;
            btnClose.Enabled = false;
            btnSearch.Enabled = false;
            while (_tScanProcess.IsAlive)
            {
                if (_simSetupC3K.IsRunning)
                {
                    pbSearch.Visible = true;
                    pbSearch.Refresh();
                }
                else
                {
                    pbSearch.Visible = false;
                    pbSearch.Refresh();
                }

                Thread.Sleep(100);
            }

            RefreshChambers();
            RefreshLicences();
            cbxNumber.Enabled = true;
            gbxInterfaces.Enabled = true;
            tbChamberName.Enabled = true;
            gbxDirectories.Enabled = true;
            cbxOverwriteChamberConfiguration.Enabled = true;
            btnClose.Enabled = true;
            btnSearch.Enabled = true;
        }

        /// <summary>
        /// Disposes the form directly; the designer also makes this the CancelButton, so Esc
        /// triggers it.
        /// </summary>
        private void BtnClose_Click(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// The browser opens at the current text, and the chosen folder gets a trailing backslash
        /// to match the default paths.
        /// </summary>
        private void BtnSelectMeasuredData_Click(object sender, EventArgs e)
        {
            folderSelect.SelectedPath = tbxMeasuredData.Text;
            if (folderSelect.ShowDialog() == DialogResult.OK)
            {
                tbxMeasuredData.Text = folderSelect.SelectedPath.EndsWith(@"\")
                    ? folderSelect.SelectedPath
                    : folderSelect.SelectedPath + @"\";
            }
        }

        private void BtnSelecProgramData_Click(object sender, EventArgs e)
        {
            folderSelect.SelectedPath = tbxProgramData.Text;
            if (folderSelect.ShowDialog() == DialogResult.OK)
            {
                tbxProgramData.Text = folderSelect.SelectedPath.EndsWith(@"\")
                    ? folderSelect.SelectedPath
                    : folderSelect.SelectedPath + @"\";
            }
        }

        #endregion

        #region Display

        /// <summary>
        /// Shared by CheckedChanged and Click on both radio buttons. Setting
        /// rbTcpIpHostName.Checked here re-enters this handler, which finds the state already
        /// consistent and changes nothing more.
        /// </summary>
        private void OnrbTcpIpAdr_CheckedChanged(object sender, EventArgs e)
        {
            if (rbTcpIpAdr.Checked)
            {
                tbxHostName.Enabled = false;
                mtbIpAddress.Enabled = true;
                rbTcpIpHostName.Checked = false;
            }
            else
            {
                mtbIpAddress.Enabled = false;
                tbxHostName.Enabled = true;
                rbTcpIpHostName.Checked = true;
            }
        }
        #endregion

        /// <summary>
        /// The loop runs i from 0 to 98, so it checks files "simpati.c01" to "simpati.c99". Free
        /// licences are the purchased count minus existing files, clamped at zero; for example 5
        /// purchased and 7 files give 0 free. With no licences both labels show "0", so only "*"
        /// slots can be set up.
        /// </summary>
        private void RefreshLicences()
        {
            var sims = 0;
            if (_licences > 0)
            {
                for (var i = 0; i < 99; i++)
                {
                    var chamberNr = String.Format("{0:00}", i + 1);
                    if (File.Exists(_initPath + "simpati.c" + chamberNr))
                        sims++;
                }

                var licFree = _licences - sims;
                licFree = licFree <= 0 ? 0 : licFree;
                lblLicencesPurchasedD.Text = Convert.ToString(_licences);
                lblLicencesFreeD.Text = Convert.ToString(licFree);
            }
            else
            {
                lblLicencesPurchasedD.Text = 0.ToString("0");
                lblLicencesFreeD.Text = 0.ToString("0");
            }
        }

        /// <summary>
        /// The list always holds exactly 99 entries, so the saved index stays valid after the
        /// rebuild. On the first call the list is empty and slot "01" is selected.
        /// </summary>
        private void RefreshChambers()
        {
            int selIndex = 0;
            if (cbxNumber.Items.Count > 0)
            {
                selIndex = cbxNumber.SelectedIndex;
            }
            cbxNumber.Items.Clear();
            for (var i = 1; i <= 99; i++)
            {
                var chamberNr = String.Format("{0:00}", i);
                if (File.Exists(_initPath + "simpati.c" + chamberNr))
                    cbxNumber.Items.Add(chamberNr + "*");
                else
                    cbxNumber.Items.Add(chamberNr);
            }

            cbxNumber.SelectedIndex = selIndex;
            cbxNumber.Refresh();
        }

        private void cbxReadNameFromChamber_CheckedChanged(object sender, EventArgs e)
        {
            // Color.Empty returns the box to its default background when the name is typed instead
            // of read.
            tbChamberName.BackColor = ((CheckBox)sender).Checked ? Color.LightGoldenrodYellow : Color.Empty;
        }
    }
}
