/*
 * Hosts a DevExpress dashboard for a model instance. It loads the stored XML definition, rewrites
 * it into the form the client edits, serves data sets and dashboard metadata on request, resolves
 * clicked chart points back to model rows, and writes edited definitions back. OnInitObject must
 * run first, because it fills the connection source, the caption-to-name table and the parsed
 * definition that the action handlers read. Stored XML uses internal data set names and the Item2
 * side of each column-name tuple; DeserializeDashboard swaps these for captions and the Item1
 * side, and SerializeDashboard reverses that before saving. Loaded data sets are cached per
 * handler instance and shared by all actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace ITPlanSolution
{
  /// <summary>
  /// The handler keeps state between calls: the parsed definition, the name maps it rebuilds on
  /// each deserialize, and a cache of loaded data sets.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class DVEXPD_PresentationObjectHandler : AlfaExecutable
  {
    private const           string                       AlfaDashboardVersionAttrName         = "AlfaDashboardVersion";
    /// <summary>
    /// Written into every saved definition; a definition without the attribute is read as version
    /// 0.
    /// </summary>
    private const           int                          CURRENT_ALFA_DASHBOARD_VERSION       = 1;
    /// <summary>
    /// Definitions older than this version stored DataMember values in the old caption form and go
    /// through RemapLegacyDataMembers when loaded.
    /// </summary>
    private const           int                          ALFA_DASHBOARD_VERSION_WITH_LOCAL_DATAMEMBER_MAPPING = 1;
    public const            string                       DashboardDefinitionPropName          = "Definition";
    /// <summary>
    /// Cache of converted data sets keyed by internal data set name (not caption), filled lazily by
    /// GetOrLoadDataSet.
    /// </summary>
    private readonly        IDictionary<string, DataSet> _loadedDataSets                      = new Dictionary<string, DataSet>();
    /// <summary>
    /// Data source ComponentName in the XML to internal data set name, captured before the Name
    /// attribute is swapped to a caption; rebuilt on each deserialize.
    /// </summary>
    private readonly        IDictionary<string, string>  _mapDsComponentNameToDsName          = new Dictionary<string, string>();
    /// <summary>
    /// Dashboard item ComponentName to the ComponentName of the data source it binds, used to find
    /// the data set behind a clicked item.
    /// </summary>
    private readonly        IDictionary<string, string>  _mapDashboardItemNameToDsComponentName = new Dictionary<string, string>();
    private                 LocalDataSetConnectionSource _connSource;
    /// <summary>
    /// Caption to internal data set name; only non-empty captions are kept, and for duplicate
    /// captions the first item returned by the source wins.
    /// </summary>
    private                 IDictionary<string, string>  _dataSourceItems;
    private                 AlfaModelSource              _ms;
    private                 XDocument                    _dashboardDef;                            // xml document representing the dashboard
    private                 AlfaReference                _dashboardRef;

    [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
    public void OnInitObject(AlfaDevExpDashboardPresentationObject anObject)
    {
      // Any failure is logged and put on the object's ErrorState instead of propagating to the
      // caller.
      try
      {
        _ms                             = Cntx.ModelSource;
        _dashboardDef                   = null;
        // The object starts in View mode and stays there if the reference, the instance or the
        // stored definition is missing.
        anObject.DashboardMode          = AlfaDevExpDashboardPresentationObject.DashboardPresentationMode.View;
        AlfaReference lDashboardInstRef = anObject.BaseReference;

        if (AlfaReference.IsNullOrEmpty(lDashboardInstRef))
        {
          return;
        }

        AlfaInstance lDashboardinst = Cntx.GetInstance(lDashboardInstRef);
        if (lDashboardinst == null)
        {
          return;
        }

        // The connection must be set up before deserializing, since DeserializeDashboard reads
        // _dataSourceItems to rename data sets to captions.
        InitConnectionInstance(lDashboardinst);

        string definition = Cntx.GetStrValue(lDashboardinst, DashboardDefinitionPropName);

        if (definition.IsEmptyOrNull())
        {
          return;
        }

        _dashboardDef           = DeserializeDashboard(anObject, definition);
        _dashboardRef           = lDashboardInstRef;
        anObject.DashboardName  = Cntx.GetStrValue(lDashboardinst, "Name");
        anObject.DashboardMode = definition.HasContent()
                                   ? AlfaDevExpDashboardPresentationObject.DashboardPresentationMode.Edit
                                   : AlfaDevExpDashboardPresentationObject.DashboardPresentationMode.View;
      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.Application, "DVEXPD OnInitObject exception.", ex);
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaDevExpDashboardPresentationObject anObject) { }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      try
      {
        // Clicks go to drill-down handling; every other operation is dispatched by action name.
        if (anActionInfo.Operation == ButtonOperation.Click)
        {
          ProcessInteraction(anObject, anActionInfo);
        }
        else
        {
          ExecuteAction(anObject, anActionInfo);
        }
      }
      catch (Exception lE)
      {
        // Inner handlers log and rethrow, so the error is recorded here without a second log
        // entry.
        anObject.ErrorState.Set(lE, AppError.Error);
      }
    }

    private void InitConnectionInstance(AlfaInstance aDashboardinst)
    {
      AlfaReference lConnectionRef = Cntx.GetRefValue(aDashboardinst, "Connection");
      if (lConnectionRef.IsEmpty)
      {
        return;
      }

      AlfaInstance lConinst = Cntx.GetInstance(lConnectionRef);
      if (lConinst == null)
      {
        return;
      }

      // The source implementation is chosen by the connection's Stereotype value.
      _connSource     = LocalDataSetConnectionSourceFactory.CreateSource(Cntx.GetStrValue(lConinst, "Stereotype"), Cntx);
      // Example: items (caption "Sales", name A) and (caption "Sales", name B) give "Sales"→A; an
      // item with an empty caption is dropped.
      _dataSourceItems = _connSource.GetIncludedSourceItems(lConinst)
                                    .GroupBy(ncr => ncr.Caption)
                                    .Where(g => g.Key.HasContent())
                                    .ToDictionary(g => g.Key, g => g.First().Name);
    }

    private void ExecuteAction(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      try
      {
        // Unknown action names fall through the switch and do nothing.
        switch (anActionInfo.Name)
        {
          case "SaveDashboard":
            ExecuteSaveDashboard(anObject, anActionInfo);
            break;

          case "GetDashboard":
            ExecuteGetDashboard(anObject, anActionInfo);
            break;

          case "GetDashboardItemIds":
            ExecuteGetDashboardItemIds(anObject, anActionInfo);
            break;

          case "ListDataSets":
            ExecuteListDataSets(anObject, anActionInfo);
            break;

          case "GetDataSet":
            ExecuteGetDataSet(anObject, anActionInfo);
            break;
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.Application, "DVEXPD ExecuteAction exception.", ex);
        throw;
      }
    }

    private void ProcessInteraction(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      try
      {
        string lInteractionEventName = anActionInfo.Name;
        // Only these two interaction events resolve a row reference; other click names are
        // ignored.
        if (lInteractionEventName == "show_preview" || lInteractionEventName == "navigate")
        {
          FindSemanticObjectRef(anObject, anActionInfo);
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.Application, "DVEXPD ProcessInteraction exception.", ex);
        throw;
      }
    }

    private void ExecuteSaveDashboard(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      XDocument lDashboardDef = anActionInfo.Argument as XDocument;

      // Serializing mutates the passed document (version attribute, names) and yields the stored
      // form.
      string        lStrToSave        = SerializeDashboard(anObject, lDashboardDef);
      // Re-parsing the saved string rebuilds both name maps and the cached client-form definition,
      // so later actions see exactly what was stored. A null argument yields an empty string here,
      // which clears _dashboardDef.
      _dashboardDef = DeserializeDashboard(anObject, lStrToSave);

      AlfaReference lDashboardInstRef = anObject.BaseReference;

      Cntx.StartTransaction();
      // The flag stays false on an early return or an exception, so EndTransaction then receives
      // false.
      bool success = false;
      try
      {

        AlfaInstance lDashboardinst = Cntx.GetInstanceForUpdate(lDashboardInstRef);
        if (lDashboardinst == null)
        {
          return;
        }

        Cntx.PutValue(lDashboardinst, DashboardDefinitionPropName, lStrToSave);
        success = true;
      }
      finally
      {
        Cntx.EndTransaction(success);
      }
    }

    private void FindSemanticObjectRef(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      // Cleared first so the caller sees a null Tag on every path that finds no matching row.
      anActionInfo.Tag = null;

      var lJsonArg = anActionInfo.Argument as string;
      if (lJsonArg.IsEmptyOrNull())
      {
        return;
      }

      Dictionary<string, object> lInfo = null;

      try
      {
        lInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(lJsonArg);
      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.Application, SolTr.Translate("Error while parsing the JSON data in the drill-down event handler of the analytics dashboard."), ex);
        return;
      }
      if (lInfo == null)
      {
        return;
      }

      // The JSON must carry all three keys: the clicked item's name, the point's column values and
      // the click location.
      if (!lInfo.ContainsKey("itemName") || !lInfo.ContainsKey("pointData") || !lInfo.ContainsKey("location"))
      {
        return;
      }

      var lItemName = lInfo["itemName"] as string;
      if (lItemName.IsEmptyOrNull())
      {
        return;
      }

      // Two lookups lead from the clicked item to its data source component and then to the
      // internal data set name; both maps come from the last deserialize.
      string lDsComponentName;
      if (!_mapDashboardItemNameToDsComponentName.TryGetValue(lItemName, out lDsComponentName))
      {
        return;
      }

      string lDsName;
      if (!_mapDsComponentNameToDsName.TryGetValue(lDsComponentName, out lDsName))
      {
        return;
      }

      var lDataSet = GetOrLoadDataSet(anObject, lDsName, _loadedDataSets);
      if (lDataSet == null)
      {
        return;
      }

      var lInfPoint = (lInfo["pointData"] as JObject)?.ToObject<Dictionary<string, object>>();
      if (lInfPoint == null || lInfPoint.Count == 0)
      {
        return;
      }

      // Only the first table is searched, and the row reference column must exist in it.
      DataTable lTable = lDataSet.Tables[0];
      var       lColumns = lTable.Columns;

      string lRowRefColName = AlfaDataSetConverter.GetRowRefColumnName(lDataSet);
      if (lRowRefColName.IsEmptyOrNull())
      {
        return;
      }

      // A point key that is not a column of the table means the point cannot be matched, so
      // nothing is resolved.
      if (lInfPoint.Keys.Any(k => !lColumns.Contains(k)))
      {
        return;
      }

      // Values are converted to each column's type so Equals can succeed: a JSON integer arriving
      // as Int64 2020 against an Int32 column becomes Int32 2020; left as Int64 it would never
      // equal the boxed Int32 cell.
      lInfPoint = lInfPoint.ToDictionary(kvp => kvp.Key, kvp => aColValToColType(kvp.Key, kvp.Value));
      // Linear scan; the first row whose cells equal every point value wins, and its row reference
      // becomes the Tag.
      foreach (DataRow lRow in lTable.Rows)
      {
        var lRowMatches = true;
        foreach (var lKvp in lInfPoint)
        {
          var lVal = lKvp.Value;
          var lRowVal = lRow[lKvp.Key];
          // A null point value only matches a null or DBNull cell.
          if (lVal == null && (lRowVal == null || lRowVal == DBNull.Value))
          {
            continue;
          }

          if (lVal == null || !lVal.Equals(lRowVal))
          {
            lRowMatches = false;
            break;
          }
        }

        if (lRowMatches)
        {
          var lRef = new AlfaReference(lRow[lRowRefColName] as string);
          anActionInfo.Tag = lRef;
          SetObjectLocation((lInfo["location"] as JObject)?.ToObject<Dictionary<string, object>>(), anActionInfo);
          return;
        }
      }


      // Local function using lColumns from the enclosing method; returns null on null input or
      // failed conversion, so such a key then matches only null or DBNull cells.
      object aColValToColType(string aColName, object aRowValue)
      {
        if (aRowValue == null)
        {
          return null;
        }

        Type tColDataType = lColumns[aColName].DataType;
        // Values already of the column's type are returned unchanged without calling Convert.
        if (tColDataType == aRowValue.GetType())
        {
          return aRowValue;
        }

        try
        {
          return Convert.ChangeType(aRowValue, tColDataType);
        }
        catch (Exception ex)
        {
          LogHelper.WriteError(LogSubjects.Application, "incompatible types encountered.", ex);
        }

        return null;
      }
    }

    private void SetObjectLocation(IDictionary<string, object> aLocationObject, AlfaActionInfo anActionInfo)
    {
      // Both coordinates must be present; otherwise the location falls back to "0","0" so the
      // LocalVars are always set once a row matches.
      if (aLocationObject != null && aLocationObject.ContainsKey("x") && aLocationObject.ContainsKey("y"))
      {
        anActionInfo.LocalVars["Location.X"] = aLocationObject["x"].ToString();
        anActionInfo.LocalVars["Location.Y"] = aLocationObject["y"].ToString();
      }
      else
      {
        anActionInfo.LocalVars["Location.X"] = "0";
        anActionInfo.LocalVars["Location.Y"] = "0";
      }
    }

    private void ExecuteGetDashboard(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      // Returns the client-form definition together with the captions of all data sets the
      // connection offers.
      anActionInfo.Tag = new AlfaDevExpDashboardPresentationObject.DevExpressDashboardLoadResult
      {
        DashboardXDoc           = _dashboardDef,
        ConnectionDataSetCaptions = _dataSourceItems.Keys.AsEnumerable()
      };
    }

    private void ExecuteGetDashboardItemIds(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      // Collects the ComponentName of each direct child of the root's Items elements; children
      // without that attribute are skipped.
      anActionInfo.Tag = _dashboardDef.Root.Elements("Items")
                                          .Elements()
                                          .Attributes("ComponentName")
                                          .Select(a => a.Value)
                                          .ToArray();
    }

    private XDocument DeserializeDashboard(AlfaDevExpDashboardPresentationObject anObject, string aSerializedDashboardDef)
    {
      if (aSerializedDashboardDef.IsEmptyOrNull())
      {
        return null;
      }

      XDocument lDoc = XDocFromString(aSerializedDashboardDef);

      // Both maps are rebuilt from scratch so entries from an earlier definition cannot leak into
      // this one.
      _mapDsComponentNameToDsName.Clear();
      _mapDashboardItemNameToDsComponentName.Clear();
      // Reverse of _dataSourceItems: internal name to caption.
      var lDataSetKeyChangeMap = _dataSourceItems.ToDictionary(e => e.Value, e => e.Key);

      // check the version
      var          lDashboardSerializationVersion = 0;
      XAttribute lVersionAttr                     = lDoc.Root.Attribute(AlfaDashboardVersionAttrName);
      if (lVersionAttr != null)
      {
        // The version attribute is removed so the client never sees or round-trips it;
        // SerializeDashboard adds it back.
        lDashboardSerializationVersion = int.Parse(lVersionAttr.Value);
        lVersionAttr.Remove();
      }

      // change data set names to their captions
      foreach (XElement lDs in GetDataSourceDefs(lDoc))
      {
        XAttribute lNameAttr = lDs.Attribute("Name");
        if (lNameAttr != null)
        {
          string lName = lNameAttr.Value;

          var lDsC   = lDs.Attribute("ComponentName")?.Value;
          if (lDsC.HasContent())
          {
            // Recorded with the internal name before the attribute below is renamed, so the map
            // keys data loading by name, not caption.
            _mapDsComponentNameToDsName[lDsC] = lName;
          }

          string lSubstName;
          if (lDataSetKeyChangeMap.TryGetValue(lName, out lSubstName))
          {
            // Names with no known caption are left as they are.
            lNameAttr.Value = lSubstName;
          }
        }
      }

      // Data sets loaded under the native culture are cached separately for this call only, so
      // they are never mixed with the current-culture data sets in _loadedDataSets.
      var lInvariantLoadedDataSets = new Dictionary<string, DataSet>();
      foreach (XElement el in lDoc.Root.Elements("Items").Elements())
      {
        string lComponentName = el.Attribute("ComponentName")?.Value;
        if (lComponentName.IsEmptyOrNull())
        {
          continue;
        }

        string lDsComponentName = el.Attribute("DataSource")?.Value;
        if (lDsComponentName.IsEmptyOrNull())
        {
          continue;
        }

        _mapDashboardItemNameToDsComponentName[lComponentName] = lDsComponentName;

        string lDsName;
        if (!_mapDsComponentNameToDsName.TryGetValue(lDsComponentName, out lDsName))
        {
          continue;
        }

        // Legacy items are first converted to the stored Item2 form; this must happen before the
        // step below, which looks up Item2 values.
        if (lDashboardSerializationVersion < ALFA_DASHBOARD_VERSION_WITH_LOCAL_DATAMEMBER_MAPPING)
        {
          RemapLegacyDataMembers(anObject, el, lDsName, lInvariantLoadedDataSets);
        }

        DataSet lDs = GetOrLoadDataSet(anObject, lDsName, _loadedDataSets);
        if (lDs == null)
        {
          continue;
        }

        // Item2 to Item1 (stored form to client form); on duplicate Item2 values the first tuple
        // wins.
        var lCapToColNameMap = AlfaDataSetConverter.GetMapLocalizedColNamesToInvariantColNames(lDs)
                                  .GroupBy(t => t.Item2)
                                  .ToDictionary(g => g.Key, g => g.First().Item1);
        ReplaceDataMemberNamesByMap(el, lCapToColNameMap);
      }

      return lDoc;
    }

    private void RemapLegacyDataMembers(AlfaDevExpDashboardPresentationObject anObject, XElement anEl, string dsName, Dictionary<string, DataSet> anInvariantLoadedDataSets)
    {
      // The current cultures are saved so the finally block can restore them even when loading
      // fails.
      var lMs = Cntx.ModelSource;
      int lMMCulture = lMs.MMCulture;
      int lDataCulture = lMs.DataCulture;

      // Legacy DataMember values were written as Item1 values under the native culture, so the
      // data set is loaded in that culture to build a matching map.
      lMs.SetNativeCulture();

      try
      {
        DataSet lDs = GetOrLoadDataSet(anObject, dsName, anInvariantLoadedDataSets);
        if (lDs == null)
        {
          return;
        }

        // data member name is a column local caption, need to map it to data member name from the dashboard
        var lCapToColNameMap = AlfaDataSetConverter.GetMapLocalizedColNamesToInvariantColNames(lDs)
                                  .GroupBy(t => t.Item1)
                                  .ToDictionary(g => g.Key, g => g.First().Item2);
        ReplaceDataMemberNamesByMap(anEl, lCapToColNameMap);
      }
      finally
      {
        lMs.SetMMCulture(lMMCulture);
        lMs.SetDataCulture(lDataCulture);
      }
    }

    /// <summary>
    /// Produces the stored form: adds the version attribute, turns data set captions back into
    /// names and converts DataMember values from Item1 to Item2. The passed document is modified in
    /// place.
    /// </summary>
    private string SerializeDashboard(AlfaDevExpDashboardPresentationObject anObject, XDocument aDoc)
    {
      if (aDoc == null)
      {
        return string.Empty;
      }

      aDoc.Root.Add(new XAttribute(AlfaDashboardVersionAttrName, CURRENT_ALFA_DASHBOARD_VERSION.ToString(CultureInfo.InvariantCulture)));

      // data set names need to be changed from captions to names
      foreach (XAttribute lNameAttr in GetDataSourceNameAttrs(aDoc))
      {
        string lName;
        if (_dataSourceItems.TryGetValue(lNameAttr.Value, out lName))
        {
          lNameAttr.Value = lName;
        }
      }

      // Only items with a ComponentName whose DataSource appears in the map from the last
      // deserialize are converted; a data source the map does not contain keeps its DataMember
      // values unchanged.
      foreach (XElement el in aDoc.Root.Elements("Items").Elements())
      {
        if (el.Attribute("ComponentName")?.Value.IsEmptyOrNull() ?? true)
        {
          continue;
        }

        var  lDsC   = el.Attribute("DataSource")?.Value;
        string lDsName;
        if (lDsC.IsEmptyOrNull() || !_mapDsComponentNameToDsName.TryGetValue(lDsC, out lDsName))
        {
          continue;
        }

        DataSet lDs = GetOrLoadDataSet(anObject, lDsName, _loadedDataSets);
        if (lDs != null)
        {
          // Item1 to Item2, the inverse of the mapping applied in DeserializeDashboard.
          var lCapToColNameMap = AlfaDataSetConverter.GetMapLocalizedColNamesToInvariantColNames(lDs)
                                    .GroupBy(t => t.Item1)
                                    .ToDictionary(g => g.Key, g => g.First().Item2);
          ReplaceDataMemberNamesByMap(el, lCapToColNameMap);
        }
      }

      return XDocToString(aDoc);
    }


    /// <summary>
    /// XDocument.ToString writes the indented XML without an XML declaration.
    /// </summary>
    public static string XDocToString(XDocument aDoc) => aDoc.ToString();

    /// <summary>
    /// Malformed XML makes XDocument.Parse throw XmlException, which reaches the caller's catch.
    /// </summary>
    public static XDocument XDocFromString(string aDefStr) => XDocument.Parse(aDefStr);

    private void ExecuteListDataSets(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      anActionInfo.Tag = _dataSourceItems.Keys.AsEnumerable();
    }

    private void ExecuteGetDataSet(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      // Tag is null unless the argument is a non-empty caption known to the connection.
      var lDataSetCaption = anActionInfo.Argument as string;
      anActionInfo.Tag = null;

      if (lDataSetCaption.IsEmptyOrNull())
      {
        return;
      }

      string lDataSetName;
      if (_dataSourceItems.TryGetValue(lDataSetCaption, out lDataSetName))
      {
        DataSet lResult = GetOrLoadDataSet(anObject, lDataSetName, _loadedDataSets);
        anActionInfo.Tag = lResult;
      }
    }

    private DataSet GetOrLoadDataSet(AlfaDevExpDashboardPresentationObject anObject, string aDsName, IDictionary<string, DataSet> aDataSetsHash)
    {

      // Double-checked lookup: the unlocked read serves cached sets, and the second read under the
      // lock stops two callers from both loading and adding the same name.
      if (!aDataSetsHash.TryGetValue(aDsName, out var lResult))
      {
        lock (aDataSetsHash)
        {
          if (!aDataSetsHash.TryGetValue(aDsName, out lResult))
          {
            var lAlfaSet = _connSource.GetDataSet(anObject, aDsName);
            // Whatever the converter returns, null included, is cached, so a failed conversion is
            // not retried; an exception from GetDataSet adds nothing to the cache.
            lResult = AlfaDataSetConverter.AlfaDataSetToDotNetDataSet(lAlfaSet, true);
            aDataSetsHash.Add(aDsName, lResult);
          }
        }
      }


      return lResult;
    }

    private static IEnumerable<XElement> GetDataSourceDefs(XDocument xDoc)
    {
      // Only ObjectDataSource children of DataSources are returned; other data source element
      // kinds are not renamed or mapped.
      return from e in xDoc.Root.Elements("DataSources").Elements("ObjectDataSource")
             select e;
    }


    public static IEnumerable<XAttribute> GetDataSourceNameAttrs(XDocument xDoc)
    {
      return from x in GetDataSourceDefs(xDoc)
             let a = new { x, AttName = x.Attribute("Name") }
             where a.AttName != null
             select a.AttName;
    }

    /// <summary>
    /// Rewrites the DataMember attribute of each child of the item's DataItems elements; values
    /// missing from the map stay as they are.
    /// </summary>
    private static void ReplaceDataMemberNamesByMap(XElement anEl, IDictionary<string, string> aMap)
    {
      foreach (XAttribute lAttr in from e in anEl.Elements("DataItems").Elements()
                                   select e.Attribute("DataMember") into a
                                   where a != null
                                   select a)
      {
        string lSubstName;
        if (aMap.TryGetValue(lAttr.Value, out lSubstName))
        {
          lAttr.Value = lSubstName;
        }
      }
    }

    /// <summary>
    /// Turns data set captions back into internal names in the argument document, the same rename
    /// that SerializeDashboard performs, without touching the version or DataMember values.
    /// </summary>
    private void PrepareDashboardDefinitionForSaving(AlfaDevExpDashboardPresentationObject anObject, AlfaActionInfo anActionInfo)
    {
      var lDoc = anActionInfo.Argument as XDocument;
      if (lDoc == null)
      {
        return;
      }

      foreach (XAttribute lNameAttr in GetDataSourceNameAttrs(lDoc))
      {
        string lName;
        if (_dataSourceItems.TryGetValue(lNameAttr.Value, out lName))
        {
          lNameAttr.Value = lName;
        }
      }
    }
  }
}
