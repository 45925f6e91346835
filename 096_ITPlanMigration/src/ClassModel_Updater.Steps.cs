using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
    public partial class ClassModel_Updater : AlfaExecutable
    {
        /// <summary>
        /// Name prefix of the Fill-docked panel that holds one DataSet presentation of a report view
        /// (the panel is named prefix + the presentation's name).
        /// </summary>
        private const string DataSetPanelNamePrefix = "DataSetPanel_";

        /// <summary>The property group that holds the customer's own (public) properties from 11.0 on.</summary>
        private const string AdditionalDetailsPropertyGroup = "Additional Details";

        /// <summary>The view handler of the affected architecture reports, as their views name it.</summary>
        private const string AffectedArchReportViewHandler = "ITPlanSolution.AffectedArchReport_ViewHandler";

        /// <summary>
        /// The own properties of the blockout calendar item class that still stand public become
        /// protected, like the other properties the product ships.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateBlockoutCalendarItemProtectedPropsAttributes(AlfaMMDesignHelper aHelper)
        {
            AlfaClass cls = Cntx.ModelSource.FindClassByName("BlockoutCalendarItem");
            if (cls == null)
                return;
            foreach (AlfaProperty prop in cls.Properties)
            {
                if (prop.Accessibility == AlfaAccessibility.Public)
                {
                    prop.Accessibility = AlfaAccessibility.Protected;
                    aHelper.MMManager.SetClassChanged(cls);
                    aHelper.MMManager.ClassChanged = true;
                }
            }
            if (aHelper.MMManager.ClassChanged)
                aHelper.MMManager.SaveIntoDatabase();
        }

        /// <summary>
        /// Logs every class operation that a class holds more than once under the same name; the
        /// operations themselves are left as they are.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CheckDuplicateClassOperation(AlfaMMDesignHelper aHelper)
        {
            foreach (AlfaClass cls in Cntx.ModelSource.Classes)
            {
                HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (ClassOperation oper in cls.Operations)
                {
                    if (!names.Add(oper.Name))
                        aHelper.DesignManager.Tracer.WriteLogError(string.Format("Class '{0}' holds the class operation '{1}' more than once.", cls.Name, oper.Name));
                }
            }
        }

        /// <summary>
        /// A Stereotype property whose default value names no stereotype of its class loses that
        /// default.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void ClearInvalidStereotypeDefaultValue(AlfaMMDesignHelper aHelper)
        {
            foreach (AlfaClass cls in Cntx.ModelSource.Classes)
            {
                AlfaProperty prop = cls.Properties.Find(p => p.Name == "Stereotype");
                if (prop == null || AlfaValue.IsNullOrEmpty(prop.DefaultValue))
                    continue;
                if (cls.Stereotypes.Find(prop.DefaultValue.ToString()) == null)
                {
                    prop.DefaultValue = null;
                    aHelper.MMManager.SetClassChanged(cls);
                    aHelper.MMManager.ClassChanged = true;
                }
            }
            if (aHelper.MMManager.ClassChanged)
                aHelper.MMManager.SaveIntoDatabase();
        }

        /// <summary>
        /// The own properties of the report class get 'Access in User Interface' ReadAccess.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void AdaptReportProperties49871(AlfaMMDesignHelper aHelper)
        {
            AlfaClass cls = Cntx.ModelSource.FindClassByName(AlfaReportBase.REPORT_CLASS);
            if (cls == null)
                return;
            foreach (AlfaProperty prop in cls.Properties)
            {
                if (prop.AccessRight != PropAccessRight.ReadAccess)
                {
                    prop.AccessRight = PropAccessRight.ReadAccess;
                    aHelper.MMManager.SetClassChanged(cls);
                    aHelper.MMManager.ClassChanged = true;
                }
            }
            if (aHelper.MMManager.ClassChanged)
                aHelper.MMManager.SaveIntoDatabase();
        }

        /// <summary>
        /// Every custom property (a public property a class declares itself) gets 'Access in User
        /// Interface' WriteAccess.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetAccessInUserInterfacteWriteAccessForAllCustomProperties(AlfaMMDesignHelper aHelper)
        {
            foreach (AlfaClass cls in Cntx.ModelSource.Classes)
            {
                foreach (AlfaProperty prop in cls.Properties)
                {
                    if (prop.IsPublic && prop.AccessRight != PropAccessRight.WriteAccess)
                    {
                        prop.AccessRight = PropAccessRight.WriteAccess;
                        aHelper.MMManager.SetClassChanged(cls);
                        aHelper.MMManager.ClassChanged = true;
                    }
                }
            }
            if (aHelper.MMManager.ClassChanged)
                aHelper.MMManager.SaveIntoDatabase();
        }

        /// <summary>
        /// Every custom property (a public property a class declares itself) joins the 'Additional
        /// Details' property group.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void IncludeCustomPropertiesInAdditionalDetailsPropertyGroup(AlfaMMDesignHelper aHelper)
        {
            foreach (AlfaClass cls in Cntx.ModelSource.Classes)
            {
                foreach (AlfaProperty prop in cls.Properties)
                {
                    if (prop.IsPublic && !prop.Group.Contains(AdditionalDetailsPropertyGroup))
                    {
                        prop.Group.Add(AdditionalDetailsPropertyGroup);
                        aHelper.MMManager.SetClassChanged(cls);
                        aHelper.MMManager.ClassChanged = true;
                    }
                }
            }
            if (aHelper.MMManager.ClassChanged)
                aHelper.MMManager.SaveIntoDatabase();
        }

        /// <summary>
        /// A class setting that lists a system content repository item more than once (by name)
        /// keeps the first entry only.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void DeleteDuplicatedSystemContentRepoItemsFromClassSettings(AlfaMMDesignHelper aHelper)
        {
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            bool changed = false;
            foreach (AlfaClassSettings settings in vm.ClassSettingsArray)
            {
                HashSet<string> names = new HashSet<string>();
                int before = settings.SystemContentRepoItems.Count;
                settings.SystemContentRepoItems.RemoveAll(item => !names.Add(item.Name));
                if (settings.SystemContentRepoItems.Count != before)
                {
                    vm.ChangeObject(settings);
                    changed = true;
                }
            }
            if (changed)
                vm.SaveIntoDatabase();
        }

        /// <summary>
        /// Logs every selector customization of a view scheme (a view's or a presentation
        /// object's) whose custom selector or custom in-place selector names no selector
        /// definition; the customizations themselves are left as they are.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void ValidateCustomSelectorsDefinition(AlfaMMDesignHelper aHelper)
        {
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            foreach (AlfaViewScheme vs in vm.ViewSchemes)
            {
                foreach (AlfaViewSchemeItem item in vs.Items.GetAsArray())
                {
                    AlfaSelectorUsageCstmArray selectors = item is AlfaViewCstm view ? view.Selectors
                        : item is AlfaPresObjectCstm presObj ? presObj.Selectors : null;
                    for (int i = 0; selectors != null && i < selectors.Count; i++)
                    {
                        AlfaSelectorUsageCstm sel = selectors[i];
                        foreach (string selectorName in new[] { sel.CustomSelector, sel.CustomInplaceSelector })
                        {
                            if (!string.IsNullOrEmpty(selectorName) && vm.GetSelectorDef(selectorName) == null)
                                aHelper.DesignManager.Tracer.WriteLogError(string.Format("View scheme '{0}', customization '{1}': the selector usage '{2}' names the selector '{3}', which does not exist.",
                                    vs.Name, item.Name, sel.Name, selectorName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The affected architecture reports (report views handled by
        /// ITPlanSolution.AffectedArchReport_ViewHandler) whose matrix control does not yet hand
        /// deletions to the handler get the control's OnDeleteInstance method, as the handler's
        /// CreateView gives it to new reports.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateOnDeleteInstanceAffectedArchitectureReport(AlfaMMDesignHelper aHelper)
        {
            AlfaReportManager rm = Cntx.ModelSource.ReportManager;
            bool changed = false;
            foreach (AlfaReport report in rm.Reports)
            {
                AlfaViewDef def = report.ViewDef;
                if (def == null || def.AssemblyClass != AffectedArchReportViewHandler)
                    continue;
                AlfaControlDef matrix = def.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "AffinityMatrix");
                if (matrix == null || matrix.Methods.FindByType("OnDeleteInstance") != null)
                    continue;
                matrix.Methods.Add(new AlfaMethod("OnDeleteInstance", "OnDeleteInstance"));
                rm.ChangeObject(report);
                changed = true;
            }
            if (changed)
                rm.SaveIntoDatabase();
        }

        /// <summary>
        /// The rights manager definition (XML object "RightsManager") that hands single objects to the
        /// solution's rights manager (OnGetObjectRights) gets the batch method OnGetMultipleObjectsRights
        /// beside it, which the rights manager calls for many objects at once.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void IncludeOnGetMultipleObjectsRightsInRightsManager(AlfaMMDesignHelper aHelper)
        {
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            AlfaXmlObject xmlObject = vm.GetXmlObjectDef("RightsManager");
            if (xmlObject == null || string.IsNullOrEmpty(xmlObject.XmlDef))
                return;
            AlfaRightsManagerDef def = new AlfaRightsManagerDef();
            if (!XmlSerializableUtils.ReadXml(def, AlfaRightsManagerDef.XMLTAG, xmlObject.XmlDef))
                return;
            if (def.Methods.FindByType("OnGetObjectRights") == null || def.Methods.FindByType("OnGetMultipleObjectsRights") != null)
                return;
            def.Methods.Add(new AlfaMethod("OnGetMultipleObjectsRights", "OnGetMultipleObjectsRights"));
            xmlObject.XmlDef = XmlSerializableUtils.WriteXml(def);
            vm.ChangeObject(xmlObject);
            vm.SaveIntoDatabase();
        }
    }
}
