/*
 * Creates, looks up, copies and extends business-support records, each linking an object (Object)
 * to an X reference joined as a business process or domain, and a Y reference joined as an
 * organisation unit or market product. Reads build either Alfa query strings or raw SQL against
 * the class table and a RELATIONS table, then reshape the rows into display datasets with
 * translated column captions. Writes create instances and relations through the context, and both
 * extend methods run creation and copying inside one transaction. CopyLifecycle is the shared step
 * that copies the TimeStatus rows in Copy, the extend methods and
 * CopyOperationalBusinessSupportAsCopy's path.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution {
	public class BusinessSupportManager {
		public BusinessSupportManager() {
		}

		/// <summary>
		/// Doubles every single quote so the reference text can sit inside a quoted SQL literal:
		/// text a'b becomes a''b. A null reference yields null, and concatenating or formatting a
		/// null string inserts empty text, so the SQL compares against ''.
		/// </summary>
		private static string SqlText(AlfaReference aRef) {
			if (object.ReferenceEquals(aRef, null)) {
				return null;
			}
			return aRef.ToString().Replace("'", "''");
		}

		/// <summary>
		/// Artifact properties (and, when asked, responsibilities) go first, then the five listed
		/// model properties, then the TimeStatus lifecycle rows.
		/// </summary>
		public static void Copy(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, bool bCopyResponsibilities ) {
			AlfaModelSource ms = ((AlfaContext)aCntx).ModelSource;

			ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
			artifactManager.CopyArtifactProperties(fromInst, toInst, bCopyResponsibilities);

			ms.CopyInstance(fromInst, toInst, "XObject,YObject,Relevance,ObjectState,Aspects");

			CopyLifecycle(aCntx, fromInst, toInst);
		}

		/// <summary>
		/// Finds every TimeStatus whose Owner contains the source reference and creates one new
		/// TimeStatus owned by the target for each, with the same start, end and status. Source
		/// rows are left in place, and nothing checks for rows already owned by the target, so a
		/// second call adds a second set.
		/// </summary>
		public static void CopyLifecycle(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst ) {
			AlfaSql aSql = new AlfaSql("TimeStatus", "StartDate,EndDate,Status");
			aSql.Where = "Owner CONTAINS '" + fromInst.Reference + "'";
			AlfaDataSet ds = aCntx.GetDataSet(aSql);
			for (int i = 0; i < ds.Count; i++) {
				AlfaInstance instTS = aCntx.CreateInstance("TimeStatus");
				instTS.PutValue("Owner", toInst.Reference);
				instTS.PutValue("StartDate", ds.GetDate(i, "StartDate"));
				instTS.PutValue("EndDate", ds.GetDate(i, "EndDate"));
				instTS.PutValue("Status", ds.GetString(i, "Status", false));
			}
		}

		/// <summary>
		/// Business services are not copied directly: for each Function behind the source's
		/// services, the target's Object is searched for a provided service with that Function, and
		/// only matches are related to the target. Functions with no match there are skipped
		/// silently, and a source with no services does nothing.
		/// </summary>
		public static void CopyBusinessServices(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst ) {
			AlfaReference anObjRef = aCntx.GetRefValue(toInst, "Object");
			AlfaRefArray aFuncRefs = aCntx.GetRefArrayValue(fromInst, "BusinessServices");
			if (aFuncRefs.Count > 0) {
				AlfaDataSet funcsDs = aCntx.GetDataSet(aFuncRefs, "Function","");
				// Services provided by the target's Object, read from the target rather than the
				// source, so the target must already have its Object set.
				AlfaDataSet bssDs = BusinessServiceManager.GetObjectProvidedServices(aCntx, anObjRef);
				for (int i = 0; i < funcsDs.Count; i++) {
					AlfaReference aFunc = funcsDs.GetReference(i, "Function");
					// -1 means no provided service of the target's object carries this function.
					int nBSRIdx = bssDs.FindRowIndexByValue("Function", aFunc);
					if (nBSRIdx != -1) {
						aCntx.AddRelation(toInst.Reference, "BusinessServices", bssDs[nBSRIdx].Reference);
					}
				}
			}
		}

		/// <summary>
		/// Returns one row per business support of the given class with names resolved from the
		/// joined tables, ready for GetJoinDataSetBusinessSupportCaption. Caller columns are
		/// appended to the fixed list, and aWhere is applied unchanged.
		/// </summary>
		public static AlfaDataSet GetBusinessSupportJoinDataSet(IAlfaContext aCntx, string addFullQualifiedShowProps, string aWhere, string bsClassName) {
			// These fixed columns include every column the caption method reads without checking,
			// so it can be used on this dataset.
			string s = "Application.Name,Application.Version,ICTObject.Name,ICTObject.Version,ICTObjectVirtual.Name," + "BusinessProcess.Name,BusinessProcess.LevelID,Domain.Name,Domain.LevelID,OrgaUnit.Name,MarketProduct.Name,Person.Name";

			AlfaStrArray showPropsArray = new AlfaStrArray(s, ',');
			AlfaStrArray addShowPropsArray = new AlfaStrArray(addFullQualifiedShowProps, ',');
			showPropsArray.Adjoin(addShowPropsArray);
			s = showPropsArray.ToCommaString();

			AlfaSql aSql = new AlfaSql(bsClassName, s, "");
			// The inner join keeps only rows whose ResponsibleUser matches a Person; rows without
			// one are dropped from the result.
			aSql.Join = "InnerJoin Person ON " + bsClassName + ".ResponsibleUser = Person.RefStr "; 

			// XObject is left-joined to both BusinessProcess and Domain, since it may point into
			// either; the table it does not match contributes empty columns.
			aSql.Join = aSql.Join + "LeftJoin BusinessProcess ON " + bsClassName + ".XObject = BusinessProcess.RefStr ";
			aSql.Join = aSql.Join + "LeftJoin Domain ON " + bsClassName + ".XObject = Domain.RefStr ";
			
			aSql.Join = aSql.Join + "LeftJoin OrgaUnit ON " + bsClassName + ".YObject = OrgaUnit.RefStr ";
			aSql.Join = aSql.Join + "LeftJoin MarketProduct ON " + bsClassName + ".YObject = MarketProduct.RefStr ";

			// Object is likewise left-joined to three classes, so the caption code picks whichever
			// name is filled.
			aSql.Join = aSql.Join + "LeftJoin Application ON " + bsClassName + ".Object = Application.RefStr ";
			aSql.Join = aSql.Join + "LeftJoin ICTObject ON " + bsClassName + ".Object = ICTObject.RefStr ";
			aSql.Join = aSql.Join + "LeftJoin ICTObjectVirtual ON " + bsClassName + ".Object = ICTObjectVirtual.RefStr ";

			aSql.Where = aWhere;

			AlfaDataSet ds = aCntx.GetDataSet(aSql);
			return ds;
		}

		/// <summary>
		/// Builds "object / X / Y" for one row. The object part starts from ICTObject name and
		/// version, is replaced by Application name and version when that is non-empty, and then by
		/// ICTObjectVirtual name when that is non-empty. Example: Application "CRM", version "2",
		/// empty BusinessProcess, Domain "Sales", OrgaUnit "HR" gives "CRM 2 / Sales / HR". An
		/// index at or past the row count gives "".
		/// </summary>
		public static string GetJoinDataSetBusinessSupportCaption(AlfaDataSet ds, int idx) {
			if (ds.Count <= idx) {
				return "";
			}

			string res = "";

			if (ds.Columns.IndexOf("ICTObject.Name") != -1) {
				res = ds.GetString(idx, "ICTObject.Name");

				if (ds.Columns.IndexOf("ICTObject.Version") != -1) {
					res = res + " " + ds.GetString(idx, "ICTObject.Version");
				}
			}

			string s = "";

			if (ds.Columns.IndexOf("Application.Name") != -1) {
				s = ds.GetString(idx, "Application.Name");

				if (ds.Columns.IndexOf("Application.Version") != -1) {
					s = s + " " + ds.GetString(idx, "Application.Version");
				}	
			}
			// Trimming drops the lone space left when name and version are both empty, so such a
			// row does not override the ICTObject text.
			s = s.Trim();
			if (s != "") {
				res = s;
			}

			s = "";
			if (ds.Columns.IndexOf("ICTObjectVirtual.Name") != -1) {
				s = ds.GetString(idx, "ICTObjectVirtual.Name");
			}
			s = s.Trim();
			if (s != "") {
				res = s;
			}

			// These four columns are read without a presence check, so the dataset must contain
			// them, as the join dataset above does.
			string sBP = ds.GetString(idx, "BusinessProcess.Name");
			if (sBP == "") {
				sBP = ds.GetString(idx, "Domain.Name");
			}

			string sOrg = ds.GetString(idx, "OrgaUnit.Name");
			if (sOrg == "") {
				sOrg = ds.GetString(idx, "MarketProduct.Name");
			}

			res = res + " / " + sBP + " / " + sOrg;
			return res;
		}

		/// <summary>
		/// For each business-support reference, loads its Object, XObject and YObject, fetches
		/// their names in a second query and joins them with "/" in the order that dataset returns
		/// them. Empty names are still joined, and this runs one extra query per business support.
		/// </summary>
		public static AlfaRefImageArray GetBusinessSupportCaptions(IAlfaContext aCntx, AlfaRefArray bsRefs, string bsClassName) {
			AlfaDataSet md = aCntx.GetDataSet(bsRefs, "Object,XObject,YObject", "");
			AlfaRefImageArray bsCaptions = new AlfaRefImageArray();
			for (int i = 0; i < md.Count; i++) {
				AlfaRefArray objsRefs = new AlfaRefArray();
				objsRefs.Add(md.GetReference(i, "Object"));
				objsRefs.Add(md.GetReference(i, "XObject"));
				objsRefs.Add(md.GetReference(i, "YObject"));
				AlfaDataSet objs = aCntx.GetDataSet(objsRefs, "Name", "");
				string caption = "";
				for (int i2 = 0; i2 < objs.Count; i2++) {
					if (caption != "") {
						caption += "/";
					}
					caption += objs.GetString(i2, "Name");
				}
				bsCaptions.Add(new AlfaRefImage(md[i].Reference, caption));
			}
			return bsCaptions;
		}

		/// <summary>
		/// Builds raw SQL because the physical column names come from the BusinessSupport class
		/// mapping via DBFieldName and are filled into the {0}..{6} placeholders. The LEFT JOIN on
		/// RELATIONS with property Aspects returns one row per aspect, or a single row with a null
		/// AspectRef when there is none. Rows are filtered by BS.OBJECT equal to the given
		/// reference.
		/// </summary>
		public static AlfaDataSet GetObjectBusinessSupportDataSet(IAlfaContext aCntx, AlfaReference anObjRef) {
			string s3 = aCntx.GetClassName(anObjRef.ClassId);

			AlfaClass bsClass = aCntx.FindClassByName("BusinessSupport");
			string s = "SELECT BS.REFSTR BSREF, BS.{0} Object, BS.{1} XObject, BS.{2} YObject, BS.{3} Status, BS.{4} ObjectState, BS.{5}"
				+ " StartDate, BS.{6} EndDate,BUSINESSPROCESS.LEVELID BPLEVELID, BUSINESSPROCESS.NAME BPNAME,DOMAIN.LEVELID"
				+ " DOMLEVELID, DOMAIN.NAME DOMNAME,ORGAUNIT.NAME ORGNAME,MARKETPRODUCT.NAME PRODNAME";
			s = string.Format(s, new object[] { bsClass.DBFieldName("Object"), bsClass.DBFieldName("XObject"), bsClass.DBFieldName("YObject"), bsClass.DBFieldName("Status"), bsClass.DBFieldName("ObjectState"), bsClass.DBFieldName("StartDate"), bsClass.DBFieldName("EndDate") });
			s = s + ", RELATIONS.TOREF AspectRef";
			s = s + "\r\n" + string.Format("FROM {0} BS", bsClass.DBTableName) + "\r\n";
			s = s + "LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n";
			s = s + "LEFT JOIN BUSINESSPROCESS ON BS.XOBJECT = BUSINESSPROCESS.REFSTR\r\n";
			s = s + "LEFT JOIN DOMAIN ON BS.XOBJECT = DOMAIN.REFSTR\r\n";
			s = s + "LEFT JOIN ORGAUNIT ON BS.YOBJECT = ORGAUNIT.REFSTR\r\n";
			s = s + "LEFT JOIN MARKETPRODUCT ON BS.YOBJECT = MARKETPRODUCT.REFSTR\r\n";
			s = s + "WHERE BS.OBJECT = '" + SqlText(anObjRef) + "'\r\n";
			AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(s);
			// Each row takes the business-support reference from BSREF, and the column is then
			// removed so it is not displayed.
			ds.SetRowReferenceFromColumn("BSREF");
			ds.RemoveColumn("BSREF");

			// Receives the per-aspect rows with their AspectRef column before the names are merged
			// below.
			ITMap.ConsolidateRowAspects(aCntx, ds, null);

			// Level id and name are merged with a space, e.g. "1.2" and "Order" become "1.2
			// Order". Process and domain are then merged with no separator, so whichever one is
			// filled becomes XObject.Name.
			ds.JoinColumns("BPLEVELID,BPNAME", "BPNAME", " ");
			ds.JoinColumns("DOMLEVELID,DOMNAME", "DOMNAME", " ");
			ds.JoinColumns("BPNAME,DOMNAME", "BPNAME", "");
			ds.RenameColumn("BPNAME", "XObject.Name");

			ds.JoinColumns("ORGNAME,PRODNAME", "ORGNAME", " ");
			ds.RenameColumn("ORGNAME", "YObject.Name");

			// Sorted by X then Y; the sort columns are cleared afterwards so the returned dataset
			// carries no sort setting.
			ds.SortColumns.Add("XObject.Name");
			ds.SortColumns.Add("YObject.Name");
			ds.Sort();
			ds.SortColumns.Clear();

			// Fresh column info gives translated captions and widths for the displayed columns.
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(SolTr.Translate("Business Process / Domain"), ds.Columns.IndexOf("XObject.Name"), 30, true);
			ds.Info.CreateColInfo(SolTr.Translate("Organization / Market Product"), ds.Columns.IndexOf("YObject.Name"), 40, true);
			ds.Info.CreateColInfo(SolTr.Translate("Object State"), ds.Columns.IndexOf("ObjectState"), 10, true);
			ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.Columns.IndexOf("StartDate"), 10, true);
			ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.Columns.IndexOf("EndDate"), 10, true);
			ds.Info.CreateColInfo(SolTr.Translate("Aspects"), ds.Columns.IndexOf("Aspect"), 10, true);

			// An empty dataset is returned before enum translation of ObjectState.
			if (ds.Count == 0) {
				return ds;
			}
			ds.TranslateEnumValues("ObjectState");
			return ds;
		}

		/// <summary>
		/// Same query and shaping as GetObjectBusinessSupportDataSet, except rows are selected by
		/// an inner join on RELATIONS where the business support has the given reference under
		/// Deployments, instead of by BS.OBJECT.
		/// </summary>
		public static AlfaDataSet GetDeploymentBusinessSupportDataSet(IAlfaContext aCntx, AlfaReference anObjRef) {
			string s3 = aCntx.GetClassName(anObjRef.ClassId);

			AlfaClass bsClass = aCntx.FindClassByName("BusinessSupport");
			string s = "SELECT BS.REFSTR BSREF, BS.{0} Object, BS.{1} XObject, BS.{2} YObject, BS.{3} Status, BS.{4} ObjectState, BS.{5}"
				+ " StartDate, BS.{6} EndDate,BUSINESSPROCESS.LEVELID BPLEVELID, BUSINESSPROCESS.NAME BPNAME,DOMAIN.LEVELID"
				+ " DOMLEVELID, DOMAIN.NAME DOMNAME,ORGAUNIT.NAME ORGNAME,MARKETPRODUCT.NAME PRODNAME";
			s = string.Format(s, new object[] { bsClass.DBFieldName("Object"), bsClass.DBFieldName("XObject"), bsClass.DBFieldName("YObject"), bsClass.DBFieldName("Status"), bsClass.DBFieldName("ObjectState"), bsClass.DBFieldName("StartDate"), bsClass.DBFieldName("EndDate") });
			s = s + ", RELATIONS.TOREF AspectRef";
			s = s + "\r\n" + string.Format("FROM {0} BS", bsClass.DBTableName) + "\r\n";
			// This join has no WHERE clause after it; it alone restricts the rows to business
			// supports linked to this deployment.
			s = s + "INNER JOIN RELATIONS R1 ON R1.FROMREF = BS.REFSTR AND PROPERTY = 'Deployments' AND R1.TOREF = '" + SqlText(anObjRef) + "'\r\n";
			s = s + "LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n";
			s = s + "LEFT JOIN BUSINESSPROCESS ON BS.XOBJECT = BUSINESSPROCESS.REFSTR\r\n";
			s = s + "LEFT JOIN DOMAIN ON BS.XOBJECT = DOMAIN.REFSTR\r\n";
			s = s + "LEFT JOIN ORGAUNIT ON BS.YOBJECT = ORGAUNIT.REFSTR\r\n";
			s = s + "LEFT JOIN MARKETPRODUCT ON BS.YOBJECT = MARKETPRODUCT.REFSTR\r\n";
			AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(s);
			ds.SetRowReferenceFromColumn("BSREF");
			ds.RemoveColumn("BSREF");

			ITMap.ConsolidateRowAspects(aCntx, ds, null);

			ds.JoinColumns("BPLEVELID,BPNAME", "BPNAME", " ");
			ds.JoinColumns("DOMLEVELID,DOMNAME", "DOMNAME", " ");
			ds.JoinColumns("BPNAME,DOMNAME", "BPNAME", "");
			ds.RenameColumn("BPNAME", "XObject.Name");

			ds.JoinColumns("ORGNAME,PRODNAME", "ORGNAME", " ");
			ds.RenameColumn("ORGNAME", "YObject.Name");

			ds.SortColumns.Add("XObject.Name");
			ds.SortColumns.Add("YObject.Name");
			ds.Sort();
			ds.SortColumns.Clear();

			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(SolTr.Translate("Business Process / Domain"), ds.Columns.IndexOf("XObject.Name"), 30, true);
			ds.Info.CreateColInfo(SolTr.Translate("Organization / Market Product"), ds.Columns.IndexOf("YObject.Name"), 40, true);
			ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.Columns.IndexOf("StartDate"), 10, true);
			ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.Columns.IndexOf("EndDate"), 10, true);
			ds.Info.CreateColInfo(SolTr.Translate("Aspects"), ds.Columns.IndexOf("Aspect"), 10, true);
			ds.Info.CreateColInfo(SolTr.Translate("Object State"), ds.Columns.IndexOf("ObjectState"), 10, true);

			if (ds.Count == 0) {
				return ds;
			}

			// After sorting, a repeated XObject.Name is blanked so each group shows its name once:
			// "A","A","B" becomes "A","","B". sBefore keeps the last non-repeated value, so a run
			// of any length is blanked after its first row.
			string sBefore = "";
			for (int i = 0; i < ds.Count; i++) {
				string s2 = ds.GetString(i, "XObject.Name");
				if (s2 == sBefore) {
					ds.PutValue(i, "XObject.Name", "");
				} else {
					sBefore = s2;
				}
			}
			ds.TranslateEnumValues("ObjectState");
			return ds;
		}
		/// <summary>
		/// Creates an instance of the given class and relates Object, XObject (the process) and
		/// YObject (aRef). For a Deployment object it also adds the Deployments relation, which the
		/// deployment lookups in this class filter on.
		/// </summary>
		public static AlfaInstance CreateBusinessSupport(IAlfaContext aCntx, string aBSClassName, AlfaReference anObjRef, AlfaReference aProcess, AlfaReference aRef) {
			string classNameObj = aCntx.GetClassName(anObjRef.ClassId);
			AlfaInstance aBSInst = aCntx.CreateInstance(aBSClassName);

			if (classNameObj == "Deployment") {
				aCntx.AddRelation(aBSInst.Reference, "Deployments", anObjRef);
			}
			aCntx.AddRelation(aBSInst.Reference, "Object", anObjRef);
			aCntx.AddRelation(aBSInst.Reference, "XObject", aProcess);
			aCntx.AddRelation(aBSInst.Reference, "YObject", aRef);
			return aBSInst;
		}

		public static void AddDeploymentToBusinessSupport(IAlfaContext aCntx, AlfaReference bsRef, AlfaReference depRef ) {
			// The instance is fetched for update before the relation is added.
			AlfaInstance aBSInst = aCntx.GetInstanceForUpdate(bsRef);
			aCntx.AddRelation(aBSInst.Reference, "Deployments", depRef);
		}

		public static void RemoveDeploymentFromBusinessSupport(IAlfaContext aCntx, AlfaReference bsRef, AlfaReference depRef) {
			aCntx.RemoveRelation(bsRef, "Deployments", depRef);
		}
	
		/// <summary>
		/// Only the object and retired-state filters apply, because empty process and Y references
		/// add no terms.
		/// </summary>
		public static AlfaRefArray GetObjectBusinessSupport(IAlfaContext aCntx, AlfaReference anObjRef ) {
			return GetObjectBusinessSupport(aCntx, anObjRef, AlfaReference.Empty, AlfaReference.Empty);
		}

		/// <summary>
		/// Returns references of BusinessSupport rows matching an "(AND ...)" condition. A
		/// Deployment object is matched through the Deployments relation, any other object through
		/// Object. The process filter is added only when non-empty, and aRef is used only when its
		/// class is OrgaUnit or MarketProduct. Example for object A, empty process and orga unit O:
		/// "(AND Object Contains 'A' YObject Contains 'O' )" plus the retired filter.
		/// </summary>
		public static AlfaRefArray GetObjectBusinessSupport(IAlfaContext aCntx, AlfaReference anObjRef, AlfaReference aPrcsRef, AlfaReference aRef ) {
			AlfaSql aSql = new AlfaSql("BusinessSupport","");

			string sClassObject = aCntx.GetClassName(anObjRef);
			string sClassPRef = aCntx.GetClassName(aRef);
			aSql.Where = "(AND ";
			if (sClassObject == "Deployment") {
				aSql.Where = aSql.Where + "Deployments Contains '" + anObjRef + "' ";
				if (!aPrcsRef.IsEmpty) {
					aSql.Where = aSql.Where + "XObject Contains '" + aPrcsRef + "' ";
				}
				if (sClassPRef == "OrgaUnit") {
					aSql.Where = aSql.Where + "YObject Contains '" + aRef + "' ";
				} else if (sClassPRef == "MarketProduct") {
					aSql.Where = aSql.Where + "YObject Contains '" + aRef + "' ";
				}
			} else {
				aSql.Where = aSql.Where + "Object Contains '" + anObjRef + "' ";
				if (!aPrcsRef.IsEmpty) {
					aSql.Where = aSql.Where + "XObject Contains '" + aPrcsRef + "' ";
				}
				if (sClassPRef == "OrgaUnit") {
					aSql.Where = aSql.Where + "YObject Contains '" + aRef + "' ";
				} else if (sClassPRef == "MarketProduct") {
					aSql.Where = aSql.Where + "YObject Contains '" + aRef + "' ";
				}
			}

			// When a retired-state name is configured, rows in that state are excluded; an empty
			// name adds no term.
			string sRetiredState = ObjectStateManager.GetRetiredStateName(aCntx);
			if (sRetiredState != "") {
				aSql.Where = aSql.Where + "ObjectState not like '" + sRetiredState + "' ";
			}
			aSql.Where += ")";
			AlfaDataSet md = aCntx.GetDataSet(aSql);
			return md.GetRowsReferences();
		}

		/// <summary>
		/// Collects the distinct Object references of business supports whose YObject contains the
		/// given organisation, then filters them by class against the Application class id. No
		/// match returns a new empty array.
		/// </summary>
		public static AlfaRefArray GetOrgaUnitApplications(IAlfaContext aCntx, AlfaReference anOrgaRef ) {
			AlfaSql aSql = new AlfaSql("BusinessSupport", "Object");
			aSql.Where = "YObject Contains '" + anOrgaRef + "'";
			AlfaDataSet md = aCntx.GetDataSet(aSql);
			if (md.Count == 0) {
				return new AlfaRefArray();
			}
			AlfaRefArray refs = md.GetColumnRefArray("Object");
			refs.RemoveDuplications();
			refs.RemoveIfClass( aCntx.GetClassId("Application"), false);
			return refs;
		}

		/// <summary>
		/// Makes a copy of a business support for another process (XObject) and keeps its Object
		/// and YObject. It returns null when the source does not exist or when a record with the
		/// same Object, YObject and new process already exists. For the three subclasses the
		/// duplicate check also requires the same owner (ITStrategy, ITMasterPlan or Project).
		/// </summary>
		public static AlfaInstance ExtendBusinessSupportToProcess(IAlfaContext aCntx, AlfaReference bsRef, AlfaReference aPrcs ) {
			AlfaInstance aBSInst = aCntx.GetInstance(bsRef);
			if (aBSInst == null) {
				return null;
			}
			string sBSClassName = aCntx.GetClassName(bsRef);

			AlfaReference anObjRef = aCntx.GetRefValue(aBSInst, "Object");
			AlfaReference anOrgaRef = aCntx.GetRefValue(aBSInst, "YObject");

			AlfaSql aSql = new AlfaSql(sBSClassName, "");
			aSql.Where = string.Format("(AND Object CONTAINS '{0}' YObject CONTAINS '{1}' XObject CONTAINS '{2}')", anObjRef, anOrgaRef, aPrcs);

			if (sBSClassName.Equals("StrategicBusinessSupport")) {
				aSql.Where = string.Format("(AND Object CONTAINS '{0}' YObject CONTAINS '{1}' XObject CONTAINS '{2}' ITStrategy = '{3}')", anObjRef, anOrgaRef, aPrcs, aCntx.GetRefValue(bsRef, "ITStrategy"));
			}
			if (sBSClassName.Equals("TacticalBusinessSupport")) {
				aSql.Where = string.Format("(AND Object CONTAINS '{0}' YObject CONTAINS '{1}' XObject CONTAINS '{2}' ITMasterPlan = '{3}')", anObjRef, anOrgaRef, aPrcs, aCntx.GetRefValue(bsRef, "ITMasterPlan"));
			}
			if (sBSClassName.Equals("SolutionBusinessSupport")) {
				aSql.Where = string.Format("(AND Object CONTAINS '{0}' YObject CONTAINS '{1}' XObject CONTAINS '{2}' Project = '{3}')", anObjRef, anOrgaRef, aPrcs, aCntx.GetRefValue(bsRef, "Project"));
			}

			AlfaDataSet ds = aCntx.GetDataSet(aSql);
			if (ds.Count != 0) {
				return null;
			}

			AlfaInstance aBSProcessInst = null;
			// bRet becomes true only after every step has finished, so an exception ends the
			// transaction with false and the new record and copies are not kept as a successful
			// unit.
			aCntx.StartTransaction();
			bool bRet = false;
			try {
				aBSProcessInst = CreateBusinessSupport(aCntx, sBSClassName, anObjRef, aPrcs, anOrgaRef);
				ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
				artifactManager.CopyArtifactProperties(aBSInst, aBSProcessInst, false);

				// The copied property list depends on the class. The strategic list has no dates
				// or ObjectState and skips the lifecycle copy, and the solution list omits
				// ObjectState. Each list carries the owner reference so the copy stays under the
				// same strategy, plan or project.
				if (sBSClassName.Equals("StrategicBusinessSupport")) {
					aCntx.ModelSource.CopyInstance(aBSInst, aBSProcessInst, "Status,BusinessServices,Aspects,Relevance,ITStrategy");
				}
				if (sBSClassName.Equals("TacticalBusinessSupport")) {
					aCntx.ModelSource.CopyInstance(aBSInst, aBSProcessInst, "StartDate,EndDate,ObjectState,Status,BusinessServices,Aspects,Relevance,ITMasterPlan");
					CopyLifecycle(aCntx, aBSInst, aBSProcessInst);
				}
				if (sBSClassName.Equals("BusinessSupport")) {
					aCntx.ModelSource.CopyInstance(aBSInst, aBSProcessInst, "StartDate,EndDate,ObjectState,Status,BusinessServices,Aspects,Relevance");
					CopyLifecycle(aCntx, aBSInst, aBSProcessInst);
				}
				if (sBSClassName.Equals("SolutionBusinessSupport")) {
					aCntx.ModelSource.CopyInstance(aBSInst, aBSProcessInst, "StartDate,EndDate,Status,BusinessServices,Aspects,Relevance,Project");
					CopyLifecycle(aCntx, aBSInst, aBSProcessInst);
				}
				bRet = true;
			} finally {
				aCntx.EndTransaction(bRet);
			}
			return aBSProcessInst;

		}

		/// <summary>
		/// Counterpart of ExtendBusinessSupportToProcess: the copy gets a new YObject and keeps the
		/// source's Object and XObject. Duplicate check, transaction and per-class property lists
		/// are the same, and it returns null when the source is missing or the target combination
		/// already exists.
		/// </summary>
		public static AlfaInstance ExtendBusinessSupportToOrganization(IAlfaContext aCntx, AlfaReference bsRef, AlfaReference anOrga ) {
			AlfaInstance aBSInst = aCntx.GetInstance(bsRef);
			if (aBSInst == null) {
				return null;
			}

			string sBSClassName = aCntx.GetClassName(bsRef);

			AlfaReference anObjRef = aCntx.GetRefValue(aBSInst, "Object");
			AlfaReference aPrcs = aCntx.GetRefValue(aBSInst, "XObject");

			AlfaSql aSql = new AlfaSql(sBSClassName, "");
			aSql.Where = string.Format("(AND Object CONTAINS '{0}' YObject CONTAINS '{1}' XObject CONTAINS '{2}')", anObjRef, anOrga, aPrcs);

			if (sBSClassName.Equals("StrategicBusinessSupport")) {
				aSql.Where = string.Format("(AND Object CONTAINS '{0}' YObject CONTAINS '{1}' XObject CONTAINS '{2}' ITStrategy = '{3}')", anObjRef, anOrga, aPrcs, aCntx.GetRefValue(bsRef, "ITStrategy"));
			}
			if (sBSClassName.Equals("TacticalBusinessSupport")) {
				aSql.Where = string.Format("(AND Object CONTAINS '{0}' YObject CONTAINS '{1}' XObject CONTAINS '{2}' ITMasterPlan = '{3}')", anObjRef, anOrga, aPrcs, aCntx.GetRefValue(bsRef, "ITMasterPlan"));
			}
			if (sBSClassName.Equals("SolutionBusinessSupport")) {
				aSql.Where = string.Format("(AND Object CONTAINS '{0}' YObject CONTAINS '{1}' XObject CONTAINS '{2}' Project = '{3}')", anObjRef, anOrga, aPrcs, aCntx.GetRefValue(bsRef, "Project"));
			}

			AlfaDataSet ds = aCntx.GetDataSet(aSql);
			if (ds.Count != 0) {
				return null;
			}

			AlfaInstance aBSProcessInst = null;
			aCntx.StartTransaction();
			bool bRet = false;
			try {
				aBSProcessInst = CreateBusinessSupport(aCntx, sBSClassName, anObjRef, aPrcs, anOrga);
				ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
				artifactManager.CopyArtifactProperties(aBSInst, aBSProcessInst, false);

				if (sBSClassName.Equals("StrategicBusinessSupport")) {
					aCntx.ModelSource.CopyInstance(aBSInst, aBSProcessInst, "Status,BusinessServices,Aspects,Relevance,ITStrategy");
				}
				if (sBSClassName.Equals("TacticalBusinessSupport")) {
					aCntx.ModelSource.CopyInstance(aBSInst, aBSProcessInst, "StartDate,EndDate,ObjectState,Status,BusinessServices,Aspects,Relevance,ITMasterPlan");
					CopyLifecycle(aCntx, aBSInst, aBSProcessInst);
				}
				if (sBSClassName.Equals("BusinessSupport")) {
					aCntx.ModelSource.CopyInstance(aBSInst, aBSProcessInst, "StartDate,EndDate,ObjectState,Status,BusinessServices,Aspects,Relevance");
					CopyLifecycle(aCntx, aBSInst, aBSProcessInst);
				}
				if (sBSClassName.Equals("SolutionBusinessSupport")) {
					aCntx.ModelSource.CopyInstance(aBSInst, aBSProcessInst, "StartDate,EndDate,Status,BusinessServices,Aspects,Relevance,Project");
					CopyLifecycle(aCntx, aBSInst, aBSProcessInst);
				}
				bRet = true;
			} finally {
				aCntx.EndTransaction(bRet);
			}
			return aBSProcessInst;

		}

		public static void ValidateBusinessSupportObject(IAlfaContext aCntx, AlfaReference bsRef ) {
		}
		/// <summary>
		/// Reports whether a record of the class already exists for the same Object, X and Y and,
		/// for the three subclasses, the same owner column. Rows come one per aspect. A row matches
		/// if it has no aspect and the caller passes none, or if the caller's aspects contain the
		/// row's aspect. Strategic rows ignore dates; other classes must also overlap
		/// aStart..anEnd. Example: a row with aspect A matches the caller aspects {A,B}, but not
		/// {}.
		/// </summary>
		public static bool BusinessSupportExists(IAlfaContext aCntx, string aClassName, AlfaReference ownerRef, AlfaReference objRef, AlfaReference xRef, AlfaReference yRef, DateTime aStart, DateTime anEnd, AlfaRefArray aspects) {
			AlfaClass bsClass = aCntx.FindClassByName(aClassName);
			string s = "SELECT BS.REFSTR BSREFSTR, BS.STARTDATE StartDate, BS.ENDDATE EndDate, RELATIONS.TOREF AspectRef FROM {0} BS\r\n"
				+ "LEFT JOIN RELATIONS ON RELATIONS.FROMREF = BS.REFSTR AND RELATIONS.PROPERTY = N'Aspects'\r\n"
				+ "WHERE BS.OBJECT = '{1}' AND BS.XOBJECT = '{2}' AND BS.YOBJECT = '{3}'";
			// SqlText is applied to each reference, doubling any quote before it is embedded in
			// the literals.
			s = string.Format(s, new object[] { bsClass.DBTableName, SqlText(objRef), SqlText(xRef), SqlText(yRef) });

			// Plain BusinessSupport, or any other class name, gets no owner condition.
			switch (aClassName) {
				case "SolutionBusinessSupport":
					s = s + " AND BS.PROJECT = '" + SqlText(ownerRef) + "'";
					break;
				case "StrategicBusinessSupport":
					s = s + " AND BS.ITSTRATEGY = '" + SqlText(ownerRef) + "'";
					break;
				case "TacticalBusinessSupport":
					s = s + " AND BS.ITMASTERPLAN = '" + SqlText(ownerRef) + "'";
					break;
			}

			AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(s);
			// No row means no such record, whatever the dates or aspects.
			if (AlfaDataSet.IsNullOrEmpty(ds)) {
				return false;
			}

			for (int i = 0; i < ds.Count; i++) {
				AlfaReference aspectRef = ds.GetReference(i, "AspectRef");
				if (aClassName.Equals("StrategicBusinessSupport")) {
					if (aspectRef.IsEmpty && aspects.Count == 0) {
						return true;
					} else {
						if (aspects.Contains(aspectRef)) {
							return true;
						}
					}
				} else {
					DateTime dRefStart = ds.GetDate(i, "StartDate");
					DateTime dRefEnd = ds.GetDate(i, "EndDate");
					if (DateTimeUtil.HasIntersection( dRefStart, dRefEnd, aStart, anEnd)) {
						if (aspectRef.IsEmpty && aspects.Count == 0) {
							return true;
						} else {
							if (aspects.Contains(aspectRef)) {
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Creates an operational BusinessSupport from another business support, copying only
		/// Aspects and Relevance and taking dates, Object, X, Y and state from the arguments.
		/// </summary>
		public static AlfaInstance CreateOperationalBusinessSupportAsCopy(IAlfaContext aCntx, AlfaReference fromBS, AlfaReference anObjRef, AlfaReference xRef, AlfaReference yRef, DateTime aStart, DateTime anEnd, string aState ) {
			AlfaInstance aSBSInst = aCntx.GetInstance( fromBS );
			AlfaInstance aBSInst = aCntx.CreateInstance("BusinessSupport");
			aCntx.ModelSource.CopyInstance( aSBSInst, aBSInst, "Aspects,Relevance");

			aBSInst.PutValue("StartDate", aStart);
			aBSInst.PutValue("EndDate", anEnd);
			// Object must be set before CopyBusinessServices below, which reads the new record's
			// Object to find the services it provides.
			aBSInst.PutValue("Object", anObjRef);
			aBSInst.PutValue("XObject", xRef);
			aBSInst.PutValue("YObject", yRef);
			aBSInst.PutValue("ObjectState", aState);

			ITMap map = new ITMap(aCntx);
			ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
			// Whether responsibilities are copied comes from the map definition, not from the
			// caller.
			artifactManager.CopyArtifactProperties(aSBSInst, aBSInst, map.MapDef.CopyResponsibilities);
			CopyLifecycle(aCntx, aSBSInst, aBSInst );
			CopyBusinessServices(aCntx, aSBSInst, aBSInst);

			return aBSInst;
		}

		/// <summary>
		/// Creates a tactical record from a strategic one: structure, status, services, aspects and
		/// relevance are copied, dates come from the arguments and ITMasterPlan is related to the
		/// plan. The lifecycle rows are not copied here.
		/// </summary>
		public static AlfaInstance CreateTacticalBusinessSupportFromStrategy(IAlfaContext aCntx, AlfaReference aSBS, AlfaReference aPlanRef, DateTime aStart, DateTime anEnd ) {
			AlfaInstance aSBSInst = aCntx.GetInstance( aSBS );
			AlfaInstance aBSInst = aCntx.CreateInstance("TacticalBusinessSupport");
			aCntx.ModelSource.CopyInstance( aSBSInst, aBSInst, "Object,XObject,YObject,Status,BusinessServices,Aspects,Relevance");

			aBSInst.PutValue("StartDate", aStart);
			aBSInst.PutValue("EndDate", anEnd);

			aCntx.AddRelation(aBSInst.Reference, "ITMasterPlan", aPlanRef );

			return aBSInst;
		}

		public static string SBSLockString = "SBS_Lock";
		public static string TBSLockString = "TBS_Lock";
		public static string BSLockString = "BS_Lock";

	}
}
