/*
 * Builds a per-template charge-back grid for next year, one row for each service contract template
 * linked through ServiceContractContribution rows to the objects from GetObjects. Each row carries
 * the summed usage of that template's active contracts and their contribution-weighted total
 * price. GetObjects is virtual so subclasses choose the object set; by default it is the base
 * reference plus, for an ICTObject, the objects ICTObjectManager returns.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectChargeBackReport : AlfaExecutable
    {
        public ObjectChargeBackReport()
            : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                string muTitle = Cntx.CustomUnitManager.MonetaryUnit;
                int year = DateTime.Today.Year + 1;

                AlfaDataSet reportDs = Cntx.CreateDataSet("", "");
                reportDs.AddColumn("Template", AlfaValueType.String, false);
                reportDs.AddColumn("Usage",AlfaValueType.Integer,false) ;
                reportDs.AddColumn("TotalPrice",AlfaValueType.Real,false) ;

            
                string valueTitle2 = SolTr.Translate("Total Price") + " (" + muTitle + ")";
                reportDs.Info = new AlfaDataSetInfo();
                reportDs.Info.CreateColInfo(SolTr.Translate("Service Contract Template"), 0, 70);
                reportDs.Info.CreateColInfo(SolTr.Translate("Usage"), 1, 8);
                reportDs.Info.CreateColInfo(valueTitle2, 2, 20);
                
                ((PageableDataSetBasedPO)anObject).DataSet = reportDs;
                AlfaRefArray allRefs = this.GetObjects(anObject.BaseReference);
				// With no objects the method returns before the total-sum row is added.
				if(allRefs.Count == 0)
					return;
				
				AlfaSql sql = new AlfaSql("ServiceContractContribution", "Template,Contribution");
				sql.Where = "Object CONTAINSOR " + allRefs.ToSqlString();
				AlfaDataSet contDs = Cntx.GetDataSet(sql);
				//Get All related templates from service contract contributions
				AlfaDataSet contDs2 = null;
			
				AlfaRefArray sctRefs = contDs.GetColumnRefArray("Template");
				sctRefs.RemoveDuplications();
				AlfaDataSet sctDs = Cntx.GetDataSet(sctRefs, "Name,BasePrice,UsagePrice,OneTimeFee", "Name");
				// Without linked templates the grid gets only the total-sum row.
				if(sctDs.Count > 0 ) //THERE ARE SCT CONNECTIONS
				{
					sql = new AlfaSql("ServiceContract", "Template,OrgaUnit,StartDate,Usage,FirstTimeUsage", ""); 
					sql.Where = "(AND Template CONTAINSOR " + sctRefs.ToSqlString() + " Active = 1)";
					contDs2 = Cntx.GetDataSet(sql);
					
					for(int i = 0; i < sctDs.Count; i++)
					{
						AlfaReference templateRef = sctDs[i].Reference;
						int sctRowIndex = i;
						AlfaDataSetRowArray sctRows = contDs.FindRowsByValue("Template", templateRef);
						AlfaDataSetRowArray ssRows = contDs2.FindRowsByValue("Template", templateRef);
						int totUsage = 0;
						double totalPrice = 0;
						for(int k = 0; k < ssRows.Count; k++)
						{
							int index = contDs2.Rows.IndexOfObject(ssRows[k]);
							if(index != -1)
							{
								// A missing usage (Int32.MinValue) or a negative value counts as
								// zero toward totUsage.
								int usage = contDs2.GetInt(index, "Usage");
								if(usage == Int32.MinValue || usage <0)
									usage = 0;
								int firstTimeUsage = 0;
								firstTimeUsage = usage;
							
								// Double.MinValue from GetTotalPrice means no price and is left
								// out of the total.
								double price = ServiceContractManager.GetTotalPrice(contDs2, index, sctDs, sctRowIndex, year);
								if(price != Double.MinValue)
									totalPrice += price;
								
								totUsage += firstTimeUsage;
							}
						}	
						
						double sum = 0;
						int colIndex = contDs.Columns.IndexOf("Contribution");
						for(int k = 0; k < sctRows.Count; k++)
						{
							double cont = sctRows[k].GetReal(colIndex);
							if(cont != Double.MinValue)
								sum += (totalPrice * cont)/ 100.0;
						}
						// Rows are keyed by the template reference and filled by column name
						// rather than position.
						AlfaDataSetRow sum2Row = reportDs.AddEmptyRow(templateRef);
						string str = sctDs.GetString(sctRowIndex, "Name");
						sum2Row[reportDs.Columns.IndexOf("Template")].Set(str);
						sum2Row[reportDs.Columns.IndexOf("Usage")].Set(totUsage);
						sum2Row[reportDs.Columns.IndexOf("TotalPrice")].Set(sum);
					}
				}
				// Appended after all template rows, so the total covers each of them.
				ServiceContractManager.AddTotalSumRow(reportDs);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
        /// <summary>
        /// Default object set: the base reference itself, extended by ICTObjectManager's objects
        /// only when the base is an ICTObject.
        /// </summary>
        public virtual AlfaRefArray GetObjects(AlfaReference aBaseReference)
        {
			AlfaRefArray allRefs = new AlfaRefArray(aBaseReference);
			if(Cntx.GetClassName(aBaseReference) == "ICTObject")
			{
				AlfaRefArray allObjs = ICTObjectManager.GetObjects(Cntx, aBaseReference);
				allRefs.Add(allObjs);
			}
			return allRefs;
        }
    }
}
