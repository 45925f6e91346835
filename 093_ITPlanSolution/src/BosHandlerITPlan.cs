/*
 * Presentation-object handlers for an IT planning model, each class answering framework events
 * (get data, create, duplicate, add, detach, selector) for one view. PRMD_RootProcesses lists root
 * processes and can import a business process model from ARIS through ArisApiManager. The
 * class-mapping name it needs is written into anObject.Globals by OnGetData and read back by
 * OnAddInstance, so OnGetData must run first. The other classes link and unlink relations, build a
 * two-branch tree of organizations and products, or flatten processes, applications and projects
 * into one report. Each event method catches exceptions and records them in anObject.ErrorState
 * instead of rethrowing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Cryptography;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Microsoft.Win32;

namespace ITPlanSolution
{
	/// <summary>
	/// Root processes in Process landscape hierarchy
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PRMD_RootProcesses : ObjectRelationDataSet
	{
		/// <summary>
		/// ARIS configuration cached per handler instance. It stays null while GetConfig returns
		/// null, so loading is retried on the next OnGetData; EnableButtons and ArisApiManager both
		/// read it.
		/// </summary>
		ArisApiConfig arisConfig;

		public PRMD_RootProcesses() : base() { }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaInstance BO = Cntx.GetInstance(anObject.BaseReference);
				// Without a base instance nothing is read and the buttons are left as they are.
				if (BO == null)
					return;

                // The configuration is fetched only while the cache is empty, and the Globals
                // entry is written or removed only in that same call, so later calls keep whatever
                // entry was set then.
                if (arisConfig == null)
                {
                    arisConfig = ArisApiConfig.GetConfig(Cntx);

                    if (arisConfig != null)
                    {
                        // This class-and-stereotype name is the key OnAddInstance later passes to
                        // FindClassMappingByName.
                        String classMapping = BO.ClassAndStereotypeName;

                        anObject.Globals["ArisClassMapping"] = classMapping;
                    }
                    else
                    {
                        anObject.Globals.Remove("ArisClassMapping");
                    }
                }
                // read data
                base.OnGetData(anObject);

                // Runs after the base read because EnableButtons checks whether the filled dataset
                // has rows.
                EnableButtons(anObject);
            }
            catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The base reference becomes the parent and anInfo.Reference is the newly created
				// instance.
				BusinessProcessManager.CreateRootProcess(Cntx, anObject.BaseReference, anInfo.Reference);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				BusinessProcessManager.CreateRootProcess(Cntx, anObject.BaseReference, anInfo.Reference);
				// The copy follows CreateRootProcess so the target already exists as a root
				// process before source content is copied into it.
				BusinessProcessManager.CopyProcess(Cntx, aSrcRef, anInfo.Reference, true, true, false);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the "CopyFromAris" action imports from ARIS; every other action falls
				// through to the base behaviour.
				if (anInfo.Name == "CopyFromAris")
				{
					// create Diagramlink from API services for Business Process model
                    AlfaInstance objX = Cntx.GetInstanceForUpdate(anInfo.Reference);
                    // The new link is owned by the base object and flagged as source; after a
                    // successful import the UPDATE below clears ISSOURCE on all links with this
                    // owner.
                    Cntx.PutValue(objX, "OWNER", anObject.BaseReference);
                    Cntx.PutValue(objX, "ISSOURCE", true);
                    

                    // The link's database-connection reference decides which ARIS database
                    // InitConnection opens.
                    AlfaReference dbRef = Cntx.GetRefValue(objX, "ARIS_DBCONNECTION");
                    ArisApiManager ArisManager = new ArisApiManager(Cntx, arisConfig);
                    
                    ArisManager.InitConnection(dbRef);
                    
                    // The finally block releases the ARIS connection even when the import throws;
                    // the exception then reaches the outer catch and lands in ErrorState.
                    try
                    {
                        String guid = Cntx.GetStrValue(objX, "ARIS_GUID");
                        // Reads the name stored by OnGetData; if OnGetData never stored it, this
                        // is null.
                        String arisType = anObject.Globals["ArisClassMapping"] as string;
                        ArisClassMapping mapping = ArisManager.Connection.FindClassMappingByName(arisType);
                        // first read Business Process model from Aris
                     
                        ArisApiDiagram model = ArisManager.ImportArisBusinessProcessModel(anObject.BaseReference, guid, mapping);
                        
                        
                        // save model and it's connected objects to DB       
                        if (model != null && model.Objects.Count > 0)
                        {
                            // Only a model with at least one object is persisted, so an empty
                            // import leaves ISSOURCE set on the new link.
                            AlfaStrArray invClasses = ArisManager.GetProcessArisTypes(model, mapping);
                            ArisManager.CreateBusinessProcessModel(model,invClasses);
                            // Single quotes are doubled so the reference text fits inside the SQL
                            // string literal, e.g. O'X becomes O''X.
                            string ownerValue = Convert.ToString(anObject.BaseReference).Replace("'", "''");
                            AlfaNativeSql alfaNativeSql = new AlfaNativeSql("UPDATE ARISDIAGRAMLINK SET ISSOURCE = NULL WHERE OWNER = '" + ownerValue + "'");
                            alfaNativeSql.ExecutionType = AQLExecutionType.DBMS;
                            Cntx.ModelSource.ExecuteCommandSql(alfaNativeSql);
                        }
                    }
                    finally
                    {
                        ArisManager.ReleaseConnection();
                    }
                }
				else
					base.OnAddInstance(anObject, anInfo);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

        /// <summary>
        /// The import button is shown by default, hidden when no active ARIS configuration exists,
        /// and also hidden once the view already has rows, so importing is offered only for an
        /// empty list.
        /// </summary>
        void EnableButtons(AlfaPresentationObject anObject)
        {
            // find 'CopyFromAris' button - define if it's visible
            AlfaButton btn = anObject.FindButtonByName("CopyFromAris");

            if (btn != null)
            {
                btn.Visible = true;
                // Aris connection is not defined, no Copy button
                if (arisConfig == null || !arisConfig.IsActive)
                { 
                    btn.Visible = false;
                    return;
                }

                if (!AlfaDataSet.IsNullOrEmpty(((PageableDataSetBasedPO)anObject).DataSet))
                {
                    btn.Visible = false;
                }
            }
        }

    }

	/// <summary>
	/// Root processes in Subsidiaries hierarchy
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PRMD_Roots : ObjectRelationDataSet
	{
		public PRMD_Roots() : base() { }

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// A missing source instance ends the call silently with nothing copied.
				AlfaInstance sourceBO = Cntx.GetInstance(aSrcRef);
				if (sourceBO == null)
					return;

				BusinessProcessManager.CopyProcessModel(Cntx, sourceBO, anInfo.Instance);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
	}

	/// <summary>
	/// Business supports linked to a process version
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PROCVER_BusinessSupports : ObjectBusinessSupport
	{
		public PROCVER_BusinessSupports() : base() { }

		/// <summary>
		/// Add instance
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the OpAdd operation links anything; other operations are ignored.
				if(anInfo.Operation == ButtonOperation.OpAdd)
				{
					// Each selected business support gets a "BPVersion" relation to this version;
					// OnDetachInstance removes the same relation from the same side.
					foreach(AlfaReference instRef in (ArrayList)anInfo.RefBlock)
						Cntx.AddRelation(instRef, "BPVersion", anObject.BaseReference);
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		/// <summary>
		/// Detach instance
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				Cntx.RemoveRelation(anInfo.Reference, "BPVersion", anObject.BaseReference);
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		/// <summary>
		/// Get business support selector
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The selector's candidates come from the process this version belongs to
				// ("VersionOf"), not from the version itself, and only bsClassName can be
				// selected.
				AlfaReference porocVersionRef = Cntx.GetRefValue(anObject.BaseReference, "VersionOf");
				AlfaDataSet dataSet = GetBusinessSupportDataSet(porocVersionRef);
				anInfo.SelectorInfo.DataSet = dataSet;
				anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;

				anInfo.SelectorInfo.SelectableClasses.Add(bsClassName);
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
	}


	/// <summary>
	/// Collector object for linking organizations and products to the procv-project
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PROCV_OrgasProducts : ObjectRelationDataSet
	{
		public PROCV_OrgasProducts() : base() { }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			// read data
			try
			{
				// create dataset object
				anObject.DataSet = null; // destroy last dataset
				ReadDefinition(anObject);

				AlfaClass orgaClass = Cntx.FindClassByName("OrgaUnit");
				// Returns with anObject.DataSet still null from the reset above, so the view shows
				// nothing.
				if(orgaClass == null)
					return;
				AlfaClass productClass = Cntx.FindClassByName("MarketProduct");
				// Falls back to the Name property when no display properties are configured for
				// OrgaUnit.
				string properties = vx.GetClassShowProps("OrgaUnit");
				if(string.IsNullOrEmpty(properties))
					properties = "Name";

				// create resulting dataset and properties for orga and product
				AlfaDataSet dataSet = Cntx.CreateDataSet();
				dataSet.Info = new AlfaDataSetInfo {FixedColCount = vx.NumberOfFixedColumns};
				AlfaStrArray propNames = new AlfaStrArray(properties, ',');
				for(int i = 0; i < propNames.Count; i++)
				{
					// A column is added only when the property exists on OrgaUnit and, if that
					// class is defined, on MarketProduct, because both kinds of row share the same columns.
					AlfaProperty prop = orgaClass.GetProperty(propNames[i]);
					if(prop != null)
					{
						if(productClass != null)
							prop = productClass.GetProperty(propNames[i]);
						if(prop != null)
						{
							dataSet.AddColumn(prop.Name, prop.Type, true);
							// The caption is always taken from OrgaUnit, even when the property
							// object came from MarketProduct.
							dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(orgaClass, prop, true), dataSet.GetColIndex(prop.Name));
						}
					}
				}
				// Rebuilt from the columns actually added, so the later GetDataSet calls request
				// only shared properties; "Name,Code,Foo" with Foo missing on MarketProduct
				// becomes "Name,Code".
				properties = dataSet.Columns.ToCommaString();

				dataSet.IsTree = true;
				AlfaDataSetRow newRow = dataSet.AddEmptyRow();
				// The group label is written into the first column, so at least one property must
				// have been accepted above.
				dataSet.PutValue(dataSet.Count - 1, dataSet.Columns[0], SolTr.Translate("Executing Organizations"));
				AlfaRefArray lstRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Organizations");
				if(lstRefs.Count > 0)
				{
					// get linked organizations
					AlfaDataSet lstDs = Cntx.GetDataSet(lstRefs, properties, properties);
					if(!AlfaDataSet.IsNullOrEmpty(lstDs))
					{
						// Linked organizations become child rows of the "Executing Organizations"
						// header row.
						newRow.AddRows(lstDs.Rows);
						lstDs = null;
					}
				}

				newRow = dataSet.AddEmptyRow();
				dataSet.PutValue(dataSet.Count - 1, dataSet.Columns[0], SolTr.Translate("Market Product"));
				lstRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Products");
				if(lstRefs.Count > 0)
				{
					// get linked products
					AlfaDataSet lstDs = Cntx.GetDataSet(lstRefs, properties, properties);
					if(!AlfaDataSet.IsNullOrEmpty(lstDs))
					{
						// Linked products become child rows of the "Market Product" header row.
						newRow.AddRows(lstDs.Rows);
						lstDs = null;
					}
				}

				// Two levels, headers and their children, shown fully expanded.
				dataSet.Info.TreeLevel = 2;
				dataSet.ExpandAllRows();
				anObject.DataSet = dataSet;
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The action name selects the relation; unknown action names change nothing.
				switch(anInfo.Name)
				{
					case "AddOrgaUnit":
						// link new organizations - add relation
						for(int i = 0; i < anInfo.RefBlock.Count; i++)
							Cntx.AddRelation(anObject.BaseReference, "Organizations", anInfo.RefBlock[i]);
						break;
					case "AddMarketProduct":
						// link new products
						for(int i = 0; i < anInfo.RefBlock.Count; i++)
							Cntx.AddRelation(anObject.BaseReference, "Products", anInfo.RefBlock[i]);
						break;
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The detached instance's class selects which relation is removed; instances of
				// other classes are ignored.
				switch(Cntx.GetClassName(anInfo.Reference))
				{
					case "OrgaUnit":
						// unlink orga - remove relation
						Cntx.RemoveRelation(anObject.BaseReference, "Organizations", anInfo.Reference);
						break;

					case "MarketProduct":
						// unlink product - remove relation
						Cntx.RemoveRelation(anObject.BaseReference, "Products", anInfo.Reference);
						break;
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
	}




	/// <summary>
	/// Handler for Applications and Projects Report based on orga units
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PROC_AppProjectsReport : ObjectRelationExDataSet
	{
		public PROC_AppProjectsReport() : base() { }

		/// <summary>
		/// Get Data
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);

				// An empty status value means every application is included.
				String statusFilter = Cntx.GetStrValue(anObject.ContextReference, "ObjectStatus");

				AlfaRefArray processes = new AlfaRefArray();
				
				string objClass = Cntx.GetClassName(anObject.BaseReference);

				// The processes gathered depend on the base object's class; any class not listed
				// leaves the array empty, giving a report with no rows.
				switch (objClass)
				{
					case "OrgaUnit":
                        processes = Cntx.GetRefArrayValue(anObject.BaseReference, "Processes");
                        break;
                    
					case "BusinessProcessModel":
						processes = Cntx.GetRefArrayValue(anObject.BaseReference, "Processes");

						AlfaDataTree bptree = new AlfaDataTree();
						// The tree follows ConsistsOf from each BusinessProcess, and GetAllNodes
						// flattens every reached node into one reference list.
						bptree.AddClassEntry("BusinessProcess", "ConsistsOf", "");

						Cntx.GetDataTree(processes, bptree);

						processes = bptree.GetAllNodes().GetReferences();
						break;

					case "BusinessProcess":
						processes = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");

						AlfaDataTree bptree1 = new AlfaDataTree();
						bptree1.AddClassEntry("BusinessProcess", "ConsistsOf", "");

						Cntx.GetDataTree(processes, bptree1);

						processes = bptree1.GetAllNodes().GetReferences();
						break;
				}

				AlfaDataSet reportDs = dsConf.CreateDataSet("ResultDS");
				AlfaDataSet procDs = dsConf.GetDataSet("ProcessDS", processes);

				// Rows form one flat list: each process, then each matching application followed
				// by its projects; a process P with application A1 (two projects) and filtered-out
				// A2 gives P, A1, Pr1, Pr2.
				for (int i = 0; i < procDs.Count; i++)
				{
					AlfaDataSetRow dataRow = reportDs.AddEmptyRow(procDs[i].Reference);

					dsConf.PutValues(reportDs, dataRow, procDs, i);

					AlfaRefArray apps = procDs.GetRefArray(i, "Applications");

					if (apps.Count != 0)
					{
						AlfaDataSet appDs = dsConf.GetDataSet("ApplicationDS", apps);

						for (int j = 0; j < appDs.Count; j++)
						{
							// The filter is an exact string comparison against the application's
							// Status.
							if (statusFilter == "" || statusFilter == appDs.GetString(j, "Status", false)) 
							{
								dataRow = reportDs.AddEmptyRow(appDs[j].Reference);
								dsConf.PutValues(reportDs, dataRow, appDs, j);

								// Selects projects whose Objects relation contains this
								// application, embedding the reference text in quotes inside the
								// query condition.
								String condition = "Objects Contains '" + appDs[j].Reference + "'";
								AlfaDataSet projDs = dsConf.GetDataSet("ProjectDS", "Project", condition);

								for (int k = 0; k < projDs.Count; k++)
								{
									dataRow = reportDs.AddEmptyRow(projDs[k].Reference);
									dsConf.PutValues(reportDs, dataRow, projDs, k);
								}	
							}
						}
					}
				}

				// The display info is built after all rows are added and then attached to the
				// result.
				reportDs.Info = dsConf.CreateDataSetInfo("ResultDS", "ResultDSInfo");
				anObject.DataSet = reportDs;
			}
			catch(Exception exc)
			{
            anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

	}
	}
