/*
 * A form that runs the update as soon as it loads. It waits until no process named nyxsql is
 * running, copies the installation under UpdateMain.Nyxpath into update\backup, then starts the
 * installer and exits. Progress and errors are appended to a read-only status box, and some
 * failures also go to UpdateMain.ErrorMsg. When the backup or launch fails, the form stays open
 * and its Close button is the way out.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NyxUpdate.Properties;

namespace NyxUpdate
{
    public class UpdateDialog : Form
    {
        private string zipFile = String.Concat(UpdateMain.Nyxpath, "\\update\\", UpdateMain.NyxUpdFile);
        private System.ComponentModel.IContainer components;
        private RichTextBox _rtbStatus;
        private Button _btClose;

        // Overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
                if (disposing && (components != null))
                {
                        components.Dispose();
                }
                base.Dispose(disposing);
        }
        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateDialog));
            this._rtbStatus = new System.Windows.Forms.RichTextBox();
            this._btClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // _rtbStatus
            //
            resources.ApplyResources(this._rtbStatus, "_rtbStatus");
            this._rtbStatus.Name = "_rtbStatus";
            this._rtbStatus.ReadOnly = true;
            this._rtbStatus.TabStop = false;
            //
            // _btClose
            //
            this._btClose.Image = global::NyxUpdate.Properties.Resources.delete;
            resources.ApplyResources(this._btClose, "_btClose");
            this._btClose.Name = "_btClose";
            this._btClose.UseVisualStyleBackColor = true;
            this._btClose.Click += new EventHandler(this._btClose_Click);
            //
            // UpdateDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._btClose);
            this.Controls.Add(this._rtbStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "UpdateDialog";
            this.Load += new EventHandler(this.Update_Load);
            this.ResumeLayout(false);
        }

        public UpdateDialog()
        {
                //
                // The InitializeComponent() call is required for Windows Forms designer support.
                //
                InitializeComponent();
        }
        /// <summary>
        /// Loops until no instance remains. Yes asks instances to close and checks again, and No
        /// only checks again, so the prompt repeats while Nyx stays open. Cancel exits the
        /// application.
        /// </summary>
        private void Update_Load(Object sender, EventArgs e)
        {
            bool nyxRunning = true;
            while (nyxRunning)
            {
                    nyxRunning = ChkNyxRunning();

                    if (nyxRunning)
                    {
                            DialogResult res = MessageBox.Show("An instance of Nyx is still running,\nshut them down?" , "Update", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                            switch (res)
                            {
                                case DialogResult.Cancel:
                                        Application.Exit();
                                        // Application.Exit does not leave this method, so return
                                        // is needed to skip the backup and launch.
                                        return;

                                case DialogResult.Yes:
                                        CloseNyx();
                                        break;

                                default:
                                        break;
                            }
                    }
            }
            _rtbStatus.Text = "Creating Backup...";

            if (!CreateBackup())
            {
                    // errMsg is set only when deleting an old backup fails. Other backup errors go
                    // to UpdateMain.ErrorMsg and leave it null, so the status then shows just
                    // "Failed!".
                    _rtbStatus.Text += "Failed!\n" + errMsg ;
                    return;
            }
            _rtbStatus.Text += "Done.\nLaunchin Installer...";

            try
            {
                    // The relative path resolves against the working directory, not against
                    // UpdateMain.Nyxpath as the backup does.
                    Process.Start("update\\" + UpdateMain.NyxUpdFile + ".exe");
                    // Exits only after a successful start; if Process.Start throws, the form stays
                    // open showing the error.
                    Application.Exit();
            }
            catch (Exception ex)
            {
                    _rtbStatus.Text += "\nError starting Update:\n" + ex.Message.ToString();
            }
        }
        private string errMsg;
        private void _btClose_Click(Object sender, EventArgs e)
        {
                this.Close();
        }
        private bool ChkNyxRunning()
        {
                // Matches by process name without the ".exe" extension.
                Process[] p = Process.GetProcessesByName("nyxsql");

                if (p.Length > 0)
                {
                        return true;
                }
            return false;

        }
        private void CloseNyx()
        {
                try
                {
                        Process[] instances = Process.GetProcessesByName("nyxsql");

                        if (instances.Length > 0)
                        {
                                foreach (Process instance in instances)
                                {
                                        // This only posts a close request to each main window. The
                                        // 250 ms pause gives instances time to exit before the
                                        // next check; one that stays open brings the prompt back.
                                        instance.CloseMainWindow();
                                }
                        }

                        Thread.Sleep(250);
                }
                catch (Exception e)
                {
                        UpdateMain.ErrorMsg("Error closing Nyx-Instances.\n" + e.Message.ToString());
                }

        }
        /// <summary>
        /// Rebuilds update\backup from scratch, so CopyTo, which does not overwrite, never meets an
        /// existing file. Only files at the top of Nyxpath and in its direct subdirectories are
        /// copied. The update folder is one of those subdirectories, so its own files are copied,
        /// but not the backup folder inside it.
        /// </summary>
        private bool CreateBackup()
        {
                string backupPath = UpdateMain.Nyxpath + "\\update\\backup";

                if (Directory.Exists(backupPath))
                {
                        try
                        {
                                // The recursive delete removes the previous backup with all its
                                // contents.
                                Directory.Delete(backupPath, true);
                        }
                        catch (Exception e)
                        {
                                errMsg = e.Message.ToString(); 
                                return false;
                        }
                }
                try
                {
                        Directory.CreateDirectory(backupPath);
                }
                catch (Exception ex)
                {
                        UpdateMain.ErrorMsg("Error creating directory \"update\\backup\":\n" + ex.Message.ToString());
                        return false;
                }

                try
                {
                        DirectoryInfo di = new DirectoryInfo(UpdateMain.Nyxpath);

                        foreach (DirectoryInfo dir in di.GetDirectories())
                        {
                                Directory.CreateDirectory(backupPath + "\\" + dir.Name);

                                foreach (FileInfo fi2 in dir.GetFiles())
                                {
                                        fi2.CopyTo(backupPath + "\\" + dir.Name + "\\" + fi2.Name);
                                }
                        }

                        foreach (FileInfo fi in di.GetFiles())
                        {
                                fi.CopyTo(backupPath + "\\" + fi.Name);
                        }

                        return true;
                }
                catch (Exception ex2)
                {
                        UpdateMain.ErrorMsg("Error creating Backup:\n" + ex2.Message.ToString());
                        return false;
                }

        }
    }
}
