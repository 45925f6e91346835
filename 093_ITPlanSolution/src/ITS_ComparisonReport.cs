/*
 * Lists the strategic business support entries that appear in only one of two IT strategies: the
 * base reference and the context's CompareTo. Entries match only when Object, XObject and YObject
 * are all equal. Every entry from each side is checked against every entry of the other. Unmatched
 * entries become rows carrying an explanation and the display images of their three references.
 * When CompareTo is empty, DataSet stays null.
 */
using System;
using System.Diagnostics;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass( "PresentationObjectHandler" )]
	public class ITS_ComparisonReport : AlfaExecutable
	{
		public ITS_ComparisonReport()
		{
		}

		[AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
		public void OnGetData( AlfaPresentationDataSet anObject )
		{
			try
			{
				anObject.DataSet = null;

				AlfaReference refCompareFrom = anObject.BaseReference;
				AlfaReference refCompareTo = Cntx.GetRefValue( anObject.ContextReference, "CompareTo" );

				if( refCompareTo.IsEmpty )
					return;

   				// Each strategy is queried the same way, by entries whose ITStrategy contains it.
   				AlfaSql sql = new AlfaSql( "StrategicBusinessSupport", "Object,XObject,YObject,Status" );
				sql.Where = "ITStrategy Contains '" + refCompareFrom + "'";
				AlfaDataSet dsFrom = Cntx.GetDataSet( sql );
				sql = new AlfaSql( "StrategicBusinessSupport", "Object,XObject,YObject,Status" );
				sql.Where = "ITStrategy Contains '" + refCompareTo + "'";
				AlfaDataSet dsTo = Cntx.GetDataSet( sql );

				// Name lookups span both strategies, so rows from either side can be labeled.
				AlfaRefArray refs = dsFrom.GetColumnRefArray( "Object" );
				refs.Adjoin( dsTo.GetColumnRefArray( "Object" ) );
				refs.RemoveDuplications();
				AlfaDataSet dsObject = Cntx.GetDataSet( refs, "Name", "" );

				refs = dsFrom.GetColumnRefArray( "XObject" );
				refs.Adjoin( dsTo.GetColumnRefArray( "XObject" ) );
				refs.RemoveDuplications();
				AlfaDataSet dsXObject = Cntx.GetDataSet( refs, "LevelID,Name", "" );

				refs = dsFrom.GetColumnRefArray( "YObject" );
				refs.Adjoin( dsTo.GetColumnRefArray( "YObject" ) );
				refs.RemoveDuplications();
				AlfaDataSet dsYObject = Cntx.GetDataSet( refs, "Name", "" );

				// The four columns are later captioned by position, 0 to 3, in the order added
				// here.
				AlfaDataSet dsRes = Cntx.CreateDataSet( "","" );
				dsRes.AddColumn( "Item", AlfaValueType.Reference );
				dsRes.AddColumn( "Object", AlfaValueType.Reference );
				dsRes.AddColumn( "XObject", AlfaValueType.Reference );
				dsRes.AddColumn( "YObject", AlfaValueType.Reference );

				for( int i=0; i<dsFrom.Count; i++ )
				{
					AlfaReference refObject = dsFrom.GetReference( i, "Object" );
					AlfaReference refXObject = dsFrom.GetReference( i, "XObject" );
					AlfaReference refYObject = dsFrom.GetReference( i, "YObject" );
					
					bool equal = false;

					for( int j=0; j<dsTo.Count; j++ )
					{
						AlfaReference refObject1 = dsTo.GetReference( j, "Object" );
						AlfaReference refXObject1 = dsTo.GetReference( j, "XObject" );
						AlfaReference refYObject1 = dsTo.GetReference( j, "YObject" );
						// All three references must match: an entry with the same Object and
						// XObject but a different YObject appears twice, once from each pass.
						if( refObject.Equals( refObject1 ) && refXObject.Equals( refXObject1 ) && refYObject.Equals( refYObject1 ) )
						{
							equal = true;
							break;
						}
					}
					if( !equal )
					{
						AlfaDataSetRow row = dsRes.AddEmptyRow( dsFrom[ i ].Reference );
						row[ dsRes.Columns.IndexOf( "Item" ) ].Set( SolTr.Translate( "The target IT strategy does not implement the strategic business support." ) );
						
						// When a reference has no lookup row, its column stays empty.
						int index = dsObject.Rows.IndexOf( refObject );
						if( index != -1 )
							row[ dsRes.Columns.IndexOf( "Object" ) ].Set( dsObject.GetRefImage( index, " " ).Image );

						index = dsXObject.Rows.IndexOf( refXObject );
						if( index != -1 )
							row[ dsRes.Columns.IndexOf( "XObject" ) ].Set( dsXObject.GetRefImage( index, " " ).Image );

						index = dsYObject.Rows.IndexOf( refYObject );
						if( index != -1 )
							row[ dsRes.Columns.IndexOf( "YObject" ) ].Set( dsYObject.GetRefImage( index, " " ).Image );
					}
				}

				// Symmetric pass: entries of the target strategy with no match in the source.
				for( int j=0; j<dsTo.Count; j++ )
				{
					AlfaReference refObject = dsTo.GetReference( j, "Object" );
					AlfaReference refXObject = dsTo.GetReference( j, "XObject" );
					AlfaReference refYObject = dsTo.GetReference( j, "YObject" );
					
					bool equal = false;

					for( int i=0; i<dsFrom.Count; i++ )
					{
						AlfaReference refObject1 = dsFrom.GetReference( i, "Object" );
						AlfaReference refXObject1 = dsFrom.GetReference( i, "XObject" );
						AlfaReference refYObject1 = dsFrom.GetReference( i, "YObject" );
						if( refObject1.Equals( refObject ) && refXObject1.Equals( refXObject ) && refYObject1.Equals( refYObject ) )
						{
							equal = true;
							break;
						}
					}
					if( !equal )
					{
						AlfaDataSetRow row = dsRes.AddEmptyRow( dsTo[ j ].Reference );
						row[ dsRes.Columns.IndexOf( "Item" ) ].Set( SolTr.Translate( "Source strategy does not implement the strategic business support" ) );
						
						int index = dsObject.Rows.IndexOf( refObject );
						if( index != -1 )
							row[ dsRes.Columns.IndexOf( "Object" ) ].Set( dsObject.GetRefImage( index, " " ).Image );

						index = dsXObject.Rows.IndexOf( refXObject );
						if( index != -1 )
							row[ dsRes.Columns.IndexOf( "XObject" ) ].Set( dsXObject.GetRefImage( index, " " ).Image );

						index = dsYObject.Rows.IndexOf( refYObject );
						if( index != -1 )
							row[ dsRes.Columns.IndexOf( "YObject" ) ].Set( dsYObject.GetRefImage( index, " " ).Image );
					}
				}

				dsRes.Info = new AlfaDataSetInfo();

				// Explanation and the two axis columns get width 30, and the provider column 10.
				dsRes.Info.CreateColInfo( SolTr.Translate( "Explanation" ), 0, 30 );
				dsRes.Info.CreateColInfo( SolTr.Translate( "Business Support Provider" ), 1, 10 );
				dsRes.Info.CreateColInfo( SolTr.Translate( "Business Process / Domain" ), 2, 30 );
				dsRes.Info.CreateColInfo( SolTr.Translate( "Organization / Market Product" ), 3, 30 );

				anObject.DataSet = dsRes;
			}
			catch( Exception x )
			{
				anObject.ErrorState.Set( x, AppError.Error );
			}
		}
	}
}
