/*
 * Builds the list of compliance indicator evaluations for the current object within a project
 * deployment. OnGetData reads the current object from a global variable and checks that its class
 * is enabled for compliance management. It then queries compliance controls, joined through a
 * control table to indicators for the same control and object, limited to the deployment's date
 * interval, instance and domain. Columns come from the show properties of both classes, and each
 * row's reference is set to its indicator. Failures are reported on the presentation object rather
 * than rethrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Objects ( ComplianceIndicator ) with ComplianceControls related to a Object, time interval given by the current ProjectDeployment
    /// 
    /// Object  BFO.RefStr
    /// StartDate   BFO.StartDate
    /// EndDate BFO.EndDate
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectComplianceProjectEvaluations : ObjectRelationDataSet
    {
        /// <summary>
        /// Created on the first OnGetData call and reused on later calls.
        /// </summary>
        ComplianceManager man;
        /// <summary>
        /// Empty until the first OnGetData call, then holds the class of that call's current object
        /// and is not looked up again.
        /// </summary>
        String aClassName = "";
        
        public ObjectComplianceProjectEvaluations()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Every exception in this block, including the one thrown when no current object is
            // set, is caught below and stored as an error message on the presentation object.
            try
            {
                // Object
                AlfaReference anRef = (AlfaReference)ComplianceManager.GetGlobalVar(Cntx,"CurrentObject");

                if (anRef == null || anRef.IsEmpty)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Current object has not been found."));
                }
                
                if (aClassName == "")
                {
                    aClassName = Cntx.GetClassName(anRef);
                }

                if (man == null)
                {
                    man = SolutionFactory.CreateComplianceManager(Cntx);

                }
                
                // For a class outside the compliance classes, no query runs; instead a one-column
                // dataset is shown, with the translated message as its column header.
                if (!man.ComplianceClasses.Contains(aClassName))
                {
                    AlfaDataSet ds = Cntx.CreateDataSet("","");
                    ds.AddColumn("Name", QuanoLix.AlfaValueType.String, false);
                    
                    String message = String.Format(SolTr.Translate("'{0}' is not allowed for the Compliance Management functionality."), aClassName);
                    ds.Info = new AlfaDataSetInfo();
                    ds.Info.CreateColInfo(message, 0);
                    ((PageableDataSetBasedPO)anObject).DataSet = ds;
                    return;
                }

                // ReadDefinition runs before the show-property, alias and fixed-column lookups
                // below, which go through vx.
                ReadDefinition(anObject);
                
                AlfaStrArray anAttributes = new AlfaStrArray();
                
                // Show properties arrive as a comma-separated string. Each is prefixed with its
                // class name so both classes can share one select list, e.g. Name becomes
                // "<control class>.Name".
                AlfaStrArray anControlAttribs = new AlfaStrArray(vx.GetClassShowProps(ComplianceManager.SCLComplianceControl),',');
                for ( int i = 0; i < anControlAttribs.Count ; i++)
                {
                    anAttributes.Add(ComplianceManager.SCLComplianceControl + "." + anControlAttribs[i]);
                }
                  
                AlfaStrArray anIndicatorAttribs = new AlfaStrArray(vx.GetClassShowProps(ComplianceManager.SCLComplianceIndicator),',');
                for ( int i = 0; i < anIndicatorAttribs.Count ; i++)
                {
                    anAttributes.Add(ComplianceManager.SCLComplianceIndicator + "." + anIndicatorAttribs[i]);
                }

                // The indicator's RefStr is selected as well so that each row's reference can be
                // set after the query.
                anAttributes.Add(ComplianceManager.SCLComplianceIndicator + ".RefStr");

                AlfaReference aProjectDeploymentRef = ((AlfaPresentationObject)anObject).BaseReference;
                AlfaReference aDomainRef = Cntx.GetRefValue(aProjectDeploymentRef, ComplianceManager.AlsDomain);
                DateTime aProjectDeploymentStartDate = Cntx.GetDateTimeValue(aProjectDeploymentRef, "StartDate");
                DateTime aProjectDeploymentEndDate = Cntx.GetDateTimeValue(aProjectDeploymentRef, "EndDate");

                AlfaSql anSql = new AlfaSql(ComplianceManager.SCLComplianceControl, anAttributes.ToCommaString());
                // The control joins the control table on its control reference. The indicator then
                // joins where its aspect equals the control and its object equals the table row's
                // object, written in prefix AND form.
                anSql.Join = $"INNERJOIN {ComplianceManager.AClassComplianceControlTable} ON {ComplianceManager.SCLComplianceControl}.RefStr = {ComplianceManager.AClassComplianceControlTable}.{ComplianceManager.AlsControl}" +
                             $" INNERJOIN {ComplianceManager.SCLComplianceIndicator} " + 
                             $"ON (And {ComplianceManager.SCLComplianceControl}.RefStr = {ComplianceManager.SCLComplianceIndicator}.{ComplianceManager.AlsAspect} {ComplianceManager.AClassComplianceControlTable}.{ComplianceManager.AlsObject} = {ComplianceManager.SCLComplianceIndicator}.{ComplianceManager.AlsObject})";

                // The condition opens with "(AND" and the validity-date interval test. The
                // instance and object tests are appended next, and the closing parenthesis comes
                // only after the domain branch.
                anSql.Where = "(AND " + DateTimeUtil.GetIsInIntervalSql(Cntx, $"{ComplianceManager.SCLComplianceIndicator}.{ComplianceManager.AlsValidityDate}", aProjectDeploymentStartDate, aProjectDeploymentEndDate);

                //evaluations for the current objects
                anSql.Where += $" {ComplianceManager.AClassComplianceControlTable}.{ComplianceManager.AlsCSInstance} CONTAINS {aProjectDeploymentRef.ToSqlString()} {ComplianceManager.AClassComplianceControlTable}.{ComplianceManager.AlsObject} CONTAINS {anRef.ToSqlString()}";

                // With a deployment domain, indicators must contain it; without one, only
                // indicators that have no domain match.
                if (!aDomainRef.IsEmpty)
                {
                    anSql.Where += $" {ComplianceManager.SCLComplianceIndicator}.{ComplianceManager.AlsDomain} CONTAINS {aDomainRef.ToSqlString()}";
                }
                else
                { 
                    //only tags could be added to the Control in this case so no reason to check Domain here
                    anSql.Where += $" {ComplianceManager.SCLComplianceIndicator}.{ComplianceManager.AlsDomain} IS NULL";
                }
                
                anSql.Where += ")";
                
                AlfaDataSet aDataSet = Cntx.GetDataSet(anSql);

                // Column info
                aDataSet.Info = new AlfaDataSetInfo();
                aDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Headers use each property's alias and are placed at the index of the prefixed
                // column in the result, so their order follows the show-property lists.
                for ( int i = 0; i < anControlAttribs.Count; i++)
                {
                    String aName = vx.GetClassPropertyAlias(ComplianceManager.SCLComplianceControl, anControlAttribs[i]);
                    aDataSet.Info.CreateColInfo(aName,aDataSet.GetColIndex(ComplianceManager.SCLComplianceControl + "." + anControlAttribs[i]));
                }
                for ( int i = 0; i < anIndicatorAttribs.Count ; i++)
                {
                    String aName = vx.GetClassPropertyAlias(ComplianceManager.SCLComplianceIndicator,anIndicatorAttribs[i]);
                    aDataSet.Info.CreateColInfo(aName,aDataSet.GetColIndex(ComplianceManager.SCLComplianceIndicator + "." + anIndicatorAttribs[i]));
                }

                // Each row's reference is the indicator rather than the control, taken from the
                // extra RefStr column.
                for (int i = 0; i < aDataSet.Count; i++)
                {
                    AlfaReference aRef = new AlfaReference(aDataSet.GetString(i, ComplianceManager.SCLComplianceIndicator + ".RefStr"));
                    aDataSet[i].Reference = aRef;
                }

                ((PageableDataSetBasedPO)anObject).DataSet = aDataSet;

            }
            catch (Exception e)
            {
               ((AlfaPresentationObject)anObject).ErrorState.SetError(e.Message);
            }
        }
        
    }
}
