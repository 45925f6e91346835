/*
 * Backs an editor view that configures an architecture-based JIRA data connection. The constructor
 * reads the JIRA integration config, looks up the model classes by name and registers one
 * IntegrationPatternInfo for each supported combination of level 1, 2 and 3 classes. The view
 * lists integration types, then the pattern strings for a type, and then picks one through
 * GetIntegrationPatternInfo. That call stores the pick in _selectedIntegrationPatternInfo, which
 * the GetLevelNClass methods and SaveStereotypesSelected read afterwards. They therefore act on
 * the default, empty info until a pattern has been picked.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
  public class ArchBasedJIRADBConnEditorBO
  {
    const string JIRAIntegrationConfig = "JIRAIntegrationConfig";

    IAlfaContext _cntx;
    /// <summary>
    /// Stands for "no class at this level" in a combination; its Name goes into the dictionary key
    /// like any other class name.
    /// </summary>
    AlfaClass _emptyClass;
    AlfaClass _ictObjectClass;
    AlfaClass _applicationClass;
    AlfaClass _componentClass;
    AlfaClass _localComponentClass;
    AlfaClass _stdPlatformClass;
    AlfaClass _stdPlatformElementClass;

    JIRAIntegrationConfig _config;
    /// <summary>
    /// Replaced on each GetIntegrationPatternInfo call; until then it is a default-constructed
    /// info.
    /// </summary>
    IntegrationPatternInfo _selectedIntegrationPatternInfo = new IntegrationPatternInfo();
    /// <summary>
    /// Keyed by the three level class names joined together (see GetIntegrationPatternInfoKey);
    /// pattern strings are looked up through these keys.
    /// </summary>
    Dictionary<string, IntegrationPatternInfo> _integrationPatternInfos = new Dictionary<string, IntegrationPatternInfo>();

    public ArchBasedJIRADBConnEditorBO(IAlfaContext cntx)
    {
      _cntx = cntx;
      // The config is read once here; every IntegrationPatternInfo built later receives this same
      // instance.
      ExportManager exportManager = new ExportManager(_cntx);
      _config = exportManager.GetConfig();

      _emptyClass = new AlfaClass();
      // The key helper treats a null class as adding nothing to the key, so a failed lookup
      // changes keys instead of throwing there.
      _ictObjectClass = _cntx.FindClassByName("ICTObject");
      _applicationClass = _cntx.FindClassByName("Application");
      _componentClass = _cntx.FindClassByName("Component");
      _localComponentClass = _cntx.FindClassByName("LocalComponent");
      _stdPlatformClass = _cntx.FindClassByName("StandardPlatform");
      _stdPlatformElementClass = _cntx.FindClassByName("PlatformElement");

      // Must run last, because each info needs _cntx, _config and the class fields set above.
      InitializeIntegrationPatternInfos();
    }

    private void InitializeIntegrationPatternInfos()
    {
      // Registers 16 combinations, and each must yield a distinct key because Dictionary.Add
      // throws on a duplicate. No integration type lists this all-empty entry, but
      // GetIntegrationPatternInfo searches every registered entry, so its pattern string still
      // resolves.
      AddArchBasedIntegrationInfo(_emptyClass, _emptyClass, _emptyClass);

      // Grouped as GetIntegrationPatterns uses them: full three-level chains (All), level 1 plus 2
      // (ProjectsAndVersions), then level 1 only (Projects).
      AddArchBasedIntegrationInfo(_ictObjectClass, _applicationClass, _localComponentClass);
      AddArchBasedIntegrationInfo(_ictObjectClass, _componentClass, _localComponentClass);
      AddArchBasedIntegrationInfo(_ictObjectClass, _stdPlatformClass, _stdPlatformElementClass);
      AddArchBasedIntegrationInfo(_ictObjectClass, _applicationClass, _emptyClass);
      AddArchBasedIntegrationInfo(_ictObjectClass, _componentClass, _emptyClass);
      AddArchBasedIntegrationInfo(_ictObjectClass, _stdPlatformClass, _emptyClass);
      AddArchBasedIntegrationInfo(_ictObjectClass, _emptyClass, _emptyClass);

      // Then level 2 only (Versions), level 3 only (Components), and level 2 plus 3
      // (VersionsAndComponents).
      AddArchBasedIntegrationInfo(_emptyClass, _applicationClass, _emptyClass);
      AddArchBasedIntegrationInfo(_emptyClass, _componentClass, _emptyClass);
      AddArchBasedIntegrationInfo(_emptyClass, _stdPlatformClass, _emptyClass);
      AddArchBasedIntegrationInfo(_emptyClass, _emptyClass, _localComponentClass);
      AddArchBasedIntegrationInfo(_emptyClass, _emptyClass, _stdPlatformElementClass);

      AddArchBasedIntegrationInfo(_emptyClass, _applicationClass, _localComponentClass);
      AddArchBasedIntegrationInfo(_emptyClass, _componentClass, _localComponentClass);
      AddArchBasedIntegrationInfo(_emptyClass, _stdPlatformClass, _stdPlatformElementClass);
    }

    private void AddArchBasedIntegrationInfo(AlfaClass l1Class, AlfaClass l2Class, AlfaClass l3Class)
    {
      // Each combination gets its own info object, built from the shared context and config.
      IntegrationPatternInfo integrationPatternInfo = new IntegrationPatternInfo(_cntx, _config);
      integrationPatternInfo.CreateArchBasedIntegrationInfo(l1Class, l2Class, l3Class);
      string key = GetIntegrationPatternInfoKey(l1Class, l2Class, l3Class);
      _integrationPatternInfos.Add(key, integrationPatternInfo);
    }

    private string GetIntegrationPatternInfoKey(AlfaClass l1Class, AlfaClass l2Class, AlfaClass l3Class)
    {
      // The names are joined with no separator, and a null class contributes nothing. For example,
      // the ICTObject, Application and empty classes give the ICTObject class name, then the
      // Application class name, then the empty class's name.
      return string.Empty + (l1Class == null ? string.Empty : l1Class.Name) +
        (l2Class == null ? string.Empty : l2Class.Name) +
        (l3Class == null ? string.Empty : l3Class.Name);
    }

    public AlfaStrArray GetDataConnectionNames()
    {
      return new AlfaStrArray(_config.GetDataConnectionNames().ToArray());
    }

    public AlfaStrArray GetProjectFilterNames()
    {
      return new AlfaStrArray(_config.ExportSettings.ProjectFilters.Select(x => x.Name).ToArray());
    }

    public string GetProjectFilteDescription(string projectFilterName)
    {
      // Expects exactly one filter with this name. With no match, SingleOrDefault returns null and
      // reading Description throws; with more than one match, SingleOrDefault throws.
      return _config.ExportSettings.ProjectFilters.SingleOrDefault(x => x.Name.Equals(projectFilterName)).Description;
    }

    public IDictionary<string, string> GetIntegrationTypes()
    {
      // Keys are enum member names so GetIntegrationPatterns can parse them back with
      // Enum.TryParse; values are translated captions. None is not offered.
      return new Dictionary<string, string>
      {
        { JIRAIntegrationType.All.ToString(), ExtensionsTr.Tr(Constants.JIRAIntegrationTypes.All) },
        { JIRAIntegrationType.ProjectsAndVersions.ToString(), ExtensionsTr.Tr(Constants.JIRAIntegrationTypes.ProjectsAndVersions) },
        { JIRAIntegrationType.Projects.ToString(), ExtensionsTr.Tr(Constants.JIRAIntegrationTypes.Projects) },
        { JIRAIntegrationType.Versions.ToString(), ExtensionsTr.Tr(Constants.JIRAIntegrationTypes.Versions) },
        { JIRAIntegrationType.VersionsAndComponents.ToString(), ExtensionsTr.Tr(Constants.JIRAIntegrationTypes.VersionsAndComponents) },
        { JIRAIntegrationType.Components.ToString(), ExtensionsTr.Tr(Constants.JIRAIntegrationTypes.Components) }
      };
    }

    /// <summary>
    /// Reverses the pattern grouping from class names. For example ("ICTObject", "Application", "")
    /// gives ProjectsAndVersions and ("", "", "LocalComponent") gives Components. When level 1 is
    /// ICTObject and level 2 is empty, level 3 is not checked. l1ClassName must not be null.
    /// </summary>
    public JIRAIntegrationType GetSelectedIntegrationType(string l1ClassName, string l2ClassName, string l3ClassName)
    {
      if (l1ClassName.Equals("ICTObject"))
      {
        if (string.IsNullOrEmpty(l2ClassName))
        {
          return JIRAIntegrationType.Projects;
        }

        if (string.IsNullOrEmpty(l3ClassName))
        {
          return JIRAIntegrationType.ProjectsAndVersions;
        }

        return JIRAIntegrationType.All;
      }

      if (string.IsNullOrEmpty(l2ClassName))
      {
        return string.IsNullOrEmpty(l3ClassName) ? JIRAIntegrationType.None : JIRAIntegrationType.Components;
      }

      if (string.IsNullOrEmpty(l3ClassName))
      {
        return JIRAIntegrationType.Versions;
      }

      return JIRAIntegrationType.VersionsAndComponents;
    }

    public AlfaStrArray GetIntegrationPatterns(string integrationType)
    {
      AlfaStrArray patterns = new AlfaStrArray();
      // An unparsable string gives an empty array, and so does None, which has no case below.
      if (!Enum.TryParse(integrationType, out JIRAIntegrationType type))
      {
        return new AlfaStrArray();
      }

      switch (type)
      {
        case JIRAIntegrationType.All:
          // Each call reads the pattern string of a registered combination, so the order here is
          // the order the view shows.
          AddIntegrationPatternStringToList(_ictObjectClass, _applicationClass, _localComponentClass, patterns);
          AddIntegrationPatternStringToList(_ictObjectClass, _componentClass, _localComponentClass, patterns);
          AddIntegrationPatternStringToList(_ictObjectClass, _stdPlatformClass, _stdPlatformElementClass, patterns);
          break;
        case JIRAIntegrationType.ProjectsAndVersions:
          AddIntegrationPatternStringToList(_ictObjectClass, _applicationClass, _emptyClass, patterns);
          AddIntegrationPatternStringToList(_ictObjectClass, _componentClass, _emptyClass, patterns);
          AddIntegrationPatternStringToList(_ictObjectClass, _stdPlatformClass, _emptyClass, patterns);
          break;
        case JIRAIntegrationType.Projects:
          AddIntegrationPatternStringToList(_ictObjectClass, _emptyClass, _emptyClass, patterns);
          break;
        case JIRAIntegrationType.Versions:
          AddIntegrationPatternStringToList(_emptyClass, _applicationClass, _emptyClass, patterns);
          AddIntegrationPatternStringToList(_emptyClass, _componentClass, _emptyClass, patterns);
          AddIntegrationPatternStringToList(_emptyClass, _stdPlatformClass, _emptyClass, patterns);
          break;
        case JIRAIntegrationType.Components:
          AddIntegrationPatternStringToList(_emptyClass, _emptyClass, _localComponentClass, patterns);
          AddIntegrationPatternStringToList(_emptyClass, _emptyClass, _stdPlatformElementClass, patterns);
          break;
        case JIRAIntegrationType.VersionsAndComponents:
          AddIntegrationPatternStringToList(_emptyClass, _applicationClass, _localComponentClass, patterns);
          AddIntegrationPatternStringToList(_emptyClass, _componentClass, _localComponentClass, patterns);
          AddIntegrationPatternStringToList(_emptyClass, _stdPlatformClass, _stdPlatformElementClass, patterns);
          break;
      }

      return patterns;
    }

    private void AddIntegrationPatternStringToList(AlfaClass l1Class, AlfaClass l2Class, AlfaClass l3Class, AlfaStrArray array)
    {
      string str = GetIntegrationPatternInfoPatternString(l1Class, l2Class, l3Class);
      array.Add(str);
    }

    public string GetIntegrationPatternInfoPatternString(AlfaClass l1Class, AlfaClass l2Class, AlfaClass l3Class)
    {
      string key = GetIntegrationPatternInfoKey(l1Class, l2Class, l3Class);
      // Throws KeyNotFoundException for a combination that was never registered; every combination
      // GetIntegrationPatterns requests is registered in InitializeIntegrationPatternInfos.
      return _integrationPatternInfos[key].PattenString;
    }

    public IntegrationPatternInfo GetIntegrationPatternInfo(string integrationPattern)
    {
      // Single needs exactly one info with this pattern string. Besides returning it, this sets
      // the selection that later calls rely on.
      _selectedIntegrationPatternInfo = _integrationPatternInfos.Values.Single(x => x.PattenString.Equals(integrationPattern));
      return _selectedIntegrationPatternInfo;
    }

    public string GetLevel1Class()
    {
      // Reads the caption of the selected pattern's level class and translates it; the same holds
      // for levels 2 and 3 below.
      return AlfaCore.Tr.TranslateMM(_selectedIntegrationPatternInfo.Level1Class.Caption);
    }

    public string GetLevel2Class()
    {
      return AlfaCore.Tr.TranslateMM(_selectedIntegrationPatternInfo.Level2Class.Caption);
    }

    public string GetLevel3Class()
    {
      return AlfaCore.Tr.TranslateMM(_selectedIntegrationPatternInfo.Level3Class.Caption);
    }

    public AlfaStrArray GetJIRAEventTemplateNames()
    {
      AlfaStrArray jiraEventTemplateNames = new AlfaStrArray();
      // Only templates in Plan state that IsJIRAEventTemplate accepts are listed, in the event
      // manager's order.
      foreach (AEMF_EventTemplate eventTemplate in _cntx.ModelSource.EventManager.EventTemplates)
      {
        if (IsJIRAEventTemplate(eventTemplate) && eventTemplate.State == DefStates.Plan)
          jiraEventTemplateNames.Add(eventTemplate.Name);
      }
      return jiraEventTemplateNames;
    }

    private bool IsJIRAEventTemplate(AEMF_EventTemplate eventTemplate)
    {
      // Templates that are not ADIF event templates, including null, are rejected before any
      // scheme is read.
      if ((!(eventTemplate is AEMF_AdifEventTemplate adifEventTemplate)) || adifEventTemplate == null)
        return false;

      // The scheme is read by the template's Scheme reference; a scheme that cannot be read counts
      // as not JIRA.
      ADIF_Scheme adifScheme = ADIF_SchemeManager.ReadScheme(_cntx, adifEventTemplate.Scheme);
      if (adifScheme == null)
        return false;

      // Matches "jira" anywhere in the Assistant text, ignoring case, first on the scheme and then
      // on each item; the first hit returns true.
      if (adifScheme.Assistant.ToLower().Contains("jira"))
        return true;

      foreach (ADIF_BaseObject item in adifScheme.Items)
      {
        if (item.Assistant.ToLower().Contains("jira"))
          return true;
      }
      
      return false;
    }

    /// <summary>
    /// For each level, an empty level class clears the stored stereotypes. If the class is present
    /// but no row is selected in the level's combo, all stereotypes the pattern offers for that
    /// level are stored. If the user selected rows, the stored value is left as it is.
    /// GetIntegrationPatternInfo must have been called first.
    /// </summary>
    public void SaveStereotypesSelected(IAlfaView view)
    {
      // All three selection checks are taken from the view before any value is written.
      bool noLevel1Selection = !IsAValueSelected(view, "ccmbLevel1Stereotypes");
      bool noLevel2Selection = !IsAValueSelected(view, "ccmbLevel2Stereotypes");
      bool noLevel3Selection = !IsAValueSelected(view, "ccmbLevel3Stereotypes");

      // Save Level1Class Stereotypes
      if (_selectedIntegrationPatternInfo.IsLevel1ClassEmpty)
      {
        _cntx.ClearValue(view.BaseReference, "Level1PatternClassStereotypes");
      }
      else if (noLevel1Selection)
      {
        AlfaStrArray value = new AlfaStrArray(_selectedIntegrationPatternInfo
          .GetLevel1ClassStereotypesForArchBasedIntegration().Select(x => x.Name).ToArray());

        _cntx.PutValue(view.BaseReference, "Level1PatternClassStereotypes", value);
      }

      // Save Level2Class Stereotypes
      if (_selectedIntegrationPatternInfo.IsLevel2ClassEmpty)
      {
        _cntx.ClearValue(view.BaseReference, "Level2PatternClassStereotypes");
      }
      else if (noLevel2Selection)
      {
        AlfaStrArray value = new AlfaStrArray(_selectedIntegrationPatternInfo
          .GetLevel2ClassStereotypesForArchBasedIntegration().Select(x => x.Name).ToArray());

        _cntx.PutValue(view.BaseReference, "Level2PatternClassStereotypes", value);
      }

      // Clear Version class properties if needed
      if (_selectedIntegrationPatternInfo.IsLevel2ClassEmpty && _selectedIntegrationPatternInfo.IsLevel3ClassEmpty)
      {
        // The version ID and name properties are cleared only when both level 2 and level 3 are
        // empty, as in the Projects pattern.
        _cntx.ClearValue(view.BaseReference, "VersionIDClassProperty");
        _cntx.ClearValue(view.BaseReference, "VersionNameClassProperty");
      }

      // Save Level3Class Stereotypes
      if (_selectedIntegrationPatternInfo.IsLevel3ClassEmpty)
      {
        _cntx.ClearValue(view.BaseReference, "Level3PatternClassStereotypes");
        // An empty level 3 also clears the component ID and name properties, whatever level 2
        // holds.
        _cntx.ClearValue(view.BaseReference, "ComponentIDClassProperty");
        _cntx.ClearValue(view.BaseReference, "ComponentNameClassProperty");
      }
      else if (noLevel3Selection)
      {
        AlfaStrArray value = new AlfaStrArray(_selectedIntegrationPatternInfo
          .GetLevel3ClassStereotypesForArchBasedIntegration().Select(x => x.Name).ToArray());

        _cntx.PutValue(view.BaseReference, "Level3PatternClassStereotypes", value);
      }
    }

    private bool IsAValueSelected(IAlfaView view, string controlName)
    {
      // The control must exist in the view. An empty data set counts as nothing selected, and the
      // first selected row returns true.
      IAlfaControl alfaControl = view.FindControl(controlName);
      AlfaDataSet dataSet = alfaControl.DataSet;
      for (int i = 0; i < dataSet.Rows.Count; i++)
      {
        if (dataSet.Rows[i].IsSelected)
        {
          return true;
        }
      }

      return false;
    }
  }
}
