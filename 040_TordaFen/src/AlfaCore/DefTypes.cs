/*
 * Maps definition objects to string kinds, and kinds to container names, in both directions.
 * Before the class is first used, the static constructor fills three dictionaries through Add:
 * runtime type to kind, kind to container, and container to kind. GetDefTypeByObject resolves an
 * object's kind, and GetContainerByDefType and GetDefTypeByContainer translate between kinds and
 * containers. The view kinds View, InstanceEditor, CustomEditor and Widget are handled by switch
 * statements before the dictionaries are consulted. Lookups that find nothing return an empty
 * string, while GetManagerByDefType returns null.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using AlfaCore.DataWorkbench;
using AlfaCore.Events;
using AlfaCore.Licensing;
using AlfaCore.ReferenceData;
using AlfaCore.ResourceBundles;
using AlfaCore.GlobalFilterParams;
using AlfaCore.UIThemes.Models;

namespace AlfaCore;

public class DefTypes
{
    /// <summary>
    /// Kind strings returned by the lookups below. A constant's value can differ from its name:
    /// EditView is "InstanceEditor" and ResourceBundle is "OASResourceBundleSet". Compare results
    /// against the constants, not against the names.
    /// </summary>
    public const string AppBookMark = "AppBookMark";
    public const string Application = "Application";
    public const string Explorer = "Explorer";
    public const string Workspace = "Workspace";
    public const string View = "View";

    public const string EditView = "InstanceEditor";
    public const string CustomEditor = "CustomEditor";

    public const string ClassSettings = "ClassSettings";
    public const string Presentation = "PresentationObject";
    public const string Monitor = "StateMonitor";
    public const string Style = "Style";

    public const string XmlObject = "XmlObject";
    public const string BusinessFunction = "BusinessFunction";

    public const string ObjectView = "ObjectView";
    public const string ObjectCockpit = "ObjectCockpit";
    public const string TextTemplate = "TextTemplate";
    public const string IconGroup = "IconGroupDef";
    public const string Icon = "Icon";

    public const string Wizard = "Wizard";
    public const string ViewScheme = "ViewScheme";

    public const string SolutionManager = "SolutionManager";
    public const string Selector = "Selector";

    public const string WorkflowTemplate = "WorkflowTemplate";

    public const string Report = "Report";
    public const string ReportFolder = "ReportFolder";
    public const string Publication = "Publication";

    public const string Class = "Class";
    public const string Enumeration = "Enumeration";
    public const string PropertyGroup = "PropertyGroup";
    public const string DataWorkbenchReportGroup = "DataWorkbenchReportGroup";
    public const string DecisionTree = "DecisionTree";

    public const string UserProfile = "UserProfile";

    public const string VisualizationItem = "VisualizationItem";

    public const string ADIF_Scheme = "ADIFScheme";

    public const string ReferenceDataObject = "ReferenceDataObject";

    public const string Assembly = "Assembly";

    public const string Survey = "Survey";

    public const string Customization = "Customization";
    public const string GuiScheme = "GuiScheme";

    public const string Diagram = "Diagram";

    public const string DbView = "DbView";

    public const string Widget = "Widget";

    public const string ApiCulture = "APICulture";
    public const string MMCulture = "MMCulture";

    public const string AEMF_EventTemplate = "EventTemplate";
    public const string Condition = "Condition";
    public const string Action = "Action";
    public const string DiagramDefinition = "DiagramDefinition";

    public const string LicenseTemplate = "LicenseTemplate";

    public const string ResourceBundle = "OASResourceBundleSet";

    public const string ResourceBundleSetGrid = "ResourceBundleSetGrid";

    public const string DataWorkbench = "DataWorkbench";

    public const string ContentArea = "ContentArea";

    public const string GuidedDataView = "GuidedDataView";

    public const string CategorizedVisualItem = "CategorizedVisualItem";

    public const string MultiWSConfigurations = "MultiWSConfigurations";

    public const string UITheme = "UITheme";
    public const string UIStyleGroup = "UIStyleGroup";

    public const string GlobalFilterParams = "GlobalFitlerParams";

    /// <summary>
    /// Exact runtime type to kind. Several types may share one kind (three ADIF scheme classes,
    /// eight event template classes), but each type can appear only once, because Add throws on a
    /// repeated type.
    /// </summary>
    public static readonly Dictionary<Type, string> _defTypeByType = new();

    /// <summary>
    /// Container name to kind. When several kinds share a container, only the first registered kind
    /// is kept.
    /// </summary>
    public static readonly Dictionary<string, string> _defTypeByContainer = new();

    /// <summary>
    /// Kind to container. Only the first container given for a kind is kept, and kinds registered
    /// with a blank container have no entry.
    /// </summary>
    public static readonly Dictionary<string, string> _containerByDefType = new();

    /// <summary>
    /// Registration order decides which entry the string maps keep. For the shared container
    /// "ResourceBundles", the "ResourceBundleSet" registration comes first, so
    /// GetDefTypeByContainer("ResourceBundles") returns "ResourceBundleSet" even though all three
    /// bundle kinds map to that container. An exception here, such as a type added twice, surfaces
    /// as TypeInitializationException on any use of DefTypes.
    /// </summary>
    static DefTypes()
    {
        Add(AppBookMark, "AppBookMarks", typeof(AppBookMark));
        Add(Application, "Applications", typeof(AlfaAppDef));
        Add(Explorer, "Explorers", typeof(AlfaExplorerDef));
        Add(Workspace, "Workspaces", typeof(AlfaWorkSpaceDef));

        Add(Widget, "Widgets", typeof(QuanoLix.Widgets.AlfaWidget));

        // The same string serves as kind and container, so both string lookups map "ClassSettings"
        // to itself.
        Add(ClassSettings, ClassSettings, typeof(AlfaClassSettings));
        Add(Presentation, "Presentations", typeof(AlfaPresentationDef));
        Add(Monitor, "Monitors", typeof(AlfaStateMonitorDef));
        Add(Style, "Styles", typeof(AlfaStyle));

        Add(XmlObject, "XmlObjects", typeof(AlfaXmlObject));
        Add(BusinessFunction, "BusinessFunctions", typeof(AlfaBFunction));

        Add(ObjectView, "ObjectViews", typeof(AlfaObjectViewDef));
        // A blank container registers only the type, so GetDefContainerName for an
        // AlfaObjectCockpitDef yields "".
        Add(ObjectCockpit, "", typeof(AlfaObjectCockpitDef));
        Add(TextTemplate, "TextTemplates", typeof(AlfaTextTemplate));
        Add(Icon, "Icons", typeof(AlfaIcon));
        Add(IconGroup, "IconGroups", typeof(AlfaIconGroupDef));
        Add(ApiCulture, "APICultures", typeof(AlfaApiCulture));

        Add(Wizard, "Wizards", typeof(AlfaWizardDef));
        Add(ViewScheme, "ViewSchemes", typeof(AlfaViewScheme));

        Add(SolutionManager, "SolutionManagers", typeof(AlfaSolutionManagerDef));
        Add(Selector, "Selectors", typeof(AlfaSelectorDef));

        Add(WorkflowTemplate, "WorkflowTemplates", typeof(AlfaWorkflowTemplate));

        Add(ReportFolder, "ReportFolders", typeof(AlfaReportFolder));
        Add(Report, "Reports", typeof(AlfaReport));
        Add(Publication, "Publications", typeof(AlfaPublicationDef));

        Add(Class, "Classes", typeof(AlfaClass));
        Add(Enumeration, "Enumerations", typeof(AlfaEnum));
        Add(PropertyGroup, "PropertyGroups", typeof(AlfaPropertyGroup));

        Add(DataWorkbenchReportGroup, "DataWorkbenchReportGroups", typeof(DataWorkbenchReportGroupDef));
        Add(DecisionTree, "DecisionTrees", typeof(QuanoLix.DecisionTreeDef));

        Add(UserProfile, "UserProfiles", typeof(AlfaUserProfile));

        Add(VisualizationItem, "VisualizationItems", typeof(QuanoLix.VisualizationItem));

        // The next two ADIF scheme types reuse this kind and container. Their string-map entries
        // already exist from this call, so only the type map grows.
        Add(ADIF_Scheme, "ADIFSchemes", typeof(ADIF_Scheme));
        Add(ADIF_Scheme, "ADIFSchemes", typeof(ADIF_ImportScheme));
        Add(ADIF_Scheme, "ADIFSchemes", typeof(ADIF_ExportScheme));

        Add(ReferenceDataObject, "ReferenceDataObjects", typeof(ReferenceDataObject));


        // Like ObjectCockpit, Customization gets no container entry, so GetDefTypeByContainer can
        // never return it.
        Add(Customization, "", typeof(AlfaViewSchemeItem));
        Add(GuiScheme, "GUISchemes", typeof(AlfaGuiScheme));
        Add(Diagram, "DiagramItemTemplates", typeof(AlfaDiagram));
        Add(DiagramDefinition, "DiagramDefinitions", typeof(AlfaDiagramDescription));
        Add(DbView, "DbViews", typeof(AlfaDbView));

        // All eight event template classes resolve to "EventTemplate". Only this first call adds
        // the container pair.
        Add(AEMF_EventTemplate, "EventTemplates", typeof(AEMF_EventTemplate));
        Add(AEMF_EventTemplate, "EventTemplates", typeof(AEMF_AdifExportEventTemplate));
        Add(AEMF_EventTemplate, "EventTemplates", typeof(AEMF_AdifImportEventTemplate));
        Add(AEMF_EventTemplate, "EventTemplates", typeof(AEMF_OfflineExecutionEventTemplate));
        Add(AEMF_EventTemplate, "EventTemplates", typeof(AEMF_PublicationEventTemplate));
        Add(AEMF_EventTemplate, "EventTemplates", typeof(AEMF_RESTCallEventTemplate));
        Add(AEMF_EventTemplate, "EventTemplates", typeof(AEMF_TaskEventTemplate));
        Add(AEMF_EventTemplate, "EventTemplates", typeof(AEMF_WorkflowEventTemplate));
        Add(Condition, "Conditions", typeof(QuanoLix.AlfaConditionDef));
        Add(Action, "Actions", typeof(QuanoLix.AlfaActionDef));

        Add(LicenseTemplate, "LicenseTemplates", typeof(AlfaLicenseTemplate));

        // The kind here is the literal "ResourceBundleSet", not the ResourceBundle constant.
        // Because it is registered first for "ResourceBundles", it is the kind that container maps
        // back to.
        Add($"ResourceBundleSet", "ResourceBundles", typeof(ResourceBundleSet));
        Add(ResourceBundle, "ResourceBundles", typeof(OASResourceBundleSet));
        Add(ResourceBundleSetGrid, "ResourceBundles", typeof(ResourceBundleSetGrid));

        // Registered under the literal kind "GlobalFilterParameter", which is a different string
        // from the GlobalFilterParams constant. The container "GlobalFilterParams" maps back to
        // "GlobalFilterParameter".
        Add("GlobalFilterParameter", "GlobalFilterParams", typeof(GlobalFilterParameter));

        Add(DataWorkbench, "DataWorkbenches", typeof(DataWorkbenchDef));

        Add(GuidedDataView, "GuidedDataViews", typeof(GuidedDataViewDef));
        Add(CategorizedVisualItem, "CategorizedVisualItems", typeof(CategorizedVisualItem));

        Add(UITheme, "UIThemes", typeof(UITheme));
        // The container "UIGroups" is not the kind name plus "s".
        // GetDefTypeByContainer("UIGroups") returns "UIStyleGroup".
        Add(UIStyleGroup, "UIGroups", typeof(UIStyleGroup));
    }

    /// <summary>
    /// The type is added first, so a repeated type throws ArgumentException before the string maps
    /// are touched. An empty or whitespace container skips both string maps. Otherwise each string
    /// map keeps its first value and ignores later ones without throwing, which lets several types
    /// share one kind and container.
    /// </summary>
    private static void Add(string aDefType, string aContainer, Type aType)
    {
        _defTypeByType.Add(aType, aDefType);
        if (!string.IsNullOrWhiteSpace(aContainer))
        {
            if (!_containerByDefType.ContainsKey(aDefType))
                _containerByDefType.Add(aDefType, aContainer);
            if (!_defTypeByContainer.ContainsKey(aContainer))
                _defTypeByContainer.Add(aContainer, aDefType);
        }
    }

    /// <summary>
    /// Resolves the kind from the object. An info wrapper returns its stored kind, a
    /// TorlafenViewDef is resolved by its Type, and any other object is matched by its exact
    /// runtime class, not by a base class. Returns "" when nothing matches. A null obj throws at
    /// GetType.
    /// </summary>
    public static string GetDefTypeByObject(IDefAttributes obj)
    {
        // Checked first, so a wrapper built by GetDefInfo reports its stored kind whatever object
        // it wraps.
        if (obj is DefAttributesInfo)
            return ((DefAttributesInfo)obj).DefType;

        // Views are resolved here by their Type and never reach the type map. A Types value
        // outside the four cases returns "" instead of falling through.
        if (obj is AlfaViewDef)
            switch (((AlfaViewDef)obj).Type)
            {
                case AlfaViewDef.Types.GraphicView:
                    return View;
                case AlfaViewDef.Types.InstanceEditor:
                    return EditView;
                case AlfaViewDef.Types.CustomEditor:
                    return CustomEditor;
                case AlfaViewDef.Types.Widget:
                    return Widget;
                default:
                    return "";
            }

        // Exact type match only: a subclass of a registered type is not found and gives "".
        if (_defTypeByType.TryGetValue(obj.GetType(), out var defType))
            return defType;

        return "";
    }

    /// <summary>
    /// The four view kinds are answered by the switch; of them, only Widget is also in the
    /// dictionaries, with the same "Widgets". Examples: "InstanceEditor" gives "EditView", "Report"
    /// gives "Reports", and "ObjectCockpit" gives "". A null aDefType reaches the dictionary, where
    /// TryGetValue throws ArgumentNullException.
    /// </summary>
    public static string GetContainerByDefType(string aDefType)
    {
        switch (aDefType)
        {
            case View:
                return "Views";
            case EditView:
                return "EditView";
            case CustomEditor:
                return "CustomEditors";
            case Widget:
                return "Widgets";

            default:
                {
                    if (_containerByDefType.TryGetValue(aDefType, out var container))
                        return container;
                    break;
                }
        }

        return "";
    }

    /// <summary>
    /// Inverse mapping: "Views" gives "View", "EditView" gives "InstanceEditor", and
    /// "ResourceBundles" gives "ResourceBundleSet". Unknown names give "", and a null name throws
    /// ArgumentNullException from TryGetValue.
    /// </summary>
    public static string GetDefTypeByContainer(string aContainer)
    {
        switch (aContainer)
        {
            case "Views":
                return View;
            case "EditView":
                return EditView;
            case "CustomEditors":
                return CustomEditor;
            case "Widgets":
                return Widget;

            default:
                {
                    if (_defTypeByContainer.TryGetValue(aContainer, out var defType))
                        return defType;
                    break;
                }
        }

        return "";
    }

    /// <summary>
    /// The case labels here accept both kind constants such as DefTypes.Report and folder names
    /// such as "Reports". Any other value returns null.
    /// </summary>
    public static object GetManagerByDefType(AlfaModelSource ms, string aDefType)
    {
        // ms is dereferenced only when a case matches, so a null ms with any other kind returns
        // null without throwing.
        switch (aDefType)
        {
            case ReportFolder:
            case Report:
            case "ReportFolders":
            case "Reports":
                return ms.ReportManager;
            case WorkflowTemplate:
            case "WorkflowTemplates":
                return ms.WorkflowManager;
        }

        return null;
    }

    /// <summary>
    /// All three Is* checks return false for null and for any object that is not an AlfaViewDef.
    /// </summary>
    public static bool IsGraphicView(object obj)
    {
        return obj is AlfaViewDef && ((AlfaViewDef)obj).Type == AlfaViewDef.Types.GraphicView;
    }

    public static bool IsEditor(object obj)
    {
        return obj is AlfaViewDef && ((AlfaViewDef)obj).Type == AlfaViewDef.Types.InstanceEditor;
    }

    public static bool IsCustomEditor(object obj)
    {
        return obj is AlfaViewDef && ((AlfaViewDef)obj).Type == AlfaViewDef.Types.CustomEditor;
    }

    /// <summary>
    /// Gives the same result as GetDefTypeByObject. The GetDefType extension method calls this.
    /// </summary>
    public static string GetDefType(IDefAttributes obj)
    {
        return GetDefTypeByObject(obj);
    }

    /// <summary>
    /// Resolves the kind, then the container. An unregistered object gives kind "" and then
    /// container "", since "" is never a key in _containerByDefType.
    /// </summary>
    public static string GetDefContainerName(IDefAttributes obj)
    {
        return GetContainerByDefType(GetDefType(obj));
    }

    /// <summary>
    /// The kind is resolved once and stored in the wrapper. GetDefTypeByObject later returns that
    /// stored kind for the wrapper instead of looking it up again.
    /// </summary>
    public static DefAttributesInfo GetDefInfo(IDefAttributes obj)
    {
        var defType = GetDefType(obj);
        return new DefAttributesInfo(obj, defType);
    }
}
