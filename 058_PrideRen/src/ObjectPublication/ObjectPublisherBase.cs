/*
 * Publishes a model object as a Word or PDF document and stores the result in the model's document
 * manager. PreparePublishing must run first: it resolves the object instance from its reference
 * and loads the ObjectPublishInfo settings from a passed XML string, a stored settings instance,
 * or the presentation profile. The fields docInfo, objInst and objRef hold that shared state,
 * which GetExporter, SaveExporter, GetTargetFileName and the content helpers read. A typical run
 * builds an exporter with GetExporter, saves it to a temporary path from GetPublicationFilePath
 * via SaveExporter, then uploads it with StoreIDOC, which deletes the temporary file.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.AlfaBinaryExport;
using ObdaLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace PrideRen.ObjectPublication
{
    public abstract class ObjectPublisherBase
    {
        protected readonly IAlfaContext cntx;
        /// <summary>
        /// Stays null until PreparePublishing or SetDocInfo assigns it. Once it is set,
        /// LoadDocumentSettings returns it as is, so a later PreparePublishing call keeps the
        /// earlier settings instead of reading new ones.
        /// </summary>
        protected ObjectPublishInfo docInfo = null;
        protected AlfaInstance objInst = null;
        protected AlfaReference objRef = null;
        /// <summary>
        /// Built once per process from the document manager root and the folder name, joined with a
        /// backslash.
        /// </summary>
        private static readonly string ObjectPublicationsIDOCFolderPath = string.Join("\\", AlfaDocMan.PathRoot, PublicationsIDOCFolder);
        /// <summary>
        /// Serves both as the key into the presentation profile Globals and as the class name
        /// queried in GetPublicationSettingsInstance.
        /// </summary>
        public const string XmlTag = "ALFA_OBJDOC_SETTINGS";

        public static string PublicationsIDOCFolder
        {
            get { return "OBJECT_PUBLICATIONS"; }
        }

        public ObjectPublisherBase(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        public IAlfaContext Cntx
        {
            get { return cntx; }
        }

        /// <summary>
        /// Copies the references, not the objects, so both publishers then share the same settings,
        /// instance and reference.
        /// </summary>
        protected void Set(ObjectPublisherBase aPublisher)
        {
            docInfo = aPublisher.docInfo;
            objInst = aPublisher.objInst;
            objRef = aPublisher.objRef;           
        }

        /// <summary>
        /// Set the docInfo in the publisher according to the relevant XML def
        /// </summary>
        /// <param name="anObjRef"></param>
        /// <param name="aPresProfile"></param>
        /// <param name="aXmlSerializedPublicationSettings">XML For ObjectPublishInfo</param>
        /// <returns>true if publication settings are found that can be used for publishing the object.</returns>
        public bool PreparePublishing(AlfaReference anObjRef, AlfaPresentationProfile aPresProfile, string aXmlSerializedPublicationSettings)
        {
            // objRef is assigned before the lookup, so it stays set even when the instance is
            // missing and the exception is thrown.
            objRef = anObjRef;
            objInst = cntx.ModelSource.GetInstance(anObjRef);
            if (objInst == null)
            {
                throw new AlfaSolutionException(Tr.Translate("The object to publish cannot be found."));
            }
            // Returns false when the resolved XML is empty, because SetDocInfo then leaves docInfo
            // null.
            docInfo = LoadDocumentSettings(aPresProfile, aXmlSerializedPublicationSettings);
            if (docInfo == null) { return false; }
            else { return true; }
        }

        public ObjectPublishInfo DocInfo
        {
            get { return docInfo; }
        }

        #region Document Publishing

        /// <summary>
        /// Needs docInfo to be set. Only the exact value "DOC" keeps the given name; any other type
        /// is saved as PDF with the extension replaced, e.g. "x.docx" becomes "x.pdf". Callers must
        /// use the returned path, not the one they passed.
        /// </summary>
        protected string SaveExporter(IBinaryExporter export, string aFileName)
        {
            if (docInfo.DocumentType == "DOC")
            {
                export.Save(aFileName);
            }
            else
            {
                aFileName = Path.ChangeExtension(aFileName, "pdf");
                export.SaveDocAsPdf(aFileName);
            }
            return aFileName;
        }
        /// <summary>
        /// Prefers the generator's image when it can produce one; otherwise it falls back to the
        /// synchronous per-type conversion.
        /// </summary>
        protected async Task<Object> GetPresentationObjectContentAsync(AlfaPresentationObject aPO)
        {
            if (AlfaPublicationGenerator.EssentialObjects.CanGeneratePresentationObjectImage(aPO))
            {
                return await AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImageAsync(aPO, null);
            }
            return GetPresentationObjectContentByObjectType(aPO);
        }
        protected Object GetPresentationObjectContent(AlfaPresentationObject aPO)
        {
            if (AlfaPublicationGenerator.EssentialObjects.CanGeneratePresentationObjectImage(aPO))
            {
                return AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(aPO, objRef, (ICollection<string>)null);
            }
            return GetPresentationObjectContentByObjectType(aPO);
        }
        /// <summary>
        /// Returns null for an empty dataset, an unknown type, or any image under 10 pixels tall,
        /// so callers can treat null as nothing worth publishing.
        /// </summary>
        private Object GetPresentationObjectContentByObjectType(AlfaPresentationObject aPO)
        {
            switch (aPO)
            {
                case AlfaPresentationDataSet:
                    // Uses the dataset held by the presentation object, or else the one on its
                    // control.
                    AlfaDataSet ds = ((AlfaPresentationDataSet)aPO).DataSet ?? ((AlfaPresentationDataSet)aPO).Control.DataSet;
                    if (ds.Count == 0)
                    {
                        return null;
                    }
                    return ds;
                case AlfaPresentationGanttDiagram:
                    ((AlfaPresentationGanttDiagram)aPO).CreateLayout();
                    GanttDiagramConverter conv = new GanttDiagramConverter((AlfaPresentationGanttDiagram)aPO);
                    AlfaPOImage bitmapGanttDgrm = conv.GetBitmap();
                    if (bitmapGanttDgrm == null || bitmapGanttDgrm.Size.Height < 10)
                    {
                        return null;
                    }
                    return bitmapGanttDgrm;
                case AlfaMatrix:
                    AlfaPOImage bitmapMatrix = GetImageFromMatrix((AlfaMatrix)aPO);
                    if (bitmapMatrix == null || bitmapMatrix.Size.Height < 10)
                    {
                        return null;
                    }
                    return bitmapMatrix;
                case AlfaPresentationDiagram:
                    AlfaPOImage bitmapDgrm = ((AlfaPresentationDiagram)aPO).Converter.GetBitmap();
                    if (bitmapDgrm == null || bitmapDgrm.Size.Height < 10)
                    {
                        return null;
                    }
                    return bitmapDgrm;
                case AlfaPresentationWidget:
                    AlfaPresentationWidgetConverter widgetConv = new AlfaPresentationWidgetConverter((AlfaPresentationWidget)aPO);
                    Image bitmapWgt = widgetConv.GetWidgetImage();
                    if (bitmapWgt == null || bitmapWgt.Size.Height < 10)
                    {
                        return null;
                    }
                    return bitmapWgt;
                case AlfaPresentationTreeDiagram:
                    AlfaPOImage bitmapTreeDgrm;
                    // The bitmap is taken before the converter is disposed at the end of the using
                    // block.
                    using (PresentationTreeDiagramConverter diagConverter = new PresentationTreeDiagramConverter((AlfaPresentationTreeDiagram)aPO, null))
                    {
                        bitmapTreeDgrm = diagConverter.GetBitmap();
                    }
                    if (bitmapTreeDgrm == null || bitmapTreeDgrm.Size.Height < 10)
                    {
                        return null;
                    }
                    return bitmapTreeDgrm;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Needs docInfo and objRef, so it can only run after PreparePublishing. It sets page size,
        /// orientation, spacing and font, builds the footer, and writes the title when one is
        /// configured.
        /// </summary>
        protected IBinaryExporter GetExporter(AlfaPresentationProfile aPresProfile)
        {
            IBinaryExporter export = new WordExporter(cntx.ModelSource, docInfo.PageSize);
            SetCurrentPageOrientation(docInfo.PageOrientation, export);
            export.ParagraphSpacing = docInfo.ParagraphSpacing;
            export.DefaultFont = docInfo.PageViewStandardFont;

            string footerObjectName = "", footerTimestamp = "", footerUser = "", footerAlias = "";

            if (docInfo.IncludeFooterObjectImgProperty)
            {
                if (docInfo.IncludeFooterPropertyCaptions)
                {
                    footerObjectName += Tr.Translate("Object Image") + ": ";
                }
                AlfaObjectViewDef objViewDef = aPresProfile.ObjectView.ObjectViewDef;
                string ofi = AlfaView.GetBaseRefImage(cntx.ModelSource, objRef, objViewDef.FormatString, objViewDef.FormatSql);
                // Keeps the image text from its first space onward, including that space. For
                // example, "4711 Server A" yields " Server A"; text without a space adds nothing.
                footerObjectName += ofi.IndexOf(" ") >= 0 ? ofi.Substring(ofi.IndexOf(" ")) : "";
            }

            if (docInfo.IncludeFooterTimeStamp)
            {
                if (docInfo.IncludeFooterPropertyCaptions)
                {
                    footerTimestamp += Tr.Translate("Published") + ": ";
                }
                CultureInfo locCulture = new CultureInfo(cntx.ModelSource.MMCulture);
                // Uses the model's culture, so the timestamp follows that culture's general date
                // and time format rather than the server's.
                footerTimestamp += DateTime.Now.ToString(locCulture.DateTimeFormat);
            }

            if (docInfo.IncludeFooterUserName)
            {
                if (docInfo.IncludeFooterPropertyCaptions)
                {
                    footerUser += Tr.Translate("User") + ": ";
                }
                // Long names are cut to 20 characters by GetTruncatedString so the footer stays
                // short.
                footerUser += GetTruncatedString(cntx.GetCurrentUserName());
            }

            if (docInfo.IncludeFooterAliasName)
            {
                if (docInfo.IncludeFooterPropertyCaptions)
                {
                    footerAlias += Tr.Translate("Alias") + ": ";
                }
                footerAlias += GetTruncatedString(cntx.ModelSource.Alias.Name);
            }

            // Combine parts with spacing
            StringBuilder sb = new StringBuilder(footerObjectName ?? string.Empty);
            // Each later part gets six leading spaces. When the object part is empty, the footer
            // therefore starts with those spaces.
            if (!string.IsNullOrEmpty(footerTimestamp))
            {
                sb.Append(' ', 6); sb.Append(footerTimestamp);
            }
            if (!string.IsNullOrEmpty(footerUser))
            {
                sb.Append(' ', 6); sb.Append(footerUser);
            }
            if (!string.IsNullOrEmpty(footerAlias))
            {
                sb.Append(' ', 6); sb.Append(footerAlias);
            }

            FooterInfo footerInfo = new FooterInfo(docInfo.FooterFont, sb.ToString());
            export.AddFooter(footerInfo);

            if (!string.IsNullOrWhiteSpace(docInfo.DocumentTitle))
            {
                export.AppendText(docInfo.DocumentTitle, docInfo.PageViewNameFont);
                // Two paragraphs leave an empty line between the title and the following content.
                export.AddParagraph();
                export.AddParagraph();
            }

            return export;
        }

        /// <summary>
        /// Builds "ObjectDocument_" + ID/Name image + timestamp + extension within the document
        /// manager's length limit.
        /// </summary>
        private string GetTargetFileName(AlfaReference anObjRef, string anExtension)
        {
            // Cut off name part to meet document name length restrictions
            string name = cntx.GetInstanceImage(anObjRef, "ID,Name", "_");
            string date = DateTime.Now.ToString("_ddMMyyyy_HHmmssffff");
            // The timestamp suffix is 20 characters and the prefix 15. With a limit of 100 and
            // ".pdf", the name may keep 100 - 4 - 20 - 15 = 61 characters.
            int max = cntx.ModelSource.DocManager.MaximumDocumentNameLength - anExtension.Length - date.Length - "ObjectDocument_".Length;
            if(name.Length > max)
            {
                name = name.Substring(0, max);
            }
            string result = "ObjectDocument_" + name + date + anExtension;

            // Invalid file name characters are handled only after the name is assembled and
            // truncated.
            return Utils.ToValidFileName(result);
        }
        /// <summary>
        /// Creates the publications folder path if needed and uploads the file linked to the
        /// object, passing a time one day from now. It returns the new document reference with its
        /// stored name.
        /// </summary>
        protected AlfaRefImage StoreIDOC(string aPublicationFilePath, AlfaReference anObjRef)
        {
            AlfaDocMan docMan = cntx.ModelSource.DocManager;
            DocNodeInfo objectPublicationsFoldNode = new DocNodeInfo(DocNodeType.Folder, docMan.CreateFolderPath(ObjectPublicationsIDOCFolderPath));
            string extension = Path.GetExtension(aPublicationFilePath);
            string fileName = GetTargetFileName(anObjRef,extension);
            DocNodeInfo docNI = docMan.UploadDocument(objectPublicationsFoldNode, aPublicationFilePath, fileName, DateTime.Now + TimeSpan.FromDays(1), anObjRef);
            try
            {
                // The temporary file is removed after upload. A failure does not stop publishing
                // and is logged only when debug logging for errors is enabled.
                File.Delete(aPublicationFilePath);
            }
            catch(Exception ex)
            {
                if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Error))
                {
                    LogHelper.WriteDebug(LogSubjects.Error,Tr.Translate("Could not delete the object publication file ") + aPublicationFilePath,ex);  
                }
            }
            return new AlfaRefImage(docNI.Reference, fileName);
        }
        protected string GetPublicationFilePath(string aFileExtension)
        {
            // A base-36 GUID keeps concurrent publications from colliding in the temp folder. The
            // extension must include its leading dot.
            return Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, Base36Utility.CreateBase36Guid() + aFileExtension);
        }
        protected string GetTruncatedString(string aStr)
        {
            // Strings over 20 characters become 19 characters plus ".", e.g. a 25-character name
            // comes back 20 characters long.
            if (aStr.Length > 20)
            {
                return aStr.Substring(0, 19) + ".";
            }
            return aStr;
        }
        private AlfaPOImage GetImageFromMatrix(AlfaMatrix aMatrix)
        {
            // The layout must exist before the converter can draw the matrix.
            aMatrix.CreateLayout();
            MatrixConverter converter = new MatrixConverter(aMatrix);
            converter.DrawSelection = false;
            // The screen graphics object only decides whether rendering happens and is always
            // disposed in finally. The bitmap is drawn at the matrix's RealSize, with selection
            // drawing turned off.
            Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
            AlfaPOImage image = null;
            Size size = aMatrix.RealSize;
            try
            {
                if (graphics != null)
                {                    
                    image = converter.GetBitmap(size);
                }
            }
            finally
            {
                if (graphics != null)
                {
                    graphics.Dispose();
                }
            }
            return image;
        }
        protected void SetCurrentPageOrientation(string orientation, IBinaryExporter export)
        {
            // Any value starting with "Landscape" selects landscape; every other value gives
            // portrait.
            if (orientation == "Landscape" || orientation.StartsWith("Landscape"))
            {
                export.SetCurrentPageOrientation(AlfaCore.AlfaBinaryExport.PageOrientation.Landscape);
            }
            else
            {
                export.SetCurrentPageOrientation(AlfaCore.AlfaBinaryExport.PageOrientation.Portrait);
            }
        }

        #endregion

        #region General
        /// <summary>
        /// Needs objInst, so PreparePublishing must have resolved the object first. Client and
        /// System users get the XML from a stored settings instance matched to them. All other
        /// users get it from the presentation profile Globals under XmlTag.
        /// </summary>
        public string GetObjectPublishInfoXmlString(AlfaPresentationProfile aPresProfile)
        {
            AlfaReference currProfile = cntx.GetCurrentUserProfile();
            AlfaUser user = cntx.GetCurrentUser();
            AlfaReference userRef = user.Reference;
            string xmlDef;
            if (user.Type == UserType.Client || user.Type == UserType.System)
            {
                //XML Instance lesen
                AlfaInstance settingsInst = GetPublicationSettingsInstance(userRef, currProfile, objInst.Class.Name, aPresProfile.ObjectView.ObjectViewDef.Name);
                if (settingsInst == null)
                {
                    // A missing stored configuration is an error for these user types and is not
                    // treated as "no settings".
                    throw new AlfaSolutionException(Tr.Translate("The configuration does not exist."));
                }
                xmlDef = cntx.GetStrValue(settingsInst, "XMLDEF").Trim();
            }
            else
            {
                xmlDef = (string)aPresProfile.Globals[XmlTag];
            }
            return xmlDef;
        }
        /// <summary>
        /// An input without content resets docInfo to null. Otherwise a new object is filled from
        /// the "AlfaObjectPublishInfo" XML element and also becomes the shared docInfo.
        /// </summary>
        public ObjectPublishInfo SetDocInfo(string anXmlDef)
        {
            if (anXmlDef.HasContent())
            {
                docInfo = new ObjectPublishInfo();
                XmlSerializableUtils.ReadXml(docInfo, "AlfaObjectPublishInfo", anXmlDef);
            }
            else { docInfo = null; }
            return docInfo;
        }
        public ObjectPublishInfo LoadDocumentSettings(AlfaPresentationProfile aPresProfile, string aXmlSerializedPublicationSettings)
        {
            if (docInfo != null)
            {
                return docInfo;
            }
            // Only a null argument triggers the lookup. An empty string is used as given and leads
            // to null settings.
            string xmlDef = aXmlSerializedPublicationSettings ?? GetObjectPublishInfoXmlString(aPresProfile);

            return SetDocInfo(xmlDef);
        }

        private AlfaInstance GetPublicationSettingsInstance(AlfaReference aUserRef, AlfaReference aProfileRef, string aClassName, string anObjProfile)
        {
            // Selects the XMLDEF attribute of instances that contain both the user and the profile
            // and match the class and object profile names.
            AlfaSql accSql = new AlfaSql(XmlTag, "XMLDEF");
            // String values are escaped through EscapeSqlLiteral before they are embedded as
            // quoted literals.
            accSql.Where = "(AND " + "USER CONTAINS " + aUserRef.ToSqlString() + " " + "USER_PROFILE CONTAINS " + aProfileRef.ToSqlString() + " " + "CLASS = '" + EscapeSqlLiteral(aClassName) + "' " + "OBJECT_PROFILE = '" + EscapeSqlLiteral(anObjProfile) + "')";
            AlfaDataSet aDataset = cntx.GetDataSet(accSql);
            // No match means no settings. When several rows match, only the first is used.
            if (AlfaDataSet.IsNullOrEmpty(aDataset)) { return null; }
            AlfaInstance settingsInst = cntx.GetInstance(aDataset[0].Reference);
            if (settingsInst == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Cannot find the publication settings."));
            }
            return settingsInst;
        }
        private static string EscapeSqlLiteral(string aValue)
        {
            // Doubles single quotes, e.g. "Owner's View" becomes "Owner''s View". Null stays null.
            return aValue?.Replace("'", "''");
        }
        protected Bitmap GetIcon(string anIconName, string subType)
        {
            if (string.IsNullOrEmpty(anIconName)) return null;
            // A "subtype:name" value overrides the subType argument, so "IconLarge:star" loads
            // largeicons/star.png.
            string[] parts = anIconName.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1)
            {
                subType = parts[0];
                anIconName = parts[1];
            }
            try
            {
                var imagesFolder = Path.Combine(AlfaRunTimeEnv.RuntimePhysicalPath, "images");
                // Icon, IconSmall and Indicator share the small icon folder. An unknown subtype,
                // or any load failure caught below, returns null.
                switch (subType)
                {
                    case "Icon":
                    case "IconSmall":
                    case "Indicator":
                        return (Bitmap)Bitmap.FromFile(Path.Combine(imagesFolder, "smallicons", $"{anIconName}.png"));
                    case "IconLarge":
                        return (Bitmap)Bitmap.FromFile(Path.Combine(imagesFolder, "largeicons", $"{anIconName}.png"));
                    case "IconFree":
                        return (Bitmap)Bitmap.FromFile(Path.Combine(imagesFolder, "freeicons", $"{anIconName}.png"));
                }
            }
            catch
            {
            }
            return null;
        }

        #endregion
    }
}
