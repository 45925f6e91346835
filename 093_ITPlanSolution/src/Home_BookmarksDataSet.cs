/*
 * Shows the current user's bookmarks as a list and, for master users, offers a button that exports
 * those bookmarks as an XML profiler definition for download. OnGetData sets the button's
 * visibility, fails with a translated error when no user is defined, and loads the bookmarks.
 * OnExecuteAction reads the rows that OnGetData left in anObject.DataSet, so it relies on the data
 * having been loaded first.
 */
using System;
using System.Text;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Xml;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class Home_BookmarksDataSet : AlfaExecutable
    {
        public Home_BookmarksDataSet() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                //button GenerateTestFile
                AlfaButton generateTestFileBtn=anObject.FindButtonByName("GenerateTestFile");
                // Visibility is set before the missing-user check below, so without a user the
                // button is hidden and then the exception is raised.
                if (generateTestFileBtn!=null)
                {
                    if (Cntx.ModelSource.User != null && Cntx.ModelSource.User.IsMaster)
                    {
                        generateTestFileBtn.Visible = true;
                    }
                    else
                    {
                        generateTestFileBtn.Visible = false;
                    }
                }

                if (Cntx.ModelSource.User == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The user has not been defined."));
                }
                AlfaReference user = Cntx.GetCurrentUser().Reference;
                AlfaDataSet dataSet = AppBookMarkManager.GetUserBookmarks(Cntx.ModelSource, user, AlfaReference.Empty, -1);
                // A fresh info object replaces whatever the manager supplied, and only the NAME
                // column is given a translated header.
                dataSet.Info = new AlfaDataSetInfo();
                int idx=dataSet.Columns.IndexOf("NAME");
                dataSet.Info.CreateColInfo(SolTr.Translate("Name"), idx);
                anObject.DataSet = dataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "GenerateTestFile")
                {
                    // With no loaded data there is nothing to export, and the action does nothing.
                    if (anObject.DataSet == null) return;
                    // The file is written to a temporary physical path; only its file name is
                    // handed back for the download.
                    string path=AlfaRunTimeEnv.GetTmpPhysFileName("TestFile.xml");
                    FileInfo file=new FileInfo(path);
                    // Profiler definition
                    {
                        AlfaXmlWriter writer = null;
                        try
                        {
                            writer = new AlfaXmlWriter(path, Encoding.UTF8);
                            writer.WriteStartDocument();
                            writer.WriteStartElement("ProfilerOptions");
                            writer.WriteAttributeString("Name", "Test");
                            writer.WriteAttributeString("Aspx", "");
                            writer.WriteAttributeString("UserName", "TESTUSER");
                            // The root element carries fixed values: name Test, an empty Aspx,
                            // user TESTUSER and a client count of 4.
                            writer.WriteAttributeString("ClientsCount", XmlConvert.ToString(4));
                            for (int i = 0; i < anObject.DataSet.Count; i++)
                            {
                                // Each bookmark row becomes one UseCase element with its NAME, the
                                // row reference as a ref string, and frequency and category both
                                // set to 1. Three bookmarks give three UseCase elements.
                                writer.WriteStartElement("UseCase");
                                writer.WriteAttributeString("Name", anObject.DataSet.GetString(i, "NAME"));
                                writer.WriteAttributeString("Bookmark", anObject.DataSet[i].Reference.ToRefString());
                                writer.WriteAttributeString("Frequency", XmlConvert.ToString(1));
                                writer.WriteAttributeString("Category", XmlConvert.ToString(1));
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                        }
                        finally
                        {
                            // The writer is closed in finally so the file is released even when
                            // writing fails; the exception still reaches the outer catch.
                            if (writer != null)
                            {
                                writer.Close();
                            }
                        }
                    }
                    anInfo.ResultFile = file.Name;
                    anInfo.NextOperation = QuanoLix.ButtonOperation.DownloadFile;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
