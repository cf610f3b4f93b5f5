namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    partial class FormSimC3K
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSimC3K));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            this.niSimC3k = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsSimC3k = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiShow = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiHide = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiClose = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundWorkerListView = new System.ComponentModel.BackgroundWorker();
            this.timerUpdate = new System.Windows.Forms.Timer(this.components);
            this.labelCpuLoad = new System.Windows.Forms.Label();
            this.labelMemory = new System.Windows.Forms.Label();
            this.labelHandles = new System.Windows.Forms.Label();
            this.gvChambers = new System.Windows.Forms.DataGridView();
            this.communication = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.index = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.chamberName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.serialNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ipAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.port = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cpu = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.comment = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ComEerrorInRowCounter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NumRestarts = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.HmiVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.scPerfCounter2 = new System.Windows.Forms.SplitContainer();
            this.scPerfCounter1 = new System.Windows.Forms.SplitContainer();
            this.dalnolorHeaderPanel1 = new ObriRa.DALNOLOR.Simpati.Lib.HeaderPanel.DalnolorHeaderPanel();
            this.cmsSimC3k.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvChambers)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.scPerfCounter2)).BeginInit();
            this.scPerfCounter2.Panel1.SuspendLayout();
            this.scPerfCounter2.Panel2.SuspendLayout();
            this.scPerfCounter2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scPerfCounter1)).BeginInit();
            this.scPerfCounter1.Panel1.SuspendLayout();
            this.scPerfCounter1.Panel2.SuspendLayout();
            this.scPerfCounter1.SuspendLayout();
            this.SuspendLayout();
            // 
            // niSimC3k
            // 
            this.niSimC3k.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.niSimC3k.ContextMenuStrip = this.cmsSimC3k;
            resources.ApplyResources(this.niSimC3k, "niSimC3k");
            this.niSimC3k.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NiSimC3K_MouseDoubleClick);
            // 
            // cmsSimC3k
            // 
            this.cmsSimC3k.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiShow,
            this.tsmiHide,
            this.tsSeparator,
            this.tsmiClose});
            this.cmsSimC3k.Name = "contextMenuStrip1";
            resources.ApplyResources(this.cmsSimC3k, "cmsSimC3k");
            // 
            // tsmiShow
            // 
            this.tsmiShow.Name = "tsmiShow";
            resources.ApplyResources(this.tsmiShow, "tsmiShow");
            this.tsmiShow.Click += new System.EventHandler(this.TsmiShow_Click);
            // 
            // tsmiHide
            // 
            resources.ApplyResources(this.tsmiHide, "tsmiHide");
            this.tsmiHide.Name = "tsmiHide";
            this.tsmiHide.Click += new System.EventHandler(this.TsmiHide_Click);
            // 
            // tsSeparator
            // 
            this.tsSeparator.Name = "tsSeparator";
            resources.ApplyResources(this.tsSeparator, "tsSeparator");
            // 
            // tsmiClose
            // 
            this.tsmiClose.Name = "tsmiClose";
            resources.ApplyResources(this.tsmiClose, "tsmiClose");
            this.tsmiClose.Click += new System.EventHandler(this.TsmiClose_Click);
            // 
            // timerUpdate
            // 
            this.timerUpdate.Interval = 5000;
            this.timerUpdate.Tick += new System.EventHandler(this.TimerUpdate_Tick);
            // 
            // labelCpuLoad
            // 
            resources.ApplyResources(this.labelCpuLoad, "labelCpuLoad");
            this.labelCpuLoad.Name = "labelCpuLoad";
            // 
            // labelMemory
            // 
            resources.ApplyResources(this.labelMemory, "labelMemory");
            this.labelMemory.Name = "labelMemory";
            // 
            // labelHandles
            // 
            resources.ApplyResources(this.labelHandles, "labelHandles");
            this.labelHandles.Name = "labelHandles";
            // 
            // gvChambers
            // 
            this.gvChambers.AllowUserToAddRows = false;
            this.gvChambers.AllowUserToDeleteRows = false;
            this.gvChambers.AllowUserToResizeRows = false;
            resources.ApplyResources(this.gvChambers, "gvChambers");
            this.gvChambers.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gvChambers.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.gvChambers.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gvChambers.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gvChambers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gvChambers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.communication,
            this.index,
            this.chamberName,
            this.serialNo,
            this.ipAddress,
            this.port,
            this.cpu,
            this.comment,
            this.ComEerrorInRowCounter,
            this.NumRestarts,
            this.HmiVersion});
            this.gvChambers.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.gvChambers.MultiSelect = false;
            this.gvChambers.Name = "gvChambers";
            this.gvChambers.ReadOnly = true;
            this.gvChambers.RowHeadersVisible = false;
            this.gvChambers.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.gvChambers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvChambers.StandardTab = true;
            this.gvChambers.MouseClick += new System.Windows.Forms.MouseEventHandler(this.GvChambers_MouseClick);
            this.gvChambers.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.GvChambers_MouseDoubleClick);
            // 
            // communication
            // 
            resources.ApplyResources(this.communication, "communication");
            this.communication.Name = "communication";
            this.communication.ReadOnly = true;
            this.communication.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // index
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.index.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this.index, "index");
            this.index.Name = "index";
            this.index.ReadOnly = true;
            this.index.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // chamberName
            // 
            resources.ApplyResources(this.chamberName, "chamberName");
            this.chamberName.Name = "chamberName";
            this.chamberName.ReadOnly = true;
            this.chamberName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // serialNo
            // 
            resources.ApplyResources(this.serialNo, "serialNo");
            this.serialNo.Name = "serialNo";
            this.serialNo.ReadOnly = true;
            this.serialNo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ipAddress
            // 
            resources.ApplyResources(this.ipAddress, "ipAddress");
            this.ipAddress.Name = "ipAddress";
            this.ipAddress.ReadOnly = true;
            this.ipAddress.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // port
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.port.DefaultCellStyle = dataGridViewCellStyle3;
            resources.ApplyResources(this.port, "port");
            this.port.Name = "port";
            this.port.ReadOnly = true;
            this.port.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // cpu
            // 
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.cpu.DefaultCellStyle = dataGridViewCellStyle4;
            resources.ApplyResources(this.cpu, "cpu");
            this.cpu.Name = "cpu";
            this.cpu.ReadOnly = true;
            this.cpu.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // comment
            // 
            resources.ApplyResources(this.comment, "comment");
            this.comment.Name = "comment";
            this.comment.ReadOnly = true;
            this.comment.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ComEerrorInRowCounter
            // 
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.ComEerrorInRowCounter.DefaultCellStyle = dataGridViewCellStyle5;
            resources.ApplyResources(this.ComEerrorInRowCounter, "ComEerrorInRowCounter");
            this.ComEerrorInRowCounter.Name = "ComEerrorInRowCounter";
            this.ComEerrorInRowCounter.ReadOnly = true;
            this.ComEerrorInRowCounter.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // NumRestarts
            // 
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.NumRestarts.DefaultCellStyle = dataGridViewCellStyle6;
            resources.ApplyResources(this.NumRestarts, "NumRestarts");
            this.NumRestarts.Name = "NumRestarts";
            this.NumRestarts.ReadOnly = true;
            this.NumRestarts.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // HmiVersion
            // 
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.HmiVersion.DefaultCellStyle = dataGridViewCellStyle7;
            resources.ApplyResources(this.HmiVersion, "HmiVersion");
            this.HmiVersion.Name = "HmiVersion";
            this.HmiVersion.ReadOnly = true;
            this.HmiVersion.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // scPerfCounter2
            // 
            resources.ApplyResources(this.scPerfCounter2, "scPerfCounter2");
            this.scPerfCounter2.Name = "scPerfCounter2";
            // 
            // scPerfCounter2.Panel1
            // 
            this.scPerfCounter2.Panel1.Controls.Add(this.labelMemory);
            // 
            // scPerfCounter2.Panel2
            // 
            this.scPerfCounter2.Panel2.Controls.Add(this.labelHandles);
            // 
            // scPerfCounter1
            // 
            resources.ApplyResources(this.scPerfCounter1, "scPerfCounter1");
            this.scPerfCounter1.Name = "scPerfCounter1";
            // 
            // scPerfCounter1.Panel1
            // 
            this.scPerfCounter1.Panel1.Controls.Add(this.labelCpuLoad);
            // 
            // scPerfCounter1.Panel2
            // 
            this.scPerfCounter1.Panel2.Controls.Add(this.scPerfCounter2);
            // 
            // dalnolorHeaderPanel1
            // 
            this.dalnolorHeaderPanel1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.dalnolorHeaderPanel1, "dalnolorHeaderPanel1");
            this.dalnolorHeaderPanel1.GradientColor1 = System.Drawing.SystemColors.Control;
            this.dalnolorHeaderPanel1.GradientColor2 = System.Drawing.SystemColors.Window;
            this.dalnolorHeaderPanel1.GradientMode = ObriRa.DALNOLOR.Simpati.Lib.HeaderPanel.LinearGradientMode.Horizontal;
            this.dalnolorHeaderPanel1.HeadLine = "SimC3K";
            this.dalnolorHeaderPanel1.HeadLineFont = new System.Drawing.Font("Verdana", 18F);
            this.dalnolorHeaderPanel1.HeadLineFontSize = 18F;
            this.dalnolorHeaderPanel1.LogoRight = null;
            this.dalnolorHeaderPanel1.LogoRightLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.dalnolorHeaderPanel1.LogoRightVisible = true;
            this.dalnolorHeaderPanel1.Name = "dalnolorHeaderPanel1";
            // 
            // FormSimC3K
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dalnolorHeaderPanel1);
            this.Controls.Add(this.scPerfCounter1);
            this.Controls.Add(this.gvChambers);
            this.DoubleBuffered = true;
            this.Name = "FormSimC3K";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSimC3K_FormClosing);
            this.Load += new System.EventHandler(this.FormSimC3K_Load);
            this.MouseCaptureChanged += new System.EventHandler(this.FormSimC3K_MouseCaptureChanged);
            this.cmsSimC3k.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvChambers)).EndInit();
            this.scPerfCounter2.Panel1.ResumeLayout(false);
            this.scPerfCounter2.Panel1.PerformLayout();
            this.scPerfCounter2.Panel2.ResumeLayout(false);
            this.scPerfCounter2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scPerfCounter2)).EndInit();
            this.scPerfCounter2.ResumeLayout(false);
            this.scPerfCounter1.Panel1.ResumeLayout(false);
            this.scPerfCounter1.Panel1.PerformLayout();
            this.scPerfCounter1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scPerfCounter1)).EndInit();
            this.scPerfCounter1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.NotifyIcon niSimC3k;
        private System.Windows.Forms.ContextMenuStrip cmsSimC3k;
        private System.Windows.Forms.ToolStripMenuItem tsmiShow;
        private System.Windows.Forms.ToolStripMenuItem tsmiHide;
        private System.Windows.Forms.ToolStripSeparator tsSeparator;
        private System.Windows.Forms.ToolStripMenuItem tsmiClose;
        private System.ComponentModel.BackgroundWorker backgroundWorkerListView;
        private System.Windows.Forms.Timer timerUpdate;
        private System.Windows.Forms.Label labelCpuLoad;
        private System.Windows.Forms.Label labelMemory;
        private System.Windows.Forms.Label labelHandles;
        private System.Windows.Forms.DataGridView gvChambers;
        private System.Windows.Forms.SplitContainer scPerfCounter2;
        private System.Windows.Forms.SplitContainer scPerfCounter1;
        private System.Windows.Forms.DataGridViewTextBoxColumn communication;
        private System.Windows.Forms.DataGridViewTextBoxColumn index;
        private System.Windows.Forms.DataGridViewTextBoxColumn chamberName;
        private System.Windows.Forms.DataGridViewTextBoxColumn serialNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn ipAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn port;
        private System.Windows.Forms.DataGridViewTextBoxColumn cpu;
        private System.Windows.Forms.DataGridViewTextBoxColumn comment;
        private System.Windows.Forms.DataGridViewTextBoxColumn ComEerrorInRowCounter;
        private System.Windows.Forms.DataGridViewTextBoxColumn NumRestarts;
        private System.Windows.Forms.DataGridViewTextBoxColumn HmiVersion;
        private ObriRa.DALNOLOR.Simpati.Lib.HeaderPanel.DalnolorHeaderPanel dalnolorHeaderPanel1;
    }
}
