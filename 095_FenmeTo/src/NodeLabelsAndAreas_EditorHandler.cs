/*
 * Edits a name-value collection that maps node query columns to diagram item template shapes.
 * OnEnterView loads the collection into a two-column data set, creating an empty collection when
 * the value is null. Two button handlers add a row from the edtColumn and edtShape controls or
 * delete the selected rows. On confirm, OnExitView rebuilds the collection from the rows and
 * stores it on the member.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace FenmeTo
{
	[AlfaClass( "EditorHandler" )]
	public class NodeLabelsAndAreas_EditorHandler : AlfaExecutable
	{
		AlfaObjDescriptor baseObj;
		AlfaMemberDescriptor currentMember;
		AlfaNameValueCollection nvCollection;
		AlfaDataSet dsValues;
			
		[AlfaMethod( "EditorHandler", "OnEnterView" )]
		public void OnEnterView( IAlfaView aView )
		{
			try
			{
				var grid = aView.Activator as AlfaPresentationPropertyGrid;
				
				baseObj = (AlfaObjDescriptor)grid.SelectedObject;
				currentMember = grid.CurrentMember;
				
				object value = currentMember.GetValue( baseObj );
				nvCollection = value as AlfaNameValueCollection;
				// The null test is on value, not on the cast result, so a non-null value of
				// another type leaves nvCollection null. CreateCollectionDataSet then throws on
				// AllKeys, and the error is recorded.
				if( value == null )
					nvCollection = new AlfaNameValueCollection();
				
				CreateCollectionDataSet();
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnGetPresentationData" )]
		public void OnGetLabelAndAreasDataSet( AlfaPresentationDataSet anObject )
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
		
		[AlfaMethod( "EditorHandler", "OnButtonClick" )]
		public void OnAddValue( IAlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				// edtColumn feeds the Column cell and edtShape the Shape cell. If either control
				// is missing, nothing is added, and blank input is only filtered out later in
				// UpdateCollection.
				var svPropLabel = aView.FindControl( "edtColumn" );
				var svColumn = aView.FindControl( "edtShape" );
				
				if( svPropLabel != null && svColumn != null )
				{
					string propLabel = svPropLabel.Data;
					string column = svColumn.Data;
					
					AlfaDataSetRow row = dsValues.AddEmptyRow();
					
					dsValues.SetValue( row, "Column", propLabel );
					dsValues.SetValue( row, "Shape", column );
				}
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnButtonClick" )]
		public void OnRemoveSelected( IAlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				// Removal runs backwards so earlier indexes stay valid after each RemoveAt.
				for( int i = dsValues.Count - 1; i >= 0; i-- )
				{
					if( dsValues[ i ].IsSelected )
					{
						dsValues.Rows.RemoveAt( i );
					}
				}
				
				// Clears any selection state left after the removal.
				dsValues.ClearSelect();
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnExitView" )]
		public void OnExitView( IAlfaView aView, Boolean bRes )
		{
			if( !bRes )
				return;
			
			try
			{
				UpdateCollection();
				currentMember.SetValue( baseObj, nvCollection );
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		private void UpdateCollection()
		{
			// With either field null the member is written back with its collection unchanged.
			if( nvCollection == null || dsValues == null )
				return;
			
			nvCollection.Clear();
			
			for( int i = 0; i < dsValues.Count; i++ )
			{
				string propLabel = dsValues.GetString( i, "Column" );
				string column = dsValues.GetString( i, "Shape" );
				
				// A row is kept only when both its column and its shape are non-blank; a
				// half-filled row is silently dropped.
				if( !String.IsNullOrWhiteSpace( propLabel ) && !String.IsNullOrWhiteSpace( column ) )
				{
					nvCollection[ propLabel ] = column; 
				}
			}
		}
		
		private void CreateCollectionDataSet()
		{
			AlfaDataSet ds = Cntx.CreateDataSet();
			
			ds.AddColumn( "Column", AlfaValueType.Text );
			ds.AddColumn( "Shape", AlfaValueType.Text );
			
			// Each column gets a translated header, and both headers use the same width of 10.
			ds.Info = new AlfaDataSetInfo();
			
			ds.Info.CreateColInfo( Tr.TranslateMM( "Node Query Column" ), ds.GetColIndex( "Column" ), 10 );
			ds.Info.CreateColInfo( Tr.TranslateMM( "Diagram Item Template Shape" ), ds.GetColIndex( "Shape" ), 10 ); 
			
			foreach( string key in nvCollection.AllKeys )
			{
				string val = nvCollection[ key ];
				
				AlfaDataSetRow row = ds.AddEmptyRow();

				ds.SetValue( row, "Column", key );
				ds.SetValue( row, "Shape", val );
			}
			
			dsValues = ds;
		}
	
	}  // FenmeTo.NodeLabelsAndAreas_EditorHandler
}  // FenmeTo
