using System.Drawing;
using System.Windows.Forms;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Setup
{
    partial class FormSimSetupC3K
    {

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSimSetupC3K));
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.gbxDirectories = new System.Windows.Forms.GroupBox();
            this.btnSelectProgram = new System.Windows.Forms.Button();
            this.btnSelectMeasure = new System.Windows.Forms.Button();
            this.tbxProgramData = new System.Windows.Forms.TextBox();
            this.tbxMeasuredData = new System.Windows.Forms.TextBox();
            this.lblProgramData = new System.Windows.Forms.Label();
            this.lblMeasuredData = new System.Windows.Forms.Label();
            this.lblChamberName = new System.Windows.Forms.Label();
            this.tbChamberName = new System.Windows.Forms.TextBox();
            this.lblNumberOfChamber = new System.Windows.Forms.Label();
            this.cbxNumber = new System.Windows.Forms.ComboBox();
            this.lblLicencesFree = new System.Windows.Forms.Label();
            this.lblLicencesPurchased = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.gbxInterfaces = new System.Windows.Forms.GroupBox();
            this.mtbIpAddress = new ObriRa.DALNOLOR.Simpati.Driver.C3K.IpTextBox();
            this.tbxHostName = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.tbxPort = new System.Windows.Forms.MaskedTextBox();
            this.rbTcpIpHostName = new System.Windows.Forms.RadioButton();
            this.rbTcpIpAdr = new System.Windows.Forms.RadioButton();
            this.cbxOverwriteChamberConfiguration = new System.Windows.Forms.CheckBox();
            this.folderSelect = new System.Windows.Forms.FolderBrowserDialog();
            this.lblLicencesPurchasedD = new System.Windows.Forms.Label();
            this.lblLicencesFreeD = new System.Windows.Forms.Label();
            this.pbSearch = new System.Windows.Forms.ProgressBar();
            this.cbxReadNameFromChamber = new System.Windows.Forms.CheckBox();
            this.gbxChamberName = new System.Windows.Forms.GroupBox();
            this.gbxDirectories.SuspendLayout();
            this.gbxInterfaces.SuspendLayout();
            this.gbxChamberName.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSearch
            // 
            resources.ApplyResources(this.btnSearch, "btnSearch");
            this.btnSearch.BackColor = System.Drawing.Color.Transparent;
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.UseVisualStyleBackColor = false;
            this.btnSearch.Click += new System.EventHandler(this.BtnSearch_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // gbxDirectories
            // 
            this.gbxDirectories.Controls.Add(this.btnSelectProgram);
            this.gbxDirectories.Controls.Add(this.btnSelectMeasure);
            this.gbxDirectories.Controls.Add(this.tbxProgramData);
            this.gbxDirectories.Controls.Add(this.tbxMeasuredData);
            this.gbxDirectories.Controls.Add(this.lblProgramData);
            this.gbxDirectories.Controls.Add(this.lblMeasuredData);
            resources.ApplyResources(this.gbxDirectories, "gbxDirectories");
            this.gbxDirectories.Name = "gbxDirectories";
            this.gbxDirectories.TabStop = false;
            // 
            // btnSelectProgram
            // 
            resources.ApplyResources(this.btnSelectProgram, "btnSelectProgram");
            this.btnSelectProgram.Name = "btnSelectProgram";
            this.btnSelectProgram.UseVisualStyleBackColor = true;
            this.btnSelectProgram.Click += new System.EventHandler(this.BtnSelecProgramData_Click);
            // 
            // btnSelectMeasure
            // 
            resources.ApplyResources(this.btnSelectMeasure, "btnSelectMeasure");
            this.btnSelectMeasure.Name = "btnSelectMeasure";
            this.btnSelectMeasure.UseVisualStyleBackColor = true;
            this.btnSelectMeasure.Click += new System.EventHandler(this.BtnSelectMeasuredData_Click);
            // 
            // tbxProgramData
            // 
            resources.ApplyResources(this.tbxProgramData, "tbxProgramData");
            this.tbxProgramData.Name = "tbxProgramData";
            // 
            // tbxMeasuredData
            // 
            resources.ApplyResources(this.tbxMeasuredData, "tbxMeasuredData");
            this.tbxMeasuredData.Name = "tbxMeasuredData";
            // 
            // lblProgramData
            // 
            resources.ApplyResources(this.lblProgramData, "lblProgramData");
            this.lblProgramData.Name = "lblProgramData";
            // 
            // lblMeasuredData
            // 
            resources.ApplyResources(this.lblMeasuredData, "lblMeasuredData");
            this.lblMeasuredData.Name = "lblMeasuredData";
            // 
            // lblChamberName
            // 
            resources.ApplyResources(this.lblChamberName, "lblChamberName");
            this.lblChamberName.Name = "lblChamberName";
            // 
            // tbChamberName
            // 
            this.tbChamberName.BackColor = System.Drawing.Color.LightGoldenrodYellow;
            resources.ApplyResources(this.tbChamberName, "tbChamberName");
            this.tbChamberName.Name = "tbChamberName";
            // 
            // lblNumberOfChamber
            // 
            resources.ApplyResources(this.lblNumberOfChamber, "lblNumberOfChamber");
            this.lblNumberOfChamber.Name = "lblNumberOfChamber";
            // 
            // cbxNumber
            // 
            this.cbxNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbxNumber, "cbxNumber");
            this.cbxNumber.FormattingEnabled = true;
            this.cbxNumber.Name = "cbxNumber";
            // 
            // lblLicencesFree
            // 
            resources.ApplyResources(this.lblLicencesFree, "lblLicencesFree");
            this.lblLicencesFree.Name = "lblLicencesFree";
            // 
            // lblLicencesPurchased
            // 
            resources.ApplyResources(this.lblLicencesPurchased, "lblLicencesPurchased");
            this.lblLicencesPurchased.Name = "lblLicencesPurchased";
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // gbxInterfaces
            // 
            this.gbxInterfaces.Controls.Add(this.mtbIpAddress);
            this.gbxInterfaces.Controls.Add(this.tbxHostName);
            this.gbxInterfaces.Controls.Add(this.lblPort);
            this.gbxInterfaces.Controls.Add(this.tbxPort);
            this.gbxInterfaces.Controls.Add(this.rbTcpIpHostName);
            this.gbxInterfaces.Controls.Add(this.rbTcpIpAdr);
            resources.ApplyResources(this.gbxInterfaces, "gbxInterfaces");
            this.gbxInterfaces.Name = "gbxInterfaces";
            this.gbxInterfaces.TabStop = false;
            // 
            // mtbIpAddress
            // 
            resources.ApplyResources(this.mtbIpAddress, "mtbIpAddress");
            this.mtbIpAddress.Name = "mtbIpAddress";
            this.mtbIpAddress.ToolTipText = global::ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties.Resources.MSG_NoValidIpAddress;
            // 
            // tbxHostName
            // 
            resources.ApplyResources(this.tbxHostName, "tbxHostName");
            this.tbxHostName.Name = "tbxHostName";
            // 
            // lblPort
            // 
            resources.ApplyResources(this.lblPort, "lblPort");
            this.lblPort.Name = "lblPort";
            // 
            // tbxPort
            // 
            resources.ApplyResources(this.tbxPort, "tbxPort");
            this.tbxPort.Name = "tbxPort";
            // 
            // rbTcpIpHostName
            // 
            resources.ApplyResources(this.rbTcpIpHostName, "rbTcpIpHostName");
            this.rbTcpIpHostName.Name = "rbTcpIpHostName";
            this.rbTcpIpHostName.UseVisualStyleBackColor = true;
            this.rbTcpIpHostName.CheckedChanged += new System.EventHandler(this.OnrbTcpIpAdr_CheckedChanged);
            this.rbTcpIpHostName.Click += new System.EventHandler(this.OnrbTcpIpAdr_CheckedChanged);
            // 
            // rbTcpIpAdr
            // 
            resources.ApplyResources(this.rbTcpIpAdr, "rbTcpIpAdr");
            this.rbTcpIpAdr.Checked = true;
            this.rbTcpIpAdr.Name = "rbTcpIpAdr";
            this.rbTcpIpAdr.TabStop = true;
            this.rbTcpIpAdr.UseVisualStyleBackColor = true;
            this.rbTcpIpAdr.CheckedChanged += new System.EventHandler(this.OnrbTcpIpAdr_CheckedChanged);
            this.rbTcpIpAdr.Click += new System.EventHandler(this.OnrbTcpIpAdr_CheckedChanged);
            // 
            // cbxOverwriteChamberConfiguration
            // 
            resources.ApplyResources(this.cbxOverwriteChamberConfiguration, "cbxOverwriteChamberConfiguration");
            this.cbxOverwriteChamberConfiguration.ForeColor = System.Drawing.SystemColors.Highlight;
            this.cbxOverwriteChamberConfiguration.Name = "cbxOverwriteChamberConfiguration";
            this.cbxOverwriteChamberConfiguration.UseVisualStyleBackColor = true;
            // 
            // lblLicencesPurchasedD
            // 
            resources.ApplyResources(this.lblLicencesPurchasedD, "lblLicencesPurchasedD");
            this.lblLicencesPurchasedD.Name = "lblLicencesPurchasedD";
            // 
            // lblLicencesFreeD
            // 
            resources.ApplyResources(this.lblLicencesFreeD, "lblLicencesFreeD");
            this.lblLicencesFreeD.ForeColor = System.Drawing.Color.Green;
            this.lblLicencesFreeD.Name = "lblLicencesFreeD";
            // 
            // pbSearch
            // 
            resources.ApplyResources(this.pbSearch, "pbSearch");
            this.pbSearch.Name = "pbSearch";
            this.pbSearch.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // cbxReadNameFromChamber
            // 
            this.cbxReadNameFromChamber.AutoEllipsis = true;
            this.cbxReadNameFromChamber.Checked = true;
            this.cbxReadNameFromChamber.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.cbxReadNameFromChamber, "cbxReadNameFromChamber");
            this.cbxReadNameFromChamber.Name = "cbxReadNameFromChamber";
            this.cbxReadNameFromChamber.UseVisualStyleBackColor = true;
            this.cbxReadNameFromChamber.CheckedChanged += new System.EventHandler(this.cbxReadNameFromChamber_CheckedChanged);
            // 
            // gbxChamberName
            // 
            resources.ApplyResources(this.gbxChamberName, "gbxChamberName");
            this.gbxChamberName.Controls.Add(this.cbxReadNameFromChamber);
            this.gbxChamberName.Controls.Add(this.tbChamberName);
            this.gbxChamberName.Controls.Add(this.lblChamberName);
            this.gbxChamberName.Name = "gbxChamberName";
            this.gbxChamberName.TabStop = false;
            // 
            // FormSimSetupC3K
            // 
            this.AcceptButton = this.btnSearch;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightGray;
            this.CancelButton = this.btnClose;
            this.Controls.Add(this.gbxChamberName);
            this.Controls.Add(this.pbSearch);
            this.Controls.Add(this.lblLicencesFreeD);
            this.Controls.Add(this.lblLicencesPurchasedD);
            this.Controls.Add(this.cbxOverwriteChamberConfiguration);
            this.Controls.Add(this.gbxInterfaces);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblLicencesFree);
            this.Controls.Add(this.lblLicencesPurchased);
            this.Controls.Add(this.lblNumberOfChamber);
            this.Controls.Add(this.cbxNumber);
            this.Controls.Add(this.gbxDirectories);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSearch);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "FormSimSetupC3K";
            this.Load += new System.EventHandler(this.FormSimSetupC3K_Load);
            this.gbxDirectories.ResumeLayout(false);
            this.gbxDirectories.PerformLayout();
            this.gbxInterfaces.ResumeLayout(false);
            this.gbxInterfaces.PerformLayout();
            this.gbxChamberName.ResumeLayout(false);
            this.gbxChamberName.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
