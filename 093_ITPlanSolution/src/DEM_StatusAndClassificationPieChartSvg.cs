/*
 * Counts demands for a pie chart, per classification or per status depending on the context value
 * Mode. OnGetData combines the optional status set, the optional classification set, a
 * creation-date range from StartYear and EndYear, and a link to the base object into one query. It
 * then tallies the returned rows into one slice per header. Headers come from the selected values
 * or, when none are selected, from all known classifications or from the statuses of the Demand
 * release status definition. Errors, including a missing status definition, are reported through
 * ErrorState.
 */
using System;
using System.Text;
using System.Drawing.Drawing2D;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution {
  [AlfaClass( "PresentationObjectHandler" )]
  public class DEM_StatusAndClassificationPieChartSvg : AlfaExecutable {

    public DEM_StatusAndClassificationPieChartSvg() {
    }


    [AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
    public virtual void OnGetData( AlfaPresentationBusinessGraphics anObject ) {


      try
      {


        AlfaSql anSql = new AlfaSql( "Demand", "Demand.Status,Demand.Classification", "" );
        anSql.SetVersion5();

        string sSearchBy = "";


        string sMode = ( string )Cntx.GetStrValue( anObject.ContextReference, "Mode" );
  
        string sStatusSet = (string)Cntx.GetStrValue( anObject.ContextReference, "StatusSet" );
        AlfaStrArray aStats = new AlfaStrArray();
        aStats.SetFromText( sStatusSet );
        if ( aStats.Count > 0 )
        {
          // Each given group adds its own OR block, and the outer AND wraps all blocks, so a
          // demand must satisfy every group that was given.
          sSearchBy += " ( OR ";
          sSearchBy = sSearchBy + " Demand.Status IN " + aStats.ToString_NativeSql();
          sSearchBy += " ) ";
        }

        sStatusSet = ( string )Cntx.GetStrValue( anObject.ContextReference, "ClassificationSet" );
        AlfaStrArray aClassification = new AlfaStrArray();
        aClassification.SetFromText( sStatusSet );
        if ( aClassification.Count > 0 )
        {
          sSearchBy += " ( OR ";
          for ( int i = 0; i < aClassification.Count; i++ )
          {
            // One text search per classification, so a demand matches if any selected
            // classification appears in its classification text.
            sSearchBy = sSearchBy + " " + CommonUtil.GetSearchInTextSql( "Demand.Classification", aClassification[i] );
          }
          sSearchBy += " ) ";
        }


        string sYear = Cntx.GetStrValue( anObject.ContextReference, "StartYear" );
        int iStartYear = DateTime.Today.Year;
        // An empty or unparseable year falls back to the current year.
        if ( sYear != "" )
        {
          try
          {
            iStartYear = int.Parse( sYear );
          }
          catch { }
        }
        DateTime d1 = new DateTime( iStartYear, 1, 1 );
        string sDate1 = Cntx.GetDateSqlString( d1 );

        sSearchBy += " (AND ";
        sSearchBy = sSearchBy + " Demand.CREATION_DATE >= '" + sDate1 + "' ";

        sYear = Cntx.GetStrValue( anObject.ContextReference, "EndYear" );
        int iEndYear = DateTime.Today.Year;
        if ( sYear != "" )
        {
          try
          {
            iEndYear = int.Parse( sYear );
          }
          catch { }
        }
        // The upper bound is January 1 of the year after EndYear, so the range is half-open: for
        // StartYear Y and EndYear Z, rows run from January 1 of Y up to but not including January
        // 1 of Z+1.
        DateTime d = new DateTime( iEndYear + 1, 1, 1 );
        string sDate = Cntx.GetDateSqlString( d );
        sSearchBy = sSearchBy + " Demand.CREATION_DATE < '" + sDate + "' ";
        sSearchBy += " )";

        AlfaStrArray asaYears = new AlfaStrArray();
        for (; iStartYear <= iEndYear; iStartYear++ )
        {
          asaYears.Add( iStartYear.ToString() );
        }


        // For organizational units, SearchFor picks the link. RequestingOrganization matches the
        // demand's requesting organization field, and any other value goes through the DemandArch
        // join, as every other base class does.
        if ( Cntx.GetClassName( anObject.BaseReference.ClassId ) == "OrgaUnit" )
        {
          string sText = Cntx.GetStrValue( anObject.ContextReference, "SearchFor" );

          string sOrganizationCond = "";
          if ( sText == "RequestingOrganization" )
          {
            sOrganizationCond = sOrganizationCond + " Demand.RequestingOrganization Contains '" + anObject.BaseReference + "'";
          }
          else
          {
            anSql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR\r\n";
            sOrganizationCond = sOrganizationCond + " DemandArch.Object CONTAINS '" + anObject.BaseReference + "' ";
          }

          sSearchBy = sSearchBy + "(OR "+ sOrganizationCond +" )";
        }
        else {
          anSql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR\r\n";
          sSearchBy = sSearchBy + " DemandArch.Object CONTAINS '" + anObject.BaseReference + "' ";
        }


        anSql.Where = "(AND " + sSearchBy + " )";
        AlfaDataSet ds = Cntx.GetDataSet( anSql );

        AlfaPiechartGraphics piechart = new AlfaPiechartGraphics();
        anObject.GraphicObject = piechart;
        piechart.ShowPersents = true;


        double[] adItemNumbers = new double[0];
        AlfaStrArray asaHeaders = new AlfaStrArray();

        if (sMode == "Classification") {
          piechart.Header = ITPlanSolution.SolTr.Translate("By Classification");
          if (aClassification.Count > 0) {
            asaHeaders = aClassification;
            adItemNumbers = new double[] { 1000 };
          }
          else {
            asaHeaders = DemandManager.GetDemandClassifications( Cntx );
          }

          if( asaHeaders.Count > 0 ) {
            adItemNumbers = new double[asaHeaders.Count];
            for ( int i = 0; i < adItemNumbers.Length; i++ ) {
              adItemNumbers[i] = 0;
            }

            // Each row's classification text is split into items, and each item found among the
            // headers adds one to its slice. A demand with two classifications therefore counts in
            // both slices, and the slice total can exceed the row count.
            for (int i = 0; i < ds.Count; i++) {
              string sClasses = ds.GetString(i, "Demand.Classification");
              AlfaStrArray asaClasses = new AlfaStrArray();
              asaClasses.SetFromText(sClasses);
              for (int j = 0; j < asaClasses.Count; j++ ) {
                int iIndex = asaHeaders.IndexOf(asaClasses[j]);
                if (iIndex >= 0) {
                  adItemNumbers[iIndex] = adItemNumbers[iIndex] + 1;
                }
              }
            }
          }

        }
        else if ( sMode == "Status" ) {
          piechart.Header = ITPlanSolution.SolTr.Translate("By Status");

          if ( aStats.Count > 0 )
          {
            AlfaReleaseStatusDef define = Cntx.ReleaseStatusManager.GetReleaseStatusDef( "Demand" );
            if ( define == null )
            {
              throw new AlfaSolutionException( ITPlanSolution.SolTr.Translate( "Release status definition is not defined" ) );
            }

            // Selected statuses are limited to those in the status definition, so any other status
            // gets no slice.
            asaHeaders = aStats.Intersection( new AlfaStrArray( define.StatusSet, ',' ) );
            adItemNumbers = new double[] { 1000 };
          }
          else
          {
            AlfaReleaseStatusDef define = Cntx.ReleaseStatusManager.GetReleaseStatusDef( "Demand" );
            if ( define == null )
            {
              throw new AlfaSolutionException( ITPlanSolution.SolTr.Translate( "Release status definition is not defined" ) );
            }

            asaHeaders = new AlfaStrArray( define.StatusSet, ',' );
          }

          if ( asaHeaders.Count > 0 ) {
            adItemNumbers = new double[asaHeaders.Count];
            int iSum = ds.Count;
            AlfaStrArray aValues = ds.GetColumnStrArray("Demand.Status", false);
            for ( int i = 0; i < adItemNumbers.Length; i++ ) {
              adItemNumbers[i] = 0;
            }

            // Rows whose status is not among the headers are not counted.
            for (int i = 0; i < aValues.Count; i++) {
              int iIndex = asaHeaders.IndexOf(aValues[i]);
              if (iIndex >= 0) {
                adItemNumbers[iIndex] = adItemNumbers[iIndex] + 1;
              }
            }
          }
        }


        // A Mode other than Classification or Status leaves the headers empty, so the chart gets
        // neither items nor a header.
        if ( asaHeaders.Count > 0 )
        {
          for ( int i = 0; i < asaHeaders.Count; i++ )
          {
            AlfaPiechartItem item = new AlfaPiechartItem( adItemNumbers[i] );
            // Slice labels are translated, while counts stay in header order.
            item.Text = Tr.TranslateMM( asaHeaders[i] );
            piechart.PiechartData.Add( item );
          }
    
        }
      }
      catch ( Exception anException ) {
        anObject.ErrorState.Set( anException, AppError.Error );
      }
    }

    /// <summary>
    /// Returns the row indices whose Demand.Status equals each requested status, grouped by status
    /// in aStats order. Example: statuses Open,Closed,Open with aStats Open give 0 and 2.
    /// </summary>
    private AlfaIntArray GetRowsIds(AlfaDataSet ds, AlfaStrArray aStats) {
      AlfaStrArray aValues = ds.GetColumnStrArray("Demand.Status", false);
      AlfaIntArray aIntValues = new AlfaIntArray();
      // collect requested values index in the dataset
      for (int i = 0; i < aStats.Count; i++) {
        string sLookFor = aStats[i];
        int fromRow = 0;
        while(true) {
          fromRow = aValues.IndexOf(sLookFor, fromRow);
          if (fromRow == -1) {
            break;
          }
          aIntValues.Add(fromRow);
          // Continue after the match just found; otherwise IndexOf would keep returning the same
          // row.
          fromRow = fromRow + 1;
        }
      }
      return aIntValues;
    }

  }
}
