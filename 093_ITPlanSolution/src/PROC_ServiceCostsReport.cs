/*
 * Builds a tree report of business processes down to a chosen level. Under each process at that
 * level it lists the services consumed by the services the process provides, each with the
 * application behind it and its costs per cost type for one year. OnGetData reads the filters from
 * the context object and builds the process rows through the two CreateDataSetRowTree overloads.
 * It then loads the service and application data sets into fields, attaches a MonetaryValueHash to
 * each application row, and lets GetServiceCosts roll the costs up the tree. The fields keep their
 * state between calls: filters left blank keep their previous values, and OnExecuteAction only
 * flips the toggle that the next OnGetData applies.
 */
using System;
using System.Collections;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;


namespace ITPlanSolution
{
	[AlfaClass( "PresentationObjectHandler" )]
	public class PROC_ServiceCostsReport: AlfaExecutable
	{
		/// <summary>
		/// Services provided by the report's processes, with the services each one consumes;
		/// GetProcessServiceCosts finds rows here by reference.
		/// </summary>
		private AlfaDataSet dsProcService = null;
		/// <summary>
		/// Consumed services with their providing object, cost coverage percentage and the objects
		/// of their provided services; their names are replaced by captions.
		/// </summary>
		private AlfaDataSet dsAppService = null;
		/// <summary>
		/// Applications left after the state and organisational unit filters; each row's Tag holds
		/// the MonetaryValueHash when costs were read.
		/// </summary>
		private AlfaDataSet dsApp = null;
		/// <summary>
		/// Whether business service rows are expanded to show their application rows; flipped by
		/// OnExecuteAction.
		/// </summary>
		private bool bShowServiceApplication = true;
		/// <summary>
		/// Depth at which process rows stop and services are attached, on the same scale as the
		/// ancestor count of the base object; the default holds until the context's Level parses.
		/// </summary>
		private int serviceLevel = 3;
		/// <summary>
		/// Selected cost types; OnGetData reorders them by name so that index i matches column
		/// Cost{i} and header costNames[i].
		/// </summary>
		private AlfaRefArray costTypeRefs = new AlfaRefArray();
		/// <summary>
		/// Kept across calls and replaced only when the context supplies a start year.
		/// </summary>
		private int reportYear = DateTime.Today.Year;
		/// <summary>
		/// Monetary code id used for every value read; a blank CostColumn keeps the current one.
		/// </summary>
		private string reportMonetaryCodeId = "Request";
		/// <summary>
		/// Empty means no organisational filter; IsExecutingOrgaUnit and the application filter
		/// both read it.
		/// </summary>
		private AlfaReference orgaRef = AlfaReference.Empty;

	    public PROC_ServiceCostsReport()
	    {
	    }

	    [AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
	    public void OnGetData( AlfaPresentationDataSet anObject )
	    {
	      // The data set is cleared first, so every early return below leaves the view empty, and
	      // a thrown exception is reported through ErrorState.
	      try
	      {
					(( PageableDataSetBasedPO )anObject).DataSet = null;

					MonetaryManager monMgr = new MonetaryManager( base.Cntx );
					AlfaReference defCurr = base.Cntx.GetRefValue( anObject.ContextReference, "Currency" );
					// The context's currency is the target of the value conversion and supplies
					// the symbol shown in the header.
					monMgr.SetDefaultCurrency( defCurr );
					Currency currencyInfo = monMgr.DefaultCurrency;
	
					anObject.SetButtonCheckState( "ShowServiceApplication", bShowServiceApplication );
	
					string moa_classname = base.Cntx.GetClassName( anObject.BaseReference );

					string stateFilter = base.Cntx.GetStrValue( anObject.ContextReference, "ObjectState", false );
					orgaRef = base.Cntx.GetRefValue( anObject.ContextReference, "OrgaUnit" );
					// int.MinValue marks an unset year; the previous reportYear is kept then.
					int tmpYear = base.Cntx.GetIntValue( anObject.ContextReference, "StartYear" );
					if ( tmpYear != int.MinValue )
					{
						reportYear = tmpYear;
					}
					string reportMonetaryCodeId2 = base.Cntx.GetStrValue( anObject.ContextReference, "CostColumn" );

					if ( reportMonetaryCodeId2 != "" )
					{
						reportMonetaryCodeId = reportMonetaryCodeId2;
					}

					costTypeRefs = base.Cntx.GetRefArrayValue( anObject.ContextReference, "CostTypes" );
		
					// A Level that does not parse as an integer is ignored, and the previous
					// serviceLevel stays.
					string tmpStr = base.Cntx.GetStrValue( anObject.ContextReference, "Level" );
					try
					{
						serviceLevel = Int32.Parse( tmpStr );
					}
					catch {}

					// A base object that yields no row for these properties produces no report.
					AlfaDataSet dsTmpDummy = base.Cntx.GetDataSet( anObject.BaseReference, "LevelID,Name,ConsistsOf", "" );
					if ( dsTmpDummy.Count == 0 )
					{
						return;
					}

					// The number of BelongsTo ancestors numbers the tree roots. Example: with 1
					// and Level 3, roots are level 1, their children 2, and grandchildren 3 take
					// services; deeper nodes get no rows.
					ArrayList res = base.Cntx.GetAllObjectsRecursive( anObject.BaseReference, "BelongsTo" );
					int maxLevel = res.Count;
					if ( maxLevel > serviceLevel )
					{
						return;
					}

					// Without cost types there are no cost columns to fill.
					if ( costTypeRefs.Count == 0 )
					{
						return;
					}
					AlfaDataSet dsCostTypes = base.Cntx.GetDataSet( costTypeRefs, "Name", "Name" );
					AlfaStrArray costNames = dsCostTypes.GetColumnStrArray( "Name" );
					// Reordered to the name sort, so costTypeRefs[i] and column Cost{i} describe
					// the same cost type.
					costTypeRefs = dsCostTypes.GetRowsReferences();

					AlfaDataSet dsTmp = base.Cntx.CreateDataSet( "", "" );
					dsTmp.AddColumn( "LevelID", AlfaValueType.String );
					dsTmp.AddColumn( "LevelIDNum", AlfaValueType.String );
					dsTmp.AddColumn( "Name", AlfaValueType.String );
					dsTmp.AddColumn( "Type", AlfaValueType.String );
					dsTmp.AddColumn( "ProcCount", AlfaValueType.Integer );
					dsTmp.AddColumn( "CostCoverage", AlfaValueType.Real );
					dsTmp.AddColumn( "Cost", AlfaValueType.Real );
					for ( int i=0; i<costNames.Count; i++ )
					{
						dsTmp.AddColumn( "Cost" + i.ToString(), AlfaValueType.Real );
					}

					// provide column headers
					dsTmp.Info = new AlfaDataSetInfo();

					AlfaDataSetColInfo colInfo1 = dsTmp.Info.CreateColInfo( string.Format( SolTr.Translate( "Currency values in {0}" ), monMgr.DefaultCurrency.Symbol ), -1, 40 );
					colInfo1.Height = 1;
					colInfo1.CaptionAlignment = HorizontalAlignment.Left;

					AlfaDataSetColInfo colInfo2 = dsTmp.Info.CreateColInfo( "", -1 );

					// Header indexes follow the column order above: Level 0, LevelIDNum 1 gets no
					// header and is skipped by the bare increment, then Name 2, Type 3, ProcCount
					// 4, CostCoverage 5, Cost 6 and Cost{i} at 7+i.
					int index = 0;

					colInfo1.CreateColInfo( SolTr.Translate( "Level" ), index++, 10 );
					index++;
					colInfo1.CreateColInfo( SolTr.Translate( "Business Process/Business Service/Application" ), index++, 50 ).Height = 3;
					colInfo1.CreateColInfo( SolTr.Translate( "Type" ), index++, 10, HorizontalAlignment.Center );
					colInfo1.CreateColInfo( SolTr.Translate( "Number of Business Processes" ), index++, 10, HorizontalAlignment.Center );
					colInfo1.CreateColInfo( SolTr.Translate( "Cost Coverage %" ), index++, 12 );
					colInfo2.CreateColInfo( SolTr.Translate( "Total Costs" ), index++, 15 );
					for ( int i=0; i<costNames.Count; i++ )
					{
						colInfo2.CreateColInfo( costNames[i], index++, 15 );
					}

					// Create the tree with class references
					AlfaDataTree tree = new AlfaDataTree();
					// Only BusinessProcess nodes along ConsistsOf are read, with the fields copied
					// into each row plus ExecutingOrganizations for the organisational filter.
					tree.AddClassEntry( "BusinessProcess", "ConsistsOf", "LevelID,LevelIDNum,Name,ExecutingOrganizations" );
					base.Cntx.GetDataTree( anObject.BaseReference, tree );
					// Collects the services provided by processes at the service level, filled
					// during row creation.
					AlfaRefArray procRefs = new AlfaRefArray( 100 );

					dsTmp.IsTree = true;

					for ( int i=0; i<tree.Roots.Count; i++ )
					{
						AlfaDataTreeNode dtn = tree.Roots[i];

						CreateDataSetRowTree( dtn, dsTmp, maxLevel, procRefs );
					}

					dsTmp.SortColumns.Add( "LevelIDNum" );
					dsTmp.Sort(); // needed for hierarchical levels created before
					dsTmp.SortColumns.Clear();

					AlfaRefArray temp = procRefs;
					// Chain of loads: provided services give ConsumedServices, those give the
					// providing Object, and those, filtered by the Application class id, give the
					// applications.
					dsProcService = base.Cntx.GetDataSet( temp, "Name,ConsumedServices", "Name" );
					temp = dsProcService.GetColumnRefArray( "ConsumedServices" );
					dsAppService = base.Cntx.GetDataSet( temp, "Name,Caption,Object,CostCoverage,ProvidedServices.Object", "Name" );
					BusinessServiceManager.ReplaceNameWithCaption( base.Cntx, dsAppService, "Name", "Caption" );
					temp = dsAppService.GetColumnRefArray( "Object" );
					int appClassId = base.Cntx.GetClassId( "Application" );
					temp.RemoveIfClass( appClassId, false );

					dsApp = base.Cntx.GetDataSet( temp, "Name,Version,ObjectState", "Name,Version" );
					AlfaRefArray appRefs = dsApp.GetRowsReferences();

					// Rows are removed from the end so that indexes not yet visited stay valid.
					// Costs are still read for every application in appRefs, but only rows left in
					// dsApp receive them.
					if ( stateFilter != "" )
					{
						for ( int i=dsApp.Count-1; i>=0; i-- )
						{
							if ( dsApp.GetString( i, "ObjectState" ) != stateFilter )
							{
								dsApp.Rows.RemoveAt( i );
							}
						}
					}

					if ( !orgaRef.IsEmpty && appRefs.Count > 0 )
					{
						AlfaSql sqlCmd = new AlfaSql( "BusinessSupport", "Object" );
						// The result is used only for its Object column: an application stays only
						// if it appears there at least once.
						sqlCmd.Where = "( AND Object ContainsOR " + appRefs.ToSqlString() + " YObject Contains " + orgaRef.ToSqlString() + " )";
						AlfaDataSet dsTmpBS = base.Cntx.GetDataSet( sqlCmd );

						// Used as a set of the objects found by the query.
						Hashtable objWithOrgaHash = new Hashtable();
						for ( int i=0; i<dsTmpBS.Count; i++ )
						{
							AlfaReference tmpRef = dsTmpBS.GetReference( i, "Object" );
							if ( !tmpRef.IsEmpty && objWithOrgaHash[ tmpRef ] == null )
							{
								objWithOrgaHash.Add( tmpRef, tmpRef );
							}
						}

						for ( int i=dsApp.Count-1; i>=0; i-- )
						{
							AlfaReference appRef = dsApp[ i ].Reference;
							if ( objWithOrgaHash[ appRef ] == null )
							{
								dsApp.Rows.RemoveAt( i );
							}
						}
					}

					if ( appRefs.Count > 0 )
					{
						// Values are read for one year only, since start equals end, for the
						// chosen cost types and monetary code, and are then converted into the
						// default currency.
						monMgr.Objects.Set( appRefs );
						monMgr.StartYear = reportYear;
						monMgr.EndYear = reportYear;
						monMgr.MonetaryTypes.Set( costTypeRefs );
						monMgr.MonetaryCodeIds.Add( reportMonetaryCodeId );
						AlfaDataSet monDs = monMgr.ReadValues();
			
						monMgr.ConvertValuesToCurrency( monDs, monMgr.DefaultCurrency.Reference );
						MonetaryValueHash monVh = new MonetaryValueHash( monDs );
						monVh.Fill();

						// Every remaining application row shares the same hash;
						// GetProcessServiceCosts treats a missing Tag as no costs.
						for ( int i=0; i<dsApp.Count; i++ )
						{
							dsApp[i].Tag = monVh;
						}
					}

					// GetServiceCosts recurses into subrows, adds business service and application
					// rows under leaf process rows, and writes the rolled-up sums.
					for ( int i=0; i<dsTmp.Count; i++ )
					{
						GetServiceCosts( dsTmp[ i ], dsTmp );
					}

					for ( int i=0; i<dsTmp.Count; i++ )
					{
						dsTmp.ExpandRow( i );
					}

					dsTmp.Info.TreeLevel = dsTmp.EnumerateLevels() + 1;

					// Rows start collapsed; service rows are then expanded or collapsed following
					// the toggle.
					dsTmp.CollapseAllRows();

					UpdateServiceApplicationView( dsTmp );

					( ( PageableDataSetBasedPO )anObject ).DataSet = dsTmp;
	      }
	      catch ( Exception ex )
	      {
					anObject.ErrorState.Set( ex, AppError.Error );
	      }
	    }

	    [AlfaMethod( "PresentationObjectHandler", "OnExecuteAction" )]
	    public void OnExecuteAction( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo )
	    {
	      try
	      {
					// Only this action is handled; it flips the field, and OnGetData applies it
					// the next time it builds the data set.
					if ( anInfo.Name == "ShowServiceApplication" )
					{
						bShowServiceApplication = !bShowServiceApplication;
					}
	      }
	      catch ( Exception ex )
	      {
					anObject.ErrorState.Set( ex, AppError.Error );
	      }
	    }

			/// <summary>
			/// Finds BusinessService rows by the class id of their reference and expands or
			/// collapses them according to bShowServiceApplication.
			/// </summary>
			private void UpdateServiceApplicationView( AlfaDataSet ds )
			{
				int busiServiceClassId = base.Cntx.GetClassId( "BusinessService" );

				for ( int i=0; i<ds.Count; i++ )
				{
					if ( ds[ i ].Reference.ClassId == busiServiceClassId )
					{
						if ( bShowServiceApplication )
						{
							ds.ExpandRow( i );
						}
						else
						{
							ds.CollapseRow( i );
						}
					}
				}
			}

			/// <summary>
			/// True when no organisational unit is selected or when the node's
			/// ExecutingOrganizations contain it.
			/// </summary>
			private bool IsExecutingOrgaUnit( AlfaDataTreeNode aNode )
			{
				AlfaRefArray execOrgas = aNode.GetRefArray( "ExecutingOrganizations" );
				if ( !orgaRef.IsEmpty && !execOrgas.Contains( orgaRef ) )
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Root variant: adds a top-level row, while the overload below adds subrows. At the
			/// service level, a node failing the organisational filter gets no row, and a passing
			/// node stores its provided service references in its Tag for GetProcessServiceCosts.
			/// Deeper nodes are never visited, so service-level rows stay leaves until costs add
			/// rows under them.
			/// </summary>
			private void CreateDataSetRowTree( AlfaDataTreeNode aNode, AlfaDataSet dsTmp, int iLevel, AlfaRefArray procServices )
			{
				if ( iLevel == serviceLevel )
				{
					if ( !IsExecutingOrgaUnit( aNode ) )
					{
						return;
					}

					AlfaDataSet dsSvc = BusinessServiceManager.GetObjectProvidedServices( base.Cntx, aNode.Reference );
					if ( !AlfaDataSet.IsNullOrEmpty( dsSvc ) )
					{
						AlfaRefArray svcRefs = dsSvc.GetRowsReferences();
						procServices.Adjoin( svcRefs );
						aNode.Tag = svcRefs;
					}
				}

				AlfaDataSetRow newRow = dsTmp.AddEmptyRow();
				newRow.Reference = aNode.Reference;
				dsTmp.SetValue( newRow, "LevelID", aNode.GetString( "LevelID" ) );
				dsTmp.SetValue( newRow, "LevelIDNum", aNode.GetString( "LevelIDNum" ) );
				dsTmp.SetValue( newRow, "Name", aNode.GetString( "Name" ) );
				dsTmp.SetValue( newRow, "Type", "BP" );
				newRow.Tag = aNode;

				if ( iLevel < serviceLevel && aNode.Nodes.Count > 0 )
				{
					for ( int j=0; j<aNode.Nodes.Count; j++ )
					{
						AlfaDataTreeNode subNode = aNode.Nodes[ j ];
						CreateDataSetRowTree( subNode, newRow, dsTmp, iLevel + 1, procServices );
					}
				}
			}

			/// <summary>
			/// Same steps as the root variant, but the row is created under aParentRow.
			/// </summary>
			private void CreateDataSetRowTree( AlfaDataTreeNode aNode, AlfaDataSetRow aParentRow, AlfaDataSet dsTmp, int iLevel, AlfaRefArray procServices )
			{
				if ( iLevel == serviceLevel )
				{
					if ( !IsExecutingOrgaUnit( aNode ) )
					{
						return;
					}

					AlfaDataSet dsSvc = BusinessServiceManager.GetObjectProvidedServices( base.Cntx, aNode.Reference );
					if ( !AlfaDataSet.IsNullOrEmpty( dsSvc ) )
					{
						AlfaRefArray svcRefs = dsSvc.GetRowsReferences();
						procServices.Adjoin( svcRefs );
						aNode.Tag = svcRefs;
					}
				}

				AlfaDataSetRow newRow = aParentRow.CreateSubRow();
				newRow.Reference = aNode.Reference;
				dsTmp.SetValue( newRow, "LevelID", aNode.GetString( "LevelID" ) );
				dsTmp.SetValue( newRow, "LevelIDNum", aNode.GetString( "LevelIDNum" ) );
				dsTmp.SetValue( newRow, "Name", aNode.GetString( "Name" ) );
				dsTmp.SetValue( newRow, "Type", "BP" );
				newRow.Tag = aNode;

				if ( iLevel < serviceLevel && aNode.Nodes.Count > 0 )
				{
					for ( int j=0; j<aNode.Nodes.Count; j++ )
					{
						AlfaDataTreeNode subNode = aNode.Nodes[ j ];
						CreateDataSetRowTree( subNode, newRow, dsTmp, iLevel + 1, procServices );
					}
				}
			}

			/// <summary>
			/// Returns one value per cost type. A row without subrows is a process leaf whose
			/// service costs are computed; otherwise child results are summed, skipping
			/// double.MinValue. Zero or unset values leave cells empty. Example: children [100, 0]
			/// and [50, 20] give [150, 20], Cost 170, Cost0 150, Cost1 20.
			/// </summary>
			private AlfaRealArray GetServiceCosts( AlfaDataSetRow aRow, AlfaDataSet dsTmp )
			{
				AlfaRealArray res = new AlfaRealArray();

				if ( aRow.Rows == null || aRow.Rows.Count == 0 )
				{
					res = GetProcessServiceCosts( aRow, dsTmp );
				}
				else
				{
					for ( int i=0; i<costTypeRefs.Count; i++ )
					{
						res.Add( 0 );
					}

					for ( int i=0; i<aRow.Rows.Count; i++ )
					{
						AlfaRealArray raTmp = GetServiceCosts( aRow.Rows[i], dsTmp );

						for ( int j=0; j<raTmp.Count; j++ )
						{
							double tmp = raTmp[ j ];
							if ( tmp != double.MinValue )
							{
								res[ j ] += tmp;
							}
						}
					}
				}
				double sum = res.Sum();
				if ( sum != 0 && sum != double.MinValue )
				{
					dsTmp.SetValue( aRow, "Cost", sum );
				}

				for ( int i=0; i<res.Count; i++ )
				{
					double tmp = res[ i ];

					if ( tmp != 0 && tmp != double.MinValue )
					{
						dsTmp.SetValue( aRow, "Cost" + i.ToString(), tmp );
					}
				}

				return res;
			}

			/// <summary>
			/// Follows the process's provided services to the services they consume and the
			/// applications behind them. For each application with a cost hash it adds a BS row
			/// with an APP subrow; unmatched references at any step are skipped. The APP row shows
			/// full costs, while the BS row and the returned totals get only the covered share.
			/// </summary>
			private AlfaRealArray GetProcessServiceCosts( AlfaDataSetRow aProcRow, AlfaDataSet dsTmp )
			{
				AlfaDataTreeNode dtn = ( AlfaDataTreeNode )aProcRow.Tag;

				AlfaRealArray res = new AlfaRealArray();
				for ( int i=0; i<costTypeRefs.Count; i++ )
				{
					res.Add( 0 );
				}

				// A process that got no services keeps zero costs.
				if ( dtn.Tag == null )
				{
					return res;
				}

				AlfaRefArray services = ( AlfaRefArray )dtn.Tag;
				if ( services.Count == 0 )
				{
					return res;
				}

				for ( int s=0; s<services.Count; s++ )
				{
					int idxServ = dsProcService.Rows.IndexOf( services[ s ] );

					if ( idxServ != -1 )
					{
						AlfaRefArray appServices = dsProcService.GetRefArray( idxServ, "ConsumedServices" );

						if ( appServices.Count == 0 )
						{
							continue;
						}

						for ( int serv=0; serv<appServices.Count; serv++ )
						{
							int idxAppServ = dsAppService.Rows.IndexOf( appServices[ serv ] );

							if ( idxAppServ != -1 )
							{
								AlfaReference appServRef = dsAppService.GetReference( idxAppServ, "Object" );

								int idxApp = dsApp.Rows.IndexOf( appServRef );

								if ( idxApp != -1 )
								{
									MonetaryValueHash monVh = (MonetaryValueHash) dsApp[ idxApp ].Tag;

									if ( monVh != null )
									{
										AlfaDataSetRow newRow = aProcRow.CreateSubRow();
										newRow.Reference = dsAppService[ idxAppServ ].Reference;
										dsTmp.SetValue( newRow, "Name", dsAppService.GetString( idxAppServ, "Name" ) );
										dsTmp.SetValue( newRow, "Type", "BS" );

										AlfaDataSetRow newSubRow = newRow.CreateSubRow();
										newSubRow.Reference = dsApp[ idxApp ].Reference;
										dsTmp.SetValue( newSubRow, "Name", dsApp.GetCombinedString( idxApp, "Name,Version", " ", true ) );
										dsTmp.SetValue( newSubRow, "Type", "APP" );

										// Counts distinct providing objects; zero is counted as
										// one, so the division below is never by zero.
										AlfaRefArray procList = dsAppService.GetRefArray( idxAppServ, "ProvidedServices.Object" );
										procList.RemoveDuplications();
										double procCount = procList.Count;
										if ( procCount == 0 )
										{
											procCount = 1;
										}

										// An unset coverage counts as 0; then the BS row shows no
										// costs and nothing is added to the totals.
										double cov = dsAppService.GetReal( idxAppServ, "CostCoverage" );
										if ( cov == double.MinValue )
										{
											cov = 0;
										}

										dsTmp.SetValue( newRow, "ProcCount", procCount );

										if ( cov != 0 )
										{
											dsTmp.SetValue( newRow, "CostCoverage", cov );
										}

										double val = 0;

										for ( int j=0; j<costTypeRefs.Count; j++ )
										{
											// Values are keyed by the providing object, the code
											// id, the year and the cost type.
											double valTmp = monVh.GetValue( appServRef, reportMonetaryCodeId, reportYear, costTypeRefs[ j ] );

											if ( valTmp != double.MinValue && valTmp != 0 )
											{
												dsTmp.SetValue( newSubRow, "Cost" + j.ToString(), valTmp );
												val += valTmp;

												if ( cov != 0 )
												{
													// Example: 12000 with 50% coverage and 3 processes
													// gives 12000 * 50 / 100 / 3 = 2000.
													double valCoverage = valTmp * cov / 100 / procCount;
													dsTmp.SetValue( newRow, "Cost" + j.ToString(), valCoverage );
													res[ j ] += valCoverage;
												}
											}
										}

										if ( val != double.MinValue && val != 0 )
										{
											dsTmp.SetValue( newSubRow, "Cost", val );

											if ( cov != 0 )
											{
												double val2 = val * cov / 100 / procCount;
												dsTmp.SetValue( newRow, "Cost", val2 );
											}
										}
									}
								}
							}
						}
					}
				}

				return res;
			}
	}
}
