/*
 * Lists the risks whose Threat refers to the base object as a report table. It adds readable text
 * for the type of the affected object and for the damage and probability ratings before and after
 * mitigation. OnGetData queries the Risk rows and resolves display images of the referenced
 * objects in batches by class through GetObjectImages. It then turns each row's numeric ratings
 * into semantic values using the indicator types that RiskManager picks for that row's RiskObject.
 * Rows are sorted by object type, object and risk name, and captions are set for nine columns.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class THRT_RisksReport: AlfaExecutable
	{
		/// <summary>
		/// Both managers are created together on the first call that finds risks, and are then
		/// reused by later calls on this handler.
		/// </summary>
		private RiskManager riskMngr;
		private EvaluationManager evMngr;

		public THRT_RisksReport()
		{
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = null;
				
				AlfaSql queryRisk = new AlfaSql("Risk", "Name,Description,Mitigation,RiskObject,Object,Damage,Probability,Mitigation,Damage_M,Probability_M", "Name");
				queryRisk.Where = string.Format("Threat = '{0}'", anObject.BaseReference);
				queryRisk.AutoDSInfo = true;
				AlfaDataSet dsRisks = Cntx.GetDataSet(queryRisk);
				
				// With no matching risks the DataSet stays null, as cleared above.
				if(AlfaDataSet.IsNullOrEmpty(dsRisks)) { return; }				
				
				
				if(riskMngr == null)
				{
					riskMngr = new RiskManager(Cntx);
					evMngr = new EvaluationManager(Cntx);
				}
				
				// References from all rows are collected so that images are fetched with one query
				// per class rather than one per row.
				AlfaRefArray arrObject = dsRisks.GetColumnRefArray("Object");
				System.Collections.Hashtable arrObj = GetObjectImages(arrObject);
				
				dsRisks.AddColumn("ClassName", AlfaValueType.String, false);
				dsRisks.AddColumn("ObjectStr", AlfaValueType.String, false);
				dsRisks.AddColumn("DamageStr", AlfaValueType.String, false);
				dsRisks.AddColumn("ProbabilityStr", AlfaValueType.String, false);
				dsRisks.AddColumn("DamageMStr", AlfaValueType.String, false);
				dsRisks.AddColumn("ProbabilityMStr", AlfaValueType.String, false);
				
				for(int i = 0; i < dsRisks.Count; i++)
				{
					AlfaReference refObj = dsRisks.GetReference(i, "Object");
					if(!refObj.IsEmpty)
					{
						// A reference with no image (an unknown class, a class without image
						// properties, or no row found) gives null here and leaves ObjectStr and
						// ClassName empty.
						AlfaRefImageEx rim = arrObj[refObj] as AlfaRefImageEx;
						if(rim != null)
						{
							dsRisks.PutValue(i, "ObjectStr", rim.Image);
							AlfaClass cls = Cntx.FindClassByName(rim.ClassName);
							if(cls != null)
							{
								// ClassName first gets the class caption and is then replaced by
								// the stereotype caption when the object's stereotype is found in
								// the class.
								dsRisks.PutValue(i, "ClassName", Tr.TranslateMM(cls.Caption));
								
								if(!string.IsNullOrWhiteSpace(rim.Stereotype))
								{
									AlfaStereotype st = cls.Stereotypes.Find(rim.Stereotype);
									if(st != null)
										dsRisks.PutValue(i, "ClassName", Tr.TranslateMM(st.Caption));
								}
							}
						}
					}
					
					AlfaReference refRiskObj = dsRisks.GetReference(i, "RiskObject");
					if(!refRiskObj.IsEmpty)
					{
						AlfaReference refIndDam = AlfaReference.Empty;
						AlfaReference refIndProb = AlfaReference.Empty;
						// This call fills both references; the damage scale is used for Damage and
						// Damage_M, and the probability scale for Probability and Probability_M.
						riskMngr.GetRiskIndicatorTypesForObject(refRiskObj, ref refIndDam, ref refIndProb);
						
						IndicatorType indDam = evMngr.GetIndicatorType(refIndDam);
						IndicatorType indProb = evMngr.GetIndicatorType(refIndProb);
						
						double dVal = dsRisks.GetReal(i, "Damage");
						// double.MinValue marks an empty rating, and such a cell keeps its text
						// column empty.
						if(dVal != double.MinValue)
						{
							string val = indDam.GetSemanticValue(dVal);
							dsRisks.PutValue(i, "DamageStr", val);
						}
						
						dVal = dsRisks.GetReal(i, "Damage_M");
						if(dVal != double.MinValue)
						{
							string val = indDam.GetSemanticValue(dVal);
							dsRisks.PutValue(i, "DamageMStr", val);
						}
						
						dVal = dsRisks.GetReal(i, "Probability");
						if(dVal != double.MinValue)
						{
							string val = indProb.GetSemanticValue(dVal);
							dsRisks.PutValue(i, "ProbabilityStr", val);
						}
						
						dVal = dsRisks.GetReal(i, "Probability_M");
						if(dVal != double.MinValue)
						{
							string val = indProb.GetSemanticValue(dVal);
							dsRisks.PutValue(i, "ProbabilityMStr", val);
						}
					}
				}
				
				// The sort keys are the text columns filled above, so rows without a resolved
				// object sort by their empty ClassName and ObjectStr.
				dsRisks.SortColumns.Set(new AlfaStrArray("ClassName,ObjectStr,Name", ','));
				dsRisks.Sort();
				
				dsRisks.Info = new AlfaDataSetInfo();
	
				dsRisks.Info.CreateColInfo(SolTr.Translate("Risk Object Type"), dsRisks.GetColIndex("ClassName"));
				dsRisks.Info.CreateColInfo(SolTr.Translate("Risk Object"), dsRisks.GetColIndex("ObjectStr"));
				dsRisks.Info.CreateColInfo(SolTr.Translate("Risk"), dsRisks.GetColIndex("Name"));
				dsRisks.Info.CreateColInfo(SolTr.Translate("Description"), dsRisks.GetColIndex("Description"));
				dsRisks.Info.CreateColInfo(SolTr.Translate("Risk Damage Potential"), dsRisks.GetColIndex("DamageStr"));
				dsRisks.Info.CreateColInfo(SolTr.Translate("Risk Probability"), dsRisks.GetColIndex("ProbabilityStr"));
				dsRisks.Info.CreateColInfo(SolTr.Translate("Suggested Mitigation Actions"), dsRisks.GetColIndex("Mitigation"));
				dsRisks.Info.CreateColInfo(SolTr.Translate("Risk Mitigated Damage Potential "), dsRisks.GetColIndex("DamageMStr"));
				dsRisks.Info.CreateColInfo(SolTr.Translate("Risk Mitigated Probability"), dsRisks.GetColIndex("ProbabilityMStr"));
				
				anObject.DataSet = dsRisks;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		
		/// <summary>
		/// Returns a table from object reference to an AlfaRefImageEx that carries the image text,
		/// class name and stereotype name.
		/// </summary>
		private System.Collections.Hashtable GetObjectImages(AlfaRefArray refs)
		{
			System.Collections.Hashtable objImages = new System.Collections.Hashtable();
			// Duplicates are removed so each object appears only once in the IN lists built below.
			refs.RemoveDuplications();
			while(true)
			{
				AlfaRefArray arr = new AlfaRefArray();
				// Each pass takes the group that SortReferencesByClass puts in arr, together with
				// the class id it returns; the loop stops once a pass yields an empty group.
				int id = AlfaRefArray.SortReferencesByClass(refs, arr);
				if(arr.Count == 0)
				{
					break;
				}
				
				AlfaClass cls = Cntx.FindClassById(id);
				// Objects of an unknown class, or of a class without image properties, get no
				// entry in the table.
				if(cls == null)
				{
					continue;
				}
				
				string sImgProp = Cntx.ModelSource.Solution.GetClassImageProperties(cls.Name);
				if(string.IsNullOrWhiteSpace(sImgProp))
				{
					continue;
				}
				
				AlfaSql q = new AlfaSql(cls.Name, sImgProp, "");
				q.Where = "REFSTR IN " + arr.ToString_AQL();
				AlfaDataSet ds = Cntx.GetDataSet(q);
				if(AlfaDataSet.IsNullOrEmpty(ds))
				{
					continue;
				}
				
				for(int i = 0; i < ds.Count; i++)
				{
					AlfaRefImage rImg = ds.GetRefImage(i, " ", true);
					AlfaRefImageEx objImg = new AlfaRefImageEx(rImg);
					objImg.ClassName = cls.Name;
					try
					{
						// A Stereotype of -1 means none; any exception while looking up the name
						// is ignored, so the image is still stored, just without a stereotype.
						if(ds[i].Stereotype != -1)
						{
							objImg.Stereotype = cls.Stereotypes[ds[i].Stereotype].Name;
						}
					}
					catch{}
					// Entries are keyed by reference, which matches the lookup with refObj in
					// OnGetData.
					objImages[rImg.Reference] = objImg;
				}
			}
			
			return objImages;
		}
		
		
	}
}
