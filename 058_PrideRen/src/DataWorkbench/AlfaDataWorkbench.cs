using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using Newtonsoft.Json;
using System.Web;


namespace PrideRen.DataWorkbench
{
	public partial class AlfaDataWorkbench
	{
    /// <summary>
    /// Returns the stereotype keys of the named generic attribute, or an empty array when the name
    /// is unknown.
    /// </summary>
    public AlfaStrArray GetFirstGenericAttributeStereotypes(string name)
    {
        AlfaStrArray result = new AlfaStrArray();
        Dictionary<string,GenericAttributeDataWorkbench> genericAttributes = null;
        if (GetAvailableGenericAttributes().TryGetValue(name, out genericAttributes))
        {
            foreach(var childStereotype in genericAttributes.Keys)
            {
                result.Add(childStereotype);
            }
        }
        return result;
    }

    /// <summary>
    /// Copies the reference from the reference column onto the cell info of the value column for
    /// each row, creating the cell info when it is missing. Negative column indexes disable this,
    /// and a row that fails is skipped without stopping the loop.
    /// </summary>
    private void SetGenericAttributeCellInfoReference(ref AlfaDataSet ds, int colGenAttrValue, int colGenAttrRef)
    {
        if (colGenAttrRef >= 0 && colGenAttrValue >= 0)
        {
          for (int i = 0; i < ds?.Count; i++)
          {
            if (ds.Columns?.Count > colGenAttrRef)
            {
              try
              {
                AlfaReference reference = ds.GetReference(i, ds.Columns[colGenAttrRef]);
                var cell = ds.GetCellInfo(i, colGenAttrValue);
                if (cell == null)
                  cell = ds.CreateCellInfo(i, colGenAttrValue);
                cell.Reference = reference;
              }
              catch (Exception) { }
            }
          }
        }
    }

    /// <summary>
    /// Compares the type of the first stereotype entry of the named generic attribute. Anything
    /// other than a config property, an unknown name, an empty stereotype set or an exception
    /// yields false.
    /// </summary>
    public bool GenericAttributeTypeMatch(AlfaQueryProperty qp, AttributeType aType)
    {
      try
      {
        AlfaDataWorkbencConfigProperty configProp = qp as AlfaDataWorkbencConfigProperty;
        if (configProp == null)
          return false;
        Dictionary<string, GenericAttributeDataWorkbench> genericAttribute = null;
        if (GetAvailableGenericAttributes().TryGetValue(configProp.GenericAttributeName, out genericAttribute))
        {
          GenericAttributeDataWorkbench spt = GetFirstGenericAttributeFromStereotypeDictionary(genericAttribute);
          if (spt == null)
            return false;
          return spt.Type == aType;
        }
      }
      catch(Exception e)
      {
      }
      return false;
    }

    /// <summary>
    /// True as soon as any listed type matches; a null or empty list yields false.
    /// </summary>
    public bool GenericAttributeTypeMatch(AlfaQueryProperty qp, List<AttributeType> aValidTypes)
    {
      bool bResult = false;
      try
      {
        for (int i = 0; i < aValidTypes?.Count; i++)
        {
          bResult = GenericAttributeTypeMatch(qp, aValidTypes[i]);
          if (bResult)
            break;
        }
      }
      catch(Exception e)
      {
      }
      return bResult;
    }

    /// <summary>
    /// Retrieves the list of generic attributes that replaces the Built-in Attributes.
    /// </summary>
    /// <param name="aClassStName"></param>
    /// <returns> List of the generic attributes</returns>
    public AlfaQueryPropArray GetProperties(bool bOnlyDefault, bool bTranslate = true, String aClassStName = null)
		{
      return _configurationHelper.GetProperties(bOnlyDefault, EditManager.GetClassSettingsFromHash, bTranslate, aClassStName);
    }

    /// <summary>
    /// This method provides a generic option that retrieves a list of generic attributes from the DWB.
    /// If no value is provided, it will return all generic attributes.
    /// </summary>
    /// <param name="aClassStName">Additional search parameter. Returns only indicators from the table belonging to this class.</param>
    /// <returns>List of generic attributes</returns>
    public AlfaQueryPropArray GetGenericAttributes(String aClassStName = "")
    {
      return _configurationHelper.GetGenericAttributes(aClassStName);
    }
    
		/// <summary>
		/// This method provides a generic option that retrieves a list of indicators from the DWB. 
		/// If no value is provided, it will return all indicators.
		/// </summary> 
		/// <param name="bTranslateInstances">Translates the instances of an attribute</param>
		/// <param name="aClassStName">Additional search parameter. Returns only indicators from the table belonging to this class.</param>
		/// <returns>List of indicators</returns>
		public AlfaQueryPropArray GetIndicators(bool bTranslateInstances, String aClassStName = "")
		{
      return _configurationHelper.GetIndicators(bTranslateInstances, aClassStName);
    }

		/// <summary>
		/// This method provides a generic option that retrieves a list of roles from the DWB.
		/// If no value is provided, it will return all roles.
		/// </summary>
		/// <param name="bTranslateInstances">Translates the instances of a role</param>
		/// <param name="aClassStName">Additional search parameter. Returns only roles from the table belonging to this class.</param>
		/// <returns>List of roles</returns>
    public AlfaQueryPropArray GetRoles(bool bTranslateInstances, String aClassStName = "")
		{
      return _configurationHelper.GetRoles(bTranslateInstances, aClassStName);
    }
    
		/// <summary>
		/// This method provides the default attribute and role lists for the datasets.
		/// The standard attribute will be the first default attribute or role of a table.
		/// The AS IS state will be used to create a list of alternatives.
		/// The TO BE state will remove any conflicting default attributes or roles.
		/// </summary>
		/// <param name="bTranslate">Translates column names</param>
		/// <param name="aClassStName">Additional search parameter. Returns only default properties belonging to this class.</param>
		/// <returns>List of default attributes and roles</returns>
		public AlfaQueryPropArray GetDefaultProperties(bool bTranslate, String aClassStName = "")
		{
			return GetProperties(true, bTranslate, aClassStName);
		}

		/// <summary>
		/// Gets the view name from the Def Name
		/// </summary>
		/// <param name="aDefName"></param>
		/// <returns>ViewName</returns>
		public static string GetViewName(string aDefName)
		{
			return viewNamePrefix + aDefName;
		}

		/// <summary>
		/// Gets the Def Name from the View Name
		/// </summary>
		/// <param name="aViewName"></param>
		/// <returns>DefName</returns>
		public static string GetDefName(string aViewName)
		{
			// Removes every occurrence of the prefix, not only a leading one, so a def name that
			// itself contains the prefix does not round-trip through GetViewName.
			return aViewName.Replace(viewNamePrefix, "");
		}

		/// <summary>
		/// Creates the control panel
		/// </summary>
		protected void CreateControlPanel()
		{
		}

		/// <summary>
		/// Creates the presentation object
		/// </summary>
		protected void CreatePresentationObject()
		{
			// Only the first matching definition type is built; a perspective of any other type
			// adds no controls.
			if (CurrentPerspective is DataWorkbenchDataSetDef)
				CreateDatSet((DataWorkbenchDataSetDef)CurrentPerspective, false);
			else if (CurrentPerspective is DataWorkbenchBusinessChartDef)
				CreateBusinessChart((DataWorkbenchBusinessChartDef)CurrentPerspective);
			else if (CurrentPerspective is DataWorkbenchKanbanReportDef)
				CreateKanban();
			else if (CurrentPerspective is DataWorkbenchGanttReportDef)
				CreateGantt();
			else if (CurrentPerspective is DataWorkbenchDataQualityDef)
				CreateDataQualityPresentationObjects(); //Dummy GraphObject for the facets
			else if (CurrentPerspective is DataWorkbenchPortfolioReportDef)
				CreatePortfolioReport((DataWorkbenchPortfolioReportDef)CurrentPerspective);
      else if (CurrentPerspective is AlfaCore.DataWorkbench.DataWorkbenchCard.DataWorkbenchCardDef)
        CreateCard((AlfaCore.DataWorkbench.DataWorkbenchCard.DataWorkbenchCardDef)CurrentPerspective);
    }
    
		/// <summary>
		/// Layout: MainPanel fills the view, with Panel1 docked left holding the doughnut chart and
		/// Panel2 filling the rest with the data set. Returns the data set control.
		/// </summary>
		internal AlfaControlDef CreateDataQualityPresentationObjects()
    {
      AlfaControlDef panel1 = new AlfaControlDef();
      panel1.Name = "MainPanel";
      panel1.Type = "Panel";
      panel1.Dock = "Fill";
      panel1.TabIndex = 0;
      panel1.Height = 600;
      panel1.Width = 800;
      _viewDef.Controls.Add(panel1);

      AlfaControlDef panel2 = new AlfaControlDef();
      panel2.Name = "Panel2";
      panel2.Type = "Panel";
      panel2.Dock = "Fill";
      panel2.TabIndex = 1;
      panel2.Height = 598;
      panel2.Width = 667;
      panel1.Controls.Add(panel2);

      AlfaControlDef panel3 = new AlfaControlDef();
      panel3.Name = "Panel1";
      panel3.Type = "Panel";
      panel3.Dock = "Left";
      panel3.TabIndex = 0;
      panel3.Height = 598;
      panel3.Width = 157;
      panel1.Controls.Add(panel3);

			//Business Chart
			string poName = "DataWorkbench_DQ_BusinessChart_PO_" + Def.Name + "_DoughnutChart";
			AlfaControlDef graph = new AlfaControlDef();
			graph.Name = "DataWorkbench_DQ_BusinessChart_" + Def.Name + "_DoughnutChart";
			// Create Business Graphic
			graph.Type = "Presentation";
			graph.SubType = "BusinessGraphics";
			graph.Dock = "Fill";
			graph.RefreshOnSubmit = false;
			graph.Source = poName;
			graph.Height = 229;
			graph.Width = 142;
			graph.TabIndex = 0;
			panel3.Controls.Add(graph);

			AlfaMethod method = new AlfaMethod("OnGetDataQualityBusinessGraphic", MethodTypes.OnGetPresentationData);
			graph.Methods.Add(method);
			method = new AlfaMethod("OnExecuteAction", MethodTypes.OnExecuteAction);
			graph.Methods.Add(method);
			// This presentation object belongs to the doughnut chart. Its name was taken before
			// poName is reused for the data set below.
			AlfaPresentationDef pobj = new AlfaPresentationDef {
				Name = poName,
				HasToolBar = false,
				HasEditButton = false,
				HasExportButton = false,
				HasNavigateButton = false,
				HasCaptionBar = true,
				HasActionButton = false
			};

			//DataSet
			poName = "DataWorkbench_DQ_DataSet_PO_" + Def.Name;
			//create a dataset
			AlfaControlDef dataset = new AlfaControlDef();
			dataset.Name = DataQualityDataSetControlName();
			dataset.Type = "Presentation"; //Type of the container
			dataset.SubType = "DataSet"; // The actual type of the object
			dataset.Dock = "Fill"; //can be a string.  Specifies where to dock the page if the page is a child of another page
      dataset.Style.SetAllBorders(1, MS.GuiScheme.DataSetBorderColor);
			dataset.Style.Padding = new AlfaPadding(1);
			dataset.RefreshOnSubmit = false;
			dataset.TabIndex = 0;
			dataset.Height = 598;
			dataset.Width = 667;
			dataset.Source = poName; //source is the name of the presentation
			method = new AlfaMethod("OnGetDataQualityDataSet", MethodTypes.OnGetPresentationData);
			dataset.Methods.Add(method);
			method = new AlfaMethod("OnBeforeNavigate", MethodTypes.OnBeforeNavigate);
			dataset.Methods.Add(method);
			method = new AlfaMethod("OnExecuteAction", MethodTypes.OnExecuteAction);
			dataset.Methods.Add(method);
			method = new AlfaMethod("OnAfterDataQualitySettings", MethodTypes.OnAfterEdit);
			dataset.Methods.Add(method);
			AlfaPresentationDef pdataset = new AlfaPresentationDef { Name = poName, HasCaptionBar = true };
			AlfaPresentationItemDef pItem = new AlfaPresentationItemDef(DataWorkbenchConfiguration.CONFIG_PROP_SEMANTICCLASS);
			pdataset.Items.Add(pItem);

			// Add pbject defs
			_viewDef.PresentationObjects.Add(pdataset);
			// Both presentation objects are registered so that each control's Source name resolves
			// to one of them.
			_viewDef.PresentationObjects.Add(pobj);

			panel2.Controls.Add(dataset);
      return dataset;
		}

    internal AlfaControlDef CreatePortfolioReport(DataWorkbenchPortfolioReportDef pChart)
		{
			AlfaControlDef graph = new AlfaControlDef();
			string poName = "DataWorkbench_PortfolioReport_PO_" + Def.Name;
			graph.Name = "DataWorkbench_PortfolioReport_" + Def.Name;
			// Create Business Graphic
			graph.Type = "Presentation";
			graph.SubType = "BusinessGraphics";
			graph.Dock = "Fill";
      graph.RefreshOnSubmit = true;
			graph.Source = poName;
			graph.TabIndex = 1;
			AlfaMethod method = new AlfaMethod("OnGetPortfolioReportBusinessGraphic", MethodTypes.OnGetPresentationData);
			graph.Methods.Add(method);
			method = new AlfaMethod("OnBeforeNavigate", MethodTypes.OnBeforeNavigate);
			graph.Methods.Add(method);
			method = new AlfaMethod("OnExecuteAction", MethodTypes.OnExecuteAction);
			graph.Methods.Add(method);

			_viewDef.Controls.Add(graph);
			AlfaPresentationDef pobj = new AlfaPresentationDef {
				Name = poName,
				HasEditButton = false,
				HasExportButton = true,
				HasNavigateButton = false,
				HasCaptionBar = true,
				HasActionButton = true
			};

			_viewDef.PresentationObjects.Add(pobj);
			return graph;
		}

    internal AlfaControlDef CreateCard(AlfaCore.DataWorkbench.DataWorkbenchCard.DataWorkbenchCardDef cardDef)
    {
      AlfaControlDef graph = new AlfaControlDef();
      string poName = "DataWorkbench_Card_PO_" + Def.Name;
      graph.Name = "DataWorkbench_Card_" + Def.Name;
      graph.Type = "Presentation";
      graph.SubType = "Widget";
      graph.Dock = "Fill";
      graph.RefreshOnSubmit = true;
      graph.Source = poName;
      graph.TabIndex = 1;
      AlfaMethod method = new AlfaMethod("OnGetCardData", MethodTypes.OnGetControlData);
      graph.Methods.Add(method);
      method = new AlfaMethod("OnBeforeNavigate", MethodTypes.OnBeforeNavigate);
      graph.Methods.Add(method);
      method = new AlfaMethod("OnExecuteAction", MethodTypes.OnExecuteAction);
      graph.Methods.Add(method);

      _viewDef.Controls.Add(graph);
      AlfaPresentationDef pobj = new AlfaPresentationDef
      {
        Name = poName,
        HasEditButton = false,
        HasExportButton = true,
        HasNavigateButton = false,
        HasCaptionBar = true,
        HasActionButton = true
      };

      _viewDef.PresentationObjects.Add(pobj);
      return graph;
    }


    /// <summary>
    /// The data set control and its presentation object share the Def.Name suffix; Source must
    /// equal the presentation object name for the two to connect.
    /// </summary>
    private void CreateDatSet(DataWorkbenchDataSetDef pdDS, bool isMultiLevel)
		{
			AlfaControlDef dataset = new AlfaControlDef();
			string poName = "DataWorkbench_DataSet_PO_" + Def.Name;
			dataset.Name = "DataWorkbench_DataSet_" + Def.Name;
			dataset.Type = "Presentation"; //Type of the container
			dataset.SubType = "DataSet"; // The actual type of the object
			dataset.Dock = "Fill"; //can be a string.  Specifies where to dock the page if the page is a child of another page
			dataset.Style.SetAllBorders(1, MS.GuiScheme.DataSetBorderColor);
			dataset.Style.Padding = new AlfaPadding(1);
			dataset.RefreshOnSubmit = true;
			dataset.TabIndex = 1;
			dataset.Source = poName; //source is the name of the presentation
			AlfaMethod method = new AlfaMethod("OnGetDataSet", MethodTypes.OnGetPresentationData);
			dataset.Methods.Add(method);
			method = new AlfaMethod("OnBeforeNavigate", MethodTypes.OnBeforeNavigate);
			dataset.Methods.Add(method);
			method = new AlfaMethod("OnExecuteAction", MethodTypes.OnExecuteAction);
			dataset.Methods.Add(method);
			method = new AlfaMethod("OnCreateInstance", MethodTypes.OnCreateInstance);
			dataset.Methods.Add(method);
			method = new AlfaMethod("OnAfterBulkEdit", MethodTypes.OnAfterEdit);
      dataset.Methods.Add(method); 
      method = new AlfaMethod("OnGetConformationMessage", MethodTypes.OnGetConformationMessage);
			dataset.Methods.Add(method); 
      dataset.InlineEdit = true;
      method = new AlfaMethod("OnMasterPropertyValueChanged", MethodTypes.OnMasterPropertyValueChanged);
      dataset.Methods.Add(method);

      // Edit and delete buttons are shown only when the solution defines no class operation of
      // that kind for this class. Export is turned off for multi-level data sets.
      AlfaPresentationDef pobj = new AlfaPresentationDef {
				Name = poName,
				HasEditButton = MS.Solution.GetClassOperation(Def.ClassName, ButtonOperation.Edit) == null,
				HasDeleteButton = MS.Solution.GetClassOperation(Def.ClassName, ButtonOperation.Delete)==null ,//inhibite the delete on the classes after the view created. The condition may be changed in the future and the button may we can put the logic on the onAction method.
				HasExportButton = !isMultiLevel,
				HasActionButton = true,
				HasNavigateButton = true,
				DoubleClickAction = AlfaPresentationDef.NAVIGATE_ACTION_NAME,
				HasCaptionBar = true
			};
			AlfaPresentationItemDef pItem = new AlfaPresentationItemDef(DataWorkbenchConfiguration.CONFIG_PROP_SEMANTICCLASS)
			{
				CanEdit = true,
				CanDelete = true,
				CanDetach = false,
				CanShow = false,
				CanNavigate = true
			};

			pobj.Items.Add(pItem);
			_viewDef.PresentationObjects.Add(pobj);
			_viewDef.Controls.Add(dataset);
		}

		#region DataWorkbench Event Handlers

		/// <summary>
		/// The shared data load runs first, so the pluggable handler works on data already filled
		/// in; the handler is optional.
		/// </summary>
		internal void OnGetBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				OnGetDataForGraphicObject(anObject);
				if (_semanticHandler != null)
					_semanticHandler.OnGetBusinessGraphic(anObject);
			}
			finally
			{
				DeleteMainTableRefs();
			}
		}

		internal void OnGetDataQualityBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				OnGetDataForGraphicObjectDQ((AlfaPresentationBusinessGraphics)anObject);
			}
			finally
			{
				DeleteMainTableRefs();
			}
		}

    internal void OnGetPortfolioReportBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
    {
      try
      {
        OnGetDataForGraphicObject(anObject);
        if (_semanticHandler != null)
          _semanticHandler.OnGetPortfolioReportBusinessGraphic(anObject);

      }
      finally
      {
        DeleteMainTableRefs();
      }
    }

    internal void OnGetCardData(AlfaPresentationWidget widget)
    {
      try
      {
        OnGetDataForGraphicObject(widget);
        if (_semanticHandler != null)
        {
          _semanticHandler.OnGetCardData(widget);
        };

      }
      finally
      {
        DeleteMainTableRefs();
      }
    }

    /// <summary>
    /// Every data fetch for a graphic ends here through finally, so the refs rows written for this
    /// query run are removed even when building the data throws.
    /// </summary>
    public void DeleteMainTableRefs()
		{
			// Deletes refs related to this execiton of the query
			if (!string.IsNullOrEmpty(RefsKey))
			{
				// The key is escaped by doubling quotes because it is embedded directly into
				// native SQL.
				string insertQuery = $"DELETE FROM {DataWorkbenchDef.MAIN_TABLE_REFS} WHERE A_KEY = '{RefsKey.Replace("'", "''")}'";
				MS.ExecuteNativeSqlDirect(insertQuery);
				// Clearing the key makes a repeated call do nothing, and makes GetRoleSubQuery use
				// the literal IN list again.
				RefsKey = "";
			}
		}

		internal void OnAddInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			if (_semanticHandler != null)
				_semanticHandler.OnAddInstanceMatrix(anObject, anInfo);
		}

		internal void OnCreateInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			if (_semanticHandler != null)
				_semanticHandler.OnCreateInstanceMatrix(anObject, anInfo);
		}

		internal void OnCanDropItemMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			if (_semanticHandler != null)
				_semanticHandler.OnCanDropItemMatrix(anObject, anInfo);
		}

		internal void OnExecuteActionMatrix(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			if (_semanticHandler != null)
				_semanticHandler.OnExecuteActionMatrix(anObject, anInfo);
		}

		internal void OnBeforeNavigateMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			if (_semanticHandler != null)
				_semanticHandler.OnBeforeNavigateMatrix(anObject, anInfo);
		}

		internal void OnDetachInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			if (_semanticHandler != null)
				_semanticHandler.OnDetachInstanceMatrix(anObject, anInfo);
		}

		internal void OnMoveItemMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			if (_semanticHandler != null)
				_semanticHandler.OnMoveItemMatrix(anObject, anInfo);
		}

		internal void OnGetMatrixData(AlfaMatrix anObject)
		{
			try
			{
        OnGetDataForGraphicObject(anObject);
				if (_semanticHandler != null)
					_semanticHandler.OnGetMatrixData(anObject);
			}
			finally
			{
				DeleteMainTableRefs();
			}
		}

		internal void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				OnGetDataForGraphicObject(anObject);

				if (_semanticHandler != null)
					_semanticHandler.OnGetGanttData(anObject);
			}
			finally
			{
				DeleteMainTableRefs();
			}
		}
		#endregion

		#region Query methods
		private string GetIndicatorSubQuery(string className, string stereotypeName, string indicatorName, string dbTableName,
			bool bShowSemanticValue = true, bool bNoResults = false)
		{
			// The indicator name is "evaluation type/indicator type". Without a slash, the
			// indicator type stays empty and the IT.NAME filter compares against an empty string.
			AlfaStrArray splitInstance = new AlfaStrArray(indicatorName, "/");
			string evalTypeName = splitInstance[0];
			string indicatorTypeName = "";
			if (splitInstance.Count > 1)
			{
				indicatorTypeName = splitInstance[1];
			}

			string querySubSelect = "SELECT ";
			// Oracle has no TOP, so the single-row limit is added by the ROWNUM clause at the end;
			// other databases get TOP 1 here.
			if (MS.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
			{
				querySubSelect += " TOP 1 ";
			}
			if (bShowSemanticValue)
			{
				// With a range type, a semantic value such as "3 - High" is reduced to the text
				// after the first " - ", giving "High"; the +3 skips the separator itself.
				querySubSelect += " CASE WHEN I.SEMANTICVALUE IS NOT NULL AND IT.A_RANGE IS NOT NULL AND CHARINDEX(' - ',I.SEMANTICVALUE) > 0 THEN \r\n";
				querySubSelect += "\tSUBSTRING(I.SEMANTICVALUE,CHARINDEX(' - ',I.SEMANTICVALUE)+3,LEN(I.SEMANTICVALUE)) \r\n";
				querySubSelect += " WHEN I.SEMANTICVALUE IS NOT NULL THEN I.SEMANTICVALUE \r\n";
				// CONCAT with an empty string turns a numeric VALUE into text, so every branch of
				// the CASE yields the same type.
				querySubSelect += " WHEN I.VALUE IS NOT NULL THEN CONCAT('',I.VALUE) \r\n";
				querySubSelect += " END AS VALUE \r\n";
			}
			else
			{
				querySubSelect += " I.VALUE \r\n";
			}
			querySubSelect += "FROM CLASSCONFIGURATION C, RELATIONS R, EVALUATIONTYPE E, INDICATORTYPE IT,INDICATOR I \r\n";
			querySubSelect += "WHERE C.REFSTR = R.FROMREF \r\n";
			querySubSelect += "AND R.TOREF = E.REFSTR \r\n";
			querySubSelect += "AND IT.EVALUATIONTYPE = E.REFSTR \r\n";
			querySubSelect += "AND I.EVALUATIONTYPE = E.REFSTR \r\n";
			querySubSelect += "AND I.INDICATORTYPE = IT.REFSTR \r\n";
			querySubSelect += "AND R.PROPERTY IN ('EvaluationTypes','TimeSeriesEvaluationTypes','AspectEvaluationTypes','ProjectEvaluationTypes') \r\n";
			// className is escaped by doubling single quotes; a null className yields C.CLASSNAME
			// = '', which matches nothing.
			querySubSelect += "AND C.CLASSNAME = '" + className?.Replace("'", "''") + "'  \r\n";
			if (!string.IsNullOrEmpty(stereotypeName))
			{
				querySubSelect += "AND C.STEREOTYPE = '" + stereotypeName.Replace("'", "''") + "' \r\n";
			}
			else
			{
				// If no stereotype name for retrieving data for class groups, then only attributes from the actual class is returned
				querySubSelect += "AND (C.STEREOTYPE IS NULL OR C.STEREOTYPE = C.CLASSNAME) \r\n";
			}
			// dbTableName is inserted unquoted and unescaped as a table alias, so the caller must
			// pass an identifier that already appears in the outer query; this correlates the
			// sub-query to each outer row.
			querySubSelect += "AND I.OBJECT = " + dbTableName + ".REFSTR  \r\n";
			querySubSelect += "AND E.NAME = '" + evalTypeName.Replace("'", "''") + "' \r\n";
			querySubSelect += "AND IT.NAME = '" + indicatorTypeName.Replace("'", "''") + "' ";
			// bNoResults keeps the sub-query valid but makes it return no rows, so the outer
			// column is still produced, only empty.
			if (bNoResults)
			{
				querySubSelect += "AND 1 = 0  \r\n";
			}
			if (MS.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
			{
				querySubSelect += " WHERE ROWNUM < 2 ";
			}
			return querySubSelect;
		}

		private string GetRoleSubQuery(string className, string stereotypeName, string roleName, string dbTableName, bool bNoResults=false)
		{
			// A responsible value that starts with the Person class id followed by "-" is read as
			// a person and shown as "Name FirstName"; anything else is looked up as an org unit.
			string query = "SELECT R.OBJECT, CASE WHEN R.RESPONSIBLE LIKE CONCAT(AC.CLASSID,'-%')  THEN (SELECT CONCAT(NAME,CONCAT(' ',FIRSTNAME)) FROM PERSON WHERE REFSTR = R.RESPONSIBLE)  \r\n";
			// The CULTURE_CODE marker is left in the text for later replacement with a localized
			// column; the CASE falls back to the plain NAME when that column is null.
			query += " ELSE (SELECT CASE WHEN NAME/*CULTURE_CODE*/ IS NOT NULL THEN NAME/*CULTURE_CODE*/ \r\n ELSE NAME END AS NAMETMP FROM ORGAUNIT WHERE REFSTR = R.RESPONSIBLE) END RESPONSIBLE_NAME   \r\n";
			query += "FROM ROLETYPE RT, ROLETYPECONFIG RTC, CLASSCONFIGURATION C, ROLE R, ALFACLASS AC \r\n";
			query += "WHERE RT.REFSTR = RTC.ROLETYPE \r\n";
			query += "AND C.REFSTR = RTC.CLASSCONFIGURATION \r\n";
			query += "AND R.ROLETYPE = RT.REFSTR \r\n";
			query += "AND AC.CLASSNAME = 'Person' \r\n";
			query += "AND C.CLASSNAME = '" + className?.Replace("'", "''") + "'  \r\n";
			if (!string.IsNullOrEmpty(stereotypeName))
			{
				query += "AND C.STEREOTYPE = '" + stereotypeName.Replace("'", "''") + "' \r\n";
			}
			else
			{
				// If no stereotype name for retrieving data for class groups, then only attributes from the actual class is returned
				query += "AND (C.STEREOTYPE IS NULL OR C.STEREOTYPE = C.CLASSNAME) \r\n";
			}
			query += "AND RT.NAME = '" + roleName.Replace("'", "''") + "' \r\n";
			// Above the database's IN-list limit, and only when a refs key is set, the object list
			// comes from a parameter that stands for the stored refs rows instead of literal
			// values.
			if (MainRefs.Count > MS.DB.MaxNumberElementsInInExpression && !string.IsNullOrEmpty(RefsKey))
			{
				query += "AND R.OBJECT IN (" + DataWorkbenchDef.PARAM_IN_DWB_REFS + ")  \r\n";
			}
			else
			{
				// Only the first chunk of the size-aware split is used; with no refs at all the
				// list becomes '', which matches no object.
				query += "AND R.OBJECT IN (" + (MS.DB.GetSizeAwareInExpressions(MainRefs).FirstOrDefault() ?? "''") + ")  \r\n";
			}
			if (bNoResults)
			{
				query += "AND 1 = 0  \r\n";
			}

			return query;
		}
		#endregion
	}
}
