/*
 * Draws a line chart with one series per demand status and one point per creation year. OnGetData
 * builds the same status, classification, year-range and base-object filter as the pie chart
 * handler. For each status, it then counts the returned rows created in each year of the range.
 * Series come from the selected StatusSet or, if none is selected, from the Demand release status
 * definition, and axis labels, series and values are added in matching order.
 */
using System;
using System.Drawing.Drawing2D;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass( "PresentationObjectHandler" )]
  public class DEM_StatusLineChartSvg : AlfaExecutable {

    public DEM_StatusLineChartSvg() {
    }


    [AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
    public virtual void OnGetData( AlfaPresentationBusinessGraphics anObject) {

      try {

        AlfaSql anSql = new AlfaSql( "Demand", "Demand.Status,Demand.CREATION_DATE", "" );
        anSql.SetVersion5();

        string sSearchBy = "";
        
        string sStatusSet = (string)Cntx.GetStrValue( anObject.ContextReference, "StatusSet" );
        AlfaStrArray aStats = new AlfaStrArray();
        aStats.SetFromText( sStatusSet );
        if ( aStats.Count > 0 )
        {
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
            sSearchBy = sSearchBy + " " + CommonUtil.GetSearchInTextSql( "Demand.Classification", aClassification[i] );
          }
          sSearchBy += " ) ";
        }


        string sYear = Cntx.GetStrValue( anObject.ContextReference, "StartYear" );
        int iStartYear = DateTime.Today.Year;
        if (sYear != "")
        {
          try 
          {
            iStartYear = int.Parse(sYear);
          }
          catch {}
        }
        DateTime d1 = new DateTime(iStartYear, 1, 1);
        string sDate1 = Cntx.GetDateSqlString( d1 );

        sSearchBy += " (AND ";
        sSearchBy = sSearchBy + " Demand.CREATION_DATE >= '" + sDate1 + "' ";

        sYear = Cntx.GetStrValue( anObject.ContextReference, "EndYear" );
        int iEndYear = DateTime.Today.Year;
        if (sYear != "")
        {
          try 
          {
            iEndYear = int.Parse(sYear);
          }
          catch {}
        }
        // An end year before the start year gives no chart at all. Equal years are widened by one
        // so the axis has two points: start and end both Y give the years Y and Y+1 and an upper
        // bound of January 1 of Y+2.
        if ( iEndYear < iStartYear )
        {
          anObject.GraphicObject = null;
          return;
        } 
        else if ( iEndYear <= iStartYear )
        {
          iEndYear = iStartYear + 1;
        }

        // Half-open upper bound: January 1 of the year after the end year.
        DateTime d = new DateTime( iEndYear + 1, 1, 1 );
        string sDate = Cntx.GetDateSqlString( d );
        sSearchBy = sSearchBy + " Demand.CREATION_DATE < '" + sDate + "' ";
        sSearchBy += " )";

        // One axis label per year from start to end inclusive; this loop uses up iStartYear.
        AlfaStrArray asaYears = new AlfaStrArray();
        for (; iStartYear <= iEndYear; iStartYear++) {
          asaYears.Add(iStartYear.ToString());
        }


        // Organizational units are matched by requesting organization when SearchFor is
        // RequestingOrganization; every other case uses the DemandArch join.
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


        AlfaLinechartGraphic barchart = new AlfaLinechartGraphic();
        anObject.GraphicObject = barchart;


        if ( ds != null ) {
 
          if (aStats.Count == 0)
          {
            AlfaReleaseStatusDef define = Cntx.ReleaseStatusManager.GetReleaseStatusDef( "Demand" );
            if ( define == null )
            {
              // Without a status definition, the line chart stays attached but has no data.
              return;
            }
            aStats = new AlfaStrArray( define.StatusSet, "," );
          }

          AlfaStrArray asaDsStats = ds.GetColumnStrArray("Demand.Status", false);
          AlfaObjectArray aoaValues = new AlfaObjectArray();
          // For each status, an array indexed like asaYears counts that status's rows by creation
          // year, and a year not on the axis is skipped.
          for (int j = 0; j < aStats.Count; j++) {
            string sStatus = aStats[j];
            double[] aItemValues = new double[asaYears.Count];
            for (int i = 0; i < aItemValues.Length; i++) {
              aItemValues[i] = 0;
            }

            aoaValues.Add(aItemValues);
            for (int i = 0; i < asaDsStats.Count; i++) {

              if(asaDsStats[i] != sStatus){
                continue;
              }

              DateTime dCreationDate = ds.GetDate(i, "Demand.CREATION_DATE");
              int iYear = dCreationDate.Year;
              int iCountIndex = asaYears.IndexOf(iYear.ToString());
              if (iCountIndex != -1) {
                aItemValues[iCountIndex] = aItemValues[iCountIndex] + 1;
              }
            }
          }

          for (int i = 0; i < asaYears.Count; i++) {
            string sAxisYear = asaYears[i];
            barchart.LinechartData.XAxis.Add(sAxisYear);
          }

          // Series are created in aStats order, so Series[j] lines up with aoaValues[j] below.
          for (int j = 0; j < aStats.Count; j++) {
            string s = aStats[j];
            barchart.LinechartData.CreateNewSerie(Tr.TranslateMM(s));
          }

          for (int j = 0; j < aoaValues.Count; j++) {
            double[] aItemValues = (double[])aoaValues[j];
            AlfaLineChartSerie serie = barchart.LinechartData.Series[j];
            for (int i = 0; i < aItemValues.Length; i++) {
              AlfaLinechartItem item = new AlfaLinechartItem(aItemValues[i]);
              serie.Items.Add(item);
            }
          }
        }
      }
      catch ( Exception anException ) {
        anObject.ErrorState.Set( anException, AppError.Error );
      }
    }


    /// <summary>
    /// Collects row indices for each requested status, grouped by status in aStats order.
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
          // Step past the match so the next IndexOf finds the following occurrence.
          fromRow = fromRow + 1;
        }
      }
      return aIntValues;
    }


  }
}
