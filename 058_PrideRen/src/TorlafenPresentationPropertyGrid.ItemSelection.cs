using System;
using System.ComponentModel;
using System.Linq;
using QuanoLix;

namespace PrideRen
    {
    public partial class AlfaPresentationPropertyGrid
        {
        /// <summary>
        /// Opens the dialog editor anEditorName for the property being edited: the current event
        /// is kept as a pending event and stopped, so that the editor opens first and the grid's
        /// work goes on through the pending event when the editor returns.
        /// </summary>
        public void CreateEditEvent(PresentationEvent ev, string aBtnName, string anEditorName, DefaultEditorType anEditorType = DefaultEditorType.Undefined, bool bOpenTransaction = true)
            {
            ev.PendingEvent = new PresentationEvent(ev);
            ev.Stop = true;
            CreateEditEvent(ms, ev.PendingEvent, aBtnName, anEditorName, bOpenTransaction, anEditorType);
            }
        //
        /// <summary>
        /// Whether the grid is shown.
        /// </summary>
        public bool Visible { get; set; } = true;
        //
        /// <summary>
        /// Opens every member category and expands every member: the reverse of CollapseAll.
        /// </summary>
        public void ExpandAllGridItems()
            {
            AlfaObjDescriptor objDesc = this.SelectedObject as AlfaObjDescriptor;
            if (objDesc == null)
                return;
            // The keys are copied first because assigning through the indexer while enumerating
            // the live key collection would invalidate the enumerator.
            foreach (string key in objDesc.MemberCategories.Keys.ToList())
                {
                objDesc.MemberCategories[key] = true;
                }
            foreach (PropertyDescriptor member in objDesc.Members)
                {
                AlfaObjPropDescriptor prop = member as AlfaObjPropDescriptor;
                if (prop != null)
                    prop.IsExpanded = true;
                }
            }
        //
        /// <summary>
        /// The web grid edits members through its own commands, so it offers no custom editor
        /// object: null lets the descriptor fall back to its default editor.
        /// </summary>
        public object GetMemberEditor(Type editorBaseType, AlfaMemberDescriptor anOwner)
            {
            return null;
            }
        //
        /// <summary>
        /// As GetMemberEditor: null, the method's default editor is used.
        /// </summary>
        public object GetMethodEditor(Type editorBaseType, AlfaMethodDescriptor anOwner)
            {
            return null;
            }
        //
        public void SelectMemberTab()
            {
            this.contentType = ContentTypes.Memebers;
            }
        //
        /// <summary>
        /// Does nothing when the grid has no method tab.
        /// </summary>
        public void SelectMethodTab()
            {
            if (HasMethodTab)
                this.contentType = ContentTypes.Methods;
            }
        //
        /// <summary>
        /// The member named aName of the selected object; null when there is none.
        /// </summary>
        public AlfaMemberDescriptor FindMember(string aName)
            {
            return this.objDescr?.FindMember(aName);
            }
        //
        /// <summary>
        /// The method named aName of the selected object; null when there is none.
        /// </summary>
        public AlfaMethodDescriptor FindMethod(string aName)
            {
            if (this.objDescr == null || this.objDescr.Methods == null)
                return null;
            return this.objDescr.Methods.Find(aName, false) as AlfaMethodDescriptor;
            }
        //
        /// <summary>
        /// Brings pd into view: the tab holding it (methods or members) is shown and its category
        /// opened.
        /// </summary>
        public void SelectItem(PropertyDescriptor pd)
            {
            if (pd == null || this.objDescr == null)
                return;
            string cat = pd.Category ?? "";
            if (pd is AlfaMethodDescriptor)
                {
                SelectMethodTab();
                this.objDescr.MethodCategories[cat] = true;
                }
            else
                {
                SelectMemberTab();
                this.objDescr.MemberCategories[cat] = true;
                }
            }
        }
    }
