/*
 * Creates follow-up assignments for the objects affected when a business process changes, as a
 * specialization of the generic object-changes job. The constructor sets the base job's class
 * name, caption and template name. The class-to-template mapping picks the assignment template for
 * each kind of affected object. The assignment method finds related objects through link tables,
 * reference properties and map objects. It then hands each group to the base creation helpers with
 * the same responsible user and the same shared list of complementing releases.
 */
using System;
using AlfaCore;
using QuanoLix;

// application domain: Jobs
// layer: Business Logic

namespace GaldaTo
{
	// class BusinessProcessChangesJob

	[AlfaClass("ClassHandler")]
	public class BusinessProcessChangesJob : ObjectChangesJob
	{
		public BusinessProcessChangesJob()
		    : base()
		{
			// These three fields feed the base ObjectChangesJob, which this class only customizes
			// through the two overrides below.
			batchJobClassName = "BusinessProcessChange";
			objTypeCaption = "business process";
			objTemplateName = "ASMT_PROC_Change";
		}

		/// <summary>
		/// Maps a class name to the name of its assignment template; for example
		/// "SolutionApplication" gives "ASMT_PROC_Application" and the three map classes share
		/// "ASMT_PROC_Map".
		/// </summary>
		protected override string GetClassTemplateName(string aClassName)
		{
			switch (aClassName)
			{
				case "Application":
				case "SolutionApplication":
					return "ASMT_PROC_Application";
				case "Component":
					return "ASMT_PROC_Component";
				case "ICTObject":
					return "ASMT_PROC_ICTObject";
				case "BusinessProcess":
					return "ASMT_PROC_BusinessProcess";
				case "Demand":
					return "ASMT_PROC_Demand";
				case "Goal":
					return "ASMT_PROC_Goal";
				case "MarketProduct":
					return "ASMT_PROC_MarketProduct";
				case "OrgaUnit":
					return "ASMT_PROC_Organization";
				case "Project":
					return "ASMT_PROC_Project";
				case "Scorecard":
					return "ASMT_PROC_Scorecard";
				case "Strategy":
					return "ASMT_PROC_Strategy";
				case "ITMasterPlanMap":
				case "ITStrategyMap":
				case "ITSolutionMap":
					return "ASMT_PROC_Map";
				default:
					// Any class not listed, including misspelled names, falls back to the generic
					// artifact template.
					return "ASMT_PROC_Artifact";
			}
		}

		// --- Assignment Handling ---

		protected override void CreateAffectedObjectsAssignments(int iJobIdx, AlfaReference aRootAssignment, AlfaReference aSourceObject)
		{
			// The source object's ResponsibleUser gets the assignments, and the change
			// definition's default responsible is used when that reference is empty.
			AlfaReference importer = Cntx.GetRefValue(aSourceObject, "ResponsibleUser");
			if (importer.IsEmpty)
				importer = objChangeDef.DefaultResponsible;
			
			// One list is passed to every creation call below, so releases gathered for one group
			// are seen by later groups.
			AlfaRefArray complementingReleaseRefs = new AlfaRefArray();

			// === applications
			AlfaSql nSql = new AlfaSql("BusinessSupport", "Object");
			// Collects the applications linked to the source object through BusinessSupport rows,
			// with duplicates removed so each application gets one assignment.
			nSql.Where = " XObject contains '" + aSourceObject + "'";
			AlfaRefArray affectedObjRefs = Cntx.GetDataSet(nSql).GetColumnRefArray("Object");
			affectedObjRefs.RemoveDuplications();
			string templateName = GetClassTemplateName("Application");
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs, templateName);

			nSql = new AlfaSql("SolutionBusinessSupport", "Object");
			nSql.Where = " XObject contains '" + aSourceObject + "'";
			affectedObjRefs = Cntx.GetDataSet(nSql).GetColumnRefArray("Object");
			affectedObjRefs.RemoveDuplications();
			templateName = GetClassTemplateName("SolutionApplication");
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs, templateName);
			
			// find tactical and strategic business supports of the object
			nSql = new AlfaSql("TacticalBusinessSupport", "");
			// For tactical and strategic support, the link records themselves are the affected
			// objects, so their row references are used rather than a column value.
			nSql.Where = " XObject contains '" + aSourceObject + "'";
			affectedObjRefs = Cntx.GetDataSet(nSql).GetRowsReferences();
			affectedObjRefs.RemoveDuplications();
			templateName = "ASMT_PROC_Strategic_TacticalBS";
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs, templateName);
		
			nSql = new AlfaSql("StrategicBusinessSupport", "");
			nSql.Where = " XObject contains '" + aSourceObject + "'";
			affectedObjRefs = Cntx.GetDataSet(nSql).GetRowsReferences();
			affectedObjRefs.RemoveDuplications();
			templateName = "ASMT_PROC_Strategic_TacticalBS";
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs, templateName);
		
			// Applications referenced directly by the process are passed without a template name.
			affectedObjRefs = Cntx.GetRefArrayValue(aSourceObject, "Applications");
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs);

			// === business process or organization
			affectedObjRefs = Cntx.GetRefArrayValue(aSourceObject, "ConsistsOf");
			// Subprocesses under ConsistsOf use the business-process template.
			templateName = GetClassTemplateName("BusinessProcess");
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs, templateName);

			// templateName still holds the business-process template, so the BelongsTo parents use
			// it too.
			affectedObjRefs = Cntx.GetRefArrayValue(aSourceObject, "BelongsTo");
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs, templateName);

			// Executing organizations use the template mapped from "OrgaUnit".
			affectedObjRefs = Cntx.GetRefArrayValue(aSourceObject, "ExecutingOrganizations");
			templateName = GetClassTemplateName("OrgaUnit");
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs, templateName);
			 			
			// === demand
			nSql = new AlfaSql("DemandArch", "Demand");
			// Demands and projects are found through their architecture link tables whose Object
			// column contains the source object.
			nSql.Where = "Object Contains '" + aSourceObject.ToString() + "'";
			affectedObjRefs = Cntx.GetDataSet(nSql).GetColumnRefArray("Demand");
			affectedObjRefs.RemoveDuplications();
			templateName = GetClassTemplateName("Demand");
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs, templateName);

			// === project
			nSql = new AlfaSql("ProjectArch", "Project");
			nSql.Where = "Object Contains '" + aSourceObject.ToString() + "'";
			affectedObjRefs = Cntx.GetDataSet(nSql).GetColumnRefArray("Project");
			affectedObjRefs.RemoveDuplications();
			templateName = GetClassTemplateName("Project");
			CreateAssignmentsForObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, affectedObjRefs, templateName);

			// === cocpitmaps
			CreateAssignmentsForMapObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, "ITMasterPlanMap", "XObjects1");
			// Each of the three map classes is searched through its XObjects1 property, and every
			// map that contains the source object gets its own assignment.
			CreateAssignmentsForMapObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, "ITStrategyMap", "XObjects1");
			CreateAssignmentsForMapObjects(aSourceObject, iJobIdx, aRootAssignment, importer, 
												complementingReleaseRefs, "ITSolutionMap", "XObjects1");
		}
	}
}
