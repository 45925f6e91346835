/*
 * Builds one display-ready dataset that compares a solution project's architecture with the
 * existing landscape, and adds helpers for flow naming and component planning.
 * GetSolutionArchitectureDataSet sorts the project's linked base objects by class and reads the
 * Base, Deleted and Updating flags of each solution class. It then loads one dataset per category,
 * drops the base rows that solution rows replace, and merges the categories under translated
 * header rows. After that it fills a Comments column with row colors and fonts, and appends
 * sections for functional modules and business supports. ReviseConnectionDataSet rewrites each
 * flow's Name from its endpoints, and must run while the From, To, FromOwner and ToOwner columns
 * are still present. CreateSolutionComponent fills a caller-supplied component as a planned copy
 * of a base component.
 */
using System;
using System.Drawing;
using System.Text;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public partial class ArchitecturePlanManager
    {

		// For the current solution project returns Architecture tree with all diffirences
		public static AlfaDataSet GetSolutionArchitectureDataSet(IAlfaContext aCntx, AlfaReference aPrjRef)
		{
			// Class ids of the base architecture classes, compared against each project object's
			// ClassId to sort the objects into buckets.
			int appCid = aCntx.GetClassId( "Application" );
			int flowCid = aCntx.GetClassId( "InformationFlow" );
			int compCid = aCntx.GetClassId( "Component" );
			int periCid = aCntx.GetClassId( "Peripheral" );
			int deviCid = aCntx.GetClassId( "Device" );
			int platCid = aCntx.GetClassId( "StandardPlatform" );

			// Class ids of the solution classes. The comments loop uses them to tell solution rows
			// from base rows, and the new business support query uses solAppCid.
			int solAppCid = aCntx.GetClassId( "SolutionApplication" );
			int solFlowCid = aCntx.GetClassId( "SolutionInformationFlow" );
			int solCompCid = aCntx.GetClassId( "SolutionComponent" );
			int solBsCid = aCntx.GetClassId( "SolutionBusinessSupport" );
			int solPeriCid = aCntx.GetClassId( "SolutionPeripheral" );
			int solDeviCid = aCntx.GetClassId( "SolutionDevice" );
			int solPlatCid = aCntx.GetClassId( "SolutionStandardPlatform" );

			// Get all application architecture of the project
			AlfaSql sql = new AlfaSql( "ProjectArch", "Object" );
			sql.Where = "Project CONTAINS '" + aPrjRef + "'";
			AlfaRefArray prjArchRefs = aCntx.GetDataSet( sql ).GetColumnRefArray( "Object" );
			AlfaRefArray appRefs = new AlfaRefArray();
			AlfaRefArray compRefs = new AlfaRefArray();
			AlfaRefArray periRefs = new AlfaRefArray();
			AlfaRefArray deviRefs = new AlfaRefArray();
			AlfaRefArray platRefs = new AlfaRefArray();

			int i;
			// Each reference lands in at most one bucket, and objects of any other class are
			// ignored here. Flows are found later as connections between the bucketed objects.
			for ( i = 0; i < prjArchRefs.Count; i++ )
			{
				int cid = prjArchRefs[i].ClassId;
				if ( cid == appCid )
					appRefs.Add( prjArchRefs[i] );
				else if ( cid == compCid )
					compRefs.Add( prjArchRefs[i] );
				else if ( cid == periCid )
					periRefs.Add( prjArchRefs[i] );
				else if ( cid == deviCid )
					deviRefs.Add( prjArchRefs[i] );
				else if ( cid == platCid )
					platRefs.Add( prjArchRefs[i] );
			}

			// Retired applications list
			sql = new AlfaSql( "SolutionApplication", "Base,Deleted,Updating", "" );
			// Base points to the existing application that this solution row replaces. The query
			// itself keeps every solution application of the project, whatever its flags.
			sql.Where = "Project = '" + aPrjRef + "'";
			AlfaDataSet solApps = aCntx.GetDataSet( sql );
			// These are the references of the solution rows themselves, including deleted ones.
			// They are added to the result later, so a retired item is shown by its own solution
			// row.
			AlfaRefArray explorerRefs = solApps.GetRowsReferences();
			AlfaRefArray retiredApps = new AlfaRefArray();
			AlfaRefArray updatingApps = new AlfaRefArray();
			for ( i = 0; i < solApps.Count; i++ )
			{
				// Deleted is tested first, so a row flagged both Deleted and Updating goes only
				// into retiredApps.
				if ( solApps.GetBool( i, "Deleted" ) )
					retiredApps.Add( solApps.GetReference( i, "Base" ) );
				else if ( solApps.GetBool( i, "Updating" ) )
					updatingApps.Add( solApps.GetReference( i, "Base" ) );
			}

			// Get retired components list
			sql = new AlfaSql( "SolutionComponent", "Base,Deleted,Updating", "" );
			sql.Where = "Project = '" + aPrjRef + "'";
			AlfaDataSet solComps = aCntx.GetDataSet( sql );
			AlfaRefArray solCompRefs = solComps.GetRowsReferences();
			AlfaRefArray retiredComps = new AlfaRefArray();
			AlfaRefArray updatingComps = new AlfaRefArray();
			for ( i = 0; i < solComps.Count; i++ )
			{
				if ( solComps.GetBool( i, "Deleted" ) )
					retiredComps.Add( solComps.GetReference( i, "Base" ) );
				else if ( solComps.GetBool( i, "Updating" ) )
					updatingComps.Add( solComps.GetReference( i, "Base" ) );
			}

			// Get retired peripherals list
			sql = new AlfaSql( "SolutionPeripheral", "Base,Deleted,Updating", "" );
			sql.Where = "Project = '" + aPrjRef + "'";
			AlfaDataSet solPeris = aCntx.GetDataSet( sql );
			AlfaRefArray solPeriRefs = solPeris.GetRowsReferences();
			AlfaRefArray retiredPeris = new AlfaRefArray();
			AlfaRefArray updatingPeris = new AlfaRefArray();
			for ( i = 0; i < solPeris.Count; i++ )
			{
				if ( solPeris.GetBool( i, "Deleted" ) )
					retiredPeris.Add( solPeris.GetReference( i, "Base" ) );
				else if ( solPeris.GetBool( i, "Updating" ) )
					updatingPeris.Add( solPeris.GetReference( i, "Base" ) );
			}

			// Get retired devices list
			sql = new AlfaSql( "SolutionDevice", "Base,Deleted,Updating", "" );
			sql.Where = "Project = '" + aPrjRef + "'";
			AlfaDataSet solDevis = aCntx.GetDataSet( sql );
			AlfaRefArray solDeviRefs = solDevis.GetRowsReferences();
			AlfaRefArray retiredDevis = new AlfaRefArray();
			AlfaRefArray updatingDevis = new AlfaRefArray();
			for ( i = 0; i < solDevis.Count; i++ )
			{
				if ( solDevis.GetBool( i, "Deleted" ) )
					retiredDevis.Add( solDevis.GetReference( i, "Base" ) );
				else if ( solDevis.GetBool( i, "Updating" ) )
					updatingDevis.Add( solDevis.GetReference( i, "Base" ) );
			}

			// Get retired platforms list
			sql = new AlfaSql( "SolutionStandardPlatform", "Base,Deleted,Updating", "" );
			sql.Where = "Project = '" + aPrjRef + "'";
			AlfaDataSet solPlats = aCntx.GetDataSet( sql );
			AlfaRefArray solPlatRefs = solPlats.GetRowsReferences();
			AlfaRefArray retiredPlats = new AlfaRefArray();
			AlfaRefArray updatingPlats = new AlfaRefArray();
			for ( i = 0; i < solPlats.Count; i++ )
			{
				if ( solPlats.GetBool( i, "Deleted" ) )
					retiredPlats.Add( solPlats.GetReference( i, "Base" ) );
				else if ( solPlats.GetBool( i, "Updating" ) )
					updatingPlats.Add( solPlats.GetReference( i, "Base" ) );
			}

			// Get retired information flows list
			sql = new AlfaSql( "SolutionInformationFlow", "Base,Deleted,Updating", "" );
			sql.Where = "Project = '" + aPrjRef + "'";
			AlfaDataSet solFlows = aCntx.GetDataSet( sql );
			AlfaRefArray solFlowRefs = solFlows.GetRowsReferences();
			AlfaRefArray retiredFlows = new AlfaRefArray();
			AlfaRefArray updatingFlows = new AlfaRefArray();
			for ( i = 0; i < solFlows.Count; i++ )
			{
				if ( solFlows.GetBool( i, "Deleted" ) )
					retiredFlows.Add( solFlows.GetReference( i, "Base" ) );
				else if ( solFlows.GetBool( i, "Updating" ) )
					updatingFlows.Add( solFlows.GetReference( i, "Base" ) );
			}

			// Retrieve Solution Applications
			AlfaRefArray tmpRefs = new AlfaRefArray( appRefs );
			// Base applications have no Variant attribute, so Variant is derived as true when
			// VariantOf is set. VariantOf is then dropped so the columns match the solution
			// applications merged next.
			AlfaDataSet dsResult = aCntx.GetDataSet( tmpRefs, "ID,Name,ShortName,Version,VariantOf", "Name,Version" );
			dsResult.AddColumn( "Variant", AlfaValueType.Boolean, false );
			int i1 = dsResult.GetColIndex( "VariantOf" );
			int i2 = dsResult.GetColIndex( "Variant" );
			for ( i = 0; i < dsResult.Count; i++ )
				if ( !dsResult[i].GetReference( i1 ).IsEmpty )
					dsResult[i][i2].Set( true );

			dsResult.RemoveColumn( "VariantOf" );

			// Add solution application refs
			tmpRefs = new AlfaRefArray( explorerRefs );
			// Solution applications carry Variant directly, so their columns line up with dsResult
			// for the merge.
			AlfaDataSet tmpSet = aCntx.GetDataSet( tmpRefs, "ID,Name,ShortName,Version,Variant", "Name,Version" );
			dsResult.AddDataSet( tmpSet, true );

			// The category row style is taken once, before any header row exists, and reused for
			// every category header below.
			AlfaDataSetRowInfo catInfo = DSStyle.GetCategoryInfo( dsResult );

			// Retrieve Components
			tmpRefs = new AlfaRefArray( compRefs );
			// Base and solution components are loaded together in one sorted dataset. Components
			// get a Variant column that is always false, so a solution component can only be
			// commented as "New Version", never "New Variant".
			tmpRefs.Add( solCompRefs );
			AlfaDataSet dsComps = aCntx.GetDataSet( tmpRefs, "ID,Name,ShortName,Version", "Name,Version" );
			dsComps.AddColumn( "Variant", AlfaValueType.Boolean, false );

			// Retrieve Peripherals
			tmpRefs = new AlfaRefArray( periRefs );
			tmpRefs.Add( solPeriRefs );
			AlfaDataSet dsPeris = aCntx.GetDataSet( tmpRefs, "ID,Name,ShortName,Version", "Name,Version" );
			dsPeris.AddColumn( "Variant", AlfaValueType.Boolean, false );

			// Retrieve Devices
			tmpRefs = new AlfaRefArray( deviRefs );
			tmpRefs.Add( solDeviRefs );
			AlfaDataSet dsDevis = aCntx.GetDataSet( tmpRefs, "ID,Name,ShortName,Version", "Name,Version" );
			dsDevis.AddColumn( "Variant", AlfaValueType.Boolean, false );

			// Retrieve Platforms
			tmpRefs = new AlfaRefArray( platRefs );
			tmpRefs.Add( solPlatRefs );
			AlfaDataSet dsPlats = aCntx.GetDataSet( tmpRefs, "ID,Name,ShortName,Version", "Name,Version" );
			dsPlats.AddColumn( "Variant", AlfaValueType.Boolean, false );

			// Retrieve Flows
			tmpRefs = new AlfaRefArray( appRefs );
			tmpRefs.Add( periRefs );
			tmpRefs = ApplicationManager.GetConnectionsBetweenObjects( aCntx, tmpRefs, "InformationFlow" ).GetConnectionReferences();
			tmpRefs = tmpRefs.Difference( retiredFlows );
			tmpRefs = tmpRefs.Difference( updatingFlows );
			AlfaRefArray tmpRefs1 = ApplicationManager.GetConnectionsBetweenObjects( aCntx, compRefs, "InformationFlow" ).GetConnectionReferences();
			tmpRefs1 = tmpRefs1.Difference( retiredFlows );
			tmpRefs1 = tmpRefs1.Difference( updatingFlows );
			tmpRefs.Add( tmpRefs1 );
			tmpRefs1 = ApplicationManager.GetConnectionsBetweenObjects( aCntx, deviRefs, "InformationFlow" ).GetConnectionReferences();
			tmpRefs1 = tmpRefs1.Difference( retiredFlows );
			tmpRefs1 = tmpRefs1.Difference( updatingFlows );
			tmpRefs.Add( tmpRefs1 );
			// The endpoint columns are loaded only so ReviseConnectionDataSet can build the flow
			// names. They are removed afterwards so the flow columns match the other categories
			// before merging.
			AlfaDataSet dsFlows = aCntx.GetDataSet( tmpRefs, "ID,Name,ShortName,Version,From,To,FromOwner,ToOwner", "Name,Version" );
			ReviseConnectionDataSet( aCntx, dsFlows );
			dsFlows.RemoveColumn( "From" );
			dsFlows.RemoveColumn( "To" );
			dsFlows.RemoveColumn( "FromOwner" );
			dsFlows.RemoveColumn( "ToOwner" );

			// Add solution flow refs
			AlfaDataSet tmpSet1 = aCntx.GetDataSet( solFlowRefs, "ID,Name,ShortName,Version,From,To,FromOwner,ToOwner", "Name,Version" );
			ReviseConnectionDataSet( aCntx, tmpSet1 );
			tmpSet1.RemoveColumn( "From" );
			tmpSet1.RemoveColumn( "To" );
			tmpSet1.RemoveColumn( "FromOwner" );
			tmpSet1.RemoveColumn( "ToOwner" );
			dsFlows.AddDataSet( tmpSet1, true );
			dsFlows.AddColumn( "Variant", AlfaValueType.Boolean, false );

			//Remove retired and updating objects
			dsResult.RemoveRows( retiredApps );
			dsResult.RemoveRows( updatingApps );
			dsComps.RemoveRows( retiredComps );
			dsComps.RemoveRows( updatingComps );
			dsPeris.RemoveRows( retiredPeris );
			dsPeris.RemoveRows( updatingPeris );
			dsDevis.RemoveRows( retiredDevis );
			dsDevis.RemoveRows( updatingDevis );
			dsPlats.RemoveRows( retiredPlats );
			dsPlats.RemoveRows( updatingPlats );

			// If there are additional objects, insert a category row
			AlfaDataSetRow tmpRow = dsResult.InsertRow( 0 );
			tmpRow[1].Set( SolTr.Translate( "Applications" ) );
			tmpRow.RowInfo = catInfo;

			if ( dsComps.Count > 0 )
			{
				tmpRow = dsComps.InsertRow( 0 );
				tmpRow[1].Set( SolTr.Translate( "Components" ) );
				tmpRow.RowInfo = catInfo;
				dsResult.AddDataSet( dsComps, false );
			}

			if ( dsPeris.Count > 0 )
			{
				tmpRow = dsPeris.InsertRow( 0 );
				tmpRow[1].Set( SolTr.Translate( "Peripherals" ) );
				tmpRow.RowInfo = catInfo;
				dsResult.AddDataSet( dsPeris, false );
			}

			if ( dsDevis.Count > 0 )
			{
				tmpRow = dsDevis.InsertRow( 0 );
				tmpRow[1].Set( SolTr.Translate( "Devices" ) );
				tmpRow.RowInfo = catInfo;
				dsResult.AddDataSet( dsDevis, false );
			}

			if ( dsPlats.Count > 0 )
			{
				tmpRow = dsPlats.InsertRow( 0 );
				tmpRow[1].Set( SolTr.Translate( "Standard Platforms" ) );
				tmpRow.RowInfo = catInfo;
				dsResult.AddDataSet( dsPlats, false );
			}

			tmpRow = dsFlows.InsertRow( 0 );
			tmpRow[1].Set( SolTr.Translate( "Information Flows" ) );
			tmpRow.RowInfo = catInfo;
			dsResult.AddDataSet( dsFlows, false );

			// Prepare bottom columns
			dsResult.AddColumn( "Comments", AlfaValueType.Text, false );
			dsResult.AddColumn( "Base", AlfaValueType.Reference, false );
			dsResult.AddColumn( "Deleted", AlfaValueType.Boolean, false );
			dsResult.AddColumn( "Updating", AlfaValueType.Boolean, false );

			// For each row, finds which solution query holds it, searching applications,
			// components, peripherals, devices, platforms, then flows, and copies Base, Deleted
			// and Updating from that query. Base rows and header rows match none and keep the
			// column defaults. Base is written only when it is non-empty.
			for ( i = 0; i < dsResult.Count; i++ )
			{
				// Retrieve base ref
				AlfaReference aRef = dsResult[i].Reference;
				int row = solApps.Rows.IndexOf( aRef );
				if ( row != -1 )
				{
					aRef = solApps.GetReference( row, "Base" );
					if ( !aRef.IsEmpty )
					{
						dsResult.SetValue( dsResult[i], "Base", aRef );
					}
					dsResult.SetValue( dsResult[i], "Deleted", solApps.GetBool( row, "Deleted" ) );
					dsResult.SetValue( dsResult[i], "Updating", solApps.GetBool( row, "Updating" ) );
				}
				else
				{
					row = solComps.Rows.IndexOf( aRef );
					if ( row != -1 )
					{
						aRef = solComps.GetReference( row, "Base" );
						if ( !aRef.IsEmpty )
						{
							dsResult.SetValue( dsResult[i], "Base", aRef );
						}
						dsResult.SetValue( dsResult[i], "Deleted", solComps.GetBool( row, "Deleted" ) );
						dsResult.SetValue( dsResult[i], "Updating", solComps.GetBool( row, "Updating" ) );
					}
					else
					{
						row = solPeris.Rows.IndexOf( aRef );
						if ( row != -1 )
						{
							aRef = solPeris.GetReference( row, "Base" );
							if ( !aRef.IsEmpty )
							{
								dsResult.SetValue( dsResult[i], "Base", aRef );
							}
							dsResult.SetValue( dsResult[i], "Deleted", solPeris.GetBool( row, "Deleted" ) );
							dsResult.SetValue( dsResult[i], "Updating", solPeris.GetBool( row, "Updating" ) );
						}
						else
						{
							row = solDevis.Rows.IndexOf( aRef );
							if ( row != -1 )
							{
								aRef = solDevis.GetReference( row, "Base" );
								if ( !aRef.IsEmpty )
								{
									dsResult.SetValue( dsResult[i], "Base", aRef );
								}
								dsResult.SetValue( dsResult[i], "Deleted", solDevis.GetBool( row, "Deleted" ) );
								dsResult.SetValue( dsResult[i], "Updating", solDevis.GetBool( row, "Updating" ) );
							}
							else
							{
								row = solPlats.Rows.IndexOf( aRef );
								if ( row != -1 )
								{
									aRef = solPlats.GetReference( row, "Base" );
									if ( !aRef.IsEmpty )
									{
										dsResult.SetValue( dsResult[i], "Base", aRef );
									}
									dsResult.SetValue( dsResult[i], "Deleted", solPlats.GetBool( row, "Deleted" ) );
									dsResult.SetValue( dsResult[i], "Updating", solPlats.GetBool( row, "Updating" ) );
								}
								else
								{
									row = solFlows.Rows.IndexOf( aRef );
									if ( row != -1 )
									{
										aRef = solFlows.GetReference( row, "Base" );
										if ( !aRef.IsEmpty )
										{
											dsResult.SetValue( dsResult[i], "Base", aRef );
										}
										dsResult.SetValue( dsResult[i], "Deleted", solFlows.GetBool( row, "Deleted" ) );
										dsResult.SetValue( dsResult[i], "Updating", solFlows.GetBool( row, "Updating" ) );
									}
								}
							}
						}
					}
				}
			}

			// Strikeout font for retired rows
			TextAttributes font = aCntx.ModelSource.GuiScheme.AppFont;
			Font combinedFont = dsResult.GetFont( font.Name, font.Size, FontStyle.Strikeout );

			//Fill comments column and set correct row colors
			for ( i = 0; i < dsResult.Count; i++ )
			{
				AlfaReference aRef = dsResult[i].Reference;
				if ( aRef.IsEmpty )
					continue;

				if ( aRef.ClassId != solAppCid && aRef.ClassId != solFlowCid && aRef.ClassId != solCompCid && aRef.ClassId != solPeriCid && aRef.ClassId != solDeviCid && aRef.ClassId != solPlatCid)
					dsResult.SetValue( dsResult[i], "Comments", SolTr.Translate( "No changes" ) );
				else
				{
					aRef = dsResult.GetReference( i, "Base" );
					if ( !aRef.IsEmpty )
					{
						if ( dsResult.GetBool( i, "Variant" ) )
							dsResult.SetValue( dsResult[i], "Comments", SolTr.Translate( "New Variant" ) );
						else
							dsResult.SetValue( dsResult[i], "Comments", SolTr.Translate( "New Version" ) );
					}
					else
						dsResult.SetValue( dsResult[i], "Comments", SolTr.Translate( "New" ) );

					dsResult[i].RowInfo = new AlfaDataSetRowInfo( Color.DarkMagenta );
				}

				bool bDeleted = dsResult.GetBool( i, "Deleted" );
				if ( bDeleted )
				{
					dsResult[i].RowInfo = new AlfaDataSetRowInfo( combinedFont );
					dsResult[i].RowInfo.FgColor = Color.Red;
					dsResult.SetValue( dsResult[i], "Comments", SolTr.Translate( "Retired" ) );
				}

				if ( !bDeleted && dsResult.GetBool( i, "Updating" ) )
				{
					dsResult[i].RowInfo = new AlfaDataSetRowInfo( Color.Green );
					dsResult.SetValue( dsResult[i], "Comments", SolTr.Translate( "Updating" ) );
				}
			}

			// Get new functional modules list
			sql = new AlfaSql( "SolutionFunctionalModule", "ID,Name", "Name" );
			sql.Where = "Project Contains '" + aPrjRef + "'";
			AlfaDataSet newFuncMods = aCntx.GetDataSet( sql );
			if ( newFuncMods.Count > 0 )
			{
				AlfaDataSetRow catRow = dsResult.AddEmptyRow();
				catRow[1].Set( SolTr.Translate( "New Functional Modules" ) );
				catRow.RowInfo = catInfo;

				for ( i = 0; i < newFuncMods.Count; i++ )
				{
					tmpRow = dsResult.AddEmptyRow();
					tmpRow.Reference = newFuncMods[i].Reference;
					// Count - 1 addresses the row that AddEmptyRow has just appended.
					dsResult.SetValue( dsResult.Count - 1, "Name", newFuncMods.GetString( i, "Name" ) );
					dsResult.SetValue( dsResult.Count - 1, "ID", newFuncMods.GetString( i, "ID" ) );

					tmpRow.RowInfo = new AlfaDataSetRowInfo( Color.DarkMagenta );
				}
			}

			// Get retired business supports list
			sql = new AlfaSql( "SolutionBusinessSupport", "ID,Object.Name,Object.Version,XObject.Name,YObject.Name", "" );
			// Only deleted business supports of the project are read here. Their Name joins the
			// object name, version and the X and Y object names with spaces, and every row is
			// shown red and struck out.
			sql.Where = "(AND Project Contains '" + aPrjRef + "' Deleted = 1 )";
			AlfaDataSet retiredBsps = aCntx.GetDataSet( sql );
			if ( retiredBsps.Count > 0 )
			{
				retiredBsps.SortColumns.Add( "Object.Name" );
				retiredBsps.SortColumns.Add( "Object.Version" );
				retiredBsps.Sort();

				AlfaDataSetRow catRow = dsResult.AddEmptyRow();
				catRow[1].Set( SolTr.Translate( "Retired Operational Business Supports" ) );
				catRow.RowInfo = catInfo;

				for ( i = 0; i < retiredBsps.Count; i++ )
				{
					tmpRow = dsResult.AddEmptyRow();
					tmpRow.Reference = retiredBsps[i].Reference;
					dsResult.SetValue( dsResult.Count - 1, "ID", retiredBsps.GetString( i, "ID" ) );
					dsResult.SetValue( dsResult.Count - 1, "Name", retiredBsps.GetCombinedString( i, "Object.Name,Object.Version,XObject.Name,YObject.Name", " ", true ) );

					tmpRow.RowInfo = new AlfaDataSetRowInfo( combinedFont );
					tmpRow.RowInfo.FgColor = Color.Red;
				}
			}

			// The retired state is compared by its text name against the ObjectState column, both
			// in the query and in the loop below.
			string retiredStateName = ObjectStateManager.GetRetiredStateName( aCntx );

			// Get new business supports list
			sql = new AlfaSql( "SolutionBusinessSupport", "ID,Object.Name,Object.Version,XObject.Name,YObject.Name,ObjectState,Base", "" );
			// The query keeps non-deleted business supports of two kinds. The first kind is
			// neither updating nor in the retired state. The second is in the retired state and
			// has an Object that is not a SolutionApplication; for these, Updating is not checked.
			sql.Where = "(AND Project Contains '" + aPrjRef +
				  "'(OR(AND  Deleted = 0 Updating = 0 ObjectState <> '" + retiredStateName + "')" +
					 "(AND  Deleted = 0 Object NOT TYPEOF '" + solAppCid + "' ObjectState = '" + retiredStateName + "')))";
			AlfaDataSet newBSPs = aCntx.GetDataSet( sql );
			if ( newBSPs.Count > 0 )
			{
				newBSPs.SortColumns.Add( "Object.Name" );
				newBSPs.SortColumns.Add( "Object.Version" );
				newBSPs.SortColumns.Add( "XObject.Name" );
				newBSPs.SortColumns.Add( "YObject.Name" );
				newBSPs.Sort();
				// The columns are joined after Sort, so the ordering still uses the separate Name
				// and Version columns.
				newBSPs.JoinColumns( "Object.Name,Object.Version", "Object.Name" );

				AlfaDataSetRow catRow = dsResult.AddEmptyRow();
				catRow[1].Set( SolTr.Translate( "New Operational Business Supports" ) );
				catRow.RowInfo = catInfo;

				for ( i = 0; i < newBSPs.Count; i++ )
				{
					tmpRow = dsResult.AddEmptyRow();
					tmpRow.Reference = newBSPs[i].Reference;
					dsResult.SetValue( dsResult.Count - 1, "ID", newBSPs.GetString( i, "ID" ) );
					// Name is built as object / X / Y, for example "Billing 2 / Sales / Retail".
					string tmpStr = newBSPs.GetString( i, "Object.Name" ) + " / " +
								newBSPs.GetCombinedString( i, "XObject.Name,YObject.Name", " / ", true );
					dsResult.PutValue( dsResult.Count - 1, "Name", tmpStr );

					// Rows in the retired state keep their Base and are shown red, struck out and
					// "Retired". All other rows read "New" in dark magenta.
					if ( newBSPs.GetString( i, "ObjectState", false ) == retiredStateName )
					{
						dsResult.PutValue( dsResult.Count - 1, "Base", newBSPs.GetReference( i, "Base" ) );
						tmpRow.RowInfo = new AlfaDataSetRowInfo( combinedFont );
						tmpRow.RowInfo.FgColor = Color.Red;
						dsResult.SetValue( dsResult.Count - 1, "Comments", SolTr.Translate( "Retired" ) );
					}
					else
					{
						dsResult.SetValue( dsResult.Count - 1, "Comments", SolTr.Translate( "New" ) );
						dsResult[dsResult.Count - 1].RowInfo = new AlfaDataSetRowInfo( Color.DarkMagenta );
					}
				}
			}

			// Clears the sort columns left over from loading. A later Sort could then not reorder
			// rows by Name,Version and pull the header rows away from their groups.
			dsResult.SortColumns.Clear();
			return dsResult;
		}

		// Attaches flow names to connection datasets
		public static void ReviseConnectionDataSet( IAlfaContext aCntx, AlfaDataSet dsCons )
		{
			// NameSuffix is read from dsCons itself when it already has that column. Otherwise it
			// is loaded with one query over the distinct row references.
			AlfaDataSet dsNameSuffix = null;
			if ( dsCons.GetColIndex( "NameSuffix" ) != -1 )
				dsNameSuffix = dsCons;
			else
			{
				AlfaRefArray consRefs = dsCons.GetRowsReferences();
				consRefs.RemoveDuplications();
				dsNameSuffix = aCntx.GetDataSet( consRefs, "NameSuffix", "" );
			}

			// All endpoints and their owners are gathered into one list, so their Name and Version
			// are loaded with a single query instead of one per row.
			AlfaRefArray ends = dsCons.GetColumnRefArray( "From" );
			ends.Adjoin( dsCons.GetColumnRefArray( "FromOwner" ) );
			ends.Adjoin( dsCons.GetColumnRefArray( "To" ) );
			ends.Adjoin( dsCons.GetColumnRefArray( "ToOwner" ) );

			AlfaDataSet endsDs = aCntx.GetDataSet( ends, "Name,Version", "" );

			// Builds each name as "FromOwner (From) >> ToOwner (To) suffix". For example, owner
			// App A version 1, endpoint Port P version 2, target App B version 3 and suffix
			// "daily" give "App A 1 (Port P 2) >> App B 3 daily".
			for ( int i = 0; i < dsCons.Count; i++ )
			{
				string desc = "";

				AlfaReference end1 = dsCons.GetReference( i, "FromOwner" );
				AlfaReference end2 = dsCons.GetReference( i, "From" );
				// An endpoint missing from endsDs adds nothing, leaving that side of the arrow
				// empty.
				int nRow = endsDs.Rows.IndexOf( end1 );
				if ( nRow != -1 )
					desc = endsDs.GetCombinedString( nRow, "Name,Version", " ", true );

				// When the endpoint is the owner itself, the part in parentheses is left out, for
				// example "App A 1 >> App B 3".
				if ( !end2.Equals( end1 ) )
				{
					nRow = endsDs.Rows.IndexOf( end2 );
					if ( nRow != -1 )
						desc = desc + " (" + endsDs.GetCombinedString( nRow, "Name,Version", " ", true ) + ")";
				}

				desc += " >> ";

				end1 = dsCons.GetReference( i, "ToOwner" );
				end2 = dsCons.GetReference( i, "To" );
				nRow = endsDs.Rows.IndexOf( end1 );
				if ( nRow != -1 )
					desc += endsDs.GetCombinedString( nRow, "Name,Version", " ", true );

				if ( !end2.Equals( end1 ) )
				{
					nRow = endsDs.Rows.IndexOf( end2 );
					if ( nRow != -1 )
						desc = desc + " (" + endsDs.GetCombinedString( nRow, "Name,Version", " ", true ) + ")";
				}

				string addon = "";
				nRow = dsNameSuffix.Rows.IndexOf( dsCons[i].Reference );
				if ( nRow != -1 )
					addon = dsNameSuffix.GetString( nRow, "NameSuffix" );

				// The suffix is added, after a space, only when it is non-empty.
				if ( addon != "" )
					desc = desc + " " + addon;

				// The existing Name value is overwritten with the built description.
				dsCons.SetValue( dsCons[i], "Name", desc );
			}
		}

		// Creates a new Component Plan
		public static void CreateSolutionComponent( IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference compRef, AlfaReference solCompRef )
		{
			AlfaSql sql = new AlfaSql( "SolutionComponent", "" );
			// A second non-deleted plan with the same Base in this solution is rejected. A deleted
			// plan does not block a new one. The check runs before anything is written, so a
			// rejected call changes nothing.
			sql.Where = "(AND Project Contains '" + aSolRef + "' Base Contains '" + compRef + "' Deleted = 0 )";
			if ( aCntx.GetDataSet( sql ).Count > 0 )
				throw new AlfaSolutionException( SolTr.Translate( "The component already has one new version in this solution." ) );

			ArtifactManager artiMan = SolutionFactory.CreateArtifactManager( aCntx );
			// solCompRef must already exist. Artifact properties and then the listed attributes
			// are copied onto it from the base component.
			artiMan.CopyArtifactProperties( compRef, solCompRef, false );

			aCntx.CopyInstance( compRef, solCompRef, "ShortName,ICTObject,Domain,Processes,Products,Vendor,Type,Stereotype" );
			// The new component is put into the plan state rather than keeping any state copied
			// from the base.
			aCntx.PutValue( solCompRef, ObjectStateManager.ObjectStateAttr, ObjectStateManager.GetPlanStateName( aCntx ) );

			string ver = aCntx.GetStrValue( compRef, "Version" );
			// The version gets " Plan" appended, so "2.1" becomes "2.1 Plan". The validity runs
			// from today to the same date five years later.
			aCntx.PutValue( solCompRef, "Version", ver + " Plan" );
			aCntx.PutValue( solCompRef, "StartDate", DateTime.Today );
			aCntx.PutValue( solCompRef, "EndDate", DateTime.Today.AddYears( 5 ) );

			// The Project and Base relations tie the plan to the solution and to the replaced
			// component. The duplicate check above and GetSolutionArchitectureDataSet both rely on
			// these relations.
			aCntx.AddRelation( solCompRef, "Project", aSolRef );
			aCntx.AddRelation( solCompRef, "Base", compRef );
		}
    }
}
