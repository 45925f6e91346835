using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;
using PrideRen.PresentationDataSet;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Serialization;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Xml.Serialization;

namespace PrideRen.DataWorkbench
{
  public partial class AlfaDataWorkbench
  {
    /// <summary>
    /// returns objects for the activity view
    /// </summary>
    /// <returns></returns>
    internal AlfaDataSet GetDataSet(AlfaPresentationDataSet anObject)
    {
      // This is thrown before the try, so the error reaches the caller and the finally cleanup
      // does not run.
      if (!this.Def.IsValid())
        throw new AlfaCoreException(Tr.Translate("The data workbench definition is not valid. Please, review its configuration in Expand."));

      try
      {
        // The value stays null when no service provider is set, which counts as neither
        // ByExpression nor ByDatabase.
        BriritorRuntimeOptionsExperimentalFeatures.LoadDataWorkbenchDataSetExecutionMode? dataSetLoadingExecutionMode = MS.ServiceProvider?.GetRequiredService<IOptions<BriritorRuntimeOptions>>()?.Value?.ExperimentalFeatures?.LoadDataWorkbenchDataSetExecution;

        bool forcedByConfiguration = dataSetLoadingExecutionMode == BriritorRuntimeOptionsExperimentalFeatures.LoadDataWorkbenchDataSetExecutionMode.ByExpression;

        // do not support load dwb in graph mode for new patterns like AE2, how to solve the problem computing secondary references on the main dataset.
        // When configured by option force execution in database
        if ((this.CurrentPerspective == null || this.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet) && !forcedByConfiguration)
        {
          // Torlafen database Queries execution (Direct database).
          // The Database execution mode does not support Presentation side features. It executes the recurve partitions at most.
          // IMPORTANT: By the moment it only support to apply the filters and clear the semantic search query.
          bool countForClasses = dataSetLoadingExecutionMode == BriritorRuntimeOptionsExperimentalFeatures.LoadDataWorkbenchDataSetExecutionMode.ByDatabase;
          (int ClassesRef, AlfaRefArray ObjectsRef, AlfaDataSet DataSet) classData = this.GetDataSetFromDBObjects(
              new AlfaCore.AlfaDataSetImplementation.DataShaping.DatasetDataDemandParameters()
              {
                Skip = 0,
                Take = 40,
                Sort = new List<AlfaCore.AlfaDataSetImplementation.DataShaping.DataShapingSortInformation>().ToArray()
              }, countForClasses);
          // only the class is known, the dataset now has class, attributes and relationships, no objects by themselves.
          // use the function AdaptDataSetToDWB. we don't have the references for secondary objects.
          if (classData.DataSet != null)
          {
            // A null dataset from the database path falls through to the query path below.
            return this.AdaptDataSetToDWB(classData.DataSet, string.Empty);
          }
        }

        AlfaDataSet dsObjects = this.GetMainDataset(anObject);

        // if AQL execution mode is selected and the DWB is not of type Pattern (list and graph) we can run the ISemanticSearchHandler provider. If an additional AQL has been defined it takes precedence.
        // In the constructor ctor(ms, ref, view, finalfeed, string.empty, string.empty, null); the feed is always null, thus won't get here.
        // INTENTION: this logic was oringally meant for Pattern DWB with the graph semantics support. But the ISemanticSearchHandler needs to be available in the view to get it executed.
        if (this.CurrentPerspective == null || this.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
        {
          // GetMainDataset must run before this, because it sets MainRefs. The semantic handler
          // takes MainRefs as input, and its result replaces the dataset GetMainDataset returned.
          if (_semanticHandler != null)
          {
            string hasChildrenSubquery = string.Empty;
            if (this.Def.IsHierarchical)
            {
              bool? checkHasSublevels = MS.ServiceProvider?.GetRequiredService<IOptions<BriritorRuntimeOptions>>()?.Value?.ExperimentalFeatures?.CheckHierarchicalDataWorkbenchHasSublevels;
              // An unset option counts as true, so the subquery is added unless the option is
              // explicitly false.
              if (checkHasSublevels ?? true)
              {
                hasChildrenSubquery = GetHasChildrenSubQueryForHierarchicalDataWorkbench(anObject);
              }
              LogHelper.WriteDebug(LogSubjects.DataWorkbench, $"AlfaDataWorkbench.GetDataSet - Hierarchical DWB - include subselect to show/hide the row expand icon: {checkHasSublevels}");
            }
            dsObjects = _semanticHandler.GetSecondaryDataSet(MainRefs, string.Empty, string.Empty, null, hasChildrenSubquery);
          }

          CheckNavToDwbFilters(anObject, ref dsObjects);

          AlfaQueryPropArray queryList = this.GetVisibleColumnsByCurrentPerspective(null);
          Hashtable htCaptions = this.GetFinalColumnCaptions(
            queryList);

          for (int i = 0; i < queryList.Count; i++)
          {
            AlfaQueryProperty qItem = (AlfaQueryProperty)queryList[i];
            // The key must match both the dataset column names and the caption table. Generic
            // attributes use the class alias instead of the class name.
            bool isGaType = qItem.Type == "GenericAttribute";
            string colLabel = qItem.ClassName + "." + qItem.Name;
            if (isGaType)
              colLabel = qItem.ClassAlias + "." + qItem.Name;
            // Hashtable returns null for a missing key, so texts may be null and every use checks
            // it.
            DataWorkbenchColumnTexts texts = (DataWorkbenchColumnTexts)htCaptions[colLabel];
            AlfaDataSetColInfo colInfo = null;
            if (dsObjects.Columns.Contains(colLabel))
            {
              colInfo = dsObjects.GetColInfo(colLabel);

              if (colInfo != null)
              {
                colInfo.QueryProperty = qItem;
                // This fills only an empty hint. Role types and indicators below overwrite hint
                // and ShowName whenever caption texts exist.
                if (string.IsNullOrEmpty(colInfo.Hint) && texts != null)
                  colInfo.Hint = texts.Hint;

                // para los indicadores que no tienen una unidad asignada queremos que aparezcan en la columna el nombre y la unidad del propio indicador.
                if (qItem.Type == "RoleType")
                {
                  //si es un role type, a veces no se le puede poner ningun descriptor, y utilizamos el que tiene el padre
                  if (texts != null)
                  {
                    colInfo.Hint = texts.Hint;
                    colInfo.ShowName = texts.ShowName;
                  }
                }
                else if (qItem.Type == "Indicator")
                {
                  if (texts != null)
                  {
                    colInfo.Hint = texts.Hint;
                    colInfo.ShowName = texts.ShowName;
                  }
                }
              }
            }
          }
        }

        return dsObjects;
      }
      catch (Exception err)
      {
        // Any failure yields an empty dataset. MainRefs is reset so later calls do not work with
        // references from the failed load. Callers see the same result as an empty query.
        LogHelper.WriteError(LogSubjects.None, err.Message, err);
        this.MainRefs = new AlfaRefArray();
        return new AlfaDataSet();
      }
      finally
      {
        // This runs on every exit from the try, including the early return from the database path
        // and the error path.
        DeleteMainTableRefs();
      }
    }

    /// <summary>
    /// Obtiene los parámetros para inyectar en la query de la dwb
    /// </summary>    
    /// <returns>un NameValueCollection</returns>
    public NameValueCollection GetParamsFromView(AlfaPresentationObject anObject)
    {
      NameValueCollection htParams = null;
      try
      {
        htParams = new NameValueCollection();
        Hashtable htAux = anObject.View.ContextValueHash;
        if (htAux != null && htAux != null)
          foreach (DictionaryEntry anEntry in htAux)
          {
            // Values of other types are skipped. Undefined or empty values become the empty SQL
            // literal ''.
            if (anEntry.Value is AlfaStrValue strValue)
            {
              if (strValue.Defined())
                htParams.Add((string)anEntry.Key, QuoteParamValue(strValue.ToString()));
              else
                htParams.Add((string)anEntry.Key, "''");
            }
            else if (anEntry.Value is AlfaTextValue textValue)
            {
              if (textValue.Defined())
                htParams.Add((string)anEntry.Key, QuoteParamValue(textValue.ToString()));
              else
                htParams.Add((string)anEntry.Key, "''");
            }
            else if (anEntry.Value is string aString)
            {
              if (aString.IsNotEmpty())
                htParams.Add((string)anEntry.Key, QuoteParamValue(aString));
              else
                htParams.Add((string)anEntry.Key, "''");
            }
          }
        if (anObject.Globals != null)
        {
          foreach (string akey in anObject.Globals.AllKeys)
          {
            if (!akey.IsEmpty() && akey.StartsWith("InternalCntxParam_"))
            {
              // Replace removes every occurrence of the marker, not only the leading one.
              string auxkey = akey.Replace("InternalCntxParam_", "");
              // A context value from the view wins over a global of the same name.
              if (!htParams.ContainsKey(auxkey))
              {
                if (anObject.Globals[akey] is AlfaStrValue strValue)
                {
                  if (strValue.Defined())
                    htParams.Add(auxkey, QuoteParamValue(strValue.Datum));
                  else
                    htParams.Add(auxkey, "''");
                }
                else if (anObject.Globals[akey] is AlfaTextValue textValue)
                {
                  if (textValue.Defined())
                    htParams.Add(auxkey, QuoteParamValue(textValue.Datum));
                  else
                    htParams.Add(auxkey, "''");
                }
                else if (anObject.Globals[akey] is string aString)
                {
                  if (aString.IsNotEmpty())
                    htParams.Add(auxkey, QuoteParamValue(aString));
                  else
                    htParams.Add(auxkey, "''");
                }
              }
            }
          }
        }
      }
      catch (Exception aux)
      {
        // Errors are only logged, and the collection is returned with whatever was added before
        // the failure.
        LogHelper.WriteDebug(LogSubjects.None, aux.Message, aux);
      }
      return htParams;
    }

    private static string QuoteParamValue(string value)
    {
      // Builds a quoted SQL literal: O'Brien becomes 'O''Brien', and null becomes ''.
      return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
    }

    protected virtual string GetDataQuery()
    {
      // The query is used both to run it and, in InsertIntoMainTable, to build its native SQL, so
      // an override changes both.
      return this.Def.Query;
    }

    /// <summary>
    /// Ejecuta la query para obtener los datos,
    /// Si para visualizar los datos es necesario realizar operaciones adicionales (agrupar, transformaciones, etc...)
    /// se tienen que hacer a partir del DataSet resultante
    /// </summary>
    /// <returns>Los resultados de la query </returns>
    private AlfaDataSet GetMainDataset(AlfaPresentationObject anObject)
    {
      GeneralQueryExecutor queryExec = new GeneralQueryExecutor(this.MS);
      // A MaxCount of 0 or less keeps the executor's default.
      if (this.Def.MaxCount > 0)
        queryExec.MaxRecCount = this.Def.MaxCount;
      if (MS.Alias.DatabaseDriver == AlfaDbDriverType.Sqlite)
      {
        // On SQLite the cap is at most 1000, also when MaxCount is 0 (no limit). MaxCount 5000
        // gives 1000, while 300 stays 300.
        if (this.Def.MaxCount > 1000 || this.Def.MaxCount == 0)
          queryExec.MaxRecCount = 1000; //no queremos que el dwb intente abrirnos millones de registros de golpe
      }
      NameValueCollection htParams = GetParamsFromView(anObject);

      AlfaDataSet dsObjects = queryExec.ExecuteQuery(GetDataQuery(), string.Empty, anObject.View.BaseReference, anObject.ContextReference, htParams);

      if (this.Def.QueryType == DataWorkbenchDef.QueryTypes.AQLStateIsType)
        dsObjects = FilterStereotypesFromDatasetAQL(dsObjects);
      //retrieve rows count
      int count = dsObjects.Count;
      int maxElementsInIn = MS.DB.MaxNumberElementsInInExpression;
      // Rows are staged only when their count exceeds the database's IN-list limit. Staging
      // happens before the perspective filters, so the helper table holds the query result without
      // them. The key is kept in RefsKey.
      if ((dsObjects.Count > maxElementsInIn) && this.bInsertIntoMainTableEnabled)
      {
        string key = InsertIntoMainTable(dsObjects, anObject, htParams);
        RefsKey = key;
      }

      // En los TorlafenGridPerspective es posible filtrar la grid, para la persistencia de los filtros de la GridPerspective se almacenan en su clasepadre DataWorkbenchPerspective
      // Traemos los filtros de GrdiPerspective
      HashSet<AlfaReference> persistedFilteredRefs = null;
      // For non-list perspectives the filters narrow one another: the list perspective's persisted
      // filter, the view selection and the simple-graph filter are intersected. Example: {A,B,C}
      // intersected with a selection {B,C,D} gives {B,C}.
      if (this.CurrentPerspective.PerspectiveType != DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
      {
        DataWorkbenchPerspectiveDef listPer = GetPerspective(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
        if (listPer != null)
          persistedFilteredRefs = DatasetClientSideStateHelper.GetFilteredReferences(Cnfg.GetClientSideStateForPerspective(listPer, this.MS.DataCulture))?.ToHashSet();
        // En el caso de estar en vista árbol o Web
        if (anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded)
        {
          AlfaRefArray selectedRefs = this.MS.RuntimeDataWorkbenchManager.GetSelectedRefs(this.Def);
          if (selectedRefs != null && selectedRefs.Count > 0)
          {
            if (persistedFilteredRefs != null)
              persistedFilteredRefs.IntersectWith(selectedRefs);
            else
              persistedFilteredRefs = new HashSet<AlfaReference>(selectedRefs);
          }
        }
        // En los TorlafenGraphPerspective es posible filtrar el grafo, para la persistencia de los filtros de la GraphPerspective se almacenan en su clasepadre DataWorkbenchPerspective
        // Traemos los filtros de GraphPerspective
        if (this.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.GraphSimple)
        {
          IEnumerable<AlfaReference> graphFilteredRefs = DatasetClientSideStateHelper.GetFilteredReferences(Cnfg.GetClientSideStateForPerspective(CurrentPerspective, this.MS.DataCulture));
          if (graphFilteredRefs != null)
          {
            if (persistedFilteredRefs != null)
              persistedFilteredRefs.IntersectWith(graphFilteredRefs);
            else
              persistedFilteredRefs = new HashSet<AlfaReference>(graphFilteredRefs);
          }
        }
      }
      // The persisted selection is saved to the runtime manager for every perspective, but narrows
      // the rows only for non-list ones.
      if (Cnfg.IsUserContentRepositoryDwbInstance)
      {
        // Traemos los filtros de DataWorkbenchPerspective
        var dwbPerspecitve = GetPerspective(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
        if (dwbPerspecitve != null && !string.IsNullOrEmpty(dwbPerspecitve.SelectedReferences))
        {
          AlfaRefArray selectedRefs = dwbPerspecitve.GetSelectedReferences();
          if (selectedRefs.Count > 0)
          {
            MS.RuntimeDataWorkbenchManager.SaveSelectedRefs(this.Def, selectedRefs);

            if (selectedRefs != null && selectedRefs.Count > 0)
            {
              if (this.CurrentPerspective.PerspectiveType != DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
              {
                if (persistedFilteredRefs != null)
                  persistedFilteredRefs.IntersectWith(selectedRefs);
                else
                  persistedFilteredRefs = new HashSet<AlfaReference>(selectedRefs);
              }
            }
          }
        }
      }

      // Null means no filter applies. An empty set means the intersected filters leave nothing, so
      // every row is removed.
      if (persistedFilteredRefs != null)
      {
        // Filter the refs
        if (persistedFilteredRefs.Count > 0)
          dsObjects.RemoveRowsIfNot(persistedFilteredRefs);
        else // If the persistedFilteredRefs is empty means that don't result any data, in that case we empty the dataset. this way we avoid unespected results.
          dsObjects.Clear();
      }

      // Evaluate if there has been filtered objects.
      int curObjectsCount = dsObjects.Count;
      // count was taken after the stereotype filter, so HasFilteredRefs is true only when
      // perspective or selection filters dropped rows. When a filter set exists, MainRefs below is
      // built from that set rather than from the remaining rows, so it can hold references the
      // query did not return.
      this.HasFilteredRefs = curObjectsCount != count;

      //You must keep the references of the last query.
      MainRefs = persistedFilteredRefs != null ? new AlfaRefArray(persistedFilteredRefs) : dsObjects.GetRowsReferences();
      return dsObjects;
    }

    /// <summary>
    /// Excluye del dataset los registros de estereotipos que no correspondan.
    /// </summary>
    /// <param name="ds"> The data set with object to filter by stereotype.</param>
    /// <returns></returns>
    public AlfaDataSet FilterStereotypesFromDatasetAQL(AlfaDataSet ds)
    {
      string activeStereotypeSymbol = GetStereotype();
      AlfaClass theClass = GetClass();
      // If the class has no stereotypes or no stereotype is active, the dataset is returned
      // unchanged.
      if (theClass != null && theClass.HasStereotypes && !string.IsNullOrEmpty(activeStereotypeSymbol))
      {
        int idxStereotype = theClass.GetStereotypeIndex(activeStereotypeSymbol);
        // Walks backwards so RemoveAt does not shift rows not yet visited. Rows are removed in
        // place and the same instance is returned.
        for (int i = ds.Count - 1; i >= 0; i--)
        {
          AlfaDataSetRow row = ds[i];
          if (row.Stereotype != idxStereotype)
            ds.Rows.RemoveAt(i);
        }
      }
      return ds;
    }

    public AlfaRefArray GetCurrentMainReferences()
    {
      AlfaRefArray mainRefs = new AlfaRefArray();
      // Non-list perspectives always get an empty array.
      if (this.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
      {
        mainRefs = this.MainRefs;
        DatasetClientSideStateInternal clientSideState = Cnfg.GetClientSideStateForPerspective(this.CurrentPerspective, this.MS.DataCulture);
        // An applied client-side filter replaces MainRefs, and a filter with no references gives
        // an empty array.
        if (clientSideState?.IsFilterApplied == true)
        {
          IEnumerable<AlfaReference> filteredRefs = clientSideState.FilteredRefs;
          mainRefs = new AlfaRefArray(filteredRefs ?? Enumerable.Empty<AlfaReference>());
        }
      }
      return mainRefs;
    }

    public string InsertIntoMainTable(AlfaDataSet ds, AlfaPresentationObject anObject, NameValueCollection sqlParams)
    {
      string main_table_refs = DataWorkbenchDef.MAIN_TABLE_REFS;
      // The key has the shape DWB_<definition name>_<user reference with '-' as '_'>_<new guid>.
      // The guid keeps each call's rows apart, even for the same user and definition.
      string key = $"DWB_{Def.Name}";
      if (MS.User != null && !AlfaReference.IsNullOrEmpty(MS.User.Reference))
        key += $"_{MS.User.Reference.ToString().Replace("-", "_")}";
      key += $"_{AlfaGuid.New()}";
      // Quotes are doubled only for the SQL literal; the returned key stays unescaped.
      string sqlKey = key.Replace("'", "''");
      GeneralQueryExecutor queryExec = new GeneralQueryExecutor(this.MS);
      //insert solo si hay count > max in .
      try
      {
        //create sql for insert into table
        string datasetQueryByClasses = queryExec.GetNativeSql(GetDataQuery(), string.Empty, anObject.BaseReference, anObject.ContextReference, sqlParams);
        // Set-based path: re-runs the workbench query as native SQL and copies its REFSTR column
        // under the key. Any failure here, such as a query without REFSTR, falls through to the
        // per-row inserts below, which use the rows of ds instead.
        string sql = $" INSERT INTO {main_table_refs} (A_KEY, REFSTR, CREATED_DATE) SELECT '{sqlKey}', T.REFSTR, GETDATE() FROM ({datasetQueryByClasses}) T ";
        this.MS.ExecuteNativeSqlDirect(sql);
      }
      catch (Exception)
      {
        //do manual insert one sql one by one 
        AlfaStrArray updateByColSqls = new AlfaStrArray();
        int count = 0;
        // Statements are sent in batches of 500, so 1,234 rows give batches of 500, 500 and 234.
        int max = 500;
        foreach (AlfaDataSetRow row in ds.Rows)
        {
          AlfaReference refrow = row.Reference;
          if (!AlfaReference.IsNullOrEmpty(refrow))
          {
            string sql = $"INSERT INTO {main_table_refs} (A_KEY, REFSTR, CREATED_DATE) VALUES ('{sqlKey}','{refrow.ToString().Replace("'", "''")}', GETDATE())";
            updateByColSqls.Add(sql);
            count++;
            if (count >= max)
            {
              try
              {
                MS.ExecuteNativeSqlDirect(updateByColSqls, true);
              }
              finally
              {
                // The batch is cleared even if execution throws, but the exception still leaves
                // the method and the remaining rows are not inserted.
                updateByColSqls.Clear();
                count = 0;
              }
            }
          }
        }
        if (count > 0)
        {
          try
          {
            MS.ExecuteNativeSqlDirect(updateByColSqls, true);
          }
          finally
          {
            updateByColSqls.Clear();
            count = 0;
          }
        }
      }
      return key;
    }

    internal void OnGetDataForGraphicObject(AlfaPresentationObject anObject)
    {
      // Loading and filtering are the same as in GetDataSet, but without its error handling or
      // finally cleanup.
      AlfaDataSet dsObjects = this.GetMainDataset(anObject);
      this.CheckNavToDwbFilters(anObject, ref dsObjects);
      if (CurrentPerspective is DataWorkbenchDataQualityDef)
      {
        FilterByDataQualityGroup(anObject, ref dsObjects, out AlfaRefArray refs, out AlfaStrArray groupNames, out AlfaRefArray secondaryRefs);
        this.MainRefs = refs;
        this.SecondaryRefs = secondaryRefs;
        // The count shown is the client-side grid filter's count when one is applied, otherwise
        // the row count.
        if (secondaryRefs != null)
          anObject.CaptionBarString = string.Format(Tr.Translate("Found: {0}"), secondaryRefs.Count);
        else
          anObject.CaptionBarString = string.Format(Tr.Translate("Found: {0}"), dsObjects.Count);
      }
      else
        anObject.CaptionBarString = string.Format(Tr.Translate("Found: {0}"), dsObjects.Count);
    }

    public void FilterByDataQualityGroup(AlfaPresentationObject anObject, ref AlfaDataSet dsObjects, out AlfaRefArray refs, out AlfaStrArray groupNames, out AlfaRefArray secondaryRefs)
    {
      secondaryRefs = null;
      refs = null;
      groupNames = null;
      // With a null dataset or a non-quality perspective the method returns inside the try,
      // leaving all out values null.
      try
      {
        if (dsObjects == null)
          return;
        if (!(CurrentPerspective is DataWorkbenchDataQualityDef qualityDef))
          return;

        refs = dsObjects.GetRowsReferences();

        if (CurrentPerspective is DataWorkbenchDataQualityDef)
        {
          DatasetClientSideStateInternal clientSideState = null;
          //need to check if the data set has filtered state, and apply it to these refs
          AlfaControl gridControl = anObject.View.FindControlByName(DataQualityDataSetControlName());
          // Client state comes from the stored settings of the data quality grid. secondaryRefs is
          // set only when that grid has a filter applied.
          if (gridControl != null && gridControl.PresentationObject != null)
          {
            string client = AlfaPresentationObject.ReadClientSettingsFromDb(gridControl.PresentationObject, "DatasetClientSideState");
            if (!string.IsNullOrEmpty(client))
            {
              clientSideState = JsonUtils.DeserializeObject<DatasetClientSideStateInternal>(client.ToString(), false);
              // necesitamos obtener las refs sin filtrar de la dwb.
              if (clientSideState?.IsFilterApplied == true)
              {
                IEnumerable<AlfaReference> filteredRefs = clientSideState.FilteredRefs;
                secondaryRefs = new AlfaRefArray(filteredRefs ?? Enumerable.Empty<AlfaReference>());
              }
            }
          }
        }

        //DataQualityConfiguration
        groupNames = qualityDef.DataQualityGroups;
        if (groupNames != null && groupNames.Count > 0 && (refs != null && refs.Count > 0))
        {
          //obtiene los datos necesarios (seleccionados y no seleccionados) para ejecutar el patrón
          string sqlInform = "SELECT F.OBJECT \r\n";
          sqlInform += " FROM OBJECTDATAQUALITYFINDING F, DATAQUALITYRULEGROUP G, RELATIONS REL \r\n";
          // Waived findings do not count.
          sqlInform += " WHERE ( F.WAIVERGRANTED = 0 OR F.WAIVERGRANTED IS NULL ) \r\n";
          // Group and rule are joined through the RELATIONS row of property DataQualityRules that
          // runs from the group to the rule.
          sqlInform += " AND REL.FROMREF = G.REFSTR AND REL.TOREF = F.DATAQUALITYRULE AND REL.PROPERTY = 'DataQualityRules' \r\n";
          sqlInform += " AND G.NAME IN " + groupNames.ToString_NativeSql() + " \r\n";
          sqlInform += " AND F.OBJECT IN (" + this.MS.DB.GetSizeAwareInExpressions(refs).First() + ") \r\n";
          AlfaRefArray refsFiltered = MS.GetDataSetSql(sqlInform).GetColumnRefArray("OBJECT");

          // Keeps only rows with at least one unwaived finding in the configured groups.
          dsObjects.RemoveRowsIfNot(refsFiltered);
        }
      }
      catch
      {
      }
      // Errors above are swallowed. refs is then taken from whatever rows remain, so it matches
      // the dataset.
      refs = dsObjects.GetRowsReferences();
    }

  }

}
