/*
 * Provides two design-script handlers. DeleteFilesFromIDocument removes the SYSTEM\SOLUTION_GUIDE
 * folder from IDOC if it exists and ignores any error. Migrate reads a GP project from the
 * database into a design directory and uploads it back. Then, for custom product versions below
 * 10010, it loads the design projects, makes each highlighted link style match its base style,
 * saves once and disposes them.
 */
using System.IO;
using System.Security.Cryptography;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Data.SqlClient;
using ITPlan;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class GuidePageMigration: AlfaExecutable
    {
        //--------------------------------------------------------------------------
        AlfaModelSource ms;

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void DeleteFilesFromIDocument(AlfaMMDesignHelper aHelper)
        {
            // The empty catch swallows every exception, so a failed lookup or delete reports
            // nothing and leaves the folder in place.
            try
            {
                ms = aHelper.MS;

                DocNodeInfo folder;
                folder = ms.DocManager.FindFolderByPath("IDOC:\\SYSTEM\\SOLUTION_GUIDE\\");

                if (folder != null)
                {
                    ms.DocManager.DeleteFolder(folder);
                }
            }
            catch
            {
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void Migrate(AlfaMMDesignHelper aHelper)
        {
            try
            {
                ms = aHelper.MS;
                GPProject aPrj = new GPProject();
                // CreateDirectory does nothing if the directory already exists; calling it first
                // means the design directory is there before the project is read from the
                // database.
                Directory.CreateDirectory(aPrj.DesignDirectoryPath);
                aPrj.GetFromDb(ms, aPrj.DesignImgDirectoryPath);
                aPrj.UploadToDatabase(ms);
                aPrj.Dispose();

                // The version gate means 10009 runs the style update, while 10010 and above skip
                // it.
                if ((int)EntryPoint.CustomProdVersion < 10010)
                {
                    Cntx.ModelSource.GPManager.ReadDesigProjects();
                    UpdateHighlightedLinksStyle(Cntx.ModelSource.GPManager.MainDesignTimeProject);
                    // Each touched project is flagged as changed before the single
                    // SaveIntoDatabase call below.
                    Cntx.ModelSource.GPManager.MainDesignTimeProject.Changed = true;

                    // The loop works on whatever DesignProjects holds after this call.
                    Cntx.ModelSource.GPManager.GetProjectsForUsageScan();
                    for (int i = 0; i < Cntx.ModelSource.GPManager.DesignProjects.Count; i++)
                    {
                        aPrj = Cntx.ModelSource.GPManager.DesignProjects[i];
                        UpdateHighlightedLinksStyle(aPrj);
                        aPrj.Changed = true;
                    }

                    // One save follows all style updates, and disposal comes only after it.
                    Cntx.ModelSource.GPManager.SaveIntoDatabase();

                    Cntx.ModelSource.GPManager.MainDesignTimeProject.Dispose();

                    for (int i = 0; i < Cntx.ModelSource.GPManager.DesignProjects.Count; i++)
                    {
                        aPrj = Cntx.ModelSource.GPManager.DesignProjects[i];
                        aPrj.Dispose();
                    }
                }
            }
            catch
            {
                // Rethrowing passes failures to the caller, unlike DeleteFilesFromIDocument.
                throw;
            }
        }

        public void UpdateHighlightedLinksStyle(GPProject aPrj)
        {
            // Each pair names a base style and its highlighted style, across six link kinds.
            CopyLinkStyle(aPrj, "externalLink", "externalLinkHi");
            CopyLinkStyle(aPrj, "appLink", "appLinkHi");
            CopyLinkStyle(aPrj, "persInfoAppLink", "persInfoAppLinkHi");
            CopyLinkStyle(aPrj, "internalLink", "internalLinkHi");
            CopyLinkStyle(aPrj, "helpLink", "helpLinkHi");
            CopyLinkStyle(aPrj, "idocLink", "idocLinkHi");
        }

        private void CopyLinkStyle(GPProject aPrj, string styleName, string hiStyleName)
        {
            GPStyle style;
            GPStyle styleHi;
            style = aPrj.Styles.GetStyleByName(styleName);
            styleHi = aPrj.Styles.GetStyleByName(hiStyleName);

            // GetStyleByName never returns null: a missing name gets a new style added to the
            // project, so the copy goes on for every name.
            styleHi.Font.Bold = style.Font.Bold;
            styleHi.Font.Color = style.Font.Color;
            styleHi.Font.Italic = style.Font.Italic;
            styleHi.Font.Size = style.Font.Size;
            styleHi.Font.SizeUnit = style.Font.SizeUnit;
            // Underline is forced on rather than copied, so a plain size-10 base gives a
            // highlighted style that is size 10 and underlined.
            styleHi.Font.Underline = true;
        }
    }
}
