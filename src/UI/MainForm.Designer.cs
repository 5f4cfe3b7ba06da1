namespace ZendaTix.UI
{
	using System;
	using System.Windows.Forms;

	public partial class MainForm
	{
		private System.ComponentModel.IContainer components;

		private Panel pFirst;
		private Label lbFirstBottomLine;
		private Panel pFirstBottom;
		private Button firstCancelButton;
		private Panel pSecond;
		private Label lbSecondBottomLine;
		private Panel pSecondBottom;
		private Button secondCancelButton;
		private System.ComponentModel.BackgroundWorker backgroundWorker;
		private PictureBox pbRentalin;
		private Button installButton;
		private Label lbWelcomeText;
		private Label lbFirstLineSeparator;
		private Label lbWelcome;
		private ListBox lbMessages;
		private Label lbProgressText;
		private Label lbProgressHeader;
		private Label lbSecondLineSeparator;
		private Button repairButton;
		private Label lbCsLibraryAlreadyInstalled;
		private Label lbWelcomeTsVersion;
		private PictureBox pbTrimble;
		private Label progressBarLabelLine1;
		private ProgressBar progressBar;
		private Label progressBarLabelLine2;
		private Button uninstallButton;
		private CheckBox checkBoxCheckForUpdates;
		private Label lbTeklaIsNotInstalled;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}


		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZendaTix.UI.MainForm));
            this.pFirst = new System.Windows.Forms.Panel();
            this.checkBoxCheckForUpdates = new System.Windows.Forms.CheckBox();
            this.pbTrimble = new System.Windows.Forms.PictureBox();
            this.lbWelcomeTsVersion = new System.Windows.Forms.Label();
            this.pbRentalin = new System.Windows.Forms.PictureBox();
            this.lbWelcomeText = new System.Windows.Forms.Label();
            this.lbFirstLineSeparator = new System.Windows.Forms.Label();
            this.lbWelcome = new System.Windows.Forms.Label();
            this.lbFirstBottomLine = new System.Windows.Forms.Label();
            this.pFirstBottom = new System.Windows.Forms.Panel();
            this.lbTeklaIsNotInstalled = new System.Windows.Forms.Label();
            this.uninstallButton = new System.Windows.Forms.Button();
            this.lbCsLibraryAlreadyInstalled = new System.Windows.Forms.Label();
            this.repairButton = new System.Windows.Forms.Button();
            this.firstCancelButton = new System.Windows.Forms.Button();
            this.installButton = new System.Windows.Forms.Button();
            this.pSecond = new System.Windows.Forms.Panel();
            this.progressBarLabelLine2 = new System.Windows.Forms.Label();
            this.progressBarLabelLine1 = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lbMessages = new System.Windows.Forms.ListBox();
            this.lbProgressText = new System.Windows.Forms.Label();
            this.lbProgressHeader = new System.Windows.Forms.Label();
            this.lbSecondLineSeparator = new System.Windows.Forms.Label();
            this.lbSecondBottomLine = new System.Windows.Forms.Label();
            this.pSecondBottom = new System.Windows.Forms.Panel();
            this.secondCancelButton = new System.Windows.Forms.Button();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.pFirst.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbTrimble)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRentalin)).BeginInit();
            this.pFirstBottom.SuspendLayout();
            this.pSecond.SuspendLayout();
            this.pSecondBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // pFirst
            // 
            this.pFirst.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pFirst.BackgroundImage")));
            this.pFirst.Controls.Add(this.checkBoxCheckForUpdates);
            this.pFirst.Controls.Add(this.pbTrimble);
            this.pFirst.Controls.Add(this.lbWelcomeTsVersion);
            this.pFirst.Controls.Add(this.pbRentalin);
            this.pFirst.Controls.Add(this.lbWelcomeText);
            this.pFirst.Controls.Add(this.lbFirstLineSeparator);
            this.pFirst.Controls.Add(this.lbWelcome);
            this.pFirst.Controls.Add(this.lbFirstBottomLine);
            this.pFirst.Controls.Add(this.pFirstBottom);
            this.pFirst.Dock = System.Windows.Forms.DockStyle.Top;
            this.pFirst.Location = new System.Drawing.Point(0, 0);
            this.pFirst.Name = "pFirst";
            this.pFirst.Size = new System.Drawing.Size(604, 377);
            this.pFirst.TabIndex = 6;
            // 
            // checkBoxCheckForUpdates
            // 
            this.checkBoxCheckForUpdates.AutoSize = true;
            this.checkBoxCheckForUpdates.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxCheckForUpdates.Location = new System.Drawing.Point(227, 249);
            this.checkBoxCheckForUpdates.Name = "checkBoxCheckForUpdates";
            this.checkBoxCheckForUpdates.Size = new System.Drawing.Size(141, 17);
            this.checkBoxCheckForUpdates.TabIndex = 40;
            this.checkBoxCheckForUpdates.Text = "albl_Check_for_updates";
            this.checkBoxCheckForUpdates.UseVisualStyleBackColor = false;
            this.checkBoxCheckForUpdates.CheckedChanged += new System.EventHandler(this.CheckBoxCheckForUpdatesCheckedChanged);
            // 
            // pbTrimble
            // 
            this.pbTrimble.BackColor = System.Drawing.Color.Transparent;
            this.pbTrimble.Image = ((System.Drawing.Image)(resources.GetObject("pbTrimble.Image")));
            this.pbTrimble.Location = new System.Drawing.Point(10, 0);
            this.pbTrimble.Name = "pbTrimble";
            this.pbTrimble.Size = new System.Drawing.Size(177, 100);
            this.pbTrimble.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbTrimble.TabIndex = 39;
            this.pbTrimble.TabStop = false;
            // 
            // lbWelcomeTsVersion
            // 
            this.lbWelcomeTsVersion.BackColor = System.Drawing.Color.Transparent;
            this.lbWelcomeTsVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lbWelcomeTsVersion.Location = new System.Drawing.Point(54, 135);
            this.lbWelcomeTsVersion.Name = "lbWelcomeTsVersion";
            this.lbWelcomeTsVersion.Size = new System.Drawing.Size(497, 25);
            this.lbWelcomeTsVersion.TabIndex = 38;
            this.lbWelcomeTsVersion.Text = "albl_Welcome_TS_Version";
            this.lbWelcomeTsVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pbRentalin
            // 
            this.pbRentalin.BackColor = System.Drawing.Color.Transparent;
            this.pbRentalin.Image = ((System.Drawing.Image)(resources.GetObject("pbRentalin.Image")));
            this.pbRentalin.Location = new System.Drawing.Point(467, 0);
            this.pbRentalin.Name = "pbRentalin";
            this.pbRentalin.Size = new System.Drawing.Size(123, 106);
            this.pbRentalin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbRentalin.TabIndex = 37;
            this.pbRentalin.TabStop = false;
            // 
            // lbWelcomeText
            // 
            this.lbWelcomeText.BackColor = System.Drawing.Color.Transparent;
            this.lbWelcomeText.Location = new System.Drawing.Point(102, 172);
            this.lbWelcomeText.Name = "lbWelcomeText";
            this.lbWelcomeText.Size = new System.Drawing.Size(400, 45);
            this.lbWelcomeText.TabIndex = 31;
            this.lbWelcomeText.Text = "albl_WelcomeText";
            this.lbWelcomeText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbFirstLineSeparator
            // 
            this.lbFirstLineSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbFirstLineSeparator.Location = new System.Drawing.Point(102, 163);
            this.lbFirstLineSeparator.Name = "lbFirstLineSeparator";
            this.lbFirstLineSeparator.Size = new System.Drawing.Size(400, 2);
            this.lbFirstLineSeparator.TabIndex = 30;
            // 
            // lbWelcome
            // 
            this.lbWelcome.BackColor = System.Drawing.Color.Transparent;
            this.lbWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lbWelcome.Location = new System.Drawing.Point(54, 110);
            this.lbWelcome.Name = "lbWelcome";
            this.lbWelcome.Size = new System.Drawing.Size(497, 25);
            this.lbWelcome.TabIndex = 29;
            this.lbWelcome.Text = "albl_Welcome";
            this.lbWelcome.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbFirstBottomLine
            // 
            this.lbFirstBottomLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbFirstBottomLine.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lbFirstBottomLine.Location = new System.Drawing.Point(0, 340);
            this.lbFirstBottomLine.Name = "lbFirstBottomLine";
            this.lbFirstBottomLine.Size = new System.Drawing.Size(604, 2);
            this.lbFirstBottomLine.TabIndex = 20;
            // 
            // pFirstBottom
            // 
            this.pFirstBottom.Controls.Add(this.lbTeklaIsNotInstalled);
            this.pFirstBottom.Controls.Add(this.uninstallButton);
            this.pFirstBottom.Controls.Add(this.lbCsLibraryAlreadyInstalled);
            this.pFirstBottom.Controls.Add(this.repairButton);
            this.pFirstBottom.Controls.Add(this.firstCancelButton);
            this.pFirstBottom.Controls.Add(this.installButton);
            this.pFirstBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pFirstBottom.Location = new System.Drawing.Point(0, 342);
            this.pFirstBottom.Name = "pFirstBottom";
            this.pFirstBottom.Size = new System.Drawing.Size(604, 35);
            this.pFirstBottom.TabIndex = 6;
            // 
            // lbTeklaIsNotInstalled
            // 
            this.lbTeklaIsNotInstalled.AutoSize = true;
            this.lbTeklaIsNotInstalled.BackColor = System.Drawing.Color.Transparent;
            this.lbTeklaIsNotInstalled.Location = new System.Drawing.Point(12, 11);
            this.lbTeklaIsNotInstalled.Name = "lbTeklaIsNotInstalled";
            this.lbTeklaIsNotInstalled.Size = new System.Drawing.Size(275, 13);
            this.lbTeklaIsNotInstalled.TabIndex = 6;
            this.lbTeklaIsNotInstalled.Text = "albl_Program_Tekla_Structures_VERSION_isnt_installed";
            // 
            // uninstallButton
            // 
            this.uninstallButton.Location = new System.Drawing.Point(372, 6);
            this.uninstallButton.Name = "uninstallButton";
            this.uninstallButton.Size = new System.Drawing.Size(100, 23);
            this.uninstallButton.TabIndex = 3;
            this.uninstallButton.Text = "albl_Uninstall";
            this.uninstallButton.UseVisualStyleBackColor = true;
            this.uninstallButton.Visible = false;
            this.uninstallButton.Click += new System.EventHandler(this.OperationButtonClick);
            // 
            // lbCsLibraryAlreadyInstalled
            // 
            this.lbCsLibraryAlreadyInstalled.AutoSize = true;
            this.lbCsLibraryAlreadyInstalled.BackColor = System.Drawing.Color.Transparent;
            this.lbCsLibraryAlreadyInstalled.Location = new System.Drawing.Point(12, 11);
            this.lbCsLibraryAlreadyInstalled.Name = "lbCsLibraryAlreadyInstalled";
            this.lbCsLibraryAlreadyInstalled.Size = new System.Drawing.Size(205, 13);
            this.lbCsLibraryAlreadyInstalled.TabIndex = 5;
            this.lbCsLibraryAlreadyInstalled.Text = "albl_Rentalin_Library_Already_Installed";
            // 
            // repairButton
            // 
            this.repairButton.Location = new System.Drawing.Point(252, 6);
            this.repairButton.Name = "repairButton";
            this.repairButton.Size = new System.Drawing.Size(100, 23);
            this.repairButton.TabIndex = 2;
            this.repairButton.Text = "albl_Repair";
            this.repairButton.UseVisualStyleBackColor = true;
            this.repairButton.Click += new System.EventHandler(this.OperationButtonClick);
            // 
            // firstCancelButton
            // 
            this.firstCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.firstCancelButton.Location = new System.Drawing.Point(492, 6);
            this.firstCancelButton.Name = "firstCancelButton";
            this.firstCancelButton.Size = new System.Drawing.Size(100, 23);
            this.firstCancelButton.TabIndex = 4;
            this.firstCancelButton.Text = "albl_Close";
            this.firstCancelButton.UseVisualStyleBackColor = true;
            this.firstCancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            // 
            // installButton
            // 
            this.installButton.Location = new System.Drawing.Point(372, 6);
            this.installButton.Name = "installButton";
            this.installButton.Size = new System.Drawing.Size(100, 23);
            this.installButton.TabIndex = 3;
            this.installButton.Text = "albl_Install";
            this.installButton.UseVisualStyleBackColor = true;
            this.installButton.Click += new System.EventHandler(this.OperationButtonClick);
            // 
            // pSecond
            // 
            this.pSecond.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pSecond.BackgroundImage")));
            this.pSecond.Controls.Add(this.progressBarLabelLine2);
            this.pSecond.Controls.Add(this.progressBarLabelLine1);
            this.pSecond.Controls.Add(this.progressBar);
            this.pSecond.Controls.Add(this.lbMessages);
            this.pSecond.Controls.Add(this.lbProgressText);
            this.pSecond.Controls.Add(this.lbProgressHeader);
            this.pSecond.Controls.Add(this.lbSecondLineSeparator);
            this.pSecond.Controls.Add(this.lbSecondBottomLine);
            this.pSecond.Controls.Add(this.pSecondBottom);
            this.pSecond.Dock = System.Windows.Forms.DockStyle.Top;
            this.pSecond.Enabled = false;
            this.pSecond.Location = new System.Drawing.Point(0, 377);
            this.pSecond.Name = "pSecond";
            this.pSecond.Size = new System.Drawing.Size(604, 377);
            this.pSecond.TabIndex = 7;
            this.pSecond.Visible = false;
            // 
            // progressBarLabelLine2
            // 
            this.progressBarLabelLine2.AutoSize = true;
            this.progressBarLabelLine2.BackColor = System.Drawing.Color.Transparent;
            this.progressBarLabelLine2.Location = new System.Drawing.Point(58, 63);
            this.progressBarLabelLine2.Name = "progressBarLabelLine2";
            this.progressBarLabelLine2.Size = new System.Drawing.Size(0, 13);
            this.progressBarLabelLine2.TabIndex = 25;
            // 
            // progressBarLabelLine1
            // 
            this.progressBarLabelLine1.AutoSize = true;
            this.progressBarLabelLine1.BackColor = System.Drawing.Color.Transparent;
            this.progressBarLabelLine1.Location = new System.Drawing.Point(58, 86);
            this.progressBarLabelLine1.Name = "progressBarLabelLine1";
            this.progressBarLabelLine1.Size = new System.Drawing.Size(0, 13);
            this.progressBarLabelLine1.TabIndex = 24;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(54, 110);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(497, 23);
            this.progressBar.TabIndex = 23;
            // 
            // lbMessages
            // 
            this.lbMessages.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.lbMessages.FormattingEnabled = true;
            this.lbMessages.HorizontalScrollbar = true;
            this.lbMessages.Location = new System.Drawing.Point(54, 140);
            this.lbMessages.Name = "lbMessages";
            this.lbMessages.Size = new System.Drawing.Size(497, 186);
            this.lbMessages.TabIndex = 1;
            this.lbMessages.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.MessagesDrawItem);
            // 
            // lbProgressText
            // 
            this.lbProgressText.BackColor = System.Drawing.Color.Transparent;
            this.lbProgressText.Location = new System.Drawing.Point(142, 41);
            this.lbProgressText.Name = "lbProgressText";
            this.lbProgressText.Size = new System.Drawing.Size(330, 20);
            this.lbProgressText.TabIndex = 21;
            this.lbProgressText.Text = "albl_ProgressText";
            this.lbProgressText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbProgressHeader
            // 
            this.lbProgressHeader.BackColor = System.Drawing.Color.Transparent;
            this.lbProgressHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lbProgressHeader.Location = new System.Drawing.Point(142, 21);
            this.lbProgressHeader.Name = "lbProgressHeader";
            this.lbProgressHeader.Size = new System.Drawing.Size(330, 20);
            this.lbProgressHeader.TabIndex = 20;
            this.lbProgressHeader.Text = "albl_ProgressHeader";
            this.lbProgressHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbSecondLineSeparator
            // 
            this.lbSecondLineSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbSecondLineSeparator.Location = new System.Drawing.Point(54, 103);
            this.lbSecondLineSeparator.Name = "lbSecondLineSeparator";
            this.lbSecondLineSeparator.Size = new System.Drawing.Size(497, 2);
            this.lbSecondLineSeparator.TabIndex = 19;
            // 
            // lbSecondBottomLine
            // 
            this.lbSecondBottomLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbSecondBottomLine.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lbSecondBottomLine.Location = new System.Drawing.Point(0, 340);
            this.lbSecondBottomLine.Name = "lbSecondBottomLine";
            this.lbSecondBottomLine.Size = new System.Drawing.Size(604, 2);
            this.lbSecondBottomLine.TabIndex = 13;
            // 
            // pSecondBottom
            // 
            this.pSecondBottom.Controls.Add(this.secondCancelButton);
            this.pSecondBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pSecondBottom.Location = new System.Drawing.Point(0, 342);
            this.pSecondBottom.Name = "pSecondBottom";
            this.pSecondBottom.Size = new System.Drawing.Size(604, 35);
            this.pSecondBottom.TabIndex = 12;
            // 
            // secondCancelButton
            // 
            this.secondCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.secondCancelButton.Location = new System.Drawing.Point(492, 6);
            this.secondCancelButton.Name = "secondCancelButton";
            this.secondCancelButton.Size = new System.Drawing.Size(100, 23);
            this.secondCancelButton.TabIndex = 5;
            this.secondCancelButton.Text = "albl_Close";
            this.secondCancelButton.UseVisualStyleBackColor = true;
            this.secondCancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorkerDoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.RunWorkerCompleted);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(604, 756);
            this.ControlBox = false;
            this.Controls.Add(this.pSecond);
            this.Controls.Add(this.pFirst);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "albl_TitleBar";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormFormClosing);
            this.Shown += new System.EventHandler(this.DialogShown);
            this.pFirst.ResumeLayout(false);
            this.pFirst.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbTrimble)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRentalin)).EndInit();
            this.pFirstBottom.ResumeLayout(false);
            this.pFirstBottom.PerformLayout();
            this.pSecond.ResumeLayout(false);
            this.pSecond.PerformLayout();
            this.pSecondBottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
