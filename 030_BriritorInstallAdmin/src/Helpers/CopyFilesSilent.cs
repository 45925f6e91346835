/*
 * Copies every file under the "copy" subfolder of a source path into an installation folder and
 * keeps the relative folder layout. Progress goes to the Windows Installer log through the session
 * passed in. The constructor only stores the session and both paths and logs them. The
 * parameterless CopyFiles then runs the copy with those stored values. A failure on one file is
 * logged as a warning and does not stop the loop, so the caller learns of it only through the
 * returned flag.
 */
using System;
using System.IO;
using InstallShield.Interop;
using static InstallShield.Interop.Msi;

namespace Briritor.Install.Admin.Helpers
{
    public class CopyFilesSilent
    {
        private readonly string _installationPath;
        private readonly string _sourcePath;
        /// <summary>
        /// Session used for every log message; this class never disposes it, so the caller owns its
        /// lifetime.
        /// </summary>
        private readonly Msi.Install _install;

        public CopyFilesSilent(Msi.Install install, string installationPath, string sourcePath)
        {
            _install = install;
            _installationPath = installationPath;
            _sourcePath = sourcePath;

            // Log - New.
            using (var record = new Record(100))
            {
                // Field 0 is the message template; Windows Installer replaces [1] with field 1
                // when it formats the record.
                record.SetString(0, "LOG: [1]");
                record.SetString(1, $"CopyFilesSilent (constructor), Processing: '{Path.Combine(sourcePath, "copy")}' to '{installationPath}'");
                _install.ProcessMessage(InstallMessage.InstallMessageInfo, record);
            }
        }
        
        public bool CopyFiles()
        {
            return CopyFiles(_sourcePath, _installationPath);
        }


        public bool CopyFiles(string sourcePath, string destinationPath)
        {
            string copySourcePath = Path.Combine(sourcePath, "copy");
            // Searches all subfolders; GetFiles throws if the copy folder does not exist, which is
            // why the callers in SimpleWrapper check for it first.
            string[] files = Directory.GetFiles(copySourcePath, "*", SearchOption.AllDirectories);

            // Log - New.
            using (var record = new Record(100))
            {
                record.SetString(0, "LOG: [1]");
                record.SetString(1, $"CopyFilesSilent, Processing: '{copySourcePath}' to '{destinationPath}'");
                _install.ProcessMessage(InstallMessage.InstallMessageInfo, record);
            }

            bool allCopied = true;
            foreach (string file in files)
            {
                // Log - New.
                using (var record = new Record(100))
                {
                    record.SetString(0, "LOG: [1]");
                    record.SetString(1, $"Processing: {file}");
                    _install.ProcessMessage(InstallMessage.InstallMessageInfo, record);
                }

                try
                {
                    // Maps a source file to its target by swapping the copy-folder prefix, e.g.
                    // C:\src\copy\bin\a.dll with destination D:\app becomes D:\app\bin\a.dll.
                    string destinationFilePath = file.Replace(copySourcePath, destinationPath);
                    // Creates any missing target subfolders before the copy; an existing target
                    // file is overwritten.
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));
                    File.Copy(file, destinationFilePath, true);
                }
                catch (Exception e)
                {
                    allCopied = false;
                    // Log - New.
                    using (var record = new Record(100))
                    {
                        record.SetString(0, "LOG: [1]");
                        record.SetString(1, $"CopyFilesSilent, Exception: '{e.Message}'");
                        _install.ProcessMessage(InstallMessage.InstallMessageWarning, record);
                    }
                }
            }

            return allCopied;
        }
    }
}
