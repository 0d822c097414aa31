/*
 * Runs a fixed sequence of environment checks on a BackgroundWorker and shows each result as a row
 * with an icon, a title, details and download links, followed by a coloured verdict. OnShown calls
 * Work, which resets the shared state and starts Execute on the worker. Execute reports progress
 * twice per task, and on the UI thread OnProgress appends each finished task to tasksExecuted and
 * calls RefreshItems, which builds rows only for tasks not yet displayed. OnComplete or CancelWork
 * end the run through FinishWorkMode, which picks the summary from the collected results. Handlers
 * compare the sender with the current backgroundWorker, so a released worker cannot update the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ServiceProcess;
using System.Reflection;
using System.Resources;
using EnvInfo;
using System.Data.SqlClient;


namespace EnvChecker
{
    public class Form1 : System.Windows.Forms.Form
    {
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        /// <summary>
        /// Set by CancelWork and cleared by Work. While it is true, OnProgress ignores reports and
        /// FinishWorkMode shows the cancelled summary instead of judging results.
        /// </summary>
        private bool userCancelled;
        private Font itemFont, smallFont, downloadsFont, summaryFont;

        /// <summary>
        /// Holds the tasks that actually ran, in run order, and is filled only on the UI thread by
        /// OnProgress. Tasks skipped in Execute never reach it, so they get no row and do not count
        /// in the summary.
        /// </summary>
        private List<CTask> tasksExecuted = new List<CTask>();
        /// <summary>
        /// Written by Execute on the worker thread before each task and read by RefreshItems on the
        /// UI thread to caption the header.
        /// </summary>
        private string currentHeader = String.Empty;

        private System.ComponentModel.IContainer components;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private NoFlickerPanel PanelHeader;
        private ToolStripProgressBar progressBar;
        private NoFlickerPanel PanelBottom;
        private Button ButtonCheckAgain;
        private Button ButtonCancel;
        private Label HeaderLabel;
        private Button ButtonExit;
        private NoFlickerPanel PanelSummary;
        private NoFlickerPanel DataPanel;
        private PictureBox pictureBox1;
        private ToolStripStatusLabel LabelVersion;

        public Form1()
        {
            this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            InitializeComponent();
            
            itemFont = new Font("Microsoft Sans Serif", 9f);
            smallFont = new Font("Microsoft Sans Serif", 7f);
            // Bold variants built from the base fonts: 7-point bold for the Downloads caption and
            // 9-point bold for the summary.
            downloadsFont = new Font(smallFont, FontStyle.Bold);
            summaryFont = new Font(itemFont, FontStyle.Bold);

            // If the assembly version is null, the null-conditional yields null and the label
            // shows only the prefix.
            this.LabelVersion.Text = "version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown (e);
            // Starting the checks here rather than in the constructor lets the window appear
            // before the first check runs.
            Work();
        }


        private void Work()
        {
            StartWorkMode();

            // A new worker is created on every run, so the sender checks in OnProgress and
            // OnComplete can tell its events apart from those of a worker that CancelWork
            // released.
            backgroundWorker = new System.ComponentModel.BackgroundWorker();

            backgroundWorker.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(this.Execute);

            backgroundWorker.RunWorkerCompleted +=
                new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnComplete);

            backgroundWorker.WorkerReportsProgress = true;

            backgroundWorker.ProgressChanged +=
                new System.ComponentModel.ProgressChangedEventHandler(this.OnProgress);

            backgroundWorker.WorkerSupportsCancellation = true;


            // Both resets must happen before RunWorkerAsync, because OnProgress starts appending
            // to tasksExecuted as soon as the first task reports.
            userCancelled = false;
            tasksExecuted.Clear();

            backgroundWorker.RunWorkerAsync();
        }



        public void Execute(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Get the BackgroundWorker object that raised this event.
            BackgroundWorker worker = (BackgroundWorker)sender;


            // Order matters: the Excel check must run before the PDF add-in check, and the .NET
            // and IIS checks must run before the ASP registration check, because those later tasks
            // are gated on flags set by the earlier ones.
            List<CTask> allTasks = new List<CTask>();
            allTasks.Add(new CTaskSystem(true));
            allTasks.Add(new CTaskIIS());
            allTasks.Add(new CTaskNetFW());
            allTasks.Add(new CTaskAspRegisteredInIIS());
            allTasks.Add(new CTaskVCR());
            allTasks.Add(new CTaskACE());
            allTasks.Add(new CTaskSqlServerLocal(false));
            allTasks.Add(new CTaskExcel());
            allTasks.Add(new CTaskAccess());
            allTasks.Add(new CTaskPdfAddIn2007());


            bool hasOffice2007 = false;
            bool hasNetFW = false;
            bool hasIIS = false;

            for (int i = 0; i < allTasks.Count; i++)
            {
                // Percentage of tasks already passed, by integer division. With 10 tasks, index 3
                // reports 30 and the last task reports 90; the bar is hidden in FinishWorkMode
                // rather than filled.
                int percentComplete = i * 100 / allTasks.Count;
                CTask c = allTasks[i];
                currentHeader = c.waitText;

                // This first report carries no task, so the UI only updates the header and the bar
                // while the check runs.
                worker.ReportProgress(percentComplete);

                // A skipped task is never reported with its state, so it gets no row and does not
                // affect the verdict.
                if (c is CTaskPdfAddIn2007 && !hasOffice2007)
                    continue;
                if (c is CTaskAspRegisteredInIIS && (!hasNetFW || !hasIIS))
                    continue;

                try
                {
                    c.DoCheck();
                }
                catch (Exception ex)
                {
                    // A check that throws is shown as a failure with the exception message as its
                    // details, and the loop moves on to the next task.
                    c.result = CTask.CResult.failure;
                    c.doneTitle = "Error";
                    c.doneDetails = ex.Message;
                }

                if (c is CTaskExcel)
                {
                    var exc = c as CTaskExcel;
                    // The flag comes from the Excel task's own query and does not depend on
                    // whether that task's result was success.
                    hasOffice2007 = exc.HasExcel2007();
                }
                else if (c is CTaskNetFW)
                {
                    // Only a success counts. Any other result, including a caught exception, keeps
                    // the ASP registration check from running.
                    hasNetFW = (c.result == CTask.CResult.success);
                }
                else if (c is CTaskIIS)
                {
                    hasIIS = (c.result == CTask.CResult.success);
                }
                



                // The second report hands the finished task to the UI thread, which adds it to
                // tasksExecuted and draws its result.
                worker.ReportProgress(percentComplete, c);

                // If the user has clicked cancel, exit the loop
                if ( worker.CancellationPending)
                {
                    // The task just finished has already been reported, so its row still appears
                    // before the loop stops.
                    break;
                }

                Thread.Sleep(100);
            }
        }


        private void StartWorkMode()
        {
            Cursor = Cursors.WaitCursor;
            // The Cancel button keeps an arrow cursor so it still looks clickable under the form's
            // wait cursor.
            ButtonCancel.Cursor = Cursors.Arrow;

            ButtonCheckAgain.Visible = false;
            ButtonExit.Visible = false;
            ButtonCancel.Visible = true;

            progressBar.Visible = true;

            pictureBox1.Visible = true;
        }
        /// <summary>
        /// Runs on the UI thread from OnComplete or CancelWork, restores the idle buttons and adds
        /// the verdict to PanelSummary.
        /// </summary>
        private void FinishWorkMode()
        {
            progressBar.Visible = false;
            ButtonCancel.Visible = false;
            ButtonExit.Visible = true;
            ButtonCheckAgain.Visible = true;

            pictureBox1.Visible = false;

            HeaderLabel.Text = "Environment checking has been completed";

            if (userCancelled)
            {
                AddSummary("You have cancelled the checking process.", ECanInstall.no);
            }
            else
            {
                // yes stays true only if every executed task succeeded, so an empty tasksExecuted
                // also gives the positive verdict; hasFailures marks any outright failure.
                // Example: results of success, failure and another result give the red verdict,
                // while success plus another result gives the blue one.
                bool yes = true;
                bool hasFailures = false;
                foreach(var c in tasksExecuted)
                {
                    if(c.result != CTask.CResult.success)
                        yes = false;
                    if(c.result == CTask.CResult.failure)
                        hasFailures = true;
                }

                if (yes)
                {
                    AddSummary("As far as it can be determined, all prerequisites are present on your machine.\r\nYou can install JALLELIX.", ECanInstall.yes);
                }
                else
                {
                    if (hasFailures)
                        AddSummary("There are some crucial prerequisites missing.\r\nYou cannot install JALLELIX right now.", ECanInstall.no);
                    else
                        AddSummary("There are some minor prerequisites missing.\r\nYou can install JALLELIX anyway.", ECanInstall.yesBut);
                }
            }

            WrapLabels();

            Cursor = Cursors.Default;

            // Dropping the reference makes later events from this worker fail the sender checks
            // and stops CancelWork from acting once the run is over.
            backgroundWorker = null;
        }


        // This event handler updates the progress bar.
        public void OnProgress(object sender, ProgressChangedEventArgs e)
        {
            // After a cancel, late reports from the old worker are dropped so that no rows appear
            // under the cancelled summary.
            if(userCancelled)
                return;

            if(sender != backgroundWorker)
                return;

            // Only the second report for each task carries it; the first report just moves the bar
            // and updates the header.
            if (e.UserState != null)
                tasksExecuted.Add((CTask)e.UserState);

            // The value is clamped to 0 to 100 because the progress bar throws when given a value
            // outside its default Minimum and Maximum.
            this.progressBar.Value = Math.Min(Math.Max(e.ProgressPercentage, 0), 100);

            this.RefreshItems();

            WrapLabels();
        }

        private void WrapLabels()
        {
            DataPanel.Width--;                      // cose available space changes        
        }

        // This event handler deals with the results of the background operation.
        private void OnComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Ignores completion of a worker that CancelWork already released, since
            // FinishWorkMode has already run for it.
            if (sender != backgroundWorker)
                return;

            FinishWorkMode();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            CancelWork();
        }

        public void CancelWork()
        {
            // Cancel the asynchronous operation.
            if (backgroundWorker != null)
            {
                // The flag is set before ending the run so the summary reports the cancel. The
                // worker itself stops only at its next CancellationPending check, and its
                // remaining events are ignored because the reference is cleared.
                userCancelled = true;
                backgroundWorker.CancelAsync();
                backgroundWorker = null;
                FinishWorkMode();
            }
        }

        /// <summary>
        /// Builds one row for each task whose displayed flag is false, so calling this after every
        /// report adds only the new results.
        /// </summary>
        public void RefreshItems()
        {
            try
            {
                HeaderLabel.Text = currentHeader;

                // this part prevents previous info to be RE-displayed
                for(int i = 0; i < tasksExecuted.Count; i++)
                {
                    CTask c = tasksExecuted[i];

                    if (c.displayed)
                        continue;


                    // line
                    NoFlickerPanel linePanel = new NoFlickerPanel();
                    linePanel.AutoSize = true;
                    linePanel.Dock = DockStyle.Top;
                    DataPanel.Controls.Add(linePanel);
                    // With Dock Top, the child at index 0 is docked last and sits below its
                    // siblings. Moving each new row to index 0 therefore lists results top to
                    // bottom in run order, with the 10-pixel spacer from linePanel2 beneath each
                    // row.
                    DataPanel.Controls.SetChildIndex(linePanel, 0);
                    linePanel.MinimumSize = new System.Drawing.Size(0, 40);

                    NoFlickerPanel linePanel2 = new NoFlickerPanel();
                    linePanel2.AutoSize = true;
                    linePanel2.Dock = DockStyle.Top;
                    DataPanel.Controls.Add(linePanel2);
                    DataPanel.Controls.SetChildIndex(linePanel2, 0);
                    linePanel2.MinimumSize = new System.Drawing.Size(0, 10);

                    // image
                    NoFlickerPanel iconPanel = new NoFlickerPanel();
                    iconPanel.Dock = DockStyle.Left;
                    iconPanel.Width = 40;
                    linePanel.Controls.Add(iconPanel);
                    linePanel.Controls.SetChildIndex(iconPanel, 0);

                    // item
                    NoFlickerPanel itemPanel = new NoFlickerPanel();
                    itemPanel.AutoSize = true;
                    itemPanel.Dock = DockStyle.Fill;
                    linePanel.Controls.Add(itemPanel);
                    // Moving itemPanel to index 0 after iconPanel makes the Fill panel dock last,
                    // so it takes only the width left beside the 40-pixel icon column.
                    linePanel.Controls.SetChildIndex(itemPanel, 0);
                    // Resize handlers on the item, title and data panels rewrap their direct child
                    // labels whenever the panel width changes.
                    itemPanel.Resize += 
                        new EventHandler(this.Panel_Resize);


                    NoFlickerPanel titlePanel = new NoFlickerPanel();
                    titlePanel.Dock = DockStyle.Top;
                    itemPanel.Controls.Add(titlePanel);
                    itemPanel.Controls.SetChildIndex(titlePanel, 0);
                    titlePanel.AutoSize = true;
                    titlePanel.Resize +=
                        new EventHandler(this.Panel_Resize);



                    PictureBox pb = new PictureBox();
                    // The icon comes from embedded GIF resources: one image for success, one for
                    // failure, and the warning image for any other result.
                    if (c.result == CTask.CResult.success)
                        pb.Image = new System.Drawing.Bitmap(
                            Assembly.GetExecutingAssembly().GetManifestResourceStream("EnvChecker.images.yes.gif"));
                    else if (c.result == CTask.CResult.failure)
                        pb.Image = new System.Drawing.Bitmap(
                            Assembly.GetExecutingAssembly().GetManifestResourceStream("EnvChecker.images.no.gif"));
                    else
                        pb.Image = new System.Drawing.Bitmap(
                            Assembly.GetExecutingAssembly().GetManifestResourceStream("EnvChecker.images.warning.gif"));
                            
                    pb.Left = 5;
                    pb.SizeMode = PictureBoxSizeMode.AutoSize;
                    iconPanel.Controls.Add(pb);
                    

                    Label l = new Label();
                    l.Text = c.doneTitle;
                    l.AutoSize = true;
                    l.Font = itemFont;
                    titlePanel.Controls.Add(l);


                    // data
                    NoFlickerPanel dataPanel = new NoFlickerPanel();
                    itemPanel.Controls.Add(dataPanel);
                    itemPanel.Controls.SetChildIndex(dataPanel, 0);
                    // Docked Fill at index 0, the data panel takes the space below the title
                    // panel.
                    dataPanel.Dock = DockStyle.Fill;
                    dataPanel.AutoSize = true;
                    dataPanel.Resize +=
                        new EventHandler(this.Panel_Resize);


                    // No details label is added when doneDetails is null; an empty string still
                    // adds one.
                    if (c.doneDetails != null)
                    {
                        Label l2 = new Label();
                        l2.Text = c.doneDetails;
                        l2.AutoSize = true;
                        l2.Dock = DockStyle.Top;
                        l2.Font = smallFont;
                        dataPanel.Controls.Add(l2);
                        dataPanel.Controls.SetChildIndex(l2, 0);
                    }

                    try
                    {
                        // Download links appear only for tasks that did not succeed and have at
                        // least one item. Each link stores its URL in Tag for linkLabel_Click.
                        if (c.result != CTask.CResult.success)
                        {
                            if (c.downloadItems != null)
                            {
                                if (c.downloadItems.Count > 0)
                                {
                                    Label l3 = new Label();
                                    l3.Text = "Downloads:";
                                    l3.Font = downloadsFont;
                                    l3.AutoSize = true;
                                    l3.Dock = DockStyle.Top;
                                    dataPanel.Controls.Add(l3);
                                    dataPanel.Controls.SetChildIndex(l3, 0);

                                    foreach (var q in c.downloadItems)
                                    {
                                        LinkLabel l2 = new LinkLabel();
                                        l2.Text = q.name;
                                        l2.Click += new System.EventHandler(this.linkLabel_Click);
                                        l2.Tag = q.url;
                                        l2.AutoSize = true;
                                        l2.Dock = DockStyle.Top;
                                        l2.Font = smallFont;
                                        dataPanel.Controls.Add(l2);
                                        dataPanel.Controls.SetChildIndex(l2, 0);
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception)
                    {
                    }

                    // The flag is set only after the whole row is built, so a task whose row threw
                    // is attempted again on the next refresh.
                    c.displayed = true;

                    linePanel.Visible = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends this pass and is shown in a message box; rows built before it
                // stay on screen.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Verdict level for AddSummary: yes is shown in green, no in red, and yesBut in blue.
        /// </summary>
        private enum ECanInstall
        {
            yes,
            yesBut,
            no
        }

        /// <summary>
        /// Appends a bold label to PanelSummary; the panel's Resize handler wraps it when the panel
        /// grows.
        /// </summary>
        private void AddSummary(string text, ECanInstall canInstall)
        {
            Label l = new Label();
            l.Text = text;
            l.Left = 10;
            l.AutoSize = true;
            l.Font = summaryFont;
            switch (canInstall)
            {
                case ECanInstall.yes:
                    l.ForeColor = Color.Green;
                    break;
                case ECanInstall.no:
                    l.ForeColor = Color.Red;
                    break;
                default:
                    l.ForeColor = Color.Blue;
                    break;
            }
            PanelSummary.Controls.Add(l);
        }


        private void linkLabel_Click(object sender, EventArgs e)
        {
            // Tag holds the download URL set in RefreshItems, and that string is passed directly
            // to Process.Start.
            System.Diagnostics.Process.Start(((LinkLabel)sender).Tag as string);
        }

        private void ButtonExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void ButtonCheckAgain_Click(object sender, EventArgs e)
        {
            // Old rows and the old verdict are removed before Work clears tasksExecuted, so the
            // rerun starts from an empty view.
            DataPanel.Controls.Clear();
            PanelSummary.Controls.Clear();
            Work();

        }


        private void Panel_Resize(object sender, EventArgs e)
        {
            Panel p = sender as Panel;
            if (p != null)
            {
                foreach (var co in p.Controls)
                {
                    Label l = co as Label;
                    if (l != null)
                    {
                        // A height of 0 leaves the height unbounded, so an AutoSize label wraps at
                        // the panel width minus its own left offset. For example, a 500-pixel
                        // panel and a label at Left 10 give a limit of 490.
                        l.MaximumSize = new System.Drawing.Size(p.Width - l.Left, 0);
                        // Mono's AutoSize keeps a label on one line within MaximumSize, so the
                        // wrapped height is kept as its minimum.
                        l.MinimumSize = new System.Drawing.Size(0, l.GetPreferredSize(l.MaximumSize).Height);
                    }
                }
            }
        }


        private void Form1_Resize(object sender, EventArgs e)
        {
            // Keeps Cancel centred horizontally: a 700-pixel form and the 82-pixel button give
            // Left 309.
            ButtonCancel.Left = (this.Width - ButtonCancel.Width) / 2;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
        	System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
        	this.statusStrip1 = new System.Windows.Forms.StatusStrip();
        	this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
        	this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
        	this.LabelVersion = new System.Windows.Forms.ToolStripStatusLabel();
        	this.DataPanel = new EnvChecker.NoFlickerPanel();
        	this.PanelSummary = new EnvChecker.NoFlickerPanel();
        	this.PanelBottom = new EnvChecker.NoFlickerPanel();
        	this.ButtonCheckAgain = new System.Windows.Forms.Button();
        	this.ButtonExit = new System.Windows.Forms.Button();
        	this.ButtonCancel = new System.Windows.Forms.Button();
        	this.PanelHeader = new EnvChecker.NoFlickerPanel();
        	this.pictureBox1 = new System.Windows.Forms.PictureBox();
        	this.HeaderLabel = new System.Windows.Forms.Label();
        	this.statusStrip1.SuspendLayout();
        	this.PanelBottom.SuspendLayout();
        	this.PanelHeader.SuspendLayout();
        	((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        	this.SuspendLayout();
        	// 
        	// statusStrip1
        	// 
        	this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        	                                 	this.toolStripStatusLabel1,
        	                                 	this.progressBar,
        	                                 	this.LabelVersion});
        	this.statusStrip1.Location = new System.Drawing.Point(0, 499);
        	this.statusStrip1.Name = "statusStrip1";
        	this.statusStrip1.Size = new System.Drawing.Size(522, 22);
        	this.statusStrip1.TabIndex = 0;
        	this.statusStrip1.Text = "statusStrip1";
        	// 
        	// toolStripStatusLabel1
        	// 
        	this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
        	this.toolStripStatusLabel1.Size = new System.Drawing.Size(159, 17);
        	this.toolStripStatusLabel1.Text = "© 2025 JALLELIX Software Limited.";
        	// 
        	// progressBar
        	// 
        	this.progressBar.Name = "progressBar";
        	this.progressBar.Size = new System.Drawing.Size(100, 16);
        	this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
        	// 
        	// LabelVersion
        	// 
        	this.LabelVersion.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
        	this.LabelVersion.Name = "LabelVersion";
        	this.LabelVersion.Size = new System.Drawing.Size(215, 17);
        	this.LabelVersion.Spring = true;
        	this.LabelVersion.Text = "ver.";
        	this.LabelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        	// 
        	// DataPanel
        	// 
        	this.DataPanel.AutoScroll = true;
        	this.DataPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        	this.DataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.DataPanel.Location = new System.Drawing.Point(0, 54);
        	this.DataPanel.Name = "DataPanel";
        	this.DataPanel.Size = new System.Drawing.Size(522, 406);
        	this.DataPanel.TabIndex = 8;
        	// 
        	// PanelSummary
        	// 
        	this.PanelSummary.AutoSize = true;
        	this.PanelSummary.Dock = System.Windows.Forms.DockStyle.Bottom;
        	this.PanelSummary.Location = new System.Drawing.Point(0, 460);
        	this.PanelSummary.Name = "PanelSummary";
        	this.PanelSummary.Size = new System.Drawing.Size(522, 0);
        	this.PanelSummary.TabIndex = 7;
        	this.PanelSummary.Resize += new System.EventHandler(this.Panel_Resize);
        	// 
        	// PanelBottom
        	// 
        	this.PanelBottom.Controls.Add(this.ButtonCheckAgain);
        	this.PanelBottom.Controls.Add(this.ButtonExit);
        	this.PanelBottom.Controls.Add(this.ButtonCancel);
        	this.PanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
        	this.PanelBottom.Location = new System.Drawing.Point(0, 460);
        	this.PanelBottom.Name = "PanelBottom";
        	this.PanelBottom.Size = new System.Drawing.Size(522, 39);
        	this.PanelBottom.TabIndex = 5;
        	// 
        	// ButtonCheckAgain
        	// 
        	this.ButtonCheckAgain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        	this.ButtonCheckAgain.Location = new System.Drawing.Point(361, 8);
        	this.ButtonCheckAgain.Name = "ButtonCheckAgain";
        	this.ButtonCheckAgain.Size = new System.Drawing.Size(75, 23);
        	this.ButtonCheckAgain.TabIndex = 7;
        	this.ButtonCheckAgain.Text = "Recheck";
        	this.ButtonCheckAgain.UseVisualStyleBackColor = true;
        	this.ButtonCheckAgain.Visible = false;
        	this.ButtonCheckAgain.Click += new System.EventHandler(this.ButtonCheckAgain_Click);
        	// 
        	// ButtonExit
        	// 
        	this.ButtonExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        	this.ButtonExit.Location = new System.Drawing.Point(442, 8);
        	this.ButtonExit.Name = "ButtonExit";
        	this.ButtonExit.Size = new System.Drawing.Size(75, 23);
        	this.ButtonExit.TabIndex = 6;
        	this.ButtonExit.Text = "Exit";
        	this.ButtonExit.UseVisualStyleBackColor = true;
        	this.ButtonExit.Visible = false;
        	this.ButtonExit.Click += new System.EventHandler(this.ButtonExit_Click);
        	// 
        	// ButtonCancel
        	// 
        	this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        	this.ButtonCancel.Location = new System.Drawing.Point(223, 8);
        	this.ButtonCancel.Name = "ButtonCancel";
        	this.ButtonCancel.Size = new System.Drawing.Size(82, 23);
        	this.ButtonCancel.TabIndex = 5;
        	this.ButtonCancel.Text = "Cancel";
        	this.ButtonCancel.UseVisualStyleBackColor = true;
        	this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
        	// 
        	// PanelHeader
        	// 
        	this.PanelHeader.Controls.Add(this.pictureBox1);
        	this.PanelHeader.Controls.Add(this.HeaderLabel);
        	this.PanelHeader.Dock = System.Windows.Forms.DockStyle.Top;
        	this.PanelHeader.Location = new System.Drawing.Point(0, 0);
        	this.PanelHeader.Name = "PanelHeader";
        	this.PanelHeader.Size = new System.Drawing.Size(522, 54);
        	this.PanelHeader.TabIndex = 1;
        	this.PanelHeader.Resize += new System.EventHandler(this.Panel_Resize);
        	// 
        	// pictureBox1
        	// 
        	this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
        	this.pictureBox1.InitialImage = null;
        	this.pictureBox1.Location = new System.Drawing.Point(12, 12);
        	this.pictureBox1.Name = "pictureBox1";
        	this.pictureBox1.Size = new System.Drawing.Size(31, 31);
        	this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        	this.pictureBox1.TabIndex = 1;
        	this.pictureBox1.TabStop = false;
        	this.pictureBox1.Visible = false;
        	// 
        	// HeaderLabel
        	// 
        	this.HeaderLabel.AutoSize = true;
        	this.HeaderLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
        	this.HeaderLabel.ForeColor = System.Drawing.SystemColors.ControlText;
        	this.HeaderLabel.Location = new System.Drawing.Point(49, 20);
        	this.HeaderLabel.Name = "HeaderLabel";
        	this.HeaderLabel.Size = new System.Drawing.Size(106, 17);
        	this.HeaderLabel.TabIndex = 0;
        	this.HeaderLabel.Text = "HeaderLabel ";
        	// 
        	// Form1
        	// 
        	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.ClientSize = new System.Drawing.Size(522, 521);
        	this.Controls.Add(this.DataPanel);
        	this.Controls.Add(this.PanelSummary);
        	this.Controls.Add(this.PanelBottom);
        	this.Controls.Add(this.PanelHeader);
        	this.Controls.Add(this.statusStrip1);
        	this.DoubleBuffered = true;
        	this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        	this.MinimumSize = new System.Drawing.Size(330, 300);
        	this.Name = "Form1";
        	this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        	this.Text = "JALLELIX - Environment Checker";
        	this.Resize += new System.EventHandler(this.Form1_Resize);
        	this.statusStrip1.ResumeLayout(false);
        	this.statusStrip1.PerformLayout();
        	this.PanelBottom.ResumeLayout(false);
        	this.PanelHeader.ResumeLayout(false);
        	this.PanelHeader.PerformLayout();
        	((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        	this.ResumeLayout(false);
        	this.PerformLayout();
        }
        #endregion
    }


    /// <summary>
    /// Panel that paints in one buffered pass; it is used for every row and section so that adding
    /// rows during a run flickers less.
    /// </summary>
    public class NoFlickerPanel : Panel
    {
        public NoFlickerPanel()
        {
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }
    }



    /// <summary>
    /// Reads this machine's domain or workgroup membership once, in the constructor, through
    /// netapi32.
    /// </summary>
    public class NetworkInfo
    {
        string computerName;
        string domainName;
        JoinStatus status;

        /// <summary>
        /// The values follow the native join status codes returned by reference from
        /// NetGetJoinInformation, so their order must not change.
        /// </summary>
        public enum JoinStatus
        {
            Unknown = 0,
            UnJoined,
            Workgroup,
            Domain
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int 
            NetGetJoinInformation(string computerName, ref System.IntPtr buffer, ref JoinStatus status);

        [DllImport("netapi32.dll", SetLastError = true)]
        public static extern int NetApiBufferFree(System.IntPtr buffer);

        public NetworkInfo()
        {
            LoadInformation();
        }
        public string ComputerName
        {
            get
            {
                // computerName is passed to the native call, where null means the local machine;
                // this property shows that case as (local).
                if (computerName == null)
                    return "(local)";
                else
                    return computerName;
            }
        }
        public string DomainName
        {
            get
            {
                return domainName;
            }
        }
        public JoinStatus Status
        {
            get
            {
                return status;
            }
        }

        private void LoadInformation()
        {
            IntPtr buffer = IntPtr.Zero;
            // A local variable receives the native value, and the field is set only after the call
            // succeeds.
            JoinStatus status = JoinStatus.Unknown;
            try
            {
                if (NetGetJoinInformation(this.computerName, ref buffer, ref status) != 0)
                {
                    // A nonzero return means failure, so the constructor throws and no NetworkInfo
                    // is created.
                    throw new Win32Exception();
                }
                this.status = status;
                this.domainName = Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                // The buffer is allocated by the native call and must be freed with
                // NetApiBufferFree; this runs on both the success and the failure path whenever a
                // buffer was returned.
                if (buffer != IntPtr.Zero)
                {
                    NetApiBufferFree(buffer);
                }
            }
        }

        /// <summary>
        /// Turns the join status into a sentence. The domain and workgroup cases quote DomainName,
        /// and Unknown or any other value gives the fallback message.
        /// </summary>
        public string Print()
        {
            switch (status)
            {
                case NetworkInfo.JoinStatus.Domain:
                    return String.Format("Your computer is a member of the domain \"{0}\".", DomainName);
                case NetworkInfo.JoinStatus.Workgroup:
                    return String.Format("Your computer is a member of the workgroup \"{0}\".", DomainName);
                case NetworkInfo.JoinStatus.UnJoined:
                    return "Your computer is not a member of any domain or workgroup.";
                default:
                    return "Unable to determine the network status of your computer.";
            }
        }
    }
}
