/*
 * Builds an HTML help page describing a data export scheme, and picks which specialised export
 * view an edit should open. OnGetHtml reads the string tag of the explorer's selected node and
 * turns it into a translated class or stereotype caption. It then asks ADIF_SchemeManager to
 * update the standard export scheme for that tag and lists the attributes of the scheme's first
 * entry, with indicator and role attributes grouped into their own sub-lists. OnBeforeEdit reads
 * the stored scheme, checks the "Type" value in its water sign, and sets the target view from that
 * type, the scheme name and a solution option. Both handlers store any exception on the
 * presentation's caption bar, so it does not propagate.
 */
using System;
using System.Text;
using System.Net;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ADIF_ExportScheme_View : AlfaExecutable
    {
        #region //// ADIF_ExportScheme_View ///////////////////
        #region OnEnterView
        /// <summary>
        /// Left empty, so entering this view does no setup before OnGetHtml runs.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
        }
        #endregion

        #region OnGetHtml
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetHtml(AlfaPresentationHtml anObject)
        {
            try
            {
                AlfaPresentationExplorer explorer = anObject.GetParentExplorer();

                // Without a parent explorer there is no selected node to read, so HtmlText is left
                // unchanged.
                if (explorer == null) return;

                string navigationType = "";

                // The tag is used only when it is a string. Otherwise navigationType stays empty,
                // the caption stays empty and the scheme update receives an empty navigation type.
                if (explorer.Explorer.SelectedNode != null && explorer.Explorer.SelectedNode.Tag is string)
                {
                    navigationType = explorer.Explorer.SelectedNode.Tag as string;
                }

                // The caption is refined step by step: the raw tag, then the parsed class name,
                // then the translated class caption if the class is found, then the translated
                // stereotype caption if that stereotype exists on the class.
                string classCaption = navigationType;
                if (!string.IsNullOrEmpty(navigationType))
                {
                    string stereotypeName = "";
                    // ParseClassName returns the class part of the tag and fills stereotypeName
                    // through the ref parameter.
                    string className = AlfaClass.ParseClassName(navigationType, ref stereotypeName);
                    classCaption = className;

                    AlfaClass aClass = Cntx.FindClassByName(className);
                    if (aClass != null)
                    {
                        classCaption = Tr.TranslateMM(aClass.Caption);

                        if (!string.IsNullOrEmpty(stereotypeName))
                        {
                            AlfaStereotype aStereotype = aClass.Stereotypes.Find(stereotypeName);
                            if (aStereotype != null)
                            {
                                classCaption = Tr.TranslateMM(aStereotype.Caption);
                            }
                        }
                    }
                }
                // The scheme is updated on every render for the current tag, so the page always
                // describes the scheme that matches the selected class.
                ADIF_ExportScheme scheme = ADIF_SchemeManager.UpdateStandardExportScheme(Cntx.ModelSource, anObject.BaseReference, navigationType);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<!DOCTYPE html>");
                sb.AppendLine("<html>");
                sb.AppendLine("<head>");
                sb.AppendLine("<meta charset=\"utf-8\"/>");
                sb.AppendLine("<title></title>");
                sb.AppendLine("</head>");
                sb.AppendLine("<body>");

                sb.AppendLine("<div class=\"content\" style=\"position:absolute;top:0px;left:0px;right:0px;height:50px;\">");
                sb.AppendLine("<h1 style=\"display:inline-block;float:left;\">");
                sb.AppendLine(WebUtility.HtmlEncode(Tr.TranslateMM(scheme.Caption)));
                sb.AppendLine("</h1>");
                sb.AppendLine("<div class=\"btn-group\" style=\"display:inline-block;float:right;overflow:hidden;\">");
                // The script sits inside a double-quoted onclick attribute, so its arguments use
                // single quotes. It raises Navigate_OpenGraphicView with an empty reference and
                // the view name ADIF_ImportHistory.
                string jsCode = string.Format("alfaHtmlEvent(this, 'Navigate_OpenGraphicView', '{0}', '{1}');", AlfaReference.Empty, "ADIF_ImportHistory");
                sb.AppendLine($"<a class=\"btn btn-blue export-button\" style=\"margin:0px\" onclick=\"{jsCode}\">");
                sb.AppendLine("<span class=\"clear-l\" style=\"padding-left:10px;\">" + SolTr.Translate("Import Status") + "</span>");
                sb.AppendLine("</a>");
                sb.AppendLine("</div>");
                sb.AppendLine("</div>");

                // Only the first entry of the scheme is described; any later entries are not
                // rendered.
                ADIF_ExportEntry entry = scheme.GetAllEntries()[0];

                sb.AppendLine("<div class=\"content\" style=\"position:absolute;top:50px;left:0px;right:0px;bottom:0px;overflow:auto;\">");

                sb.AppendLine("<div class=\"info-box\">");
                // The header paragraph and its line break are written only when the scheme has a
                // non-empty header.
                if (!string.IsNullOrEmpty(scheme.Header))
                {
                    sb.AppendLine("<p>");
                    sb.AppendLine(WebUtility.HtmlEncode(Tr.TranslateMM(scheme.Header)));
                    sb.AppendLine("</p>");
                    sb.AppendLine("<br/>");
                }
                sb.AppendLine("<p>");
                sb.AppendLine("<strong>" + SolTr.Translate("Enter Data in the Following Columns:") + "</strong><br/><br/>");
                sb.AppendLine("</p>");

                sb.AppendLine("<ul style=\"list-style-type:none;\">");

                ADIF_AttributeArray arrKpi = new ADIF_AttributeArray();
                ADIF_AttributeArray arrResponsibilities = new ADIF_AttributeArray();
                // A single pass writes plain attributes straight into the list and collects
                // indicators and roles for later. Indicators and roles therefore appear after
                // every plain attribute, whatever their order in the entry. Sub-types not matched
                // here are not shown.
                for (int i = 0; i < entry.Attributes.Count; i++)
                {
                    ADIF_Attribute attr = entry.Attributes[i];
                    string attrCaption = Tr.TranslateMM(attr.Caption);
                    string attrComments = Tr.TranslateMM(attr.Comments);

                    if (attr.SubType == ADIF_AttrSubType.Attribute ||
                        attr.SubType == ADIF_AttrSubType.Attribute)
                    {
                        sb.AppendLine("<li><b>" + WebUtility.HtmlEncode(attrCaption) + "</b> - " + WebUtility.HtmlEncode(attrComments) + "</li>");
                    }
                    else if (attr.SubType == ADIF_AttrSubType.Indicator)
                    {
                        arrKpi.Add(attr);
                    }
                    else if (attr.SubType == ADIF_AttrSubType.Role)
                    {
                        arrResponsibilities.Add(attr);
                    }
                }

                // The group heading inserts classCaption into the translated format string. For
                // example, a caption of "Application" gives "... captured for each Application:".
                // The items go into a nested list inside the outer list.
                if (arrKpi.Count > 0)
                {
                    string kpiCaption = string.Format(SolTr.Translate("KPI - The following key performance characteristics are captured for each {0}:"), classCaption);
                    sb.AppendLine("<li><b>" + WebUtility.HtmlEncode(kpiCaption) + "</b></li>");
                    sb.AppendLine("<ul class=\"info-box\">");
                    for (int i = 0; i < arrKpi.Count; i++)
                    {
                        ADIF_Attribute attr = arrKpi[i];
                        // Grouped items show the attribute's Column and untranslated Comments,
                        // unlike plain items, which use the translated Caption and Comments.
                        string attrCaption = attr.Column;
                        string attrComments = attr.Comments;
                        sb.AppendLine("<li><b>" + WebUtility.HtmlEncode(attrCaption) + "</b> - " + WebUtility.HtmlEncode(attrComments) + "</li>");
                    }
                    sb.AppendLine("</ul>");
                }

                // Role attributes use the same heading and nested-list layout as the KPI group.
                if (arrResponsibilities.Count > 0)
                {
                    string respCaption = string.Format(SolTr.Translate("Responsibilities - The following responsibilities are captured for each {0}:"), classCaption);
                    sb.AppendLine("<li><b>" + WebUtility.HtmlEncode(respCaption) + "</b></li>");
                    sb.AppendLine("<ul class=\"info-box\">");
                    for (int i = 0; i < arrResponsibilities.Count; i++)
                    {
                        ADIF_Attribute attr = arrResponsibilities[i];
                        string attrCaption = attr.Column;
                        string attrComments = attr.Comments;
                        sb.AppendLine("<li><b>" + WebUtility.HtmlEncode(attrCaption) + "</b> - " + WebUtility.HtmlEncode(attrComments) + "</li>");
                    }
                    sb.AppendLine("</ul>");
                }

                // The outer list is closed only after both nested groups, so they stay inside it.
                sb.AppendLine("</ul>");

                sb.AppendLine("</div>");

                sb.AppendLine("</div>");
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");

                // HtmlText is assigned only after the whole page is built, so an exception
                // part-way leaves the previous text in place.
                anObject.HtmlText = sb.ToString();
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }
        #endregion

        #region OnBeforeEdit
        /// <summary>
        /// this event handler trigger before the edit action
        /// to switch to right export page based on scheme type
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationHtml anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // If no scheme is found for the base reference, anInfo.View is left as it was and
                // the default edit view is used.
                ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(Cntx, anObject.BaseReference);
                if (scheme != null)
                {
                    ADIF_WaterSign watersign = new ADIF_WaterSign(scheme.WaterSign);

                    // The checks run in order. A "Generic" type wins over any name, then
                    // LC_EXPORT, then IF_EXPORT, all compared case-insensitively. For example,
                    // type "generic" with name "LC_EXPORT" gives ADIF_EXPORT_GENERIC. An empty
                    // type or any other name leaves the view unchanged.
                    string type = watersign.GetAttribute("Type");
                    if (!string.IsNullOrEmpty(type))
                    {
                        if ((type.Equals("Generic", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            anInfo.View = "ADIF_EXPORT_GENERIC";
                        }
                        else if ((scheme.Name.Equals("LC_EXPORT", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // Missing options count as not using the report source query, so the
                            // default ADIF_EXPORT_LC view is chosen.
                            SolutionOptions opt = SolutionOptionsManager.GetOptions(Cntx);
                            if (opt != null && opt.UseSourceQueryFromReport)
                            {
                                anInfo.View = "ADIF_EXPORT_LC_REP";
                            }
                            else
                            {
                                anInfo.View = "ADIF_EXPORT_LC";
                            }
                        }
                        else if ((scheme.Name.Equals("IF_EXPORT", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            anInfo.View = "ADIF_EXPORT_IF";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }
        #endregion
        #endregion
    }
}
