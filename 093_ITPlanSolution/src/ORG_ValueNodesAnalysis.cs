using System;
using System.Collections;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{	
	[AlfaClass("ViewHandler")]	
	public class ORG_ValueNodesAnalysis : AlfaExecutable
	{
		/// <summary>Constructor</summary>
		public ORG_ValueNodesAnalysis() : base() {}

		/// <summary>Method for handling event OnGetControlData</summary>
		/// <param name="aView">View for which event has occurred</param>
		/// <param name="aCtrl">Control for which event has occurred</param>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetValueNodeStereotypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
#if !SERVER
				ValueManager valueManager = new ValueManager(Cntx);
				AlfaStrArray stereotypes = valueManager.GetStereotypeNames();

				AlfaDataSet aDs = Cntx.CreateStringDataSet(stereotypes, false, false, false);

				AlfaStrArray aStereotypes = new AlfaStrArray(aView.GetCntxStrValue(":STEREOTYPES"), ',');
				for (int i = 0; i < aStereotypes.Count; i++)
				{
					aDs.Select(aStereotypes[i], true);
				}
				aCtrl.DataSet = aDs;
#endif
			}
			catch(Exception ex)
			{
	 			aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>Method for handling event OnGetPresentationData</summary>
		/// <param name="anObject">An object for which event has occurred</param>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
#if !SERVER
				anObject.DataSet = null;
				string strStereotypes = anObject.View.GetCntxStrValue(":STEREOTYPES");
				AlfaStrArray aStereotypes = new AlfaStrArray(strStereotypes, ',');

				bool aTarget = anObject.View.GetCntxBoolValue(":TARGET");
				bool aRated = anObject.View.GetCntxBoolValue(":RATED");

				VMMeasureManager vmManager = new VMMeasureManager(Cntx);
				vmManager.ShowPlan = true;
				vmManager.ShowFact = true;

				AlfaSql sql = new AlfaSql("ValueNode", "VMPerspective.SortOrder,VMPerspective.Name,ValueNode.Name,ValueNode.Stereotype",
											           "VMPerspective.SortOrder,VMPerspective.Name,ValueNode.Name,ValueNode.Stereotype");
				sql.Join = "LEFTJOIN VMPerspective ON ValueNode.Perspective = VMPerspective.REFSTR";

				sql.Where = "ValueNode.ResponsibleOrganization = '" + anObject.BaseReference + "'";

				if (aStereotypes.Count != 0)
				{
					strStereotypes = "(OR";
					for (int i = 0; i < aStereotypes.Count; i++)
					{
						strStereotypes += " ValueNode.Stereotype = '" + aStereotypes[i].Replace("'", "''") + "'";
					}
					strStereotypes += ")";

					sql.Where = "(AND " + strStereotypes + sql.Where + ")";
				}

				AlfaDataSet aNodes = Cntx.GetDataSet(sql);
				aNodes.RemoveColumn("VMPerspective.SortOrder");

				AlfaStrArray aPersNames = new AlfaStrArray();
				for (int i = 0; i < aNodes.Count; i++)
				{
					strStereotypes = aNodes.GetString(i, "VMPerspective.Name");
					aPersNames.Adjoin(strStereotypes);
				}
				
				if (aPersNames.Count == 1)
				{
					aPersNames.Remove("");
				}
				
				AlfaDataSet means = Cntx.CreateDataSet();
				means.Info = new AlfaDataSetInfo();
				AlfaDataSetColInfo colInfo = means.Info.CreateColInfo("", -1);
				means.AddColumn("VMPerspective.Name", AlfaValueType.String);
				if (aPersNames.Count > 0)
				{
					colInfo.CreateColInfo(SolTr.Translate("Perspective"), means.GetColIndex("VMPerspective.Name"));
				}
				means.AddColumn("ValueNode.Name", AlfaValueType.String);
				colInfo.CreateColInfo(SolTr.Translate("Value Node"), means.GetColIndex("ValueNode.Name"));
				means.AddColumn("ValueNode.Stereotype", AlfaValueType.String);
				colInfo.CreateColInfo(SolTr.Translate("Stereotype"), means.GetColIndex("ValueNode.Stereotype"));
				means.AddColumn("VMObjective.Name", AlfaValueType.String);
				colInfo.CreateColInfo(SolTr.Translate("Objective"), means.GetColIndex("VMObjective.Name"));

				AlfaDataSet series = new AlfaDataSet("Name,Date,Visible", "Date");
				series.AddDataSet(vmManager.Series);

				if (aTarget || aRated)
				{
					means.AddColumn("Measure", AlfaValueType.String);
					colInfo.CreateColInfo(SolTr.Translate("Measure"), means.GetColIndex("Measure"));
					means.AddColumn("Unit", AlfaValueType.String);
					colInfo.CreateColInfo(SolTr.Translate("Unit"), means.GetColIndex("Unit"));

					AlfaRefArray aHierMeasures = new AlfaRefArray();

					bool aDefPeriodEmpty = false;
					for (int i = 0; i < aNodes.Count; i++)
					{
						sql = new AlfaSql("VMObjective", "VMObjective.Name", "VMObjective.Name");
						sql.SetVersion5();
						sql.Where = "VMObjective.ValueNode = '" + aNodes[i].Reference + "'";

						AlfaDataSet aObjs = Cntx.GetDataSet(sql);
						if (AlfaDataSet.IsNullOrEmpty(aObjs))
						{
							continue;
						}
						
						AlfaRefArray engines = new AlfaRefArray();
						for (int j = 0; j < aObjs.Count; j++)
						{
							AlfaRefArray aMTypes = Cntx.GetRefArrayValue(aObjs[j].Reference, "MeasureTypes");
							engines.AddRange(aMTypes);
					   	}
						engines.RemoveDuplications();

						for(int j = 0; j < engines.Count; j++)
						{
							strStereotypes = " SELECT INDSUBTIMESERIES FROM VMMEASURETYPE WHERE REFSTR = '" + engines[j] + "'";
							AlfaDataSet aMTypeDs = Cntx.ModelSource.GetDataSetSql(strStereotypes);
							AlfaReference aDefPeriod = aMTypeDs.GetReference(0, "INDSUBTIMESERIES");
							if (aMTypeDs.Count > 0)
							{
								if (!AlfaReference.IsNullOrEmpty(aDefPeriod))
								{
									aHierMeasures.Add(aDefPeriod);
								} 
								else
								{
									aDefPeriodEmpty = true;
								}
							}
						}
						aHierMeasures.RemoveDuplications();
				   	}

					if (aHierMeasures.Count > 0)
					{
						AlfaRefArray aAll = new AlfaRefArray();
						string aSql = "";
						for (int i = 0; i < aHierMeasures.Count; i++)
						{
							if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
							{
								aSql = "SELECT I.REFSTR FROM INDTIMESERIES I, INDTIMESERIESGROUP G WHERE G.REFSTR = '" + aHierMeasures[i] + "' AND G.INDTIMESERIES IS NOT NULL AND ','+G.INDTIMESERIES+',' LIKE '%,'+ I.REFSTR +',%'";
							}
							else
							{
								aSql = "SELECT I.REFSTR FROM INDTIMESERIES I, INDTIMESERIESGROUP G WHERE G.REFSTR = '" + aHierMeasures[i] + "' AND G.INDTIMESERIES IS NOT NULL AND ','||G.INDTIMESERIES||',' LIKE '%,'|| I.REFSTR ||',%'";
							}

							AlfaDataSet aSeriesRef = Cntx.ModelSource.GetDataSetSql(aSql);
							for (int j = 0; j < aSeriesRef.Count; j++)
							{
								aAll.Add(aSeriesRef.GetReference(j,"REFSTR"));	
							}
						}

						aHierMeasures.AddRange(aAll);
						aHierMeasures.RemoveDuplications();

						sql = new AlfaSql("IndicatorTimeSeries", "Name,Date,Visible", "Date");
						sql.Where = "REFSTR IN " + aHierMeasures.ToString_AQL();

						series = Cntx.ModelSource.GetDataSet(sql);

						if (aDefPeriodEmpty)
						{
							series.AddDataSet(vmManager.Series);
						}
					}
					else
					{
						series.Clear();
						series.AddDataSet(vmManager.Series);
					}

					for (int i = 0; i < series.Count; i++)
					{
						if (series.GetBool(i, "Visible"))
						{
						   	AlfaReference rs = series[i].Reference;
							if (aTarget)
							{
								colInfo = means.Info.CreateColInfo(series.GetString(i, "Name"), -1);
								string aColName = (new AlfaReference(rs.ClassId, rs.InstanceId, 1)).ToString();
								means.AddColumn(aColName, AlfaValueType.Real);
								colInfo.CreateColInfo(SolTr.Translate("Target"), means.GetColIndex(aColName));
							}
							if (aRated)
							{
								string aColName = (new AlfaReference(rs.ClassId, rs.InstanceId, 2)).ToString();
								means.AddColumn(aColName, AlfaValueType.Real);
								colInfo.CreateColInfo(SolTr.Translate("Rated"), means.GetColIndex(aColName));
							}
						}
					}
				}

				Hashtable aPersTable = new Hashtable();
				for (int i = 0; i < aPersNames.Count; i++)
				{
					AlfaDataSetRow aRow = means.AddEmptyRow();
					means.PutValue(means.Count - 1, "VMPerspective.Name", aPersNames[i]);
					aPersTable[aPersNames[i]] = aRow;
				}
				
				for (int i = 0; i < aNodes.Count; i++)
				{
					strStereotypes = aNodes.GetString(i, "VMPerspective.Name");
					AlfaDataSetRow aPersRow = (AlfaDataSetRow)aPersTable[strStereotypes];
					AlfaDataSetRow aNodeRow = null;
					if (aPersRow != null)
					{
						aNodeRow = aPersRow.CreateSubRow();
					}
					else
					{
						aNodeRow = means.AddEmptyRow();
					}
					aNodeRow.Reference = aNodes[i].Reference;
					aNodeRow[means.GetColIndex("ValueNode.Name")].Set(aNodes.GetString(i, "ValueNode.Name"));
					aNodeRow[means.GetColIndex("ValueNode.Stereotype")].Set(aNodes.GetString(i, "ValueNode.Stereotype"));

					sql = new AlfaSql("VMObjective", "VMObjective.Name", "VMObjective.Name");
					sql.SetVersion5();
					sql.Where = "VMObjective.ValueNode = '" + aNodes[i].Reference + "'";

					AlfaDataSet aObjs = Cntx.GetDataSet(sql);
					if (AlfaDataSet.IsNullOrEmpty(aObjs))
					{
						continue;
					}

					for (int j = 0; j < aObjs.Count; j++)
					{
						AlfaDataSetRow aObjRow = aNodeRow.CreateSubRow();
						aObjRow.Reference = aObjs[j].Reference;
						aObjRow[means.GetColIndex("VMObjective.Name")].Set(aObjs.GetString(j, "VMObjective.Name"));

						if (aTarget || aRated)
						{
							AlfaRefArray mTypes = Cntx.GetRefArrayValue(aObjs[j].Reference, "MeasureTypes");
							if (mTypes.Count == 0)
							{
								continue;
							}

							AlfaDataSet aMeasures = vmManager.CreateMeasuresDataSet(aObjs[j].Reference, mTypes);
							if (AlfaDataSet.IsNullOrEmpty(aMeasures))
							{
								continue;
							}
							
							for (int k = 0; k < aMeasures.Count; k ++)
							{
								AlfaDataSetRow aMRow = aObjRow.CreateSubRow();
								aMRow.Reference = aMeasures[k].Reference;
								AlfaReference mt = aMeasures.GetReference(k, "IndSubTimeSeries");
								aMRow[means.GetColIndex("Measure")].Set(aMeasures.GetString(k, "Name"));
								aMRow[means.GetColIndex("Unit")].Set(aMeasures.GetString(k, "Unit"));
								for (int m = 0; m < series.Count; m++)
								{
									if (series.GetBool(m, "Visible"))
									{
										AlfaReference rs = series[m].Reference;
										if (aTarget)
										{
										   	string aColName = (new AlfaReference(rs.ClassId, rs.InstanceId, 1)).ToString();
										   aMRow[means.GetColIndex(aColName)].Set(aMeasures.GetReal(k, aColName));
										}
										
										if (aRated)
										{
											string aColName = (new AlfaReference(rs.ClassId, rs.InstanceId, 2)).ToString();
											aMRow[means.GetColIndex(aColName)].Set(aMeasures.GetReal(k, aColName));
										}
									}
								}
							}
						}
					}
				}

				means.IsTree = true;
				means.TreeInfoType = DSTreeInfoType.RowId;
				means.Info.TreeLevel = 3;
				if (aPersNames.Count > 0)
				{
					means.Info.TreeLevel = means.Info.TreeLevel + 1;
				}
				means.ExpandAllRows();

				anObject.DataSet = means;
#endif
			}	
	 		catch(Exception ex)
	 		{
	 			anObject.ErrorState.Set(ex, AppError.Error);
	 		}
		}
	}
}
