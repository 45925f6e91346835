/*
 * Handles license activation and application for the licensing framework, and backs a web wizard
 * that builds deployment records from contracts. Activation builds an LcsProductLicense for the
 * serial number and environment ID in the argument and stores it as UTF-8 XML in
 * arg.Info.ProductLicense. Application deserializes that XML, maps each product onto the current
 * catalog family's capabilities and constraints, and passes the result to the license manager to
 * write. The wizard methods narrow a selection step by step: organization, virtual organization,
 * contracts, usage type, product family, version, then contract items. CheckDeployment validates
 * those items and CreateDeployment turns them into local components and deployment elements. All
 * database work goes through the inherited Cntx context.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Licensing;

namespace ITPlanSolution
{
	/// <summary>
	/// The handler name in this attribute is the same as the first argument of both AlfaMethod
	/// attributes below.
	/// </summary>
	[AlfaClass("LicenseManagerCodeHandler")]
	public class LicenseServerManager : SolutionManager, IAlfaLicenseCodeHandler
	{
		#region Constructor

		public LicenseServerManager()
			: base()
		{
		}
		public LicenseServerManager(IAlfaContext aCntx)
			: base(aCntx)
		{
			SetContext(aCntx);
		}

		#endregion

        #region Helpers

        /// <summary>
        /// Creates two global-server policy instances for the given parent reference: first an
        /// inactive one, then an active one, both in ALFA_LICENSE_POLICYGROUP. If that class is not
        /// in the model, the method returns without creating anything.
        /// </summary>
        public void CreatePolicyBase(AlfaReference polRef)
        {
            AlfaClass polCls = Cntx.ModelSource.FindClassByName("ALFA_LICENSE_POLICYGROUP");
            if (polCls == null)
            {
                return;
            }

            List<string> propNames = polCls.GetPropertiesNames().ToList();

            AlfaInstance instPol = Cntx.CreateInstance(polCls.Name);
            // Each policy object writes its fields into its own new instance through
            // SaveIntoInstance; this method opens no transaction of its own.
            AlfaLicenseItemPolicies polItemPol = new AlfaLicenseItemPolicies { PolicyType = AlfaLicensePolicyTypes.GlobalServer, ParentReference = polRef, Active = false };
            polItemPol.SaveIntoInstance(instPol);

            AlfaInstance instPolGroup = Cntx.CreateInstance("ALFA_LICENSE_POLICYGROUP");
            AlfaLicenseItemPolicies polItemPolGroup = new AlfaLicenseItemPolicies { PolicyType = AlfaLicensePolicyTypes.GlobalServer, ParentReference = polRef, Active = true };
            polItemPolGroup.SaveIntoInstance(instPolGroup);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL string literal, e.g.
        /// it's becomes it''s; null passes through unchanged.
        /// </summary>
        private static string QuoteSqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        #endregion

        #region Activate License

        /// <summary>
        /// Serial generation is delegated entirely to AlfaGuid.NewLicenseSerial.
        /// </summary>
        public string CreateLicenseSerialNumber()
        {
            return AlfaGuid.NewLicenseSerial();
        }

        /// <summary>
        /// Builds the product license for the serial number and environment ID carried in arg.Info
        /// and writes it back into arg.Info.ProductLicense as UTF-8 XML, which ApplyLicense later
        /// deserializes. Errors are not thrown; the exception message is put into the returned
        /// ErrorState.
        /// </summary>
        [AlfaMethod("LicenseManagerCodeHandler", "ActivateLicenseMethod")]
        public ErrorState ActivateLicense(AlfaLicenseManager licManager, AlfaLicenseCodeMethodArg arg)
        {
            ErrorState result = new ErrorState();
            bool success = false;
            bool transWasStarted = false;

            // Starts a transaction only when none is active, and records this in transWasStarted,
            // so only a transaction opened here is ended here; an outer transaction is left to its
            // owner.
            if (Cntx.ModelSource.GetActiveTransaction() == null)
            {
                Cntx.StartTransaction();
                transWasStarted = true;
            }

            try
            {
                AlfaLicenseInfo info = arg.Info;

                LcsProductLicense productLicense = CreateProductLicense(arg.Info.SerialNumber, arg.Info.EnvID);

                arg.Info.ProductLicense = XmlSerializableUtils.SerializeToXml(productLicense, System.Text.Encoding.UTF8);
                // success is set only after serialization succeeds, so any exception leaves it
                // false.
                success = true;
            }
            catch (Exception ex)
            {
                result.SetError(ex.Message);
            }
            finally
            {
                // Runs on both paths; EndTransaction receives success, so a failed activation
                // passes false.
                if (transWasStarted)
                {
                    Cntx.EndTransaction(success);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a license with fixed content: the given serial number and environment ID,
        /// production environment type, validity of one year from today, and two products valid for
        /// one and three months. Example: called on day D, EndDate is D plus one year and the first
        /// product ends D plus one month.
        /// </summary>
        public LcsProductLicense CreateTestProLic(string sn, string envID)
        {
            LcsProductLicense prodLic = new LcsProductLicense();
            prodLic.EnvID = envID;
            prodLic.SerialNumber = sn;
            // ActivationDate keeps the time of day, while the start and end dates use midnight of
            // today.
            prodLic.ActivationDate = DateTime.Now;
            prodLic.StartDate = DateTime.Today;
            prodLic.EndDate = DateTime.Today.AddYears(1);
            prodLic.EnvType = EnvTypes.Production;
            prodLic.EnvName = "Test Env";
            prodLic.ProductFamily = "ALF";
            LcsProduct prod = new LcsProduct();
            prod.Name = "Briritor Basic Package";
            prod.ProductID = "ALFBP";
            prod.StatDate = DateTime.Today;
            prod.EndDate = DateTime.Today.AddMonths(1);
            prod.Version = "10.2";
            prodLic.Products.Add(prod);

            prod = new LcsProduct();
            prod.Name = "Briritor PB";
            prod.ProductID = "ALFPB";
            prod.StatDate = DateTime.Today;
            prod.EndDate = DateTime.Today.AddMonths(3);
            prod.Version = "10.2";
            prodLic.Products.Add(prod);

            return prodLic;
        }

        /// <summary>
        /// ActivateLicense gets its license through this method, which returns the fixed license
        /// from CreateTestProLic.
        /// </summary>
        public LcsProductLicense CreateProductLicense(string sn, string envID)
        {
            return CreateTestProLic(sn, envID);
        }

        /// <summary>
        /// Builds a license from a deployment record: SerialNumber, UsageID as environment ID,
        /// UsageType as environment type, and the name of the linked LCS_ProductFamily as product
        /// family. It then adds products from the deployment's elements, each with the rules
        /// attached to its element.
        /// </summary>
        public LcsProductLicense ReadProductLicense(AlfaReference dplRef)
        {
            AlfaReference prodFamRef = Cntx.GetRefValue(dplRef, "LCS_ProductFamily");

            LcsProductLicense result = new LcsProductLicense();

            EnvTypes envType;
            // EnvType is set only when UsageType parses as an EnvTypes value; otherwise it keeps
            // the default from LcsProductLicense.
            if (Enum.TryParse(Cntx.GetStrValue(dplRef, "UsageType"), out envType))
            {
                result.EnvType = envType;
            }
            result.EnvName = "";
            result.ProductFamily = Cntx.GetStrValue(prodFamRef, "Name");
            result.ActivationDate = DateTime.Now;
            result.SerialNumber = Cntx.GetStrValue(dplRef, "SerialNumber");
            result.EnvID = Cntx.GetStrValue(dplRef, "UsageID");

            // Joins each deployment element through its local component and component to the
            // vendor product, so products come from the elements of this deployment only.
            AlfaSql sqlDpl = new AlfaSql("DeploymentElement", "VendorProduct.Name,LocalComponent.Name,LocalComponent.StartDate,LocalComponent.EndDate,LocalComponent.Version");

            sqlDpl.Join = @"INNERJOIN LocalComponent ON DeploymentElement.Component = LocalComponent.RefStr
                       INNERJOIN Component ON LocalComponent.Component = Component.RefStr
                       INNERJOIN VendorProduct ON Component.VendorProduct = VendorProduct.RefStr";

            sqlDpl.Where = "DeploymentElement.Deployment = " + dplRef.ToSqlString();

            AlfaDataSet dsDpl = Cntx.GetDataSet(sqlDpl);

            for (int i = 0; i < dsDpl.Count; i++)
            {
                LcsProduct prod = new LcsProduct();
                // The vendor product name is used as both ProductID and Name. ApplyLicense matches
                // products by ProductID against the catalog, so such a product yields license
                // items only when that name equals a catalog ProductID.
                prod.ProductID = dsDpl.GetString(i, "VendorProduct.Name");
                prod.Name = dsDpl.GetString(i, "VendorProduct.Name");
                prod.Version = dsDpl.GetString(i, "LocalComponent.Version");
                result.Products.Add(prod);

                // One extra query per element: rules whose Deployment relation contains this
                // element's row reference are attached, sorted by name, to the product just added.
                AlfaSql sqlRules = new AlfaSql("DeploymentRule", "Name,Constraint", "Name");
                sqlRules.Where = "Deployment CONTAINS " + dsDpl[i].Reference.ToSqlString();

                AlfaDataSet dsRules = Cntx.GetDataSet(sqlRules);

                for (int j = 0; j < dsRules.Count; j++)
                {
                    LcsProductRule rule = new LcsProductRule();
                    rule.Name = dsRules.GetString(j, "Name");
                    rule.Constraint = dsRules.GetString(j, "Constraint");
                    prod.Rules.Add(rule);
                }
            }
            return result;
        }

        #endregion

        #region Apply License

        /// <summary>
        /// Deserializes the XML license in arg.Info.ProductLicense and converts it against the
        /// product catalog read from the database. The license manager then stores the converted
        /// license together with the original XML text. Any exception, including malformed XML,
        /// becomes the message in the returned ErrorState; unlike ActivateLicense, no transaction
        /// is opened here.
        /// </summary>
        [AlfaMethod("LicenseManagerCodeHandler", "ApplyLicenseMethod")]
        public ErrorState ApplyLicense(AlfaLicenseManager licManager, AlfaLicenseCodeMethodArg arg)
        {
            ErrorState result = new ErrorState();

            try
            {
                string prodLicEx = arg.Info.ProductLicense;
                LcsProductLicense prodLic = XmlSerializableUtils.DeserializeFromXml<LcsProductLicense>(prodLicEx);

                AlfaProductCatalog prodCat = AlfaProductCatalog.ReadFromDatabase(Cntx.ModelSource);

                AlfaProductLicense lic = CreateAlfaProductLicense(prodLic, prodCat);

                licManager.WriteLicenseIntoDatabase(lic, prodLicEx);
            }
            catch (Exception ex)
            {
                result.SetError(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Copies the environment and serial fields. For each license product, it finds the product
        /// with the same ProductID in the catalog's current family and adds one license item per
        /// product item whose capability and constraint both resolve in that family. With no
        /// current family, the license has header fields only. Example: a product with three items,
        /// one with a missing constraint, contributes two items. A product listed twice adds its
        /// items twice.
        /// </summary>
        private AlfaProductLicense CreateAlfaProductLicense(LcsProductLicense prodLic, AlfaProductCatalog aProdCat)
        {
            AlfaProductLicense lic = new AlfaProductLicense();
            lic.EnvType = prodLic.EnvType;
            lic.EnvID = prodLic.EnvID;
            lic.EnvName = prodLic.EnvName;
            lic.ActivationDate = prodLic.ActivationDate;
            lic.SerialNumber = prodLic.SerialNumber;

            AlfaProductFamily prodFam = aProdCat.GetCurrent(Cntx.ModelSource);

            if (prodFam == null)
                return lic;

            foreach (LcsProduct lcsProd in prodLic.Products)
            {

                AlfaProduct prod = prodFam.Products.Find(p => p.ProductID == lcsProd.ProductID);
                if (prod == null)
                {
                    continue;
                }

                foreach (AlfaProductItem item in prod.Items)
                {
                    AlfaProductCapability cap = prodFam.Capabilities[item.Capabilitiy];
                    AlfaProductConstraint con = prodFam.Constraints[item.Constraint];
                    if (cap != null && con != null)
                    {
                        AlfaProductLicenseItem licItem = new AlfaProductLicenseItem { Capability = item.Capabilitiy, Contstraint = item.Constraint };
                        lic.Items.Add(licItem);
                    }
                }
            }

            return lic;
        }

        private void TransformProductRule(LcsProductRule aRule, IAlfaLicense alfaLic)
        {
        }

        private void TransformProductItem(AlfaProductCatalog aProdCat, LcsProduct anItem, IAlfaLicense alfaLic)
        {
        }

        /// <summary>
        /// Parses text into name/value pairs. SetFromText splits the text into entries, and each
        /// entry is split with '=' as separator. Only entries giving exactly two parts are kept,
        /// both trimmed, so "a = 1" gives name a and value 1.
        /// </summary>
        private AlfaNameValueCollection GetArguments(string text)
        {
            AlfaNameValueCollection result = new AlfaNameValueCollection();
            AlfaStrArray list = new AlfaStrArray();
            list.SetFromText(text);
            for (int i = 0; i < list.Count; i++)
            {
                AlfaStrArray subList = new AlfaStrArray(list[i], '=');
                if (subList.Count == 2)
                {
                    string name = subList[0].Trim();
                    string value = subList[1].Trim();
                    result.Add(name, value);
                }
            }

            return result;
        }

        #endregion

        #region Web-Based Wizard : Deploy SAP Products

        /// <summary>
        /// Returns all SAP customers as data set.
        /// </summary>
        public AlfaDataSet GetAccountCustomers()
        {
            // The empty Where selects every OrgaUnit, sorted by name.
            AlfaSql sql = new AlfaSql("OrgaUnit", "Name", "Name");
            sql.Where = "";
            return Cntx.GetDataSet(sql);
        }

        /// <summary>
        /// Select SAP virtual organization with the given reference.
        /// </summary>
        /// <param name="orgaRef">Reference to the organization.</param>
        public AlfaDataSet GetSapCustomers(AlfaReference orgaRef)
        {
            AlfaSql sql = new AlfaSql("VirtualOrgaUnit", "Name", "Name");
            // Matches virtual units whose BelongsTo relation contains the given organization.
            sql.Where = "BelongsTo CONTAINS " + orgaRef.ToSqlString();
            return Cntx.GetDataSet(sql);
        }

        /// <summary>
        /// Select SAP contracts for the with the given virtual organization.
        /// </summary>
        /// <param name="vorgRef">Reference of the virtual organization.</param>
        public AlfaDataSet GetSapCustomerContracts(AlfaReference vorgRef)
        {
            AlfaSql sql = new AlfaSql("Contract", "Name", "Name");
            // Buyer is matched with CONTAINS, so a contract listing this unit among several buyers
            // is also returned.
            sql.Where = "Buyer CONTAINS " + vorgRef.ToSqlString();
            return Cntx.GetDataSet(sql);
        }

        /// <summary>
        /// Get the usage types for all given contracts. The result is returned as unique string list.
        /// </summary>
        /// <param name="contracts">Array of references to contracts.</param>
        public AlfaDataSet GetUsageTypes(AlfaRefArray contracts)
        {
            // Reads UsageType from the deliverables of the given contracts; CONTAINSOR matches
            // items belonging to any of them. Duplicates are removed both by Distinct and again on
            // the string list, and the list is then wrapped into a string data set.
            AlfaSql sql = new AlfaSql("ContractItem", "ContractDeliverable.UsageType", "");
            sql.Join = @"INNERJOIN ContractDeliverable ON ContractDeliverable.Contract = ContractItem.RefStr";
            sql.Where = $"ContractItem.Contract CONTAINSOR {contracts.ToSqlString()}";
            sql.Distinct = true;
            AlfaStrArray list = Cntx.GetDataSet(sql).GetColumnStrArray("ContractDeliverable.UsageType", false);
            list.RemoveDuplications();

            return Cntx.CreateStringDataSet(list, false, true, false);
        }

        /// <summary>
        /// Get product families belonging to the contract items which are connected to the given contracts with
        /// the same usage type.
        /// </summary>
        /// <param name="contracts">References of contracts.</param>
        /// <param name="usageType">Usage type on deliverable line item.</param>
        public AlfaDataSet GetProductFamilies(AlfaRefArray contracts, string usageType)
        {
            // The first query collects ICTObjectGroups of ICT objects whose name equals a contract
            // item name for the given contracts and usage type. The second query selects those
            // groups by reference, sorted by name. Returns null instead of an empty set when the
            // first query finds no rows.
            AlfaSql getICTObjGrps = new AlfaSql("ICTObject", "ICTObject.ICTObjectGroups", "");
            getICTObjGrps.Join = @"INNERJOIN ContractItem ON ICTObject.Name = ContractItem.Name                       
							  INNERJOIN ContractDeliverable ON ContractDeliverable.Contract = ContractItem.RefStr";

            // (AND a b) requires both conditions; usageType goes into a string literal and so is
            // passed through QuoteSqlText, while references use ToSqlString.
            getICTObjGrps.Where = $"(AND ContractItem.Contract CONTAINSOR {contracts.ToSqlString()} ContractDeliverable.UsageType = '{QuoteSqlText(usageType)}' )";

            AlfaDataSet tmpSet = Cntx.GetDataSet(getICTObjGrps);
            AlfaRefArray prodFams = tmpSet.GetColumnRefArray("ICTObject.ICTObjectGroups");

            if (tmpSet.Count == 0)
                return null;

            AlfaSql selProdFams = new AlfaSelectSql("ICTObjectGroup", prodFams, "Name", "Name");
            return Cntx.GetDataSet(selProdFams);
        }

        /// <summary>
        /// Get product versions for the given product family.
        /// </summary>
        /// <param name="prodFam">Reference the product family.</param>
        public AlfaDataSet GetProductVersions(AlfaReference prodFam)
        {
            AlfaSql sql = new AlfaSql("VendorProduct", "VendorProduct.Version", "VendorProduct.Version");
            sql.Join = @"INNERJOIN ICTObject ON ICTObject.RefStr = VendorProduct.ICTObject";
            sql.Where = "";
            // Versions are deduplicated after the query, so each version appears once in the
            // returned set.
            return Cntx.GetDataSet(sql).RemoveDuplications("VendorProduct.Version");
        }

        /// <summary>
        /// Get list of contract items to be deployed.
        /// </summary>
        /// <param name="contracts">References of contracts to be deployed.</param>
        /// <returns>Data set with the contract positions to deploy.</returns>
        public AlfaDataSet GetContractItems(AlfaReference dplRef, AlfaReference prodFam, AlfaRefArray contracts, string usageType, string version)
        {
            // Returns null when any selection is missing: empty deployment or family reference, no
            // contracts, or blank usage type or version. CheckDeployment treats a null set as
            // nothing selected.
            if (dplRef.IsEmpty || prodFam.IsEmpty || contracts.Count == 0 || string.IsNullOrWhiteSpace(usageType) || string.IsNullOrWhiteSpace(version))
            {
                return null;
            }

            // Rows are components of vendor products joined to contract items by name, filtered
            // below by contracts, usage type, version and product family membership.
            AlfaSql sql = new AlfaSql("Component", "ContractItem.RefStr,Component.ID,Component.Name,Component.Version,Component.StartDate,Component.EndDate,VendorProduct.Name,ContractDeliverable.Volume,ContractDeliverable.RefStr", "Component.Name");

            sql.Join = @"INNERJOIN VendorProduct ON Component.VendorProduct = VendorProduct.RefStr
						 INNERJOIN ContractItem ON VendorProduct.Name = ContractItem.Name
						 INNERJOIN ContractDeliverable ON ContractDeliverable.Contract = ContractItem.RefStr							 
						 INNERJOIN ICTObject ON ICTObject.Name = ContractItem.Name";

            // Items already linked to the deployment through LCS_Items; used below to preselect
            // Include.
            AlfaRefArray addedItems = Cntx.GetRefArrayValue(dplRef, "LCS_Items");
            // All four conditions must hold; both text values are quoted with QuoteSqlText.
            sql.Where =
                    $"(AND ContractItem.Contract CONTAINSOR {contracts.ToSqlString()} ContractDeliverable.UsageType = '{QuoteSqlText(usageType)}' VendorProduct.Version LIKE '{QuoteSqlText(version)}' ICTObject.ICTObjectGroups CONTAINS {prodFam.ToSqlString()})";

            AlfaDataSet ds = Cntx.GetDataSet(sql);
            // Include and Used are extra columns, filled in by the loop below.
            ds.AddColumn("Include", AlfaValueType.Boolean, true);
            ds.AddColumn("Used", AlfaValueType.Integer, true);

            ds.Info = new AlfaDataSetInfo();
            // Translated captions are attached to six of the columns; the remaining selected
            // columns stay in the set and CreateDeployment reads them later.
            ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.GetColIndex("Component.ID"));
            ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Component.Name"));
            ds.Info.CreateColInfo(SolTr.Translate("Version"), ds.GetColIndex("Component.Version"));
            ds.Info.CreateColInfo(SolTr.Translate("Contract License Count"), ds.GetColIndex("ContractDeliverable.Volume"));
            ds.Info.CreateColInfo(SolTr.Translate("Deployed License Count"), ds.GetColIndex("Used"));
            ds.Info.CreateColInfo(SolTr.Translate("Include in Deployment"), ds.GetColIndex("Include"));

            // Distinct deliverables of the found rows; an empty list means nothing matched, and
            // this is reported by exception rather than an empty set.
            AlfaRefArray deliverables = ds.GetColumnRefArray(ds.GetColIndex("ContractDeliverable.RefStr"));
            deliverables.RemoveDuplications();
            if (deliverables.Count == 0)
            {
                throw new AlfaSolutionException(SolTr.Translate("No contract items have been found."));
            }
            // Reads usage volumes for these deliverables; the inner join with DeploymentElement
            // keeps only usages whose User is a deployment element.
            sql = new AlfaSql("ContractDeliverable", "ContractDeliverableUsage.Volume", "");
            sql.Join = @"INNERJOIN ContractDeliverableUsage ON ContractDeliverableUsage.Deliverable = ContractDeliverable.RefStr
							 INNERJOIN DeploymentElement ON ContractDeliverableUsage.User = DeploymentElement.RefStr ";

            sql.Where = "ContractDeliverable.RefStr CONTAINSOR " + deliverables.ToSqlString();
            AlfaDataSet deliverablesDS = Cntx.GetDataSet(sql);

            Dictionary<AlfaReference, int> deliverableUsageCount = new Dictionary<AlfaReference, int>();

            // Sums volumes per deliverable reference. Example: usages of 2 and 3 on the same
            // deliverable give 5.
            for (int i = 0; i < deliverablesDS.Count; i++)
            {
                AlfaReference delRef = deliverablesDS[i].Reference;
                int usage = deliverablesDS.GetInt(i, "ContractDeliverableUsage.Volume");
                if (!deliverableUsageCount.ContainsKey(delRef))
                {
                    deliverableUsageCount.Add(delRef, usage);
                }
                else
                {
                    deliverableUsageCount[delRef] = usage + deliverableUsageCount[delRef];
                }
            }

            // Sets Used for every row, 0 when the deliverable has no usage. Only rows with free
            // capacity, Volume minus Used above zero, get Include from the existing LCS_Items and
            // a cell info on the Include cell. Example: Volume 10 and Used 10 leave 0, so that row
            // keeps its default Include.
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference delRef = ds.GetReference(i, "ContractDeliverable.RefStr");
                int used = 0;
                if (deliverableUsageCount.ContainsKey(delRef))
                {
                    used = deliverableUsageCount[delRef];
                }
                ds[i].Values[ds.GetColIndex("Used")].Set(used);
                if (ds.GetInt(i, "ContractDeliverable.Volume") - used > 0)
                {
                    AlfaReference contItemRef = ds.GetReference(i, "ContractItem.RefStr");
                    bool include = addedItems.Contains(contItemRef);
                    ds[i].Values[ds.GetColIndex("Include")].Set(include);
                    ds.CreateCellInfo(i, ds.GetColIndex("Include"), false);
                }
            }

            return ds;
        }

        /// <summary>
        /// Check if at least one contract item has been selected for deployment.
        /// </summary>
        public void CheckDeployment(AlfaReference dplRef, AlfaReference prodFam, string version, string usageType, AlfaDataSet ds)
        {
            // Throws unless at least one row has Include set; ok stays true only while no included
            // row has been found.
            if (ds == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("No contract items have been selected."));
            }
            bool ok = true;
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds.GetBool(i, "Include"))
                {
                    ok = false;
                    break;
                }
            }
            if (ok)
            {
                throw new AlfaSolutionException(SolTr.Translate("Please select at least one contract item to be deployed"));
            }
        }


        /// <summary>
        /// Create the deploymnet object.
        /// </summary>
        public void CreateDeployment(AlfaReference dplRef, AlfaReference vorgRef, AlfaReference prodFam, string version, string usageType, AlfaDataSet ds)
        {
            // Name joins the family name, version and usage type with spaces, e.g. family X,
            // version 7.5 and usage Test give "X 7.5 Test".
            string dplName = Cntx.GetStrValue(prodFam, "Name") + " " + version + " " + usageType;
            Cntx.PutValue(dplRef, "Name", dplName);
            Cntx.PutValue(dplRef, "UsageType", usageType);
            Cntx.AddRelation(dplRef, "User", vorgRef);
            Cntx.AddRelation(dplRef, "ResponsibleUser", Cntx.ModelSource.User.Reference);
            // Removes all current LCS_Items links first, so the relation ends up holding exactly
            // the included rows of ds.
            AlfaRefArray addedItems = Cntx.GetRefArrayValue(dplRef, "LCS_Items");
            Cntx.RemoveRelations(dplRef, "LCS_Items", addedItems);
            AlfaStrArray vendList = new AlfaStrArray();
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds.GetBool(i, "Include"))
                {
                    AlfaReference contItemRef = ds.GetReference(i, "ContractItem.RefStr");
                    Cntx.AddRelation(dplRef, "LCS_Items", contItemRef);
                    // The row reference comes from the data set's main class, Component, and is
                    // compared below with LocalComponent.Component.
                    AlfaReference refVendProd = ds[i].Reference;
                    AlfaReference contRef = ds.GetReference(i, "ContractDeliverable.RefStr");
                    vendList.Add(ds.GetString(i, "VendorProduct.Name"));

                    // Skips creating a component when this deployment already has an element whose
                    // local component points to the same component, so repeating the step does not
                    // duplicate elements. The contract item link and vendor name are still
                    // recorded in that case.
                    AlfaSql selCompInstances = new AlfaSql("LocalComponent", "", "");
                    selCompInstances.Join = @"INNERJOIN DeploymentElement ON DeploymentElement.Component = LocalComponent.RefStr";
                    selCompInstances.Where = $"(AND LocalComponent.Component = {refVendProd.ToSqlString()} DeploymentElement.Deployment = {dplRef.ToSqlString()})";
                    if (Cntx.GetDataSet(selCompInstances).Count > 0) continue;

                    // The new LocalComponent copies name, status, dates and version from the
                    // component and links back to it. A DeploymentElement named after it ties it
                    // to the deployment; ReadProductLicense follows these links.
                    AlfaInstance localComp = Cntx.CreateInstance("LocalComponent");
                    Cntx.CopyInstance(refVendProd, localComp.Reference, "Name,Status,StartDate,EndDate,Version");
                    Cntx.PutValue(localComp, "Component", refVendProd);

                    AlfaInstance depElem = Cntx.CreateInstance("DeploymentElement");
                    Cntx.CopyInstance(localComp.Reference, depElem.Reference, "Name");
                    Cntx.PutValue(depElem, "Deployment", dplRef);
                    Cntx.PutValue(depElem, "Component", localComp.Reference);
                }
            }

            // Lists the vendor product names of all included rows, including rows whose element
            // already existed; a product included in two rows appears twice.
            Cntx.PutValue(dplRef, "Description", vendList.ToText());

        }

        #endregion

        #region Web-Based Wizard : Deploy SAP Products : Rules

        /// <summary>
        /// Builds a two-column Name/Value data set with editable columns from XML holding a
        /// serialized string dictionary. Blank content gives an empty set, and XML that
        /// deserializes to null is treated as an empty dictionary.
        /// </summary>
        public static AlfaDataSet ReadDeploymentRuleContent(IAlfaContext aCntx, string aContent)
        {
            AlfaDataSet ds = aCntx.CreateDataSet("", "");

            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("Value", AlfaValueType.String, false);
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(AlfaCore.Tr.Translate("Name"), ds.GetColIndex("Name")).ReadOnly = false;
            ds.Info.CreateColInfo(AlfaCore.Tr.Translate("Value"), ds.GetColIndex("Value")).ReadOnly = false;

            if (!string.IsNullOrWhiteSpace(aContent))
            {
                Dictionary<string, string> m_Dic = new Dictionary<string,string>();
                m_Dic = XmlSerializableUtils.DeserializeFromXml<Dictionary<string, string>>(aContent) ?? m_Dic;

                foreach (var item in m_Dic)
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Values[ds.GetColIndex("Name")].Set(item.Key);
                    row.Values[ds.GetColIndex("Value")].Set(item.Value);
                }
            }

            return ds;
        }

        /// <summary>
        /// Reverses ReadDeploymentRuleContent: each row becomes a dictionary entry, serialized as
        /// UTF-8 XML. Dictionary.Add throws on a repeated or null name, so names must be unique and
        /// present.
        /// </summary>
        public static string WriteDeploymentRuleContent(IAlfaContext aCntx, AlfaDataSet ds)
        {
            Dictionary<string, string> m_Dic = new Dictionary<string, string>();

            for (int row = 0; row < ds.Count; row++)
            {
                string key = ds.GetString(row, "Name");
                string val = ds.GetString(row, "Value");
                m_Dic.Add(key, val);
            }

            return XmlSerializableUtils.SerializeToXml(m_Dic, System.Text.Encoding.UTF8);
        }

        #endregion
    }
}
