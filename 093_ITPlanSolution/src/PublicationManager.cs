/*
 * Serves as a base for publication handlers on presentation objects. When the "Publish" action
 * runs, it calls the overridable DoPublish and, if that succeeds, closes the dialog with a
 * completion message. Helpers write instance property values, data-set tables and image files into
 * an AlfaXmlWriter as AlfaPropertyValue and AlfaViewExport elements. Images are embedded as Base64
 * WordprocessingML picture fragments inside CDATA. Data sets are rendered with the shared settings
 * in rs and an export object obtained from the service provider. TransformFile then runs the
 * embedded XSL stylesheet named by xslFileName over a written XML file and puts the result in its
 * place.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.PresentationExport;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;


namespace ITPlanSolution
{
    /// <summary>
    /// DoPublish and WriteXML are virtual hooks; the base DoPublish returns true and the base
    /// WriteXML writes nothing.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PublicationManager : AlfaExecutable
    {
        /// <summary>
        /// Render settings shared by every PublishDataSet call; the constructor fills them in, so a
        /// change here alters every rendered data set.
        /// </summary>
        protected PORenderSettings rs = new PORenderSettings();
        /// <summary>
        /// Name of the XSL stylesheet used by TransformFile, both as the suffix of the embedded
        /// resource name and as the temporary file name beside the input XML; empty until set.
        /// </summary>
        protected string xslFileName = "";

        /// <summary>
        /// Data sets are rendered as 280 by 160 PNG images with the legend on the right inside the
        /// image, since ExternalLegend is off.
        /// </summary>
        public PublicationManager() : base()
        {
            rs.ExportType = AlfaExportType.Publishing;
            rs.RenderFormat = AlfaRenderFormat.Png;
            rs.Size = new System.Drawing.Size(280, 160);
            rs.LegendPosition = LegendPosition.Right;
            rs.ImageFormat = ImageFormat.Png;
            rs.ExternalLegend = false;
        }

        /// <summary>
        /// Only the action named "Publish" is handled. Any exception is stored in the object's
        /// ErrorState instead of propagating to the caller.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "Publish"
                    && DoPublish(anObject))
                {
                    anInfo.NextOperation = ButtonOperation.Close;
                    anInfo.Message = "Publication has been completed";
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Returning true makes OnExecuteAction close with the completion message; false leaves the
        /// dialog open and shows no message.
        /// </summary>
        protected virtual bool DoPublish(AlfaPresentationObject anObject)
        {
            return true;
        }

        protected virtual void WriteXML(AlfaXmlWriter wr)
        {
        }

        /// <summary>
        /// Writes one element per requested property whose value is defined, and skips null or
        /// undefined values without notice. Names containing a dot are resolved as paths through
        /// the model source, and plain names through the context.
        /// </summary>
        protected void PublishInstance(AlfaXmlWriter xmlWriter, AlfaInstance anInst, AlfaStrArray exportProps)
        {
            //Publish
            for (int i = 0; i < exportProps.Count; i++)
            {
                AlfaValue av = null;
                if (exportProps[i].IndexOf(".") != -1)
                {
                    av = Cntx.ModelSource.GetValue(anInst, exportProps[i]);
                }
                else
                {
                    av = Cntx.GetValue(anInst, exportProps[i]);
                }
                if ((av != null) && av.Defined())
                {
                    AlfaValueType avt = av.Type;
                    switch (avt)
                    {
                        // A single string is wrapped in a one-entry array, so it produces exactly
                        // one TextString child in the same layout as the multi-line Text case.
                        case AlfaValueType.String:
                            AlfaStrArray sta = new AlfaStrArray();
                            sta.Set(av.ToString());
                            PublishTextValueWordXml(xmlWriter, exportProps[i], sta);
                            break;
                        case AlfaValueType.Text:
                            {
                                // Text values keep their lines in Datum, and each line becomes its
                                // own TextString.
                                AlfaStrCValue asc = (AlfaStrCValue)av;
                                AlfaStrArray ast = asc.Datum;
                                PublishTextValueWordXml(xmlWriter, exportProps[i], ast);
                                break;
                            }
                        // Pictures are written inline, with the type name and the value's string
                        // form in the Datum attribute.
                        case AlfaValueType.Picture:
                            xmlWriter.WriteStartElement("AlfaPropertyValue");
                            xmlWriter.WriteAttributeString("Name", exportProps[i]);
                            xmlWriter.WriteAttributeString("Type", av.TypeToString());
                            xmlWriter.WriteAttributeString("Datum", av.ToString());
                            xmlWriter.WriteEndElement();
                            break;
                        // All other types use the instance's own property serialization.
                        default:
                            anInst.WritePropertyValue(xmlWriter, exportProps[i], av);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first existing instance of the class, or a temporary instance when there is
        /// none; throws when the class itself is unknown.
        /// </summary>
        protected AlfaInstance CreateContextInstance(string aClassName)
        {
            AlfaClass cl = Cntx.ModelSource.FindClassByName(aClassName);
            if (cl == null)
                throw new AlfaSolutionException(String.Format(SolTr.Translate("Cannot find the class {0}."), aClassName));

            AlfaInstArray insts = new AlfaInstArray();
            Cntx.ModelSource.GetClassInstances(cl, insts);
            if (insts.Count != 0)
                return insts[0];

            AlfaInstance inst = Cntx.ModelSource.CreateTmpInstance(cl);
            return inst;
        }

        /// <summary>
        /// Data sets are written as their exported text in one CDATA block. For other objects, each
        /// external file in anInfo is read as an image and gets its own AlfaViewExport element
        /// holding a WordprocessingML picture fragment, so n files yield n elements with the same
        /// caption.
        /// </summary>
        protected void RenderPresentationObject(AlfaXmlWriter xmlWriter, IPresentationObject aPresObj, POXmlExportInfo anInfo, string aCaption)
        {
            if (aPresObj is AlfaPresentationDataSet)
            {
                xmlWriter.WriteStartElement("AlfaViewExport");
                xmlWriter.WriteAttributeString("Name", aCaption);
                xmlWriter.WriteAttributeString("Type", aPresObj.GetType().ToString());
                xmlWriter.WriteCData(anInfo.Text);
                xmlWriter.WriteEndElement();
                return;
            }

            for (int fileIdx = 0; fileIdx < anInfo.ExternalFiles.Count; fileIdx++)
            {
                String fileName = anInfo.ExternalFiles[fileIdx];
                FileInfo file = new FileInfo(fileName);
                using (Image img = Image.FromFile(fileName))
                {
                    string shapeId = Path.GetFileNameWithoutExtension(file.Name);
                    string shapeTypeId = shapeId + "_Type";
                    string imgSrc = "wordml://" + file.Name;

                    using (FileStream fs = file.OpenRead())
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // The whole file is read and Base64-encoded into w:binData, which
                        // v:imagedata later references by the same wordml name.
                        string encodedImageString = Convert.ToBase64String(br.ReadBytes((int)file.Length));
                        using (MemoryStream mem = new MemoryStream())
                        using (XmlTextWriter xtw = new XmlTextWriter(mem, System.Text.Encoding.UTF8))
                        {
                            xtw.WriteStartElement("w:p");
                            xtw.WriteStartElement("w:r");
                            xtw.WriteStartElement("w:pict");

                            xtw.WriteStartElement("v:shapetype");
                            xtw.WriteAttributeString("id", shapeTypeId);
                            xtw.WriteStartElement("o:lock");
                            xtw.WriteAttributeString("v:ext", "edit");
                            xtw.WriteAttributeString("aspectratio", "t");
                            xtw.WriteEndElement();
                            xtw.WriteEndElement();

                            xtw.WriteStartElement("w:binData");
                            xtw.WriteAttributeString("w:name", imgSrc);
                            xtw.WriteString(encodedImageString);
                            xtw.WriteEndElement();

                            // The picture is 700 pt wide and its height keeps the pixel aspect
                            // ratio. A 1400 by 800 image gives scaleFactor 0.5 and height 400,
                            // styled as width:700pt;height:400pt.
                            float width2 = 700;
                            float scaleFactor = width2 / img.Width;
                            int width = 700;
                            int height = (int)(img.Height * scaleFactor);

                            xtw.WriteStartElement("v:shape"); xtw.WriteAttributeString("id", shapeId + "_shape");
                            xtw.WriteAttributeString("type", "#" + shapeTypeId);
                            xtw.WriteAttributeString("style", "width:" + width.ToString() + "pt;height:" + height.ToString() + "pt");
                            xtw.WriteStartElement("v:imagedata");
                            xtw.WriteAttributeString("src", imgSrc);
                            xtw.WriteEndElement();
                            xtw.WriteEndElement();

                            xtw.WriteEndElement();
                            xtw.WriteEndElement();
                            xtw.WriteEndElement();
                            xtw.Flush();

                            // Rewinds the buffer so the fragment just written can be read back as
                            // a string for the CDATA section.
                            mem.Position = 0;

                            using (StreamReader sr = new StreamReader(mem, System.Text.Encoding.UTF8))
                            {
                                string pictHtml = sr.ReadToEnd();
                                mem.Close();

                                xmlWriter.WriteStartElement("AlfaViewExport");
                                xmlWriter.WriteAttributeString("Name", aCaption);
                                xmlWriter.WriteAttributeString("Type", aPresObj.GetType().ToString());
                                xmlWriter.WriteCData(pictHtml);
                                xmlWriter.WriteEndElement();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the mso-application processing instruction as CDATA; it marks the XML as a Word
        /// document.
        /// </summary>
        protected void ExportFileType(AlfaXmlWriter aWriter)
        {
            aWriter.WriteStartElement("FileType");
            aWriter.WriteCData("<?mso-application progid=\"Word.Document\"?>");
            aWriter.WriteEndElement();
        }
        /// <summary>
        /// Replaces the euro sign, the German umlauts and ß with ASCII spellings; for example
        /// "Größe 5 €" becomes "Groesse 5 Euro".
        /// </summary>
        protected string Encode(string aStr)
        {
            aStr = aStr.Replace("€", "Euro");
            aStr = aStr.Replace("Ä", "Ae");
            aStr = aStr.Replace("ä", "ae");
            aStr = aStr.Replace("Ö", "Oe");
            aStr = aStr.Replace("ö", "oe");
            aStr = aStr.Replace("Ü", "Ue");
            aStr = aStr.Replace("ü", "ue");
            aStr = aStr.Replace("ß", "ss");
            return aStr;
        }
        /// <summary>
        /// Writes the embedded stylesheet beside the input and transforms the input into a
        /// GUID-named file in the same folder. That output then takes over the original file name.
        /// </summary>
        protected void TransformFile(String xmlFileName)
        {
            Assembly ass = this.GetType().Module.Assembly;

            FileInfo inFI = new FileInfo(xmlFileName);
            FileInfo xslFI = new FileInfo(inFI.DirectoryName + "\\" + xslFileName);
            // The resource is looked up in the handler's own assembly, under ITPlan.Resources.XSL
            // followed by xslFileName.
            AlfaEmbeddedResources.WriteEmbeddedResource(ass, "ITPlan.Resources.XSL." + xslFileName, xslFI.DirectoryName, xslFI.Name);
            string outFile = inFI.DirectoryName + "\\" + AlfaGuid.New() + ".xml";
            AlfaXslTransformer trans = new AlfaXslTransformer(xmlFileName, xslFileName, outFile);
            trans.GenerateHtmlFile();

            try
            {
                xslFI.Delete();
            }
            catch { }
            // The input must be deleted before the copy, because File.Copy without overwrite fails
            // when the target exists.
            try
            {
                inFI.Delete();
            }
            catch { }
            // Only a failed copy propagates; failures while deleting the stylesheet, the input or
            // the temporary output are ignored.
            try
            {
                File.Copy(outFile, xmlFileName);
            }
            catch { throw; }
            try
            {
                File.Delete(outFile);
            }
            catch { }
        }
        /// <summary>
        /// Writes an AlfaPropertyValue element of type Text with one TextString child per array
        /// entry; an empty array yields the element with no children.
        /// </summary>
        protected void PublishTextValueWordXml(AlfaXmlWriter xmlWriter,
                                               String aPropName, AlfaStrArray array)
        {
            xmlWriter.WriteStartElement("AlfaPropertyValue");
            xmlWriter.WriteAttributeString("Name", aPropName);
            xmlWriter.WriteAttributeString("Type", "Text");

            for (int i = 0; i < array.Count; i++)
            {
                xmlWriter.WriteStartElement("TextString");
                string content = array[i];
                // Some text cannot be rendered as XML
                content = content.Replace("€", "Euro");
                // The text is HTML-encoded here and then escaped again by the writer. For example,
                // "&" appears as "&amp;amp;" in the raw XML.
                content = WebUtility.HtmlEncode(content);
                xmlWriter.WriteString(content);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Wraps the data set in a throwaway view, control and presentation object so the export
        /// factory can render it with rs.
        /// </summary>
        protected void PublishDataSet(AlfaXmlWriter wr, AlfaDataSet ds, string aCaption)
        {
            AlfaViewDef viewDef = new AlfaViewDef();
            AlfaView view = new AlfaView(Cntx.ModelSource, viewDef, "1");
            AlfaControlDef controlDef = new AlfaControlDef();
            AlfaControl ctrl = new AlfaControl(view, controlDef, "1.1");
            AlfaPresentationDataSet presObj = new AlfaPresentationDataSet(view, ctrl);
            presObj.DataSet = ds;
            presObj.RenderSettings = rs;
            // GetRequiredService throws when no PresentationExportObjectFactory is registered; a
            // null export object from the factory just skips this data set.
            AlfaPresentationExport export =
                Cntx.ModelSource.ServiceProvider.GetRequiredService<PresentationExportObjectFactory>()
                           .GetPresentationExportObject(presObj);
            if (export != null)
            {
                POXmlExportInfo anInfo = export.GetXmlExportInfo();
                // Empty export text writes nothing. Otherwise the text is converted through Encode
                // and written as CDATA through the data-set branch of RenderPresentationObject.
                if (anInfo.Text != "")
                {
                    anInfo.Text = Encode(anInfo.Text);
                    RenderPresentationObject(wr, presObj, anInfo, aCaption);
                }
            }
        }
    }
}
