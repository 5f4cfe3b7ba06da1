/*
 * Drives a two-page installer window: the first panel offers install, repair or uninstall
 * depending on what Installer reports, and the second shows a progress bar and a coloured message
 * log. The constructor builds the Installer, chooses which buttons to show and starts a thread
 * that loads the online tool list. OperationButtonClick, or DialogShown for a startup Action other
 * than Install, swaps the panels and starts backgroundWorker. BackgroundWorkerDoWork runs the
 * chosen Action off the UI thread and reports through ReportText, SetProgressBar and the public
 * progress and message methods, each of which re-enters itself on the UI thread through Invoke.
 * RunWorkerCompleted turns the outcome into list entries, log lines and ExitCode.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZendaTix.InstallerData;
using ElvoTia;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ZendaTix.UI
{


    public partial class MainForm : Form
    {
        /// <summary>
        /// Assigned only in the constructor; if the Installer constructor throws, it stays null for
        /// the life of the form.
        /// </summary>
        private readonly Installer installer;
        /// <summary>
        /// Backing field for OnlineTools, written from the thread started in the constructor rather
        /// than from the UI thread.
        /// </summary>
        private List<ToolData> onlineTools;

        /// <summary>
        /// Builds the first page's button layout from the Installer state and starts the online
        /// tool download; any exception from that setup is shown in a message box and the form
        /// closes itself once it is shown.
        /// </summary>
        public MainForm(Constants.EAction action, CSLocalization localization, LogWriter logWriter, bool checkForUpdates)
        {
            this.CheckForUpdates = checkForUpdates;
            this.Localization = localization;
            this.LogWriter = logWriter;
            this.InitializeComponent();
            this.Action = action;
            // ExitCode starts at 1 and only drops to 0 when an operation actually starts, so
            // closing the form before running anything leaves it at 1.
            this.ExitCode = 1;

            // Shrinks the window from the designer's 604x756 client area to about one panel's
            // height, so only the panel docked at the top is visible; hiding pFirst later lets
            // pSecond dock into that place.
            this.Size = new Size(610, 389);

            this.repairButton.Enabled = false;
            this.repairButton.Visible = false;
            this.lbCsLibraryAlreadyInstalled.Visible = true;
            // Setting Checked can raise CheckBoxCheckForUpdatesCheckedChanged, which copies the
            // value back into CheckForUpdates; the box itself stays hidden.
            this.checkBoxCheckForUpdates.Checked = this.CheckForUpdates;
            this.checkBoxCheckForUpdates.Visible = false;
            // Whatever checkForUpdates was passed, CheckForUpdates is true from here on and the
            // hidden checkbox cannot change it; only the checkbox's state reflects the argument.
            this.CheckForUpdates = true;

            try
            {
                this.lbWelcomeTsVersion.Text = $"{this.Localization.GetText("albl_Welcome_TS_Version")} {Constants.TeklaVersion}";

                this.installer = new Installer(this.LogWriter, this);
                // A non-empty ToolsToUnInstall switches the page from Install to Repair and
                // Uninstall. Example: with two installed tools and a found installation, Repair,
                // Uninstall and the already-installed label show, and Install is hidden.
                if (installer.ToolsToUnInstall.Count > 0)
                {
                    this.repairButton.Enabled = true;
                    this.repairButton.Visible = true;

                    this.uninstallButton.Enabled = true;
                    this.uninstallButton.Visible = true;

                    this.installButton.Enabled = false;
                    this.installButton.Visible = false;

                    this.lbCsLibraryAlreadyInstalled.Visible = true;
                    this.lbTeklaIsNotInstalled.Visible = false;

                }
                else
                {
                    this.repairButton.Enabled = false;
                    this.repairButton.Visible = false;

                    this.uninstallButton.Enabled = false;
                    this.uninstallButton.Visible = false;

                    this.installButton.Enabled = true;
                    this.installButton.Visible = true;

                    this.lbCsLibraryAlreadyInstalled.Visible = false;
                    this.lbTeklaIsNotInstalled.Visible = false;
                }

                // When CurrentTekla is null or not installed, this block overrides the choice
                // above: Repair and Install are always hidden, Uninstall stays only if there is
                // something to remove, and the not-installed label replaces the already-installed
                // one. With no tools and no installation, no operation button shows, leaving only
                // Close.
                if (installer.CurrentTekla == null || installer.CurrentTekla.IsInstalled == false)
                {
                    if (installer.ToolsToUnInstall.Count > 0)
                    {
                        this.repairButton.Enabled = false;
                        this.repairButton.Visible = false;

                        this.uninstallButton.Enabled = true;
                        this.uninstallButton.Visible = true;

                        this.installButton.Enabled = false;
                        this.installButton.Visible = false;

                        this.lbCsLibraryAlreadyInstalled.Visible = false;
                        this.lbTeklaIsNotInstalled.Visible = true;
                    }
                    else
                    {
                        this.repairButton.Enabled = false;
                        this.repairButton.Visible = false;

                        this.uninstallButton.Enabled = false;
                        this.uninstallButton.Visible = false;

                        this.installButton.Enabled = false;
                        this.installButton.Visible = false;

                        this.lbCsLibraryAlreadyInstalled.Visible = false;
                        this.lbTeklaIsNotInstalled.Visible = true;
                    }
                }

                this.Localization.Localize(this);
                // The VERSION token is replaced after Localize so the substitution applies to the
                // text Localize left in the label.
                this.lbTeklaIsNotInstalled.Text = this.lbTeklaIsNotInstalled.Text.Replace("VERSION", Constants.TeklaVersion);

                // The online tool list is fetched on a separate thread that nothing joins, so the
                // window appears without waiting; its result resizes the progress bar through the
                // OnlineTools setter.
                new Thread(() => { this.OnlineTools = this.installer.GetOnlineToolsData(); }).Start();
            }
            catch (Exception e)
            {
                string exceptionMessage = string.Empty;
                // Exact type comparison: only a FileNotFoundException itself, not a subclass, gets
                // its FileName appended to the message.
                if (e.GetType() == typeof(FileNotFoundException))
                {
                    exceptionMessage = $"{((FileNotFoundException)e).Message}{Environment.NewLine} {((FileNotFoundException)e).FileName}";
                }
                else
                {
                    exceptionMessage = e.Message;
                }

                MessageBox.Show(exceptionMessage, MessageBoxIcon.Error.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Subscribing CancelButtonClick to Shown closes the form right after it appears,
                // since no worker is running at that point; DialogShown, wired earlier in
                // InitializeComponent, runs first.
                this.Shown += this.CancelButtonClick;
            }
        }

        /// <summary>
        /// Setting the list also sets the progress bar Maximum to its count, marshalled to the UI
        /// thread by SetProgressBarMax; the worker's SetProgressBar call can set Maximum too, and
        /// whichever runs later wins.
        /// </summary>
        private List<ToolData> OnlineTools
        {
            get
            {
                return this.onlineTools;
            }

            set
            {
                this.onlineTools = value;
                this.SetProgressBarMax(this.onlineTools.Count);
            }
        }

        /// <summary>
        /// Used for every user-visible text lookup here and for Localize over the whole form.
        /// </summary>
        public CSLocalization Localization { get; private set; }

        public LogWriter LogWriter { get; private set; }

        /// <summary>
        /// Set by the constructor argument, by OperationButtonClick, or forced to Uninstall inside
        /// BackgroundWorkerDoWork; RunWorkerCompleted reads it to pick install or uninstall
        /// wording.
        /// </summary>
        public Constants.EAction Action { get; set; }

        /// <summary>
        /// 1 means not run, cancelled or failed; 0 means an operation ran to completion, including
        /// when Installer recorded an ErrorCode.
        /// </summary>
        public int ExitCode { get; private set; }

        /// <summary>
        /// Read by BackgroundWorkerDoWork and passed to both download calls of Install and Repair.
        /// </summary>
        public bool CheckForUpdates { get; set; }

        /// <summary>
        /// Raised right after BackgroundWorker.CancelAsync, because DoWork checks
        /// CancellationPending only once before starting; this lets any subscriber learn of the
        /// request while the work is already past that check.
        /// </summary>
        public event EventHandler CancelRequested;

        /// <summary>
        /// Fills the bar completely and clears only the first text line, so the second line keeps
        /// its last message until ReportText clears it.
        /// </summary>
        public void MaxProgress()
        {
            // When called from another thread the method re-invokes itself through Invoke, which
            // blocks the caller until the UI thread has run it; the other public UI methods use
            // the same pattern.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.MaxProgress(); }));
                return;
            }

            this.progressBar.Value = this.progressBar.Maximum;
            this.progressBarLabelLine1.Text = string.Empty;
        }

        /// <summary>
        /// Moves the bar one step up when direction is true or down otherwise, clamped to
        /// 0..Maximum, then shows both messages. Example: Value 5 with Maximum 5 stays at 5 on a
        /// forward step; Value 0 stays at 0 on a backward step.
        /// </summary>
        public void ReportProgress(bool direction, string message1, string message2 = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.ReportProgress(direction, message1, message2); }));
                return;
            }

            if (direction)
            {
                if (this.progressBar.Value + 1 <= this.progressBar.Maximum)
                {
                    this.progressBar.Value++;
                }
            }
            else
            {
                if (this.progressBar.Value > 0)
                {
                    this.progressBar.Value--;
                }
            }

            this.ReportText(message1, message2);
        }

        /// <summary>
        /// Same clamped step as the overload above, but the text lines are left untouched.
        /// </summary>
        public void ReportProgress(bool direction)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.ReportProgress(direction); }));
                return;
            }

            if (direction)
            {
                if (this.progressBar.Value + 1 <= this.progressBar.Maximum)
                {
                    this.progressBar.Value++;
                }
            }
            else
            {
                if (this.progressBar.Value > 0)
                {
                    this.progressBar.Value--;
                }
            }
        }

        /// <summary>
        /// Value is zeroed before Maximum changes, so the bar restarts empty for the new count, and
        /// both text lines are cleared.
        /// </summary>
        public void SetProgressBar(int max)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.SetProgressBar(max); }));
                return;
            }

            this.progressBar.Value = 0;
            this.progressBar.Maximum = max;
            this.progressBarLabelLine1.Text = string.Empty;
            this.progressBarLabelLine2.Text = string.Empty;
        }

        /// <summary>
        /// Always goes through Invoke, which runs inline on the UI thread and otherwise blocks the
        /// worker until the user closes the dialog; the answer leaves the lambda through the
        /// captured local.
        /// </summary>
        public DialogResult ShowMessageBox(MessageBoxIcon caption, MessageBoxButtons messBoxButtons, string message1, string message2 = "")
        {
            DialogResult result = DialogResult.OK;

            this.Invoke(new Action(() =>
            {
                string displayCaption = string.Empty;
                MessageBoxIcon displayCaptionIcon = caption;

                // MessageBoxIcon.Error, Stop and Hand share one value, as do Warning with
                // Exclamation and Information with Asterisk, so callers passing Error land in the
                // Hand case. Any other icon, such as Question, gets an empty caption.
                switch (caption)
                {
                    case MessageBoxIcon.Hand:
                        displayCaptionIcon = MessageBoxIcon.Hand;
                        displayCaption = this.Localization.GetText("albl_Error");
                        break;
                    case MessageBoxIcon.Exclamation:
                        displayCaptionIcon = MessageBoxIcon.Exclamation;
                        displayCaption = this.Localization.GetText("albl_Warning");
                        break;
                    case MessageBoxIcon.Asterisk:
                        displayCaptionIcon = MessageBoxIcon.Asterisk;
                        displayCaption = this.Localization.GetText("albl_Info");
                        break;
                }

                // message1 goes through GetText while message2 is appended verbatim after a space,
                // and only when it is non-empty.
                var s2 = message2 != string.Empty ? " " + message2 : string.Empty;
                var displayedMessage = this.Localization.GetText(message1) + s2;

                result = MessageBox.Show(this, displayedMessage, displayCaption, messBoxButtons, displayCaptionIcon);
            }));

            return result;
        }

        /// <summary>
        /// Adds one coloured entry to the message list: Info black, Warning dark orange, Error red,
        /// VersionData black and bold; MessagesDrawItem reads the colour and bold flag when
        /// painting.
        /// </summary>
        public void WriteMessage(Constants.EMessageType typeOfMessage, string message1, string message2 = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.WriteMessage(typeOfMessage, message1, message2); }));
                return;
            }

            var s2 = message2 != string.Empty ? " " + message2 : string.Empty;
            var s1 = this.Localization.GetText(message1) + s2;
            ListBoxItem newLbItem = null;
            switch (typeOfMessage)
            {
                case Constants.EMessageType.Info:
                    newLbItem = new ListBoxItem(s1, Color.Black, false);
                    break;
                case Constants.EMessageType.Warning:
                    newLbItem = new ListBoxItem(s1, Color.DarkOrange, false);
                    break;
                case Constants.EMessageType.Error:
                    newLbItem = new ListBoxItem(s1, Color.Red, false);
                    break;
                case Constants.EMessageType.VersionData:
                    newLbItem = new ListBoxItem(s1, Color.Black, true);
                    break;
            }

            this.lbMessages.Items.Add(newLbItem);
            // Selecting the new last item scrolls the list so the latest message stays in view.
            this.lbMessages.SelectedIndex = lbMessages.Items.Count - 1;
        }

        /// <summary>
        /// Runs on the worker thread; UI changes go through ReportText and SetProgressBar, which
        /// marshal themselves, and any exception thrown here reaches RunWorkerCompleted as e.Error.
        /// </summary>
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            // Without a usable installation only uninstall can run, matching the constructor's
            // layout; this overrides an Install or Repair Action, and RunWorkerCompleted then uses
            // uninstall wording.
            if (installer.CurrentTekla == null || installer.CurrentTekla.IsInstalled == false)
            {
                this.Action = Constants.EAction.Uninstall;
            }

            #region do work
            // The switch below never checks CancellationPending again; RunWorkerCompleted also
            // treats an OperationCanceledException in e.Error as a cancel for Install and Repair.
            if (worker.CancellationPending)
            {
                e.Cancel = true;

                return;
            }

            switch (this.Action)
            {
                #region Install
                // The ignored list and the online tools are downloaded before SetProgressBar reads
                // ToolsToInstall.Count; environments go in before tools, and the Programs and
                // Features entry is created only after both.
                case Constants.EAction.Install:
                    this.ReportText(this.Localization.GetText("albl_Downloading_tools"), "");
                    installer.DownloadListOfIgnoredTools(CheckForUpdates);
                    installer.DownloadNewOnlineTools(CheckForUpdates);

                    SetProgressBar(installer.ToolsToInstall.Count);

                    this.ReportText(this.Localization.GetText("albl_Installing_environment"), "");
                    installer.InstallEnvironments(true);

                    this.ReportText(this.Localization.GetText("albl_Installing_tools"), "");
                    installer.InstallTools(true);

                    Extensions.CreateUninstallerToProgramsAndFeatures();
                    break;
                #endregion

                #region UnInstall
                // The bar is sized from ToolsToUnInstall before anything is removed. Each step
                // branches on IsInstalled; when CurrentTekla is null both steps are skipped and
                // only the Programs and Features entry is removed.
                case Constants.EAction.Uninstall:
                    SetProgressBar(installer.ToolsToUnInstall.Count);

                    this.ReportText(this.Localization.GetText("albl_Uninstalling_environment"), "");

                    if (this.installer.CurrentTekla != null)
                    {
                        if (this.installer.CurrentTekla.IsInstalled)
                        {
                            installer.UnInstallEnvironments();
                        }
                        else
                        {
                            installer.UnInstallEnvironmentsSpecial();
                        }
                    }

                    this.ReportText(this.Localization.GetText("albl_Uninstalling_tools"), "");

                    if (this.installer.CurrentTekla != null)
                    {
                        if (this.installer.CurrentTekla.IsInstalled)
                        {
                            installer.UnInstallTools(false);
                        }
                        else
                        {
                            installer.UnInstallToolsSpecial();
                        }
                    }

                    Extensions.RemoveFromProgramsAndFeatures();
                    break;
                #endregion

                #region Repair
                // Like Install, but with different status texts, no Programs and Features
                // registration, and UnInstallIgnoredTools run before InstallTools.
                case Constants.EAction.Repair:
                    this.ReportText(this.Localization.GetText("albl_Checking_tools_versions"), "");
                    installer.DownloadListOfIgnoredTools(CheckForUpdates);
                    installer.DownloadNewOnlineTools(CheckForUpdates);

                    SetProgressBar(installer.ToolsToInstall.Count);

                    this.ReportText(this.Localization.GetText("albl_Updating_environment"), "");
                    installer.InstallEnvironments(true);

                    this.ReportText(this.Localization.GetText("albl_Updating_tools"), "");
                    installer.UnInstallIgnoredTools();
                    installer.InstallTools(true);

                    break;
                    #endregion
            }
            #endregion
        }

        /// <summary>
        /// Shared by both Close buttons and by the constructor's failure path. While the worker
        /// runs it only requests cancellation and keeps the form open; otherwise it closes the
        /// form. secondCancelButton stays disabled until RunWorkerCompleted re-enables it as Close.
        /// </summary>
        private void CancelButtonClick(object sender, EventArgs e)
        {
            this.secondCancelButton.Enabled = false;
            try
            {
                if (this.backgroundWorker.IsBusy)
                {
                    this.backgroundWorker.CancelAsync();
                    this.CancelRequested?.Invoke(this, new EventArgs());
                    return;
                }

                this.Close();
            }
            catch (Exception exception)
            {
                this.ShowMessageBox(MessageBoxIcon.Error, MessageBoxButtons.OK, exception.Message, "");
            }
        }

        /// <summary>
        /// Switching TopMost on and off brings the window in front of others once without keeping
        /// it on top. A startup Action other than Install starts at once; the sender is the form,
        /// so no button matches in OperationButtonClick and the constructor's Action is kept.
        /// </summary>
        private void DialogShown(object sender, EventArgs e)
        {
            this.TopMost = true;
            this.Focus();
            this.BringToFront();
            this.TopMost = false;

            if (this.Action != Constants.EAction.Install)
            {
                this.OperationButtonClick(this, null);
            }
        }

        private void CheckBoxCheckForUpdatesCheckedChanged(object sender, EventArgs e)
        {
            this.CheckForUpdates = this.checkBoxCheckForUpdates.Checked;
        }

        /// <summary>
        /// Closing while the worker runs requests cancellation and pumps messages until it stops.
        /// IsBusy clears only when the completion callback posted to this thread runs, so DoEvents
        /// is what ends the loop and RunWorkerCompleted runs inside it. The close is not cancelled,
        /// so the form still closes after the message box.
        /// </summary>
        private void MainFormFormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.backgroundWorker.IsBusy)
            {
                this.backgroundWorker.CancelAsync();
                this.CancelRequested?.Invoke(this, new EventArgs());

                while (this.backgroundWorker.IsBusy)
                {
                    Application.DoEvents();
                }

                // The text "Install running" goes through Localization.GetText like any other
                // message1.
                this.ShowMessageBox(MessageBoxIcon.Error, MessageBoxButtons.OK, "Install running", "");
            }
        }

        /// <summary>
        /// Called for each item of the owner-drawn list; the index check covers calls with -1 when
        /// the list is empty. A bold item gets its own Font, disposed after drawing, while the
        /// list's own font is left alone.
        /// </summary>
        private void MessagesDrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= this.lbMessages.Items.Count)
            {
                return;
            }

            var item = this.lbMessages.Items[e.Index] as ListBoxItem;
            if (item == null)
            {
                return;
            }

            var itemFont = this.lbMessages.Font;
            if (item.Bold)
            {
                itemFont = new Font(this.lbMessages.Font, FontStyle.Bold);
            }

            using (var brush = new SolidBrush(item.ItemColor))
            {
                e.Graphics.DrawString(item.Message, itemFont, brush, e.Bounds.X, e.Bounds.Y);
            }

            if (item.Bold)
            {
                itemFont.Dispose();
            }
        }

        /// <summary>
        /// Maps the clicked button to Action; any other sender leaves Action as it was. If
        /// Installer reports the program running, a notice is shown and nothing else changes, so
        /// the user stays on the first page and can try again.
        /// </summary>
        private void OperationButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (sender == this.repairButton)
                {
                    this.Action = Constants.EAction.Repair;
                }
                else if (sender == this.installButton)
                {
                    this.Action = Constants.EAction.Install;
                }
                else if (sender == this.uninstallButton)
                {
                    this.Action = Constants.EAction.Uninstall;
                }

                if (this.installer.TeklaIsRunning())
                {
                    this.ShowMessageBox(MessageBoxIcon.Asterisk, MessageBoxButtons.OK, "albl_Tekla_is_running");
                    return;
                }

                // Hiding pFirst lets the top-docked pSecond move into the visible area of the
                // shortened window.
                this.pFirst.Enabled = false;
                this.pFirst.Visible = false;

                this.pSecond.Enabled = true;
                this.pSecond.Visible = true;

                // RunWorkerAsync throws while the worker is busy, so this guard prevents a second
                // start.
                if (this.backgroundWorker.IsBusy == false)
                {
                    if (this.Action == Constants.EAction.Install || this.Action == Constants.EAction.Repair)
                    {
                        // ExitCode is set to 0 before work begins; RunWorkerCompleted sets it back
                        // to 1 on cancel or error.
                        this.ExitCode = 0;
                        if (this.Action == Constants.EAction.Repair)
                        {
                            this.secondCancelButton.Enabled = false;
                        }
                        else
                        {
                            // In every branch the second button is disabled during the run; for
                            // Install its text also changes to the Cancel key, and
                            // RunWorkerCompleted restores the Close text.
                            this.secondCancelButton.Enabled = false;
                            this.secondCancelButton.Text = this.Localization.GetText("albl_Cancel");
                        }

                        this.backgroundWorker.RunWorkerAsync();
                    }
                    else if (this.Action == Constants.EAction.Uninstall)
                    {
                        this.ExitCode = 0;
                        this.secondCancelButton.Enabled = false;
                        this.backgroundWorker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowMessageBox(MessageBoxIcon.Error, MessageBoxButtons.OK, ex.Message, "");
            }
        }

        /// <summary>
        /// progressBarLabelLine2 sits above progressBarLabelLine1 (y 63 versus 86), so message2
        /// appears above message1. Called with no arguments it clears both lines.
        /// </summary>
        private void ReportText(string message1 = "", string message2 = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.ReportText(message1, message2); }));
                return;
            }

            this.progressBarLabelLine1.Text = message1;
            this.progressBarLabelLine2.Text = message2;
        }

        /// <summary>
        /// Sets HorizontalExtent to the widest message as measured in the list font, so the
        /// horizontal scrollbar can reach the end of the longest line.
        /// </summary>
        private void ResizeListBox()
        {
            var width = 0;
            using (var graphics = this.lbMessages.CreateGraphics())
            {
                foreach (ListBoxItem item in this.lbMessages.Items)
                {
                    var curWidth = (int)graphics.MeasureString(item.Message, this.lbMessages.Font).Width;
                    if (curWidth > width)
                    {
                        width = curWidth;
                    }
                }
            }

            this.lbMessages.HorizontalExtent = width;
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so the
        /// Invoke branch near the end is a guard. For Install and Repair, e.Cancelled or an exact
        /// OperationCanceledException counts as cancelled; in the uninstall branch only e.Cancelled
        /// does, so that exception there takes the error path.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool isCanceled = e.Error != null && e.Error.GetType() == typeof(OperationCanceledException);

            if (this.Action != Constants.EAction.Uninstall)
            {
                if (e.Cancelled || isCanceled)
                {
                    // Adds an entry for an empty message ahead of the error line.
                    this.WriteMessage(Constants.EMessageType.Info, "", "");
                    this.WriteMessage(Constants.EMessageType.Error, "albl_SetupIsNotComplete", "");

                    this.LogWriter.WriteLineLog($"{this.Action.ToString()} canceled");
                    this.LogWriter.WriteLineLog($"{this.Action.ToString()} is not complete");

                    this.ExitCode = 1;
                }
                else if (e.Error != null)
                {
                    // Builds a multi-line text: the localized error heading, then the message,
                    // plus the file name for a FileNotFoundException.
                    var exception = new StringBuilder();
                    exception.Append(this.Localization.GetText("albl_InstallationError"));
                    exception.AppendLine();

                    if (e.Error.GetType() == typeof(FileNotFoundException))
                    {
                        exception.Append(((FileNotFoundException)e.Error).Message);
                        exception.AppendLine();
                        exception.Append(((FileNotFoundException)e.Error).FileName);
                    }
                    else
                    {
                        exception.Append(e.Error.Message);
                    }

                    // The dialog is shown before Replace because StringBuilder.Replace changes the
                    // builder itself: the box gets the multi-line text, while the list and log get
                    // the single-line form.
                    this.ShowMessageBox(MessageBoxIcon.Error, MessageBoxButtons.OK, exception.ToString(), "");

                    this.WriteMessage(Constants.EMessageType.Info, exception.Replace(Environment.NewLine, " ").ToString(), "");
                    this.WriteMessage(Constants.EMessageType.Error, "albl_SetupIsNotComplete", "");
                    this.WriteMessage(Constants.EMessageType.Info, "albl_PleaseTryAgain", "");

                    this.LogWriter.WriteLineLog(exception.Replace(Environment.NewLine, " ").ToString());
                    this.LogWriter.WriteLineLog($"{this.Action.ToString()} is not complete");

                    this.ExitCode = 1;
                }
                else
                {
                    // A null ErrorCode means a clean run; a non-null one gives the with-error
                    // message, but ExitCode still becomes 0.
                    if (this.installer.ErrorCode == null)
                    {
                        this.WriteMessage(Constants.EMessageType.Info, "albl_SetupWasCompletedSuccessfully", "");
                        this.LogWriter.WriteLineLog($"{this.Action.ToString()} was completed successfully.");
                    }
                    else
                    {
                        this.WriteMessage(Constants.EMessageType.Error, "albl_SetupWasCompletedWithError", "");
                        this.LogWriter.WriteLineLog($"{this.Action.ToString()} was completed with error!");
                    }

                    this.LogWriter.WriteLineLog($"{this.Action.ToString()} finish.");

                    this.ExitCode = 0;
                }
            }
            else
            {
                // Only e.Cancelled counts here; a cancel surfaced as an exception falls to the
                // error branch below.
                if (e.Cancelled)
                {
                    this.WriteMessage(Constants.EMessageType.Info, "albl_UninstallationCanceled", "");
                    this.WriteMessage(Constants.EMessageType.Error, "albl_UninstallationIsNotComplete", "");
                    this.LogWriter.WriteLineLog("Uninstallation canceled");
                    this.LogWriter.WriteLineLog("Uninstallation is not complete");

                    this.ExitCode = 1;
                }
                else if (e.Error != null)
                {
                    var exception = new StringBuilder();
                    exception.Append(this.Localization.GetText("albl_UninstallationError"));
                    exception.AppendLine();

                    if (e.Error.GetType() == typeof(FileNotFoundException))
                    {
                        exception.Append(((FileNotFoundException)e.Error).Message);
                        exception.AppendLine();
                        exception.Append(((FileNotFoundException)e.Error).FileName);
                    }
                    else
                    {
                        exception.Append(e.Error.Message);
                    }

                    // Same ordering as the install branch: the dialog gets the multi-line text
                    // before Replace flattens the builder for the list and log.
                    this.ShowMessageBox(MessageBoxIcon.Error, MessageBoxButtons.OK, exception.ToString(), "");

                    this.WriteMessage(Constants.EMessageType.Info, exception.Replace(Environment.NewLine, " ").ToString(), "");
                    this.WriteMessage(Constants.EMessageType.Error, "albl_UninstallationIsNotComplete", "");
                    this.LogWriter.WriteLineLog(exception.Replace(Environment.NewLine, " ").ToString());
                    this.LogWriter.WriteLineLog("Uninstallation is not complete");

                    this.ExitCode = 1;
                }
                else
                {
                    if (this.installer.ErrorCode == null)
                    {
                        this.WriteMessage(Constants.EMessageType.Info, "albl_UninstallationWasCompletedSuccessfully", "");
                        this.LogWriter.WriteLineLog("Uninstallation was completed successfully.");
                    }
                    else
                    {
                        this.WriteMessage(Constants.EMessageType.Error, "albl_UninstallationWasCompletedWithError", "");
                        this.LogWriter.WriteLineLog("Uninstallation was completed with error!");
                    }

                    this.LogWriter.WriteLineLog("Uninstallation finish.");
                    this.ExitCode = 0;
                }
            }

            // Whatever the outcome, the status lines are cleared, the list is widened for its
            // longest entry, the button becomes an enabled Close, and the bar is filled.
            this.ReportText();
            this.ResizeListBox();

            if (this.InvokeRequired)
            {
                this.Invoke(
                    new MethodInvoker(
                        () =>
                            {
                                this.secondCancelButton.Text = this.Localization.GetText("albl_Close");
                                this.secondCancelButton.Enabled = true;
                            }));
            }
            else
            {
                this.secondCancelButton.Text = this.Localization.GetText("albl_Close");
                this.secondCancelButton.Enabled = true;
            }

            this.MaxProgress();
        }

        /// <summary>
        /// Unlike SetProgressBar, this changes only Maximum and leaves Value and the text lines as
        /// they are.
        /// </summary>
        private void SetProgressBarMax(int max)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.SetProgressBarMax(max); }));
                return;
            }

            this.progressBar.Maximum = max;
        }
    }
}
