/*
 * Holds one runtime control of a view, built from a control definition: it copies layout, captions
 * and flags from the definition and builds a tree of child controls whose ids are derived from the
 * parent id. Init must then be called with the view; it attaches a suggestor or a presentation
 * object according to the control type and subtype, then recurses into the children. Most other
 * members either walk down the child tree (find, collect, prune, renumber, pass on a view or
 * settings) or walk up the parent links to pages, group boxes and hosting layouts. State shared
 * across the tree includes the owning view, each control's parent link, its own presentation
 * object and the definition objects, which some members write through to.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.Model;
using PrideRen.DummyPO;
using PrideRen.PresentationDataSet;
using PrideRen.AutoSuggestLists;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    public partial class AlfaControl : IComparable, IAlfaControl
    {
        /// <summary>
        /// Definition this control was built from; several properties read from it or write through
        /// to it, so any change made here also changes the shared definition.
        /// </summary>
        private AlfaControlDef controlDef = null;
        /// <summary>
        /// Working style for this control; ApplyFilters resets its colours from the definition's
        /// style before it applies a matching filter.
        /// </summary>
        private AlfaControlStyle style = null;
        private AlfaView view = null;
        private string id = "";
        private string caption = "";
        private string hint = "";
        private string validatorMessage = "";
        private string userHint = "";
        /// <summary>
        /// Stays null until AddSlaveControl is first called; IsMaster and GetSlaveControls treat
        /// null as having no slaves.
        /// </summary>
        private AlfaControlArray slaveControls = null;
        /// <summary>
        /// Filled by RefreshRoleEditSearchData with the image of the role's responsible object.
        /// </summary>
        private AlfaRefImage responsibleImage = new AlfaRefImage();
        /// <summary>
        /// Built only when the definition has a non-empty Rights string; HasMenuItem answers false
        /// while it is null.
        /// </summary>
        private AlfaStrArray menu = null;
        /// <summary>
        /// Filled from the other side by AddSlaveControl; MasterReference reads only its first
        /// entry.
        /// </summary>
        private AlfaControlArray masters = new AlfaControlArray();
        /// <summary>
        /// Either the containing control or, after SetView, the view itself; upward walks stop at
        /// the first parent that is not an AlfaControl.
        /// </summary>
        private IPresentationObject parent = null;
        /// <summary>
        /// Set by Init or CreatePresentationObjectFromExternalViewDef for the types that need one;
        /// it stays null for plain controls.
        /// </summary>
        private AlfaPresentationObject presObject = null;
        public ViewDataMode dataMode;
        /// <summary>
        /// Child controls; SetFromControlDef replaces this list when the definition has children,
        /// and pruning methods remove entries from it in place.
        /// </summary>
        private AlfaControlArray controls = new AlfaControlArray();
        private bool bEnabled = true;
        private AlfaReference baseReference = AlfaReference.Empty;
        private AlfaReference wfs_ArtifactRef = AlfaReference.Empty;
        /// <summary>
        /// Public and not read anywhere in this class.
        /// </summary>
        public AlfaReference LocalBaseReference = AlfaReference.Empty;
        private bool bVisible = true;
        private int width = 0;
        private int height = 0;
        private int top = 0;
        private int left = 0;
        /// <summary>
        /// Id of the child page that is currently shown; IsOnCurrentViewPage compares page ids
        /// against it.
        /// </summary>
        private string curPageId = "";
        /// <summary>
        /// Defaults to "None"; several checks treat both "None" and an empty string as not docked.
        /// </summary>
        private string dock = "None";
        /// <summary>
        /// Lazily created by Init for edit-like controls or by GetSuggestor for value controls.
        /// </summary>
        private AutoSuggestList suggestor;
        private string javaScriptResult = "";

        private bool bHasCaptionFrame = false;
        private bool isIncludedView;

        private string type = "";
        private string subType = "";
        private string xmlDef = "";
        private string source = "";
        private AlfaDataSet dataSet = null;
        /// <summary>
        /// Colour and picture rules parsed by SetFilters from the value control definition and
        /// evaluated by ApplyFilters.
        /// </summary>
        private AlfaFilterArray filters = new AlfaFilterArray();
        /// <summary>
        /// Free slot for caller data; GetRoleValue casts it to AlfaRefImageArrayValue and throws if
        /// it holds any other type.
        /// </summary>
        private object userData = null;
        private string data = "";
        private AlfaRefImage refImage = new AlfaRefImage();
        private string picture = "";
        private string target = "";
        /// <summary>
        /// Grid cell of the control in a table layout; -1 means no cell has been given.
        /// </summary>
        private int rowIndex = -1;
        private int colIndex = -1;
        /// <summary>
        /// Spans start at 1 cell each.
        /// </summary>
        private int rowSpan = 1;
        private int colSpan = 1;
        private bool bExpanded = true;
        public object tag = null;
        private int rtTabIndex = -1;
        private bool bDynamicContent = false;
        /// <summary>
        /// Read by the GetHostingControlLayout of descendants, which take the nearest ancestor that
        /// has a value here.
        /// </summary>
        private AlfaGuiScheme.EditorRenderingOptioins layoutOptions = null;


        public bool IsNativeValueForUITranslatedCulture { get; set; }
        public string CalculatedPropertyViewName { get; set; } = string.Empty;

        /// <summary>
        /// Leaves every field at its default; the definition, view and id must be assigned
        /// separately before most members can be used.
        /// </summary>
        public AlfaControl()
        {
        }

        /// <summary>
        /// Copies the definition (building the child tree), then for group boxes links calculated
        /// properties of the children to their database views.
        /// </summary>
        public AlfaControl(AlfaView aView, AlfaControlDef aControlDef, string anId)
        {
            SetFromControlDef(aView, aControlDef, anId);
            // The group box step runs after SetFromControlDef because it needs the view and the
            // child controls that it assigns.
            if (aControlDef.Type == "GroupBox")
            {
                SetCalculatedPropertiesViewsInGroupBoxControls();
            }
        }
        /// <summary>
        /// Answers whether the property shown by this control is translatable in the given class;
        /// no property name, no class or a name the class does not know all give false.
        /// </summary>
        public bool TranslatableControlProperty(AlfaModelSource ms, AlfaClass aClass)
        {
            if (string.IsNullOrEmpty(this.PropertyName))
                return false;
            if (aClass == null)
                return false;
            // The property is looked up in the global properties, and the class is then asked by
            // that property's own name.
            AlfaProperty prop = aClass.GlobalProperties.Find(this.PropertyName);
            if (prop == null)
                return false;
            return aClass.IsPropertyTranslatable(prop.Name);
        }

        /// <summary>
        /// Copies the definition into fields, builds child controls recursively, creates an empty
        /// dataset for list-like types, orders table layout children and parses the filters.
        /// </summary>
        private void SetFromControlDef(AlfaView aView, AlfaControlDef aControlDef, string anId)
        {
            // Id is set first because every child id below is built from it.
            Id = anId;
            view = aView;
            controlDef = aControlDef;
            // The style gets its own object built from the definition style, so ApplyFilters can
            // change it and later restore the definition colours.
            style = new AlfaControlStyle(aControlDef.Style);
            type = aControlDef.Type;
            subType = aControlDef.SubType;
            source = aControlDef.Source;
            xmlDef = aControlDef.XmlDef;
            bHasCaptionFrame = aControlDef.HasCaptionFrame;
            // Caption, hint and validator message pass through Tr.TranslateMM once, when the
            // control is built.
            caption = Tr.TranslateMM( aControlDef.Caption);
            this.hint = Tr.TranslateMM( aControlDef.Hint);
            this.validatorMessage = Tr.TranslateMM(aControlDef.ValidatorMessage);
            width = aControlDef.Width;
            height = aControlDef.Height;
            top = aControlDef.Top;
            left = aControlDef.Left;
            dock = aControlDef.Dock;
            rowIndex = aControlDef.RowIndex;
            colIndex = aControlDef.ColIndex;
            rowSpan = aControlDef.RowSpan;
            colSpan = aControlDef.ColSpan;
            bExpanded = aControlDef.IsExpanded;
            picture = aControlDef.Picture;
            acceptFiles = aControlDef.AcceptFiles;
            // Enabled is the inverse of the definition's ReadOnly flag.
            bEnabled = !controlDef.ReadOnly;
            // Rights is split on commas; for example "Edit,Delete" gives two entries that
            // HasMenuItem can find.
            if (controlDef.Rights != "")
            {
                menu = new AlfaStrArray();
                menu.Set(controlDef.Rights, ',');
            }

            // Hidden child definitions are skipped before the counter moves on, so ids stay
            // contiguous: for parent "c" with children A visible, B hidden, C visible, A becomes
            // "c_0" and C becomes "c_1".
            if (controlDef.Controls.Count > 0)
            {
                AlfaControlDefArray arr = ControlDef.Controls;
                controls = new AlfaControlArray();
                int iCounter = 0;
                arr.DoForEach(item =>
                {
                    if (!item.Visible)
                        return;
                    AlfaControl ctrl = null;
                    // SimpleTab definitions get the AlfaSimpleTabControl subclass; every other
                    // type gets a plain AlfaControl, which in turn builds its own children.
                    if (item.Type == "SimpleTab")
                        ctrl = new AlfaSimpleTabControl(aView, item, Id + "_" + iCounter.ToString());
                    else
                        ctrl = new AlfaControl(aView, item, Id + "_" + iCounter.ToString());
                    // The parent link is set after construction, so while a child is being built
                    // its own parent is still null.
                    ctrl.parent = this;
                    controls.Add(ctrl);
                    iCounter++;
                });
            }
            // List, tree, grid and dataset-like types start with an empty dataset so their rows
            // can be filled later; every other type keeps dataSet null.
            if (controlDef.Type == "ListBox" || controlDef.Type == "CheckedListBox"
                || controlDef.Type == "ReorderControl" || controlDef.Type == "CheckedReorderControl"
                || controlDef.Type == "CheckedComboBox" || controlDef.Type == "ComboBox"
                || controlDef.Type == "RadioButtonGroup"
                || controlDef.Type == "Tree" || controlDef.Type == "DataGrid"
                || controlDef.Type == "DataSet"
                || (controlDef.Type == "Presentation" && (controlDef.SubType == "DataSet"
                  || controlDef.SubType == "DataTable" || controlDef.SubType == "AttributeDataSet")))
            {
                dataSet = new AlfaDataSet();
            }
            // Table layout children are reordered with AlfaControlTableLayoutComparer after all
            // children exist.
            if (controlDef.IsTableLayoutPanel)
                controls.Sort(new AlfaControlTableLayoutComparer());


            Wfs_ArtifactRef = aControlDef.Wfs_ArtifactRef;
            // Filters are parsed last, once controlDef has been assigned.
            SetFilters();
        }

        /// <summary>
        /// Runtime tab order; it starts at -1 and is separate from the definition's TabIndex used
        /// by CompareTo.
        /// </summary>
        public int RunTimeTabIndex
        {
            get { return rtTabIndex; }
            set { rtTabIndex = value; }
        }

        public AlfaRefImage ResponsibleImage { get => responsibleImage; set => responsibleImage = value; }
        public string Picture { get => picture; set => picture = value; }
        public string Target { get => target; set => target = value; }
        /// <summary>
        /// Reads and writes the definition's colour directly, so setting it affects every control
        /// that shares the definition.
        /// </summary>
        public Color BgColor { get => controlDef.BgColor; set => controlDef.BgColor = value; }
        public int RowIndex { get => rowIndex; set => rowIndex = value; }
        public int ColIndex { get => colIndex; set => colIndex = value; }
        public int RowSpan { get => rowSpan; set => rowSpan = value; }
        public int ColSpan { get => colSpan; set => colSpan = value; }
        /// <summary>
        /// Like BgColor, this writes through to the shared definition.
        /// </summary>
        public bool AutoSize { get => controlDef.AutoSize; set => controlDef.AutoSize = value; }

        private string acceptFiles = "";
        public string AcceptFiles { get => acceptFiles; set => acceptFiles = value; }

        public string FilesOwnerID { get; set; }
        public bool CheckFiles { get; set; }

        public bool AllowMultipleFiles { get; set; }

        public bool IsExpanded
        {
            get { return bExpanded; }
            set { bExpanded = value; }
        }

        public AlfaControlStyle Style
        {
            get { return style; }
            set { style = value; }
        }

        public AlfaControlDef ControlDef
        {
            get { return controlDef; }
            set { controlDef = value; }
        }

        public string XmlDef
        {
            get { return xmlDef; }
            set { xmlDef = value; }
        }


        /// <summary>
        /// since we don't have the actual parent-child relationship between the views, inserted meanwhile via alfaview.html over the control source...
        /// </summary>
        public bool IsIncludedView { get => isIncludedView; set => isIncludedView = value; }

        /// <summary>
        /// True only when a view is set and that view is a secondary view; the setter ignores its
        /// value.
        /// </summary>
        public bool IsSecondaryView
        {
            get
            {
                bool bRes = false;
                if (view != null)
                    if (view.IsSecondaryView)
                        bRes = true;
                return bRes;
            }
            set { }
        }

        /// <summary>
        /// Delegates to the view and throws if no view is set; the setter ignores its value.
        /// </summary>
        public AppViewMode ViewMode
        {
            get { return view.ViewMode; }
            set { }
        }

        public bool HasCaptionFrame { get => bHasCaptionFrame; set => bHasCaptionFrame = value; }

        private int maxLength = -1;
        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }

        public bool DynamicContent
        {
            get { return bDynamicContent; }
            set { bDynamicContent = value; }
        }

        /// <summary>
        /// Fixed to false here, so the CheckedListBox clause in HasCustomHeight does not apply.
        /// </summary>
        public bool ShowMultiSelectWithSearch => false;

        /// <summary>
        /// Clears only the core settings of this control's own presentation object; children are
        /// not visited.
        /// </summary>
        public void ClearCoreRunTimeSettings()
        {
            if (presObject != null)
                presObject.RunTimeSettings.CoreSettings = null;
        }

        /// <summary>
        /// The getter looks at this control's presentation object only, while the setter also
        /// pushes the value down to every descendant.
        /// </summary>
        public bool RestoreSettings
        {
            get
            {
                return presObject != null && presObject.RestoreSettings;
            }
            set
            {
                if (presObject != null)
                    presObject.RestoreSettings = value;

                if (!AlfaControlArray.IsNullOrEmpty(controls))
                    for (int i = 0; i < controls.Count; i++)
                        controls[i].RestoreSettings = value;
            }
        }

        /// <summary>
        /// Disposes the presentation object and then every child recursively; the references
        /// themselves are left in place.
        /// </summary>
        public void Dispose()
        {
            if (presObject != null)
                presObject.Dispose();
            if (!AlfaControlArray.IsNullOrEmpty(controls))
                for (int i = 0; i < controls.Count; i++)
                    controls[i].Dispose();
        }

        public string Name
        {
            get
            {
                return controlDef.Name;
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
            set { caption = value; }
        }

        public string CustomAttribute
        {
            get
            {
                return controlDef.CustomAttribute;
            }
        }

        /// <summary>
        /// A separate caption element is wanted only when a caption exists, the control is not
        /// docked and its type is not one of the listed ones.
        /// </summary>
        public bool HasCaptionControl
        {
            get
            {
                return (!string.IsNullOrEmpty(caption)
                        && (string.IsNullOrEmpty(dock) || dock.Equals("None"))
                        && !type.Equals("CheckBox")
                        && !type.Equals("Button")
                        && !type.Equals("RadioButton")
                        && !type.Equals("StaticText")
                        && !type.Equals("GroupBox")
                        && !type.Equals("Icon")
                        && !type.Equals("WidgetText")
                        && !type.Equals("ValueControl")
                        && !type.Equals("GVText")
                        && !type.Equals("GVPicture"));
            }
        }

        public AlfaPresentationObject ToolBarOwner { get; set; }

        /// <summary>
        /// The order of the checks decides the result: a TabIndex of -1 wins over everything, and
        /// anchors return true before the later rule that excludes StaticText, so an anchor docked
        /// "Fill" still gets a tab index.
        /// </summary>
        public bool HasTabIndex
        {
            get
            {
                if (controlDef.TabIndex == -1)
                    return false;
                if (type.Equals("StaticText") && subType.Equals("Anchor"))
                    return true;
                if (type.Equals("ValueControl") && !controlDef.InlineNavigation)
                    return false;
                if (type.Equals("Memo")) //do not have the really control inside, but need a hidden tab index input
                    return true;
                // A GVText or GVPicture takes a tab stop only when its link definition names an
                // object.
                if ((type == "GVText" || type == "GVPicture") && controlDef.LinkDef.ObjectName.Trim() != "")
                {
                    return true; // hotlink
                }
                // Position tab index only on editable fields or anchors
                return ((string.IsNullOrEmpty(dock) || dock.Equals("None"))
                        && !type.Equals("StaticText")
                        && !type.Equals("GroupBox")
                        && !type.Equals("RadioButtonGroup"));
            }
        }

        public bool IsCheckedListBox
        {
            get
            {
                if (type == "CheckedListBox"
                    || type == "CheckedComboBox"
                    || type == "CheckedReorderControl")
                    return true;
                return false;
            }
        }

        public bool IsFloatingPanel
        {
            get
            {
                if (type == "FlowPanel" && subType == "FloatingPanel")
                    return true;
                return false;
            }
        }

        public bool IsPanel
        {
            get
            {
                if (type.Equals("Panel")
                    || type.Equals("TableLayoutPanel")
                    || type.Equals("FlowPanel"))
                    return true;
                return false;
            }
        }

        public bool IsLink
        {
            get
            {
                if (type.Equals("StaticText") && subType.Equals("Anchor"))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Decided by the definition's type list, not by the control's children.
        /// </summary>
        public bool IsInputControl => AlfaControlDef.IsInputControlType(Type);

        /// <summary>
        /// Determines whether this control contains any input controls in its hierarchy.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this control has any input controls; otherwise, <c>false</c>.
        /// </returns>
        public bool HasInputControls()
        {
            // The local list hides the field of the same name; it collects every descendant but
            // not this control, so a leaf input control with no children gives false.
            AlfaControlArray controls = new AlfaControlArray();
            GetAllChildControls(controls);
            return controls.Any(c => c.IsInputControl);
        }

        public string PropertyName
        {
            get
            {
                return controlDef.PropertyName;
            }
        }

        public string CurrentPageId
        {
            get
            {
                return curPageId;
            }
            set { curPageId = value; }
        }

        public string Id { get => id; set => id = value; }

        public AlfaGlobalVars Globals
        {
            get
            {
                return view.Globals;
            }
        }

        public AlfaView View
        {
            get
            {
                return view;
            }
            set { view = value; }
        }

        public int Width
        {
            get
            {
                return width;
            }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        public string Dock
        {
            get { return dock; }
            set { dock = value; }
        }

        public bool Visible
        {
            get { return bVisible; }
            set { bVisible = value; }
        }

        public IPresentationObject Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public AlfaPresentationObject PresentationObject
        {
            get { return presObject; }
            set { presObject = value; }
        }

        public AlfaReference BaseReference
        {
            get { return baseReference; }
            set { baseReference = value; }
        }

        public AlfaReference Wfs_ArtifactRef
        {
            get => wfs_ArtifactRef;
            set => wfs_ArtifactRef = value;
        }

        public AlfaReference ContextReference
        {
            get { return AlfaReference.Empty; }
            set { }
        }

        public IPresentationObject Activator
        {
            get
            {
                if (view != null)
                    return view.Activator;
                return null;
            }
            set { }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public object UserData
        {
            get { return userData; }
            set { userData = value; }
        }

        /// <summary>
        /// Returns null when userData is null and throws when it holds another type.
        /// </summary>
        public AlfaRefImageArrayValue GetRoleValue()
        {
            AlfaRefImageArrayValue aValue = (AlfaRefImageArrayValue)userData;
            return aValue;
        }

        public bool Enabled
        {
            get
            {
                return bEnabled;
            }
            set { bEnabled = value; }
        }

        public int DataCulture
        {
            get
            {
                if (view != null)
                    return view.DataCulture;
                else
                    return AlfaMultiCultureManager.Invariant;
            }
            set { }
        }

        public AutoSuggestList Suggestor
        {
            get
            {
                return suggestor;
            }
            set { suggestor = value; }
        }

        public string JavaScriptResult
        {
            get { return javaScriptResult; }
            set { javaScriptResult = value; }
        }
        public bool UseHeightAsMaxHeight => controlDef != null ? controlDef.UseHeightAsMaxHeight : false;

        /// <summary>
        /// A flag indicating whether the values originate from the RichTextData property
        /// </summary>
        public bool UseRichTextData { get; set; }

        /// <summary>
        /// The raw rich text data
        /// </summary>
        public string RichTextData { get; set; }

        /// <summary>
        /// Returns the reference of RefImage; any exception on the way, for example from a view
        /// that is not set, gives Empty instead.
        /// </summary>
        public AlfaReference GetRoleEditorSearch_Role()
        {
            try
            {
                AlfaControl ctrl = this;
                AlfaReference invoker = ctrl.View.BaseReference;
                AlfaModelSource ms = ctrl.View.ModelSource;
                return ctrl.RefImage.Reference;
            }
            catch (Exception)
            {
                return AlfaReference.Empty;

            }
        }

        /// <summary>
        /// For RoleEditSearch controls, reloads the responsible object of the referenced Role
        /// instance and shows its image; it returns true when the instance's role type differs from
        /// the one the definition names.
        /// </summary>
        public bool RefreshRoleEditSearchData()
        {
            bool bHasTranslation = false;

            // Other control types, a missing image, a model without a Role class, or a reference
            // that is empty or not a Role all return false and change nothing.
            if (Type != "RoleEditSearch")
                return bHasTranslation;
            if (RefImage == null)
                return bHasTranslation;
            AlfaClass roleClass = view.ModelSource.FindClassByName("Role");
            if (roleClass == null)
                return bHasTranslation;

            if (RefImage.Reference.IsEmpty || refImage.Reference.ClassId != roleClass.Id)
                return bHasTranslation;

            AlfaInstance roleInstance = View.ModelSource.GetInstance(RefImage.Reference);

            AlfaRefValue resp = roleInstance.GetRefValue("Responsible");
            AlfaRefValue roleType = roleInstance.GetRefValue("RoleType");

            AlfaReference newResponsible = AlfaReference.Empty;
            AlfaReference newRoleType = AlfaReference.Empty;
            if (resp != null && resp.Defined())
                newResponsible = resp.Datum;
            if (roleType != null && roleType.Defined())
                newRoleType = roleType.Datum;

            // Stays Empty when no ROLETYPE row matches, and then any defined role type on the
            // instance counts as different.
            AlfaReference roleTypeFromDb = AlfaReference.Empty;
            // Single quotes are doubled for the SQL literal, so a name such as a'b is sent as
            // a''b; a null RoleType becomes an empty name.
            string roleTypeName = (ControlDef.RoleType ?? "").Replace("'", "''");
            AlfaDataSet ds = View.ModelSource.GetDataSetSql("SELECT REFSTR FROM ROLETYPE WHERE NAME ='" + roleTypeName + "'");
            if (ds.Count > 0)
                roleTypeFromDb = ds.GetReference(0, "REFSTR");

            // When the role types differ, the responsible object is cleared, so the image built
            // below is the image of an empty reference.
            if (!newRoleType.Equals(roleTypeFromDb))
                bHasTranslation = true;

            if (bHasTranslation)
                newResponsible = AlfaReference.Empty;
            AlfaRefImage newRefImage = View.ModelSource.GetRefImage(newResponsible);

            // A non-empty reference whose image is blank shows "..." so the field does not look
            // empty.
            if (!newRefImage.Reference.IsEmpty && newRefImage.Image == "")
                newRefImage.Image = "...";

            ResponsibleImage = newRefImage;
            // The else branch runs only if GetRefImage returns null, which clears both the image
            // and the data text.
            if (ResponsibleImage != null)
            {
                RefImage.Image = ResponsibleImage.Image;
                Data = ResponsibleImage.Image;
            }
            else
            {
                RefImage.Image = "";
                Data = "";
            }

            return bHasTranslation;
        }

        /// <summary>
        /// True when the view's base instance has a translatable property for this control and its
        /// class enables instance translation, or when any descendant answers true.
        /// </summary>
        public bool HasDataTranslation()
        {
            if (view.BaseInstance != null && !string.IsNullOrEmpty(PropertyName))
            {
                AlfaProperty prop = view.BaseInstance.Class.GetProperty(PropertyName);
                if (prop != null && prop.IsTranslatable
                && view.BaseInstance.Class.EnableInstanceTranslation)
                    return true;
            }

            // With no base instance or no property name, the answer rests on the children alone,
            // searched depth first.
            if (controls == null || controls.Count == 0)
                return false;
            for (int i = 0; i < controls.Count; i++)
                if (controls[i].HasDataTranslation())
                    return true;
            return false;
        }

        /// <summary>
        /// Empty means no text, an empty reference, no dataset rows and no picture; style and user
        /// data are not considered.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(data) && refImage.Reference.IsEmpty
                     && AlfaDataSet.IsNullOrEmpty(dataSet) && string.IsNullOrEmpty(picture);
            }
        }

        /// <summary>
        /// Orders controls by the definition's TabIndex; passing an object that is not an
        /// AlfaControl throws an InvalidCastException.
        /// </summary>
        public int CompareTo(object anObj)
        {
            AlfaControl comp = (AlfaControl)anObj;
            return controlDef.TabIndex.CompareTo(comp.controlDef.TabIndex);
        }

        /// <summary>
        /// Fills navigation details into Run actions before they are handled: anchors target the
        /// view named in Source with the view's base reference, value controls resolve the
        /// navigation view from the referenced instance's class.
        /// </summary>
        public void PreprocessEvent(PresentationEvent e)
        {
            if (e.Type == PresentationEventType.Action
                && e.SubType == ButtonOperation.Run)
            {
                if (type.Equals("StaticText") && subType.Equals("Anchor"))
                {
                    e.ActionInfo.View = Source;
                    e.ActionInfo.Reference = view.BaseReference;
                    e.ActionInfo.Argument = controlDef.Name;
                    // The control's OnBeforeNavigate script runs with the action info and can
                    // change the reference; an empty reference afterwards ends processing without
                    // navigating.
                    ExecuteControlEvent("OnBeforeNavigate", e.ActionInfo);
                    if (e.ActionInfo.Reference.IsEmpty)
                        return;
                    e.ActionInfo.Instance = view.GetActualInstance(e.ActionInfo.Reference);
                    // A reference whose instance cannot be loaded ends with an exception rather
                    // than navigating to nothing.
                    if (e.ActionInfo.Instance == null)
                        throw new PrideRenException(Tr.Translate("The object cannot be found."));
                }
                if (type.Equals("ValueControl"))
                {
                    e.ActionInfo.Argument = controlDef.Name;
                    ExecuteControlEvent("OnBeforeNavigate", e.ActionInfo);
                    if (e.ActionInfo.Reference.IsEmpty)
                        return;
                    AlfaInstance inst = view.GetActualInstance(e.ActionInfo.Reference);
                    if (inst == null)
                        throw new PrideRenException(Tr.Translate("The object cannot be found."));
                    e.ActionInfo.Instance = inst;
                    e.ActionInfo.View = view.ModelSource.Solution.GetClassNavigationViewLink(inst.ClassAndStereotypeName);
                }
            }
            // Events that reach this point without action info get a NoOp action, so later
            // handlers have one to read.
            if (e.ActionInfo == null)
                e.ActionInfo = new AlfaActionInfo("NoOp", ButtonOperation.None);
        }

        /// <summary>
        /// Runs the script method of the given type that is attached to this control, passing the
        /// control and the action info; with no code executor or no matching method it does
        /// nothing.
        /// </summary>
        public void ExecuteControlEvent(string aMethodType, AlfaActionInfo anInfo)
        {
            AlfaPOCodeHandler ch = view.CodeHandler;
            if (ch == null || ch.CodeExecutor == null)
                return;
            AlfaMethod m = view.FindControlMethodByType(this, aMethodType);
            if (m == null || m.MethodInfo == null)
                return;
            // The method receives the same info object, so changes it makes are seen by the caller
            // afterwards.
            object[] args = { this, anInfo };
            try
            {
                ch.CodeExecutor.Execute(view.ModelSource.Context,
                    m.MethodInfo, args, null);
            }
            catch (Exception ex)
            {
                // The innermost exception of the chain is thrown in place of the wrapper.
                ex = GetException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Follows InnerException links to the deepest one; for example a wrapper around an
        /// invocation error around an argument error returns the argument error.
        /// </summary>
        protected Exception GetException(Exception ex)
        {
            while (true)
            {
                if (ex.InnerException != null)
                    ex = ex.InnerException;
                else
                    break;
            }
            return ex;
        }

        public virtual void ExecuteEvent(PresentationEvent e)
        {
        }

        public void RescanObject()
        {
        }

        /// <summary>
        /// Maps a reference to its class and then to the class's navigation view; an unknown class
        /// id gives an empty string.
        /// </summary>
        public string GetNavigationView(AlfaReference aRef)
        {
            AlfaClass cls = view.ModelSource.FindClassById(aRef.ClassId);
            if (cls == null)
                return "";
            return GetNavigationView(cls.Name);
        }

        public string GetNavigationView(string aClassName)
        {
            return view.ModelSource.Solution.GetClassNavigationViewLink(aClassName);
        }

        /// <summary>
        /// Adds this control, then its parents up the chain; a control without a parent adds the
        /// view's own parent chain unless the view is already in the list.
        /// </summary>
        public void GetParentObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
            if (parent != null)
                parent.GetParentObjects(anArray);
            else
            {
                if (anArray.IndexOfObject(view) == -1)
                    view.GetParentObjects(anArray);
            }
        }

        /// <summary>
        /// Pre-order listing: this control, then everything under its presentation object, then
        /// each child subtree in order.
        /// </summary>
        public void GetChildObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
            if (presObject != null)
                presObject.GetChildObjects(anArray);
            if (!AlfaControlArray.IsNullOrEmpty(controls))
                for (int i = 0; i < controls.Count; i++)
                    controls[i].GetChildObjects(anArray);
        }

        /// <summary>
        /// Lazy form of GetChildObjects yielding the same order; work happens only as the caller
        /// enumerates.
        /// </summary>
        public IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return this;
            if (presObject != null)
                foreach (IPresentationObject ctrl in presObject.TraverseChildObjects())
                    yield return ctrl;
            
            if (controls != null)
            {
                foreach (var item in (controls))
                {
                    foreach (var po in item.TraverseChildObjects())
                        yield return po;
                }
            }
        }

        /// <summary>
        /// Collects the transitive slaves; the contains check stops both duplicates and cycles, so
        /// if A and B are slaves of each other each is added once.
        /// </summary>
        public void GetSlaveControls(AlfaControlArray aRes)
        {
            if (slaveControls == null)
                return;
            for (int i = 0; i < slaveControls.Count; i++)
            {
                AlfaControl sc = slaveControls[i];
                if (!aRes.ContainsObject(sc))
                {
                    aRes.Add(sc);
                    sc.GetSlaveControls(aRes);
                }
            }
        }

        public void SetDataCulture(int newCulture)
        {
        }

        /// <summary>
        /// Passes the reference to every descendant; this control's own baseReference field is not
        /// changed here.
        /// </summary>
        public void SetBaseReference(AlfaReference aRef)
        {
            if (controls != null)
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].SetBaseReference(aRef);
            }
        }

        public bool IsEqual(object anObj)
        {
            return false;
        }

        /// <summary>
        /// True unless this control or one of its control ancestors is a Page whose parent control
        /// currently shows a different page id.
        /// </summary>
        public bool IsOnCurrentViewPage()
        {
            bool bRes = true;
            AlfaControl ctrl = this;
            while (ctrl != null)
            {
                if (ctrl != null)
                {
                    // For example a Page with id "v_1" under a tab whose CurrentPageId is "v_0"
                    // makes every control inside it report false.
                    if (ctrl.Type == "Page" && ctrl.parent is AlfaControl &&
                        (ctrl.parent as AlfaControl).CurrentPageId != ctrl.id)
                    {
                        bRes = false;
                        break;
                    }
                }
                // The walk ends at the first parent that is not a control, such as the view.
                if (!(ctrl.parent is AlfaControl))
                    break;
                ctrl = ctrl.parent as AlfaControl;
            }
            return bRes;
        }

        /// <summary>
        /// Gathers the names of all parameters used by the visibility, read-only and presence
        /// conditions, and adds this control's original name once any of them is non-empty.
        /// </summary>
        public void GetConditionMasterControls(AlfaStrArray controls)
        {
            // The parameter hides the child list field; it is a list of names.
            controlDef.VisibilityConditions.ForEach(item =>
            {
                if (!item.IsEmpty)
                {
                    AlfaStrArray names = item.GetParameterNames();
                    controls.Adjoin(names);
                    controls.Adjoin(controlDef.GetControlOriginalName());
                }
            });
            if (controlDef.ReadOnlyCondition != null && !controlDef.ReadOnlyCondition.IsEmpty)
            {
                AlfaStrArray names = controlDef.ReadOnlyCondition.GetParameterNames();
                controls.Adjoin(names);
                controls.Adjoin(controlDef.GetControlOriginalName());
            }
            if (controlDef.PresenceCondition != null && !controlDef.PresenceCondition.IsEmpty)
            {
                AlfaStrArray names = controlDef.PresenceCondition.GetParameterNames();
                controls.Adjoin(names);
                controls.Adjoin(controlDef.GetControlOriginalName());
            }
        }

        /// <summary>
        /// Collects settings depth first: this control's own settings only if non-empty, its
        /// presentation object's settings whenever one exists, then the children's.
        /// </summary>
        internal void GetRunTimeSettings(System.Collections.ArrayList array)
        {
            if (!runTimeSettings.IsEmpty)
                array.Add(runTimeSettings);
            if (presObject != null)
                array.Add(presObject.RunTimeSettings);
            if (!AlfaControlArray.IsNullOrEmpty(controls))
                for (int i = 0; i < controls.Count; i++)
                    controls[i].GetRunTimeSettings(array);
        }

        /// <summary>
        /// Applies saved settings to the control or presentation object whose id matches the
        /// settings name; the presentation object's id carries the "_PO" suffix given by SetId.
        /// </summary>
        internal void SetRunTimeSettings(PORunTimeSettings aSettings)
        {
            if (Id == aSettings.Name)
            {
                RunTimeSettings = aSettings;
                // The expanded state is restored from the settings that SaveRunTimeSettings wrote.
                bExpanded = runTimeSettings.IsExpanded;
                return;
            }
            else if (presObject != null && presObject.Id == aSettings.Name)
            {
                presObject.RunTimeSettings = aSettings;
                return;
            }
            else if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].SetRunTimeSettings(aSettings);
            }
        }

        /// <summary>
        /// Depth-first search for a presentation object; this control's own object is returned even
        /// if it is a slider, but sliders found under children are passed over.
        /// </summary>
        internal AlfaPresentationObject GetFirstPresentationObject()
        {
            if (presObject != null)
                return presObject;
            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaPresentationObject po = controls[i].GetFirstPresentationObject();
                    if (po != null && !(po is PresentationSlider))
                        return po;
                }
            }
            return null;
        }

        /// <summary>
        /// Iterates through all child controls to find the first object with an associated dataset
        /// </summary>
        /// <returns>
        /// The first <see cref="TorlafenDataSet"/> found; otherwise null
        /// </returns>
        internal AlfaDataSet GetFirstDataSet()
        {
            // The dataset returned is the one held by the presentation object, not this control's
            // own dataSet field.
            if (presObject is AlfaPresentationDataSet)
                return (presObject as AlfaPresentationDataSet).DataSet;

            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaDataSet ds = controls[i].GetFirstDataSet();
                    if (ds != null)
                        return ds;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search, this control first, for the first dataset presentation object.
        /// </summary>
        internal AlfaPresentationDataSet GetFirstDataSetPresentationObject()
        {
            if (presObject != null
                && presObject is AlfaPresentationDataSet)
                return presObject as AlfaPresentationDataSet;
            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaPresentationDataSet po = controls[i].GetFirstDataSetPresentationObject();
                    if (po != null)
                        return po;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search, this control first, for the first business graphics presentation
        /// object.
        /// </summary>
        internal AlfaPresentationBusinessGraphics GetFirstBusinessGraphicsPresentationObject()
        {
            if (presObject != null
                && presObject is AlfaPresentationBusinessGraphics)
                return presObject as AlfaPresentationBusinessGraphics;
            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaPresentationBusinessGraphics po = controls[i].GetFirstBusinessGraphicsPresentationObject();
                    if (po != null)
                        return po;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search, this control first, for the first HTML presentation object.
        /// </summary>
        internal AlfaPresentationHtml GetFirstHtmlPresentationObject()
        {
            if (presObject != null && presObject is AlfaPresentationHtml)
                return presObject as AlfaPresentationHtml;
            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaPresentationHtml po = controls[i].GetFirstHtmlPresentationObject();
                    if (po != null)
                        return po;
                }
            }
            return null;
        }

        public virtual void ExecuteNavigationEvent(PresentationEvent e)
        {
        }

        public virtual void ExecuteTreeEvent(PresentationEvent e)
        {
        }

        public virtual void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
        {
        }

        /// <summary>
        /// Renumbers the subtree by position: for "v", the presentation object becomes "v_PO",
        /// children "v_0" and "v_1", and a grandchild "v_0_0".
        /// </summary>
        public void SetId(string anId)
        {
            id = anId;
            if (presObject != null)
                presObject.Id = id + "_PO";
            // Unlike the constructor, every current child counts, so ids follow the order of the
            // list as it is now.
            if (!AlfaControlArray.IsNullOrEmpty(controls))
                for (int i = 0; i < controls.Count; i++)
                    controls[i].SetId(anId + "_" + i.ToString());
        }

        /// <summary>
        /// Moves the whole subtree to another view; a presentation object's activator is moved only
        /// if it pointed at the old view.
        /// </summary>
        public void SetView(AlfaView aView)
        {
            if (presObject != null)
            {
                if (presObject.Activator != null && presObject.Activator == view)
                    presObject.Activator = aView;
                presObject.View = aView;
            }
            view = aView;
            // Every control in the subtree, nested ones included, gets the view as parent, so
            // upward walks such as GetAllParentControls or IsInGroupBox end at once afterwards.
            parent = aView;
            if (!AlfaControlArray.IsNullOrEmpty(controls))
                for (int i = 0; i < controls.Count; i++)
                    controls[i].SetView(aView);
        }

        /// <summary>
        /// Appends an indented outline of ids, four spaces per level; at level 2 a line reads "
        /// Control : Edit - v_0" followed by CRLF.
        /// </summary>
        public string WriteId(string aStr, int level)
        {
            aStr += new string(' ', level * 4) + "Control : " + type + " - " + id + "\r\n";
            if (presObject != null)
                aStr = presObject.WriteId(aStr, level + 1);
            if (!AlfaControlArray.IsNullOrEmpty(controls))
                for (int i = 0; i < controls.Count; i++)
                    aStr = controls[i].WriteId(aStr, level + 1);
            return aStr;
        }

        public string Parameters => controlDef.Parameters;

        public AlfaControlArray Controls { get => controls; set => controls = value; }
        public AlfaControlArray SlaveControls { get => slaveControls; set => slaveControls = value; }

        public string Data { get => data; set => data = value; }
        public AlfaRefImage RefImage { get => refImage; set => refImage = value; }
        public AlfaDataSet DataSet { get => dataSet; set => dataSet = value; }
        public ViewDataMode DataMode => dataMode;

        public string Hint { get => hint; set => hint = value; }
        public string UserHint { get => userHint; set => userHint = value; }
        public string Type { get => type; set => type = value; }
        public string SubType { get => subType; set => subType = value; }
        public AlfaControlDef.ButtonSubTypes SubType_Button => controlDef.SubType_Button;
        /// <summary>
        /// HtmlSource and Source share the same field.
        /// </summary>
        public string HtmlSource { get => source; set => source = value; }
        public string Source { get => source; set => source = value; }
        public AlfaControlArray Masters => masters;

        /// <summary>
        /// True once AddSlaveControl has added at least one slave.
        /// </summary>
        public bool IsMaster  //HasSlaveControl
        {
            get
            {
                return (slaveControls != null && slaveControls.Count > 0);
            }
        }

        /// <summary>
        /// Every value type except DataSet and ViewControl counts as scalar.
        /// </summary>
        public bool IsScalarType
        {
            get
            {
                return (controlDef.ValueType != AlfaValueType.DataSet && controlDef.ValueType != AlfaValueType.ViewControl);
            }
        }

        /// <summary>
        /// Uses the first selected row of the first master's dataset; when that master has no
        /// selection, a reference built from fixed constants is returned instead of Empty, and with
        /// no masters the result is Empty.
        /// </summary>
        public AlfaReference MasterReference
        {
            get
            {
                if (masters.Count > 0)
                {
                    AlfaRefArray arr = masters[0].dataSet.Selection;
                    if (arr.Count == 0)
                        return new AlfaReference(9999, -1, 0);
                    return arr[0];
                }
                return AlfaReference.Empty;
            }
        }

        public AlfaGuiScheme.EditorRenderingOptioins LayoutOptions { get => layoutOptions; set => layoutOptions = value; }

        /// <summary>
        /// The dataset is cleared in place and kept, while the reference image is replaced with a
        /// new object; caption, style and hints are not touched.
        /// </summary>
        public void ClearData()
        {
            if (dataSet != null)
                dataSet.Clear();
            data = "";
            RichTextData = null;
            UseRichTextData = false;
            picture = "";
            target = "";
            userData = null;
            refImage = new AlfaRefImage();
        }

        /// <summary>
        /// Only narrows visibility: a control that is already hidden or hidden in its definition
        /// keeps its state, and once the rules hide a control its children are not checked.
        /// </summary>
        internal void CheckControlVisibilityRules(AlfaInstance anInst)
        {
            if (!bVisible)
                return;
            if (!controlDef.Visible)
                return;
            bVisible = true;
            bVisible = AlfaViewManager.CheckViewControlVisibilityRules(view.ModelSource,
                    view.ViewDef, controlDef, anInst);
            if (!bVisible)
                return;
            if (controls == null)
                return;
            for (int i = 0; i < controls.Count; i++)
                controls[i].CheckControlVisibilityRules(anInst);
        }

        /// <summary>
        /// Removes descendants bound to the listed properties, walking backwards so RemoveAt does
        /// not shift indexes still to be visited.
        /// </summary>
        internal void ExcludeControlsByProperties(AlfaStrArray exclProps)
        {
            if (controls == null)
                return;
            for (int i = controls.Count - 1; i >= 0; i--)
            {
                AlfaControl ctrl = controls[i];
                if (!string.IsNullOrEmpty(ctrl.PropertyName) && !string.IsNullOrEmpty(view.ViewDef.ClassName))
                {
                    AlfaClass targetCls = view.ModelSource.FindClassByName(view.ViewDef.ClassName);
                    // Mandatory properties of the view's class are kept even when listed, and that
                    // child's own subtree is then not searched.
                    if (targetCls != null && targetCls.IsPropertyMandatory(ctrl.PropertyName))
                        continue; // This property is mandatory. Skipping
                }
                // A removed child takes its whole subtree with it; a kept child is searched
                // recursively.
                if (exclProps.Contains(ctrl.PropertyName))
                {
                    controls.RemoveAt(i);
                }
                else
                    ctrl.ExcludeControlsByProperties(exclProps);
            }
        }

        /// <summary>
        /// Looks at direct children only; docked means a Dock value other than empty or "None".
        /// </summary>
        public AlfaControlArray GetDockControls()
        {
            AlfaControlArray arr = new AlfaControlArray();
            if (controls == null)
                return arr;
            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i].Dock != "" && !controls[i].Dock.Equals("None"))
                {
                    arr.Add(controls[i]);
                }
            }
            return arr;
        }

        /// <summary>
        /// Links both directions, master in the slave's masters list and slave in this list; adding
        /// the same slave twice stores it twice.
        /// </summary>
        public void AddSlaveControl(AlfaControl aControl)
        {
            aControl.masters.Add(this);
            if (slaveControls == null)
                slaveControls = new AlfaControlArray();
            slaveControls.Add(aControl);
        }

        public bool HasMenuItem(string aMenuItem)
        {
            if (menu == null)
                return false;
            if (menu.IndexOf(aMenuItem) == -1)
                return false;
            return true;
        }

        /// <summary>
        /// Pre-order search by property name, this control first; the first match wins.
        /// </summary>
        public AlfaControl FindControlByProperty(string aName)
        {
            if (controlDef.PropertyName == aName)
                return this;

            if (controls == null)
                return null;
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControl ctrl = controls[i].FindControlByProperty(aName);
                if (ctrl != null)
                    return ctrl;
            }
            return null;
        }

        /// <summary>
        /// Pre-order search by definition name, this control first.
        /// </summary>
        public AlfaControl FindControl(string aName)
        {
            if (controlDef.Name == aName)
                return this;

            if (controls == null)
                return null;
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControl ctrl = controls[i].FindControl(aName);
                if (ctrl != null)
                    return ctrl;
            }
            return null;
        }


        /// <summary>
        /// Pre-order search by subtype, using this control's field and not the definition's
        /// subtype.
        /// </summary>
        public AlfaControl FindControlBySubType(string aSubType)
        {
            if (subType == aSubType)
                return this;

            if (controls == null)
                return null;
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControl ctrl = controls[i].FindControlBySubType(aSubType);
                if (ctrl != null)
                    return ctrl;
            }
            return null;
        }

        /// <summary>
        /// Collects the script methods of this definition and of all descendants, parents before
        /// children.
        /// </summary>
        public void GetControlMethods(AlfaMethodArray array)
        {
            if (controlDef.Methods != null)
            {
                for (int i = 0; i < controlDef.Methods.Count; i++)
                    array.Add(controlDef.Methods[i]);
            }
            if (!AlfaControlArray.IsNullOrEmpty(controls))
                for (int i = 0; i < controls.Count; i++)
                    controls[i].GetControlMethods(array);
        }


        /// <summary>
        /// Pre-order listing of descendants, excluding this control.
        /// </summary>
        public void GetAllChildControls(AlfaControlArray array)
        {
            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    array.Add(controls[i]);
                    controls[i].GetAllChildControls(array);
                }
            }
        }
        /// <summary>
        /// Same pre-order as GetAllChildControls, but lazy and built on an explicit stack of
        /// enumerators, so deep trees do not deepen the call stack.
        /// </summary>
        public IEnumerable<AlfaControl> TraverseChildControls()
        {
            var recursionStack = new Stack<IEnumerator<AlfaControl>>();

            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                recursionStack.Push(controls.GetEnumerator());

                while (recursionStack.TryPeek(out var iterator))
                {
                    // An exhausted enumerator is popped and its parent level continues where it
                    // stopped.
                    if (!iterator.MoveNext())
                    {
                        recursionStack.Pop();
                        continue;
                    }

                    var currentEl = iterator.Current;

                    // A control is yielded before its children are pushed, so callers see each
                    // parent before its descendants.
                    yield return currentEl;
                    
                    var subChildren = currentEl.controls;
                    if (!AlfaControlArray.IsNullOrEmpty(subChildren))
                    {
                        recursionStack.Push(subChildren.GetEnumerator());
                    }
                }
            }
        }

        /// <summary>
        /// Lists ancestors, nearest first, excluding this control; the walk stops at the first
        /// parent that is not a control.
        /// </summary>
        public AlfaControlArray GetAllParentControls()
        {
            AlfaControlArray arr = new AlfaControlArray();
            AlfaControl aControl = this;
            while (true)
            {
                if (aControl.Parent == null)
                    break;
                if (!(aControl.Parent is AlfaControl ctrl))
                    break;
                arr.Add(ctrl);
                aControl = ctrl;
            }
            return arr;
        }

        /// <summary>
        /// Recursive pre-order listing that includes this control.
        /// </summary>
        public IEnumerable<AlfaControl> TraverseControls()
        {
            yield return this;
            if (!AlfaControlArray.IsNullOrEmpty(controls))
                foreach (var item in from ctrl in controls from item in ctrl.TraverseControls() select item)
                    yield return item;
        }

        /// <summary>
        /// Drops hidden children, walking backwards so removals do not skip entries, and cleans the
        /// kept children recursively.
        /// </summary>
        public void CheckUnvisibleControls()
        {
            if (controls == null)
                return;

            for (int i = controls.Count - 1; i >= 0; i--)
            {
                if (!controls[i].Visible)
                    controls.RemoveAt(i);
                else
                    controls[i].CheckUnvisibleControls();
            }
        }

        public bool IsPresViewControl()
        {
            return (type == "Presentation"
                    && SubType == "View");
        }

        /// <summary>
        /// True for a Widget presentation with no children; controls must not be null here.
        /// </summary>
        public bool IsAdaptiveCardWidgetControl()
        {
            return (type == "Presentation"
                    && SubType == "Widget"
                    && controls.Count == 0);
        }

        /// <summary>
        /// Wraps this control in a new view presentation and keeps that presentation's inner object
        /// as this control's presentation object.
        /// </summary>
        public void InitPresViewControl(AlfaView aView)
        {
            AlfaPresentationView pv = new AlfaPresentationView(aView, this);
            pv.Init();
            presObject = pv.InternalPresentationObject;
        }



        /// <summary>
        /// Creates the runtime parts of this control and then of each child, in that order; it
        /// throws at once if the model source's cancellation token has been cancelled.
        /// </summary>
        public void Init(AlfaView aView)
        {
            AlfaModelSource ms = aView.ModelSource;
            ms?.CancelToken.ThrowIfCancellationRequested();
            // The user hint is built before any presentation object so the hint exists whatever
            // the type.
            CreateUserHint(aView);

            // A control with an external view definition takes its presentation object from a
            // temporary view, and the type switch is skipped.
            if (controlDef.ExternalViewDef != null)
                CreatePresentationObjectFromExternalViewDef();
            else
            {
                switch (type)
                {
                    case "EditSearch":
                    case "RoleEditSearch":
                        // An existing suggestor is kept, so calling Init again does not replace
                        // it.
                        if (Suggestor == null)
                            Suggestor = AutoSuggestSearchList.CreateFromControl(this);
                        break;
                    case "Edit":
                        if (Suggestor == null)
                        {
                            // Plain edits get a suggestor of earlier searches only when look-ahead
                            // typing is on and the model source does not use ARIA.
                            if (this.ControlDef != null
                                && this.ControlDef.EnableLookAheadTyping && !aView.ModelSource.UseAria)
                            {
                                Suggestor = AutoSuggestSearchList.CreateFromControlPreviousSearchs(this);
                            }
                        }
                        break;
                    case "AffinityMatrix":
                        presObject = new AlfaMatrix(aView, this);
                        presObject.Init();
                        break;
                    case "DataGrid":
                    case "DataSet":
                        presObject = new AlfaPresentationDataSet(aView, this);
                        presObject.Init();
                        break;
                    case "GanttDiagram":
                        presObject = new AlfaPresentationGanttDiagram(aView, this);
                        presObject.Init();
                        break;
                    case "Slider":
                        presObject = new PresentationSlider(aView, this);
                        presObject.Init();
                        break;
                    case "Panel":
                    case "FlowPanel":
                    case "TableLayoutPanel":
                        // Panels get a presentation object only when their definition asks for an
                        // export menu bar, and that object also becomes the toolbar owner.
                        if (ControlDef.HasExportMenuBar)
                        {
                            presObject = new AlfaPresentationExportBar(aView, this);
                            presObject.Init();
                            presObject.RescanObject();
                            ToolBarOwner = presObject;
                        }
                        break;
                    case "Presentation":
                        switch (subType)
                        {
                            case "ActionBar":
                                presObject = new AlfaPresentationActionBar(aView, this);
                                presObject.Init();
                                break;
                            case "ExportBar":
                                presObject = new AlfaPresentationExportBar(aView, this);
                                presObject.Init();
                                break;
                            case "AffinityMatrix":
                                presObject = new AlfaMatrix(aView, this);
                                presObject.Init();
                                break;
                            case "AttributeDataSet":
                                presObject = new AlfaAttributeDataSet(aView, this);
                                presObject.Init();
                                break;
                            case "DataSet":
                                // The DataSet subtype is built through the factory registered in
                                // the service provider; GetRequiredService throws if none is
                                // registered.
                                PresentationDatasetObjectFactory factory =
                                    aView.ModelSource.ServiceProvider.GetRequiredService<PresentationDatasetObjectFactory>();
                                presObject = factory.Create(aView, this);
                                presObject.Init();
                                break;
                            case "GanttDiagram":
                                presObject = new AlfaPresentationGanttDiagram(aView, this);
                                presObject.Init();
                                break;
                            case "BusinessGraphics":
                                presObject = new AlfaPresentationBusinessGraphics(aView, this);
                                presObject.Init();
                                break;
                            case "Diagram":
                            case "SvgDiagram":
                                presObject = new AlfaPresentationDiagram(aView, this);
                                presObject.Init();
                                break;
                            case "ExplorerObject":
                            case "Explorer":
                                presObject = new AlfaPresentationExplorer(aView, this);
                                presObject.Init();
                                break;
                            case "Application":
                            case "ApplicationObject":
                                presObject = new AlfaPresentationApplication(aView, this);
                                presObject.Init();
                                break;
                            case "SelectorBasedObjectView":
                                presObject = new SelectorBasedObjectView(aView, this);
                                presObject.Init();
                                break;

                            case "Selector":
                                presObject = new AlfaPresentationSelector(aView, this);
                                presObject.Init();
                                break;
                            case "ExternalHtml":
                                presObject = new AlfaPresentationHtml(aView, this);
                                presObject.Init();
                                break;
                            case "HtmlView":
                                presObject = new AlfaPresentationHtml(aView, this);
                                presObject.Init();
                                break;
                            case "ObjectProfile":
                                presObject = new AlfaPresentationProfile(aView, this);
                                presObject.Init();
                                break;
                            case "ObjectProfileToolBar":
                                presObject = new AlfaProfileToolBar(aView, this);
                                presObject.Init();
                                break;
                            case "VisioDiagram":
                                presObject = new AlfaPresentationVisioDiagram(aView, this);
                                presObject.Init();
                                break;
                            case "BookmarkDesktop":
                                presObject = new AlfaBookmarkDesktop(aView, this);
                                presObject.Init();
                                break;
                            case "DocumentDesktop":
                                presObject = new AlfaDocumentDesktop(aView, this);
                                presObject.Init();
                                break;
                                
                        
                            case "CollaborationDesktop":
                                presObject = AlfaCollaborationDesktop.CreateCollaborationDesktop(aView, this);
                                presObject.Init();
                                break;
                            case "WPFComponent":
                                presObject = new AlfaPresentationWPF(aView, this);
                                presObject.Init();
                                break;
                            case "PictureMap":
                                presObject = new AlfaPictureMap(aView, this);
                                presObject.Init();
                                break;
                            case "Publication":
                                presObject = new AlfaPresentationPublication(aView, this);
                                presObject.Init();
                                break;
                            case "DecisionTree":
                                presObject = new AlfaPresentationDecisionTree(aView, this);
                                presObject.Init();
                                break;
                            case "TreeDiagram":
                                presObject = new AlfaPresentationTreeDiagram(aView, this);
                                presObject.Init();
                                break;
                            case "GalleryDiagram":
                                presObject = new AlfaGalleryDiagram(aView, this);
                                presObject.Init();
                                break;
                            case "PropertyGrid":
                                presObject = new AlfaPresentationPropertyGrid(aView, this);
                                break;
                            case "DesignTree":
                                presObject = new AlfaPresentationDesignTree(aView, this);
                                presObject.Init();
                                break;
                            case "PublicationHtml":
                                presObject = new AlfaPresentationPublicationHtml(aView, this);
                                presObject.Init();
                                break;
                            case "AQLBuilder":
                                presObject = new AlfaPresentationAQLBuilder(aView, this);
                                presObject.Init();
                                break;
                            case "NativeSQLBuilderToolbar":
                                presObject = new AlfaPresentationAQLBuilder(aView, this, true);
                                presObject.Init();
                                break;
                            case "SplashScreenBuider":
                                presObject = new AlfaPresentationSplashScreenBuilder(aView, this);
                                presObject.Init();
                                break;
                            case "ClassPropSelector":
                                presObject = new ClassPropertySelector(aView, this);
                                presObject.Init();
                                break;
                            case "Calendar":
                                presObject = new AlfaPresentationCalendar(aView, this);
                                presObject.Init();
                                break;
                            case "DataTable":
                                presObject = new AlfaPresentationDataTable(aView, this);
                                presObject.Init();
                                break;
                            case "Widget":
                                presObject = new AlfaPresentationWidget(aView, this);
                                presObject.Init();
                                break;
                            case "DevExpDashboard":
                                presObject = new AlfaDevExpDashboardPresentationObject(aView, this);
                                presObject.Init();
                                break;
                            case "CardsView":
                                presObject = new AlfaPresentationCardsView(aView, this);
                                presObject.Init();
                                break;
                            case "DummyForBFItem":
                                presObject = new AlfaPresentationDummyForBFItem(aView, this);
                                presObject.Init();
                                break;
                            case "DummyForCAItem":
                                presObject = new AlfaPresentationDummyForCAItem(aView, this);
                                presObject.Init();
                                break;
                            // Unknown subtypes leave presObject unchanged.
                            default:
                                break;
                        }
                        break;
                }
            }

            // Whatever object was created is activated by this control's own view and takes the
            // render format of the view passed in.
            if (presObject != null)
            {
                presObject.Activator = view;
                presObject.RenderSettings.RenderFormat = aView.RenderSettings.RenderFormat;
            }
            if (controls == null)
                return;

            // Children are initialized after this control, each with the same view.
            foreach (AlfaControl child in controls.Cast<AlfaControl>())
                child.Init(aView);
        }

        /// <summary>
        /// False for single-line editors, combo boxes, check boxes, auto-sized controls and
        /// controls whose height is only a maximum; every other type keeps the height it was given.
        /// </summary>
        public bool HasCustomHeight
        {
            get
            {
                bool bVal = !(type.Equals("Edit")
                            || type.Equals("RoleEditSearch")
                            || type.Equals("EditSearch")
                            || type.Equals("FileSelector")
                            || type.Equals("ComboBox")
                            || type.Equals("EditableComboBox")
                            || type.Equals("CheckedComboBox")
                            || (type == "CheckedListBox" && ShowMultiSelectWithSearch)
                            || type.Equals("CheckBox")
                            || AutoSize || UseHeightAsMaxHeight);
                return bVal;
            }
        }

        /// <summary>
        /// Builds a throwaway view from the external definition, takes the presentation object of
        /// its first control with the same type and subtype, rebinds it to this control, then
        /// disposes the temporary view.
        /// </summary>
        private void CreatePresentationObjectFromExternalViewDef()
        {
            try
            {
                AlfaViewDef extDef = new AlfaViewDef();
                extDef.Set(controlDef.ExternalViewDef);
                extDef.OwnerTag = controlDef.ExternalViewDef.OwnerTag;
                AlfaControlDefArray arr = extDef.GetAllControls();

                // Every control of the copied definition gets this control's zoom factor before
                // the view is built.
                for (int i = 0; i < arr.Count; i++)
                    arr[i].ZoomFactor = controlDef.ZoomFactor;

                AlfaView extView = new AlfaView(view.ModelSource, extDef, "NONE");
                extView.SetBaseReference(view.BaseReference);
                extView.LocalViewScheme = view.LocalViewScheme;
                extView.GetTabDataSet();
                extView.Init();
                extView.SetId(AlfaGuid.New());

                AlfaControlArray extCtrls = extView.GetAllControls();
                for (int i = 0; i < extCtrls.Count; i++)
                {
                    AlfaControl ctrl = extCtrls[i];
                    if (ctrl.ControlDef.Type == controlDef.Type && ctrl.ControlDef.SubType == controlDef.SubType
                            && ctrl.PresentationObject != null)
                    {
                        presObject = ctrl.PresentationObject;
                        presObject.Control = this;
                        presObject.View = view;
                        presObject.HasToolBar = false;
                        presObject.HasPreview = false;
                        presObject.InlineNavigation = ControlDef.InlineNavigation;
                        // The source control's reference is cleared so that control no longer
                        // holds the object now owned here.
                        ctrl.PresentationObject = null;
                        break;
                    }
                }
                extView.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure is logged at debug level and leaves presObject as it was before.
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }

        /// <summary>
        /// Finds the class behind this control's view reference, fixes the property of Property
        /// value controls, and for enum editors builds a user hint from the enum and item hints.
        /// </summary>
        public void CreateUserHint(AlfaView aView)
        {
            AlfaReference cRef = aView.GetViewReference(this);
            AlfaClass cls = aView.ModelSource.FindClassById(cRef.ClassId);
            if (cls == null)
                return;

            if (type == "ValueControl" && SubType == "Property")
            {
                // The property is looked up by PropName first, then by ShowProps; a match is
                // written into the shared definition's PropertyName.
                AlfaProperty checkProp = cls.GetProperty(controlDef.ValueControlDef.PropName);
                if (checkProp == null)
                    checkProp = cls.GetProperty(controlDef.ValueControlDef.ShowProps);
                if (checkProp != null)
                {
                    controlDef.PropertyName = checkProp.Name;
                    if (string.IsNullOrEmpty(hint))
                    {
                        string clsName = aView.ModelSource.GetClassAndStereotypeName(cRef);
                        // The hint from the solution is used only when the definition gave none.
                        hint = Tr.TranslateMM(aView.ModelSource.Solution.GetClassPropertyHint(clsName, checkProp.Name));
                    }
                }
            }

            // A user hint that is already set is kept, so repeated calls do no more work.
            if (!string.IsNullOrEmpty(userHint))
                return;

            if (string.IsNullOrEmpty(PropertyName))
                return;

            AlfaProperty prop = cls.GetProperty(PropertyName);
            if (prop == null)
                return;

            string uHint = "";

            if (SubType == "Enum" && prop != null
                    && !string.IsNullOrEmpty(prop.EnumInfo.Trim()))
            {
                AlfaEnum aEnum = View.ModelSource.EnumManager.FindEnum(prop.EnumInfo);
                if (aEnum != null)
                {
                    // This local hides the hint field, which the enum branch never changes.
                    string hint = aEnum.Hint.Trim();
                    if (!string.IsNullOrEmpty(hint))
                    {
                        if (uHint != "")
                            uHint += "\r\n";
                        uHint += Tr.TranslateMM(hint);
                    }
                    // Each item that has a hint adds one line; an enum hint "Pick one" with items
                    // Open (hint "new") and Closed (no hint) gives "Pick one", CRLF, "Open - new",
                    // each part passed through Tr.TranslateMM.
                    for (int i = 0; i < aEnum.Items.Count; i++)
                    {
                        AlfaEnumItem item = aEnum.Items[i];
                        hint = item.Hint.Trim();
                        if (!string.IsNullOrEmpty(hint))
                        {
                            if (uHint != "")
                                uHint += "\r\n";
                            // For translatable properties the item caption, or its native value
                            // when the caption is empty, is translated; otherwise the native value
                            // is shown as is.
                            if (prop.IsTranslatableMM)
                            {
                                string captionStr = item.Caption;
                                if (string.IsNullOrEmpty(item.Caption))
                                {
                                    captionStr = item.NativeValue;
                                }
                                uHint += Tr.TranslateMM(captionStr) + " - " + Tr.TranslateMM(hint);
                            }
                            else
                            {
                                uHint += item.NativeValue + " - " + Tr.TranslateMM(hint);
                            }
                        }
                    }
                }
            }
            // Assigned even when empty, which covers non-enum controls.
            userHint = uHint;
        }

        /// <summary>
        /// Describes the entered values: containers join their children's non-empty descriptions
        /// with CRLF and ignore their own data, while leaves describe themselves by type.
        /// </summary>
        public string GetControlDescription()
        {
            string aStr = "";
            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    string str = controls[i].GetControlDescription();
                    if (str != "")
                    {
                        if (aStr != "")
                            aStr += "\r\n";
                        aStr += str;
                    }
                }
                return aStr;
            }

            switch (Type)
            {
                case "Edit":
                case "FileSelector":
                case "CheckBox":
                case "EditableComboBox":
                    // Text-like controls always give "Caption = data", even when data is empty.
                    aStr = caption + " = " + data;
                    break;
                case "ComboBox":
                case "RadioButtonGroup":
                case "ListBox":
                case "CheckedListBox":
                case "CheckedComboBox":
                case "CheckedReorderControl":
                    // Only selected rows count; for caption "Color" with Red and Green selected
                    // out of Red, Blue, Green the result is "Color = Red,Green", and no selection
                    // gives an empty string.
                    if (dataSet != null)
                    {
                        for (int i = 0; i < dataSet.Count; i++)
                        {
                            if (dataSet[i].IsSelected)
                            {
                                if (aStr != "")
                                    aStr += ",";
                                aStr += dataSet.GetRefImage(i, " ").Image;
                            }
                        }
                        if (aStr != "")
                            aStr = caption + " = " + aStr;
                    }
                    break;
                case "ReorderControl":
                    // Reorder controls list every row in their current order, selected or not.
                    if (dataSet != null)
                    {
                        for (int i = 0; i < dataSet.Count; i++)
                        {
                            if (aStr != "")
                                aStr += ",";
                            aStr += dataSet.GetRefImage(i, " ").Image;
                        }
                        if (aStr != "")
                            aStr = caption + " = " + aStr;
                    }
                    break;
                default:
                    break;
            }




            return aStr;
        }

        /// <summary>
        /// Returns the nearest Page among this control and its control ancestors, or null when
        /// there is none.
        /// </summary>
        public AlfaControl GetPageFromControl()
        {
            AlfaControl ret = this;
            while (ret != null)
            {
                if (ret.Type == "Page")
                    return ret;
                ret = ret.parent as AlfaControl;
            }
            return null;
        }

        /// <summary>
        /// Returns the sibling after this control in its parent's children, whatever its type; the
        /// last child, or a control whose parent is not a control, gives null.
        /// </summary>
        public AlfaControl GetNextPage()
        {
            AlfaControl aCtrl = this;
            if (aCtrl.parent == null || !(aCtrl.parent is AlfaControl))
                return null;
            AlfaControl aParent = aCtrl.parent as AlfaControl;
            int idx = aParent.controls.IndexOf(aCtrl);
            if (idx == -1)
                return null;
            idx += 1;
            if (idx >= aParent.controls.Count)
                return null;
            return aParent.controls[idx];
        }

        /// <summary>
        /// Returns the sibling before this control; the first child gives null.
        /// </summary>
        public AlfaControl GetPreviousPage()
        {
            AlfaControl aCtrl = this;
            if (aCtrl.parent == null || !(aCtrl.parent is AlfaControl))
                return null;
            AlfaControl aParent = aCtrl.parent as AlfaControl;
            int idx = aParent.controls.IndexOf(aCtrl);
            if (idx == -1)
                return null;
            idx -= 1;
            if (idx < 0 || idx >= aParent.controls.Count)
                return null;
            return aParent.controls[idx];
        }

        /// <summary>
        /// Children docked Top, Bottom or Fill take this control's width, and the recursion runs
        /// after that assignment so deeper levels use the new width.
        /// </summary>
        public void SetChildControlsWidth()
        {
            if (controls == null)
                return;
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControl aCtrl = controls[i];
                if (aCtrl.dock.Equals("Top") || aCtrl.dock.Equals("Bottom") || aCtrl.dock.Equals("Fill"))
                    aCtrl.Width = width;
                aCtrl.SetChildControlsWidth();
            }
        }

        public bool HasDocking
        {
            get { return AlfaDocking.IsDocked(dock); }
        }

        /// <summary>
        /// Style applies always when overridden, in guide page views or for GVText; StaticText,
        /// Panel and ValueControl need the definition's flag; other types never use it.
        /// </summary>
        public bool UseStyle
        {
            get
            {
                bool bUseStyle = false;
                if (OverrideStyle || View.IsGuidePageView || type == "GVText")
                    bUseStyle = true;
                else if ((type == "StaticText" || type == "Panel"
                    || type == "ValueControl") && controlDef.UseStyle)
                    bUseStyle = true;
                return bUseStyle;
            }
        }

        public bool OverrideStyle => AlfaControlDef.ShallOverrideStyle(controlDef);

        /// <summary>
        /// Splits the filter text into instructions and keeps only colour and picture assignments
        /// as filters.
        /// </summary>
        private void SetFilters()
        {
            filters.Clear();
            string str = controlDef.ValueControlDef.Filters.Trim();
            if (string.IsNullOrEmpty(str))
                return;
            string tmp = "";
            bool bInQ = false;
            // A semicolon outside double quotes ends an instruction, and CRLF is appended unless a
            // CR already follows; for A(x);B("a;b") the result is A(x); CRLF B("a;b"), two
            // instructions.
            for (int i = 0; i < str.Length; i++)
            {
                tmp += str[i].ToString();
                if (str[i] == '"')
                {
                    // A quote preceded by a backslash does not open or close quoted text.
                    if (i > 0 && str[i - 1] == '\\') continue;
                    bInQ = !bInQ;
                }
                if (!bInQ && str[i] == ';')
                {
                    if (i < str.Length - 1 && str[i + 1] != '\r')
                        tmp += "\r\n";
                }
            }
            AlfaStrArray arr = new AlfaStrArray();
            arr.Set(tmp);
            for (int i = 0; i < arr.Count; i++)
            {
                string instrStr = arr[i];
                // Lines starting with "//" are comments and are skipped.
                if (instrStr.StartsWith("//"))
                    continue;
                AlfaDataSetInstruction inst = new AlfaDataSetInstruction(instrStr);

                // Function names match without regard to case; instructions with other functions
                // are ignored, and a rule that cannot be built is logged and skipped.
                if (inst.Function.Equals("COLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        AlfaDsFilter f = AlfaDsFilter.CreateColorFilter(inst);
                        filters.Add(f);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
                    }
                }
                if (inst.Function.Equals("PICTUREASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        AlfaDsFilter f = AlfaDsFilter.CreatePictureFilter(inst);
                        filters.Add(f);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the definition's colours, then applies the first filter that matches the value;
        /// later filters are not evaluated after a match.
        /// </summary>
        public void ApplyFilters(AlfaValue aVal)
        {
            style.BgColor = controlDef.Style.BgColor;
            style.Font.Color = controlDef.Style.Font.Color;

            // A null value leaves the definition colours in place.
            if (aVal == null)
                return;
            for (int i = 0; i < filters.Count; i++)
            {
                AlfaDsFilter filter = filters[i];
                if (filter.Evaluate(aVal))
                {
                    if (filter.Name.Equals("COLORASSIGNMENT"))
                    {
                        style.BgColor = filter.BgColor;
                        style.Font.Color = filter.FgColor;
                    }
                    if (filter.Name.Equals("PICTUREASSIGNMENT"))
                    {
                        picture = filter.Data;
                        // In icon display style the picture replaces the text, so the data is
                        // cleared.
                        if (controlDef.ValueControlDef.DisplayStyle == ValueDisplayStyle.Icon)
                            data = "";
                        Style.Alt = filter.IconAltText;
                    }
                    break;
                }
            }
        }

        public PORunTimeSettings RunTimeSettings { get => runTimeSettings; set => runTimeSettings = value; }

        /// <summary>
        /// Written by SaveRunTimeSettings and replaced by SetRunTimeSettings; GetRunTimeSettings
        /// reports it only when non-empty.
        /// </summary>
        protected PORunTimeSettings runTimeSettings = new PORunTimeSettings();

        /// <summary>
        /// Stores the id and expanded state so SetRunTimeSettings can later find this control by
        /// name and restore the state.
        /// </summary>
        public void SaveRunTimeSettings()
        {
            runTimeSettings.Name = id;
            runTimeSettings.IsExpanded = bExpanded;
        }

        /// <summary>
        /// Removes each child whose subtree contains an input control and cleans the kept children
        /// recursively; since HasInputControls looks only below a child, a childless input control
        /// is kept.
        /// </summary>
        public void PrepareForViewMode()
        {
            for (int i = controls.Count - 1; i >= 0; i--)
            {
                AlfaControl aCtrl = controls[i];
                if (aCtrl.HasInputControls())
                    controls.RemoveAt(i);
                else
                    aCtrl.PrepareForViewMode();
            }
        }

        public void ClearRescanFlag()
        {
            if (presObject != null)
                presObject.IsRescaned = false;
            if (controls != null)
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].ClearRescanFlag();
            }
        }

        /// <summary>
        /// Dataset presentations answer through their presentation object; value control
        /// definitions get a suggestor created on first call, and other controls return whatever
        /// suggestor they already have, possibly null.
        /// </summary>
        public virtual AutoSuggestList GetSuggestor(PresentationEvent ev)
        {
            if (this.Type == "Presentation" && this.SubType == "DataSet" && presObject != null)
                return  presObject.GetSuggestor(ev);
            else
            {
                if (ControlDef is ValueControlDef && suggestor == null)
                    suggestor = View.ModelSource.ServiceProvider.GetRequiredService<ValueFieldFactoryHelper>().CreateControlSuggestor(this);
            }
            return suggestor;
        }

        /// <summary>
        /// Looks only at control ancestors, not at this control, and stops at the first non-control
        /// parent.
        /// </summary>
        public bool IsInGroupBox()
        {
            bool isInGroupBox = false;
            IPresentationObject parentObject = parent;
            while (parentObject != null)
            {
                if (!(parentObject is AlfaControl parentControl))
                    break;
                if (parentControl.type == "GroupBox")
                {
                    isInGroupBox = true;
                    break;
                }

                parentObject = parentControl.parent;
            }

            return isInGroupBox;
        }

        /// <summary>
        /// Takes layout options from the nearest ancestor control that has some, not from this
        /// control; if none do and the view is an editor, the view's editor options apply, else
        /// null.
        /// </summary>
        public AlfaGuiScheme.EditorRenderingOptioins GetHostingControlLayout()
        {
            AlfaGuiScheme.EditorRenderingOptioins layoutOption = null;
            if (Parent != null && Parent is AlfaControl parentControl)
            {
                while (parentControl != null)
                {
                    if (parentControl.layoutOptions != null)
                    {
                        layoutOption = parentControl.layoutOptions;
                        break;
                    }

                    if (parentControl.parent is not AlfaControl)
                        break;
                    parentControl = parentControl.parent as AlfaControl;
                }
            }

            if (layoutOption == null && View != null && View.IsEditor)
                layoutOption = View.GetEditorRenderingOptions();
            return layoutOption;
        }

        /// <summary>
        /// True only when the view's definition does not keep the traditional layout and the
        /// hosting layout renders as a stack; a missing view makes the comparison false.
        /// </summary>
        public bool IsInStackHostingControlLayout()
        {
            var layout = GetHostingControlLayout();
            if (this.View?.ViewDef.KeepTraditionalLayout == false)
            {
                if (layout == null)
                    return false;
                return layout.RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.Stack;
            }
            else
                return false;
        }

        public bool IsBreak
        {
            // A caption of "<break>" in any letter case marks this control as a break.
            get { return "<break>".Equals(caption, StringComparison.InvariantCultureIgnoreCase); }
        }

        AlfaActionInfo IPresentationObject.ActivatorAction {get; set;}

        /// <summary>
        /// Returns the control's own hint, or else the solution's hint for the property in the
        /// class of the view's base reference; an empty result means neither exists.
        /// </summary>
        public string GetControlHint()
        {
            string hint = this.hint;
            if (string.IsNullOrEmpty(hint))
            {
                AlfaModelSource ms = View?.ModelSource;
                // This local hides the control's baseReference field; the view's base reference is
                // used.
                AlfaReference baseReference = View?.BaseReference;

                if (!string.IsNullOrEmpty(this.PropertyName) && ms != null && !AlfaReference.IsNullOrEmpty(baseReference))
                {
                    string className = ms.GetClassAndStereotypeName(baseReference);
                    hint = ms.Solution.GetClassPropertyHint(className, this.PropertyName);
                }
            }
            return hint;
        }

        /// <summary>
        /// For direct children bound to calculated properties, asks the database which calculated
        /// property views exist and stores each valid view name on its control.
        /// </summary>
        public void SetCalculatedPropertiesViewsInGroupBoxControls()
        {
            try
            {
                var propertiesList = new AlfaPropertyArray();
                 if (View != null && View.ModelSource != null && !AlfaReference.IsNullOrEmpty(View.BaseReference))
                {
                    AlfaClass aClass = View.ModelSource.FindClassById(View.BaseReference.ClassId);
                    
                    if (aClass != null)
                    {
                        var propToControl = new Dictionary<string, string>();

                        if (Controls != null)
                        {
                            for (int i = 0; i < Controls.Count; i++)
                            {
                                AlfaControl ctrl = Controls[i];
                                if (ctrl != null && !string.IsNullOrEmpty(ctrl.PropertyName)
                                    && aClass != null)
                                {
                                    AlfaProperty prop = aClass.GlobalProperties.Find(ctrl.PropertyName);
                                    if (prop != null && prop.IsCalculated && !string.IsNullOrEmpty(prop.TechName))
                                    {
                                        propertiesList.Add(prop);
                                        // Keyed by the property's TechName, so a returned view
                                        // name reaches a control only when it equals that
                                        // TechName; a later child with the same TechName replaces
                                        // the earlier entry.
                                        propToControl[prop.TechName] = ctrl.Name;
                                    }
                                }
                            }
                        }

                        var propertiesNames = propertiesList.GetViewNamesForCalculatedProps(View.ModelSource);
                        var validViews = View.ModelSource.DB.GetValidCalculatedPropertyDbViews(propertiesNames);
                        if (validViews != null)
                        {
                            foreach (var viewName in validViews)
                            {
                                if (propToControl.TryGetValue(viewName, out var ctrlName))
                                {
                                    AlfaControl ctrl = Controls.Find(ctrlName);
                                    if (ctrl != null)
                                    {
                                        ctrl.CalculatedPropertyViewName = viewName;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at debug level, and controls already assigned keep their view
                // names.
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }
    }
}
