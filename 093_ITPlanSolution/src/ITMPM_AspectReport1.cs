/*
 * Builds an aspect matrix for one XObject taken from the context. OnGetData stores that reference
 * and passes control to the base report. CreateObjectMap reads the map limited to that object by
 * briefly swapping the instance's XObjects1 or XObjects2 value. CreateMapItems puts the XObject in
 * the corner cell, the aspects named by state rows on one axis and the map's YObjects on the
 * other. It then places a state item at each YObject and aspect crossing, and Axis "YX" transposes
 * rows and columns throughout.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   ///<summary>
   /// Class implements the PresentationObject handler for the aspect report
   ///</summary>
   [AlfaCore.AlfaClass( "PresentationObjectHandler" )]
   public class ITMPM_AspectReport1 : ITMPM_MatrixReport
   {
      /// <summary>The XObject alfa reference.</summary>
      protected AlfaReference
         xObject = AlfaReference.Empty;

      /// <summary>
      /// Initializes a new instance of the <see cref="ITMPM_AspectReport1"/> class.
      /// </summary>
      public ITMPM_AspectReport1() : base()
      {
      }

      /// <summary>
      /// Default initialization of the presentation object. Called from the Alfa Framework after the presentation
      /// object has been loaded from the model server.
      /// </summary>
      /// <param name="anObject">The initialized presentation object</param>
      [AlfaCore.AlfaMethod( "PresentationObjectHandler", "OnInitObject" )]
      public void OnInitObject( AlfaPresentationObject anObject )
      {
         try
         {
            // XLevel is stored as the string "0"; CreateObjectMap also forces the map's XLevel to
            // 0.
            Cntx.PutValue( anObject.ContextReference, "XLevel", "0" );
         }
         catch ( System.Exception anEx )
         {
            anObject.ErrorState.Set( anEx, AppError.Error );
         }
      }

      /// <summary>
      /// Displays the matrix.
      /// </summary>
      /// <param name="anObject">[In] A matrix</param>
      [AlfaCore.AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
      public override void OnGetData( AlfaMatrix anObject )
      {
         try
         {
            // Direct relationships are switched off in the context on every refresh, before any
            // data is built.
            Cntx.PutValue( anObject.ContextReference, "ShowDirectRelationships", false );
            this.xObject = Cntx.GetRefValue( anObject.ContextReference, "XObject" );

            // Without an XObject in the context, no map is read and no items are built.
            if ( this.xObject.IsEmpty )
            {
               return;
            }
            
            base.OnGetData( anObject );
         }
         catch ( System.Exception anEx )
         {
            anObject.ErrorState.Set( anEx, AppError.Error );
         }

      }

      /// <summary>
      /// Creates the object map.
      /// </summary>
      /// <param name="anObject">[IN] Matrix object</param>
      /// <returns>Returns the object map.</returns>
      protected override ITMap CreateObjectMap( AlfaPresentationObject anObject )
      {
         ITMap
            aMap = ITMap.CreateITMap( Cntx, this.mapRef );

         // Without a map instance there is no XObjects value to narrow, so null is returned.
         if ( aMap.MapInstance == null )
         {
            return null;
         }

         aMap.ReadSettings( anObject.ContextReference );
         aMap.XLevel = 0;
         aMap.BluePrintRef = AlfaReference.Empty;
         aMap.InitializeFromMapView( anObject.BaseReference );
         AlfaClass
            aClass = Cntx.FindClassById( this.xObject.ClassId );
         string
            sAttribute = "XObjects1";

         // A Domain XObject is placed in XObjects2; any other class goes in XObjects1.
         if ( aClass.Name.Equals( "Domain" ) )
         {
            sAttribute = "XObjects2";
         }

         // The stored value is kept so it can be put back after Read. Read sees a one-element
         // array holding only xObject, and the instance then gets its own list again.
         AlfaRefArray
            aObjects = Cntx.GetRefArrayValue( aMap.MapInstance, sAttribute );

         aMap.MapInstance.ClearValue( sAttribute );
         aMap.MapInstance.PutValue( sAttribute, new AlfaRefArray( this.xObject ) );
         aMap.Read();
         aMap.MapInstance.PutValue( sAttribute, aObjects );
         aMap.SetAspectFilter();
         aMap.HideMissmatchedAspects = false;

         return aMap;
      }

      /// <summary>
      /// Creates the matrix items.
      /// </summary>
      /// <param name="anObject">[IN] Matrix object</param>
      /// <param name="aViewMode">[IN] Presentation view mode</param>
      /// <param name="xMove">[IN] XObjects move flag</param>
      /// <param name="yMove">[IN] YObjects move flag</param>
      /// <param name="bTimeInfo">[IN] Time info object flag</param>
      /// <param name="bServiceInfo">[IN] Emergent services info object flag</param>
      protected override void CreateMapItems( AlfaMatrix anObject, AppViewMode aViewMode, bool xMove, bool yMove, bool bTimeInfo, bool bServiceInfo )
      {
         anObject.AutoExtendHeightForIndicators = false;

         // Missing or empty state data gives a 0 by 0 matrix.
         if ( this.map == null || AlfaDataSet.IsNullOrEmpty( this.map.States ) )
         {
            anObject.MatrixSize = new Size( 0, 0 );
            return;
         }
         
         AlfaDataSet
            ds = this.map.States;
         AlfaRefArray
            aCombinedAspects = new AlfaRefArray();

         // Columns are the union of the comma-separated AspectRef values across all rows, limited
         // to map.Aspects when that list is non-empty.
         for ( int i = 0; i < ds.Count; i++ )
         {
            AlfaRefArray
               aAspects = new AlfaRefArray( ds.GetString( i, "AspectRef" ), ',' );

            if ( this.map.Aspects.Count > 0 )
            {
               aAspects = aAspects.Intersection( this.map.Aspects );
            }

            aCombinedAspects.Adjoin( aAspects );
         }

         AlfaInstRefArray
            instances = new AlfaInstRefArray( aCombinedAspects );

         // Aspect references are resolved to instances; any with no instance are dropped and get
         // no column.
         Cntx.ModelSource.GetActualInstances( instances );
         instances.RemoveNullInstances();

         AlfaRefImageArray
            columnItems = new AlfaRefImageArray();

         for ( int i = 0; i < instances.Count; i++ )
         {
            AlfaInstance
               instance = instances[i].Instance;
            // The column label is ShortName(Name), e.g. SEC(Security).
            string
               sImage = Cntx.GetStrValue( instance, "ShortName" ) + "(" + Cntx.GetStrValue( instance, "Name" ) + ")";

            if ( !string.IsNullOrEmpty( sImage ) )
            {
               columnItems.Add( new AlfaRefImage( instance.Reference, sImage ) );
            }
         }

         // Columns are sorted by label, not by the order the rows named them.
         columnItems.SortByImage();

         int
            iColumnItemCount = columnItems.Count;
         int
            iRowCount = 0;

         if ( this.map.YObjects != null )
         {
            iRowCount = this.map.YObjects.Count;
         }

         // With no YObjects or no aspect columns, the matrix is 0 by 0.
         if ( iRowCount == 0 || iColumnItemCount == 0 )
         {
            anObject.MatrixSize = new Size( 0, 0 );
            return;
         }

         // The extra row and column hold headers. For example, 5 YObjects and 3 aspects give a
         // width of 4 and a height of 6 under XY, and the reverse under YX.
         if ( this.map.Axis == "YX" )
         {
            int
               iTemp = iRowCount;
            iRowCount = iColumnItemCount;
            iColumnItemCount = iTemp;
         }

         anObject.MatrixSize = new Size( iColumnItemCount + 1, iRowCount + 1 );
         AlfaMatrixItem
            item = null;
         // The corner cell 0,0 gets the XObject label and icon only when xObject is among
         // map.XObjects.
         int
            index = this.map.XObjects.Rows.IndexOf( this.xObject );

         if ( index != -1 )
         {
            string
               sButtonName = "";
            AlfaRefImage
               xObjectImage = this.map.GetAxisRefImage( this.map.XObjects, index, ref sButtonName );

            item = anObject.CreateItem( 0, 0, xObjectImage );
            Cntx.GetClassName( xObjectImage.Reference );
            item.Picture = this.map.GetObjectIcon( anObject, this.map.XObjects, index, sButtonName );
         
            if ( this.map.MapDef.UseAxisClassColor )
            {
               item.BColor = GetClassBColor( anObject, xObjectImage.Reference, sButtonName );
               item.FColor = GetClassFColor( anObject, xObjectImage.Reference, sButtonName );
            }
         }

         // Aspect headers go in row 0 under XY and in column 0 under YX, the reverse of the
         // YObject headers below.
         for ( int i = 0; i < columnItems.Count; i++ )
         {
            if ( this.map.Axis == "XY" )
            {
               item = anObject.CreateItem( 0, i + 1, columnItems[i] );
            }
            else
            {
               item = anObject.CreateItem( i + 1, 0, columnItems[i] );
            }

            // Class settings, when found, override the header picture and any non-transparent back
            // colour.
            AlfaInstRef
               pInstRef = instances.Find( columnItems[i].Reference );
         
            if ( pInstRef != null )
            {
               AlfaClassSettings
                  pClassSettings = Cntx.ModelSource.Solution.GetClassSettings( pInstRef.Instance.ClassAndStereotypeName, false );

               if ( pClassSettings != null )
               {
                  if ( !string.IsNullOrEmpty( pClassSettings.Picture ) )
                  {
                     item.Picture = pClassSettings.Picture;
                  }

                  if ( pClassSettings.BackColor != Color.Transparent )
                  {
                     item.BColor = pClassSettings.BackColor;
                  }
               }
            }

            // The header hint repeats the ShortName(Name) label.
            anObject.GetCell( item.Row, item.Column ).Hint = columnItems[i].Image;
         }

         // YObject headers take the other axis, with icon and optional class colours like the
         // corner cell.
         for ( int i = 0; i < this.map.YObjects.Count; i++ )
         {
            Cntx.GetClassName( this.map.YObjects[i].Reference );
            string
               sButtonName = "";
            AlfaRefImage
               axisRefImage = this.map.GetAxisRefImage( this.map.YObjects, i, ref sButtonName );

            if ( this.map.Axis == "XY" )
            {
               item = anObject.CreateItem( i + 1, 0, axisRefImage );
            }
            else
            {
               item = anObject.CreateItem( 0, i + 1, axisRefImage );
            }

            item.Picture = this.map.GetObjectIcon( anObject, this.map.YObjects, i, sButtonName );
         
            if ( this.map.MapDef.UseAxisClassColor )
            {
               item.BColor = GetClassBColor( anObject, axisRefImage.Reference, sButtonName );
               item.FColor = GetClassFColor( anObject, axisRefImage.Reference, sButtonName );
            }

            anObject.GetCell( item.Row, item.Column ).Hint = item.Image;
         }

         // Body cells still without a hint get the aspect label and the YObject image on two
         // lines.
         for ( int i = 0; i < columnItems.Count; i++ )
         {
            for ( int j = 0; j < this.map.YObjects.Count; j++ )
            {
               AlfaMatrixCell
                  pCell = anObject.GetCell( j + 1, i + 1 );

               if ( this.map.Axis == "YX" )
               {
                  pCell = anObject.GetCell( i + 1, j + 1 );
               }

               if ( pCell.Hint == "" )
               {
                  pCell.Hint = columnItems[i] + "\r\n" + this.map.YObjects.GetRefImage( j, " " );
               }
            }
         }
         
         int
            icObject = ds.Columns.IndexOf( "Object" ),
            icXObject = ds.Columns.IndexOf( "XObject" ),
            icYObject = ds.Columns.IndexOf( "YObject" );

         for ( int i = 0; i < ds.Count; i++ )
         {
            AlfaReference
               aRef = ds[i].GetReference( icObject );
            string
               sCname = Cntx.GetClassName( aRef );
            string
               sObjectStereotype = ds.GetString( i, "ObjectStereotype" );
            AlfaReference
               anXObject = ds[i].GetReference( icXObject );
            AlfaReference
               aYObject = ds[i].GetReference( icYObject );
            // Rows whose YObject is not on the axis, or that have no state image, produce no
            // items.
            int
               iRow = this.map.YObjects.Rows.IndexOf( aYObject );

            if ( iRow == -1)
            {
               continue;
            }

            AlfaRefImage
               pState = this.map.GetStateImage( i ); // state

            if ( pState == null )
            {
               continue;
            }
            
            string
               sAspects = ds.GetString( i, "AspectRef" );
            string
               sIconFile = ds.GetString( i, "ObjectIcon" );

            AlfaRefArray
               aAspects = new AlfaRefArray( sAspects, ',' );

            // One item is made for each listed aspect that has a column, so a row naming two
            // aspects fills two cells. Aspects without a column are skipped.
            for ( int k = 0; k < aAspects.Count; k++ )
            {
               int
                  iIndex = columnItems.IndexOf( aAspects[k] );
               
               if ( iIndex == -1 )
               {
                  continue;
               }
               
               if ( this.map.Axis == "XY" )
               {
                  item = anObject.CreateItem( iRow + 1, iIndex + 1, pState );
               }
               else
               {
                  item = anObject.CreateItem( iIndex + 1, iRow + 1, pState );
               }

               string
                  sAspect = "";
            
               if ( ds.GetColIndex( "Aspect" ) != -1 )
               {
                  sAspect = ds.GetString( i, "Aspect" );
               }

               // The row's own icon is used first; when it is empty, the class picture from the
               // map definition is used.
               item.Picture = sIconFile;

               if ( item.Picture == "" )
               {
                  item.Picture = this.map.MapDef.GetClassPicture( anObject, sCname, sObjectStereotype );
               }

               item.BColor = GetClassBColor( anObject, ds[i].Reference, sObjectStereotype );
               item.FColor = GetClassFColor( anObject, ds[i].Reference, sObjectStereotype );
               // UserData joins the object reference text, the row's class id, an underscore and
               // the raw AspectRef string.
               item.UserData = aRef.ToString() + ds[i].Reference.ClassId + "_" + sAspects;

               // iBA items are filled by FillBusinessAppraisalItem and get no time info,
               // attributes or service decoration.
               if ( item.Reference.ClassId == this.iBA )
               {
                  item.Category = "BA";
                  FillBusinessAppraisalItem( anObject, item, sAspect );
                  continue;
               }
            
               // When either date column is missing, the tag still gets a StartEndObject, with
               // both dates set to MinValue.
               if ( bTimeInfo )
               {
                  if ( ds.GetColIndex( "StartDate" ) != -1 && ds.GetColIndex( "EndDate" ) != -1 )
                  {
                     item.Tag = new StartEndObject( ds.GetDate( i, "StartDate" ), ds.GetDate( i, "EndDate" ) );
                  }
                  else
                  {
                     item.Tag = new StartEndObject( DateTime.MinValue, DateTime.MinValue );
                  }
               }

               // Attributes are added only in vertical orientation with ShowAttributes on.
               if ( anObject.Orientation == POOrientation.Vertical && this.map.ShowAttributes )
               {
                  string
                     sObjectState = ds.GetString( i, "ObjectState", false );
                  string
                     sBSState = ds.GetString( i, "BSState" );
                  CreateItemAttributes( item, sObjectState, sBSState, sAspect );
               }

               // Service decoration is added only when bServiceInfo is set.
               if ( !bServiceInfo )
               {
                  continue;
               }
            
               CreateServiceDecoration( anObject, item, ds[i].Reference, aRef, anXObject );
            }
         }
      }
   }
}
