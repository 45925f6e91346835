/*
 * Builds the list of demands that share architecture elements with the selected object, for a
 * presentation data set. OnGetData reads the similarity classes and the status filter from the
 * context and keeps only those of the base object's architecture elements whose class is in that
 * set. It then rewrites the Demand class entry's show and sort properties to qualified Demand
 * columns and queries demands joined through DemandArch. OnExecuteAction stores the "only my
 * objects" toggle in the context, and SetButtonCheckStates copies it into a field before the query
 * is built.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass( "PresentationObjectHandler" )]
    public class DEM_SimilarDemandsDataSet : ObjectRelationDataSet
    {

        /// <summary>
        /// Copy of the context flag ShowOnlyMyObjects, refreshed on each OnGetData call; when true,
        /// the query also requires the current user in Demand.ResponsibleUser.
        /// </summary>
        private bool bShowOnlyMyObs;

        public DEM_SimilarDemandsDataSet() 
        {
        }


        [AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
        public override void OnGetData( AlfaPresentationDataSet anObject )
        {
            try
            {
                // Cleared first so that each early return below leaves no result instead of a
                // previous data set.
                anObject.DataSet = null;

                ReadDefinition( anObject );

                // Must run before the query is built, because it sets bShowOnlyMyObs.
                SetButtonCheckStates( anObject );

                string sSimilaritiesSet = ( string )Cntx.GetStrValue( anObject.ContextReference, "SimilaritiesSet" );
                if ( sSimilaritiesSet == "" )
                {
                    return;
                }

                // Class names are compared with GetClassName results, so entries reading
                // Organization are rewritten to OrgaUnit before matching.
                sSimilaritiesSet = sSimilaritiesSet.Replace( "Organization", "OrgaUnit" );
                AlfaStrArray asaSimilaritiesSets = new AlfaStrArray();
                asaSimilaritiesSets.SetFromText( sSimilaritiesSet );

                string sStatuses = ( string )Cntx.GetStrValue( anObject.ContextReference, "Statuses", false );
                AlfaStrArray asaStatuses = new AlfaStrArray();
                asaStatuses.SetFromText( sStatuses );

                // select all elements in the current descedants of the selected object.
                AlfaRefArray araArchitecturElements = DemandManager.GetArchitectureElements( Cntx, anObject.BaseReference );
                // Walks backwards so that RemoveAt does not shift elements still to be checked;
                // only elements whose class is in the similarity set remain.
                for ( int i = araArchitecturElements.Count - 1; i >= 0; i-- )
                {
                    AlfaReference aElementRef = ( AlfaReference )araArchitecturElements[i];
                    string sClassName = Cntx.GetClassName(aElementRef);
                    if ( asaSimilaritiesSets.IndexOf(sClassName) == -1 ) {
                        araArchitecturElements.RemoveAt(i);
                    }
                }

                if ( araArchitecturElements.Count == 0 )
                {
                    return;
                }

                AlfaClassEntry aClassEntry = vx.Entries.Find( "Demand" );
                if ( aClassEntry == null )
                {
                    return;
                }
                // Unqualified show properties get the Demand. prefix, and qualified ones not
                // starting with Demand are dropped. Example: Name,Owner.Title,Demand.Status
                // becomes Demand.Name,Demand.Status.
                AlfaStrArray asaShowProps = new AlfaStrArray( aClassEntry.ShowProps, ',' );
                Cntx.ModelSource.FindClassByName( "Demand" );
                for ( int i = asaShowProps.Count - 1; i >= 0; i-- )
                {
                    if ( asaShowProps[i].IndexOf( "." ) == -1 )
                    {
                        asaShowProps[i] = "Demand." + asaShowProps[i];
                    }
                    else if ( asaShowProps[i].IndexOf( "Demand" ) != 0 )
                    {
                        asaShowProps.RemoveAt( i );
                        continue;
                    }
                }
                // Sort properties are only prefixed, never removed.
                AlfaStrArray asaSortProps = new AlfaStrArray( aClassEntry.SortProps, "," );
                for ( int i = 0; i < asaSortProps.Count; i++ )
                {
                    if ( asaSortProps[i].IndexOf( "." ) == -1 )
                    {
                        asaSortProps[i] = "Demand." + asaSortProps[i];
                    }
                }

                // Writes the rewritten lists back into the shared Demand class entry, so later
                // users of that entry see the qualified names.
                aClassEntry.ShowProps = asaShowProps.ToCommaString();
                aClassEntry.SortProps = asaSortProps.ToCommaString();

                AlfaSql anSql = new AlfaSql( "Demand", aClassEntry.ShowProps, aClassEntry.SortProps );
                anSql.UniqueRows = true;
                anSql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
                anSql.Where = "(AND ";
                // A demand matches if any of its DemandArch objects is one of the remaining
                // elements.
                anSql.Where = anSql.Where + "DemandArch.Object CONTAINSOR '" + araArchitecturElements.ToCommaString() + "' ";
                if ( asaStatuses.Count > 0 )
                {
                    anSql.Where = anSql.Where + " Demand.Status IN " + asaStatuses.ToString_NativeSql();
                }
                if ( bShowOnlyMyObs )
                {
                    AlfaUser auUser = Cntx.GetCurrentUser();
                    if ( auUser != null )
                    {
                        anSql.Where = anSql.Where + " Demand.ResponsibleUser CONTAINS '" + auUser.Reference + "'";
                    }
                }
                anSql.Where += ")";

                anObject.DataSet = Cntx.GetDataSet( anSql );

                // Drops the base object's own row so it is not listed as similar to itself.
                anObject.DataSet.RemoveRow( anObject.BaseReference );

                vx.CreateDataSetInfo( anObject.DataSet, null );
                CommonUtil.TranslateStereotype( Cntx, anObject.DataSet, "Demand.Stereotype" );
            }
            catch ( Exception anException )
            {
                anObject.ErrorState.Set( anException, AppError.Error );
            }
        }



        [AlfaMethod( "PresentationObjectHandler", "OnExecuteAction" )]
        public override void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
        {
            base.OnExecuteAction( anObject, anInfo );
            try
            {
                if ( anInfo.Name == "ShowOnlyMyObjects" )
                {
                    // Stores the inverse of the button's current check state; the next OnGetData
                    // picks it up through SetButtonCheckStates.
                    Cntx.PutValue( anObject.ContextReference, "ShowOnlyMyObjects", !anObject.GetButtonCheckState( "ShowOnlyMyObjects" ) );
                    anObject.View.UpdateContextInstance();
                }
            }
            catch ( Exception anException )
            {
                anObject.ErrorState.Set( anException, AppError.Error );
            }
        }

        private void SetButtonCheckStates( AlfaPresentationObject anObject )
        {
            bShowOnlyMyObs = Cntx.GetBoolValue( anObject.ContextReference, "ShowOnlyMyObjects" );
            anObject.SetButtonCheckState( "ShowOnlyMyObjects", bShowOnlyMyObs );
        }
    }
}
