/*
 * Lists the assignments that belong to the base object, using the inherited creator-assignments
 * handling with the clipboard turned off. OnGetData builds a filter query from the context's
 * ShowClosed and AfterDate values and passes the result through the inherited post-processing
 * steps. The edit, navigate and delete handlers compare the current person with an assignment's
 * assignee and creator to choose an edit view or refuse the action. Newly created assignments are
 * linked to the base object, so they match the list filter.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("PresentationObjectHandler")]
   public class ObjectAssignmentsDataSet : ASMT_CreatorAssignmentsDataSet
   {
      public ObjectAssignmentsDataSet() : base()
      {
         // Clipboard use is turned off for this list.
         bAllowClipboard = false;
      }

      [AlfaMethod("PresentationObjectHandler", "OnGetData")]
      public new void OnGetData(AlfaPresentationDataSet anObject)
      {
         try
         {
            anObject.ObjectDef.AllowWizardOverload = false;
            anObject.DataSet = null;
            bool bShowClosed = Cntx.GetBoolValue(anObject.ContextReference, "ShowClosed");
            DateTime afterDate = Cntx.GetDateTimeValue(anObject.ContextReference, "AfterDate");

            // Set before Init so that the assigned-to column flag is in place when Init runs; the
            // query columns come from assignShowProps afterwards.
            bAssignedToCol = true;
            Init(anObject);

            AlfaSql sql = new AlfaSql("Assignment", assignShowProps.ToCommaString(), "");

            // Example: for base reference X the filter starts as "BelongsTo Contains 'X'". Only
            // this filter is used when ShowClosed is set and AfterDate is empty.
            string sWhere = "BelongsTo Contains '" + anObject.BaseReference + "'";

            if (!bShowClosed)
            {
               // Without ShowClosed, assignments whose Status matches closedStatus are dropped,
               // and those with no status are kept.
               sWhere = "(AND " + sWhere + " (OR Status NOT LIKE '" + closedStatus + "' Status IS NULL))";
            }
            else
            if (afterDate != DateTime.MinValue)
            {
               // With ShowClosed and an AfterDate, closed assignments are kept only if their
               // TargetDate is on or after that date.
               sWhere = "(AND " + sWhere + " (OR Status NOT LIKE '" +
                  closedStatus + "' Status IS NULL " +
                  "TargetDate >= '" + Cntx.GetDateSqlString(afterDate) + "'))";
            }

            sql.Where = sWhere;

            AlfaDataSet ds = Cntx.GetDataSet(sql);
            // The raw query result goes through GetResultDataSet, FillActiveSubAssignments and
            // FinishDataSet in that order before it is shown.
            ds = GetResultDataSet(ds);
            FillActiveSubAssignments(ds);
            FinishDataSet(ds);
            anObject.DataSet = ds;
         }
         catch (Exception anError)
         {
            anObject.ErrorState.Set(anError, AppError.Error);
         }
      }


      [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
      public override void OnBeforeEdit(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
      {
         try
         {
            switch (anInfo.Name)
            {
               case "Notepad":
                  // The notepad is tied to the chosen assignment and to its root; a top-level
                  // assignment with no Root is its own root.
                  AlfaReference rootRef = Cntx.GetRefValue(anInfo.Reference, "Root");
                  if (rootRef.IsEmpty)
                  {
                     rootRef = anInfo.Reference;
                  }

                  AlfaInstance ins = Cntx.CreateTmpInstance("CntxAssignmentNotepad");
                  Cntx.AddRelation(ins.Reference, "BASE", anInfo.Reference);
                  Cntx.AddRelation(ins.Reference, "RootAssignment", rootRef);
                  anInfo.Instance = ins;
                  break;

               case "Edit":
                  AlfaReference currentRef = PersonManager.GetCurrentPerson(Cntx);
                  // With no current person the edit proceeds without any view change or permission
                  // check.
                  if (currentRef.IsEmpty)
                  {
                     return;
                  }

                  AlfaReference assigneeRef = Cntx.GetRefValue(anInfo.Reference, "AssignedTo");
                  AlfaReference creatorRef = Cntx.GetRefValue(anInfo.Reference, "Creator");

                  // Only the assignee or the creator may edit. The assignee gets the responsible
                  // view, or the returned view when Status equals statusDef.PrivateStatus
                  // ("Returned" if statusDef is null). A creator who is not the assignee keeps the
                  // default view.
                  if (!currentRef.Equals(assigneeRef) && !currentRef.Equals(creatorRef))
                  {
                     throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected assignment."));
                  }

                  ////// the creator can only edit the assignment
                  ////// as it is seen by the creator at all status levels
                  if (currentRef.Equals(assigneeRef))
                  {
                     anInfo.View = "ASMT_AssignmentResponsible";

                     string status = Cntx.GetStrValue(anInfo.Reference, "Status", false);
                     string returnedStatus = "Returned";
                     if (statusDef != null)
                     {
                        returnedStatus = statusDef.PrivateStatus;
                     }

                     if (status == returnedStatus)
                     {
                        anInfo.View = "ASMT_AssignmentReturned";
                     }
                  }

                  break;

               default:
                  // Every other action name uses the base class handling.
                  base.OnBeforeEdit(anObject, anInfo);
                  break;
            }
         }
         catch (Exception anError)
         {
            anObject.ErrorState.Set(anError, AppError.Error);
         }
      }


      [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
      public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
         try
         {
            if (anInfo.Name == "SubAssignments")
            {
               // Only the assignee may open sub-assignments. An empty assignee or no current
               // person lets the navigation go ahead.
               AlfaReference assigneeRef = Cntx.GetRefValue(anInfo.Reference, "AssignedTo");
               if (assigneeRef.IsEmpty)
               {
                  return;
               }

               AlfaReference currentRef = PersonManager.GetCurrentPerson(Cntx);
               if (currentRef.IsEmpty)
               {
                  return;
               }

               if (!currentRef.Equals(assigneeRef))
               {
                  throw new AlfaSolutionException(SolTr.Translate("You are not the assignee for this assignment."));
               }
            }
         }
         catch (Exception anError)
         {
            anObject.ErrorState.Set(anError, AppError.Error);
         }
      }

      [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
      public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
         try
         {
            // Linking with BelongsTo makes the new assignment match the OnGetData filter.
            Cntx.AddRelation(anInfo.Reference, "BelongsTo", anObject.BaseReference);
         }
         catch (Exception anError)
         {
            anObject.ErrorState.Set(anError, AppError.Error);
         }
      }

      [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
      public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
         // Only ReuseAssignment is handled, and an empty selection does nothing.
         if (anInfo.Name == "ReuseAssignment")
         {
            try
            {
               AlfaRefArray assignments = anObject.GetSelection();
               if (assignments.Count == 0)
               {
                  return;
               }

               AssignmentManager.ReuseAssignments(Cntx, assignments, PersonManager.GetCurrentPerson(Cntx), anInfo.Reference, true);
            }
            catch (Exception anError)
            {
               anObject.ErrorState.Set(anError, AppError.Error);
            }
         }
      }


      [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
      public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
         try
         {
            AlfaReference currentRef = PersonManager.GetCurrentPerson(Cntx);
            AlfaReference creatorRef = Cntx.GetRefValue(anInfo.Reference, "Creator");
            // Only the creator may delete. Even then, CanDeleteAssignment is called, and any
            // exception it throws is reported through ErrorState.
            if (currentRef.Equals(creatorRef))
            {
               AssignmentManager.CanDeleteAssignment(Cntx, anInfo.Reference);
            }
            else
            {
               throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to delete the selected object."));
            }
         }
         catch (Exception anError)
         {
            anObject.ErrorState.Set(anError, AppError.Error);
         }
      }
   }
}
