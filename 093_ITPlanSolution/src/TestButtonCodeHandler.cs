/*
 * Button handlers that react to the action name. The "CreateFromFile" action on creation and the
 * "UpdateFromFile" action before editing both read the first uploaded XML file. They copy the
 * Application element's Name, Version, StartDate and EndDate attributes onto the referenced
 * instance. The "ImportFromFiles" action instead redirects the following edit to a new temporary
 * instance. The upload handler returns early when no files came back.
 */
using QuanoLix;
using ObdaLix;
using PrideRen;
using AlfaCore;
using System.Xml;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;
using System.Collections.Concurrent;
using static ITPlanSolution.ServiceManager;
using System.Xml.Serialization;

namespace ITPlanSolution
{
    [AlfaClass("ButtonCodeHandler")]
    public class TestButtonCodeHandler : AlfaExecutable
    {
        [AlfaMethod("ButtonCodeHandler", "OnInitButton")]
        public virtual void OnInitButton(AlfaPresentationObject anObject, AlfaActionInfo info)
        {
            try
            {
                AlfaButton menuBut = anObject.FindButtonByName("ImportFromMPP");
                AlfaButton childBut = menuBut.CreateChildButton(menuBut);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("ButtonCodeHandler", "OnCreateInstance")]
        public void OnCreateApplicationFromXmlFile(AlfaPresentationObject anObject, AlfaActionInfo info)
        {
            // On creation the uploaded file fills the new instance. If the upload produced no
            // files, the instance is left as created.
            if (info.Name == "CreateFromFile")
            {
                AlfaStrArray colIgnoreFiles = info.ResultFiles;
                if (colIgnoreFiles == null || colIgnoreFiles.Count == 0)
                {
                    return;
                }
                // Only the first uploaded file is read, and any further files are ignored.
                UpdateFromFile(info.Reference, colIgnoreFiles[0]);
            }
        }
        [AlfaMethod("ButtonCodeHandler", "OnBeforeEdit")]
        public void OnUpdateApplicationFromXmlFile(AlfaPresentationObject anObject, AlfaActionInfo info)
        {
            if (info.Name == "UpdateFromFile")
            {
                AlfaStrArray colIgnoreFiles = info.ResultFiles;
                if (colIgnoreFiles == null || colIgnoreFiles.Count == 0)
                {
                    return;
                }
                UpdateFromFile(info.Reference, colIgnoreFiles[0]);
            }
            else if (info.Name == "ImportFromFiles")
            {
                // The action is pointed at a fresh temporary instance of the requested class, so
                // the edit that follows works on that instance rather than on the one originally
                // referenced.
                AlfaInstance aTmpInst = this.Cntx.CreateTmpInstance(info.ClassName);
                info.Reference = aTmpInst.Reference;
            }
        }
        [AlfaMethod("ButtonCodeHandler", "OnUploadFile")]
        public void OnUploadFiles(AlfaPresentationObject anObject, AlfaActionInfo info)
        {
            AlfaStrArray colIgnoreFiles = info.ResultFiles;
            if (colIgnoreFiles == null || colIgnoreFiles.Count == 0)
            {
                return;
            }
            for (int i = 0; i < colIgnoreFiles.Count; i++)
            {
            }
        }
        /// <summary>
        /// Streams through the XML and writes the four Application attributes onto aRef as strings.
        /// If there are several Application elements, each overwrites the values of the one before,
        /// so the last one wins. Other node types and element names are skipped.
        /// </summary>
        private void UpdateFromFile(AlfaReference aRef, string aFileName)
        {
            using (FileStream readStream = System.IO.File.OpenRead(aFileName))
            {
                // Setting XmlResolver to null stops the reader from fetching external DTDs or
                // entities that the file refers to.
                using (XmlReader reader = new XmlTextReader(readStream) { XmlResolver = null })
                {                    
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element: // The node is an element.
                                if (reader.Name == "Application")
                                {
                                    string name1 = reader.GetAttribute("Name");
                                    this.Cntx.PutValue(aRef, "Name", name1);
                                    name1 = reader.GetAttribute("Version");
                                    this.Cntx.PutValue(aRef, "Version", name1);
                                    name1 = reader.GetAttribute("StartDate");
                                    this.Cntx.PutValue(aRef, "StartDate", name1);
                                    name1 = reader.GetAttribute("EndDate");
                                    this.Cntx.PutValue(aRef, "EndDate", name1);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
