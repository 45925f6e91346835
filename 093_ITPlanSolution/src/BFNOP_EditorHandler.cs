/*
 * Edits an operation's Parameters and ReturnValues lists as two grids and writes them back on
 * save. CreateDataSet builds each grid when its presentation data is requested: Name, Type and
 * Description columns, ten blank rows for new entries, and a Type picker that offers the
 * OperationParameterType values plus the names of the business function's data. On an accepted
 * exit, OnExitView takes a lock and PutValues syncs each grid's rows to instances.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class BFNOP_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Business data of the operation's business function, loaded by CreateDataSet and reused
		/// by PutValues to turn a Type name into a BusinessObject reference; it stays null while
		/// that list is empty.
		/// </summary>
		AlfaDataSet dsBO = null;
		
		public BFNOP_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
	
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetParameters(AlfaPresentationDataSet anObj)
		{
			try
			{
				CreateDataSet(anObj, "Parameters");
			}
			catch(Exception ex)
			{
				anObj.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetReturnValues(AlfaPresentationDataSet anObj)
		{
			try
			{
				CreateDataSet(anObj, "ReturnValues");
			}
			catch(Exception ex)
			{
				anObj.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// The save event handler
		/// </summary>
		/// <param name="aView">The source view</param>
		/// <param name="bRes">Flag to indicate if the operation was accepted or rejected</param>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if(!bRes)
				return;
			try
			{
				//Take a lock
				Cntx.SetTrLock("EditOperation_" + aView.BaseReference);

				// Parameters are written first, so an exception there leaves ReturnValues
				// unwritten.
				PutValues(aView, "Parameters");
				PutValues(aView, "ReturnValues");
			}
			catch(AlfaLockException)
			{
				// The lock is keyed on the edited operation, so failing to get it is reported as
				// another user's edit instead of a raw lock error.
				Exception ax = new AlfaSolutionException(SolTr.Translate("Another user is currently changing the same data. Try to save again later, or close the dialog box by clicking the Cancel button."));
				aView.ErrorState.Set(ax, AppError.Error);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		private void CreateDataSet(AlfaPresentationDataSet anObj, string aPropName)
		{
			AlfaRefArray boRefs = Cntx.GetRefArrayValue(anObj.BaseReference, "BusinessFunction.Data");
			if(boRefs.Count > 0)
				dsBO = Cntx.GetDataSet(boRefs, "Name", "Name");
			
			AlfaRefArray refs = Cntx.GetRefArrayValue(anObj.BaseReference, aPropName);
			AlfaDataSet ds = Cntx.CreateDataSet("", "");
			ds.AddColumn("Name", AlfaValueType.String, true);
			ds.AddColumn("Type", AlfaValueType.String, false);
			ds.AddColumn("Description", AlfaValueType.Text, false);
			// When the property already has entries, the query result replaces the empty set built
			// above; the empty set is used only for an empty list.
			if(refs.Count > 0)
				ds = Cntx.GetTransactionalDataSet(refs, "Name,Type,BusinessObject,Description", "Name");
			
			//Add empty lines
			for(int i=0 ; i<10 ; i++)
				ds.AddEmptyRow();
			
			AlfaDataSet typeEnumDs = Cntx.CreateEnumDataSet("OperationParameterType", true, false);
			if(dsBO != null)
			{
				typeEnumDs.AddDataSet(dsBO, false);
			
				//Load missing types
				for(int i=0 ; i<ds.Count ; i++)
				{
					// A stored Type that references one of the business data is replaced by that
					// item's name, so the grid shows and edits names.
					AlfaReference boRef = ds.GetReference(i, "Type");
					if(!boRef.IsEmpty)
					{
						int index = dsBO.Rows.IndexOf(boRef);
						if(index != -1)
							ds.PutValue(i, "Type", dsBO.GetString(index, "Name"));
					}
				}
			}
			
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.Columns.IndexOf("Name"), 30, false);
			ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.Columns.IndexOf("Type"), 20, false).Range = typeEnumDs;
			ds.Info.CreateColInfo(SolTr.Translate("Description"), ds.Columns.IndexOf("Description"), 50, false);
			
			((PageableDataSetBasedPO)anObj).DataSet = ds;
		}
		
		/// <summary>
		/// Saves one grid into the operation's aPropName relation. It does nothing when the
		/// Operation class, the property, its type info, the ds control or the grid's columns are
		/// missing; new rows become instances of the property's first type name.
		/// </summary>
		private void PutValues(IAlfaView aView, string aPropName)
		{
			AlfaClass aClass = Cntx.ModelSource.FindClassByName("Operation");
			if(aClass == null)
				return;
			
			AlfaProperty prop = aClass.GetProperty(aPropName);
			if(prop == null || prop.TypeInfo.Count == 0)
				return;
			
			IAlfaControl ctrl = aView.FindControl("ds" + aPropName);
			if(ctrl == null)
				return;
			
			AlfaDataSet ds = ((PageableDataSetBasedPO)(AlfaPresentationDataSet)((AlfaControl)ctrl).PresentationObject).DataSet;
			if(ds == null || ds.Columns.Count == 0)
				return;
			
			string instClassName = prop.TypeInfo[0];
			for(int i=0 ; i<ds.Count ; i++)
			{
				AlfaReference paramRef = ds[i].Reference;
				// A blank Name means delete: a stored row loses its relation and instance, while a
				// blank new row is skipped, so unused empty lines create nothing.
				if(ds.GetString(i, "Name").Trim() == "")
				{
					if(!paramRef.IsEmpty)
					{
						Cntx.RemoveRelation(aView.BaseReference, aPropName, paramRef);
						Cntx.DeleteInstance(paramRef);
					}
				}
				else
				{
					if(paramRef.IsEmpty)
					{
						paramRef = Cntx.CreateInstance(instClassName).Reference;
						Cntx.AddRelation(aView.BaseReference, aPropName, paramRef);
					}
					else
						Cntx.GetInstanceForUpdate(paramRef);
					
					Cntx.PutValue(paramRef, "Name", ds.GetString(i, "Name"));
					Cntx.PutValue(paramRef, "Description", ds.GetString(i, "Description"));
					string boName = ds.GetString(i, "Type");
					Cntx.PutValue(paramRef, "Type", boName);
					
					if(dsBO != null)
					{
						AlfaDataSetRow boRow = dsBO.FindRowByValue("Name", boName);
						if(boRow != null)
							Cntx.PutValue(paramRef, "BusinessObject", boRow.Reference);
					}
				}
			}
		}
	}
}
