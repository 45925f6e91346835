/*
 * Lists the ratings given to an artifact, together with each rating person's contact details.
 * OnGetData queries Rating joined with Person, filtered on the view's base reference, merges the
 * name columns and sets the column captions. OnCreateInstance ties a new rating to the viewed
 * artifact and the current user. OnBeforeNavigate sends navigation to the person of the first
 * selected row.
 */
using System;
using System.Data;
using System.Drawing.Drawing2D;
using AlfaCore;
using ZendeLin;
using MibeNor;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
[AlfaClass("ViewHandler")]
	public class ObjectRatingView : AlfaExecutable
	{
		public ObjectRatingView()
		{
		}
		
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaSql anSql = new AlfaSql("Rating", "Rating.Artifact,Rating.Person,Rating.Rating,Rating.Content,Person.REFSTR,Person.Name,Person.FirstName,Person.EMail,Person.Phone", "Person.Name,Person.FirstName");
				// The inner join drops ratings whose Person reference matches no Person row.
				anSql.Join = "INNERJOIN Person ON Person.REFSTR = Rating.Person";
				
				anSql.Where = "Artifact = '" + anObject.BaseReference + "'";
					
				AlfaDataSet evSet = Cntx.GetDataSet(anSql);
				// Merges Name and FirstName with a space into Person.Name, so "Smith" and "Anna"
				// show as "Smith Anna".
				evSet.JoinColumns("Person.Name,Person.FirstName", "Person.Name", " ");
				// A fresh info object, so the column captions are exactly those created below.
				evSet.Info = new AlfaDataSetInfo();
				evSet.Info.CreateColInfo(SolTr.Translate("Rating"), evSet.GetColIndex("Rating.Rating"));
				evSet.Info.CreateColInfo(SolTr.Translate("Rating"), evSet.GetColIndex("Rating.Rating"));
				evSet.Info.CreateColInfo(SolTr.Translate("Person Name"), evSet.GetColIndex("Person.Name"));
				evSet.Info.CreateColInfo(SolTr.Translate("Person Email"), evSet.GetColIndex("Person.EMail"));
				evSet.Info.CreateColInfo(SolTr.Translate("Person Phone"), evSet.GetColIndex("Person.Phone"));
				anObject.DataSet = evSet;
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// A new rating is bound to the artifact being viewed and to the current user.
				anInfo.Instance.PutValue("Artifact", anObject.BaseReference);
				anInfo.Instance.PutValue("Person", Cntx.GetCurrentUser());
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "SetDefaultValues":
						break;
					case "ComputeIndicators":
						break;
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{	
				// Only the first selected row is used. With no selection, the navigation reference
				// is left unchanged.
				AlfaIntArray indexes = anObject.DataSet.SelectedIndexes;
				if(indexes.Count == 0)
					return;
				int rowIndex = indexes[0];
				// The Person.REFSTR column fetched by the join supplies the person's reference for
				// navigation.
				AlfaReference aPersonRef = anObject.DataSet.GetReference(rowIndex, "Person.REFSTR");
				anInfo.Reference = aPersonRef;
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
	}
}
