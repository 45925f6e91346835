/*
 * Copies a project and everything that hangs off it into another project instance, either as a
 * baseline or as a scenario, and merges a scenario back into its real project. Each copy step
 * queries the source objects, creates a new instance of a given class, copies property values into
 * it and records the original reference against the new instance in instHash. Once all copy steps
 * have run, RescanReferenceHash and RescanInstanceReferences use instHash to repoint references
 * inside the copies from originals to their copies. Sub-projects are handled recursively, each
 * level by a fresh ProjectScenarioManager, so every level keeps its own mapping. A merge first
 * deletes the real project's dependent rows through native SQL, then copies the scenario's rows,
 * and reports removed duplicates of inventory objects in Warnings.
 */
namespace ITPlanSolution 
{
    using System;
    using System.Collections;
    using QuanoLix;
    using AlfaCore;

    /// <summary>
    /// One manager accumulates mappings across all of its copy calls, so copy steps must run before
    /// the rescans that read instHash; a new instance is created for each sub-project level rather
    /// than reusing this one.
    /// </summary>
    public class ProjectScenarioManager
    {
        /// <summary>
        /// Every lookup, instance creation, query and native SQL command goes through this context.
        /// </summary>
        private IAlfaContext cntx = null;
        /// <summary>
        /// Maps an original AlfaReference to the AlfaInstance copied from it; the source project
        /// itself maps to the target project, so references to the source project inside copies are
        /// redirected to the target during rescan.
        /// </summary>
        private Hashtable instHash = new Hashtable();
        /// <summary>
        /// Filled only by ToBe2Inventory during a merge, with one line for each solution object it
        /// deletes.
        /// </summary>
        private AlfaStrArray warnings = new AlfaStrArray();

        public ProjectScenarioManager(IAlfaContext aCntx)
        {
            cntx = aCntx; 
        }

        public IAlfaContext Cntx 
        {
        	get { return cntx; }
        }
        
        /// <summary>
        /// Exposes the original-to-copy mapping so a caller can find the copy of any object after a
        /// baseline, scenario or merge has run.
        /// </summary>
        public Hashtable InstanceHash 
        {
        	get { return instHash; }
        }
        
        public AlfaStrArray Warnings 
        {
        	get { return warnings; }
        }
        
        /// <summary>
        /// Wraps the whole baseline build in one transaction: it creates a raw Project, copies a
        /// fixed list of header properties and the mandates, marks it as a baseline of aPrjInst,
        /// and hands both references to CreateBaseline to copy the dependent objects.
        /// </summary>
        public void CreateActionBaseline(AlfaInstance aPrjInst)
        {
          bool success = false;
          cntx.StartTransaction();
          try
          {
            AlfaClass prjClass = cntx.FindClassByName("Project");
            AlfaInstance baseInst = cntx.ModelSource.CreateInstanceRaw(prjClass, -1);
            // Mandates are carried over so the baseline gets the same mandates as the project it
            // is taken from.
            baseInst.Mandates = aPrjInst.Mandates;
            string copyProps = "Name,Number,Description,Color,ForeColor,Icon,Stereotype,StartDate,EndDate,PrimaryObject,CashoutBudgetComplete,Currency,BucketEqualAllocation,Status";
            cntx.ModelSource.CopyInstance(aPrjInst, baseInst, copyProps);
            // When the copied properties include a stereotype, the stereotype and the ID derived
            // from it are set on the new instance.
            if (!String.IsNullOrEmpty(baseInst.StereotypeName))
              baseInst.SetStereotypeAndID(baseInst.StereotypeName);
            cntx.ModelSource.CopyInstancePublicProperties(aPrjInst, baseInst);
            // The stereotype is read again after the public properties are copied and applied a
            // second time, so the value applied is whatever the instance holds at this point.
            string baseStereotype = cntx.GetStrValue(baseInst, "Stereotype");
            baseInst.SetStereotypeAndID(baseStereotype);
            baseInst.PutValue("CREATION_DATE", DateTime.Today);
            baseInst.PutValue("Type", "Baseline");
            // BaselineOwner points back at the source project, which ties the baseline to the
            // project it was taken from.
            baseInst.PutValue("BaselineOwner", aPrjInst.Reference);
            // Runs while the transaction is still open, so all dependent copies are committed or
            // dropped together with the baseline header.
            CreateBaseline(aPrjInst.Reference, baseInst.Reference);
            // Set only after every step has returned; any exception skips it and the transaction
            // is ended with false.
            success = true;
          }
          finally
          {
            // Passes false whenever a step above threw, and true only after CreateBaseline has
            // finished.
            cntx.EndTransaction(success);
            // Both rights caches are cleared whether the transaction succeeded or not.
            cntx.RightsManager.ClearShortTermHash();
            cntx.RightsManager.ClearLongTermHash();
          }
        }

        /// <summary>
        /// Copies everything belonging to project aPrj1 into the existing project aPrj2; both must
        /// still exist or an AlfaSolutionException is thrown before anything is copied.
        /// </summary>
        public void CreateBaseline(AlfaReference aPrj1, AlfaReference aPrj2)
        {
          AlfaInstance prjInst1 = cntx.GetInstance(aPrj1);
          if (prjInst1 == null)
            throw new AlfaSolutionException(SolTr.Translate("The project no longer exists."));
          AlfaInstance prjInst2 = cntx.GetInstanceForUpdate(aPrj2);
          if (prjInst2 == null)
            throw new AlfaSolutionException(SolTr.Translate("The project no longer exists."));
          // With this entry, a copied milestone whose Object was aPrj1 has Object rewritten to
          // aPrj2 when RescanReferenceHash runs at the end.
          instHash[aPrj1] = prjInst2;
          
          // The three reference lists are copied verbatim here and still name the original
          // objects; RescanInstanceReferences repoints them at the end once their copies exist.
          CopyInstance(prjInst1, prjInst2, "BusinessCase,Documents,Diagrams");
          CopyInstancePublicProperties(prjInst1, prjInst2);
          CopyUri(prjInst1.Reference);
          CopyObjectIndicators(aPrj1);
          CopyProjectBucketsAllocation(aPrj1, aPrj2);
          // Project architecture entries are copied as they are; unlike CreateScenario, the
          // baseline adds no automatic entries from the inventory.
          CopyInstances(aPrj1, "ProjectArch", "");
          CopyAsIsArchitectureDiagrams(aPrj1);
          CopyProjectMilestones(aPrj1);
          // Value node entries are selected by their Object property, not by Project, so they go
          // through a dedicated query instead of CopyInstances.
          AlfaSql sql = new AlfaSql("ValueNodeArch", "", "");
          sql.Where = string.Format("Object = '{0}'", aPrj1);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds, "ValueNodeArch", "");
          CopyCostCentreAllocationInBaseline(aPrj1);
          CopyBusinessCase(aPrj1);
          CopyCashoutValues(aPrj1);
          // Budget values owned directly by the project; those owned by its business case were
          // already copied in CopyBusinessCase.
          sql = new AlfaSql("BudgetValue", "", "");
          sql.Where = string.Format("Owner = '{0}'", aPrj1);
          ds = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds, "BudgetValue", "");
          CopyToBeArchitecture(aPrj1, aPrj2);
          CopyResources(aPrj1);
          // Sub-projects are processed last so the parent baseline is complete before the child
          // baselines that point to it are built.
          CopySubProjectsInBaseline(aPrj1, prjInst2);
          // The target project is excluded from the full rescan so that only the three list
          // properties named in the next call are rewritten on it.
          AlfaRefArray exclude = new AlfaRefArray();
          exclude.Add(aPrj2);
          RescanReferenceHash(exclude);
          RescanInstanceReferences(prjInst2, "BusinessCase,Documents,Diagrams");
        }
        
        /// <summary>
        /// Builds a scenario of project aPrj1 in the existing project aPrj2. Compared with
        /// CreateBaseline it also copies roles, migrations, organization pools, contract
        /// deliverables and inventory-based as-is entries, copies only committed and forecast
        /// cashout values, skips cost centre allocations and project budget values, and finally
        /// removes copies that mirror active inventory objects.
        /// </summary>
        public void CreateScenario(AlfaReference aPrj1, AlfaReference aPrj2)
        {
          AlfaInstance prjInst1 = cntx.GetInstance(aPrj1);
          if (prjInst1 == null)
            throw new AlfaSolutionException(SolTr.Translate("The project no longer exists."));
          AlfaInstance prjInst2 = cntx.GetInstanceForUpdate(aPrj2);
          if (prjInst2 == null)
            throw new AlfaSolutionException(SolTr.Translate("The project no longer exists."));
          // Same redirect as in CreateBaseline: every copied reference to aPrj1 becomes a
          // reference to aPrj2 during rescan.
          instHash[aPrj1] = prjInst2;

          // Migrations is included here because CopyProjectMigrations copies the migrations, so
          // the list can be repointed at their copies.
          CopyInstance(prjInst1, prjInst2, "BusinessCase,Documents,Migrations,Diagrams");
          CopyInstancePublicProperties(prjInst1, prjInst2);
          CopyUri(prjInst1.Reference);
          CopyObjectRoles(prjInst1.Reference);
          CopyObjectIndicators(aPrj1);
          CopyProjectBucketsAllocation(aPrj1, aPrj2);
          CopyProjectMilestones(aPrj1);
          CopyProjectMigrations(aPrj1);
          CopyInstances(aPrj1, "ProjectOrgaPool", "");
          CopyAsIsArchitecture(aPrj1);
          AlfaSql sql = new AlfaSql("ValueNodeArch", "", "");
          sql.Where = string.Format("Object = '{0}'", aPrj1);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds, "ValueNodeArch", "");
          CopyBusinessCase(aPrj1);
          CopyCashoutValuesScenario(aPrj1);
          CopyContractDeliverables(aPrj1);
          CopyContractDeliverableUsages(aPrj1);
          CopyToBeArchitecture(aPrj1, aPrj2);
          CopyResources(aPrj1);
          // Each child project gets its own scenario through a new manager before the parent's
          // references are rescanned.
          CopySubProjectsInScenario(aPrj1, prjInst2);
          AlfaRefArray exclude = new AlfaRefArray();
          exclude.Add(aPrj2);
          RescanReferenceHash(exclude);
          RescanInstanceReferences(prjInst2, "BusinessCase,Documents,Migrations,Diagrams");
          // Runs after the rescan and uses instHash to locate the copies of solution objects whose
          // inventory object is active, deleting those copies from the scenario.
          DeleteActiveObjectsFromScenario(aPrj1, aPrj2);
        }
        
        /// <summary>
        /// Creates a ScenarioDemand for each demand assigned to aPrj1, copies a fixed list of
        /// demand properties into it, links it back through BaseDemand and maps the demand to the
        /// new instance; an empty or missing result returns without changes.
        /// </summary>
        private void CopyInputDemandsIntoScenario(AlfaReference aPrj1, AlfaReference aPrj2)
        {
          AlfaSql sql = new AlfaSql("Demand", "", "");
          sql.Where = string.Format("AssignedToProject = '{0}'", aPrj1);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          AlfaInstRefArray instRefs = new AlfaInstRefArray(ds.GetRowsReferences());
          // Loads the instances behind the row references; references whose instance cannot be
          // loaded are then removed, so the loop only sees live demands.
          cntx.ModelSource.GetActualInstances(instRefs);
          instRefs.RemoveNullInstances();
          string copyProps = "ID,Name,Description,Status,Documents,ResponsibleOrganization,CREATION_DATE,CREATION_USER,LAST_UPDATE_USER,LAST_UPDATE,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Classification,Priority,RequestingOrganization,Goals,Benefits,TargetDate,AssignedToProject,ProjectCreator,OutputOfProject,Stereotype";
          for (int i = 0; i < instRefs.Count; i++)
          {
            AlfaInstance demInst = instRefs[i].Instance;
            AlfaInstance baseInst = cntx.CreateInstance("ScenarioDemand");
            CopyInstance(demInst, baseInst, copyProps);
            if (!String.IsNullOrEmpty(baseInst.StereotypeName))
              baseInst.SetStereotypeAndID(baseInst.StereotypeName);
            CopyInstancePublicProperties(demInst, baseInst);
            baseInst.PutValue("BaseDemand", demInst.Reference);
            instHash[demInst.Reference] = baseInst;
          }
        }
        
        /// <summary>
        /// Copies the bucket allocations of aPrj1; when the target project aPrj2 has
        /// BucketEqualAllocation set, each copy's Allocation is overwritten with an equal integer
        /// share.
        /// </summary>
        private void CopyProjectBucketsAllocation(AlfaReference aPrj1, AlfaReference aPrj2)
        {
          AlfaSql sql = new AlfaSql("ProjectBucketAllocation", "Bucket,Allocation", "");
          sql.Where = string.Format("Project = '{0}'", aPrj1);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          AlfaInstRefArray instRefs = new AlfaInstRefArray(ds.GetRowsReferences());
          cntx.ModelSource.GetActualInstances(instRefs);
          instRefs.RemoveNullInstances();
          // Guards the division below: with no live allocation instances nothing is copied and no
          // division by zero can occur.
          if (instRefs.Count == 0)
            return;
          // The flag is read from the target project, not from the source, so the target's setting
          // decides whether shares are recomputed.
          bool equalAlloc = cntx.GetBoolValue(aPrj2, "BucketEqualAllocation");
          for (int i = 0; i < instRefs.Count; i++)
          {
            AlfaInstance origInst = instRefs[i].Instance;
            AlfaInstance baseInst = CreateInstance("ProjectBucketAllocation");
            CopyInstance(origInst, baseInst, ""); //all props
            if (equalAlloc)
              baseInst.PutValue("Allocation", 100 / instRefs.Count);
            instHash[origInst.Reference] = baseInst;
          }
        }
        
        /// <summary>
        /// Copies every indicator of the given object whose Value is set; indicators without a
        /// value are left out by the query.
        /// </summary>
        private void CopyObjectIndicators(AlfaReference anObjRef)
        {
          AlfaSql sql = new AlfaSql("Indicator", "", "");
          // The filter uses the prefix form, an operator followed by its operands inside
          // parentheses, as in the other Where strings in this class.
          sql.Where = string.Format("(AND Value IS NOT NULL Object = '{0}')", anObjRef);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          AlfaInstRefArray instRefs = new AlfaInstRefArray(ds.GetRowsReferences());
          cntx.ModelSource.GetActualInstances(instRefs);
          instRefs.RemoveNullInstances();
          for (int i = 0; i < instRefs.Count; i++)
          {
            AlfaInstance origInst = instRefs[i].Instance;
            AlfaInstance baseInst = CreateInstance("Indicator");
            // A scan instance is created for the new indicator before its values are copied from
            // the original.
            EvaluationManager.CreateIndicatorScanInstance(Cntx, baseInst.Reference);
            CopyInstance(origInst, baseInst, ""); //all props
            instHash[origInst.Reference] = baseInst;
          }
        }
        
        /// <summary>
        /// Copies the URI entries attached to the given object; the copies still point to the
        /// original object until the rescan repoints them through instHash.
        /// </summary>
        private void CopyUri(AlfaReference anObjRef)
        {
          AlfaSql sql = new AlfaSql("ALFA_URI", "");
          sql.Where = string.Format("OBJECT = '{0}'", anObjRef);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds, "ALFA_URI", "");
        }

        /// <summary>
        /// Copies the roles attached to the given object, with all properties, through
        /// CopyInstancesFromDataSet.
        /// </summary>
        private void CopyObjectRoles(AlfaReference anObjRef)
        {
          AlfaSql sql = new AlfaSql("Role", "");
          sql.Where = string.Format("Object = '{0}'", anObjRef);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds, "Role", "");
        }

        /// <summary>
        /// Regular and ad hoc milestones live in separate classes, so each is queried and copied on
        /// its own.
        /// </summary>
        private void CopyProjectMilestones(AlfaReference aPrj1)
        {
          CopyProjectMilestones(aPrj1, "Milestone");
          CopyProjectMilestones(aPrj1, "AdHocMilestone");
        }
        
        /// <summary>
        /// Copies each milestone of the given class whose Object is the project, taking all
        /// properties except ID, and maps original to copy.
        /// </summary>
        private void CopyProjectMilestones(AlfaReference aPrj1, string aClassName)
        {
          AlfaSql sql = new AlfaSql(aClassName, "", "");
          sql.Where = string.Format("Object = '{0}'", aPrj1);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          AlfaInstRefArray instRefs = new AlfaInstRefArray(ds.GetRowsReferences());
          cntx.ModelSource.GetActualInstances(instRefs);
          instRefs.RemoveNullInstances();
          for (int i = 0; i < instRefs.Count; i++)
          {
            AlfaInstance origInst = instRefs[i].Instance;
            AlfaInstance baseInst = CreateInstance(aClassName);
            CopyInstance(origInst, baseInst, ""); //all props
            instHash[origInst.Reference] = baseInst;
          }
        }
        
        /// <summary>
        /// Copies the project's cost centre allocations into CCAllocScenario instances, carrying
        /// over only cost centre, object and allocation; the mapping lets the rescan repoint Object
        /// at the target project.
        /// </summary>
        private void CopyCostCentreAllocationInBaseline(AlfaReference aPrj)
        {
          AlfaSql sql = new AlfaSql("CostCentreAllocation", "", "");
          sql.Where = string.Format("Object = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          AlfaInstRefArray instRefs = new AlfaInstRefArray(ds.GetRowsReferences());
          cntx.ModelSource.GetActualInstances(instRefs);
          for (int i = 0; i < instRefs.Count; i++)
          {
            AlfaInstance origInst = instRefs[i].Instance;
            AlfaInstance baseInst = cntx.CreateInstance("CCAllocScenario");
            CopyInstance(origInst, baseInst, "CostCentre,Object,Allocation");
            instHash[origInst.Reference] = baseInst;
          }
        }
        
        /// <summary>
        /// Copies the business cases owned by the project and then the budget values owned by the
        /// first business case row only; with no business case the method returns before touching
        /// budget values.
        /// </summary>
        private void CopyBusinessCase(AlfaReference aPrj)
        {
          AlfaSql sql = new AlfaSql("BusinessCase", "", "");
          sql.Where = string.Format("Owner = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          CopyInstancesFromDataSet(ds, "BusinessCase", "");
          sql = new AlfaSql("BudgetValue", "", "");
          // Only ds[0] is used, so if a project owns two business cases, only the budget values of
          // the first one returned are copied.
          sql.Where = string.Format("Owner = '{0}'", ds[0].Reference);
          ds = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds, "BudgetValue", "");
        }
        
        private void CopyCashoutValues(AlfaReference aPrj)
        {
          AlfaSql sql = new AlfaSql("CashoutValue", "", "");
          sql.Where = string.Format("Owner = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          CopyInstancesFromDataSet(ds, "CashoutValue", "");
        }
        
        /// <summary>
        /// Same as CopyCashoutValues, but only rows whose MonetaryCodeId is one of the two codes in
        /// the filter are copied; MergeScenario deletes the same two codes from the real project
        /// before calling this.
        /// </summary>
        private void CopyCashoutValuesScenario(AlfaReference aPrj)
        {
          AlfaSql sql = new AlfaSql("CashoutValue", "", "");
          sql.Where = string.Format("(AND Owner = '{0}' (OR MonetaryCodeId = 'Commited' MonetaryCodeId = 'Forecast'))", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          CopyInstancesFromDataSet(ds, "CashoutValue", "");
        }
        
        /// <summary>
        /// Copies contract deliverables whose ArchitectureElement is the project.
        /// </summary>
        private void CopyContractDeliverables(AlfaReference aPrj)
        {
          AlfaSql sql = new AlfaSql("ContractDeliverable", "", "");
          sql.Where = string.Format("ArchitectureElement = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          CopyInstancesFromDataSet(ds, "ContractDeliverable", "");
        }
        
        /// <summary>
        /// Copies contract deliverable usages whose User is the project.
        /// </summary>
        private void CopyContractDeliverableUsages(AlfaReference aPrj)
        {
          AlfaSql sql = new AlfaSql("ContractDeliverableUsage", "", "");
          sql.Where = string.Format("User = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          CopyInstancesFromDataSet(ds, "ContractDeliverableUsage", "");
        }
        
        /// <summary>
        /// Copies the project's migrations together with their URIs, roles and indicators, then the
        /// links between those migrations with the same attachments, then each migration's diagram
        /// as a new MigrationDiagram including its content.
        /// </summary>
        private void CopyProjectMigrations(AlfaReference aPrj)
        {
          AlfaSql sql = new AlfaSql("Migration", "Diagram", "");
          sql.Where = string.Format("Owner = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          CopyInstancesFromDataSet(ds, "Migration", "");
          // ds still holds the original migration rows, so attachments are queried on the
          // originals and their copies are repointed later by the rescan.
          for (int i = 0; i < ds.Count; i++)
          {
            CopyUri(ds[i].Reference);
            CopyObjectRoles(ds[i].Reference);
            CopyObjectIndicators(ds[i].Reference);
          }
          sql = new AlfaSql("MigrationLink", "Migration");
          // ds is known to be non-empty here, so the IN list built from its row references
          // contains at least one migration.
          sql.Where = string.Format("Migration IN {0}", ds.GetRowsReferences().ToString_AQL());
          AlfaDataSet ds1 = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds1, "MigrationLink", "");
          for (int i = 0; i < ds1.Count; i++)
          {
            CopyUri(ds1[i].Reference);
            CopyObjectRoles(ds1[i].Reference);
            CopyObjectIndicators(ds1[i].Reference);
          }
          for (int i = 0; i < ds.Count; i++)
          {
            // The Diagram column was selected by the query above, which is what makes this lookup
            // per row possible.
            var migrDgrmRef = ds.GetReference(i, "Diagram");
            // Migrations without a diagram, or whose diagram instance is gone, are skipped.
            if (!migrDgrmRef.IsEmpty)
            {
              AlfaInstance origDgrm = cntx.GetInstance(migrDgrmRef);
              if (origDgrm != null)
              {
                AlfaInstance baseDgrm = CreateInstance("MigrationDiagram");
                DiagramManager.CreateDiagramCopy(cntx, origDgrm.Reference, baseDgrm);
                CopyInstance(origDgrm, baseDgrm, "NAME,DESCRIPTION,MASTEROBJECT");
                // The diagram is mapped before its content is copied; CopyDiagramContent only
                // repoints objects already in instHash, so whatever the calling sequence copies
                // later keeps its original reference inside this diagram.
                instHash[origDgrm.Reference] = baseDgrm;
                CopyDiagramContent(origDgrm, baseDgrm);
              }
            }
          }
        }
        
        /// <summary>
        /// Copies the project architecture entries, then for each listed solution class adds an
        /// Input entry for each inventory object referenced from the project whose ObjectState
        /// equals the active state name, and finally copies the as-is diagrams.
        /// </summary>
        private void CopyAsIsArchitecture(AlfaReference aPrj)
        {
          CopyInstances(aPrj, "ProjectArch", "");
          AlfaStrArray cnames = new AlfaStrArray("SolutionApplication,SolutionComponent,SolutionStandardPlatform,SolutionInformationFlow,SolutionDevice,SolutionPeripheral,SolutionBusinessData", ',');
          string activeState = ObjectStateManager.GetActiveStateName(cntx);
          for (int i = 0; i < cnames.Count; i++)
          {
            AlfaClass cls = cntx.FindClassByName(cnames[i]);
            // Every listed class is required; a missing one aborts the copy with a plain
            // Exception.
            if (cls == null)
              throw new Exception(string.Format(Tr.Translate("Class {0} has not been found."), cnames[i]));
            AlfaSql sql = new AlfaSql(cls.Name, "InventoryObject", "");
            sql.Where = string.Format("(AND InventoryObject IS NOT NULL Project = '{0}')", aPrj);
            AlfaDataSet ds = cntx.GetDataSet(sql);
            for (int j = 0; j < ds.Count; j++)
            {
              var asIsRef = ds.GetReference(j, "InventoryObject");
              // Inventory objects in any other state are skipped; an empty state value never
              // matches the active state name.
              if (cntx.GetStrValue(asIsRef, "ObjectState") != activeState)
                continue;
              AlfaInstance baseInst = CreateInstance("ProjectArch");
              baseInst.PutValue("Object", asIsRef);
              // Project is set to the source project on purpose: the rescan finds the source
              // project in instHash and rewrites it to the target project.
              baseInst.PutValue("Project", aPrj);
              baseInst.PutValue("Type", "Input");
              baseInst.PutValue("Comments", "Added automatically to scenario.");
              // The new entry is mapped to itself, which has no original to look up but makes
              // RescanReferenceHash visit it and rewrite its Project and Object.
              instHash[baseInst.Reference] = baseInst;
            }
          }
          CopyAsIsArchitectureDiagrams(aPrj);
        }
        

        /// <summary>
        /// Copies every as-is architecture diagram mastered by the project as a new diagram of the
        /// same class, including its content; rows with an empty reference or no instance are
        /// skipped.
        /// </summary>
        private void CopyAsIsArchitectureDiagrams(AlfaReference aPrj)
        {
          AlfaSql sql = new AlfaSql("AsIsArchitectureDiagram", "", "");
          sql.Where = string.Format("MASTEROBJECT = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          for (int i = 0; i < ds.Count; i++)
          {
            var dgrmRef = ds[i].Reference;
            if (!dgrmRef.IsEmpty)
            {
              AlfaInstance origDgrm = cntx.GetInstance(dgrmRef);
              if (origDgrm != null)
              {
                AlfaInstance baseDgrm = CreateInstance("AsIsArchitectureDiagram");
                DiagramManager.CreateDiagramCopy(cntx, origDgrm.Reference, baseDgrm);
                CopyInstance(origDgrm, baseDgrm, "NAME,DESCRIPTION,MASTEROBJECT");
                instHash[origDgrm.Reference] = baseDgrm;
                CopyDiagramContent(origDgrm, baseDgrm);
              }
            }
          }
        }
        
        /// <summary>
        /// Removes from the scenario the copies of solution objects whose inventory object is in
        /// the active state. The class list has one more entry than the list in
        /// CopyAsIsArchitecture, SolutionBusinessSupport, and a missing class aborts with an
        /// Exception.
        /// </summary>
        private void DeleteActiveObjectsFromScenario(AlfaReference aPrj, AlfaReference aScenario)
        {
          AlfaStrArray cnames = new AlfaStrArray("SolutionApplication,SolutionComponent,SolutionStandardPlatform,SolutionInformationFlow,SolutionDevice,SolutionPeripheral,SolutionBusinessData,SolutionBusinessSupport", ',');
          string activeState = ObjectStateManager.GetActiveStateName(cntx);
          for (int i = 0; i < cnames.Count; i++)
          {
            AlfaClass cls = cntx.FindClassByName(cnames[i]);
            if (cls == null)
              throw new Exception(string.Format(Tr.Translate("Class {0} has not been found."), cnames[i]));
            AlfaSql sql = new AlfaSql(cls.Name, "InventoryObject", "");
            sql.Where = string.Format("(AND InventoryObject IS NOT NULL Project = '{0}')", aPrj);
            AlfaDataSet ds = cntx.GetDataSet(sql);
            for (int j = 0; j < ds.Count; j++)
            {
              var refRef = ds.GetReference(j, "InventoryObject");
              if (cntx.GetStrValue(refRef, "ObjectState") != activeState)
                continue;
              // ds[j] is the original solution row of the source project; its copy is found
              // through instHash, and rows that were never copied are skipped.
              AlfaInstance origInst = instHash[ds[j].Reference] as AlfaInstance;
              if (origInst != null)
              {
                AlfaNativeSql delSql = new AlfaNativeSql(string.Format("DELETE FROM {0} WHERE REFSTR = '{1}'", cls.DBTableName, origInst.Reference));
                // These deletes use the Update execution type, unlike the OnTransactionEnd deletes
                // used during a merge.
                delSql.ExecutionType = AQLExecutionType.Update;
                cntx.ModelSource.ExecuteCommandSql(delSql);
              }
            }
          }
        }

        /// <summary>
        /// Copies skill requests by Project and IT resources by Requestor; both keep pointing to
        /// the source until the rescan maps them to the target project.
        /// </summary>
        private void CopyResources(AlfaReference aPrj)
        {
          CopyInstances(aPrj, "SkillRequest", "");
          AlfaSql sql = new AlfaSql("ITResource", "", "");
          sql.Where = string.Format("Requestor = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds, "ITResource", "");
        }

        /// <summary>
        /// For each child project of aPrj, creates a baseline project under the new parent
        /// aScenario, ties it to the child through BaselineOwner, and lets a fresh manager fill it
        /// with CreateBaseline, so grandchildren are handled one level deeper in the same way.
        /// </summary>
        private void CopySubProjectsInBaseline(AlfaReference aPrj, AlfaInstance aScenario)
        {
          AlfaSql sql = new AlfaSql("Project", "", "");
          sql.Where = string.Format("Parent = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          for (int i = 0; i < ds.Count; i++)
          {
            AlfaInstance subInst = cntx.GetInstance(ds[i].Reference);
            // Children whose instance can no longer be loaded are skipped without creating a
            // baseline.
            if (subInst == null)
              continue;
            AlfaInstance baseInst = CreateInstance("Project");
            baseInst.Mandates = subInst.Mandates;
            string copyProps = "Name,Number,Description,Color,ForeColor,Icon,Status,Stereotype,StartDate,EndDate,PrimaryObject,CashoutBudgetComplete,Currency";
            CopyInstance(subInst, baseInst, copyProps);
            if (!String.IsNullOrEmpty(baseInst.StereotypeName))
              baseInst.SetStereotypeAndID(baseInst.StereotypeName);
            CopyInstancePublicProperties(subInst, baseInst);
            baseInst.PutValue("Type", "Baseline");
            baseInst.PutValue("Parent", aScenario.Reference);
            baseInst.PutValue("BaselineOwner", subInst.Reference);
            // A separate manager keeps the child's mappings out of this level's instHash, so the
            // parent rescan does not touch the child's copies.
            ProjectScenarioManager psm = new ProjectScenarioManager(cntx);
            psm.CreateBaseline(ds[i].Reference, baseInst.Reference);
          }
        }

        /// <summary>
        /// For each child project of aPrj, creates a scenario project under aScenario, ties it back
        /// through ScenarioOwner and fills it with CreateScenario in a fresh manager, recursing
        /// down the hierarchy.
        /// </summary>
        private void CopySubProjectsInScenario(AlfaReference aPrj, AlfaInstance aScenario)
        {
          AlfaSql sql = new AlfaSql("Project", "", "");
          sql.Where = string.Format("Parent = '{0}'", aPrj);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          for (int i = 0; i < ds.Count; i++)
          {
            AlfaInstance subInst = cntx.GetInstance(ds[i].Reference);
            if (subInst == null)
              continue;
            AlfaInstance scenInst = CreateInstance("Project");
            scenInst.Mandates = subInst.Mandates;
            string copyProps = "Name,Number,Description,Color,ForeColor,Icon,Stereotype,StartDate,EndDate,PrimaryObject,CashoutBudgetComplete,Currency";
            CopyInstance(subInst, scenInst, copyProps);
            if (!String.IsNullOrEmpty(scenInst.StereotypeName))
              scenInst.SetStereotypeAndID(scenInst.StereotypeName);
            CopyInstancePublicProperties(subInst, scenInst);
            ArtifactManager.CreateDefaultResponisibility(cntx, scenInst);
            // Status is not among the copied names here; when the child has a release status
            // definition, its default status is set on the scenario instead.
            AlfaReleaseStatusDef statusDef = cntx.ReleaseStatusManager.GetReleaseStatusDef(subInst.Reference);
            if (statusDef != null)
              scenInst.PutValue("Status", statusDef.DefaultStatus);
            string scenName = cntx.GetStrValue(scenInst, "Name");
            // A child named "Portal" gives a scenario named "Portal Scenario".
            scenName += " Scenario";
            scenInst.PutValue("Name", scenName);
            scenInst.PutValue("Type", "Scenario");
            scenInst.PutValue("Parent", aScenario.Reference);
            scenInst.PutValue("ScenarioOwner", subInst.Reference);
            ProjectScenarioManager psm = new ProjectScenarioManager(cntx);
            psm.CreateScenario(ds[i].Reference, scenInst.Reference);
          }
        }

        /// <summary>
        /// Copies the to-be solution objects of aPrj1 class by class with explicit property lists.
        /// Owning objects such as applications, components, business data and standard platforms
        /// are copied before the objects found by joining to them, and diagrams come last so that
        /// their content can be repointed to every copy made before.
        /// </summary>
        private void CopyToBeArchitecture(AlfaReference aPrj1, AlfaReference aPrj2)
        {
          string copyProps = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,ShortName,Platform,Version,StartDate,EndDate,Base,Deleted,MergedApplications,Processes,Products,Variant,ICTObject,SavedEndDate,ObjectState,RoutedServices,Updating,Dirty,Stereotype,Domain,Alias";
          CopyInstances(aPrj1, "SolutionApplication", copyProps);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Category,VendorProduct,Platform,Vendor,Catalog,Successor,Version,ICTObject,ShortName,Processes,StartDate,EndDate,NextVersion,PreviousVersion,Products,ObjectState,Type,Services,Deleted,SavedEndDate,Updating,Base,Dirty,Stereotype,Domain,Alias";
          CopyInstances(aPrj1, "SolutionComponent", copyProps);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Base,Type,Version,Attributes,ShortName";
          CopyInstances(aPrj1, "SolutionBusinessData", copyProps);
          // Native SQL over the relation table: it selects the targets of each business data
          // object's Attributes relation where that object belongs to the project.
          string sql = string.Format("SELECT R.TOREF FROM RELATIONS R INNER JOIN BUSINESSDATA BD ON R.FROMREF = BD.REFSTR AND R.PROPERTY = N'Attributes' AND BD.PROJECT = '{0}'", aPrj1);
          AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
          // The selected target column is turned into the row reference so
          // CopyInstancesFromDataSet loads the attribute instances.
          ds.SetRowReferenceFromColumn("R.TOREF");
          copyProps = "Name,Type,Size,Index,ColNum,Reference,Source,ID";
          CopyInstancesFromDataSet(ds, "BusinessDataAttribute", copyProps);
          // Must follow the application and component copies because it selects local components
          // through their owners in the project.
          CopyLocalComponents(aPrj1);
          copyProps  = "Project,Name,Description,Status,StatusHistory,Documents,ResponsibleOrganization,Color,ForeColor,Icon,PlatformTemplate,ConsistsOf,Version,StartDate,EndDate,Object,Catalog,Base";
          CopyInstances(aPrj1, "SolutionPlatform", copyProps);
          copyProps  = "Project,Name,Description,Status,Icon,ResponsibleUser,ResponsibleUserGroups,Documents,Technologies,Stereotype,SBB,Deleted,Updating,Base,PlatformTemplate,Version,StartDate,EndDate,ICTObject,Catalog,Category,VendorProducts,Domain,ConsistsOf,SavedEndDate,ShortName,ObjectState";
          CopyInstances(aPrj1, "SolutionStandardPlatform", copyProps);
          // Must follow the standard platform copy because platform elements are selected through
          // their owning standard platform.
          CopyPlatformElements(aPrj1);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,Base,Category,Function,Object,CostCoverage,DataIn,DataOut,ConsumedServices,ProvidedServices,Provider,Operations,Caption";
          CopyInstances(aPrj1, "SolutionBusinessService", copyProps);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Domain,BusinessFunctions,";
          CopyInstances(aPrj1, "SolutionFunctionalModule", copyProps);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,ShortName,From,To,ConnectionType,Data,Version,Base,StartDate,EndDate,SourceInterface,TargetInterface,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat,Deleted,FromOwner,ToOwner,SavedEndDate,TargetService,Updating,Dirty,NameSuffix,ObjectState";
          CopyInstances(aPrj1, "SolutionInformationFlow", copyProps);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Deleted,Updating,Base,ShortName,Version,StartDate,EndDate,ObjectState,Variant,Dirty,SavedEndDate";
          CopyInstances(aPrj1, "SolutionPeripheral", copyProps);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,Operations,WSDL,Namespaces,PortTypes,TargetNamespace,ObjectState,StartDate,EndDate,Version,ShortName,Owner,DataTypes,Vendor,SR_ServiceKey,Stereotype,Base";
          CopyInstances(aPrj1, "SolutionService", copyProps);
          copyProps  = "Project,Name,Service,Input,Output,DataTypes,Description,Documents,WebLinks,Base";
          CopyInstances(aPrj1, "SolutionServiceOperation", copyProps);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Deployments,Object,StartDate,EndDate,XObject,YObject,Relevance,ObjectState,BusinessServices,Aspects,NumberOfUsers,Deleted,Base,Updating,SavedEndDate,Dirty";
          CopyInstances(aPrj1, "SolutionBusinessSupport", copyProps);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Deleted,Updating,Base,IsPhysical,Cluster,SerialNumber,Stereotype,Category,Version,Location,ShortName,StartDate,EndDate,ICTObject,ObjectState,Dirty,SavedEndDate";
          CopyInstances(aPrj1, "SolutionDevice", copyProps);
          copyProps  = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,XObjects1,YObjects1,YObjects2,XObjects2,XObjects1Refs,XObjects2Refs,YObjects1Refs,YObjects2Refs";
          CopyInstances(aPrj1, "ITSolutionMap", copyProps);
          // Service mappings, data usages, roles, web links and evaluations are all selected
          // through the owning solution object's project, so the owners were copied first.
          CopyTechnicalServiceMapping(aPrj1);
          CopyBusinessDataUsage(aPrj1);
          CopyRoles(aPrj1);
          CopyWebLinks(aPrj1);
          CopyEvaluations(aPrj1);
          CopySolutionDiagrams(aPrj1);
        }
        
        /// <summary>
        /// Copies every instance of the class whose Project is aPrj1; only REFSTR is selected
        /// because each row is reloaded as a full instance afterwards.
        /// </summary>
        private void CopyInstances(AlfaReference aPrj1, string aClassName, string aCopyProps)
        {
          AlfaSql sql = new AlfaSql(aClassName, "REFSTR", "");
          sql.Where = string.Format("Project = '{0}'", aPrj1);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds, aClassName, aCopyProps);
        }
        
        /// <summary>
        /// Central copy loop: an empty or null data set returns quietly, an unknown class throws,
        /// and each row whose instance still exists gets a new instance of aClassName with the
        /// selected properties copied and an instHash entry.
        /// </summary>
        private void CopyInstancesFromDataSet(AlfaDataSet ds, string aClassName, string aCopyProps)
        {
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          if (cntx.FindClassByName(aClassName) == null)
            throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} does not exist."), aClassName));
          for (int i = 0; i < ds.Count; i++)
          {
            AlfaInstance origInst = cntx.GetInstance(ds[i].Reference);
            if (origInst != null)
            {
              AlfaInstance baseInst = CreateInstance(aClassName);
              if (baseInst != null)
              {
                CopyInstance(origInst, baseInst, aCopyProps);
                if (!String.IsNullOrEmpty(baseInst.StereotypeName))
                  baseInst.SetStereotypeAndID(baseInst.StereotypeName);
                // With an empty list CopyInstance already takes the protected non-shadow
                // properties, because its filter accepts any non-shadow property, so they only
                // need a separate copy when an explicit list was given.
                if (!String.IsNullOrEmpty(aCopyProps))
                  CopyInstancePublicProperties(origInst, baseInst);
                // Later rows with the same reference overwrite the earlier mapping, so the last
                // copy made for an original is the one the rescan uses.
                instHash[origInst.Reference] = baseInst;
              }
            }
          }
        }
        
        /// <summary>
        /// Copies local components owned by an application or a component of the project; the UNION
        /// merges both owner kinds and drops duplicate references.
        /// </summary>
        private void CopyLocalComponents(AlfaReference aPrj1)
        {
          AlfaClass lcClass = cntx.FindClassByName("SolutionLocalComponent");
          AlfaClass appClass = cntx.FindClassByName("SolutionApplication");
          AlfaClass cmpClass = cntx.FindClassByName("SolutionComponent");
          // Placeholders: {0} local component table, {1} application table, {2} component table,
          // {3} project reference.
          string sql = @"SELECT LC.REFSTR REF FROM {0} LC
INNER JOIN {1} ON {1}.REFSTR = LC.OWNER AND {1}.PROJECT = '{3}'
UNION
SELECT LC.REFSTR FROM {0} LC
INNER JOIN {2} ON {2}.REFSTR = LC.OWNER AND {2}.PROJECT = '{3}'";
          sql = string.Format(sql, lcClass.DBTableName, appClass.DBTableName, cmpClass.DBTableName, aPrj1);
          AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
          ds.SetRowReferenceFromColumn("REF");
          string copyProps = "Project,Name,Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,Version,ShortName,StartDate,EndDate,Owner,Component,Standard,Visible,Layer,Tier,StandardPlatform,Base,Type,Services,ObjectState,AssignedPlatforms,Stereotype,AssignedComponents,Alias";
          CopyInstancesFromDataSet(ds, "SolutionLocalComponent", copyProps);
        }
        
        /// <summary>
        /// Copies platform elements whose owner is a standard platform of the project.
        /// </summary>
        private void CopyPlatformElements(AlfaReference aPrj1)
        {
          AlfaClass peClass = cntx.FindClassByName("SolutionPlatformElement");
          AlfaClass stpClass = cntx.FindClassByName("SolutionStandardPlatform");
          string sql = @"SELECT PE.REFSTR REF FROM {0} PE
INNER JOIN {1} ON {1}.REFSTR = PE.OWNER AND {1}.PROJECT = '{2}'";          
          sql = string.Format(sql, peClass.DBTableName, stpClass.DBTableName, aPrj1);
          AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
          ds.SetRowReferenceFromColumn("REF");
          string copyProps = "Project,Name,Description,Component,Owner,Layer,Tier,Version,ShortName,StandardPlatform,Standard,StartDate,EndDate,IsMandatory,Base,Icon";
          CopyInstancesFromDataSet(ds, "SolutionPlatformElement", copyProps);
        }
        
        private void CopySolutionDiagrams(AlfaReference aPrj1)
        {
          // Only NAME and DESCRIPTION are requested because each row is reloaded as a full
          // instance.
          AlfaSql sql = new AlfaSql("SolutionApplicationDiagram", "NAME,DESCRIPTION", "NAME");
          sql.Where = string.Format("MASTEROBJECT = '{0}'", aPrj1);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          for (int i = 0; i < ds.Count; i++)
          {
            AlfaInstance origDgrm = cntx.GetInstance(ds[i].Reference);
            if (origDgrm != null)
            {
              AlfaInstance baseDgrm = CreateInstance("SolutionApplicationDiagram");
              DiagramManager.CreateDiagramCopy(cntx, origDgrm.Reference, baseDgrm);
              CopyInstance(origDgrm, baseDgrm, "NAME,DESCRIPTION,MASTEROBJECT");
              instHash[origDgrm.Reference] = baseDgrm;
              CopyDiagramContent(origDgrm, baseDgrm);
            }
          }
        }

        /// <summary>
        /// Copies service mappings whose Object is an application or component of the project, with
        /// the placeholders used as in CopyLocalComponents.
        /// </summary>
        private void CopyTechnicalServiceMapping(AlfaReference aPrj1)
        {
          AlfaClass smClass = cntx.FindClassByName("ServiceMapping");
          AlfaClass appClass = cntx.FindClassByName("SolutionApplication");
          AlfaClass cmpClass = cntx.FindClassByName("SolutionComponent");
          string sql = @"SELECT SM.REFSTR REF FROM {0} SM
INNER JOIN {1} ON {1}.REFSTR = SM.OBJECT AND {1}.PROJECT = '{3}'
UNION
SELECT SM.REFSTR FROM {0} SM
INNER JOIN {2} ON {2}.REFSTR = SM.OBJECT AND {2}.PROJECT = '{3}'";
          sql = string.Format(sql, smClass.DBTableName, appClass.DBTableName, cmpClass.DBTableName, aPrj1);
          AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
          ds.SetRowReferenceFromColumn("REF");
          string copyProps = "Object,BusinessService,BusinessOperation,TechnicalService,TechnicalOperation";
          CopyInstancesFromDataSet(ds, "ServiceMapping", copyProps);
        }
        
        /// <summary>
        /// Copies business data usages whose Object belongs to one of four solution classes in the
        /// project; classes not defined in the model are skipped instead of throwing.
        /// </summary>
        private void CopyBusinessDataUsage(AlfaReference aPrj1)
        {
          string copyProps = "Object,Data,Create,Read,Update,Delete,Description,IsInput,IsOutput,NameTmp,Processing,Documents,DataRetentionPolicy";
          AlfaStrArray cnames = new AlfaStrArray("SolutionApplication,SolutionComponent,SolutionLocalComponent,SolutionBusinessService", ",");
          for (int i = 0; i < cnames.Count; i++)
          {
            AlfaClass cls = cntx.FindClassByName(cnames[i]);
            if (cls == null)
              continue;
            string sql = @"SELECT BDU.REFSTR REF FROM BUSINESSDATAUSAGE BDU
INNER JOIN {0} ON {0}.REFSTR = BDU.OBJECT AND {0}.PROJECT = '{1}'";
            sql = string.Format(sql, cls.DBTableName, aPrj1);
            AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
            ds.SetRowReferenceFromColumn("REF");
            CopyInstancesFromDataSet(ds, "BusinessDataUsage", copyProps);
          }
        }
        
        /// <summary>
        /// Copies roles attached to any solution object of the project, one native query per listed
        /// class; undefined classes are skipped.
        /// </summary>
        private void CopyRoles(AlfaReference aPrj1)
        {
          string copyProps = "Name,Description,RoleType,Object,Responsible";
          AlfaStrArray cnames = new AlfaStrArray("SolutionApplication,SolutionComponent,SolutionBusinessData,SolutionBusinessSupport,ITSolutionMap,SolutionDevice,SolutionFunctionalModule,SolutionInformationFlow,SolutionPeripheral,SolutionStandardPlatform,SolutionService,SolutionBusinessService,SolutionLocalComponent", ",");
          for (int i = 0; i < cnames.Count; i++)
          {
            AlfaClass cls = cntx.FindClassByName(cnames[i]);
            if (cls == null)
              continue;
            string sql = "SELECT ROLE.REFSTR REF FROM ROLE\r\nINNER JOIN {0} ON {0}.REFSTR = ROLE.OBJECT AND {0}.PROJECT = '{1}'";
            sql = string.Format(sql, cls.DBTableName, aPrj1);
            AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
            ds.SetRowReferenceFromColumn("REF");
            CopyInstancesFromDataSet(ds, "Role", copyProps);
          }
        }
        
        /// <summary>
        /// Copies URI entries attached to any solution object of the project, one native query per
        /// listed class; undefined classes are skipped.
        /// </summary>
        private void CopyWebLinks(AlfaReference aPrj1)
        {
          string copyProps = "NAME,LINK,TARGET,CATEGORY,OBJECT,TYPE";
          AlfaStrArray cnames = new AlfaStrArray("SolutionApplication,SolutionComponent,SolutionBusinessData,SolutionBusinessSupport,ITSolutionMap,SolutionDevice,SolutionFunctionalModule,SolutionInformationFlow,SolutionPeripheral,SolutionStandardPlatform,SolutionService,SolutionBusinessService,SolutionLocalComponent", ",");
          for (int i = 0; i < cnames.Count; i++)
          {
            AlfaClass cls = cntx.FindClassByName(cnames[i]);
            if (cls == null)
              continue;
            string sql = "SELECT ALFA_URI.REFSTR REF FROM ALFA_URI\r\nINNER JOIN {0} ON {0}.REFSTR = ALFA_URI.OBJECT AND {0}.PROJECT = '{1}'";
            sql = string.Format(sql, cls.DBTableName, aPrj1);
            AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
            ds.SetRowReferenceFromColumn("REF");
            CopyInstancesFromDataSet(ds, "ALFA_URI", copyProps);
          }
        }
        
        /// <summary>
        /// Copies indicators attached to solution objects of the project; like
        /// CopyObjectIndicators, only indicators with a non-null value are taken.
        /// </summary>
        private void CopyEvaluations(AlfaReference aPrj1)
        {
          string copyProps = "Name,Value,IndicatorType,EvaluationType,Object,Comments,Aspect,SemanticValue,UpdateTime";
          AlfaStrArray cnames = new AlfaStrArray("SolutionApplication,SolutionComponent,SolutionBusinessData,SolutionBusinessSupport,ITSolutionMap,SolutionDevice,SolutionFunctionalModule,SolutionInformationFlow,SolutionPeripheral,SolutionStandardPlatform,SolutionService,SolutionBusinessService,SolutionLocalComponent", ",");
          for (int i = 0; i < cnames.Count; i++)
          {
            AlfaClass cls = cntx.FindClassByName(cnames[i]);
            if (cls == null)
              continue;
            string sql = "SELECT INDICATOR.REFSTR REF FROM INDICATOR\r\nINNER JOIN {0} ON {0}.REFSTR = INDICATOR.OBJECT AND {0}.PROJECT = '{1}' AND INDICATOR.VALUE IS NOT NULL";
            sql = string.Format(sql, cls.DBTableName, aPrj1);
            AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
            ds.SetRowReferenceFromColumn("REF");
            CopyInstancesFromDataSet(ds, "Indicator", copyProps);
          }
        }
        
        /// <summary>
        /// Repoints references inside every copy in instHash except those in exclude: a single
        /// reference is replaced when its target has a copy, and each element of a reference array
        /// is replaced the same way while the relation is added again for properties with relation
        /// support. A copied milestone whose Object is the source project ends with Object set to
        /// the target project.
        /// </summary>
        private void RescanReferenceHash(AlfaRefArray exclude)
        {
          // The loop below walks this separate table built from instHash rather than instHash
          // itself.
          System.Collections.Hashtable hash = new System.Collections.Hashtable();
          System.Collections.IDictionaryEnumerator en = instHash.GetEnumerator();
          while (en.MoveNext())
            hash[en.Key] = en.Value;
          en = hash.GetEnumerator();
          while (en.MoveNext())
          {
            AlfaInstance inst = en.Value as AlfaInstance;
            // Entries that are not instances and excluded references are left untouched.
            if (inst == null || exclude.Contains(inst.Reference))
              continue;
            // Property values are matched to property definitions by position, so the instance's
            // property list must follow the order of the class's global properties.
            AlfaPropertyArray props = inst.Class.GlobalProperties;
            for (int i = 0; i < inst.Properties.Count; i++)
            {
              AlfaValue aVal = inst.Properties[i];
              if (!aVal.Defined())
                continue;
              AlfaProperty prop = props[i] as AlfaProperty;
              AlfaReference oldRef;
              AlfaInstance newRef;
              switch (aVal.Type)
              {
                case AlfaValueType.Reference:
                  oldRef = ((AlfaRefValue)aVal).Datum;
                  newRef = instHash[oldRef] as AlfaInstance;
                  // References without a copy, such as inventory objects or shared catalog
                  // entries, keep pointing to the original.
                  if (newRef == null)
				    continue;
                  aVal.Set(newRef.Reference);
                  continue;
                case AlfaValueType.ReferenceArray:
                  AlfaRefArray oldReffs = ((AlfaRefCValue)aVal).Datum;
                  // The array is emptied and then set again with the mapped references; each
                  // element, mapped or not, gets a relation when the property supports it.
                  aVal.Clear();
                  for (int j = 0; j < oldReffs.Count; j++)
                  {
                    AlfaInstance newReff = instHash[oldReffs[j]] as AlfaInstance;
                    if (newReff != null)
                      oldReffs[j] = newReff.Reference;
                    if (prop.HasRefSupport)
                      cntx.AddRelation(inst.Reference, prop.Name, oldReffs[j]);
                  }
                  aVal.Set(oldReffs);
                  continue;
                default:
                  continue;
              }
            }
          }
        }
        
        /// <summary>
        /// Same repointing as RescanReferenceHash but for one instance and only for the properties
        /// named in aProps; an empty aProps means every property is processed.
        /// </summary>
        private void RescanInstanceReferences(AlfaInstance anInst, string aProps)
        {
          AlfaStrArray aPropNames = new AlfaStrArray(aProps, ',');
          AlfaPropertyArray props = anInst.Class.GlobalProperties;
          for (int i = 0; i < anInst.Properties.Count; i++)
          {
            AlfaProperty prop = props[i] as AlfaProperty;
            if (!String.IsNullOrEmpty(aProps) && !aPropNames.Contains(prop.Name))
              continue;
            AlfaValue aVal = anInst.Properties[i];
            if (!aVal.Defined())
              continue;
            AlfaReference oldRef;
            AlfaInstance newRef;
            switch (aVal.Type)
            {
              case AlfaValueType.Reference:
                oldRef = ((AlfaRefValue)aVal).Datum;
                newRef = instHash[oldRef] as AlfaInstance;
                if (newRef == null)
                  continue;
                aVal.Set(newRef.Reference);
                continue;
              case AlfaValueType.ReferenceArray:
                AlfaRefArray oldReffs = ((AlfaRefCValue)aVal).Datum;
                aVal.Clear();
                for (int j = 0; j < oldReffs.Count; j++)
                {
                  AlfaInstance newReff = instHash[oldReffs[j]] as AlfaInstance;
                  if (newReff != null)
                    oldReffs[j] = newReff.Reference;
                  if (prop.HasRefSupport)
                    cntx.AddRelation(anInst.Reference, prop.Name, oldReffs[j]);
                  aVal.Set(oldReffs);
                }
                continue;
              default:
                continue;
            }
          }
        }
        
        /// <summary>
        /// Creates a raw instance of the named class; an unknown class name throws a plain
        /// Exception instead of returning null.
        /// </summary>
        private AlfaInstance CreateInstance(string aClassName)
        {
          AlfaClass aClass = cntx.FindClassByName(aClassName);
          if (aClass == null)
            throw new Exception(string.Format(Tr.Translate("Class {0} is not found"), aClassName));
          return cntx.ModelSource.CreateInstanceRaw(aClass, -1);
        }
        
        /// <summary>
        /// Copies the named property values from one instance to another; a property is copied only
        /// when both instances return a value for it and the value types match, otherwise it is
        /// skipped without an error.
        /// </summary>
        private void CopyInstance(AlfaInstance fromInst, AlfaInstance toInst, string props)
        {
          AlfaStrArray pNames = new AlfaStrArray(props, ',');
          // An empty name list selects every global property of the source class that passes the
          // filter, which is every non-shadow property plus non-protected shadow ones.
          if (pNames.Count == 0) //all properties
          {
            foreach (AlfaProperty prop in fromInst.Class.GlobalProperties)
              if (prop.Accessibility != AlfaAccessibility.Protected || !prop.IsShadow)
                pNames.Add(prop.Name);
            // ID is removed from the all-properties list, so each copy keeps the ID it received
            // when it was created.
            pNames.Remove("ID");
          }
          for (int i = 0; i < pNames.Count; i++)
          {
            AlfaValue fromVal = fromInst.GetValue(pNames[i]);
            if (fromVal != null)
            {
              AlfaValue toVal = toInst.GetValue(pNames[i]);
              if (toVal != null && fromVal.Type == toVal.Type)
                toVal.Set(fromVal);
            }
          }
        }
        
        /// <summary>
        /// Copies the source class's protected properties that are not shadow properties; when the
        /// class has none, nothing is copied.
        /// </summary>
        private void CopyInstancePublicProperties(AlfaInstance fromInst, AlfaInstance toInst)
        {
          AlfaPropertyArray props = fromInst.Class.GlobalProperties;
          AlfaStrArray pNames = new AlfaStrArray();
          for (int i = 0; i < props.Count; i++)
          {
            AlfaProperty aProp = props[i];
            if (aProp.Accessibility == AlfaAccessibility.Protected && !aProp.IsShadow)
              pNames.Add(aProp.Name);
          }
          if (pNames.Count == 0)
            return;
          CopyInstance(fromInst, toInst, pNames.ToCommaString());
        }
        
        /// <summary>
        /// Loads the original diagram, strips its own and its objects' references so they are saved
        /// as new, repoints each object's model reference through instHash, and saves the result
        /// under the target diagram's reference.
        /// </summary>
        private void CopyDiagramContent(AlfaInstance fromDgrm, AlfaInstance toDgrm)
        {
          AlfaDiagram thisDgrm = cntx.ModelSource.DiagramManager.LoadRuntimeDiagram(fromDgrm.Reference, cntx.ModelSource);
          // Clearing the references makes the diagram and its objects new, so saving does not
          // overwrite the original diagram.
          thisDgrm.Reference = AlfaReference.Empty;
          thisDgrm.TreeNodeReference = AlfaReference.Empty;
          // Deletions recorded on the original must not be replayed against the copy.
          thisDgrm.DeletedObjects.Clear();
          for (int i = 0; i < thisDgrm.Objects.Count; i++)
          {
            AlfaDiagramObject dObj = thisDgrm.Objects[i];
            dObj.Reference = AlfaReference.Empty;
            // Each object is flagged as modified, which together with its empty reference makes it
            // new in the copy.
            dObj.Modified = true;
            // Change legend items lose their object link, so a copied legend is not tied to the
            // original object.
            if (dObj is AlfaDiagramUserItem && ((AlfaDiagramUserItem)dObj).ItemSource == "SystemItems:ChangeLegend")
              dObj.ObjRef = AlfaReference.Empty;
            if (!dObj.ObjRef.IsEmpty)
            {
              AlfaInstance mapInst = instHash[dObj.ObjRef] as AlfaInstance;
              // Objects without a copy in instHash keep referencing the original model object.
              if (mapInst != null)
                dObj.ObjRef = mapInst.Reference;
            }
          }
          thisDgrm.Modified = true;
          // The content is saved under the target diagram created by the caller; the runtime
          // diagram is disposed afterwards.
          thisDgrm.Reference = toDgrm.Reference;
          cntx.ModelSource.DiagramManager.SaveRuntimeDiagram(thisDgrm, cntx.ModelSource);
          thisDgrm.Dispose();
        }
        
        /// <summary>
        /// Merges scenario aScenario back into project aPrjRef: for each kind of dependent object
        /// it deletes the project's current rows and copies the scenario's rows, then replaces the
        /// to-be architecture, removes copies already present in the inventory, merges sub-projects
        /// and finally repoints references from the scenario to the project.
        /// </summary>
        public void MergeScenario(AlfaReference aPrjRef, AlfaReference aScenario)
        {
          AlfaRefArray allPrjs = new AlfaRefArray(aPrjRef);
          // Projects linked to aPrjRef through Parent are gathered with it; if any of them has a
          // checked-in architecture, the merge stops before anything is changed.
          allPrjs = cntx.GetAllObjectsRecursiveBack(allPrjs, "Parent");
          AlfaSql sql = new AlfaSql("Project", "Name,CheckInStatus", "");
          sql.Where = string.Format("(AND REFSTR IN {0} CheckInStatus = 'CheckedIn')", allPrjs.ToString_AQL());
          AlfaDataSet ds = cntx.GetDataSet(sql);
          if (!AlfaDataSet.IsNullOrEmpty(ds))
          {
            string error = SolTr.Translate("Before you merge the project scenario, you must withdraw the checked-in architecture for the following projects:");
            for (int i = 0; i < ds.Count; i++)
              error += "\r\n" + ds.GetString(i, "Name");
            throw new AlfaSolutionException(error);
          }
          // Mappings left from an earlier call on this manager would otherwise redirect references
          // during this merge's rescan.
          instHash.Clear(); // needed for rescan

          AlfaInstance scenarioInst = cntx.GetInstance(aScenario);
          if (scenarioInst == null)
            throw new AlfaSolutionException(SolTr.Translate("The project scenario has been deleted."));
          AlfaInstance realInst = cntx.GetInstanceForUpdate(aPrjRef);
          if (realInst == null)
            throw new AlfaSolutionException(SolTr.Translate("Project has been deleted"));
          // Maps the scenario to the real project, so copied objects that referenced the scenario
          // reference the real project after the rescan.
          instHash[aScenario] = realInst;

          cntx.GetRefValue(scenarioInst, "ScenarioOwner");
          // Check-in status and protocol are cleared on the real project.
          realInst.ClearValue("CheckInStatus", false);
          realInst.ClearValue("CheckInProtocol", false);
          // Name, Number and Stereotype are not in this list, so the real project keeps its own
          // identity and only descriptive and planning values come from the scenario.
          string copyProps = "Description,Color,ForeColor,Icon,StartDate,EndDate,PrimaryObject,CashoutBudgetComplete,Currency,BucketEqualAllocation";
          CopyInstance(scenarioInst, realInst, copyProps);
          CopyInstancePublicProperties(scenarioInst, realInst);
          string strSql = string.Format("DELETE FROM BUSINESSCASE WHERE OWNER = '{0}'", aPrjRef);
          // These deletes use OnTransactionEnd, unlike the Update deletes in
          // DeleteActiveObjectsFromScenario and ToBe2Inventory.
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyBusinessCase(aScenario);
          // Only committed and forecast cashout values of the real project are deleted, the same
          // codes CopyCashoutValuesScenario copies back.
          strSql = string.Format("DELETE FROM CASHOUTVALUE WHERE OWNER = '{0}' AND MONETARYCODEID IN (N'Commited', N'Forecast')", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyCashoutValuesScenario(aScenario);
          // The project's Documents relations are removed before the scenario's list is copied
          // into the project near the end of the merge.
          RemoveRelations(realInst, "Documents");
          strSql = string.Format("DELETE FROM ALFA_URI WHERE OBJECT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyUri(aScenario);
          strSql = string.Format("DELETE FROM ROLE WHERE OBJECT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyObjectRoles(aScenario);
          strSql = string.Format("DELETE FROM INDICATOR WHERE OBJECT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyObjectIndicators(aScenario);
          strSql = string.Format("DELETE FROM PRJBUCKETALLOC WHERE PROJECT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          // Bucket allocations are copied with the real project as the target, so its
          // BucketEqualAllocation flag decides whether shares are recomputed.
          CopyProjectBucketsAllocation(aScenario, aPrjRef);
          strSql = string.Format("DELETE FROM MILESTONE WHERE OBJECT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyProjectMilestones(aScenario);
          // Migrations are unlinked from the project and their rows deleted before the scenario's
          // migrations are copied in.
          RemoveRelations(realInst, "Migrations");
          strSql = string.Format("DELETE FROM MIGRATION WHERE OWNER = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyProjectMigrations(aScenario);
          strSql = string.Format("DELETE FROM PROJECTORGAPOOL WHERE PROJECT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyInstances(aScenario, "ProjectOrgaPool", "");
          strSql = string.Format("DELETE FROM CONTRACTDELIVERABLE WHERE ARCHITECTUREELEMENT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          strSql = string.Format("DELETE FROM CNTRDLVUSAGE WHERE DUSER = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyContractDeliverables(aScenario);
          CopyContractDeliverableUsages(aScenario);          
          strSql = string.Format("DELETE FROM VALUENODEARCH WHERE OBJECT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          sql = new AlfaSql("ValueNodeArch", "", "");
          sql.Where = string.Format("Object = '{0}'", aScenario);
          ds = cntx.GetDataSet(sql);
          CopyInstancesFromDataSet(ds, "ValueNodeArch", "");
          strSql = string.Format("DELETE FROM PROJECT_ARCH WHERE PROJECT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          CopyAsIsArchitecture(aScenario);
          strSql = string.Format("DELETE FROM SKILLREQUEST WHERE PROJECT = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          strSql = string.Format("DELETE FROM ITRESOURCE WHERE REQUESTOR = '{0}'", aPrjRef);
          DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          // When the project has a resource plan, IT resources requested by the first plan row and
          // skill requests of that plan without a time tracking value are deleted as well; skill
          // requests with time tracking values are kept.
          sql = new AlfaSql("ResourcePlan", "", "");
          sql.Where = string.Format("Project = '{0}'", aPrjRef);
          ds = cntx.GetDataSet(sql);
          if (!AlfaDataSet.IsNullOrEmpty(ds))
          {
            strSql = string.Format("DELETE FROM ITRESOURCE WHERE REQUESTOR = '{0}'", ds[0].Reference);
            DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
            strSql = string.Format("DELETE FROM SKILLREQUEST WHERE PROJECT = '{0}' AND TIMETRACKVALUE IS NULL", ds[0].Reference);
            DeleteInstanceBySql(strSql, AQLExecutionType.OnTransactionEnd);
          }
          CopyResources(aScenario);
          // The scenario's to-be objects are copied to the real project before the project's old
          // to-be objects are deleted.
          CopyToBeArchitecture(aScenario, aPrjRef);
          DeleteOldToBeArchitecture(aPrjRef);
          // Copies whose scenario original matches an inventory object of the real project are
          // deleted, and each deletion adds a warning.
          CompareToBeArchitecture2Inventory(aPrjRef, aScenario);
          MergeSubProjects(aScenario, aPrjRef);
          // The list properties are copied from the scenario only after sub-projects are merged,
          // then repointed at the copies by the last rescan.
          CopyInstance(scenarioInst, realInst, "BusinessCase,Documents,Migrations,Diagrams");
          // The scenario's check-in status is cleared once its content has been merged.
          scenarioInst.ClearValue("CheckInStatus", false);
          AlfaRefArray exclude = new AlfaRefArray();
          exclude.Add(aPrjRef);
          RescanReferenceHash(exclude);
          RescanInstanceReferences(realInst, "BusinessCase,Documents,Migrations,Diagrams");
        }
        
        /// <summary>
        /// Deletes, at transaction end, every to-be solution object whose Project is the given
        /// project, for ten classes that must exist, plus the solution diagrams mastered by it when
        /// that diagram class is defined.
        /// </summary>
        private void DeleteOldToBeArchitecture(AlfaReference aPrjRef)
        {
          AlfaStrArray cnames = new AlfaStrArray("SolutionApplication,SolutionComponent,SolutionStandardPlatform,SolutionDevice,SolutionPeripheral,SolutionBusinessData,SolutionBusinessSupport,SolutionInformationFlow,ITSolutionMap,SolutionFunctionalModule", ',');
          AlfaClass asssetClass = null;
          for (int i = 0; i < cnames.Count; i++)
          {
            asssetClass = cntx.FindClassByName(cnames[i]);
            if (asssetClass == null)
              throw new Exception(string.Format(Tr.Translate("Class {0} has not been found"), cnames[i]));
            AlfaNativeSql delSql = new AlfaNativeSql(string.Format("DELETE FROM {0} WHERE PROJECT = '{1}'", asssetClass.DBTableName, aPrjRef));
            delSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
            cntx.ModelSource.ExecuteCommandSql(delSql);
          }
          asssetClass = cntx.FindClassByName("SolutionApplicationDiagram"); //no Class object for SolutionDiagram
          if (asssetClass != null)
          {
            AlfaNativeSql delSql = new AlfaNativeSql(string.Format("DELETE FROM {0} WHERE MASTEROBJECT = '{1}'", asssetClass.DBTableName, aPrjRef));
            delSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
            cntx.ModelSource.ExecuteCommandSql(delSql);
          }
        }
    
        /// <summary>
        /// Finds scenario solution objects of class aClassName1 that match an inventory object of
        /// class aClassName2 in the real project on every property in aProps, deletes the copy made
        /// from each match and adds a warning naming it.
        /// </summary>
        private void ToBe2Inventory(string aClassName1, string aClassName2, string aProps, AlfaReference aPrj, AlfaReference aScenario)
        {
          AlfaClass cls1 = cntx.FindClassByName(aClassName1);
          AlfaClass cls2 = cntx.FindClassByName(aClassName2);
          AlfaStrArray props = new AlfaStrArray(aProps, ',');
          string sql = @"SELECT SOL.REFSTR SOLREF, INV.REFSTR INVREF FROM {0} SOL
INNER JOIN {1} INV ON ";
          for (int i = 0; i < props.Count; i++)
          {
            if (i > 0)
              sql += " AND ";
            // Each property name is mapped to its database column in both classes and the pairs
            // are joined with AND; "Name,Version" gives two equality conditions, one on the name
            // columns and one on the version columns.
            sql += string.Format("SOL.{0} = INV.{1}", cls1.DBFieldName(props[i]), cls2.DBFieldName(props[i]));
          }
          sql += @"
WHERE SOL.PROJECT = '{2}' AND INV.PROJECT = '{3}'";
          // {2} receives the scenario reference for the solution side and {3} the real project
          // reference for the inventory side.
          sql = string.Format(sql, cls1.DBTableName, cls2.DBTableName, aScenario, aPrj);
          AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sql);
          if (AlfaDataSet.IsNullOrEmpty(ds))
            return;
          for (int i = 0; i < ds.Count; i++)
          {
            AlfaReference solRef = ds.GetReference(i, "SOLREF");
            ds.GetReference(i, "INVREF");
            // The query returns the scenario's original rows; the copy made from each one is found
            // through instHash, and rows without a copy are skipped.
            AlfaInstance solInst = instHash[solRef] as AlfaInstance;
            if (solInst != null)
            {
              AlfaNativeSql delSql = new AlfaNativeSql(string.Format("DELETE FROM {0} WHERE REFSTR = '{1}'", cls1.DBTableName, solInst.Reference));
              delSql.ExecutionType = AQLExecutionType.Update;
              cntx.ModelSource.ExecuteCommandSql(delSql);
              string descr = SolTr.Translate("The {0} - {1} has been removed.");
              string solTitle = "";
              // The title is Name followed by a space and Version when the class has a Name
              // property, for example "Billing 2.0", and the reference string otherwise.
              if (solInst.Class.HasProperty("Name"))
              {
                solTitle = cntx.GetStrValue(solInst, "Name");
                solTitle += " " + cntx.GetStrValue(solInst, "Version");
              }
              else
              {
                solTitle = solInst.Reference.ToString();
              }
              warnings.Add(string.Format(descr, cls1.Caption, solTitle));
            }
          }
        }
        
        /// <summary>
        /// Compares each to-be class with its inventory class: most pairs match on Name and
        /// Version, information flows match on both owner ends, and business support matches on
        /// Object, XObject and YObject.
        /// </summary>
        private void CompareToBeArchitecture2Inventory(AlfaReference aPrj, AlfaReference aScenario)
        {
          ToBe2Inventory("SolutionApplication", "Application", "Name,Version", aPrj, aScenario);
          ToBe2Inventory("SolutionComponent", "Component", "Name,Version", aPrj, aScenario);
          ToBe2Inventory("SolutionStandardPlatform", "StandardPlatform", "Name,Version", aPrj, aScenario);
          ToBe2Inventory("SolutionPeripheral", "Peripheral", "Name,Version", aPrj, aScenario);
          ToBe2Inventory("SolutionDevice", "Device", "Name,Version", aPrj, aScenario);
          ToBe2Inventory("SolutionBusinessData", "BusinessData", "Name,Version", aPrj, aScenario);
          ToBe2Inventory("SolutionInformationFlow", "InformationFlow", "FromOwner,ToOwner", aPrj, aScenario);
          ToBe2Inventory("SolutionBusinessSupport", "BusinessSupport", "Object,XObject,YObject", aPrj, aScenario);
        }
        
        /// <summary>
        /// For each scenario child of aScenario, merges it into the real project named by its
        /// ScenarioOwner; when that reference is empty or the project no longer exists, a new
        /// Project is created under aPrj and set as the child's ScenarioOwner first.
        /// </summary>
        private void MergeSubProjects(AlfaReference aScenario, AlfaReference aPrj)
        {
          AlfaSql sql = new AlfaSql("Project", "ScenarioOwner", "");
          sql.Where = string.Format("Parent = '{0}'", aScenario);
          AlfaDataSet ds = cntx.GetDataSet(sql);
          for (int i = 0; i < ds.Count; i++)
          {
            // Children that cannot be loaded for update are skipped.
            AlfaInstance scenInst = cntx.GetInstanceForUpdate(ds[i].Reference);
            if (scenInst != null)
            {
              AlfaInstance realInst = null;
              AlfaReference realRef = ds.GetReference(i, "ScenarioOwner");
              if (!realRef.IsEmpty)
              {
                realInst = cntx.GetInstance(realRef);
              }
              if (realInst == null)
              {
                // A newly created project gets Type "Project" and the header values of the
                // scenario child, after which the recursive merge fills in its content.
                realInst = cntx.CreateInstance("Project");
                realInst.PutValue("Parent", aPrj);
                string copyProps = "Name,Number,Description,Color,ForeColor,Icon,Stereotype,StartDate,EndDate,PrimaryObject,CashoutBudgetComplete,Currency";
                CopyInstance(scenInst, realInst, copyProps);
                if (!String.IsNullOrEmpty(realInst.StereotypeName))
                  realInst.SetStereotypeAndID(realInst.StereotypeName);
                CopyInstancePublicProperties(scenInst, realInst);
                realInst.PutValue("Type", "Project");
                realInst.PutValue("Parent", aPrj);
                scenInst.PutValue("ScenarioOwner", realInst.Reference);
              }
              // A fresh manager keeps the child's mappings and warnings separate from this level;
              // the child's warnings are not added to this manager's Warnings.
              ProjectScenarioManager psm = new ProjectScenarioManager(cntx);
              psm.MergeScenario(realInst.Reference, scenInst.Reference);
            }
          }
        }
        
        /// <summary>
        /// Removes every relation the instance holds in the named reference array property; nothing
        /// is called when the array is empty.
        /// </summary>
        private void RemoveRelations(AlfaInstance aFromInst, string aPropName)
        {
          AlfaRefArray rvals = cntx.GetRefArrayValue(aFromInst, aPropName);
          if (rvals.Count > 0)
            cntx.RemoveRelations(aFromInst.Reference, aPropName, rvals);
        }
        
        /// <summary>
        /// Deletes each instance referenced by the named property; a null or empty value deletes
        /// nothing.
        /// </summary>
        private void DeleteInstancesByProperty(AlfaInstance anInst, string aPropName)
        {
          AlfaValue aValue = anInst.GetValue(aPropName);
          if (!AlfaValue.IsNullOrEmpty(aValue))
          {
            AlfaRefArray refs = aValue.GetReferences();
            for (int i = 0; i < refs.Count; i++)
              cntx.DeleteInstance(refs[i]);
          }
        }
        /// <summary>
        /// Runs a native SQL command with the given execution type; the callers above use it for
        /// deletes.
        /// </summary>
        private void DeleteInstanceBySql(string aDelSql, AQLExecutionType aType)
        {
          AlfaNativeSql delSql = new AlfaNativeSql(aDelSql);
          delSql.ExecutionType = aType;
          cntx.ModelSource.ExecuteCommandSql(delSql);
        }
    }
}
