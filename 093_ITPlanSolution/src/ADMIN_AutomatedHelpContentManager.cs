/*
 * Lists the automated help entries stored in the ALFA_AUTOMATED_HELP_DISABLED table as a two-level
 * tree for a presentation object. OnDeleteInstance only marks the object by setting its Tag to
 * "Y". OnGetData rebuilds the data when it finds that mark, and otherwise hands back the cached
 * lastDS. A rebuild reads filters from the view and its context (object types, class, user, date
 * range) and queries the table. It splits each OBJECTNAME into type and name, resolves the owning
 * class through the model's report, workbench, view, wizard and editor definitions, and shows at
 * most 300 rows under one summary row. AdminMode decides whether rows are limited to the logged-in
 * user.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;


namespace ITPlanSolution
{

    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ADMIN_AutomatedHelpContentManager: AlfaExecutable
    {
        /// <summary>
        /// When true, all users' entries are listed, they can be narrowed by the User context
        /// value, and a User column is shown. When false, the query is pinned to the logged-in
        /// user's reference.
        /// </summary>
        private bool bAdminMode = false;

        /// <summary>
        /// Refilled from the User context value on every rebuild; the query reads it only in admin
        /// mode.
        /// </summary>
        AlfaReference selPerson = new AlfaReference();
        AlfaStrArray templates = new AlfaStrArray();

        /// <summary>
        /// Maps each translated display label to the internal type prefix stored before the colon
        /// in OBJECTNAME. It is read forward to turn checked combo entries into prefixes, and
        /// backward to show a stored prefix as its label.
        /// </summary>
        Dictionary<string, string> dicTypes = new Dictionary<string, string>();
        /// <summary>
        /// Result of the last rebuild, returned unchanged by OnGetData whenever the object is not
        /// marked for reload; it starts as an empty set.
        /// </summary>
        AlfaDataSet lastDS = new AlfaDataSet();

        /// <summary>
        /// The parameterless constructor defaults to admin mode.
        /// </summary>
        public ADMIN_AutomatedHelpContentManager()
        {
            this.bAdminMode = true;
            this.Init();
        }

        public ADMIN_AutomatedHelpContentManager(bool admin)
        {
            this.bAdminMode = admin;
            this.Init();
        }

        /// <summary>
        /// Clears dicTypes before refilling it, so calling Init again does not duplicate entries.
        /// Dictionary.Add throws if two labels translate to the same text.
        /// </summary>
        public void Init()
        {
            this.dicTypes.Clear();
            this.dicTypes.Add(SolTr.Translate("Object Cockpit")  ,"Cockpit");
            this.dicTypes.Add(SolTr.Translate("Object View")  ,"ObjectView");
            this.dicTypes.Add(SolTr.Translate("User Profile") ,"Profile");
            this.dicTypes.Add(SolTr.Translate("Configured Report") ,"Report");
            this.dicTypes.Add(SolTr.Translate("Graphic View") ,"GraphicView");
            this.dicTypes.Add(SolTr.Translate("Guide Page") ,"GuidePage");
            this.dicTypes.Add(SolTr.Translate("Guide View") ,"GuideView");
            this.dicTypes.Add(SolTr.Translate("Wizard") ,"Wizard");
            this.dicTypes.Add(SolTr.Translate("Editor") ,"Editor");
            this.dicTypes.Add(SolTr.Translate("Data Workbench") ,"DataWorkbench");
        }

        /// <summary>
        /// A change here takes effect at the next rebuild, since the query and the columns read the
        /// flag each time.
        /// </summary>
        public bool AdminMode 
        { 
            set { this.bAdminMode = value; }
            get { return this.bAdminMode ; }
        }

        /// <summary>
        /// Reads a control's value as text. A Boolean control yields "Y" or "N", and any other
        /// value type goes through the view's GetControlValue with true as the second argument. A
        /// missing control or a null value yields "", and any other result is trimmed.
        /// </summary>
        protected string GetControlValue( AlfaView aView , string aCtrlName )
        {
            IAlfaControl ctrl = aView.FindControl( aCtrlName );
            
            if ( ctrl == null )
                return "";
            
            string result = "";
            switch ( ctrl.ControlDef.ValueType )
            {
                case AlfaValueType.Boolean 	:
                    bool r = aView.GetCntxBoolValue( aCtrlName );
                    result = "N";
                    if ( r )
                        result = "Y";
                break;
                case AlfaValueType.String 	:
                    default:
                        result = aView.GetControlValue( aCtrlName, true );
                break;
            }

            if ( result == null )
                return "";
            
            return result.Trim();
        }

        /// <summary>
        /// Turns a class name into display text: the name is parsed, looked up in the model, and
        /// the caption (or the name when the caption is empty) is passed through Tr.TranslateMM.
        /// Returns null when no class matches. The class filter in OnGetData compares against this
        /// text.
        /// </summary>
        public string GetApplyToClass( string className )
        {
            string str = className;
            string str2 = "";
            string text = AlfaClass.ParseClassName(str, ref str2);
            AlfaClass alfaClass = base.Cntx.ModelSource.FindClassByName(text);
            if (alfaClass == null)
            {
                return null;
            }
            string text2 = alfaClass.Name;
            if (!string.IsNullOrEmpty(alfaClass.Caption))
            {
                text2 = alfaClass.Caption;
            }
            text2 = Tr.TranslateMM(text2);
            return text2;
        }
        
        [AlfaMethodAttribute( "PresentationObjectHandler" , "OnDeleteInstance" )]
        public void OnDeleteInstance( AlfaPresentationObject anObject , AlfaActionInfo anInfo )
        {
            anObject.Tag = "Y";
        }

        [AlfaMethodAttribute( "PresentationObjectHandler" , "OnGetData" )]
        public void OnGetData( AlfaPresentationDataSet anObject )
        {
			try
			{
                // Any Tag other than "Y", including null, returns the previous result without
                // querying. The mark is cleared at once, so a following call reuses the cache
                // until the object is marked again.
                if ( anObject.Tag == null || (string) anObject.Tag != "Y" )
                {
                    anObject.DataSet = lastDS;
                    return;
                }

                anObject.Tag = "";

                // Each date bounds the query only when it is later than DateTime.MinValue.
                DateTime StartDate = base.Cntx.GetDateTimeValue( anObject.ContextReference, "StartDate" );
                DateTime EndDate = base.Cntx.GetDateTimeValue( anObject.ContextReference, "EndDate" );
    
                AlfaStrArray aListA = new AlfaStrArray();

                {
                    // Each checked entry's Name is a translated label and is looked up in dicTypes
                    // to get its prefix; for example, checking the "Wizard" label adds "Wizard" to
                    // aListA. An exception while reading the selection is swallowed, which keeps
                    // whatever prefixes were collected so far.
                    IAlfaControl aControl2 = anObject.View.FindControlByName( "TypeCheckedComboBox" );
                    if ( aControl2 != null )
                    {
                        try
                        {
                            for ( int i_19 = 0 ; i_19 < aControl2.DataSet.SelectedIndexes.Count ; i_19++ )
                            {
                                int k_29 = aControl2.DataSet.SelectedIndexes[ i_19 ];
                                string str = aControl2.DataSet.GetString( k_29 , "Name" );

                                foreach( KeyValuePair<string,string> kv in this.dicTypes )
                                    if ( kv.Key == str )
                                        aListA.Add( kv.Value );
                            }
                        }
                        catch ( Exception ){}        
                    }
                }
    
                string restrictedTypeSql = "";
                // Builds an OR of prefix matches, with quotes doubled for the SQL literal. For
                // example, Wizard and Editor give "( OBJECTNAME LIKE 'Wizard%' OR  OBJECTNAME LIKE
                // 'Editor%')". With no types checked the string stays empty and no type condition
                // is added.
                for ( int i_19 = 0 ; i_19 < aListA.Count ; i_19++ )
                {   
                    if ( i_19 > 0 )
                        restrictedTypeSql += " OR ";
                    restrictedTypeSql += " OBJECTNAME LIKE '" + aListA[ i_19 ].Replace( "'", "''" ) + "%'";
                }
                if ( !string.IsNullOrEmpty( restrictedTypeSql ) )
                    restrictedTypeSql = "(" + restrictedTypeSql + ")";
    
                
                string aSelectedClass_58 = "";
                    
                // Takes the first selected CmbClass entry as the class filter and writes it back
                // to the Class context value. Rows are later compared against the text
                // GetApplyToClass produces, not against the raw class name.
                AlfaControl aControl =    (AlfaControl) anObject.View.FindControl( "CmbClass" );
                
                if ( aControl != null )
                    for ( int k_60 = 0 ; k_60 < aControl.DataSet.Count ; k_60++ )
                        if ( aControl.DataSet[ k_60 ].IsSelected )
                        {
                            string aClass = aControl.DataSet[ k_60 ].ToString( true );
                            
                            base.Cntx.PutValue(  anObject.ContextReference , "Class" , aClass ) ;
                            
                            aSelectedClass_58 = aClass;
                            
                            break;
                        }

                    
                this.selPerson = base.Cntx.GetRefValue(  anObject.ContextReference , "User"   );



                // The output set is a tree with one parent row that holds the count text, and one
                // sub-row per entry under it.
                AlfaDataSet resultDS = base.Cntx.CreateDataSet( "" , "" );
                
                resultDS.IsTree = true;
                resultDS.AddColumn( "TYPE"				,AlfaValueType.String 	, true );
                resultDS.AddColumn( "OBJECTNAME"		,AlfaValueType.String 	, true );
                resultDS.AddColumn( "CLASS"			    ,AlfaValueType.String 	, true );
                resultDS.AddColumn( "LINK"				,AlfaValueType.String 	, true );
                resultDS.AddColumn( "DISABLED_DATE"		,AlfaValueType.Date 	, true );
                resultDS.AddColumn( "A_USER"		    ,AlfaValueType.String 	, true );
                resultDS.AddColumn( "TreeNode"			,AlfaValueType.String 	, true );


                resultDS.Info = new AlfaDataSetInfo();
                resultDS.TreeInfoType = DSTreeInfoType.RowId;
                resultDS.Info.TreeLevel = 2;

                resultDS.Info.CreateColInfo( SolTr.Translate( " " )  , resultDS.GetColIndex( "TreeNode" ) );
                resultDS.Info.CreateColInfo( SolTr.Translate( "Object Type" )         ,   resultDS.GetColIndex( "TYPE" ) );
                resultDS.Info.CreateColInfo( SolTr.Translate( "Object Name" )  ,   resultDS.GetColIndex( "OBJECTNAME" ) );
                resultDS.Info.CreateColInfo( SolTr.Translate( "Object Class")   ,   resultDS.GetColIndex( "CLASS" ) );
                resultDS.Info.CreateColInfo( SolTr.Translate( "Automated Help Link")       ,   resultDS.GetColIndex( "LINK"  )   );
                resultDS.Info.CreateColInfo( SolTr.Translate( "Disabled Date")     ,   resultDS.GetColIndex( "DISABLED_DATE" ) ).ValueFormat = base.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern ;


                // The User column gets a header only in admin mode.
                if ( this.AdminMode )
                    resultDS.Info.CreateColInfo( SolTr.Translate( "User")     ,   resultDS.GetColIndex( "A_USER"  )   );


                AlfaDataSetRowInfo groupInfo = DSStyle.GetObjectGroupInfo( resultDS );

                string sql = "";

                // WHERE 1 = 1 lets every optional condition below start with AND.
                sql += "SELECT REFSTR, OBJECTNAME, LINK, DISABLED_DATE, A_USER FROM ALFA_AUTOMATED_HELP_DISABLED "; 
                sql += " WHERE 1 = 1";
                
                if ( !string.IsNullOrEmpty( restrictedTypeSql ) )
                    sql += " AND " + restrictedTypeSql;

                // Admin mode filters by user only when one is chosen. Non-admin mode always
                // restricts rows to the current user's reference.
                if ( this.AdminMode && !AlfaReference.IsNullOrEmpty( this.selPerson ) )
                    sql += " AND A_USER = '" + this.selPerson.ToString().Replace( "'", "''" ) + "'";

                if ( !this.AdminMode )
                    sql += " AND A_USER = '" + base.Cntx.ModelSource.User.Reference.ToString().Replace( "'", "''" ) + "'";

                if ( StartDate > DateTime.MinValue )
                    sql += " AND DISABLED_DATE >= " + AlfaSql.GetDateSql( StartDate, Cntx.ModelSource.Alias.DatabaseDriver );
                
                if ( EndDate > DateTime.MinValue )
                    sql += " AND DISABLED_DATE <= " + AlfaSql.GetDateSql( EndDate, Cntx.ModelSource.Alias.DatabaseDriver );
                        
                // Newest entries come first, so the row cap keeps the most recent ones.
                sql += " ORDER BY DISABLED_DATE DESC, OBJECTNAME, A_USER, LINK ";

                AlfaNativeSql  stmt =  new AlfaNativeSql( sql );
           

               
                AlfaDataSet  ds11 = base.Cntx.ModelSource.GetDataSetSql( stmt );


                // Working columns, filled per row with the parsed type, the parsed name and the
                // resolved class.
                ds11.AddColumn( "A_CLASS"   	, AlfaValueType.String  , false );
                ds11.AddColumn( "A_TYPE"    	, AlfaValueType.String  , false );
                ds11.AddColumn( "A_OBJECT"		, AlfaValueType.String 	, false );

                // Collects the rows that pass every filter, with the same fields in typed columns.
                AlfaDataSet resultDS2 = new AlfaDataSet();
                
          
                resultDS2.AddColumn( "REFSTR"   , AlfaValueType.Reference  , false );
                resultDS2.AddColumn( "OBJECTNAME"   , AlfaValueType.String  , false );
                resultDS2.AddColumn( "LINK"   , AlfaValueType.String  , false );
                resultDS2.AddColumn( "DISABLED_DATE"    	, AlfaValueType.Date  , false );
                resultDS2.AddColumn( "A_USER"    	, AlfaValueType.Reference  , false );
                resultDS2.AddColumn( "A_CLASS"   	, AlfaValueType.String  , false );
                resultDS2.AddColumn( "A_TYPE"    	, AlfaValueType.String  , false );
                resultDS2.AddColumn( "A_OBJECT"		, AlfaValueType.String 	, false );
            
                    // Rows are examined until 301 of them have passed the filters below. Rows
                    // skipped by the filters do not count toward this limit.
                    for ( int i_105 = 0 ; i_105 < ds11.Count ; i_105++ )
                    {
                        // Stopping at 301 rather than 300 lets the display step below tell that
                        // more rows exist than are shown.
                        if ( resultDS2.Count >= 301 )
                            break;
                        
                        // Gives the row the entry's reference taken from REFSTR.
                        ds11[ i_105 ].Reference = ds11.GetReference( i_105 , "REFSTR" );

                        string NomeObj1 = ds11.GetString( i_105 , "OBJECTNAME" );
                        string tipo11 = "";
                        string nome11 = NomeObj1;

                        // Splits at the first colon: "Report:Sales:Q1" gives type "Report" and
                        // name "Sales:Q1". Without a colon the type is empty and the whole text is
                        // the name.
                        if (NomeObj1.Contains(":"))
                        {
                            tipo11 = NomeObj1.Substring( 0, NomeObj1.IndexOf( ':' ) );
                            nome11 = NomeObj1.Substring(NomeObj1.IndexOf( ':'  ) + 1 );
                        }

                        if ( !string.IsNullOrEmpty( tipo11 ))
                            ds11.PutValue( i_105 , "A_TYPE", tipo11 );
                            
                        if ( !string.IsNullOrEmpty( nome11 ))
                            ds11.PutValue( i_105 , "A_OBJECT", nome11 );

                        // Re-checks the type exactly against the checked prefixes, because LIKE
                        // also matches names that only start with a prefix, such as "WizardX:A".
                        // When types are checked, a row without a colon has an empty type and is
                        // dropped here.
                        if ( aListA != null && aListA.Count > 0 )
                        {
                            bool bCont = false;
                        
                            for ( int i2 = 0 ; i2 < aListA.Count ; i2++ )
                            {
                                string tipo1 = aListA[ i2 ];

                                if ( tipo11 == tipo1 )
                                {
                                    bCont = true;
                                    break;
                                }
                            }
                            
                            if ( !bCont )
                                continue;
                        }
                        
                        // Reports and data workbenches are looked up by name. When found, their
                        // class text goes into A_CLASS and a mismatch with the selected class
                        // skips the row; an unknown report leaves A_CLASS unset.
                        if ( tipo11 == "Report")
                        {
                            AlfaReport repDef = base.Cntx.ModelSource.ReportManager.GetReport( nome11 );
                            
                            if ( repDef != null )
                            {
                                string aApplyToClass =  this.GetApplyToClass( repDef.ApplyToClass );

                                ds11.PutValue( i_105 , "A_CLASS", aApplyToClass );
                                
                                if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && aApplyToClass != aSelectedClass_58 )
                                    continue;
                            }
                        }
                        
                        if ( tipo11 == "DataWorkbench")
                        {
                            DataWorkbenchDef repDef = base.Cntx.ModelSource.DataWorkbenchManager.GetDataWorkbench( nome11);
                            
                            if ( repDef != null )
                            {
                                string aApplyToClass = this.GetApplyToClass( repDef.ClassName );

                                ds11.PutValue( i_105 , "A_CLASS", aApplyToClass );
                                
                                if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && aApplyToClass != aSelectedClass_58 )
                                    continue;
                            }
                        }

                        // Cockpits are searched inside every object view, and wa records whether
                        // any cockpit of that name exists. With a class selected, a cockpit that
                        // is not found drops the row.
                        if ( tipo11 == "Cockpit")
                        {
                            bool wa = false;

                            for ( int i_23 = 0 ; i_23 < base.Cntx.ModelSource.ViewManager.ObjectViews.Count ; i_23++ )
                            {
                                AlfaObjectViewDef aDef = base.Cntx.ModelSource.ViewManager.ObjectViews[ i_23 ];

                                for ( int i_24 = 0 ; i_24 < aDef.Cockpits.Count ; i_24++ )
                                {
                                    AlfaObjectCockpitDef aCockDef = aDef.Cockpits[i_24];

                                    if ( aCockDef.Name == nome11 )
                                    {
                                        wa = true;

                                        string aApplyToClass = this.GetApplyToClass( aCockDef.ClassName );

                                        ds11.PutValue( i_105 , "A_CLASS", aApplyToClass );
                                
                                        if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && aApplyToClass != aSelectedClass_58 )
                                            continue;
                                    }

                                }
                            }

                            if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && !wa )
                                    continue;
                        }
                        
                        // Object views are matched by name. With a class selected, a name that is
                        // not found drops the row.
                        if ( tipo11 == "ObjectView")
                        {
                            bool wa = false;
                            
                            for ( int i_35 = 0 ; i_35 < base.Cntx.ModelSource.ViewManager.ObjectViews.Count ; i_35++ )
                            {
                                AlfaObjectViewDef aDef = base.Cntx.ModelSource.ViewManager.ObjectViews[ i_35 ];

                                if ( aDef.Name == nome11 )
                                {
                                    wa = true;

                                    string aApplyToClass = this.GetApplyToClass( aDef.ClassName );

                                    ds11.PutValue( i_105 , "A_CLASS", aApplyToClass );
                            
                                    if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && aApplyToClass != aSelectedClass_58 )
                                        continue;
                                }

                            }

                            if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && !wa )
                                    continue;
                        }
                        
                        // Profile, GuidePage and GuideView entries get no class here, so they
                        // survive the class gate below only when no class is selected.
                        if ( tipo11 == "Profile")
                        {
                        }

                        // Only views whose Type is GraphicView are compared by name, and the
                        // not-found rule matches the view cases above.
                        if ( tipo11 == "GraphicView")
                        {
                            bool wa = false;

                            for ( int i_55 = 0 ; i_55 < base.Cntx.ModelSource.ViewManager.Views.Count ; i_55++ )
                            {
                                AlfaViewDef aDef = base.Cntx.ModelSource.ViewManager.Views[ i_55 ];

                                if ( aDef.Type != AlfaViewDef.Types.GraphicView )
                                    continue;

                                if ( aDef.Name == nome11 )
                                {
                                    wa = true;

                                    string aApplyToClass = this.GetApplyToClass( aDef.ClassName );

                                    ds11.PutValue( i_105 , "A_CLASS", aApplyToClass );
                            
                                    if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && aApplyToClass != aSelectedClass_58 )
                                        continue;
                                }
                            }

                            if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && !wa )
                                    continue;
                        }

                        if ( tipo11 == "GuidePage")
                        {
                        }

                        if ( tipo11 == "GuideView")
                        {
                        }
                        
                        // Wizards are fetched directly by name. An unknown wizard leaves A_CLASS
                        // unset instead of being dropped here.
                        if ( tipo11 == "Wizard")
                        {
                            AlfaWizardDef aDef =  base.Cntx.ModelSource.ViewManager.GetWizardDef( nome11 ) ; 
                            
                            if ( aDef != null )
                            {
                                string aApplyToClass =  this.GetApplyToClass( aDef.ClassName );

                                ds11.PutValue( i_105 , "A_CLASS", aApplyToClass );
                                
                                if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && aApplyToClass != aSelectedClass_58 )
                                    continue;
                            }
                        }

                        // Editors are matched by name among CustomEditors. With a class selected,
                        // a name that is not found drops the row.
                        if ( tipo11 == "Editor")
                        {
                            bool wa = false;

                            for ( int i_155 = 0 ; i_155 < base.Cntx.ModelSource.ViewManager.CustomEditors.Count ; i_155++ )
                            {
                                AlfaViewDef aDef_156 = base.Cntx.ModelSource.ViewManager.CustomEditors[ i_155 ];

                                if ( aDef_156.Name == nome11 )
                                {
                                    wa = true;

                                    string aApplyToClass_158 = this.GetApplyToClass( aDef_156.ClassName );

                                    ds11.PutValue( i_105 , "A_CLASS", aApplyToClass_158 );
                            
                                    if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && aApplyToClass_158 != aSelectedClass_58 )
                                        continue;
                                }
                            }

                            if ( !string.IsNullOrEmpty( aSelectedClass_58 ) && !wa )
                                    continue;
                        }
                            

                        
                        // Final gate: with a class selected, only rows whose A_CLASS equals it are
                        // kept. With no class selected, every row that got this far is kept.
                        string codClasse = ds11.GetString( i_105 , "A_CLASS" );
                        
                        
                        if ( string.IsNullOrEmpty( aSelectedClass_58 ) || aSelectedClass_58 == codClasse )
                        {
                            resultDS2.AddEmptyRow();
                            resultDS2[ resultDS2.Count - 1 ].Reference =  ds11.GetReference(  i_105 , "REFSTR" );
                

                            resultDS2.SetValue( resultDS2.Count - 1 , "A_CLASS" , ds11.GetValue(  i_105 , "A_CLASS"  )  );
                
                            string tipo = ds11.GetString(  i_105 , "A_TYPE" );

                            // Turns the stored prefix back into its translated label; a prefix
                            // with no entry in dicTypes is kept as it is.
                            foreach( KeyValuePair<string,string> kv in this.dicTypes )
                                if ( kv.Value == tipo )
                                {
                                    tipo = kv.Key;
                                    break;
                                }

                            resultDS2.SetValue( resultDS2.Count - 1 , "A_TYPE" , tipo  );
                            resultDS2.SetValue( resultDS2.Count - 1 , "A_OBJECT"   , ds11.GetString( i_105 ,  "A_OBJECT" )  );
                
                            resultDS2.SetValue( resultDS2.Count - 1 , "REFSTR"   , ds11.GetReference( i_105 , "REFSTR" )  );
                            resultDS2.SetValue( resultDS2.Count - 1 , "A_CLASS"    , ds11.GetValue( i_105 , "A_CLASS" )  );
                            resultDS2.SetValue( resultDS2.Count - 1 , "OBJECTNAME"   	, ds11.GetValue(  i_105 , "OBJECTNAME" )  );
                            // A failure while reading DISABLED_DATE is ignored and leaves that
                            // date unset in the kept row.
                            try
                            {
                                resultDS2.SetValue( resultDS2.Count - 1 , "DISABLED_DATE"  , ds11.GetValue(  i_105 , "DISABLED_DATE" ).Datum   );
                            }
                            catch ( Exception ){}
                            resultDS2.SetValue( resultDS2.Count - 1 , "LINK"  , ds11.GetValue(  i_105 , "LINK" )  );

                            resultDS2.SetValue( resultDS2.Count - 1 , "A_USER"  , ds11.GetValue(  i_105 , "A_USER" )  );
                
                        }
            
                    
                    }

                // Replaces ds11 with the filtered rows, so the display loop below reads only kept
                // entries by index.
                ds11.Clear();

                ds11.CopyFrom( resultDS2 );

                int cont31 = ds11.Count;
                int total31 = ds11.Count;


                // total31 is at most 301, since collection stops there. With 301 kept rows, 300
                // are shown along with a warning caption and "Records found: 300(301)". With 120
                // rows the text is "Records found: 120(120)".
                if ( total31 > 300 )
                {
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    anObject.CaptionBarString =  " " + string.Format( SolTr.Translate( "The first {0} results are displayed." ), 300);
                    cont31 = 300;
                }

                // The single parent row carries the count text in TreeNode and an empty reference.
                AlfaDataSetRow parentRow = resultDS.AddEmptyRow();               

                parentRow.RowInfo = groupInfo ;

                string aTotalDesc = SolTr.Translate( "Records found:" ) + " " + cont31 + "(" + total31 + ")";

                parentRow.Values[ resultDS.GetColIndex( "TreeNode" ) ].Set( aTotalDesc );

                parentRow.IsExpanded = true;
                parentRow.Reference = AlfaReference.Empty;
                parentRow.IsExpanded = true;

                // Adds one sub-row per shown entry, with the reference kept both as Reference and
                // as text in Tag.
                for ( int i_193 = 0 ; i_193 < cont31 ; i_193++ )
                {
                    AlfaDataSetRow aRow = parentRow.CreateSubRow(); 

                    aRow.IsExpanded = true;

                    aRow.Reference = ds11.GetReference(  i_193 , "REFSTR" );

                    aRow.Tag = ds11.GetReference(  i_193 , "REFSTR" ).ToString();

                    string tipo  = ds11.GetString( i_193 , "A_TYPE" );
                    string obj   = ds11.GetString( i_193 , "A_OBJECT" );
                    string link  = ds11.GetString( i_193 , "LINK" );
                    DateTime disabledDate = ( ds11.GetDate( i_193 , "DISABLED_DATE" ) );
                    AlfaReference user = ( ds11.GetReference( i_193 , "A_USER" ) );

                    if ( !string.IsNullOrEmpty( tipo ))
                        aRow.Values[ resultDS.GetColIndex( "TYPE" ) ].Set( tipo );

                    if ( !string.IsNullOrEmpty( obj ))
                        aRow.Values[ resultDS.GetColIndex( "OBJECTNAME" ) ].Set( obj );

                    string a_class = ds11.GetString( i_193 , "A_CLASS" );
                    
                    if ( !string.IsNullOrEmpty( a_class ))
                        aRow.Values[ resultDS.GetColIndex( "CLASS" ) ].Set( a_class );
                        
                    aRow.Values[ resultDS.GetColIndex( "DISABLED_DATE" ) ].Set( disabledDate );
                    aRow.Values[ resultDS.GetColIndex( "LINK" ) ].Set( link );

                    // In admin mode the user reference is resolved to a user name; when no name is
                    // found, the cell is cleared.
                    if ( this.AdminMode )
                    {
                        AlfaUser aUsr = base.Cntx.ModelSource.UserManager.ReadUser( user );
                        string aUsrName = "";

                        if ( aUsr != null )
                            aUsrName = aUsr.Name;
                            
                        if ( !string.IsNullOrEmpty( aUsrName ))
                            aRow.Values[ resultDS.GetColIndex( "A_USER" ) ].Set( aUsrName );
                        else
                            aRow.Values[ resultDS.GetColIndex( "A_USER" ) ].Clear();
                    }
                }

                // Marks TreeNode as the tree column, then keeps a copy in lastDS for the calls
                // that are not marked for reload.
                resultDS.SetTreeColumns( "TreeNode");
                resultDS.ExpandAllRows();

                this.lastDS = new AlfaDataSet();
                this.lastDS.CopyFrom( resultDS );

                anObject.DataSet = resultDS;
            }
			catch (Exception e_193)
			{
				// Any failure during the rebuild is reported through the object's error state
				// instead of being thrown to the caller.
				anObject.ErrorState.Set( e_193 , AppError.Error );
			}
		}
    
    }
}
