/*
 * Lists cost centres filtered by fields of the context object, and creates a cost centre when an
 * instance is duplicated. OnGetData builds a where clause in prefix form, "(AND term term …)" and
 * "(OR …)". It can filter by cost type, by an object through its cost-centre allocations, by name
 * or ID with automatic wildcards, and by overlap with a date range. OnDuplicateInstance runs the
 * base duplication and then calls CreateCostCentre with the new reference and the source
 * reference. Both methods store exceptions in ErrorState.
 */
using System;
using System.Data;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	////////////////////////////////////////////////////
	// COSTC_OverviewDataSet
	////////////////////////////////////////////////////
	[AlfaClass("PresentationObjectHandler")]
	public class COSTC_OverviewDataSet : ObjectRelationDataSet
	{
		public COSTC_OverviewDataSet()
		{
		}

		////////////////////////////////////////////////////////////////////////////////////
		// OnGetData
		//
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// ReadDefinition runs before the query is built, since the query is formed from
				// vx's class name, data-set columns and sort properties.
				ReadDefinition(anObject);

				AlfaSql sql = new AlfaSql(vx.ClassName, vx.GetDataSetColumns(), vx.SortProps);
				string sWhere = "";
				bool bHasFilterValue = false;

				AlfaReference costTypeRef = Cntx.GetRefValue(anObject.ContextReference, "CostType");
				if (!costTypeRef.IsEmpty)
				{
					sWhere += " CostTypes Contains " + costTypeRef.ToSqlString();
					bHasFilterValue = true;
				}

				AlfaReference objectRef = Cntx.GetRefValue(anObject.ContextReference, "Object");
				if (!objectRef.IsEmpty)
				{
					// The object filter works in two steps: it first collects the cost centres
					// whose allocations contain the object, then matches rows by RefStr.
					AlfaSql objectSql = new AlfaSql("CostCentreAllocation", "CostCentre", "");
					objectSql.Where = "Object Contains " + objectRef.ToSqlString();
					AlfaRefArray centreRefArray = Cntx.GetDataSet(objectSql).GetColumnRefArray("CostCentre");

					if (centreRefArray.Count > 0)
					{
						string sObject = "";
						for (int i = 0; i < centreRefArray.Count; i++)
						{
							sObject += " RefStr = " + centreRefArray[i].ToSqlString();
						}
						// A single cost centre gives one bare RefStr term. Two or more are wrapped
						// in "(OR …)" so that any of them matches.
						if (centreRefArray.Count > 1)
						{
							sObject = " (OR " + sObject + ")";
						}
						sWhere += sObject;
					}
					else
					{
						// When no allocation references the object, a RefStr term that matches
						// nothing is added, so the result is empty rather than unfiltered.
						sWhere += " RefStr = 'Impossible Object'";
					}
					bHasFilterValue = true;
				}

				string sName = Cntx.GetStrValue(anObject.ContextReference, "Name");
				sName = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(sName);
				sName = AlfaSql.GetSqlString(sName);
				// A non-empty search string matches either Name or ID, using the wildcards added
				// by the search manager.
				if (sName != "")
				{
					sWhere += " ( OR ";
					sWhere += " Name like '" + sName + "'";
					sWhere += " ID like '" + sName + "'";
					sWhere += " ) ";
					bHasFilterValue = true;
				}

				// Together with the LastDate term, this keeps items whose StartDate..EndDate
				// period overlaps FirstDate..LastDate. Either bound may be absent.
				DateTime firstDate = Cntx.GetDateTimeValue(anObject.ContextReference, "FirstDate");
				if (firstDate != DateTime.MinValue)
				{
					sWhere += " EndDate  >= '" + Cntx.GetDateSqlString(firstDate) + "' ";
					bHasFilterValue = true;
				}

				DateTime lastDate = Cntx.GetDateTimeValue(anObject.ContextReference, "LastDate");
				if (lastDate != DateTime.MinValue)
				{
					sWhere += " StartDate  <= '" + Cntx.GetDateSqlString(lastDate) + "' ";
					bHasFilterValue = true;
				}

				// The terms are joined under AND only when at least one was added. With none, the
				// where clause stays empty.
				if (bHasFilterValue)
				{
					sWhere = "(AND " + sWhere + ")";
				}

				sql.Where = sWhere;
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				anObject.DataSet = ds;
				// Column display info for the returned data set comes from the vx definition.
				vx.CreateDataSetInfo(anObject.DataSet, null);



			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// OnDuplicateInstance
		//
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject,
			AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// The base duplication runs first, so anInfo.Reference names the new instance when
				// CreateCostCentre receives it with the source.
				base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
				CostCentreManager xManager = new CostCentreManager(Cntx);
				xManager.CreateCostCentre(anInfo.Reference, aSrcRef);
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}
	}
}
