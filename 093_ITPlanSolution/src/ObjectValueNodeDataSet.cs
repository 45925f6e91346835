/*
 * Lists the value nodes linked to a base object and manages those links, which are ValueNodeArch
 * records joining an Object to a ValueNode. OnGetData loads the nodes through the link table and
 * keeps each link reference in the row Tag. It also stores the value manager and the base class
 * stereotypes in fields. OnGetSelector and OnDuplicateInstance read those fields, so they depend
 * on OnGetData having run first. Detaching deletes only link records, and editing evaluations
 * redirects the action to the selected link.
 */
using QuanoLix;
using PrideRen;
using AlfaCore;

using System;
using System.Data;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ObjectValueNodeDataSet : ObjectRelationDataSet
	{
		/// <summary>
		/// Created on the first OnGetData call and reused; OnDuplicateInstance relies on it being
		/// set by then.
		/// </summary>
		private ValueManager vm = null;

		/// <summary>
		/// Stereotypes allowed for value nodes on the current base class. OnGetData refreshes it
		/// and OnGetSelector reads it.
		/// </summary>
		private AlfaStrArray classStereotypes = new AlfaStrArray();

		public ObjectValueNodeDataSet()
            : base()
		{
		}
        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);
        }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            string className = Cntx.GetClassName(anObject.BaseReference);
            try
            {
                // The value manager is created once, on the first call, and then reused. The class
                // stereotypes are loaded on every call. If the base instance is missing, the
                // stereotype list is empty.
                if (vm == null)
                {
                    vm = SolutionFactory.CreateValueManager(Cntx);
                }
                AlfaInstance abase = Cntx.GetInstance(anObject.BaseReference);
                classStereotypes = abase == null ? new AlfaStrArray() : vm.GetStereotypes4MappingClass(abase);

                ReadDefinition(anObject);

                string show = vx.GetClassShowProps("ValueNode");
                string sort = vx.GetClassSortProps("ValueNode");

                AlfaStrArray showArray = new AlfaStrArray(show, ',');
                showArray.AddPrefix("ValueNode.");
                AlfaStrArray sortArray = new AlfaStrArray(sort, ',');
                sortArray.AddPrefix("ValueNode.");
                // The link reference is fetched with each node so it can be kept in the row Tag.
                // Show and sort properties get the ValueNode prefix because the query joins two
                // classes.
                AlfaSql sql = new AlfaSql("ValueNode", showArray.ToCommaString() + ",ValueNodeArch.REFSTR", sortArray.ToCommaString());
                sql.Join = "INNERJOIN ValueNodeArch ON ValueNodeArch.ValueNode = ValueNode.REFSTR";
                sql.Where = "ValueNodeArch.Object CONTAINS '" + anObject.BaseReference?.ToString() + "'";
                sql.AutoDSInfo = true;
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                for (int i = 0; i < ds.Count; i++)
                {
                    ds[i].Tag = ds.GetReference(i, "ValueNodeArch.REFSTR");
                }
                // The column is dropped after being copied into the Tags, so it is not shown but
                // OnBeforeEdit can still reach the link.
                ds.RemoveColumn("ValueNodeArch.REFSTR");
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aValueNodeRef)
        {
            try
            {
                AlfaSql sql = new AlfaSql("ValueNodeArch", "");
                sql.Where = "(AND Object CONTAINS " + anObject.BaseReference.ToSqlString() + " ValueNode CONTAINS " + aValueNodeRef.ToSqlString() + ")";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // If a link already exists for this object and node, the call ends without filling
                // the new instance.
                if (ds.Count > 0)
                    return;

                // If this check throws, the error is shown and the instance's Object and ValueNode
                // stay unset.
                vm.CheckStereotypeToAdd(anObject.BaseReference, aValueNodeRef);

                anInfo.Instance.PutValue("Object", anObject.BaseReference);
                anInfo.Instance.PutValue("ValueNode", aValueNodeRef);

            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDeleteSql sql = new AlfaDeleteSql("ValueNodeArch");
                // Only the link records for this object and node are deleted; the value node
                // itself is left in place.
                sql.Where = "( AND Object CONTAINS " + anObject.BaseReference.ToSqlString() + " ValueNode CONTAINS " + anInfo.Reference.ToSqlString() + ")";
               
                Cntx.ModelSource.ExecuteCommandSql(sql);
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For EditEvaluations the action is redirected to the link record of the first
                // selected row that carries a link reference; if there is none, an error is
                // raised. Other action names pass through unchanged.
                if (anInfo.Name == "EditEvaluations")
                {
                    for (int i = 0; i < anObject.DataSet.Count; i++)
                    {
                        if (anObject.DataSet[i].IsSelected && anObject.DataSet[i].Tag is AlfaReference)
                        {
                            anInfo.Reference = (AlfaReference)anObject.DataSet[i].Tag;
                            return;
                        }
                    }
                    throw new AlfaSolutionException(SolTr.Translate("Error in selection"));
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string where = "";
                // With no stereotypes, only nodes without a stereotype are offered; otherwise a
                // node must match any of them. Example: stereotypes A and B's give (OR  Stereotype
                // LIKE 'A' Stereotype LIKE 'B''s'), with the quote doubled.
                if (classStereotypes.Count == 0)
                {
                    where = "Stereotype IS NULL";
                }
                else
                {
                    for (int j = 0; j < classStereotypes.Count; j++)
                    {
                        string stereotype = classStereotypes[j] == null ? null : classStereotypes[j].Replace("'", "''");
                        where = where + " Stereotype LIKE '" + stereotype + "'";
                    }
                    where = "(OR " + where + ")";

                }
                anInfo.SelectorInfo.AddClassSql("ValueNode", where);
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }
	}	
}
