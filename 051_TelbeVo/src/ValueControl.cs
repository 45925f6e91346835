/*
 * Renders one value of a view as HTML elements inside a div of class "vc". The constructor binds
 * the AlfaControl and copies its Id. Create then takes exactly one rendering path, picked from the
 * control's subtype, reference image, dataset, display style and picture: an attribute list, a
 * reference link, a table of references, a personal-info panel built from JSON, a URL link, an
 * image, an icon with or without text, or a plain or rich text value. Within one Create call,
 * paths share the merged hint string, the running tabIndex counter and a valueControl slot. In
 * ARIA mode, valueControl names the element that gets the focus marker, a tab index and a
 * hint-plus-value tooltip. IsPropertyEditable checks the owner's inplace-edit helper, and the
 * result decides whether editing attributes are added to the value element.
 */
using System;
using System.Web;
using System.Drawing;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using PrideRen.Html;
using AlfaCore;
using Newtonsoft.Json;

namespace TelbeVo
{
    /// <summary>
    /// Every method except SetSize reads its data from the alfaControl field, so the field must
    /// hold a control before Create or CreateAttrubuteValues runs.
    /// </summary>
    public class ValueControl : GenericControl
    {
        /// <summary>
        /// Assigned once in the constructor and read by every rendering method without a null
        /// check; the constructor dereferences it immediately to copy the Id.
        /// </summary>
        protected AlfaControl alfaControl = null;


        /// <summary>
        /// The outer element is a div with class "vc"; the child elements built later by Create or
        /// CreateAttrubuteValues go inside it.
        /// </summary>
        public ValueControl(IContentProvider anOwner, AlfaControl aControl) : base(anOwner, "div")
        {
            alfaControl = aControl;
            ClassName = "vc";
            // Store the torlafen control identifier in the HTML control so we can
            // easily find the corresponding torlafenControl from a HTML control.
            ID = alfaControl.Id;

            // The null test on View lets controls that have no view skip the embedded-dialog check
            // instead of throwing; only the EmbeddedDialog view type gets the zero margin.
            if (aControl.View != null && aControl.View.ViewType == AlfaViewType.EmbeddedDialog)
                // Remove default margins from board dialogs
                Style["margin"] = "0px 0px 0px 0px";
        }

        /// <summary>
        /// Takes its limits from the group passed in, not from this control's own definition, and
        /// -1 means no limit. Example: MinItemWidth 120 and MaxItemWidth -1 give min-width "120px"
        /// and max-width "95%".
        /// </summary>
        public void SetSize(AlfaControl aGroup)
        {
            // Width
            if (aGroup.ControlDef.MinItemWidth != -1)
                Style["min-width"] = aGroup.ControlDef.MinItemWidth.ToString() + "px";
            // When no maximum is configured, the fallback 95% is always written, so the max-width
            // style is never left unset after this call.
            if (aGroup.ControlDef.MaxItemWidth != -1)
                Style["max-width"] = aGroup.ControlDef.MaxItemWidth.ToString() + "px";
            else
                Style["max-width"] = "95%"; // IE bugg bypass
        }

        /// <summary>
        /// Splits an icon spec into a type prefix and a name, writing the name back through the ref
        /// parameter. Examples: null or "" gives Unknown with aStr unchanged; "Foo" gives UserIcon
        /// with aStr unchanged; "Icon:Foo" gives UserIcon with aStr "Foo"; "X:Foo" gives the
        /// AlfaIconType named X (case-insensitive), or UserIcon if X is no member name.
        /// </summary>
        private AlfaIconType GetIconName(ref string aStr)
        {
            // Parameter conceptually similar to:
            // aStr: 'WindowsSmallIcons:Aktieikon'
            if (string.IsNullOrEmpty(aStr))
                return AlfaIconType.Unknown;

            // Only parts 0 and 1 are used below, so for "A:B:C" the name becomes "B" and anything
            // after the second colon is dropped.
            AlfaStrArray rParts = new AlfaStrArray(aStr, ':');
            // A bare name without any colon counts as a user icon, and aStr keeps its full
            // original text.
            if (rParts.Count == 1)
                return AlfaIconType.UserIcon;

            // The name is written back before the prefix is examined, so aStr is already shortened
            // even when the prefix later proves invalid.
            aStr = rParts[1];
            if (rParts[0].Equals("Icon", StringComparison.InvariantCultureIgnoreCase))
                return AlfaIconType.UserIcon;
            else
            {
                try
                {
                    // Enum.Parse also accepts numeric strings, so a prefix such as "2" maps to
                    // whatever enum value has that number instead of falling back to UserIcon.
                    return (AlfaIconType)Enum.Parse(typeof(AlfaIconType), rParts[0], true);
                }
                catch
                {
                    // Any parse failure, such as an unknown prefix or an empty prefix from ":Foo",
                    // falls back to UserIcon.
                    return AlfaIconType.UserIcon;
                }

            }
        }


        /// <summary>
        /// Builds the whole value display in one pass. The caption comes first, then exactly one
        /// value branch, then the ARIA tagging of that branch's valueControl. AttributeQuery
        /// controls are handed to CreateAttrubuteValues, which also builds its own captions.
        /// </summary>
        public void Create()
        {
            if (alfaControl.ControlDef.SubType == "AttributeQuery")
            {
                // The early return keeps the caption and value logic below from also running for
                // attribute queries, which render their own captions per row.
                CreateAttrubuteValues();
                return;
            }

            // Merges the designer hint and the user hint. Example: "Amount" and "Net" give
            // "Amount\r\nNet"; "" and "Net" give "Net"; "Amount" and "" leave "Amount".
            string hint = alfaControl.Hint.Trim();
            string userHint = alfaControl.UserHint.Trim();

            if ((!string.IsNullOrEmpty(hint)) && (!string.IsNullOrEmpty(userHint)))
                hint = hint + "\r\n" + userHint;
            else if ((string.IsNullOrEmpty(hint)) && (!string.IsNullOrEmpty(userHint)))
                hint = userHint;

            // Without ARIA the merged hint becomes the title of the whole block; with ARIA it is
            // instead attached to the caption and value elements as tooltips.
            if ((!string.IsNullOrEmpty(hint)) && (!owner.UseAria))
                Attributes["title"] = hint;

            GenericControl vc = null;
            AlfaClass link_class;

            GenericControl valueControl = null;

            // Becomes true only when a caption exists, ARIA is on and the browser is Firefox;
            // value elements then get an aria-label equal to their text.
            bool isImageRef = false;
            // Stays false whenever ARIA is off, so the hint-plus-value tooltips further down only
            // happen in ARIA mode when there is no caption.
            bool captionEmpty = false; // Needed for setting correct aria-labels

            if (!string.IsNullOrEmpty(alfaControl.Caption))
            {
                // The caption span uses the class vc_cap and the caption text after
                // CleanInvalidXmlChars.
                vc = CreateControl("span");
                vc.ClassName = "vc_cap";
                vc.InnerText = alfaControl.Caption.CleanInvalidXmlChars();
                if (owner.UseAria)
                {
                    // Post-increment: the caption takes the current tab number and the next
                    // focusable element gets the following one, which keeps the caption ahead of
                    // the value in tab order.
                    vc.SetTabIndexAttribute(tabIndex++);
                    vc.AddClass(FocusMarkerClass);
                    vc.Attributes["aria-label"] = vc.InnerText;
                    if (owner.IsFirefox)
                        isImageRef = true;
                    // In ARIA mode the merged hint becomes the caption's tooltip, since the outer
                    // title was not set above.
                    vc.Tooltip = hint;
                }
                // The clear div is added after the caption element, so it sits between the caption
                // and the value elements that are created next.
                Controls.Add(CreateClearDiv());
            }
            else if (owner.UseAria)
            {
                captionEmpty = true;
            }

            // A non-empty reference image takes priority over datasets, pictures and plain data;
            // none of the other branches runs when it is set.
            if (!alfaControl.RefImage.IsEmpty)
            {
                AlfaRefImage refImage = alfaControl.RefImage;
                // With inline navigation the value becomes a ref_link anchor whose alfaref
                // attribute holds the reference string. It takes the current tabIndex without
                // advancing the counter.
                if (alfaControl.ControlDef.InlineNavigation)
                {
                    GenericControl ic = CreateControl("a");
                    ic.ClassName = "ref_link";
                    ic.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.LinkForeColor);
                    ic.Attributes["alfaref"] = refImage.Reference.ToString();
                    ic.Attributes["tabindex"] = tabIndex.ToString();

                    // The visible text sits in a span inside the anchor, and the span's own text
                    // doubles as its tooltip.
                    vc = ic.CreateControl("span");
                    vc.InnerText = refImage.Image.CleanInvalidXmlChars();
                    vc.Tooltip = vc.InnerText;

                    // Editing attributes go on the inner span, not on the anchor, and only when
                    // the owner's inplace helper knows this property.
                    if (IsPropertyEditable(owner, alfaControl))
                    {
                        InplaceEditing.AddCtrlAttributes(vc, alfaControl.View.Id, alfaControl.Id, InplaceEditing.Source.ObjectView, true);
                    }
                }
                else
                {
                    vc = CreateControl("span");
                    vc.ClassName = "vc_val";
                    vc.InnerText = refImage.Image.CleanInvalidXmlChars();
                    vc.Tooltip = vc.InnerText;

                    // Only this non-navigating path sets valueControl, so only here does the ARIA
                    // block below add a focus marker and tab index.
                    if (owner.UseAria)
                        valueControl = vc;
                }
                if (valueControl != null && owner.UseAria)
                {
                    valueControl.AddClass(FocusMarkerClass);
                    valueControl.SetTabIndexAttribute(tabIndex++);
                    // Example: with hint "Price" and value text "10", the tooltip becomes "Price",
                    // a space, the translation of "Value " and "10".
                    if (!string.IsNullOrEmpty(valueControl.InnerText) && (captionEmpty))
                    {
                        hint = hint + " " + Tr.Translate("Value ");
                        hint += valueControl.InnerText;
                        valueControl.Tooltip = hint;
                    }
                }
            }
            else
            {
                // Reset so the later ARIA handling in this branch only sees elements that this
                // branch created.
                valueControl = null;
                // The dataset path renders one table row per record. In ARIA mode valueControl and
                // hint carry over from row to row.
                if (!AlfaDataSet.IsNullOrEmpty(alfaControl.DataSet))
                {
                    // Create a table with rows containing references and captions.
                    // The reference imcludes both the classId and the recordId, so
                    // is should be unique for a value.
                    int linkCol = alfaControl.DataSet.GetColIndex("LINK");
                    GenericControl tbl = CreateControl("table");
                    tbl.ClassName = "ref_table";
                    for (int i = 0; i < alfaControl.DataSet.Count; i++)
                    {
                        GenericControl tr = tbl.CreateControl("tr");
                        GenericControl td = tr.CreateControl("td");
                        // Only Center and Right alignment are written; any other alignment leaves
                        // the cell at its default.
                        if (alfaControl.Style.Font.HorAlign == HorAlignment.Center)
                        {
                            td.Style["text-align"] = "center";
                        }
                        else if (alfaControl.Style.Font.HorAlign == HorAlignment.Right)
                        {
                            td.Style["text-align"] = "right";

                        }

                        AlfaRefImage refImage = alfaControl.DataSet.GetRefImage(i, " ");
                        // An empty image gets a non-breaking space, so the row still has a cell
                        // with content.
                        if (string.IsNullOrEmpty(refImage.Image))
                        {
                            vc = td.CreateControl("span");
                            vc.InnerHtml = "&nbsp;";
                        }
                        else
                        {
                            if (alfaControl.ControlDef.InlineNavigation)
                            {
                                // The class of the referenced record decides whether presence
                                // icons are possible; this lookup returns null for unknown
                                // classes, which skips that check.
                                link_class = owner.App.ModelSource.FindClassById(refImage.Reference.ClassId);
                                bool showSkype = false; bool showTeams = false; string skypeId = ""; string teamsId = ""; string userRec = "";
                                // Reference & Extenal Link
                                if (linkCol == -1 && link_class != null && link_class.Name == "Person")
                                {
                                    // Both sides need a Skype id: the signed-in user and the
                                    // referenced person, who is read through the user manager from
                                    // the row reference.
                                    if (owner.App.ModelSource.User != null && !string.IsNullOrEmpty(owner.App.ModelSource.User.SkypeId))
                                    {
                                        AlfaUser user = owner.App.ModelSource.UserManager.ReadUser(refImage.Reference);
                                        if (user != null)
                                        {
                                            if (!string.IsNullOrEmpty(user.SkypeId))
                                            {
                                                showSkype = true;
                                                skypeId = user.SkypeId;
                                                userRec = refImage.Reference.ToString();
                                            }
                                        }
                                    }
                                    // The Teams check repeats the lookup with a separate ReadUser
                                    // call; when both ids exist, userRec ends up as the same
                                    // reference string either way.
                                    if (owner.App.ModelSource.User != null && !string.IsNullOrEmpty(owner.App.ModelSource.User.teamsInfo.TeamsUserId))
                                    {
                                        AlfaUser user = owner.App.ModelSource.UserManager.ReadUser(refImage.Reference);
                                        if (user != null)
                                        {
                                            if (!string.IsNullOrEmpty(user.teamsInfo.TeamsUserId))
                                            {
                                                showTeams = true;
                                                teamsId = user.teamsInfo.TeamsUserId;
                                                userRec = refImage.Reference.ToString();
                                            }
                                        }
                                    }
                                }
                                // collab is a per-row div that holds the value span and the
                                // presence image, so the two stay together in one cell.
                                GenericControl collab = null;
                                vc = null;
                                if (showSkype && AlfaRunTimeEnv.UserPresence == AlfaUserPresence.Skype)
                                {
                                    if (collab == null)
                                        collab = td.CreateControl("div");
                                    vc = collab.CreateControl("span");
                                    ControlRenderingHelper.CreateSkypeImage(collab, skypeId, userRec, false);
                                }
                                // UserPresence can only equal one of Skype and Teams, so at most
                                // one of these two blocks adds an image, even when a person has
                                // both ids.
                                if (showTeams && AlfaRunTimeEnv.UserPresence == AlfaUserPresence.Teams)
                                {
                                    if (collab == null)
                                        collab = td.CreateControl("div");
                                    if (vc == null)
                                        vc = collab.CreateControl("span");
                                    ControlRenderingHelper.CreateSkypeImage(collab, teamsId, userRec, true);
                                }

                                // Without presence icons the value span goes straight into the
                                // cell.
                                if (vc == null)
                                    vc = td.CreateControl("span");

                                GenericControl a = vc.CreateControl("a");
                                // Each row's anchor takes the next tab number, so rows tab in
                                // dataset order.
                                a.Attributes["tabindex"] = tabIndex++.ToString();
                                // With a LINK column the display text is rebuilt from all other
                                // columns. Example: columns NAME, LINK, CITY give a display from
                                // NAME and CITY, and the LINK cell supplies the href.
                                if (linkCol != -1)
                                {
                                    AlfaStrArray columns = new AlfaStrArray(alfaControl.DataSet.Columns);
                                    columns.Remove("LINK");
                                    refImage = alfaControl.DataSet.GetRefImage(i, columns.ToCommaString(), " ");
                                    string href = alfaControl.DataSet[i].GetString(linkCol, true);
                                    // href is set only for an absolute URL with a protocol prefix;
                                    // otherwise the anchor has no href but still gets target
                                    // _blank.
                                    if (GPRenderer.IsValidAbsoluteUrlWithProtocolPrefix(href, false))
                                        a.Attributes["href"] = href;
                                    a.Attributes["target"] = "_blank";

                                    a.ClassName = "ext_link";
                                    a.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.LinkForeColor);
                                }
                                else
                                {
                                    // Internal references carry the record reference in alfaref
                                    // instead of an href.
                                    a.Attributes["alfaref"] = refImage.Reference.ToString();
                                    a.ClassName = "ref_link";
                                    a.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.LinkForeColor);

                                    if (IsPropertyEditable(owner, alfaControl))
                                    {
                                        // As in the single reference case, editing attributes are
                                        // attached to the span vc, not to the anchor.
                                        InplaceEditing.AddCtrlAttributes(vc, alfaControl.View.Id, alfaControl.Id, InplaceEditing.Source.ObjectView, true);
                                    }
                                }

                                a.InnerText = refImage.Image.CleanInvalidXmlChars();
                                a.Tooltip = a.InnerText;
                                if (owner.UseAria)
                                {
                                    // Resetting isImageRef here means that after the first
                                    // navigable row, rows no longer get an aria-label from the
                                    // Firefox caption case.
                                    valueControl = a; isImageRef = false;
                                }

                            }
                            else
                            {
                                vc = td.CreateControl("span");
                                vc.InnerText = refImage.Image.CleanInvalidXmlChars();
                                vc.Tooltip = vc.InnerText;
                                if (owner.UseAria)
                                    valueControl = vc;
                            }
                            // Runs once per row, so every row's value element gets its own focus
                            // marker and tab index.
                            if (valueControl != null && owner.UseAria)
                            {
                                valueControl.AddClass(FocusMarkerClass);
                                valueControl.SetTabIndexAttribute(tabIndex++);
                                if (!string.IsNullOrEmpty(valueControl.InnerText))
                                {
                                    if (isImageRef)
                                        valueControl.Attributes["aria-label"] = valueControl.InnerText;

                                    // hint is never reset between rows, so it grows. Example: rows
                                    // "A" then "B" give tooltips of hint + " Value A", then hint +
                                    // " Value A Value B", assuming "Value " translates to itself.
                                    if (captionEmpty)
                                    {
                                        hint = hint + " " + Tr.Translate("Value ");
                                        hint += valueControl.InnerText;
                                        valueControl.Tooltip = hint;
                                    }
                                }

                            }
                        }
                    }
                }
                else if (alfaControl.SubType.Equals("PersonalInfo"))
                {
                    // Support for dynamic wizard pages
                    GenericControl wpDiv = CreateControl("div");
                    // Links are built against the view's base reference when it has one, or
                    // AlfaReference.Empty otherwise.
                    AlfaReference controlBaseRef = AlfaReference.Empty;
                    if (!AlfaReference.IsNullOrEmpty(alfaControl.View.BaseReference))
                        controlBaseRef = alfaControl.View.BaseReference;

                    PersonalInfoControlData aData = null;
                    try
                    {
                        // A malformed or null Data string throws here; the message is logged at
                        // debug level and aData stays null.
                        aData = JsonConvert.DeserializeObject<PersonalInfoControlData>(alfaControl.Data);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
                    }
                    // Without parsed data the method returns at once, so no ARIA handling runs for
                    // this control.
                    if (aData == null)
                        return;

                    // Assignments render only when viewtype parses as a GPAppLinkType; on a failed
                    // parse the created div stays empty.
                    if (alfaControl.ControlDef.ValueControlDef.ShowAssignments && aData.assignments != null)
                    {
                        GenericControl cc = wpDiv.CreateControl("div");
                        GPAppLinkType appLinkType = GPAppLinkType.BusinessFunction;
                        string viewName = aData.assignments.viewname;
                        // This TryParse overload is case-sensitive, so "businessfunction" fails
                        // where "BusinessFunction" succeeds.
                        if (Enum.TryParse<GPAppLinkType>(aData.assignments.viewtype, out appLinkType))
                        {
                            cc.InnerHtml = CommonUtil.CreateAppLink(alfaControl.View.ModelSource, appLinkType, viewName, controlBaseRef, aData.assignments.message);
                        }
                    }
                    if (alfaControl.ControlDef.ValueControlDef.ShowWorkflows && aData.workflows != null)
                    {
                        GenericControl wc = wpDiv.CreateControl("div");
                        GPAppLinkType appLinkType = GPAppLinkType.BusinessFunction;
                        string viewName = aData.workflows.viewname;
                        if (Enum.TryParse<GPAppLinkType>(aData.workflows.viewtype, out appLinkType))
                        {
                            wc.InnerHtml = CommonUtil.CreateAppLink(alfaControl.View.ModelSource, appLinkType, viewName, controlBaseRef, aData.workflows.message);
                        }
                    }
                    // Unlike assignments, a Teams meetings section with an unparsable viewtype
                    // falls back to a one-row table with its icon and message.
                    if (alfaControl.ControlDef.ValueControlDef.ShowTeamsMeetings && aData.teamsmeetings != null)
                    {
                        GPAppLinkType appLinkType = GPAppLinkType.BusinessFunction;
                        if (Enum.TryParse<GPAppLinkType>(aData.teamsmeetings.viewtype, out appLinkType))
                        {
                            string viewName = aData.teamsmeetings.viewname;
                            GenericControl wc = wpDiv.CreateControl("div");
                            wc.InnerHtml = CommonUtil.CreateAppLink(alfaControl.View.ModelSource, appLinkType, viewName, controlBaseRef, aData.teamsmeetings.message);
                        }
                        else
                        {
                            string ty = aData.teamsmeetings.icon;
                            // The icon name is resolved as a user gallery icon, whatever prefix
                            // style it has.
                            string tyPath = AlfaRunTimeEnv.GetGalleryIconFullPath(ty, AlfaIconType.UserIcon);
                            GenericControl table = wpDiv.CreateControl("table");
                            GenericControl tr = table.CreateControl("tr");
                            GenericControl td = tr.CreateControl("td");
                            GenericControl imageControl = td.CreateControl("img");
                            imageControl.Attributes["src"] = tyPath;
                            // Only the width is fixed at 22px, so the browser scales the height to
                            // keep the icon's proportions.
                            imageControl.Style["width"] = "22px";
                            td = tr.CreateControl("td");
                            // InnerText is used, so the message is shown as text and not
                            // interpreted as markup.
                            td.InnerText = aData.teamsmeetings.message;
                        }
                    }
                    // Collaborations follow the same app-link-or-icon-table pattern as Teams
                    // meetings.
                    if (alfaControl.ControlDef.ValueControlDef.ShowCollaborations && aData.collaborations != null)
                    {
                        GPAppLinkType appLinkType = GPAppLinkType.BusinessFunction;
                        if (Enum.TryParse<GPAppLinkType>(aData.collaborations.viewtype, out appLinkType))
                        {
                            string viewName = aData.collaborations.viewname;
                            GenericControl wc = wpDiv.CreateControl("div");
                            wc.InnerHtml = CommonUtil.CreateAppLink(alfaControl.View.ModelSource, appLinkType, viewName, controlBaseRef, aData.collaborations.message);
                        }
                        else
                        {
                            string ty = aData.collaborations.icon;
                            string tyPath = AlfaRunTimeEnv.GetGalleryIconFullPath(ty, AlfaIconType.UserIcon);
                            GenericControl table = wpDiv.CreateControl("table");
                            GenericControl tr = table.CreateControl("tr");
                            GenericControl td = tr.CreateControl("td");
                            GenericControl imageControl = td.CreateControl("img");
                            imageControl.Attributes["src"] = tyPath;
                            imageControl.Style["width"] = "22px";
                            td = tr.CreateControl("td");
                            td.InnerText = aData.collaborations.message;
                        }
                    }
                    // Wizard validations give one table row per entry, each with a 22px icon cell
                    // and a message cell; an empty list leaves an empty table.
                    if (alfaControl.ControlDef.ValueControlDef.ShowWizardValidations && aData.wizardvalidations != null)
                    {
                        GenericControl table = wpDiv.CreateControl("table");
                        for(int i = 0; i < aData.wizardvalidations.Count; i++)
                        {
                            string ty = aData.wizardvalidations[i].icon;
                            string ms = aData.wizardvalidations[i].message;
                            GenericControl tr = table.CreateControl("tr");
                            GenericControl td = tr.CreateControl("td");
                            GenericControl imageControl = td.CreateControl("img");
                            string tyPath = AlfaRunTimeEnv.GetGalleryIconFullPath(ty, AlfaIconType.UserIcon);
                            imageControl.Attributes["src"] = tyPath;
                            imageControl.Style["width"] = "22px";
                            td = tr.CreateControl("td");
                            td.InnerText = ms;
                        }
                    }
                }
                else if (alfaControl.ControlDef.ValueControlDef.DisplayStyle == ValueDisplayStyle.UrlValue)
                {
                    if (!string.IsNullOrEmpty(alfaControl.Picture))
                    {

                        GenericControl ic = CreateControl("a");
                        ic.Attributes["tabindex"] = tabIndex++.ToString();

                        // Only AlfaUriLink links must pass the absolute URL check; every other
                        // subtype always gets the raw Picture as href.
                        if (!alfaControl.ControlDef.SubType.Equals("AlfaUriLink") || GPRenderer.IsValidAbsoluteUrlWithProtocolPrefix(alfaControl.Picture, false))
                            ic.Attributes["href"] = alfaControl.Picture;

                        bool setTarget = true;

                        // Mail links skip target _blank, except in Firefox and IE, where target
                        // stays set.
                        if (!owner.IsFirefox && !owner.IsIE)
                        {
                            try
                            {
                                // The Uri constructor throws for relative or malformed strings;
                                // the empty catch leaves setTarget true, so such links still open
                                // in a new window.
                                if (new Uri(alfaControl.Picture).Scheme == Uri.UriSchemeMailto)
                                    setTarget = false;
                            }
                            catch
                            {
                            }
                        }

                        if (setTarget)
                            ic.Attributes["target"] = "_blank";


                        // A DynamicWebLink with a non-empty Target overrides the _blank or missing
                        // target set above.
                        if (alfaControl.ControlDef.SubType.Equals("DynamicWebLink"))
                        {
                            string target = alfaControl.Target;
                            if (!string.IsNullOrEmpty(target))
                                ic.Attributes["target"] = target;
                        }



                        // AlfaUriLink gets the same target override as DynamicWebLink.
                        if (alfaControl.ControlDef.SubType.Equals("AlfaUriLink"))
                        {
                            string target = alfaControl.Target;
                            if (!string.IsNullOrEmpty(target))
                                ic.Attributes["target"] = target;
                        }

                        ic.ClassName = "ext_link";
                        ic.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.LinkForeColor);
                        // The visible text comes from Data, not from the URL in Picture.
                        ic.InnerText = alfaControl.Data.CleanInvalidXmlChars();
                    }
                }
                else if (alfaControl.ControlDef.ValueControlDef.DisplayStyle == ValueDisplayStyle.ImageRight)
                {
                    if (!string.IsNullOrEmpty(alfaControl.Picture))
                    {
                        GenericControl imagecontrol = CreateControl("img");
                        imagecontrol.Attributes["tabindex"] = tabIndex++.ToString();
                        // Picture is treated as a temporary file name and turned into a relative
                        // path for src.
                        string srcPath = AlfaRunTimeEnv.GetTmpRelFilePath(alfaControl.Picture);
                        imagecontrol.Attributes["src"] = srcPath;

                        imagecontrol.Tooltip = alfaControl.Style.Alt;

                        // A fixed width is written only when AutoSize is off; otherwise the image
                        // keeps its natural size.
                        if (!alfaControl.AutoSize)
                            imagecontrol.Style["width"] = alfaControl.Width.ToString() + "px";

                        valueControl = imagecontrol;
                        // The image already has a tabindex from above; in ARIA mode
                        // SetTabIndexAttribute then gets the next number as well.
                        if (valueControl != null && owner.UseAria)
                        {
                            valueControl.AddClass(FocusMarkerClass);
                            valueControl.SetTabIndexAttribute(tabIndex++);
                        }
                    }
                }
                else
                {
                    // The remaining path covers picture-based display styles when Picture is set,
                    // and the plain data value when it is not.
                    valueControl = null;
                    if (!string.IsNullOrEmpty(alfaControl.Picture))
                    {
                        string iconPath = alfaControl.Picture;
                        // GetIconName strips the type prefix from iconPath, so GetIcon below
                        // receives the bare name together with the parsed type.
                        AlfaIconType iconType = GetIconName(ref iconPath);

                        // Display styles other than Icon, IconAndText and TextAndIcon match no
                        // case here, and nothing is rendered for the picture.
                        switch (alfaControl.ControlDef.ValueControlDef.DisplayStyle)
                        {
                            // Icon shows only the image. When the icon or its image is missing,
                            // nothing is rendered and valueControl stays null.
                            case ValueDisplayStyle.Icon:
                                {
                                    AlfaIcon icon = owner.App.ModelSource.IconManager.GetIcon(iconPath, iconType);
                                    if (icon != null)
                                        if (icon.Image != null)
                                        {
                                            GenericControl ic = CreateControl("img");
                                            ic.ClassName = "vc_img";
                                            ic.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(icon.Name, AlfaIconType.UserIcon);

                                            // Width and height come from the loaded image in
                                            // pixels, for example 16 and 16 for a 16x16 icon.
                                            ic.Style["width"] = icon.Image.Width.ToString() + "px";
                                            ic.Style["height"] = icon.Image.Height.ToString() + "px";

                                            ic.Tooltip = alfaControl.Style.Alt;

                                            if (owner.UseAria)
                                                valueControl = ic;
                                        }
                                    break;
                                }

                            // IconAndText always shows the text span, with the icon before it when
                            // the icon is available.
                            case ValueDisplayStyle.IconAndText:
                                {
                                    GenericControl div = CreateControl("div");
                                    AlfaIcon icon = owner.App.ModelSource.IconManager.GetIcon(iconPath, iconType);
                                    if (icon != null && icon.Image != null)
                                    {
                                        GenericControl ic = div.CreateControl("img");
                                        ic.ClassName = "vc_img";
                                        ic.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(icon.Name, AlfaIconType.UserIcon);

                                        ic.Style["width"] = icon.Image.Width.ToString() + "px";
                                        ic.Style["height"] = icon.Image.Height.ToString() + "px";

                                        ic.Tooltip = alfaControl.Style.Alt;
                                    }
                                    vc = div.CreateControl("span");
                                    vc.ClassName = "vc_val";
                                    if (icon != null && icon.Image != null)
                                    {
                                        // Setting line-height to the icon height, for example 24px
                                        // for a 24px icon, makes the single text line as tall as
                                        // the icon, and the 6px margin separates them.
                                        vc.Style["line-height"] = icon.Image.Height.ToString() + "px";
                                        vc.Style["margin-left"] = "6px";
                                    }
                                    vc.InnerText = alfaControl.Data.CleanInvalidXmlChars();
                                    vc.Tooltip = vc.InnerText;
                                    if (owner.UseAria)
                                        valueControl = vc;

                                    // ValueByQuery values take their colors from the control;
                                    // other subtypes keep the default colors in this style.
                                    if (alfaControl.SubType == "ValueByQuery")
                                        vc.SetColorsFromControl(alfaControl);
                                    break;
                                }
                            // TextAndIcon mirrors IconAndText with the text first and the 6px gap
                            // on the right of the text.
                            case ValueDisplayStyle.TextAndIcon:
                                {
                                    AlfaIcon icon = owner.App.ModelSource.IconManager.GetIcon(iconPath, iconType);

                                    GenericControl div = CreateControl("div");
                                    vc = div.CreateControl("span");
                                    vc.ClassName = "vc_val";
                                    if (icon != null && icon.Image != null)
                                    {
                                        vc.Style["line-height"] = icon.Image.Height.ToString() + "px";
                                        vc.Style["margin-right"] = "6px";
                                    }
                                    vc.InnerText = alfaControl.Data.CleanInvalidXmlChars();
                                    vc.Tooltip = vc.InnerText;
                                    if (owner.UseAria)
                                        valueControl = vc;

                                    if (icon != null && icon.Image != null)
                                    {
                                        GenericControl ic = div.CreateControl("img");
                                        ic.ClassName = "vc_img";
                                        ic.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(icon.Name, AlfaIconType.UserIcon);

                                        ic.Style["width"] = icon.Image.Width.ToString() + "px";
                                        ic.Style["height"] = icon.Image.Height.ToString() + "px";

                                        ic.Tooltip = alfaControl.Style.Alt;
                                    }

                                    if (alfaControl.SubType == "ValueByQuery")
                                        vc.SetColorsFromControl(alfaControl);
                                    break;
                                }
                        }
                        // Shared ARIA step for the three picture styles; for Icon, the image's
                        // InnerText is normally empty, so only the focus marker and tab index are
                        // added.
                        if (valueControl != null && owner.UseAria)
                        {
                            valueControl.AddClass(FocusMarkerClass);
                            valueControl.SetTabIndexAttribute(tabIndex++);
                            if (!string.IsNullOrEmpty(valueControl.InnerText))
                            {
                                if (isImageRef)
                                    valueControl.Attributes["aria-label"] = valueControl.InnerText;

                                if (captionEmpty)
                                {
                                    hint = hint + " " + Tr.Translate("Value ");
                                    hint += valueControl.InnerText;
                                    valueControl.Tooltip = hint;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Get some info on the value using the alfacontrol we're creating a value control for.
                        AlfaReference r = alfaControl.View.GetViewReference(alfaControl);
                        // The class and property behind the view reference decide text marking,
                        // presence icons and editability for the plain value.
                        link_class = alfaControl.View.ModelSource.FindClassById(r.ClassId);

                        AlfaProperty link_prop = null;
                        // The txt attribute is set only when the property is found and IsText
                        // reports true.
                        if (link_class != null && alfaControl.PropertyName != "")
                        {
                            link_prop = link_class.GetProperty(alfaControl.PropertyName);
                            if (link_prop != null)
                            {
                                if (link_prop.IsText())
                                {
                                    this.Attributes["txt"] = "true";
                                }
                            }
                        }

                        string skypeId = "";
                        string teamsId = "";
                        string userRec = "";
                        bool showSkype = false;
                        bool showTeams = false;
                        // Presence comes only from properties named SkypeId or TeamsUserId, whose
                        // Data holds the id to show.
                        if (link_prop != null)
                        {
                            if (link_prop.Name == "SkypeId")
                            {
                                skypeId = alfaControl.Data;
                                // userRec stays "" when the view reference is empty, and the
                                // presence image is then built without a record reference.
                                if (!AlfaReference.IsNullOrEmpty(r))
                                    userRec = r.ToString();
                                if (!string.IsNullOrEmpty(skypeId))
                                {
                                    // The signed-in user must also have a Skype id before the icon
                                    // is shown.
                                    if (owner.App.ModelSource.User != null && !string.IsNullOrEmpty(owner.App.ModelSource.User.SkypeId))
                                    {
                                        showSkype = true;
                                    }
                                }
                            }
                            if (link_prop.Name == "TeamsUserId")
                            {
                                teamsId = alfaControl.Data;
                                if (!AlfaReference.IsNullOrEmpty(r))
                                    userRec = r.ToString();
                                if (!string.IsNullOrEmpty(teamsId))
                                {
                                    if (owner.App.ModelSource.User != null && !string.IsNullOrEmpty(owner.App.ModelSource.User.teamsInfo.TeamsUserId))
                                    {
                                        showTeams = true;
                                    }
                                }
                            }
                        }
                        // padding adds up the width of the presence images. Since at most one
                        // presence type matches UserPresence, it ends as 0 or 26.
                        GenericControl collab = null;
                        vc = null;
                        int padding = 0;
                        if (showSkype && AlfaRunTimeEnv.UserPresence == AlfaUserPresence.Skype)
                        {
                            if (collab == null)
                                collab = CreateControl("div");
                            if (vc == null)
                                vc = collab.CreateControl("span");
                            ControlRenderingHelper.CreateSkypeImage(collab, skypeId, userRec, false);
                            // Each presence image reserves 26px, which becomes the value span's
                            // right margin below.
                            padding += 26;
                        }
                        if (showTeams && AlfaRunTimeEnv.UserPresence == AlfaUserPresence.Teams)
                        {
                            if (collab == null)
                                collab = CreateControl("div");
                            if (vc == null)
                                vc = collab.CreateControl("span");
                            ControlRenderingHelper.CreateSkypeImage(collab, teamsId, userRec, true);
                            padding += 26;
                        }
                        // A span created inside the presence div gets the reserved margin and
                        // width max-content; otherwise a plain span is created directly in this
                        // control.
                        if (vc == null)
                        {
                            vc = CreateControl("span");
                            vc.AddClass("vc_val");
                        }
                        else
                        {
                            vc.AddClass("vc_val");
                            vc.Style["margin-right"] = padding.ToString() + "px";
                            vc.Style["width"] = "max-content";
                        }

                        // Editing attributes are added only for enabled controls whose property is
                        // registered in the inplace edit helper.
                        if (alfaControl.Enabled && link_prop != null)
                        {
                            if (IsPropertyEditable(owner, link_prop, link_class))
                            {
                                InplaceEditing.AddCtrlAttributes(vc, alfaControl.View.Id, alfaControl.Id, InplaceEditing.Source.ObjectView, false);
                            }
                        }

                        // The as attribute marks values that must not auto-size.
                        if (!alfaControl.AutoSize)
                            vc.Attributes["as"] = "false";

                        // valueControl points at the value span only in ARIA mode, so the tagging
                        // below runs only then.
                        valueControl = null;
                        if (owner.UseAria)
                            valueControl = vc;


                        // Empty data shows the translated word "undefined" with class vc_val_undef
                        // in place of vc_val.
                        if (string.IsNullOrEmpty(alfaControl.Data))
                        {
                            vc.InnerText = Tr.Translate("undefined");
                            vc.Tooltip = vc.InnerText;
                            vc.RemoveClass("vc_val");
                            vc.AddClass("vc_val_undef");

                            // Only values whose parent is the view itself get the extra
                            // value_comment class.
                            if (alfaControl.Parent is AlfaView)
                            {
                                vc.AddClass("value_comment");
                            }
                        }
                        else
                        {
                            // The tooltip always shows the cleaned plain value, even when rich
                            // text is rendered below.
                            string alfaValue = alfaControl.Data.CleanInvalidXmlChars();
                            vc.Tooltip = alfaValue;

                            // With rich text the span becomes a div that holds the markup as a
                            // literal. When RichTextData is empty, the HTML-encoded plain value is
                            // used instead.
                            if (alfaControl.UseRichTextData)
                            {
                                string richValue = alfaControl.RichTextData;
                                if (richValue.IsEmptyOrNull())
                                    richValue = HttpUtility.HtmlEncode(alfaValue);
                                else
                                    richValue = richValue.CleanInvalidXmlChars();

                                vc.RemoveClass("vc_val");
                                vc.TagName = "div";
                                LiteralControl literal = new LiteralControl(richValue);
                                vc.Controls.Add(literal);
                            }
                            else
                            {
                                // The value is encoded before ReplaceNewLinesWithHtmlBreaks runs,
                                // so only the breaks it inserts stay markup. Example: "a<b" with a
                                // newline before "c" ends as a&lt;b followed by a break and "c".
                                alfaValue = System.Net.WebUtility.HtmlEncode(alfaValue);
                                vc.InnerHtml = Utils.ReplaceNewLinesWithHtmlBreaks(alfaValue);
                            }

                            // Colors are applied only for non-empty values; the undefined case
                            // keeps the vc_val_undef styling.
                            vc.SetColorsFromControl(alfaControl);

                        }
                        // Final ARIA step; in the undefined case the text is the translated
                        // "undefined", so it also enters the hint tooltip.
                        if (valueControl != null && owner.UseAria)
                        {
                            valueControl.AddClass(FocusMarkerClass);
                            valueControl.SetTabIndexAttribute(tabIndex++);
                            if (!string.IsNullOrEmpty(valueControl.InnerText))
                            {
                                if (isImageRef)
                                    valueControl.Attributes["aria-label"] = valueControl.InnerText;

                                if (captionEmpty)
                                {
                                    hint = hint + " " + Tr.Translate("Value ");
                                    hint += valueControl.InnerText;
                                    valueControl.Tooltip = hint;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the view reference's class is unknown, when ControlDef is null, or
        /// when the class has no property named by ControlDef.PropertyName. Otherwise the answer
        /// comes from the private overload.
        /// </summary>
        public static bool IsPropertyEditable(IContentProvider anOwner, AlfaControl alfaControl)
        {
            bool rGo = false;
            // The class is taken from the record the view shows for this control, not from the
            // control definition.
            AlfaReference r = alfaControl.View.GetViewReference(alfaControl);
            AlfaClass link_class = alfaControl.View.ModelSource.FindClassById(r.ClassId);
            AlfaProperty link_prop = null;
            if (link_class != null && alfaControl.ControlDef != null)
            {
                link_prop = link_class.GetProperty(alfaControl.ControlDef.PropertyName);
                rGo = link_prop != null && IsPropertyEditable(anOwner, link_prop, link_class);
            }
            return rGo;
        }

        /// <summary>
        /// A property counts as editable only when the owner's inplace helper has an edit control
        /// registered under the key made from the property and class names.
        /// </summary>
        private static bool IsPropertyEditable(IContentProvider anOwner, AlfaProperty aProp, AlfaClass aClass)
        {
            string propKey = ObjectViewInplaceEditHelper.GetPropertyKey(aProp.Name, aClass.Name);
            return anOwner.ObjeViewInplaceHelper.EditControls.ContainsKey(propKey);
        }

        /// <summary>
        /// Renders a dataset of caption and value pairs, one "vc" div per row, inside this control.
        /// An empty dataset gives a single undefined entry. The hint is merged the same way as in
        /// Create.
        /// </summary>
        public void CreateAttrubuteValues()
        {
            string hint = alfaControl.Hint.Trim();
            string userHint = alfaControl.UserHint.Trim();

            if ((!string.IsNullOrEmpty(hint)) && (!string.IsNullOrEmpty(userHint)))
                hint = hint + "\r\n" + userHint;
            else if ((string.IsNullOrEmpty(hint)) && (!string.IsNullOrEmpty(userHint)))
                hint = userHint;

            // As in Create, the hint becomes the title only without ARIA.
            if ((!string.IsNullOrEmpty(hint)) && (!owner.UseAria))
                Attributes["title"] = hint;

            GenericControl c = null;
            GenericControl vc = null;

            // Get the dataset and check for erroneous content
            AlfaDataSet ds = alfaControl.DataSet;
            // Without rows, one undefined value is shown with no caption, and in ARIA mode the
            // hint tooltip includes the translated "undefined".
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                vc = CreateControl("div");
                vc.ClassName = "vc";
                c = vc.CreateControl("span");
                c.ClassName = "vc_val";
                c.InnerText = Tr.Translate("undefined");
                c.Tooltip = c.InnerText;
                // The final class is vc_val_undef, since this assignment replaces the vc_val set
                // above.
                c.ClassName = "vc_val_undef";
                if (owner.UseAria)
                {
                    c.AddClass(FocusMarkerClass);
                    c.SetTabIndexAttribute(tabIndex++);
                    hint = hint + " " + Tr.Translate("Value ");
                    hint += c.InnerText;
                    c.Tooltip = hint;
                }
            }
            else
            {
                // The shared default cell info is used for every row whose value cell has no cell
                // info of its own.
                AlfaDataSetCellInfo defColInfo = new AlfaDataSetCellInfo(); // default col info
                for (int i = 0; i < ds.Count; i++)
                {
                    // Column 0 holds the caption and column 1 the value; other columns are
                    // ignored.
                    string caption = ds[i].GetString(0);
                    AlfaValue val = ds[i][1];

                    // Rows with an empty caption are skipped completely, so no div is created for
                    // them.
                    if (string.IsNullOrEmpty(caption))
                        continue;

                    vc = CreateControl("div");
                    vc.ClassName = "vc";
                    c = vc.CreateControl("span");
                    c.ClassName = "vc_cap";
                    c.InnerText = caption.CleanInvalidXmlChars();
                    // In ARIA mode each caption is focusable and takes the next tab number.
                    if (owner.UseAria)
                    {
                        c.SetTabIndexAttribute(tabIndex++);
                        c.AddClass(FocusMarkerClass);
                    }
                    vc.Controls.Add(CreateClearDiv());

                    GenericControl valueControl = null;

                    // Undefined values show the translated "undefined" and are the only case where
                    // valueControl is set for ARIA.
                    if (!val.Defined())
                    {
                        c = vc.CreateControl("span");
                        c.ClassName = "vc_val";
                        c.InnerText = Tr.Translate("undefined");
                        c.Tooltip = c.InnerText;
                        c.ClassName = "vc_val_undef";
                        if (owner.UseAria)
                            valueControl = c;
                    }
                    else
                    {
                        // Get col info as a cell info
                        AlfaDataSetCellInfo cinf = ds[i].GetCellInfo(1);
                        // A missing cell info falls back to the defaults, so later reads of
                        // SubType, ValueFormat and Data never see null.
                        if (cinf == null)
                            cinf = defColInfo;

                        AlfaDataSetColSubType dsType = cinf.SubType;
                        string dataValue = "";

                        // First turns the value into text by its type; the switch after it then
                        // picks how that text is shown.
                        switch (val.Type)
                        {
                            case AlfaValueType.Currency: // currency
                                {
                                    // A non-empty ValueFormat is used as a custom format;
                                    // otherwise N2 is used. Example: 1234.5 gives "1,234.50" under
                                    // an en-US culture.
                                    if (cinf.ValueFormat != "")
                                    {
                                        try
                                        {
                                            // An invalid format throws, and the empty catch leaves
                                            // dataValue as "".
                                            dataValue = ((AlfaRealValue)val).Datum.ToString(cinf.ValueFormat);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else
                                        dataValue = ((AlfaRealValue)val).Datum.ToString("N2");
                                    break;
                                }

                            // Dates and times share the format rule: a custom ValueFormat when
                            // set, and "" when that format throws.
                            case AlfaValueType.DateTime: // Datum
                            case AlfaValueType.Time: // tid
                                {
                                    if (!string.IsNullOrEmpty(cinf.ValueFormat))
                                    {
                                        DateTime alfaValue = ((AlfaDateTimeValue)val).Datum;
                                        try
                                        {
                                            dataValue = alfaValue.ToString(cinf.ValueFormat);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else
                                    {
                                        // Without a format, dates show the short date and times
                                        // the long time, both in the current culture.
                                        if (val.Type == AlfaValueType.DateTime)
                                            dataValue = ((AlfaDateTimeValue)val).Datum.ToShortDateString();
                                        if (val.Type == AlfaValueType.Time)
                                            dataValue = ((AlfaDateTimeValue)val).Datum.ToLongTimeString();
                                    }
                                    break;
                                }

                            case AlfaValueType.Reference: // referens
                                {
                                    dataValue = val.ToTranslatedString();
                                    break;
                                }

                            case AlfaValueType.Boolean: // boolean
                                {
                                    // bool.ToString gives "True" or "False", not translated text.
                                    dataValue = ((AlfaBoolValue)val).Datum.ToString();
                                    break;
                                }

                            case AlfaValueType.Bindata:
                                {
                                    // Binary data uses ToString, not the translated form the other
                                    // cases use.
                                    dataValue = val.ToString();
                                    break;
                                }

                            default:
                                {
                                    dataValue = val.ToTranslatedString();


                                    break;
                                }
                        }

                        // The cell subtype picks the display: a color swatch, an icon, or encoded
                        // text.
                        switch (dsType)
                        {
                            case AlfaDataSetColSubType.Color:
                                System.Drawing.Color color = System.Drawing.Color.Empty;
                                try
                                {
                                    // FromHtml accepts forms such as "#FF0000" or a color name;
                                    // invalid text throws and leaves Color.Empty, and then no
                                    // swatch is drawn.
                                    color = System.Drawing.ColorTranslator.FromHtml(dataValue);
                                }
                                catch
                                {
                                }

                                // The swatch is a 16x16 system icon whose background color is set
                                // to the value text.
                                if (color != System.Drawing.Color.Empty)
                                {
                                    GenericControl ic = vc.CreateControl("img");
                                    ic.Attributes["tabindex"] =  tabIndex++.ToString();
                                    string srcPath1 = AlfaRunTimeEnv.GetSystemIconFullPath("tr16x16.png");
                                    ic.Attributes["src"] = srcPath1;
                                    ic.Style["background-color"] = dataValue;
                                    ic.Style["width"] = "16px";
                                    ic.Style["height"] = "16px";
                                    ic.AddClass("vc_val");
                                }
                                break;

                            // The icon comes from the cell info's Data, not from the value, so
                            // every row sharing that cell info shows the same icon.
                            case AlfaDataSetColSubType.Icon:
                                {

                                    string iconPath = cinf.Data;
                                    AlfaIconType iconType = GetIconName(ref iconPath);
                                    AlfaIcon icon = owner.App.ModelSource.IconManager.GetIcon(iconPath, iconType);
                                    if (icon != null)
                                        if (icon.Image != null)
                                        {
                                            GenericControl ic = vc.CreateControl("img");
                                            ic.ClassName = "vc_img";
                                            ic.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(icon.Name, AlfaIconType.UserIcon);

                                            ic.Style["width"] = icon.Image.Width.ToString() + "px";
                                            ic.Style["height"] = icon.Image.Height.ToString() + "px";
                                        }
                                    break;
                                }

                            // Text values are encoded and then passed through
                            // ReplaceNewLinesWithHtmlBreaks, as in Create's plain value path.
                            default:
                                {
                                    c = vc.CreateControl("span");
                                    c.ClassName = "vc_val";
                                    dataValue = System.Net.WebUtility.HtmlEncode(dataValue);
                                    c.InnerHtml = Utils.ReplaceNewLinesWithHtmlBreaks(dataValue);
                                    c.Tooltip = c.InnerText;
                                    break;
                                }
                        }
                    }

                    // valueControl is set only in the undefined case, so defined values skip this
                    // step; the hint grows across rows here as in Create.
                    if (owner.UseAria && valueControl != null)
                    {
                        valueControl.AddClass(FocusMarkerClass);
                        valueControl.SetTabIndexAttribute(tabIndex++);
                        if (!string.IsNullOrEmpty(valueControl.InnerText))
                        {
                            hint = hint + " " + Tr.Translate("Value ");
                            hint += valueControl.InnerText;
                            valueControl.Tooltip = hint;
                        }
                    }
                }
            }
        }

    }
}
