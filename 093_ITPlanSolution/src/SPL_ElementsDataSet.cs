/*
 * Builds a tree-shaped table of the components attached to a platform, and handles the add,
 * detach, delete, edit and navigate actions on that view. OnGetData reads the Component class's
 * show and sort properties and makes sure Name and Version are among them. GetPlatformComponents
 * then queries the platform's own PlatformElement rows, which are appended after a bold header row
 * for the platform. Each platform in the ConsistsOf relation gets its own bold row.
 * CreateSubrowsForIncludedPlatforms then recurses into it, nesting that platform's components and
 * its own included platforms. The maxLevel field is shared by OnGetData and the recursion, and it
 * becomes the tree depth.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	// select the component of the ICT-Platform and edit the component's reference manually.

	[ AlfaClass( "PresentationObjectHandler" ) ]
	public class SPL_ElementsDataSet : ObjectRelationDataSet
	{
		/// <summary>
		/// Deepest tree level reached while building subrows. Each step raises it with Math.Max to
		/// a row's level plus 2, and it ends up in ds.Info.TreeLevel.
		/// </summary>
		protected int maxLevel;
		/// <summary>
		/// The platform being shown, taken from anObject.BaseReference on every OnGetData call. The
		/// first bold row is keyed to it.
		/// </summary>
		protected AlfaReference platformRef = AlfaReference.Empty;

		public SPL_ElementsDataSet()
		{
			bAllowClipboard = false;
		}

		//**************************************************

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData( AlfaPresentationDataSet anObject )
		{
			try
			{
				// Cleared first, so that a throw or an early return below leaves the view with no
				// data set rather than the previous one.
				anObject.DataSet = null;

				ReadDefinition( anObject );

                // -------------------------------------------------------

				platformRef = anObject.BaseReference;

				// determine columns to show

                AlfaClassEntry classEntry = vx.Entries.Find( "Component" );
                // Without a Component class entry there is no column list, so the method returns
                // with DataSet still null.
                if( classEntry == null ) return;

                AlfaStrArray showProps = new AlfaStrArray( classEntry.ShowProps, ',');
                AlfaStrArray sortProps = new AlfaStrArray( classEntry.SortProps, ',' );

				// A missing Name goes to the front and a missing Version goes to index 1. For
				// example, ShowProps "Vendor,Name" already has Name, so it becomes
				// "Vendor,Version,Name".
				if( ! showProps.Contains( "Name" ) )		showProps.Insert( 0, "Name" );
				if( ! showProps.Contains( "Version" ) )		showProps.Insert( 1, "Version" );

				if( ! sortProps.Contains( "Name" ) )		sortProps.Insert( 0, "Name" );
				if( ! sortProps.Contains( "Version" ) )		sortProps.Insert( 1, "Version" );

				// -------------------------------------------------------

				AlfaDataSet basePlatformComponentsDs = GetPlatformComponents( anObject, showProps, sortProps );
				// Tags the platform's own component rows as "WITHBASE", apart from the "This" and
				// "IncludedPlatform" rows set below.
				basePlatformComponentsDs.SetRowsCategory( "WITHBASE" );

				// -------------------------------------------------------

				AlfaDataSet ds = this.Cntx.CreateDataSet( "", "" );
				ds.IsTree = true;

				int defaultWidth = 5;

				// Splits 100 evenly across the columns, with a floor of 5. For example, 8 columns
				// give 100/8 = 12, and 30 columns give 3, which is raised to 5.
				if( basePlatformComponentsDs.Columns.Count > 0 )
					defaultWidth = Math.Max( 5, 100 / basePlatformComponentsDs.Columns.Count );

				ds.Info = new AlfaDataSetInfo();
				ds.Info.FixedColCount = vx.NumberOfFixedColumns;

				AlfaClass alfaClass = this.Cntx.ModelSource.FindClassByName( "Component" );

				ds.AddColumn( "Name", AlfaValueType.String, false );
				ds.Info.CreateColInfo( SolTr.Translate( "Name" ), basePlatformComponentsDs.GetColIndex( "Name" ), defaultWidth ).IsTreeColumn = true;

				// Column info indexes point into basePlatformComponentsDs, not ds. Name is skipped
				// because it was added above, and columns that GetProperty does not resolve to a
				// Component property get no column here.
				for( int i = 0; i < basePlatformComponentsDs.Columns.Count; i++ )
				{
					if( basePlatformComponentsDs.Columns[i] == "Name" )
						continue;

					AlfaProperty colProp = alfaClass.GetProperty( basePlatformComponentsDs.Columns[ i ] );

					if( colProp != null )
					{
						ds.AddColumn( colProp.Name, colProp.Type, false );
						ds.Info.CreateColInfo( this.Cntx.GetPropertyCaption( alfaClass, colProp, true ), i, defaultWidth ).IsTreeColumn = false;
					}
				}

                ds.AddColumn("CopyFrom", AlfaValueType.String, false );
				ds.Info.CreateColInfo( SolTr.Translate( "Copy from Platform" ), basePlatformComponentsDs.GetColIndex( "CopyFrom" ), defaultWidth ).IsTreeColumn = false;

				// -------------------------------------------------------

				AlfaDataSetRowInfo boldInfo = DSStyle.GetBoldInfo( ds );

				// Header row for the platform itself. Its Name cell shows the platform template
				// name, or a prompt when none is set.
				AlfaDataSetRow baseRow = ds.AddEmptyRow( platformRef );
				baseRow.RowInfo = boldInfo;

				string platformTemplateName = this.Cntx.GetStrValue( platformRef, "PlatformTemplate.Name" );
				if( platformTemplateName != "" )
				{
					baseRow[ ds.GetColIndex( "Name" ) ].Set( SolTr.Translate( "Platform Template" ) + " : " + platformTemplateName );
				}
				else
				{
						baseRow[ ds.GetColIndex( "Name" ) ].Set( SolTr.Translate( "<Select this row and click the Edit button to define the platform template>" ) );
				}
				baseRow.Category = "This";
				// The platform's own component rows follow the header row.
				ds.Rows.AddRange( basePlatformComponentsDs.Rows );

				// Each included platform gets a bold "IncludedPlatform" row. Its Name cell holds
				// the joined text, for example "Base v.2". StartDate and EndDate are copied only
				// if ds has columns of those names, since GetColIndex returns -1 otherwise.
				AlfaRefArray platformRefArray = this.Cntx.GetRefArrayValue( platformRef, "ConsistsOf" );

				AlfaDataSet ds2 = this.Cntx.GetDataSet( platformRefArray, "Name,Version,StartDate,EndDate", "Name,Version" );
				ds2.JoinColumns( "Name,Version", "Name", " v." );

				for( int i = 0; i < ds2.Count; i++ )
				{
					baseRow = ds.AddEmptyRow( ds2[i].Reference );
					baseRow.RowInfo = boldInfo;
					baseRow.Category = "IncludedPlatform";

					for( int c = 0; c < ds2.Columns.Count; c++ )
					{
						int colIndex = ds.GetColIndex( ds2.Columns[c] );

						if( colIndex != -1 )
						{
							// The cell is read at c and written at ds's column index.
							baseRow[ colIndex ].Set( ds2[i][ c ] );
						}
					}

					CreateSubrowsForIncludedPlatforms( ds, baseRow, showProps, sortProps, boldInfo );
				}

				ds.SortColumns.Clear();

				// Uses the deepest level recorded during the recursion above.
				ds.Info.TreeLevel = maxLevel;
				ds.TreeInfoType = DSTreeInfoType.RowId;
				anObject.DataSet = ds;
			}
			catch( Exception ex )
			{
				// Errors are reported through ErrorState instead of being thrown, as in every
				// handler here.
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		//**************************************************

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
                // AddPlatform and CopyPlatform need a base platform and use anInfo.Reference as
                // the source. AddComponents creates a new PlatformElement for each reference in
                // RefBlock and attaches it with empty extra references. Other button names do
                // nothing.
                switch( anInfo.Button.Name )
                {
                    case "AddPlatform":  // from catalog
                        if( anObject.BaseReference.IsEmpty )  throw new AlfaSolutionException( SolTr.Translate("The application platform has not been defined." ) );
                        StandardPlatformManager managerAdd = new StandardPlatformManager(Cntx);
                        managerAdd.AddPlatform(anObject.BaseReference, anInfo.Reference);
                        break;
                    case "CopyPlatform":  // from another ICT-Platform
                        if( anObject.BaseReference.IsEmpty )  throw new AlfaSolutionException( SolTr.Translate("The application platform has not been defined." ) );
				        StandardPlatformManager managerCopy = new StandardPlatformManager(Cntx);
				        managerCopy.CopyElementsFromPlatform( anObject.BaseReference, anInfo.Reference );
                        break;
                    case "AddComponents":
				        for( int i = 0; i < anInfo.RefBlock.Count; i++ )
				        {
					        AlfaInstance elemInstance = this.Cntx.CreateInstance( "PlatformElement" );
					        StandardPlatformManager.AttachElement( this.Cntx, anObject.BaseReference, (AlfaReference) anInfo.RefBlock[ i ], elemInstance, AlfaReference.Empty, AlfaReference.Empty );
				        }
                        break;
                }
			}
			catch( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		//**************************************************

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// Removes the ConsistsOf link between the base platform and the selected platform.
				Cntx.RemoveRelation( anObject.BaseReference, "ConsistsOf", anInfo.Reference );
			}
			catch( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		//**************************************************
		// a component belonging to an embedded platform cannot be deleted
		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// Rejects the delete when the element's Owner is another platform. When the Owner
				// matches, this method does nothing further.
				if( ! Cntx.GetRefValue( anInfo.Reference, "Owner" ).Equals( anObject.BaseReference ) )
				{
					throw new AlfaSolutionException( SolTr.Translate( "The component belongs to an embedded platform and cannot be deleted." ) );
				}
			}
			catch( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		//**************************************************
		// a component belonging to an embedded platform cannot be edited,
		//     edit the element (an instance of "PlatformElement") and not its component.
		[AlfaMethod( "PresentationObjectHandler", "OnBeforeEdit" )]
		public void OnBeforeEdit( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				AlfaReference reference = anInfo.Reference;

				// Only PlatformElement references are checked, and only their Owner is compared
				// with the base platform. References of other classes pass without a check.
				if( Cntx.GetClassName( reference ) == "PlatformElement" )
				{
					reference = Cntx.GetRefValue( anInfo.Reference, "Owner" );
					if( ! reference.Equals( anObject.BaseReference ) )
					{
						throw new AlfaSolutionException( SolTr.Translate( "The component belongs to an included platform and cannot be edited." ) );
					}
				}
			}
			catch( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		//**************************************************
		// replace the element to its component
		[AlfaMethod( "PresentationObjectHandler", "OnBeforeNavigate" )]
		public void OnBeforeNavigate( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				if( anInfo.Name.Equals( "NavigateToBase" ) )
				{
					// On "NavigateToBase", swaps the element reference for its Component, so
					// navigation lands on the component.
					anInfo.Reference = Cntx.GetRefValue( anInfo.Reference, "Component" );
				}
			}
			catch( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		//**************************************************
		protected virtual AlfaDataSet GetPlatformComponents( AlfaPresentationObject anObject, AlfaStrArray aShowProps, AlfaStrArray aSortProps )
		{
			AlfaStrArray fieldStrings = new AlfaStrArray( aShowProps );
			// The "Component." prefix qualifies each field for the join below. The
			// StandardPlatform name and version are added so they can become the CopyFrom column.
			fieldStrings.AddPrefix( "Component." );

			// add fields for the embedded platform
			fieldStrings.Add( "StandardPlatform.Name" );
			fieldStrings.Add( "StandardPlatform.Version" );

			AlfaStrArray sortStrings = new AlfaStrArray( aSortProps );
			sortStrings.AddPrefix( "Component." );

			AlfaSql sql = new AlfaSql("PlatformElement",fieldStrings.ToCommaString(), sortStrings.ToCommaString() );
			// The inner join keeps only elements that have a component. The left join keeps
			// elements without a StandardPlatform, whose CopyFrom then stays empty.
			sql.Join = "INNERJOIN Component ON PlatformElement.Component = Component.REFSTR\r\nLEFTJOIN StandardPlatform ON PlatformElement.StandardPlatform = StandardPlatform.REFSTR";
			// Selects the elements whose Owner contains the base platform reference.
			sql.Where = "PlatformElement.Owner CONTAINS '" + anObject.BaseReference + "'";

			AlfaDataSet ds = Cntx.GetDataSet( sql );

			// join Version and Name
			ds.JoinColumns( "Component.Name,Component.Version", "Component.Name", " v." );
			// For example, component name "Db" with version "12" becomes "Db v.12". The standard
			// platform name and version are joined the same way and then renamed to CopyFrom.
			ds.JoinColumns( "StandardPlatform.Name,StandardPlatform.Version", "StandardPlatform.Name", " v." );

			ds.RenameColumn( "StandardPlatform.Name", "CopyFrom" );

			// remove Base Name
			for( int i = 0; i < ds.Columns.Count; i++ )
				ds.Columns[ i ] = ds.Columns[ i ].Replace( "Component.", "" );

			ds.SortColumns.Clear();

			return ds;
		}

		//**************************************************

		private void CreateSubrowsForIncludedPlatforms( AlfaDataSet ds, AlfaDataSetRow aRow, AlfaStrArray showProps, AlfaStrArray sortProps, AlfaDataSetRowInfo boldInfo )
		{
			// aRow is the row of an included platform, and its reference is the platform whose
			// elements are listed here.
			AlfaReference aPlatformRef = aRow.Reference;

			AlfaStrArray fieldStrings = new AlfaStrArray( showProps );
			AlfaStrArray sortStrings = new AlfaStrArray( sortProps );

			// REFSTR is fetched so that each row can later carry the component's reference.
			fieldStrings.Adjoin( "REFSTR" );

			fieldStrings.AddPrefix( "Component." );
			sortStrings.AddPrefix( "Component." );

			AlfaSql sql = new AlfaSql( "PlatformElement", fieldStrings.ToCommaString(), sortStrings.ToCommaString() );
			sql.Join = "INNERJOIN Component ON PlatformElement.Component = Component.REFSTR";
			sql.Where = "PlatformElement.Owner CONTAINS '" + aPlatformRef + "'";
			sql.Distinct = true;

			AlfaDataSet ds2 = Cntx.GetDataSet( sql );

			// join Version and Name
			ds2.JoinColumns( "Component.Name,Component.Version", "Component.Name", " v." );
			// An empty CopyFrom column is added; its values are not filled in here.
			ds2.AddColumn( "CopyFrom", AlfaValueType.String, false );

			if( ds2.Count > 0 )
			{
				// For example, with aRow at level 0, maxLevel becomes at least 2.
				maxLevel = Math.Max( aRow.Level + 2, maxLevel );

				for( int i = 0; i < ds2.Count; i++ )
				{
					// Each row is keyed by its component reference, read from the REFSTR column.
					// That column is then dropped from the display.
					AlfaReference reference = ds2.GetReference( i, "Component.REFSTR" );
					ds2[i].Reference = reference;
				}
			}

			ds2.RemoveColumn( "Component.REFSTR" );

			// Nests the component rows under the included platform's row.
			aRow.AddRows( ds2.Rows );

			AlfaRefArray platformRefArray = this.Cntx.GetRefArrayValue( aPlatformRef, "ConsistsOf" );

			AlfaDataSet ds3 = this.Cntx.GetDataSet( platformRefArray, "Name,Version,StartDate,EndDate", "Name,Version" );
			ds3.JoinColumns( "Name,Version", "Name", " v." );

			for( int i = 0; i < ds3.Count; i++ )
			{
				// Each platform that this included platform itself includes gets a bold subrow,
				// and the recursion descends into it.
				AlfaDataSetRow subRow = aRow.CreateSubRow();
				maxLevel = Math.Max( subRow.Level + 2, maxLevel );

				subRow.Reference = ds3[i].Reference;
				subRow.RowInfo = boldInfo;

				for( int c = 0; c < ds3.Columns.Count; c++ )
				{
					int colIndex = ds.GetColIndex( ds3.Columns[c] );

					if( colIndex != -1 )
					{
						subRow[ colIndex ].Set( ds3[i][ c ] );
					}
				}

				CreateSubrowsForIncludedPlatforms( ds, subRow, showProps, sortProps, boldInfo );
			}
		}
	}
}
