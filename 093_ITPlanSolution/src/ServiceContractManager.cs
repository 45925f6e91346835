using AlfaCore;
using System;
using System.Text;
using QuanoLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Manage the new commercializable service catalog.
    /// </summary>
    public class ServiceContractManager
    {
        /// <summary>
        /// Create a Service Contract offering the Service Contract Template to
        /// an organization. The Service Becomes Active
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aTemplate"></param>
        /// <param name="anOrgaRef"></param>
        /// <param name="aContractRef"></param>
        public static void CreateServiceContract(IAlfaContext aCntx, AlfaReference aTemplate, AlfaReference anOrgaRef, AlfaReference aContractRef)
        {
            // Relations
            aCntx.AddRelation(aContractRef, "Template", aTemplate);

            // OrgaUnit
            aCntx.AddRelation(aContractRef, "OrgaUnit", anOrgaRef);

            // StartDate
            aCntx.PutValue(aContractRef, "StartDate", DateTime.Now);

            // EndDate
            aCntx.PutValue(aContractRef, "EndDate", DateTime.MaxValue);

            // Active
            aCntx.PutValue(aContractRef, "Active", true);            
        }

        /// <summary>
        /// Create the object contribution based on the service contract defaults;
        /// it expects a transaction is opened already
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aTemplate"></param>
        /// <param name="anObjRef"></param>
        public static void CreateSCTContributionObject(IAlfaContext aCntx, AlfaReference aTemplate, AlfaReference anObjRef)
        {
            // Create the contribution
            AlfaInstance aSCOInst = aCntx.CreateInstance("ServiceContractContribution");
            // Relations
            aCntx.AddRelation(aSCOInst.Reference, "Template", aTemplate);
            aCntx.AddRelation(aSCOInst.Reference, "Object", anObjRef);
            return;
        }

        /// <summary>
        /// Delete the imported object contribution based on the service contract defaults;
        /// it expects a transaction is opened already
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="scoRef"></param>
        public static void DeleteSCTContributionObject(IAlfaContext aCntx, AlfaReference scoRef)
        {
            aCntx.DeleteInstance(scoRef);
        }

        /// <summary>
        /// Create the object contributions based on the service contract defaults
        /// </summary>
        public static AlfaDataSet CreateSCTContributionDataSet(IAlfaContext aCntx, AlfaReference aTemplate)
        {
            AlfaSql sql = new AlfaSql("ServiceContractContribution", "Object,Contribution", "");
            // The template reference is matched with Contains on its text form.
            string sWhere = "Template Contains '" + aTemplate.ToString() + "'";
            sql.Where = sWhere;
            AlfaDataSet aOriginalDs = aCntx.GetDataSet(sql);

            // Get the object names
            AlfaRefArray aSCORefs = aOriginalDs.GetColumnRefArray("Object");
            // Loads the names of the contributed objects so each row can show a readable label.
            AlfaDataSet aObjectsDs = aCntx.GetDataSet(aSCORefs, "Name,Version", "Name,Version");

            // Create the new dataset with object names
            AlfaDataSet aNewDs = aCntx.CreateDataSet("", "");
            aNewDs.AddColumn("Name", AlfaValueType.Text, true);
            aNewDs.AddColumn("Contribution", AlfaValueType.Real, false);
            aNewDs.AddColumn("SCO", AlfaValueType.Reference, false);

            for (int i=0; i<aOriginalDs.Count; i++)
            {
                AlfaDataSetRow aRow = aNewDs.AddEmptyRow();

                AlfaReference aObjRef = aOriginalDs.GetReference(i, "Object");
                int foundIndex = aObjectsDs.Rows.IndexOf(aObjRef);
                // This is the label used when the contributed object is not among the loaded
                // objects.
                string strValue = SolTr.Translate("Unknown object");

                // The row reference starts as the contribution and is replaced by the object
                // reference when the object is found. The SCO column always keeps the
                // contribution.
                aRow.Reference = aOriginalDs[i].Reference;

                if (foundIndex != -1)
                { 
                    strValue = aObjectsDs.GetRefImage(foundIndex, " ").Image;
                    aRow.Reference = aObjectsDs[foundIndex].Reference;
                }
                
                aNewDs.PutValue(aNewDs.Count - 1, "Name", strValue);
                aNewDs.PutValue(aNewDs.Count - 1, "Contribution", aOriginalDs.GetValue(i, "Contribution"));
                aNewDs.PutValue(aNewDs.Count - 1, "SCO", aOriginalDs[i].Reference.ToString());
            }

            aNewDs.Info = new AlfaDataSetInfo();
            // Only columns 0 and 1 get display info, so the SCO column carries data for
            // UpdateSCTContribution without being shown.
            aNewDs.Info.CreateColInfo(SolTr.Translate("Name"), 0, 80);
            aNewDs.Info.CreateColInfo(SolTr.Translate("Contribution"), 1, 10);

            return aNewDs;
        }

        public static void UpdateSCTContribution(IAlfaContext aCntx, AlfaDataSet ds)
        {
            if (ds.Count == 0)
                return; 

            for (int i = 0; i < ds.Count; i++)
            { 
                AlfaValue aContrib = ds.GetValue(i, "Contribution");

                // The SCO column holds the contribution reference written by
                // CreateSCTContributionDataSet. Each row becomes a separate update command.
                AlfaReference aSCORef = ds.GetReference(i, "SCO");
                AlfaObjectUpdateSql sqlSCO = new AlfaObjectUpdateSql("ServiceContractContribution", aSCORef);
                sqlSCO.Update = "Contribution = " + aContrib.ToString();
                aCntx.ModelSource.ExecuteCommandSql(sqlSCO);
            }
        }

        /// <summary>
        /// Gets the original Template concept price
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="scRef"></param>
        /// <returns></returns>
        public static double CalculateYearSC(IAlfaContext aCntx, AlfaReference scRef, int iYear)
		{	
			// double.MinValue means the contract or its template could not be loaded. Callers must
			// check for it before doing arithmetic.
			AlfaInstance scInst = aCntx.GetInstance(scRef);
			if (scInst == null)
				return double.MinValue;
			
			// Template
			AlfaReference aTemplRef = aCntx.GetRefValue(scInst, "Template");			
			if (aTemplRef.IsEmpty)
				return double.MinValue;
			AlfaInstance templInst = aCntx.GetInstance(aTemplRef);
			if( templInst == null)
				return double.MinValue;

			// Base
			double dBase = aCntx.GetRealValue(templInst, "BasePrice");
			// double.MinValue is read as "no price set" and counts as zero.
			if (dBase == double.MinValue)
				dBase = 0;			

			// Usage
			double dUsage = aCntx.GetRealValue(templInst, "UsagePrice");
			if (dUsage == double.MinValue)
				dUsage = 0;

			// One Time
			double dOneTime = aCntx.GetRealValue(templInst, "OneTimeFee");
			if (dOneTime == double.MinValue)
				dOneTime = 0;

			// Add quantity from template
			int iUsage = aCntx.GetIntValue(scInst, "Usage");
			// Unset or negative quantities count as zero.
			if (iUsage == int.MinValue || iUsage < 0)
				iUsage = 0;

			// Add extra One Time Fees		
			int iOneTime = aCntx.GetIntValue(scInst, "FirstTimeUsage");
			if (iOneTime == int.MinValue || iOneTime < 0)
				iOneTime = 0;	

			// For example, base 100, one-time fee 50 times 2, and usage price 10 times 3 gives 100
			// + 100 + 30 = 230.
			return dBase + dOneTime * iOneTime + dUsage * iUsage;
		}

		/// <summary>
		/// Get all ServiceContracts for the selected orgaunit, properly sorted and formatted
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="orgaRefs"></param>
		/// <param name="iYear"></param>
		/// <param name="bOrgaUnitInName"></param>
		/// <returns></returns>
		public static AlfaDataSet GetServiceContracts(IAlfaContext aCntx, AlfaRefArray orgaRefs, 
            int iYear, bool bOrgaUnitInName)
		{
			// Presentation columns
			AlfaDataSet dsRes = aCntx.CreateDataSet("", "");
			dsRes.AddColumn("Name", AlfaValueType.Text, true);
            dsRes.AddColumn("StartDate", AlfaValueType.Date, false);
			// The OrgaUnit column exists only when the organization is not appended to the name.
			// Its display index 2 keeps StartDate at index 1.
			if (!bOrgaUnitInName)
				dsRes.AddColumn("OrgaUnit", AlfaValueType.Text, false);
			
			dsRes.Info = new AlfaDataSetInfo();
			dsRes.Info.CreateColInfo(SolTr.Translate("Name"), 0, 60);
			if (!bOrgaUnitInName)
				dsRes.Info.CreateColInfo(SolTr.Translate("Organization"), 2, 30);
			dsRes.Info.CreateColInfo(SolTr.Translate("Start Date"), 1, 14);

			// With no organizations the caller still gets the empty presentation with all its
			// columns.
			if (orgaRefs.Count == 0)
				return dsRes;

			// Get the Service Contracts
			AlfaSql sql = new AlfaSql("ServiceContract", "Template,OrgaUnit,ID,StartDate", "");
            // Both conditions apply: the contract belongs to one of the organizations and it is
            // active.
            string sWhere = "(AND " +
                "OrgaUnit CONTAINSOR " + orgaRefs.ToSqlString() +
                " Active = 1" +
                ")";
			sql.Where = sWhere;
			AlfaDataSet dsSC = aCntx.GetDataSet(sql);

			// Get the Template data and Organization names
			AlfaRefArray templRefs = dsSC.GetColumnRefArray("Template");
			// Duplicates are removed so that each template is loaded once.
			templRefs.RemoveDuplications();
			AlfaDataSet aTemplDs = aCntx.GetDataSet(templRefs, "Name,BasePrice,UsagePrice,OneTimeFee", "");
            AlfaDataSet aOrgaDs = aCntx.GetDataSet(orgaRefs, "Name,ShortName", "");

			for (int i = 0; i<dsSC.Count; i++)
			{
				AlfaReference scRef = dsSC[i].Reference;
				// Template of contract
				AlfaReference templRef = dsSC.GetReference(i, "Template");				
				// OrgaUnit of contract
				AlfaReference aOrgRef = dsSC.GetReference(i, "OrgaUnit");

				// Calculate its org name
				int foundIndex = aOrgaDs.Rows.IndexOf(aOrgRef);
				string orgName = "";
				if (foundIndex != -1)
				{
                    // The short name is preferred and the full name is the fallback. An
                    // organization outside the loaded set leaves the name empty.
                    orgName = aOrgaDs.GetString(foundIndex, "ShortName");
                    if (orgName == "")
						orgName = aOrgaDs.GetString(foundIndex, "Name");
				}

				dsRes.AddEmptyRow(scRef);

				// Find Template data and make final name				
				int index = aTemplDs.Rows.IndexOf(templRef);
				string strTemplate = "";
				if (index != -1)
				{
					strTemplate = aTemplDs.GetString(index, "Name");										
				}
				// The organization is appended as " (name)" only when a name was found.
				if (bOrgaUnitInName)
				{
					if (orgName != "")
						strTemplate += " (" + orgName + ")";
				}
				else
				{
					dsRes.PutValue(dsRes.Count-1, "OrgaUnit", orgName);
				}

				dsRes.PutValue(dsRes.Count-1, "Name", strTemplate);
				dsRes.PutValue(dsRes.Count-1, "StartDate", dsSC.GetValue(i, "StartDate"));
			}

			dsRes.Sort();
			return dsRes;
		}
        
        /// <summary>
        /// Create the SCOwnerChargeBack (Service Contract Owners Charge Back) DataSet
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="orgaRefs"></param>
        /// <param name="iYear"></param>
        /// <returns></returns>
        public static AlfaDataSet GetSCOwnerChargeBack(IAlfaContext aCntx, AlfaRefArray orgaRefs, int iYear)
        {
            // Presentation columns
            AlfaDataSet dsRes = aCntx.CreateDataSet("", "");
            dsRes.AddColumn("TotalPrice", AlfaValueType.Real, false);

            if (orgaRefs.Count == 0)
                return dsRes;

            AlfaRefArray allObjects = new AlfaRefArray();
            // Get all objects in those Owners
            AlfaSql currObjsByOwnerSql = new AlfaSql("ICTObject", "Owner");
            // Collects the objects owned by the selected organizations. Without any such objects
            // there is nothing to charge back.
            string sWhere = "Owner CONTAINSOR " + orgaRefs.ToSqlString();
            currObjsByOwnerSql.Where = sWhere;
            AlfaDataSet dsCurrObjsByOwner = aCntx.GetDataSet(currObjsByOwnerSql);
            if (dsCurrObjsByOwner.Count == 0)
                return dsRes;
            
            // First of all the Scenario instances
            AlfaRefArray scenObjRefs = dsCurrObjsByOwner.GetRowsReferences();
            // Then get the Scenarios of all those objects            
            allObjects = ICTObjectManager.GetObjects(aCntx, scenObjRefs);
            
            // Now merge both lists in a single one
            allObjects.Add(scenObjRefs);
            
            // Now collect all the Contributions of those Objects (in whatever ServiceContract)
            currObjsByOwnerSql = new AlfaSql("ServiceContractContribution", "Template,Contribution");
            // The query covers both the owned objects and the objects returned by GetObjects for
            // them.
            sWhere = "Object CONTAINSOR " + allObjects.ToSqlString();
            currObjsByOwnerSql.Where = sWhere;
            AlfaDataSet dsSCObjs = aCntx.GetDataSet(currObjsByOwnerSql);

            // Calculate all the Templates for those ServiceContracts
            AlfaDataSet aTemplDs = null;
            AlfaRefArray templRefs = dsSCObjs.GetColumnRefArray("Template");
            // Remove the duplicated TEMPLATE REFERENCE!
            templRefs.RemoveDuplications();
            AlfaDataSet aTemplDsAll = aCntx.GetDataSet(templRefs, "Name,BasePrice,UsagePrice,OneTimeFee", "Name");
            
            // With no templates, aTemplDs stays null and the method returns the empty result.
            if ( aTemplDsAll.Count > 0 )
            {
                // NOW, We only can calculate for Service Contracts which 
                // has "one" of that templates

                // All service contracts on those Owners
                currObjsByOwnerSql = new AlfaSql("ServiceContract", "Template,OrgaUnit,StartDate,Usage,FirstTimeUsage", "");
                // This selects all active contracts that use one of these templates, for any
                // organization unit, not only the selected ones.
                sWhere = "(AND Template CONTAINSOR " + templRefs.ToSqlString() + " Active = 1)";
                currObjsByOwnerSql.Where = sWhere;
                aTemplDs = aCntx.GetDataSet(currObjsByOwnerSql);
            }
            
            // Add all the Service Contracts
            if (aTemplDs == null || aTemplDs.Count == 0)
                return dsRes;
            
            for (int i=0; i<aTemplDs.Count; i++)
            {
                int iRowIndex = i;
                
                // Total for all organizations (today's date... without regard of current year info)
                // Reference
                AlfaReference scRef = aTemplDs[i].Reference;
                AlfaReference templRef = aTemplDs.GetReference(i, "Template");

                // Calculate its template and price                
                int foundIndex = aTemplDsAll.Rows.IndexOf(templRef);

                // Find the contributions of this template
                AlfaDataSetRowArray aSCORows = dsSCObjs.FindRowsByValue("Template", templRef);
                double dTotalPrice = 0.0;
                double dPrice = GetTotalPrice(aTemplDs, iRowIndex, aTemplDsAll, foundIndex, iYear);
                // An unpriceable contract contributes zero instead of the double.MinValue marker.
                if (dPrice != double.MinValue)
                {
                    dTotalPrice = dPrice;
                }

                double dChargeBack = 0;
                int contribIndex = dsSCObjs.Columns.IndexOf("Contribution");
                for (int j = 0; j< aSCORows.Count; j++)
                {
                    double dContrib = aSCORows[j].GetReal(contribIndex);
                    if (dContrib == double.MinValue)
                        continue;

                    // Contribution is a percentage of the contract price. For example, a price of
                    // 200 with contributions of 25 and 10 gives 50 + 20 = 70. Unset contributions
                    // are skipped.
                    dChargeBack += ((dTotalPrice * dContrib) / 100.0);
                }

                // There is one row per contract, keyed by the contract reference.
                AlfaDataSetRow aRow = dsRes.AddEmptyRow(scRef);                
                aRow[dsRes.Columns.IndexOf("TotalPrice")].Set(dChargeBack);
            }

            return dsRes;
        
        }

        /// <summary>
        /// Add the Service Contract Owner Charge back row and then the remaining costs at the
        /// end of the DS
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="ds"></param>
        /// <param name="orgaRefs"></param>
        /// <param name="iYear"></param>
		public static void AddTotalSumAndOwnerChargeBackRows(IAlfaContext aCntx, AlfaDataSet ds, AlfaRefArray orgaRefs, int iYear)
		{
            // Get the Total Sum Value
            double dTotalSum = GetTotalSumValue(ds);

            // Add the Total Sum File (if any prices, ofcourse
            AddTotalSumRow(ds);

            // The sum is taken before AddTotalSumRow appends its total row, so the total is not
            // counted twice. Charge-back rows are added only when there are positive prices.
            if (dTotalSum > 0)
            {
                double dTotalOwnerChargeBack = GetTotalSumValue(GetSCOwnerChargeBack(aCntx, orgaRefs, iYear));

                if (dTotalOwnerChargeBack > 0)
                {
		            // Blank rows separate the blocks visually.
		            ds.AddEmptyRow();
                    
                    // Service Contract Owners Charge Back Total
                    AlfaDataSetRow aRow = ds.AddEmptyRow();
                    aRow.RowInfo = new AlfaDataSetRowInfo(ds.GetFont(DSStyle.BoldFont));
                    // The label goes into the OrgaUnit column, so ds needs that column for the
                    // label to appear.
                    ds.SetValue(aRow, "OrgaUnit", SolTr.Translate("Owners Charge Back"));
                    ds.SetValue(aRow, "TotalPrice", dTotalOwnerChargeBack);

                    ds.AddEmptyRow();
                    // CostCenter Total
                    aRow = ds.AddEmptyRow();
                    aRow.RowInfo = new AlfaDataSetRowInfo(ds.GetFont(DSStyle.BoldFont));
                    // This is the remaining cost. For example, 1000 total minus 70 charged back
                    // gives 930.
                    ds.SetValue(aRow, "TotalPrice", dTotalSum - dTotalOwnerChargeBack);
                }
            }
        }

        /// <summary>
        /// Get all service contract price for a year
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="orgaRefs"></param>
        /// <param name="iYear"></param>
        /// <returns></returns>
		public static AlfaDataSet GetServiceContractsTotalPrices(IAlfaContext aCntx, AlfaRefArray orgaRefs, int iYear)
		{
			// Presentation columns
            AlfaDataSet dsRes = aCntx.CreateDataSet("", "");
            dsRes.AddColumn("TotalPrice", AlfaValueType.Real, false);

			if (orgaRefs.Count == 0)
				return dsRes;

			// Get the Service Contracts
			AlfaSql sql = new AlfaSql("ServiceContract", "Template,OrgaUnit,StartDate,Usage,FirstTimeUsage", "");
            string sWhere = "(AND " +
                "OrgaUnit CONTAINSOR " + orgaRefs.ToSqlString() +
                " Active = 1" +
                ")";
			sql.Where = sWhere;
			AlfaDataSet dsSC = aCntx.GetDataSet(sql);

			// Get the Template data
			AlfaRefArray templRefs = dsSC.GetColumnRefArray("Template");
			templRefs.RemoveDuplications();
			AlfaDataSet aTemplDs = aCntx.GetDataSet(templRefs, "Name,BasePrice,UsagePrice,OneTimeFee", "");

			for (int i = 0; i < dsSC.Count; i++)
			{
                AlfaReference scRef = dsSC[i].Reference;
                
                // Total for all organizations (today's date... without regard of current year info)
				// Reference
                AlfaReference templRef = dsSC.GetReference(i, "Template");

                // Calculate its template and price				
				int foundIndex = aTemplDs.Rows.IndexOf(templRef);
				
				// Contracts whose template was not loaded get no row at all.
				if (foundIndex != -1)
				{
					double dPrice = GetTotalPrice(dsSC, i, aTemplDs, foundIndex, iYear);										

					AlfaDataSetRow aRow = dsRes.AddEmptyRow(scRef);
                    aRow[dsRes.Columns.IndexOf("TotalPrice")].Set(dPrice);
				}
			}

			return dsRes;
		}

		/// <summary>
		/// Create the presentation of the service contracts total prices
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="orgaRefs"></param>
		/// <param name="iYear"></param>
		/// <returns></returns>
		public static AlfaDataSet CreateSCTotalPricesPresentation(IAlfaContext aCntx, AlfaRefArray orgaRefs, int iYear)
		{
			// The monetary unit appears only in the price column header.
			string sCurrency = aCntx.CustomUnitManager.MonetaryUnit;
			
			AlfaDataSet dsRes = aCntx.CreateDataSet("", "");
			dsRes.AddColumn("OrgaUnit", AlfaValueType.Text, true);
			dsRes.AddColumn("Name", AlfaValueType.Text, false);
            dsRes.AddColumn("StartDate", AlfaValueType.Date, false);
            dsRes.AddColumn("Usage", AlfaValueType.Integer, false);
            dsRes.AddColumn("TotalPrice", AlfaValueType.Real, false);

            string sPriceCol = SolTr.Translate("Total Price") + " (" + sCurrency + ")";

            dsRes.Info = new AlfaDataSetInfo();
            dsRes.Info.CreateColInfo(SolTr.Translate("Organization"), 0, 50);
            dsRes.Info.CreateColInfo(SolTr.Translate("Name"), 1, 30);
            dsRes.Info.CreateColInfo(SolTr.Translate("Start Date"), 2, 14);
            dsRes.Info.CreateColInfo(SolTr.Translate("Usage"), 3, 8);			
			// The display indices 0 to 4 follow the order in which the columns were added above.
			dsRes.Info.CreateColInfo(sPriceCol, 4, 14);
			
			if (orgaRefs.Count == 0)
				return dsRes;

			// Get the Service Contracts			
			AlfaSql sql = new AlfaSql("ServiceContract", "Template,OrgaUnit,StartDate,Usage,FirstTimeUsage", "");
            string sWhere = "(AND " +
                "OrgaUnit CONTAINSOR " + orgaRefs.ToSqlString() +
                " Active = 1" +
                ")";
			sql.Where = sWhere;
			AlfaDataSet dsSC = aCntx.GetDataSet(sql);

			// Get the Template data and Organization names
			AlfaRefArray templRefs = dsSC.GetColumnRefArray("Template");
			templRefs.RemoveDuplications();
			AlfaDataSet aTemplDs = aCntx.GetDataSet(templRefs, "Name,BasePrice,UsagePrice,OneTimeFee", "");
			AlfaDataSet aOrgaDs = aCntx.GetDataSet(orgaRefs, "Name,ShortName", "");

			for (int i = 0; i<dsSC.Count; i++)
			{
				AlfaReference scRef = dsSC[i].Reference;
				// Template of contract
				AlfaReference templRef = dsSC.GetReference(i, "Template");
				// OrgaUnit of contract
				AlfaReference aOrgRef = dsSC.GetReference(i, "OrgaUnit");
				// Usage is equal for all organizations (today's date... without regard of current year info)
				int iUsage = dsSC.GetInt(i, "Usage");
				// Unset or negative usage is shown as zero.
				if (iUsage == int.MinValue || iUsage < 0)
					iUsage = 0;
				DateTime aStartDate = dsSC.GetDate(i, "StartDate");
				
				int iUsageToShow = iUsage;

				// A row is added even when the organization or template is missing. Those cells
				// are then left empty.
				AlfaDataSetRow aRow = dsRes.AddEmptyRow(scRef);
                                            
				// Calculate its org name
				int foundIndex = aOrgaDs.Rows.IndexOf(aOrgRef);
				string orgName = "";
				if (foundIndex != -1)
				{
					// Unlike GetServiceContracts, this uses the full Name and never ShortName.
					orgName = aOrgaDs.GetString(foundIndex, "Name");
					aRow[dsRes.Columns.IndexOf("OrgaUnit")].Set(orgName);
				}

				// Calculate its template and price				
				int index = aTemplDs.Rows.IndexOf(templRef);
				string strTemplate = "";
				if (index != -1)
				{
					strTemplate = aTemplDs.GetString(index, "Name");										
					double dPrice = GetTotalPrice(dsSC, i, aTemplDs, index, iYear);										
					aRow[dsRes.Columns.IndexOf("TotalPrice")].Set(dPrice);
				}

				aRow[dsRes.Columns.IndexOf("Usage")].Set(iUsageToShow);
				aRow[dsRes.Columns.IndexOf("Name")].Set(strTemplate);
				aRow[dsRes.Columns.IndexOf("StartDate")].Set(aStartDate);
			}

			dsRes.Sort();

			return dsRes;
		}
		
		/// <summary>
		/// Calculate a Service Contract Price
		/// </summary>
		/// <param name="dsSC"></param>
		/// <param name="scIndex"></param>
		/// <param name="dsTemplates"></param>
		/// <param name="templIndex"></param>
		/// <param name="calcYear"></param>
		/// <returns></returns>
        public static double GetTotalPrice(AlfaDataSet dsSC, int scIndex, AlfaDataSet dsTemplates, int templIndex, int calcYear)
        {
            // This is the same formula as CalculateYearSC, read from preloaded datasets. dsSC
            // needs the Usage and FirstTimeUsage columns, and dsTemplates needs BasePrice,
            // UsagePrice and OneTimeFee.
            int iUsage = dsSC.GetInt(scIndex, "Usage");
            if (iUsage == int.MinValue || iUsage < 0)
                iUsage = 0;

            int iOneTimeFee = dsSC.GetInt(scIndex, "FirstTimeUsage");
            if (iOneTimeFee == int.MinValue || iOneTimeFee < 0)
                iOneTimeFee = 0;

            double dBasePrice = dsTemplates.GetReal(templIndex, "BasePrice");
            if (dBasePrice == double.MinValue)
                dBasePrice = 0;

            double dUsagePrice = dsTemplates.GetReal(templIndex, "UsagePrice");
            if (dUsagePrice == double.MinValue)
                dUsagePrice = 0;

            double dOneTime = dsTemplates.GetReal(templIndex, "OneTimeFee");
            if (dOneTime == double.MinValue)
                dOneTime = 0;

            // Unset prices and unset or negative quantities count as zero. The result is therefore
            // never double.MinValue.
            return dBasePrice + (dOneTime * iOneTimeFee) + (dUsagePrice * iUsage);
        }

        /// <summary>
        /// Calculates the total price and places all info into the last dataset row
        /// </summary>
		public static void AddTotalSumRow(AlfaDataSet dsRes)
		{
			if (dsRes.Count == 0)
				return;
			
			int iDSColIndex = dsRes.Columns.IndexOf("TotalPrice");
			if (iDSColIndex != -1)
			{
				double dTotalSum = GetTotalSumValue(dsRes);
                // A zero total is stored as double.MinValue. GetTotalSumValue skips that value, so
                // later sums ignore the row.
                if (dTotalSum == 0)
                    dTotalSum = double.MinValue;

				// The first row is a blank spacer and the second holds the bold total.
				AlfaDataSetRow aRow = dsRes.AddEmptyRow();
				aRow = dsRes.AddEmptyRow();
				aRow.RowInfo = new AlfaDataSetRowInfo(dsRes.GetFont(DSStyle.BoldFont));
				aRow[iDSColIndex].Set(dTotalSum);
			}
		}

		/// <summary>
		/// Calculate the total sum value for a Presentation
		/// </summary>
		/// <param name="dsRes"></param>
		/// <returns></returns>
		public static double GetTotalSumValue(AlfaDataSet dsRes)
		{
			if (dsRes.Count == 0)
				return 0;

			int iDSColIndex = dsRes.Columns.IndexOf("TotalPrice");
			if (iDSColIndex != -1)
			{
				double dTotalSum = 0;
				for (int i = 0; i<dsRes.Count; i++)
				{
					double dPrice = dsRes.GetReal(i, "TotalPrice");
					// double.MinValue cells are treated as empty. Any total row already appended
					// is still summed like a normal row.
					if (dPrice != double.MinValue)
						dTotalSum += dPrice;
				}
				return dTotalSum;
			}

			return 0;
		}
    }
}
