/*
 * Synchronises vendors, vendor products, ICT objects and category trees in the model database with
 * a remote catalog REST service, and writes every change with hand-built SQL. The vendor, vendor
 * product and ICT object handlers each read the rows that carry a TP_ID and request the matching
 * JSON record. They compare its last_modified_date with the stored TP_UPDATE, then update the row,
 * clear a TP_ID that answers 404, or create and merge linked records. The handlers share an
 * UpdateContext that InitUpdateContext builds once per instance, holding TP_ID lookup hashes,
 * class mappings, merge property lists and the references created in this run. UpdateVendorProduct
 * loads the ICT object hash from the database only while it is still null, so running
 * UpdateICTObject first in the same instance decides which ICT objects it finds. Each handler
 * switches the thread culture to en-GB and restores it in a finally block.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest.v1;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;


namespace ITPlanSolution
{
	/// <summary>
	/// Registered under "ADIF_ImportHandler". The four public methods marked "OnProcess" are the
	/// handler entry points and take the import and the entry being processed. The private methods
	/// are helpers they share, and most of them reach the shared state through uContext.
	/// </summary>
	[AlfaClassAttribute("ADIF_ImportHandler")]
	public class ADIF_TechnopediaImport : AlfaExecutable
	{
		/// <summary>
		/// Stays null until InitUpdateContext first runs. From then on the same context, with every
		/// hash and created-object entry in it, is reused by later handler calls on this instance.
		/// </summary>
		private UpdateContext uContext;
		/// <summary>
		/// Result codes of the create, merge, repair and update helpers. UpdateVendorProduct reacts
		/// only to Created, Updated and Repaired_VP_ToUpdate. The other values leave the vendor
		/// product's link handling to the date comparison alone.
		/// </summary>
		private enum OperationStatus
		{
			Created = 1, 
			Repaired = 2, 
			Repaired_VP_ToUpdate = 3, 
			NotCreated = 4, 
			NotRepaired = 5, 
			TP_NotFound = 6, 
			NotUpdated = 7, 
			ToSkip = 8, 
			ObjectNotFound = 9, 
			Updated = 10,
			Error = 11
		}

		/// <summary>
		/// Lookup state shared by the handlers and helpers. Most fields are filled in
		/// InitUpdateContext. CategoryHash and ICTObjects are set later by the handlers themselves.
		/// </summary>
		private class UpdateContext 
		{
			/// <summary>
			/// When true, UpdateICTObject passes each ICT object's stored TP_UPDATE as the
			/// threshold to CheckAndCreateVendorProducts. That method then skips releases created
			/// before that day.
			/// </summary>
			public bool UseThresholdDate = true;
			/// <summary>
			/// Maps a category class name to its TP_ID-to-reference hash. SetCategoryHash fills it,
			/// so each category class is queried at most once per context.
			/// </summary>
			public Dictionary<string, Dictionary<string, AlfaReference>> ClassCategories;
			/// <summary>
			/// The hash currently selected by SetCategoryHash. UpdateVendorProductData and
			/// UpdateICTObjectData read it for CATEGORY, so it must be set before they run.
			/// </summary>
			public Dictionary<string, AlfaReference> CategoryHash;
			/// <summary>
			/// Keyed by the vendor TP_ID. CreateNewVendor stores the manufacturer text as TP_ID, so
			/// the manufacturer strings from the JSON rows serve directly as keys here.
			/// </summary>
			public Dictionary<string, AlfaReference> VendorHash;
			public TechnopediaClassMapping ICTOClassMapping;
			public TechnopediaClassMapping VPClassMapping;
			public AlfaClass VPClass;
			public AlfaClass ICTOClass;
			/// <summary>
			/// Used as a set of every reference inserted through this context (ICT objects, vendor
			/// products, category rows). UpdateVendorProduct checks it when choosing which
			/// duplicate vendor product to drop.
			/// </summary>
			public Dictionary<AlfaReference, AlfaReference>	CreatedObjects;
			/// <summary>
			/// Null means not loaded yet. UpdateICTObject replaces it with a new hash of the rows
			/// it reads. UpdateVendorProduct fills it from the database only while it is null.
			/// </summary>
			public Dictionary<string, AlfaReference> ICTObjects;
			public TechnopediaManager TPM;
			/// <summary>
			/// Set by UpdateVendorProduct when some ICT object has TP_UPDATE but no TP_ID. It
			/// enables the repair lookups in HandleICTObjectFromVPUpdate.
			/// </summary>
			public bool RepairRequired;
			/// <summary>
			/// Property name to catalog attribute name. GetWhereStatementForMerge turns these pairs
			/// into the WHERE terms that find an unlinked row to merge with.
			/// </summary>
			public Dictionary<string, string> ICTOMergeProps;
			public Dictionary<string, string> VPMergeProps;
		} // class Updatecontext



		/// <summary>
		/// Refreshes every vendor product that has a TP_ID. It first removes duplicate TP_IDs, then
		/// fetches each record from the software or hardware endpoint. It resolves or creates the
		/// linked ICT object and rewrites the row through UpdateVendorProductData when the remote
		/// data is newer or the link needs repair. A web error other than 404 aborts the whole run.
		/// </summary>
		[AlfaMethodAttribute("ADIF_ImportHandler", "OnProcess")]
		public void UpdateVendorProduct(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			// The clone is restored in finally. en-GB matters for culture-sensitive calls further
			// down, such as double.TryParse in GetAttributeUpdateSql, which uses the current
			// culture.
			var saveInvariant = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			try {
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
				InitUpdateContext();
				TechnopediaManager tpMgr = this.uContext.TPM;
				string productUrlFormat = "";
				// {0} is filled either with "schema" for the connection check or with a vendor
				// product TP_ID.
				string swProductUrlFormat = tpMgr.Config.Service + tpMgr.Config.Api + "software_extended/{0}/?format=json";
				string hwProductUrlFormat = tpMgr.Config.Service + tpMgr.Config.Api + "hardware_extended/{0}/?format=json";

				AlfaHttpClient client = new AlfaHttpClient(tpMgr.Config.Proxy, tpMgr.Config.CertificatePath);
				client.AddHeader("Authorization", tpMgr.Config.Authorization);
				client.Timeout = tpMgr.Config.Timeout;

				// The schema request acts as a connection test. An empty answer throws before any
				// row is read or changed.
				string schema = client.MakeRequest(string.Format(swProductUrlFormat, "schema"));
				if (string.IsNullOrEmpty(schema))
				{
					throw new Exception(SolTr.Translate("Cannot retrieve schema from Technopedia. Invalid Technopedia connection"));
				}

				string msg1 = "TP_ID not found:\t'{0}'\tfor Vendor Product:\t'{1}'\t({2}).\tValue cleansed.";
				string msg2 = "Database update exception:\t'{0}'\tfor Vendor Product:\t'{1}'\t({2}).\tRecord skipped.";
				string msg4 = "Fatal Web Exception URL: {0}";

				TechnopediaClassMapping vpMap = tpMgr.Config.FindClassMappingByName("VendorProduct");
				AlfaClass ictoCls = Cntx.FindClassByName("VendorProduct");
				TechnopediaClassMapping ictoMap = tpMgr.Config.FindClassMappingByName("ICTObject");
				string sql = "";
				AlfaDataSet ds = null;

				// Counts ICT objects that were synchronised once (TP_UPDATE set) but have lost
				// their TP_ID. A count above zero switches on the repair branch later. A value of
				// Int32.MinValue is treated like no rows.
				sql = "SELECT COUNT(REFSTR) FROM ICTOBJECT WHERE TP_ID IS NULL AND TP_UPDATE IS NOT NULL";
				ds = Cntx.ModelSource.GetDataSetSql(sql);
				uContext.RepairRequired = false;
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{
					int rc = ds[0].GetInt(0);
					if ((rc != Int32.MinValue) && (rc > 0))
					{
						uContext.RepairRequired = true;
					}
				}

				sql = "SELECT REFSTR,NAME,VERSION,TP_ID,TP_UPDATE,TP_TYPE,VENDOR,ICTOBJECT FROM VENDORPRODUCT WHERE TP_ID IS NOT NULL";
				ds = Cntx.ModelSource.GetDataSetSql(sql);
				// Keeps a hash that UpdateICTObject built earlier in this context, so the ICT
				// objects it recorded are the ones cat_product_id is matched against.
				if (uContext.ICTObjects == null) {
					uContext.ICTObjects = this.CreateIdHash("ICTObject");
				}
				// Selects the vendor product category hash, so CATEGORY in UpdateVendorProductData
				// maps to VendorProductCategory rows.
				SetCategoryHash("VendorProductCategory");
				GetVendorHash();
				// One row survives per TP_ID. The first row is kept. A later row that was created
				// in this run is dropped. Otherwise the kept row is dropped and the later one
				// takes its place. Example with rows A, B, C sharing one TP_ID and none created
				// here: B drops A, C drops B, so C survives. If B had been created in this run, B
				// is dropped and A stays.
				Dictionary<string, AlfaReference> vpHash = new Dictionary<string, AlfaReference>();
				Dictionary<AlfaReference, AlfaReference> delHash = new Dictionary<AlfaReference, AlfaReference>();

				for (int i = 0; i < ds.Count; i++) {
					string tpID = ds.GetString(i, "TP_ID");
					AlfaReference row = ds.GetReference(i, "REFSTR");
					AlfaReference oldRow = null;
					if (!vpHash.TryGetValue(tpID, out oldRow)) {
						vpHash.Add(tpID, row);
						continue;
					}
					if (uContext.CreatedObjects.ContainsKey(row)) {
						delHash.Add(row, row);
						continue;
					}
					delHash.Add(oldRow, oldRow);
					vpHash[tpID] = row;
				}
				// Each delete runs on its own, and a failure is only logged. The row stays in
				// delHash, so the second loop still skips it even if it remains in the table.
				foreach (var row in delHash.Keys) 
				{
					string delSql = string.Format("DELETE FROM VENDORPRODUCT WHERE REFSTR = '{0}'", row);
					try {
						anImport.Database.ExecuteSql(delSql);
					}
					catch (Exception ex1) {
						anImport.LogWriter.WriteError(ex1.Message);
					}
				}

				// One info object is reused. Reset clears the previous row's values, including
				// SetTP_UPDATE, before each row is filled.
				VendorProductInfo vpInfo = new VendorProductInfo();
				for (int i = 0; i < ds.Count; i++)
				{
					AlfaReference row = ds.GetReference(i, "REFSTR");
					if (delHash.ContainsKey(row)) {
						continue;
					}
					string name = ds.GetString(i, "NAME");
					string version = ds.GetString(i, "VERSION");
					AlfaReference vendRef = ds.GetReference(i, "VENDOR");
					AlfaReference prodRef = ds.GetReference(i, "ICTOBJECT");
					vpInfo.Reset();
					vpInfo.Reference = row;
					vpInfo.Name = name;
					vpInfo.Version = version;
					vpInfo.ICTObject = prodRef;
					string vpFullName = vpInfo.FullName;

					string TP_ID = ds.GetString(i, "TP_ID");
					DateTime lastUpdate = ds.GetDate(i, "TP_UPDATE");
					string tp_type = ds.GetString(i, "TP_TYPE");

					// Only the exact text "Hardware" selects the hardware endpoint. Any other
					// TP_TYPE, including null, uses the software endpoint.
					if (tp_type == "Hardware")
					{
						productUrlFormat = hwProductUrlFormat;
					}
					else
					{
						productUrlFormat = swProductUrlFormat;
					}


					string productUrl = string.Format(productUrlFormat, TP_ID);
					string data = "";
					try
					{
						data = client.MakeRequest(productUrl);
					}
					catch (WebException ex)
					{
						// A 404 means the catalog no longer knows this TP_ID. The column is
						// cleared and the row skipped. If clearing fails, the database error is
						// logged instead of the not-found message.
						if (IsNotFoundException(ex))
						{
							string upd = "UPDATE VENDORPRODUCT SET TP_ID = NULL ";
							upd += string.Format(" WHERE REFSTR = '{0}'", row);
							try
							{
								anImport.Database.ExecuteSql(upd);
							}
							catch (Exception ex2)
							{
								anImport.LogWriter.WriteError(string.Format(msg2, ex2.Message, vpFullName, row.ToRefString()));
								continue;
							}
							anImport.LogWriter.WriteError(string.Format(msg1, TP_ID, vpFullName, row.ToRefString()));
							continue;
						}

						// A timeout gets an extra log line. Every non-404 web error is logged with
						// its URL and rethrown, which ends the loop; only the culture reset in
						// finally still runs.
						if (IsTimeoutException(ex))
						{
							anImport.LogWriter.WriteError(Tr.Translate("Timeout URL: ") + productUrl);
						}
						anImport.LogWriter.WriteError(String.Format(msg4, productUrl));
						throw;
					}

					if (!String.IsNullOrEmpty(data))
					{
						AlfaJsonObjectArray jsonList = new AlfaJsonObjectArray();
						TechnopediaManager.ReadJson(jsonList, data);
						if (jsonList.Count >= 1)
						{
							NameValueCollection tpRow = jsonList[0].Attributes;
							// UnifyData runs before any key is read, so "id", "cat_product_id" and
							// the keys used in UpdateVendorProductData are read after it has
							// processed the row.
							tpMgr.UnifyData(tpRow, tp_type, "VendorProduct");
							var tkn = tpRow["id"];

							// The answer must echo the stored TP_ID exactly. A missing or
							// different id leaves the row untouched.
							if (string.IsNullOrEmpty(tkn)||(tkn != TP_ID))
							{
								continue;
							}

							var tpLastUpdate = tpRow["last_modified_date"];
							if (String.IsNullOrEmpty(tpLastUpdate))
							{
								continue;
							}
							// ParseDate gives MinValue for anything that is not yyyy-MM-dd, so a
							// record with an unreadable modification date is skipped.
							DateTime newLastUpdate = this.ParseDate(tpLastUpdate);
							if (newLastUpdate == DateTime.MinValue)
							{
								continue;
							}

							bool repairProduct = false;
							bool updateLastUpdate = true;
							AlfaReference newIctoRef = AlfaReference.Empty;
							// cat_product_id names the catalog ICT product. A known id that
							// differs from the current ICTOBJECT column forces a rewrite. An
							// unknown id goes to HandleICTObjectFromVPUpdate. When the id is
							// absent, newIctoRef stays empty and any rewrite below sets ICTOBJECT
							// to NULL.
							var tp_catopid = tpRow["cat_product_id"];
							if (!String.IsNullOrEmpty(tp_catopid))
							{
								OperationStatus ictOperation = OperationStatus.NotUpdated;
								if (!this.uContext.ICTObjects.TryGetValue(tp_catopid, out newIctoRef))
								{
									ictOperation = OperationStatus.ObjectNotFound;
									(newIctoRef, ictOperation) = HandleICTObjectFromVPUpdate(anImport, tp_type, tp_catopid, vpInfo);
									// Caching the resolved reference lets later vendor products
									// with the same cat_product_id find it in the hash instead of
									// asking the service again.
									if (!newIctoRef.IsEmpty) {
										this.uContext.ICTObjects.Add(tp_catopid, newIctoRef);
									}
									// Created and Updated force the rewrite. Repaired_VP_ToUpdate
									// forces it but first leaves TP_UPDATE unchanged. Every other
									// status, Error included, leaves repairProduct false, and an
									// empty newIctoRef still clears ICTOBJECT if the date check
									// lets the row through.
									switch (ictOperation) 
									{
										case OperationStatus.Updated:
										case OperationStatus.Created:
										{
											repairProduct = true;
											break;
										}
										case OperationStatus.Repaired_VP_ToUpdate: 
										{
											repairProduct = true;
											updateLastUpdate = false;
											break;
										}
										case OperationStatus.Error: {
											break;
										}
									}

								}
								else if (! newIctoRef.Equals(prodRef)) {
									repairProduct = true;								
								}
							}
							// Stored day later than the remote day means the row is current,
							// unless a repair forces the rewrite. Equal days are processed.
							if ((lastUpdate > newLastUpdate) && (!repairProduct ))
							{
								continue;
							}
							// TP_UPDATE is stamped whenever the remote record is not older. So
							// Repaired_VP_ToUpdate keeps the old TP_UPDATE only when the repair
							// alone triggered the rewrite.
							if (lastUpdate <= newLastUpdate) {
								updateLastUpdate = true;
							}

							vpInfo.SetTP_UPDATE = updateLastUpdate;
							vpInfo.ICTObject = newIctoRef;
							// The returned status is not checked here. A failed update has already
							// been logged inside UpdateVendorProductData.
							UpdateVendorProductData(anImport, tpRow, vpInfo);
						}
					}
				}
			} finally {
					Thread.CurrentThread.CurrentCulture = saveInvariant;
			}
		}

		/// <summary>
		/// Builds one UPDATE for the vendor product from the catalog row and runs it. On success it
		/// also rewrites the lifecycle entries. Returns Updated only if the UPDATE itself
		/// succeeded, and Error otherwise. A lifecycle failure is logged but does not change the
		/// result.
		/// </summary>
		private OperationStatus UpdateVendorProductData(ADIF_Import anImport, NameValueCollection aData, VendorProductInfo anInfo)
		{
			var saveInvariant = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			OperationStatus result = OperationStatus.Error;
			try {
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
				TechnopediaManager tpMgr = this.uContext.TPM;
				string msg2 = "Database update exception:\t'{0}'\tfor Vendor Product:\t'{1}'\t({2}).\tRecord skipped.";
				string vpFullName = anInfo.FullName;

				string data = "";
				string sql = "UPDATE VENDORPRODUCT SET ";
				// TP_UPDATE carries its own trailing comma because NAME is always appended next
				// without one. When SetTP_UPDATE is false the SET list therefore starts with NAME.
				if (anInfo.SetTP_UPDATE) {
					string updDateSql = AlfaSql.GetDateSql(DateTime.Today, anImport.Database.DriverType);
					sql += "TP_UPDATE =" + updDateSql;
					sql += ", ";
				}
				// NAME and VERSION fall back to the values already stored when the catalog sends
				// none. ALIAS, SUITE and EDITION are cleared to NULL instead.
				data = aData["product_name"];
				if (! string.IsNullOrEmpty(data))
				{
					sql += "NAME = " + this.GetSqlString(data);
				}
				else {
					sql += "NAME = " + this.GetSqlString(anInfo.Name);
				}
				data = aData["version"];
				if (! string.IsNullOrEmpty(data))
				{
					sql += ", VERSION = " + this.GetSqlString(data);
				}
				else {
					sql += ", VERSION = " + this.GetSqlString(anInfo.Version);
				}
				data = aData["product_alias"];
				if (!string.IsNullOrEmpty(data))
				{
					sql += ", ALIAS = " + this.GetSqlString(data);
				}
				else
				{
					sql += ", ALIAS = NULL";
				}
				// The key read here is "suite_name", the same one CreateNewVendorProduct reads.
				data = aData["suite_name"];
				if (!string.IsNullOrEmpty(data))
				{
					sql += ", SUITE = " + this.GetSqlString(data);
				}
				else
				{
					sql += ", SUITE = NULL";
				}
				data = aData["edition"];
				if (!string.IsNullOrEmpty(data))
				{
					sql += ", EDITION = " + this.GetSqlString(data);
				}
				else
				{
					sql += ", EDITION = NULL";
				}
				DateTime genAvDate = DateTime.MinValue;
				data = aData["general_availability_date"];
				if (! String.IsNullOrEmpty(data))
				{
					genAvDate = ParseDate(data);
				}
				DateTime endLifeDate = DateTime.MinValue;
				data = aData["end_of_life_date"];
				if (! String.IsNullOrEmpty(data))
				{
					endLifeDate = ParseDate(data);
				}
				DateTime obsDate = DateTime.MinValue;
				data = aData["obsolete_date"];
				if (!String.IsNullOrEmpty(data))
				{
					obsDate = ParseDate(data);
				}

				// Orders the two end dates so end-of-life is never after obsolete. Example:
				// end-of-life on day 20 and obsolete on day 10 become end-of-life day 10 and
				// obsolete day 20.
				if ((endLifeDate != DateTime.MinValue) && (obsDate != DateTime.MinValue) && (obsDate < endLifeDate)) {
					DateTime temp = endLifeDate;
					endLifeDate = obsDate;
					obsDate = temp;
				}

				// artificialEndDate becomes true only when the start date below is derived rather
				// than read, and it is written to TP_ARTIFICIAL_GADATE.
				bool artificialEndDate = false;
				DateTime startDate = DateTime.MinValue;
				if (genAvDate != DateTime.MinValue) {
					startDate = genAvDate;
				}
				// The end date takes the first known value of obsolete, end-of-life, then general
				// availability. Example: with only a general availability date, start and end are
				// the same day.
				DateTime endDate =  obsDate;
				if (endDate == DateTime.MinValue)
				{
					endDate = endLifeDate;
				}
				if (endDate == DateTime.MinValue)
				{
					endDate = genAvDate;
				}

				// Without a general availability date, the start is derived from the end date
				// minus DefaultGADatePeriod years. Example: period 3 and an end in year Y give a
				// start on the same day in year Y-3. A period of 0 or less disables this.
				if ((startDate == DateTime.MinValue) && (tpMgr.Config.DefaultGADatePeriod > 0) && (endDate != DateTime.MinValue))
				{
					startDate = endDate.AddYears(-tpMgr.Config.DefaultGADatePeriod);
					artificialEndDate = true;
					genAvDate = startDate;
				}
				// GetFieldUpdateSql writes NULL for DateTime.MinValue, so unknown start and end
				// dates clear the columns rather than keeping old values.
				sql += ", " + this.GetFieldUpdateSql(startDate, "STARTDATE", anImport.Database.DriverType);
				sql += ", " + this.GetFieldUpdateSql(endDate, "ENDDATE", anImport.Database.DriverType);
				sql += ", " + this.GetFieldUpdateSql(artificialEndDate, "TP_ARTIFICIAL_GADATE", anImport.Database.DriverType);

				// CATEGORY is only written when the taxonomy id is found in the selected category
				// hash. Otherwise the stored category is kept, unlike VENDOR, which is cleared
				// when no manufacturer is given.
				data = aData["cat_taxonomy2012_id"];
				AlfaReference catRef;
				if (!string.IsNullOrEmpty(data) && this.uContext.CategoryHash.TryGetValue(data, out catRef))
				{
					sql += string.Format(", CATEGORY = '{0}'", catRef);
				}

				if (! anInfo.ICTObject.IsEmpty) 
				{
					sql += string.Format(", ICTOBJECT = '{0}'", anInfo.ICTObject);
				}
				else {
					sql += ", ICTOBJECT = NULL";
				}

				// The manufacturer text is the vendor key. An unknown one creates a vendor whose
				// TP_ID is that text. Only a non-empty result is cached, so a failed insert is
				// tried again for the next row with the same manufacturer.
				data = aData["manufacturer"];
				if (!string.IsNullOrEmpty(data))
				{
					AlfaReference vendorRef;
					if (!uContext.VendorHash.TryGetValue(data, out vendorRef))
					{
						vendorRef = this.CreateNewVendor(anImport, data, vpFullName, anInfo.Reference);
						if (! vendorRef.IsEmpty) {
							uContext.VendorHash.Add(data, vendorRef);
						}
					}
					if (!vendorRef.IsEmpty) {
						sql += string.Format(", VENDOR = '{0}'", vendorRef);
					}
					else {
						sql += ", VENDOR = NULL";
					}
				} 
				else {
					sql += ", VENDOR = NULL";
				}

				// Extra configured attributes are appended. GetAttributeUpdateSql returns an empty
				// string for properties that are missing, static or not persistent, and those add
				// no term.
				if (this.uContext.VPClassMapping != null)
				{
					for (int i = 0; i < this.uContext.VPClassMapping.Attributes.Count; i++)
					{
						TechnopediaAttributeMapping attrMap = this.uContext.VPClassMapping.Attributes[i];
						data = this.GetAttributeUpdateSql(aData, this.uContext.VPClass, attrMap.AlfaAttr, attrMap.TpAttr);
						if (!String.IsNullOrEmpty(data))
						{
							sql += "," + data;
						}
					}
				}
				sql += string.Format(" WHERE REFSTR = '{0}'", anInfo.Reference);

				// A failed UPDATE is logged and leaves result at Error, which also prevents the
				// lifecycle rewrite below.
				try {
					anImport.Database.ExecuteSql(sql);
					result = OperationStatus.Updated;
				}
				catch (Exception ex2)
				{
					anImport.LogWriter.WriteError(string.Format(msg2, ex2.Message, vpFullName, anInfo.Reference.ToRefString()));
				}
				try {
					if (result == OperationStatus.Updated) {
						// Passes the possibly derived start date and the end-of-life and obsolete
						// dates after the swap above, so the two lifecycle phases are ordered
						// consistently.
						this.UpdateProductLifeCycle(anImport, tpMgr, anInfo.Reference, startDate, endLifeDate, obsDate);
					}
				}
				catch (Exception ex2)
				{
					anImport.LogWriter.WriteError(string.Format(msg2, ex2.Message, vpFullName, anInfo.Reference.ToRefString()));
				}

			} finally {
					Thread.CurrentThread.CurrentCulture = saveInvariant;
			}
			return result;
		}

		/// <summary>
		/// Refreshes every vendor with a TP_ID by querying the manufacturer search endpoint with
		/// the TP_ID as the search value. It works with its own TechnopediaManager and does not use
		/// the shared context.
		/// </summary>
		[AlfaMethodAttribute("ADIF_ImportHandler", "OnProcess")]
		public void UpdateVendor(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			var saveInvariant = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			try {
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
				TechnopediaManager tpMgr = new TechnopediaManager(this.Cntx);
				string productUrl = tpMgr.Config.Service + tpMgr.Config.Api + "manufacturer/?format=json&manufacturer={0}";

				AlfaHttpClient client = new AlfaHttpClient(tpMgr.Config.Proxy, tpMgr.Config.CertificatePath);
				client.AddHeader("Authorization", tpMgr.Config.Authorization);
				client.Timeout = tpMgr.Config.Timeout;

				// Connection test. An empty schema answer throws before any vendor is read.
				string ver = client.MakeRequest(tpMgr.Config.Service + tpMgr.Config.Api + "manufacturer/schema/?format=json");
				if (string.IsNullOrEmpty(ver))
				{
					throw new Exception(SolTr.Translate("Cannot retrieve schema from Technopedia. Invalid Technopedia connection"));
				}

				string msg1 = "TP_ID not found:\t'{0}'\tfor Vendor:\t'{1}'\t({2}).\tValue cleansed.";
				string msg2 = "Database update exception:\t'{0}'\tfor Vendor:\t'{1}'\t({2}).\tRecord skipped.";
				string msg4 = "Fatal Web Exception URL: {0}";

				TechnopediaClassMapping vndMap = tpMgr.Config.FindClassMappingByName("Vendor");
				AlfaClass vndCls = this.Cntx.FindClassByName("Vendor");
				string sql = "SELECT REFSTR,NAME,TP_ID,TP_UPDATE FROM VENDOR WHERE TP_ID IS NOT NULL";
				AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
				string data = "";

				for (int i = 0; i < ds.Count; i++)
				{
					AlfaReference row = ds.GetReference(i, "REFSTR");
					string name = ds.GetString(i, "NAME");
					string TP_ID = ds.GetString(i, "TP_ID");
					DateTime lastUpdate = ds.GetDate(i, "TP_UPDATE");

					// The TP_ID goes into a query string parameter here rather than a path
					// segment, so it is escaped.
					string executionurl = string.Format(productUrl, Uri.EscapeDataString(TP_ID));
					data = "";
					try
					{
						data = client.MakeRequest(executionurl);
					}
					catch (WebException ex)
					{
						if (IsNotFoundException(ex))
						{
							string upd = "UPDATE VENDOR SET TP_ID = NULL ";
							upd += string.Format(" WHERE REFSTR = '{0}'", row);
							try
							{
								anImport.Database.ExecuteSql(upd);
							}
							catch (Exception ex2)
							{
								anImport.LogWriter.WriteError(string.Format(msg2, ex2.Message, name, row.ToRefString()));
								continue;
							}
							anImport.LogWriter.WriteError(string.Format(msg1, TP_ID, name, row.ToRefString()));
							continue;
						}
						anImport.LogWriter.WriteError(String.Format(msg4, executionurl));
						throw;
					}

					if (!String.IsNullOrEmpty(data))
					{
						AlfaJsonObjectArray jsonList = new AlfaJsonObjectArray();
						TechnopediaManager.ReadJson(jsonList, data);
						if (jsonList.Count >= 1)
						{
							AlfaJsonObject jsonObj = jsonList[0];
							// The answer is a list object whose "meta" child is removed first. No
							// other children means the search found nothing, so TP_ID is cleared
							// and the not-found message is logged.
							if (jsonObj.Children != null)
							{
								AlfaJsonObject meta = jsonObj.FindFirstChild("meta");
								if (meta != null)
								{
									jsonObj.Children.Remove(meta);
									if (jsonObj.Children.Count == 0) {
										string upd = "UPDATE VENDOR SET TP_ID = NULL ";
										upd += string.Format(" WHERE REFSTR = '{0}'", row);
										anImport.Database.ExecuteSql(upd);
										anImport.LogWriter.WriteError(string.Format(msg1, TP_ID, ds.GetString(i,"NAME"), row.ToRefString()));
									}
									else {
										// Only the first search hit is used. Its manufacturer must
										// equal the stored TP_ID exactly, case included, or the
										// vendor is skipped.
										NameValueCollection tpRow = jsonObj.Children[0].Attributes;
										var tkn = tpRow["manufacturer"];

										if (string.IsNullOrEmpty(tkn)||(tkn != TP_ID))
										{
											continue;
										}

										var tpLastUpdate = tpRow["last_modified_date"];
										if (String.IsNullOrEmpty(tpLastUpdate))
										{
											continue;
										}
										DateTime newLastUpdate = this.ParseDate(tpLastUpdate);
										if (newLastUpdate == DateTime.MinValue)
										{
											continue;
										}

										// Rewrites the vendor when the stored TP_UPDATE is not
										// later than the remote date, and stamps TP_UPDATE with
										// today.
										if (lastUpdate <= newLastUpdate)
										{
											string msg = "UPDATE VENDOR SET ";
											string updDateSql = AlfaSql.GetDateSql(DateTime.Today, anImport.Database.DriverType);
											msg += "TP_UPDATE =" + updDateSql;
											tkn = tpRow["manufacturer"];
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += ", NAME = " + this.GetSqlString(tkn);
											}
											else
											{
												msg += ", NAME = " + this.GetSqlString(name);
											}

											// Fixed vendor property to catalog key pairs. Each
											// returns an empty string when the vendor class lacks
											// the property, and then nothing is appended.
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "ShortName", "symbol");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "Description", "description");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "Country", "country");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "City", "City");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "Street", "street");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "Zip", "zip");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "Email", "email");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "Fax", "fax");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "Phone", "phone");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}
											tkn = this.GetAttributeUpdateSql(tpRow, vndCls, "WebSite", "website");
											if (!string.IsNullOrEmpty(tkn))
											{
												msg += "," + tkn;
											}

											// Configured mappings are added after the fixed pairs,
											// so a column named in both gets two assignments in
											// the same statement.
											if (vndMap != null)
											{
												for (int a = 0; a < vndMap.Attributes.Count; a++)
												{
													TechnopediaAttributeMapping attrMap = vndMap.Attributes[a];
													tkn = this.GetAttributeUpdateSql(tpRow, vndCls, attrMap.AlfaAttr, attrMap.TpAttr);
													if (!String.IsNullOrEmpty(tkn))
													{
														msg += "," + tkn;
													}
												}
											}

											msg += string.Format(" WHERE REFSTR = '{0}'", row);

											try
											{
												anImport.Database.ExecuteSql(msg);
											}
											catch (Exception ex2)
											{
												anImport.LogWriter.WriteError(string.Format(msg2, ex2.Message, name, row.ToRefString()));
											}
										}
									}
								}
							}
						}
					}
				}
			} finally {
					Thread.CurrentThread.CurrentCulture = saveInvariant;
			}
		}

		/// <summary>
		/// Refreshes every ICT object with a TP_ID from the software or hardware product endpoint.
		/// For subscribed objects it then looks for catalog releases that have no vendor product
		/// yet. It also rebuilds the context's ICT object hash from the rows it reads, which
		/// UpdateVendorProductData relies on later in the same context.
		/// </summary>
		[AlfaMethodAttribute("ADIF_ImportHandler", "OnProcess")]
		public void UpdateICTObject(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			var saveInvariant = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			try {
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
				InitUpdateContext();
				TechnopediaManager tpMgr = this.uContext.TPM;
				string executionurl = "";

				string swurl = tpMgr.Config.Service + tpMgr.Config.Api + "sw_product/{0}/?format=json";
				string hwurl = tpMgr.Config.Service + tpMgr.Config.Api + "hw_product/{0}/?format=json";
				// The key that must echo the TP_ID depends on the type, so it is switched together
				// with the URL for each row.
				string id_field = "cat_sw_product_id";

				AlfaHttpClient client = new AlfaHttpClient(tpMgr.Config.Proxy, tpMgr.Config.CertificatePath);
				client.AddHeader("Authorization", tpMgr.Config.Authorization);
				client.Timeout = tpMgr.Config.Timeout;
				string schema = client.MakeRequest(string.Format(swurl, "schema"));
				if (string.IsNullOrEmpty(schema))
				{
					throw new Exception(SolTr.Translate("Cannot retrieve schema from Technopedia. Invalid Technopedia connection"));
				}

				string msg1 = "TP_ID not found:\t'{0}'\tfor ICT Object:\t'{1}'\t({2}).\tValue cleansed.";
				string msg2 = "Database update exception:\t'{0}'\tfor ICT Object:\t'{1}'\t({2}).\tRecord skipped.";
				string msg4 = "Fatal Web Exception URL: {0}";

				TechnopediaClassMapping prodMap = tpMgr.Config.FindClassMappingByName("ICTObject");
				AlfaClass prodCls = this.Cntx.FindClassByName("ICTObject");
				string sql = "SELECT REFSTR,NAME,TP_ID,TP_UPDATE,TP_TYPE,VENDOR,TP_SUBSCRIBED,TP_SUBSCRIPTIONLEVEL FROM ICTOBJECT WHERE TP_ID IS NOT NULL";
				AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
				SetCategoryHash("ICTObjectCategory");
				var vphash = GetVendorProductHash();
				// Replaced before the loop and filled for every row read, including rows skipped
				// later because of errors or older dates.
				uContext.ICTObjects = new Dictionary<string, AlfaReference>();

				for (int i = 0; i < ds.Count; i++)
				{
					AlfaReference row = ds.GetReference(i, "REFSTR");
					string name = ds.GetString(i, "NAME");
					AlfaReference vendRef = ds.GetReference(i, "VENDOR");
					
					bool TP_Subscribed = ds.GetBool(i, "TP_SUBSCRIBED");
					string TP_SubscriptionLevel = ds.GetString(i, "TP_SUBSCRIPTIONLEVEL", false);
					string TP_ID = ds.GetString(i, "TP_ID");
					DateTime lastUpdate = ds.GetDate(i, "TP_UPDATE");
					string tp_type = ds.GetString(i, "TP_TYPE");
					if (tp_type == "Hardware")
					{
						executionurl = hwurl;
						id_field = "cat_hw_product_id";
					}
					else
					{
						executionurl = swurl;
						id_field = "cat_sw_product_id";
					}

					uContext.ICTObjects[TP_ID] = row;
					// With UseThresholdDate off, the threshold stays MinValue and
					// CheckAndCreateVendorProducts accepts releases of any creation date.
					DateTime thresholdDate = DateTime.MinValue;
					if (uContext.UseThresholdDate) {
						thresholdDate = lastUpdate;
					}

					string productUrl = string.Format(executionurl, TP_ID);
					string data = "";
					try
					{
						data = client.MakeRequest(productUrl);
					}
					catch (WebException ex)
					{
						// A 404 clears TP_ID and skips the row. Other web errors are logged and
						// rethrown, which ends the run.
						if (IsNotFoundException(ex))
						{
							string upd = "UPDATE ICTOBJECT SET TP_ID = NULL ";
							upd += string.Format(" WHERE REFSTR = '{0}'", row);
							try
							{
								anImport.Database.ExecuteSql(upd);
							}
							catch (Exception ex2)
							{
								anImport.LogWriter.WriteError(string.Format(msg2, ex2.Message, name, row.ToRefString()));
								continue;
							}
							anImport.LogWriter.WriteError(string.Format(msg1, TP_ID, name, row.ToRefString()));
							continue;
						}
						if (IsTimeoutException(ex))
						{
							anImport.LogWriter.WriteError(Tr.Translate("Timeout URL: ") + productUrl);
						}
						anImport.LogWriter.WriteError(String.Format(msg4, productUrl));
						throw;
					}

					if (!String.IsNullOrEmpty(data))
					{
						AlfaJsonObjectArray jsonList = new AlfaJsonObjectArray();
						TechnopediaManager.ReadJson(jsonList, data);
						if (jsonList.Count >= 1)
						{
							NameValueCollection tpRow = jsonList[0].Attributes;
							tpMgr.UnifyData(tpRow, tp_type, "VendorProduct");
							var tkn = tpRow[id_field];
							if (string.IsNullOrEmpty(tkn)||(tkn != TP_ID))
							{
								continue;
							}

							var tpLastUpdate = tpRow["last_modified_date"];
							if (String.IsNullOrEmpty(tpLastUpdate))
							{
								continue;
							}
							DateTime newLastUpdate = this.ParseDate(tpLastUpdate);
							if (newLastUpdate == DateTime.MinValue)
							{
								continue;
							}

							// Stored data newer than the remote: no rewrite, but subscribed
							// objects are still checked for new releases. Otherwise the row is
							// rewritten, and subscribed objects are checked only if that rewrite
							// succeeded.
							bool needsUpdate = (lastUpdate <= newLastUpdate);
							bool _updateVPs = false;
							if (lastUpdate > newLastUpdate) {
								if (TP_Subscribed)
								{
									try {
										// Failures while creating vendor products are logged per
										// ICT object, so one failing object does not stop the
										// loop.
										CheckAndCreateVendorProducts(anImport, name, row, client, tpMgr, TP_ID, tp_type, TP_SubscriptionLevel, thresholdDate, vphash);
									}
									catch (Exception ex2) {
										anImport.LogWriter.WriteError(string.Format(msg2, ex2.Message, name, row.ToRefString()));
									}
								}							
							}
							else {
								needsUpdate = this.UpdateICTObjectData(anImport, tpRow, row, name) == OperationStatus.Updated;
								_updateVPs = needsUpdate && TP_Subscribed;
							}
							if (_updateVPs) {
								try {
									CheckAndCreateVendorProducts(anImport, name, row, client, tpMgr, TP_ID, tp_type, TP_SubscriptionLevel, thresholdDate, vphash);
								}
								catch (Exception ex2) {
									anImport.LogWriter.WriteError(string.Format(msg2, ex2.Message, name, row.ToRefString()));
								}
							}
						}
					}
				}
			} finally {
					Thread.CurrentThread.CurrentCulture = saveInvariant;
			}
		}

		/// <summary>
		/// Builds one UPDATE for an ICT object. It always stamps TP_UPDATE with today, takes NAME
		/// from product_name or else from aFullName, and sets STARTDATE from create_date or to
		/// NULL. Returns Updated when the statement ran and Error otherwise. It restores the saved
		/// culture but does not change it, so it runs under the caller's culture.
		/// </summary>
		private OperationStatus UpdateICTObjectData(ADIF_Import anImport, NameValueCollection aData, AlfaReference aProdRef, string aFullName)
		{
			OperationStatus result = OperationStatus.Error;
			var saveInvariant = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			string msg2 = "Database update exception:\t'{0}'\tfor ICT Object:\t'{1}'\t({2}).\tRecord skipped.";
			try {
				string data = "";
				string vpFullName = aFullName;
				string sql = "UPDATE ICTOBJECT SET ";
				string updDateSql = AlfaSql.GetDateSql(DateTime.Today, anImport.Database.DriverType);
				sql += "TP_UPDATE =" + updDateSql;
				data = aData["product_name"];
				if (!string.IsNullOrEmpty(data))
				{
					sql += ", NAME = " + this.GetSqlString(data);
				}
				else
				{
					sql += ", NAME = " + this.GetSqlString(aFullName);
				}
				DateTime startDate = DateTime.MinValue;
				data = aData["create_date"];
				if (!string.IsNullOrEmpty(data))
				{
					startDate = this.ParseDate(data);
				}

				if (startDate != DateTime.MinValue) {
					sql += ", STARTDATE = " + AlfaSql.GetDateSql(startDate, anImport.Database.DriverType);
				}
				else {
					sql += ", STARTDATE = NULL";
				}

				// As for vendor products, CATEGORY is written only when the taxonomy id is in the
				// currently selected category hash.
				string catID = aData["cat_taxonomy2012_id"];
				AlfaReference catRef;
				if (!string.IsNullOrEmpty(catID) && this.uContext.CategoryHash.TryGetValue(catID, out catRef))
				{
					sql += string.Format(", CATEGORY = '{0}'", catRef);
				}

				data = aData["manufacturer"];
				if (!string.IsNullOrEmpty(data))
				{
					AlfaReference vendorRef;
					if (!uContext.VendorHash.TryGetValue(data, out vendorRef))
					{
						vendorRef = this.CreateNewVendor(anImport, data, aFullName, aProdRef);
						if (! vendorRef.IsEmpty) {
							uContext.VendorHash.Add(data, vendorRef);
						}
					}
					if (!vendorRef.IsEmpty) {
						sql += string.Format(", VENDOR = '{0}'", vendorRef);
					}
					else {
						sql += ", VENDOR = NULL";
					}
				} 
				else {
					sql += ", VENDOR = NULL";
				}

				if (this.uContext.ICTOClassMapping != null)
				{
					for (int i = 0; i < this.uContext.ICTOClassMapping.Attributes.Count; i++)
					{
						TechnopediaAttributeMapping attrMap = this.uContext.ICTOClassMapping.Attributes[i];
						data = this.GetAttributeUpdateSql(aData, this.uContext.ICTOClass, attrMap.AlfaAttr, attrMap.TpAttr);
						if (!String.IsNullOrEmpty(data))
						{
							sql += "," + data;
						}
					}
				}
				sql += string.Format(" WHERE REFSTR = '{0}'", aProdRef);

				try {
					anImport.Database.ExecuteSql(sql);
					result = OperationStatus.Updated;
					// Returning inside the try still runs the finally block, so the culture is
					// restored on this path as well.
					return result;
				}
				catch (Exception ex2)
				{
					anImport.LogWriter.WriteError(string.Format(msg2, ex2.Message, aFullName, aProdRef.ToRefString()));
				}

			} finally {
					Thread.CurrentThread.CurrentCulture = saveInvariant;
			}
			return result;
		}

		/// <summary>
		/// Rebuilds category trees for every class listed in TPSyncScope. Classes that fail
		/// CheckCategoryClass are logged and dropped. The attribute names of all remaining classes
		/// are collected so one ReadCategories call fetches everything, and the same trees are then
		/// applied to each class.
		/// </summary>
		[AlfaMethodAttribute("ADIF_ImportHandler", "OnProcess")]
		public void UpdateCategory(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			var saveInvariant = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			try {
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
				InitUpdateContext();
				TechnopediaManager tpMgr = new TechnopediaManager(this.Cntx);

				AlfaStrArray classNames = new AlfaStrArray(tpMgr.Config.TPSyncScope);

				// Iterating backwards keeps the indexes of unchecked entries valid while RemoveAt
				// shortens the list.
				for (int i = classNames.Count - 1; i >= 0; i--) {
					if (! this.CheckCategoryClass(classNames[i])) {
						anImport.LogWriter.WriteError(String.Format("Category class {0} is not valid for update", classNames[i]));
						classNames.RemoveAt(i);
					}
				}
				// With no valid class left, nothing is requested from the service.
				if (classNames.Count == 0) {
					return;
				}

				var techCategProps = new AlfaStrArray();
				foreach (var className in classNames) {
					var cls = this.Cntx.ModelSource.FindClassByName(className);
					if (cls == null) {
						continue;
					}
					TechnopediaClassMapping classMapping = tpMgr.Config.FindClassMappingByName(cls.Name);
					if (classMapping == null) {
						continue;
					}
					foreach (var atMap in classMapping.Attributes) {
						techCategProps.Adjoin(atMap.TpAttr);
					}
				}

				List<TechnopediaCategory> roots = tpMgr.ReadCategories(techCategProps);

				foreach (var className in classNames) {
					var cls = this.Cntx.ModelSource.FindClassByName(className);
					if (cls == null) {
						continue;
					}
					this.UpdateClassCategories(anImport, tpMgr, roots, cls);
				}
			} finally {
					Thread.CurrentThread.CurrentCulture = saveInvariant;
			}
		}
		/// <summary>
		/// State for one category class pass. IdDict maps TP_ID to (row, parent) as loaded from the
		/// table and grows with inserts. HandledDict records each TP_ID met in the tree. TPUpdate
		/// is fixed to the day the pass starts.
		/// </summary>
		private class CategoryUpdate
		{
			public AlfaClass CategoryClass {get;set;}
			public ADIF_Import Import {get;set;}
			public TechnopediaManager TPM {get;set;}
			public AlfaRelationManager RM {get;set;}
			public Dictionary<string,Tuple<AlfaReference,AlfaReference>> IdDict {get;set;} = new Dictionary<string,Tuple<AlfaReference,AlfaReference>>();
			public Dictionary<string,AlfaReference> HandledDict {get;set;} = new Dictionary<string, AlfaReference>();
			public DateTime TPUpdate = DateTime.Today;
		}

		private void UpdateClassCategories(ADIF_Import anImport, TechnopediaManager aMngr, List<TechnopediaCategory> roots, AlfaClass aClass)
		{
			
			var idDict = this.CreateIdParentHash(aClass.Name, "BelongsTo");
			Dictionary<string,AlfaReference> handledIdDict = new Dictionary<string, AlfaReference>();
			// The pass works from a fresh TP_ID-to-parent hash and a relation manager on the model
			// source, which UpdateCategory and its helpers share.
			CategoryUpdate cu = new CategoryUpdate {Import=anImport, CategoryClass=aClass, IdDict=this.CreateIdParentHash(aClass.Name, "BelongsTo"), HandledDict = new Dictionary<string, AlfaReference>(), TPM=aMngr, RM= new AlfaRelationManager(Cntx.ModelSource)};

			foreach (TechnopediaCategory root in roots)
			{
				UpdateCategory(cu, root, null);
			} // for category

			string msg2 = "Database update exception:\t'{0}'\t\t{1} Unknown id '{2}' not removed for {3}.";
			// Rows whose TP_ID did not appear anywhere in the tree lose their TP_ID. They are not
			// deleted, so other records that reference them keep those references.
			foreach (var catId in cu.IdDict.Keys) {
				Tuple<AlfaReference, AlfaReference> catRef;
				if (cu.IdDict.TryGetValue(catId, out catRef)) 
				{
					var curRef = catRef.Item1;
					AlfaReference handledRef;
					if (! cu.HandledDict.TryGetValue(catId, out handledRef)) {
						string upd = string.Format("UPDATE {0} SET TP_ID = NULL WHERE REFSTR = '{1}'", aClass.DBTableName,curRef);
						try {
							anImport.Database.ExecuteSql(upd);
						}
						catch (Exception ex) {
							anImport.LogWriter.WriteError(string.Format(msg2, ex.Message, aClass.Caption, catId, curRef));
						}
					}
				}
			}
		}

		/// <summary>
		/// Depth-first walk. An unknown TP_ID is inserted under aParentRef and a known one is
		/// updated. If the insert fails, currentRef is empty, so the children are inserted without
		/// a BelongsTo parent. A TP_ID that occurs twice in the tree is updated again at its second
		/// position.
		/// </summary>
		private void UpdateCategory(CategoryUpdate aCatUpdate, TechnopediaCategory aCategory, AlfaReference aParentRef)
		{
			Tuple<AlfaReference,AlfaReference> idData;
			AlfaReference currentRef;
			if (! aCatUpdate.IdDict.TryGetValue(aCategory.Id, out idData))
			{
				currentRef = InsertCategoryInstance(aCatUpdate, aCategory, aParentRef);
				aCatUpdate.IdDict[aCategory.Id] = new Tuple<AlfaReference,AlfaReference>(currentRef, aParentRef);
			}
			else {
				currentRef = idData.Item1;
				UpdateCategoryInstance(aCatUpdate, aCategory, aParentRef);
			}
			aCatUpdate.HandledDict[aCategory.Id] = currentRef;

			foreach (TechnopediaCategory child in aCategory.Children) {
				this.UpdateCategory(aCatUpdate, child, currentRef);			
			}

		}

		/// <summary>
		/// Inserts one category row and returns its reference, or an empty reference if the INSERT
		/// fails. ID is the class prefix, a dash and the reserved instance number; for example,
		/// prefix P and instance 42 give P-42.
		/// </summary>
		private AlfaReference InsertCategoryInstance(CategoryUpdate aCatUpdate, TechnopediaCategory aCategory, AlfaReference aParentRef) 
		{
			string msg2 = "Database insert exception:\t'{0}'\t\t{1} '{2}' {3} not created.";
			AlfaClass cls = aCatUpdate.CategoryClass;
			TechnopediaClassMapping mapping = aCatUpdate.TPM.Config.FindClassMappingByName(cls.Name);
			int instId = aCatUpdate.Import.ReserveInstanceId(cls, 1);
			AlfaReference row = new AlfaReference(cls.Id, instId, 0);
			string instGuid = AlfaGuid.New();
			string newId = cls.IDPrefix + "-" + instId.ToString(System.Globalization.CultureInfo.InvariantCulture);

			string catId = aCategory.Id;

			AlfaSlimRelation rel = null;
			AlfaStrArray fields = new AlfaStrArray();
			AlfaStrArray values = new AlfaStrArray();

			fields.Add("REFSTR");
			values.Add(row.ToSqlString());

			fields.Add("INSTGUID");
			values.Add("'" + instGuid + "'");

			fields.Add("MANDATEMASK");
			values.Add("1");

			fields.Add("ALFA_INSTID");
			values.Add(instId.ToString(System.Globalization.CultureInfo.InvariantCulture));

			fields.Add(cls.DBFieldName("ID"));
			values.Add("N'" + newId + "'");

			fields.Add(cls.DBFieldName("Name"));
			values.Add("N'" + (aCategory.Name ?? "").Replace("'", "''") + "'");

			fields.Add(cls.DBFieldName("TP_ID"));
			values.Add("N'" + (aCategory.Id ?? "").Replace("'", "''") + "'");

			fields.Add(cls.DBFieldName("TP_UPDATE"));
			values.Add(AlfaCore.AlfaSql.GetDateSql(aCatUpdate.TPUpdate, Cntx.ModelSource.DatabaseDriver));

			// A parent sets both the BelongsTo column and a ConsistsOf relation. The relation is
			// inserted only after the row exists.
			if (! AlfaReference.IsNullOrEmpty(aParentRef))
			{
				fields.Add(cls.DBFieldName("BelongsTo"));
				values.Add(aParentRef.ToSqlString());
				rel = new AlfaSlimRelation(aParentRef, "ConsistsOf", row);
			}

			// Mapped attributes go through GetAttributeInsertSql, which skips a field already in
			// the list, so the fixed columns above cannot be overwritten by a mapping.
			if ((mapping != null) &&( aCategory.Data != null)) 
			{
				for (int i = 0; i < mapping.Attributes.Count; i++)
				{
					TechnopediaAttributeMapping attrMap = mapping.Attributes[i];
					GetAttributeInsertSql(aCategory.Data, cls, attrMap.AlfaAttr, attrMap.TpAttr, fields, values);
				}
			}

			string sql = "INSERT INTO {0} ({1}) VALUES({2})";
			sql = string.Format(sql, cls.DBTableName, fields.ToCommaString(), values.ToCommaString());
			// On success the row is recorded in CreatedObjects and in IdDict, so a second
			// occurrence of the same TP_ID is updated instead of inserted again.
			try {
				aCatUpdate.Import.Database.ExecuteSql(sql);
				if (rel != null) {
					AlfaSlimRelationArray r = new AlfaSlimRelationArray();
					r.Add(rel);
					aCatUpdate.RM.InsertRelations(r);
				}
				uContext.CreatedObjects.Add(row, row);
				aCatUpdate.IdDict[aCategory.Id] = new Tuple<AlfaReference,AlfaReference>(row, aParentRef);
			}
			catch (Exception ex) {
				aCatUpdate.Import.LogWriter.WriteError(string.Format(msg2, ex.Message, cls.Caption, aCategory.Name, catId));
				row = new AlfaReference();
			}

			return row;
		}

		/// <summary>
		/// Rewrites name, TP_UPDATE and mapped attributes of an existing category row and moves it
		/// when the parent differs from the one stored in IdDict. Mapped values go through
		/// GetFieldUpdateSql, which returns an empty string for null, so such attributes add no
		/// term.
		/// </summary>
		private void UpdateCategoryInstance(CategoryUpdate aCatUpdate, TechnopediaCategory aCategory, AlfaReference aParentRef) 
		{
			Tuple<AlfaReference,AlfaReference> catData;
			if (! aCatUpdate.IdDict.TryGetValue(aCategory.Id, out catData)) {
				return;
			}
			string msg2 = "Database update exception:\t'{0}'\t\t{1} '{2}' {3} not updated.";
			AlfaClass cls = aCatUpdate.CategoryClass;
			TechnopediaClassMapping mapping = aCatUpdate.TPM.Config.FindClassMappingByName(cls.Name);
			var row = catData.Item1;
			var curParent = catData.Item2;

			string sql = string.Format("UPDATE {0} SET ", cls.DBTableName);
			string updDateSql = AlfaSql.GetDateSql(aCatUpdate.TPUpdate, aCatUpdate.Import.Database.DriverType);
			sql += "TP_UPDATE =" + updDateSql;
			sql += ", NAME = " + this.GetSqlString(aCategory.Name);

			if ((mapping != null) &&( aCategory.Data != null)) 
			{
				foreach (TechnopediaAttributeMapping attrMap in mapping.Attributes)
				{
					AlfaProperty prop = cls.GetProperty(attrMap.AlfaAttr);
					if ((prop != null) && (prop.IsPersistent) && (!prop.IsStatic))
					{
						var fieldUpdateSql = GetFieldUpdateSql(aCategory.Data[attrMap.TpAttr], cls.DBFieldName(prop), aCatUpdate.Import.Database.DriverType);
						if (!String.IsNullOrEmpty(fieldUpdateSql))
						{
							sql += "," + fieldUpdateSql;
						}
					}
				}
			}
			var relsToDel = new AlfaSlimRelationArray();
			var relsToIns = new AlfaSlimRelationArray();
			// A parent change is applied as delete old relation, update row, insert new relation.
			// Losing the parent removes the relation and clears the BelongsTo column.
			if (! AlfaReference.IsNullOrEmpty(curParent)) {
				if (AlfaReference.IsNullOrEmpty(aParentRef) || (!curParent.Equals(aParentRef))) {
					var r1 = new AlfaSlimRelation(curParent, "ConsistsOf", row);
					relsToDel.Add(r1);
					if (AlfaReference.IsNullOrEmpty(aParentRef)) {
						sql += ", " + cls.DBFieldName("BelongsTo") + " = NULL";
					}
				}
			}
			if (! AlfaReference.IsNullOrEmpty(aParentRef))
			{
				if (AlfaReference.IsNullOrEmpty(curParent) || (!aParentRef.Equals(curParent))) {
					var r1 = new AlfaSlimRelation(aParentRef, "ConsistsOf", row);
					relsToIns.Add(r1);
					sql += ", " + GetFieldUpdateSql(aParentRef.ToRefString(), cls.DBFieldName("BelongsTo"), aCatUpdate.Import.Database.DriverType);
				}
			}
			// The table name and row are inserted directly, so the statement text is never used
			// as a format string.
			sql += string.Format(" WHERE REFSTR = '{0}'", row);

			// The old relation is deleted first, then the row is updated, then the new relation is
			// inserted. An exception at any step is logged and the steps after it are not run.
			try {
				if (relsToDel.Count > 0) {
					aCatUpdate.RM.DeleteRelations(relsToDel);
				}
				aCatUpdate.Import.Database.ExecuteSql(sql);
				if (relsToIns.Count > 0) {
					aCatUpdate.RM.InsertRelations(relsToIns);
				}
			}
			catch (Exception ex) {
				aCatUpdate.Import.LogWriter.WriteError(string.Format(msg2, ex.Message, cls.Caption, aCategory.Name, row.ToRefString()));
			}
		}

		/// <summary>
		/// Pages through the catalog releases of one ICT product and adds a vendor product for each
		/// release not yet known. Depending on the mapping mode, a release is created, merged into
		/// an unlinked vendor product, or merged first and created when no match exists. vpHash is
		/// shared by the caller across ICT objects and gains every reference obtained here.
		/// </summary>
		private void CheckAndCreateVendorProducts(ADIF_Import anImport, string anICTObjectName, AlfaReference anICTObjectRef, AlfaHttpClient client, TechnopediaManager aMngr, 
			string anICTTP_ID, string aTPType,  string aTPSubsciptionLevel, DateTime aThresholdDate, Dictionary<string, AlfaReference> vpHash)
		{
			TechnopediaClassMapping vpMap = aMngr.Config.FindClassMappingByName("VendorProduct");

			string executionurl = "";
			string swurl = aMngr.Config.Service + aMngr.Config.Api + "software_extended/?format=json&cat_sw_product_id={0}&limit={1}";
			string hwurl = aMngr.Config.Service + aMngr.Config.Api + "hardware_extended/?format=json&cat_hw_product_id={0}&limit={1}";

			// Without a vendor product mapping, the mode defaults to Create. Mode None stops
			// before any request.
			var initStereo = TechnopediaClassMapping.UpdateMode.Create;
			if (vpMap != null) {
				initStereo = vpMap.Mode;
			}

			if (initStereo == TechnopediaClassMapping.UpdateMode.None) {
				return;
			}

			string stereo = "";
			if (aTPType == "Hardware")
			{
				executionurl = hwurl;
				// Hardware requests only react to the hidden-products level. Software requests map
				// each level to a filter, and any other level text adds no filter.
				if (aTPSubsciptionLevel == TechnopediaSubsciptionLevel.AllReleasesIncludingHidden)
				{
					executionurl += "&show_all=y";
				}
				if (vpMap != null) {
					stereo = vpMap.HW_Stereotype;
				}
			}
			else
			{
				if (vpMap != null) {
					stereo = vpMap.SW_Stereotype;
				}
				executionurl = swurl;
				switch (aTPSubsciptionLevel)
				{
					case TechnopediaSubsciptionLevel.AllReleases: { break; }
					case TechnopediaSubsciptionLevel.MajorRelease: { executionurl += "&is_major_release=Y"; break; }
					case TechnopediaSubsciptionLevel.MinorRelease: { executionurl += "&is_major_release=N"; break; }
					case TechnopediaSubsciptionLevel.AllReleasesIncludingHidden:
						{
							executionurl += "&show_all=y";
							break;
						}
				} //switch (aTPSubsciptionLevel)
			} // sw subscriptions
			
			// {0} is the ICT product TP_ID and {1} the page size from DataPortion.
			string productUrl = string.Format(executionurl, anICTTP_ID, aMngr.Config.DataPortion.ToString(System.Globalization.CultureInfo.InvariantCulture));
			while (true) {
				string data = client.MakeRequest(productUrl);
				if (string.IsNullOrEmpty(data))
				{
					break;
				}
				AlfaJsonObjectArray jsonList = new AlfaJsonObjectArray();
				TechnopediaManager.ReadJson(jsonList, data);
				// A usable page is one root object with at least two children, meaning "meta" plus
				// at least one release. Anything else ends the paging.
				if (jsonList.Count != 1)
				{
					break;
				}
				AlfaJsonObject root = jsonList[0];
				if ((root.Children == null) || (root.Children.Count < 2))
				{
					break;
				}

				AlfaJsonObject meta = root.FindFirstChild("meta");				
				if (meta == null)
				{
					break;
				}
				root.Children.Remove(meta);

				for (int i = 0; i < root.Children.Count; i++)
				{
					AlfaJsonObject row = root.Children[i];
					String toDel = row.Attributes["to_be_deleted"];
					if (! String.IsNullOrEmpty(toDel)) {
						continue;
					}
					// Releases created before the threshold are skipped. A missing or unreadable
					// create_date counts as MinValue, so such releases are skipped whenever a
					// threshold is set.
					if (aThresholdDate != DateTime.MinValue) 
					{
						DateTime createDate = DateTime.MinValue;
						var createDateData = row.Attributes["create_date"];
						if (!String.IsNullOrEmpty(createDateData))
						{
							createDate = this.ParseDate(createDateData);
						}
						if (createDate < aThresholdDate)
						{
							continue;
						}
					}

					AlfaReference vpRef;
					string vpv = row.Attributes["id"];
					// A release id already in vpHash has a vendor product, either from the
					// database or from an earlier page or ICT object, and is skipped.
					if (vpHash.TryGetValue(vpv, out vpRef)) {
						continue;
					}
					// The attributes are copied into a separate collection before UnifyData runs
					// on it, and the create and merge helpers read that copy.
					AlfaNameValueCollection data1 = new AlfaNameValueCollection(row.Attributes.Count);
					foreach (string key in row.Attributes.Keys) {
						data1[key] = row.Attributes[key];
					}
					aMngr.UnifyData(data1, aTPType, "VendorProduct");
					OperationStatus st1 = OperationStatus.ToSkip;
					// In Merge mode a release without a matching unlinked vendor product is left
					// alone. CreateOrMerge creates one only when the merge reported
					// ObjectNotFound, not when it skipped because of several matches.
					switch (initStereo) 
					{
						case TechnopediaClassMapping.UpdateMode.Create: {
							vpRef = this.CreateNewVendorProduct(anImport, data1, aMngr, anICTObjectName, anICTObjectRef);
							break;
						}
						case TechnopediaClassMapping.UpdateMode.Merge: {
							(vpRef, st1) = this.MergeVendorProduct(anImport, data1, aMngr, anICTObjectName, anICTObjectRef, stereo);
							break;
						}
						case TechnopediaClassMapping.UpdateMode.CreateOrMerge: {
							(vpRef, st1) = this.MergeVendorProduct(anImport, data1, aMngr, anICTObjectName, anICTObjectRef, stereo);
							if ((vpRef.IsEmpty)&&(st1 == OperationStatus.ObjectNotFound)) {
								vpRef = this.CreateNewVendorProduct(anImport, data1, aMngr, anICTObjectName, anICTObjectRef);
							}
								break;
						}
					}
					if (! vpRef.IsEmpty) {
						vpHash.Add(vpv, vpRef);
					}
				}

				// The next link is relative and is prefixed with the service root. A missing link
				// ends the loop.
				string nextUrl = meta.Attributes["next"];
				if (string.IsNullOrEmpty(nextUrl))
				{
					break;
				}
				nextUrl = aMngr.Config.Service + nextUrl;
				productUrl = nextUrl;
			}
		}

		private Dictionary<string, AlfaReference> GetVendorProductHash()
		{
			return CreateIdHash("VendorProduct");
		}

		/// <summary>
		/// Returns one "column = value" term for a catalog attribute, or an empty string when the
		/// property is missing, static, not persistent, or of a type not handled below. Empty or
		/// unparseable data gives "column = NULL". Booleans are 1 only for "YES" or "Y" in any
		/// case, and 0 for anything else.
		/// </summary>
		private string GetAttributeUpdateSql(NameValueCollection aData, AlfaClass aClass, string aPropName, string aTPAttr)
		{
			AlfaProperty prop = aClass.GetProperty(aPropName);
			if ((prop == null) || (!prop.IsPersistent) || (prop.IsStatic)) {
				return "";
			}

			var tpData = aData[aTPAttr];
			if (string.IsNullOrEmpty(tpData)) {
				return aClass.DBFieldName(prop) + " = NULL";
			}
			switch (prop.Type)
			{
				case AlfaValueType.Text:
				case AlfaValueType.String:
				case AlfaValueType.MLString:
				{
					return aClass.DBFieldName(prop) + " = " + GetSqlString(tpData);
				}
				case AlfaValueType.Real:
				{
					double doubleVal;
					// double.TryParse uses the current culture, which the calling handlers have
					// set to en-GB, so "1.5" parses as one and a half.
					if (double.TryParse(tpData, out doubleVal)) {
						return aClass.DBFieldName(prop) + " = " + AlfaSql.GetRealNumberSql(doubleVal);
					}
					else {
						return aClass.DBFieldName(prop) + " = NULL";
					}
				}
				case AlfaValueType.Integer:
				{
					int intVal;
					if (int.TryParse(tpData, out intVal)) {
						return aClass.DBFieldName(prop) + " = " + intVal.ToString();
					}
					else 
					{
						return aClass.DBFieldName(prop) + " = NULL";
					}
				}
				case AlfaValueType.Date:
				{
					DateTime isoDate = this.ParseDate(tpData);
					if (isoDate != DateTime.MinValue) {
						return aClass.DBFieldName(prop) + " = " + AlfaSql.GetDateSql(isoDate, Cntx.ModelSource.DatabaseDriver);
					}
					else {
						return aClass.DBFieldName(prop) + " = NULL";
					}
				}
				case AlfaValueType.Boolean:
				{
					if (string.Compare(tpData, "YES", true) == 0||(string.Compare(tpData, "Y", true) == 0))
					{
						return aClass.DBFieldName(prop) + " = 1";
					}
					else
					{
						return aClass.DBFieldName(prop) + " = 0";
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Turns a typed value into a "field = value" term. DateTime.MinValue, double.MinValue and
		/// int.MinValue become NULL. A null value or an unsupported type gives an empty string,
		/// which callers treat as no term.
		/// </summary>
		private string GetFieldUpdateSql(Object aVal, string aDbFileldName, AlfaDbDriverType aDBDriver)
		{
			if (aVal == null) {
				return "";
			}
			string sqlVal = "";
			switch (aVal) {
				case DateTime date: 
					sqlVal = (date != DateTime.MinValue) ? AlfaSql.GetDateSql(date, aDBDriver) : "NULL";
					break;
				case bool b:
					sqlVal = (b) ? "1" : "0";
					break;
				case string s:
					// Strings become N-prefixed literals with quotes doubled, after
					// CleanInvalidXmlChars has run on them.
					sqlVal = "N'" + s.CleanInvalidXmlChars().Replace("'","''") + "'";
					break;
				case double d:
					sqlVal = (d != double.MinValue) ? AlfaSql.GetRealNumberSql(d) : "NULL";
					break;
				case int i:
					sqlVal = (i != int.MinValue) ? i.ToString() : "NULL";
					break;
				default:
					return "";
			}	
			if (sqlVal == "") {
				return "";
			}
			return aDbFileldName + " = " + sqlVal;
		}
		/// <summary>
		/// Appends one field and value pair for an INSERT. A field already in the list is left as
		/// it is, so the first call for a column wins. Empty data inserts NULL.
		/// </summary>
		private void GetAttributeInsertSql(NameValueCollection aData, AlfaClass aClass, string aPropName, string aTPAttr,
			AlfaStrArray insertFields, AlfaStrArray insertValues)
		{
			AlfaProperty prop = aClass.GetProperty(aPropName);
			if ((prop == null) || (!prop.IsPersistent) || (prop.IsStatic))
			{
				return;
			}

			var tpData = aData[aTPAttr];
			string propFieldName = aClass.DBFieldName(prop);
			if (insertFields.Contains(propFieldName)) {
				return;
			}
			if (string.IsNullOrEmpty(tpData))
			{
				insertFields.Add(propFieldName);
				insertValues.Add("NULL");
				return;
			}
			string sqlVal = this.GetQueryValueFromTechnopediaData(prop.Type, tpData);
			insertFields.Add(propFieldName);
			insertValues.Add(sqlVal);
		}

		/// <summary>
		/// Converts catalog text to an SQL literal for the property type. Empty input, unparseable
		/// numbers or dates, and unhandled types give "NULL", which GetWhereStatementForMerge
		/// relies on to switch to IS.
		/// </summary>
		private string GetQueryValueFromTechnopediaData(AlfaValueType aPropType, string aVal) 
		{
			if (string.IsNullOrEmpty(aVal)) {
				return "NULL";
			}
			string sqlValue = "NULL";
			switch (aPropType)
			{
				case AlfaValueType.Text:
				case AlfaValueType.String:
				case AlfaValueType.MLString:
				{
					sqlValue = this.GetSqlString(aVal);
					break;
				}
				case AlfaValueType.Real:
				{
					double doubleVal;
					if (double.TryParse(aVal, out doubleVal))
					{
						sqlValue = AlfaSql.GetRealNumberSql(doubleVal);
					}
					break;
				}
				case AlfaValueType.Integer:
				{
					int intVal;
					if (int.TryParse(aVal, out intVal))
					{
						sqlValue = intVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
					break;
				}
				case AlfaValueType.Date:
				{
					DateTime isoDate = this.ParseDate(aVal);
					if (isoDate != DateTime.MinValue)
					{
						sqlValue=  AlfaSql.GetDateSql(isoDate, Cntx.ModelSource.DatabaseDriver);
					}
					break;
				}
				case AlfaValueType.Boolean:
				{
					if (string.Compare(aVal, "YES", true) == 0||(string.Compare(aVal, "Y", true) == 0))
					{
						sqlValue = "1";
					}
					else
					{
						sqlValue = "0";
					}
					break;
				}
			}
			return sqlValue;
		}

		/// <summary>
		/// Replaces the lifecycle of a vendor product with two TIMESTATUS rows: LCPhase1 from
		/// aDate1 to aDate2, then LCPhase2 from aDate2 to aDate3. This needs all three dates and
		/// both phase names. If any is missing, the existing rows are left untouched.
		/// </summary>
		private void UpdateProductLifeCycle(ADIF_Import anImport, TechnopediaManager aMngr, AlfaReference aProdRef, DateTime aDate1, DateTime aDate2, DateTime aDate3)
		{
			if (aDate1 != DateTime.MinValue)
			{
				TechnopediaClassMapping vpMap = aMngr.Config.FindClassMappingByName("VendorProduct");
				if ((vpMap != null) && 
					(!String.IsNullOrEmpty(vpMap.LCPhase1)) && (!String.IsNullOrEmpty(vpMap.LCPhase2)) &&			
					(aDate2 != DateTime.MinValue) && (aDate3 != DateTime.MinValue))
				{
					AlfaDatabase db = anImport.Database;
					// All existing TIMESTATUS rows of the owner are deleted before the two new
					// ones are inserted.
					string sql = string.Format("DELETE FROM TIMESTATUS WHERE OWNER = '{0}'", aProdRef);
					db.ExecuteSql(sql);

					AlfaClass tsCls = Cntx.FindClassByName("TimeStatus");
					// Two consecutive instance ids are reserved, so the second row uses id + 1.
					int id = anImport.ReserveInstanceId(tsCls, 2);
					AlfaReference tsRef = new AlfaReference(tsCls.Id, id, 0);
					string guid = AlfaGuid.New();

					sql = "INSERT INTO TIMESTATUS (REFSTR,INSTGUID,OWNER,STARTDATE,ENDDATE,STATUS,MANDATEMASK,ALFA_INSTID) VALUES( '{0}', '{1}', '{2}', {3}, {4}, N'{5}', 1, {6} )";
					sql = string.Format(sql, tsRef, guid, aProdRef, AlfaSql.GetDateSql(aDate1, db.DriverType), AlfaSql.GetDateSql(aDate2, db.DriverType), vpMap.LCPhase1.Replace("'", "''"), id);
					db.ExecuteSql(sql);

					id = id + 1;

					tsRef = new AlfaReference(tsCls.Id, id, 0);
					guid = AlfaGuid.New();
					sql = "INSERT INTO TIMESTATUS (REFSTR,INSTGUID,OWNER,STARTDATE,ENDDATE,STATUS,MANDATEMASK,ALFA_INSTID) VALUES( '{0}', '{1}', '{2}', {3}, {4}, N'{5}', 1, {6} )";
					sql = string.Format(sql, tsRef, guid, aProdRef, AlfaSql.GetDateSql(aDate2, db.DriverType), AlfaSql.GetDateSql(aDate3, db.DriverType), vpMap.LCPhase2.Replace("'", "''"), id);
					db.ExecuteSql(sql);
				}
			}
		}

		/// <summary>
		/// Accepts only yyyy-MM-dd after trimming, parsed with the invariant culture. Any other
		/// form, including one with a time part, gives DateTime.MinValue. Callers check for null or
		/// empty text before calling.
		/// </summary>
		private DateTime ParseDate(string aVal)
		{
			aVal = aVal.Trim();
			if (aVal == "")
			{
				return DateTime.MinValue;
			}

			try
			{
				return DateTime.ParseExact(aVal, "yyyy-MM-dd",System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None);
			}
			catch
			{
				return DateTime.MinValue;
			}
		}
		/// <summary>
		/// True only for an HTTP 404 reply. Any other status or transport failure is false.
		/// </summary>
		private bool IsNotFoundException(WebException ex)
		{
			if ((ex.Status == WebExceptionStatus.ProtocolError)&&(ex.Response != null)&&(ex.Response is HttpWebResponse))
			{
				if ((ex.Response as HttpWebResponse).StatusCode == System.Net.HttpStatusCode.NotFound)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True for a transport timeout and for HTTP 408 or 504 replies.
		/// </summary>
		private bool IsTimeoutException(WebException ex)
		{
			if (ex.Status == WebExceptionStatus.Timeout)
			{
				return true;
			}
			if ((ex.Status == WebExceptionStatus.ProtocolError)&&(ex.Response != null)&&(ex.Response is HttpWebResponse))
			{
				var status = ((ex.Response as HttpWebResponse).StatusCode);
				if ((status == HttpStatusCode.RequestTimeout)||(status == HttpStatusCode.GatewayTimeout))
				{
					return true;
				}
			}
			return false;
		}

		private Dictionary<string, AlfaReference> GetVendorHash() {

			return CreateIdHash("Vendor");
		}
		/// <summary>
		/// Maps TP_ID to REFSTR for every row of the class that has a TP_ID. A later row with the
		/// same TP_ID overwrites an earlier one. An unknown class, or one without TP_ID, gives an
		/// empty hash.
		/// </summary>
		private Dictionary<string, AlfaReference> CreateIdHash(string aClassName)
		{
			Dictionary<string, AlfaReference> idHash1 = new Dictionary<string, AlfaReference>();
			AlfaClass currCls = Cntx.ModelSource.FindClassByName(aClassName);
			if ((currCls != null) && currCls.HasProperty("TP_ID")) {
				string sql1 = String.Format("SELECT REFSTR,{1} FROM {0} WHERE {1} IS NOT NULL",currCls.DBTableName,currCls.DBFieldName("TP_ID"));
				AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql1);
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{

					for (int i = 0; i < ds.Count; i++)
					{
						string tp_ID = ds[i].GetString(1,false);
						AlfaReference row = ds[i].GetReference(0);
						idHash1[tp_ID] = row;
					}
				}
			}
			return idHash1;
		}
 
		/// <summary>
		/// Like CreateIdHash, but also keeps the parent reference read from aParentProp. Both TP_ID
		/// and the parent property must exist, or the hash stays empty.
		/// </summary>
		private Dictionary<string, Tuple<AlfaReference, AlfaReference>> CreateIdParentHash(string aClassName, string aParentProp)
		{
			Dictionary<string, Tuple<AlfaReference, AlfaReference>> idHash1 = new Dictionary<string, Tuple<AlfaReference, AlfaReference>>();
			AlfaClass currCls = Cntx.ModelSource.FindClassByName(aClassName);
			if ((currCls != null) && currCls.HasProperty("TP_ID") && currCls.HasProperty(aParentProp)) {
				string sql1 = String.Format("SELECT REFSTR,{1},{2} FROM {0} WHERE {1} IS NOT NULL",currCls.DBTableName,currCls.DBFieldName("TP_ID"),currCls.DBFieldName(aParentProp));
				AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql1);
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{

					for (int i = 0; i < ds.Count; i++)
					{
						string tp_ID = ds[i].GetString(1,false);
						AlfaReference row = ds[i].GetReference(0);
						var par = ds[i].GetReference(2);
						idHash1[tp_ID] = new Tuple<AlfaReference, AlfaReference>(row, par);
					}
				}
			}
			return idHash1;
		}

		/// <summary>
		/// Inserts a vendor with only ID and TP_ID, where TP_ID is the manufacturer text. The name
		/// is filled later by UpdateVendor. Returns an empty reference when the INSERT fails.
		/// </summary>
		private AlfaReference CreateNewVendor(ADIF_Import anImport, string aTP_ID, string aProductName, AlfaReference aProdRef)
		{
			string msg2 = "Database insert exception:\t'{0}'\tfor Vendor Product:\t'{1}'\t({2}).\tProduct Vendor '{3}' not created.";
			AlfaClass vndCls = Cntx.FindClassByName("Vendor");
			int instId = anImport.ReserveInstanceId(vndCls, 1);
			AlfaReference vndRef = new AlfaReference(vndCls.Id, instId, 0);
			string instGuid = AlfaGuid.New();
			string newId = vndCls.IDPrefix + "-" + instId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			string sql = "INSERT INTO VENDOR (REFSTR,INSTGUID,ID,TP_ID,MANDATEMASK,ALFA_INSTID) VALUES( '{0}', '{1}', N'{2}', N'{3}', 1, {4} )";
			sql = string.Format(sql, vndRef, instGuid, newId, (aTP_ID ?? "").Replace("'", "''"), instId);
			try {
				anImport.Database.ExecuteSql(sql);
			}
			catch (Exception ex) {
				anImport.LogWriter.WriteError(string.Format(msg2, ex.Message, aProductName, aProdRef.ToRefString(), aTP_ID));
				vndRef = new AlfaReference();
			}

			return vndRef;
		}

		/// <summary>
		/// Builds "column = value" terms joined with AND, using "IS NULL" when the value converts
		/// to NULL. Example: {Name: product_name} with product_name Foo gives NAME = N'Foo'.
		/// Properties missing from the class are skipped, and an empty dictionary gives an empty
		/// string.
		/// </summary>
		private string GetWhereStatementForMerge(NameValueCollection aData, AlfaClass aClass, Dictionary<string,string> pDict) 
		{
			var whereList = new AlfaStrArray();
			foreach (var propName in pDict.Keys) {
				var prop = aClass.GetProperty(propName);
				if (prop == null) {
					continue;
				}
				var val = this.GetQueryValueFromTechnopediaData(prop.Type, aData[pDict[propName]]);
				string compTerm = " = ";
				if (val == "NULL") {
					compTerm = " IS ";
				}
				string whereTerm = string.Format("{0}{1}{2}", aClass.DBFieldName(prop), compTerm, val);
				whereList.Add(whereTerm);
			}
			return whereList.ToDelimeterString(" AND ");
		}
		/// <summary>
		/// Looks for one ICT object without TP_ID that matches the configured merge properties. No
		/// match returns ObjectNotFound and several matches return ToSkip. A single match gets
		/// TP_ID and TP_TYPE and is then rewritten by UpdateICTObjectData, whose status is
		/// returned.
		/// </summary>
		private (AlfaReference, OperationStatus) MergeICTObject(ADIF_Import anImport, NameValueCollection aData, TechnopediaManager aMngr, string aVPFullName, AlfaReference aVPRef, string anICTOStereotype)
		{
			AlfaReference result = AlfaReference.Empty;
			var tpId = aData["id"];
			if (string.IsNullOrEmpty(tpId)) {
				return (result, OperationStatus.TP_NotFound);
			}
			string msg1 = "Multiple ICT Objects matching the Technopedia Product '{0}' and stereotype '{1}' have been found for Vendor Product:\t'{2}'\t({3}).";
			string msg2 = "Database operation exception:\t'{0}'\tfor Vendor Product:\t'{1}'\t({2}).\tTechnopedia Product '{3}' cannot be merged with ICT Object.";
			string msg3 = "Technopedia Product '{0}' have been merged with existing ICT Object '{1}' and stereotype '{2}'\t({3}).";
			var prodName = aData["product_name"];
			var stereo = aData["___TP_TYPE"];
			string sql = "SELECT REFSTR FROM ICTOBJECT WHERE ";
			sql += " TP_ID IS NULL ";
			var wherePart = GetWhereStatementForMerge(aData, this.uContext.ICTOClass, this.uContext.ICTOMergeProps);
			if (!string.IsNullOrEmpty(wherePart)) {
				sql += " AND " + wherePart;
			}
			OperationStatus op = OperationStatus.NotUpdated;
			// An exception is logged and the status is whatever op held at that point, which is
			// NotUpdated when the failure came before the data update.
			try {
				AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
				if (AlfaDataSet.IsNullOrEmpty(ds)) {
					return (result, OperationStatus.ObjectNotFound);
				}
				if (ds.Count > 1) {
					anImport.LogWriter.WriteError(string.Format(msg1,prodName,anICTOStereotype,aVPFullName,aVPRef.ToRefString()));
					return (result, OperationStatus.ToSkip);
				}
				result = ds[0].GetReference(0);
				if (result.IsEmpty) {
					return (result, OperationStatus.ObjectNotFound);
				}
				stereo = (String.IsNullOrEmpty(stereo)) ? "NULL" : this.GetSqlString(stereo);	
				sql = "UPDATE ICTOBJECT SET TP_ID = {0}, TP_TYPE = {1} WHERE REFSTR = '{2}'";
				sql = string.Format(sql, this.GetSqlString(tpId), stereo, result.ToRefString());
				anImport.Database.ExecuteSql(sql);
				op = UpdateICTObjectData(anImport, aData, result, prodName);
				if (op != OperationStatus.Error) {
					anImport.LogWriter.Write("MERGE_INFO", string.Format(msg3, tpId, prodName, anICTOStereotype, result.ToRefString()));			
				}
			}
			catch (Exception ex) {
				anImport.LogWriter.WriteError(string.Format(msg2, ex.Message, aVPFullName, aVPRef.ToRefString(), prodName));
			}
			return (result, op);
		}

		/// <summary>
		/// Same matching as MergeICTObject, but for vendor products. The matched row also gets its
		/// ICTOBJECT link, and is then rewritten through UpdateVendorProductData with TP_UPDATE
		/// stamped.
		/// </summary>
		private (AlfaReference, OperationStatus) MergeVendorProduct(ADIF_Import anImport, NameValueCollection aData, TechnopediaManager aMngr, string anICTObjectName, AlfaReference anICTObjectRef, string aVPStereotype)
		{
			AlfaReference result = AlfaReference.Empty;
			var tpId = aData["id"];
			if (string.IsNullOrEmpty(tpId)) {
				return (result, OperationStatus.TP_NotFound);
			}
			string msg1 = "Multiple Vendor Products matching the Technopedia Release '{0}' v.'{1}' and stereotype '{2}' have been found for ICT object:'{3}'\t({4}).";
			string msg2 = "Database operation exception:\t'{0}'\tfor ICT object:\t'{1}'\t({2}).\tTechnopedia Release {3} v.{4} cannot be merged with Vendor Product.";
			string msg3 = "Technopedia Release '{0}' have been merged with existing Vendor Product '{1}' and stereotype '{2}'\t({3}).";
			var prodName = aData["product_name"];
			var prodVersion = aData["version"];
			var stereo = aData["___TP_TYPE"];
			string sql = "SELECT REFSTR FROM VENDORPRODUCT WHERE ";
			sql += " TP_ID IS NULL ";
			var wherePart = GetWhereStatementForMerge(aData, this.uContext.VPClass, this.uContext.VPMergeProps);
			if (!string.IsNullOrEmpty(wherePart)) {
				sql += " AND " + wherePart;
			}
			// Any exception after the WHERE clause is built returns Error with an empty reference,
			// which CreateOrMerge does not treat as a reason to create.
			try {
				AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sql);
				if (AlfaDataSet.IsNullOrEmpty(ds)) {
					return (result, OperationStatus.ObjectNotFound);
				}
				if (ds.Count > 1) {
					anImport.LogWriter.WriteError(string.Format(msg1,prodName,prodVersion,aVPStereotype,anICTObjectName,anICTObjectRef.ToRefString()));
					return (result, OperationStatus.ToSkip);
				}
				result = ds[0].GetReference(0);
				if (result.IsEmpty) {
					return (result, OperationStatus.ObjectNotFound);
				}
				stereo = (String.IsNullOrEmpty(stereo)) ? "NULL" : this.GetSqlString(stereo);	
				sql = "UPDATE VENDORPRODUCT SET TP_ID = {0}, TP_TYPE = {1}, ICTOBJECT = '{2}' WHERE REFSTR = '{3}'";
				sql = string.Format(sql, this.GetSqlString(tpId), stereo, anICTObjectRef.ToRefString(), result.ToRefString());
				anImport.Database.ExecuteSql(sql);
				VendorProductInfo vpInfo = new VendorProductInfo();
				vpInfo.Name = prodName;
				vpInfo.Version = prodVersion;
				vpInfo.Reference = result;
				vpInfo.ICTObject = anICTObjectRef;
				vpInfo.SetTP_UPDATE = true;
				var upData = this.UpdateVendorProductData(anImport, aData, vpInfo);
				if (upData != OperationStatus.Error) {
					anImport.LogWriter.Write("MERGE_INFO", string.Format(msg3, tpId, vpInfo.FullName, aVPStereotype, result.ToRefString()));			
				}
			}
			catch (Exception ex) {
				anImport.LogWriter.WriteError(string.Format(msg2, ex.Message, prodName, anICTObjectRef.ToRefString(), prodName, prodVersion));
				return (AlfaReference.Empty, OperationStatus.Error);
			}
			// Updated is returned once the link is stored, even when the later data update failed
			// and was only logged.
			return (result, OperationStatus.Updated);
		}

		/// <summary>
		/// Inserts a vendor product linked to the given ICT object and returns its reference, or an
		/// empty one on failure. The ID prefix depends on the stereotype from UnifyData. The fixed
		/// attribute pairs are added before the mapped ones, so they take precedence for the same
		/// column.
		/// </summary>
		private AlfaReference CreateNewVendorProduct(ADIF_Import anImport, NameValueCollection aData, TechnopediaManager aMngr, string anICTObjectName, AlfaReference anICTObjectRef)
		{
			string msg2 = "Database insert exception:\t'{0}'\tfor ICT object:\t'{1}'\t({2}).\tVendor Product '{3}' not created.";
			AlfaClass vpCls = Cntx.FindClassByName("VendorProduct");
			TechnopediaClassMapping vpMap = aMngr.Config.FindClassMappingByName("VendorProduct");

			int instId = anImport.ReserveInstanceId(vpCls, 1);
			var stereo = aData["___TP_STEREOTYPE"];
			AlfaReference vpRef = new AlfaReference(vpCls.Id, instId, 0);
			string instGuid = AlfaGuid.New();
			string newId = vpCls.GetIDPrefix(stereo) + "-" + instId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			var tpId = aData["id"];
			AlfaStrArray fields = new AlfaStrArray();
			AlfaStrArray values = new AlfaStrArray();

			fields.Add("REFSTR");
			values.Add(vpRef.ToSqlString());

			fields.Add("INSTGUID");
			values.Add("'" + instGuid + "'");

			fields.Add("MANDATEMASK");
			values.Add("1");

			fields.Add("ALFA_INSTID");
			values.Add(instId.ToString(System.Globalization.CultureInfo.InvariantCulture));

			fields.Add(vpCls.DBFieldName("ID"));
			values.Add("N'" + newId + "'");

			fields.Add(vpCls.DBFieldName("ICTObject"));
			values.Add(anICTObjectRef.ToSqlString());
				
			this.GetAttributeInsertSql(aData, vpCls, "TP_ID", "id", fields, values);
			this.GetAttributeInsertSql(aData, vpCls, "TP_TYPE", "___TP_TYPE", fields, values);
			this.GetAttributeInsertSql(aData, vpCls, "Stereotype", "___TP_STEREOTYPE", fields, values);
			this.GetAttributeInsertSql(aData, vpCls, "Name", "product_name", fields, values);
			this.GetAttributeInsertSql(aData, vpCls, "Version", "version", fields, values);
			this.GetAttributeInsertSql(aData, vpCls, "TP_CATEGORY", "cat_taxonomy2012_id", fields, values);
			this.GetAttributeInsertSql(aData, vpCls, "Alias", "product_alias", fields, values);
			this.GetAttributeInsertSql(aData, vpCls, "Suite", "suite_name", fields, values);
			this.GetAttributeInsertSql(aData, vpCls, "Edition", "edition", fields, values);

			if (vpMap != null)
			{
				for (int i = 0; i < vpMap.Attributes.Count; i++)
				{
					TechnopediaAttributeMapping attrMap = vpMap.Attributes[i];
					this.GetAttributeInsertSql(aData, vpCls, attrMap.AlfaAttr, attrMap.TpAttr, fields, values);
				}
			}
			string sql = "INSERT INTO VENDORPRODUCT ({0}) VALUES({1})";
			sql = string.Format(sql, fields.ToCommaString(), values.ToCommaString());
			try {
				anImport.Database.ExecuteSql(sql);
				// Recording the new row lets UpdateVendorProduct keep the older row when this one
				// shares its TP_ID.
				this.uContext.CreatedObjects.Add(vpRef, vpRef);
				anImport.LogWriter.Write("CREATE_INFO", string.Format("Vendor Product Product created '{0}' ({1}) for ICTObject '{2}'", tpId, vpRef.ToRefString(), anICTObjectName));
			}
			catch (Exception ex) {
				anImport.LogWriter.WriteError(string.Format(msg2, ex.Message, anICTObjectName, anICTObjectRef.ToRefString(), tpId));
				vpRef = new AlfaReference();
			}

			return vpRef;
		}

		/// <summary>
		/// Resolves the ICT object for a cat_product_id that is not in the context hash. It fetches
		/// the product record and makes sure the vendor exists. When RepairRequired is set, it
		/// first tries to reattach a TP_ID to an existing row. Otherwise it creates or merges
		/// according to the ICT object mapping mode. Mode None or an empty answer returns
		/// NotCreated with an empty reference.
		/// </summary>
		private (AlfaReference, OperationStatus) HandleICTObjectFromVPUpdate(ADIF_Import anImport, string aTPType, string anICTObjTPId, VendorProductInfo anInfo) {

			var tpMgr = this.uContext.TPM;

			var curIctoRef = anInfo.ICTObject;
			var vpFullName = anInfo.FullName;
			var vpRef = anInfo.Reference;
			var vendorHash = this.uContext.VendorHash;

			AlfaReference ictoRef = AlfaReference.Empty;

			string executionurl = "";
			string swurl = tpMgr.Config.Service + tpMgr.Config.Api + "sw_product/{0}/?format=json";
			string hwurl = tpMgr.Config.Service + tpMgr.Config.Api + "hw_product/{0}/?format=json";

			AlfaHttpClient client = new AlfaHttpClient(tpMgr.Config.Proxy, tpMgr.Config.CertificatePath);
			client.AddHeader("Authorization", tpMgr.Config.Authorization);
			client.Timeout = tpMgr.Config.Timeout;
			// Connection test, as in the handlers. An empty schema throws to UpdateVendorProduct.
			string schema = client.MakeRequest(string.Format(swurl, "schema"));
			if (string.IsNullOrEmpty(schema))
			{
				throw new Exception(SolTr.Translate("Cannot retrieve schema from Technopedia. Invalid Technopedia connection"));
			}

			string msg1 = "TP_ID not found:\t'{0}'\tfor Vendor Product:\t'{1}'\t({2}).\tICT Object not created.";
			string msg4 = "Fatal Web Exception URL: {0}";
			TechnopediaClassMapping ictoMap = tpMgr.Config.FindClassMappingByName("ICTObject");
			AlfaClass ictoCls = this.Cntx.FindClassByName("ICTObject");
			String initStereo = "";
			TechnopediaClassMapping.UpdateMode initCreate = TechnopediaClassMapping.UpdateMode.Create;
			if (ictoMap != null) {
					initCreate = ictoMap.Mode;
			}

			if (aTPType == "Hardware")
			{
				executionurl = hwurl;
				if (ictoMap != null)
				{
					initStereo = ictoMap.HW_Stereotype;
				}
			}
			else
			{
				executionurl = swurl;
				if (ictoMap != null)
				{
					initStereo = ictoMap.SW_Stereotype;
				}
			}

			string productUrl = string.Format(executionurl, anICTObjTPId);
			string data = "";
			OperationStatus result = OperationStatus.NotCreated;
			try
			{
				data = client.MakeRequest(productUrl);
			}
			catch (WebException ex)
			{
				// 404 returns TP_NotFound. Any other web error is logged and rethrown, which ends
				// the vendor product run.
				if (IsNotFoundException(ex))
				{
					anImport.LogWriter.WriteError(string.Format(msg1, anICTObjTPId, vpFullName, vpRef.ToRefString()));
					return (ictoRef, OperationStatus.TP_NotFound);
				}

				if (IsTimeoutException(ex))
				{
					anImport.LogWriter.WriteError(Tr.Translate("Timeout URL: ") + productUrl);
				}

				anImport.LogWriter.WriteError(String.Format(msg4, productUrl));
				throw;
			}
			if (!String.IsNullOrEmpty(data))
			{
				AlfaJsonObjectArray jsonList = new AlfaJsonObjectArray();
				TechnopediaManager.ReadJson(jsonList, data);
				if (jsonList.Count < 1)
				{
					return (ictoRef, OperationStatus.TP_NotFound);
				}
				AlfaJsonObject jsonObj = jsonList[0];
				tpMgr.UnifyData(jsonObj.Attributes, aTPType, "ICTObject");
				var ictoName = jsonObj.Attributes["product_name"];
				string tp_id = jsonObj.Attributes["id"];
				var tp_manuf = jsonObj.Attributes["manufacturer"];
				AlfaReference vendorRef = AlfaReference.Empty;
				// The vendor is resolved by manufacturer text and created when unknown. A failed
				// creation leaves vendorRef empty, and the new ICT object then gets no VENDOR
				// column.
				if ((!string.IsNullOrEmpty(tp_manuf)) && (!vendorHash.TryGetValue(tp_manuf, out vendorRef))) {
					vendorRef = this.CreateNewVendor(anImport, tp_manuf, ictoName, vpRef);
					if (! vendorRef.IsEmpty) {
						vendorHash.Add(tp_manuf, vendorRef);
					}
				}

				// Repair lookups in order: the vendor product's current link if that row has
				// TP_UPDATE, giving Repaired; the audit table row whose link and TP_UPDATE match
				// an ICT object, giving Repaired_VP_ToUpdate; then a unique Name key match, also
				// giving Repaired_VP_ToUpdate. The last two are tried only when the vendor product
				// has no link.
				if (this.uContext.RepairRequired) {
					if (!curIctoRef.IsEmpty) {
						string repCheckSql = "SELECT REFSTR FROM ICTOBJECT WHERE REFSTR='{0}' AND TP_UPDATE IS NOT NULL";
						repCheckSql = string.Format(repCheckSql, curIctoRef.ToRefString());
						if (!AlfaDataSet.IsNullOrEmpty(Cntx.ModelSource.GetDataSetSql(repCheckSql))) {
							ictoRef = this.UpdateICTObjectTP_ID(anImport, curIctoRef, tp_id, ictoName, "By existing ICTO Reference");
							result = (ictoRef.IsEmpty) ? OperationStatus.NotUpdated : OperationStatus.Repaired;
							return (ictoRef,  result);
						}
					}

					// still not found
					if (curIctoRef.IsEmpty) {
						var vpClass = this.Cntx.FindClassByName("VendorProduct");
						if (vpClass.Audit) {
							string repSql = "SELECT {0}.ICTOBJECT FROM {0} INNER JOIN ICTOBJECT ON ICTOBJECT.REFSTR = {0}.ICTOBJECT AND ICTOBJECT.TP_UPDATE = {0}.TP_UPDATE WHERE {0}.REFSTR = '{1}' AND {0}.TP_UPDATE IS NOT NULL";
							repSql = string.Format(repSql, vpClass.AuditTableName, vpRef.ToRefString());
							AlfaDataSet repDs = Cntx.ModelSource.GetDataSetSql(repSql);
							if (! AlfaDataSet.IsNullOrEmpty(repDs)) {
								curIctoRef = repDs[0].GetReference(0);
								ictoRef = this.UpdateICTObjectTP_ID(anImport, curIctoRef, tp_id, ictoName, "By VP Audit Table");
								result = (ictoRef.IsEmpty) ? OperationStatus.NotUpdated : OperationStatus.Repaired_VP_ToUpdate;
								return (ictoRef, result);
							}
						}
						var idxNameKey = ictoCls.Keys.Find("Name");
						// Name matching is used only when the "Name" key is unique and covers
						// exactly the Name property, so a hit identifies a single row.
						if ((idxNameKey != null)&&(idxNameKey.Unique)&&(idxNameKey.Properties == "Name")) 
						{
							string repSql1 = "SELECT REFSTR FROM ICTOBJECT WHERE NAME = N'{0}' AND TP_UPDATE IS NOT NULL";
							repSql1 = string.Format(repSql1, ictoName.CleanInvalidXmlChars().Replace("'","''"));
							AlfaDataSet repDs1 = Cntx.ModelSource.GetDataSetSql(repSql1);
							if (! AlfaDataSet.IsNullOrEmpty(repDs1)) {
								curIctoRef = repDs1[0].GetReference(0);
								ictoRef = this.UpdateICTObjectTP_ID(anImport, curIctoRef, tp_id, ictoName, "By Unique ICTO Name");
								result = (ictoRef.IsEmpty) ? OperationStatus.NotUpdated : OperationStatus.Repaired_VP_ToUpdate;
								return (ictoRef, result);
							}
						}
					}
				}

				// The same mode rules as for vendor products apply. CreateOrMerge creates only
				// after an ObjectNotFound merge result, and each create reports Created only when
				// a reference came back.
				switch (initCreate) {
					case TechnopediaClassMapping.UpdateMode.Create: {
						ictoRef = this.CreateNewICTObject(anImport, jsonObj.Attributes, tpMgr, vpFullName, vpRef, vendorRef);
						if (! ictoRef.IsEmpty) {
							result = OperationStatus.Created;
						}
						break;
					} // create
					case TechnopediaClassMapping.UpdateMode.Merge: {
						(ictoRef, result) = this.MergeICTObject(anImport, jsonObj.Attributes, tpMgr, vpFullName, vpRef, initStereo);
						break;
					} // merge
					case TechnopediaClassMapping.UpdateMode.CreateOrMerge: {
						(ictoRef, result) = this.MergeICTObject(anImport, jsonObj.Attributes, tpMgr, vpFullName, vpRef, initStereo);
						if ((ictoRef.IsEmpty)&&(result == OperationStatus.ObjectNotFound)) {
							ictoRef = this.CreateNewICTObject(anImport, jsonObj.Attributes, tpMgr, vpFullName, vpRef, vendorRef);
							if (! ictoRef.IsEmpty) {
								result = OperationStatus.Created;
							}
						} // ict not found
						break;
					} // createormerge
						
				}  // switch
			}
			return (ictoRef, result);
		}

		/// <summary>
		/// Writes TP_ID onto an existing ICT object and logs REPAIR_INFO with the branch label.
		/// Returns the same reference, or an empty one when the update fails.
		/// </summary>
		private AlfaReference UpdateICTObjectTP_ID(ADIF_Import anImport,  AlfaReference anICTObjRef, string anId, string aName, string aBranchName) 
		{
			string msg2 = "Database update exception:\t'{0}'\tfor ICT Object Repair:\t'{1}'\t({2}).\tRecord not repaired.";
			string msg3 = "ICT Object TP_ID repaired:\t'{0}'\t({1}).({2})";
			try {
				var sql = "UPDATE ICTOBJECT SET TP_ID = {0} WHERE REFSTR = '{1}'";
				sql = string.Format(sql, this.GetSqlString(anId), anICTObjRef.ToRefString());
				anImport.Database.ExecuteSql(sql);
				anImport.LogWriter.Write("REPAIR_INFO", string.Format(msg3, aName, anICTObjRef.ToRefString(), aBranchName));
			}
			catch (Exception ex) {
				anImport.LogWriter.WriteError(string.Format(msg2, ex.Message, aName, anICTObjRef.ToRefString()));
				anICTObjRef = new AlfaReference();
			}
			return anICTObjRef;
		}

		/// <summary>
		/// Writes TP_ID onto a vendor product. Returns the reference, or an empty one after logging
		/// a failed update.
		/// </summary>
		private AlfaReference UpdateVendorProductTP_ID(ADIF_Import anImport,  AlfaReference aVPObjRef, string anId, string aFullName) 
		{
			string msg2 = "Database update exception:\t'{0}'\tfor Vendor Product TP_ID Setting:\t'{1}'\t({2}).\tRecord not updated.";
			try {
				var sql = "UPDATE VENDORPRODUCT SET TP_ID = {0} WHERE REFSTR = '{1}'";
				sql = string.Format(sql, this.GetSqlString(anId), aVPObjRef.ToRefString());
				anImport.Database.ExecuteSql(sql);
			}
			catch (Exception ex) {
				anImport.LogWriter.WriteError(string.Format(msg2, ex.Message, aFullName, aVPObjRef.ToRefString()));
				aVPObjRef = new AlfaReference();
			}
			return aVPObjRef;
		}

		/// <summary>
		/// Inserts an ICT object with TP_UPDATE set to today, the fixed catalog attributes, the
		/// vendor when known, and the mapped attributes. Returns the new reference, or an empty one
		/// on failure. The ID prefix depends on the stereotype.
		/// </summary>
		private AlfaReference CreateNewICTObject(ADIF_Import anImport, NameValueCollection aData, TechnopediaManager aMngr, string aVPName, AlfaReference aVPRef, AlfaReference aVendorRef)
		{
			string msg2 = "Database insert exception:\t'{0}'\tfor Vendor Product :\t'{1}'\t({2}).\tICT Object '{3}' not created.";
			AlfaClass ictoCls = this.Cntx.FindClassByName("ICTObject");
			TechnopediaClassMapping ictoMap = aMngr.Config.FindClassMappingByName("ICTObject");
			string stereo = aData["___TP_STEREOTYPE"];

			int instId = anImport.ReserveInstanceId(ictoCls, 1);
			AlfaReference ictoRef = new AlfaReference(ictoCls.Id, instId, 0);
			string instGuid = AlfaGuid.New();
			string newId = ictoCls.GetIDPrefix(stereo) + "-" + instId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			var tpId = aData["id"];
			AlfaStrArray fields = new AlfaStrArray();
			AlfaStrArray values = new AlfaStrArray();

			fields.Add("REFSTR");
			values.Add(ictoRef.ToSqlString());

			fields.Add("INSTGUID");
			values.Add("'" + instGuid + "'");

			fields.Add("MANDATEMASK");
			values.Add("1");

			fields.Add("ALFA_INSTID");
			values.Add(instId.ToString(System.Globalization.CultureInfo.InvariantCulture));

			fields.Add(ictoCls.DBFieldName("ID"));
			values.Add("N'" + newId + "'");

			fields.Add(ictoCls.DBFieldName("TP_UPDATE"));
			values.Add(AlfaSql.GetDateSql(DateTime.Today, anImport.Database.DriverType));

			this.GetAttributeInsertSql(aData, ictoCls, "TP_ID", "id", fields, values);
			this.GetAttributeInsertSql(aData, ictoCls, "TP_TYPE", "___TP_TYPE", fields, values);
			this.GetAttributeInsertSql(aData, ictoCls, "Stereotype", "___TP_STEREOTYPE", fields, values);
			this.GetAttributeInsertSql(aData, ictoCls, "Name", "product_name", fields, values);
			this.GetAttributeInsertSql(aData, ictoCls, "TP_CATEGORY", "cat_taxonomy2012_id", fields, values);
			this.GetAttributeInsertSql(aData, ictoCls, "StartDate", "create_date", fields, values);

			if (!aVendorRef.IsEmpty) {
				fields.Add("VENDOR");
				values.Add(aVendorRef.ToSqlString());
			}
			if (ictoMap != null)
			{
				for (int i = 0; i < ictoMap.Attributes.Count; i++)
				{
					TechnopediaAttributeMapping attrMap = ictoMap.Attributes[i];
					this.GetAttributeInsertSql(aData, ictoCls, attrMap.AlfaAttr, attrMap.TpAttr, fields, values);
				}
			}
			string sql = "INSERT INTO ICTOBJECT ({0}) VALUES({1})";
			sql = string.Format(sql, fields.ToCommaString(), values.ToCommaString());
			try {
				anImport.Database.ExecuteSql(sql);
				this.uContext.CreatedObjects.Add(ictoRef, ictoRef);
				anImport.LogWriter.Write("CREATE_INFO", string.Format("ICT Object created '{0}' ({1}) for Vendor Product '{2}'", tpId, ictoRef.ToRefString(), aVPName));
			}
			catch (Exception ex) {
				anImport.LogWriter.WriteError(string.Format(msg2, ex.Message, aVPName, aVPRef.ToRefString(), tpId));
				ictoRef = new AlfaReference();
			}

			return ictoRef;
		}

		/// <summary>
		/// A category class is usable only when Name is String, BelongsTo is Reference, ConsistsOf
		/// is ReferenceArray, TP_ID is String and TP_UPDATE is Date. UpdateClassCategories writes
		/// all five.
		/// </summary>
		private bool CheckCategoryClass(string aClassName) {
			var cls = this.Cntx.ModelSource.FindClassByName(aClassName);
			if (cls == null) {
				return false;
			}
			var prop = cls.GetProperty("Name");
			if ((prop == null)||(prop.Type != AlfaValueType.String)) {
				return false;
			}
			prop = cls.GetProperty("BelongsTo");
			if ((prop == null)||(prop.Type != AlfaValueType.Reference)) {
				return false;
			}
			prop = cls.GetProperty("ConsistsOf");
			if ((prop == null)||(prop.Type != AlfaValueType.ReferenceArray)) {
				return false;
			}
			prop = cls.GetProperty("TP_ID");
			if ((prop == null)||(prop.Type != AlfaValueType.String)) {
				return false;
			}
			prop = cls.GetProperty("TP_UPDATE");
			if ((prop == null)||(prop.Type != AlfaValueType.Date)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Quotes text as an N-prefixed SQL literal with single quotes doubled; for example, it's
		/// becomes N'it''s'.
		/// </summary>
		private String GetSqlString(String aVal) {
			return "N'" + aVal.CleanInvalidXmlChars().Replace("'", "''") + "'";
		}

		/// <summary>
		/// Builds the context only on the first call. Later calls keep every hash and the
		/// created-object set. ICTObjects starts as null, so UpdateVendorProduct loads it unless
		/// UpdateICTObject has filled it first.
		/// </summary>
		private void InitUpdateContext() {

			if (uContext == null) 
			{
				uContext = new UpdateContext();

				TechnopediaManager tpMgr = new TechnopediaManager(this.Cntx);
				uContext.ClassCategories = new Dictionary<string, Dictionary<string, AlfaReference>>();
				uContext.VendorHash = GetVendorHash();
				uContext.TPM = tpMgr;
				uContext.ICTOClassMapping = tpMgr.Config.FindClassMappingByName("ICTObject");
				uContext.VPClassMapping = tpMgr.Config.FindClassMappingByName("VendorProduct");
				uContext.VPClass = this.Cntx.FindClassByName("VendorProduct");
				uContext.ICTOClass = this.Cntx.FindClassByName("ICTObject");
				uContext.CreatedObjects = new Dictionary<AlfaReference, AlfaReference>();
				uContext.ICTObjects = null;
				uContext.ICTOMergeProps = tpMgr.Config.GetMergeProperties("ICTObject");
				uContext.VPMergeProps = tpMgr.Config.GetMergeProperties("VendorProduct");
			}
		}

		/// <summary>
		/// Reuses a hash already built for the class, so switching between category classes only
		/// repoints CategoryHash.
		/// </summary>
		private void SetCategoryHash(string aCategoryClass) {

			if (!this.uContext.ClassCategories.TryGetValue(aCategoryClass, out var catHash)) {
				catHash = CreateIdHash(aCategoryClass);	
				this.uContext.ClassCategories.Add(aCategoryClass, catHash);						
			}
			this.uContext.CategoryHash = catHash;		
		}

		/// <summary>
		/// Carrier for one vendor product between UpdateVendorProduct, MergeVendorProduct and
		/// UpdateVendorProductData. SetTP_UPDATE decides whether the rewrite stamps TP_UPDATE.
		/// </summary>
		private class VendorProductInfo
		{
			public AlfaReference Reference = AlfaReference.Empty;
			public string Name = "";
			public string Version = "";
			public AlfaReference ICTObject = AlfaReference.Empty;
			public bool SetTP_UPDATE = true;

			public void Reset() {
				this.Reference = AlfaReference.Empty;
				this.Name = "";
				this.Version = "";
				this.ICTObject = AlfaReference.Empty;
				this.SetTP_UPDATE = true;
			}

			/// <summary>
			/// Name plus " v." and the version when one is present. For example, Tool with version
			/// 2 gives "Tool v.2", and Tool with no version gives "Tool".
			/// </summary>
			public string FullName
			{
				get {
					string result = this.Name;
					if (!string.IsNullOrEmpty(this.Version)) {
						result = this.Name + " v." + this.Version;
					}
					return  result;
				}
			}			
		}

		/// <summary>
		/// Texts compared with the TP_SUBSCRIPTIONLEVEL column to choose the release filter in
		/// CheckAndCreateVendorProducts. Any other text selects no filter.
		/// </summary>
		private class TechnopediaSubsciptionLevel
		{
			public const string AllReleases = "All Releases";
			public const string MajorRelease = "Major Release";
			public const string MinorRelease = "Minor Release";
			public const string AllReleasesIncludingHidden = "All Releases Including Hidden Products";
		}
	}
}
