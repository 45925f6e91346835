/*
 * Lists the assignments created for the base object, filtered by options on the context object,
 * and handles navigation, editing and deletion on that list. OnGetData reads ShowClosed, AfterDate
 * and a comma-separated Statuses list and builds an operator-first where clause. It passes the
 * rows through the inherited GetResultDataSet and FinishDataSet. OnBeforeNavigate redirects to the
 * object an assignment belongs to, and OnBeforeEdit supplies a temporary instance for
 * configuration. OnDeleteInstance lets only the creator go on to the delete check.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass(AlfaPo.PresentationObjectHandler)]
    public class CONF_M_CON_PendingCorrections : ASMT_CreatorAssignmentsDataSet
    {
        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnGetData)]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so a failure further down leaves no earlier rows in place.
                anObject.DataSet = null;
                var closed = Cntx.GetBoolValue(anObject.ContextReference, "ShowClosed");
                var afterDate = Cntx.GetDateTimeValue(anObject.ContextReference, "AfterDate");
                var statusesOptions = new AlfaStrArray(Cntx.GetStrValue(anObject.ContextReference, "Statuses", false), ',');
                // Both column flags are set before Init runs; assignShowProps and closedStatus
                // used below come from the base class.
                bAssignedToCol = true;
                bCreatorCol = true;
                Init(anObject);

                var sql = new AlfaSql("Assignment", assignShowProps.ToCommaString(), "");
                var where = $"CreatorObject Contains {anObject.BaseReference.ToSqlString()}";
                var condition = "";
                if (!closed) // current and pending
                {
                    // Open view: rows whose status differs from the closed status or is empty.
                    condition = $"(OR Status NOT LIKE '{closedStatus}' Status IS NULL)";
                }
                else if (afterDate != DateTime.MinValue) // closed after the date
                {
                    // Closed view with a date also includes rows whose target date is on or after
                    // it. With ShowClosed and no date, the condition stays empty and status is not
                    // restricted here.
                    condition = $"(OR Status NOT LIKE '{closedStatus}' Status IS NULL TargetDate >= '{Cntx.GetDateSqlString(afterDate)}')";
                }
                var options = "";
                if (statusesOptions.Count > 0) //create where for options
                {
                    for (var i = 0; i < statusesOptions.Count; i++)
                    {
                        // Quotes are doubled so that a status value cannot end the literal; the
                        // options are ORed together.
                        options = options + $" Status LIKE '{(statusesOptions[i] ?? "").Replace("'", "''")}'";
                    }
                    options = $"(OR {options})";
                }

                // Operands follow their operator, e.g. ShowClosed off with Statuses Open,Review
                // gives (AND CreatorObject Contains ref (OR Status NOT LIKE closed Status IS NULL)
                // (OR Status LIKE 'Open' Status LIKE 'Review')).
                if (condition != "" || options != "")
                {
                    where = $"(AND {where}";
                    if (condition != "")
                        where = $"{where} {condition}";
                    if (options != "")
                        where = $"{where} {options}";
                    where += ")";
                }
                
                sql.Where = where;

                var ds = Cntx.GetDataSet(sql);
                ds = GetResultDataSet(ds);
                FinishDataSet(ds);
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnBeforeNavigate)]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The audit trail keeps its default target.
                if (anInfo.Name == "AuditTrail")
                    return;

                var createObject = Cntx.GetRefValue(anInfo.Reference, "BelongsTo");
                // An assignment without BelongsTo opens as usual.
                if (createObject.IsEmpty)
                    return;
                var inst = Cntx.GetInstance(createObject);
                anInfo.Instance = inst;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnBeforeEdit)]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if(anInfo.Name == "ConfigureAssignment")
                {
                    // Configuring an assignment edits a temporary dummy instance rather than a
                    // stored one.
                    var inst = Cntx.CreateTmpInstance(SolCl.CntxDummy);
                    anInfo.Instance = inst;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnDeleteInstance)]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                var currUser = PersonManager.GetCurrentPerson(Cntx);
                var creatorObj = Cntx.GetRefValue(anInfo.Reference, "Creator");

                // Only the current person who created the assignment reaches the delete check;
                // anyone else gets a permission error in the error state.
                if (currUser.Equals(creatorObj))
                    AssignmentManager.CanDeleteAssignment(Cntx, anInfo.Reference);
                else
                    throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to delete the selected object."));
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
