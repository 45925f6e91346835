/*
 * Draws a matrix that assigns the objects of a solution process to the processes it targets, for
 * the use case chosen in the context object. Column 0 lists objects not yet assigned, and each
 * further column is one target process headed by its row-0 cell. An object sits in a target's
 * column when an operation links it to that target. Dropping an item or running AssignAll asks the
 * plan manager to create operations, and Delete removes one. The process, model, targets and
 * process list are read once, on the first OnGetData, and the other handlers use the fields it
 * fills.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SLNPROC_AssignObjects : AlfaExecutable
	{
		protected BusinessProcessPlanManager manager = null;

		/// <summary>
		/// Zero means no use case was resolved, and OnGetData stops before building the matrix.
		/// </summary>
		protected BusinessProcessPlanManager.UseCaseTypes useCase = 0;
		protected AlfaReference solModel = AlfaReference.Empty;
		protected AlfaReference solProc = AlfaReference.Empty;
		protected AlfaReference invProc = AlfaReference.Empty;
		protected AlfaDataSet solProcDS = null;
		protected AlfaDataSet operDS = null;
		protected string useCaseStr = BusinessProcessPlanManager.UseCaseTypes.UNKNOWN.ToString();
		/// <summary>
		/// Read only on the first OnGetData. Matrix column c+1 corresponds to targets[c].
		/// </summary>
		protected AlfaRefArray targets = null;
		protected AlfaDataSet objDS = null;
		

		public SLNPROC_AssignObjects() {}

		#region PresentationObjectHandler

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData( AlfaMatrix anObject )
		{
			try
			{
				// A null manager serves as the first-call flag. The process, model, inventory
				// base, the model's process list and targets are loaded once here and reused by
				// later calls.
				if(manager == null)
				{
					manager = BusinessProcessPlanManager.GetFromGlobals(Cntx, anObject.Globals);

					solProc = anObject.BaseReference;
					solModel = Cntx.GetRefValue(solProc, "Solution");
					invProc = Cntx.GetRefValue(solProc, "Base");
					AlfaSql sqlProc = new AlfaSql("SolutionBusinessProcess", "LevelID,Name", "LevelIDNum");
					sqlProc.Where = "Solution CONTAINS " + solModel.ToSqlString();
					solProcDS = Cntx.GetDataSet(sqlProc);
					targets = Cntx.GetRefArrayValue( solProc, "Targets" );
				}
				objDS = null;
				string useCaseValue = Cntx.GetStrValue( anObject.ContextReference, "UseCase" );
				// An empty or unresolved use case returns without setting the matrix size or
				// creating items.
				if(useCaseValue == "") return;
				useCase = manager.GetUseCase(useCaseValue);
				if(useCase == 0) return;

				useCaseStr = manager.GetUseCaseStr(useCaseValue);

				// Selects operations of this model whose Source is this process and whose UseCase
				// matches; each row's Object and Target decide where an object is placed.
				AlfaSql sqlOper = new AlfaSql("SolutionPROCOperation", "Object,Target", "");
				sqlOper.Where = "(AND Solution CONTAINS " + solModel.ToSqlString() + " "
					+ "Source CONTAINS " + solProc.ToSqlString()
					+ " UseCase LIKE '" + useCaseStr + "')";		
				operDS = Cntx.GetDataSet(sqlOper);

				if(objDS == null) objDS = manager.CreateDataSet(useCase, solProc, invProc, useCaseStr);
				if(objDS == null) return;
				
				// One extra column holds the unassigned objects and one extra row holds the
				// headers, so 3 targets and 5 objects give a 4 by 6 matrix.
				int sizeX = targets.Count + 1;
				int sizeY = objDS.Count + 1;

				anObject.MatrixSize = new Size(sizeX, sizeY);
				anObject.FixedColCount = 1;

				Color redColor = Color.FromArgb(183, 0, 4);
				Color middleNodeColor = Color.LightYellow;

				AlfaDataSetRow row = solProcDS.Rows.FindRowByReference(solProc);
				if(row == null) return;

				// The corner cell shows the source process itself in red, using that process's
				// item definition. The same picture and back colour are reused for the target
				// headers.
				AlfaMatrixItem item = anObject.CreateItem(0, 0, row.GetImage(" "));
				AlfaPresentationItemDef itemDef = anObject.GetItemDef(solProc);
				item.Picture = itemDef.Picture;
				item.BColor = itemDef.BColor;
				item.FColor = redColor;
				anObject.SetColColor(0, middleNodeColor);

				for(int c = 0; c < targets.Count; c++)
				{
					row = solProcDS.Rows.FindRowByReference(targets[c]);
					// A target that is not a process of this model gets no header cell, so the top
					// of its column stays empty.
					if(row == null) continue;
					AlfaMatrixItem titem = anObject.CreateItem(0, c+1, row.GetImage(" "));
					titem.Reference = targets[c];
					titem.Picture = itemDef.Picture;
					titem.BColor = itemDef.BColor;
				}

				for(int r = 0; r < objDS.Count; r++)
				{
					AlfaReference obj = objDS[r].Reference;
					AlfaDataSetRow oRow = operDS.FindRowByValue("Object", obj);
					// The object has no operation yet: it goes in column 0 and can be dragged onto
					// a target column.
					if(oRow == null)
					{
						AlfaRefImage img = objDS.GetRefImage(r, " ");
						AlfaMatrixItem oItem = anObject.CreateItem(r+1, 0, img);
						oItem.CanDrag = true;
						oItem.FColor = redColor;
					}
					else
					{
						AlfaReference target = oRow.GetReference(operDS.GetColIndex("Target"));
						int tidx = targets.IndexOf(target);
						// An operation whose target is not in targets is not drawn at all.
						// Assigned items cannot be dragged.
						if(tidx > -1)
						{
							AlfaRefImage img = objDS.GetRefImage(r, " ");
							AlfaMatrixItem oitem = anObject.CreateItem(r+1, tidx+1, img);
							oitem.Reference = obj;
							oitem.CanDrag = false;
						}
					}
				}
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				Cntx.AddRelation( solProc, "Targets", anInfo.Reference );
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				switch(anInfo.Name)
				{
					// Assigns every object listed in the matrix to the target in anInfo.Reference.
					// It passes true to the manager, whereas the single-object drop passes false.
					case "AssignAll":
						AlfaRefArray refBlock = objDS.GetRowsReferences();
						if( refBlock.Count > 0 )
							manager.CreateOperations( solModel, solProc, anInfo.Reference, refBlock, true, useCaseStr);
						break;
					case "Delete":
						// The reference is an object, so the handler finds the operation row with
						// that Object and deletes that operation instance. An object with no
						// operation is ignored.
						AlfaReference target = anInfo.Reference;
						AlfaDataSetRow tRow = operDS.FindRowByValue("Object", target);
						if(tRow != null)
							Cntx.DeleteInstance(tRow.Reference);
						break;
				}
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
		public virtual void OnMoveItem( AlfaMatrix anObject, AlfaActionInfo anInfo )
		{
			try
			{
				AlfaActionDropInfo drInfo = (AlfaActionDropInfo)anInfo.Argument;
				// Accepts only drops inside the grid body and on the same row as the dragged item.
				// Dropping onto the header row, onto column 0 or onto another row is reported as
				// an invalid operation.
				if(drInfo.Row == 0 || drInfo.Column == 0 || drInfo.Row != anInfo.Row)
					throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));

				AlfaRefArray refBlock = new AlfaRefArray(anObject.GetItem(anInfo.Row, anInfo.Column, 0).Reference);
				// The target process is read from the header cell at the top of the drop column.
				AlfaReference target = anObject.GetItem(0, drInfo.Column, 0).Reference;
				manager.CreateOperations( solModel, solProc, target, refBlock, false, useCaseStr);
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		#endregion
	}
}
