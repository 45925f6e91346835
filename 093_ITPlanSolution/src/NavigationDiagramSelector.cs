/*
 * Handles a selector view for picking a diagram to navigate to from a diagram object. OnEnterView
 * takes the activating diagram object and finds its semantic object, using the attached object for
 * a text box. It also builds the diagram definitions offered in cmbDiagramDef and the classes that
 * may be selected. GetDataSet then queries diagrams of the chosen definition by name, optionally
 * only those whose MASTEROBJECT is that semantic object.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClassAttribute( "ViewHandler" )]
   public class NavigationDiagramSelector : AlfaExecutable
   {
      private AlfaDiagramObject currObj = null;
      /// <summary>
      /// Set in OnEnterView. It stays empty when no semantic object is found, which hides
      /// chbUseSemObj and skips the MASTEROBJECT filter.
      /// </summary>
      private AlfaReference baseSemRef = QuanoLix.AlfaReference.Empty;
      /// <summary>
      /// Filled by CreateDiagramDefDataSet with the queried class name of each definition it finds.
      /// </summary>
      private AlfaStrArray selectableClasses = new AlfaStrArray();
      private AlfaDataSet dsDefs = null;

      /// <summary>
      /// Paraméter nelkli konstruktor szksges.
      /// </summary>
      public NavigationDiagramSelector()
      {
      }


      [AlfaMethodAttribute( "ViewHandler", "OnEnterView" )]
      public void OnEnterView( IAlfaView aView )
      {
         try
         {
            if( aView.SelectorInfo.Activator != null )
            {
               currObj = aView.SelectorInfo.Activator.Globals[ "DiagramObject" ] as AlfaDiagramObject;
               if( currObj != null )
               {
                  baseSemRef = currObj.ObjRef;
                  if( baseSemRef.IsEmpty && ( currObj is AlfaDiagramTextBox ) )
                  {
                     AlfaDiagramTextBox tb = currObj as AlfaDiagramTextBox;
                     if( tb.AttachedTo != null )
                     {
                        baseSemRef = tb.AttachedTo.ObjRef;
                     }
                  }
               }
            }

            // The semantic-object filter checkbox is shown only when a semantic object was found.
            IAlfaControl chb = aView.FindControl( "chbUseSemObj" );
            if( chb != null )
            {
               chb.Visible = !baseSemRef.IsEmpty;
            }

            CreateDiagramDefDataSet( aView );

            // Must follow CreateDiagramDefDataSet, which fills selectableClasses.
            aView.SelectorInfo.SelectableClasses.Set( selectableClasses );
         }
         catch( Exception e )
         {
            aView.ErrorState.Set( e, AppError.Error );
         }
      }

      [AlfaMethodAttribute( "ViewHandler", "OnGetControlData" )]
      public void OnGetDiagramDefs( IAlfaView aView, IAlfaControl aCtrl )
      {
         try
         {
            // Without definitions an empty list is shown. On every call the selection is reset and
            // then set to the current cmbDiagramDef value.
            AlfaDataSet ds = dsDefs;
            if( ds == null )
            {
               ds = Cntx.CreateStringDataSet( new AlfaStrArray(), new AlfaStrArray(), true, false );
            }
            ds.ClearSelect();
            string selDef = aView.GetCntxStrValue( "cmbDiagramDef" );
            ds.Select( selDef, true );
            aCtrl.DataSet = ds;
         }
         catch( Exception e )
         {
            aView.ErrorState.Set( e, AppError.Error );
         }
      }

      [AlfaMethodAttribute( "ViewHandler", "OnGetPresentationData" )]
      public virtual void GetDataSet( AlfaPresentationDataSet anObject )
      {
         try
         {
            anObject.DataSet = null;
            anObject.MultiSelect = false;

            // With auto wildcard on, a name without "*" becomes a contains match: "net" becomes
            // "*net*", and an empty name becomes "**".
            string nameFilter = anObject.View.GetCntxStrValue( "edtName" );
            nameFilter = nameFilter.Trim();
            if( Cntx.ModelSource.SearchManager.AutoWildCard )
            {
               if( !nameFilter.Contains( "*" ) )
               {
                  nameFilter = "*" + nameFilter + "*";
               }
            }

            string diagDefName = anObject.View.GetCntxStrValue( "cmbDiagramDef" );
            // With no definition chosen the list stays empty, because DataSet was set to null
            // above.
            if( string.IsNullOrEmpty( diagDefName ) )
            {
               return;
            }

            bool bFilterBaseDiag = anObject.View.GetCntxBoolValue( "chbUseSemObj" );

            string fromClassName = "ReportDiagram";

            // A definition backed by a class derived from USERPROJECT is queried on that class
            // without the DIAGRAMDEF condition. Any other definition is queried on ReportDiagram
            // and filtered by DIAGRAMDEF.
            AlfaClass cld = Cntx.FindClassByName( diagDefName );
            if( cld != null && cld.HasParent( "USERPROJECT" ) )
            {
               // a diagramDef egyedi felhasználó osztálybeli példányokból áll
               fromClassName = cld.Name;
            }

            AlfaSql sql = new AlfaSql( fromClassName, "NAME", "NAME" );
            sql.Where = " NAME like '" + AlfaSql.GetSqlString( nameFilter ) + "'";
            if( fromClassName == "ReportDiagram" )
            {
               sql.Where += " DIAGRAMDEF = '" + AlfaSql.GetSqlString( diagDefName ) + "'";
            }

            if( bFilterBaseDiag && !baseSemRef.IsEmpty )
               sql.Where += " MASTEROBJECT = " + baseSemRef.ToSqlString();

            // All collected conditions are wrapped in a single AND group.
            sql.Where = "(AND " + sql.Where + ")";

            AlfaDataSet ds = Cntx.GetDataSet( sql );
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo( SolTr.Translate( "Name" ), 0 );
            anObject.DataSet = ds;
         }
         catch( Exception e )
         {
            // Errors are shown in the caption bar rather than in the error state.
            anObject.CaptionBarException = e;
         }
      }

      /// <summary>
      /// Returns the trimmed context value, or an empty string when the value is null.
      /// </summary>
      protected string GetControlValue( AlfaView aView, string aCtrlName )
      {
         string aValue = aView.GetCntxStrValue( aCtrlName );
         if( aValue == null )
         {
            return "";
         }
         return aValue.Trim();
      }

      [AlfaMethodAttribute( "ViewHandler", "OnExitView" )]
      public void OnExitView( IAlfaView aView, Boolean bRes )
      {
      }

      /// <summary>
      /// Offers the connected definitions of the current diagram plus its own definition, and
      /// preselects the current one. Names the diagram manager does not know are skipped. dsDefs
      /// pairs each definition name with its translated caption. When the object has no owning
      /// diagram definition, nothing happens and dsDefs stays null.
      /// </summary>
      private void CreateDiagramDefDataSet( IAlfaView aView )
      {
         if( currObj == null || currObj.Owner == null || currObj.Owner.DiagramDef == null )
         {
            return;
         }

         AlfaDiagramManager dgMgr = Cntx.ModelSource.DiagramManager;

         AlfaStrArray diagDefNames = new AlfaStrArray();

         AlfaDiagramDescription currDiagDef = currObj.Owner.DiagramDef;
         foreach( ConnectedDiagramDescription cd in currDiagDef.ConnectedDiagrams )
         {
            diagDefNames.Adjoin( cd.DiagramDef );
         }
         diagDefNames.Adjoin( currDiagDef.Name );

         aView.PutCntxValue( "cmbDiagramDef", new AlfaStrValue( currDiagDef.Name ) );

         AlfaStrArray ssa = new AlfaStrArray();
         AlfaStrArray ssb = new AlfaStrArray();
         for( int i = 0; i < diagDefNames.Count; i++ )
         {
            AlfaDiagramDescription d = dgMgr.DiagramDefs.FindByName( diagDefNames[i] );
            if( d != null )
            {
               string fromClassName = "ReportDiagram";

               AlfaClass cld = Cntx.FindClassByName( d.Name );
               if( cld != null && cld.HasParent( "USERPROJECT" ) )
               {
                  // a diagramDef egyedi felhasználó osztálybeli példányokból áll
                  fromClassName = cld.Name;
               }
               selectableClasses.Adjoin( fromClassName );

               ssa.Add( d.Name );
               ssb.Add( Tr.TranslateMM( d.Caption ) );
            }
         }

         dsDefs = Cntx.CreateStringDataSet( ssa, ssb, true, false );
      }
   }
}
