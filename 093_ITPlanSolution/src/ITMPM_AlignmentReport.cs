/*
 * Builds a compliance matrix for a map. OnGetData reads CompareMode and ViewType from the context,
 * reads the ITMap, and calls either CreateTacticalView or CreateOperationalView. That method
 * removes one class of state rows from map.States and files them in alignmentTable under a key
 * made of Object, XObject, YObject and Aspect. CompleteMapItemCreation builds the same key for
 * items of the other class and colours the item's mark compliant when an entry exists. In compare
 * mode the shown rows are first filtered by the map's start and end dates and merged per key. The
 * result also gets a date glyph.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   ///<summary>
   /// Class implements the PresentationObject handler for the alignment report
   ///</summary>
   [AlfaCore.AlfaClass( "PresentationObjectHandler" )]
   public class ITMPM_AlignmentReport : ITMap_Handler
   {
      /// <summary>Indicates if the report is for strategic compliance comparison.</summary>
      protected bool
         bCompareMode;

      /// <summary>Indicates if the report is tactical view.</summary>
      protected bool
         bTacticalView;

      /// <summary>
      /// Hashtable for operational/tactical view mapping>
      /// </summary>
      private Hashtable
         alignmentTable = new Hashtable();

      /// <summary>Color for compliance legend>
      protected Color
         strategyColor = Color.Green;

      /// <summary>Color for non-compliance legend>
      protected Color
         nonStrategyColor = Color.Red;

      /// <summary>
      /// Initializes a new instance of the <see cref="ITMPM_AlignmentReport"/> class.
      /// </summary>
      public ITMPM_AlignmentReport() : base()
      {
      }

      /// <summary>
      /// Displays the matrix.
      /// </summary>
      /// <param name="anObject">[In] A matrix</param>
      [AlfaCore.AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
      public virtual void OnGetData( AlfaMatrix anObject )
      {
         // Any exception from the steps below is recorded on the matrix's ErrorState instead of
         // escaping the handler.
         try
         {
            // Both flags must be set before CreateObjectMap and CreateLegend run, because those
            // methods read bTacticalView and bCompareMode.
            this.bCompareMode = Cntx.GetBoolValue( anObject.ContextReference, "CompareMode" );
            string
               sViewType = Cntx.GetStrValue( anObject.ContextReference, "ViewType" );
            // The match is exact and case-sensitive, so any other ViewType value gives the
            // operational view.
            this.bTacticalView = sViewType.Equals( "TacticalView" );
            // alignmentTable lives on the handler between refreshes; clearing it stops keys from
            // an earlier call from marking items compliant.
            this.alignmentTable.Clear();
            // CreateLegend clones this font for the legend and every caption, so it has to be set
            // first.
            anObject.DecorationFont = new Font( "Wingdings", 10, FontStyle.Bold );
            // Start time for the build-duration caption written at the end for large maps.
            DateTime
               dtStart = DateTime.Now;

            Init( anObject );
            this.map = CreateObjectMap( anObject );

            // A null map ends the call quietly, before any buttons, items or legend are set.
            if ( this.map == null )
            {
               return;
            }
            
            SetButtons( anObject );

            // With no state data set, the buttons are set but no items or legend are built.
            if ( this.map.States == null )
            {
               return;
            }

            this.map.SetMapViewObjectFilter();
            // This caption stays for map views; for other views it is cleared at the end of the
            // method.
            anObject.CaptionBarString = SolTr.Translate( "No objects are hidden." );
            AlfaRefArray
               aHidden = Cntx.GetRefArrayValue( anObject.BaseReference, "HiddenObjects" );
         
            // The count is the number of references in the base object's HiddenObjects array, e.g.
            // 3 gives "3 objects are hidden.".
            if ( aHidden.Count != 0 )
            {
               anObject.CaptionBarString = String.Format( SolTr.Translate( "{0} objects are hidden." ), aHidden.Count );
            }

            ITMap.ClearAspects( Cntx, this.map.States, this.map.Aspects, this.map.HideMissmatchedAspects );

            // Only the exact string "Process" gives vertical orientation; every other value gives
            // horizontal.
            if ( this.map.Orientation == "Process" )
            {
               anObject.Orientation = POOrientation.Vertical;
            }
            else
            {
               anObject.Orientation = POOrientation.Horizonatl;
            }

            // This runs before SetMatrixSize and CreateMapItems because it removes rows from
            // map.States and fills alignmentTable, which CompleteMapItemCreation consults when
            // items are made.
            if ( this.bTacticalView )
            {
               CreateTacticalView( anObject );
            }
            else
            {
               CreateOperationalView( anObject );
            }

            SetMatrixSize( anObject );
            CreateMapItems( anObject, AppViewMode.Design, false, false, this.map.ShowTimeInfo, this.map.ShowServices );

            MatrixUtil
               joiner = new MatrixUtil();

            joiner.RemoveEqualItems( anObject, this.map.JoinItems );
         
            // Optimization is skipped only for a condensed layout without joining. It is keyed on
            // UserData, which CompleteMapItemCreation suffixes with _Yes or _No.
            if ( this.map.Orientation == "Process" )
            {
               if ( !this.map.CondensedLayout || this.map.JoinItems )
               {
                  joiner.OptimizeLayoutHor( anObject, "UserData" );
               }

               if ( this.map.JoinItems )
               {
                  joiner.JoinItemsHor( anObject, true );
               }
            }
            else
            {
               if ( !this.map.CondensedLayout || this.map.JoinItems )
               {
                  joiner.OptimizeLayoutVer( anObject, "UserData" );
               }

               if ( this.map.JoinItems )
               {
                  joiner.JoinItemsVer( anObject, true );
               }
            }
         
            CreateLegend( anObject );
         
            // Map views keep the hidden-objects caption, other views get a blank one; only maps
            // with more than 1000 state rows report their object count and build time.
            if ( baseClassName != "ITMapView" )
               anObject.CaptionBarString = "";
         
            // The count is taken after the view methods removed rows. For example, 1200 remaining
            // rows replace either earlier caption with the count and the elapsed TimeSpan text.
            if ( this.map.States.Count > 1000 )
            {
               DateTime
                  dtEnd = DateTime.Now;
               TimeSpan
                  interval = dtEnd.Subtract( dtStart );
               string
                  sTimeInterval = interval.ToString();

               anObject.CaptionBarString = string.Format( SolTr.Translate( "The matrix contains {0} objects. The matrix was created in {1}." ), this.map.States.Count, sTimeInterval );
            }
         }
         catch ( System.Exception anEx )
         {
            // The partially built matrix stays as it is; only the error state marks the failure.
            anObject.ErrorState.Set( anEx, AppError.Error );
         }
      }

      /// <summary>
      /// Creates the matrix legend.
      /// </summary>
      /// <param name="anObject">[in] Matrix object</param>
      /// <returns>Returns the legend object.</returns>
      public override AlfaPOLegend CreateLegend( AlfaMatrix anObject )
      {
         ITMapDef.CreateMapDef( Cntx );

         AlfaPOLegend
            o = anObject.CreateLegend();

         o.Layout = AlfaPOLegendLayoutType.Horizontal;
         o.Font = anObject.DecorationFont;

         AlfaPOLegendGroup
            g = o.CreateGroup();

         // The group title follows the current view, matching the pair of levels compared in
         // CompleteMapItemCreation.
         if ( this.bTacticalView )
         {
            g.Text = SolTr.Translate("Tactical/Strategic Compliance");
         }
         else
         {
            g.Text = SolTr.Translate("Operational/Tactical Compliance");
         }

         // Two columns hold the Compliant and Not Compliant entries side by side.
         g.ColumnCount = 2;

         // Both compliance entries use the same glyph and code point. Only the caption colours
         // strategyColor and nonStrategyColor tell them apart, the same colours given to the item
         // text marks.
         AlfaPOLegendItem
            li = g.CreateRectangleWithCaption( SolTr.Translate("Compliant"), "¬" );

         li.UnicodeChar = "x2736";
         li.CaptionFont = (Font) anObject.DecorationFont.Clone();
         li.CaptionForeColor = this.strategyColor;

         AlfaPOLegendItem
            li1 = g.CreateRectangleWithCaption( SolTr.Translate("Not Compliant"), "¬" );

         li1.UnicodeChar = "x2736";
         li1.CaptionFont = (Font) anObject.DecorationFont.Clone();
         li1.CaptionForeColor = this.nonStrategyColor;

         // This second group explains the three date glyphs that CompleteMapItemCreation adds in
         // compare mode. The one-date-only entries are Gold, as the cells are.
         if ( this.bCompareMode )
         {
            g = o.CreateGroup();
            g.Text = SolTr.Translate("Date Comparison");
            g.ColumnCount = 4;

            AlfaPOLegendItem
               li2Compare = g.CreateRectangleWithCaption( SolTr.Translate("Support is defined for Date 1 and Date 2."), "ó" );

            li2Compare.UnicodeChar = "x2B04";
            li2Compare.CaptionFont = (Font) anObject.DecorationFont.Clone();
            li2Compare.CaptionForeColor = this.strategyColor;
         
            AlfaPOLegendItem
               li3Compare = g.CreateRectangleWithCaption( SolTr.Translate("Support is defined for Date 1 only."), "ï" );

            li3Compare.CaptionFont = (Font) anObject.DecorationFont.Clone();
            li3Compare.UnicodeChar = "x21E6";
            li3Compare.CaptionForeColor = Color.Gold;
         
            AlfaPOLegendItem
               li4Compare = g.CreateRectangleWithCaption( SolTr.Translate("Support is defined for Date 2 only."), "ð" );

            li4Compare.CaptionFont = (Font) anObject.DecorationFont.Clone();
            li4Compare.UnicodeChar = "x21E8";
            li4Compare.CaptionForeColor = Color.Gold;
         }

         if ( anObject != null )
         {
            // The fonts come from the map definition and are cloned, so later changes on the
            // matrix leave the MapDef fonts as they were.
            anObject.ItemFont = (Font) this.map.MapDef.ItemFont.Clone();
            anObject.AttributeFont = (Font) this.map.MapDef.AttributeFont.Clone();
         }

         return o;
      }

      /// <summary>
      /// Creates the object map.
      /// </summary>
      /// <param name="anObject">[IN] Matrix object</param>
      /// <returns>Returns the object map.</returns>
      protected virtual ITMap CreateObjectMap( AlfaPresentationObject anObject )
      {
         // The Show flags below are set after ReadSettings, so they override whatever the context
         // settings loaded.
         ITMap
            aMap = ITMap.CreateITMap( Cntx, this.mapRef );

         aMap.ReadSettings( anObject.ContextReference );
         aMap.ShowNotepad = false;
         aMap.ShowTimeInfo = false;
         aMap.ShowServices = false;
         aMap.ShowRetiredBS = false;
         aMap.ShowTacticalBusinessSupport = true;
         // Operational support is read only for the operational view; this depends on OnGetData
         // setting bTacticalView before this call.
         aMap.ShowOperationalBusinessSuport = !this.bTacticalView;
         aMap.ShowBusinessAppraisal = false;
         
         // The operational view clears the map's strategy reference before reading.
         if ( !this.bTacticalView )
         {
            aMap.StrategyRef = AlfaReference.Empty;
         }

         // Map-view settings are applied only when the handler's base class is ITMapView, and they
         // are applied before Read.
         if ( this.baseClassName == "ITMapView" )
         {
            aMap.InitializeFromMapView( anObject.BaseReference );
         }

         aMap.Read();

         return aMap;
      }

      /// <summary>
      /// Sets the object button.
      /// </summary>
      /// <param name="anObject">[IN] A presentation object</param>
      protected override void SetButtons( AlfaPresentationObject anObject )
      {
         base.SetButtons( anObject );
         AlfaButton
            b = anObject.FindButtonByName("MapView");

         // The MapView button is shown only when the base reference's class is ITMapView. If no
         // button has that name, nothing happens.
         if ( b != null )
         {
            if ( Cntx.GetClassName( anObject.BaseReference ) == "ITMapView" )
            {
               b.Visible = true;
               return;
            }

            b.Visible = false;
         }
      }

      /// <summary>
      /// Creates the tactical view
      /// </summary>
      /// <param name="anObject">[in] The matrix object</param>
      private void CreateTacticalView( AlfaMatrix anObject )
      {
         if ( this.map == null || this.map.States == null )
         {
            return;
         }
         
         // Per key, this table collects the iTBS rows that pass the compare-mode date filter. They
         // are merged back into States as one row after the loop.
         Hashtable
            workaround = new Hashtable();

         // The loop runs backwards because rows are removed by index; going forward would skip the
         // row after each removal.
         for ( int i = this.map.States.Count - 1; i >= 0; i-- )
         {
            AlfaReference
               aDeliverable = this.map.States.GetReference( i, "Object" );
            AlfaReference
               anXObject = this.map.States.GetReference( i, "XObject" );
            AlfaReference
               aYObject = this.map.States.GetReference( i, "YObject" );
            
            // The key joins Object, XObject and YObject with underscores, e.g. A_X_Y, and becomes
            // A_X_Y_S when the Aspect is S. CompleteMapItemCreation builds the same key for its
            // lookup.
            string
               sRefLine = 
                  aDeliverable + "_" +
                  anXObject.ToString() + "_" +
                  aYObject.ToString();

            string
               sAspect = this.map.States.GetString( i, "Aspect" );

            if ( sAspect != "" )
            {
               sRefLine = sRefLine + "_" + sAspect;
            }

            // In compare mode, an iTBS row is dropped when neither map.StartDate nor map.EndDate
            // falls in its range; otherwise it moves to workaround. Outside compare mode, iTBS
            // rows stay in States untouched.
            if ( this.map.States[i].Reference.ClassId == this.iTBS &&
                 this.bCompareMode )
            {
               DateTime
                  dtStart = this.map.States.GetDate( i, "StartDate" ),
                  dtEnd = this.map.States.GetDate( i, "EndDate" );

               if ( !DateTimeUtil.IsInInterval( this.map.StartDate, dtStart, dtEnd ) &&
                    !DateTimeUtil.IsInInterval( this.map.EndDate, dtStart, dtEnd ) )
               {
                  this.map.States.Rows.RemoveAt( i );
               }
               else
               {
                  AlfaDataSetRowArray
                     aRows = (AlfaDataSetRowArray) workaround[ sRefLine ];

                  if ( aRows == null )
                  {
                     aRows = new AlfaDataSetRowArray();
                     workaround.Add( sRefLine, aRows );
                  }
                  
                  aRows.Add( this.map.States[ i ] );
                  this.map.States.Rows.RemoveAt( i );
               }
            }
            else if ( this.map.States[i].Reference.ClassId == this.iSBS )
            {
               // iSBS rows leave States and are grouped in alignmentTable by key. They become no
               // items, but they mark the iTBS items with the same key as compliant.
               AlfaDataSetRowArray
                  aRows = (AlfaDataSetRowArray) this.alignmentTable[ sRefLine ];

               if ( aRows == null )
               {
                  aRows = new AlfaDataSetRowArray();
                  this.alignmentTable.Add( sRefLine, aRows );
               }
                  
               aRows.Add( this.map.States[ i ] );
               this.map.States.Rows.RemoveAt( i );
            }
         }

         // Each group of rows kept by the date filter is merged into a single row spanning its
         // dates.
         if ( this.bCompareMode )
         {
            IDictionaryEnumerator
               denum = workaround.GetEnumerator();

            while ( denum.MoveNext() )
            {
               AlfaDataSetRowArray
                  aRows = (AlfaDataSetRowArray) denum.Value;
               DateTime
                  dtStart = DateTime.MinValue,
                  dtEnd = DateTime.MinValue;
               // The column indexes come from States; the grouped rows were taken from it, so they
               // share its columns.
               int
                  iStartCol = this.map.States.GetColIndex( "StartDate" ),
                  iEndCol = this.map.States.GetColIndex( "EndDate" );

               // DateTime.MinValue counts as unset. For example, starts of day 5 and day 2 with
               // ends of day 10 and day 8 give a range from day 2 to day 10.
               for ( int i = 0; i < aRows.Count; i++ )
               {
                  DateTime
                     aStart = aRows[i].GetDate( iStartCol );

                  if ( aStart != DateTime.MinValue )
                  {
                     if ( dtStart == DateTime.MinValue )
                     {
                        dtStart = aStart;
                     }
                     else
                     {
                        dtStart = DateTimeUtil.Min( dtStart, aStart );
                     }
                  }

                  aStart = aRows[i].GetDate( iEndCol );
                  
                  if ( aStart != DateTime.MinValue )
                  {
                     if ( dtEnd == DateTime.MinValue )
                     {
                        dtEnd = aStart;
                     }
                     else
                     {
                        dtEnd = DateTimeUtil.Max( dtEnd, aStart );
                     }
                  }
               }

               // Only the group's first row goes back, carrying the merged range; the other rows
               // are discarded. A group with no dates set keeps MinValue in both columns.
               aRows[0][iStartCol].Set( dtStart );
               aRows[0][iEndCol].Set( dtEnd );
               this.map.States.Rows.Add( aRows[0] );
            }
         }
      }

      /// <summary>
      /// Creates the operational view
      /// </summary>
      /// <param name="anObject">[in] The matrix object</param>
      private void CreateOperationalView( AlfaMatrix anObject )
      {
         if ( this.map == null || this.map.States == null )
         {
            return;
         }

         // This is the same procedure as CreateTacticalView one level lower: iOBS rows are
         // date-filtered and merged, and iTBS rows become alignment entries.
         Hashtable
            workaround = new Hashtable();

         // The loop runs backwards because the body removes rows by index.
         for ( int i = this.map.States.Count - 1; i >= 0; i-- )
         {
            AlfaReference
               aDeliverable = this.map.States.GetReference( i, "Object" );
            AlfaReference
               anXObject = this.map.States.GetReference( i, "XObject" );
            AlfaReference
               aYObject = this.map.States.GetReference( i, "YObject" );
            
            string
               sRefLine = 
                  aDeliverable + "_" +
                  anXObject.ToString() + "_" +
                  aYObject.ToString();

            string
               sAspect = this.map.States.GetString( i, "Aspect" );

            if ( sAspect != "" )
            {
               sRefLine = sRefLine + "_" + sAspect;
            }

            // In compare mode, iOBS rows that cover neither map date are dropped and the rest are
            // grouped by key. Outside compare mode they stay in States.
            if ( this.map.States[i].Reference.ClassId == this.iOBS &&
                 this.bCompareMode )
            {
               DateTime
                  dtStart = this.map.States.GetDate( i, "StartDate" ),
                  dtEnd = this.map.States.GetDate( i, "EndDate" );

               if ( !DateTimeUtil.IsInInterval( this.map.StartDate, dtStart, dtEnd ) &&
                    !DateTimeUtil.IsInInterval( this.map.EndDate, dtStart, dtEnd ) )
               {
                  this.map.States.Rows.RemoveAt( i );
               }
               else
               {
                  AlfaDataSetRowArray
                     aRows = (AlfaDataSetRowArray) workaround[ sRefLine ];

                  if ( aRows == null )
                  {
                     aRows = new AlfaDataSetRowArray();
                     workaround.Add( sRefLine, aRows );
                  }
                  
                  aRows.Add( this.map.States[ i ] );
                  this.map.States.Rows.RemoveAt( i );
               }
            }
            else if ( this.map.States[i].Reference.ClassId == this.iTBS )
            {
               // iTBS rows are taken out of States into alignmentTable, where they mark matching
               // iOBS items as compliant.
               AlfaDataSetRowArray
                  aRows = (AlfaDataSetRowArray) this.alignmentTable[ sRefLine ];

               if ( aRows == null )
               {
                  aRows = new AlfaDataSetRowArray();
                  this.alignmentTable.Add( sRefLine, aRows );
               }
                  
               aRows.Add( this.map.States[ i ] );
               this.map.States.Rows.RemoveAt( i );
            }
         }

         // Each surviving group is merged into one row with the earliest start and latest end that
         // are set, then re-added.
         if ( this.bCompareMode )
         {
            IDictionaryEnumerator
               denum = workaround.GetEnumerator();

            while ( denum.MoveNext() )
            {
               AlfaDataSetRowArray
                  aRows = (AlfaDataSetRowArray) denum.Value;
               DateTime
                  dtStart = DateTime.MinValue,
                  dtEnd = DateTime.MinValue;
               int
                  iStartCol = this.map.States.GetColIndex( "StartDate" ),
                  iEndCol = this.map.States.GetColIndex( "EndDate" );

               for ( int i = 0; i < aRows.Count; i++ )
               {
                  DateTime
                     aStart = aRows[i].GetDate( iStartCol );

                  if ( aStart != DateTime.MinValue )
                  {
                     if ( dtStart == DateTime.MinValue )
                     {
                        dtStart = aStart;
                     }
                     else
                     {
                        dtStart = DateTimeUtil.Min( dtStart, aStart );
                     }
                  }

                  aStart = aRows[i].GetDate( iEndCol );
                  
                  if ( aStart != DateTime.MinValue )
                  {
                     if ( dtEnd == DateTime.MinValue )
                     {
                        dtEnd = aStart;
                     }
                     else
                     {
                        dtEnd = DateTimeUtil.Max( dtEnd, aStart );
                     }
                  }
               }

               // The first row of the group carries the merged range back into States; the other
               // rows are discarded.
               aRows[0][iStartCol].Set( dtStart );
               aRows[0][iEndCol].Set( dtEnd );
               this.map.States.Rows.Add( aRows[0] );
            }
         }
      }

      /// <summary>
      /// Completes the map items creation.
      /// </summary>
      protected override void CompleteMapItemCreation( AlfaDataSet ds, int iRow, AlfaMatrixItem anItem )
      {
         AlfaReference
            aReference = ds[iRow].Reference;
         // Only items of the class shown in the current view get a mark: iOBS for operational and
         // iTBS for tactical. Any other item returns unchanged.
         int
            iClassId = this.iOBS;

         if ( this.bTacticalView )
         {
            iClassId = this.iTBS;
         }

         if ( aReference.ClassId != iClassId )
         {
            return;
         }

         AlfaReference
            aDeliverable = ds.GetReference( iRow, "Object" );
         AlfaReference
            anXObject = ds.GetReference( iRow, "XObject" );
         AlfaReference
            aYObject = ds.GetReference( iRow, "YObject" );
         // The implicit string conversion gives the same key format that the view methods built
         // with ToString.
         string
            sRefLine = 
               aDeliverable + "_" +
               anXObject + "_" +
               aYObject;

         string
            sAspect = this.map.States.GetString( iRow, "Aspect" );

         if ( sAspect != "" )
         {
            sRefLine = sRefLine + "_" + sAspect;
         }

         AlfaDataSetRowArray
            aRows = new AlfaDataSetRowArray();
         // Any alignmentTable entry under this key makes aRows non-empty, and so makes the item
         // compliant.
         AlfaDataSetRowArray
            alignmentRows = (AlfaDataSetRowArray) this.alignmentTable[ sRefLine ];

         if ( alignmentRows != null )
         {
            aRows.Add( alignmentRows );
         }

         // Process orientation puts the mark in a caption text item; other orientations use a
         // details item.
         MatrixTextItem
            mti = new MatrixTextItem( this.Cntx.ModelSource.GuiScheme, "", MatrixTextItemType.Caption );

         if ( this.map.Orientation != "Process" )
         {
            mti = new MatrixTextItem( this.Cntx.ModelSource.GuiScheme, "", MatrixTextItemType.Details );
         }

         anItem.TextItems.Add( mti );
         mti.FColor = Color.White;
         
         // The same glyph is used in both cases; the colour and the _Yes or _No suffix carry the
         // result. For example, UserData "k" becomes "k_Yes".
         if ( aRows.Count != 0 )
         {
            mti.Text = "¬";
            mti.FColor = this.strategyColor;
            anItem.UserData = (string) anItem.UserData + "_Yes";
         }
         else
         {
            mti.Text = "¬";
            mti.FColor = this.nonStrategyColor;
            anItem.UserData = (string) anItem.UserData + "_No";
         }

         // The date mark is added only in compare mode with Process orientation.
         if ( !this.bCompareMode || this.map.Orientation != "Process" )
         {
            return;
         }

         MatrixTextItem
            mti2 = new MatrixTextItem( this.Cntx.ModelSource.GuiScheme, ".", MatrixTextItemType.Details );
         anItem.TextItems.Add( mti2 );
         DateTime
            dtStart = this.map.States.GetDate( iRow, "StartDate" ),
            dtEnd = this.map.States.GetDate( iRow, "EndDate" );
         // The flags say whether the map's start and end dates fall in the row's merged range.
         // Both true gives a green glyph and both false a red one; otherwise a Gold glyph shows
         // which date alone is covered.
         bool
            isInterval = DateTimeUtil.IsInInterval( this.map.StartDate, dtStart, dtEnd ),
            isInterval2 = DateTimeUtil.IsInInterval( this.map.EndDate, dtStart, dtEnd );

         if ( isInterval && isInterval2 )
         {
            mti2.FColor = Color.Green;
            mti2.Text = "ó";
         }
         else if ( !isInterval && !isInterval2 )
         {
            mti2.FColor = Color.Red;
            mti2.Text = "ó";
         }
         else if ( isInterval )
         {
            mti2.FColor = Color.Gold;
            mti2.Text = "ï";
         }
         else if ( isInterval2 )
         {
            mti2.FColor = Color.Gold;
            mti2.Text = "ð";
         }
      }
   }
}
