/*
 * Static entry points for the installer. The message methods each wrap a new LegacyClass, and
 * ConfigureBriritor shows a configuration form. The two copy methods open the installer session
 * from a handle, log how many files sit in the "copy" subfolder and then copy them, through either
 * a form or CopyFilesSilent. Both copy methods return OK whatever the copy outcome.
 */
using static InstallShield.Interop.Msi;
using System.IO;
using System.Windows.Forms;

namespace Briritor.Install.Admin
{
    public class SimpleWrapper
    {
        /// <summary>
        /// A new LegacyClass is built on each call, so the caption can differ from call to call.
        /// </summary>
        public static DialogResult Error(string caption, string message)
        {
            LegacyClass legacyClass = new LegacyClass(caption);
            return legacyClass.Error(message);
        }


        public static DialogResult Warn(string caption, string message)
        {
            LegacyClass legacyClass = new LegacyClass(caption);
            return legacyClass.Warn(message);
        }

        public static DialogResult Note(string caption, string message)
        {
            LegacyClass legacyClass = new LegacyClass(caption);
            return legacyClass.Note(message); 
        }
         
        public static DialogResult ConfigureBriritor(string caption, string installationPath)
        {
            // The form is disposed when the dialog closes, and its result is returned as is.
            using (BriritorConfigForms.BriritorConfig form = new BriritorConfigForms.BriritorConfig(installationPath))
            {
                return form.ShowDialog();
            }
        }

        public static DialogResult CopyAdditionalFiles(int handle, string caption, string installationPath, string sourcePath)
        {            
            // The session wrapper is disposed when the method ends, so anything that logs through
            // it must finish first; the modal form blocks until it does.
            using (var install = CustomActionHandle(handle))
            {
                // Log - New.                
                string copySourcePath = Path.Combine(sourcePath, "copy");
                // files is null when the folder is missing, and string.Format prints null as
                // empty: 3 files log "Copy 3 Additional Files " and a missing folder logs "Copy
                // Additional Files ".
                string[] files = Directory.Exists(copySourcePath)
                    ? Directory.GetFiles(copySourcePath, "*", SearchOption.AllDirectories)
                    : null;
                string message = "Copy {0} Additional Files ";

                using (var record = new Record(100))
                {
                    record.SetString(0, "LOG: [1]");
                    record.SetString(1, string.Format(message, files?.Length));

                    install.ProcessMessage(InstallMessage.InstallMessageInfo, record);
                }


                // A null files makes the second test true, so the Exists check is what skips a
                // missing folder; an empty folder is skipped too.
                if (Directory.Exists(copySourcePath) && files?.Length != 0)
                {
                    using (BriritorConfigForms.CopyFilesForm form = new BriritorConfigForms.CopyFilesForm(install, installationPath, sourcePath))
                    {
                        form.ShowDialog();
                    }
                }

               
                return DialogResult.OK;
            }
        }

        /// <summary>
        /// Does the same checks and logging as CopyAdditionalFiles, but copies through
        /// CopyFilesSilent without showing any window.
        /// </summary>
        public static DialogResult CopyAdditionalFilesSilent(int handle, string caption, string installationPath, string sourcePath)
        {
            using (var install = CustomActionHandle(handle))
            {
                // Log - New.                
                string copySourcePath = Path.Combine(sourcePath, "copy");
                string[] files = Directory.Exists(copySourcePath)
                    ? Directory.GetFiles(copySourcePath, "*", SearchOption.AllDirectories)
                    : null;
                string message = "Copy {0} Additional Files ";

                using (var record = new Record(100))
                {
                    record.SetString(0, "LOG: [1]");
                    record.SetString(1, string.Format(message, files?.Length));

                    install.ProcessMessage(InstallMessage.InstallMessageInfo, record);
                }


                if (Directory.Exists(copySourcePath) && files?.Length != 0)
                {
                    Helpers.CopyFilesSilent copyFilesSilent = new Helpers.CopyFilesSilent(install, installationPath, sourcePath);
                    copyFilesSilent.CopyFiles();
                }

                return DialogResult.OK;
            }
        }
        
    }
}
