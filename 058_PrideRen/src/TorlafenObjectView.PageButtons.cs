/*
 * Builds the navigation button tree of an object view, using the object view definition, its
 * customization and the current base object. CreatePageButtons makes one page button under
 * contentRoot for each shown page, then one child button for each of that page's shown items, with
 * the kind of child chosen by the item's type. Workspace entries get a similar treatment:
 * GetVisibleWorkspaces picks the workspaces to show, BuildWsPageButton fills a workspace button
 * and its child view buttons, and BuildWsViewLinks turns a workspace's menu items into a panel of
 * captioned anchor links. GetVisibleEntries is the shared filter for page items and workspace
 * children; it checks view exclusions, default visibility, visibility conditions and customization
 * exclusions. The methods share the fields objViewDef, ObjectViewDef, BaseReference and
 * contentRoot, and CreateErrorObjectView replaces objViewDef after it builds its error page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.Model;
using Microsoft.Extensions.DependencyInjection;
using AlfaCore.ClassModel;
using AlfaCore.ContentAreaRepository;
using System.Dynamic;
using AlfaCore.DataWorkbench;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Options;
using static QuanoLix.AlfaViewEntry;

namespace PrideRen
{
    //Classes starting TorlafenObjectView
    public partial class AlfaObjectView : AlfaCodeHandler
    {
        /// <summary>
        /// Turns each menu item of wsBtn into an optional caption plus an anchor link inside a new
        /// fill-docked panel, and adds that panel to the view definition held in the button's
        /// runtime options. That ViewDef is dereferenced at once, so it must already be set. The
        /// menu items are cleared at the end, which means a second call on the same button finds
        /// nothing to convert.
        /// </summary>
        private void BuildWsViewLinks(AlfaButton wsBtn)
        {
            AlfaViewDef viewDef = wsBtn.OvRuntimeOptions().ViewDef;

            PanelDef parentPanel = new PanelDef();
            viewDef.Controls.Add(parentPanel);
            parentPanel.Name = "ws_links_panel";
            parentPanel.Dock = "Fill";
            parentPanel.StackedLayout = true;
            // Items stack down one column at x = 20. y starts at 20, moves 20 past a caption and
            // 30 past a link. Example: a first item with a hint puts its caption at 20 and its
            // link at 40. A second item without a hint then has its link at 70, and the next item
            // starts at 100.
            int x = 20;
            int y = 20;
            // Index of the menu item inside this workspace button, used only in control names. It
            // rises once per item whether or not a caption was made, so a caption and its link
            // share the same index.
            int id = 0;

            foreach (AlfaButton button in wsBtn.MenuItems)
            {
                object linkedObject = button.OvRuntimeOptions().ViewObject;

                AlfaControlDef captionControl = null;
                // A caption control exists only when the item has a non-empty Hint. Because of
                // this guard, the conditional below always takes its Hint branch.
                if (!string.IsNullOrEmpty(button.Hint))
                {
                    captionControl = new AlfaControlDef();
                    parentPanel.Controls.Add(captionControl);
                    // Name is view Id, button Id, item index and "capt", joined by underscores.
                    // Example: Id "ov", wsBtn.Id "ws", index 2 gives "ov_ws_2_capt", and the
                    // matching link below is "ov_ws_2". The invariant culture keeps the index
                    // digits the same under any locale.
                    captionControl.Name = Id + "_" + wsBtn.Id + "_" + id.ToString(CultureInfo.InvariantCulture) + "_" + "capt";
                    captionControl.Type = AlfaControlDefType.StaticText;
                    captionControl.Caption = !string.IsNullOrEmpty(button.Hint) ? Tr.TranslateMM(button.Hint) : Tr.TranslateMM(button.Caption);
                }

                AlfaControlDef linkControl = new AlfaControlDef();
                parentPanel.Controls.Add(linkControl);
                linkControl.Name = Id + "_" + wsBtn.Id + "_" + id.ToString(CultureInfo.InvariantCulture);
                linkControl.Type = AlfaControlDefType.StaticText;
                linkControl.SubType = "Anchor";
                linkControl.Caption = Tr.TranslateMM(button.Caption);
                linkControl.Hint = Tr.TranslateMM(button.Hint);
                string linkViewName = "";
                AlfaViewType linkViewType = AlfaViewType.None;
                // Linked objects that are not a view, report or data workbench keep an empty name
                // and TorlafenViewType.None, and the link is still built from those values.
                switch (linkedObject)
                {
                    case AlfaViewDef viewDefLinked:
                        linkViewName = viewDefLinked.Name;
                        linkViewType = AlfaViewType.GraphicView;
                        break;
                    case AlfaReport reportLinked:
                        linkViewName = reportLinked.Name;
                        linkViewType = AlfaViewType.Report;
                        break;
                    case DataWorkbenchDef dataWorkbenchLinked:
                        linkViewName = dataWorkbenchLinked.Name;
                        linkViewType = AlfaViewType.DataWorkbench;
                        break;
                }

                // The anchor's Source wraps, as a Navigation link, the application link built from
                // the target's type, its name and BaseReference, so the target is linked together
                // with the current base object.
                linkControl.Source = AlfaObjectDef.CreateViewLink(AlfaViewType.Navigation,
                                                                    ApplicationLinkFactory.GetLink(ms,
                                                                                                   linkViewType,
                                                                                                   linkViewName,
                                                                                                   BaseReference));

                // Positions are assigned only after both controls exist, so that a caption sits
                // directly above its own link.
                if (captionControl != null)
                {
                    captionControl.Left = x;
                    captionControl.Top = y;
                    captionControl.Width = 400;
                    captionControl.Height = 20;
                    y += 20;
                }

                linkControl.Left = x;
                linkControl.Top = y;
                linkControl.Width = 400;
                linkControl.Height = 20;
                y += 30;
                id++;
            }
            // Clearing happens after the foreach loop ends, because removing items while
            // enumerating MenuItems would break the enumeration.
            wsBtn.MenuItems.Clear();
        }
        /// <summary>
        /// Fills a workspace button from its definition and entry, then adds one child button per
        /// visible child entry. wsCstm may be null, in which case nothing is customized. When it is
        /// present, its ExpandInProfile overrides the value from the entry.
        /// </summary>
        private void BuildWsPageButton(AlfaButton wsBtn, AlfaViewEntry wsEntry, AlfaWorkSpaceDef wsDef, AlfaViewEntryCstm wsCstm)
        {
            wsBtn.Name = wsDef.Name;
            wsBtn.Caption = Tr.TranslateMM(wsDef.Caption);
            wsBtn.Hint = Tr.TranslateMM(wsDef.Comment);

            wsBtn.IsExpanded = wsEntry.ExpandInProfile;
            if (wsCstm != null)
            {
                wsBtn.IsExpanded = wsCstm.ExpandInProfile;
            }
            // The workspace entry is stored in the button's runtime options, next to the view
            // entries that child buttons get.
            wsBtn.OvRuntimeOptions().ViewEntry = wsEntry;

            // The child list is filtered with the customization that
            // GetVisibleWorkspaceChildEntries looks up for itself. wsCstm is used here only to
            // find each child's own customization.
            List<AlfaViewEntry> visibleChildEntries = GetVisibleWorkspaceChildEntries(wsEntry);
            // Creating buttons for workspace definitions
            for (int ii = 0; ii < visibleChildEntries.Count; ++ii)
            {
                //check child exclusions
                AlfaViewEntry childEntry = visibleChildEntries[ii];
                AlfaViewEntryCstm childCstm = null;
                if (wsCstm != null)
                {
                    // The child's customization is passed into CreateViewButton; it stays null
                    // when the workspace has no customization.
                    childCstm = wsCstm.Entries.Find(childEntry);
                }

                AlfaButton childButton = CreateViewButton(wsBtn, childEntry, childCstm);
                // CreateViewButton may return null, and only buttons that were created get a
                // persistent name.
                if (childButton != null)
                {
                    // The key joins the view Name, the workspace type and name, and the child type
                    // and name, with double underscores between the two entries. Example: Name
                    // "OV", workspace "Main", a GraphicView child "Chart" gives
                    // "OV_Workspace__Main__GraphicView_Chart" before EnsureValidId.
                    childButton.OvRuntimeOptions().PersistentNameForContentArea = $"{Name}_{wsEntry.Type}__{wsEntry.Name}__{childEntry.Type}_{childEntry.Name}".EnsureValidId();
                }
            }
        }
        /// <summary>
        /// Returns, in definition order, the workspace entries of objViewDef that are shown. An
        /// entry is kept when its visibility conditions pass, the object view customization does
        /// not exclude it, and a workspace definition of that name exists and is Visible.
        /// Non-workspace entries are skipped.
        /// </summary>
        private List<AlfaViewEntry> GetVisibleWorkspaces()
        {
            // The customization-compatible content area will be: workspace
            AlfaObjectViewCstm ovCstm = GetObjectViewCustomization(objViewDef.Name);

            // Building hierarchy of workspaces and businessfunctions
            List<AlfaViewEntry> visibleWorkspaces = new List<AlfaViewEntry>();
            for (int ii = 0; ii < objViewDef.Entries.Count; ++ii)
            {
                AlfaViewEntry viewEntry = objViewDef.Entries[ii];
                if (viewEntry.IsWorkspace)
                {
                    // The second argument is context text naming the object view and the entry.
                    // The format string goes through Tr.Translate first, so the {0} and {1}
                    // placeholders must still be in its result for String.Format.
                    if (ExecutionConditions(viewEntry.VisibilityConditions, String.Format(Tr.Translate("Object View {0} Entry {1}"), objViewDef.Name, objViewDef.Entries[ii].Name)))
                    {
                        AlfaViewEntryCstm viewEntryCstm = null;
                        if (ovCstm != null)
                        {
                            viewEntryCstm = ovCstm.Entries.Find(objViewDef.Entries[ii]);
                        }

                        if (viewEntryCstm == null || !viewEntryCstm.IsExcluded)
                        {
                            AlfaViewEntry wsEntry = viewEntry;
                            string wsEntryName = wsEntry.Name;
                            // The workspace definition is looked up by the entry's name. When no
                            // definition is found, the entry is left out rather than raising an
                            // error.
                            AlfaWorkSpaceDef wsDefLocal = ms.ViewManager.GetWorkSpaceDef(wsEntryName);
                            if (wsDefLocal != null && wsDefLocal.Visible)
                            {
                                visibleWorkspaces.Add(wsEntry);
                            }
                        }
                    }
                }
            }

            return visibleWorkspaces;
        }
        /// <summary>
        /// Filters the entries of the workspace definition named like wsEntry, using that
        /// workspace's customization as the parent for exclusions. wsDefLocal is dereferenced
        /// without a check, so a definition must exist for wsEntry.Name, as it does for entries
        /// accepted by GetVisibleWorkspaces.
        /// </summary>
        private List<AlfaViewEntry> GetVisibleWorkspaceChildEntries(AlfaViewEntry wsEntry)
        {
            // The customization-compatible content area will be: workspace
            AlfaObjectViewCstm ovCstm = GetObjectViewCustomization(objViewDef.Name);

            AlfaWorkSpaceDef wsDefLocal = ms.ViewManager.GetWorkSpaceDef(wsEntry.Name);
            AlfaViewEntryCstm wsCstm = null;
            if (ovCstm != null)
            {
                wsCstm = ovCstm.Entries.Find(wsEntry);
            }
            // The parent type passed is the literal "Workspace" from nameof, and it is only used
            // in the condition context text.
            return GetVisibleEntries(wsDefLocal.Entries, nameof(AlfaViewEntry.Types.Workspace), wsCstm, wsDefLocal.Name);
        }
       
        /// <summary>
        /// When the base object is of class WorkflowStep, appends PropertyGroup entries to the page
        /// item list the caller passes in. The groups come from the first non-empty source in this
        /// order: step template, workflow template, the artifact's class settings, then the default
        /// details group. Any exception is logged at debug level and swallowed, so entries added
        /// before it stay and the page still builds.
        /// </summary>
        private void AddWorkflowStepRuntimeEntries(ref List<AlfaViewEntry> itemEntries)
        {
            try
            {
                AlfaStrArray propGroups = new AlfaStrArray();

                if (!AlfaReference.IsNullOrEmpty(BaseReference))
                {
                    AlfaClass wfStep = ModelSource.FindClassByName("WorkflowStep");
                    if (BaseReference.ClassId == wfStep.Id)
                    {
                        ModelSource.FindClassByName("Workflow");

                        // The step's Workflow reference, its Name, the workflow's Name and the
                        // Artifact reference are all read from the model context. The template
                        // lookup below is by workflow name.
                        AlfaReference wfStepWorkflow = ModelSource.Context.GetRefValue(BaseReference, "Workflow");
                        string wfStepName = ModelSource.Context.GetStrValue(BaseReference, "Name");
                        string workflowName = ModelSource.Context.GetStrValue(wfStepWorkflow, "Name");
                        AlfaReference artifact = ModelSource.Context.GetRefValue(BaseReference, "Artifact");
                        AlfaWorkflowTemplate wfTemplate = ModelSource.WorkflowManager.GetWorkflowTemplate(workflowName);
                        if (wfTemplate != null)
                        {
                            AlfaWorkflowStepTemplate stepTemplate = wfTemplate.StepTemplates.FindByName(wfStepName);
                            if (stepTemplate != null)
                            {
                                // The preview groups are joined with commas and split again on
                                // commas to fill an AlfaStrArray. Example: groups A and B become
                                // "A,B", then two items.
                                propGroups = new AlfaStrArray(stepTemplate.PreviewPropertyGroup.ToString(","), ",");
                            }
                            // Each fallback runs only while the list is still empty, so an earlier
                            // non-empty source always wins.
                            if (propGroups.Count == 0)
                            {
                                propGroups = new AlfaStrArray(wfTemplate.PreviewPropertyGroup.ToString(","), ",");
                            }
                            if (propGroups.Count == 0)
                            {
                                string artifactClassName = ModelSource.GetClassAndStereotypeName(artifact);
                                AlfaClassSettings classSetting = ModelSource.Context.GetClassSettings(artifactClassName);
                                if (classSetting != null)
                                {
                                    propGroups = new AlfaStrArray(classSetting.PreviewPropertyGroup.ToString(","), ",");
                                }
                            }
                            // The default object-details group is added only when no source gave a
                            // group, the flag is set and that group exists in the class model.
                            if (propGroups.Count == 0 && bAddDefaultWorkflowStepPropertyGroup && ModelSource.ClassModelManager.PropertyGroupExists(AlfaWorkflowManager.OBJECT_DETAILS_PROPERTY_GROUP_NAME))
                            {
                                propGroups.Add(AlfaWorkflowManager.OBJECT_DETAILS_PROPERTY_GROUP_NAME);
                            }
                        }
                        // If no workflow template was found, propGroups is still the empty array
                        // from the start, and nothing is added.
                        for (int pgIndex = 0; pgIndex < propGroups.Count; pgIndex++)
                        {
                            string pgName = propGroups[pgIndex];

                            // A group is skipped only when a runtime entry with the same name is
                            // already present. A configured PropertyGroup entry of that name does
                            // not block it, so the same group can appear twice: once configured
                            // and once as a runtime entry.
                            if (itemEntries.Find(viewEntry => viewEntry.Type == AlfaViewEntry.Types.PropertyGroup && viewEntry.Name == pgName && viewEntry is WorkflowStepRuntimeViewEntry) == null)
                            {
                                WorkflowStepRuntimeViewEntry newEntry = new WorkflowStepRuntimeViewEntry();
                                newEntry.Type = AlfaViewEntry.Types.PropertyGroup;
                                AlfaPropertyGroup pgroup = ms.ClassModelManager.PropertyGroups.Find(g => g.Name == pgName);
                                // The caption is the group's own caption when it has one;
                                // otherwise it is the group name.
                                newEntry.Caption = pgroup != null && !string.IsNullOrEmpty(pgroup.Caption) ? pgroup.Caption : pgName;
                                newEntry.Name = pgName;
                                // The artifact reference read above is stored on the entry
                                // together with its fixed 6 by 6 size.
                                newEntry.ArtifactRef = artifact;
                                int width = 6;
                                int height = 6;
                                newEntry.Width = width;
                                newEntry.Height = height;
                                itemEntries.Add(newEntry);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, exception.Message, exception);
            }
        }

        /// <summary>
        /// Returns, in input order, the entries that pass every check. A GraphicView entry must not
        /// be excluded by LocalViewScheme or the solution. Unless bCheckDefaultVisibility is false,
        /// an entry must not be hidden by default. Its visibility conditions must pass, and its
        /// customization under parentCsm must not exclude it. A null parentCsm means no
        /// customization exclusions apply, and an empty input gives an empty list.
        /// </summary>
        public List<AlfaViewEntry> GetVisibleEntries(AlfaViewEntryArray entries, string parentEntryType, AlfaViewEntryCstm parentCsm, string parentEntryName, bool bCheckDefaultVisibility = true)
        {
            List<AlfaViewEntry> visibleEntries = new List<AlfaViewEntry>();
            for (int ii = 0; ii < entries.Count; ++ii)
            {
                AlfaViewEntry subEntry = entries[ii];
                // Only GraphicView entries can be view-excluded. A null LocalViewScheme counts as
                // not excluding, and the solution check still runs.
                var viewExcluded = subEntry.Type == AlfaViewEntry.Types.GraphicView &&
                                   (LocalViewScheme?.IsViewExcluded(subEntry.Name) == true || ms.Solution.IsViewExcluded(subEntry.Name));
                if (!viewExcluded)
                {
                    // Because && short-circuits, the visibility conditions of an entry hidden by
                    // default are never evaluated while the default check is on.
                    if (!(subEntry.DefaultVisibility == Visibility.Hidden && bCheckDefaultVisibility) &&
                        ExecutionConditions(subEntry.VisibilityConditions, string.Format(Tr.Translate("Object View {0} {1} {2} Entry {3}"),
                                                                                         objViewDef.Name,
                                                                                         parentEntryType,
                                                                                         parentEntryName,
                                                                                         subEntry.Name)))
                    {
                        AlfaViewEntryCstm subEntryCstm = null;
                        if (parentCsm != null)
                        {
                            subEntryCstm = parentCsm.Entries.Find(subEntry);
                        }

                        if (subEntryCstm == null || !subEntryCstm.IsExcluded)
                        {
                            visibleEntries.Add(subEntry);
                        }
                    }
                }
            }

            return visibleEntries;
        }

        /// <summary>
        /// Makes one page button under contentRoot for each Page entry that is shown and allowed by
        /// customization, in definition order. Each page button then gets child buttons for its
        /// visible items and any workflow runtime entries. Property groups, indicators, evaluations
        /// and categorized visual items each have their own builder. All other types go through
        /// CreateViewButton, and business functions are checked first.
        /// </summary>
        private void CreatePageButtons()
        {
            ms.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
            AlfaObjectViewCstm ovCstm = GetObjectViewCustomization(objViewDef.Name);

            // pageIndex grows only when a button is actually made, so Ids stay contiguous (PG_0,
            // PG_1, …) even when skipped pages sit between shown ones.
            int pageIndex = 0;
            foreach (AlfaViewEntry entry in ObjectViewDef.Entries.Cast<AlfaViewEntry>().Where(en => en.Type == AlfaViewEntry.Types.Page))
            {
                // A page must pass four checks: it is not hidden, it is not hidden by default, its
                // visibility conditions pass, and the solution matches it to the workspaces of
                // FullClassName.
                if (entry.Visibility != Visibility.Hidden &&
                    entry.DefaultVisibility != Visibility.Hidden &&
                    ExecutionConditions(entry.VisibilityConditions, String.Format(Tr.Translate("Object View {0} Entry {1}"), objViewDef.Name, entry.Name)) &&
                    ms.Solution.IsMatchWorkspaces(entry, FullClassName))
                {
                    AlfaViewEntryCstm pageCstm = null;
                    if (ovCstm != null)
                    {
                        pageCstm = ovCstm.Entries.Find(entry);
                    }
                    if (pageCstm == null || !pageCstm.IsExcluded)
                    {
                        // Pages whose name marks them as custom user pages are shown only when
                        // bEnableUserPages is set.
                        if (bEnableUserPages || !CA_CustomizationManagerDef.IsCustomPageName(entry.Name, ObjectViewDef.Name))
                        {
                            //Add page button
                            AlfaButton pageButton = contentRoot.CreateChildButton();
                            pageButton.View = "Page";
                            pageButton.Name = Name + "_" + entry.Name;
                            // A non-blank customization caption overrides the entry's caption. If
                            // both are empty, the raw entry name is used without going through
                            // Tr.TranslateMM.
                            var pageCaption = (pageCstm != null && !string.IsNullOrWhiteSpace(pageCstm.Caption)) ? pageCstm.Caption : entry.Caption;
                            pageButton.Caption = !string.IsNullOrEmpty(pageCaption) ? Tr.TranslateMM(pageCaption) : entry.Name;
                            pageButton.Id = "PG_" + pageIndex.ToString(CultureInfo.InvariantCulture);
                            pageIndex++;
                            pageButton.OvRuntimeOptions().ViewEntry = entry;
                            pageButton.OperationInfo = objViewMode.ToString();
                            pageButton.OvRuntimeOptions().CAInfo = currentRTInfo;

                            // Page items are filtered with pageCstm as parent. Workflow runtime
                            // entries are appended afterwards, so they skip GetVisibleEntries but
                            // still meet the workspace match in the loop.
                            List<AlfaViewEntry> pageItemEntries = GetVisibleEntries(entry.SubEntries, AlfaViewEntry.Types.Page.ToString(), pageCstm, entry.Name);

                            AddWorkflowStepRuntimeEntries(ref pageItemEntries);

                            // The evaluation manager, the content-area switch and the lazy lookup
                            // below are all created once per page button.
                            EvaluationManager evalManager = new EvaluationManager(ms.Context);
                            // Content area items are used only when the picture rendering option
                            // equals the NestedContentisState mode.
                            bool useContentAreas = ms.ServiceProvider.GetRequiredService<IOptions<BriritorRuntimeOptions>>().Value.ExperimentalFeatures.PictureContentItemsRendering ==
                                                      BriritorRuntimeOptionsExperimentalFeatures.PictureContentItemsRenderingMode.NestedContentisState;
                            var propFactory = ms.ServiceProvider.GetRequiredService<IAssociatedQueryPropertiesFactory>();
                            // The role and indicator query properties are fetched only when the
                            // first property group item needs them, and at most once per page.
                            // They are grouped by property group name into arrays.
                            var lazyRoleIndRolesProps = new Lazy<Dictionary<string, AlfaQueryProperty[]>>(()=>
                            {
                                return propFactory.CreateRolesAndIndicatorsQueryPropertiesForClass(FullClassName, string.Empty, true, "/").GroupBy(qp=>qp.PropertyGroup).ToDictionary(gr=>gr.Key, gr=>gr.ToArray());
                            });
                            // Generating content item views for page groups
                            foreach (AlfaViewEntry subEntry in pageItemEntries)
                            {
                                //visibility according to class and stereotype
                                if (ms.Solution.IsMatchWorkspaces(subEntry, FullClassName))
                                {
                                    AlfaButton itemButton = null;
                                    switch (subEntry.Type)
                                    {
                                        // A property group item needs a group definition that
                                        // matches the solution's workspaces. If its view
                                        // definition is null or has no controls, no button is
                                        // made.
                                        case AlfaViewEntry.Types.PropertyGroup:
                                            AlfaPropertyGroup pgDef;
                                            pgDef = ms.ClassModelManager.FindbyPropGrpName(subEntry.Name);
                                            if ((pgDef != null) && ms.Solution.IsMatchWorkspaces(pgDef, ""))
                                            {
                                                if(!lazyRoleIndRolesProps.Value.TryGetValue(pgDef.Name, out var rolesAndIndicsProps))
                                                    rolesAndIndicsProps = Array.Empty<AlfaQueryProperty>();
                                                AlfaViewDef pgViewDef = CreatePropertyGroupViewDef(entry, subEntry, rolesAndIndicsProps);
                                                if (pgViewDef != null)
                                                {
                                                    string addInfo = "";
                                                    // Runtime workflow entries get a distinct addInfo,
                                                    // so their persistent key differs from a configured
                                                    // entry of the same group.
                                                    if (subEntry is WorkflowStepRuntimeViewEntry)
                                                    {
                                                        addInfo = "RuntimeViewEntry";
                                                    }
                                                    if (pgViewDef.Controls.Count > 0)
                                                    {
                                                        itemButton = CreatePropertyGroupViewButton(pageButton, pgViewDef, false);
                                                        ObjectViewRuntimeTagOptions tagOptions;
                                                        tagOptions = itemButton.OvRuntimeOptions();
                                                        tagOptions.PersistentNameForContentArea = CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(ObjectViewDef: ObjectViewDef,
                                                                                                                                        pageItemView: entry,
                                                                                                                                        subEntry: subEntry,
                                                                                                                                        addInfo: addInfo);
                                                        tagOptions.ViewEntry = subEntry;
                                                    }
                                                }
                                            }
                                            break;
                                            
                                        case AlfaViewEntry.Types.Indicator:
                                            // An indicator button is made only when the indicator
                                            // type resolves from the class name, the entry's
                                            // Parameter and its Name.
                                            if (evalManager.GetIndicatorTypeByNameInvariant(FullClassName, subEntry.Parameter, subEntry.Name) != null)
                                            {
                                                itemButton = CreateIndicatorWidgetViewButton(pageButton, subEntry);
                                                ObjectViewRuntimeTagOptions tagOptions = itemButton.OvRuntimeOptions();
                                                tagOptions.PersistentNameForContentArea = CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(ObjectViewDef: ObjectViewDef,
                                                                                                                                            pageItemView: entry,
                                                                                                                                            subEntry: subEntry,
                                                                                                                                            addInfo: "");
                                                tagOptions.ViewEntry = subEntry;
                                            }
                                            break;
                                        case AlfaViewEntry.Types.Evaluation:
                                            // An evaluation button is made only when an evaluation
                                            // type of this name exists for FullClassName.
                                            if (evalManager.FindEvaluationTypeByNameInvariant(FullClassName, subEntry.Name) != null)
                                            {
                                                itemButton = CreateEvaluationWidgetButton(pageButton, subEntry);
                                                ObjectViewRuntimeTagOptions tagOptions = itemButton.OvRuntimeOptions();
                                                
                                                tagOptions.PersistentNameForContentArea = CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(ObjectViewDef: ObjectViewDef,
                                                                                                                                            pageItemView: entry,
                                                                                                                                            subEntry: subEntry,
                                                                                                                                            addInfo: "");
                                                tagOptions.ViewEntry = subEntry;
                                            }
                                            break;
                                        case AlfaViewEntry.Types.CategorizedVisualItem:
                                            // A categorized visual item button is made only when
                                            // the view manager knows an item by that name.
                                            if (ms.ViewManager.GetCateorizedVisualItem(subEntry.Name) != null)
                                            {
                                                itemButton = CreateCategorizedVisualItemButton(pageButton, subEntry);
                                                ObjectViewRuntimeTagOptions tagOptions = itemButton.OvRuntimeOptions();

                                                tagOptions.PersistentNameForContentArea = CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(ObjectViewDef: ObjectViewDef,
                                                                                                                                            pageItemView: entry,
                                                                                                                                            subEntry: subEntry,
                                                                                                                                            addInfo: "");
                                                tagOptions.ViewEntry = subEntry;
                                            }
                                            break;
                                        // Only this branch looks up the sub-entry's own
                                        // customization and passes it to CreateViewButton.
                                        default:
                                            //check subentry exclusions and create buttons for subentries
                                            AlfaViewEntryCstm subEntryCstm = null;
                                            if (pageCstm != null)
                                            {
                                                subEntryCstm = pageCstm.Entries.Find(subEntry);
                                            }

                                            if (subEntry.Type == AlfaViewEntry.Types.BusinessFunction && !IsValidBusinessFunctionEntry(subEntry))
                                            {
                                                // A business function that fails validation is
                                                // skipped, and continue also skips the CAInfo and
                                                // content area steps below for it.
                                                continue;  // to the next subentry
                                            }
                                            itemButton = CreateViewButton(pageButton, subEntry, subEntryCstm);
                                            if(itemButton != null)
                                            {
                                                ObjectViewRuntimeTagOptions id = itemButton.OvRuntimeOptions();
                                                id.PersistentNameForContentArea = CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(ObjectViewDef: ObjectViewDef,
                                                                                                                                            pageItemView: entry,
                                                                                                                                            subEntry: subEntry,
                                                                                                                                            addInfo: "");
                                                id.ViewEntry = subEntry;
                                            }
                                            break;
                                    }

                                    // itemButton stays null when a type check failed or a builder
                                    // returned null, and then these steps are skipped.
                                    if (itemButton != null)
                                    {
                                        itemButton.OvRuntimeOptions().CAInfo = currentRTInfo;
                                    }
                                    if (useContentAreas)
                                    {
                                        // A content area item view is added only for buttons whose
                                        // view entry has a preview image. The null-conditional
                                        // chain treats a missing button, options or entry as
                                        // having no image.
                                        if (!string.IsNullOrEmpty(itemButton?.OvRuntimeOptions()?.ViewEntry?.PreviewImage))
                                        {
                                            GetOrAddContentAreaItemView(itemButton);
                                        }
                                    }

                                }
                            }
                        }
                    }
                } //visibility according to class and stereotype
            } // Generating page button for each page
        }

        /// <summary>
        /// Returns false when no business function of that name exists, or when it is restricted to
        /// admin profiles and the user is not an admin. Otherwise it starts at true and checks each
        /// linked GraphicView item. The result turns false, and the loop stops, at the first linked
        /// view that is admin-restricted for a non-admin or whose base classes do not match.
        /// </summary>
        private bool IsValidBusinessFunctionEntry(AlfaViewEntry subEntry)
        {
            bool result = false;
            AlfaBFunction bFunction = ms.ViewManager.BusinessFunctions.FindByName(subEntry.Name);
            if (bFunction == null)
            {
                return result;
            }
            bool isUserAdmin = ms.User.CurrentProfile.IsAdmin;

            if (bFunction.RestrictToAdminProfiles && !isUserAdmin)
            {
                return result;
            }
            result = true;
            // When Items is null, i < null is false, so the loop does not run and an existing,
            // allowed function counts as valid.
            for (int i = 0; i < bFunction.Items?.Count; i++)
            {
                string bfItem = bFunction.Items[i];
                AlfaViewType viewType = AlfaViewType.None;
                try
                {
                    // ParseViewLink takes the item by ref, and the view name is what remains after
                    // removing the "GraphicView:" text. A parse error is logged and the loop moves
                    // on to the next item, leaving result as it was.
                    viewType = AlfaObjectDef.ParseViewLink(ref bfItem);
                    if (viewType == AlfaViewType.GraphicView)
                    {
                        string viewName = bfItem.Replace(viewType + ":", "");
                        // A linked view name that no view definition matches leaves result
                        // unchanged.
                        AlfaViewDef viewDef = ms.ViewManager.Views.FindByName(viewName);
                        if (viewDef != null)
                        {
                            if (viewDef.RestrictToAdminProfiles && !isUserAdmin)
                            {
                                result = false;
                                break;
                            }
                            // The base-class compatibility check runs for every linked view.
                            // Without a class name contentAreaClassInfo stays empty, so only
                            // views with no base classes pass.
                            bool useSpecializedClassName = !string.IsNullOrEmpty(ObjectViewDef.ClassName);
                            string[] contentAreaClassInfo = Array.Empty<string>();
                            if (useSpecializedClassName)
                            {
                                AlfaReference caReference = BaseReference;
                                ms.Context.GetClassAndStereotypeName(caReference);
                                // The class is found from BaseReference's ClassId, and the names
                                // of all classes that GetAllParents collects become the class
                                // info, with duplicates removed.
                                AlfaClass contentAreaClass = ms.Context.FindClassById(caReference.ClassId);
                                if (contentAreaClass != null)
                                {
                                    AlfaClassArray specializedParents = new AlfaClassArray();
                                    contentAreaClass.GetAllParents(specializedParents);
                                    if(specializedParents.Any())
                                    {
                                        contentAreaClassInfo = specializedParents.Select(cl => cl.Name).Distinct().ToArray();
                                    }
                                }
                            }
                            if (!CheckIfBaseClassesCompatible(contentAreaClassInfo, viewDef.BaseClasses))
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    LogHelper.WriteDebug(LogSubjects.Presentation, exception.Message, exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when baseClasses is empty, whatever the names are. Otherwise it returns
        /// true when at least one name is in both lists, using the default string comparison.
        /// Example: base classes ["Asset"] with names ["Asset", "Node"] gives true, and with no
        /// names gives false.
        /// </summary>
        public static bool CheckIfBaseClassesCompatible(IList<string> contentAreaClassNames, AlfaStrArray baseClasses)
        {
            if(baseClasses.Count == 0)
            {
                return true;
            }
            return baseClasses.Intersect(contentAreaClassNames).Any();
        }

        /// <summary>
        /// Builds one page button with Id "error_page" holding one item, whose graphic view shows
        /// aMessage as static text at 20,20 in a 600 by 400 box. CreateTabs("Page") runs after the
        /// page button exists and before its item is added. Last, objViewDef is replaced with a new
        /// AlfaObjectViewDef, so code that reads the field afterwards gets that new definition.
        /// </summary>
        private void CreateErrorObjectView(string aMessage)
        {
            AlfaButton pageButton = contentRoot.CreateChildButton();
            pageButton.Id = "error_page";
            pageButton.Name = "Profile_Content_Page";
            pageButton.View = "Page";
            pageButton.Caption = Tr.Translate("Error");

            CreateTabs("Page");

            AlfaButton errorButton = pageButton.CreateChildButton();
            errorButton.Id = pageButton.Id + "_item";
            errorButton.Name = "Error";
            errorButton.Caption = Tr.Translate("No content to show.");
            AlfaViewDef errorViewDef = new AlfaViewDef();
            errorViewDef.Name = "error_view_def";
            errorViewDef.Type = AlfaViewDef.Types.GraphicView;
            errorButton.OvRuntimeOptions().ViewDef = errorViewDef;
            //error text
            AlfaControlDef errorText = new AlfaControlDef();
            errorViewDef.Controls.Add(errorText);
            errorText.Name = errorButton.Id + "_ctrl";
            errorText.Type = AlfaControlDefType.StaticText;
            errorText.Caption = aMessage;
            errorText.Left = 20;
            errorText.Top = 20;
            errorText.Width = 600;
            errorText.Height = 400;
            objViewDef = new AlfaObjectViewDef();

        }
    }

}
