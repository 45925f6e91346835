// System header files
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

// quanolix header files
using Newtonsoft.Json;


namespace QuanoLix
{
    using System.Collections;
    using System.Drawing;
    using System.Linq;
    using System.Text;

    public partial class AlfaButton : IComparable, IAlfaXmlSerializable, IDefAttributes
    {
        /// <summary>
        /// Static and not readonly, so one value is shared by every button and any code can
        /// reassign it at run time.
        /// </summary>
        public static string ButtonApplyToDesignTime = "DesignTime";

        // string constants
        public const string XMLTAG = "Button";

        // ---------------------------------------------------------------
        //  XmlElementTag
        // ---------------------------------------------------------------
        [JsonIgnore]
        public string XmlElementTag
        {
            get
            {
                // Returns XMLTAG, the same constant that WriteXml uses as the element name and
                // that ReadXml and ReadFromXml match when they look for button elements, so the
                // tag is defined in one place.
                return XMLTAG;
            }
        }

        // ---------------------------------------------------------------
        // Object Constructor
        // ---------------------------------------------------------------
        public AlfaButton()
        { }
        // ---------------------------------------------------------------
        // Create ChildButton at end
        // ---------------------------------------------------------------
        public AlfaButton CreateChildButton()
        {
            // Builds a child one level deeper than this button, links it back through parent and
            // hands down DelegatingOwner before appending it, so the child starts in the same
            // owner context. For example, a root at the default level 1 gets a child at level 2,
            // and that child's own children get level 3.
            AlfaButton btn = new AlfaButton();
            btn.level = level + 1;
            btn.parent = this;
            // The new button has no menu items yet, so the loop over children in the
            // DelegatingOwner setter has nothing to visit and only the new button's own owner is
            // set.
            btn.DelegatingOwner = this.DelegatingOwner;
            this.menuItems.Add(btn);
            return btn;
        }
        // ---------------------------------------------------------------
        // Create ChildButton at position, if aPos == -1 then create at end
        // ---------------------------------------------------------------
        public AlfaButton CreateChildButton(int aPos)
        {
            // Inserts the child at aPos when 0 <= aPos < Count, otherwise appends it. With three
            // children, aPos 0 puts the new button first, aPos 2 puts it before the current third,
            // and aPos 3 or -1 appends it as the fourth. Unlike the parameterless overload,
            // DelegatingOwner is not copied here, so the child keeps its null default until it is
            // set.
            AlfaButton btn = new AlfaButton();
            btn.level = level + 1;
            btn.parent = this;
            if ((aPos >= 0) && (aPos < this.menuItems.Count))
            {
                this.menuItems.Insert(aPos, btn);
            }
            else
            {
                this.menuItems.Add(btn);
            }
            return btn;
        }


        /// <summary>
        /// Appends one line per button in depth-first order: this button's id indented by four
        /// spaces per level, then its children's ids one level deeper. The level parameter hides
        /// the level field, so indentation follows the argument, not the stored tree depth. For
        /// example, WriteId("", 0) on a button "M" with one child "M_1" returns "M\r\n    M_1\r\n".
        /// </summary>
        public string WriteId(string aStr, int level)
        {
            // new String(' ', n) throws ArgumentOutOfRangeException for a negative n, so a
            // negative starting level fails here.
            aStr = aStr + new String(' ', level * 4) + this.id + "\r\n";
            for (int i = 0; i < menuItems.Count; i++)
            {
                aStr = menuItems[i].WriteId(aStr, level + 1);
            }
            return aStr;
        }
        /// <summary>Creates a child button at the end (as CreateChildButton()) of the button type aType.</summary>
        public AlfaButton CreateChildButton(AlfaButtonType aType)
        {
            // Goes through the parameterless overload, so the child also gets level, parent and
            // DelegatingOwner before its type is set.
            AlfaButton btn = CreateChildButton();
            btn.Type = aType;
            return btn;
        }
        /// <summary>
        /// Copies aBtnDef, with its whole subtree and action list, through the copy constructor,
        /// then attaches the copy under this button. The copy's DelegatingOwner comes from aBtnDef
        /// through Set rather than from this button, and aBtnDef itself is not moved or changed.
        /// </summary>
        public AlfaButton CreateChildButton(AlfaButton aBtnDef)
        {
            AlfaButton btn = new AlfaButton(aBtnDef);
            btn.level = this.level + 1;
            this.menuItems.Add(btn);
            btn.parent = this;
            return btn;
        }

        // ---------------------------------------------------------------
        // Object Constructor
        // ---------------------------------------------------------------
        public AlfaButton(AlfaButton aBtnDef)
        {
            // Set copies the definition fields but neither parent nor level, so a button built
            // this way on its own is a root at level 1 until a CreateChildButton overload places
            // it.
            Set(aBtnDef);
        }
        // ---------------------------------------------------------------
        // Set object
        // ---------------------------------------------------------------
        public void Set(AlfaButton aBtnDef)
        {
            // Turns this button into a copy of aBtnDef: plain fields and object references are
            // assigned, the stereotype and base class arrays are filled in place, actions and
            // child buttons are rebuilt as new objects, and user data is copied key by key into a
            // new collection. Fields not assigned here, such as parent, level, image, bEnabled,
            // helpFile, withoutCommit and Access, keep what this button already holds. A null
            // aBtnDef throws NullReferenceException on the first read.
            this.name = aBtnDef.name;
            this.caption = aBtnDef.caption;
            this.operationCaption = aBtnDef.operationCaption;
            this.type = aBtnDef.type;
            this.creator = aBtnDef.creator;
            this.className = aBtnDef.className;
            // The array instance is not replaced: Set is called on this button's own array, so
            // code that holds a reference from Stereotypes keeps seeing the same object.
            this.stereotypes.Set(aBtnDef.stereotypes);
            this.parameters = aBtnDef.parameters;
            this.hint = aBtnDef.hint;
            this.picture = aBtnDef.picture;
            this.operation = aBtnDef.operation;
            this.operationInfo = aBtnDef.operationInfo;
            this.applyTo = aBtnDef.applyTo;
            this.applyToClass = aBtnDef.applyToClass;
            // Assigned through the ApplyToCategory property rather than the field, so categories
            // is rebuilt from the copied string and CanApplyToCategories works on the copy.
            this.ApplyToCategory = aBtnDef.applyToCategory;
            this.objSelector = aBtnDef.objSelector;
            this.dataWorkbenchName = aBtnDef.dataWorkbenchName;
            this.inplaceSelector = aBtnDef.inplaceSelector;
            this.bMultiSelect = aBtnDef.bMultiSelect;
            this.view = aBtnDef.view;
            this.bEditAfterCreate = aBtnDef.bEditAfterCreate;
            this.bVisible = aBtnDef.bVisible;
            this.confirmMessage = aBtnDef.confirmMessage;
            this.bDisableInShowMode = aBtnDef.bDisableInShowMode;
            this.viewMode = aBtnDef.viewMode;
            // Tag and Tag1 are object references, so the source and the copy share the same tag
            // objects; a change made through one button's tag is seen through the other.
            this.tag = aBtnDef.tag;
            this.tag1 = aBtnDef.tag1;
            this.bSelected = aBtnDef.bSelected;
            this.id = aBtnDef.id;
            this.bTransaction = aBtnDef.bTransaction;
            this.bEnableAction = aBtnDef.bEnableAction;
            this.baseClasses.Set(aBtnDef.baseClasses);
            this.bChecked = aBtnDef.bChecked;
            this.bStandard = aBtnDef.bStandard;
            this.javaScript = aBtnDef.javaScript;
            this.bShowInProfile = aBtnDef.bShowInProfile;
            this.bExpanded = aBtnDef.bExpanded;
            this.bShowStereotypeDlg = aBtnDef.bShowStereotypeDlg;
            this.xmlDef = aBtnDef.xmlDef;
            this.actionsXml = aBtnDef.actionsXml;
            this.shortcut = aBtnDef.shortcut;
            this.bRescanAfterExecution = aBtnDef.bRescanAfterExecution;
            this.parameters = aBtnDef.parameters;
            this.verbose = aBtnDef.verbose;
            this.FileExt = aBtnDef.FileExt;
            // Cleared before the refill below, so calling Set on a button that already has actions
            // replaces them instead of appending; each action is a new ButtonAction made from the
            // source's action.
            this.actionDefs.Clear();
            this.ViewPrefix = aBtnDef.ViewPrefix;
            this.ViewSuffix = aBtnDef.ViewSuffix;
            this.AssemblyName = aBtnDef.AssemblyName;
            this.AssemblyClass = aBtnDef.AssemblyClass;
            // Assigns the field rather than the DelegatingOwner property, so the owner is not
            // pushed into the old children, which are cleared right after; the new children take
            // their owner from their own source buttons when they are copied.
            this._delegatingOwner = aBtnDef.DelegatingOwner;
            for (int i = 0; i < aBtnDef.actionDefs.Count; i++)
            {
                this.actionDefs.Add(new ButtonAction(aBtnDef.actionDefs[i]));
            }

            // Children are copied deeply. CreateChildButton(TorlafenButton) calls back into Set
            // through the copy constructor, so the whole subtree is duplicated with levels counted
            // from this button.
            this.menuItems.Clear();

            for (int i = 0; i < aBtnDef.menuItems.Count; i++)
            {
                this.CreateChildButton(aBtnDef.menuItems[i]);
            }

            // When the source has no user data, this button's existing userData is left as it is
            // rather than reset. Otherwise a new collection replaces it and each source key is set
            // to the source's value for that key.
            if (aBtnDef.userData != null)
            {
                userData = new AlfaNameObjectCollection();
                for (int i = 0; i < aBtnDef.userData.Keys.Count; i++)
                {
                    string key = aBtnDef.userData.Keys[i];
                    userData[key] = aBtnDef.userData[key];
                }
            }

            this.SelectedClass = aBtnDef.SelectedClass;
            this.SupportForAlfaBot = aBtnDef.SupportForAlfaBot;
            this.CaptionTranslatable = aBtnDef.CaptionTranslatable;
            this.IgnoreMultiConfiguration = aBtnDef.IgnoreMultiConfiguration;
            this.Location = aBtnDef.Location;
        }
        // ---------------------------------------------------------------
        //  Object Constructor
        // ---------------------------------------------------------------
        public AlfaButton(string aClassName)
        {
            // Only className is set; every other field keeps its declared default, for example
            // operation Add and type Action.
            className = aClassName;
        }
        // ---------------------------------------------------------------
        //  Object Constructor
        // ---------------------------------------------------------------
        public AlfaButton(ButtonOperation anOper)
        {
            // Only operation is set; className stays "" and type stays Action.
            operation = anOper;
        }
        // ---------------------------------------------------------------
        //  ToString
        // ---------------------------------------------------------------
        public override string ToString()
        {
            // Returns Name, so lists and debug views show the button by name; ClassName and
            // Caption play no part.
            return (this.Name);
        }
        // ---------------------------------------------------------------
        //  Verbose
        // ---------------------------------------------------------------
        public bool Verbose
        {
            get
            {
                return verbose;
            }
            set
            {
                verbose = value;
            }
        }


        /// <summary>
        /// Name is the button's identity: Equals and GetHashCode compare it, FindButtonByName
        /// searches by it, and ReadXml replaces an empty name with a generated one.
        /// </summary>
        private string name = "";

        // ---------------------------------------------------------------
        //  Name
        // ---------------------------------------------------------------
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }


        // ---------------------------------------------------------------
        //  IsExpanded
        // ---------------------------------------------------------------
        [JsonIgnore]
        public bool IsExpanded
        {
            get
            {
                return bExpanded;
            }
            set
            {
                bExpanded = value;
            }
        }
        // ---------------------------------------------------------------
        //  XmlDef
        // ---------------------------------------------------------------
        public string XmlDef
        {
            get
            {
                return xmlDef;
            }
            set
            {
                xmlDef = value;
            }
        }


        // ---------------------------------------------------------------
        //  ActionsXml
        // ---------------------------------------------------------------
        public string ActionsXml
        {
            get
            {
                return actionsXml;
            }
            set
            {
                actionsXml = value;
            }
        }
        // ---------------------------------------------------------------
        //  ActionDefs
        // ---------------------------------------------------------------
        [JsonIgnore]
        public ButtonActionArray ActionDefs
        {
            get
            {
                // The setter replaces the whole collection. JsonIgnore keeps the action objects
                // out of JSON, while the ActionsXml string, which ReadXml parses into this
                // collection, is serialized.
                return actionDefs;
            }
            set
            {
                actionDefs = value;
            }
        }

        // ---------------------------------------------------------------
        //  Caption
        // ---------------------------------------------------------------
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }
        // ---------------------------------------------------------------
        //  OperationCaption 
        // ---------------------------------------------------------------
        public string OperationCaption
        {
            get
            {
                return operationCaption;
            }
            set
            {
                operationCaption = value;
            }
        }
        // ---------------------------------------------------------------
        //  JavaScript
        // ---------------------------------------------------------------
        public string JavaScript
        {
            get
            {
                return javaScript;
            }
            set
            {
                javaScript = value;
            }
        }
        // ---------------------------------------------------------------
        /// <summary>
        ///  IsStandard
        /// </summary>
        // ---------------------------------------------------------------
        [JsonIgnore]
        public bool IsStandard
        {
            get
            {
                return bStandard;
            }
            set
            {
                bStandard = value;
            }
        }
        // ---------------------------------------------------------------
        /// <summary>
        /// Id
        /// </summary>
        // ---------------------------------------------------------------
        [JsonIgnore]
        public string Id
        {
            get
            {
                // Not part of JSON output; SetId assigns ids to a whole subtree from a given
                // prefix, and FindButtonById and CheckButtonCounterSuffix read them back.
                return id;
            }
            set
            {
                id = value;
            }
        }
        // ---------------------------------------------------------------
        //  Level
        // ---------------------------------------------------------------
        [JsonIgnore]
        public int Level
        {
            // Read-only; the CreateChildButton overloads set the stored level to the parent's
            // level plus one, and a root keeps the field default of 1.
            get
            {
                return level;
            }
        }
        // ---------------------------------------------------------------
        //  ClassName
        // ---------------------------------------------------------------
        public string ClassName
        {
            get
            {
                return className;
            }
            set
            {
                className = value;
            }
        }
        // ---------------------------------------------------------------
        //  Stereotypes
        // ---------------------------------------------------------------
        public AlfaStrArray Stereotypes { get { return stereotypes; } }

        // ---------------------------------------------------------------
        //  Parameters 
        // ---------------------------------------------------------------
        public string Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                parameters = value;
            }
        }

        public string ConfirmMessage
        {
            get
            {
                return confirmMessage;
            }
            set
            {
                confirmMessage = value;
            }
        }
        // ---------------------------------------------------------------
        //  BaseClasses
        // ---------------------------------------------------------------
        public AlfaStrArray BaseClasses { get { return baseClasses; } set { baseClasses = value; } }
        // ---------------------------------------------------------------
        //  Picture
        // ---------------------------------------------------------------
        public string Picture
        {
            get
            {
                return picture;
            }
            set
            {
                picture = value;
            }
        }
        // ---------------------------------------------------------------
        //  Image
        // ---------------------------------------------------------------
        [JsonIgnore]
        public Image Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }
        // ---------------------------------------------------------------
        //  Type
        // ---------------------------------------------------------------
        public AlfaButtonType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        // ---------------------------------------------------------------
        //  Creator - Which process created the button
        // ---------------------------------------------------------------
        public DefCreators Creator
        {
            get
            {
                return creator;
            }
            set
            {
                creator = value;
            }
        }
        // ---------------------------------------------------------------
        //  MustConfirm
        // ---------------------------------------------------------------
        [JsonIgnore]
        public bool MustConfirm
        {
            get
            {
                // True whenever confirmMessage is neither null nor empty; for example "" gives
                // false and "Delete?" gives true. WriteXml writes ConfirmMessage under the
                // matching condition of not being "".
                return (!String.IsNullOrEmpty(confirmMessage));
            }
        }
        // ---------------------------------------------------------------
        //  Transaction
        // ---------------------------------------------------------------
        public bool Transaction
        {
            get
            {
                return bTransaction;
            }
            set
            {
                bTransaction = value;
            }
        }
        // ---------------------------------------------------------------
        //  EnableAction
        // ---------------------------------------------------------------
        public bool EnableAction
        {
            get
            {
                return bEnableAction;
            }
            set
            {
                bEnableAction = value;
            }
        }
        // ---------------------------------------------------------------
        //  DisableInShowMode
        // ---------------------------------------------------------------
        public bool DisableInShowMode
        {
            get
            {
                return bDisableInShowMode;
            }
            set
            {
                bDisableInShowMode = value;
            }
        }
        // ---------------------------------------------------------------
        //  MultiSelect
        // ---------------------------------------------------------------
        public bool MultiSelect
        {
            get
            {
                return bMultiSelect;
            }
            set
            {
                bMultiSelect = value;
            }
        }
        // ---------------------------------------------------------------
        // ShowStereotypeDlg
        // ---------------------------------------------------------------
        public bool ShowStereotypeDlg
        {
            get
            {
                return bShowStereotypeDlg;
            }
            set
            {
                bShowStereotypeDlg = value;
            }
        }
        // ---------------------------------------------------------------
        //  DataWorkbenchName
        // ---------------------------------------------------------------
        public string DataWorkbenchName
        {
            get
            {
                return dataWorkbenchName;
            }
            set
            {
                dataWorkbenchName = value;
            }
        }

        // ---------------------------------------------------------------
        //  Selector
        // ---------------------------------------------------------------
        public string ObjectSelector
        {
            get
            {
                return (objSelector);
            }
            set
            {
                objSelector = value;
            }
        }
        // ---------------------------------------------------------------
        //  InplaceSelector
        // ---------------------------------------------------------------
        public string InplaceSelector
        {
            get
            {
                return (inplaceSelector);
            }
            set
            {
                inplaceSelector = value;
            }
        }
        // ---------------------------------------------------------------
        //  Hint
        // ---------------------------------------------------------------
        public string Hint
        {
            get
            {
                return hint;
            }
            set
            {
                hint = value;
            }
        }
        // ---------------------------------------------------------------
        //  Operation
        // ---------------------------------------------------------------
        public ButtonOperation Operation
        {
            get
            {
                return operation;
            }
            set
            {
                operation = value;
            }
        }
        // ---------------------------------------------------------------
        //  OperationInfo
        // ---------------------------------------------------------------
        public string OperationInfo
        {
            get
            {
                return operationInfo;
            }
            set
            {
                operationInfo = value;
            }
        }
        // ---------------------------------------------------------------
        //  Json helper
        // ---------------------------------------------------------------
        [JsonIgnore]
        public string OperationAsString
        {
            get
            {
                // Enum.GetName returns the declared name of the stored value, or null when the
                // number matches no declared member.
                return Enum.GetName(typeof(ButtonOperation), this.operation);
            }

            set
            {
                // Parsing ignores case, so "wizardedit" sets WizardEdit, and a numeric string is
                // also accepted. Enum.Parse throws ArgumentException for an unknown name and
                // ArgumentNullException for null; unlike the Operation case in ReadXml, nothing
                // here catches these.
                this.operation = (ButtonOperation)Enum.Parse(typeof(ButtonOperation), value, true);
            }
        }
        // ---------------------------------------------------------------
        //  ApplyTo
        // ---------------------------------------------------------------
        public string ApplyTo
        {
            get
            {
                return applyTo;
            }
            set
            {
                applyTo = value;
            }
        }
        // ---------------------------------------------------------------
        //  ApplyToClass
        // ---------------------------------------------------------------
        public string ApplyToClass
        {
            get
            {
                return applyToClass;
            }
            set
            {
                applyToClass = value;
            }
        }
        // ---------------------------------------------------------------
        //  ApplyToCategory
        // ---------------------------------------------------------------
        public string ApplyToCategory
        {
            get
            {
                return applyToCategory;
            }
            set
            {
                applyToCategory = value;
                // Setting the string also rebuilds categories from it with ',' as the separator
                // argument, so Categories and CanApplyToCategories follow every value set through
                // this property; assigning the applyToCategory field directly would leave
                // categories as it was.
                categories = new AlfaStrArray(applyToCategory, ',');
            }
        }
        // ---------------------------------------------------------------
        //  Categories
        // ---------------------------------------------------------------
        [JsonIgnore]
        public AlfaStrArray Categories
        {
            get
            {
                // Read-only; the array changes whenever ApplyToCategory is set, which Set and
                // ReadXml both do through the property.
                return categories;
            }
        }
        // ---------------------------------------------------------------
        //  View
        // ---------------------------------------------------------------
        public string View
        {
            get
            {
                return view;
            }
            set
            {
                view = value;
            }
        }
        // ---------------------------------------------------------------
        //  NavigateView
        // ---------------------------------------------------------------
        [JsonIgnore]
        public string NavigateView
        {
            get
            {
                // NavigateView, View and WizardName all read and write the same view field, so
                // setting one changes what the others return.
                return view;
            }
            set
            {
                view = value;
            }
        }
        // ---------------------------------------------------------------
        //  WizardName
        // ---------------------------------------------------------------
        [JsonIgnore]
        public string WizardName
        {
            get
            {
                return view;
            }
            set
            {
                // Adds the "Wizard:" prefix when the new value is non-empty and contains no colon.
                // For example "Order" is stored as "Wizard:Order", while "Wizard:Order" or
                // "Forms:Order" is stored unchanged and null or "" is stored as given. The getter
                // returns the stored string with the prefix.
                view = value;
                if (!String.IsNullOrEmpty(view))
                {
                    if (!view.Contains(":"))
                    {
                        view = "Wizard:" + view;
                    }
                }
            }
        }
        // ---------------------------------------------------------------
        //  ViewMode
        // ---------------------------------------------------------------
        public AppViewMode ViewMode
        {
            get
            {
                return viewMode;
            }
            set
            {
                viewMode = value;
            }
        }
        // ---------------------------------------------------------------
        //  EditAfterCreate
        // ---------------------------------------------------------------
        public bool EditAfterCreate
        {
            get
            {
                return bEditAfterCreate;
            }
            set
            {
                bEditAfterCreate = value;
            }
        }
        // ---------------------------------------------------------------
        //  Visible
        // ---------------------------------------------------------------
        public bool Visible
        {
            get
            {
                return bVisible;
            }
            set
            {
                bVisible = value;
            }
        }
        // ---------------------------------------------------------------
        //  Enabled
        // ---------------------------------------------------------------
        [JsonIgnore]
        public bool Enabled
        {
            get
            {
                return bEnabled;
            }
            set
            {
                bEnabled = value;
            }
        }
        // ---------------------------------------------------------------
        //  Selected
        // ---------------------------------------------------------------
        [JsonIgnore]
        public bool Selected
        {
            get
            {
                return bSelected;
            }
            set
            {
                bSelected = value;
            }
        }
        // ---------------------------------------------------------------
        //  Checked
        // ---------------------------------------------------------------
        [JsonIgnore]
        public bool Checked
        {
            get
            {
                return bChecked;
            }
            set
            {
                bChecked = value;
            }
        }
        // ---------------------------------------------------------------
        //  ShowInProfile
        // ---------------------------------------------------------------
        [JsonIgnore]
        public bool ShowInProfile
        {
            get
            {
                return bShowInProfile;
            }
            set
            {
                bShowInProfile = value;
            }
        }

        /// <summary>
        /// True if operation is a wizard (create, create as copy, edit)
        /// </summary>
        [JsonIgnore]
        public bool IsWizardOperation
        {
            get
            {
                // These three values are also the operations ReadXml produces from Create,
                // CreateAsCopy and Edit when it reads the legacy ButtonType "Wizard".
                return (operation == ButtonOperation.WizardCreate || operation == ButtonOperation.WizardCreateAsCopy ||
                        operation == ButtonOperation.WizardEdit);

            }
        }
        /// <summary>
        /// Name of the HelpFile
        /// </summary>
        [JsonIgnore]
        public string HelpFile
        {
            get
            {
                return helpFile;
            }
            set
            {
                helpFile = value;
            }
        }
        // ---------------------------------------------------------------
        //  Shortcut
        // ---------------------------------------------------------------
        public string Shortcut
        {
            get
            {
                return shortcut;
            }
            set
            {
                shortcut = value;
            }
        }
        // ---------------------------------------------------------------
        /// <summary>
        /// RescanAfterExecution
        /// </summary>
        // ---------------------------------------------------------------
        public bool RescanAfterExecution
        {
            get
            {
                return bRescanAfterExecution;
            }
            set
            {
                bRescanAfterExecution = value;
            }
        }
        // ---------------------------------------------------------------
        /// <summary>
        /// UserData
        /// </summary>
        // ---------------------------------------------------------------
        [JsonIgnore]
        public AlfaNameObjectCollection UserData
        {
            get
            {
                // Creates the collection on first access, so this property never returns null;
                // code that reads the field itself, like Set, can still see null for a button
                // whose user data was never touched.
                if (userData == null)
                {
                    userData = new AlfaNameObjectCollection();
                }
                return (userData);
            }
        }

        /// <summary>
        /// StereotypesDesign
        /// </summary>
        [JsonIgnore]
        public string StereotypesDesign
        {
            get
            {
                // Round-trips the stereotype list as one comma-separated string; the setter fills
                // the existing array rather than replacing it.
                return stereotypes.ToCommaString();
            }
            set
            {
                stereotypes.Set(value, ',');
            }
        }

        // ---------------------------------------------------------------
        // Set Id and Children ID
        // ---------------------------------------------------------------
        public void SetId(string anId)
        {
            // Gives this button anId and each child the parent's id plus "_" and its 1-based
            // position, recursively. For example SetId("M") on a button with children [A, B],
            // where A has one child, gives M, then M_1 for A, M_1_1 for A's child and M_2 for B.
            // Ids follow position, so after children are inserted, removed or reordered, SetId has
            // to run again for ids and positions to agree.
            id = anId;
            for (int i = 0; i < menuItems.Count; i++)
            {
                menuItems[i].SetId(id + "_" + (i + 1));
            }
        }
        // ---------------------------------------------------------------
        // Find Button Def By Id
        // ---------------------------------------------------------------
        public AlfaButton FindButtonById(string anId)
        {
            // Depth-first, parent before children and children in list order; the first match
            // wins, this button included, and null means no button in the subtree has that id. The
            // string == comparison is ordinal and case-sensitive.
            if (this.id == anId)
            {
                return this;
            }

            for (int i = 0; i < menuItems.Count; i++)
            {
                AlfaButton btn = menuItems[i].FindButtonById(anId);
                if (btn != null)
                {
                    return btn;
                }
            }
            return null;
        }
        // ---------------------------------------------------------------
        // Find Button Def By name
        // ---------------------------------------------------------------
        public AlfaButton FindButtonByName(string aName)
        {
            // Same search order as FindButtonById but on Name; when names repeat, the one met
            // first in pre-order is returned.
            if (this.Name == aName)
            {
                return this;
            }

            for (int i = 0; i < menuItems.Count; i++)
            {
                AlfaButton btn = menuItems[i].FindButtonByName(aName);
                if (btn != null)
                {
                    return btn;
                }
            }
            return null;
        }

        public AlfaButton FindButtonByNameAndTagType(string aBtnName, Type aTagType)
        {
            // Tag must be non-null and its run-time type must equal aTagType exactly; a tag of a
            // derived type does not match a base type argument, and a button with a null Tag never
            // matches.
            if ((this.Name == aBtnName) && (this.Tag != null) && this.Tag.GetType().Equals(aTagType))
            {
                return this;
            }

            for (int i = 0; i < menuItems.Count; i++)
            {
                AlfaButton btn = menuItems[i].FindButtonByNameAndTagType(aBtnName, aTagType);
                if (btn != null)
                {
                    return btn;
                }
            }
            return null;
        }


        // ---------------------------------------------------------------
        // Gets All End nodes of tree, static nodes and on no children nodes
        // ---------------------------------------------------------------
        public void GetEndChildren(AlfaButtonArray array)
        {
            // Collects the leaves of the subtree: a button without children adds itself, otherwise
            // each child is visited. Children whose name starts with "&" are visited first, then
            // the rest, each group in list order. For example leaf children [A, &B, C] are added
            // as &B, A, C.
            if ((menuItems == null) || (menuItems.Count == 0))
            {
                array.Add(this);
            }
            else
            {
                for (int i = 0; i < menuItems.Count; i++)
                {
                    if (menuItems[i].name.StartsWith("&"))
                    {
                        menuItems[i].GetEndChildren(array);
                    }
                }
                for (int i = 0; i < menuItems.Count; i++)
                {
                    if (!menuItems[i].name.StartsWith("&"))
                    {
                        menuItems[i].GetEndChildren(array);
                    }
                }
            }
        }
        // ---------------------------------------------------------------
        // Get All children of each button also the parent itself
        // ---------------------------------------------------------------
        public void GetAllChildren(AlfaButtonArray array)
        {
            // Adds this button and then every descendant in pre-order, with the same "&"-first
            // order among siblings as GetEndChildren; TraverseButtons walks the same buttons in
            // plain list order instead.
            array.Add(this);
            if (menuItems != null)
            {
                for (int i = 0; i < menuItems.Count; i++)
                {
                    if (menuItems[i].name.StartsWith("&"))
                    {
                        menuItems[i].GetAllChildren(array);
                    }
                }
                for (int i = 0; i < menuItems.Count; i++)
                {
                    if (!menuItems[i].name.StartsWith("&"))
                    {
                        menuItems[i].GetAllChildren(array);
                    }
                }
            }
        }
        // ---------------------------------------------------------------
        // Select this button
        // ---------------------------------------------------------------
        public void Select()
        {
            // Marks only this button; children and parents keep their flags, whereas Deselect and
            // SetSelectionRecursive act on the whole subtree.
            bSelected = true;
        }
        // ---------------------------------------------------------------
        // Select the children of this button till no more children exist
        // ---------------------------------------------------------------
        public void PropagateSelectionDown()
        {
            // Selects this button and then follows only the first child at each level. For a root
            // with children [A, B] where A has [A1, A2], root, A and A1 become selected while B
            // and A2 keep their flags.
            this.Selected = true;
            if (menuItems.Count > 0)
            {
                menuItems[0].PropagateSelectionDown();
            }
        }

        // Set this button and it's parents as selected
        public void PropagateSelectionUp()
        {
            // Walks parent links to the root and marks each ancestor selected; the loop moves to
            // the parent before setting the flag, so this button's own flag is not changed here.
            // With Select called on the button as well, the whole path from the root down to it is
            // selected, which GetSelectedPathTopDown then reads.
            AlfaButton btn = this;
            while (btn.Parent != null)
            {
                btn = btn.Parent;
                btn.Selected = true;
            }
        }

        public string GetDesignName()
        {
            // Picks the first of caption, hint and Picture that is neither null nor empty; for
            // example caption "" and hint "Save" gives "Save". When all three are empty, the
            // Picture value itself is returned, which may be "" or null.
            string name = this.caption;
            if (string.IsNullOrEmpty(name))
            {
                name = this.hint;
            }
            if (string.IsNullOrEmpty(name))
            {
                name = this.Picture;
            }
            return name;
        }

        // ---------------------------------------------------------------
        // Make this button no longer selected and DeSelect it's children
        // ---------------------------------------------------------------
        public void Deselect()
        {
            // Clears the flag on this button and every descendant; parents are not touched.
            bSelected = false;
            for (int i = 0; i < menuItems.Count; i++)
            {
                menuItems[i].Deselect();
            }
        }

        /// <summary>
        /// Finds the first button with this name anywhere in the subtree, then removes it from
        /// whichever list holds it. Returns the index it had in that list, or -1 when no button of
        /// that name is found.
        /// </summary>
        public int RemoveChildButton(string aBtnName)
        {
            AlfaButton btn = this.FindButtonByName(aBtnName);
            if (btn != null)
            {
                return this.RemoveChildButton(btn);
            }
            return -1;
        }

        public int RemoveChildButton(AlfaButton aBtn)
        {
            // Looks first among the direct children; if the button is not there, each child in
            // turn tries to remove it from its own subtree. The returned index is the position in
            // the list that held it, not in this button's list: removing a grandchild at position
            // 2 of child 0 returns 2. -1 means the button was not found below this one.
            int idx = this.menuItems.IndexOfObject(aBtn);
            if (idx != -1)
            {
                this.menuItems.RemoveAt(idx);
                return idx;
            }
            for (int i = 0; i < this.menuItems.Count; i++)
            {
                idx = this.menuItems[i].RemoveChildButton(aBtn);
                if (idx != -1)
                    return idx;
            }
            return -1;
        }

        public void RemoveChildButtonIfNot(AlfaStrArray doNotDeleteBtnNames)
        {
            // Prunes bottom-up: each child is cleaned first, then removed if it now has no
            // children and its name is not in doNotDeleteBtnNames. Going from the end keeps
            // RemoveAt from shifting the indexes still to be visited. For example a child X with
            // children [Keep, Drop], where only "Keep" is listed, loses Drop and stays; had X only
            // [Drop], it would end up empty and be removed as well. This button itself is never
            // removed.
            for (int i = this.menuItems.Count - 1; i >= 0; i--)
            {
                this.menuItems[i].RemoveChildButtonIfNot(doNotDeleteBtnNames);
                if ((this.menuItems[i].menuItems.Count == 0) && !doNotDeleteBtnNames.Contains(this.menuItems[i].Name))
                {
                    this.menuItems.RemoveAt(i);
                }
            }

        }

        // ---------------------------------------------------------------
        // Get the selected button or null if no button is selected
        // ---------------------------------------------------------------
        public AlfaButton GetSelectedButton()
        {
            // Pre-order search for the first selected button, so a selected parent is returned
            // before any selected button below it; null means nothing in the subtree is selected.
            if (this.bSelected)
            {
                return this;
            }
            for (int i = 0; i < menuItems.Count; i++)
            {
                AlfaButton btn = menuItems[i].GetSelectedButton();
                if (btn != null)
                {
                    return btn;
                }
            }
            return null;
        }
        // ---------------------------------------------------------------
        // Get the path of the selected buttons
        // ---------------------------------------------------------------
        public void GetSelectedPathTopDown(AlfaButtonArray anArray)
        {
            // Adds selected buttons top-down; an unselected button stops the descent into its
            // subtree even when buttons below it are selected. At each level every selected child
            // is followed, not only the first, so the result is a single path only when one child
            // per level is selected, as PropagateSelectionDown leaves it.
            if (!bSelected)
            {
                return;
            }
            anArray.Add(this);
            for (int i = 0; i < menuItems.Count; i++)
            {
                menuItems[i].GetSelectedPathTopDown(anArray);
            }
        }
        // ---------------------------------------------------------------
        // Get the path to this button
        // ---------------------------------------------------------------
        public void GetPathBottomUp(AlfaButtonArray anArray)
        {
            // Adds this button first and then each ancestor, so the array ends with the root;
            // GetParents builds the same sequence.
            anArray.Add(this);
            if (parent != null)
            {
                parent.GetPathBottomUp(anArray);
            }
        }
        // ---------------------------------------------------------------
        // Get From parents all children (this included)
        // ---------------------------------------------------------------
        public AlfaButtonArray GetSiblings()
        {
            // A root has no parent list, so it gets a new one-element array. Otherwise the
            // parent's own menuItems collection is returned, not a copy, and adding to or removing
            // from the result changes the parent's children.
            AlfaButtonArray array = new AlfaButtonArray();
            if (parent == null)
            {
                array.Add(this);
                return array;
            }
            return (parent.menuItems);
        }
        // ---------------------------------------------------------------
        // Get this and and all it's parents as far up the tree we can
        // ---------------------------------------------------------------
        public void GetParents(AlfaButtonArray array)
        {
            // Same walk as GetPathBottomUp: this button first, then each parent, ending at the
            // root.
            array.Add(this);
            if (parent != null)
            {
                parent.GetParents(array);
            }
        }


        // ---------------------------------------------------------------
        // Compare to object
        // ---------------------------------------------------------------
        public int CompareTo(object anObj)
        {
            // Orders buttons by className only. It throws if the argument is not a TorlafenButton.
            AlfaButton btn = (AlfaButton)anObj;
            // string.CompareTo compares by the current culture. Ordering is by className while
            // Equals compares Name, so two buttons can compare as 0 without being Equal.
            return this.className.CompareTo(btn.className);
        }
        // ---------------------------------------------------------------
        // Parent button
        // ---------------------------------------------------------------
        [JsonIgnore]
        public AlfaButton Parent
        {
            // Parent is left out of JSON while MenuItems is serialized; with both, Newtonsoft.Json
            // would meet the child-to-parent link as a reference loop.
            get
            {
                return parent;
            }
        }

        // ---------------------------------------------------------------
        // Menu Items
        // ---------------------------------------------------------------
        public AlfaButtonArray MenuItems
        {
            get
            {
                // Returns the live collection, so changes made through it change this button's
                // children directly.
                return menuItems;
            }
        }

        // ---------------------------------------------------------------
        //  Menu Item Names
        // ---------------------------------------------------------------
        [JsonIgnore]
        public AlfaStrArray MenuItemNames
        {
            get
            {
                // Names of the direct children, in list order.
                AlfaStrArray arr = new AlfaStrArray();
                for (int i = 0; i < menuItems.Count; i++)
                {
                    arr.Add(menuItems[i].Name);
                }
                return arr;
            }
            set
            {
                // Rebuilds the child list in the order of the given names: each name is looked up
                // among the current children with FindByName, and a returned button is added.
                // Children not named are left out of the new list, and names for which FindByName
                // gives null are skipped. For example children [A, B, C] and the value ["C", "A",
                // "X"] leave [C, A].
                AlfaButtonArray arr = new AlfaButtonArray();
                for (int i = 0; i < value.Count; i++)
                {
                    AlfaButton btn = (AlfaButton)menuItems.FindByName(value[i]);
                    if (btn != null)
                    {
                        arr.Add(btn);
                    }
                }

                this.menuItems = arr;
            }
        }

        // ---------------------------------------------------------------
        // Get Standard Buttons
        // ---------------------------------------------------------------
        public AlfaButtonArray GetStandardButtons()
        {
            // Direct children only, not the whole subtree; GetNonStandardButtons returns the
            // others, so the two split the children by IsStandard, each in list order.
            AlfaButtonArray arr = new AlfaButtonArray();
            for (int i = 0; i < this.menuItems.Count; i++)
            {
                if (this.menuItems[i].IsStandard)
                {
                    arr.Add(this.menuItems[i]);
                }
            }
            return arr;
        }
        // ---------------------------------------------------------------
        // Get buttons all the buttons that are not Standard on this
        // level
        // ---------------------------------------------------------------
        public AlfaButtonArray GetNonStandardButtons()
        {
            AlfaButtonArray arr = new AlfaButtonArray();
            for (int i = 0; i < this.menuItems.Count; i++)
            {
                if (!this.menuItems[i].IsStandard)
                {
                    arr.Add(this.menuItems[i]);
                }
            }
            return arr;
        }
        // ---------------------------------------------------------------
        //  HasVisibleMenuItems
        // ---------------------------------------------------------------
        public bool HasVisibleMenuItems()
        {
            // Checks direct children only; a button with no children, or with only hidden ones,
            // gives false even if a hidden child has visible children.
            for (int i = 0; i < menuItems.Count; i++)
            {
                if (menuItems[i].Visible)
                {
                    return true;
                }
            }
            return false;
        }
        // ---------------------------------------------------------------
        // Recursively mark all the buttons with the same selection flag
        // ---------------------------------------------------------------
        public void SetSelectionRecursive(bool aFlag)
        {
            // Sets the same flag on this button and all descendants; true selects the whole
            // subtree and false clears it as Deselect does.
            bSelected = aFlag;
            for (int i = 0; i < menuItems.Count; i++)
            {
                menuItems[i].SetSelectionRecursive(aFlag);
            }
        }
        // ---------------------------------------------------------------
        // Find first button that match button name and parameter 
        // ---------------------------------------------------------------
        public AlfaButton FindButtonByNameAndParameter(string aName, string aParameters)
        {
            // Pre-order, first match wins; both comparisons use string.Equals, which is ordinal
            // and case-sensitive, so Parameters must match exactly.
            if (this.Name.Equals(aName) && this.Parameters.Equals(aParameters))
            {
                return this;
            }

            for (int i = 0; i < menuItems.Count; i++)
            {
                AlfaButton btn = menuItems[i].FindButtonByNameAndParameter(aName, aParameters);
                if (btn != null)
                {
                    return btn;
                }
            }
            return null;
        }
        // ---------------------------------------------------------------
        // Find first button that match button name and view
        // ---------------------------------------------------------------
        public AlfaButton FindButtonByNameAndView(string aName, string aViewName)
        {
            // Compares against the raw view field, so a button set through WizardName has to be
            // searched with its stored "Wizard:" prefix; the same field also holds View and
            // NavigateView values.
            if (this.Name.Equals(aName) && this.view.Equals(aViewName))
            {
                return this;
            }

            for (int i = 0; i < menuItems.Count; i++)
            {
                AlfaButton btn = menuItems[i].FindButtonByNameAndView(aName, aViewName);
                if (btn != null)
                {
                    return btn;
                }
            }
            return null;
        }
        // ---------------------------------------------------------------
        // Tag
        // ---------------------------------------------------------------
        [JsonIgnore]
        public object Tag
        {
            get
            {
                // Not serialized; FindButtonByNameAndTagType matches on the run-time type of this
                // object.
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        // ---------------------------------------------------------------
        // Tag1
        // ---------------------------------------------------------------
        [JsonIgnore]
        public object Tag1
        {
            get
            {
                return tag1;
            }
            set
            {
                tag1 = value;
            }
        }
        // ---------------------------------------------------------------
        // Read button from xml
        // ---------------------------------------------------------------
        public void ReadXml(XmlReader reader)
        {
            // Expects the reader on a button element. Reads every attribute into fields, then
            // applies the wizard mapping, parses ActionsXml, reads Location, and finally reads
            // nested button elements as children until this element's end tag. Attributes absent
            // from the element leave the current field values, so reading into a used button keeps
            // its old values for them. bIsWizard holds the legacy ButtonType "Wizard" until all
            // attributes are seen.
            bool bIsWizard = false;
            // read attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                // Attribute names are matched exactly and case-sensitively; a name with no case in
                // the switch is ignored.
                switch (reader.Name)
                {
                    case "ClassName":
                        className = reader.Value;
                        break;
                    case "Operation":
                        // Parsing ignores case. When it fails, the two listed names map to
                        // Workflow_Create; any other failure is written to the console and
                        // operation keeps its current value, which is Add for a new button.
                        try
                        {
                            this.operation = (ButtonOperation)Enum.Parse(typeof(ButtonOperation), reader.Value, true); ;
                        }
                        catch (Exception ex)
                        {
                            if ((reader.Value == "WorkflowInit_Create") || (reader.Value == "WorkflowInit_BaseCreate"))
                            {
                                this.operation = ButtonOperation.Workflow_Create;
                            }
                            else
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                        break;
                    case "Stereotypes":
                        stereotypes.Set(reader.Value, ',');
                        break;
                    case "MultiSelect":
                        // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other
                        // text throws FormatException, which is not caught here and ends the read.
                        // The same holds for the other XmlConvert.ToBoolean attributes below.
                        bMultiSelect = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "Transaction":
                        bTransaction = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "BaseClasses":
                        baseClasses = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "Name":
                        name = reader.Value;
                        break;
                    case "Hint":
                        hint = reader.Value;
                        break;
                    case "View":
                        view = reader.Value;
                        break;
                    case "Creator":
                        // When GetEnumValue reports failure, creator becomes Standard. The field
                        // default is Custom, so a button without a Creator attribute stays Custom
                        // while one with an unreadable value becomes Standard.
                        if (!XmlSerializableUtils.GetEnumValue(reader, "Creator", out this.creator))
                        {
                            this.creator = DefCreators.Standard;
                        }
                        break;
                    case "Caption":
                        caption = reader.Value;
                        break;
                    case "Verbose":
                        // Boolean.TryParse accepts "True" and "False" in any case, which is what
                        // verbose.ToString() in WriteXml produces, but not "1" or "0"; on failure
                        // verbose is set to false. WithoutCommit below is read the same way.
                        Boolean.TryParse(reader.Value, out this.verbose);
                        break;
                    case "Picture":
                        picture = reader.Value;
                        break;
                    case "ApplyTo":
                        applyTo = reader.Value;
                        break;
                    case "Visible":
                        bVisible = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "FileExt":
                        this.FileExt = reader.Value;
                        break;
                    case "Parameters":
                        this.parameters = reader.Value;
                        break;
                    case "ActionsXml":
                        // Trimmed before storing; the text is parsed into actionDefs after all
                        // attributes are read.
                        this.actionsXml = reader.Value.Trim();
                        break;
                    case "ViewPrefix":
                        this.ViewPrefix = reader.Value;
                        break;
                    case "ViewSuffix":
                        this.ViewSuffix = reader.Value;
                        break;
                    case "JavaScript":
                        this.javaScript = reader.Value;
                        break;
                    case "ButtonType":
                        try
                        {
                            // "Wizard" is not parsed as a type; it only sets the flag applied
                            // after the loop. Other values are parsed ignoring case, and a failure
                            // is written to the console and leaves type unchanged.
                            if (reader.Value == "Wizard")
                            {
                                bIsWizard = true;
                            }
                            else
                            {
                                this.type = (AlfaButtonType)Enum.Parse(typeof(AlfaButtonType), reader.Value, true);
                            }

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                        break;
                    case "WithoutCommit":
                        Boolean.TryParse(reader.Value, out this.withoutCommit);
                        break;
                    case "NavigatorView":
                        // View, NavigatorView and EditView all fill the same view field, so when
                        // an element has more than one of them the last in attribute order wins.
                        view = reader.Value;
                        break;
                    case "OperationInfo":
                        this.operationInfo = reader.Value;
                        break;
                    case "AssemblyClass":
                        this.AssemblyClass = reader.Value;
                        break;
                    case "SelectedClass":
                        this.SelectedClass = reader.Value;
                        break;
                    case "XmlDef":
                        this.xmlDef = reader.Value.Trim();
                        break;
                    case "Access":
                        Access = XmlSerializableUtils.GetEnum(reader, "Access", ButtonAccessRight.Access);
                        break;
                    case "ObjectSelector":
                        objSelector = reader.Value;
                        break;
                    case "ConfirmMessage":
                        confirmMessage = reader.Value;
                        break;
                    case "DataWorkbenchName":
                        dataWorkbenchName = reader.Value;
                        break;
                    case "ShowStereotypeDlg":
                        bShowStereotypeDlg = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "DisableInShowMode":
                        bDisableInShowMode = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "SupportForAlfaBot":
                        // Excluded is passed to the helper as the default value.
                        SupportForAlfaBot = XmlSerializableUtils.GetEnum(reader, "SupportForAlfaBot", AlfaBotButtonSupport.Excluded);
                        break;
                    case "InplaceSelector":
                        inplaceSelector = reader.Value;
                        break;
                    case "ApplyToCategory":
                        // Set through the property so categories is rebuilt from the attribute
                        // text.
                        this.ApplyToCategory = reader.Value;
                        break;
                    case "EditAfterCreate":
                        bEditAfterCreate = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "EnableAction":
                        this.bEnableAction = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "ApplyToClass":
                        applyToClass = reader.Value;
                        break;
                    case "AssemblyName":
                        this.AssemblyName = reader.Value;
                        break;
                    case "EditView":
                        view = reader.Value;
                        break;
                    case "ViewMode":
                        try
                        {
                            // Parsed ignoring case; a failure is written to the console and
                            // viewMode keeps its current value, Both for a new button.
                            viewMode = (AppViewMode)Enum.Parse(typeof(AppViewMode), reader.Value, true);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                        break;
                    case "OperationCaption":
                        this.operationCaption = reader.Value;
                        break;
                    case "Shortcut":
                        this.shortcut = reader.Value;
                        break;
                    case "RescanAfterExecution":
                        bRescanAfterExecution = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "CaptionTranslatable":
                        this.CaptionTranslatable = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "IgnoreMultiConfiguration":
                        this.IgnoreMultiConfiguration = XmlSerializableUtils.GetBoolean(reader, "IgnoreMultiConfiguration", false);
                        break;

                }
            }
            // An unnamed button gets a name from the shared static counter, for example "Btn1" for
            // the first one read in the process and "Btn2" for the next. Because Equals and
            // GetHashCode use Name, this keeps unnamed buttons from all comparing equal under "".
            if (name == "")
            {
                name = "Btn" + StaticID++;
            }

            // The legacy ButtonType "Wizard" is not a TorlafenButtonType value. It is applied only
            // after all attributes are read, because the Operation attribute may come after
            // ButtonType. The type becomes Action and the Create, CreateAsCopy and Edit operations
            // become their wizard forms; other operations keep their value.
            if (bIsWizard)
            {
                type = AlfaButtonType.Action;
                if (this.operation == ButtonOperation.Create)
                {
                    this.operation = ButtonOperation.WizardCreate;
                }
                if (this.operation == ButtonOperation.CreateAsCopy)
                {
                    this.operation = ButtonOperation.WizardCreateAsCopy;
                }
                if (this.operation == ButtonOperation.Edit)
                {
                    this.operation = ButtonOperation.WizardEdit;
                }
            }


            // Runs after the attribute loop so ActionsXml is known. Any exception from parsing is
            // logged at debug level and swallowed, so actions read before the failure stay in
            // actionDefs. Existing actions are not cleared first, so reading into a button that
            // already has actions appends to them.
            if (!String.IsNullOrEmpty(this.actionsXml))
            {
                try
                {
                    this.ReadActionArrayFromXml(this.actionsXml);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }
            // Moves the reader from the last attribute back to the element node, so IsEmptyElement
            // and the Read loop below act on the element and the Location helper reads from it.
            reader.MoveToElement();
            this.Location = XmlSerializableUtils.GetEnum(reader, nameof(this.Location), ButtonLocation.NoPreference);
            // A self-closing element has no end tag; without this return the loop below would read
            // past the element into the parent's content or end tag.
            if (reader.IsEmptyElement)
            {
                return;
            }

            // read sub button tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:  // The node is an element.
                        // Child elements named "Button" or "TorlafenMatrixButton" become
                        // sub-buttons, read recursively. Any other element is skipped, but its own
                        // children are still seen by this loop.
                        if (reader.Name.Equals(AlfaButton.XMLTAG) || reader.Name.Equals("AlfaMatrixButton"))
                        {
                            if (menuItems == null)
                            {
                                menuItems = new AlfaButtonArray();
                            }
                            // The parameterless overload gives the child level, parent and
                            // DelegatingOwner; the child's ReadXml consumes its element through
                            // its own end tag, so this loop resumes after the child element.
                            CreateChildButton().ReadXml(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }


        // ---------------------------------------------------------------
        // Writes TorlafenButton as Xml to the writer
        // ---------------------------------------------------------------
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // The element is always written as XMLTAG, so a TorlafenMatrixButton element that was
            // read in is written back as "Button".
            xmlWriter.WriteStartElement(XMLTAG);
            // ClassName, Name, Creator, Verbose, WithoutCommit, MultiSelect, ShowStereotypeDlg,
            // Operation, ButtonType, ApplyTo, EditAfterCreate, Visible, DisableInShowMode,
            // ViewMode and Transaction are written every time; most string attributes are written
            // only when they are not "", and a few booleans only when they differ from their
            // defaults.
            xmlWriter.WriteAttributeString("ClassName", className);
            if (stereotypes.Count > 0)
            {
                xmlWriter.WriteAttributeString("Stereotypes", stereotypes.ToCommaString());
            }

            xmlWriter.WriteAttributeString("Name", name);
            if (caption != "")
            {
                xmlWriter.WriteAttributeString("Caption", caption);
            }

            xmlWriter.WriteAttributeString("Creator", creator.ToString());
            if (this.operationCaption != "")
            {
                xmlWriter.WriteAttributeString("OperationCaption", this.operationCaption);
            }
            if (parameters != "")
            {
                xmlWriter.WriteAttributeString("Parameters", parameters);
            }
            // bool.ToString() gives "True" or "False", which ReadXml reads back with
            // Boolean.TryParse, whereas the XmlConvert booleans are written as "true" or "false"
            // for XmlConvert.ToBoolean.
            xmlWriter.WriteAttributeString("Verbose", verbose.ToString());
            xmlWriter.WriteAttributeString("WithoutCommit", withoutCommit.ToString());
            if (picture != "")
            {
                xmlWriter.WriteAttributeString("Picture", picture);
            }
            if (hint != "")
            {
                xmlWriter.WriteAttributeString("Hint", hint);
            }
            if (objSelector != "")
            {
                xmlWriter.WriteAttributeString("ObjectSelector", objSelector);
            }
            if (dataWorkbenchName != "")
            {
                xmlWriter.WriteAttributeString("DataWorkbenchName", dataWorkbenchName);
            }
            if (inplaceSelector != "")
            {
                xmlWriter.WriteAttributeString("InplaceSelector", inplaceSelector);
            }
            if (view != "")
            {
                xmlWriter.WriteAttributeString("View", this.view);
            }
            if (!string.IsNullOrWhiteSpace(this.ViewPrefix))
            {
                xmlWriter.WriteAttributeString("ViewPrefix", this.ViewPrefix);
            }

            if (!string.IsNullOrWhiteSpace(this.ViewSuffix))
            {
                xmlWriter.WriteAttributeString("ViewSuffix", this.ViewSuffix);
            }
            if (this.javaScript != "")
            {
                xmlWriter.WriteAttributeString("JavaScript", this.javaScript);
            }

            if (confirmMessage != "")
            {
                xmlWriter.WriteAttributeString("ConfirmMessage", confirmMessage);
            }

            xmlWriter.WriteAttributeString("MultiSelect", XmlConvert.ToString(bMultiSelect));
            xmlWriter.WriteAttributeString("ShowStereotypeDlg", XmlConvert.ToString(bShowStereotypeDlg));
            xmlWriter.WriteAttributeString("Operation", Enum.GetName(typeof(ButtonOperation), operation));
            if (operationInfo != "")
            {
                xmlWriter.WriteAttributeString("OperationInfo", operationInfo);
            }
            // The real type name is written, so a button read with the legacy ButtonType "Wizard"
            // is written back as Action, together with its already converted wizard operation.
            xmlWriter.WriteAttributeString("ButtonType", Enum.GetName(typeof(AlfaButtonType), type));
            xmlWriter.WriteAttributeString("ApplyTo", applyTo);
            if (applyToClass != "")
            {
                xmlWriter.WriteAttributeString("ApplyToClass", applyToClass);
            }
            if (applyToCategory != "")
            {
                xmlWriter.WriteAttributeString("ApplyToCategory", applyToCategory);
            }
            xmlWriter.WriteAttributeString("EditAfterCreate", XmlConvert.ToString(bEditAfterCreate));
            xmlWriter.WriteAttributeString("Visible", XmlConvert.ToString(bVisible));
            xmlWriter.WriteAttributeString("DisableInShowMode", XmlConvert.ToString(bDisableInShowMode));

            xmlWriter.WriteAttributeString("ViewMode", Enum.GetName(typeof(AppViewMode), viewMode));
            xmlWriter.WriteAttributeString("Transaction", XmlConvert.ToString(bTransaction));

            // Written only when true; ReadXml leaves the field at its default false when the
            // attribute is absent, so the value survives the round trip.
            if (this.bEnableAction)
            {
                xmlWriter.WriteAttributeString("EnableAction", XmlConvert.ToString(this.bEnableAction));
            }

            if (!String.IsNullOrEmpty(this.xmlDef))
            {
                xmlWriter.WriteAttributeString("XmlDef", this.xmlDef);
            }

            if (!String.IsNullOrEmpty(this.actionsXml))
            {
                xmlWriter.WriteAttributeString("ActionsXml", this.actionsXml);
            }

            if (baseClasses.Count > 0)
            {
                xmlWriter.WriteAttributeString("BaseClasses", baseClasses.ToCommaString());
            }

            if (this.shortcut != "")
            {
                xmlWriter.WriteAttributeString("Shortcut", this.shortcut);
            }
            // Written only when false, the opposite of the default true, so an absent attribute
            // reads back as true.
            if (this.bRescanAfterExecution != true)
            {
                xmlWriter.WriteAttributeString("RescanAfterExecution", XmlConvert.ToString(bRescanAfterExecution));
            }
            if (!string.IsNullOrWhiteSpace(this.FileExt))
            {
                xmlWriter.WriteAttributeString("FileExt", this.FileExt);
            }

            if (!string.IsNullOrWhiteSpace((this.AssemblyName)))
            {
                xmlWriter.WriteAttributeString("AssemblyName", this.AssemblyName);
            }

            if (!string.IsNullOrWhiteSpace((this.AssemblyClass)))
            {
                xmlWriter.WriteAttributeString("AssemblyClass", this.AssemblyClass);
            }

            if (!string.IsNullOrWhiteSpace((this.SelectedClass)))
            {
                xmlWriter.WriteAttributeString("SelectedClass", this.SelectedClass);
            }

            // The helpers write the remaining values; ReadXml reads Location after its attribute
            // loop and the other three inside it.
            XmlSerializableUtils.WriteEnum(xmlWriter, "SupportForAlfaBot", this.SupportForAlfaBot);
            XmlSerializableUtils.WriteBoolean(xmlWriter, "CaptionTranslatable", this.CaptionTranslatable);
            XmlSerializableUtils.WriteBoolean(xmlWriter, "IgnoreMultiConfiguration", this.IgnoreMultiConfiguration);
            XmlSerializableUtils.WriteEnum(xmlWriter, "Location", this.Location);
            XmlSerializableUtils.WriteEnum(xmlWriter, "Access", Access);
            // write sub menu buttons
            for (int i = 0; i < menuItems.Count; i++)
            {
                // Children are written as nested elements before this element's end tag, which is
                // where ReadXml looks for sub-buttons.
                menuItems[i].WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }

        // ---------------------------------------------------------------
        // Get Xml string of the object
        // ---------------------------------------------------------------
        public string GetXmlString()
        {
            // Writes the button into a memory buffer as UTF-8 and reads it back as a string. Flush
            // makes sure output still held by the writer reaches the stream, and setting Position
            // to 0 makes the reader start at the beginning rather than where writing stopped.
            MemoryStream strm = new MemoryStream(1024);
            try
            {
                AlfaXmlWriter writer = new AlfaXmlWriter(strm, Encoding.UTF8);
                this.WriteXml(writer);
                writer.Flush();
                strm.Position = 0;
                StreamReader strmReader = new StreamReader(strm, Encoding.UTF8);
                return (strmReader.ReadToEnd());
            }
            finally
            {
                strm.Close();
            }
        }
        public void ReadFromXml(string anXml)
        {
            // Children are cleared first so the XML does not append to the old list; other fields
            // are overwritten only by attributes that are present, and actionDefs is not cleared.
            menuItems.Clear();

            XmlTextReader rdr = null;
            try
            {
                // load file
                System.IO.Stream strm = new MemoryStream(1024);
                // The string is encoded as UTF-8 bytes into a memory stream for XmlTextReader.
                // Setting XmlResolver to null stops the reader from resolving external resources
                // such as DTDs or entity references.
                byte[] b = System.Text.Encoding.UTF8.GetBytes(anXml);
                strm.Write(b, 0, b.Length);
                strm.Seek(0, SeekOrigin.Begin);
                rdr = new XmlTextReader(strm);
                rdr.XmlResolver = null;
                // while more reading comment   
                while (rdr.Read())
                {
                    switch (rdr.NodeType)
                    {
                        case XmlNodeType.Element:  // The node is an element.
                            // Only an element named exactly XMLTAG is read here; ReadXml also
                            // accepts "AlfaMatrixButton", but only for nested children. The first
                            // end tag the loop itself meets ends the method.
                            if (rdr.Name == AlfaButton.XMLTAG)
                            {
                                this.ReadXml(rdr);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
        }
        // ---------------------------------------------------------------
        // Read ActionArray From Xml string
        // ---------------------------------------------------------------
        public void ReadActionArrayFromXml(string anXml)
        {
            // Same reading pattern as ReadFromXml, but it looks for an "Actions" element and hands
            // it to ReadActionFromXml, which appends the actions it finds to actionDefs.
            XmlTextReader rdr = null;
            try
            {
                // load file
                System.IO.Stream strm = new MemoryStream(1024);
                byte[] b = System.Text.Encoding.UTF8.GetBytes(anXml);
                strm.Write(b, 0, b.Length);
                strm.Seek(0, SeekOrigin.Begin);
                rdr = new XmlTextReader(strm);
                rdr.XmlResolver = null;
                // while more reading comment   
                while (rdr.Read())
                {
                    switch (rdr.NodeType)
                    {
                        case XmlNodeType.Element:  // The node is an element.
                            if (rdr.Name == "Actions")
                            {
                                this.ReadActionFromXml(rdr);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
        }
        // ---------------------------------------------------------------
        // Read Action From Xml reader
        // ---------------------------------------------------------------
        public void ReadActionFromXml(XmlReader reader)
        {
            // Expects the reader on the Actions element; a self-closing one has no actions and no
            // end tag, so the method returns at once. Each "Action" child element is read by
            // ButtonAction.ReadXml and appended, and the first end tag met ends the loop.
            if (reader.IsEmptyElement)
            {
                return;
            }
            // read sub action tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:  // The node is an element.
                        if (reader.Name.Equals("Action"))
                        {
                            ButtonAction action = new ButtonAction();
                            action.ReadXml(reader);
                            this.actionDefs.Add(action);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
        // ---------------------------------------------------------------
        //  Equals
        // ---------------------------------------------------------------
        public override bool Equals(object obj)
        {
            // Equality is by name only: a string argument is compared with the name directly and
            // another button by its name, so two buttons with different operations but the same
            // name are equal. Any other argument type gives false.
            if (obj is string)
            {
                return this.name.Equals(obj);
            }
            if (obj is AlfaButton)
            {
                return this.name.Equals(((AlfaButton)obj).name);
            }
            return false;
        }
        // ---------------------------------------------------------------
        public override int GetHashCode()
        {
            // Hashes the name to match Equals; a button whose Name changes while it sits in a
            // hash-based collection is afterwards looked up under a different hash.
            return this.name.GetHashCode();
        }
        // ---------------------------------------------------------------
        // CanApplyToCategories
        // ---------------------------------------------------------------
        public bool CanApplyToCategories(AlfaStrArray aCats)
        {
            // Both lists empty counts as a match, exactly one empty as no match, and otherwise the
            // button applies when the two lists share at least one entry. For example categories
            // [A, B] with [B, C] gives true, and with [C] gives false. Reassigning aCats only
            // changes the local parameter, not the caller's variable.
            if (categories.Count == 0 && aCats.Count == 0)
            {
                return true;
            }
            if (categories.Count == 0 && aCats.Count != 0)
            {
                return false;
            }
            if (categories.Count != 0 && aCats.Count == 0)
            {
                return false;
            }
            aCats = categories.Intersection(aCats);
            return aCats.Count != 0;
        }
        // ---------------------------------------------------------------
        /// <summary>
        /// FindButtonCounts
        /// </summary>
        // ---------------------------------------------------------------
        public int FindButtonCounts(int iCount)
        {
            iCount += MenuItems.Count;
            for (int i = 0; i < MenuItems.Count; i += 1)
            {
                return MenuItems[i].FindButtonCounts(iCount);
            }

            return iCount;
        }
        // ---------------------------------------------------------------
        /// <summary>
        /// CheckButtonCounterSuffix
        /// </summary>
        // ---------------------------------------------------------------
        public static void CheckButtonCounterSuffix(AlfaButton aBtn, ref int maxCounter)
        {
            // Walks every descendant of aBtn, not aBtn itself, and raises maxCounter to the
            // largest integer found as the last "_" part of an id. With ids M_1, M_2 and M_2_7 and
            // a starting value of 0, maxCounter ends at 7. Empty ids are skipped, and so are ids
            // whose last part is not an integer.
            for (int i = 0; i < aBtn.menuItems.Count; i++)
            {
                string subBtnId = aBtn.menuItems[i].Id;
                if (!String.IsNullOrEmpty(subBtnId))
                {
                    AlfaStrArray idParts = new AlfaStrArray(subBtnId, "_");
                    int nr;
                    if ((idParts.Count > 0) && int.TryParse(idParts[(idParts.Count - 1)], out nr))
                    {
                        if (nr > maxCounter)
                        {
                            maxCounter = nr;
                        }
                    }
                }
                AlfaButton.CheckButtonCounterSuffix(aBtn.menuItems[i], ref maxCounter);
            }
        }

        // ----------------------------------------------------------------- 
        // Enumerate over all buttons
        // ----------------------------------------------------------------- 
        public IEnumerable<AlfaButton> TraverseButtons()
        {
            // Lazy pre-order enumeration: this button first, then each child's subtree in list
            // order. Nothing is walked until the caller enumerates, and each level adds a nested
            // iterator. Unlike GetAllChildren, names starting with "&" get no special order.
            yield return this;
            if (this.MenuItems != null)
            {
                foreach (var btn in this.MenuItems.SelectMany(btn => btn.TraverseButtons()))
                {
                    yield return btn;
                }
            }
        }


        /// <summary>
        /// Shared by all buttons and advanced only when ReadXml names an unnamed button; it starts
        /// at 1.
        /// </summary>
        private static int StaticID = 1;
        /// <summary>
        /// Set by the CreateChildButton overloads; null for a root and for a button made with the
        /// copy constructor alone.
        /// </summary>
        private AlfaButton parent = null;
        private bool bEditAfterCreate = false;
        private bool bEnableAction = false;
        private string viewPrefix = "";

        public string ViewPrefix
        {
            get
            {
                return viewPrefix;
            }
            set
            {
                viewPrefix = value;
            }
        }
        private string viewSuffix = "";

        public string ViewSuffix
        {
            get
            {
                return viewSuffix;
            }
            set
            {
                viewSuffix = value;
            }
        }
        private AppViewMode viewMode = AppViewMode.Both;
        private bool bSelected = false;
        private Image image = null;
        private string selectedClass = "";
        /// <summary>
        /// A root stays at 1; each CreateChildButton call gives the child its parent's level plus
        /// one.
        /// </summary>
        private int level = 1;
        private bool bChecked = false;
        private string fileExt = "";

        public string FileExt
        {
            get
            {
                return fileExt;
            }
            set
            {
                fileExt = value;
            }
        }
        private string assemblyName = "";

        public string AssemblyName
        {
            get
            {
                return assemblyName;
            }
            set
            {
                assemblyName = value;
            }
        }
        private string assemblyClass = "";
        public string AssemblyClass
        {
            get
            {
                return assemblyClass;
            }
            set
            {
                assemblyClass = value;
            }
        }
        private bool bStandard = false;
        private bool bShowInProfile = false;
        private bool bExpanded = false;
        private bool verbose = false;
        /// <summary>
        /// Set by ReadXml; WithoutCommit exposes it read-only, and Set does not copy it.
        /// </summary>
        private bool withoutCommit = false;
        private object tag = null;
        private object tag1 = null;
        private AlfaNameObjectCollection userData = null;

        /// <summary>
        /// A new button is an Action created as Custom until ReadXml or Set overwrites these.
        /// </summary>
        private AlfaButtonType type = AlfaButtonType.Action;
        private DefCreators creator = DefCreators.Custom;
        private string caption = "";
        private string className = "";
        private string hint = "";
        private string picture = "";

        /// <summary>
        /// Never null for a new button; the MenuItemNames setter replaces it with a new array.
        /// </summary>
        private AlfaButtonArray menuItems = new AlfaButtonArray();
        private AlfaStrArray stereotypes = new AlfaStrArray();
        private string parameters = "";
        private ButtonOperation operation = ButtonOperation.Add;
        private string operationCaption = "";
        private string operationInfo = "";
        /// <summary>
        /// Defaults to "Selection"; WriteXml always writes ApplyTo, this default included.
        /// </summary>
        private string applyTo = "Selection";
        private string applyToClass = "";
        private string applyToCategory = "";
        /// <summary>
        /// Kept in step with applyToCategory by the ApplyToCategory setter; it starts empty, so a
        /// new button matches only an empty list in CanApplyToCategories.
        /// </summary>
        private AlfaStrArray categories = new AlfaStrArray();
        private string objSelector = "";
        private string inplaceSelector = "";
        private bool bMultiSelect = true;
        private string view = "";
        private bool bVisible = true;
        private string confirmMessage = "";
        private bool bTransaction = true;
        private bool bDisableInShowMode = true;
        private bool bEnabled = true;
        private AlfaStrArray baseClasses = new AlfaStrArray();
        private string javaScript = "";
        private string helpFile = "";
        private bool bShowStereotypeDlg = true;
        private string xmlDef = "";
        private string actionsXml = "";
        private string shortcut = "";
        /// <summary>
        /// Defaults to true; WriteXml writes the attribute only when it is false.
        /// </summary>
        private bool bRescanAfterExecution = true;

        public string SelectedClass
        {
            get
            {
                return selectedClass;
            }
            set
            {
                selectedClass = value;
            }
        }
        /// <summary>
        /// Public fields that Set does not copy and WriteXml does not write.
        /// </summary>
        public AlfaStrArray ButtonNames = new AlfaStrArray();
        public string PopupCpation = "";
        private string id = "";
        private ButtonActionArray actionDefs = new ButtonActionArray();
        private string dataWorkbenchName = "";
        /// <summary>
        /// Defaults to true; Set copies it and WriteXml always writes it through the helper.
        /// </summary>
        public bool CaptionTranslatable { get; set; } = true;
        [JsonIgnore]
        public string ClientEvent { get; set; } = string.Empty;

        [JsonIgnore]
        public bool IsClientAction { get; set; }
        public bool IgnoreMultiConfiguration { get; set; }
        [JsonIgnore]
        public bool PictureFollowsCaption { get; set; }


        [JsonIgnore]
        public object DelegatingOwner
        {
            // The setter pushes the owner down the whole subtree, because each child's own setter
            // repeats the loop for its children. Set assigns the backing field directly and does
            // not push it down.
            get => _delegatingOwner;
            set
            {
                this._delegatingOwner = value;
                foreach (AlfaButton mi in this.menuItems)
                {
                    mi.DelegatingOwner = value;
                }
            }
        }

        [JsonIgnore]
        public AlfaReference Reference { get => AlfaReference.Empty; set { } }

        [JsonIgnore]
        public bool Changed { get => false; set { } }

        [JsonIgnore]
        public bool CachedDef { get => false; set { } }

        /// <summary>
        /// Defaults to Access, the same value ReadXml passes as the helper's default; Set does not
        /// copy it.
        /// </summary>
        public ButtonAccessRight Access { get; set; } = ButtonAccessRight.Access;

        /// <summary>
        /// Getter only; the value comes from the WithoutCommit attribute read in ReadXml.
        /// </summary>
        public bool WithoutCommit { get => this.withoutCommit; }

        public AlfaBotButtonSupport SupportForAlfaBot { get; set; }

        public string ConfirmMessageCaption_RT { get; set; } = string.Empty;

        [JsonIgnore]
        public Hashtable ButtonValuesForHtml
        {
            // Starts as an empty Hashtable; Set does not copy it and it is written neither to JSON
            // nor to XML.
            get => this.buttonValuesForHtml;
            set => this.buttonValuesForHtml = value;
        }

        private Hashtable buttonValuesForHtml = new Hashtable();
        private object _delegatingOwner;

        /// <summary>
        /// Has no initializer, so it holds the enum's zero value until set; ReadXml passes
        /// NoPreference as the helper's default, and Set copies it.
        /// </summary>
        public ButtonLocation Location { get; set; }
    }
}
