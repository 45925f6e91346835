/*
 * Builds the property-grid description of a categorized visual item against its design template,
 * supplies drop-down lists for four of its members and checks edits before they are applied. The
 * constructor hides XmlDef in light design mode and gives an empty layout template the value
 * "Default". HasMemberCollection and IsMemberCollectionExclusive mark the same four member names
 * as chosen from a list, and GetMemberCollection hands each one to its own helper. The drill-down
 * target list is built from the drill-down type already stored on the item, so ChangeMember clears
 * the target whenever the type member is edited.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ZendeLin
{
    public class CategorizedVisualItemDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The object passed to the base as the described object, kept with its own type so the
        /// helpers can read DrillDownType and write DrillDownTarget directly.
        /// </summary>
        private CategorizedVisualItem _cvi;

        public CategorizedVisualItemDescriptor(IAlfaPropertyGrid aGrid, CategorizedVisualItem anObj) 
            : base(aGrid, anObj, "Categorized Visual Item Definition", "ZendeLin.CategorizedVisualItemTemplate,ZendeLin")
        {
            _cvi = anObj;
            // FindMember can return null if the template has no such member, so the hide is
            // guarded.
            if (IsDesignLight)
            {
                AlfaMemberDescriptor xmlDef = FindMember("XmlDef");
                if (xmlDef != null)
                    xmlDef.Visible = false;
            }
            // When this descriptor is built, a missing layout template is set to "Default";
            // an earlier value is kept.
            if (string.IsNullOrEmpty(anObj.LayoutTemplate))
                anObj.LayoutTemplate = "Default";
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // CheckName throws on a bad or duplicate name, so the base never stores such a value.
            if (md.Name == "Name")
                CheckName(md, (string)aVal);
            // The grid shows drill-down types by their description text, so the chosen description
            // is matched back to the enum and the base is given the enum name; choosing the
            // description of Report passes "Report". A value that matches no description goes to
            // the base unchanged.
            if (md.Name == "DrillDownType_Design")
            {
                // The old target belonged to the old type's list (see GetDrillDownTargets), so it
                // is cleared before the new type is stored, even when no description matches.
                _cvi.DrillDownTarget = "";
                foreach(AlfaViewType aType in EnumCommonExtensions.ToEnumerable<AlfaViewType>())
                {
                    if (aType.GetDescription() == aVal as string)
                        return base.ChangeMember(md, aType.ToString());
                }
            }
            return base.ChangeMember(md, aVal);
        }

        public void CheckName(AlfaMemberDescriptor md, string aName)
        {
            // The shared name check runs first, with the arguments false and 128.
            MMDesignUtils.CheckName(aName, false, 128);
            // A name already in use is allowed only when it belongs to the object being edited, as
            // when the name is set to its current value; any other owner raises an
            // ArgumentException for the "Name" parameter with a translated message.
            CategorizedVisualItem oldCVI = grid.ModelSource.ViewManager.CategorizedVisualItems[aName];
            if (oldCVI == null)
                return;
            if (oldCVI != md.Owner.BaseObject)
                throw new ArgumentException(Tr.Translate("An categorized visual item with the same name already exists."),
                                                Tr.Translate("Name"));
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "CategorizedVisualItemCategory")
                return true;
            if (md.Name == "DrillDownType_Design")
                return true;
            if (md.Name == "DrillDownTarget")
                return true;
            if (md.Name == "ContentRepoSection")
                return true;
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "CategorizedVisualItemCategory")
                return true;
            if (md.Name == "DrillDownType_Design")
                return true;
            if (md.Name == "DrillDownTarget")
                return true;
            if (md.Name == "ContentRepoSection")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaViewManager viewManager = grid.ModelSource.ViewManager;
            if (md.Name == "CategorizedVisualItemCategory")
                return GetCategories();
            if (md.Name == "DrillDownType_Design")
                return GetDrillDownTypes();
            if (md.Name == "DrillDownTarget")
                return GetDrillDownTargets();
            if (md.Name == "ContentRepoSection")
                return GetContentRepoSections();
                       
            return base.GetMemberCollection(md);
        }

        private StandardValuesCollection GetCategories()
        {
            List<string> res = new List<string>();
            // Categories are the native values of every item in the model enum
            // "CategorizedVisualItem_Category", sorted as text.
            foreach (AlfaEnumItem enumItem in grid.ModelSource.EnumManager.FindEnum("CategorizedVisualItem_Category").Items)
            {
                res.Add(enumItem.NativeValue);
            }
            res.Sort();
            return new StandardValuesCollection(res);
        }

        private StandardValuesCollection GetDrillDownTypes()
        {
            // Five view types are offered, by description rather than enum name, and sorted by
            // that text, which is why ChangeMember has to map the chosen text back.
            List<string> res = new List<string>();
            res.Add(AlfaViewType.ObjectView.GetDescription());
            res.Add(AlfaViewType.Report.GetDescription());
            res.Add(AlfaViewType.DataWorkbench.GetDescription());
            res.Add(AlfaViewType.BusinessFunction.GetDescription());
            res.Add(AlfaViewType.ActionView.GetDescription());
            res.Sort();
            return new StandardValuesCollection(res);
        }

        private StandardValuesCollection GetDrillDownTargets()
        {
            List<string> res = new List<string>();
            FindMember("DrillDownType_Design").GetValue(null);
            // The list is keyed on the enum stored on the item.
            AlfaViewType viewType = _cvi.DrillDownType;

            switch((viewType))
            {
                case AlfaViewType.ObjectView:
                foreach(AlfaViewDef aView in ms.ViewManager.Views)
                {
                    res.Add(aView.Name);
                }
                break;
                case AlfaViewType.Report:
                foreach(AlfaReport report in ms.ReportManager.Reports)
                {
                    res.Add(report.Name);
                }
                break;
                case AlfaViewType.DataWorkbench:
                foreach(AlfaCore.DataWorkbench.DataWorkbenchDef dataWorkbench in ms.DataWorkbenchManager.DataWorkbenches)
                {
                    res.Add(dataWorkbench.Name);
                }
                break;
                case AlfaViewType.BusinessFunction:
                foreach(AlfaBFunction function in ms.ViewManager.BusinessFunctions)
                {
                    res.Add(function.Name);
                }
                break;
                // ActionView and WorkSpace both list object views; a type with no case gives an
                // empty list.
                case AlfaViewType.ActionView:
                case AlfaViewType.WorkSpace:
                foreach(AlfaObjectViewDef objectView in ms.ViewManager.ObjectViews)
                {
                    res.Add(objectView.Name);
                }
                break;
            }
            res.Sort();
            return new StandardValuesCollection(res);
        }

        private StandardValuesCollection GetContentRepoSections()
        {
            // Sections are the use-case manager's categories for the content repository use case
            // in the categorized visual item scope.
            return new StandardValuesCollection(MMUseCaseManager.GetCategories(ms, MMUseCaseManager.UseCases.ContentRepository, MMUseCaseManager.Scopes.CategorizedVisualItem));
        }
        
    }
}
