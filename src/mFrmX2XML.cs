/*
 * A Windows Forms tool for converting mass-spec datasets. The user picks a folder of zip archives,
 * a folder of .IMF files or a single raw file, and may limit the m/z and scan ranges. Work runs on
 * a background thread: Unzip And Convert extracts every .zip first, then the finish callback
 * chains into the Convert handler, which configures a cls_X2XML and runs it. A one-second timer
 * polls progress into the bar, and mStatusUpdateDelegate records which poller is attached.
 * Finishing, aborting or failing stops the timer, joins the worker, resets the converter and hands
 * the buttons back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

namespace X2XML
{
	/// <summary>
	/// The form holds both the UI and all run state, so the worker threads read its text box and
	/// converter fields directly.
	/// </summary>
	public class mFrmX2XML : System.Windows.Forms.Form 
	{
		#region variables
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button mbtnConvertSfolder;
		private System.Windows.Forms.TextBox mtxtSfolderPath;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ProgressBar mprogressBar;
		private System.Windows.Forms.Timer mStatusTimer;
		/// <summary>
		/// The handler currently attached to mStatusTimer.Tick. It is kept so LoadFiles and
		/// ProcessFiles can detach the previous poller before adding theirs, leaving exactly one
		/// poller per run.
		/// </summary>
		private System.EventHandler mStatusUpdateDelegate = null;

		/// <summary>
		/// The worker threads are held so the Abort and finish handlers can abort or join whichever
		/// one is alive.
		/// </summary>
		private Thread mthrd_process = null;
		private Thread mthrd_load = null;

		private ICSharpCode.SharpZipLib.Zip.FastZip mobjSharpZip;
		
		/// <summary>
		/// Marshals completion from a worker back to the UI thread; true asks the finish handler to
		/// abort the thread before joining it.
		/// </summary>
		delegate void FinishedDelegate(bool abort);
		private cls_X2XML mobjX2XML;
		
		/// <summary>
		/// Written by the unzip worker and read by the load poller on the UI thread; it is an
		/// integer percentage from 0 to 99.
		/// </summary>
		private int mint_percent_done = 0;
		private string PROGRAM_DATE = "February 18th, 2008";
		private System.Windows.Forms.StatusBar mbar_Status;
		private System.Windows.Forms.TextBox mtxtMinMz;
		private System.Windows.Forms.TextBox mtxtMaxMz;
		private System.Windows.Forms.CheckBox mchkMzRange;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button mbtnAbort;
		private bool mbln_loading;
		private bool mbln_processing;
		private System.Windows.Forms.Label mlbl_ResultsFilePath;
		private System.Windows.Forms.Button mbtnExit;
		private System.Windows.Forms.Button mbtnChooseSFolder;
		private System.Windows.Forms.Button mbtnUnzipAndConvert;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.TextBox txtWebsite;
		private System.Windows.Forms.TextBox txtEmail;
		private System.Windows.Forms.Button mbtnChooseIMSFolder;
		private System.Windows.Forms.Button mbtnChooseFile;
		private System.Windows.Forms.Label mlblDatasetName;
		private System.Windows.Forms.ComboBox mcmbDataSetType;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox mtxtMinScan;
        private System.Windows.Forms.TextBox mtxtMaxScan;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox mchkChooseScanRange;
		/// <summary>
		/// Set by the Choose buttons, then overwritten from the combo box in the Convert handler.
		/// The worker reads it to choose between the per-.IMF loop and a single dataset run.
		/// </summary>
		private FileType menm_current_file_type;

		#endregion
		/// <summary>
		/// Designer setup comes first so the info boxes and version label exist before they are
		/// filled; any exception is shown in a message box rather than thrown.
		/// </summary>
		public mFrmX2XML()
		{
			//
			// Required for Windows Form Designer support
			//
			try
			{
				InitializeComponent();
				txtWebsite.Text = "Website: http://www.datalab.example/";
				txtEmail.Text = "E-mail: contact@datalab.example";
				lblVersion.Text = "Version " + System.Windows.Forms.Application.ProductVersion + " (" + PROGRAM_DATE + ")";
				
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns mStatusTimer, because the timer was constructed with it, so
			// disposing the container also disposes the timer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(mFrmX2XML));
			this.mbtnConvertSfolder = new System.Windows.Forms.Button();
			this.mbtnChooseSFolder = new System.Windows.Forms.Button();
			this.mtxtSfolderPath = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.txtEmail = new System.Windows.Forms.TextBox();
			this.txtWebsite = new System.Windows.Forms.TextBox();
			this.lblVersion = new System.Windows.Forms.Label();
			this.mbtnExit = new System.Windows.Forms.Button();
			this.mbtnAbort = new System.Windows.Forms.Button();
			this.mbar_Status = new System.Windows.Forms.StatusBar();
			this.mprogressBar = new System.Windows.Forms.ProgressBar();
			this.mbtnUnzipAndConvert = new System.Windows.Forms.Button();
			this.mStatusTimer = new System.Windows.Forms.Timer(this.components);
			this.mtxtMinMz = new System.Windows.Forms.TextBox();
			this.mtxtMaxMz = new System.Windows.Forms.TextBox();
			this.mchkMzRange = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.mlbl_ResultsFilePath = new System.Windows.Forms.Label();
			this.mbtnChooseIMSFolder = new System.Windows.Forms.Button();
			this.mbtnChooseFile = new System.Windows.Forms.Button();
			this.mlblDatasetName = new System.Windows.Forms.Label();
			this.mcmbDataSetType = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.mtxtMinScan = new System.Windows.Forms.TextBox();
			this.mtxtMaxScan = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.mchkChooseScanRange = new System.Windows.Forms.CheckBox();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// mbtnConvertSfolder
			// 
			this.mbtnConvertSfolder.Location = new System.Drawing.Point(384, 64);
			this.mbtnConvertSfolder.Name = "mbtnConvertSfolder";
			this.mbtnConvertSfolder.Size = new System.Drawing.Size(136, 32);
			this.mbtnConvertSfolder.TabIndex = 6;
			this.mbtnConvertSfolder.Text = "&Convert ";
			this.mbtnConvertSfolder.Click += new System.EventHandler(this.mbtnConvertSfolder_Click);
			// 
			// mbtnChooseSFolder
			// 
			this.mbtnChooseSFolder.Location = new System.Drawing.Point(16, 16);
			this.mbtnChooseSFolder.Name = "mbtnChooseSFolder";
			this.mbtnChooseSFolder.Size = new System.Drawing.Size(120, 24);
			this.mbtnChooseSFolder.TabIndex = 1;
			this.mbtnChooseSFolder.Text = "Choose S folder";
			this.mbtnChooseSFolder.Click += new System.EventHandler(this.mbtnChooseSFolder_Click);
			// 
			// mtxtSfolderPath
			// 
			this.mtxtSfolderPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.mtxtSfolderPath.Location = new System.Drawing.Point(136, 72);
			this.mtxtSfolderPath.Name = "mtxtSfolderPath";
			this.mtxtSfolderPath.Size = new System.Drawing.Size(376, 20);
			this.mtxtSfolderPath.TabIndex = 2;
			this.mtxtSfolderPath.Text = "";
			this.mtxtSfolderPath.TextChanged += new System.EventHandler(this.mtxtSfolderPath_TextChanged);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.txtEmail);
			this.panel1.Controls.Add(this.txtWebsite);
			this.panel1.Controls.Add(this.lblVersion);
			this.panel1.Controls.Add(this.mbtnExit);
			this.panel1.Controls.Add(this.mbtnAbort);
			this.panel1.Controls.Add(this.mbar_Status);
			this.panel1.Controls.Add(this.mprogressBar);
			this.panel1.Controls.Add(this.mbtnConvertSfolder);
			this.panel1.Controls.Add(this.mbtnUnzipAndConvert);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 270);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(536, 152);
			this.panel1.TabIndex = 6;
			// 
			// txtEmail
			// 
			this.txtEmail.Location = new System.Drawing.Point(192, 104);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.ReadOnly = true;
			this.txtEmail.Size = new System.Drawing.Size(168, 20);
			this.txtEmail.TabIndex = 3;
			this.txtEmail.Text = "";
			// 
			// txtWebsite
			// 
			this.txtWebsite.Location = new System.Drawing.Point(16, 104);
			this.txtWebsite.Name = "txtWebsite";
			this.txtWebsite.ReadOnly = true;
			this.txtWebsite.Size = new System.Drawing.Size(168, 20);
			this.txtWebsite.TabIndex = 2;
			this.txtWebsite.Text = "";
			// 
			// lblVersion
			// 
			this.lblVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblVersion.Location = new System.Drawing.Point(16, 128);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(336, 16);
			this.lblVersion.TabIndex = 4;
			this.lblVersion.Text = "Version";
			// 
			// mbtnExit
			// 
			this.mbtnExit.Location = new System.Drawing.Point(384, 112);
			this.mbtnExit.Name = "mbtnExit";
			this.mbtnExit.Size = new System.Drawing.Size(136, 32);
			this.mbtnExit.TabIndex = 7;
			this.mbtnExit.Text = "E&xit";
			this.mbtnExit.Click += new System.EventHandler(this.mbtnExit_Click);
			// 
			// mbtnAbort
			// 
			this.mbtnAbort.Location = new System.Drawing.Point(384, 112);
			this.mbtnAbort.Name = "mbtnAbort";
			this.mbtnAbort.Size = new System.Drawing.Size(136, 32);
			this.mbtnAbort.TabIndex = 14;
			this.mbtnAbort.Text = "Abort";
			this.mbtnAbort.Click += new System.EventHandler(this.mbtnAbort_Click);
			// 
			// mbar_Status
			// 
			this.mbar_Status.Dock = System.Windows.Forms.DockStyle.None;
			this.mbar_Status.Location = new System.Drawing.Point(16, 16);
			this.mbar_Status.Name = "mbar_Status";
			this.mbar_Status.Size = new System.Drawing.Size(328, 16);
			this.mbar_Status.TabIndex = 0;
			this.mbar_Status.Text = "Status";
			this.mbar_Status.Visible = false;
			// 
			// mprogressBar
			// 
			this.mprogressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.mprogressBar.Location = new System.Drawing.Point(16, 48);
			this.mprogressBar.Name = "mprogressBar";
			this.mprogressBar.Size = new System.Drawing.Size(304, 24);
			this.mprogressBar.TabIndex = 1;
			// 
			// mbtnUnzipAndConvert
			// 
			this.mbtnUnzipAndConvert.Location = new System.Drawing.Point(384, 16);
			this.mbtnUnzipAndConvert.Name = "mbtnUnzipAndConvert";
			this.mbtnUnzipAndConvert.Size = new System.Drawing.Size(136, 32);
			this.mbtnUnzipAndConvert.TabIndex = 5;
			this.mbtnUnzipAndConvert.Text = "&Unzip And Convert";
			this.mbtnUnzipAndConvert.Click += new System.EventHandler(this.mbtnUnzipAndConvert_Click);
			// 
			// mStatusTimer
			// 
			this.mStatusTimer.Interval = 1000;
			// 
			// mtxtMinMz
			// 
			this.mtxtMinMz.Location = new System.Drawing.Point(64, 8);
			this.mtxtMinMz.Name = "mtxtMinMz";
			this.mtxtMinMz.Size = new System.Drawing.Size(40, 20);
			this.mtxtMinMz.TabIndex = 1;
			this.mtxtMinMz.Text = "200";
			// 
			// mtxtMaxMz
			// 
			this.mtxtMaxMz.Location = new System.Drawing.Point(184, 8);
			this.mtxtMaxMz.Name = "mtxtMaxMz";
			this.mtxtMaxMz.Size = new System.Drawing.Size(40, 20);
			this.mtxtMaxMz.TabIndex = 3;
			this.mtxtMaxMz.Text = "1000";
			// 
			// mchkMzRange
			// 
			this.mchkMzRange.Location = new System.Drawing.Point(8, 184);
			this.mchkMzRange.Name = "mchkMzRange";
			this.mchkMzRange.Size = new System.Drawing.Size(128, 24);
			this.mchkMzRange.TabIndex = 4;
			this.mchkMzRange.Text = "Choose M/z Range";
			this.mchkMzRange.CheckedChanged += new System.EventHandler(this.mchkMzRange_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(128, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 24);
			this.label1.TabIndex = 2;
			this.label1.Text = "Max";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.label2);
			this.panel2.Controls.Add(this.mtxtMinMz);
			this.panel2.Controls.Add(this.mtxtMaxMz);
			this.panel2.Controls.Add(this.label1);
			this.panel2.Enabled = false;
			this.panel2.Location = new System.Drawing.Point(0, 216);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(240, 40);
			this.panel2.TabIndex = 5;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 24);
			this.label2.TabIndex = 0;
			this.label2.Text = "Min";
			// 
			// mlbl_ResultsFilePath
			// 
			this.mlbl_ResultsFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.mlbl_ResultsFilePath.Location = new System.Drawing.Point(8, 144);
			this.mlbl_ResultsFilePath.Name = "mlbl_ResultsFilePath";
			this.mlbl_ResultsFilePath.Size = new System.Drawing.Size(496, 24);
			this.mlbl_ResultsFilePath.TabIndex = 3;
			this.mlbl_ResultsFilePath.Text = "Results file path";
			// 
			// mbtnChooseIMSFolder
			// 
			this.mbtnChooseIMSFolder.Location = new System.Drawing.Point(192, 16);
			this.mbtnChooseIMSFolder.Name = "mbtnChooseIMSFolder";
			this.mbtnChooseIMSFolder.Size = new System.Drawing.Size(136, 24);
			this.mbtnChooseIMSFolder.TabIndex = 7;
			this.mbtnChooseIMSFolder.Text = "Choose IMS folder";
			this.mbtnChooseIMSFolder.Click += new System.EventHandler(this.mbtnChooseIMSFolder_Click);
			// 
			// mbtnChooseFile
			// 
			this.mbtnChooseFile.Location = new System.Drawing.Point(376, 16);
			this.mbtnChooseFile.Name = "mbtnChooseFile";
			this.mbtnChooseFile.Size = new System.Drawing.Size(136, 24);
			this.mbtnChooseFile.TabIndex = 8;
			this.mbtnChooseFile.Text = "Choose file";
			this.mbtnChooseFile.Click += new System.EventHandler(this.mbtnChooseFile_Click);
			// 
			// mlblDatasetName
			// 
			this.mlblDatasetName.Location = new System.Drawing.Point(16, 72);
			this.mlblDatasetName.Name = "mlblDatasetName";
			this.mlblDatasetName.Size = new System.Drawing.Size(112, 24);
			this.mlblDatasetName.TabIndex = 9;
			this.mlblDatasetName.Text = "Dataset Name";
			// 
			// mcmbDataSetType
			// 
			this.mcmbDataSetType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mcmbDataSetType.Items.AddRange(new object[] {
															 "BRUKER",
															 "BRUKER Ascii peak file",
															 "FINNIGAN ",
															 "MICROMASS",
															 "AGILENT_TOF ",
															 "SunExtrel",
															 "S-File (ICR2LS)",
															 "GARTEZA_IMS",
															 "ASCII"});
			this.mcmbDataSetType.Location = new System.Drawing.Point(136, 104);
			this.mcmbDataSetType.Name = "mcmbDataSetType";
			this.mcmbDataSetType.Size = new System.Drawing.Size(168, 21);
			this.mcmbDataSetType.TabIndex = 10;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(112, 24);
			this.label3.TabIndex = 11;
			this.label3.Text = "Dataset Type";
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.label4);
			this.panel3.Controls.Add(this.mtxtMinScan);
			this.panel3.Controls.Add(this.mtxtMaxScan);
			this.panel3.Controls.Add(this.label5);
			this.panel3.Enabled = false;
			this.panel3.Location = new System.Drawing.Point(296, 216);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(232, 40);
			this.panel3.TabIndex = 12;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(48, 24);
			this.label4.TabIndex = 0;
			this.label4.Text = "Min";
			// 
			// mtxtMinScan
			// 
			this.mtxtMinScan.Location = new System.Drawing.Point(64, 8);
			this.mtxtMinScan.Name = "mtxtMinScan";
			this.mtxtMinScan.Size = new System.Drawing.Size(40, 20);
			this.mtxtMinScan.TabIndex = 1;
			this.mtxtMinScan.Text = "1";
			// 
			// mtxtMaxScan
			// 
			this.mtxtMaxScan.Location = new System.Drawing.Point(184, 8);
			this.mtxtMaxScan.Name = "mtxtMaxScan";
			this.mtxtMaxScan.Size = new System.Drawing.Size(40, 20);
			this.mtxtMaxScan.TabIndex = 3;
			this.mtxtMaxScan.Text = "10000";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(128, 8);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(48, 24);
			this.label5.TabIndex = 2;
			this.label5.Text = "Max";
			// 
			// mchkChooseScanRange
			// 
			this.mchkChooseScanRange.Location = new System.Drawing.Point(296, 184);
			this.mchkChooseScanRange.Name = "mchkChooseScanRange";
			this.mchkChooseScanRange.Size = new System.Drawing.Size(128, 24);
			this.mchkChooseScanRange.TabIndex = 13;
			this.mchkChooseScanRange.Text = "Choose Scan Range";
			this.mchkChooseScanRange.CheckStateChanged += new System.EventHandler(this.mchkChooseScanRange_CheckStateChanged);
			// 
			// mFrmX2XML
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(536, 422);
			this.Controls.Add(this.mchkChooseScanRange);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.mcmbDataSetType);
			this.Controls.Add(this.mlblDatasetName);
			this.Controls.Add(this.mbtnChooseFile);
			this.Controls.Add(this.mbtnChooseIMSFolder);
			this.Controls.Add(this.mlbl_ResultsFilePath);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.mchkMzRange);
			this.Controls.Add(this.mtxtSfolderPath);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.mbtnChooseSFolder);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "mFrmX2XML";
			this.Text = "X2XML";
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// STAThread is needed because the folder and file dialogs require a single-threaded
			// apartment.
			Application.Run(new mFrmX2XML());
		}
		/// <summary>
		/// On OK this fills the path, selects combo index 6 (which DatasetType maps to S_FILE),
		/// turns the m/z range on and enables unzipping. Cancel leaves everything unchanged.
		/// </summary>
		private void mbtnChooseSFolder_Click(object sender, System.EventArgs e)
		{
			try
			{
				FolderBrowserDialog objFolderDialog = new FolderBrowserDialog();
				objFolderDialog.SelectedPath  = "c:\\data\\";
				objFolderDialog.ShowNewFolderButton = false;
				DialogResult dlgresult =  objFolderDialog.ShowDialog(this);
				if(dlgresult == DialogResult.OK)
				{
					this.mtxtSfolderPath.Text = objFolderDialog.SelectedPath;
					menm_current_file_type  = FileType.S_FILE;
					// Setting Checked raises CheckedChanged, which enables panel2 and its min/max
					// boxes.
					this.mchkMzRange.Checked = true;
					this.mcmbDataSetType.SelectedIndex = 6;
					this.mbtnUnzipAndConvert.Enabled = true;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		
		}
		/// <summary>
		/// Only unzipping starts here. The conversion starts later, from FinishOrAbortLoading, once
		/// every archive has been extracted.
		/// </summary>
		private void mbtnUnzipAndConvert_Click(object sender, System.EventArgs e)
		{
			mbln_loading = true;
			mobjSharpZip  = new ICSharpCode.SharpZipLib.Zip.FastZip();
			this.mbar_Status.Visible = true;
			this.ShowHideButtons(true);
			mbar_Status.Text = "Unzipping Files...";
			this.mprogressBar.Value = 0;
			LoadFiles();
		}
		private void mbtnConvertSfolder_Click(object sender, System.EventArgs e)
		{
			this.mbln_processing = true;
			mobjX2XML = new cls_X2XML();
			// The combo box wins over the type set by the Choose buttons, so a manual change of
			// dataset type takes effect here.
			menm_current_file_type = this.DatasetType;
		
			if(this.mchkMzRange.Checked == true)
			{
				double dblMinMz  = Convert.ToDouble(mtxtMinMz.Text);
				double dblMaxMz  = Convert.ToDouble(mtxtMaxMz.Text);
				mobjX2XML.ConsiderMzRange = true;
				mobjX2XML.MinMz = dblMinMz;
				mobjX2XML.MaxMz = dblMaxMz;
			}
			else
			{
				mobjX2XML.ConsiderMzRange = false;
			}
		   if(this.mchkChooseScanRange.Checked == true)
			{
				int intminscan   = Convert.ToInt32(mtxtMinScan.Text);
				int intmaxscan    = Convert.ToInt32(mtxtMaxScan.Text);
				mobjX2XML.ConsiderScanRange = true;
				mobjX2XML.MinScan = intminscan;
				mobjX2XML.MaxScan = intmaxscan;
			}
			else
			{
				mobjX2XML.ConsiderScanRange = false;
			}

			// The bar is reset and the buttons disabled before the worker starts, so the first
			// tick begins from zero.
			this.mprogressBar.Value = 0;
			mobjX2XML.FileType = menm_current_file_type;
			this.mbar_Status.Visible = true;
			this.ShowHideButtons(true);
			mbar_Status.Text = "Processing Files...";
			ProcessFiles();
		}
		/// <summary>
		/// Combo indexes follow the item list order. For example, index 7 gives GARTEZA_IMS, and
		/// index -1 (nothing selected) gives UNDEFINED. The setter maps back to the same indexes
		/// and falls back to index 0 for any other value.
		/// </summary>
		public FileType DatasetType
		{
			get
			{
				switch(this.mcmbDataSetType.SelectedIndex)
				{
					case 0:
						return FileType.BRUKER;
					case 1:
						return FileType.BRUKER_ASCII_PEAK_FILE;
					case 2:
						return FileType.FINNIGAN;
					case 3:
						return FileType.MICROMASS;
					case 4:
						return FileType.AGILENT_TOF;
					case 5:
						return FileType.SunExtrel;
					case 6:
						return FileType.S_FILE;
					case 7:
						return FileType.GARTEZA_IMS;
					case 8:
						return FileType.ASCII;
					default:
						return FileType.UNDEFINED;
				}
			}
			set
			{
				switch(value)
				{
					case FileType.BRUKER:
						this.mcmbDataSetType.SelectedIndex = 0;
						break;
					case FileType.BRUKER_ASCII_PEAK_FILE:
						this.mcmbDataSetType.SelectedIndex = 1;
						break;
					case FileType.FINNIGAN:
						this.mcmbDataSetType.SelectedIndex = 2;
						break;
					case FileType.MICROMASS:
						this.mcmbDataSetType.SelectedIndex = 3;
						break;
					case FileType.AGILENT_TOF:
						this.mcmbDataSetType.SelectedIndex = 4;
						break;
					case FileType.SunExtrel:
						this.mcmbDataSetType.SelectedIndex = 5;
						break;
					case FileType.S_FILE:
						this.mcmbDataSetType.SelectedIndex = 6;
						break;
					case FileType.GARTEZA_IMS:
						this.mcmbDataSetType.SelectedIndex = 7;
						break;
					case FileType.ASCII:
						this.mcmbDataSetType.SelectedIndex = 8;
						break;
					default:
						this.mcmbDataSetType.SelectedIndex = 0;
						break;
				}
			}
		}
		/// <summary>
		/// The Tick handler is swapped and the timer started before the thread starts, so every
		/// tick of this run reads the unzip progress. IsBackground keeps the thread from holding
		/// the process open after the form closes.
		/// </summary>
		private void LoadFiles()
		{
			try
			{
				//unzipping zip file
				if(mStatusUpdateDelegate != null)
					mStatusTimer.Tick -= mStatusUpdateDelegate;
				mStatusUpdateDelegate =	new EventHandler(CheckLoadStatusHandler );

			
				mStatusTimer.Tick += mStatusUpdateDelegate;
				mStatusTimer.Start();

				ThreadStart threadStart = new ThreadStart(LoadFilesThreaded);
				mthrd_load = new Thread(threadStart);
				mthrd_load.Name = "Load Files";
				mthrd_load.IsBackground = true;
				mthrd_load.Start();
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,ex.Message + ex.StackTrace);
			}
		}
		/// <summary>
		/// CheckX2XMLStatusHandler reads mobjX2XML, so the caller must set the converter before
		/// this runs; the Convert handler does this.
		/// </summary>
		private void ProcessFiles()
		{
			try
			{
				if(mStatusUpdateDelegate != null)
					mStatusTimer.Tick -= mStatusUpdateDelegate;
				mStatusUpdateDelegate =	new EventHandler(CheckX2XMLStatusHandler );

			
				mStatusTimer.Tick += mStatusUpdateDelegate;
				mStatusTimer.Start();

				ThreadStart threadStart = new ThreadStart(ProcessFilesThreaded);
				mthrd_process = new Thread(threadStart);
				mthrd_process.Name = "Process Files";
				mthrd_process.IsBackground = true;
				mthrd_process.Start();
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,ex.Message + ex.StackTrace);
			}
		}
		/// <summary>
		/// GetFiles lists only the folder's top level, not subfolders. Each .zip, matched
		/// case-insensitively, is extracted beside itself into a folder named by removing the last
		/// four characters; for example, C:\data\run1.zip goes into C:\data\run1.
		/// </summary>
		private void LoadFilesThreaded() 
		{
			try
			{
				DirectoryInfo objsDirectory;
				FileInfo[] lstinfo;
				FileSystemInfo objfsinfo;
				objsDirectory = new System.IO.DirectoryInfo(this.mtxtSfolderPath.Text);
				lstinfo = objsDirectory.GetFiles();
				int intfilecount = lstinfo.Length;
				int intcurrentcount = 0;
                
				for(int intfilecounter =0;intfilecounter<intfilecount;intfilecounter++)
				{
					// The percentage counts archives done before this file against all files, in
					// integer arithmetic. For example, with four files that are all zips, the
					// third gives 2*100/4 = 50. Non-zip files never add to the count.
					mint_percent_done = intcurrentcount*100/intfilecount;
					objfsinfo = lstinfo[intfilecounter];
					if(objfsinfo.Extension.ToUpper() ==".ZIP")
					{
						string strfilename  = objfsinfo.FullName;
						string strfoldername = strfilename.Substring(0,strfilename.Length-4);
						intcurrentcount++;
						mobjSharpZip.ExtractZip(strfilename,strfoldername,"");
					}
				}//end of for
				
				// BeginInvoke does not wait, so this thread can end while FinishOrAbortLoading
				// joins it. A blocking call here would leave the two threads waiting on each
				// other.
				FinishedDelegate finishDelegate = new FinishedDelegate(FinishOrAbortLoading);
				this.BeginInvoke(finishDelegate,new object[] { false });				
			}
			catch(ThreadAbortException)
			{
				// Aborted from the UI thread, whose Abort handler resets the form.
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,ex.Message+ex.StackTrace);
				// A failure stops the timer and gives the buttons back as Abort does.
				this.BeginInvoke(new EventHandler(mbtnAbort_Click),new object[] { null, null });
			}
		}
		private void ProcessFilesThreaded()
		{
			try
			{
				// The converter is created here only when no caller has set one.
				if (mobjX2XML == null)
				{
					mobjX2XML = new cls_X2XML();
				}
				DirectoryInfo objsDirectory;
				FileInfo[] lstinfo;
				FileSystemInfo objfsinfo;
				int intfilecount,intcurrentcount,intfilecounter;
				// IMS mode feeds each .IMF file in the folder to the same converter in turn. Every
				// other type passes the whole path, whether folder or file, in a single call.
				if(menm_current_file_type == FileType.GARTEZA_IMS)
				{		
					objsDirectory = new System.IO.DirectoryInfo(this.mtxtSfolderPath.Text);
					lstinfo = objsDirectory.GetFiles();
					intfilecount = lstinfo.Length;
					intcurrentcount = 0;
                
					for(intfilecounter =0;intfilecounter<intfilecount;intfilecounter++)
					{
						objfsinfo = lstinfo[intfilecounter];
						if(objfsinfo.Extension.ToUpper() ==".IMF")
						{
							mint_percent_done = intcurrentcount*100/intfilecount;
							string strfilename  = objfsinfo.FullName;
							intcurrentcount++;
							mobjX2XML.FileName = strfilename;
							mobjX2XML.ProcessDataset();
						}
					}//end of for
				}//end of datatype IMS
				else
				{
					mobjX2XML.FileName = this.mtxtSfolderPath.Text;
					mobjX2XML.ProcessDataset();
				}
                
				// Completion is posted before the collection runs, so the UI can reset while this
				// thread finishes.
				FinishedDelegate finishDelegate = new FinishedDelegate(FinishOrAbortProcessing);
				this.BeginInvoke(finishDelegate,new object[] { false });				
				GC.Collect();
			}
			catch(ThreadAbortException)
			{
				// Aborted from the UI thread, whose Abort handler resets the form.
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,ex.Message+ex.StackTrace);
				// A failure stops the timer and gives the buttons back as Abort does.
				this.BeginInvoke(new EventHandler(mbtnAbort_Click),new object[] { null, null });
			}
            
			
		}
		/// <summary>
		/// Tick handlers run on the UI thread. ProgressBar.Value throws for values outside its
		/// 0–100 range, so both sources must stay in that range.
		/// </summary>
		private void CheckLoadStatusHandler(object sender, EventArgs args)
		{
			mprogressBar.Value = mint_percent_done;
		}
		private void CheckX2XMLStatusHandler(object sender, EventArgs args)
		{
			mprogressBar.Value = mobjX2XML.PercentDone;
		}
		/// <summary>
		/// The timer is stopped first so a late tick cannot overwrite the bar. On success this
		/// chains into the Convert handler, which replaces the status text and restarts the timer
		/// with the processing poller. On abort, the buttons are handed back instead.
		/// </summary>
		private void FinishOrAbortLoading(bool abort) 
		{
			try
			{
				mStatusTimer.Stop();
                
				mbln_loading = false;
				if (mthrd_load != null && mthrd_load.IsAlive)
				{
					if (abort)
					{
						mthrd_load.Abort();
					}
					mthrd_load.Join();
				}

				mprogressBar.Value = 0;			
				this.mbar_Status.Visible = true;

				mbar_Status.Text = "Files unzipped";
				if (abort)
				{
					this.ShowHideButtons(false);
				} 
				else
				{
					mbtnConvertSfolder_Click(null,null);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,ex.Message+ex.StackTrace);
				// The chained conversion can fail before it starts, as on a range that is not a number.
				this.ShowHideButtons(false);
			}
		}
		/// <summary>
		/// The thread is joined before the converter is reset, so Reset never runs while the worker
		/// is still using it. The m/z checkbox is re-enabled because choosing an IMS folder locks
		/// it.
		/// </summary>
		private void FinishOrAbortProcessing(bool abort) 
		{
			try
			{
				mStatusTimer.Stop();
                
				if (mthrd_process != null && mthrd_process.IsAlive)
				{
					if (abort)
					{
						mthrd_process.Abort();
					}
					mthrd_process.Join();
				}

				if (mobjX2XML != null)
					mobjX2XML.Reset();

				mprogressBar.Value = 100;			
				
				this.mbar_Status.Visible = true;
				this.mchkMzRange.Enabled = true;
				mbar_Status.Text = "Done!";
				ShowHideButtons(false);
				
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,ex.Message+ex.StackTrace);
			}
		}
		/// <summary>
		/// Abort sits at the same position and size as Exit and is added to the panel after it, so
		/// Exit draws on top. Hiding Exit during a run reveals Abort. The Choose buttons stay
		/// enabled throughout.
		/// </summary>
		private void ShowHideButtons(bool blnProcessing)
		{
			mbtnUnzipAndConvert.Enabled = ! blnProcessing;			
			mbtnConvertSfolder.Enabled = ! blnProcessing;			
			mbtnExit.Visible = ! blnProcessing;			
		}
		/// <summary>
		/// For an existing folder or file, trailing backslashes are trimmed and .mzXML is appended.
		/// For example, C:\data\run1\ becomes "Results file path: C:\data\run1.mzXML", and a file
		/// C:\data\a.RAW becomes C:\data\a.RAW.mzXML. Empty or missing paths show the prompt, since
		/// both Exists checks return false for them.
		/// </summary>
		private void UpdateResultsFilePath()
		{
			try
			{
				//CHECK FOR whether proper sfolder name has been given as input.
				string strTemp = "Results file path not defined; please enter a valid path to a folder";
				string strResultsFilePath = strTemp;
				if (this.mtxtSfolderPath.TextLength > 0)
				{
					if (System.IO.Directory.Exists(this.mtxtSfolderPath.Text))
					{
						if (strResultsFilePath.Length > 0)
						{
							strResultsFilePath = "Results file path: " + this.mtxtSfolderPath.Text;
							strResultsFilePath = strResultsFilePath.TrimEnd("\\".ToCharArray());
							strResultsFilePath += ".mzXML";
						}
						else
						{
							strResultsFilePath = strTemp;
						}
					}
					if (System.IO.File.Exists(this.mtxtSfolderPath.Text))
					{
						if (strResultsFilePath.Length > 0)
						{
							strResultsFilePath = "Results file path: " + this.mtxtSfolderPath.Text;
							strResultsFilePath = strResultsFilePath.TrimEnd("\\".ToCharArray());
							strResultsFilePath += ".mzXML";
						}
						else
						{
							strResultsFilePath = strTemp;
						}
					}
				}
				mlbl_ResultsFilePath.Text = strResultsFilePath;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,ex.Message+ex.StackTrace);
			}
		}

		/// <summary>
		/// panel2 starts disabled in the designer, so the m/z boxes stay inert until this box is
		/// checked.
		/// </summary>
		private void mchkMzRange_CheckedChanged(object sender, System.EventArgs e) {
			this.panel2.Enabled = this.mchkMzRange.Checked;
			this.label1.Enabled = this.mchkMzRange.Checked;
			this.label2.Enabled = this.mchkMzRange.Checked;
			this.mtxtMaxMz.Enabled = this.mchkMzRange.Checked;
			this.mtxtMinMz.Enabled = this.mchkMzRange.Checked;

		}
		
		/// <summary>
		/// The workers also post this handler with null arguments after a failure. The order is:
		/// stop the timer, abort and join each live thread (whose ThreadAbortException the workers
		/// catch silently), then reset the converter. Errors go only to the console, so no dialog
		/// appears here.
		/// </summary>
		private void mbtnAbort_Click(object sender, System.EventArgs e) {
			try
			{
				mStatusTimer.Stop();
                
				if (mthrd_process != null && mthrd_process.IsAlive)
				{
					mthrd_process.Abort();
					mthrd_process.Join();
				}
				if (mthrd_load != null && mthrd_load.IsAlive)
				{
					mthrd_load.Abort();
					mthrd_load.Join();
				}
				if (mobjX2XML != null)
					mobjX2XML.Reset();

				mprogressBar.Value = 0;			
				
				this.mbar_Status.Visible = true;
				mbar_Status.Text = "Cancelled!";
				ShowHideButtons(false);
				
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message+ex.StackTrace);
			}

		}

		private void mbtnExit_Click(object sender, System.EventArgs e) {
			this.Close();
		}

		/// <summary>
		/// Runs on every edit, including text set by the Choose buttons, so the label always tracks
		/// the current path.
		/// </summary>
		private void mtxtSfolderPath_TextChanged(object sender, System.EventArgs e) {
			UpdateResultsFilePath();
		}

		private void mbtnChooseIMSFolder_Click(object sender, System.EventArgs e)
		{
			try
			{
				FolderBrowserDialog objFolderDialog = new FolderBrowserDialog();
				objFolderDialog.SelectedPath  = "c:\\data\\";
				objFolderDialog.ShowNewFolderButton = false;
				DialogResult dlgresult =  objFolderDialog.ShowDialog(this);
				if(dlgresult == DialogResult.OK)
				{
					this.mtxtSfolderPath.Text = objFolderDialog.SelectedPath;
					menm_current_file_type  =  FileType.GARTEZA_IMS;
					// Index 7 is "GARTEZA_IMS". The m/z range is turned off and locked for IMS
					// folders, and archives are not unzipped.
					this.mcmbDataSetType.SelectedIndex = 7;
					mchkMzRange.Checked = false;
					mchkMzRange.Enabled = false;
					mbtnUnzipAndConvert.Enabled = false;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Unzipping is disabled whether or not the dialog is confirmed. The 1-based FilterIndex of
		/// filters one to six maps to combo indexes 2, 4, 3, 0, 1 and 8; for example, the second
		/// filter selects index 4, AGILENT_TOF.
		/// </summary>
		private void mbtnChooseFile_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDialog objOpenFileDialog = new OpenFileDialog();
                
				objOpenFileDialog.Filter = "Xcalibur files (*.RAW)|*.RAW|Agilent files (*.wiff)|*.wiff|Micromass files (_FUNC*.DAT)|_FUNC*.DAT|Bruker files(acqu)|acqu|Bruker Ascii peak File(*.ascii)|*.ascii|ASCII Raw file (*.txt)|*.txt";
				objOpenFileDialog.FilterIndex = 1;
				objOpenFileDialog.RestoreDirectory = true;
				objOpenFileDialog.InitialDirectory = "c:\\data\\";
			
				DialogResult resultDialog = objOpenFileDialog.ShowDialog (this);
                
				this.mbtnUnzipAndConvert.Enabled = false;
				if(resultDialog == DialogResult.OK)
				{
					this.mtxtSfolderPath.Text = objOpenFileDialog.FileName;
					switch(objOpenFileDialog.FilterIndex)
					{
						case 1:
							this.mcmbDataSetType.SelectedIndex = 2;
							menm_current_file_type  =  FileType.FINNIGAN;
							break;
						case 2:
							this.mcmbDataSetType.SelectedIndex = 4;
							menm_current_file_type  =  FileType.AGILENT_TOF;
							break;
						case 3:
							this.mcmbDataSetType.SelectedIndex = 3;
							menm_current_file_type  =  FileType.MICROMASS;
							break;
						case 4:
							this.mcmbDataSetType.SelectedIndex = 0;
							menm_current_file_type  =  FileType.BRUKER;
							break;
						case 5:
							this.mcmbDataSetType.SelectedIndex = 1;
							menm_current_file_type  =  FileType.BRUKER_ASCII_PEAK_FILE;
							break;
						case 6:
							this.mcmbDataSetType.SelectedIndex = 8;
							menm_current_file_type  =  FileType.ASCII;
							break;
						default:
							this.mcmbDataSetType.SelectedIndex = 9;
							menm_current_file_type  =  FileType.UNDEFINED;
							break;
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		
		}

		private void mcmbDataSetType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

        /// <summary>
        /// panel3 starts disabled in the designer, and the scan boxes are enabled only while this
        /// box is checked.
        /// </summary>
        private void mchkChooseScanRange_CheckStateChanged(object sender, EventArgs e)
        {
            this.label4.Enabled = this.mchkChooseScanRange.Checked;
            this.label5.Enabled = this.mchkChooseScanRange.Checked;
            this.panel3.Enabled = this.mchkChooseScanRange.Checked;
            this.mtxtMinScan.Enabled = this.mchkChooseScanRange.Checked;
            this.mtxtMaxScan.Enabled = this.mchkChooseScanRange.Checked;
        }

	} // end of class
} // end of namespace
