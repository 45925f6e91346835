/*
 * Drives the editor view for an indicator type computation rule. It fills the view's choice lists
 * for classes, properties, assemblies, computation methods and row limit, and shows the stored
 * query definition as editable text. When the view closes with a positive result, it writes the
 * edited text back as query XML. The handlers share state through fields: classEntries is filled
 * by OnGetClasses and read by OnGetProperties, and dsScaling is loaded by OnGetScaling and saved
 * in OnExitView. A test run in OnButtonClick validates the query through CheckDefinition, runs it
 * against up to maxRecordsText rows of the base class table, and leaves results and messages for
 * OnGetComputationResults and OnGetExecutionMessages.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{		
	[AlfaClassAttribute("EditorHandler")]
	public class IndicatorTypeRule_EditorHandler : AlfaExecutable
	{		
		/// <summary>
		/// Entries read from the "IndicatorTypeRuleClasses" XML object; filled only in
		/// OnGetClasses, so OnGetProperties finds an entry only after that handler has run and
		/// otherwise falls back to all suitable properties.
		/// </summary>
		private AlfaClassEntryArray classEntries = new AlfaClassEntryArray();
		/// <summary>
		/// Scaling rows loaded once by OnGetScaling and kept as the same instance, so edits made in
		/// the view can be turned back into text in OnExitView.
		/// </summary>
		private AlfaDataSet dsScaling;		
		/// <summary>
		/// Test-run state set by OnButtonClick and read by OnGetExecutionMessages: bTestErrors
		/// marks a failed check, testWarning holds the summary and executionMessages the collected
		/// warnings and errors.
		/// </summary>
		private bool bTestErrors;
		private string testWarning = "";
		private string executionMessages = "";	
		/// <summary>
		/// Row limit for a test run; starts at 1 and is changed only by RefreshMaxRecordsSelection,
		/// with -1 standing for the "All" row.
		/// </summary>
		private int maxRecordsText = 1;		
		/// <summary>
		/// Placeholder reference passed into query generation; its quoted text in the generated
		/// query is what OnButtonClick swaps for the per-row T.REFSTR column.
		/// </summary>
		private AlfaReference dummyBaseRef = new AlfaReference(-1, -1, -1);
		/// <summary>
		/// Result rows of the last test run, handed to the results grid.
		/// </summary>
		private AlfaDataSet testdObjectsDS;	
		/// <summary>
		/// Control that shows and edits the rule's query text; OnEnterView fills it, while
		/// CheckDefinition and OnExitView read it.
		/// </summary>
		private string QueryDefinitionControlName = "QueryDefinition";
		//-----------------------------------------------------------------------
		public IndicatorTypeRule_EditorHandler() : base()
		{
		}
		//-----------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// Surrounding spaces, tabs and line breaks are trimmed, so a value made only of
				// whitespace counts as empty and leaves the control untouched.
				string queries = Cntx.GetStrValue(aView.BaseReference, "Queries");
				queries = queries.Trim(new char[] { ' ', '\r', '\n', '\t' });

				IAlfaControl ctrlDef = aView.FindControl(QueryDefinitionControlName);
				if (ctrlDef != null && !string.IsNullOrEmpty(queries))
				{
					// Only the first parsed query is shown; if neither XML reading nor plain query
					// parsing succeeds, the text is null.
					var parsedQuery = GetParsedQueryFromQueriesXml(queries);
					string finalRuleQueryText = parsedQuery.strQueryText;
					ctrlDef.Data = finalRuleQueryText;
				}
			}
			catch (Exception x)
			{
				aView.ErrorState.Set(x, AppError.Error);
			}
		}
		//-----------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetNumberOfObjects(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Offers limits 1, 10, 100, 1000 and -1, the last shown as the translated "All".
				// The row equal to maxRecordsText is preselected, and a value outside this list,
				// such as 0, selects no row.
				AlfaDataSet ds = new AlfaDataSet();
				ds.AddColumn("Name", AlfaValueType.String, true);
				AlfaDataSetRow row = ds.AddEmptyRow();
				row[0].Set(1);
				if (maxRecordsText == 1)
					row.IsSelected = true;
				row = ds.AddEmptyRow();
				row[0].Set(10);
				if (maxRecordsText == 10)
					row.IsSelected = true;
				row = ds.AddEmptyRow();
				row[0].Set(100);
				if (maxRecordsText == 100)
					row.IsSelected = true;
				row = ds.AddEmptyRow();
				row[0].Set(1000);
				if (maxRecordsText == 1000)
					row.IsSelected = true;
				row = ds.AddEmptyRow();
				row[0].Set( -1);
				row[0].TranslatedDatum = (object)SolTr.Translate("All");
				if (maxRecordsText == -1)
					row.IsSelected = true;
				aCtrl.DataSet = ds;
			}
			catch (Exception x)
			{
				aView.ErrorState.Set(x, AppError.Error);
			}
		}
		/// <summary>
		/// Two-column grid for test results, with REFSTR for the object reference and VALUE for the
		/// computed number; used both for a fresh run and as the empty placeholder.
		/// </summary>
		AlfaDataSet CreateEmptyTestDS()
		{
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("REFSTR", AlfaValueType.String);
			ds.AddColumn("VALUE", AlfaValueType.Real);
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo("REFSTR", ds.GetColIndex("REFSTR"));
			ds.Info.CreateColInfo("VALUE", ds.GetColIndex("VALUE"));
			ds.Info.ShowRowNumbers = true;
			ds.Info.ShowSelectRowColumn = false;
			return ds;
		}

		[AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
		public void OnGetComputationResults(AlfaPresentationDataSet anObject)
		{
			try
			{
				// On the first request no set exists yet, so an empty one is created and stored;
				// only later requests hand a set to the presentation, and after OnButtonClick that
				// is the run's results.
				if (testdObjectsDS == null)
				{
					testdObjectsDS = CreateEmptyTestDS();
				}
				else
					anObject.DataSet = testdObjectsDS;
			}
			catch (Exception x)
			{
				anObject.View.ErrorState.Set(x, AppError.Error);
			}
		}
		//-----------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaReference irTypeRef = Cntx.GetRefValue(aView.BaseReference, "BaseIndicatorType");
				AlfaRefArray computationRules = Cntx.GetRefArrayValue(irTypeRef, "ComputationRules");
				string irBaseClassName = Cntx.GetStrValue(aView.BaseReference, "BaseClass");
				// Base classes already used by the computation rules of the same indicator type
				// are excluded from the list.
				AlfaStrArray baseClassNamesFromCrits = Cntx.GetDataSet(computationRules, "BaseClass", "").GetColumnStrArray("BaseClass", false);
				// This rule's own class is taken out of the exclusion list so it stays selectable.
				baseClassNamesFromCrits.Remove(irBaseClassName);
				AlfaStrArray strClasses = new AlfaStrArray();
				AlfaXmlObject xobj;
				xobj = (AlfaXmlObject)Cntx.ModelSource.ViewManager.GetXmlObjectDef("IndicatorTypeRuleClasses");
				// classEntries is rebuilt on each call; without the XML object no class qualifies,
				// and the list holds only the blank row.
				classEntries.Clear();
				if (xobj != null)
				{
					ReadXmlObject(xobj.XmlDef);
				}
				// A model class is considered only if it has an entry. It is added if it has a
				// table and no other rule uses it, and when the entry's SubClasses flag is set,
				// each descendant is added under the same test.
				for (int i = 0; i < Cntx.ModelSource.Classes.Count; i++)
				{
					AlfaClass aClass = Cntx.ModelSource.Classes[i];
					AlfaClassEntry entry = classEntries.Find(aClass.Name);
					if (entry != null)
					{
						if (aClass.HasTable && baseClassNamesFromCrits.IndexOf(aClass.Name) == -1)
							strClasses.Adjoin(aClass.Name);

						if (entry.SubClasses == true)
						{
							AlfaClassArray children = new AlfaClassArray();
							aClass.GetAllChildren(children);
							for (int j = 0; j < children.Count; j++)
							{
								AlfaClass aSubClass = children[j];
								if (aSubClass.HasTable && baseClassNamesFromCrits.IndexOf(aSubClass.Name) == -1)
									strClasses.Adjoin(aSubClass.Name);
							}
						}
					}
				}
				strClasses.Sort();
				aCtrl.DataSet = PrideRen.CommonUtil.CreateClassTrCaptionsDataSet(Cntx, strClasses);
				// Row 0 is an empty row for no choice; the current class is selected only if it is
				// still in the list.
				aCtrl.DataSet.InsertRow(0);
				if (strClasses.IndexOf(irBaseClassName) != -1)
				{
					aCtrl.DataSet.Select(irBaseClassName, true);
				}
			}
			catch (Exception x)
			{
				aView.ErrorState.Set(x, AppError.Error);
			}
		}
		//-----------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetAssemblies(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Lists the names of the assemblies known to the model and preselects the stored
				// Assembly when it is among them.
				AlfaStrArray strAssemblies = new AlfaStrArray(Cntx.ModelSource.AssemblyManager.Assemblies.Keys);

				aCtrl.DataSet = Cntx.CreateStringDataSet(strAssemblies, true, true);
				string selectedAssembly = Cntx.GetStrValue(aView.BaseReference, "Assembly");
				if (strAssemblies.IndexOf(selectedAssembly) != -1)
					aCtrl.DataSet.Select(selectedAssembly, true);
			}
			catch (Exception x)
			{
				aView.ErrorState.Set(x, AppError.Error);
			}
		}
		//-----------------------------------------------------------------------
		protected void ReadXmlObject(string aDef)
		{
			// Each ClassEntry element anywhere in the text is read and appended to classEntries
			// without clearing it, so OnGetClasses clears the list first; an empty definition adds
			// nothing.
			if (aDef == "")
				return;
			XmlTextReader reader = null;
			System.IO.StringReader strReader = null;
			try
			{
				strReader = new System.IO.StringReader(aDef);
				reader = new XmlTextReader(strReader);
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "ClassEntry")
					{
						AlfaClassEntry entry = new AlfaClassEntry();
						entry.ReadXml(reader);
						classEntries.Add(entry);
					}
				}
			}
			finally
			{
				// Readers are closed in finally, so a malformed definition still releases them,
				// and its exception reaches the caller's catch.
				if (strReader != null) strReader.Close();
				if (reader != null) reader.Close();
			}
		}
		//-----------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetObjectComputationMethod(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Object-level methods include Count and PropertyValue; the stored value is
				// selected by its text.
				AlfaStrArray strComputations = new AlfaStrArray("Sum,Min,Max,Avg,Count,PropertyValue", ',');
				aCtrl.DataSet = Cntx.CreateStringDataSet(strComputations, true, true);
				string selectedComputation = Cntx.GetStrValue(aView.BaseReference, "ObjectComputationMethod");
				aCtrl.DataSet.Select(selectedComputation, true);
			}
			catch (Exception x)
			{
				aView.ErrorState.Set(x, AppError.Error);
			}
		}
		//-----------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetIndicatorTypeComputationMethod(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Indicator-type methods offer ValueByQuery instead of Count and PropertyValue.
				AlfaStrArray strComputations = new AlfaStrArray("Sum,Min,Max,Avg,ValueByQuery", ',');
				aCtrl.DataSet = Cntx.CreateStringDataSet(strComputations, true, true);
				string selectedComputation = Cntx.GetStrValue(aView.BaseReference, "IndicatorTypeComputationMethod");
				aCtrl.DataSet.Select(selectedComputation, true);
			}
			catch (Exception x)
			{
				aView.ErrorState.Set(x, AppError.Error);
			}
		}
		//-----------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Without a base class, or with a name the model does not know, the control gets
				// no data set.
				string classname = Cntx.GetStrValue(aView.BaseReference, "BaseClass");
				if (classname == "")
					return;
				AlfaClass aClass = Cntx.ModelSource.FindClassByName(classname);
				if (aClass == null)
					return;
				AlfaClassEntry entry = classEntries.Find(aClass.Name);
				AlfaStrArray strProps = new AlfaStrArray();
				// An entry's ShowProps is a comma-separated allow list. When it is empty or the
				// class has no entry, every global property that is a reference, numeric or string
				// is offered.
				if (entry != null)
				{
					strProps = new AlfaStrArray(entry.ShowProps, ',');
				}

				if (strProps.Count == 0)
				{
					for (int i = 0; i < aClass.GlobalProperties.Count; i++)
					{
						AlfaProperty prop = aClass.GlobalProperties[i];
						if (prop.IsReference())
							strProps.Add(prop.Name);
						else if (prop.IsNumeric() || prop.Type == AlfaValueType.String)
							strProps.Add(prop.Name);
					}
				}
				else
				{
					// Walks backwards so RemoveAt does not shift entries still to be checked;
					// names missing on the class or of another type are dropped.
					for (int i = strProps.Count - 1; i >= 0; i--)
					{
						AlfaProperty prop = aClass.GetProperty(strProps[i]);
						if (prop == null)
							strProps.RemoveAt(i);
						else if( !prop.IsReference() && !prop.IsNumeric() && prop.Type != AlfaValueType.String)
                            strProps.RemoveAt(i);
					}
				}
                
                strProps.Sort();
				aCtrl.DataSet = PrideRen.CommonUtil.CreatePropTrCaptionsDataSet(Cntx, aClass, strProps);
				// Row 0 is an empty choice; the stored BaseProperty is selected only if it
				// survived the filtering.
				aCtrl.DataSet.InsertRow(0);
				string propName = Cntx.GetStrValue(aView.BaseReference, "BaseProperty");
				if (strProps.IndexOf(propName) != -1)
				{
					aCtrl.DataSet.Select(propName, true);
				}
			}
			catch (Exception x)
			{
				aView.ErrorState.Set(x, AppError.Error);
			}
		}
		[AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
		public void OnGetScaling(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Parsed from the Scaling text only on the first request; later requests return
				// the same instance, keeping edits for OnExitView.
				if (dsScaling == null)
				{
					string scaling = Cntx.GetStrValue(anObject.BaseReference, "Scaling");
					dsScaling = IndicatorTypeComputationRule.GetScalingDataSet(Cntx, scaling);
				}
				anObject.DataSet = dsScaling;
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}
		(bool bOk, string strQueryText,IndicatorTypeComputationRule crit) GetParsedQueryFromQueriesXml(string aQuery)
		{
			string finalRuleQueryText = null;
			bool bOk = true;
			IndicatorTypeComputationRule crit = new IndicatorTypeComputationRule();
			try
			{
				// Takes the first parsed query and removes the marker text; an empty ParsedQueries
				// throws here and also leads to the fallback.
				crit.ReadSearchQueriesFromXml(Cntx, aQuery, true);
				finalRuleQueryText = crit.ParsedQueries[0];
				finalRuleQueryText = finalRuleQueryText.Replace("BRIRITOR_QUERY_NATIVESQL", "");
			}
			catch (Exception)
			{
				// When the stored value cannot be read as query XML, the raw text is tried as an
				// AQL query or a native select instead; a valid one is returned as the query text.
				try
				{
					AlfaSearchEntry entry = new AlfaSearchEntry();
					entry.Query = aQuery;
					// AQL is checked by building the query, which throws on invalid text; native
					// text must pass the select-statement check, otherwise bOk is false and
					// nothing is added.
					if (AlfaSqlParser.IsAQL(entry.Query))
					{
						AlfaSqlParser sqlParser = AlfaSqlParser.GetParser(entry.Query, Cntx.ModelSource);
						sqlParser.CreateQuery(entry.Query);
						bOk = true;
					}
					else
					{
						entry.Query = entry.Query.Replace("BRIRITOR_QUERY_NATIVESQL", ""); // sql handler can't load other prefix except AQL
						if (!NativeSqlParser.IsSelectStatement(entry.Query, Cntx.ModelSource))
						{
							bOk = false;
						}
					}
					if (bOk)
					{
						// A valid query becomes the rule's parsed query and its search entry, so
						// the caller gets both the text and a rule holding it.
						crit.ParsedQueries.Add(entry.Query);
						finalRuleQueryText = entry.Query;
						entry.Name = "xxx";
						crit.Queries.Add(entry);
					}
				}
                catch (Exception x)
                {
                    // Any failure in the fallback gives bOk false and a null query text, logged at
                    // debug level.
                    bOk = false;
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, x.Message, x, false);
                }
			}
			return (bOk, finalRuleQueryText, crit);
		}
		(bool bOk, IndicatorTypeComputationRule crit) GetQueriesXmlFromRuleQuery(IAlfaView aView,string aQuery)
		{
			bool bOk = true;
			IndicatorTypeComputationRule crit = null;
			try
			{
				// Empty text returns success with a null rule, which OnExitView takes as a request
				// to clear the stored Queries.
				if (string.IsNullOrEmpty(aQuery))
				{
					return (bOk, crit);
				}
				AlfaSearchEntry entry = new AlfaSearchEntry();
				entry.Query = aQuery;
				if (AlfaSqlParser.IsAQL(entry.Query))
				{
					AlfaSqlParser sqlParser = AlfaSqlParser.GetParser(entry.Query, Cntx.ModelSource);
					sqlParser.CreateQuery(entry.Query);
					bOk = true;
				}
				else
				{
					if (!NativeSqlParser.IsSelectStatement(entry.Query, Cntx.ModelSource))
						bOk = false;
				}
				if (bOk)
				{
					crit = new IndicatorTypeComputationRule();
					crit.ParsedQueries.Add(entry.Query);
					entry.Name = "xxx";
					// The entry is tied to the base class only when that name resolves to a model
					// class.
					string baseClassName = Cntx.GetStrValue(aView.BaseReference, "BaseClass");
					if (Cntx.ModelSource.FindClassByName(baseClassName) != null)
						entry.ClassName = baseClassName;
					crit.Queries.Add(entry);
				}
			}
			catch (Exception x)
			{
				bOk = false;
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, x.Message, x, false);
			}
			return (bOk, crit); 
		}
		//-----------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes)
		{			
			// Nothing is validated or saved when the view closes without a positive result.
			if (!bRes) return;
			// The loop check runs on the values stored at this point, before Scaling and Queries
			// are written below, and its exception leaves the handler instead of setting the error
			// state.
			if (EvaluationManager.CheckForLoop(Cntx, aView.BaseReference))
			{
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("A loop was detected when changing the aggregation rule. Indicators with such loops cannot be computed. Please check your rule."));
			}
			string className = Cntx.GetStrValue(aView.BaseReference, "BaseClass");
			string propertyName = Cntx.GetStrValue(aView.BaseReference, "BaseProperty");
			AlfaClass ac = Cntx.ModelSource.FindClassByName(className);
			// A BaseProperty that the chosen class no longer has is cleared; with an unknown class
			// the value is kept.
			if (ac != null && (ac.GlobalProperties.Find(propertyName) == null))
			{
				Cntx.ClearValue(aView.BaseReference, "BaseProperty");
			}

			if (aView.ErrorState.IsError)
			{
				return;
			}
			try
			{
				// Scaling is written back only if OnGetScaling loaded it during this view.
				if (dsScaling != null)
				{
					string scaling = IndicatorTypeComputationRule.GetScalingDataSetText(Cntx, dsScaling);
					Cntx.PutValue(aView.BaseReference, "Scaling", scaling);
				}							
				string qurriesText = "";
				IAlfaControl ctrlDef = aView.FindControl(QueryDefinitionControlName);
				if (ctrlDef != null )
				{
					qurriesText = ctrlDef.Data;
					var parsedQuery = GetQueriesXmlFromRuleQuery(aView, qurriesText);
					// Invalid text throws, and the catch below turns it into the view's error
					// state; Queries keeps its old value and the evaluation manager is not reset.
					if (!parsedQuery.bOk)
					{
						throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate(AlfaError.EFAppGeneral),""));
					}
					if (parsedQuery.crit != null && parsedQuery.crit.Queries.Count > 0 )
					{
						// Only the first search entry is serialized, which is the form OnEnterView
						// reads back.
						string strVal = QuanoLix.XmlSerializableUtils.WriteXmlContent((QuanoLix.IAlfaXmlSerializable)parsedQuery.crit.Queries[0]);
						Cntx.PutValue(aView.BaseReference, "Queries", strVal);
					}
					else
						Cntx.ClearValue(aView.BaseReference, "Queries");
					
				}
				EvaluationManager.Reset(Cntx);
			}
			catch (Exception x)
			{
				aView.ErrorState.Set(x, AppError.Error);
			}
		}
		//---------------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
		public virtual void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{

				// The start time feeds the execution time in the summary, and the shared fields
				// are cleared so an earlier run's messages do not carry over.
				DateTime startTime = DateTime.Now;
				bTestErrors = false;
				testWarning = "";
				executionMessages = "";								
				StringBuilder sbErrors = new StringBuilder();
				StringBuilder sbWarnings = new StringBuilder();				
				AlfaDataSet ds = CreateEmptyTestDS();				
				try
				{					
					string finalQueryText = "";					
					(sbErrors, sbWarnings) = CheckDefinition(aView, ref finalQueryText);
					if (sbErrors.Length == 0)
					{
						string classname = Cntx.GetStrValue(aView.BaseReference, "BaseClass");
						AlfaClass aClass = Cntx.ModelSource.FindClassByName(classname);
						if (aClass != null)
						{							
							// The quoted placeholder becomes the outer table's T.REFSTR, so the
							// rule query runs as a subquery per object; for example WHERE X =
							// '<placeholder text>' turns into WHERE X = T.REFSTR.
							finalQueryText = finalQueryText.Replace("'" + dummyBaseRef.ToString() + "'", "T.REFSTR");
							string query = "SELECT T.REFSTR, (" + finalQueryText + ") A_COL FROM " + aClass.DBTableName +  " T ";
							// maxRecordsText limits the rows read; it holds the combo choice
							// captured at the last RefreshMaxRecordsSelection call.
							AlfaDataSet dsResult = Cntx.ModelSource.GetDataSetSql(query, maxRecordsText);
							for (int i = 0; i < dsResult.Count; i++)
							{
								ds.AddEmptyRow();
								ds.PutValue(ds.Count - 1, "REFSTR", dsResult.GetReference(i, "REFSTR"));
								ds.PutValue(ds.Count - 1, "VALUE", dsResult.GetReal(i, "A_COL"));
							}
							
						}
					}
					else
					{
						bTestErrors = true;
					}
				}
				catch (Exception x)
				{
					sbErrors.AppendLine(x.Message);
					bTestErrors = true;					
				}
				finally
				{
					// The finally block always builds the summary and messages and publishes ds,
					// so a failed run shows an empty or partly filled grid.
					if (bTestErrors)
					{
						testWarning = Tr.Translate(AlfaLog.SCAN_IND_COMPUTATION_RULE_ISSUES_FOUND);
					}
					else
					{
						testWarning = Tr.Translate(AlfaLog.SCAN_IND_COMPUTATION_RULE_NO_ISSUES_FOUND);
						if (sbErrors.Length == 0)
						{
							testWarning += "\r\n" + string.Format(Tr.Translate(AlfaLog.SCAN_IND_COMPUTATION_RULE_EXEC_TIME), (DateTime.Now - startTime).TotalSeconds);
						}
					}
					// Warnings come first, preceded by a line break on a successful run, followed
					// by errors.
					if (sbWarnings.Length > 0)
					{
						if(!bTestErrors)
							executionMessages += "\r\n";
						executionMessages += sbWarnings.ToString();
						executionMessages += "\r\n";
					}
					if (sbErrors.Length > 0)
					{						
						executionMessages += sbErrors.ToString();
					}

					testdObjectsDS = ds;
				}
			}
			catch (Exception x)
			{
				aView.ErrorState.Set(x, AppError.Error);
			}
		}
		//---------------------------------------------------------------------------
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetExecutionMessages(IAlfaView aView, IAlfaControl aCtrl)
		{
			// This is the only place maxRecordsText changes, so a new combo choice affects test
			// runs only once this control's data has been requested again.
			RefreshMaxRecordsSelection(aView);
			// The text is the summary, a line break, one more on errors, then the collected
			// messages.
			if (!string.IsNullOrEmpty(testWarning))
			{
				aCtrl.Data = testWarning;
				aCtrl.Data += "\r\n";				
				if (bTestErrors)
				{
					aCtrl.Data += "\r\n";
				}				
			}
			aCtrl.Data += executionMessages;
		}

		/// <summary>
		/// Checks whether the definition text is valid
		/// </summary>
		/// <param name="aView"> Validation view </param>
		/// <param name="finalQueryText"> Receives the final query text after replacing validation data </param>
		/// <returns>Returns the collected errors and warnings</returns>
		public (StringBuilder sbErrors, StringBuilder sbWarnings) CheckDefinition(IAlfaView aView, ref string finalQueryText)
		{
			StringBuilder sbErrors = new StringBuilder();
			StringBuilder sbWarnings = new StringBuilder();
			string query = "";

			// A missing or empty definition passes with no errors and leaves finalQueryText as the
			// caller passed it.
			IAlfaControl ctrlDef = aView.FindControl(QueryDefinitionControlName);
			if (ctrlDef != null)
			{
				query = ctrlDef.Data;
			}

			if (!string.IsNullOrEmpty(query))
			{
				bool bIsAql = false;
				try
				{
					// AQL must build into a query and native SQL must be a select statement;
					// either failure returns at once with a single error.
					if (AlfaSqlParser.IsAQL(query))
					{
						AlfaSqlParser sqlParser = AlfaSqlParser.GetParser(query, Cntx.ModelSource);
						sqlParser.CreateQuery(query);
						bIsAql = true;
					}
					else
					{
						if (!NativeSqlParser.IsSelectStatement(query, Cntx.ModelSource))
						{
							sbErrors.AppendLine(string.Format(Tr.Translate(AlfaError.EFAppGeneral),""));
							return (sbErrors, sbWarnings);
						}
					}
				}
				catch (Exception x)
				{
					sbErrors.AppendLine(string.Format(Tr.Translate(AlfaError.EFAppGeneral),": " + x.Message));
					return (sbErrors, sbWarnings);
				}							
				var evalMng = new EvaluationManager(Cntx);
				// The rule text is expanded into the final SQL, with dummyBaseRef standing for the
				// object whose value is computed.
				var ret = evalMng.GetFinalComputationRuleQueryText(query, dummyBaseRef);
				bool bOk = ret.success;
				finalQueryText = ret.query;
				if (!bOk)
				{
					sbErrors.AppendLine(string.Format(Tr.Translate(AlfaError.EFAppGeneral), ""));
					return (sbErrors, sbWarnings);
				}

				// Without the placeholder, OnButtonClick has nowhere to insert the object
				// reference, so only a warning is added.
				if (!finalQueryText.Contains(dummyBaseRef.ToString()))
				{
					sbWarnings.AppendLine(string.Format(Tr.Translate(AlfaLog.RESCAN_INDICATORS_REVIEW_RULE), Tr.Translate(AlfaLog.RESCAN_INDICATORS_REVIEW_RULE)));
				}

				try
				{
					AlfaDataSet dsResult = Cntx.ModelSource.GetDataSetSql(finalQueryText);
					// && binds tighter than ||, so this reads (native and not 1 column) or (AQL
					// and not 3 columns); for example, an AQL result with 1 column fails.
					if (!bIsAql && dsResult.Columns.Count != 1 || bIsAql && dsResult.Columns.Count != 3)
					{
						sbErrors.AppendLine(string.Format(Tr.Translate(AlfaError.EFAppIndicatorTypeFormulaType),": " + Tr.Translate(AlfaError.IND_SCAN_QUERY_MORE_THAN_ONE_COL)));
						return (sbErrors, sbWarnings);
					}

					// The value is read from column 0 for native SQL and column 2 for AQL, and it
					// must be Integer or Real.
					int index = 0;
					if (bIsAql)
					{
						index = 2;
					}
					AlfaValueType valueType = dsResult.GetColumnType(index);
					
					if (valueType != AlfaValueType.Integer && valueType != AlfaValueType.Real)
					{
						sbErrors.AppendLine(string.Format(Tr.Translate(AlfaError.EFAppIndicatorTypeFormulaType),": " + Tr.Translate(AlfaError.IND_SCAN_QUERY_VALUE_NOT_NUMERIC)));
						return (sbErrors, sbWarnings);
					}

					try
					{
						// The query is run a second time, and a failure here is reported with the
						// scale type usage message.
						dsResult = Cntx.ModelSource.GetDataSetSql(finalQueryText);
					}
					catch (Exception)
					{
						sbErrors.AppendLine(string.Format(Tr.Translate(AlfaError.EFAppIndicatorTypeFormulaType),": " + Tr.Translate(AlfaError.EFAppIndicatorTypeInvalidUsageOfScaleType)));
						return (sbErrors, sbWarnings);
					}
				}
				catch (Exception x)
				{
					sbErrors.AppendLine(string.Format(Tr.Translate(AlfaError.EFAppGeneral),x.Message));
					return (sbErrors, sbWarnings);
				}
			}
			return (sbErrors, sbWarnings);
		}

		private void RefreshMaxRecordsSelection(IAlfaView aView)
		{			
			// Starts from 1, so a missing combo, no selection or a non-string value keeps that
			// default.
			maxRecordsText = 1;
			try
			{
				IAlfaControl cmbCtrl = aView.FindControl("cmbNumberOfObjects");
				if (cmbCtrl != null)
				{
					if (cmbCtrl.DataSet.SelectedIndexes?.Count > 0)
					{
						AlfaValue val = cmbCtrl.DataSet.GetValue(cmbCtrl.DataSet.SelectedIndexes[0], "Name");
						if (val != null && val.Defined() && val is AlfaStrValue )
						{
							// Int32.TryParse writes 0 on failure, so unparsable text gives 0
							// rather than 1, and the combo then preselects no row.
							Int32.TryParse(((AlfaStrValue)val).Datum, out maxRecordsText);							
						}
					}
				}										
			}
			catch(Exception)
			{
				maxRecordsText = 1;
			}
		}
	}
}
