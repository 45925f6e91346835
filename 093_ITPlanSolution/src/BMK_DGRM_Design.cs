using System;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Represents a handler of a DataSetPO object
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class BMK_DGRM_Design : AlfaExecutable
	{
		/// <summary>
		/// Executes when the object is open. Successor of AlfaBaseHandler.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				(anObject as PageableDataSetBasedPO).DataSet = null;
				AlfaReference currentUser = PersonManager.GetCurrentPerson(Cntx);
				if (currentUser.IsEmpty)
				{
					// Without a current person there is no owner to filter by, so the grid stays
					// empty; the data set was already cleared above.
					return;
				}
				AlfaSql sql = new("BookmarkDiagram", "NAME,DESCRIPTION", "NAME");
				// Owner is a relation that can hold several people, so Contains matches any
				// diagram this user co-owns.
				sql.Where = "Owner Contains '" + currentUser.ToString() + "'";
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				ds.Info = new AlfaDataSetInfo();
				//Crerate column headers
				ds.Info.CreateColInfo(SolTr.Translate("Name"), 0);
				ds.Info.CreateColInfo(SolTr.Translate("Description"), 1);
				(anObject as PageableDataSetBasedPO).DataSet = ds;
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		/// <summary>
		/// Executes when the DataSetPO object is going to create an object instance. Adds the current user as owner of the diagram.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference currentUser = PersonManager.GetCurrentPerson(Cntx);
				if (currentUser.IsEmpty)
				{
					return;
				}
				// Ownership is what makes the new diagram appear in this user's list in OnGetData.
				Cntx.AddRelation(anInfo.Reference, "Owner", currentUser);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		/// <summary>
		/// Executes when the object is going to copy an object instance. Adds the current user as owner of the copy of the diagram.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Only the CopyDiagram action renames and reassigns the copy; other duplicate
				// actions pass through untouched.
				if (anInfo.Name == "CopyDiagram")
				{
					AlfaReference currentUser = PersonManager.GetCurrentPerson(Cntx);
					if (currentUser.IsEmpty)
					{
						return;
					}
					AlfaInstance srcRef = Cntx.ModelSource.GetActualInstance(aSrcRef);
					if (srcRef == null)
					{
						throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
					}
					AlfaInstance destInst = anInfo.Instance;
					AlfaReference destRef = anInfo.Reference;
					string diagramName = Cntx.GetStrValue(srcRef, "NAME");
					diagramName = SolTr.Translate("Copy of") + " " + diagramName;
					// The name is set after the copy so that CreateDiagramCopy cannot overwrite
					// the "Copy of" prefix.
					DiagramManager.CreateDiagramCopy(Cntx, aSrcRef, destInst);
					Cntx.PutValue(destInst, "NAME", diagramName);
					// The copy gets the current user as owner so it appears in that user's list
					// even when the source belongs to someone else.
					Cntx.AddRelation(destRef, "Owner", currentUser);
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

	}


}
