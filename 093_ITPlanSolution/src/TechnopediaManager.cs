/*
 * Imports hardware and software products, ICT objects, vendors and a category tree from a remote
 * catalog's JSON web API into the model reached through an IAlfaContext. UnifyData renames a raw
 * record's keys to the names the other methods read. The FindOrCreate and Replace methods then
 * look a record up by TP_ID and type, create or load the instance, and hand it to an Update
 * method. That method writes the fixed attributes, the config-mapped attributes, the category
 * relation, the lifecycle dates and the vendor link. Vendors resolve through FindOrCreateVendor,
 * which may call the API through ReadVendor. ReadCategories builds a category tree page by page,
 * and CreateCategories writes it into a class.
 */
namespace ITPlanSolution
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Net;
	using System.Text;
	using System.Globalization;
	using System.Threading;
	using AlfaCore;
	using AlfaCore.Rest.v1;
	using AlfaCore.DatabaseTableUsageModel;
	using AlfaCore.Events;
	using QuanoLix;

	/// <summary>
	/// One manager holds a context and a config. Every lookup, instance and relation goes through
	/// that context, and every endpoint, credential and mapping is read from that config.
	/// </summary>
	public class TechnopediaManager
	{
		/// <summary>
		/// The context used for all SQL lookups, instance creation and updates, and relations.
		/// </summary>
		private IAlfaContext cntx;
		/// <summary>
		/// IsActive and IsImportCategoriesEnabled treat a null config as a special case. The other
		/// members read it directly.
		/// </summary>
		private TechnopediaConfig config;
		/// <summary>
		/// Source attributes that UpdateProductInstance and UpdateICTObjectInstance write or
		/// consume themselves. The config mapping loops skip these, so a mapping entry cannot write
		/// them a second time.
		/// </summary>
		private AlfaStrArray prodSysAttrs = new AlfaStrArray("product_name,version,product_alias,suit_name,edition,manufacturer,general_availability_date,end_of_life_date,obsolete_date,cat_taxonomy2012_id", ",");
		/// <summary>
		/// Vendor attributes that ReadVendor copies from the API reply and UpdateVendorInstance
		/// writes explicitly. The vendor mapping loop skips these names for the same reason.
		/// </summary>
		private AlfaStrArray vendorSysAttrs = new AlfaStrArray("manufacturer,description,country,state,city,street,zip,email,fax,phone,website", ",");

		/// <summary>
		/// Loads the config from the context through ReadXml, so the manager is usable right after
		/// construction.
		/// </summary>
		public TechnopediaManager(IAlfaContext aCntx)
		{
			this.cntx = aCntx;
			this.config = new TechnopediaConfig();
			this.config.ReadXml(this.cntx);
		}

		/// <summary>
		/// Uses the config supplied by the caller as it is and reads nothing from the context.
		/// </summary>
		public TechnopediaManager(IAlfaContext aCntx, TechnopediaConfig aConfig)
		{
			this.cntx = aCntx;
			this.config = aConfig;
		}

		public bool IsActive
		{
			get
			{
				return this.config != null && this.config.IsActive;
			}
		}

		/// <summary>
		/// An empty TPSyncScope means no restriction: every class name returns true. Otherwise only
		/// the class names listed in the scope are enabled.
		/// </summary>
		public bool IsImportCategoriesEnabled(string aClassName)
		{
			if (this.config == null || this.config.TPSyncScope.Count == 0)
				return true;

			return this.config.TPSyncScope.Contains(aClassName);
		}

		public TechnopediaConfig Config
		{
			get
			{
				return this.config;
			}
		}

		/// <summary>
		/// Links an existing vendor product to a catalog record. bNew is always returned as true.
		/// The method throws if any product already holds this TP_ID with the same type, so one
		/// catalog record maps to at most one product. It then stamps TP_ID and TP_TYPE and
		/// refreshes the product with bNew false, which lets the lifecycle step replace the old
		/// TimeStatus rows.
		/// </summary>
		public void ReplaceVendorProductWithTechnopediaProduct(AlfaNameValueCollection aData, AlfaReference aProdRef, out bool bNew)
		{
			bNew = true;
			string importProduct = SolTr.Translate("Import Technopedia Product");
			string id = aData["id"];

			if (string.IsNullOrEmpty(id))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The ID attribute is not defined"));

			// The type predicate keeps hardware and software records apart. A hardware and a
			// software record with the same id can each link to their own product.
			string sql = string.Format("SELECT REFSTR,NAME,VERSION FROM VENDORPRODUCT WHERE TP_ID = N'{0}' AND {1}", AlfaSql.GetSqlString(id), this.GetTPTypePredicate(aData["___TP_TYPE"]));
			AlfaDataSet ds = this.cntx.ModelSource.GetDataSetSql(sql);

			if (ds != null && ds.Count > 0)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("The vendor product '{0}' is already associated with the Technopedia product."), ds.GetRefImage(0, "NAME,VERSION", " v. ").Image));

			AlfaInstance inst = this.cntx.GetInstanceForUpdate(aProdRef);

			if (inst == null)
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("Vendor product does not exist."));

			inst.PutValue("TP_ID", id);
			string tpType = aData["___TP_TYPE"];

			if (!string.IsNullOrEmpty(tpType))
				inst.PutValue("TP_TYPE", tpType);

			this.UpdateProductInstance(inst, aData, false);
		}

		/// <summary>
		/// Returns the product whose TP_ID and type match the record, with bNew false. If none
		/// exists it creates one and sets bNew true. When more than one row matches, the first row
		/// returned is used.
		/// </summary>
		public AlfaReference FindOrCreateProduct(AlfaNameValueCollection aData, out bool bNew)
		{
			string importProduct = SolTr.Translate("Import Technopedia Product");
			string id = aData["id"];

			if (string.IsNullOrEmpty(id))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The ID attribute is not defined"));

			string sql = string.Format("SELECT REFSTR FROM VENDORPRODUCT WHERE TP_ID = N'{0}' AND {1}", AlfaSql.GetSqlString(id), this.GetTPTypePredicate(aData["___TP_TYPE"]));
			AlfaDataSet ds = this.cntx.ModelSource.GetDataSetSql(sql);

			if (ds != null && ds.Count > 0)
			{
				bNew = false;
				return ds.GetReference(0, "REFSTR");
			}

			bNew = true;
			return this.CreateVendorProduct(aData);
		}

		/// <summary>
		/// Rejects the record unless id, product_name, version and manufacturer are all non-empty.
		/// Only after those checks does it create the VendorProduct. The stereotype set by
		/// UnifyData is applied before the update runs.
		/// </summary>
		public AlfaReference CreateVendorProduct(AlfaNameValueCollection aData)
		{
			string importProduct = SolTr.Translate("Import Technopedia Product");
			string id = aData["id"];

			if (string.IsNullOrEmpty(id))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The ID attribute is not defined"));

			if (string.IsNullOrEmpty(aData["product_name"]))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The Product Name attribute is not defined"));

			if (string.IsNullOrEmpty(aData["version"]))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The Version attribute is not defined"));

			if (string.IsNullOrEmpty(aData["manufacturer"]))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The Manufacturer attribute is not defined"));

			AlfaInstance inst = this.cntx.CreateInstance("VendorProduct");			
			inst.PutValue("TP_ID", id);

			string tpType = aData["___TP_TYPE"];

			if (!string.IsNullOrEmpty(tpType))
				inst.PutValue("TP_TYPE", tpType);

			string tpStereotype = aData["___TP_STEREOTYPE"];

			if (!string.IsNullOrEmpty(tpStereotype))
				inst.SetStereotypeAndID(tpStereotype);

			this.UpdateProductInstance(inst, aData, true);

			return inst.Reference;
		}

		/// <summary>
		/// Runs under the en-GB culture so the Real and Integer parsing in UpdateInstanceProperty
		/// uses one number format. The caller's culture is cloned first and restored in finally,
		/// even when a validation exception is thrown.
		/// </summary>
		public void UpdateProductInstance(AlfaInstance anInst, AlfaNameValueCollection aData, bool bNew)
		{
			CultureInfo ci = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();

			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
				string importProduct = SolTr.Translate("Import Technopedia Product");
				string id = aData["id"];

				if (string.IsNullOrEmpty(id))
					throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The ID attribute is not defined"));

				string prodName = aData["product_name"];

				if (string.IsNullOrEmpty(prodName))
					throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The Product Name attribute is not defined"));

				string version = aData["version"];

				if (string.IsNullOrEmpty(version))
					throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The Version attribute is not defined"));

				// TP_UPDATE records the day of this import, not the time.
				anInst.PutValue("TP_UPDATE", DateTime.Today);
				anInst.PutValue("Name", prodName);
				anInst.PutValue("Version", version);
				// TP_CATEGORY must be written before AssignProductToCategory runs, because that
				// method reads the category id back from the instance.
				UpdateInstanceProperty(anInst, "TP_CATEGORY", aData, "cat_taxonomy2012_id");
				UpdateInstanceProperty(anInst, "Alias", aData, "product_alias");
				UpdateInstanceProperty(anInst, "Suit", aData, "suit_name");
				UpdateInstanceProperty(anInst, "Edition", aData, "edition");
				AlfaClass cls = anInst.Class;
				TechnopediaClassMapping map = this.config.FindClassMappingByName("VendorProduct");

				if (map != null)
				{
					for (int i = 0; i < map.Attributes.Count; ++i)
					{
						TechnopediaAttributeMapping attr = map.Attributes[i];

						// Attributes already handled above or in UpdateProductLifeCycle are
						// skipped, so a mapping entry naming one of them has no effect.
						if (this.prodSysAttrs.Contains(attr.TpAttr))
							continue;

						this.UpdateInstanceProperty(anInst, attr.AlfaAttr, aData, attr.TpAttr);
					}
				}

				this.AssignProductToCategory(anInst);
				this.UpdateProductLifeCycle(anInst, aData, bNew);

				// An empty manufacturer, or one that cannot be found or fetched, clears the Vendor
				// link instead of keeping a stale vendor.
				string manu = aData["manufacturer"];

				if (!string.IsNullOrEmpty(manu))
				{
					bool bManuNew;
					AlfaReference manuRef = this.FindOrCreateVendor(manu, out bManuNew);

					if (!AlfaReference.IsNullOrEmpty(manuRef))
					{
						anInst.PutValue("Vendor", manuRef);
					}
					else
					{
						anInst.ClearValue("Vendor");
					}
				}
				else
				{
					anInst.ClearValue("Vendor");
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = ci;
			}
		}

		/// <summary>
		/// Adds a Category relation to the first VendorProductCategory whose TP_ID equals the
		/// instance's TP_CATEGORY. If the category id is empty or no row matches, nothing is added.
		/// </summary>
		public void AssignProductToCategory(AlfaInstance anInst)
		{
			string catID = this.cntx.GetStrValue(anInst, "TP_CATEGORY");

			if (!string.IsNullOrEmpty(catID))
			{
				string sql = string.Format("SELECT REFSTR FROM VENDORPRODUCTCATEGORY WHERE TP_ID = N'{0}'", AlfaSql.GetSqlString(catID));
				AlfaDataSet ds = this.cntx.ModelSource.GetDataSetSql(sql);

				if (!AlfaDataSet.IsNullOrEmpty(ds))
					this.cntx.AddRelation(anInst.Reference, "Category", ds.GetReference(0, "REFSTR"));
			}
		}

		/// <summary>
		/// Parses the three lifecycle dates. An unparsable date or a sentinel date becomes
		/// MinValue. If the obsolete date is earlier than the end-of-life date, the two are swapped
		/// so the end-of-life date always comes first. For example, EOL on day 20 and obsolete on
		/// day 10 become EOL on day 10 and obsolete on day 20.
		/// </summary>
		public void UpdateProductLifeCycle(AlfaInstance anInst, AlfaNameValueCollection aData, bool bNew)
		{
			DateTime ga = DateTime.MinValue;
			string att = aData["general_availability_date"];

			if (!string.IsNullOrEmpty(att))
				ga = this.ParseDate(att);

			DateTime eol = DateTime.MinValue;
			att = aData["end_of_life_date"];

			if (!string.IsNullOrEmpty(att))
				eol = this.ParseDate(att);

			DateTime ob = DateTime.MinValue;
			att = aData["obsolete_date"];

			if (!string.IsNullOrEmpty(att))
				ob = this.ParseDate(att);

			if (eol != DateTime.MinValue && ob != DateTime.MinValue && ob < eol)
			{
				DateTime temp = eol;
				eol = ob;
				ob = temp;
			}

			// StartDate is written even when it is MinValue. An artificial date may replace it
			// further down.
			anInst.PutValue("StartDate", ga);

			// EndDate takes the obsolete date first, then the end-of-life date, and finally the GA
			// date, which may itself be MinValue.
			if (ob != DateTime.MinValue)
			{
				anInst.PutValue("EndDate", ob);
			}
			else
			{
				if (eol != DateTime.MinValue)
					anInst.PutValue("EndDate", eol);
				else
					anInst.PutValue("EndDate", ga);
			}

			anInst.PutValue("TP_ARTIFICIAL_GADATE", false);

			// When no GA date is known and DefaultGADatePeriod is positive, a start date is
			// derived by going back that many years from EndDate. For example, an EndDate in year
			// N with a period of 3 gives a StartDate in year N−3, and the TP_ARTIFICIAL_GADATE
			// flag is set.
			if (ga == DateTime.MinValue && this.config.DefaultGADatePeriod > 0)
			{
				DateTime obs = cntx.GetDateTimeValue(anInst, "EndDate");

			    if (obs != DateTime.MinValue)
			    {
			        ga = obs.AddYears(-this.config.DefaultGADatePeriod);
			        anInst.PutValue("StartDate", ga);
			        anInst.PutValue("TP_ARTIFICIAL_GADATE", true);
			    }
			}

			if (ga != DateTime.MinValue)
			{
				TechnopediaClassMapping map = this.config.FindClassMappingByName("VendorProduct");

				// The two TimeStatus phases are written only when both phase statuses are
				// configured and both the end-of-life and obsolete dates are known. The GA date
				// may be real or derived.
				if (map != null && !string.IsNullOrEmpty(map.LCPhase1) && !string.IsNullOrEmpty(map.LCPhase2) && eol != DateTime.MinValue && ob != DateTime.MinValue)
				{
					// For an existing product, the old TimeStatus rows owned by it are deleted by
					// a native command run at transaction end, not immediately.
					if (!bNew)
					{
						string del = string.Format("DELETE FROM TIMESTATUS WHERE OWNER = '{0}'", anInst.Reference);
						AlfaNativeSql cmd = new AlfaNativeSql(del);
						cmd.ExecutionType = AQLExecutionType.OnTransactionEnd;
						this.cntx.ModelSource.ExecuteCommandSql(cmd);
					}

					// Phase 1 covers GA to EOL and phase 2 covers EOL to obsolete. The two phases
					// share the EOL date as their boundary.
					AlfaInstance lcInst1 = this.cntx.CreateInstance("TimeStatus");
					lcInst1.PutValue("StartDate", ga);
					lcInst1.PutValue("EndDate", eol);
					lcInst1.PutValue("Status", map.LCPhase1);
					lcInst1.PutValue("Owner", anInst.Reference);
					AlfaInstance lcInst2 = this.cntx.CreateInstance("TimeStatus");
					lcInst2.PutValue("StartDate", eol);
					lcInst2.PutValue("EndDate", ob);
					lcInst2.PutValue("Status", map.LCPhase2);
					lcInst2.PutValue("Owner", anInst.Reference);
				}
			}
		}

		/// <summary>
		/// Resolves a vendor in three steps. First it looks for a match on TP_ID. Next it looks for
		/// a match on NAME; a vendor found this way is adopted by setting its TP_ID and is
		/// refreshed with remote data when some is available. Otherwise it creates a new vendor
		/// from that data. It returns AlfaReference.Empty only when no vendor matches and no data
		/// could be fetched, with bNew still true.
		/// </summary>
		public AlfaReference FindOrCreateVendor(string aManufacturer, out bool bNew, AlfaNameValueCollection aData = null)
		{
			string sql = string.Format("SELECT REFSTR FROM VENDOR WHERE TP_ID = N'{0}'", AlfaSql.GetSqlString(aManufacturer));
			AlfaDataSet ds = this.cntx.ModelSource.GetDataSetSql(sql);

			if (ds != null && ds.Count > 0)
			{
				bNew = false;
				return ds.GetReference(0, "REFSTR");
			}

			sql = string.Format("SELECT REFSTR FROM VENDOR WHERE NAME = N'{0}'", AlfaSql.GetSqlString(aManufacturer));
			ds = cntx.ModelSource.GetDataSetSql(sql);

			if (ds != null && ds.Count > 0)
			{
				bNew = false;
				AlfaReference aRef = ds.GetReference(0, "REFSTR");

				// When the caller passes no data, the vendor is fetched from the API only on this
				// path and the create path. A TP_ID match returns without any HTTP call.
				if (aData == null)
					aData = this.ReadVendor(aManufacturer);

				if (aData == null)
					return aRef;					

				AlfaInstance vendorInst = this.cntx.GetInstanceForUpdate(aRef);

				if (vendorInst != null)
				{
					vendorInst.PutValue("TP_ID", aManufacturer);
					this.UpdateVendorInstance(vendorInst, aData);
				}

				return aRef;
			}

			bNew = true;

			if (aData == null)
				aData = this.ReadVendor(aManufacturer);

			if (aData == null)
				return AlfaReference.Empty;

			return this.CreateVendor(aData);
		}

		/// <summary>
		/// Calls the manufacturer endpoint and returns null when the reply is empty or not in the
		/// expected shape. The expected shape is one object holding a "meta" child and at least one
		/// other child. The first child left after removing meta is taken as the vendor record.
		/// Only the keys in vendorSysAttrs that are present in that record are copied.
		/// </summary>
		public AlfaNameValueCollection ReadVendor(string aManufacturer)
		{			
			string uri = this.config.Service + this.config.Api + "manufacturer/?format=json&manufacturer=" + Uri.EscapeDataString(aManufacturer);
			AlfaHttpClient httpClient = new AlfaHttpClient(this.config.Proxy, this.config.CertificatePath);
			httpClient.AddHeader("Authorization", this.config.Authorization);
			httpClient.Timeout = this.config.Timeout;

			string reply = httpClient.MakeRequest(uri, AlfaHttpVerb.GET);

			if (string.IsNullOrEmpty(reply))
				return null;

			AlfaJsonObjectArray arr = new AlfaJsonObjectArray();
			arr.ReadJson(reply);

			if (arr.Count != 1)
				return null;

			AlfaJsonObject obj = arr[0];

			if (obj.Children == null || obj.Children.Count < 2)
				return null;

			AlfaJsonObject meta = obj.FindFirstChild("meta");

			if (meta == null)
				return null;

			// Removing meta from Children first makes index 0 the first real record, whatever
			// position meta held.
			obj.Children.Remove(meta);
			AlfaJsonObject dir = obj.Children[0];

			AlfaNameValueCollection ret = new AlfaNameValueCollection();

			for (int i = 0; i < this.vendorSysAttrs.Count; ++i)
			{
				string val = dir.Attributes[this.vendorSysAttrs[i]];

				if (val != null)
					ret[this.vendorSysAttrs[i]] = val;

			}

			return ret;
		}

		/// <summary>
		/// Both Name and TP_ID are set to the manufacturer string, so a later FindOrCreateVendor
		/// finds this vendor by its TP_ID.
		/// </summary>
		public AlfaReference CreateVendor(AlfaNameValueCollection aData)
		{
			string importProduct = SolTr.Translate("Import Technopedia Vendor");
			string manufacturer = aData["manufacturer"];

			if (string.IsNullOrEmpty(manufacturer))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The Manufacturer attribute is not defined"));

			AlfaInstance inst = this.cntx.CreateInstance("Vendor");
			inst.PutValue("Name", manufacturer);
			inst.PutValue("TP_ID", manufacturer);
			this.UpdateVendorInstance(inst, aData);

			return inst.Reference;
		}

		/// <summary>
		/// Switches to the en-GB culture for the same reason as UpdateProductInstance, and restores
		/// the caller's culture in finally.
		/// </summary>
		public void UpdateVendorInstance(AlfaInstance anInst, AlfaNameValueCollection aData)
		{
			CultureInfo ci = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
				anInst.PutValue("TP_UPDATE", DateTime.Today);
				// Each fixed field is cleared when its source value is empty, so a refresh removes
				// contact data that the API no longer returns.
				UpdateInstanceProperty(anInst, "Description", aData, "description");
				UpdateInstanceProperty(anInst, "Country", aData, "country");
				UpdateInstanceProperty(anInst, "State", aData, "state");
				UpdateInstanceProperty(anInst, "City", aData, "city");
				UpdateInstanceProperty(anInst, "Street", aData, "street");
				UpdateInstanceProperty(anInst, "Zip", aData, "zip");
				UpdateInstanceProperty(anInst, "Email", aData, "email");
				UpdateInstanceProperty(anInst, "Fax", aData, "fax");
				UpdateInstanceProperty(anInst, "Phone", aData, "phone");
				UpdateInstanceProperty(anInst, "WebSite", aData, "website");
				AlfaClass cls = anInst.Class;
				TechnopediaClassMapping map = this.config.FindClassMappingByName("Vendor");

				if (map != null)
				{
					for (int i = 0; i < map.Attributes.Count; ++i)
					{
						TechnopediaAttributeMapping attr = map.Attributes[i];

						if (this.vendorSysAttrs.Contains(attr.TpAttr))
							continue;

						this.UpdateInstanceProperty(anInst, attr.AlfaAttr, aData, attr.TpAttr);
					}
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = ci;
			}
		}

		/// <summary>
		/// Links an existing vendor to a catalog manufacturer. It throws if another vendor already
		/// holds this TP_ID. Otherwise it overwrites the vendor's Name and TP_ID with the
		/// manufacturer string and refreshes its fields. bNew is always returned as true.
		/// </summary>
		public void ReplaceVendorWithTechnopediaVendor(AlfaNameValueCollection aData, AlfaReference aVendorRef, out bool bNew)
		{
			bNew = true;
			string importProduct = SolTr.Translate("Import Technopedia Vendor");
			string id = aData["manufacturer"];

			if (string.IsNullOrEmpty(id))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The ID attribute is not defined"));

			string sql = string.Format("SELECT REFSTR,NAME FROM VENDOR WHERE TP_ID = N'{0}'", AlfaSql.GetSqlString(id));
			AlfaDataSet ds = this.cntx.ModelSource.GetDataSetSql(sql);

			if (ds != null && ds.Count > 0)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("The vendor '{0}' is already associated with the Technopedia vendor."), ds.GetRefImage(0, "NAME", " ").Image));

			AlfaInstance inst = this.cntx.GetInstanceForUpdate(aVendorRef);

			if (inst == null)
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("Vendor does not exist."));

			inst.PutValue("Name", id);
			inst.PutValue("TP_ID", id);
			this.UpdateVendorInstance(inst, aData);
		}

		/// <summary>
		/// Works like ReplaceVendorProductWithTechnopediaProduct, but on ICTObject rows. An
		/// existing link with the same TP_ID and type makes it throw, and the object is refreshed
		/// with bNew false.
		/// </summary>
		public void ReplaceICTObjectWithTechnopediaProduct(AlfaNameValueCollection aData, AlfaReference aProdRef, out bool bNew)
		{
			bNew = true;
			string importProduct = SolTr.Translate("Import Technopedia Product");
			string id = aData["id"];

			if (string.IsNullOrEmpty(id))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The ID attribute is not defined"));

			string sql = string.Format("SELECT REFSTR,NAME,VERSION FROM ICTOBJECT WHERE TP_ID = N'{0}' AND {1}", AlfaSql.GetSqlString(id), this.GetTPTypePredicate(aData["___TP_TYPE"]));
			AlfaDataSet ds = this.cntx.ModelSource.GetDataSetSql(sql);

			if (ds != null && ds.Count > 0)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("The ICT object '{0}' is already associated with the Technopedia product."), ds.GetRefImage(0, "NAME,VERSION", " v. ").Image));

			AlfaInstance inst = this.cntx.GetInstanceForUpdate(aProdRef);

			if (inst == null)
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("ICT object does not exist."));

			inst.PutValue("TP_ID", id);
			string tpType = aData["___TP_TYPE"];

			if (!string.IsNullOrEmpty(tpType))
				inst.PutValue("TP_TYPE", tpType);

			this.UpdateICTObjectInstance(inst, aData, false);
		}

		/// <summary>
		/// Matches on TP_ID and type predicate in ICTOBJECT. If no row matches it creates an object
		/// and sets bNew true.
		/// </summary>
		public AlfaReference FindOrCreateICTObject(AlfaNameValueCollection aData, out bool bNew)
		{
			string importProduct = SolTr.Translate("Import Technopedia Product");
			string id = aData["id"];

			if (string.IsNullOrEmpty(id))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The ID attribute is not defined"));

			string sql = string.Format("SELECT REFSTR FROM ICTOBJECT WHERE TP_ID = N'{0}' AND {1}", AlfaSql.GetSqlString(id), this.GetTPTypePredicate(aData["___TP_TYPE"]));
			AlfaDataSet ds = this.cntx.ModelSource.GetDataSetSql(sql);

			if (ds != null && ds.Count > 0)
			{
				bNew = false;
				return ds.GetReference(0, "REFSTR");
			}

			bNew = true;
			return this.CreateICTObject(aData);
		}

		/// <summary>
		/// Unlike CreateVendorProduct, this requires only id and product_name. Version and
		/// manufacturer are not validated.
		/// </summary>
		public AlfaReference CreateICTObject(AlfaNameValueCollection aData)
		{
			string importProduct = SolTr.Translate("Import Technopedia Product");
			string id = aData["id"];

			if (string.IsNullOrEmpty(id))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The ID attribute is not defined"));

			if (string.IsNullOrEmpty(aData["product_name"]))
				throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The Product Name attribute is not defined"));

			AlfaInstance inst = this.cntx.CreateInstance("ICTObject");
			inst.PutValue("TP_ID", id);

			string tpType = aData["___TP_TYPE"];

			if (!string.IsNullOrEmpty(tpType))
				inst.PutValue("TP_TYPE", tpType);

			string tpStereotype = aData["___TP_STEREOTYPE"];

			if (!string.IsNullOrEmpty(tpStereotype))
				inst.SetStereotypeAndID(tpStereotype);

			this.UpdateICTObjectInstance(inst, aData, true);

			return inst.Reference;
		}

		/// <summary>
		/// Follows the product update under the en-GB culture with a smaller set of steps.
		/// StartDate comes from create_date, and no version, lifecycle phases or EndDate are
		/// written.
		/// </summary>
		public void UpdateICTObjectInstance(AlfaInstance anInst, AlfaNameValueCollection aData, bool bNew)
		{
			CultureInfo ci = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();

			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
				string importProduct = SolTr.Translate("Import Technopedia Product");
				string id = aData["id"];

				if (string.IsNullOrEmpty(id))
					throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The ID attribute is not defined"));

				string prodName = aData["product_name"];

				if (string.IsNullOrEmpty(prodName))
					throw new AlfaSolutionException(importProduct + ":" + SolTr.Translate("The Product Name attribute is not defined"));

				anInst.PutValue("TP_UPDATE", DateTime.Today);
				anInst.PutValue("Name", prodName);
				UpdateInstanceProperty(anInst, "TP_CATEGORY", aData, "cat_taxonomy2012_id");
				DateTime ga = DateTime.MinValue;
				string att = aData["create_date"];

				if (!string.IsNullOrEmpty(att))
					ga = this.ParseDate(att);

				// A missing or unparsable create_date writes MinValue as the StartDate.
				anInst.PutValue("StartDate", ga);
				AlfaClass cls = anInst.Class;
				TechnopediaClassMapping map = this.config.FindClassMappingByName("ICTObject");

				if (map != null)
				{
					for (int i = 0; i < map.Attributes.Count; ++i)
					{
						TechnopediaAttributeMapping attr = map.Attributes[i];

						if (this.prodSysAttrs.Contains(attr.TpAttr))
							continue;

						this.UpdateInstanceProperty(anInst, attr.AlfaAttr, aData, attr.TpAttr);
					}
				}

				// Reads back the TP_CATEGORY written above, so that write must come first.
				this.AssignICTObjectToCategory(anInst);

				string manu = aData["manufacturer"];

				if (!string.IsNullOrEmpty(manu))
				{
					bool bManuNew;
					AlfaReference manuRef = this.FindOrCreateVendor(manu, out bManuNew);

					if (!AlfaReference.IsNullOrEmpty(manuRef))
					{
						anInst.PutValue("Vendor", manuRef);
					}
					else
					{
						anInst.ClearValue("Vendor");
					}
				}
				else
				{
					anInst.ClearValue("Vendor");
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = ci;
			}
		}

		/// <summary>
		/// Like AssignProductToCategory, but looks up the category in ICTOBJECTCATEGORY.
		/// </summary>
		public void AssignICTObjectToCategory(AlfaInstance anInst)
		{
			string catID = this.cntx.GetStrValue(anInst, "TP_CATEGORY");

			if (!string.IsNullOrEmpty(catID))
			{
				string sql = string.Format("SELECT REFSTR FROM ICTOBJECTCATEGORY WHERE TP_ID = N'{0}'", AlfaSql.GetSqlString(catID));
				AlfaDataSet ds = this.cntx.ModelSource.GetDataSetSql(sql);

				if (!AlfaDataSet.IsNullOrEmpty(ds))
					this.cntx.AddRelation(anInst.Reference, "Category", ds.GetReference(0, "REFSTR"));
			}
		}

		/// <summary>
		/// Accepts only the exact form yyyy-MM-dd under the invariant culture, so the thread
		/// culture has no effect. The two sentinel dates checked below, as well as any string that
		/// fails to parse, map to MinValue. MinValue means "unknown" everywhere else in this class.
		/// </summary>
		public DateTime ParseDate(string aVal)
		{
			try
			{
				DateTime dt = DateTime.ParseExact(aVal, "yyyy-MM-dd", CultureInfo.InvariantCulture);

				if (dt.Equals(new DateTime(2999, 12, 31)) || dt.Equals(new DateTime(1900, 1, 1)))
					dt = DateTime.MinValue;

				return dt;
			}
			catch
			{
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Writes one source attribute into one property. Properties that are missing, not
		/// persistent or static are left untouched. An empty source value clears the property. Real
		/// and Integer values are parsed under the current thread culture, and a value that fails
		/// to parse leaves the old value in place. Dates go through ParseDate. Value types not
		/// listed in the switch are ignored.
		/// </summary>
		private void UpdateInstanceProperty(AlfaInstance anInst, string aPropName, AlfaNameValueCollection aData, string anAttr)
		{
			AlfaProperty prop = anInst.Class.GetProperty(aPropName);

			if (prop == null || !prop.IsPersistent || prop.IsStatic)
				return;

			string val = aData[anAttr];

			if (string.IsNullOrEmpty(val))
			{
				anInst.ClearValue(prop.Name);
				return;
			}

			switch (prop.Type)
			{
				case AlfaValueType.String:
				case AlfaValueType.Text:
				case AlfaValueType.RichText:
				{
					anInst.PutValue(prop.Name, val);
					break;
				}

				case AlfaValueType.Real:
				{
					double dVal;

					if (double.TryParse(val, out dVal))
						anInst.PutValue(prop.Name, dVal);
					
					break;
				}

				case AlfaValueType.Integer:
				{
					int iVal;

					if (int.TryParse(val, out iVal))
						anInst.PutValue(prop.Name, iVal);

					break;
				}

				case AlfaValueType.Date:
				{
					anInst.PutValue(prop.Name, this.ParseDate(val));
					break;
				}

				case AlfaValueType.Boolean:
				{
					// Only "YES" or "Y", in any letter case, become true. Every other non-empty
					// value becomes false.
					if (val.Equals("YES", StringComparison.InvariantCultureIgnoreCase) || val.Equals("Y", StringComparison.InvariantCultureIgnoreCase))
					{
						anInst.PutValue(prop.Name, true);
					}
					else
					{
						anInst.PutValue(prop.Name, false);
					}

					break;
				}
			}
		}

		/// <summary>
		/// Pages through the taxonomy endpoint, following meta "next" until it is empty or a reply
		/// has the wrong shape. It then links the categories into a tree and returns the roots. For
		/// example, A has no parent, B has parent A, and C has a parent that was never received.
		/// The result is roots [A] with A.Children [B], and C appears nowhere.
		/// </summary>
		public List<TechnopediaCategory> ReadCategories(AlfaStrArray tpAttrs = null)
		{
			AlfaHttpClient httpClient = new AlfaHttpClient(this.config.Proxy, this.config.CertificatePath);
			string host = this.config.Service;
			string uri = host + this.config.Api + "taxonomy2012/?format=json&limit=" + this.config.DataPortion.ToString();
			httpClient.AddHeader("Authorization", this.config.Authorization);
			httpClient.Timeout = this.config.Timeout;

			List<TechnopediaCategory> roots = new List<TechnopediaCategory>();
			Hashtable hash = new Hashtable();

			// The three attributes the tree needs are adjoined to the caller's list, so the list
			// passed in is changed by this call.
			if (tpAttrs != null)
			{
				tpAttrs.Adjoin("taxonomy2012");
				tpAttrs.Adjoin("cat_taxonomy2012_id");
				tpAttrs.Adjoin("parent_id");
			}

			while (true)
			{
				string reply = httpClient.MakeRequest(uri, AlfaHttpVerb.GET);

				if (string.IsNullOrEmpty(reply))
					break;

				AlfaJsonObjectArray arr = new AlfaJsonObjectArray();
				arr.ReadJson(reply);

				if (arr.Count != 1)
					break;

				AlfaJsonObject obj = arr[0];

				if (obj.Children == null || obj.Children.Count < 2)
					break;

				AlfaJsonObject meta = obj.FindFirstChild("meta");

				if (meta == null)
					break;

				obj.Children.Remove(meta);

				for (int i = 0; i < obj.Children.Count; ++i)
				{
					AlfaJsonObject dir = obj.Children[i];

					// Records flagged with any non-empty to_be_deleted value, or with no name, are
					// skipped entirely.
					if (!string.IsNullOrEmpty(dir.Attributes["to_be_deleted"]))
						continue;

					string name = dir.Attributes["taxonomy2012"];

					if (string.IsNullOrEmpty(name))
						continue;

					string id = dir.Attributes["cat_taxonomy2012_id"];
					string parentId = dir.Attributes["parent_id"];
					TechnopediaCategory tpCat = new TechnopediaCategory(name, id, parentId);
					// Categories are keyed by id. A later record with the same id replaces the
					// earlier one.
					hash[id] = tpCat;

					if (tpAttrs != null)
					{
						AlfaNameValueCollection data = new AlfaNameValueCollection();

						foreach (string tpAttr in tpAttrs)
							data[tpAttr] = dir.Attributes[tpAttr];

						tpCat.Data = data;
					}
				}

				uri = meta.Attributes["next"];

				if (string.IsNullOrEmpty(uri))
					break;

				// The "next" value is treated as a path relative to the service host, so it is
				// prefixed with the host before the next request.
				uri = host + uri;
			}

			IDictionaryEnumerator en = hash.GetEnumerator();

			while (en.MoveNext())
			{
				TechnopediaCategory cat = en.Value as TechnopediaCategory;

				if (string.IsNullOrEmpty(cat.ParentId))
				{
					roots.Add(cat);
				}
				else
				{
					TechnopediaCategory parent = hash[cat.ParentId] as TechnopediaCategory;

					if (parent != null)
						parent.Children.Add(cat);
				}
			}

			return roots;
		}

		/// <summary>
		/// Throws when the class name is unknown. Otherwise it loads every existing row of the
		/// class's table and maps both NAME and TP_ID to REFSTR in one table. Each root then
		/// creates or matches its subtree against that table with an empty parent reference.
		/// </summary>
		public void CreateCategories(List<TechnopediaCategory> roots, string aClassName)
		{
			AlfaClass alfaClass = this.cntx.FindClassByName(aClassName);

            if (alfaClass == null)
				throw new AlfaSolutionException(SolTr.Translate("The Technopedia category has an invalid class name."));

				string sql = string.Format("SELECT REFSTR,NAME,TP_ID FROM {0}", alfaClass.DBTableName);
				AlfaDataSet ds = this.cntx.ModelSource.GetDataSetSql(sql);
				Hashtable all = new Hashtable();

				for (int i = 0; i < ds.Count; ++i)
				{
					string aRef = ds.GetString(i, "REFSTR");
					all[ds.GetString(i, "NAME")] = aRef;
					all[ds.GetString(i, "TP_ID")] = aRef;
				}

				for (int i = 0; i < roots.Count; ++i)
					roots[i].CreateInstance(this.cntx, alfaClass, AlfaReference.Empty, all);

			// After the tree is written, an automated-translation event is registered when the
			// translation service asks for it. A failure while registering is only logged, so the
			// imported categories stay in place.
			if (AlfaTranslationServiceInfo.GenerateAutoTranslateClassEvent(this.cntx.ModelSource, aClassName, alfaClass))
            {
                Dictionary<string, string> args = new Dictionary<string, string>();
                args.Add("@ClassName", aClassName);

                try
                {
                    this.cntx.ModelSource.EventManager.RegisterEvent("GetAutomatedTranslations_For_Class", AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, args, "");
				}
                catch (Exception ex)
                {
					QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
				}
            }
        }

		/// <summary>
		/// Normalizes a raw record in place. ___TP_TYPE is always set. For "Hardware", product,
		/// model and last availability are copied to product_name, version and end_of_life_date.
		/// For the empty type, which is the software case, software becomes product_name only for
		/// ICTObject. In both cases the type-specific product id is copied to cat_product_id, and
		/// to id for ICTObject. Other type values get only ___TP_TYPE.
		/// </summary>
		public void UnifyData(NameValueCollection aData, string aTPType, string aClassName = "VendorProduct")
		{
			aData["___TP_TYPE"] = aTPType;
			TechnopediaClassMapping map = this.config.FindClassMappingByName(aClassName);

			switch (aTPType)
			{
				case "Hardware":
				{
					string val = aData["product"];

					if (!string.IsNullOrEmpty(val))
						aData["product_name"] = val;

					val = aData["model"];

					if (!string.IsNullOrEmpty(val))
						aData["version"] = val;

					val = aData["last_availability_date"];

					if (!string.IsNullOrEmpty(val))
						aData["end_of_life_date"] = val;

					val = aData["cat_hw_product_id"];

					if (!string.IsNullOrEmpty(val))
					{
						if (aClassName == "ICTObject")
							aData["id"] = val;

						aData["cat_product_id"] = val;
					}

					if (map != null)
					{
						// The stereotype is taken from the class mapping and later applied by the
						// Create methods. A blank value leaves ___TP_STEREOTYPE unset.
						string hw = map.HW_Stereotype;

						if (!string.IsNullOrWhiteSpace(hw))
							aData["___TP_STEREOTYPE"] = hw;
					}

					break;
				}

				case "":
				{
					if (aClassName == "ICTObject")
					{
						string val = aData["software"];

						if (!string.IsNullOrEmpty(val))
							aData["product_name"] = val;
					}

					string val1 = aData["cat_sw_product_id"];

					if (!string.IsNullOrEmpty(val1))
					{
						if (aClassName == "ICTObject")
							aData["id"] = val1;

						aData["cat_product_id"] = val1;
					}

					if (map != null)
					{
						string sw = map.SW_Stereotype;

						if (!string.IsNullOrWhiteSpace(sw))
							aData["___TP_STEREOTYPE"] = sw;
					}

					break;
				}
			}
		}

		/// <summary>
		/// Returns an SQL fragment with a leading space. Only the exact value "Hardware" matches
		/// TP_TYPE = 'Hardware'. Every other value, including null or empty, matches rows whose
		/// TP_TYPE is NULL, which is how software records are stored.
		/// </summary>
		public string GetTPTypePredicate(string aTPType)
		{
			if (!string.IsNullOrEmpty(aTPType) && aTPType == "Hardware")
				return " TP_TYPE = N'Hardware'";
			else
				return " TP_TYPE IS NULL";
		}

		/// <summary>
		/// Parses JSON into the array. On any failure it throws a plain Exception whose message
		/// contains the parser error and the full input text.
		/// </summary>
		public static void ReadJson(AlfaJsonObjectArray anArray, string aStr)
		{
			try
			{
				anArray.ReadJson(aStr);
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("JSON Parser Exception '{0}' for: {1}", ex.Message, aStr));
			}
		}

		/// <summary>
		/// Holds an id, type and name, each defaulting to an empty string rather than null.
		/// </summary>
		public class ProductInfo
		{
			public ProductInfo()
			{
			}

			public string Id { get; set; } = "";

			public string Type { get; set; } = "";

			public string Name { get; set; } = "";
		}
	}
}
