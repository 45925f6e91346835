/*
 * Lets the user choose a widget source by name. OnEnterView reads the current value, builds the
 * widget sources data set from the model source and preselects the matching row via SetSelection.
 * OnGetPresentationData serves that set, and on confirm OnExitView writes the first selected row's
 * column 0 back to the member.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace FenmeTo
{
	[AlfaClass( "EditorHandler" )]
	public class WidgetSourceSelector : AlfaExecutable
	{
		AlfaObjDescriptor baseObj;
		AlfaMemberDescriptor currentMember;
		object editValue;
		AlfaDataSet dsValues;
			
		[AlfaMethod( "EditorHandler", "OnEnterView" )]
		public void OnEnterView( IAlfaView aView )
		{
			try
			{
				var grid = aView.Activator as AlfaPresentationPropertyGrid;
				
				baseObj = (AlfaObjDescriptor)grid.SelectedObject;
				currentMember = grid.CurrentMember;
				editValue = currentMember.GetValue( baseObj );
				
				var ds = WidgetReportDef.CreateWidgetSourcesDataSet(base.Cntx.ModelSource);
				
				SetSelection( ds );
				dsValues = ds;
			}
			catch( Exception anException )
			{
				aView.ErrorState.Set( anException, AppError.Error );
			}
		}

		[AlfaMethod( "EditorHandler", "OnGetPresentationData" )]
		public void OnGetDataSet( AlfaPresentationDataSet anObject )
		{
			try
			{
				anObject.DataSet = dsValues;
			}
			catch( Exception anException )
			{
				anObject.ErrorState.Set( anException, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnExitView" )]
		public void OnExitView( IAlfaView aView, Boolean bRes )
		{
			if( !bRes )
				return;
			
			try
			{
				// The first selected row in enumeration order wins. If none is selected, the value
				// read in OnEnterView is written back unchanged.
				foreach(var row in dsValues.Rows.Enumerate())
				{
					if(row.IsSelected)
					{
						// This reads column 0, while SetSelection matches on the column named
						// Name.
						editValue = row.GetString(0);
						break;
					}
				}
				
				currentMember.SetValue( baseObj, editValue );
			}
			catch( Exception anException )
			{
				aView.ErrorState.Set( anException, AppError.Error );
			}
		}
		
		private void SetSelection( AlfaDataSet ds )
		{
			// A null value means nothing is preselected.
			if( editValue == null )
				return;
			
			string val = "";
			
			// The name to match comes from a plain string or from the Object of a
			// StringImageObject; any other type matches against an empty string.
			if( editValue is String )
			{
				val = editValue as String;
			}
			else if( editValue is StringImageObject )
			{
				val = ( editValue as StringImageObject ).Object as String;
			}
			
			int nameIdx = ds.GetColIndex( "Name" );
			
			// The scan runs from the last row, and the first match found wins. A match among a
			// row's children selects the child and expands its parent; only one level of children
			// is searched.
			for( int i = ds.Count - 1; i >= 0; i-- )
			{
				string col = ds[ i ].GetString( nameIdx );
				
				if( val == col )
				{
					ds[ i ].IsSelected = true;
					return;
				}
				
				bool isExpand = false;
				
				if( ds[ i ].Rows != null && ds[ i ].Rows.Count > 0 )
				{
					foreach( var subrow in ds[ i ].Rows )
					{
						col = subrow.GetString( nameIdx );
						
						if( val == col )
						{
							subrow.IsSelected = true;
							isExpand = true;
							break;
						}
					}
				}
				
				if( isExpand )
				{
					ds.ExpandRow( i );
					return;
				}
			}
		}
	
	}  // FenmeTo.WidgetSourceSelector
}  // FenmeTo
