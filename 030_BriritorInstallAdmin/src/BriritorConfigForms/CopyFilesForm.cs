/*
 * Copies every file under the "copy" subfolder of a source path into an installation path on a
 * BackgroundWorker, while a small borderless dialog shows progress and each step is logged through
 * the installer's Info messages. The constructor stores the paths and install handle, wires the
 * worker events and starts the worker once the form is shown. The worker runs CopyFiles, which
 * reports percentages and pushes label text back to the UI thread. On completion the dialog result
 * becomes OK or Abort, and the form closes itself.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using InstallShield.Interop;
using static InstallShield.Interop.Msi;

namespace Briritor.Install.Admin.BriritorConfigForms
{
    public partial class CopyFilesForm : Form
    {
        #region Private Members

        private readonly string _installationPath;
        private readonly string _sourcePath;
        /// <summary>
        /// Used from both the UI thread (constructor) and the worker thread (DoWork, CopyFiles) to
        /// write Info log records.
        /// </summary>
        private readonly Msi.Install _install;

        #endregion

        #region Constructor

        public CopyFilesForm(Msi.Install install, string installationPath, string sourcePath)
        {
            _install = install;
            _installationPath = installationPath;
            _sourcePath = sourcePath;

            InitializeComponent();
            copyBackgroundWorker.DoWork += CopyBackgroundWorkerOnDoWork;
            copyBackgroundWorker.ProgressChanged += CopyBackgroundWorkerOnProgressChanged;
            copyBackgroundWorker.RunWorkerCompleted += CopyBackgroundWorkerOnRunWorkerCompleted;

            using (Record record = new Record(100))
            {
                // Field 0 is a format template; "[1]" is replaced by the text in field 1 when the
                // record is processed.
                record.SetString(0, "LOG: [1]");
                record.SetString(1, "CopyFilesForm (constructor), Processing: '" + Path.Combine(sourcePath, "copy") + "' to '" + installationPath + "'");
                _install.ProcessMessage(InstallMessage.Info, record);
            }

            // Copying starts once the form is first shown, when its handle exists.
            Shown += (sender, args) => copyBackgroundWorker.RunWorkerAsync();
        }

        #endregion

        #region Methods

        #region Event Handlers

        private void CopyBackgroundWorkerOnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar keeps its default 0–100 range, and CopyFiles only reports values in that
            // range. For example, with 3 files it reports 33, 66, 100 and then a final 100.
            pbar_Progress.Value = e.ProgressPercentage;
            lbl_Progress.Text = e.ProgressPercentage.ToString();
        }
        private void CopyBackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            using (Record record = new Record(100))
            {
                record.SetString(0, "LOG: [1]");
                record.SetString(1, "CopyBackgroundWorkerOnDoWork Started");
                _install.ProcessMessage(InstallMessage.Info, record);
            }
            // If CopyFiles throws, for example because the copy folder is missing, the exception
            // reaches RunWorkerCompleted as e.Error and no Result is set.
            e.Result = CopyFiles(_sourcePath, _installationPath);
        }

        private void CopyBackgroundWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is tested first because reading e.Result after a failed DoWork rethrows the
            // exception. The short-circuit sends that case straight to Abort.
            DialogResult = e.Error == null && (bool)e.Result ? DialogResult.OK : DialogResult.Abort;
            Close();
        }

        private void CopyFilesForm_Load(object sender, EventArgs e)
        {
        }

        private void CopyFilesForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            copyBackgroundWorker.DoWork -= CopyBackgroundWorkerOnDoWork;
            copyBackgroundWorker.ProgressChanged -= CopyBackgroundWorkerOnProgressChanged;
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// The designated (source) "Copy" folder in the MSI will contain all the files that need to be copied to the installation folder
        /// by this installer.
        /// For the sake of design, you should create the copy folder hierarchy mimicking the installation folder hierarchy (with the necesary files).
        /// All the files in the "Copy" folder in the MSI will go to the same location in the installation destination (destopath).
        /// </summary>
        public bool CopyFiles(string sourcePath, string destinationPath)
        {
            string copyFilesPath = Path.Combine(sourcePath, "copy");

            // The whole tree is listed before copying so the total count is known for percentages.
            // An empty folder skips the loop entirely, so the division below never sees zero.
            string[] allfiles = Directory.GetFiles(copyFilesPath, "*", SearchOption.AllDirectories);
            int filesCount = allfiles.Length;
            int processed = 0;

            using (Record record = new Record(100))
            {
                record.SetString(0, "LOG: [1]");
                record.SetString(1, "CopyFiles, Processing: '" + copyFilesPath + "' to '" + destinationPath + "'");
                _install.ProcessMessage(InstallMessage.Info, record);
            }
            foreach (string file in allfiles)
            {
                try
                {
                    using (Record record2 = new Record(100))
                    {
                        record2.SetString(0, "LOG: [1]");
                        record2.SetString(1, "Processing: " + file);
                        _install.ProcessMessage(InstallMessage.Info, record2);
                    }

                    // Maps the file into the destination by swapping the copy-folder prefix. For
                    // example, with source C:\src the file C:\src\copy\bin\a.dll becomes
                    // D:\App\bin\a.dll when destinationPath is D:\App.
                    string targetFile = file.Replace(copyFilesPath, destinationPath);

                    using (Record record3 = new Record(100))
                    {
                        record3.SetString(0, "LOG: [1]");
                        record3.SetString(1, "Processing target: " + targetFile);
                        _install.ProcessMessage(InstallMessage.Info, record3);
                    }

                    // File.Copy does not create folders, so the target's parent must exist first.
                    VerifyDirectory(targetFile);

                    SetLabelValue("Copy file: " + file);
                    // Existing files at the target are overwritten.
                    File.Copy(file, targetFile, true);
                    processed++;
                    int progress = (processed * 100) / filesCount;

                    copyBackgroundWorker.ReportProgress(progress);
                }
                catch (Exception e)
                {
                    // The first failure still counts the file toward progress, then stops all
                    // remaining copies. Returning false makes the dialog close with Abort.
                    SetLabelValue("Exception on Copy file: " + file + " -  " + e.Message);
                    processed++;
                    int progress = (processed * 100) / filesCount;
                    copyBackgroundWorker.ReportProgress(progress);
                    return false;
                }
            }

            // Guarantees the bar ends full, including when the copy folder held no files.
            copyBackgroundWorker.ReportProgress(100);
            return true;
        }

        private void VerifyDirectory(string targetFilePath)
        {
            string targetDirectory = Path.GetDirectoryName(targetFilePath);
            // GetDirectoryName returns null for a root path. The exception thrown below is caught
            // in CopyFiles, which then returns false.
            if (!string.IsNullOrEmpty(targetDirectory) && !string.IsNullOrWhiteSpace(targetDirectory))
            {
                if (!Directory.Exists(targetDirectory))
                {
                    using (Record record = new Record(100))
                    {
                        record.SetString(0, "LOG: [1]");
                        record.SetString(1, "Processing create missing directory: " + targetDirectory);
                        _install.ProcessMessage(InstallMessage.Info, record);
                    }
                    Directory.CreateDirectory(targetDirectory);
                }
            }
            else
            {
                throw new Exception("Invalid target directory: " + targetDirectory);
            }
        }


        private void SetLabelValue(string message)
        {
            // Called from the worker thread, so the update is marshalled to the label's UI thread.
            // Invoke is synchronous, so the worker waits until the text is set.
            lbl_Progress.Invoke(new MethodInvoker(() => { lbl_Progress.Text = message; }));
        }

        #endregion

        #endregion

    }
}
