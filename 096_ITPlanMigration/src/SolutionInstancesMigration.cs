/*
 * Runs a series of one-off data migration steps against the model database, each as a public
 * method marked as an OnExecuteDesignScript handler that receives the design helper. Most steps
 * first look up a class or property in the metamodel and return early when it is absent, so a step
 * does nothing on models that lack that structure. The work itself is raw SQL or instance deletion
 * inside a transaction whose commit flag becomes true only after the work finishes, so an
 * exception leaves the flag false when the transaction is ended. The only shared state is the Base
 * flag, which UpdateInterfaceSystemBaseReference reads after
 * CheckInterfaceSystemBasePropertyInOriginalDatabase has set it. Helper methods hold the shared
 * patterns: SetClassId fills empty IDs, RemoveGarbageByIntegrity deletes rows with a null
 * reference, and the two Internal methods run a fixed UPDATE for each argument set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ITPlanSolution;

namespace ITPlanMigration
{
    //
    // Update/Migrate models for specific SolutionProject objects
    //
    [AlfaClass("ScriptHandler")]
    public class SolutionInstancesMigration : AlfaExecutable
    {   
        /// <summary>
        /// Defaults to false and only CheckInterfaceSystemBasePropertyInOriginalDatabase sets it
        /// true; while it stays false, UpdateInterfaceSystemBaseReference fills Base whenever the
        /// current metamodel has that property.
        /// </summary>
        private bool bInterfaceSystemBasePropertyInOriginalModel = false;


        // UPDATE 10.5.2 => intiate global indicator host object, for display error of evaluation
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CheckGlobalIndicatorHostObject(AlfaMMDesignHelper aHelper)
        {
            EvaluationManager.GetOrCreateGlobalIndicatorHostObject(aHelper.MS.Context);
        }

        // UPDATE 10.5.2 => set ID for DeviceDetail and DeviceComposition
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetDeviceCompositionAndDetailId(AlfaMMDesignHelper aHelper)
        {
            // SetClassId splits this list on commas and handles each class in its own transaction,
            // so a class that is missing or has no ID setup is skipped without affecting the
            // other.
            SetClassId(aHelper, "DeviceComposition,DeviceDetail");
        }

        // UPDATE 10.5.2 => set ID for BusinessDataAttribute
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetBusinessDataAttributeId(AlfaMMDesignHelper aHelper)
        {
            SetClassId(aHelper, "BusinessDataAttribute");
        }

        // UPDATE 10.6.3 => update Base in InterfaceSystem/Solution InterfaceSystem 
        public void CheckInterfaceSystemBasePropertyInOriginalDatabase(AlfaMMDesignHelper aHelper)
        {
            // This method has no AlfaMethod attribute; its only effect is to record, in the field,
            // whether InterfaceSystem already had Base when it ran.
            AlfaClass lInterfaceSystemClass = aHelper.MS.FindClassByName("InterfaceSystem");
            if(lInterfaceSystemClass != null && lInterfaceSystemClass.HasProperty("Base"))
            {
                bInterfaceSystemBasePropertyInOriginalModel = true;
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateInterfaceSystemBaseReference(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource lMS = aHelper.MS;

            AlfaClass lInterfaceSystemClass = lMS.FindClassByName("InterfaceSystem");
            // Without the Base property in the current metamodel there is no column to fill.
            if (lInterfaceSystemClass == null || !lInterfaceSystemClass.HasProperty("Base"))
            {
                return;
            }
            // If the InterfaceSystem->Base is already existed in original model, the scrip will not be executed.
            if(bInterfaceSystemBasePropertyInOriginalModel)
            {
                return;
            }

            // Update all existed InterfaceSystem->Base
            string lSql = "";
            // Both statements link a solution InterfaceSystem (IS1) to the base InterfaceSystem
            // (IS2) that has the same system and the same local component, where both nulls count
            // as equal, and that sits on the InformationFlow named as Base of IS1's
            // SolutionInformationFlow.
            if (lMS.DB.DriverType == AlfaDbDriverType.Oracle)
            {
                // Uses a correlated subquery in SET, so every INTERFACESYSTEM row is updated and a
                // row with no matching IS2 gets BASE set to NULL.
                lSql =  @"
UPDATE INTERFACESYSTEM IS1
SET (IS1.BASE) = (
SELECT IS2.REFSTR
FROM INTERFACESYSTEM IS2
INNER JOIN INFORMATIONFLOW ON IS2.INFORMATIONFLOW = INFORMATIONFLOW.REFSTR
INNER JOIN SOLUTIONINFORMATIONFLOW ON SOLUTIONINFORMATIONFLOW.BASE = INFORMATIONFLOW.REFSTR

WHERE IS1.INFORMATIONFLOW = SOLUTIONINFORMATIONFLOW.REFSTR AND IS1.A_SYSTEM = IS2.A_SYSTEM AND ((IS1.LOCALCOMPONENT = IS2.LOCALCOMPONENT) OR (IS1.LOCALCOMPONENT IS NULL AND IS2.LOCALCOMPONENT IS NULL))
 ) ";
            }
            else
            {
                // Uses the UPDATE ... FROM join form, so only rows that find a matching IS2 are
                // touched and the others keep their current BASE.
                lSql =  @"
UPDATE IS1 SET IS1.BASE = IS2.REFSTR
FROM INTERFACESYSTEM IS1
INNER JOIN SOLUTIONINFORMATIONFLOW ON IS1.INFORMATIONFLOW = SOLUTIONINFORMATIONFLOW.REFSTR
INNER JOIN INFORMATIONFLOW ON SOLUTIONINFORMATIONFLOW.BASE = INFORMATIONFLOW.REFSTR
INNER JOIN INTERFACESYSTEM IS2 ON IS2.INFORMATIONFLOW = INFORMATIONFLOW.REFSTR
WHERE IS1.A_SYSTEM = IS2.A_SYSTEM AND ((IS1.LOCALCOMPONENT = IS2.LOCALCOMPONENT) OR (IS1.LOCALCOMPONENT IS NULL AND IS2.LOCALCOMPONENT IS NULL))
 ";
            }

            // lTransBegun becomes true only after ExecuteSql returns; if the statement throws,
            // EndTransaction in the finally block receives false.
            bool lTransBegun = false;
            lMS.Context.StartTransaction();
            try
            {
                lMS.DB.ExecuteSql(lSql);
                lTransBegun = true;
            }
            finally
            {
                lMS.Context.EndTransaction(lTransBegun);
            }

        }


        // Makes sure RoleTypeConfig has no duplicates based on RoleType, ClassConfiguration
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveDuplicatedRoleTypeConfig(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource lMS = aHelper.MS;

            // If RoleTypeClass is defined RoleTypeConfig can have multiple instances for 
            // the same tuple of (RoleType, ClassConfiguration)
            AlfaClass lRTCClass = lMS.FindClassByName("RoleTypeConfig");
            if (lRTCClass == null)
            {
                return;
            }
            // When RoleTypeClass is part of the key, several instances may legitimately share a
            // (RoleType, ClassConfiguration) pair, so nothing is treated as a duplicate.
            if (lRTCClass.Keys.Find("RoleTypeClass") != null)
            {
                return;
            }

            // Fetch the info needed for a check
            AlfaSql lSql = new AlfaSql("RoleTypeConfig", "RoleType,ClassConfiguration", "");

            AlfaDataSet lRTCs = Cntx.GetDataSet(lSql);
            if (AlfaDataSet.IsNullOrEmpty(lRTCs))
            {
                return;
            }

            // Lookup tables from reference to a readable label; they are used only to fill the
            // error report, never to decide what gets deleted.
            Dictionary<AlfaReference, string> lRoleTypeToName = new Dictionary<AlfaReference, string>();
            Dictionary<AlfaReference, string> lClassCfgToName = new Dictionary<AlfaReference, string>();

            // Holds the first RoleTypeConfig seen for each (RoleType, ClassConfiguration) pair;
            // every later row with the same pair is a duplicate.
            Dictionary<Tuple<AlfaReference,AlfaReference>, AlfaReference> lTupleToRef = new Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaReference>();
            AlfaRefArray lDuplicates = new AlfaRefArray();
            

            // Get all RoleTypes
            lSql = new AlfaSql("RoleType", "Name,TechnicalName", "");

            AlfaDataSet lRoleTypes = Cntx.GetDataSet(lSql);
            for (int i = 0; i < lRoleTypes.Count; i++)
            {
                string lVal = lRoleTypes.GetString(i, "Name");
                string lTechName = lRoleTypes.GetString(i, "TechnicalName");
                // For example Name "Owner" and TechnicalName "OWNER" give the label "Owner
                // (OWNER)".
                lVal = lVal + " (" + lTechName + ")";

                lRoleTypeToName[lRoleTypes[i].Reference] = lVal;
            }

            // Get all ClassConfigurations
            lSql = new AlfaSql("ClassConfiguration", "ClassName,Stereotype,ShowName", "");

            // The lRoleTypes variable is reused here to hold ClassConfiguration rows.
            lRoleTypes = Cntx.GetDataSet(lSql);
            for (int i = 0; i < lRoleTypes.Count; i++)
            {
                string lVal = lRoleTypes.GetString(i, "ClassName");

                string lStereo = lRoleTypes.GetString(i, "Stereotype");
                string lShowName = lRoleTypes.GetString(i, "ShowName");

                if (!string.IsNullOrEmpty(lStereo))
                {
                    lVal = lVal + ":" + lStereo;
                }
                if (!string.IsNullOrEmpty(lShowName))
                {
                    // For example ClassName "Application", Stereotype "Cloud" and ShowName "App"
                    // give "App(Application:Cloud)"; with no stereotype and no show name the label
                    // is just "Application".
                    lVal = lShowName + "(" + lVal + ")";
                }
    
                lClassCfgToName[lRoleTypes[i].Reference] = lVal;
            }

             // Prepare dataseet to report issues
             AlfaDataSet lRetVal = new AlfaDataSet();
            lRetVal.AddColumn("Error", AlfaValueType.String, true);
            lRetVal.AddColumn("RoleType", AlfaValueType.String, true);
            lRetVal.AddColumn("ClassConfiguration", AlfaValueType.String, true);
            lRetVal.Info = new AlfaDataSetInfo();
            lRetVal.Info.CreateColInfo("Error", lRetVal.GetColIndex("Error"));
            lRetVal.Info.CreateColInfo("Role Type", lRetVal.GetColIndex("RoleType"));
            lRetVal.Info.CreateColInfo("Class Configuration", lRetVal.GetColIndex("ClassConfiguration"));
            lRetVal.Name = "RoleTypeConfig";
            lRetVal.Caption = "Role Type Config Errors";


            // Get instances of RoleTypeConfig
            for (int i = 0; i < lRTCs.Count; i++)
            {
                // Tuple of (RoleType, ClassConfiguration)
                AlfaReference lRoleTypeRef = lRTCs.GetReference(i, "RoleType");
                AlfaReference lClassCfgRef = lRTCs.GetReference(i, "ClassConfiguration");

                // References that do not appear in the lookup tables are reported as "Unknown" but
                // are still checked and, if needed, deleted.
                string lRoleType = "Unknown";
                string lClassCfg = "Unknown";
                if(lRoleTypeToName.ContainsKey(lRoleTypeRef))
                {
                    lRoleType = lRoleTypeToName[lRoleTypeRef];
                }
                if (lClassCfgToName.ContainsKey(lClassCfgRef))
                {
                    lClassCfg = lClassCfgToName[lClassCfgRef];
                }

                // Both references are needed
                if (lRoleTypeRef.IsEmpty || lClassCfgRef.IsEmpty)
                {
                    // A row missing either reference is reported and queued for deletion as well,
                    // not only true duplicates.
                    string lError = "Unknown Role Type or Class Configuration";

                    AlfaDataSetRow lRow = lRetVal.AddEmptyRow();
                    lRetVal.SetValue(lRow, "Error", lError);
                    lRetVal.SetValue(lRow, "RoleType", lRoleType);
                    lRetVal.SetValue(lRow, "ClassConfiguration", lClassCfg);

                    lDuplicates.Add(lRTCs[i].Reference);
                    continue;
                }

                // Tuple compares its items with their own equality, so two rows that hold equal
                // references produce the same dictionary key.
                Tuple<AlfaReference, AlfaReference> lRTC = new Tuple<AlfaReference, AlfaReference>(lRoleTypeRef, lClassCfgRef);
                AlfaReference lRTCRef;
                // The first row in dataset order wins; for example three rows with the same pair
                // keep the first and queue the second and third for deletion.
                if (!lTupleToRef.TryGetValue(lRTC, out lRTCRef))
                {
                    lTupleToRef.Add(lRTC, lRTCs[i].Reference);
                    continue;
                }

                // Report issue
                string lError2 = "Duplicated Role Type Config";

                AlfaDataSetRow lRow2 = lRetVal.AddEmptyRow();
                lRetVal.SetValue(lRow2, "Error", lError2);
                lRetVal.SetValue(lRow2, "RoleType", lRoleType);
                lRetVal.SetValue(lRow2, "ClassConfiguration", lClassCfg);

                lDuplicates.Add(lRTCs[i].Reference);
            }

            // Remove duplicates
            if(lDuplicates.Count > 0)
            {
                // The report goes to the tracer's update errors before the deletions, so the user
                // sees what was removed.
                aHelper.DesignManager.Tracer.UpdateErrors.Errors.Add(lRetVal);

                bool lTransBegun = false;
                lMS.Context.StartTransaction();
                try
                {
                    foreach (AlfaReference lRef in lDuplicates)
                    {
                        // All deletions share one transaction; if any deletion throws, the flag
                        // stays false for EndTransaction.
                        Cntx.DeleteInstance(lRef);
                    }
                    lTransBegun = true;
                }
                finally
                {
                    lMS.Context.EndTransaction(lTransBegun);
                }
            }
        }


        // Update order across all interface systems
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateInterfaceSystemOrder(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource lMS = aHelper.MS;

            AlfaClass lClass = lMS.FindClassByName("InterfaceSystem");
            // The ordering links Predecessor and Successor must both exist in the metamodel before
            // any order can be set.
            if (lClass == null || !lClass.HasProperty("Predecessor") || !lClass.HasProperty("Successor"))
            {
                return;
            }

            // Fetch the info needed for a check
            AlfaSql lSql = new AlfaSql("InterfaceSystem", "InformationFlow", "");
            lSql.Distinct = true;
            // The OR list selects interface systems missing either link; with Distinct, each
            // affected InformationFlow comes back once, however many of its interface systems lack
            // links.
            lSql.Where = "(OR Predecessor IS NULL Successor IS NULL)";

            AlfaDataSet lRetVal = Cntx.GetDataSet(lSql);
            if (AlfaDataSet.IsNullOrEmpty(lRetVal))
            {
                return;
            }

            AlfaRefArray lIFRefs = lRetVal.GetColumnRefArray("InformationFlow");

            bool lTransBegun = false;
            lMS.Context.StartTransaction();
            try
            {
                foreach (AlfaReference lRef in lIFRefs)
                {
                    // The order is rebuilt per information flow rather than per interface system,
                    // so every interface system of an affected flow is reordered.
                    InformationFlowManager.SetInitialIntefaceSystemsOrder(Cntx, lRef);
                }

                lTransBegun =true;
            }
            finally
            {
                lMS.Context.EndTransaction(lTransBegun);
            }
        }

        // Update value according to new Resource Level fields
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateICTObjectSubscriptionLevelValue(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource lMS = aHelper.MS;

            AlfaClass lClass = lMS.FindClassByName("ICTObject");
            // Returns early when ICTObject or its TP_SUBSCRIPTIONLEVEL property is absent from the
            // metamodel.
            if (lClass == null || !lClass.HasProperty("TP_SUBSCRIPTIONLEVEL"))
            {
                return;
            }

            bool lTransBegun = false;
            lMS.Context.StartTransaction();
            try
            {
                //NOTE: either AlfaClass.DBTableName is not initialized, or it is not safe for direct use in query,
                //so now we'll use Format to replace {0} with ICTOBJECT as we are really updating only ICTOBJECT
                string lSql =
    @"
UPDATE ICTOBJECT SET TP_SUBSCRIPTIONLEVEL='All Releases Including Hidden Products' WHERE TP_SUBSCRIPTIONLEVEL='All Releases Including Hidden'";
                lSql = string.Format(lSql, lClass.DBTableName);

                // Only rows holding the exact old text change; a second run finds no match because
                // the new text differs, so rerunning is harmless.
                lMS.DB.ExecuteSql(lSql);

                lTransBegun = true;
            }
            finally
            {
                lMS.Context.EndTransaction(lTransBegun);
            }

        }

        // UPDATE 10.5.2 => update for ADIF reference is done to speed up migration process
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateADIFSessionDetailReferences(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource lMS = aHelper.MS;

            AlfaClass lClass = lMS.FindClassByName("ALFA_ADIF_SESSION_DETAIL");
            // Returns early when the session detail class or its BELONGSTO property is absent.
            if (lClass == null || !lClass.HasProperty("BELONGSTO"))
            {
                return;
            }

            bool lTransBegun = false;
            lMS.Context.StartTransaction();
            try
            {
                //NOTE: either AlfaClass.DBTableName is not initialized, or it is not safe for direct use in query,
                //so now we'll use Format to replace {0} with ALFA_ADIF_SESSION_DETAIL as we are really updating only that one
                string lSql =
                    @"
UPDATE ALFA_ADIF_SESSION_DETAIL SET BELONGSTO=(SELECT REFSTR FROM ALFA_ADIF_SESSION aad WHERE aad.SESSION_ID=ALFA_ADIF_SESSION_DETAIL.SESSION_ID)
 ";
            lSql = string.Format(lSql, lClass.DBTableName);

                // Every detail row gets BELONGSTO from the session with the same SESSION_ID; a
                // detail whose session no longer exists gets NULL.
                lMS.DB.ExecuteSql(lSql);

                lTransBegun = true;
            }
            finally
            {
                lMS.Context.EndTransaction(lTransBegun);
            }
        
        }


        // UPDATE 10.6.2 => update for BusinessDataAttribute->Owner
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateBusinessDataAttributes(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource lMS = aHelper.MS;

            AlfaClass lClass = lMS.FindClassByName("BusinessDataAttribute");
            if (lClass == null || !lClass.HasProperty("Owner"))
            {
                return;
            }

            bool lTransBegun = false;
            lMS.Context.StartTransaction();
            try
            {
                string lSql =
    @"
UPDATE {0} SET OWNER = (SELECT RELATIONS.FROMREF FROMREF FROM RELATIONS WHERE PROPERTY='Attributes' AND RELATIONS.TOREF = {0}.REFSTR)
";

                // Both {0} placeholders become the class's table name, so the subquery correlates
                // on the same table being updated.
                lSql = string.Format(lSql, lClass.DBTableName);
                // Each attribute's OWNER becomes the FROMREF of the 'Attributes' relation that
                // points at it; an attribute with no such relation gets NULL.
                lMS.DB.ExecuteSql(lSql);

                lTransBegun = true;
            }
            finally
            {
                lMS.Context.EndTransaction(lTransBegun);
            }

        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateObjectStates(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            var aModelSource = aHelper.MS;

            // Each call copies the owner's object state onto its items: stack elements and stack
            // items from their stack, deployment elements from their deployment.
            UpdateObjectStatesInternal(aModelSource, "STACKELEMENT", "STACK", "STACK");
            UpdateObjectStatesInternal(aModelSource, "STACKITEM", "STACK", "STACK");

            UpdateObjectStatesInternal(aModelSource, "DEPLOYMENTELEMENT", "DEPLOYMENT", "DEPLOYMENT");
        }

        private void UpdateObjectStatesInternal(AlfaModelSource ms, string anItemClass, string anItemOwnerProperty, string anOwnerClass)
        {
            bool lTransBegun = false;
            ms.Context.StartTransaction();
            try
            {
                // For example the STACKITEM call produces UPDATE STACKITEM SET OBJECTSTATE =
                // (SELECT OBJECTSTATE FROM STACK WHERE STACKITEM.STACK = STACK.REFSTR); an item
                // with no matching owner gets NULL.
                string lSql = @"UPDATE {0} SET OBJECTSTATE = (SELECT OBJECTSTATE FROM {2} WHERE {0}.{1} = {2}.REFSTR)";
                lSql = string.Format(lSql, anItemClass, anItemOwnerProperty, anOwnerClass);
                ms.DB.ExecuteSql(lSql);

                lTransBegun = true;
            }
            finally
            {
                ms.Context.EndTransaction(lTransBegun);
            }
        }


        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateDiagramViewType(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            var aModelSource = aHelper.MS;

            // Renames stored diagram view types from the short names to the spaced display names,
            // for example "SBB" becomes "Solution Building Block".
            UpdateDiagramViewTypeInternal(aModelSource, "BusinessProcess", "Business Process");
            UpdateDiagramViewTypeInternal(aModelSource, "SBB", "Solution Building Block");
        }

        private void UpdateDiagramViewTypeInternal(AlfaModelSource ms, string anOldName, string aNewName)
        {
            bool lTransBegun = false;
            ms.Context.StartTransaction();
            try
            {
                string _ = ComponentManager.GetLocalComponentTechStereotype(Cntx);

                string lSql = @"
UPDATE DIAGRAMVIEW SET A_TYPE = '{0}' WHERE A_TYPE = '{1}'
";
                // The arguments are passed new value first, because {0} is the value written and
                // {1} is the value matched.
                lSql = string.Format(lSql, aNewName, anOldName);
                ms.DB.ExecuteSql(lSql);

                lTransBegun = true;
            }
            finally
            {
                ms.Context.EndTransaction(lTransBegun);
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateLocalComponentStereotype(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource lMS = aHelper.MS;

            bool lTransBegun = false;
            lMS.Context.StartTransaction();
            try
            {
                // The default technical stereotype for local components is looked up inside the
                // transaction.
                string lDefStereo = ComponentManager.GetLocalComponentTechStereotype(Cntx);

                // A local component whose stereotype equals its component's stereotype, and is not
                // already the default, is switched to the default; the others keep their own
                // value.
                string lSql = @"
UPDATE LOCALCOMPONENT SET STEREOTYPE = '{0}'
WHERE REFSTR IN (
SELECT LOCALCOMPONENT.REFSTR FROM LOCALCOMPONENT

INNER JOIN COMPONENT ON LOCALCOMPONENT.COMPONENT = COMPONENT.REFSTR

WHERE LOCALCOMPONENT.STEREOTYPE = COMPONENT.STEREOTYPE AND LOCALCOMPONENT.STEREOTYPE <> '{0}'
)
";
                // The default is passed through AlfaSql.GetSqlString before it goes between the
                // quotes, and both {0} placeholders get the same value.
                lSql = string.Format(lSql, AlfaSql.GetSqlString(lDefStereo));
                lMS.DB.ExecuteSql(lSql);

                lTransBegun = true;
            }
            finally
            {
                lMS.Context.EndTransaction(lTransBegun);
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetInterfaceSystemId(AlfaMMDesignHelper aHelper)
        {
            SetClassId(aHelper, "InterfaceSystem");
        }

        private void SetClassId(AlfaMMDesignHelper aHelper, string classNames)
        {
            AlfaModelSource lMS = aHelper.MS;

            // Splits the comma list, so "DeviceComposition,DeviceDetail" gives two class names
            // that are processed in turn.
            AlfaStrArray lClassNames = new AlfaStrArray(classNames, ',');
            foreach (var lClassName in lClassNames)
            {
                AlfaClass lClassDef = lMS.FindClassByName(lClassName);
                // A class is skipped when it is missing, has no ID property, or has an empty
                // IDPrefix, because no ID could be built for it.
                if (lClassDef == null || !lClassDef.HasProperty("ID") || lClassDef.IDPrefix == "")
                {
                    continue;
                }

                bool lTransBegun = false;
                // Uses the database-level transaction rather than the context transaction used by
                // the earlier steps.
                lMS.DB.StartTransactionInternal();
                try
                {
                    string lSql = "";
                    // Using AlfaInstID will allow users to match objects between EA and ITPlan
                    lSql = $"UPDATE {lClassDef.DBTableName} SET ID = CONCAT('{AlfaSql.GetSqlString(lClassDef.IDPrefix)}-', ALFA_INSTID) WHERE ID IS NULL";
                    lMS.DB.ExecuteSql(lSql);

                    lTransBegun = true;
                }
                finally
                {
                    lMS.DB.EndTransactionInternal(lTransBegun);
                }
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetPersonId(AlfaMMDesignHelper aHelper)
        {
            SetClassId(aHelper, "Person");
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveGarbage_ByChangedIntegrityInfo_10_1_0_To_10_2_0(AlfaMMDesignHelper aHelper)
        {
            // Each class and property pair is handled independently: every row whose column for
            // that property is NULL is deleted, and missing classes or properties are skipped.
            RemoveGarbageByIntegrity("Feature", "Parent");
            RemoveGarbageByIntegrity("Feature", "BelongsTo");
            RemoveGarbageByIntegrity("SolutionBusinessService", "Object");
            RemoveGarbageByIntegrity("SolutionBusinessService", "Owner");
            RemoveGarbageByIntegrity("SolutionBusinessService", "Provide");
            RemoveGarbageByIntegrity("IntegrationConnectionUsage", "Connection");
            RemoveGarbageByIntegrity("IntegrationConnectionUsage", "Object");
            RemoveGarbageByIntegrity("PersonCalendar", "Owner");
        }


        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveGarbage_SolutionBS(AlfaMMDesignHelper aHelper)
        {
            // Runs the same SolutionBusinessService Object cleanup as the combined step.
            RemoveGarbageByIntegrity("SolutionBusinessService", "Object");
        }


        private void RemoveGarbageByIntegrity(string aClassName, string aPropName)
        {
            // Takes the model source from Cntx rather than from a helper, since this method
            // receives none.
            AlfaModelSource lMS = Cntx.ModelSource;

            AlfaClass lClass = lMS.FindClassByName(aClassName);
            if (lClass == null)
            {
                return;
            }
            AlfaProperty lProp = lClass.GetProperty(aPropName);
            if (lProp == null)
            {
                return;
            }

            bool lTransBegun = false;
            lMS.DB.StartTransactionInternal();
            try
            {
                string lSql = "";
                // DBFieldName maps the property to its column; every row with NULL in that column
                // is deleted, with no other condition.
                lSql = $"DELETE FROM {lClass.DBTableName} WHERE {lClass.DBFieldName(lProp)} IS NULL";
                lMS.DB.ExecuteSql(lSql);

                lTransBegun = true;
            }
            finally
            {
                lMS.DB.EndTransactionInternal(lTransBegun);
            }
        }

        /// <summary>
        /// Remove invalid platforms relations from StandardPlatformCategory.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveInvalidPlatformsRelations(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource lMS = Cntx.ModelSource;
            // The class ids are also the prefixes of reference strings, which the second query
            // uses to recognise object types.
            int lStdPlatformCatClassId = Cntx.GetClassId("StandardPlatformCategory");
            int lStdPlatformClassId = Cntx.GetClassId("StandardPlatform");

            // If any of these are -1, then it's nothing to remove
            if (lStdPlatformClassId == -1 || lStdPlatformCatClassId == -1)
            {
                return;
            }

            AlfaDataSet lDS = null;

            // Remove any StandardPlatformCategory connections to StandardPlatform that have different root (StandardPlatformCategory) element
            string lSql = $@"
SELECT RELATIONS.FROMREF FROMREF, RELATIONS.TOREF TOREF FROM RELATIONS
INNER JOIN STANDARDPLATFORM ON RELATIONS.TOREF = STANDARDPLATFORM.REFSTR
WHERE PROPERTY='Platforms' AND RELATIONS.FROMREF <> STANDARDPLATFORM.CATEGORY
";
            // First query: Platforms relations whose target is a StandardPlatform whose Category
            // is not the category holding the relation.
            AlfaDataSet lStdPlatformCatToStandardPlatform = lMS.GetDataSetSql(lSql);
            if (!AlfaDataSet.IsNullOrEmpty(lStdPlatformCatToStandardPlatform))
            {
                lDS = lStdPlatformCatToStandardPlatform;
            }

            // Remove any StandardPlatformCategory connections to objects that are not StandardPlatform
            lSql = $@"
SELECT RELATIONS.FROMREF FROMREF, RELATIONS.TOREF TOREF FROM RELATIONS
WHERE FROMREF like '{lStdPlatformCatClassId.ToString(CultureInfo.InvariantCulture)}-%' AND PROPERTY='Platforms' AND TOREF not like '{lStdPlatformClassId.ToString(CultureInfo.InvariantCulture)}-%'";
            // Second query matches reference prefixes; for example with a category class id of 57
            // and a platform class id of 60, it finds FROMREF like '57-%' whose TOREF does not
            // start with '60-'.
            AlfaDataSet lStdPlatformCatToOtherObjects = lMS.GetDataSetSql(lSql);
            if (!AlfaDataSet.IsNullOrEmpty(lStdPlatformCatToOtherObjects))
            {
                if (lDS == null)
                {
                    lDS = lStdPlatformCatToOtherObjects;
                }
                else
                {
                    // Results of both queries are combined into one set, so a single DELETE
                    // removes all of them.
                    lDS.AddDataSet(lStdPlatformCatToOtherObjects, false);
                }
            }

            // Convert the data into SQL where format
            if (AlfaDataSet.IsNullOrEmpty(lDS))
            {
                return;
            }

            bool lTransBegun = false;
            lMS.DB.StartTransactionInternal();
            try
            {
                string lWhere = "";
                // Builds one OR clause per pair, for example "(FROMREF = 'a' AND TOREF = 'b') OR
                // (FROMREF = 'c' AND TOREF = 'd')", with each value passed through GetSqlString.
                for (int idx = 0; idx < lDS.Count; idx++)
                {
                    string lFromRef = lDS.GetString(idx, "FROMREF");
                    string lToRef = lDS.GetString(idx, "TOREF");
                    if (lWhere != "")
                    {
                        lWhere += " OR ";
                    }
                    lWhere += "(FROMREF = '" + AlfaSql.GetSqlString(lFromRef) + "' AND TOREF = '" + AlfaSql.GetSqlString(lToRef) + "')";
                }
                // The PROPERTY condition limits deletion to Platforms relations, even if the same
                // pair is also linked under another property.
                lWhere = "PROPERTY='Platforms' AND (" + lWhere + ")";

                lSql = "DELETE FROM RELATIONS WHERE " + lWhere;
                lMS.DB.ExecuteSql(lSql);

                lTransBegun = true;
            }
            finally
            {
                lMS.DB.EndTransactionInternal(lTransBegun);
            }
        }


        /// Following functions are used to fill all missing values for DamageValue, ProbabilityValue and their '_M'-ed variants.
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateRiskIndicators(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource lMS = aHelper.MS;

            AlfaClass lClass = lMS.FindClassByName("Risk");
            // All four semantic value columns must exist, because each update statement writes all
            // of them.
            if (lClass == null || !lClass.HasProperty("Damage_SemValue") || !lClass.HasProperty("Damage_M_SemValue") ||
                !lClass.HasProperty("Probability_SemValue") || !lClass.HasProperty("Probability_M_SemValue"))
            {
                return;
            }
            AlfaSql lSql = new AlfaSql("Risk", "RiskObject,Damage,Probability,Damage_M,Probability_M", "");
            // Only risks missing at least one semantic value are read, but for those rows all four
            // columns are recomputed and overwritten.
            lSql.Where = "(OR Damage_SemValue IS NULL Damage_M_SemValue IS NULL Probability_SemValue IS NULL Probability_M_SemValue IS NULL)";

            AlfaDataSet lDS = Cntx.GetDataSet(lSql);
            if (AlfaDataSet.IsNullOrEmpty(lDS))
            {
                return;
            }

            RiskManager lRskMng = new RiskManager(Cntx);
            EvaluationManager lEvalMng = new EvaluationManager(Cntx);

            // Caches the damage and probability indicator types per RiskObject, so risks on the
            // same object resolve their scales only once.
            Dictionary<AlfaReference, Tuple<IndicatorType, IndicatorType>> lIndTypes = new Dictionary<AlfaReference, Tuple<IndicatorType, IndicatorType>>();

            AlfaStrArray lCols = new AlfaStrArray("Damage_SemValue,Damage_M_SemValue,Probability_SemValue,Probability_M_SemValue", ',');
            AlfaStrArray lVals = new AlfaStrArray();

            bool lTransBegun = false;
            lMS.DB.StartTransactionInternal();
            try
            {
                for (int idx = 0; idx < lDS.Count; idx++)
                {
                    AlfaReference lRef = lDS[idx].Reference;
                    AlfaReference lRiskObjRef = lDS.GetReference(idx, "RiskObject");
                    // A risk without a RiskObject has no scales to resolve and is left unchanged.
                    if (lRiskObjRef.IsEmpty)
                    {
                        continue;
                    }

                    Tuple<IndicatorType, IndicatorType> lRiskIndicatorTypes;
                    IndicatorType lDamageInd = null;
                    IndicatorType lProbabilityInd = null;
                    if (!lIndTypes.TryGetValue(lRiskObjRef, out lRiskIndicatorTypes))
                    {   // Get indicator types for the first time
                        AlfaReference lDamageScaleRef = AlfaReference.Empty;
                        AlfaReference lProbabilityScaleRef = AlfaReference.Empty;
                        // The scale references arrive through the ref parameters; if a scale
                        // cannot be resolved, the indicator type can come back null, and the
                        // branches below handle that.
                        lRskMng.GetRiskIndicatorTypesForObject(lRiskObjRef, ref lDamageScaleRef, ref lProbabilityScaleRef);
                        lDamageInd = lEvalMng.GetIndicatorType(lDamageScaleRef);
                        lProbabilityInd = lEvalMng.GetIndicatorType(lProbabilityScaleRef);
                        lIndTypes.Add(lRiskObjRef, new Tuple<IndicatorType, IndicatorType>(lDamageInd, lProbabilityInd));
                    }
                    else
                    {
                        lDamageInd = lRiskIndicatorTypes.Item1;
                        lProbabilityInd = lRiskIndicatorTypes.Item2;
                    }

                    // lVals is reused for each row and its order must match lCols: Damage,
                    // Damage_M, Probability, Probability_M.
                    lVals.Clear();
                    if (lDamageInd != null)
                    {
                        double lDamageVal = lDS.GetReal(idx, "Damage");
                        // double.MinValue stands for a missing number, giving an empty string,
                        // which is written as NULL below.
                        lVals.Add(lDamageVal == double.MinValue ? "" : lDamageInd.GetSemanticValue(lDamageVal));
                        lDamageVal = lDS.GetReal(idx, "Damage_M");
                        lVals.Add(lDamageVal == double.MinValue ? "" : lDamageInd.GetSemanticValue(lDamageVal));
                    }
                    else
                    {
                        // Without an indicator type both damage columns are written as NULL.
                        lVals.Add("");
                        lVals.Add("");
                    }

                    if (lProbabilityInd != null)
                    {
                        double lProbVal = lDS.GetReal(idx, "Probability");
                        lVals.Add(lProbVal == double.MinValue ? "" : lProbabilityInd.GetSemanticValue(lProbVal));
                        lProbVal = lDS.GetReal(idx, "Probability_M");
                        lVals.Add(lProbVal == double.MinValue ? "" : lProbabilityInd.GetSemanticValue(lProbVal));
                    }
                    else
                    {
                        lVals.Add("");
                        lVals.Add("");
                    }

                    string lInnerSql = "";
                    for (int tidx = 0; tidx < lCols.Count; tidx++)
                    {
                        string lCol = lCols[tidx];
                        string lVal = lVals[tidx];
                        if (lInnerSql != "")
                        {
                            lInnerSql += ", ";
                        }
                        // Non-empty values are written as N'...' Unicode literals; for example a
                        // value "High" becomes N'High' and an empty value becomes NULL.
                        lInnerSql += lClass.DBFieldName(lCol) + " = " + (lVal == "" ? "NULL" : "N'" + AlfaSql.GetSqlString(lVal) + "'");
                    }

                    // One UPDATE per risk row, keyed by its reference string; all of them run in
                    // the single transaction opened above.
                    string lComplete = $"UPDATE {lClass.DBTableName} SET {lInnerSql} WHERE REFSTR = '{lRef}'";
                    lMS.DB.ExecuteSql(lComplete);
                }

                lTransBegun = true;
            }
            finally
            {
                lMS.DB.EndTransactionInternal(lTransBegun);
            }
        }
    }
}
