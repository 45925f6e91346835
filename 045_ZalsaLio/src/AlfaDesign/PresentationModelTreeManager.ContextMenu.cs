/*
 * Builds the right-click menu for a node of the presentation-model design tree. It picks entries
 * by comparing the node with the tree's root fields and by testing its Tag, which is either a
 * string marker such as "Applications" or a model object such as a view, wizard or class settings.
 * The sections run one after another and all add to the same menu, so a node that matches several
 * tests gets all their entries in source order. Entries are gated by IsDesignMode,
 * IsDesignLightMode, the expand manager's developer flag and the object's own accessibility, so
 * lighter modes see fewer commands. Several sections return early, which ends the method and skips
 * every section below them, including the state entries at the end.
 */
#region Using Directives

using AlfaCore;

using QuanoLix;
using QuanoLix.Widgets;

using BellaTra;
using AlfaWin;
using PrideRen;

using System;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ADIF_Debugger;
using Microsoft.VisualBasic.FileIO;

#endregion

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Called with the menu to fill and the node that was right-clicked. The method never
        /// clears cMenu; it adds entries section by section, so the order of the sections below is
        /// the order in which entries are added. Entry texts pass through Tr.Translate, and each
        /// entry is bound to a handler method named without qualification.
        /// </summary>
        public override void FillObjectContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
        {
            // One separator entry, with "-" as both key and text, is created up front and passed
            // to AddEntry wherever a divider is wanted, so the same instance is added many times.
            // AddSeparator is the other way this method adds a divider.
            AlfaUniEntry seperator = new AlfaUniEntry("-", "-", null, false);
            // Shared holder for entries that need a key string or an extra event hookup. Each such
            // block assigns a new AlfaUniEntry before adding it, so no value carries from one
            // section to the next.
            AlfaUniEntry entry = null;

            // These two helpers run for every node before any type test, so their entries come
            // ahead of all the type-specific entries built below.
            CreateMultipleConfigMenu(cMenu, aNode);            
            CreateAssistantMenu(cMenu, aNode);


            // Both the "ContentAreas" marker and the "ObjectViewGroup" marker offer the two ways
            // to create a content area. "ObjectViewGroup" also matches the monitor-template test
            // further down, so in design mode such a node also gets "New Monitor Template...".
            if (aNode.Tag is string && ((string)aNode.Tag == "ContentAreas" || (string)aNode.Tag == "ObjectViewGroup"))
            {

                cMenu.Add(Tr.Translate("New Class-based Content Area..."), CmNewContentArea_ClassBased);
                cMenu.Add(Tr.Translate("New Non-Class-based Content Area..."), CmNewContentArea_NonClassBased);
                cMenu.AddEntry(seperator);

                // The report over all content areas is offered only in full design mode. It
                // follows the two creation entries and their divider, and has a divider of its
                // own.
                if (IsDesignMode)
                {
                    cMenu.Add(Tr.Translate("Content Areas Report..."), CmObjectViewsReport);
                    cMenu.AddEntry(seperator);
                }
                
            }
            else
            {
                // For any other node, GetContentArea decides whether the node belongs to a content
                // area. When it yields null, this whole block is skipped, so content-area, profile
                // and page entries never appear for that node.
                AlfaObjectViewDef objectView = GetContentArea(aNode);
                if (objectView != null)
                {
                    // Entries for the content-area node itself, as opposed to the profile and page
                    // nodes below it.
                    if (aNode.Tag is AlfaObjectViewDef)
                    {
                        // In design mode these entries are always shown. Outside it, the area must
                        // be non-private and at version V110. For example, a public area at any
                        // other version, outside design mode, gets only the designer and copy
                        // entries below.
                        if (IsDesignMode || (!((AlfaObjectDef)objectView).IsPrivate && objectView.Version == AlfaObjectViewDef.Versions.V110))
                        {
                            cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                            cMenu.AddSeparator();

                            // Button and content page creation share the gate with Show Usage, so
                            // all three entries appear or vanish together.
                            cMenu.Add(Tr.Translate("Create Button ..."), CmNewObjectViewButton);
                            cMenu.Add(Tr.Translate("Create New Content Page"), CmNewContentPage);
                            cMenu.AddSeparator();
                        }
                        // The designer and copy entries are offered in any mode.
                        // CeConfigureEnabler is passed as the designer entry's enabler, the same
                        // enabler used for "Configure Wizard...".
                        cMenu.Add(Tr.Translate("Open Content Area Designer..."), CmTestObjectView, CeConfigureEnabler);
                        cMenu.AddEntry(seperator);

                        cMenu.Add(Tr.Translate("New Custom Content Area as Copy..."), new ActionHandler(CmNewObjectViewAsCopy));
                        cMenu.AddSeparator();
                    }
                    
                    // Profile entries appear only in full design mode and only when
                    // IsViewEntryProfile recognises the node. The as-cast and null check also
                    // require the Tag to be an AlfaViewEntry that carries a Profile.
                    if (IsViewEntryProfile(aNode) && IsDesignMode)
                    {
                        AlfaViewEntry ve = aNode.Tag as AlfaViewEntry;
                        if (ve != null && ve.Profile != null)
                        {
                            GetContentArea(aNode);
                            // A property group can be created only when the profile node sits
                            // directly under the content-area node. Profile nodes deeper in the
                            // tree get just the property and copy entries.
                            if (aNode.Parent.Tag is AlfaObjectViewDef)
                                cMenu.Add(Tr.Translate("New Property Group"), CmNewProfileGroup);
                            cMenu.Add(Tr.Translate("New Property"), CmNewProfileProperty);
                            cMenu.Add(Tr.Translate("Copy Attribute Section"), new ActionHandler(CmCopyProfile));                        
                        }
                    }
                    
                    // Page nodes are AlfaViewEntry tags with IsPage set. Their entries have no
                    // mode gate, unlike the profile entries above.
                    AlfaViewEntry viewEntry = aNode.Tag as AlfaViewEntry;
                    if (viewEntry != null && viewEntry.IsPage)
                    {
                        // The parent's Tag is a content area only when the page hangs directly
                        // under it. When it does not, the property group, indicator and evaluation
                        // items are left out, but the item entries after this block still appear.
                        AlfaObjectViewDef contentArea = aNode.Parent.Tag as AlfaObjectViewDef;
                        if (contentArea != null )
                        {

                            // Property group items are offered only when the owning content area
                            // has a non-blank ClassName. A ClassName that is null, empty or only
                            // spaces, such as " ", skips this entry while the indicator and
                            // evaluation items remain.
                            if (!string.IsNullOrWhiteSpace(contentArea.ClassName))
                            {
                                cMenu.Add(Tr.Translate(AlfaUIControlTexts.AddPropertyGroupItem), CmAddContentPropertyGroup);
                            }
                            cMenu.Add(Tr.Translate("Add Indicator Item"), CmAddIndicator);

                            cMenu.Add(Tr.Translate("Add Evaluation Item"), CmAddEvaluationType);
                        }
                        // These six item kinds are offered on every page node, whatever its parent
                        // is, and a separator closes the page group.
                        cMenu.Add(Tr.Translate(AlfaUIControlTexts.AddGraphicViewItem), CmAddGraphicView);
                        cMenu.Add(Tr.Translate("Add Report Item"), CmAddReport);
                        cMenu.Add(Tr.Translate("Add Data Workbench Item"), CmAddDataWorkbench);
                        cMenu.Add(Tr.Translate("Add Content Area Item"), CmAddContentAreaItem);
                        cMenu.Add(Tr.Translate("Add Categorized Visual Item"), CmAddCategorizedVisualItemView);
                        cMenu.Add(Tr.Translate(AlfaUIControlTexts.AddBusinessFunctionItem), CmAddBusinessFunctionItem);

                        cMenu.AddSeparator();
                    }
                }
            }

            // Environment-level tools on the AlfaAppEnvDef node. Both blocks below require full
            // design mode, so outside it this node gets nothing from this section.
            if (aNode.Tag is AlfaAppEnvDef)
            {
                if (IsDesignMode)
                {
                    // The AlfaUniEntry form is used where an entry gets a fixed key string, such
                    // as "loadMenu". The handler is attached through the Handler event rather than
                    // passed to Add.
                    entry = new AlfaUniEntry("loadMenu", Tr.Translate("Read from File..."), null, false);
                    entry.Handler += CmReadFromFile;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("mergeMenu", Tr.Translate("Merge from File(s)..."), null, false);
                    entry.Handler += CmMergeFromFiles;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("saveChangesMenu", Tr.Translate("Save Changes for Date..."), null, false);
                    entry.Handler += CmSaveChangesByDate;
                    cMenu.AddEntry(entry);

                    // "Analyze Views..." closes the file tools group. The shared separator then
                    // divides it from the translation and documentation group.
                    entry = new AlfaUniEntry("analyzeViews", Tr.Translate("Analyze Views..."), null, false);
                    entry.Handler += CmAnalyzeViews;
                    cMenu.AddEntry(entry);

                    cMenu.AddEntry(seperator);
                }                

                if (IsDesignMode)
                {
                    // The translation entry stands alone between separators. The five
                    // documentation entries that follow form one group, closed by AddSeparator.
                    entry = new AlfaUniEntry("translateXmlObject", Tr.Translate("Translate XML Object..."), null, false);
                    entry.Handler += CmTranslateXmlObject;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);

                    entry = new AlfaUniEntry("explHtmlDocMenu", Tr.Translate("Explorer Documentation..."), null, false);
                    entry.Handler += CmExplorerHtmlDoc;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("edtHtmlDocMenu", Tr.Translate("Edit Views Documentation..."), null, false);
                    entry.Handler += CmEditViewHtmlDoc;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("gvHtmlDocMenu", Tr.Translate("Graphic Views Documentation..."), null, false);
                    entry.Handler += CmGraphicViewHtmlDoc;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("presentationHtmlDocMenu", Tr.Translate("Presentation Object Documentation..."), null, false);
                    entry.Handler += CmPresentationHtmlDoc;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("stateMonitorHtmlDocMenu", Tr.Translate("Monitor Documentation..."), null, false);
                    entry.Handler += CmStateMonitorsHtmlDoc;
                    cMenu.AddEntry(entry);

                    cMenu.AddSeparator();
                }
            }

            // Applications menu
            if (aNode.Tag is string && (string)aNode.Tag == "Applications")
            {
                // Outside design mode, an "Applications" node gets nothing more: the return ends
                // the method before any later section runs.
                if (IsDesignMode == false)
                {
                    return;
                }

                // Application creation comes first, then five bulk delete entries for explorers,
                // workspaces, views, editors and presentation objects. No divider closes this
                // group.
                entry = new AlfaUniEntry("newAppMenu", Tr.Translate("New Application..."), null, false);
                entry.Handler += CmNewApplication;
                cMenu.AddEntry(entry);
                cMenu.AddEntry(seperator);

                entry = new AlfaUniEntry("deleteExplorersMenu", Tr.Translate("Delete Explorers..."), null, false);
                entry.Handler += CmDeleteExplorers;
                cMenu.AddEntry(entry);

                entry = new AlfaUniEntry("deleteWorkSpacesMenu", Tr.Translate("Delete Workspaces..."), null, false);
                entry.Handler += CmDeleteWorkSpaces;
                cMenu.AddEntry(entry);

                entry = new AlfaUniEntry("deleteViews", Tr.Translate("Delete Views..."), null, false);
                entry.Handler += CmDeleteViews;
                cMenu.AddEntry(entry);

                entry = new AlfaUniEntry("deleteEditors", Tr.Translate("Delete Editors..."), null, false);
                entry.Handler += CmDeleteEditors;
                cMenu.AddEntry(entry);

                entry = new AlfaUniEntry("deletePresentationObject", Tr.Translate("Delete Presentation Objects..."), null, false);
                entry.Handler += CmDeletePresentationObjects;
                cMenu.AddEntry(entry);
            }

            // Edit Views menu
            if (aNode == editViewRoot || (aNode.Tag is string && aNode.Tag.ToString() == "GROUP"))
            {
                // The edit-view root and the "GROUP" marker nodes get edit dialog creation, the
                // custom editor flag command and ADIF assistant creation, all in full design mode
                // only.
                if (IsDesignMode)
                {
                    entry = new AlfaUniEntry("newEditMenu", Tr.Translate("New Edit Dialog..."), null, false);
                    entry.Handler += CmNewEditView;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("setAddCustomEditor", Tr.Translate("Set Custom Editor to True..."), null, false);
                    entry.Handler += CmSetAddCustomEditorToEditors;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);

                    // The assistant entry uses the plain Add form without a key and sits between
                    // two shared separators.
                    cMenu.Add(Tr.Translate("New ADIF Assistant"), CmNewAdifAssistant);

                    cMenu.AddEntry(seperator);
                }
            }


            #region To go Custom Editors
            // Equals on the Tag compares string content, so any string with this text matches.
            // Both design and design-light modes see the three custom editor commands.
            if (aNode.Tag is string && aNode.Tag.Equals("CustomEditors"))
            {
                if (IsDesignMode || IsDesignLightMode)
                {
                    cMenu.Add(Tr.Translate("Generate Custom Editor"), CmGenerateCustomEditor);
                    cMenu.Add(Tr.Translate("New Custom Editor..."), CmNewCustomEditor);
                    cMenu.Add(Tr.Translate("Delete Custom Editors..."), CmDeleteCustomEditors);
                    cMenu.AddSeparator();
                }
            }
            #endregion

            #region Class Settings menu

            // class settings
            if (aNode == classSettingsRoot)
            {
                // The class settings root is matched by node identity, not by Tag. It gets
                // creation, the two bulk searchable-flag commands and the class buttons report,
                // with no mode gate.
                entry = new AlfaUniEntry("newClassSettingsMenu", Tr.Translate("New Class Settings..."), null, false);
                entry.Handler += CmNewClassSettings;
                cMenu.AddEntry(entry);
                cMenu.AddEntry(seperator);

                entry = new AlfaUniEntry("searchableTrueClassSettingsMenu", Tr.Translate("Set Searchable Attribute as 'True' for All Public Class Settings"), null, false);
                entry.Handler += CmSearchableTrueClassSettings;
                cMenu.AddEntry(entry);

                entry = new AlfaUniEntry("searchableFalseClassSettingsMenu", Tr.Translate("Set Searchable Attribute as 'False' for All Public Class Settings"), null, false);
                entry.Handler += CmSearchableFalseClassSettings;
                cMenu.AddEntry(entry);
                cMenu.AddEntry(seperator);

                entry = new AlfaUniEntry("anClassButtonReport", Tr.Translate("Get Class Buttons Report"), null, false);
                entry.Handler += SaveClassUsageReport;
                cMenu.AddEntry(entry);
                cMenu.AddEntry(seperator);
            }

            // Tag is typed object, so == here is reference comparison. The node matches only if
            // its Tag is the very object held in CLASS_SETTINGS_PROPERTIES_TAG, not just an equal
            // value.
            if (CLASS_SETTINGS_PROPERTIES_TAG == aNode.Tag)
            {

                // The parent node's Tag supplies the class settings. Outside design mode that Tag
                // must be an AlfaClassSettings, because its IsPrivate flag is read. In design mode
                // the short-circuit || never reads it.
                AlfaClassSettings classSettings = aNode.Parent.Tag as AlfaClassSettings;
                if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                {
                    cMenu.Add(Tr.Translate("Modify Property Behavior"), CmCreateClassPropSettings);
                    cMenu.AddEntry(seperator);
                }
            }

            // Same reference test, against the calculated-properties marker, with the same
            // parent-based gate as the properties node above.
            if (CLASS_SETTINGS_CALCULATED_PROPERTIES_TAG == aNode.Tag)
            {

                AlfaClassSettings classSettings = aNode.Parent.Tag as AlfaClassSettings;

                if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                {
                    cMenu.Add(Tr.Translate("Modify Calculated Property Behavior"), CmCreateClassCalculatetPropSettings);
                    cMenu.AddEntry(seperator);
                }
            }

            // The property group, extension report and content repository arrays all take their
            // class settings from the direct parent node, not through GetClassSettings.
            if (aNode.Tag is AlfaClassPropGroupsArray)
            {
                AlfaClassSettings classSettings = aNode.Parent.Tag as AlfaClassSettings;
                if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                {
                    cMenu.Add(Tr.Translate("Modify Property Group Behavior"), CmCreateClassPropGroup);
                    cMenu.AddEntry(seperator);
                }
            }

            if (aNode.Tag is AlfaClassExtReportSettingsArray)
            {
                AlfaClassSettings classSettings = aNode.Parent.Tag as AlfaClassSettings;
                if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                {
                    cMenu.Add(Tr.Translate("Modify Report Behavior"), CmCreateClassExtReportSettings);
                    cMenu.AddEntry(seperator);
                }
            }

            // IsContentRepositoryEntryArray decides whether this node holds content repository
            // entries. The gate then follows the same parent-based privacy rule.
            if (IsContentRepositoryEntryArray(aNode))
            {
                AlfaClassSettings classSettings = aNode.Parent.Tag as AlfaClassSettings;
                if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                {
                    // Settings whose ClassName is "ALFA_GLOBAL_CLASS_SETTINGS" get no property
                    // group item. The graphic view, report, data workbench and categorized visual
                    // items are still offered.
                    if((aNode.Parent.Tag as AlfaClassSettings).ClassName != "ALFA_GLOBAL_CLASS_SETTINGS")
                        cMenu.Add(Tr.Translate(AlfaUIControlTexts.AddPropertyGroupItem), CmAddSystemContentRepoPropertyGroup);
                    cMenu.Add(Tr.Translate(AlfaUIControlTexts.AddGraphicViewItem), CmAddSystemContentRepoGraphicView);

                    cMenu.Add(Tr.Translate("Add Report Item"), CmAddSystemContentRepoReport);
                    cMenu.Add(Tr.Translate("Add Data Workbench Item"), CmAddSystemRepoDataWorkbench);

                    cMenu.Add(Tr.Translate("Add Categorized Visual Item"), CmAddSystemContentRepoCategorizedVisualItem);
                    cMenu.AddEntry(seperator);
                }
            }

            // From here on, class settings are found with GetClassSettings. A null result
            // suppresses the entry even in design mode, unlike the parent-based checks above.
            if (aNode.Tag is ClassOperSettingsArray)
            {
                AlfaClassSettings classSettings = GetClassSettings(aNode);
                if (classSettings != null)
                {
                    if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                    {
                        cMenu.Add(Tr.Translate("Modify Class Operation Behavior"), CmCreateClassOperSettings);
                        cMenu.AddEntry(seperator);
                    }
                }
            }
            // The presentation object and editor arrays below repeat the same lookup, null check
            // and gate, each adding one "Modify ... Behavior" entry and a separator.
            if (aNode.Tag is ClassPOSettingsArray)
            {
                AlfaClassSettings classSettings = GetClassSettings(aNode);
                if (classSettings != null)
                {
                    if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                    {
                        cMenu.Add(Tr.Translate("Modify Presentation Object Behavior"), CmCreatePOSettings);
                        cMenu.AddEntry(seperator);
                    }
                }
            }
            if (aNode.Tag is ClassEditorSettingsArray)
            {
                AlfaClassSettings classSettings = GetClassSettings(aNode);
                if (classSettings != null)
                {
                    if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                    {
                        cMenu.Add(Tr.Translate("Modify Editor Behavior"), CmCreateEditorSettings);
                        cMenu.AddEntry(seperator);
                    }
                }
            }
            // The else-if chain that follows hangs on this test only. The report array branch, the
            // view array branch and the final else run only when the Tag is not a
            // ClassCustomEditorSettingsArray. The operation, presentation object and editor array
            // tests above stay independent of this chain.
            if (aNode.Tag is ClassCustomEditorSettingsArray)
            {
                AlfaClassSettings classSettings = GetClassSettings(aNode);
                if (classSettings != null)
                {
                    if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                    {
                        cMenu.Add(Tr.Translate("Modify Custom Editor Behavior"), CmCreateCustomEditorSettings);
                        cMenu.AddEntry(seperator);
                    }
                }
            }

            #region ClassReportSettings
            else if (aNode.Tag is ClassReportSettingsArray)
            {
                // Report settings arrays use the same lookup and gate as the arrays above and add
                // one entry.
                AlfaClassSettings classSettings = GetClassSettings(aNode);
                if (classSettings != null)
                {
                    if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                    {
                        cMenu.Add(Tr.Translate("Modify Report Behavior"), CmCreateReportSettings);
                        cMenu.AddEntry(seperator);
                    }
                }
            }
            #endregion

            #region ClassViewSettings
            else if (aNode.Tag is ClassViewSettingsArray)
            {
                // Graphic view settings arrays follow the same pattern with their own handler.
                AlfaClassSettings classSettings = GetClassSettings(aNode);
                if (classSettings != null)
                {
                    if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                    {
                        cMenu.Add(Tr.Translate("Modify Graphic View Behavior"), CmCreateViewSettings);
                        cMenu.AddEntry(seperator);
                    }
                }
            }

            else
            {
                #region ClassReportSettings

                // Single settings entries are handled here. A report, editor, custom editor or
                // graphic view entry offers control behavior only when its named definition is
                // found. It offers presentation object behavior only when that definition has at
                // least one presentation object. For example, a report whose ViewDef has zero
                // presentation objects gets just "Modify Control Behavior". No separator follows
                // these entries.
                ClassReportSettings classReportSetting = aNode.Tag as ClassReportSettings;
                if (classReportSetting != null)
                {
                    AlfaClassSettings classSettings = GetClassSettings(aNode);
                    if (classSettings != null)
                    {
                        if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                        {
                            // The report is looked up by the settings entry's Name. A missing
                            // report, or one without a ViewDef, leaves the menu unchanged for this
                            // node.
                            AlfaReport report = ms.ReportManager.GetReport(classReportSetting.Name);

                            if (report != null && report.ViewDef != null)
                            {
                                cMenu.Add(Tr.Translate("Modify Control Behavior"), CmCreateViewControlSettings);
                                if (report.ViewDef.PresentationObjects.Count > 0)
                                {
                                    cMenu.Add(Tr.Translate("Modify Presentation Object Behavior"), CmCreateViewPOSettings);
                                }
                            }
                        }
                    }
                }
                #endregion

                #region MyRegion
                else
                {
                    ClassEditorSettings classEditorSetting = aNode.Tag as ClassEditorSettings;
                    if (classEditorSetting != null)
                    {
                        AlfaClassSettings classSettings = GetClassSettings(aNode);
                        if (classSettings != null)
                        {
                            if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                            {
                                // Edit views, custom editors and graphic views are each fetched
                                // from VM by name with their own lookup. All of them, like
                                // reports, share the same two handlers.
                                AlfaViewDef editView = VM.GetEditViewDef(classEditorSetting.Name);
                                if (editView != null)
                                {
                                    cMenu.Add(Tr.Translate("Modify Control Behavior"), CmCreateViewControlSettings);
                                    if (editView.PresentationObjects.Count > 0)
                                    {
                                        cMenu.Add(Tr.Translate("Modify Presentation Object Behavior"), CmCreateViewPOSettings);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        ClassCustomEditorSettings classCustomEditorSetting = aNode.Tag as ClassCustomEditorSettings;
                        if (classCustomEditorSetting != null)
                        {
                            AlfaClassSettings classSettings = GetClassSettings(aNode);
                            if (classSettings != null)
                            {
                                if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                                {
                                    // Custom editor definitions follow the same two-entry rule:
                                    // control behavior when found, presentation object behavior
                                    // when it has any presentation objects.
                                    AlfaViewDef customEditor = VM.GetCustomEditorDef(classCustomEditorSetting.Name);
                                    if (customEditor != null)
                                    {
                                        cMenu.Add(Tr.Translate("Modify Control Behavior"), CmCreateViewControlSettings);
                                        if (customEditor.PresentationObjects.Count > 0)
                                        {
                                            cMenu.Add(Tr.Translate("Modify Presentation Object Behavior"), CmCreateViewPOSettings);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            ClassViewSettings classViewSetting = aNode.Tag as ClassViewSettings;
                            if (classViewSetting != null)
                            {
                                AlfaClassSettings classSettings = GetClassSettings(aNode);
                                if (classSettings != null)
                                {
                                    if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                                    {
                                        // Graphic view definitions follow the same two-entry rule.
                                        AlfaViewDef graphicView = VM.GetGraphicViewDef(classViewSetting.Name);
                                        if (graphicView != null)
                                        {
                                            cMenu.Add(Tr.Translate("Modify Control Behavior"), CmCreateViewControlSettings);
                                            if (graphicView.PresentationObjects.Count > 0)
                                            {
                                                cMenu.Add(Tr.Translate("Modify Presentation Object Behavior"), CmCreateViewPOSettings);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (aNode.Tag is ClassPOSettings)
                            {
                                // Individual presentation object settings offer editing a button
                                // and deleting several entries at once, under the usual lookup and
                                // gate.
                                AlfaClassSettings classSettings = GetClassSettings(aNode);
                                if (classSettings != null)
                                {
                                    if (IsDesignMode || !((AlfaObjectDef)classSettings).IsPrivate)
                                    {
                                        cMenu.Add(Tr.Translate("Modify Button"), CmCreatePOButtonSettings);
                                        cMenu.Add(Tr.Translate("Delete Multiple Entries"), CmDeleteMultiplePOButtonSettings);
                                        cMenu.AddEntry(seperator);
                                    }
                                }
                            }
                            else if(aNode.Tag is QuanoLix.ClassContentAreaSettingsArrays)
                            {
                                // Content area settings differ from the branches above. In design
                                // mode the entries appear even when GetClassSettings returns null;
                                // outside it, the class settings must exist and be non-private.
                                AlfaClassSettings classSettings = GetClassSettings(aNode);
                                if (IsDesignMode || (classSettings != null && !((AlfaObjectDef)classSettings).IsPrivate))
                                {
                                    cMenu.Add(Tr.Translate("Modify Content Area"), CmCreateContentAreaSettings);
                                    cMenu.AddEntry(seperator);
                                }
                            }
                            else if(aNode.Tag is QuanoLix.ClassContentAreaSettings)
                            {
                                // Single content area settings offer page settings and the area's
                                // buttons, under the same null-tolerant gate.
                                AlfaClassSettings classSettings = GetClassSettings(aNode);
                                if (IsDesignMode || (classSettings != null && !((AlfaObjectDef)classSettings).IsPrivate))
                                {
                                    cMenu.Add(Tr.Translate("Modify Content Page"), CmCreateContentPageSettings);
                                    cMenu.Add(Tr.Translate("Modify Content Area Buttons"), CmModifyContentAreaButton);
                                    cMenu.AddEntry(seperator);
                                }
                            }
                            else if(aNode.Tag is QuanoLix.ClassContentPageSettings)
                            {
                                // Content page settings offer item settings, under the same
                                // null-tolerant gate.
                                AlfaClassSettings classSettings = GetClassSettings(aNode);
                                if (IsDesignMode || (classSettings != null && !((AlfaObjectDef)classSettings).IsPrivate))
                                {
                                    cMenu.Add(Tr.Translate("Modify Content Item"), CmCreateContentItemSettings);
                                    cMenu.AddEntry(seperator);
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            #endregion

            #region View Scheme menu

            // view scheme root
            if (aNode == viewSchemeRoot)
            {
                // View scheme creation on the scheme root needs design or design-light mode.
                if (IsDesignMode || IsDesignLightMode)
                {
                    cMenu.Add(Tr.Translate("New View Scheme..."), CmNewViewScheme);
                    cMenu.AddEntry(seperator);
                }
            }
            
            // selector root
            if (aNode == selectorRoot)
            {
                #region CombinedSelectors
                // The selector root offers selector creation with no mode gate.
                cMenu.Add(Tr.Translate("New Selector..."), CmNewSelector);                
                cMenu.AddSeparator();
                #endregion
            }

            // selector
            if (aNode.Tag is AlfaSelectorDef)
            {
                // Class entries can be added to a selector when the expand manager reports a
                // developer, or when the selector is public. The selector section further down
                // adds usage and review entries to the same node.
                AlfaSelectorDef sDef = (AlfaSelectorDef)aNode.Tag;
                if (ms.ExpandManager.IsDeveloper || sDef.IsPublic)
                {
                    cMenu.Add(Tr.Translate("New Class Entry..."), CmNewSelectorClassEntry);
                    cMenu.AddSeparator();
                }
            }
            #endregion

            // presentation
            if (aNode.Tag is string && (string)aNode.Tag == "PresentationObjects")
            {
                // As with applications, a "PresentationObjects" node outside design mode ends the
                // method here.
                if (IsDesignMode == false)
                {
                    return;
                }

                entry = new AlfaUniEntry("newPresentationMenu", Tr.Translate("New Presentation Object..."), null, false);
                entry.Handler += CmNewPresentationObject;
                cMenu.AddEntry(entry);
                cMenu.AddEntry(seperator);
            }

            // A presentation group node gets creation, Save As, paste and the base class's
            // navigation entries, then returns. No later section can add to its menu.
            if (aNode.Tag is string && (string)aNode.Tag == "PresentationGroup")
            {
                if (IsDesignMode == false)
                {
                    return;
                }

                entry = new AlfaUniEntry("newPresentationMenu", Tr.Translate("New Presentation Object..."), null, false);
                entry.Handler += CmNewPresentationObject;
                cMenu.AddEntry(entry);
                cMenu.AddEntry(seperator);

                entry = new AlfaUniEntry("saveMenu", Tr.Translate("Save As..."), null, false);
                entry.Handler += CmSaveAs;
                cMenu.AddEntry(entry);

                // Add paste 
                entry = AlfaMenuManager.CreatePasteEntry();
                // The paste entry comes from AlfaMenuManager rather than from a new AlfaUniEntry.
                // Both a handler and the CePaste enabler are attached to it.
                entry.Handler += CmPaste;
                entry.Enabler += CePaste;
                cMenu.AddEntry(entry);

                // Add Navigate Menu
                base.AddNavigationMenu(cMenu);
                return;
            }

            #region Widget
            // The widget root offers two widget kinds with no mode gate.
            if (aNode == widgetRoot)
            {
                cMenu.Add(Tr.Translate("New Briritor Widget.."), CmNewBriritorWidget);
                cMenu.Add(Tr.Translate("New Adaptive Card Widget.."), CmNewAdaptiveCardWidget);
                cMenu.AddSeparator();
            }

            AlfaWidget aWidget = aNode.Tag as AlfaWidget;
            if(aWidget != null)
            {
                // Rescanning variables applies only to widgets whose Type is Card. Other widget
                // types add nothing here.
                if(aWidget.Type == AlfaWidget.Types.Card)
                {
                    cMenu.Add(Tr.Translate("Rescan Adaptive Card Variables.."), CmRescanWidgetItems);
                    cMenu.AddSeparator();
                }
            }
            #endregion

            #region Conditions Menu
            // Condition creation is offered on the condition root or a "ConditionGroup" marker,
            // with no mode gate; actions below follow the same pattern.
            if (aNode == conditionRoot || (aNode.Tag is string && (string)aNode.Tag == "ConditionGroup"))
            {
                cMenu.Add(Tr.Translate("New Condition..."), CmNewCondition);
                cMenu.AddSeparator();
            }
            #endregion

            #region Actions Menu
            if (aNode == actionRoot || (aNode.Tag is string && (string)aNode.Tag == "ActionGroup"))
            {
                cMenu.Add(Tr.Translate("New Action..."), CmNewAction);
                cMenu.AddSeparator();
            }
            #endregion

            #region Widget Menu
            // A view definition of type Widget gets usage and edit entries and then returns. A
            // node tagged directly with such a view therefore never reaches the general view
            // section below.
            AlfaViewDef aWidgetView = aNode.Tag as AlfaViewDef;
            if (aWidgetView != null && aWidgetView.Type == AlfaViewDef.Types.Widget)
            {
                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                cMenu.AddSeparator();

                entry = new AlfaUniEntry("EditWidget", Tr.Translate("Edit Widget..."), null, false);
                entry.Handler += CmEditWidget;
                cMenu.AddEntry(entry);
                cMenu.AddEntry(seperator);

                return;
            }
            #endregion

            #region GuidedDataView
            // Guided data view creation is offered on its root or group marker, with no mode gate.
            if (aNode == guidedDataViewRoot || (aNode.Tag is string && (string)aNode.Tag == "GuidedDataViewGroup"))
            {
                cMenu.Add(Tr.Translate("New Guided Data View..."), CmNewGuidedDataView);                
                cMenu.AddSeparator();
            }

            if (aNode.Tag is AlfaXmlObject)
            {
                // XML objects get no entries at all unless design or design-light mode is on. The
                // return also ends the method for this node.
                if (!IsDesignMode && !IsDesignLightMode)
                    return;
                AlfaXmlObject xmlObject = aNode.Tag as AlfaXmlObject;

                // Template editing, XSD generation and server-variable testing are full design
                // mode only.
                if (IsDesignMode)
                {
                    cMenu.Add(Tr.Translate("Edit XML Template..."), CmEditXmlTemplate);
                    cMenu.Add(Tr.Translate("Generate XSD from XML Template..."), CmGenerateXsdFromXmlTemplate);
                    cMenu.Add(Tr.Translate("Test Apply Server Variables..."), CmApplyServerVars);
                }

                // Editing the XML needs design mode or a non-private object. The reset-to-defaults
                // entry additionally needs an XmlTemplate other than the empty string.
                if (IsDesignMode || !((AlfaObjectDef)xmlObject).IsPrivate)
                {
                    cMenu.Add(Tr.Translate("Edit XML..."), CmEditXml);
                    if (((AlfaXmlObject)aNode.Tag).XmlTemplate != "")
                    {
                        cMenu.Add(Tr.Translate("Replace Configuration with Default Values..."), CmSetFromXmlTemplate);
                    }
                    cMenu.AddSeparator();
                }

                if (IsDesignMode)
                {
                    // Copying an XML object is full design mode only. It comes after the
                    // separator, so no divider follows it.
                    cMenu.Add(Tr.Translate("New XML Object as Copy..."), new ActionHandler(CmNewXMLObjectAsCopy));
                }
            }

            if (aNode.Tag is string)
            {
                // XML object creation is offered on the root and group markers. Solution manager
                // nodes below offer it too, with the same key "newXmlObject".
                if ((string)aNode.Tag == "XmlObjects" || (string)aNode.Tag == "XmlObjectGroup")
                {
                    if (IsDesignMode)
                    {
                        entry = new AlfaUniEntry("newXmlObject", Tr.Translate("New XML Object..."), null, false);
                        entry.Handler += CmNewXmlObject;
                        cMenu.AddEntry(entry);
                        cMenu.AddEntry(seperator);
                    }
                }
            }

            if (aNode.Tag is AlfaSolutionManagerDef)
            {
                if (IsDesignMode)
                {
                    entry = new AlfaUniEntry("newXmlObject", Tr.Translate("New XML Object..."), null, false);
                    entry.Handler += CmNewXmlObject;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);
                }
            }
            #endregion

            #region Text Template Menu
            // Text template creation on its root or group marker needs design or design-light
            // mode.
            if (aNode.Tag is string)
            {
                if ((string)aNode.Tag == "TextTemplates" || (string)aNode.Tag == "TextTemplateGroup")
                {
                    if (IsDesignMode || IsDesignLightMode)
                    {
                        entry = new AlfaUniEntry("newTextTemplate", Tr.Translate("New Text Template"), null, false);
                        entry.Handler += CmNewTextTemplate;
                        cMenu.AddEntry(entry);
                        cMenu.AddEntry(seperator);
                    }
                }
            }
            #endregion

            #region Icons
            // In the icon gallery, small and large icon editing are open to any mode. Free icons,
            // original images and SVG images need design or design-light mode. Icon group creation
            // comes last, with a separator.
            if (aNode.Tag is string && (string)aNode.Tag == "Icon Gallery")
            {
                entry = new AlfaUniEntry("EditIcons", Tr.Translate("Edit Icons (22x22)"), null, false);
                entry.Handler += CmEditIcons;
                cMenu.AddEntry(entry);

                entry = new AlfaUniEntry("EditLargeIcons", Tr.Translate("Edit Large Icons (30x30)"), null, false);
                entry.Handler += CmEditLargeIcons;
                cMenu.AddEntry(entry);


                if (IsDesignMode || IsDesignLightMode)
                {
                    entry = new AlfaUniEntry("EditFreeIcons", Tr.Translate("Edit Free Icons (any size)"), null, false);
                    entry.Handler += CmEditFreeIcons;
                    cMenu.AddEntry(entry);
                }
                

                if (IsDesignMode || IsDesignLightMode)
                {
                    entry = new AlfaUniEntry("EditOriginalImages", Tr.Translate("Edit Original Images (any size)"), null, false);
                    entry.Handler += CmEditOriginalImages;
                    cMenu.AddEntry(entry);
                    cMenu.Add(Tr.Translate("Edit SVG Images"), CmEditSVGImages);
                }
                

                entry = new AlfaUniEntry("newIconGroup", Tr.Translate("New Icon Group"), null, false);
                entry.Handler += CmNewIconGroupDef;
                cMenu.AddEntry(entry);
                cMenu.AddEntry(seperator);
            }
            #endregion

            #region Guis
            // Wizard creation on the wizard root or a "WizardGroup" marker needs design or
            // design-light mode.
            if (aNode == wizardRoot || (aNode.Tag is string && (string)aNode.Tag == "WizardGroup"))
            {
                if (IsDesignMode || IsDesignLightMode)
                {
                    entry = new AlfaUniEntry("newWizard", Tr.Translate("New Wizard..."), null, false);
                    entry.Handler += CmNewWizard;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);
                }
            }
            #endregion

            #region Styles
            if (aNode == styleRoot)
            {
                // GUI scheme creation is allowed in full design mode, or in design-light mode when
                // the expand manager's IsExpand flag is false.
                if (IsDesignMode || (IsDesignLightMode && !ms.ExpandManager.IsExpand))
                {
                    entry = new AlfaUniEntry("newGUIScheme", Tr.Translate("Add New GUI Scheme"), null, false);
                    entry.Handler += CmCreateGuiScheme;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);
                }
            }
            #endregion

            // On a wizard node, usage is offered to all. Step creation, configure, reset and
            // secondary view need full design mode, or design-light mode with a non-private
            // wizard. Copying depends on bEnableCreateAsCopy alone.
            if (aNode.Tag is AlfaWizardDef)
            {
                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                cMenu.AddSeparator();

                if (IsDesignMode || (IsDesignLightMode && !((AlfaObjectDef)((AlfaWizardDef)aNode.Tag)).IsPrivate))
                {
                    entry = new AlfaUniEntry("newWizardView", Tr.Translate("New Wizard Step..."), null, false);
                    entry.Handler += CmNewWizardStep;
                    cMenu.AddEntry(entry);
                }

                if (bEnableCreateAsCopy)
                {
                    entry = new AlfaUniEntry("createAsCopyWizard", Tr.Translate("New Wizard as Copy..."), null, false);
                    entry.Handler += CmNewWizardAsCopy;
                    cMenu.AddEntry(entry);
                }

                if (IsDesignMode || (IsDesignLightMode && !((AlfaObjectDef)((AlfaWizardDef)aNode.Tag)).IsPrivate))
                {
                    // CeConfigureEnabler is passed as the configure entry's enabler, the same
                    // enabler used for the content-area designer.
                    cMenu.Add(Tr.Translate("Configure Wizard..."), CmConfigureWizard, CeConfigureEnabler);
                    cMenu.Add(Tr.Translate("Reset Wizard Configuration..."), CmResetWizardConfiguration);
                }

                cMenu.AddEntry(seperator);

                // The secondary view entry repeats the wizard gate and sits between two
                // separators. When the gate fails, the two separators are added back to back.
                if (IsDesignMode || (IsDesignLightMode && !((AlfaObjectDef)((AlfaWizardDef)aNode.Tag)).IsPrivate))
                    cMenu.Add(Tr.Translate("Add Secondary View"), CmAddSecondaryView);
                cMenu.AddEntry(seperator);
            }

            if (aNode.Tag is AlfaWizardStep)
            {
                // Step, action, check and condition nodes are gated on the owning wizard.
                // GetWizardNode returns a node whose Tag is cast directly to AlfaWizardDef, so
                // outside full design mode that node must carry the wizard for the privacy test.
                TreeNode node = GetWizardNode(aNode);
                if (IsDesignMode || (IsDesignLightMode && !((AlfaObjectDef)((AlfaWizardDef)node.Tag)).IsPrivate))
                {
                    // Sub-steps reuse CmNewWizardStep, the same handler as top-level steps. The
                    // handler, not the menu, must tell the two cases apart.
                    entry = new AlfaUniEntry("newWizardView", Tr.Translate("New Wizard Sub-Step..."), null, false);
                    entry.Handler += CmNewWizardStep;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("editWizatdStepHeaderXml", Tr.Translate("Edit Wizard Step Header..."), null, false);
                    entry.Handler += CmWizardStepHeaderXmlEdit;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);

                    cMenu.Add(Tr.Translate("Add Secondary View"), CmAddSecondaryView);
                    cMenu.AddEntry(seperator);
                }
            }

            if (aNode.Tag is AlfaWizardActionArray)
            {
                AlfaWizardActionArray actArray = (AlfaWizardActionArray)aNode.Tag;
                TreeNode node = GetWizardNode(aNode);
                if (IsDesignMode || (IsDesignLightMode && !((AlfaObjectDef)((AlfaWizardDef)node.Tag)).IsPrivate))
                {
                    // The action array's EventType picks which creation entry appears: entered,
                    // exited or canceled step. For any other event type no entry is added, but the
                    // separator still is.
                    switch (actArray.EventType)
                    {
                        case WizardActionEventType.StepEntered:
                            entry = new AlfaUniEntry("newWizardOnEnterStepAction", Tr.Translate("New Action on Entered Step..."), null, false);
                            entry.Handler += CmNewWizardOnEnterStepAction;
                            cMenu.AddEntry(entry);
                            break;

                        case WizardActionEventType.StepExited:
                            entry = new AlfaUniEntry("newWizardOnExitStepAction", Tr.Translate("New Action on Exited Step..."), null, false);
                            entry.Handler += CmNewWizardOnExitStepAction;
                            cMenu.AddEntry(entry);
                            break;
                        case WizardActionEventType.StepCanceled:
                            entry = new AlfaUniEntry("newWizardOnCancelStepAction", Tr.Translate("New Action on Cancelled Step..."), null, false);
                            entry.Handler += CmNewWizardOnCancelStepAction;
                            cMenu.AddEntry(entry);
                            break;
                    }
                    cMenu.AddEntry(seperator);
                }
            }

            // Check arrays offer post-conditions and condition arrays offer pre-conditions, both
            // under the owning wizard's gate.
            if (aNode.Tag is AlfaWizardCheckArray)
            {
                TreeNode node = GetWizardNode(aNode);
                if (IsDesignMode || (IsDesignLightMode && !((AlfaObjectDef)((AlfaWizardDef)node.Tag)).IsPrivate))
                {
                    entry = new AlfaUniEntry("newWizardCheckEntry", Tr.Translate("New Post-Condition..."), null, false);
                    entry.Handler += CmNewWizardCheckEntry;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);
                }
            }

            if (aNode.Tag is AlfaWizardConditionArray)
            {
                TreeNode node = GetWizardNode(aNode);
                if (IsDesignMode || (IsDesignLightMode && !((AlfaObjectDef)((AlfaWizardDef)node.Tag)).IsPrivate))
                {
                    entry = new AlfaUniEntry("newWizardPrecondition", Tr.Translate("New Pre-Condition..."), null, false);
                    entry.Handler += CmNewWizardPrecondition;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);
                }
            }

            // The "AllViews" marker offers view creation and view documentation in full design
            // mode.
            if (aNode.Tag is string && (string)aNode.Tag == "AllViews")
            {
                if (IsDesignMode)
                {
                    entry = new AlfaUniEntry("createViewMenu", Tr.Translate("New View..."), null, false);
                    entry.Handler += CmNewGraphicView;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("documentViewMenu", Tr.Translate("Document Views..."), null, false);
                    entry.Handler += CmDocumentShowView;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);
                }
            }

            #region State Monitor
            if (aNode.Tag is string)
            {
                if ((string)aNode.Tag == "Monitor Templates" || (string)aNode.Tag == "ObjectViewGroup")
                {

                    // Monitor template creation is full design mode only.
                    if (IsDesignMode)
                    {
                        entry = new AlfaUniEntry("newStateMonitorMenu", Tr.Translate("New Monitor Template..."), null, false);
                        entry.Handler += CmNewStateMonitor;
                        cMenu.AddEntry(entry);
                        cMenu.AddEntry(seperator);
                    }
                }
            }
            #endregion

            #region Solution Managers
            // Solution manager creation is offered on its marker. Unlike most sections, the mode
            // test sits in the outer condition.
            if (aNode.Tag is string && aNode.Tag.Equals("SolutionManagers") && IsDesignMode)
            {
                entry = new AlfaUniEntry("newSolutionManager", Tr.Translate("New Solution Manager..."), null, false);
                entry.Handler += CmNewSolutionManager;
                cMenu.AddEntry(entry);
                cMenu.AddEntry(seperator);
            }
            #endregion

            if (aNode.Tag is AlfaAppDef)
            {
                // Application nodes outside design mode end the method here. Explorer creation and
                // attachment are offered for explorer-based applications, and the separator is
                // added either way.
                if (IsDesignMode == false)
                {
                    return;
                }
                AlfaAppType aT = ((AlfaAppDef)aNode.Tag).AppType;
                if (aT == AlfaAppType.ExplorerBased || aT == AlfaAppType.ExplorerBased)
                {
                    entry = new AlfaUniEntry("newExplorerMenu", Tr.Translate("New Explorer..."), null, false);
                    entry.Handler += CmNewExplorer;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("addExplorerMenu", Tr.Translate("Add Explorer..."), null, false);
                    entry.Handler += CmAddExplorer;
                    cMenu.AddEntry(entry);
                }
                cMenu.AddEntry(seperator);
            }

            if (aNode.Tag is AlfaExplorerDef)
            {
                if (IsDesignMode == false)
                {
                    return;
                }
                #region Explorer

                // Explorers attached directly to an application can get a new node or be detached.
                // Elsewhere, such as under a workspace list, only the separator is added.
                if (aNode.Parent.Tag is AlfaAppDef)
                {
                    entry = new AlfaUniEntry("addExplNodeMenu", Tr.Translate("New Node..."), null, false);
                    entry.Handler += CmNewExplNode;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("removeExplorerMenu", Tr.Translate("Detach Explorer from Application"), null, false);
                    entry.Handler += CmRemoveExplorer;
                    cMenu.AddEntry(entry);
                }
                #endregion
                cMenu.AddEntry(seperator);
            }

            if (aNode.Tag is AlfaExplNodeDef)
            {
                // Explorer node entries, creating or adding a workspace, need design mode.
                // Otherwise the method ends here.
                if (IsDesignMode == false)
                {
                    return;
                }
                #region Explorer Node
                AlfaExplNodeDef Node = (AlfaExplNodeDef)aNode.Tag;

                entry = new AlfaUniEntry("newWorkSpaceMenu", Tr.Translate("New Workspace..."), null, false);
                entry.Handler += CmNewWorkSpace;
                cMenu.AddEntry(entry);

                entry = new AlfaUniEntry("addWorkSpaceMenu", Tr.Translate("Add Workspace..."), null, false);
                entry.Handler += CmAddWorkSpace;
                cMenu.AddEntry(entry);

                cMenu.AddEntry(seperator);
                #endregion
            }

            // Workspaces are matched by Tag, or by a view entry that IsViewEntryWorkspace accepts.
            // Entries also need GetWorkspace to resolve the workspace and need full design mode.
            if (aNode.Tag is AlfaWorkSpaceDef || (IsViewEntryWorkspace(aNode)))
            {
                if(GetWorkspace(aNode) != null && IsDesignMode)
                {
                    cMenu.Add(Tr.Translate("New View..."), CmNewGraphicView);
                    cMenu.Add(Tr.Translate("Add View..."), CmAddGraphicView);
                    cMenu.Add(Tr.Translate("Add Report..."), CmAddReport);
                    cMenu.Add(Tr.Translate("Add Data Workbench..."), CmAddDataWorkbench);
                    cMenu.AddEntry(seperator);

                    cMenu.Add(Tr.Translate("Copy Workspace"), CmCopyWorkspace);
                    // Deleting goes through the shared CmDelete handler, also used for "Delete
                    // View".
                    cMenu.Add(Tr.Translate("Delete Workspace"), CmDelete);
                    cMenu.AddSeparator();
                }

                
            }

            #region View
            if (aNode.Tag is AlfaViewDef || IsViewEntryGraphicView(aNode))
            {
                // GetGraphicView resolves the view for either a direct AlfaViewDef tag or a view
                // entry. A null result skips the whole view section.
                AlfaViewDef view = GetGraphicView(aNode);
                // A view shown under a selector class entry cannot be copied, deleted, copied as a
                // custom edit dialog or cleared of user context from there.
                bool isInSelector = aNode.Parent.Tag is AlfaSelectorClassEntry;

                #region View
                if (view != null)
                {
                    // Instance editors and operations get editor-specific entries. All other view
                    // types take the view designer path in the else branch.
                    if (view.Type == AlfaViewDef.Types.InstanceEditor || view.Type == AlfaViewDef.Types.Operation)
                    {
                        // Usage is offered in design mode or for a public view. Private or
                        // non-public views outside design mode skip it.
                        if (IsDesignMode || ((AlfaObjectDef)view).IsPublic)
                        {
                            cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                            cMenu.AddSeparator();
                        }


                        // In any mode, an editor for which ZendeLin.HTFEditorManager.IsHTFEditor
                        // returns true gets the two original-editor entries, each followed by a
                        // separator.
                        if (ZendeLin.HTFEditorManager.IsHTFEditor(ms, view))
                        {
                            cMenu.Add(Tr.Translate("Show Usage for Original Editor..."), CmShowUsageForOriginalEditor);
                            cMenu.AddSeparator();
                            cMenu.Add(Tr.Translate("Update all Possible Usages for Original Editor..."), CmReplaceAllUsagesForOriginalEditor);
                            cMenu.AddSeparator();
                        }
                        

                        if (IsDesignMode || ((AlfaObjectDef)view).IsPublic)
                        {
                            // Design, visibility rule and presentation object creation for editors
                            // share the same public-or-design gate as the usage entry.
                            cMenu.Add(Tr.Translate("Design Editor"), CmEditView);
                            cMenu.Add(Tr.Translate("New Visibility Rule"), CmNewVisibilityRule);
                            cMenu.Add(Tr.Translate("New Presentation Object..."), CmNewPresentationObject);
                            cMenu.AddSeparator();
                        }


                    }
                    else
                    {
                        if (IsDesignMode || ((AlfaObjectDef)view).IsPublic)
                        {
                            cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                            cMenu.AddSeparator();

                            // Widget-type views get no designer entry. Visualization views also
                            // get a secondary view entry.
                            if (view.Type != AlfaViewDef.Types.Widget)
                            {
                                entry = new AlfaUniEntry("editView", Tr.Translate("Design View"), null, false);
                                entry.Handler += CmEditView;
                                cMenu.AddEntry(entry);

                                if (view.Type == AlfaViewDef.Types.Visualization)
                                {
                                    entry = new AlfaUniEntry("addSecView", Tr.Translate("Add Secondary View"), null, false);
                                    entry.Handler += CmAddSecondaryView;
                                    cMenu.AddEntry(entry);
                                }
                            }

                            // Presentation object creation closes the gated group and is also
                            // offered for widget-type views.
                            entry = new AlfaUniEntry("newPresentationMenu", Tr.Translate("New Presentation Object..."), null, false);
                            entry.Handler += CmNewPresentationObject;
                            cMenu.AddEntry(entry);
                            cMenu.AddSeparator();
                        }

                        // Caption and description can be specified for every non-editor view,
                        // whatever the mode or accessibility.
                        cMenu.Add(Tr.Translate("Specify Caption and Description..."), CmSpecifyCaptionAndDescriptionOfView);
                        cMenu.AddEntry(seperator);
                    }

                    if (isInSelector == false)
                    {
                        if (IsDesignMode)
                        {
                            cMenu.Add(Tr.Translate("Copy View"), CmCopyGraphicView);
                            // This Add overload also gives the entry the key "DeleteView".
                            cMenu.Add(Tr.Translate("Delete View"), "DeleteView", CmDelete);
                            cMenu.AddSeparator();
                        }

                        // A non-public instance editor can be copied into a custom edit dialog
                        // when copying is enabled, even outside design mode.
                        if (view.Type == AlfaViewDef.Types.InstanceEditor && !((AlfaObjectDef)view).IsPublic && bEnableCreateAsCopy)
                        {
                            cMenu.Add(Tr.Translate("New Custom Edit Dialog as Copy..."), (new ActionHandler(CmNewEditViewAsCopy)));

                            cMenu.AddEntry(seperator);
                        }

                        if (IsDesignMode && isInSelector == false)
                        {
                            // Clearing user context settings is full design mode only and, like
                            // copy and delete, is not offered under a selector.
                            entry = new AlfaUniEntry("clearUsrCntx", Tr.Translate("Clear User Context Settings..."), null, false);
                            entry.Handler += CmClearUsrSettings;
                            cMenu.AddEntry(entry);
                            cMenu.AddEntry(seperator);
                        }
                    }
                }
                #endregion
            }
            #endregion

            if (aNode.Tag is GuidedDataViewDef)
            {
                GuidedDataViewDef gdv = (GuidedDataViewDef)aNode.Tag;

                // Guided data views get four item kinds in design mode or when they are
                // non-private.
                if (IsDesignMode || !((AlfaObjectDef)gdv).IsPrivate)
                {
                    cMenu.Add(Tr.Translate(AlfaUIControlTexts.AddPropertyGroupItem), CmAddPropertyGroupToGDV);
                    cMenu.Add(Tr.Translate(AlfaUIControlTexts.AddGraphicViewItem), CmAddGraphicViewToGDV);
                    cMenu.Add(Tr.Translate("Add Report Item"), CmAddReportToGDV);
                    cMenu.Add(Tr.Translate("Add Data Workbench Item"), CmAddDataWorkbenchToGDV);
                    cMenu.AddSeparator();
                }
            }

            #region Class Settings
            if (aNode.Tag is AlfaClassSettings)
            {
                AlfaClassSettings Node = (AlfaClassSettings)aNode.Tag;

                // Usage and its separator are added for every class settings node. The copy
                // entries depend on bEnableCreateAsCopy and the class lookup, not on mode.
                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                cMenu.AddSeparator();

                // The class is looked up by the settings' ClassName. When it is found and has at
                // least one stereotype, a stereotype-specific copy is offered too. For example, a
                // class with no stereotypes gets only the plain copy entry.
                AlfaClass klass = MS.FindClassByName(Node.ClassName);

                if (bEnableCreateAsCopy)
                {
                    cMenu.Add(Tr.Translate("New Class Settings as Copy..."), CmNewClassSettingsAsCopy);
                }


                if (klass != null && klass.Stereotypes.Count > 0)
                {
                    if (bEnableCreateAsCopy)
                    {
                        cMenu.Add(Tr.Translate("New Class Settings for Stereotype as Copy..."), CmNewClassSettingsStereotypeAsCopy);
                    }
                }

                cMenu.AddEntry(seperator);
            }
            #endregion Class Settings

            #region View Scheme
            if (aNode.Tag is AlfaViewScheme)
            {
                AlfaViewScheme scheme = (AlfaViewScheme)aNode.Tag;

                // Editing a view scheme needs the developer flag or a public scheme. Usage is
                // offered to all, and copying depends on bEnableCreateAsCopy.
                if (ms.ExpandManager.IsDeveloper || ((AlfaObjectDef)scheme).IsPublic)
                {
                    cMenu.Add(Tr.Translate("Edit View Scheme..."), CmOpenViewSchemeDesigner);
                    cMenu.AddSeparator();
                }

                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                cMenu.AddSeparator();

                if (bEnableCreateAsCopy)
                {
                    entry = new AlfaUniEntry("createAsCopyVSMenu", Tr.Translate("New View Scheme as Copy..."), null, false);
                    entry.Handler += CmNewViewSchemeAsCopy;
                    cMenu.AddEntry(entry);
                    cMenu.AddSeparator();
                }
            }
            #endregion View Scheme Menu

            // This covers presentation definitions that are not view definitions; views get their
            // menu from the view section. Button and item creation need the developer flag or
            // CanEditView to accept the node.
            if (aNode.Tag is AlfaPresentationDef && !(aNode.Tag is AlfaViewDef))
            {
                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);

                if (ms.ExpandManager.IsDeveloper || CanEditView(aNode))
                {
                    entry = new AlfaUniEntry("createButton", Tr.Translate("Create Button ..."), null, false);
                    entry.Handler += CmNewPresentationButton;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("createPresentationItem", Tr.Translate("Create Item ..."), null, false);
                    entry.Handler += CmNewPresentationItem;
                    cMenu.AddEntry(entry);
                    cMenu.AddSeparator();
                }
            }

            // Only top-level buttons, whose Parent is null, can get menu items and separators.
            // Outside design mode the method ends here for such a button.
            if (aNode.Tag is AlfaButton && ((AlfaButton)aNode.Tag).Parent == null)
            {
                if (IsDesignMode == false)
                {
                    return;
                }

                cMenu.Add(Tr.Translate("Create Menu Item ..."), CmNewSubMenuItem);
                cMenu.Add(Tr.Translate("Create Menu Separator ..."), CmNewMenuSeparator);
                cMenu.AddSeparator();
            }

            if (aNode.Tag is string && (string)aNode.Tag == "ObjectPresentationsGroup")
            {

                // Object presentation creation on its group marker has no mode gate and no
                // separator.
                cMenu.Add(Tr.Translate("New Object Presentation..."), CmNewObjectPresentation);
            }

            #region State Monitor
            if (aNode.Tag is AlfaStateMonitorDef)
            {
                // Monitor items can be added to a monitor template in full design mode.
                if (IsDesignMode)
                {
                    entry = new AlfaUniEntry("newStateMonitorItemMenu", Tr.Translate("New Monitor Item..."), null, false);
                    entry.Handler += CmNewStateMonitorItem;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);
                }
            }
            #endregion

            #region Text Template
            if (aNode.Tag is AlfaTextTemplate)
            {
                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                cMenu.AddSeparator();

                // Text templates offer usage to all. Locale text, text query and test mail need
                // design mode, or design-light mode with a non-private template.
                if (IsDesignMode || (IsDesignLightMode && !((AlfaObjectDef)((AlfaTextTemplate)aNode.Tag)).IsPrivate))
                {
                    entry = new AlfaUniEntry("createLocaleText", Tr.Translate("Create Locale Text..."), null, false);
                    entry.Handler += CmNewLocaleTextTemplate;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("createTextQuery", Tr.Translate("Create Text Query"), null, false);
                    entry.Handler += CmNewTextTemplateQuery;
                    cMenu.AddEntry(entry);

                    entry = new AlfaUniEntry("sendTextMail", Tr.Translate("Send Test Mail"), null, false);
                    entry.Handler += CmSendTestMail;
                    cMenu.AddEntry(entry);
                }

            }
            #endregion

            #region Icon Group
            if (aNode.Tag is AlfaIconGroupDef)
            {
                // Icon groups compare Accessibility with Private directly instead of reading
                // IsPrivate. The result is the same kind of design-light gate.
                if (IsDesignMode || (IsDesignLightMode && ((AlfaObjectDef)((AlfaIconGroupDef)aNode.Tag)).Accessibility != AlfaAccessibility.Private))
                {
                    entry = new AlfaUniEntry("createIconDef", Tr.Translate("Create Icon Definition"), null, false);
                    entry.Handler += CmNewIconDef;
                    cMenu.AddEntry(entry);
                }
            }
            #endregion

            #region Selector Menu
            if (aNode.Tag is AlfaSelectorDef)
            {
                // A selector node already got the class-entry item from the selector section
                // above, so its menu holds both groups.
                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                cMenu.AddSeparator();

                if (IsDesignMode || (IsDesignLightMode && ((AlfaObjectDef)((AlfaSelectorDef)aNode.Tag)).Accessibility != AlfaAccessibility.Private))
                {
                    entry = new AlfaUniEntry("TestSelector", Tr.Translate("Review Selector..."), null, false);
                    entry.Handler += CmTestSelector;
                    cMenu.AddEntry(entry);
                }
            }
            #endregion

            #region Visualization Item
            if (aNode == visualizationRoot || (aNode.Tag is string && (string)aNode.Tag == "VisualizationItemGroup"))
            {
                // HTML templates can be created in any mode. Stylesheets and scripts need full
                // design mode.
                cMenu.Add(Tr.Translate("New HTML Template..."), CmNewHTMLTemplate);
                if (IsDesignMode)
                {
                    cMenu.Add(Tr.Translate("New Stylesheet..."), CmNewStyleSheet);
                    cMenu.Add(Tr.Translate("New Java Script..."), CmNewJavaScript);
                }
                cMenu.AddEntry(seperator);
            }


            if (aNode.Tag is VisualizationItem)
            {
                // Visualization items offer usage and HTML editing in design or design-light mode.
                if (IsDesignMode  || IsDesignLightMode)
                {
                    cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                    cMenu.AddSeparator();

                    entry = new AlfaUniEntry("editHTMLTemplate", Tr.Translate("Edit HTML Template..."), null, false);
                    entry.Handler += CmEditVisualizationItemHtml;
                    cMenu.AddEntry(entry);
                    cMenu.AddEntry(seperator);
                }
            }
            #endregion

            #region Categorized Visual Item
            if (aNode == categorizedVisualItemRoot)
            {
                // Categorized visual item creation on its root has no mode gate and no trailing
                // separator.
                entry = new AlfaUniEntry("createCategorizedVisualItemMenu", Tr.Translate("New Categorized Visual Item..."), null, false);
                entry.Handler += CmNewCategorizedVisualItem;
                cMenu.AddEntry(entry);
            }


            if (aNode.Tag is CategorizedVisualItem)
            {                
                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                cMenu.AddSeparator();
            }

            #endregion

            #region Condition
            if (aNode.Tag is AlfaConditionDef)
            {
                AlfaConditionDef aCon = (AlfaConditionDef)aNode.Tag;
                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);

                // Testing is offered only for Report-type conditions with non-blank Content. For
                // example, a Report condition with empty Content gets just "Show Usage...".
                if (aCon.Type == AlfaConditionDef.Types.Report && !string.IsNullOrWhiteSpace(aCon.Content))
                {
                    cMenu.Add(Tr.Translate("Test Condition..."), CmTestCondition);
                }
                cMenu.AddSeparator();
            }
            #endregion

            #region Action
            if (aNode.Tag is AlfaActionDef)
            {
                // Actions get only the usage entry and a separator.
                cMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
                cMenu.AddSeparator();
            }
            #endregion

            #region State
            // menu for states (Plan, Active, Retired)
            if (CanChangeState())
            {
                // When CanChangeState allows, executable objects and the condition root get three
                // state commands framed by separators. Each command has its own enabler:
                // CeSetToPlan, CeSetToActive or CeSetToRetired. Nodes that returned earlier never
                // reach this section.
                if (aNode.Tag is AlfaExecObjectDef || aNode == conditionRoot)
                {
                    cMenu.AddSeparator();
                    cMenu.Add(Tr.Translate("Set Condition State to 'Plan'"), CmSetStateToPlan, CeSetToPlan);
                    cMenu.Add(Tr.Translate("Set Condition State to 'Active'"), CmSetStateToActive, CeSetToActive);
                    cMenu.Add(Tr.Translate("Set Condition State to 'Retired'"), CmSetStateToRetired, CeSetToRetired);
                    cMenu.AddSeparator();
                }
            }
            #endregion
        }
    }
}
