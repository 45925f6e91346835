/*
 * Lets the user pick one base item's qualified name for a property whose value is either a string
 * or a StringImageObject. OnEnterView reads the current value, builds the unfiltered base-items
 * data set and preselects the matching row via SetSelection. OnGetPresentationData serves that
 * set, and on confirm OnExitView writes the chosen name back in the same type the property held.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace FenmeTo
{
	[AlfaClass( "EditorHandler" )]
	public class DiagramTemplateShapeSelector : AlfaExecutable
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

				var ds = AlfaDMDesigner.CreateBaseItemsDataSet(this.Cntx, bWithCustomItemTree: true, aBaseItemsFilter: null);
				
				SetSelection(ds);
				dsValues = ds;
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
				anObject.DataSet = dsValues;
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnExitView" )]
		public void OnExitView( IAlfaView aView, Boolean bRes )
		{
			if( !bRes )
				return;
			
			try
			{
				string val = "";
				string caption = "";
				
				bool found = false;
				// A selected top-level row ends the scan via break, while a selected child row
				// sets found so the outer loop stops too. If nothing is selected, val and caption
				// stay empty and that empty name is what gets written back.
				for( int i = 0; i < dsValues.Count && !found; i++ )
				{
					if( dsValues[ i ].IsSelected )
					{
						val  = dsValues.GetString( i, "QualifiedName" );
						caption = dsValues.GetString( i, "Caption" );
						break;
					}
					
					if( dsValues[ i ].Rows != null )
					{
						foreach( var subrow in dsValues[ i ].Rows )
						{
							if( subrow.IsSelected )
							{
								val = subrow.GetString( dsValues.GetColIndex( "QualifiedName" ) );
								caption = subrow.GetString( dsValues.GetColIndex( "Caption" ) );
								found = true;
								break;
							}
						}
					}
				}
				
				// For null or any other value type, editValue is written back unchanged.
				if( editValue is String )
				{
					editValue = val;
				}
				else if( editValue is StringImageObject )
				{
					// The StringImageObject carries both the qualified name and the caption of the
					// chosen row.
					StringImageObject obj = new StringImageObject( val, caption );
					editValue = obj;
				}
				
				currentMember.SetValue( baseObj, editValue );
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		private void SetSelection( AlfaDataSet ds )
		{
			// A null value means no row is preselected.
			if( editValue == null )
				return;
			
			string val = "";
			
			if( editValue is String )
			{
				val = editValue as String;
			}
			else if( editValue is StringImageObject )
			{
				val = ( editValue as StringImageObject ).Object as String;
			}
			
			int nameIdx = ds.GetColIndex( "QualifiedName" );
			
			// The scan runs from the last row, so the match nearest the end wins. A match among a
			// row's children selects the child and expands its parent, but only one level of
			// children is searched.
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
	
	}  // FenmeTo.DiagramTemplateShapeSelector
}  // FenmeTo
