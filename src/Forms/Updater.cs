/*
 * Runs a self-update in a small progress window. On load it closes at once unless forced or
 * SimpleUpdater reports an update is needed; otherwise it takes a WebClient and target paths from
 * UpdatePrep and follows the download events. Progress fills the bar and label. Completion hands
 * extraction and installation to a background task that marshals UI changes back to the form.
 * BeginCheck creates and shows the window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using DNA.Utils.Forms;

namespace DNA.Forms
{
    /// <summary>
    /// Shows download progress, then extracts and installs the update on a worker thread, and
    /// closes once installation returns or the update fails.
    /// </summary>
    public class Updater : Form
    {
        /// <summary>
        /// Skips the NeedsUpdating check when set.
        /// </summary>
        public bool ForceUpdate = false;
        public WebClient webClient = null;
        private System.ComponentModel.IContainer components = null;
        public Updater()
        {
            InitializeComponent();
        }

        private void Updater_Load(object sender, EventArgs e)
        {
            if (!ForceUpdate && !Utils.SimpleUpdater.NeedsUpdating())
            {
                this.Close();
                return;
            }
            string outputFile, extracted;
            // The completion handler captures outputFile and extracted, and extracts from the
            // first into the second.
            webClient = Utils.SimpleUpdater.UpdatePrep(out outputFile, out extracted);


            webClient.DownloadProgressChanged += (s, e2) =>
            {
                UpdaterProgressBar.Value = e2.ProgressPercentage;

                ProgressLabel.Text = $"Downloading Update: {e2.ProgressPercentage}%";
            };
            webClient.DownloadFileCompleted += (s, e2) =>
            {
                // The client is disposed before the install work starts; the work below does not
                // use it.
                webClient.Dispose();
                _ = Task.Run(() =>
                {
                    try
                    {
                        // A failed or cancelled download, or an archive that does not extract,
                        // installs nothing.
                        if (e2.Error != null || e2.Cancelled)
                            throw e2.Error ?? new OperationCanceledException();
                        UpdaterProgressBar.InvokeIfRequired(() => { UpdaterProgressBar.SetState(3); ProgressLabel.Text = "Extracting"; });
                        if (!Utils.SimpleUpdater.Extract(outputFile, extracted))
                            throw new InvalidDataException($"{outputFile} could not be extracted.");
                        UpdaterProgressBar.InvokeIfRequired(() => { UpdaterProgressBar.SetState(2); ProgressLabel.Text = "Installing"; });

                        Utils.SimpleUpdater.PostExtraction(extracted);
                    }
                    catch (Exception ex)
                    {
                        DefLogs.Log.E($"Update failed: {ex.Message}");
                    }

                    this.InvokeIfRequired(() =>
                    {
                        // Reached once installation returns or the update fails, which is logged,
                        // so the program goes on either way.
                        this.Close();
                    });
                });

            };

        }

        /// <summary>
        /// Modal blocks the caller until the window closes; non-modal returns at once while the
        /// update runs.
        /// </summary>
        public static void BeginCheck(bool forceUpdate, bool modal = true)
        {
            Updater f = new Updater();
            f.ForceUpdate = forceUpdate;
            if (modal)
                f.ShowDialog();
            else
                f.Show();

        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Updater));
            this.UpdaterProgressBar = new System.Windows.Forms.ProgressBar();
            this.ProgressLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // UpdaterProgressBar
            // 
            this.UpdaterProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UpdaterProgressBar.Location = new System.Drawing.Point(2, 2);
            this.UpdaterProgressBar.Name = "UpdaterProgressBar";
            this.UpdaterProgressBar.Size = new System.Drawing.Size(263, 23);
            this.UpdaterProgressBar.TabIndex = 0;
            this.UpdaterProgressBar.Value = 10;
            // 
            // ProgressLabel
            // 
            this.ProgressLabel.AutoSize = true;
            this.ProgressLabel.BackColor = System.Drawing.Color.Transparent;
            this.ProgressLabel.Location = new System.Drawing.Point(-1, 2);
            this.ProgressLabel.Name = "ProgressLabel";
            this.ProgressLabel.Size = new System.Drawing.Size(110, 13);
            this.ProgressLabel.TabIndex = 1;
            this.ProgressLabel.Text = "Checking for Updates";
            this.ProgressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Updater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(267, 27);
            this.Controls.Add(this.ProgressLabel);
            this.Controls.Add(this.UpdaterProgressBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Updater";
            this.Text = "Updater";
            this.Load += new System.EventHandler(this.Updater_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        public System.Windows.Forms.ProgressBar UpdaterProgressBar;
        private System.Windows.Forms.Label ProgressLabel;
    }
}
