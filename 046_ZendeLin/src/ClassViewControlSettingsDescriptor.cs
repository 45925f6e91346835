/*
 * Exposes the settings of one control inside a class view to the property grid. The template gives
 * the three members shown: control name, access right and selector. The descriptor binds the
 * settings object to that template by its assembly-qualified name. It shows the Selector member
 * only for controls of type "EditSearch" and gives that member a fixed drop-down of selector
 * names.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;



namespace ZendeLin
{
    // ################################
    // ClassViewControlSettingsTemplate
    // ################################
    public class ClassViewControlSettingsTemplate
    {
        /// <summary>
        /// Read-only, so the control name is shown but can't be changed in the grid.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Control Name", "Name", IsReadOnly = true)]
        public string controlName;

        [QuanoLix.AlfaDMemberAttribute("Access in User Interface", "AccessRight", EditInExpand = QuanoLix.ExpandEditModes.All, Description = "Specify whether the control should be hidden in user interface (Hidden) or be enabled (Visible)")]
        public QuanoLix.ViewAccessRight vv;

        /// <summary>
        /// Visible only for EditSearch controls, as set in the descriptor's constructor. The
        /// descriptor fills its value list.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Selector Definition", "Selector", HasConverter = true, IsEditable = true, EditInExpand = QuanoLix.ExpandEditModes.All)]
        public string selector;
    };

    // ################################
    // ClassViewControlSettingsDescriptor
    // ################################
    public class ClassViewControlSettingsDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Taken from the base class's ViewManager in the constructor, and read later by
        /// GetMemberCollection to list selectors.
        /// </summary>
        private AlfaCore.AlfaViewManager vm;
        private AlfaClassSettings clsSet;      
        private ClassViewSettings vSet;
        private ClassViewControlSettings vcSet;
        

        public ClassViewControlSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet, ClassViewSettings vSet, ClassViewControlSettings vcSet, AlfaControlDef aCtrlDef)
            : base(aGrid, vcSet, "Briritor Control Settings", "ZendeLin.ClassViewControlSettingsTemplate,ZendeLin", false, clsSet)  
        {
            this.vm = this.ms.ViewManager;

            this.clsSet = clsSet;
            this.vSet = vSet;
            this.vcSet = vcSet;

            // Hides or shows Selector once, at construction, based on the control type. For
            // example, a control of type "EditSearch" shows it and any other type hides it.
            this.SetMemberVisible("Selector", aCtrlDef.Type == "EditSearch");
        }

       
        //-------------------------------------------------
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        //-------------------------------------------------
        {
            // Selector gets a value list, and every other member falls back to the base rules.
            if (md.Name == "Selector")
                return true;

            return base.HasMemberCollection(md);
        }


        //-------------------------------------------------
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        //-------------------------------------------------
        {
            // Selector is exclusive, so the grid restricts it to the listed names, unlike the
            // non-exclusive lists in GuidedDataViewDefDescriptor.
            if (md.Name == "Selector")
                return true;

            return base.IsMemberCollectionExclusive(md);
        }

      
        //-------------------------------------------------
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        //-------------------------------------------------
        {
            if (md.Name == "Selector")
            {
                AlfaStrArray selArray = new AlfaStrArray();
                for (int i = 0; i < vm.Selectors.Count; i++)
                {
                    AlfaSelectorDef selDef = vm.Selectors[i];

                    // In design mode every selector is offered. Otherwise only those with
                    // Visibility.Visible are offered.
                    if (this.IsDesign == true || selDef.Visibility == Visibility.Visible)
                        selArray.Add(selDef.Name);
                }
            
                // Sorting happens before the empty entry is added, so "" always stays first. For
                // example, visible selectors "B" and "A" outside design mode give ["", "A", "B"].
                selArray.Sort();
                selArray.AddAt("", 0);
                return new StandardValuesCollection(selArray);
            }

            return base.GetMemberCollection(md);
        }
    }
}
