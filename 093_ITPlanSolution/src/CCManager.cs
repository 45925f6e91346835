/*
 * Static helpers that keep catalog elements, each linking one catalog to a component, platform or
 * ICT object, and read them back. CreateCatalogElement fills an element from its source instance
 * and copies the source's TimeStatus rows onto it. The Remove methods each bulk-delete one element
 * class within a catalog. ValidateComponents and GetComponentLifeCycle query the elements, and the
 * latter passes the element to ObjectLifeCycleManager.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;
using ObdaLix;

namespace ITPlanSolution
{
	#region Class CCManager

	public class CCManager
	{
		#region Static Methods
		public static void CreateCatalogElement(IAlfaContext aCntx, AlfaReference aCatalogRef, AlfaInstance anElement, AlfaReference aCompRef)
		{
			AlfaInstance compInst = aCntx.GetInstance(aCompRef);
			// If the source reference resolves to nothing, the element is left untouched: no
			// catalog, relation or copied fields.
			if (compInst == null) {
				return;
			}
			// The element's class name decides which relation holds the source. A class matching
			// none of the three names still gets the catalog and the copied fields.
			if (anElement.Class.Name.Equals("ComponentCatalogElement")) {
				anElement.PutValue("Component", aCompRef);
			}
			if (anElement.Class.Name.Equals("PlatformCatalogElement")) {
				anElement.PutValue("Platform", aCompRef);
			}
			if (anElement.Class.Name.Equals("ICTObjectCatalogElement")) {
				anElement.PutValue("ICTObject", aCompRef);
			}
			anElement.PutValue("Catalog", aCatalogRef);
			aCntx.ModelSource.CopyInstance(compInst, anElement, "Name,StartDate,EndDate");
			// Copy the TimeStatus of the corresponding component or platform to the catalog element
			AlfaSql sql = new AlfaSql("TimeStatus", "StartDate,EndDate,Status");
			sql.Where = "Owner Contains '" + aCompRef + "'";
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			// Each TimeStatus owned by the source becomes a new TimeStatus with the same dates and
			// status but owned by the element, so the source keeps its own rows.
			for (int i=0; i<ds.Count; i++) {
				AlfaInstance ti = aCntx.CreateInstance("TimeStatus");
				ti.PutValue("StartDate", ds.GetDate(i, "StartDate"));
				ti.PutValue("EndDate", ds.GetDate(i, "EndDate"));
				ti.PutValue("Status", ds.GetString(i, "Status", false));
				ti.PutValue("Owner", anElement.Reference);
			}
		}

		public static void RemoveComponentsFromCatalog(IAlfaContext aCntx, AlfaReference aCatalogRef)
		{
			// Deletes every ComponentCatalogElement of the catalog in one command; the two methods
			// below do the same for platform and ICT object elements.
			AlfaDeleteSql sql = new AlfaDeleteSql("ComponentCatalogElement");
			sql.Where = "Catalog Contains '" + aCatalogRef + "'";
			aCntx.ModelSource.ExecuteCommandSql(sql);
		}

		public static void RemoveStandardPlatformsFromCatalog(IAlfaContext aCntx, AlfaReference aCatalogRef)
		{
			AlfaDeleteSql sql = new AlfaDeleteSql("PlatformCatalogElement");
			sql.Where = "Catalog Contains '" + aCatalogRef + "'";
			aCntx.ModelSource.ExecuteCommandSql(sql);
		}

		public static void RemoveICTObjectsFromCatalog(IAlfaContext aCntx, AlfaReference aCatalogRef)
		{
			AlfaDeleteSql sql = new AlfaDeleteSql("ICTObjectCatalogElement");
			sql.Where = "Catalog Contains '" + aCatalogRef + "'";
			aCntx.ModelSource.ExecuteCommandSql(sql);
		}

		/// <summary>
		/// Returns the catalog's elements for the listed components with an added Complient column.
		/// Each row's reference is switched from the element to its component.
		/// </summary>
		public static AlfaDataSet ValidateComponents(IAlfaContext aCntx, AlfaReference aCatalogRef, string aStatus, DateTime aDate, AlfaRefArray compRefs)
		{
			AlfaSql sql;
			string attrib = "StartDate,EndDate,Component";
			sql = new AlfaSql("ComponentCatalogElement", attrib);
			sql.Where = "(AND Catalog Contains '" + aCatalogRef + "' Component ContainsOR '" + compRefs.ToCommaString() + "' )";
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			ds.AddColumn("Complient", AlfaValueType.Boolean, false);
			for (int i=ds.Count-1; i >= 0; i--) {
				// The element reference is kept before the swap because the TimeStatus rows are
				// owned by the element, not by the component.
				AlfaReference catElemRef = ds[i].Reference;
				ds[i].Reference = ds.GetReference(i, "Component");
				ds.PutValue(i, "Complient", true);
				DateTime start = ds.GetDate(i, "StartDate");
				DateTime end = ds.GetDate(i, "EndDate");
				// Rows missing a start or end date stay compliant. A date outside the interval
				// fails. Inside it, a non-empty aStatus also requires an element TimeStatus with
				// that status spanning aDate, or the row fails.
				if (start != DateTime.MinValue && end != DateTime.MinValue) {
					if (!DateTimeUtil.IsInInterval(aDate, start, end)) {
						ds.PutValue(i, "Complient", false);
					}
					else if (aStatus != "") {
						sql = new AlfaSql("TimeStatus", "StartDate,EndDate");
						sql.Where = "(AND Owner Contains '" + catElemRef + "' Status = '" + aStatus
										+ "' StartDate <= '" + aCntx.GetDateSqlString(aDate)
										+ "' EndDate >= '" + aCntx.GetDateSqlString(aDate) + "' )";
						AlfaDataSet ds1 = aCntx.GetDataSet(sql);
						if (ds1.Count == 0) {
							ds.PutValue(i, "Complient", false);
						}
					}
				}
			}
			return ds;
		}

		/// <summary>
		/// With no matching element, returns an empty array and leaves aStart and anEnd unchanged.
		/// Otherwise the first element supplies both dates and the reference for the life cycle.
		/// </summary>
		public static ObjectPhaseArray GetComponentLifeCycle(IAlfaContext aCntx, AlfaReference aCatalogRef, AlfaReference aCompRef,
										ref DateTime aStart, ref DateTime anEnd)
		{
			ObjectPhaseArray life = new ObjectPhaseArray();
			AlfaSql sql = new AlfaSql("ComponentCatalogElement", "StartDate,EndDate");
			sql.Where = "(AND Catalog Contains '" + aCatalogRef + "' Component Contains '" + aCompRef + "')";
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			if (ds.Count == 0) {
				return life;
			}
			aStart = ds.GetDate(0, "StartDate");
			anEnd = ds.GetDate(0, "EndDate");
			life = ObjectLifeCycleManager.GetObjectLifeCycle(aCntx, ds[0].Reference);
			return life;
		}
		#endregion

	}
	#endregion
}
