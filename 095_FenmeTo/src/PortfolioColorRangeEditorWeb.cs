/*
 * Grid editor for the color ranges of a portfolio background. OnGetPresentationData builds a data
 * set from the current member's BackgroundPortfolioInfo: columns Caption and Value, then
 * Color0..ColorN. Its first row holds the series captions, and each later row holds one range's
 * end label, minimum value and colors. On confirm, OnExitView reads the view's dsColors data set,
 * and SetControlToData clears the info and rebuilds it, skipping fully empty rows. OnEnterView
 * stores the grid that both paths read from.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace FenmeTo
{
	[AlfaClass( "EditorHandler" )]
	public class PortfolioColorRangeEditorWeb : AlfaExecutable
	{
		private AlfaPresentationPropertyGrid grid;
		private PortfolioReportDef reportDef;

		[AlfaMethod( "EditorHandler", "OnEnterView" )]
		public void OnEnterView( IAlfaView aView )
		{
			try
			{
				grid = aView.Activator as AlfaPresentationPropertyGrid;
				var info = grid.SelectedObject as AlfaObjDescriptor;
				reportDef = info.BaseObject as PortfolioReportDef;
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnGetPresentationData" )]
		public void OnGetDataSet( AlfaPresentationDataSet anObj )
		{
			try
			{ 
				anObj.DataSet = null;
				
				var propInfo = grid.CurrentMember as AlfaObjPropDescriptor;
			    var info = propInfo.Data as BackgroundPortfolioInfo;

			    var ds = new AlfaDataSet();
				var dsInfo = new AlfaDataSetInfo();
				
				ds.Info = dsInfo;
				ds.AddColumn( "Caption", AlfaValueType.Text );
				ds.AddColumn( "Value", AlfaValueType.Real );

				// Each header is created with column index -1 and a child bound to column 0 or 1,
				// and the color header below holds one child per color column.
				dsInfo.CreateColInfo( SolTr.Translate( "Caption" ), -1 )
					.CreateColInfo( "", 0, 50 );

				dsInfo.CreateColInfo( SolTr.Translate( "Value" ), -1 )
					.CreateColInfo( "", 1, 10 );
				
				dsInfo.FixedColCount = 2;
				dsInfo.RowHeight = 20;
				
				var colors = dsInfo.CreateColInfo( SolTr.Translate( "Colors" ), -1 );
				
				// Two spare color columns beyond the largest range, and at least five: a maximum
				// of 4 gives 6 columns, a maximum of 1 gives 5.
				int cc = Math.Max( info.Range.GetMaxColorRange() + 2, 5 );
					
				for( int i = 0; i < cc; i++ )
				{
					string colStr = "Color" + i.ToString();
					string colName = SolTr.Translate( "Series" ) + " " + ( i + 1 );
					
					ds.AddColumn( colStr, AlfaValueType.Text );
					colors.CreateColInfo( colName, i + 2, 20 );
				}
				
				AlfaDataSetRow row;
				
				// The caption row has read-only Caption and Value cells, and series without a
				// stored caption get an empty cell.
				row = ds.AddEmptyRow();
				row.RowInfo = new AlfaDataSetRowInfo( System.Drawing.Color.Black, System.Drawing.Color.Beige );
				row[ 0 ].Set( SolTr.Translate( "Series Caption" ) );
				
				row.CreateCellInfo( 0 ).ReadOnly = true;
				row.CreateCellInfo( 1 ).ReadOnly = true;
					
				for( int i = 0; i < cc; i++ )
				{
					string seriesCaption = "";
					
					if( i < info.Captions.Count )
					{
						seriesCaption = info.Captions[ i ];
					}
					
					row[ i + 2 ].Set( seriesCaption );
				}
				
				// Two spare range rows, and at least five: 1 range gives 5 rows, 4 ranges give 6.
				// The padding rows stay empty apart from their color cell setup.
				int rc = Math.Max( info.Range.Count + 2, 5 );
				
				for( int i = 0; i < rc; i++ )
				{
					row = ds.AddEmptyRow();
					
					ChartColorRange range = null;
					
					if( i < info.Range.Count )
					{
						range = info.Range[ i ];
						
						row[ 0 ].Set( range.EndLabel );
						row[ 1 ].Set( range.MinValue );
					}
					
					for( int j = 0; j < cc; j++ )
					{
						// Every color cell, including those in padding rows, is editable with the
						// Color subtype.
						var cellInfo = row.CreateCellInfo( j + 2 );
						
						cellInfo.SubType = AlfaDataSetColSubType.Color;
						cellInfo.ReadOnly = false;
						
						if( range != null && j < range.Colors.Count )
						{
							row[ j + 2 ].Set( AlfaColorTranslator.ToHtml( range.Colors[ j ].Color ) );
						}
					}
				}
				
				anObj.DataSet = ds;
			}
			catch( Exception e )
			{
				anObj.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnExitView" )]
		public void OnExitView( IAlfaView aView, Boolean bRes )
		{
			if( !bRes )
				return;
			
			try
			{
				var ds = aView.GetControlDataSet( "dsColors" );
				
				// An empty or missing data set leaves the stored info unchanged.
				if( AlfaDataSet.IsNullOrEmpty( ds ) )
					return;
				
				SetControlToData( ds );
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		private void SetControlToData( AlfaDataSet ds )
		{
			var propInfo = grid.CurrentMember as AlfaObjPropDescriptor;
			var info = propInfo.Data as BackgroundPortfolioInfo;
			
			// A caption is added for every color column, blanks included, so Captions always has
			// one entry per color column.
			info.Clear();
			
			for( int i = 2; i < ds.Columns.Count; i++ )
			{
				var colName = ds[ 0 ].GetString( i, true );
				
				info.Captions.Add( colName );
			}
			
			// Row 0 is the caption row, so ranges start at row 1.
			for( int i = 1; i < ds.Count; i++ )
			{
				if( IsEmptyRow( ds, i ) )
					continue;
				
				var range = new ChartColorRange();
				
				info.Range.Add( range );
					
				range.EndLabel = ds[ i ].GetString( 0, true );
				range.MinValue = ds[ i ].GetReal( 1 );
				
				// Trailing empty color cells are trimmed, but interior blanks are kept. For
				// example, with 7 columns and colors only in columns 2 and 3, cc becomes 4 and two
				// items are created.
				int cc = ds.Columns.Count;
				
				for( int j = ds.Columns.Count - 1; j >= 2; j-- )
				{
					if( ds[ i ].GetString( j, true ) != "" )
						break;
					
					cc--;
				}
				
				for( int j = 2; j < cc; j++ )
				{
					var color = new ChartColorRangeItem();
					
					range.Colors.Add( color );
					
					try
					{
						// A value FromHtml cannot parse is swallowed, and the item stays in the
						// list with its default Color.
						color.Color = AlfaColorTranslator.FromHtml( ds[ i ].GetString( j, true ) );
					}
					catch {}
				}
			}
		}
		
		/// <summary>
		/// A row counts as empty only when its label is blank, its value reads as Double.MinValue,
		/// and all its color cells are blank.
		/// </summary>
		private Boolean IsEmptyRow( AlfaDataSet ds, Int32 anIndex )
		{
			if( ds[ anIndex ].GetString( 0, true ) != "" )
				return false;
			
			if( ds[ anIndex ].GetReal( 1 ) != Double.MinValue )
				return false;
			
			for( int i = 2; i < ds.Columns.Count; i++ )
			{
				if( ds[ anIndex ].GetString( i, true ) != "" )
					return false;				
			}
			
			return true;
		}
	}
}
