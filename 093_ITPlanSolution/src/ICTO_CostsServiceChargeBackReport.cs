/*
 * Builds a five-row report for next year that sets costs against service charge back for the base
 * object and, when it is an ICTObject, the objects ICTObjectManager returns for it. First it sums
 * the charge back. For each service contract template linked through ServiceContractContribution
 * rows, it takes the total price of that template's active service contracts and scales it by each
 * contribution percentage. It then reads committed monetary values for the same year through
 * MonetaryManager, and the report lists both cost sums, the charge back, a blank row and a bold
 * Flow row.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ICTO_CostsServiceChargeBackReport : AlfaExecutable
	{
		public ICTO_CostsServiceChargeBackReport()
		{
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				string muTitle = Cntx.CustomUnitManager.MonetaryUnit;
				// Only the year after the current one is evaluated, both for contract prices and
				// for the monetary range below.
				int year = DateTime.Today.Year + 1;
				//Calculate service charge back first
				AlfaRefArray allRefs = new AlfaRefArray(anObject.BaseReference);
				// allRefs always starts with the base reference; related ICT objects are appended
				// only for an ICTObject base.
				if(Cntx.GetClassName(anObject.BaseReference) == "ICTObject")
				{
					AlfaRefArray allObjs = ICTObjectManager.GetObjects(Cntx, anObject.BaseReference);
					allRefs.Add(allObjs);
				}
				
				AlfaSql sql = new AlfaSql("ServiceContractContribution", "Template,Contribution");
				sql.Where = "Object CONTAINSOR " + allRefs.ToSqlString();
				AlfaDataSet contDs = Cntx.GetDataSet(sql);
				//Get All related templates from service contract contributions
				AlfaDataSet contDs2 = null;
			
				// Several contributions can name the same template, so duplicates are removed
				// before the templates are read, sorted by Name.
				AlfaRefArray sctRefs = contDs.GetColumnRefArray("Template");
				sctRefs.RemoveDuplications();
				AlfaDataSet sctDs = Cntx.GetDataSet(sctRefs, "Name,BasePrice,UsagePrice,OneTimeFee", "Name");
				// Contracts are queried only when templates exist; with none the loop below runs
				// zero times, so contDs2 is never read while null.
				if(sctDs.Count > 0)
				{
					sql = new AlfaSql("ServiceContract", "Template,OrgaUnit,StartDate,Usage,FirstTimeUsage", ""); 
					sql.Where = "(AND Template CONTAINSOR " + sctRefs.ToSqlString() + " Active = 1)";
					contDs2 = Cntx.GetDataSet(sql);
				}

				double baseChargeBackSum = 0;
				
				for(int i = 0; i < sctDs.Count; i++)
				{
					AlfaReference templateRef = sctDs[i].Reference;
					int sctRowIndex = i;
					AlfaDataSetRowArray sctRows = contDs.FindRowsByValue("Template", templateRef);
					// sctRows are this template's contribution rows; ssRows are the active
					// contracts using it.
					AlfaDataSetRowArray ssRows = contDs2.FindRowsByValue("Template", templateRef);
					double totalPrice = 0;
					for(int k = 0; k < ssRows.Count; k++)
					{
						// GetTotalPrice works on a row index, so the position of each matched
						// contract row is looked up first.
						int index = contDs2.Rows.IndexOfObject(ssRows[k]);
						if(index != -1)
						{
							double price = ServiceContractManager.GetTotalPrice(contDs2, index, sctDs, sctRowIndex, year);
							// Double.MinValue marks a missing price and is skipped rather than
							// added.
							if(price != Double.MinValue)
								totalPrice += price;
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
					baseChargeBackSum += sum;
				}
				
				//Calculate Investment and Operation cost
				MonetaryManager calculator = new MonetaryManager(Cntx);
				calculator.Objects.Set(allRefs);
				calculator.StartYear = year;
				calculator.EndYear = year;
				calculator.MonetaryCodeIds.Set("Commited");
				AlfaDataSet costs = calculator.ReadValues();
				
				RefHashArray projRefs = new RefHashArray();
				RefHashArray nonProjRefs = new RefHashArray();
				int projId = Cntx.GetClassId("Project");
				// Projects are split from the other references: investment costs are summed only
				// over projects, maintenance costs only over everything else.
				AlfaRefArray projectRefs = allRefs.GetArrayIfClass(projId, true);
				allRefs.RemoveIfClass(projId, true);
				nonProjRefs.Adjoin(allRefs);
				projRefs.Adjoin(projectRefs);
				
				// Both type configurations are read for the Project class, even though maintenance
				// is summed over non-project objects.
				MonetaryTypeConfig invConfig = calculator.GetInvestmentCostTypes("Project");
				MonetaryTypeConfig maintConfig = calculator.GetMaintenanceCostTypes("Project");
				
				double invSum = calculator.GetMonetaryTypesSum(costs, invConfig.GetAllTypeReferences(), projRefs);
				double maintSum = calculator.GetMonetaryTypesSum(costs, maintConfig.GetAllTypeReferences(), nonProjRefs);
				
				//Build the report
				AlfaDataSet reportDs = Cntx.CreateDataSet("","");
				reportDs.AddColumn("Name", AlfaValueType.String, false);
				reportDs.AddColumn("Value",AlfaValueType.Real,false) ;
				AlfaDataSetRow invRow = reportDs.AddEmptyRow();
				invRow[0].Set(SolTr.Translate("Investment Costs"));
				invRow[1].Set(invSum);
				AlfaDataSetRow maintRow = reportDs.AddEmptyRow();
				maintRow[0].Set(SolTr.Translate("Operating Costs"));
				maintRow[1].Set(maintSum);
				AlfaDataSetRow chardDackRow = reportDs.AddEmptyRow();
				chardDackRow[0].Set(SolTr.Translate("Service Charge Back"));
				chardDackRow[1].Set(baseChargeBackSum);
				
				// Empty row separates the three sums from the Flow row.
				reportDs.AddEmptyRow();
				
				// Positive when charge back exceeds costs: charge back 700 against 300 investment
				// and 250 operating gives 150; a negative value means costs are not covered.
				double deficit = baseChargeBackSum - (invSum + maintSum);
				AlfaDataSetRow flowRow = reportDs.AddEmptyRow();
				flowRow.RowInfo = new AlfaDataSetRowInfo(reportDs.GetFont(DSStyle.BoldFont));
				flowRow[0].Set(SolTr.Translate("Flow"));
				flowRow[1].Set(deficit);
				
				// The value header carries the configured monetary unit.
				string valueTitle = SolTr.Translate("Value") + " (" + muTitle + ")";
				reportDs.Info = new AlfaDataSetInfo();
				reportDs.Info.CreateColInfo(SolTr.Translate("Name"), 0, 70);
				reportDs.Info.CreateColInfo(valueTitle, 1, 20);
				
				((PageableDataSetBasedPO)anObject).DataSet = reportDs;
			}
			catch (Exception ex)
			{
				// Any failure is reported through the presentation object, leaving its data set
				// unassigned.
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
