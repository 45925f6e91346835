/*
 * Builds a tree that lists projects linked through ProjectArch to the X and Y axis objects of the
 * base object, optionally filtered by the context's Status. Axis objects are merged into one
 * lookup of display names. Each project becomes a parent row, with one child row for each matching
 * axis object. The project columns come from the Project class show and sort properties, with
 * defaults when those are empty.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass( "PresentationObjectHandler" )]
	public class ITSM_ProjectReport : ObjectRelationDataSet
	{
		public ITSM_ProjectReport()
		{
		}

		[AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
		public override void OnGetData( AlfaPresentationDataSet anObject )
		{
			try
			{
				// Cleared first, so each early return below leaves no dataset.
				anObject.DataSet = null;

				ReadDefinition( anObject );

				string status = Cntx.GetStrValue( anObject.ContextReference, "Status", false );
				
				AlfaDataSet ds1 = Cntx.GetDataSet( anObject.BaseReference, "XObjects1,XObjects2,YObjects1,YObjects2", "" );
				if( ds1.Count == 0 )
					return;

				AlfaRefArray objects = ds1.GetColumnRefArray( "XObjects1" );
				// The two X lists are merged and duplicates removed; the Y lists are merged the
				// same way below.
				objects.Adjoin( ds1.GetColumnRefArray( "XObjects2" ) );
				objects.RemoveDuplications();

				AlfaRefArray objects2 = ds1.GetColumnRefArray( "YObjects1" );
				objects2.Adjoin( ds1.GetColumnRefArray( "YObjects2" ) );
				objects2.RemoveDuplications();

				// Both axes must contain objects, or no report is produced.
				if( objects.Count == 0 || objects2.Count == 0 )
					return;

				AlfaDataSet ds2 = Cntx.GetDataSet( objects2, "Name", "Name" );
				// X objects are ordered by LevelIDNum, that column is dropped, and LevelID is
				// joined into Name. The Y objects are then appended, so ds3 resolves any axis
				// object to its display name.
				AlfaDataSet ds3 = Cntx.GetDataSet( objects, "LevelIDNum,LevelID,Name", "LevelIDNum" );
				ds3.RemoveColumn( "LevelIDNum" );
				ds3.JoinColumns( "LevelID,Name", "Name" );

				ds3.AddDataSet( ds2, false );
				AlfaRefArray refs = ds3.GetRowsReferences();

				if( refs.Count == 0 )
					return;

				string showProps = vx.GetClassShowProps( "Project" );
				if( showProps == "" )
					showProps = "Name,Number";

				string sortProps = vx.GetClassSortProps( "Project" );
				if( sortProps == "" )
					sortProps = "Name";

				// Qualifies the names for the join query: "Name,Number" becomes
				// "Project.Name,Project.Number".
				AlfaStrArray names = new AlfaStrArray( showProps, ',' );
				names.AddPrefix( "Project." );

				AlfaStrArray sortNames = new AlfaStrArray( sortProps, ',' );
				sortNames.AddPrefix( "Project." );

				AlfaSql sql = new AlfaSql( "Project", names.ToCommaString() + ",ProjectArch.Object", sortNames.ToCommaString() );
				// The join yields one row per project and linked object, which the merge loop
				// below relies on.
				sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
				sql.Where = "(AND ";
				// Matches projects linked to any axis object; the status condition is added to the
				// AND group only when a status is set.
				sql.Where += string.Format( "ProjectArch.Object ContainsOR '{0}' ", refs.ToCommaString() );
				if( status != "" )
					sql.Where += string.Format( "Project.Status ='{0}' ", status );
				sql.Where += ")";
				sql.Mandates = Cntx.UserMandateMask;

				ds1 = Cntx.GetDataSet( sql );

				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.Info = new AlfaDataSetInfo();
				ds.Info.FixedColCount = vx.NumberOfFixedColumns;

				AlfaClass cls = Cntx.ModelSource.FindClassByName( "Project" );
				// Rebuilt without the prefix, because GetProperty takes bare names. The columns
				// still get "Project." so that CopyRowValues matches the query columns.
				names = new AlfaStrArray( showProps, ',' );
				for( int i=0; i<names.Count; i++ )
				{
					AlfaProperty prop = cls.GetProperty( names[i] );
					ds.AddColumn( "Project." + prop.Name, prop.Type, false );
					ds.Info.CreateColInfo( Cntx.GetPropertyCaption( cls, prop, true ), i );
				}
				ds.AddColumn( "Object", AlfaValueType.Reference, false );
				ds.Info.CreateColInfo( SolTr.Translate( "Object" ), ds.GetColIndex( "Object" ) );

				AlfaDataSetRow row = null;
				// The prefix is added back for copying values out of the query rows.
				names.AddPrefix( "Project." );
				string namesS = names.ToCommaString();

				for( int i=0; i<ds1.Count; i++ )
				{
					AlfaReference r = ds1[ i ].Reference;
					// The query returns one row per project and object pair; all rows of the
					// same project share one parent row, wherever they appear in the sort order.
					int rowIndex = ds.Rows.IndexOf( r );
					if( rowIndex == -1 )
					{
						row = ds.AddEmptyRow( r );
						ds1.CopyRowValues( ds1[i], row, namesS );
					}
					else
						row = ds[ rowIndex ];

					// Links to objects that are not on either axis add no child row, but their
					// project row is still created.
					AlfaReference obj = ds1.GetReference( i, "ProjectArch.Object" );
					int index = ds3.Rows.IndexOf( obj );
					if( index != -1 )
					{
						// Projects with children start collapsed.
						row.IsExpanded = false;
						AlfaDataSetRow childRow = row.CreateSubRow();
						childRow.Reference = ds3[ index ].Reference;
						childRow[ ds.GetColIndex( "Object" ) ].Set( ds3.GetString( index, "Name") );
					}
				}

				ds.IsTree = true;
				anObject.DataSet = ds;
			}
			catch( Exception x )
			{
				anObject.ErrorState.Set( x, AppError.Error );
			}
		}
	}
}
