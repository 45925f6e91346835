/*
 * Shows an organization unit as a two-row matrix. The top row holds the unit itself and the
 * captions Sub-Units and Processes; the second row lists its ConsistsOf sub-units under column 1
 * and its Processes under column 2. The drop, create, add and detach handlers each start with a
 * "not allowed" error. They clear it only when an OrgaUnit goes to ConsistsOf or a BusinessProcess
 * goes to Processes, so every other class is refused. OnAddInstance also rejects a sub-unit whose
 * BelongsTo chain overlaps the unit's.
 */
using System.Security.Cryptography;

using System;
using System.Collections.Concurrent;
using System.Drawing;

using PrideRen;
using MibeNor;

using AlfaCore;
using QuanoLix.Cryptography;
using QuanoLix;

using System.Data.Common;


using System.Web;
using System.Net.Mail;
using Lucene.Net.Documents;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Microsoft.Extensions.Logging;
using Syncfusion.XlsIO;



namespace ITPlanSolution
{
  /// <summary>
  /// PresentationObjectHandler - OrgaUnitArchitectureMatrixHandler
  /// </summary>
  [AlfaClass( "PresentationObjectHandler" )]
  public class OrgaUnitArchitectureMatrixHandler : AlfaExecutable
  {
     /// <summary>
     /// Captions for the data columns. Their count sets the matrix width: 2 captions plus the
     /// base-object column give 3 columns.
     /// </summary>
     private AlfaStrArray     columns             = new AlfaStrArray("Sub-Units,Processes", ',');

    public OrgaUnitArchitectureMatrixHandler()
    {
    }

    /// <summary>
    ///  GetData Handler
    /// </summary> 
    [AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
    public void OnGetData( AlfaMatrix anObject )
    {
      try
      {
        // Size takes width then height, so with 2 captions this is 3 wide and 2 high. The
        // CreateItem calls below use 0 or 1 as the first index and 0 to 2 as the second.
        anObject.MatrixSize = new Size( columns.Count + 1, 2 );
        String strName = Cntx.GetStrValue( anObject.BaseReference, "Name" );

        // Cell (0,0) shows the unit itself as a reference image labelled with its Name.
        anObject.CreateItem( 0, 0, new AlfaRefImage(anObject.BaseReference, strName) );

        for( int i = 0; i < columns.Count; ++i )
        {
          anObject.CreateItem( 0, i + 1, columns[i] );
        }

        // One query reads both relations and their names. The reference and name arrays come from
        // the same data set, so index i in each belongs to the same row.
        AlfaDataSet ds = Cntx.GetDataSet( anObject.BaseReference, "ConsistsOf,ConsistsOf.Name,Processes,Processes.Name", "" );
        AlfaRefArray rols = ds.GetColumnRefArray( "ConsistsOf" );
        AlfaStrArray xnames = ds.GetColumnStrArray( "ConsistsOf.Name", false );

        // Every sub-unit is placed in cell (1,1). The loop runs over the reference array's count
        // and reads the name array at the same index.
        for( int i = 0; i < rols.Count; ++i )
        {
          AlfaRefImage ri = new AlfaRefImage( rols[i], xnames[i] );
          anObject.CreateItem( 1, 1, ri );
        }

        // The same is done for processes, which go into cell (1,2).
        rols = ds.GetColumnRefArray( "Processes" );
        xnames = ds.GetColumnStrArray( "Processes.Name", false );

        for( int i = 0; i < rols.Count; ++i )
        {
          AlfaRefImage ri = new AlfaRefImage( rols[i], xnames[i] );
          anObject.CreateItem( 1, 2, ri );
        }

      }
      catch( Exception ex )
      {
        anObject.ErrorState.Set( ex, AppError.Error );
      }
    }

    /// <summary>
    ///  CanDropItem Handler
    /// </summary> 
    [AlfaMethod( "PresentationObjectHandler", "OnCanDropItem" )]
    public void CanDropItem( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
    {
      try
      {
        // Set first, so any path that does not clear it refuses the drop, including unknown
        // classes.
        anObject.ErrorState.SetError( "The operation is not allowed." );

        // Returns early when either holds; the class check below still limits drops to columns 1
        // and 2.
        if( (anInfo.Row != 1) || (anInfo.Column < 1) )
        {
          return;
        }

        // An OrgaUnit dropped at row 1, column 1 clears the error. A BusinessProcess at row 1,
        // column 1 keeps it, and so does any class dropped on row 0.
        switch( anInfo.ClassName )
        {
          case "OrgaUnit":
            if( anInfo.Column != 1 )
            {
              break;
            }

            anObject.ErrorState.Error = AppError.None;
            break;

          case "BusinessProcess":
            if( anInfo.Column != 2 )
            {
              break;
            }

            anObject.ErrorState.Error = AppError.None;
            break;
        }
      }
      catch( Exception ex )
      {
        anObject.ErrorState.Set( ex, AppError.Error );
      }
    }

    /// <summary>
    ///  OnCreateInstance Handler
    /// </summary> 
    [AlfaMethod( "PresentationObjectHandler", "OnCreateInstance" )]
    public void OnCreateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
    {
      try
      {
        // Refused unless the button's class is one of the two below. Each case links the new
        // object through the relation that OnGetData reads for its column.
        anObject.ErrorState.SetError( "The operation is not allowed." );

        switch( anInfo.Button.ClassName )
        {
          case "OrgaUnit":
            Cntx.AddRelation( anObject.BaseReference, "ConsistsOf", anInfo.Reference );
            anObject.ErrorState.Error = AppError.None;
            break;

          case "BusinessProcess":
            Cntx.AddRelation( anObject.BaseReference, "Processes", anInfo.Reference );
            anObject.ErrorState.Error = AppError.None;
            break;
        }

      }
      catch( Exception ex )
      {
        anObject.ErrorState.Set( ex, AppError.Error );
      }
    }

    /// <summary>
    ///  OnAddInstance Handler
    /// </summary> 
    [AlfaMethod( "PresentationObjectHandler", "OnAddInstance" )]
    public void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
    {
      try
      {
        anObject.ErrorState.SetError( "The operation is not allowed." );

        switch( anInfo.Button.ClassName )
        {
          case "OrgaUnit":
            // Both sets are gathered by following BelongsTo, one from this unit and one from the
            // picked unit. If they share any object, the exception fires before the relation is
            // added, and the catch records it as the error state.
            AlfaRefArray rols = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo");
            AlfaRefArray xTEAM = Cntx.GetAllObjectsRecursive(anInfo.Reference, "BelongsTo");
            if (rols.HasIntersection(xTEAM))
              throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy.") + SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") + SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object.") + SolTr.Translate("Please select a subordinate object."));

            Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
            anObject.ErrorState.Error = AppError.None;
            break;

          case "BusinessProcess":
            Cntx.AddRelation( anObject.BaseReference, "Processes", anInfo.Reference );
            anObject.ErrorState.Error = AppError.None;
            break;
        }

      }
      catch( Exception ex )
      {
        anObject.ErrorState.Set( ex, AppError.Error );
      }
    }

    /// <summary>
    ///  OnDuplicateInstance Handler
    /// </summary> 
    [AlfaMethod( "PresentationObjectHandler", "OnDuplicateInstance" )]
    public void OnDuplicateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef )
    {
    }

    /// <summary>
    ///  OnDetachInstance Handler
    /// </summary> 
    [AlfaMethod( "PresentationObjectHandler", "OnDetachInstance" )]
    public void OnDetachInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
    {
      try
      {
        // The relation to remove is chosen by the class of the detached object itself, not by the
        // button or the cell.
        anObject.ErrorState.SetError( "The operation is not allowed." );

        AlfaReference refe = anInfo.Reference;
        string        clas = Cntx.GetClassName( refe.ClassId );

        switch( clas )
        {
          case "OrgaUnit":
            Cntx.RemoveRelation( anObject.BaseReference, "ConsistsOf", refe );
            anObject.ErrorState.Error = AppError.None;
            break;

          case "BusinessProcess":
            Cntx.RemoveRelation( anObject.BaseReference, "Processes", refe );
            anObject.ErrorState.Error = AppError.None;
            break;
        }
      }
      catch( Exception ex )
      {
        anObject.ErrorState.Set( ex, AppError.Error );
      }
    }

    /// <summary>
    ///  GetSelector Handler
    /// </summary> 
    [AlfaMethod( "PresentationObjectHandler", "OnGetSelector" )]
    public void OnGetSelector( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
    {
      try
      {
        // OrgaUnit choices are limited to units with no BelongsTo; process choices use the
        // BelongsTo and BusinessUnits filter as written. Any other button class leaves the
        // selector unchanged.
        switch( anInfo.Button.ClassName )
        {
          case "OrgaUnit":
              anInfo.SelectorInfo.Caption             = "Select OrgaUnit To Add";
              anInfo.SelectorInfo.AddClassSql("OrgaUnit", "(AND BelongsTo IS NULL)");
              break;

          case "BusinessProcess":
              anInfo.SelectorInfo.Caption             = "Select Business Process To Add";
              anInfo.SelectorInfo.AddClassSql("BusinessProcess", "(AND BelongsTo IS NULL BusinessUnits IS NULL)");
              break;
        }
      }
      catch( Exception ex )
      {
        anObject.ErrorState.Set( ex, AppError.Error );
      }
    }
  }
}
