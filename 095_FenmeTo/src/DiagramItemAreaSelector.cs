/*
 * Edits a dictionary that maps qualified item names to container areas, through a property grid.
 * OnEnterView reads the dictionary from the grid's current member and loads each pair into a
 * row-builder data set, which OnGetPresentationData hands to the view. OnGetSelector offers a
 * cached multi-select list of base items filtered by HasRectangleAreas. OnAddInstance appends the
 * picked items that are not already present, and OnExecuteAction removes the selected rows. On
 * confirm, OnExitView rebuilds the dictionary from the rows and writes it back. OnEnterView must
 * run first, because every other handler uses the fields it sets.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ITPlan.CustomReportHandlers.NodeArcReport;

namespace FenmeTo
{
	[AlfaClass( "EditorHandler" )]
	public class DiagramItemAreaSelector : AlfaExecutable
	{
		AlfaObjDescriptor baseObj;
		AlfaMemberDescriptor currentMember;
		System.Collections.Generic.Dictionary<string, string> editValue;
		private DiagramItemSourceDataSetHelper _rowBuilder;
		private AlfaDataSet _selectorDataSet;
		
		[AlfaMethod( "EditorHandler", "OnEnterView" )]
		public void OnEnterView( IAlfaView aView )
		{
			try
			{
				var grid = aView.Activator as AlfaPresentationPropertyGrid;
				
				baseObj = (AlfaObjDescriptor)grid.SelectedObject;
				currentMember = grid.CurrentMember;
				// The cast throws, and the error is recorded below, if the member value is not
				// this dictionary type; the same dictionary object is later cleared, refilled and
				// written back by OnExitView.
				editValue = (System.Collections.Generic.Dictionary<string, string>)currentMember.GetValue( baseObj );
				_rowBuilder = new DiagramItemSourceDataSetHelper(this.Cntx.ModelSource);
				
				foreach(var kvp in editValue)
				{
					_rowBuilder.AddRow(kvp.Key, kvp.Value);	
				}
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnGetPresentationData" )]
		public void OnGetDataSet( AlfaPresentationDataSet anObject )
		{
			try
			{
				// If OnEnterView failed before creating _rowBuilder, this throws and the error is
				// recorded on the presentation object.
				anObject.DataSet = _rowBuilder.DataSet;
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnExitView" )]
		public void OnExitView( IAlfaView aView, Boolean bRes )
		{
			// A false bRes leaves both the dictionary and the member untouched.
			if( !bRes )
				return;

			try
			{
				AlfaDataSet ds = _rowBuilder.DataSet;
				int qNameIdx = ds.GetColIndex("QualifiedName");
				int resultAreaIdx = ds.GetColIndex("ContainerArea");
				
				// On a duplicate qualified name the first row wins: rows (A, x) then (A, y) give A
				// -> x.
				editValue.Clear();
				
				foreach(var row in ds.Rows.Enumerate())
				{
					string qname = row.GetString(qNameIdx);
					string resultArea = row.GetString(resultAreaIdx);
					
					if(!editValue.ContainsKey(qname))
						editValue.Add(qname, resultArea);
				}
				
				currentMember.SetValue( baseObj, editValue );
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnGetSelector" )]
		public void OnGetSelector( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				AlfaSelectorInfo info = anInfo.SelectorInfo;
				
				info.SelectorType = AlfaSelectorType.DataSet;
				
				// Cache the selector data set so that repeated selector interactions stay fast
				if (_selectorDataSet == null) 
				{
					var ds = AlfaDMDesigner.CreateBaseItemsDataSet(this.Cntx, bWithCustomItemTree: true, aBaseItemsFilter: DiagramItemSourceDataSetHelper.HasRectangleAreas);
					
					// Store a positional index in each row's reference,
					// so that AlfaActionInfo.RefBlock later yields the row indexes.
					for(int i = 0; i < ds.Count; i++) {
						// The +1 offset means row 0 stores InstanceId 1, and OnAddInstance
						// subtracts it again.
						ds[i].Reference = new AlfaReference(0, i + 1);
					}

					ds.SelectionMode = DataSetSelMode.Multiple;
							
					_selectorDataSet = ds;
				}
				
				info.DataSet = _selectorDataSet;
				info.MultiSelect = true;
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnAddInstance" )]
		public void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// References outside 1..Count are dropped by the range check below. This relies on
				// OnGetSelector having filled _selectorDataSet; if it has not, the null access is
				// caught and recorded.
				int maxIndex = _selectorDataSet.Count;
				int qNameColIndex = _selectorDataSet.GetColIndex("QualifiedName");
				var rows = _selectorDataSet.Rows;

				var item = _rowBuilder.DataSet;
				var resultDsQNameIdx = item.GetColIndex("QualifiedName");
				// Names already in the edited rows, so that re-picking an existing item does not
				// add a second row for it.
				var currentDiagramsQNames = new System.Collections.Generic.HashSet<string>(item.Rows.Enumerate().Select(r => r.GetString(resultDsQNameIdx)));
				
				var selectedItemRows = anInfo.RefBlock.Cast<AlfaReference>()
					.Select(r => r.InstanceId - 1).Where(idx => idx >= 0 && idx < maxIndex).Select(idx => rows[idx]);
				var newNodeQNames = selectedItemRows.Select(r => r.GetString(qNameColIndex))
					.Where(qn => !currentDiagramsQNames.Contains(qn));
				

				foreach(var qname in newNodeQNames)
				{
					// New rows start with a null area, and the user assigns the area afterwards.
					_rowBuilder.AddRow(qname, null);
				}
				
				_rowBuilder.SortDs();
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

		[AlfaMethod( "EditorHandler", "OnExecuteAction" )]
		public void OnExecuteAction( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// Any operation other than Remove is ignored.
				if(anInfo.Operation == ButtonOperation.Remove)
				{
					var rows = this._rowBuilder.DataSet.Rows;
					
					// Iterating backwards keeps the indexes of the rows not yet checked valid
					// after each RemoveAt.
					for(int i = rows.Count-1; i >= 0; i--)
					{
						if(rows[i].IsSelected)
							rows.RemoveAt(i);
					}
				}
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

	}  // FenmeTo.DiagramItemAreaSelector
}  // FenmeTo
