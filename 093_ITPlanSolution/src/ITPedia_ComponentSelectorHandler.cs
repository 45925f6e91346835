/*
 * Imports records from ITPedia through ADIF import schemes into temporary database tables and
 * shows them in a grid for the user to pick components. On entering the view the handler finds the
 * primary and lifecycle import entries for the selected fetch endpoint, labels up to five filter
 * edit controls, and opens an in-memory transaction. A button click builds a query filter from the
 * edit controls and runs the primary import, then runs the lifecycle import filtered by the key
 * values the primary import just wrote. The presentation data call reads the two temp tables,
 * joined on the lifecycle key column, into the grid. On a confirmed exit the selected rows go to
 * the ITPedia manager, the new references reach the activating presentation object, and the
 * transaction is ended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass( "EditorHandler" )]
    public class ITPedia_ComponentSelectorHandler : AlfaExecutable
    {
        #region CONSTANTS

        private const string _sCurSrcSel = "CurSrcSel";

        /// <summary>
        /// Presentation control whose dataset holds the rows the user selected; OnExitView reads
        /// its SelectedIndexes.
        /// </summary>
        private const string _presControl = "prtAvailableComponents";

        /// <summary>
        /// A matching scheme whose name contains this text, ignoring case, is the lifecycle scheme;
        /// every other matching scheme is treated as the primary one.
        /// </summary>
        private const string _LifeCycleEntry = "LifeCycle";

        /// <summary>
        /// Radio group of fetch endpoints; its first selected index is used as an index into the
        /// items of the fetch type enum.
        /// </summary>
        private const string _ctrlName_rdoImportSource = "rdbGrpSelectEndPoints";

        /// <summary>
        /// Enum that fills the endpoint radio group and supplies the native value searched for
        /// within scheme names.
        /// </summary>
        private const string _Enum_ITPediaFetchType = "ITPediaFetchTypes";

        /// <summary>
        /// Schemes whose names contain this text are skipped when searching (case-sensitive match).
        /// </summary>
        private const string _ExportSchemes = "_Export";

        #endregion
        #region VARIABLES

        /// <summary>
        /// Scheme names run by OnFilterClick, set in SelectADIFSchemes only when at least one
        /// scheme matches the endpoint.
        /// </summary>
        private string _srcSchemeName = string.Empty;
        private string _srcSchemeLifecycleName = string.Empty;

        /// <summary>
        /// Filter edit controls bound by PrepareFilterControls; each tag holds
        /// "filterName,dataType", which ReadFilterValues splits again.
        /// </summary>
        private AlfaControl _ctrlFilter1 = null;
        private AlfaControl _ctrlFilter2 = null;
        private AlfaControl _ctrlFilter3 = null;
        private AlfaControl _ctrlFilter4 = null;
        private AlfaControl _ctrlFilter5 = null;

        /// <summary>
        /// Active entries that define a temp table; if several qualify, the last one found wins.
        /// </summary>
        private ADIF_ImportEntry _anPrimaryEntry = null;
        private ADIF_ImportEntry _anLifeCycleEntry = null;
        /// <summary>
        /// DB names of key attributes, rebuilt on each grid fetch because ConstructViewDataTable
        /// only appends.
        /// </summary>
        private List<string> _lstKeyColumns = new List<string>();

        /// <summary>
        /// Created anew on each OnEnterView; holds the class mapping, the lifecycle key column and
        /// the IDs of created objects.
        /// </summary>
        private ITPediaManager _aITPediaMgr = null;
        string _sClassName = string.Empty;

        /// <summary>
        /// Makes the first presentation fetch after entering the view return nothing, so the grid
        /// stays empty until later fetches read the temp tables.
        /// </summary>
        private bool _bInitialLoad = true;

        #endregion

        #region CONSTRUCTOR 

        public ITPedia_ComponentSelectorHandler()
        {

        }

        #endregion

        #region HANDLER METHODS

        [AlfaMethod( "EditorHandler", "OnEnterView" )]
        public void OnEnterView( IAlfaView aView )
        {
            try
            {
                _sClassName = Cntx.GetClassName( aView.BaseReference );

                _aITPediaMgr = new ITPediaManager( Cntx );

                SelectADIFSchemes( aView );

                // With no primary entry, the filter controls are not bound and no transaction is
                // started.
                if (_anPrimaryEntry == null)
                    return;

                PrepareFilterControls( aView );
                // Ended in the finally block of OnExitView, with the dialog result deciding its
                // outcome.
                Cntx.ModelSource.StartInMemoryTransaction( true );
                _bInitialLoad = true;
            }
            catch (Exception exp)
            {
                LogHelper.WriteError( LogSubjects.Settings, exp.Message, exp );
            }
        }


        [AlfaMethod( "EditorHandler", "OnGetControlData" )]
        public virtual void GetEndPointFetchType( IAlfaView aView, IAlfaControl aCtrl )
        {
            AlfaDataSet anCurDst = Cntx.CreateEnumDataSet(_Enum_ITPediaFetchType, false, false );
            // Preselects the first endpoint; GetSelectedFetchEndPoint also falls back to index 0
            // when nothing is selected.
            anCurDst.Select( 0, true );
            aCtrl.DataSet = anCurDst;
        }

        [AlfaMethod( "EditorHandler", "OnGetPresentationData" )]
        public void OnGetSourceObjects( AlfaPresentationDataSet anObject )
        {
            if (_anPrimaryEntry == null || string.IsNullOrWhiteSpace( _anPrimaryEntry.TempDBTable ))
                return;

            // The flag is cleared here, so every later call goes on to query the temp tables.
            if (_bInitialLoad)
            {
                _bInitialLoad = false;
                return;
            }

            ITPediaClassMapping anClassMapping = _aITPediaMgr.aClassMapping;

            try
            {
                AlfaDataSet anDtSet = Cntx.CreateDataSet();
                Dictionary<int,string> dtDBColumns = new Dictionary<int, string>();
                int iColDx = 0;

                _lstKeyColumns = new List<string>();

                anDtSet.Info = new AlfaDataSetInfo();
                anDtSet.Info.ShowRowNumbers = true;
                anDtSet.Info.PersistClientSideState = false;

                // Primary columns come first and lifecycle columns continue the same index; with 3
                // usable primary attributes and 2 lifecycle ones the indexes are 0–2 and 3–4.
                ConstructViewDataTable( anDtSet, _anPrimaryEntry, anClassMapping, ref iColDx, ref dtDBColumns );

                string psSql = $"SELECT * FROM {_anPrimaryEntry.TempDBTable}";

                // The join is used only when a lifecycle key column is known and the lifecycle
                // entry has a temp table; otherwise only the primary table is read.
                if (!string.IsNullOrWhiteSpace( _aITPediaMgr.sLifeCycleKeyCol ) && 
                    !string.IsNullOrWhiteSpace( _anLifeCycleEntry.TempDBTable ))
                {
                    ConstructViewDataTable( anDtSet, _anLifeCycleEntry, anClassMapping, ref iColDx, ref dtDBColumns );

                    string psLifeCycleKeyCol = _aITPediaMgr.sLifeCycleKeyCol;

                    // An implicit inner join, so primary rows with no matching lifecycle row do
                    // not appear in the grid.
                    psSql = $"SELECT * FROM {_anPrimaryEntry.TempDBTable} anPrimary, {_anLifeCycleEntry.TempDBTable} anLifeCycle where anPrimary.{psLifeCycleKeyCol} = anLifeCycle.{psLifeCycleKeyCol}";
                    LogHelper.WriteDebug( LogSubjects.Settings, "Fetching ITPedia data from temp tables using : " + psSql );
                }

                AlfaDataSet anITPediaDst = Cntx.ModelSource.GetDataSetSql( psSql );

                // An empty result leaves the presentation dataset unchanged.
                if (anITPediaDst == null || anITPediaDst.Rows == null || !anITPediaDst.Rows.Any())
                    return;

                for (int iRowDx = 0; iRowDx < anITPediaDst.Rows.Count; iRowDx++)
                {
                    AlfaDataSetRow anRow = anDtSet.AddEmptyRow();
                    // Each grid row gets the reference of a new temporary instance.
                    anRow.Reference = Cntx.CreateTmpInstance( "CntxDummy" ).Reference;

                    foreach (KeyValuePair<int, string> anColKeyPar in dtDBColumns)
                    {
                        // Each value is looked up in the result by the attribute's DB column name
                        // and written to the grid column index stored with it.
                        AlfaValue anCurVal = anITPediaDst.GetValue( iRowDx, anColKeyPar.Value );
                        anRow.Values[anColKeyPar.Key].Set( anCurVal );
                    }
                }

                anObject.DataSet = anDtSet;
            }
            catch ( Exception exp )
            {
                LogHelper.WriteError( LogSubjects.Settings, exp.Message, exp );
                // The exception is also put on the view's error state, not only logged.
                anObject.View.ErrorState.Set( exp );
            }
        }

        [AlfaMethod( "EditorHandler", "OnButtonClick" )]
        public virtual void OnFilterClick( IAlfaView aView, IAlfaControl aCtrl )
        {
            ADIF_SchemeManager aSchemeManager = new ADIF_SchemeManager( Cntx.ModelSource );

            ADIF_Arguments args = new ADIF_Arguments();

            // Nothing is imported when no primary entry was found for the endpoint.
            if (_anPrimaryEntry == null)
                return;

            string sFilterValues = ReadFilterValues();

            // Row limit read from configuration; only the primary import gets it.
            args.UserArgs.Add("$top", _aITPediaMgr.GetMaxRecordCountFromConfig().ToString());

            if (!string.IsNullOrWhiteSpace( sFilterValues ))
            {
                LogHelper.WriteInfo( LogSubjects.Settings, "Filter value to send to ITPedia : " + sFilterValues );
                args.UserArgs.Add( "$filter", sFilterValues );
            }

            // The import runs synchronously, so the primary temp table is filled before the
            // lifecycle filter reads it below.
            ExecuteAIDFImport( aSchemeManager, _srcSchemeName, args );

            // read the component's life cycle key column information
            _aITPediaMgr.ReadClassMappingByName( _sClassName );

            string psClSchemeKeyCol = _aITPediaMgr.sLifeCycleKeyCol;

            // Read the life cycle scheme for filter and execute sequentially
            args = new ADIF_Arguments();

            // Built from the key values just written to the primary temp table, so the lifecycle
            // import fetches only records for those components.
            sFilterValues = ReadLifeCylecFilterValues();

            if (!string.IsNullOrWhiteSpace( sFilterValues ))
            {
                LogHelper.WriteInfo( LogSubjects.Settings, "Filter value to send to ITPedia : " + sFilterValues );
                args.UserArgs.Add( "$filter", sFilterValues );
            }

            ExecuteAIDFImport( aSchemeManager, _srcSchemeLifecycleName, args );
        }

        [AlfaMethod( "EditorHandler", "OnButtonClick" )]
        public virtual void OnFetchTypeSelect( IAlfaView aView, IAlfaControl aCtrl )
        {
            // Schemes must be chosen first because the filter captions and tags come from the new
            // primary entry's attributes.
            SelectADIFSchemes( aView );
            PrepareFilterControls( aView );
        }

        /// <summary>
        /// On Exit handler for the view 
        /// </summary>
        [AlfaMethod( "EditorHandler", "OnExitView" )]
        public void OnExitView( IAlfaView aView, bool bRes )
        {
            // On cancel the method returns before the try, so the finally block does not run here.
            if (!bRes)
            {
                return;
            }

            try
            {
                AlfaDataSet anDatst = aView.GetControlDataSet( _presControl );
                // With no selection the method returns inside the try, so the finally block still
                // deletes the base instance and ends the transaction with bRes true.
                if (anDatst == null || anDatst.SelectedIndexes == null || anDatst.SelectedIndexes.Count == 0)
                    return;

                _aITPediaMgr.ProcessSelectedItems( anDatst, _sClassName, _anPrimaryEntry, _anLifeCycleEntry );

                if ( _aITPediaMgr.dtProdAlfaObj_IDs != null && _aITPediaMgr.dtProdAlfaObj_IDs.Any() )
                {
                    // New references are added only when the view was opened from a presentation
                    // object.
                    if ( aView.Activator is AlfaPresentationObject aPO )
                    {
                        // The keys of the created-ID dictionary are the references of the new
                        // components.
                        var dtDictionaryKeys = _aITPediaMgr.dtProdAlfaObj_IDs.Keys;

                        AlfaRefArray anComponentRefs = new AlfaRefArray();
                        anComponentRefs.AddRange( dtDictionaryKeys );

                        aPO.NewReferences.AddRange(anComponentRefs);

                        CreateLocalComponentsUponComponentCreation( aView, anComponentRefs );
                    }    
                }

                return;
            }
            catch (Exception exp)
            {
                LogHelper.WriteError( LogSubjects.Settings, exp.Message, exp );
                // Makes the finally block end the transaction with a false result.
                bRes = false;
            }
            finally
            {
                // Runs on every path that enters the try, after success, early return or
                // exception.
                Cntx.DeleteInstance( aView.BaseReference );
                Cntx.ModelSource.EndInMemoryTransaction( bRes, false );
            }
            

            return;
        }
        #endregion
        #region METHODS

        private void CreateLocalComponentsUponComponentCreation(IAlfaView aView, AlfaRefArray anComponentRefs)
        {
            // Local copies are made only when the activator's base reference differs from the
            // view's own.
            if (aView.BaseReference.Equals(aView.Activator.BaseReference)) return; // View => Component (Local Component)
            // Other wise Component => Chassis (New)

            var aComponentMgr = SolutionFactory.CreateComponentManager( Cntx );
            aComponentMgr.CreateLocalComponentAsCopyFromComponent( aView.Activator.BaseReference, anComponentRefs );
        }

        private void SelectADIFSchemes(IAlfaView aView)
        {
            // Both entries are cleared first, so they stay null when no scheme matches the
            // endpoint.
            _anPrimaryEntry = _anLifeCycleEntry = null;

            // Read all schemes
            ADIF_SchemeArray aArrSchemes = ADIF_SchemeManager.ReadFromDatabase( Cntx );
            string sCurSrcName = GetSelectedFetchEndPoint( aView );
            List<ADIF_Scheme> lstFoundSchemes = new List<ADIF_Scheme>();

            // Search for the source schemes
            foreach ( ADIF_Scheme anCurScheme in aArrSchemes )
            {
                // Matching is by substring of the endpoint's native value and is case-sensitive.
                if ( anCurScheme.Name.Contains( sCurSrcName ) && !anCurScheme.Name.Contains( _ExportSchemes ) )
                {
                    lstFoundSchemes.Add( anCurScheme );
                }
            }

            // Without a match the scheme names keep their earlier values and the lifecycle key
            // column is not read again.
            if (!lstFoundSchemes.Any())
                return;

            _srcSchemeName = string.Empty;
            _srcSchemeLifecycleName = string.Empty;

            // Get the entries which are active and define temp db tables
            lstFoundSchemes.ForEach( anFoundScheme =>
            {
                bool bIsPrimary = false;

                if ( !anFoundScheme.Name.Contains( _LifeCycleEntry, StringComparison.OrdinalIgnoreCase ) )
                {
                    _srcSchemeName = anFoundScheme.Name;
                    bIsPrimary = true;
                }
                else
                {
                    _srcSchemeLifecycleName = anFoundScheme.Name;
                }

                // The cast assumes every matching scheme is an import scheme.
                ADIF_ImportEntryArray aArrEnts = ((ADIF_ImportScheme) anFoundScheme).GetAllEntries();

                for (int iI = 0; iI < aArrEnts.Count; iI++)
                {
                    // Only active entries with a temp table qualify; a later qualifying entry
                    // replaces an earlier one, across schemes too.
                    if (aArrEnts[iI].IsActive && !string.IsNullOrWhiteSpace( aArrEnts[iI].TempDBTable ))
                    {
                        if ( bIsPrimary )
                            _anPrimaryEntry = aArrEnts[iI];
                        else
                            _anLifeCycleEntry = aArrEnts[iI];
                    }
                }
            } );

            // Passes both entries, either of which may still be null, so the manager can work out
            // the key column that links them.
            _aITPediaMgr.ReadLifeCycleKeyColumn( _anPrimaryEntry, _anLifeCycleEntry );
        }

        private string GetSelectedFetchEndPoint(IAlfaView aView)
        {
            AlfaControl aRdoSrc = (AlfaControl) aView.FindControl( _ctrlName_rdoImportSource );
            // Falls back to the first item when the radio group has no selection.
            int iSelSrcDx = aRdoSrc.DataSet.SelectedIndexes.Count > 0 ? aRdoSrc.DataSet.SelectedIndexes[0] : 0;

            // Relies on the radio items following the enum's item order, as GetEndPointFetchType
            // fills the group from the same enum.
            return Cntx.ModelSource.EnumManager.FindEnum( _Enum_ITPediaFetchType ).Items[iSelSrcDx].NativeValue;
        }

        private void ExecuteAIDFImport( ADIF_SchemeManager manager, string srcSchemeName, ADIF_Arguments args )
        {
            ADIF_Button button = new ADIF_Button();
            button.Type = "Import";
            button.Scheme = srcSchemeName;
            button.Verbose = true;
            button.WithoutCommit = false;
            // Synchronous execution is what lets OnFilterClick read the primary temp table right
            // after this call.
            button.Synchron = true;

            string sRetMsg = manager.RunImportWithoutFile( button, args );

            // The import's return message is only logged; nothing is raised to the caller.
            if (!string.IsNullOrWhiteSpace( sRetMsg ))
            {
                LogHelper.WriteInfo( LogSubjects.Settings, srcSchemeName + " - " + sRetMsg );
            }
        }

        private void ConstructViewDataTable( AlfaDataSet anDatast, ADIF_ImportEntry anCurEntry, ITPediaClassMapping anClassMapping,
            ref int iColDx, ref Dictionary<int, string> dtDBColumns )
        {
            foreach (ADIF_Attribute anAttrib in anCurEntry.Attributes)
            {
                AlfaValueType anValTyp;

                // Attributes whose data type name does not parse as a TorlafenValueType get no
                // column and no index, and they are left out of the query mapping.
                if (Enum.TryParse( anAttrib.DataType.ToString(), out AlfaValueType objValType ))
                {
                    anValTyp = objValType;

                    // The grid shows the property name when one is set, else the attribute's
                    // column name.
                    string sVisibleColName = (string.IsNullOrWhiteSpace(anAttrib.PropertyName )) ? anAttrib.Column : anAttrib.PropertyName;

                    anDatast.AddColumn( sVisibleColName, anValTyp, false );

                    AlfaDataSetColInfo anColInfo = anDatast.Info.CreateColInfo( sVisibleColName, iColDx );

                    // Add the column to list for searching when querying
                    dtDBColumns.Add( iColDx, anAttrib.DBColumn );

                    if ( anAttrib.IsKey )
                    {
                        _lstKeyColumns.Add( anAttrib.DBColumn );
                    }

                    // A column is visible only when the class mapping has an attribute whose
                    // ItpAttr equals the DB column (ignoring case) and that attribute has ShowInUI
                    // set.
                    ITPediaAttributeMapping? anFoundAttrib = anClassMapping.Attributes.Find( item => string.Equals( item.ItpAttr, anAttrib.DBColumn, StringComparison.OrdinalIgnoreCase ) );
                    anColInfo.IsVisible = (anFoundAttrib != null && anFoundAttrib.ShowInUI) ? true : false;
                    
                    iColDx += 1;
                }
            }
        }

        private void PrepareFilterControls( IAlfaView aView )
        {
            _ctrlFilter1 = (AlfaControl) aView.FindControl( "edtFilter1" );
            _ctrlFilter2 = (AlfaControl) aView.FindControl( "edtFilter2" );
            _ctrlFilter3 = (AlfaControl) aView.FindControl( "edtFilter3" );
            _ctrlFilter4 = (AlfaControl) aView.FindControl( "edtFilter4" );
            _ctrlFilter5 = (AlfaControl) aView.FindControl( "edtFilter5" );

            // Get the filter names
            List<ITPediaFilterObject> filtersList = _aITPediaMgr.GetFilterControlDetails( _sClassName );

            // Assign the Attribute Label values
            foreach ( ITPediaFilterObject itFilter in filtersList )
            {
                // Only attributes of the primary entry are matched, by DB column name, ignoring
                // case.
                foreach (ADIF_Attribute anAttrib in _anPrimaryEntry.Attributes)
                {
                    if (!string.Equals( anAttrib.DBColumn, itFilter.FilterName, StringComparison.OrdinalIgnoreCase ))
                        continue;

                    string sVisibleColName = (string.IsNullOrWhiteSpace( anAttrib.PropertyName )) ? anAttrib.Column : anAttrib.PropertyName;
                    // For example, filter "Vendor" on a String attribute gives the tag
                    // "Vendor,String".
                    string sFilterCtrlTagValue = $"{itFilter.FilterName},{anAttrib.DataType}";

                    // Orders outside 1 to 5 are ignored, and controls with no matching filter keep
                    // their earlier caption and tag.
                    switch ( itFilter.FilterOrder )
                    {
                        case 1:
                            _ctrlFilter1.Caption = sVisibleColName;
                            _ctrlFilter1.tag = sFilterCtrlTagValue;
                            break;
                        case 2:
                            _ctrlFilter2.Caption = sVisibleColName;
                            _ctrlFilter2.tag = sFilterCtrlTagValue;
                            break;
                        case 3:
                            _ctrlFilter3.Caption = sVisibleColName;
                            _ctrlFilter3.tag = sFilterCtrlTagValue;
                            break;
                        case 4:
                            _ctrlFilter4.Caption = sVisibleColName;
                            _ctrlFilter4.tag = sFilterCtrlTagValue;
                            break;
                        case 5:
                            _ctrlFilter5.Caption = sVisibleColName;
                            _ctrlFilter5.tag = sFilterCtrlTagValue;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private string ReadFilterValues()
        {
            string sReturn = string.Empty;
            Dictionary<string, string> dtFilterCtrlData = new Dictionary<string, string>();

            // Only controls that were bound and hold non-blank text contribute; the tag becomes
            // the dictionary key.
            if ( _ctrlFilter1 != null && !string.IsNullOrWhiteSpace( _ctrlFilter1.Data ))
            {
                // Dictionary.Add throws if two filled controls carry the same tag.
                dtFilterCtrlData.Add( (string)_ctrlFilter1.tag, _ctrlFilter1.Data );
            }

            if (_ctrlFilter2 != null && !string.IsNullOrWhiteSpace( _ctrlFilter2.Data ))
            {
                dtFilterCtrlData.Add( (string)_ctrlFilter2.tag, _ctrlFilter2.Data );
            }

            if (_ctrlFilter3 != null && !string.IsNullOrWhiteSpace( _ctrlFilter3.Data ))
            {
                dtFilterCtrlData.Add( (string)_ctrlFilter3.tag, _ctrlFilter3.Data );
            }

            if (_ctrlFilter4 != null && !string.IsNullOrWhiteSpace( _ctrlFilter4.Data ))
            {
                dtFilterCtrlData.Add( (string)_ctrlFilter4.tag, _ctrlFilter4.Data );
            }

            if (_ctrlFilter5 != null && !string.IsNullOrWhiteSpace( _ctrlFilter5.Data ))
            {
                dtFilterCtrlData.Add( (string)_ctrlFilter5.tag, _ctrlFilter5.Data );
            }

            if (!dtFilterCtrlData.Any())
            {
                return sReturn;
            }

            // Both branches build the same clause form; one entry gives a single clause, several
            // are joined with " and ".
            if (dtFilterCtrlData.Count == 1)
            {
                List<string> lstTagValues = dtFilterCtrlData.Keys.First().Split( "," ).ToList();
                string sCol = lstTagValues.First();
                string sVal = dtFilterCtrlData[dtFilterCtrlData.Keys.First()];

                // For a non-Integer type with tag "Name,String" and text O'Neil this gives
                // contains(Name%2C'O''Neil'); for tag "Year,Integer" and text 5 it gives Year eq
                // 5.
                string sFilterVal = (!string.Equals( lstTagValues.Last().Trim(), "Integer", StringComparison.OrdinalIgnoreCase )) ?
                                        $"contains({sCol}%2C'{sVal.Replace( "'", "''" )}')" : $"{sCol} eq {sVal}";

                sReturn = sFilterVal;
            }
            else
            {
                List<string> lstFilterValues = new List<string>();

                foreach (KeyValuePair<string, string> aCurColDataPar in dtFilterCtrlData)
                {
                    List<string> lstTagValues = aCurColDataPar.Key.Split( "," ).ToList();
                    string sCol = lstTagValues.First();
                    string sVal = aCurColDataPar.Value;

                    string sFilterVal = (!string.Equals( lstTagValues.Last().Trim(), "Integer", StringComparison.OrdinalIgnoreCase )) ?
                                            $"contains({sCol}%2C'{sVal.Replace( "'", "''" )}')" : $"{sCol} eq {sVal}";

                    lstFilterValues.Add( sFilterVal );
                }
                // For example, the two clauses above become "contains(Name%2C'O''Neil') and Year
                // eq 5".
                sReturn = string.Join( " and " , lstFilterValues );
            }

            LogHelper.WriteDebug( LogSubjects.Settings, "Filter tobe applied on ITPedia API fetch : " + sReturn );
            return sReturn;
        }

        private string ReadLifeCylecFilterValues()
        {
            string sReturn = string.Empty;
            // Reads the lifecycle key column from the primary temp table the preceding import just
            // filled.
            string sSql = "SELECT " + _aITPediaMgr.sLifeCycleKeyCol + " FROM " + _anPrimaryEntry.TempDBTable;
            AlfaDataSet anDtSet = Cntx.ModelSource.GetDataSetSql( sSql );
            if (anDtSet != null && anDtSet.Rows.Count > 0)
            {
                List<int> lstUniqueValues = new List<int>();

                for (int iIter = 0; iIter < anDtSet.Rows.Count; iIter++)
                {
                    // Reads the first column as an integer, one value per row, in row order.
                    int iVal = anDtSet[iIter].GetInt( 0 );
                    lstUniqueValues.Add( iVal );
                }

                if (lstUniqueValues.Any())
                {
                    // With key column Id and values 4 and 7 this gives "Id in (4%2C7)"; an empty
                    // table yields an empty string, so the lifecycle import then runs without a
                    // $filter.
                    sReturn = _aITPediaMgr.sLifeCycleKeyCol + " in (" + string.Join( "%2C" , lstUniqueValues ) + ")";
                }
            }

            return sReturn;
        }
        #endregion
    }
}
