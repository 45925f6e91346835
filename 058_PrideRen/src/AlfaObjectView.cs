/*
 * Wraps one AlfaView as a content area, keeping its model source, a content button tree, a tab
 * button tree, an executable method list and a ContentAreaRuntimeInfo that stores most of the
 * public properties. The constructor links the view and copies its view scheme and base reference
 * into that runtime info. SetFromObjectViewDef loads profile, assembly, methods and help locations
 * from a definition. Clear and Dispose reset this state to different degrees, and Caption is
 * rebuilt on every read from class settings, the instance image, the selected tab and the runtime
 * mode.
 */
using AlfaCore;
using QuanoLix;
using ObdaLix;
using MibeNor;
using MibeNor.Model.Configuration;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.FileProviders;
using System.Collections;
using Microsoft.AspNetCore.Http;

namespace PrideRen
{
    public partial class AlfaObjectView:AlfaCodeHandler
    {
        /// <summary>
        /// Empty until the constructor sets it to the view's Id plus "_ov", so a view with Id "V1"
        /// gives "V1_ov".
        /// </summary>
        protected string id = "";
        public  const string LayoutCsmDataTag = "csmlayout";
        protected AlfaView view;
        protected AlfaModelSource ms;
        protected ObjectViewMode objViewMode;
        /// <summary>
        /// Dispose swaps in a new button rather than clearing this one, so a reference taken
        /// earlier keeps the old tree.
        /// </summary>
        protected AlfaButton contentRoot = new AlfaButton();
        /// <summary>
        /// Named "Tabs" and given a new guid in the constructor; its selected button feeds the
        /// caption.
        /// </summary>
        private AlfaButton tabRoot = new AlfaButton();
        /// <summary>
        /// Filled by SetFromObjectViewDef, copied out by GetExecutableMethods and emptied by Clear.
        /// </summary>
        private AlfaMethodArray methods = new AlfaMethodArray();
        private bool bShowMode = false;
        private AlfaObjectViewDef objViewDef;
        private AlfaWorkSpaceDef wsDef;
        private bool bShowHeader = true;
        public bool ItemsAdded { get; set; } = false;

        public Hashtable IndicatorMinutesFromLastUpdate { get; set; }

        int layoutVersion = 100;
        string profileCaption = "";

        private string creationStr = "";
        public AlfaPresentationObject Toolbar { get; private set; }
        public ContentAreaMenuProvider _contentAreaMenuProvider { get; private set; }
        /// <summary>
        /// Backing store for most public properties below; Clear resets only FullClassName in it,
        /// so the other values survive a Clear.
        /// </summary>
        private ContentAreaRuntimeInfo currentRTInfo;
        public GuidedDataViewDef GuidedDataViewDef { get; private set; }
        public List<string> VisibleViewEntries { get; set; } = new List<string>();
        public string LastActionViewEntry { get; set; } = "";
        private bool bAddAdministrativeButtons = true;
        private bool bAddDefaultWorkflowStepPropertyGroup = true;
        /// <summary>
        /// currentRTInfo must exist before LocalViewScheme and BaseReference are assigned, because
        /// both setters write into it.
        /// </summary>
        public AlfaObjectView(AlfaView aView)
        {
            view = aView;
            id = view.Id + "_ov";
            ms = aView.ModelSource;
            tabRoot.Name = "Tabs";
            tabRoot.Id = AlfaGuid.New();
            // The menu provider receives this instance before the constructor has finished.
            _contentAreaMenuProvider = new ContentAreaMenuProvider(ms, this);
            currentRTInfo = new ContentAreaRuntimeInfo();
            LocalViewScheme = view.LocalViewScheme;
            BaseReference = view.BaseReference;
        }
        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }

        public AlfaView View
        {
            get { return view; }
        }
        public string ProfileName { get; private set; }

        public AlfaButton ContentRoot
        {
            get { return contentRoot; }
        }

        public AlfaButton TabRoot
        {
            get { return tabRoot; }
        }
        public AlfaObjectViewDef ObjectViewDef
        {
            get { return objViewDef; }
        }
        public AlfaWorkSpaceDef WorkSpaceDef
        {
            get { return wsDef; }
        }
        private object createdViewsHash_lock = new object();

        /// <summary>
        /// Only the Lazy instance that ends up stored under a key is ever read through this
        /// dictionary, so one view per key is built from it.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, Lazy<AlfaView>> _contentAreaItemView = new();
        public string FullClassName
        {
            get { return currentRTInfo.FullClassName; }
            private set { currentRTInfo.FullClassName = value; }
        }
        private bool StandardHelpVisible
        {
            get { return currentRTInfo.StandardHelpVisible; }
            set { currentRTInfo.StandardHelpVisible = value; }
        }
        public string CustomHelpFile
        {
            get { return currentRTInfo.CustomHelpFile; }
            private set { currentRTInfo.CustomHelpFile = value; }
        }
        public string CustomHelpIndex
        {
            get { return currentRTInfo.CustomHelpIndex; }
            private set { currentRTInfo.CustomHelpIndex = value; }
        }
        public string AutomatedHelpFile
        {
            get { return currentRTInfo.AutomatedHelpFile; }
            private set { currentRTInfo.AutomatedHelpFile = value; }
        }
        public AccessRights Rights
        {
            get { return currentRTInfo.Rights; }
            private set { currentRTInfo.Rights = value; }
        }
        public AlfaCore.DataQuality.DataQuality ViolatedDataQualityRules
        {
            get { return currentRTInfo.ViolatedDataQualityRules; }
            private set { currentRTInfo.ViolatedDataQualityRules = value; }
        }

        public AlfaDataSet ContentAreaCustomizationDataSet
        {
            get { return currentRTInfo.CustomizationDataSet; }
            private set { currentRTInfo.CustomizationDataSet = value; }
        }

        public ClassContentAreaSettings ClassSettings
        {
            get { return currentRTInfo.ClassSettings; }
            private set { currentRTInfo.ClassSettings = value; }
        }

        /// <summary>
        /// Returns a new array filled element by element, so adding to or removing from the result
        /// leaves the internal list unchanged.
        /// </summary>
        public override AlfaMethodArray GetExecutableMethods()
        {
            AlfaMethodArray mets = new AlfaMethodArray();
            for (int j = 0; j < methods.Count; j++)
            {
                mets.Add(methods[j]);
            }
            return mets;
        }
        /// <summary>
        /// With Name "Orders", "Orders_Details" becomes "Details". With Name "ns:Orders", the part
        /// after the colon is compared, so "Orders" becomes "". Any other page name comes back
        /// unchanged.
        /// </summary>
        public string GetPageNameWithoutCaNamePrefix(string pageName)
        {
            string pref = Name + "_";
            if (pageName.StartsWith(pref))
            {
                pageName = pageName.Substring(pref.Length);
            }
            else
            {
                // Only the second segment is used, so a Name of "a:b:c" compares against "b".
                string[] caNameParts = Name.Split(":");
                string Url = Name;
                if (caNameParts.Length > 1)
                {
                    Url = caNameParts[1];
                }
                if (pageName == Url)
                {
                    pageName = "";
                }
            }
            return pageName;
        }

        public void ExecuteNavigationEvent(PresentationEvent e)
        {
        }


        /// <summary>
        /// The body is empty, so tree events have no effect unless a derived class overrides this.
        /// </summary>
        public virtual void ExecuteTreeEvent(PresentationEvent e)
        {
        }

        public virtual void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
        {
        }


        bool bEnableAddContent = true;
        bool bEnableUserPages = true;

        public string Name
        {
            get { return currentRTInfo.Name; }
            private set { currentRTInfo.Name = value; }
        }
        public string QualifiedName
        {
            get { return currentRTInfo.QualifiedName; }
            private set { currentRTInfo.QualifiedName = value; }
        }
        public AlfaViewScheme LocalViewScheme
        {
            get { return currentRTInfo.LocalViewScheme; }
            set { currentRTInfo.LocalViewScheme = value; }
        }
        public string FormatString
        {
            get { return currentRTInfo.FormatString; }
            set { currentRTInfo.FormatString = value; }
        }
        public string FormatSql
        {
            get { return currentRTInfo.FormatSql; }
            set { currentRTInfo.FormatSql = value; }
        }
        public ObjectViewMode ObjectViewMode
        {
            get { return objViewMode; }
        }
        /// <summary>
        /// The first setting that has a value decides: the object view definition, then the view's
        /// class settings, then the GUI scheme. For example, with no definition and a class setting
        /// of true the result is false.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                bool b = true;
                bool bDecesonValid = false;
                if (objViewDef != null)
                {
                    if (objViewDef.PreventInplaceEditing != null)
                    {
                        b = !objViewDef.PreventInplaceEditing.Value;
                        bDecesonValid = true;
                    }
                }
                if (!bDecesonValid)
                {
                    AlfaClassSettings clsDef = View.GetViewClassSettings();
                    if (clsDef != null)
                    {
                        if (clsDef.PreventInplaceEditing != null)
                        {
                            b = !clsDef.PreventInplaceEditing.Value;
                            bDecesonValid = true;
                        }
                    }
                }
                if (!bDecesonValid)
                {
                    // Editable when the scheme leaves the flag unset or sets it to false.
                    b = !ms.GuiScheme.PreventInplaceEditing.HasValue || ms.GuiScheme.PreventInplaceEditing.Value == false;
                }
                return b;
            }
        }
        /// <summary>
        /// True unless class settings exist and suppress the profile.
        /// </summary>
        public bool ShouldCreateProfileButton
        {
            get
            {
                bool bShould = true;
                AlfaClassSettings clsDef = View.GetViewClassSettings();
                if (clsDef != null)
                {
                    bShould = !clsDef.SuppressProfile;
                }
                return bShould;
            }
        }
        /// <summary>
        /// Unlike Dispose, this keeps the same view and content button and clears only their
        /// contents and the assembly binding.
        /// </summary>
        public void Clear()
        {
            if (view != null)
            {
                // The view's ObjectView is saved and put back around Dispose, so the view still
                // points at this object afterwards.
                AlfaObjectView objViewHold = view.ObjectView;
                view.Dispose();
                view.ObjectView = objViewHold;
            }
            tabRoot.MenuItems.Clear();
            contentRoot.MenuItems.Clear();
            currentRTInfo.FullClassName = "";
            assemblyName = "";
            assemblyClass = "";
            methods.Clear();
            DisposeCodeExecutor();
        }
        /// <summary>
        /// Methods and tab items are left as they are; the content root is replaced and the base
        /// reference set to empty.
        /// </summary>
        public void Dispose()
        {
            if (view != null)
                view.Dispose();
            DisposeCodeExecutor();
            DisposeCreatedViews();
            profileCaption = "";
            HelpFile = "";
            CustomHelpFile = "";
            AutomatedHelpFile = "";
            BaseReference = AlfaReference.Empty;
            contentRoot = new AlfaButton();
        }
        /// <summary>
        /// The assembly name, class and methods are assigned before InitCodeExecutor runs, so the
        /// executor is set up after these fields hold the definition's values.
        /// </summary>
        public void SetFromObjectViewDef(AlfaObjectViewDef aDef)
        {
            ProfileName = aDef.Profile;
            assemblyName = aDef.AssemblyName;
            assemblyClass = aDef.AssemblyClass;
            methods.Set(aDef.Methods);
            InitCodeExecutor(ms.AssemblyManager);
            string helpFn = aDef.HelpFile.Trim();
            string helpIndex = aDef.HelpIndex.Trim();
            string customHelpIndex = aDef.CustomHelpIndex.Trim();
            string automatedHelpIndex = aDef.AutomatedHelpIndex.Trim();
            bool standardHelpVisible = aDef.StandardHelpVisible;
            StandardHelpVisible = standardHelpVisible;
            // HelpFile is only replaced when a file or index is given and standard help is
            // visible; otherwise it keeps its earlier value.
            if (helpFn != "" || helpIndex != "")
            {
                if (aDef.StandardHelpVisible)
                {
                    HelpFile = AlfaHelpManager.GetHelpFile(ms, helpFn, helpIndex);
                }
            }
            // The trimmed definition index goes only to GetHelpFile and is never stored here;
            // HelpIndex is only ever cleared, when standard help is hidden.
            if (!standardHelpVisible)
                HelpIndex = "";

            customHelpIndex = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, customHelpIndex);
            if (string.IsNullOrEmpty(customHelpIndex) || !Uri.IsWellFormedUriString(customHelpIndex, UriKind.Absolute))
                CustomHelpFile = "";
            else
                CustomHelpFile = customHelpIndex;

            // The automated link goes through both conversions and is kept whenever non-empty,
            // with no URI check.
            automatedHelpIndex = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, automatedHelpIndex);
            automatedHelpIndex = AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelpIndex);
            if (string.IsNullOrEmpty(automatedHelpIndex))
                AutomatedHelpFile = "";
            else
                AutomatedHelpFile = automatedHelpIndex;
        }

        /// <summary>
        /// The class caption comes from the content area whose name equals QualifiedName. With
        /// className "Order", instance image "4711" and design mode on a tab "Lines", the result is
        /// "Order: 4711 [Lines]". Without an image, the fallbacks are the class caption, then the
        /// definition caption or name, then the selected tab caption, and finally the translated
        /// "Undefined".
        /// </summary>
        private string GetCaption()
        {
            AlfaClassSettings defaultClassDef = View.GetViewClassSettings();
            string className = "";
            ClassContentAreaSettings caClassSettings = null;
            if (defaultClassDef != null)
            {
                caClassSettings = defaultClassDef.ContentAreas.Find(s => string.Equals(s.Name,QualifiedName));
                if (caClassSettings != null)
                {
                    className = Tr.TranslateMM(caClassSettings.Caption);
                }
            }
            string profileCaption = "";
            bool bIsDesightMode = (AlfaRunTimeEnv.AppRuntimeMode == RuntimeMode.Design);

            string instImaStr = GetBaseInstanceImage();

            if (!string.IsNullOrEmpty(instImaStr))
            {
                profileCaption = (!string.IsNullOrEmpty(className) ? className + ": " : "") + instImaStr;
                if (bIsDesightMode == true)
                {
                    AlfaButton selButton = TabRoot.GetSelectedButton();
                    if (selButton != null)
                    {
                        // The profile page is shown with the fixed text "Object Profile" rather
                        // than its translated caption.
                        string selTabCaptionStr = selButton.Name == "Profile_Content_Page" ? "Object Profile" : Tr.TranslateMM(selButton.Caption);
                        profileCaption += GetCaptionDesightString(selTabCaptionStr);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(className))
                {
                    profileCaption = className;
                }
                else if (ObjectViewDef != null)
                {
                    profileCaption = (!string.IsNullOrEmpty(ObjectViewDef.Caption)) ? Tr.TranslateMM(ObjectViewDef.Caption) : ObjectViewDef.Name;
                }

                AlfaButton selButton = TabRoot.GetSelectedButton();
                if (selButton != null)
                {
                    if (string.IsNullOrEmpty(profileCaption))
                    {
                        profileCaption = Tr.TranslateMM(selButton.Caption);
                    }
                    if(bIsDesightMode == true)
                    {
                        profileCaption += GetCaptionDesightString(Tr.TranslateMM(selButton.Caption));
                    }
                }
                else
                {
                    // With no selected tab, the design suffix uses the definition name and is
                    // added only when a caption was already found.
                    if(string.IsNullOrEmpty(profileCaption) == false)
                    {
                        string caNameNoPrefix = ObjectViewDef?.Name;
                        if(bIsDesightMode == true && string.IsNullOrEmpty(caNameNoPrefix) == false)
                            profileCaption += GetCaptionDesightString(caNameNoPrefix);
                    }
                }
            }
            if (string.IsNullOrEmpty(profileCaption))
                profileCaption = Tr.Translate("Undefined");
            return profileCaption;
        }

        /// <summary>
        /// Empty unless a definition is loaded and FullClassName is not blank.
        /// </summary>
        public string GetIcon()
        {
            string icon = "";
            if ((objViewDef != null) && (!string.IsNullOrWhiteSpace(FullClassName)))
            {
                icon = ms.Solution.GetClassPic(FullClassName);
            }
            return icon;
        }

        private string GetCaptionDesightString(string aStr)
        {
            return $" [{aStr}]";
        }
        /// <summary>
        /// Not cached; each read runs GetCaption again.
        /// </summary>
        public string Caption
        {
            get
            {
                return GetCaption();
            }
        }
        public string HelpFile
        {
            get { return currentRTInfo.HelpFile; }
            set { currentRTInfo.HelpFile = value; }
        }
        public string HelpIndex
        {
            get { return currentRTInfo.HelpIndex; }
            set { currentRTInfo.HelpIndex = value; }
        }
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Without a view, each call returns a new temporary instance, so values written to it are
        /// not kept.
        /// </summary>
        public AlfaGlobalVars Globals
        {
            get
            {
                if (view != null)
                {
                    return view.Globals;
                }
                else
                {
                    return new AlfaGlobalVars("tmp");
                }
            }
        }
        public AlfaReference BaseReference
        {
            get { return currentRTInfo.BaseReference; }
            set { currentRTInfo.BaseReference = value; }
        }

        /// <summary>
        /// Walks only the content tree; buttons under TabRoot are not included.
        /// </summary>
        public IEnumerable<AlfaButton> TraverseButtons()
        {
            return contentRoot.TraverseButtons();
        }

        public AlfaButton FindButtonByID(string aBtnID)
        {
            AlfaButton b = contentRoot.FindButtonById(aBtnID);
            return b;
        }
        /// <summary>
        /// Falls back to the workspace definition when no object view definition is set; that may
        /// also be null.
        /// </summary>
        public ObjectViewBaseDef BaseDef
        {
            get
            {
                if (ObjectViewDef == null)
                {
                    return WorkSpaceDef;
                }
                else
                {
                    return ObjectViewDef;
                }
            }
        }

        /// <summary>
        /// An unknown id is replaced by an empty button, so the overload always receives a non-null
        /// button.
        /// </summary>
        public virtual void NavigateToItem(string aBtnID, bool bFullView = true)
        {
            AlfaButton pressedButton = contentRoot.FindButtonById(aBtnID);
            if (pressedButton == null)
            {
                pressedButton = new AlfaButton();
            }
            NavigateToItem(pressedButton, bFullView);
        }
        /// <summary>
        /// The definition is serialized once, then every row whose OBJECT equals its reference and
        /// which has a non-empty OWNER gets the JSON as CONTENT and the user layout as LAYOUT. Rows
        /// without an owner are left alone, and nothing happens when the dataset is null.
        /// </summary>
        public void InitializeContentAreaForDesigner(AlfaObjectViewDef aDef)
        {
            string jsonStr = JsonUtils.SerializeObject(aDef, false, true);

            if (ContentAreaCustomizationDataSet != null)
            {
                for (int i = 0; i < ContentAreaCustomizationDataSet.Count; i++)
                {
                    AlfaReference objInDataSet = ContentAreaCustomizationDataSet.GetReference(i, "OBJECT");
                    if (AlfaReference.IsNullOrEmpty(objInDataSet) == false)
                    {
                        if (objInDataSet == aDef.Reference)
                        {
                            AlfaReference ownerInDataSet = ContentAreaCustomizationDataSet.GetReference(i, "OWNER");
                            if (!AlfaReference.IsNullOrEmpty(ownerInDataSet))
                            {
                                ContentAreaCustomizationDataSet.PutValue(i, "CONTENT", jsonStr);
                                ContentAreaCustomizationDataSet.PutValue(i, "LAYOUT", aDef.UserDefinedLayout);
                            }
                        }
                    }
                }
            }
        }
    }
}
