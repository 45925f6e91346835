/*
 * Builds the button tree of an object view and picks which tab page opens first. A profile page
 * sits under the content root, with workspace items beneath it, and there are page buttons for
 * report and graphic-view entries plus widget buttons. Each button carries its view definition,
 * view entry and runtime info through OvRuntimeOptions. Property-group view definitions are put
 * together from class settings, generic attributes and query properties into a single GroupBox
 * control. The profile button is looked up by a fixed name, so the workspace, profile-view and
 * workspace-link steps only attach to it once CreateProfileButton has made it.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using AlfaCore.Widget;

namespace PrideRen
{
    public partial class AlfaObjectView : AlfaCodeHandler
    {
        /// <summary>
        /// Used both as the profile button's View and, with the "_Content_Page" suffix, as its
        /// Name. Every lookup of the profile button depends on that exact combined name.
        /// </summary>
        const string ProfileId = "Profile";

        /// <summary>
        /// Removes the content buttons of each entry of the named workspace definition. An entry's
        /// button is found by name first. Only a report entry with no button of that name falls
        /// back to scanning all descendants for buttons whose report name matches, ignoring case.
        /// </summary>
        public void RemoveWorkspace(string aWorkspace)
        {
            AlfaWorkSpaceDef wsDef = ms.ViewManager.GetWorkSpaceDef(aWorkspace);
            // An unknown workspace name leaves the tree untouched.
            if (wsDef == null) return;
            for (int i = 0; i < wsDef.Entries.Count; i++)
            {
                AlfaButton workspaceContentPage = contentRoot.FindButtonByName(wsDef.Entries[i].Name);

                // Only the single button returned by the name lookup is removed, and the report
                // scan runs only when that lookup finds nothing.
                if (workspaceContentPage != null)
                    workspaceContentPage.Parent.RemoveChildButton(workspaceContentPage);
                else if (wsDef.Entries[i].IsReport)
                {
                    // The descendants are gathered into their own array before any of them are
                    // removed inside the loop.
                    AlfaButtonArray allChildrenButtons = new();
                    contentRoot.GetAllChildren(allChildrenButtons);
                    for (int j = 0; j < allChildrenButtons.Count; j++)
                    {
                        AlfaButton contentButton = allChildrenButtons[j];
                        // Buttons without a Tag are skipped before their runtime options are read,
                        // and a button with no parent cannot be detached, so it is skipped too.
                        if (contentButton.Tag != null &&
                            contentButton.OvRuntimeOptions().Report != null &&
                            contentButton.OvRuntimeOptions().Report.Name.Equals(wsDef.Entries[i].Name, StringComparison.InvariantCultureIgnoreCase) &&
                            contentButton.Parent != null)
                        {
                            contentButton.Parent.RemoveChildButton(contentButton);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Chooses the tab page to open. With a current bookmark it tries the bookmark's cockpit,
        /// then the customization's default cockpit if visible and not excluded, then the first
        /// visible non-excluded cockpit. After that, or without a bookmark, it tries the saved
        /// settings tab, then the default cockpit, then the first qualifying cockpit. It returns
        /// null when none qualifies.
        /// </summary>
        private AlfaButton GetDefaultButton()
        {
            AlfaObjectViewCstm objectViewScheme = GetObjectViewCustomization(objViewDef.Name);

            if (ms.Solution.CurrentBookMark != null)
            {
                string tab = ms.Solution.CurrentBookMark.Cockpit;
                if (!string.IsNullOrEmpty(tab))
                {
                    // The lookup result is returned as it is, so a bookmark naming a tab that is
                    // not found yields null without trying the later fallbacks.
                    return tabRoot.FindButtonByNameAndView(tab, "Page");
                }
                else
                {
                    if (objectViewScheme != null)
                    {
                        // the visibility has to be evaluated
                        AlfaObjectCockpitDef cockpitDef = objViewDef.Cockpits.FindByName(objectViewScheme.DefaultCockpit);
                        // The default cockpit must exist in the object view definition and pass
                        // its visibility conditions, with the translated object-view and cockpit
                        // label passed alongside the conditions.
                        if (cockpitDef != null && ExecutionConditions(cockpitDef.VisibilityConditions, string.Format(Tr.Translate("Object View {0} Cockpit {1}"), objViewDef.Name, cockpitDef.Name)))
                        {
                            // The default cockpit is still skipped when the customization lists it
                            // among its excluded cockpits.
                            if (!string.IsNullOrEmpty(objectViewScheme.DefaultCockpit) && !objectViewScheme.ExcludedCockpits.Contains(objectViewScheme.DefaultCockpit))
                            {
                                return tabRoot.FindButtonByNameAndView(objectViewScheme.DefaultCockpit, "Page");

                            }
                        }
                    }
                    // Cockpits are tried in definition order and the first visible one wins;
                    // without a customization nothing is excluded.
                    for (int i = 0; i < objViewDef.Cockpits.Count; i++)
                    {
                        AlfaObjectCockpitDef cockpit = objViewDef.Cockpits[i];
                        if (ExecutionConditions(cockpit.VisibilityConditions, string.Format(Tr.Translate("Object View {0} Cockpit {1}"), objViewDef.Name, cockpit.Name)))
                        {
                            if (objectViewScheme == null || !objectViewScheme.ExcludedCockpits.Contains(cockpit.Name))
                            {
                                // check the visibility
                                return tabRoot.FindButtonByNameAndView(cockpit.Name, "Page");
                            }
                        }
                    }
                }
            }
            // Saved settings are keyed by a hash built from this view. Their Tab is matched by
            // name only, without requiring the "Page" view.
            string key = ObjectViewSettings.CreateHashKey(this);
            ObjectViewSettings settings = (ObjectViewSettings)ms.Solution.GetSettings(key);
            if (settings != null)
            {
                AlfaButton button = tabRoot.FindButtonByName(settings.Tab);
                if (button != null)
                {
                    return button;
                }
            }

            // Unlike the bookmark path, this default-cockpit choice does not evaluate the
            // cockpit's visibility conditions.
            if (objectViewScheme != null)
            {
                if (!string.IsNullOrEmpty(objectViewScheme.DefaultCockpit))
                {
                    if (!objectViewScheme.ExcludedCockpits.Contains(objectViewScheme.DefaultCockpit))
                    {
                        return tabRoot.FindButtonByNameAndView(objectViewScheme.DefaultCockpit, "Page");
                    }
                }
            }

            // Same first-visible, non-excluded cockpit rule as in the bookmark branch, reached
            // when the earlier steps found nothing.
            for (int i = 0; i < objViewDef.Cockpits.Count; i++)
            {
                AlfaObjectCockpitDef cockpit = objViewDef.Cockpits[i];
                // check the visibility
                if (
                    ExecutionConditions(cockpit.VisibilityConditions,
                        string.Format(Tr.Translate("Object View {0} Cockpit {1}"), objViewDef.Name, cockpit.Name)))
                {
                    if (objectViewScheme == null || !objectViewScheme.ExcludedCockpits.Contains(cockpit.Name))
                    {
                        return tabRoot.FindButtonByNameAndView(cockpit.Name, "Page");
                    }
                }
            }
            // Reached only when no cockpit passes the visibility and exclusion checks.
            return null;
        }


        /// <summary>
        /// Builds a view definition holding one GroupBox for a property group. Its controls are
        /// added in this order: ordered class properties, generic attributes, non-role-type query
        /// properties, then role-type query properties last. For a workflow-step entry the artifact
        /// reference replaces BaseReference, and an empty artifact reference returns null.
        /// </summary>
        private AlfaViewDef CreatePropertyGroupViewDef(AlfaViewEntry pageEntry, AlfaViewEntry grEntry, AlfaQueryProperty[] associatedQueryProperties)
        {
            AlfaReference baseRef = BaseReference;
            WorkflowStepRuntimeViewEntry wsEntry = grEntry as WorkflowStepRuntimeViewEntry;
            if (wsEntry != null)
            {
                baseRef = wsEntry.ArtifactRef;
                if (AlfaReference.IsNullOrEmpty(baseRef))
                {
                    return null;
                }
            }
            AlfaClass aClass = ms.FindClassById(baseRef.ClassId);
            if (aClass == null)
            {
                // An unknown class yields an empty definition rather than the null returned for a
                // missing workflow artifact.
                return new AlfaViewDef();
            }

            bool showEmptyValues = ms.User.UserSettings.ShowEmptyProfileValues;
            string caption = "";
            string fullClassName = ms.GetClassAndStereotypeName(baseRef);
            AlfaClassSettings aClassSettings = ms.Solution.GetClassSettings(fullClassName, false);
            List<AlfaProperty> groupProperties = ms.Solution.GetGroupProperties(aClass, aClassSettings, grEntry);

            AlfaClassPropGroups classPropSetts = null;
            if (aClassSettings != null)
            {
                classPropSetts = aClassSettings.PropertyGroups.Find((AlfaClassPropGroups c) => { return c.Name == grEntry.Name; });
            }
            // When class group settings exist but have no caption, the caption stays empty; the
            // entry caption and the model's property group are consulted only when no class group
            // settings match.
            if (classPropSetts != null)
            {
                if (!string.IsNullOrEmpty(classPropSetts.Caption))
                    caption = Tr.TranslateMM(classPropSetts.Caption);
            }
            else if (!string.IsNullOrEmpty(grEntry.Caption))
                caption = Tr.TranslateMM(grEntry.Caption);
            else
            {
                AlfaPropertyGroup propGroup = ms.ClassModelManager.FindbyPropGrpName(grEntry.Name);
                caption = propGroup != null ? Tr.TranslateMM(propGroup.Caption) : grEntry.Name;
            }
            // Strips this view's name prefix. For example, Name "Main" and page entry
            // "Main_Details" give "Details", which is then used for the content-area item lookup.
            string objViewName = pageEntry.Name;
            if (objViewName.StartsWith(Name + "_"))
            {
                objViewName = objViewName.Substring((Name + "_").Length);
            }
            // A caption from the content-area item settings overrides every caption chosen above.
            ClassContentItemSettings settings = ClassSettings?.GetCAItemSettings(objViewName, grEntry.Name);
            if (settings != null && !string.IsNullOrEmpty(settings.Caption))
                caption = settings.Caption;
            // create the viewdef and control
            (AlfaViewDef viewDef, AlfaControlDef groupControl) = CreateViewDefAndGroupControlForPropGroup(caption);

            // Class properties are added only when class settings exist and the group has
            // properties; generic attributes and query properties are added regardless.
            if (aClassSettings != null && groupProperties.Count > 0)
            {
                if (classPropSetts != null)
                {
                    // reorg the properties, added ones form the beginning of the list
                    List<AlfaProperty> propsNew = new List<AlfaProperty>();
                    // Listed names move to the front in list order and the rest keep their order.
                    // For example, added [C, A] with group [A, B, C] gives [C, A, B]; names not in
                    // the group are ignored.
                    foreach (string name in classPropSetts.AddedGrpProperties)
                    {
                        AlfaProperty p = groupProperties.Where(p => p.Name == name).FirstOrDefault();
                        if (p != null)
                        {
                            propsNew.Add(p);
                            groupProperties.Remove(p);
                        }
                    }
                    propsNew.AddRange(groupProperties);
                    groupProperties = propsNew;
                }
                else
                {
                    // Without group settings, the ordering comes from the content area named like
                    // this view. Its item settings are looked up with the unstripped page entry
                    // name.
                    ClassContentAreaSettings caSettings = aClassSettings.ContentAreas.Where(c => c.Name == this.Name).FirstOrDefault();
                    if (caSettings != null)
                    {
                        ClassContentItemSettings caitSettings = caSettings.GetCAItemSettings(pageEntry.Name, grEntry.Name);
                        List<string> sortedAddedProps = caitSettings?.Properties.Select(p => p.Name).ToList();
                        if (caitSettings != null && caitSettings.Properties.Any())
                        {
                            List<AlfaProperty> propsNew = new List<AlfaProperty>();
                            foreach (string name in sortedAddedProps)
                            {
                                AlfaProperty p = groupProperties.Where(p => p.Name == name).FirstOrDefault();
                                if (p != null)
                                {
                                    propsNew.Add(p);
                                    groupProperties.Remove(p);
                                }
                            }
                            propsNew.AddRange(groupProperties);
                            groupProperties = propsNew;
                        }
                    }
                }

                // A property gets a control only if it matches the workspaces for an empty class
                // filter and for the class-with-stereotype name, and its access right for
                // BaseReference is not NoAccess.
                foreach (AlfaProperty p in groupProperties)
                {
                    if (ms.Solution.IsMatchWorkspaces(p, "") && ms.Solution.GetClassPropertyAccessRight(fullClassName, p.Name, BaseReference) != PropAccessRight.NoAccess)
                    {
                        string classWithStereotype = ms.GetClassAndStereotypeName(baseRef);
                        if (ms.Solution.IsMatchWorkspaces(p, classWithStereotype))
                            CreatePropControlDef(groupControl, aClass, p, baseRef, classWithStereotype, showEmptyValues);
                    }
                }
            }
            // add generic attributes
            List<GenericAttribute> genericAttrs = ms.ClassModelManager.GetGroupGenericAttributes(baseRef, grEntry.Name, ModelSource);
            if (genericAttrs.Count > 0)
            {

                foreach (GenericAttribute genAttr in genericAttrs)
                {
                    ValueControlDef def = new ValueControlDef();
                    groupControl.Controls.Add(def); // NOTE: Must be suceeded by groupControl.HandleGroupChildren();
                    string genAttrName = genAttr.Name;
                    // The name translation for the data culture is used only when it is defined;
                    // otherwise the raw attribute name stays as the caption.
                    if (genAttr.NameTranslations != null)
                    {
                        AlfaTrValue aTrVal = genAttr.NameTranslations.FindByCulture(ms.DataCulture);
                        if (aTrVal != null && aTrVal.Defined())
                        {
                            genAttrName = aTrVal.Datum;
                        }
                    }
                    def.Caption = genAttrName;
                    def.SubType = "GenericAttribute";
                    def.Name = genAttr.Name;
                    def.PropertyName = genAttr.Name;
                    def.ValueControlDef.PropName = genAttr.Name;
                    def.Reference = genAttr.Reference;
                    // Url attributes render as HTML at width 100, and Boolean attributes use an
                    // edit control.
                    if (genAttr.Type == AttributeType.Url)
                    {
                        def.ValueControlDef.DisplayStyle = ValueDisplayStyle.HTML;
                        def.Width = 100;
                    }
                    if (genAttr.Type == AttributeType.Boolean)
                    {
                        def.ValueControlDef.DisplayStyle = ValueDisplayStyle.EditControl;
                    }
                    def.ShowEmptyValue = showEmptyValues;
                    // Binds the control's OnSubmit to OnButtonClick, as is done for property and
                    // query controls.
                    AlfaMethod method = new AlfaMethod("OnSubmit", "OnButtonClick");
                    def.Methods.Add(method);
                }
            }

            // Role-type controls are held back and appended after all other query controls,
            // keeping their relative order.
            if (associatedQueryProperties.Length > 0)
            {
                var groupControlControls = groupControl.Controls;
                List<AlfaControlDef> roleTypeControlDefs = new List<AlfaControlDef>();
                foreach (AlfaQueryProperty prop in associatedQueryProperties)
                {
                    var rvcd = CreateRoleTypeOrIndicatorControlDef(prop);
                    if (prop.Type == "RoleType")
                    {
                        roleTypeControlDefs.Add(rvcd);
                    }
                    else
                    {
                        AlfaControlDef controlDef = rvcd;
                        if (prop.Type?.Equals("indicator", StringComparison.OrdinalIgnoreCase) ?? false)
                        {
                            // Take only the part after the "/" as the caption, which is the actual indicator name
                            string controlCaption = controlDef?.Caption;
                            if (controlCaption != null)
                            {
                                // Keeps the text after the last slash. For example, "Group/Risk"
                                // becomes "Risk", and a caption without a slash is left unchanged.
                                int index = controlCaption.LastIndexOf('/');
                                if (index != -1)
                                {
                                    controlDef.Caption = controlCaption.Substring(index + 1);
                                }
                            }
                        }
                        groupControlControls.Add(controlDef);
                    }
                }
                groupControlControls.AddRange(roleTypeControlDefs);
            }

            return viewDef;
        }

        /// <summary>
        /// A RoleTypeQueryProperty gets a RoleValueControlDef; any other property is cast to
        /// IndicatorTypeQueryProperty, so callers must pass only these two kinds. The control
        /// submits on change through OnButtonClick.
        /// </summary>
        private AlfaControlDef CreateRoleTypeOrIndicatorControlDef(AlfaQueryProperty qp)
        {
            ValueControlDef rvcd;
            if (qp is RoleTypeQueryProperty rtqp)
            {
                rvcd = new RoleValueControlDef(rtqp.RoleTypeTraits);
            }
            else
            {
                rvcd = new IndicatorValueControlDef(((IndicatorTypeQueryProperty)qp).IndicatorTypeProperties);
            }
            rvcd.Caption = qp.ShowName;
            rvcd.Name = qp.Name;
            rvcd.PropertyName = qp.Name;
            rvcd.Reference = qp.Reference;
            rvcd.ValueControlDef.PropName = qp.Name;
            rvcd.Methods.Add(new AlfaMethod("OnSubmit", "OnButtonClick"));
            rvcd.Submit = true;
            return rvcd;
        }
        /// <summary>
        /// Adds a property value control to the group before filling it. Text and Xml types use an
        /// edit control, and Url uses HTML at width 100. Rich text is enabled only for other types
        /// whose class reports rich-text support for the property.
        /// </summary>
        void CreatePropControlDef(AlfaControlDef groupCtrl, AlfaClass aClass, AlfaProperty p, AlfaReference baseRef, string fullClassName, bool showEmptyValues)
        {
            ValueControlDef def = new ValueControlDef();
            groupCtrl.Controls.Add(def); // NOTE: Must be suceeded by groupControl.HandleGroupChildren();
            def.Wfs_ArtifactRef = baseRef;
            def.Caption = Tr.TranslateMM(ms.Solution.GetClassPropertyCaption(fullClassName, p.Name, true));
            def.SubType = "Property";
            def.Name = p.Name;
            def.PropertyName = p.Name;
            def.ValueControlDef.PropName = p.Name;
            if (p.Type == AlfaValueType.Text || p.Type == AlfaValueType.Xml)
            {
                def.ValueControlDef.DisplayStyle = ValueDisplayStyle.EditControl;
            }
            else if (p.Type == AlfaValueType.Url)
            {
                def.ValueControlDef.DisplayStyle = ValueDisplayStyle.HTML;
                def.Width = 100;
            }
            else if (aClass.GetEffectiveHasRichText(p))
            {
                def.IsRichTextCapable = true;
            }
            def.ShowEmptyValue = showEmptyValues;
            AlfaMethod method = new AlfaMethod("OnSubmit", "OnButtonClick");
            def.Methods.Add(method);
        }

        /// <summary>
        /// The view is handled by PropertyGroupViewHandler, found by its assembly name and full
        /// type name, and is entered through OnEnterView. The group control is returned as well so
        /// callers can add child controls to it directly.
        /// </summary>
        private static (AlfaViewDef viewDef, AlfaControlDef groupCtrl) CreateViewDefAndGroupControlForPropGroup(string aViewCaption)
        {
            AlfaViewDef viewDef = new AlfaViewDef
            {
                Name = "property_group_view_def",
                Caption = aViewCaption,
                AssemblyName = typeof(PropertyGroupViewHandler).Assembly.GetName().Name
            };
            viewDef.AssemblyClass = typeof(PropertyGroupViewHandler).FullName;
            AlfaMethod method = new AlfaMethod("OnEnterView", "OnEnterView");
            viewDef.Methods.Add(method);
            AlfaControlDef groupControl = new AlfaControlDef();
            viewDef.Controls.Add(groupControl);
            groupControl.Type = "GroupBox";
            groupControl.SubType = "Attributes";
            return (viewDef, groupControl);
        }

        /// <summary>
        /// Skips creation when the base reference is empty, when the flag is off, or when there is
        /// neither a profile definition nor any property-group entry.
        /// </summary>
        private void CreateProfileButton()
        {
            bool shouldSkipProfileButtonCreate = BaseReference.IsEmpty;

            shouldSkipProfileButtonCreate |= !ShouldCreateProfileButton;

            shouldSkipProfileButtonCreate |= ObjectViewDef.GetProfileDef() == null &&
                !ObjectViewDef.Entries.Cast<AlfaViewEntry>().Any(e => e.Type == AlfaViewEntry.Types.PropertyGroup);

            if (shouldSkipProfileButtonCreate)
            {
                return;
            }
            // Created at index 0 so the profile page comes before the other content buttons.
            AlfaButton profileButton = contentRoot.CreateChildButton(0);
            profileButton.View = ProfileId;
            profileButton.Name = ProfileId + "_Content_Page";
            if (objViewDef != null && !string.IsNullOrWhiteSpace(objViewDef.Caption))
            {
                profileButton.Caption = Tr.TranslateMM(objViewDef.Caption);
            }
            else
            {
                // Falls back to profileCaption when the object view definition has no non-blank
                // caption.
                profileButton.Caption = profileCaption;
            }
        }

        /// <summary>
        /// Creates a widget button whose view object is the indicator widget view definition. The
        /// id suffix is the content root's current menu item count in invariant format; for
        /// example, Id "ov1" with 3 items gives "ov1_widget_view_btn_3".
        /// </summary>
        AlfaButton CreateIndicatorWidgetViewButton(AlfaButton parentButton, AlfaViewEntry viewEntry)
        {
            AlfaButton button = parentButton.CreateChildButton();
            button.View = "Widget";
            ObjectViewRuntimeTagOptions ors = button.OvRuntimeOptions();
            ors.ViewDef = CreateIndicatorWidgetViewDefinition(viewEntry);
            ors.ViewEntry = viewEntry;
            ors.ViewObject = ors.ViewDef;
            button.Caption = string.Empty;
            button.Id = Id + "_widget_view_btn_" + contentRoot.MenuItems.Count.ToString(CultureInfo.InvariantCulture);
            ors.CAInfo = currentRTInfo;
            return button;
        }

        /// <summary>
        /// Registers the definition with AlfaWidgetManager before returning it.
        /// </summary>
        AlfaViewDef CreateIndicatorWidgetViewDefinition(AlfaViewEntry viewEntry)
        {
            AlfaViewDef viewDef = new AlfaViewDef
            {
                Name = "widget_view_def",
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlan.ObjectViews.IndicatorWidgetViews.IndicatorWidgetView",
                ViewEntry = viewEntry
            };
            viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));
            AlfaWidgetManager.AddPresentationObjectDef(viewDef);
            return viewDef;
        }

        /// <summary>
        /// Same as the indicator widget button except for the view class and the "_ev_" id infix.
        /// Its id is also counted from the content root rather than from the parent button.
        /// </summary>
        AlfaButton CreateEvaluationWidgetButton(AlfaButton parentButton, AlfaViewEntry viewEntry)
        {
            AlfaButton button = parentButton.CreateChildButton();
            button.View = "Widget";
            ObjectViewRuntimeTagOptions ors = button.OvRuntimeOptions();
            ors.ViewDef = CreateEvaluationWidgetViewDefinition(viewEntry);
            ors.ViewEntry = viewEntry;
            ors.ViewObject = ors.ViewDef;
            ors.CAInfo = currentRTInfo;
            button.Caption = string.Empty;
            button.Id = Id + "_ev_widget_view_btn_" + contentRoot.MenuItems.Count.ToString(CultureInfo.InvariantCulture);
            return button;
        }

        /// <summary>
        /// Registers the evaluation widget definition with AlfaWidgetManager before returning it.
        /// </summary>
        private AlfaViewDef CreateEvaluationWidgetViewDefinition(AlfaViewEntry viewEntry)
        {
            AlfaViewDef viewDef = new AlfaViewDef
            {
                Name = "widget_view_def",
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlan.ObjectViews.IndicatorWidgetViews.EvaluationWidgetView",
                ViewEntry = viewEntry
            };
            viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));
            AlfaWidgetManager.AddPresentationObjectDef(viewDef);
            return viewDef;
        }

        /// <summary>
        /// Fills the profile button only while its runtime options are empty, so repeated calls do
        /// not rebuild it. The property-group view definitions come from the legacy support, are
        /// stored on the button, and then get their buttons.
        /// </summary>
        private void CreateProfileView()
        {
            AlfaButton profileButton = contentRoot.FindButtonByName(ProfileId + "_Content_Page");
            if (profileButton != null && profileButton.OvRuntimeOptions().Empty)
            {
                var legacyOVSupport = new LegacyObjectViewSupport(this);

                List<AlfaViewDef> guestItemGroupViews = legacyOVSupport.CreatePropertyGroupViewDefs();
                profileButton.OvRuntimeOptions().ViewDefs = guestItemGroupViews;
                CreateProprtyGroupViewButtons(guestItemGroupViews);
            }
        }

        /// <summary>
        /// Makes a page button for each report or graphic-view entry that is not excluded by the
        /// local scheme or the solution, passes its visibility conditions, and is not excluded by
        /// the customization.
        /// </summary>
        private void CreateRootViewsButtons()
        {
            AlfaObjectViewCstm objectViewScheme = GetObjectViewCustomization(objViewDef.Name);

            for (int i = 0; i < objViewDef.Entries.Count; i++)   // list of over visualisztions
            {
                AlfaViewEntry viewEntry = objViewDef.Entries[i];

                if (!viewEntry.IsReport && !viewEntry.IsGraphicView)
                    continue;

                if (viewEntry.Type == AlfaViewEntry.Types.GraphicView &&
                    ((LocalViewScheme != null && LocalViewScheme.IsViewExcluded(objViewDef.Entries[i].Name)) ||
                     ms.Solution.IsViewExcluded(objViewDef.Entries[i].Name)))
                {
                    continue;
                }

                if (!ExecutionConditions(viewEntry.VisibilityConditions,
                        string.Format(Tr.Translate("Object View {0} Entry {1}"), objViewDef.Name, objViewDef.Entries[i].Name)))
                {
                    continue;
                }

                AlfaViewEntryCstm viewEntryScheme = null;
                if (objectViewScheme != null)
                {
                    viewEntryScheme = objectViewScheme.Entries.Find(viewEntry);
                }
                if (viewEntryScheme != null && viewEntryScheme.IsExcluded)
                {
                    continue;
                }

                AlfaButton pageButton = contentRoot.CreateChildButton();
                pageButton.View = "Page";
                pageButton.Name = "Page_" + viewEntry.Name;

                // A page whose view button cannot be created is removed again. For example, Name
                // "OV" with graphic entry "Chart" gives "OV__Page_Chart__GraphicView_Chart" before
                // EnsureValidId.
                AlfaButton pageObject = CreateViewButton(pageButton, viewEntry, viewEntryScheme);
                if (pageObject != null)
                {
                    pageObject.OvRuntimeOptions().PersistentNameForContentArea = OVButtonExtentions.EnsureValidId($"{Name}__{pageButton.Name}__{viewEntry.Type}_{viewEntry.Name}");
                    pageButton.Caption = pageObject.Caption;
                }
                else
                {
                    contentRoot.RemoveChildButton(pageButton);
                }
            }
        }

        // Create Workspace Buttons
        private void CreateWorkspaceButtons()
        {
            // The profile button may still be missing here, in which case the overload gets a null
            // parent.
            if (ShouldCreateProfileButton)
            {
                AlfaButton profileButton = contentRoot.FindButtonByName(ProfileId + "_Content_Page");
                List<AlfaViewEntry> wsEntries = GetVisibleWorkspaces();
                CreateWorkspaceButtons(profileButton, wsEntries);
            }
        }

        // Create Workspace Buttons for children
        private void CreateWorkspaceButtons(AlfaButton aParentBtn, List<AlfaViewEntry> wsEntries)
        {
            AlfaObjectViewCstm objectViewScheme = GetObjectViewCustomization(objViewDef.Name);
            for (int i = 0; i < wsEntries.Count; i++)
            {
                AlfaViewEntry entry1 = wsEntries[i];
                AlfaWorkSpaceDef aWorkSpaceDef = ms.ViewManager.GetWorkSpaceDef(entry1.Name);

                AlfaViewEntryCstm objScheme = null;
                if (objectViewScheme != null)
                    objScheme = objectViewScheme.Entries.Find(entry1);

                if (objScheme != null && objScheme.IsExcluded)
                    continue;

                if (BaseReference.IsEmpty)
                {
                    AlfaButton aNextBtn = contentRoot.CreateChildButton();
                    aNextBtn.View = "Page";
                    BuildWsPageButton(aNextBtn, entry1, aWorkSpaceDef, objScheme);
                }

                if (aParentBtn != null)
                {
                    AlfaButton aNextBtn = aParentBtn.CreateChildButton();
                    aNextBtn.View = "WorkSpaceItem";
                    BuildWsButton(aNextBtn, entry1, aWorkSpaceDef, objScheme);
                }
            }
        }

        /// <summary>
        /// Expansion comes from the entry and is overridden by the customization. Children are
        /// added only for visible child entries that yield a view object. The "workspace_view_def"
        /// name set on the view definition is what BuildWsViewsDefs later looks for.
        /// </summary>
        void BuildWsButton(AlfaButton wsBtn, AlfaViewEntry wsEntry, AlfaWorkSpaceDef wsDef, AlfaViewEntryCstm wsCstm)
        {
            wsBtn.Name = wsDef.Name;
            wsBtn.Caption = Tr.TranslateMM(wsDef.Caption);
            wsBtn.Hint = Tr.TranslateMM(wsDef.Comment);
            wsBtn.IsExpanded = wsEntry.ExpandInProfile;
            if (wsCstm != null)
            {
                wsBtn.IsExpanded = wsCstm.ExpandInProfile;
            }

            AlfaViewDef viewDef = new AlfaViewDef();
            wsBtn.OvRuntimeOptions().PersistentNameForContentArea = OVButtonExtentions.EnsureValidId($"{Name}__{wsEntry.Type}_{wsEntry.Name}");
            viewDef.Name = "workspace_view_def";
            viewDef.Type = AlfaViewDef.Types.GraphicView;

            var childEntries = GetVisibleWorkspaceChildEntries(wsEntry);
            for (int i = 0; i < childEntries.Count; i++)
            {
                AlfaViewEntry viewEntry = childEntries[i];
                (string caption, string hint, _, object viewObject) = GetForButtonDataFromViewEntry(viewEntry, string.Empty);

                if (viewObject != null)
                {
                    AlfaButton childButton = wsBtn.CreateChildButton();
                    childButton.Caption = caption;
                    childButton.Hint = hint;
                    childButton.OvRuntimeOptions().ViewObject = viewObject;
                    childButton.OvRuntimeOptions().ViewEntry = viewEntry;
                    childButton.OvRuntimeOptions().CAInfo = currentRTInfo;
                }
            }
            wsBtn.OvRuntimeOptions().ViewDef = viewDef;
        }

        /// <summary>
        /// Links only the direct children of the profile button whose view definition is named
        /// "workspace_view_def". The ToList takes a snapshot before BuildWsViewLinks runs for each.
        /// </summary>
        void BuildWsViewsDefs()
        {
            AlfaButton profileButton = contentRoot.FindButtonByName(ProfileId + "_Content_Page");
            if (profileButton == null)
            {
                return;
            }
            foreach (var workspace in profileButton.MenuItems.Cast<AlfaButton>()
                .Where(b => b.Tag != null &&
                            b.OvRuntimeOptions().ViewDef != null &&
                            b.OvRuntimeOptions().ViewDef.Name == "workspace_view_def").ToList())
            {
                BuildWsViewLinks(workspace);
            }
        }
    }
}
