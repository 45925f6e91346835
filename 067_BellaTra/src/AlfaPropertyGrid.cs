/*
 * Extends the WinForms PropertyGrid to edit Alfa object descriptors, adding an Events tab and
 * tying the grid's inline text editor to per-member rules. On the first selection change that
 * finds the editor, the grid's child controls are searched by runtime type name; the internal view
 * and toolbar are recorded as the search passes them, and the editor is kept in a field. The
 * editor then gets double-click, enter and leave handlers that apply read-only, casing and
 * password settings from the selected descriptor. Tab switching and item selection call non-public
 * WinForms members through reflection, so they depend on those recorded fields. AlfaEventsTab
 * supplies the descriptors shown on the extra tab.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace BellaTra
{
    /// <summary>
    /// Alfa property browser implementation.
    /// </summary>
    public class AlfaPropertyGrid : PropertyGrid, IAlfaPropertyGrid
    {
        protected int edtHandle;
        /// <summary>
        /// Inline value editor found by GetGridEditor; it stays null until a selection change finds
        /// it, and the handlers check for null before using it.
        /// </summary>
        protected Control edtControl;
        /// <summary>
        /// Set as a side effect of EnumerateComponents; SelectItem needs it.
        /// </summary>
        protected Control gridView;
        /// <summary>
        /// Set as a side effect of EnumerateComponents; the tab-selection methods return early
        /// while it is null.
        /// </summary>
        protected ToolStrip gridToolBar;
        /// <summary>
        /// Model source handed to every AlfaUIEditor this grid creates.
        /// </summary>
        protected AlfaModelSource ms;

        /// <summary>
        /// Raised by OnHelpRequested in place of the grid's own help handling.
        /// </summary>
        public event HelpEventHandler ShowHelp;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AlfaPropertyGrid()
        //  Initializes a new instance of the AlfaPropertyGrid class.
        {
        }

        public AlfaPropertyGrid(AlfaModelSource aMS)
        //  Initializes a new instance of the AlfaPropertyGrid class.
        {
            ms = aMS;
        }

        /// <summary>
        /// The type is resolved by assembly-qualified name with throwOnError set to true, so a
        /// missing type ends in the catch and is only written to the console. The tab is added with
        /// global scope.
        /// </summary>
        public void AddEventTab()
        //  Adds the AlfaEventsTab dynamic data tab to the Property browser.
        {
            try {
                Type type = Type.GetType("BellaTra.AlfaEventsTab,BellaTra", true, false);
                this.PropertyTabs.AddTabType(type, PropertyTabScope.Global);
            }
            catch(Exception e) {
                Console.WriteLine(e.ToString());
            }
        }

        public AlfaModelSource ModelSource
        /// AlfaModelSource reference.
        {
            get {return ms;}
            set {ms = value;}
        }

        /// <summary>
        /// Direct cast: a selected object of another type throws InvalidCastException, while a null
        /// selection returns null.
        /// </summary>
        public AlfaObjDescriptor ObjectDescriptor {
            get { return (AlfaObjDescriptor)SelectedObject; }
        }

        /// <summary>
        /// Returns a fresh instance of the attribute's EditorType only when the requested base type
        /// is UITypeEditor and EditorType derives from it; every other case gets an AlfaUIEditor
        /// bound to the model source. The cast of MemberAttribute throws if the attribute is of
        /// another type.
        /// </summary>
        public object GetMemberEditor(Type editorBaseType, AlfaMemberDescriptor md)
        {
            AlfaDMemberAttribute attr = (AlfaDMemberAttribute)md.MemberAttribute;

            // Font handle is not quite supported in the Alfa
            if(attr.DesignEditorType == AlfaPropGridEditorTypes.FontNameEditor) {
                editorBaseType = typeof(System.Drawing.Design.UITypeEditor);
                attr.EditorType = typeof(ColorEditor);
            }

            if( editorBaseType == typeof(System.Drawing.Design.UITypeEditor)) {
                // GetConstructor returns null when the editor type has no public parameterless
                // constructor, and the Invoke call then throws.
                if(attr.EditorType != null && attr.EditorType.IsSubclassOf(typeof(System.Drawing.Design.UITypeEditor))) {
                    // Create new instance of userdefined editor
                    return (UITypeEditor)(attr.EditorType.GetConstructor(Type.EmptyTypes).Invoke(null));
                }
                else
                    return new AlfaUIEditor(ms);
            }
            else
                return new AlfaUIEditor(ms);
        }

        /// <summary>
        /// Unlike GetMemberEditor, other base types get null here rather than an AlfaUIEditor.
        /// </summary>
        public object GetMethodEditor(Type editorBaseType, AlfaMethodDescriptor md)
        {
            if( editorBaseType == typeof(System.Drawing.Design.UITypeEditor)) {
                return new AlfaUIEditor(ms);
            }
            else
                return null;
        }

        /// <summary>
        /// Upper maps to Upper and Low to Lower; any other value, including an undefined one, gives
        /// Normal.
        /// </summary>
        public CharacterCasing GetCharacterCasing(AlfaCharacterCasing aVal)
        {
            switch ( aVal ) {
                case AlfaCharacterCasing.Upper:
                    return CharacterCasing.Upper;
                case AlfaCharacterCasing.Low:
                    return CharacterCasing.Lower;
                default:
                    return CharacterCasing.Normal;
            }
        }

        /// <summary>
        /// Matches full type-name strings of internal WinForms classes, where '+' marks a nested
        /// type. The walk is depth-first and returns the first editor it meets, so the view and
        /// toolbar fields are only set if they are visited before that return.
        /// </summary>
        private Control EnumerateComponents(Control aCtrl)
        //  Recursively searches controls. Returns the grid value editor if found.
        {
            string s = aCtrl.GetType().ToString();

            if(s == "System.Windows.Forms.PropertyGridInternal.PropertyGridView")
                gridView = aCtrl;
            
            if(s == "System.Windows.Forms.PropertyGrid+GridToolBar")
                gridToolBar = (ToolStrip)aCtrl;
            
            if(s == "System.Windows.Forms.PropertyGridInternal.PropertyGridView+GridViewEdit") {
                return aCtrl;
            }

            if(aCtrl.Controls.Count == 0)
                return null;

            for(int i = 0; i < aCtrl.Controls.Count; i++) { 
                Control temp = EnumerateComponents(aCtrl.Controls[i]);
                if(temp != null)
                    return temp;
            }
            return null;
        }

        /// <summary>
        /// Simulates a click on the toolbar item at index 3 by invoking the toolbar's non-public
        /// OnItemClicked. A non-button item, a short item list or a failed invoke ends in the catch
        /// and is only printed.
        /// </summary>
        public void SelectMemberTab()
        {
            if (gridToolBar == null)
                return;

            try {
                ToolStripItemClickedEventArgs ex = 
                    new ToolStripItemClickedEventArgs((ToolStripButton)gridToolBar.Items[3]);
                object[] args = new object[]{ex};

                MethodInfo mi = gridToolBar.GetType().GetMethod("OnItemClicked", 
                    BindingFlags.Instance|BindingFlags.NonPublic);
                if(mi == null)
                    return;

                mi.Invoke(gridToolBar, args);
            }
            catch(Exception e) {
                Console.WriteLine(e.Message);
            }
        }

        public void RescanTranslation()
        {
        }

        /// <summary>
        /// Same reflection path as SelectMemberTab, but for the toolbar item at index 4.
        /// </summary>
        public void SelectMethodTab()
        {
            if (gridToolBar == null)
                return;

            try {
                ToolStripItemClickedEventArgs ex = 
                    new ToolStripItemClickedEventArgs((ToolStripButton)gridToolBar.Items[4]);
                object[] args = new object[]{ex};

                MethodInfo mi = gridToolBar.GetType().GetMethod("OnItemClicked", 
                    BindingFlags.Instance|BindingFlags.NonPublic);
                if(mi == null)
                    return;

                mi.Invoke(gridToolBar, args);
            }
            catch(Exception e) {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Fetches every entry through the view's non-public GetAllGridEntries and compares
        /// descriptors by reference. The loop keeps going after a match, so if several entries
        /// share the descriptor the last one stays selected. A null view throws inside the try and
        /// is only printed.
        /// </summary>
        public void SelectItem(PropertyDescriptor pd)
        {
            try {
                GridItemCollection ac = (GridItemCollection)gridView.GetType().InvokeMember(
                        "GetAllGridEntries", 
                        BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, 
                        null, 
                        gridView, 
                        null
                    );
                
                if(ac != null) {
                    for(int i = 0; i < ac.Count; i++) {
                        if(ac[i].PropertyDescriptor == pd) {
                            Focus();
                            SelectedGridItem = ac[i];
                        }
                    }
                }
            }
            catch(Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Base runs first so the selection event is raised before the editor is touched. Handlers
        /// are attached once, because the editor field stays set afterwards; if the search finds
        /// nothing, it is retried on the next selection change.
        /// </summary>
        protected override void OnSelectedGridItemChanged(SelectedGridItemChangedEventArgs e)
        //  Overridden method.
        {
            base.OnSelectedGridItemChanged(e);
            if(edtControl == null) {
                // Link the Grid property value editor with a Double-Click event handler
                edtControl = GetGridEditor();
                if(edtControl != null) {
                    edtControl.DoubleClick += new EventHandler(EditDoubleClick);
                    edtControl.Leave += new EventHandler(OnLeaveGridItem);
                    edtControl.Enter += new EventHandler(OnEnterGridItem);
                }
            }

            PropertyDescriptor pd = e.NewSelection.PropertyDescriptor;
            if(pd is AlfaObjPropDescriptor) {
                SetReadOnlyMode((AlfaObjPropDescriptor)pd);
            }
        }
    
        /// <summary>
        /// Reapplies the read-only state and then the member's casing and password masking; a
        /// PasswordChar of '\0' means no masking.
        /// </summary>
        protected void OnEnterGridItem(object sender,  EventArgs e)
        {
            PropertyDescriptor pd = SelectedGridItem.PropertyDescriptor;
            if(pd is AlfaObjPropDescriptor) {
                SetReadOnlyMode((AlfaObjPropDescriptor)pd);
            }

            if(edtControl != null && edtControl is TextBox && pd is AlfaMemberDescriptor) {
                AlfaMemberDescriptor md = (AlfaMemberDescriptor)pd;
                ((TextBox)edtControl).CharacterCasing = GetCharacterCasing(md.CharCasing);
                ((TextBox)edtControl).PasswordChar = md.IsPassword == true ? '*' : '\0';
            }
        }

        /// <summary>
        /// Only casing is reset on leave; the password character is set again by the next enter.
        /// </summary>
        protected void OnLeaveGridItem(object sender,  EventArgs e)
        {
            if(edtControl != null && edtControl is TextBox) {
                ((TextBox)edtControl).CharacterCasing = CharacterCasing.Normal;
            }
        }

        /// <summary>
        /// Searches each top-level child in order and stops at the first editor found.
        /// </summary>
        public Control GetGridEditor()
        {
            for(int i = 0; i < Controls.Count; i++) { 
                Control temp = EnumerateComponents(Controls[i]);
                if(temp != null)
                    return temp;
            }
            return null;
        }

        /// <summary>
        /// Refreshes the read-only state, then forwards the descriptor to its owning object
        /// descriptor's OnDoubleClick.
        /// </summary>
        protected void EditDoubleClick(object sender, EventArgs e)
        {
            PropertyDescriptor pd = SelectedGridItem.PropertyDescriptor;
            if(pd is AlfaObjPropDescriptor) {
                AlfaObjPropDescriptor md = (AlfaObjPropDescriptor)pd;
                SetReadOnlyMode(md);
                ((pd as AlfaObjPropDescriptor).Owner as AlfaObjDescriptor).OnDoubleClick(md);
            }
        }

        /// <summary>
        /// Method descriptors are checked first and are editable only when their name is
        /// changeable. A member is writable only when it is enabled and editable and its current
        /// value has no newline, so a value of "a\nb" leaves the box read-only. Other descriptor
        /// kinds leave ReadOnly as it was. The editor is cast to TextBox, which throws if it is
        /// another control.
        /// </summary>
        public void SetReadOnlyMode(AlfaObjPropDescriptor pd)
        //  Changes readoly status of the PropertyGrid editor according
        //  to Description Attributes.
        {
            if(edtControl == null)
                return;

            if(pd is AlfaMethodDescriptor) {
                AlfaMethodDescriptor md = (AlfaMethodDescriptor)pd;
                ((TextBox)edtControl).ReadOnly = !md.IsNameChangeable;
                return;
            }

            if(pd is AlfaMemberDescriptor) {
                AlfaMemberDescriptor md = (AlfaMemberDescriptor)pd;
                if(md.IsEnabled && md.IsEditable) {
                    if(IsMultilineStringData(md)) 
                        ((TextBox)edtControl).ReadOnly = true;
                    else
                        ((TextBox)edtControl).ReadOnly = false;
                }
                else
                    ((TextBox)edtControl).ReadOnly = true;
                return;
            }
        }

        /// <summary>
        /// Reads the current value by invoking Getter on the owner's base object with no arguments.
        /// It gives false when the getter or base object is null, or when the value is null or not
        /// a string.
        /// </summary>
        private bool IsMultilineStringData(AlfaMemberDescriptor md)
        {
            bool bRes = false;
            if(md.Getter != null && md.Owner.BaseObject != null) {
                object val = md.Getter.Invoke(md.Owner.BaseObject, null);
                if(val != null && val is string) {
                    string strVal = (string)val;
                    bRes = strVal.IndexOf('\n') == -1 ? false : true;
                }
            }
            return bRes;
        }

        /// <summary>
        /// The 'as' cast yields null for any other selection, and the call then throws
        /// NullReferenceException.
        /// </summary>
        public AlfaMemberDescriptor FindMember(string aName)
        //  Finds member descriptors of the selected object.
        {
            return (SelectedObject as AlfaObjDescriptor).FindMember(aName);
        }

        /// <summary>
        /// Same null behaviour as FindMember when the selection is not an AlfaObjDescriptor.
        /// </summary>
        public AlfaMethodDescriptor FindMethod(string aName)
        //  Finds method descriptors of the selected object.
        {
            return (SelectedObject as AlfaObjDescriptor).FindMethod(aName);
        }

        /// <summary>
        /// The request is marked handled and base is never called, so the grid's default help is
        /// skipped. ShowHelp is raised at point (0,0) only when an Alfa descriptor is selected and
        /// a handler is attached.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        //  Overridden method.
        {
            hevent.Handled = true;
            if((SelectedObject is AlfaObjDescriptor) && ShowHelp != null) {
                Point pt = new(0, 0);
                ShowHelp(this, new HelpEventArgs(pt));
            }
        }

        /// <summary>
        /// Error and Warning have their own dialogs; every other MessageType value is shown as
        /// info.
        /// </summary>
        public void ShowMessage(string aMsg, MessageType aType)
        {
            switch(aType) {
                case MessageType.Error:
                    AlfaGui.ShowError(aMsg);
                    break;
                case MessageType.Warning:
                    AlfaGui.ShowWarning(aMsg);
                    break;
                default:
                    AlfaGui.ShowInfo(aMsg);
                    break;
            }
        }
    }

/*******************************************************************************/

    /// <summary>
    /// Implements the core functionality for the Alfa's
    /// Designer Events Tab to accsess dynamic event list to design Alfa Appaliction.
    /// </summary>
    class AlfaEventsTab : PropertyTab
    {
        /// <summary>
        /// Stays null when the embedded resource is missing or fails to load; the Bitmap property
        /// then returns null.
        /// </summary>
        private Bitmap bmp = null;

        #region Constructor
        /// <summary>
        /// Loads the tab icon from the assembly's embedded resources; any exception is only written
        /// to the console.
        /// </summary>
        public AlfaEventsTab()
            //  Public default constructor. Initializes an instance of
            //  a design tab control.
        {
            try {
                Stream stream = 
                    Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("BellaTra.events.bmp");
                if(stream != null) {
                    bmp = new Bitmap(stream);
                }
            }
            catch(Exception e) {
                Console.WriteLine(e.ToString());
            }
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// The bitmap is set to null after disposal, so a repeated Dispose skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        // Overridden method
        {
            if ( disposing ) {
                if ( bmp != null ) {
                    bmp.Dispose();
                    bmp = null;
                }
            }
            base.Dispose(disposing);
        }

        public override Bitmap Bitmap
        {
            get {
                return bmp;
            }
        }

        public override string TabName
        // Overridden method.
        // Returns a name of this tab page.
        {
            get {
                return "Events";
            }
        }

        /// <summary>
        /// Only Alfa object descriptors get this tab.
        /// </summary>
        public override bool CanExtend(object obj)
        // Overridden method.
        // Returns true if an object may have an event properties.
        {
            return obj is AlfaObjDescriptor;
        }

        /// <summary>
        /// The attribute filter is ignored; any object that is not a descriptor gets an empty
        /// collection.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(object anObj, Attribute[] attrs)
        // Overridden method.
        // Returns design properties for the given object.
        {
            if(anObj is AlfaObjDescriptor) {
                AlfaObjDescriptor objDescr = (AlfaObjDescriptor)anObj;
                return objDescr.GetAlfaEvents();
            }
            return PropertyDescriptorCollection.Empty;
        }
        #endregion
    }
}
